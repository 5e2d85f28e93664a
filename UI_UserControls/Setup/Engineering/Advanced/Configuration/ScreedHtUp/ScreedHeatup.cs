/*
 * Shows and edits the screed heat-up settings of one port, the entry of Core.PV.cfg.PortInitHt
 * picked by Core.PV.PVModuleIdxHt and Core.PV.PVChannelIdxHt, and lets the user start or cancel
 * that heat-up. The constructor builds five combo boxes from the stored settings plus a button,
 * then draws the page once. Every selection change and button press goes through RefreshPage,
 * which copies the selections into the shared configuration and redraws labels, error text and
 * control states. The button toggles the port's Enable flag and stamps the start date from
 * Utils.RTC. On exit, any change made on the page raises a file write request before the control
 * removes itself from the grid held in its Tag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.ScreedHtUp
{
    public partial class Config : UserControl
    {
        /// <summary>
        /// Each combo's SelectedIndex is used directly as the stored value, in days or °C, so index
        /// 5 means 5 days or 5°C.
        /// </summary>
        private ComboBox PVInitialDays;
        private ComboBox PVFinalDays;
        private ComboBox PVTotalDays;
        private ComboBox PVInitialT;
        private ComboBox PVFinalT;
        private Avalonia.Controls.Button InitButton;

        /// <summary>
        /// RefreshPage only sets this flag until it is true, which keeps it from touching controls
        /// the constructor has not yet built.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Set by a selection change or an accepted button press, and read only by Exit_Click to
        /// decide whether to raise the file write request.
        /// </summary>
        private bool ParameterChanged = false;
        public Config()
        {
            InitializeComponent();

            // the port's heat-up days and temperatures, and the button that starts or cancels it
            string[] theme = new string[] { "IBase", "ISetup", "IStd" };
            // The last argument passes the setting currently stored for the selected port, so the
            // page opens on the saved values.
            PVInitialDays = Utils.UI.ComboBox(10, 2, BaseGrid, Utils.UI.ListIdx(Core.PV.MaxInitialHeatupInitialDays, false), theme, Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].InitialDays);
            PVInitialT = Utils.UI.ComboBox(10, 15, BaseGrid, Utils.UI.ListIdx(Core.PV.MaxInitialHeatupInitialT, false), theme, Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].InitialT);
            PVFinalDays = Utils.UI.ComboBox(13, 2, BaseGrid, Utils.UI.ListIdx(Core.PV.MaxInitialHeatupFinalDays, false), theme, Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].FinalDays);
            PVFinalT = Utils.UI.ComboBox(13, 15, BaseGrid, Utils.UI.ListIdx(Core.PV.MaxInitialHeatupFinalT, false), theme, Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].FinalT);
            PVTotalDays = Utils.UI.ComboBox(16, 2, BaseGrid, Utils.UI.ListIdx(Core.PV.MaxInitialHeatupTotalDays, false), theme, Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].TotalDays);
            // The handlers are attached only after all five combos exist, so a selection event
            // cannot reach RefreshPage while a combo field is still null.
            foreach (ComboBox cb in new[] { PVInitialDays, PVInitialT, PVFinalDays, PVFinalT, PVTotalDays })
            {
                cb.SelectionChanged += SelectionChanged;
            }
            InitButton = Utils.UI.Button(16, 15, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Initialize");
            InitButton.Click += InitButton_Click;
            // Set before the first RefreshPage so that the first draw runs fully, writing the
            // loaded selections back and filling the status labels.
            initialized = true;
            RefreshPage();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            if (ParameterChanged)
            {
                // The copy is queued on the UI thread and runs after this control has already been
                // removed below, reading the detached combos, and it then sets
                // Core.PV.module.IsfileWriteReq.
                Dispatcher.UIThread.InvokeAsync(() => 
                {
                    Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].InitialDays = PVInitialDays.SelectedIndex;
                    Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].InitialT = PVInitialT.SelectedIndex;
                    Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].FinalDays = PVFinalDays.SelectedIndex;
                    Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].FinalT = PVFinalT.SelectedIndex;
                    Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].TotalDays = PVTotalDays.SelectedIndex;
                    Core.PV.module.IsfileWriteReq = true;


                }, DispatcherPriority.Normal);
            }
            // Tag must hold the parent Grid: a null Tag throws NullReferenceException on the next
            // line, and any other type throws InvalidCastException here.
            var parent = (Grid)this.Tag;
            parent.Children.Remove(this);
        }
        private void InitButton_Click(object sender, RoutedEventArgs e)
        {
            var date = Utils.RTC.Now;

            // A disabled port starts a heat-up, and an enabled one is cancelled.
            if (Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].Enable == false)
            {
                // The total must exceed the sum of the initial and final days: with 3 initial and
                // 4 final days, a total of 7 is rejected and 8 is accepted. A rejection only
                // redraws the page and leaves ParameterChanged unchanged.
                if (PVInitialDays.SelectedIndex + PVFinalDays.SelectedIndex >= PVTotalDays.SelectedIndex)
                {
                    RefreshPage();
                    return;
                }
                // The start date is stored as separate year, month and day fields taken from the
                // RTC at the moment of the click.
                Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].Year = date.Year;
                Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].Month = date.Month;
                Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].Day = date.Day;
                Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].Enable = true;
          
            }
            else
            {
                // Cancelling clears only Enable, and the stored start date stays but is shown only
                // while the heat-up is enabled.
                Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].Enable = false;
            }
            ParameterChanged = true;
            RefreshPage();
        }

        private void SelectionChanged(object sender, Avalonia.Controls.SelectionChangedEventArgs e)
        {
            ParameterChanged = true;
            RefreshPage();
        }

        private void RefreshPage()
        {
            int currentT = 0, targetT = 0, days = 0;
            if (initialized == true)
            {
                // Selections are written to the shared configuration at once, so the running
                // settings change before exit, and exit only adds the file write request.
                Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].InitialDays = PVInitialDays.SelectedIndex;
                Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].InitialT = PVInitialT.SelectedIndex;
                Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].FinalDays = PVFinalDays.SelectedIndex;
                Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].FinalT = PVFinalT.SelectedIndex;
                Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].TotalDays = PVTotalDays.SelectedIndex;
               

                // A nonzero OutputRef on entry 0 of Core.PV.cfg.LL for this port hides the button
                // and clears every status, so the heat-up can be neither started nor cancelled
                // from this page.
                if (Core.PV.cfg.LL[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt, 0].OutputRef != 0)
                {
                    Label_error.Text = $"Invalid Reference Configuration. Reference must be set to 'Aux Sensor.";
                    InitButton.IsVisible = false;
                    Label_status_Init_Date.Text = "";
                    Label_status_Days_Running.Text = "";
                    Label_status_Current_T.Text = "";
                    Label_status_Target_T.Text = "";
                    Label_Gradual_t.Text = "";
                }
                else
                {
                    Label_error.Text = "";
                    InitButton.IsVisible = true;
                    if (Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].Enable == false)
                    {
                        InitButton.Content = "Initialize";
                        PVInitialDays.IsEnabled = true;
                        PVFinalDays.IsEnabled = true;
                        PVTotalDays.IsEnabled = true;
                        PVInitialT.IsEnabled = true;
                        PVFinalT.IsEnabled = true;
                        Label_status_Init_Date.Text = "";
                        Label_status_Days_Running.Text = "";
                        Label_status_Current_T.Text = "";
                        Label_status_Target_T.Text = "";
                        Label_Gradual_t.Text = "";

                        // This is the same day rule that InitButton_Click enforces, shown here as
                        // a warning while the values are being edited.
                        if (Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].InitialDays + Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].FinalDays >= Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].TotalDays)
                            Label_error.Text = $"Total Days must be greather than the sum of the Initial and Final Days";
                        else
                            Label_error.Text = $"";
                    }
                    else
                    {
                        // The combos are locked while a heat-up is enabled, so its parameters can
                        // only be changed after cancelling it.
                        InitButton.Content = "Cancel";
                        PVInitialDays.IsEnabled = false;
                        PVFinalDays.IsEnabled = false;
                        PVTotalDays.IsEnabled = false;
                        PVInitialT.IsEnabled = false;
                        PVFinalT.IsEnabled = false;

                        // The date is shown as day/month/year from the fields stamped when the
                        // heat-up started.
                        Label_status_Init_Date.Text = $"Heatup initialized: {Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].Day}/{Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].Month}/{Core.PV.cfg.PortInitHt[Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt].Year}";

                        // The days running and the current and target temperatures all come from
                        // Core.PV.initHtCtrl for the selected module and channel, and its returned
                        // code chooses the error text below.
                        Core.PV.ErrDef err = Core.PV.initHtCtrl(Core.PV.PVModuleIdxHt, Core.PV.PVChannelIdxHt, out currentT, out targetT, out days);

                        Label_status_Days_Running.Text = $"Days Running: {days}";
                        Label_status_Current_T.Text = $"Current T: {currentT}°C";
                        Label_status_Target_T.Text = $"Target T: {targetT}°C";


                        // The summary uses the selected indexes, which are the stored values, so
                        // it matches the locked combos.
                        string msg1 = $"Temperature will increase gradually after the initial heatup period of {PVInitialDays.SelectedIndex} days at {PVInitialT.SelectedIndex}°C";
                        string msg2 = $" to the Maximum Temperature of {PVFinalT.SelectedIndex}°C and will remain on for an additional {PVFinalDays.SelectedIndex} days.";
                        Label_Gradual_t.Text = msg1 + msg2;

                        if (err == Core.PV.ErrDef.MISSING_PARAMETER)
                            Label_error.Text = $"Invalid Sensor Index.";
                        else if (err == Core.PV.ErrDef.PV_COMM_ERR)
                            Label_error.Text = $"Sensor error. Check comms to sensor";
                        else
                            Label_error.Text = $"";
                    }
                }
            }
            initialized = true;
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {

        }
    }

}
