/*
 * Live status page for the PV channels of one chosen module. A Block lists the modules, and one
 * row per channel shows the DAC value, the timer and the enable mark. Each Modules heartbeat
 * refreshes the rows from PV.cfg for the selected module. The same heartbeat relabels every module
 * entry with the comms state of the PV8 device and the IO device. Choosing a module only changes
 * PVModuleIdx, and the rows follow on the next heartbeat.
 */
namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.PV
{
    using Avalonia.Controls;
    using Avalonia.Interactivity;
    using Avalonia.Threading;
    using Core;

    public partial class Status : UserControl
    {
        private TextBlock[] PVId;
        private TextBlock[] PVDAC;
        private TextBlock[] PVTmr;
        private TextBlock[] PVEnabel;
        private Block PVModule;
        /// <summary>
        /// Module index used as the first dimension of the PV.cfg arrays. It starts at the first
        /// module.
        /// </summary>
        private int PVModuleIdx = 0;

        public Status()
        {
            this.InitializeComponent();

            // module pick, then one row per port: port, DAC, timer, enable; the heartbeat fills them and the modules' comms
            string[] theme = new string[] { "IBase", "ISetup", "IStd" };
            PVModule = new Block(Utils.UI.ListIdx(PV.MaxModule, true, "PV #"), false, false, 600);
            PVModule.BlockIdxIdxChanged += PVModule_BlockIdxIdxChanged;
            Utils.UI.Block(PVModule, 3, 2, BaseGrid);
            PVId = new TextBlock[PV.MaxPvChPerModule];
            PVDAC = new TextBlock[PV.MaxPvChPerModule];
            PVTmr = new TextBlock[PV.MaxPvChPerModule];
            PVEnabel = new TextBlock[PV.MaxPvChPerModule];
            for (int i = 0; i < PV.MaxPvChPerModule; i++)
            {
                // Channel i goes on grid row 8 + i and is labelled from 1, so index 0 shows
                // "Ch#1".
                PVId[i] = Utils.UI.TextBlock(8 + i, 2, BaseGrid, theme, "Ch#" + (i + 1), 0, 3);
                PVDAC[i] = Utils.UI.TextBlock(8 + i, 5, BaseGrid, theme, "", 0, 5);
                PVTmr[i] = Utils.UI.TextBlock(8 + i, 10, BaseGrid, theme, "", 0, 5);
                PVEnabel[i] = Utils.UI.TextBlock(8 + i, 15, BaseGrid, theme, "", 0, 5);
            }
            Modules.EvHeartbeat += App_Heartbeat;
        }
        private void PVModule_BlockIdxIdxChanged(int Idx, int BlockItems)
        {
            PVModuleIdx = Idx;
        }
        private void Exit_Click(object? sender, RoutedEventArgs e)
        {
            // The handler is detached before removal, so the heartbeat no longer updates this
            // control.
            Modules.EvHeartbeat -= App_Heartbeat;
            (Tag as Grid)!.Children.Remove(this);
        }
        private void App_Heartbeat()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                for (int i = 0; i < PV.MaxPvChPerModule; i++)
                {
                    PVDAC[i].Text = PV.cfg.PortStatus[PVModuleIdx, i].dac.ToString();
                    PVTmr[i].Text = PV.cfg.PortStatus[PVModuleIdx, i].Tmr.ToString();
                    // "√" marks an enabled channel and "x" marks a disabled one.
                    if (PV.cfg.Pv[PVModuleIdx, i].Enable) PVEnabel[i].Text = "√"; else PVEnabel[i].Text = "x";
                }
                // Each module label becomes "PV #n" plus the PV8 comms mark and the IO comms mark.
                // For example, "PV #2 √/x" means the PV8 link is up and the IO link is down.
                for (int i = 0; i < ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.i_PV8].monitor.Max; i++)
                {
                    string s = "PV #" + (i + 1).ToString();
                    if (ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.i_PV8].monitor.IsComms(i))
                    {
                        s += " √/";
                    }
                    else
                    {
                        s += " x/";
                    }
                    // An IO comms mark is shown only for indexes the IO device monitors. Indexes
                    // beyond that get "na".
                    if (i < ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.i_IO_R16_R10i8].monitor.Max)
                    {
                        if (ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.i_IO_R16_R10i8].monitor.IsComms(i))
                        {
                            s += "√";
                        }
                        else
                        {
                            s += "x";
                        }
                    }
                    else
                    {
                        s += "na";
                    }
                    PVModule.BlockContent(i, s);
                }
            }, 
            DispatcherPriority.Normal);
        }

        private void Help_Click(object? sender, RoutedEventArgs e)
        {
        }
    }
}
