/*
 * Edits one alarm at a time in Core.Alarms, chosen by the AlarmIdx combo. Refresh copies the
 * selected alarm's message, flags, type, module and index into the controls with init cleared, so
 * the change handlers ignore those updates. Each handler then writes its control straight into the
 * Core.Alarms arrays at AlmIdx and sets ParameterChanged. A shared KeyPad edits the current
 * alarm's message, and Exit_Click asks for a file write only if something changed.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Alarms {

    public partial class Config : UserControl {

        KeyPad kp;

        /// <summary>
        /// Index of the alarm being edited; stays 0 until the user picks another entry in AlarmIdx.
        /// </summary>
        int AlmIdx;

        /// <summary>
        /// False while the constructor or Refresh sets controls, so the selection and checkbox
        /// handlers do not treat those updates as user edits.
        /// </summary>
        bool init = false;
        /// <summary>
        /// Set by any user edit; the edits are already in Core.Alarms, and this only decides
        /// whether Exit_Click requests a file write.
        /// </summary>
        bool ParameterChanged = false;

        public Config() {
            InitializeComponent();
            AlarmIdx.ItemsSource = Utils.UI.ListIdx(Core.Alarms.MaxAlarms, true, "Alarm #");
            // Runs before init is true, so AlarmIdx_SelectionChanged ignores it and AlmIdx keeps
            // its default of 0.
            AlarmIdx.SelectedIndex = 0;
            IO.ItemsSource = Core.IO.ListIO();
            IdxInput.ItemsSource = Core.DigIn.ListDigialInput();
            IdxRelay.ItemsSource = Core.Relay.ListRelay();
            kp = new KeyPad(Core.Alarms.Msg[AlmIdx], AlmIdx, false, false, BaseGrid, 15, 0);
            kp.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            kp.Changed += Kp_Changed;
            Refresh();
        }

        private void AlarmMessage_KeyUp(object sender, KeyEventArgs e) {
            // Each key release copies the whole text box into the current alarm's message.
            Core.Alarms.Msg[AlmIdx] = ((TextBox)sender).Text;
            ParameterChanged = true;
        }

        private void SetupEmail_Click(object sender, RoutedEventArgs e) {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new AlarmsSetupEmail(), 0, 0);
        }
        private void SetupSMS_Click(object sender, RoutedEventArgs e) {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new AlarmsSetupSMS(), 0, 0);
        }

        /// <summary>
        /// tag is not used; the text always goes to AlmIdx, which AlarmIdx_SelectionChanged keeps
        /// in step with kp.Idx.
        /// </summary>
        void Kp_Changed(string txt, int tag) {
            AlarmMessage.Text = txt;
            Core.Alarms.Msg[AlmIdx] = txt;
            RefreshStatusMessage();
            ParameterChanged = true;
        }

        void AlarmAutoClear_Tapped(object sender, RoutedEventArgs e) {
            if(init) {
                CheckBox s = (CheckBox)sender;
                Core.Alarms.AutoClr[AlmIdx] = s.IsChecked.Value;
                ParameterChanged = true;
            }
        }

        void AlarmEnable_Tapped(object sender, RoutedEventArgs e) {
            if(init) {
                CheckBox s = (CheckBox)sender;
                Core.Alarms.Enable[AlmIdx] = s.IsChecked.Value;
                ParameterChanged = true;
                RefreshStatusMessage();
            }
        }

        void AlarmEnableEmail_Tapped(object sender, RoutedEventArgs e) {
            if(init) {
                CheckBox s = (CheckBox)sender;
                Core.Alarms.EnableEmail[AlmIdx] = s.IsChecked.Value;
                ParameterChanged = true;
            }
        }

        void AlarmEnableSMS_Tapped(object sender, RoutedEventArgs e) {
            if(init) {
                CheckBox s = (CheckBox)sender;
                Core.Alarms.EnableSMS[AlmIdx] = s.IsChecked.Value;
                ParameterChanged = true;
            }
        }

        void AlarmIdx_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if(init) {
                ComboBox s = (ComboBox)sender;
                AlmIdx = s.SelectedIndex;
                kp.Idx = AlmIdx;
                kp.Text = Core.Alarms.Msg[AlmIdx];
                Refresh();
            }
        }

        void AlarmActivations_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if(init) {
                ComboBox s = (ComboBox)sender;
                // The combo position is cast to Typedef, so the AlarmType items must be listed in
                // the enum's numeric order.
                Core.Alarms.Type[AlmIdx] = (Core.Alarms.Typedef)(byte)s.SelectedIndex;
                ParameterChanged = true;
                // Refresh runs again to show or hide the IO and index combos for the new type.
                Refresh();
            }
        }

        void IO_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if(init) {
                ComboBox s = (ComboBox)sender;
                Core.Alarms.Module[AlmIdx] = (byte)s.SelectedIndex;
                ParameterChanged = true;
                Refresh();
            }
        }

        void Idx_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if(init) {
                ComboBox s = (ComboBox)sender;
                // IdxInput and IdxRelay are both loaded from this one slot, so the number means an
                // input or a relay depending on Type.
                Core.Alarms.Idx[AlmIdx] = (byte)s.SelectedIndex;
                ParameterChanged = true;
                Refresh();
            }
        }

        void Refresh() {
            init = false;
            // An empty message is shown as "?" while Msg keeps the empty string.
            if(Core.Alarms.Msg[AlmIdx].Length == 0)
                AlarmMessage.Text = "?";
            else
                AlarmMessage.Text = Core.Alarms.Msg[AlmIdx];
            AlarmEnableEmail.IsChecked = Core.Alarms.EnableEmail[AlmIdx];
            AlarmEnableSMS.IsChecked = Core.Alarms.EnableSMS[AlmIdx];
            AlarmEnable.IsChecked = Core.Alarms.Enable[AlmIdx];
            AlarmAutoClr.IsChecked = Core.Alarms.AutoClr[AlmIdx];
            AlarmType.SelectedIndex = (byte)Core.Alarms.Type[AlmIdx];
            IO.SelectedIndex = Core.Alarms.Module[AlmIdx];
            IdxInput.SelectedIndex = Core.Alarms.Idx[AlmIdx];
            IdxRelay.SelectedIndex = Core.Alarms.Idx[AlmIdx];
            // Only Input0 and Relay0 use a module and index: Input0 shows IO and IdxInput, Relay0
            // shows IO and IdxRelay, and any other type hides all three.
            if((Core.Alarms.Type[AlmIdx] == Core.Alarms.Typedef.Input0) || (Core.Alarms.Type[AlmIdx] == Core.Alarms.Typedef.Relay0)) {
                IO.IsVisible = true;
                if(Core.Alarms.Type[AlmIdx] == Core.Alarms.Typedef.Input0) {
                    IdxInput.IsVisible = true;
                    IdxRelay.IsVisible = false;
                }
                else {
                    IdxInput.IsVisible = false;
                    IdxRelay.IsVisible = true;
                }
            }
            else {
                IO.IsVisible = false;
                IdxInput.IsVisible = false;
                IdxRelay.IsVisible = false;
            }
            RefreshStatusMessage();
            init = true;
        }

        void RefreshStatusMessage() {
            // An enabled alarm with no message gets a warning, but the values are still stored and
            // Exit_Click still closes.
            if(Core.Alarms.Enable[AlmIdx] && (Core.Alarms.Msg[AlmIdx].Length == 0)) {
                Status.Text = "Actication Message is required";
            }
            else {
                Status.Text = "";
            }
        }

        void Exit_Click(object sender, RoutedEventArgs e) {
            if(ParameterChanged) {
                // Values were written to Core.Alarms as they were edited; this only flags the
                // module for a file write, and the next step removes the control from the Grid in
                // Tag.
                Core.Alarms.module.IsfileWriteReq = true;
            }
            ((Grid)Tag).Children.Remove(this);
        }
    }
}
