/*
 * Shows a scrolling window of Modbus frames for either the master or the slave side, fixed at
 * construction. By default it listens to decoded transmit and receive events, and
 * ModbusTransport_Ev formats each frame according to the option checkboxes. Raw swaps those for
 * the serial transport's byte events, which ModbusTransportRaw_Ev handles. Both paths append
 * through LineManagement into a fixed set of MaxLines lines and rewrite MonitorData on the UI
 * thread. The filter combos and Pause write static scheduler state on ModbusMaster, which
 * Exit_Click resets after unsubscribing every handler.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Core;
using System;
using System.Collections.Generic;
using System.IO.Modbus;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Diagnostics
{
    public partial class ModbusMonitor : UserControl
    {
        /// <summary>
        /// Picks which side's events the monitor subscribes to and whether the master-only command
        /// lookups run.
        /// </summary>
        public enum ModbusMonitorTypeDef
        {
            Master,
            Slave
        }

        private enum DirDef
        {
            Xmt,
            Rcv
        }

        /// <summary>
        /// Display options are read for every frame, so changing one shapes only new lines, not
        /// lines already shown.
        /// </summary>
        CheckBox Pause;
        CheckBox TimeStamp;
        CheckBox RawData;
        CheckBox _Hex;
        CheckBox _FC;
        CheckBox _Dta;
        CheckBox _DParm;
        CheckBox _DeviceIdx;
        CheckBox _Label;
        CheckBox _CRC;

        TextBlock MonitorData;
        Button SingleStep;
        /// <summary>
        /// These filters write ModbusMaster scheduler state rather than filtering lines already
        /// received. FilterDevSelections also switches the line layout.
        /// </summary>
        ComboBox FilterSlaAddr;
        CheckBox FilterDev;
        ComboBox FilterDevSelections;
        ComboBox FilterDevIdx;

        ModbusMonitorTypeDef ModbusMonitorType = ModbusMonitorTypeDef.Master;

        /// <summary>
        /// Capacity of the scrolling window; once this many lines are held, the oldest is dropped
        /// for each new one.
        /// </summary>
        int MaxLines = 21;
        /// <summary>
        /// Count of filled lines, from 0 to MaxLines. It stops growing once the window is full.
        /// </summary>
        int lineIdx = 0;
        string[] RawTxtLines;
        /// <summary>
        /// Builds no controls and subscribes to nothing; only the typed constructor builds a
        /// working monitor.
        /// </summary>
        public ModbusMonitor()
        {
            InitializeComponent();
        }
        public ModbusMonitor(ModbusMonitorTypeDef _ModbusMonitorType)
        {
            // Set before the subscriptions below, which choose master or slave events from it.
            ModbusMonitorType = _ModbusMonitorType;
            InitializeComponent();

            // display options and scheduler filters above the frame list; the frames come decoded from the master's or the slave's events
            RawTxtLines = new string[MaxLines];
            Pause = Utils.UI.CheckBox(1, 2, BaseGrid, Utils.UI.GridType.Setup, "Pause");
            TimeStamp = Utils.UI.CheckBox(1, 8, BaseGrid, Utils.UI.GridType.Setup, "Time");
            RawData = Utils.UI.CheckBox(1, 14, BaseGrid, Utils.UI.GridType.Setup, "Raw");
            _Hex = Utils.UI.CheckBox(1, 20, BaseGrid, Utils.UI.GridType.Setup, "Hex");
            _CRC = Utils.UI.CheckBox(1, 26, BaseGrid, Utils.UI.GridType.Setup, "CRC");
            _FC = Utils.UI.CheckBox(3, 2, BaseGrid, Utils.UI.GridType.Setup, "FC");
            _Dta = Utils.UI.CheckBox(3, 8, BaseGrid, Utils.UI.GridType.Setup, "Data");
            _DParm = Utils.UI.CheckBox(3, 14, BaseGrid, Utils.UI.GridType.Setup, "Parm");
            _DeviceIdx = Utils.UI.CheckBox(3, 20, BaseGrid, Utils.UI.GridType.Setup, "Dev Idx");
            _Label = Utils.UI.CheckBox(3, 26, BaseGrid, Utils.UI.GridType.Setup, "Label");
            SingleStep = Utils.UI.Button(1, 34, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Step");
            // Stays hidden until Pause is checked on a master monitor.
            SingleStep.IsVisible = false;

            string[] theme = new string[] { "IBase", "ISetup", "IStd" };
            string[] cbTheme = new string[] { "IBase", "ISetup" };
            // All is inserted at index 0, so FilterSlaAddr_SelectionChanged uses the combo's
            // SelectedIndex directly as the filter value.
            List<string> sla = Utils.UI.ListIdx(247, true);
            sla.Insert(0, "All");
            List<string> devs = new List<string>();
            devs.Add("All");
            // Starts at 1 so that combo index i, after All, names RegDeviceDef value i, which is
            // the cast FilterDevSelections_SelectionChanged relies on. Device 0 is never offered.
            for (int i = 1; i < ModbusMaster.devices.Length; i++)
            {
                devs.Add(((ModbusMaster.RegDeviceDef)i).ToString());
            }
            List<string> devIdx = Utils.UI.ListIdx(Core.Zone.MaxZones, true);
            devIdx.Insert(0, "All");
            Utils.UI.TextBlock(6, 2, BaseGrid, theme, "Sla", 1, 3, 60);
            FilterSlaAddr = Utils.UI.ComboBox(5, 5, BaseGrid, sla, cbTheme);
            Utils.UI.TextBlock(6, 11, BaseGrid, theme, "Device", 1, 4, 80);
            FilterDevSelections = Utils.UI.ComboBox(5, 15, BaseGrid, devs, cbTheme, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 220);
            FilterDevIdx = Utils.UI.ComboBox(5, 27, BaseGrid, devIdx, cbTheme);
            // Shown only while a specific device is selected.
            FilterDevIdx.IsVisible = false;
            // MonitorData is the only line view, and every frame rewrites its whole text.
            MonitorData = Utils.UI.TextBlock(9, 2, BaseGrid, new string[] { "IBase", "ISetup", "IMin" }, "", 21, 46, 920);

            RawData.Click += RawData_Tapped;
            Pause.Click += Pause_Checked;
            SingleStep.Click += SingleStep_Click;
            FilterSlaAddr.SelectionChanged += FilterSlaAddr_SelectionChanged;
            FilterDevSelections.SelectionChanged += FilterDevSelections_SelectionChanged;
            FilterDevIdx.SelectionChanged += FilterDevIdx_SelectionChanged;
            // Only one side's decoded events are attached. Exit_Click removes all four anyway,
            // which has no effect for handlers never added.
            if (ModbusMonitorType == ModbusMonitorTypeDef.Master)
            {
                ModbusMaster.MasterXmitEv += ModbusMaster_MasterXmitEv;
                ModbusMaster.MasterRcvdEv += ModbusMaster_MasterRcvdEv;
            }
            else
            {
                ModbusSlave.SlaveXmitEv += ModbusSlave_SlaveXmitEv;
                ModbusSlave.SlaveRcvdEv += ModbusSlave_SlaveRcvdEv;
            }
        }

        /// <summary>
        /// Swaps feeds so that only one of the decoded or raw pair is attached at a time, which
        /// keeps each frame from being shown twice. Hidden options keep their check state, and the
        /// raw handler still reads Hex and Time, so boxes checked before switching still shape raw
        /// lines.
        /// </summary>
        private void RawData_Tapped(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RawData.IsChecked == true)
                {
                    if (ModbusMonitorType == ModbusMonitorTypeDef.Master)
                    {
                        ModbusMaster.MasterXmitEv -= ModbusMaster_MasterXmitEv;
                        ModbusMaster.MasterRcvdEv -= ModbusMaster_MasterRcvdEv;
                        ModbusMaster.serialTransport.RcvEv += ModbusMaster_MasterRcvdRawEv;
                        ModbusMaster.serialTransport.XmtEv += ModbusMaster_MasterXmitRawEv;
                    }
                    else
                    {
                        ModbusSlave.SlaveXmitEv -= ModbusSlave_SlaveXmitEv;
                        ModbusSlave.SlaveRcvdEv -= ModbusSlave_SlaveRcvdEv;
                        ModbusSlave.serialTransport.RcvEv += ModbusSlave_SlaveRcvdRawEv;
                        ModbusSlave.serialTransport.XmtEv += ModbusSlave_SlaveXmitRawEv;
                    }
                }
                else
                {
                    if (ModbusMonitorType == ModbusMonitorTypeDef.Master)
                    {
                        ModbusMaster.serialTransport.RcvEv -= ModbusMaster_MasterRcvdRawEv;
                        ModbusMaster.serialTransport.XmtEv -= ModbusMaster_MasterXmitRawEv;
                        ModbusMaster.MasterXmitEv += ModbusMaster_MasterXmitEv;
                        ModbusMaster.MasterRcvdEv += ModbusMaster_MasterRcvdEv;
                    }
                    else
                    {
                        ModbusSlave.serialTransport.RcvEv -= ModbusSlave_SlaveRcvdRawEv;
                        ModbusSlave.serialTransport.XmtEv -= ModbusSlave_SlaveXmitRawEv;
                        ModbusSlave.SlaveXmitEv += ModbusSlave_SlaveXmitEv;
                        ModbusSlave.SlaveRcvdEv += ModbusSlave_SlaveRcvdEv;
                    }
                }
                // Decoded-only options are hidden in raw mode because ModbusTransportRaw_Ev prints
                // just direction, optional time and bytes.
                _Hex.IsVisible = !RawData.IsChecked.Value;
                TimeStamp.IsVisible = !RawData.IsChecked.Value;
                _CRC.IsVisible = !RawData.IsChecked.Value;
                _FC.IsVisible = !RawData.IsChecked.Value;
                _Dta.IsVisible = !RawData.IsChecked.Value;
                _DParm.IsVisible = !RawData.IsChecked.Value;
                _DeviceIdx.IsVisible = !RawData.IsChecked.Value;
                _Label.IsVisible = !RawData.IsChecked.Value;
            }
            catch { }

        }

        /// <summary>
        /// Index 0 clears scheduler filtering; any other index becomes the slave address, so index
        /// 5 filters slave 5. SchFilter holds one mode, so this replaces any device filter, and a
        /// slave monitor writes the master's filter too.
        /// </summary>
        private void FilterSlaAddr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = (ComboBox)sender;
            if (FilterSlaAddr.SelectedIndex == 0)
            {
                ModbusMaster.SchFilter = ModbusMaster.SchFilterDef.noFilter;
            }
            else
            {
                ModbusMaster.SchFilter = ModbusMaster.SchFilterDef.SchedulerSlaFilter;
                ModbusMaster.SchFilterSla = FilterSlaAddr.SelectedIndex;
            }
        }

        /// <summary>
        /// Both combos share SchFilter, so the last change wins, and choosing All here also clears
        /// a slave filter. Index 0 also makes ModbusTransport_Ev print whole frames instead of
        /// command, slave and register.
        /// </summary>
        private void FilterDevSelections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = (ComboBox)sender;
            if (cb.SelectedIndex == 0)
            {
                ModbusMaster.SchFilter = ModbusMaster.SchFilterDef.noFilter;
                FilterDevIdx.IsVisible = false;
            }
            else
            {
                FilterDevIdx.IsVisible = true;
                ModbusMaster.SchFilter = ModbusMaster.SchFilterDef.DeviceFilter;
                ModbusMaster.SchFilterDev = (ModbusMaster.RegDeviceDef)FilterDevSelections.SelectedIndex;
            }
        }

        /// <summary>
        /// Index 0 stands for All; other indexes are passed unchanged.
        /// </summary>
        private void FilterDevIdx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = (ComboBox)sender;
            ModbusMaster.SchFilterDevIdx = cb.SelectedIndex;
        }

        /// <summary>
        /// Only a master monitor locks the scheduler index and offers Step. On a slave monitor,
        /// Pause only stops raw lines, since ModbusTransport_Ev never checks it.
        /// </summary>
        private void Pause_Checked(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            if (ModbusMonitorType == ModbusMonitorTypeDef.Master)
            {
                SingleStep.IsVisible = (bool)cb.IsChecked;
                ModbusMaster.SchIdxLock = (bool)cb.IsChecked;
            }
        }

        /// <summary>
        /// Reachable only while paused on a master monitor, because the button is hidden otherwise.
        /// </summary>
        private void SingleStep_Click(object sender, RoutedEventArgs e)
        {

            ModbusMaster.Step();
        }

        /// <summary>
        /// Master events carry a command index, from which the slave and register addresses are
        /// looked up.
        /// </summary>
        private void ModbusMaster_MasterRcvdEv(byte[] buf, byte[] Dat, int CmdIdx)
        {
            ModbusTransport_Ev(DirDef.Rcv, buf, Dat, ModbusMaster.SlaAddr(CmdIdx), ModbusMaster.RegAddr(CmdIdx), CmdIdx);
        }
        private void ModbusMaster_MasterXmitEv(byte[] buf, byte[] Dat, int CmdIdx)
        {
            ModbusTransport_Ev(DirDef.Xmt, buf, Dat, ModbusMaster.SlaAddr(CmdIdx), ModbusMaster.RegAddr(CmdIdx), CmdIdx);
        }

        /// <summary>
        /// Slave events carry the addresses directly, and CmdIdx keeps its default of 0.
        /// </summary>
        private void ModbusSlave_SlaveRcvdEv(byte[] buf, byte[] Dat, int SlaAddr, int RegAddr)
        {
            ModbusTransport_Ev(DirDef.Rcv, buf, Dat, SlaAddr, RegAddr);
        }

        private void ModbusSlave_SlaveXmitEv(byte[] buf, byte[] Dat, int SlaAddr, int RegAddr)
        {
            ModbusTransport_Ev(DirDef.Xmt, buf, Dat, SlaAddr, RegAddr);
        }

        /// <summary>
        /// Formatting runs on the UI thread because it reads checkboxes and writes MonitorData; as
        /// async void, callers do not wait for it.
        /// </summary>
        private async void ModbusTransport_Ev(DirDef dir, byte[] buf, byte[] Dat, int SlaAddr, int RegAddr, int CmdIdx = 0)
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // X prints bytes in uppercase hex and the empty format prints decimal, so the byte
                // 26 shows as 1A or 26.
                string HexFormat = "";
                if (_Hex.IsChecked == true)
                {
                    HexFormat = "X";
                }
                string str = "";
                if (dir == DirDef.Xmt) str = "XMT>>";
                else str = "RCV<<";

                if (TimeStamp.IsChecked == true)
                {
                    DateTime dtm = Utils.RTC.Now;
                    str = str + " [" + dtm.ToString("G") + "] ,";
                }

                // With no device filter, the whole frame is listed. With one, the line shows the
                // 1-based command index and both addresses, so command index 4 prints as 5.
                if (FilterDevSelections.SelectedIndex == 0)
                {
                    str = str + "[";
                    for (int i = 0; i < buf.Length; i++)
                    {
                        str = str + buf[i].ToString(HexFormat) + ",";
                    }
                    str = str + "]";
                }
                else
                {
                    // show device specific stuff
                    str = str + (CmdIdx + 1).ToString(HexFormat)
                            + "," + SlaAddr.ToString(HexFormat)
                            + "," + RegAddr.ToString(HexFormat);

                }

                if (_FC.IsChecked == true)
                {
                    // Byte 1 of a Modbus frame is the function code, named through FCDef, so the
                    // frame must hold at least two bytes.
                    str = str + "," + ((FCDef)buf[1]).ToString();
                }
                if (_Dta.IsChecked == true)
                {
                    str = str + " [<" + (Dat.Length).ToString() + ">";
                    for (int i = 0; i < Dat.Length; i++)
                    {
                        str = str + Dat[i].ToString(HexFormat) + ",";
                    }
                    str = str + "]";

                }
                // show CRC 16 if selected
                if (_CRC.IsChecked == true)
                {
                    // The last two frame bytes are printed in frame order as the CRC. The parse
                    // round-trip yields each byte's own value.
                    int CRCHi = int.Parse(buf[buf.Length - 2].ToString());
                    int CRCLo = int.Parse(buf[buf.Length - 1].ToString());
                    str = str + "<" + (CRCHi).ToString(HexFormat) + "," + (CRCLo).ToString(HexFormat) + ">";
                }

                // Add R/W command specific description
                if (ModbusMonitorType == ModbusMonitorTypeDef.Master)
                {
                    // Parameter type, 1-based device index and label come from the master's
                    // command table at CmdIdx. They are skipped on a slave monitor, where CmdIdx
                    // is always 0.
                    if (_DParm.IsChecked == true)
                    {
                        str = str + " - " + Core.ModbusMaster.devices[(int)Core.ModbusMaster.Cmd[CmdIdx].Device].deviceParm.PType(Core.ModbusMaster.Cmd[CmdIdx].ParmIdx);
                    }
                    if (_DeviceIdx.IsChecked == true)
                    {
                        str = str + " - " + (Core.ModbusMaster.Cmd[CmdIdx].Idx + 1).ToString();
                    }
                    if (_Label.IsChecked == true)
                    {
                        str = str + " - " + Core.ModbusMaster.Label(CmdIdx);
                    }
                }

                // Manage monitor data text
                str = LineManagement(str);
                MonitorData.Text = str;
            }, DispatcherPriority.Normal);
        }
        /// <summary>
        /// Fills lines until MaxLines, then shifts every line up one and writes the newest last;
        /// with 21 lines, the 22nd entry drops the first. The whole text is rebuilt on each call,
        /// with every line ending in CRLF.
        /// </summary>
        private string LineManagement(string Str)
        {
            if (lineIdx < MaxLines)
            {
                RawTxtLines[lineIdx] = Str;
                lineIdx++;
            }
            else
            {
                // Make space for new line entry
                for (int i = 0; i < MaxLines - 1; i++)
                {
                    RawTxtLines[i] = RawTxtLines[i + 1];
                }
                RawTxtLines[MaxLines - 1] = Str;
            }
            string txt = "";
            for (int i = 0; i < lineIdx; i++)
            {
                txt = txt + RawTxtLines[i] + "\r\n";
            }

            return txt;
        }

        /// <summary>
        /// Resetting lineIdx makes the next frame start again at the top.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {

            for (int i = 0; i < MaxLines; i++)
            {
                RawTxtLines[i] = string.Empty;
            }
            MonitorData.Text = string.Empty;
            lineIdx = 0;
        }

        /// <summary>
        /// Raw transport events carry only the bytes on the line, so no addresses or command index
        /// can be shown.
        /// </summary>
        private void ModbusSlave_SlaveXmitRawEv(byte[] buf)
        {
            ModbusTransportRaw_Ev(DirDef.Xmt, buf);
        }

        private void ModbusSlave_SlaveRcvdRawEv(byte[] buf)
        {
            ModbusTransportRaw_Ev(DirDef.Rcv, buf);
        }

        private void ModbusMaster_MasterXmitRawEv(byte[] buf)
        {
            ModbusTransportRaw_Ev(DirDef.Xmt, buf);
        }

        private void ModbusMaster_MasterRcvdRawEv(byte[] buf)
        {
            ModbusTransportRaw_Ev(DirDef.Rcv, buf);

        }

        /// <summary>
        /// Frames that arrive while Pause is checked are dropped, not buffered.
        /// </summary>
        private async void ModbusTransportRaw_Ev(DirDef dir, byte[] buf)
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (Pause.IsChecked == false)
                {
                    string HexFormat = "";
                    if (_Hex.IsChecked == true)
                    {
                        HexFormat = "X";
                    }
                    string str = "";
                    if (dir == DirDef.Xmt) str = "XMT>>";
                    else str = "RCV<<";
                    if (TimeStamp.IsChecked == true)
                    {
                        DateTime dtm = Utils.RTC.Now;
                        str = str + " [" + dtm.ToString("G") + "] ,";
                    }
                    str = str + "[";
                    for (int i = 0; i < buf.Length; i++)
                    {
                        str = str + buf[i].ToString(HexFormat) + ",";
                    }
                    str = str + "]";

                    // Manage monitor data text
                    str = LineManagement(str);
                    MonitorData.Text = str;
                }
            }, DispatcherPriority.Normal);

        }

        /// <summary>
        /// Removes every handler, whichever side and mode was used. The null checks cover a side
        /// whose serial transport is not set.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ModbusMaster.MasterXmitEv -= ModbusMaster_MasterXmitEv;
            ModbusMaster.MasterRcvdEv -= ModbusMaster_MasterRcvdEv;
            ModbusSlave.SlaveXmitEv -= ModbusSlave_SlaveXmitEv;
            ModbusSlave.SlaveRcvdEv -= ModbusSlave_SlaveRcvdEv;
            if (ModbusMaster.serialTransport != null)
            {
                ModbusMaster.serialTransport.RcvEv -= ModbusMaster_MasterRcvdRawEv;
                ModbusMaster.serialTransport.XmtEv -= ModbusMaster_MasterXmitRawEv;
            }
            if (ModbusSlave.serialTransport != null)
            {
                ModbusSlave.serialTransport.RcvEv -= ModbusSlave_SlaveRcvdRawEv;
                ModbusSlave.serialTransport.XmtEv -= ModbusSlave_SlaveXmitRawEv;
            }

            // Restore some stuff 
            ModbusMaster.SchIdxLock = false;
            // Lock and filter mode are reset so the scheduler runs unlocked and unfiltered after
            // closing. The slave, device and index filter values stay as last set.
            ModbusMaster.SchFilter = ModbusMaster.SchFilterDef.noFilter;

            // Tag must hold the parent Grid; removing this control from it takes the monitor out
            // of the layout.
            AvaloniaList<Control> ContentCollection = ((Grid)(this.Tag)).Children;
            ContentCollection.Remove(this);
        }
    }
}
