/*
 * Edits the Modbus slave's settings, which are static fields of ModbusSlave. The constructor
 * builds an address list and a CRC box on the view's BaseGrid, and a change of address is written
 * back at once. PortSetup opens a ComPorts screen filled from the slave's serial fields and
 * listens for its EvModifyPort. That handler copies the new values back and then either makes the
 * slave's transport or refreshes the existing serial port. Exit stores the address and the CRC
 * flag, flags the module's file for writing and takes the screen away.
 */
namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Modbus.ModbusSlave
{
    using global::System.Collections.Generic;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Interactivity;
    using Avalonia.Markup.Xaml;
    using Utils;
    using UI_UserControls.Setup.Engineering.Advanced.Diagnostics;
    using Core;
    using Avalonia.Threading;

    public partial class Config : UserControl
    {
        private ComboBox SlaAddr;
        private CheckBox CRC;

        public Config()
        {
            this.InitializeComponent();
            // the slave address (list position = address) and the CRC check
            SlaAddr = Utils.UI.ComboBox(7, 10, BaseGrid, Utils.UI.ListIdx(248, false), new string[] { "IBase", "ISetup" }, ModbusSlave.SlaAddr);
            // The box starts from ModbusSlave.EnableCRC but is read back only in Exit_Click,
            // unlike the address, which is also written on every change.
            CRC = Utils.UI.CheckBox(10, 10, BaseGrid, Utils.UI.GridType.Setup, "CRC", 0, 0, 0, null, ModbusSlave.EnableCRC);
            SlaAddr.SelectionChanged += SlaAddr_SelectionChanged;
        }

        private void SlaAddr_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            ModbusSlave.SlaAddr = SlaAddr.SelectedIndex;
        }
        private void Monitor_Click(object? sender, RoutedEventArgs e)
        {
            // The monitor is opened in its slave mode and laid over MainWindow's grid, leaving
            // this screen underneath.
            Diagnostics.ModbusMonitor x = new Diagnostics.ModbusMonitor(Diagnostics.ModbusMonitor.ModbusMonitorTypeDef.Slave);
            UI.ScreenBuild(MainWindow.BaseGrid, x, 0, 0);
        }
        private void PortSetup_Click(object? sender, RoutedEventArgs e)
        {
            ComPorts x = new ComPorts(ModbusSlave.baudRate, ModbusSlave.parity, ModbusSlave.databits, ModbusSlave.stopbits, ModbusSlave.portName, ModbusSlave.DataDirCtrlEnable, ModbusSlave.enable);
            UI.ScreenBuild(MainWindow.BaseGrid, x, 0, 0);
            // Subscribed after ScreenBuild; this event is the only path by which the port screen's
            // choices reach ModbusSlave.
            x.EvModifyPort += ComPort_EvModifyPort;
        }
        private void ComPort_EvModifyPort(int baudRate, int parity, int databits, int stopbits, string portName, bool dataDirCtrlEnable, bool enable)
        {
            // The work is queued to the UI thread at Normal priority, so the static fields and the
            // transport are changed there whichever thread raises EvModifyPort.
            Dispatcher.UIThread.InvokeAsync(() => 
            {
                ModbusSlave.baudRate = baudRate;
                ModbusSlave.parity = parity;
                ModbusSlave.databits = databits;
                ModbusSlave.stopbits = stopbits;
                ModbusSlave.portName = portName;
                ModbusSlave.DataDirCtrlEnable = dataDirCtrlEnable;
                ModbusSlave.enable = enable;
                ModbusSlave.module.IsfileWriteReq = true;
                // On the first port setup no transport exists yet and one is made from the fields
                // just set; later changes reconfigure the existing serial port instead.
                if (ModbusSlave.transport == null)
                {
                    ModbusSlave.transport = new ModbusSlave.Transport
                        (ModbusSlave.portName,
                        ModbusSlave.baudRate,
                        ModbusSlave.parity,
                        ModbusSlave.databits,
                        ModbusSlave.stopbits,
                        ModbusSlave.DataDirCtrlEnable,
                        ModbusSlave.enable);
                }
                else
                {
                    // Set on its own because Refresh takes no data-direction argument.
                    ModbusSlave.serialTransport.DataDirCtrlEnable = dataDirCtrlEnable;
                    ModbusSlave.serialTransport.Refresh(baudRate, parity, databits, stopbits, portName, enable);
                }
            }, 
            DispatcherPriority.Normal);
        }
        private void Exit_Click(object? sender, RoutedEventArgs e)
        {
            // The address is stored again here and the CRC choice only here, before the screen
            // removes itself from the Grid held in its Tag.
            ModbusSlave.SlaAddr = SlaAddr.SelectedIndex;
            ModbusSlave.EnableCRC = CRC.IsChecked.Value;
            ModbusSlave.module.IsfileWriteReq = true;
            (Tag as Grid)!.Children.Remove(this);
        }
    }
}
