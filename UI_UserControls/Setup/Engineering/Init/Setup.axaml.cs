/*
 * Lets an engineer set the system's initial layout: how many manifolds there are, each manifold's
 * zone count, pump and system-flag relay, the zone and sensor types, the VRF type and which
 * cooling products are enabled. CtrlsBuild makes the controls from the values in Env.Dat.init.
 * Most handlers write an edit straight back to Env.Dat.init and then call Refresh, which shows one
 * row per selected manifold, checks the zone limits and resets the message and the Config button.
 * Config_Click reruns Refresh, and only when it reports no error does it copy the cooling and VRF
 * choices into the modules and Env.Dat.init and show the text returned by Env.Dat.init.Build().
 * The navigation buttons open other setup screens on the main window grid.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using static Utils.UI;
using Core;
using static Core.Zone;
using static Core.IO;

namespace dradetro.UI_UserControls.Setup.Engineering.Init;
public partial class Setup : UserControl
{

    /// <summary>
    /// Its selected index is the manifold count; Refresh shows that many manifold rows, starting
    /// from the first.
    /// </summary>
    comboBox Manifolds;
    TextBlock[] ManifoldIdx;
    /// <summary>
    /// The per-manifold arrays are each MaxManifold long, and index 0 is shown as "#1". Handlers
    /// recover a row's index from the control's Tag.
    /// </summary>
    comboBox[] ManifoldZoneNumber;
    CheckBox[] IsManifoldPump;
    CheckBox[] IsSystemFlag;
    comboBox[] SystemFlag;
    ParmRadioButton ZoneType;
    ParmRadioButton SensorType;
    ParmRadioButton VRF;

    public Setup()
    {
        InitializeComponent();
        // CtrlsBuild must run before Refresh, because Refresh reads the arrays and combo boxes it
        // fills.
        CtrlsBuild();
        Refresh();
    }

    // the controls made in code: the manifold count, a row per manifold, the zone type, sensor type and VRF pickers
    void CtrlsBuild()
    {
        Manifolds = new comboBox(BaseGrid, 4, 6, Utils.UI.ListIdx(MaxManifold + 1, false), Env.Dat.init.Manifolds, GridType.Setup);
        Manifolds.Width = 60;
        Manifolds.selectionChanged += Manifolds_selectionChanged;

        ManifoldIdx = new TextBlock[MaxManifold];
        ManifoldZoneNumber = new comboBox[MaxManifold];
        IsManifoldPump = new CheckBox[MaxManifold];
        IsSystemFlag = new CheckBox[MaxManifold];
        SystemFlag = new comboBox[MaxManifold];
        for (int i = 0; i < MaxManifold; i++)
        {
            // Each manifold takes two grid rows starting at row 9, so manifold index 2 lands on
            // row 13.
            int row = 9 + 2 * i;
            ManifoldIdx[i] = Utils.UI.TextBlock(row, 1, BaseGrid, GridType.Setup, TxtType.paragraph, "#" + (i + 1).ToString(), 2, 3);

            ManifoldZoneNumber[i] = new comboBox(BaseGrid, row, 6, Utils.UI.ListIdx(MaxManifoldZones + 1, false), Env.Dat.init.ManifoldZones[i], GridType.Setup);
            ManifoldZoneNumber[i].Width = 60;
            ManifoldZoneNumber[i].Height = 32;
            // ManifoldZoneNumber_selectionChanged reads this index back to know which manifold's
            // zone count to store.
            ManifoldZoneNumber[i].Tag = i;
            ManifoldZoneNumber[i].selectionChanged += ManifoldZoneNumber_selectionChanged;

            IsManifoldPump[i] = Utils.UI.CheckBox(row, 10, BaseGrid, GridType.Setup, "", i);
            IsManifoldPump[i].Tapped += IsManifoldPump_Tapped;

            IsSystemFlag[i] = Utils.UI.CheckBox(row, 13, BaseGrid, GridType.Setup, "", i);
            IsSystemFlag[i].Tapped += IsSystemFlag_Tapped;

            // SystemFlag_selectionChanged casts the selected index straight to RelayTypeSystemDef,
            // so the list must keep the enum's order.
            SystemFlag[i] = new comboBox(BaseGrid, row, 14, Utils.Enumeration.GetEnumList<Relay.RelayTypeSystemDef>(), (int)Env.Dat.init.SystemFlag[i], GridType.Setup);
            SystemFlag[i].Width = 80;
            SystemFlag[i].Height = 32;
            SystemFlag[i].Tag = i;
            SystemFlag[i].selectionChanged += SystemFlag_selectionChanged;
        }

        // Only enum values up to and including DHW are offered. The handler casts the selected
        // index to ZnTypeDef, so list position must equal enum value.
        ZoneType = new ParmRadioButton("Zone Type", 4, 18, BaseGrid, Utils.Enumeration.GetEnumList<ZnTypeDef>().GetRange(0, (int)ZnTypeDef.DHW + 1), GridType.Setup, (int)Env.Dat.init.ZoneType, 0, 9, 160, Avalonia.Layout.Orientation.Vertical, 160);
        ZoneType.SelectionChanged += ZoneType_SelectionChanged;

        // Likewise limited to sensor types up to and including Zigbee, with the index cast
        // straight to ZnSensorTypeDef.
        SensorType = new ParmRadioButton("Sensor Type", 4, 27, BaseGrid, Utils.Enumeration.GetEnumList<ZnSensorTypeDef>().GetRange(0, (int)ZnSensorTypeDef.Zigbee + 1), GridType.Setup, (int)Env.Dat.init.ZoneSensorType, 0, 10, 160);
        SensorType.SelectionChanged += SensorType_SelectionChanged;

        // There is no change handler; the VRF selection is read only when Config is pressed.
        VRF = new ParmRadioButton("VRF", 20, 18, BaseGrid, Utils.Enumeration.GetEnumList<Core.VRF.VRFTypeDef>(), GridType.Setup, (int)Env.Dat.init.CoolingVRFType, 0, 9, 160, Avalonia.Layout.Orientation.Vertical, 180);

        // The cooling product checkboxes start from the modules' enabled flags but are written
        // back only in Config_Click.
        IsDHW.IsChecked = Env.Dat.init.IsDHW;
        cooling.IsChecked = Core.Cooling.module.IsProductEnabled;
        coolingPVStd.IsChecked = PV_Std.module.IsProductEnabled;
        coolingPVAdv.IsChecked = PV_Adv.module.IsProductEnabled;
        coolingVRF.IsChecked = Core.VRF.module.IsProductEnabled;
    }

    void Next_Click(object sender, RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Quick.QuickSetupDetectors(), 0, 0);
    }

    void CoolingDevices_Click(object sender, RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Quick.QuickSetupCooling(), 0, 0);
    }

    void ModbusRegisters_Click(object sender, RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Advanced.Configuration.ModbusMaster.Registers(), 0, 0);
    }
        

    /// <summary>
    /// Refresh shows or hides the VRF picker to match the VRF checkbox.
    /// </summary>
    void CoolingVRF_Tapped(object sender, RoutedEventArgs e)
    {
        Refresh();
    }    
    void ZoneType_SelectionChanged()
    {
        Env.Dat.init.ZoneType =  (ZnTypeDef)(byte)ZoneType.SelectedIndex;
    }
    
    void SensorType_SelectionChanged()
    {
        Env.Dat.init.ZoneSensorType =  (ZnSensorTypeDef)(byte)SensorType.SelectedIndex;
    }
    
    void IsDHW_Tapped(object sender, RoutedEventArgs e)
    {     
        var c = (CheckBox)sender;     
        Env.Dat.init.IsDHW = c.IsChecked.Value;
    }    

    void IsManifoldPump_Tapped(object sender, RoutedEventArgs e)
    {
        var c = (CheckBox)sender;
        var s = (int)c.Tag;
        // The flag is stored before Refresh because Refresh recomputes this manifold's zone limit
        // from Env.Dat.init.
        Env.Dat.init.IsManifoldPump[s] = c.IsChecked.Value;
        Refresh();
    }
    
    void IsSystemFlag_Tapped(object sender, RoutedEventArgs e)
    {
        var c = (CheckBox)sender;
        var s = (int)c.Tag;
        Env.Dat.init.IsSystemFlag[s] = c.IsChecked.Value;
        Refresh();
    }

    void Manifolds_selectionChanged(ComboBox sender, int Idx, string item) 
    {
        // The index equals the manifold count; for example, picking 3 makes Refresh show manifolds
        // #1 to #3.
        Env.Dat.init.Manifolds = Idx;
        Refresh();
    }

    void ManifoldZoneNumber_selectionChanged(ComboBox cb, int Idx, string item) 
    {
        var s = (int)cb.Tag;
        Env.Dat.init.ManifoldZones[s] = Idx;
        Refresh();
    }    

    void SystemFlag_selectionChanged(ComboBox cb, int Idx, string item) 
    {
        var s = (int)cb.Tag;
        // There is no Refresh here because the relay type does not affect the zone limits.
        Env.Dat.init.SystemFlag[s] = (Relay.RelayTypeSystemDef) (byte)Idx;
    }

    void CoolingType_Tapped(object sender, RoutedEventArgs e)
    {
        Refresh();
    }
    
    void ConfigEnable_Checked(object sender, RoutedEventArgs e)
    {
        // Refresh turns Config off again and unchecks this box, so after any later edit the box
        // must be checked again before configuring.
        Config.IsEnabled = true;
    }

    void Config_Click(object sender, RoutedEventArgs e)
    {
        // Refresh both revalidates and reports whether an error was found; when it returns true,
        // nothing is saved or built.
        var err = Refresh();
        if (err == false)
        {
            Core.Cooling.module.IsProductEnabled = cooling.IsChecked.Value;
            PV_Std.module.IsProductEnabled = coolingPVStd.IsChecked.Value;
            PV_Adv.module.IsProductEnabled = coolingPVAdv.IsChecked.Value;
            Core.VRF.module.IsProductEnabled = coolingVRF.IsChecked.Value;
            Env.Dat.init.IsCoolingPV = coolingPVStd.IsChecked.Value;
            Env.Dat.init.IsCoolingPVAdv = coolingPVAdv.IsChecked.Value;
            Env.Dat.init.IsCoolingVRF = coolingVRF.IsChecked.Value;
            Env.Dat.init.CoolingVRFType = (Core.VRF.VRFTypeDef) VRF.SelectedIndex;
            // The text returned by Build replaces the status message.
            Message.Text = Env.Dat.init.Build();
        }
    }

    bool Refresh()
    {
        // Every call starts from a locked state: message empty, Enable Config shown and unchecked,
        // Config off.
        bool err = false;
        Message.Text = "";
        ConfigEnable.IsVisible = true;
        ConfigEnable.IsChecked = false;
        Config.IsEnabled = false;
        var totalZones = 0;

        for (int i=0; i<MaxManifold; ++i) 
        {
            // Visibility follows the combo box's selected index, which Manifolds_selectionChanged
            // keeps equal to Env.Dat.init.Manifolds.
            if (i < Manifolds.SelectedIndex)
            {
                ManifoldIdx[i].IsVisible = true;
                ManifoldZoneNumber[i].IsVisible = true;

                IsManifoldPump[i].IsVisible = true;
                IsManifoldPump[i].IsChecked = Env.Dat.init.IsManifoldPump[i];

                IsSystemFlag[i].IsVisible = true;
                IsSystemFlag[i].IsChecked = Env.Dat.init.IsSystemFlag[i];
                // The relay type picker shows only while this manifold's system-flag box is
                // checked.
                SystemFlag[i].IsVisible = IsSystemFlag[i].IsChecked.Value;
                SystemFlag[i].SelectedIndex = (int)Env.Dat.init.SystemFlag[i];

                // A manifold takes at most 10 zones, one fewer with a pump and one fewer with a
                // system flag. With both checked the limit is 8, so 9 zones sets an error.
                var maxManifoldZones = 10;
                if (Env.Dat.init.IsManifoldPump[i])
                    maxManifoldZones--;
            
                if (Env.Dat.init.IsSystemFlag[i])
                    maxManifoldZones--;

                if (Env.Dat.init.ManifoldZones[i] > maxManifoldZones)
                {
                    // When several manifolds exceed their limit, the message names the last one
                    // checked.
                    Message.Text = "Maximum number of zones permitted for Manifold #"+(i+1).ToString()+" is "+ maxManifoldZones.ToString();
                    err = true;
                }
                totalZones += Env.Dat.init.ManifoldZones[i];
            }
            else
            {
                ManifoldIdx[i].IsVisible = false;

                ManifoldZoneNumber[i].IsVisible = false;
                ManifoldZoneNumber[i].IsVisible = false;
                IsManifoldPump[i].IsVisible = false;
                IsSystemFlag[i].IsVisible = false;
                SystemFlag[i].IsVisible = false;
            }
        }

        // With no manifolds, the Enable Config step is skipped and Config is enabled directly, but
        // err still comes back true, so Config_Click does not build.
        if (Env.Dat.init.Manifolds == 0)
        {
            Message.Text = "System is unconfigured.";
            ConfigEnable.IsVisible = false;
            ConfigEnable.IsChecked = false;
            Config.IsEnabled = true;
            err = true;
        }
        else if (totalZones >= MaxZones)
        {
            Message.Text = "Maximum number of zones permitted for the system is: " + MaxZones.ToString();
            err = true;
        }
        else if (Message.Text.Length == 0)
        {
            Message.Text = "System is configured. 'Enable Config' must be checked to re-configure the system. Re-Configuring the system will erase previous setting.";
        }

        VRF.IsVisible = coolingVRF.IsChecked.Value;
        return err;
    }
    
    bool IsSystemAlreadySetup()
    {
        var Err = false;
        return Err;
    }    
    
    void Exit_Click(object sender, RoutedEventArgs e)
    {
        // The hosting Grid is held in Tag, and the screen closes by removing itself from that
        // grid's children.
        var p = (Panel)((Grid)Tag)!;
        p.Children.Remove(this);
    }
}   
