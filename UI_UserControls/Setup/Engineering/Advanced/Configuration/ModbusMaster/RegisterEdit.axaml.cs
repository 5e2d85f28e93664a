/*
 * Edits one entry of the shared ModbusMaster.Cmd table, chosen by CmdIdx, through controls built
 * in code on BaseGrid. Each selection handler writes its value straight into that entry, then
 * calls RefreshParms and/or RefreshRegandData. These re-derive the slave and register address,
 * label, function code and which optional controls are shown, all from the selected device's
 * parameter description. While open, the control listens to the master's transmit, receive and
 * serial-receive events to show raw frames and the outcome of Test, Retrieve and Assign.
 * Exit_Click unsubscribes, stores the remaining fields, raises EvCmdChanged and removes the
 * control from the Grid held in Tag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System.Collections.Generic;
using System.IO.Modbus;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.ModbusMaster
{
    using ModbusMaster = Core.ModbusMaster;

    public partial class RegisterEdit : UserControl
    {
        /// <summary>
        /// Controls assigned in _RegisterEdit through the Utils.UI helpers; every handler and
        /// refresh method assumes that has already run.
        /// </summary>
        TextBlock SlaAddr = null;
        ComboBox FC = null;
        TextBlock RegAddr = null;
        private ComboBox Device = null;
        private ComboBox DIdx = null;
        private ComboBox ParmIdx = null;
        private ComboBox ParmIdxIdx = null;
        private ComboBox ParmDelay = null;
        private ComboBox ParmData = null;
        TextBlock Label = null;
        private CheckBox Enable = null;
        Button AssignNewRHSlaAddr = null;
        Button RetrieveNewRHSlaAddr = null;
        Button TestSlaAddr = null;
        TextBlock RetrievedRHSlaAddr = null;
        TextBlock RhMessage = null;
        TextBlock Message = null;
        /// <summary>
        /// Edits the command's LabelPostFix; its Changed event writes the text back into Cmd.
        /// </summary>
        KeyPad keypad = null;
        TextBlock Xmt = null;
        TextBlock Rcv = null;
        TextBlock Label_DataIdx = null;
        TextBlock Label_Delay = null;
        TextBlock Label_ParmIdxIdx = null;

        /// <summary>
        /// Signature of EvCmdChanged, raised without arguments once Exit_Click has stored the
        /// edited fields.
        /// </summary>
        public delegate void CmdChanged();

        /// <summary>
        /// Records which button sent the last request, so SerialTransport_RcvEv can word its
        /// message for the reply.
        /// </summary>
        enum XmitCmdDef
        {
            Undef,
            RetrieveAddr,
            AssignAddr,
            Test
        }
        XmitCmdDef XmitCmd = XmitCmdDef.Undef;
        public event CmdChanged EvCmdChanged;
        /// <summary>
        /// True while the refresh methods set selections in code; every selection handler checks it
        /// so those changes are not written back into Cmd and do not start another refresh.
        /// </summary>
        bool ProtectParmSelection = false;
        /// <summary>
        /// Zero-based index into ModbusMaster.Cmd; the header shows it plus one, so index 0 reads
        /// "Register 1".
        /// </summary>
        int CmdIdx = 0;

        /// <summary>
        /// With no argument the screen edits command 0.
        /// </summary>
        public RegisterEdit()
        {
            _RegisterEdit();
        }
        public RegisterEdit(int _CmdIdx)
        {
            CmdIdx = _CmdIdx;
            _RegisterEdit();
        }

        /// <summary>
        /// Builds every control, fills it from Cmd[CmdIdx], and only then hooks up handlers and the
        /// master's events.
        /// </summary>
        public void _RegisterEdit()
        {
            InitializeComponent();

            // the command's fields, shown before their handlers are attached; the scheduler is held while the screen is open
            WinHeader.Text = "Register " + (CmdIdx + 1).ToString();
            string[] theme = new string[] { "IBase", "ISetup", "IStd" };
            string[] cbTheme = new string[] { "IBase", "ISetup" };
            // Names come from casting each array index to RegDeviceDef, so a combo index, a
            // devices index and an enum value are the same number; Device_SelectionChanged and the
            // refresh methods rely on that.
            List<string> devs = new List<string>();
            for (int i = 0; i < ModbusMaster.devices.Length; i++)
            {
                devs.Add(((ModbusMaster.RegDeviceDef)i).ToString());
            }
            Utils.UI.TextBlock(7, 2, BaseGrid, theme, "Device");
            Device = Utils.UI.ComboBox(6, 7, BaseGrid, devs, cbTheme, (int)ModbusMaster.Cmd[CmdIdx].Device, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 240);
            Utils.UI.TextBlock(7, 24, BaseGrid, theme, "Idx");
            // Starts empty; RefreshParms fills it from the device's monitor.Max.
            DIdx = Utils.UI.ComboBox(6, 30, BaseGrid, new List<string>(), cbTheme);
            Utils.UI.TextBlock(10, 2, BaseGrid, theme, "Parm");
            // Starts empty; RefreshParms loads the selected device's parameter types into it.
            ParmIdx = Utils.UI.ComboBox(9, 7, BaseGrid, new List<string>(), cbTheme, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 240);
            Label_ParmIdxIdx = Utils.UI.TextBlock(10, 24, BaseGrid, theme, "Parm Idx");
            ParmIdxIdx = Utils.UI.ComboBox(9, 30, BaseGrid, Utils.UI.ListIdx(40, false), cbTheme, ModbusMaster.Cmd[CmdIdx].ParmIdxIdx);
            Utils.UI.TextBlock(13, 2, BaseGrid, theme, "FC");
            FC = Utils.UI.ComboBox(12, 7, BaseGrid, Utils.Enumeration.GetEnumList<FC_CmdDef>(), cbTheme, (int)ModbusMaster.Cmd[CmdIdx].FC, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 240);
            Label_DataIdx = Utils.UI.TextBlock(13, 24, BaseGrid, theme, "Data");
            ParmData = Utils.UI.ComboBox(12, 30, BaseGrid, Utils.UI.ListIdx(256, false), cbTheme, ModbusMaster.Cmd[CmdIdx].ParmData);
            Utils.UI.TextBlock(16, 2, BaseGrid, theme, "Sla Addr");
            SlaAddr = Utils.UI.TextBlock(16, 7, BaseGrid, theme, "", 1, 4, 60);
            Utils.UI.TextBlock(16, 12, BaseGrid, theme, "Reg Addr");
            RegAddr = Utils.UI.TextBlock(16, 17, BaseGrid, theme, "", 1, 4, 60);
            Label_Delay = Utils.UI.TextBlock(16, 24, BaseGrid, theme, "Delay (min)");
            ParmDelay = Utils.UI.ComboBox(15, 30, BaseGrid, Utils.UI.ListIdx(61, false), cbTheme, ModbusMaster.Cmd[CmdIdx].ParmDelay);
            Label = Utils.UI.TextBlock(19, 2, BaseGrid, theme, "", 1, 20, 400);
            Enable = Utils.UI.CheckBox(19, 24, BaseGrid, Utils.UI.GridType.Setup, "Enable", 0, 0, 0, null, ModbusMaster.Cmd[CmdIdx].Enable);
            Xmt = Utils.UI.TextBlock(23, 2, BaseGrid, theme, "", 1, 44, 880);
            Rcv = Utils.UI.TextBlock(24, 2, BaseGrid, theme, "", 1, 44, 880);
            Message = Utils.UI.TextBlock(25, 2, BaseGrid, theme, "", 1, 20, 400);
            RhMessage = Utils.UI.TextBlock(25, 24, BaseGrid, theme, "STH01: retrieve / assign its address", 1, 20, 400);
            RetrievedRHSlaAddr = Utils.UI.TextBlock(21, 12, BaseGrid, theme, "", 1, 4, 60);
            TestSlaAddr = Utils.UI.Button(21, 2, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Test");
            RetrieveNewRHSlaAddr = Utils.UI.Button(21, 7, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Retrieve");
            AssignNewRHSlaAddr = Utils.UI.Button(21, 16, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Assign");
            keypad = new KeyPad(ModbusMaster.Cmd[CmdIdx].LabelPostFix, 0, false, false, BaseGrid, 27, 1);

            // RefreshParms runs first because it loads the parameter list and clamps ParmIdx,
            // which RefreshRegandData then uses to look up rw, rFC and isDelay.
            RefreshParms();
            RefreshRegandData();

            Device.SelectionChanged += Device_SelectionChanged;
            DIdx.SelectionChanged += DIdx_SelectionChanged;
            ParmIdx.SelectionChanged += ParmIdx_SelectionChanged;
            ParmIdxIdx.SelectionChanged += ParmIdxIdx_SelectionChanged;
            FC.SelectionChanged += FC_SelectionChanged;
            ParmData.SelectionChanged += ParmData_SelectionChanged;
            TestSlaAddr.Click += TestSlaAddr_Click;
            RetrieveNewRHSlaAddr.Click += RetrieveNewRHSlaAddr_Click;
            AssignNewRHSlaAddr.Click += AssignNewRHSlaAddr_Click;
            keypad.Changed += Keypad_Changed;
            // These are events on the shared master, so the subscriptions outlive the screen
            // unless Exit_Click removes them.
            ModbusMaster.MasterXmitEv += ModbusMaster_MasterXmitEv;
            ModbusMaster.MasterRcvdEv += ModbusMaster_MasterRcvdEv;
            ModbusMaster.serialTransport.RcvEv += SerialTransport_RcvEv;
            ModbusMaster.SchIdxLock = true;
        }

        /// <summary>
        /// Replies arrive through the serial transport and are marshalled onto the UI thread before
        /// any control is touched. For RetrieveAddr the first reply byte is the device's current
        /// slave address and is copied into RetrievedRHSlaAddr for a later Assign.
        /// </summary>
        private async void SerialTransport_RcvEv(byte[] buf)
        {
            await Dispatcher.UIThread.InvokeAsync(delegate
            {
                if (XmitCmd == XmitCmdDef.RetrieveAddr)
                {
                    Message.Text = "Salve Address " + buf[0].ToString();
                    RetrievedRHSlaAddr.Text = buf[0].ToString();
                } else if (XmitCmd == XmitCmdDef.AssignAddr)
                {
                    Message.Text = "Salve Address Assigned";
                } else if (XmitCmd == XmitCmdDef.Test)
                {
                    Message.Text = "Xmit & Rcv Successful";
                }
                // Cleared after every reply, so a later unrelated frame is not reported as another
                // success.
                XmitCmd = XmitCmdDef.Undef;

            }, DispatcherPriority.Normal);
        }

        void DIdx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ProtectParmSelection == false)
            {
                ModbusMaster.Cmd[CmdIdx].Idx = DIdx.SelectedIndex;
                RefreshRegandData();
            }
        }
        void FC_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ProtectParmSelection == false)
            {
                ModbusMaster.Cmd[CmdIdx].FC = (FC_CmdDef)FC.SelectedIndex;
                RefreshRegandData();
            }

        }

        /// <summary>
        /// Stores the value only; no refresh follows.
        /// </summary>
        void ParmData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ProtectParmSelection == false)
            {
                ModbusMaster.Cmd[CmdIdx].ParmData = ParmData.SelectedIndex;
            }
        }
        /// <summary>
        /// The new address is the slave address RefreshRegandData shows for this command; the
        /// current one comes from RetrievedRHSlaAddr, which only a prior Retrieve fills. TryParse
        /// leaves 0 on empty text. Example: retrieved "5", shown "12" sends (5, 12).
        /// </summary>
        void AssignNewRHSlaAddr_Click(object sender, RoutedEventArgs e)
        {
            int NewSalve = 0;
            int.TryParse(SlaAddr.Text, out NewSalve); //New Slave Address
            int CurSalve = 0;
            int.TryParse(RetrievedRHSlaAddr.Text, out CurSalve); //Current Slave Address
            if (NewSalve == CurSalve)
            {
                Message.Text = "New Salve Address is the same as the Current Slave Address"; return;
            }
            // Accepts 1 to 249 inclusive: 0 and 250 are rejected, 249 passes.
            if (NewSalve == 0 || NewSalve > 249)
            {
                Message.Text = "Salve Address must be greater than 0 and less than 249"; return;
            }
            Message.Text = "";
            // Set before sending so the reply handler knows this was an assignment.
            XmitCmd = XmitCmdDef.AssignAddr;
            ModbusMaster.DeviceSTH01.XmitDatAssignSlaveAddress(CurSalve, NewSalve);
        }

        /// <summary>
        /// Asks the STH01 for its address; SerialTransport_RcvEv shows the answer.
        /// </summary>
        async void RetrieveNewRHSlaAddr_Click(object sender, RoutedEventArgs e)
        {
            Message.Text = "";
            XmitCmd = XmitCmdDef.RetrieveAddr;
            ModbusMaster.DeviceSTH01.XmitDatRetrieveAddress();
            return;
        }
        /// <summary>
        /// Clears the frame and message lines so only this exchange shows. It then sends the frame
        /// built by the selected device's XmitDat for this command.
        /// </summary>
        async void TestSlaAddr_Click(object sender, RoutedEventArgs e)
        {
            Message.Text = "";
            Rcv.Text = "";
            Xmt.Text = "";
            XmitCmd = XmitCmdDef.Test;
            await ModbusMaster.Xmit(CmdIdx, ModbusMaster.devices[(int)ModbusMaster.Cmd[CmdIdx].Device].XmitDat(CmdIdx));
        }

        /// <summary>
        /// The CmdIdx parameter hides the field and is not read, so frames for any command are
        /// shown. Bytes 1, 3, 2 display as "Rcv:1,3,2," with a trailing comma.
        /// </summary>
        async void ModbusMaster_MasterRcvdEv(byte[] buf, byte[] Dat, int CmdIdx)
        {
            await Dispatcher.UIThread.InvokeAsync(delegate
            {
                string r = "Rcv:";
                for (int i = 0; i < buf.Length; i++)
                {
                    r = r + buf[i].ToString() + ",";
                }
                Rcv.Text = r;
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Same formatting as the receive handler, written to Xmt.
        /// </summary>
        async void ModbusMaster_MasterXmitEv(byte[] buf, byte[] Dat, int CmdIdx)
        {
            await Dispatcher.UIThread.InvokeAsync(delegate
            {
                string r = "Xmt:";
                for (int i = 0; i < buf.Length; i++)
                {
                    r = r + buf[i].ToString() + ",";
                }
                Xmt.Text = r;
            }, DispatcherPriority.Normal);
        }


        /// <summary>
        /// A new device needs RefreshParms before RefreshRegandData, because the stored ParmIdx may
        /// not exist for the new device and RefreshParms resets it to 0.
        /// </summary>
        void Device_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ProtectParmSelection == false)
            {
                ModbusMaster.Cmd[CmdIdx].Device = (ModbusMaster.RegDeviceDef)Device.SelectedIndex;
                RefreshParms();
                RefreshRegandData();
            }
        }
        private void ParmIdx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ProtectParmSelection == false)
            {
                var cmbo = (ComboBox)sender;
                int n = cmbo.SelectedIndex;
                ModbusMaster.Cmd[CmdIdx].ParmIdx = n;
                RefreshRegandData();
            }
        }
        private void ParmIdxIdx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ProtectParmSelection == false)
            {
                var cmbo = (ComboBox)sender;
                int n = cmbo.SelectedIndex;
                ModbusMaster.Cmd[CmdIdx].ParmIdxIdx = n;
                RefreshRegandData();
            }
        }
        /// <summary>
        /// Reads the selected parameter's access type. RW leaves FC free and restores the stored
        /// value. R locks FC to FC23_WRITE_READ when that is the device's rFC, otherwise to index
        /// 1. W locks FC to the device's rFC. Any other access type leaves the current FC selection
        /// as it is.
        /// </summary>
        private void RefreshRegandData()
        {
            ProtectParmSelection = true;
            SlaAddr.Text = ModbusMaster.SlaAddr(CmdIdx).ToString();
            RegAddr.Text = ModbusMaster.RegAddr(CmdIdx).ToString();

            Label_ParmIdxIdx.IsVisible = ModbusMaster.devices[Device.SelectedIndex].IsDeviceParmIdxIdx;
            ParmIdxIdx.IsVisible = ModbusMaster.devices[Device.SelectedIndex].IsDeviceParmIdxIdx;


            Label.Text = ModbusMaster.Label(CmdIdx);
            if (ModbusMaster.devices[Device.SelectedIndex].deviceParm.rw(ModbusMaster.Cmd[CmdIdx].ParmIdx) == ModbusMaster.RW.RW)
            {
                FC.IsEnabled = true;
                FC.SelectedIndex = (int)ModbusMaster.Cmd[CmdIdx].FC;
            }
            else if (ModbusMaster.devices[Device.SelectedIndex].deviceParm.rw(ModbusMaster.Cmd[CmdIdx].ParmIdx) == ModbusMaster.RW.R)
            {
                FC.IsEnabled = false;
                FC.SelectedIndex = ModbusMaster.devices[Device.SelectedIndex].deviceParm.rFC(ModbusMaster.Cmd[CmdIdx].ParmIdx) == FC_CmdDef.FC23_WRITE_READ ? (int)FC_CmdDef.FC23_WRITE_READ : 1; //read (IO, sensor and PV modules read by FC23)
            }
            else if (ModbusMaster.devices[Device.SelectedIndex].deviceParm.rw(ModbusMaster.Cmd[CmdIdx].ParmIdx) == ModbusMaster.RW.W)
            {
                FC.IsEnabled = false;
                FC.SelectedIndex = (int)ModbusMaster.devices[Device.SelectedIndex].deviceParm.rFC(ModbusMaster.Cmd[CmdIdx].ParmIdx);
            }
            // Writes the shown FC back, so for read-only and write-only parameters the stored FC
            // always follows the device description.
            ModbusMaster.Cmd[CmdIdx].FC = (FC_CmdDef)FC.SelectedIndex;

            // The data combo is only offered for RW parameters, and the delay combo only where
            // isDelay is true.
            Label_DataIdx.IsVisible = ModbusMaster.devices[Device.SelectedIndex].deviceParm.rw(ModbusMaster.Cmd[CmdIdx].ParmIdx) == ModbusMaster.RW.RW;
            ParmData.IsVisible = ModbusMaster.devices[Device.SelectedIndex].deviceParm.rw(ModbusMaster.Cmd[CmdIdx].ParmIdx) == ModbusMaster.RW.RW;

            Label_Delay.IsVisible = ModbusMaster.devices[Device.SelectedIndex].deviceParm.isDelay(ModbusMaster.Cmd[CmdIdx].ParmIdx);
            ParmDelay.IsVisible = ModbusMaster.devices[Device.SelectedIndex].deviceParm.isDelay(ModbusMaster.Cmd[CmdIdx].ParmIdx);

            ProtectParmSelection = false;
        }

        /// <summary>
        /// Rebuilds the device-dependent lists and buttons after the device changes or on first
        /// display.
        /// </summary>
        private void RefreshParms()
        {
            ProtectParmSelection = true;

            Message.Text = "";
            if (Device.SelectedIndex == (int)ModbusMaster.RegDeviceDef.STH01RH)
                RhMessage.IsVisible = true;
            else
                RhMessage.IsVisible = false;

            ParmIdx.ItemsSource = ModbusMaster.devices[Device.SelectedIndex].deviceParm.Types();
            Utils.UI.ComboBoxRefresh(ref DIdx, ModbusMaster.devices[Device.SelectedIndex].monitor.Max, ref ModbusMaster.Cmd[CmdIdx].Idx);
            // Keeps the stored parameter only if it exists in the new list. Example: ParmIdx 7
            // with five types resets both the combo and Cmd to 0.
            if (ModbusMaster.Cmd[CmdIdx].ParmIdx < ParmIdx.ItemCount)
                ParmIdx.SelectedIndex = ModbusMaster.Cmd[CmdIdx].ParmIdx;
            else
            {
                ParmIdx.SelectedIndex = 0;
                ModbusMaster.Cmd[CmdIdx].ParmIdx = 0;
            }

            // Retrieve and Assign appear only for STH01RH; Test stays visible for every device.
            if (Device.SelectedIndex == (int)ModbusMaster.RegDeviceDef.STH01RH)
            {
                AssignNewRHSlaAddr.IsVisible = true;
                RetrievedRHSlaAddr.IsVisible = true;
                RetrieveNewRHSlaAddr.IsVisible = true;
            }
            else
            {
                AssignNewRHSlaAddr.IsVisible = false;
                RetrievedRHSlaAddr.IsVisible = false;
                RetrieveNewRHSlaAddr.IsVisible = false;
            }

            keypad.Text = ModbusMaster.Cmd[CmdIdx].LabelPostFix;

            ProtectParmSelection = false;
        }

        /// <summary>
        /// Reads keypad.Text rather than the txt argument, then refreshes so the label shown from
        /// Cmd updates.
        /// </summary>
        private void Keypad_Changed(string txt, int tag)
        {
            ModbusMaster.Cmd[CmdIdx].LabelPostFix = keypad.Text;

            RefreshRegandData();
        }

        /// <summary>
        /// Unsubscribes and releases SchIdxLock first, then saves FC, ParmData, ParmDelay and
        /// Enable. ParmDelay and Enable have no handlers, so their changes are stored only here.
        /// EvCmdChanged fires after Cmd holds the final values, and the control then removes itself
        /// from the Grid in Tag.
        /// </summary>
        void Exit_Click(object sender, RoutedEventArgs e)
        {

            ModbusMaster.MasterXmitEv -= ModbusMaster_MasterXmitEv;
            ModbusMaster.MasterRcvdEv -= ModbusMaster_MasterRcvdEv;
            ModbusMaster.serialTransport.RcvEv -= SerialTransport_RcvEv;

            ModbusMaster.SchIdxLock = false;

            ModbusMaster.Cmd[CmdIdx].FC = (FC_CmdDef)FC.SelectedIndex;
            ModbusMaster.Cmd[CmdIdx].ParmData = ParmData.SelectedIndex;
            ModbusMaster.Cmd[CmdIdx].ParmDelay = ParmDelay.SelectedIndex;
            ModbusMaster.Cmd[CmdIdx].Enable = Enable.IsChecked.Value;
            if (EvCmdChanged != null)
                EvCmdChanged();
            ((Grid)Tag).Children.Remove(this);

        }
    }
}
