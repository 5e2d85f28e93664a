/*
 * Acts as the advanced engineering menu: each button handler constructs a new instance of one
 * configuration, diagnostics, environment or system screen and hands it, together with
 * MainWindow.BaseGrid and the pair 0, 0, to Utils.UI.ScreenBuild. The handlers share no state and
 * can run in any order, because each click builds its own fresh screen object. Exit detaches this
 * menu from the Panel stored in its Tag, and Reset hands control to Core.Modules._exit.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced
{
    public partial class Setup : UserControl
    {
        private TextBlock CommissionDate;

        public Setup()
        {
            InitializeComponent();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Tag must hold the Panel hosting this control: any other object makes the cast throw,
            // and a null Tag fails on the next line when Children is read.
            Panel p = (Panel)base.Tag;
            p.Children.Remove((Control)this);
        }
        private void VNC_Click(object sender, RoutedEventArgs e)
        {
            // A new VNC screen is built on every click, so its constructor runs again and this
            // menu never reuses an earlier instance.
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.Modules.VNC(), 0, 0);
        }
        private void AuxSr_Click(object sender, RoutedEventArgs e)   
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.AuxSensor.Config(), 0, 0);            
        }
        private void VRF_Click(object sender, RoutedEventArgs e) 
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.Modules.VRF(), 0, 0);            
        }
        private void ModbusMaster_Click(object sender, RoutedEventArgs e) 
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.ModbusMaster.Registers(), 0, 0);            
        }
        private void ZoneScheduleDefault_Click(object sender, RoutedEventArgs e)   
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.Zone.ScheduleDefaults.Config(), 0, 0);            
        }
        private void ZoneSetPoint_Click(object sender, RoutedEventArgs e)   
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.Zone.Setpoint.Config(), 0, 0);            
        }
        private void Zigbee_Click(object sender, RoutedEventArgs e)  
        {
            // Like the PV screen below, this one is built with constructor arguments instead of a
            // parameterless constructor; the values 0, Utils.UI.GridType.BACNET and true are
            // passed as written.
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Retrofit.Zone.ZnZigbee(0, Utils.UI.GridType.BACNET, true), 0, 0);            
        }
        private void ApiClient_Click(object sender, RoutedEventArgs e)  
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.ApiClient(), 0, 0);            
        }
        private void Environment_Click(object sender, RoutedEventArgs e)  
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.Environment.Config(), 0, 0);            
        }
        private void Calibration_Click(object sender, RoutedEventArgs e)   
        {
            // System here binds to a System namespace nested in this one, which C# name lookup
            // finds before the global .NET System namespace.
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new System.Calibration(), 0, 0);            
        }
        private void AppUpdate_Click(object sender, RoutedEventArgs e) 
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Diagnostics.AppUpdate(), 0, 0);
        }
        private void Passwords_Click(object sender, RoutedEventArgs e) 
        {
            // Environment resolves to the nested Advanced.Environment namespace that holds
            // Passwords, ProjectName and FTP, not to System.Environment, because the enclosing
            // namespace is searched first.
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Environment.Passwords(), 0, 0);
        }
        private void ProjectName_Click(object sender, RoutedEventArgs e) 
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Environment.ProjectName(), 0, 0);
        }
        private void DataFileManagement_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Environment.DatFileMgmt(), 0, 0);
        }
        private void SystemStatus_Click(object sender, RoutedEventArgs e) 
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Diagnostics.SystemStatus(), 0, 0);
        }
        private void CommsZones_Click(object sender, RoutedEventArgs e) 
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Diagnostics.CommsZones(), 0, 0);
        }
        private void IO_Click(object sender, RoutedEventArgs e) 
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Diagnostics.DiagIO(), 0, 0);
        }
        private void Demo_Click(object sender, RoutedEventArgs e) 
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Diagnostics.DiagDemo(), 0, 0);
        }
        private void Alarms_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.Alarms.Config(), 0, 0);
        }
        private void DHWPriority_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.DHWPriority.Config(), 0, 0);
        }
        private void DigitalInput_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.DigitalInput.Config(), 0, 0);
        }
        private void ZoneDifferential_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.Zone.Differential.Config(), 0, 0);
        }
        private void ZoneRelativeHumidity_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.Zone.ZoneRelativeHumidity(), 0, 0);
        }
        private void ModbusSlave_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.Modbus.ModbusSlave.Config(), 0, 0);
        }
        private void ZWave_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.ZWave.ZWave(), 0, 0);
        }
        private void ZigbeeEditDevice_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.ZigbeeEditDevice(), 0, 0);
        }
        private void FTP_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Environment.FTP(), 0, 0);
        }
        private void WifiAdapter_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new System.WifiAdapter(), 0, 0);
        }
        private void PV_Click(object sender, RoutedEventArgs e)
        {
            // The PV configuration screen receives the module id Core.Module.Id.PV when it is
            // constructed.
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Configuration.PV.Config(Core.Module.Id.PV), 0, 0);
        }
        /// <summary>
        /// Maps a configuration index to a grid row relative to ctrl: two rows below ctrl's own
        /// row, then two more rows per index. For example, ctrl in row 3 with RowIdx 1 gives 3 + 2
        /// + 2 = 7, and RowIdx 0 gives 5.
        /// </summary>
        int GetConfigutationRow(TextBlock ctrl, int RowIdx)
        {
            return Grid.GetRow(ctrl) + 2 + (RowIdx * 2);
        }
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Nothing on this menu is saved first; the click only delegates to Core.Modules._exit.
            Core.Modules._exit();
        }
    }
}
