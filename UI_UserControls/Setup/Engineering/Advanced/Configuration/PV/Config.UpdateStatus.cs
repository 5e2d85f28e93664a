/*
 * Refreshes the PV configuration page's status labels for the selected PV module, channel and load
 * line. It reads link state from the Modbus master's device monitors. It then builds the
 * reference, flow and output text from the Core.PV configuration arrays, indexed by PVModuleIdx,
 * PVChannelIdx and either PvLLIdx or the active load line. In emulation mode it shows the emulated
 * reference and flow values instead of the live reference text. It finishes by copying the RefEmul
 * value into the selected load line and calling RefreshReferenceHiLo.
 */
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Controls;



namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.PV
{
    public partial class Config : UserControl
    {
        /// <summary>
        /// The handler body is empty, so a Help click changes nothing on this page.
        /// </summary>
        private void Help_Click(object? sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// PVModuleIdx, PVChannelIdx and PvLLIdx must be valid indices into the Core.PV
        /// configuration arrays, or the array reads below throw.
        /// </summary>
        void UpdateStatus()
        {
            if (Core.ModbusMaster.devices[(int)Core.ModbusMaster.RegDeviceDef.PV_module].monitor.IsComms(PVModuleIdx))
            {
                ErrMsgPVComms.Text = "PV Module Comms √";
                // A working link is drawn in black and a lost link in red, both fully opaque.
                ErrMsgPVComms.Foreground = new SolidColorBrush(Colors.Black, 1); //opacity
            }
            else
            {
                ErrMsgPVComms.Text = "PV Module Comms x";
                ErrMsgPVComms.Foreground = new SolidColorBrush(Colors.Red, 1); //opacity
            }
            // The IO module is looked up with the PV module's index. If that index is not below
            // the system's IO module count, the label shows unassigned and the IO monitor is never
            // queried. For example, with two IO modules, PV module index 2 shows "Comms - IO
            // Unassigned".
            if (PVModuleIdx < Core.ModbusMaster.MaxInSystem(Core.ModbusMaster.RegDeviceDef.IO_module))
            {
                if (Core.ModbusMaster.devices[(int)Core.ModbusMaster.RegDeviceDef.IO_module].monitor.IsComms(PVModuleIdx))
                {
                    ErrMsgIOComms.Text = "IO Module Comms √";
                    ErrMsgIOComms.Foreground = new SolidColorBrush(Colors.Blue, 1); //opacity
                }
                else
                {
                    ErrMsgIOComms.Text = "IO Module Comms x";
                    ErrMsgIOComms.Foreground = new SolidColorBrush(Colors.Red, 1); //opacity
                }
            }
            else
            {
                ErrMsgIOComms.Text = "Comms - IO Unassigned";
                ErrMsgIOComms.Foreground = new SolidColorBrush(Colors.Black, 1); //opacity
            }

            string s= "";
            // The flow label is shown if flow is enabled on the selected load line or initial
            // heating is enabled on the port. Its text is filled in further down.
            if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowEnable || Core.PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].Enable)
            {
                FlowMsg.IsVisible = true;

            }
            else
            {
                FlowMsg.IsVisible = false;

            }
            if (Core.PV.Emulate)
            {
                RefEmul.IsVisible = true;
                // In emulation the reference shown comes from the port status RefInput, not from
                // GetRefInput.
                ReferenceMsg.Text = "Emul Ref:  "+Core.PV.cfg.PortStatus[PVModuleIdx, PVChannelIdx].RefInput.ToString();
                if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowEnable || Core.PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].Enable)
                {
                    FlowEmul.IsVisible = true;
                    FlowMsg.Text = "Emul Flow:  " + Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EmulFlowSrc.ToString();
                }
                else
                {
                    FlowEmul.IsVisible = false;
                }
                
            }
            else
            {
                RefEmul.IsVisible = false;
                FlowEmul.IsVisible = false;
                // Load Line
                int load_line = Core.PV.GetActiveLL(PVModuleIdx, PVChannelIdx);
                if (Core.PV.cfg.Pv[PVModuleIdx,PVChannelIdx].Switch == Core.PV.SwitchDef.NONE)
                {
                    HeaderLoadLine.Text = "";
                }
                else
                {
                    // A value of 0 reads as Primary, and any other value reads as Secondary.
                    if (load_line == 0)
                    {
                        HeaderLoadLine.Text = "Active LL: Primary";
                    }
                    else
                    {
                        HeaderLoadLine.Text = "Active LL: Secondary";
                    }
                }
                // Reference message.
                // ref.
                int ii = 0;
                string s4 = "";
                // ii is RefIdx for ZONE and HottestZone for ZONE_HOTTEST, and stays 0 for every
                // other reference type.
                if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, load_line].Ref == Core.PV.IOPvRefDef.ZONE || Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, load_line].Ref == Core.PV.IOPvRefDef.ZONE_HOTTEST)
                {
                    if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, load_line].Ref == Core.PV.IOPvRefDef.ZONE)
                        ii = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, load_line].RefIdx;
                    else
                        ii = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, load_line].HottestZone;
                    if (Core.Zone.ZonePf[ii].FanSpeedMode == Core.Zone.ZnCoolingFanSpeedDef.FIXED_F2 || Core.Zone.ZonePf[ii].FanSpeedMode == Core.Zone.ZnCoolingFanSpeedDef.FIXED_F1 || Core.Zone.ZonePf[ii].FanSpeedMode == Core.Zone.ZnCoolingFanSpeedDef.FIXED_F3)
                    {
                        // F3 is tested before F2 and F1, so the highest set flag wins. If the zone
                        // is in a fixed mode but no flag is set, s4 stays empty.
                        if (Core.Zone.ZonePf[ii].zClF3 == true)
                            s4 = "/Fixed Fan Speed-F3";
                        else if(Core.Zone.ZonePf[ii].zClF2 == true)
                            s4 = "/Fixed Fan Speed-F2";
                        else if (Core.Zone.ZonePf[ii].zClF1 == true)
                            s4 = "/Fixed Fan Speed-F1";
                    }
                }
                // reference type + units
                string s5 = "";
                string s3 = "°C/";
                if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, load_line].Ref == Core.PV.IOPvRefDef.ZONE_HOTTEST)
                {
                    // Zone numbers are shown one-based, so HottestZone 3 displays as "Hottest Zone
                    // #4".
                    s = "Hottest Zone #" + (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, load_line].HottestZone + 1);
                }
                else if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, load_line].Ref == Core.PV.IOPvRefDef.ZONE)
                {
                    s = "Zone #" + (ii + 1);
                }
                else if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, load_line].Ref == Core.PV.IOPvRefDef.AUX_SENSOR)
                {
                    s = "Aux Sr";
                }
                else if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, load_line].Ref == Core.PV.IOPvRefDef.IO_ANALOG)
                {
                    s = "IO P";
                }
                else
                {
                    s = "Manual";
                }
                // measured value.
                int i1 = 0;
                Core.PV.ErrDef err = Core.PV.GetRefInput(PVModuleIdx, PVChannelIdx, load_line, out i1);
                // Example: a ZONE reference with RefIdx 1, input 45 and fixed F2 gives "Zone #2/T
                // 45°C//Fixed Fan Speed-F2". On an error, the error name is appended directly
                // after the label text.
                if (err == Core.PV.ErrDef.NONE)
                    s += "/T " + i1 + s3 + s4 + s5;
                else
                    s += err.ToString();

                // A boundary setup error on the port replaces the whole reference text built
                // above.
                if(Core.PV.cfg.PortStatus[PVModuleIdx, PVChannelIdx].error==Core.PV.ErrDef.INPUT_BOUNDARY_SETUP_ERR)
                {
                    s = "Ref/Out boundary setup Error - check Max settings";
                }

                ReferenceMsg.Text = s;
            }

            // PV Output
            if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowEnable)
            {
                int i2 = 0;
                // i2 is the flow output reference for the selected load line. It is only shown
                // when GetOutputRef returns NONE.
                Core.PV.ErrDef err2 = Core.PV.GetOutputRef(PVModuleIdx, PVChannelIdx, PvLLIdx, out i2);
                if (err2 == Core.PV.ErrDef.NONE)
                {
                    // Init Flow Output mesasge.
                    OutputMsg.Text = "Calc: " + Core.PV.cfg.PortStatus[PVModuleIdx, PVChannelIdx].ReqOutput + "°C DAC: " + Core.PV.cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac + " V: " + Core.PV.DACToV(Core.PV.cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac).ToString("0.##");
                    FlowMsg.Text = "Flow: " + i2 + "°C ";
                }
                else
                {
                    OutputMsg.Text = "";
                    FlowMsg.Text = "Err : " + err2.ToString();
                }
            }
            else
            {
                // Without flow, the flow text is cleared and the output shows only the raw DAC
                // count and its voltage.
                FlowMsg.Text = "";
                // No flow
                OutputMsg.Text = "DAC: " + Core.PV.cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac + " V: " + Core.PV.DACToV(Core.PV.cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac).ToString("0.##");
            }
            // This write runs on every refresh, whatever the Emulate setting. The selected load
            // line's emulated reference therefore follows the RefEmul control even while that
            // control is hidden.
            Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EmulRefInput = (sbyte)RefEmul.Value;// keep updated

            // Called last, after all the status strings have been set.
            RefreshReferenceHiLo();

        }
    }
}
