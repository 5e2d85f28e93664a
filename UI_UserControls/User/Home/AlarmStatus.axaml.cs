/*
 * Shows a table of the alarms held in Core.Alarms inside BaseGrid, built once when the control is
 * created, and lets the user clear a triggered alarm. The controls for each alarm are kept in
 * parallel arrays indexed by alarm number, so the clear handler can update the same row it clears.
 * An empty trigger time means the alarm has not fired.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;


namespace dradetro.UI_UserControls.User.Home
{
    public partial class AlarmStatus : UserControl
    {
        private Button Help;
        private TextBlock[] Id, Activaton, Event, State, Email, SMS, Enable;
        private Button[] Clr;

        public AlarmStatus()
        {
            InitializeComponent();
            // AlarmsBuild places its cells in BaseGrid, so it has to run after InitializeComponent
            // has loaded the layout.
            AlarmsBuild();
        }

        // one row per alarm: number, activation time, event, state, email and SMS flags, enable, and its clear button (Tag = alarm index)
        private void AlarmsBuild()
        {
            int n = Core.Alarms.MaxAlarms;
            Id = new TextBlock[n];
            Activaton = new TextBlock[n];
            Event = new TextBlock[n];
            State = new TextBlock[n];
            Email = new TextBlock[n];
            SMS = new TextBlock[n];
            Enable = new TextBlock[n];
            Clr = new Button[n];
            for (int k = 0; k < n; k++)
            {
                // Each alarm takes two grid rows, starting at row 8, so alarm 0 sits on row 8 and
                // alarm 3 on row 14.
                int row = 8 + (k * 2);
                bool IsTrig = Core.Alarms.TrigDateTime[k].Length > 0;
                Id[k] = Utils.UI.TextBlock(row, 1, BaseGrid, Utils.UI.GridType.IUser, Utils.UI.TxtType.paragraph, (k + 1).ToString(), 1, 2, 30);
                Activaton[k] = Utils.UI.TextBlock(row, 3, BaseGrid, Utils.UI.GridType.IUser, Utils.UI.TxtType.paragraph, Core.Alarms.TrigDateTime[k], 1, 8, 150);
                Event[k] = Utils.UI.TextBlock(row, 11, BaseGrid, Utils.UI.GridType.IUser, Utils.UI.TxtType.paragraph, IsTrig ? Core.Alarms.Msg[k] : "No Alarm Event", 1, 11, 210);
                // A row shows Active only when the alarm has a trigger time and is enabled, so an
                // alarm that fired but is disabled shows Inactive.
                State[k] = Utils.UI.TextBlock(row, 22, BaseGrid, Utils.UI.GridType.IUser, Utils.UI.TxtType.paragraph, (IsTrig && Core.Alarms.Enable[k]) ? "Active" : "Inactive", 1, 4, 70);
                Email[k] = Utils.UI.TextBlock(row, 26, BaseGrid, Utils.UI.GridType.IUser, Utils.UI.TxtType.paragraph, Core.Alarms.EnableEmail[k] ? "On" : "Off", 1, 3, 50);
                SMS[k] = Utils.UI.TextBlock(row, 29, BaseGrid, Utils.UI.GridType.IUser, Utils.UI.TxtType.paragraph, Core.Alarms.EnableSMS[k] ? "On" : "Off", 1, 3, 50);
                Enable[k] = Utils.UI.TextBlock(row, 32, BaseGrid, Utils.UI.GridType.IUser, Utils.UI.TxtType.paragraph, Core.Alarms.Enable[k] ? "On" : "Off", 1, 4, 60);
                Clr[k] = Utils.UI.Button(row, 35, BaseGrid, Utils.UI.GridType.IUser, Utils.UI.CtrlWidth.small, "Clear", k);
                Grid.SetColumnSpan(Clr[k], 4);
                Clr[k].Click += AlarmStatus_Click;
            }
        }

        private void AlarmStatus_Click(object sender, RoutedEventArgs e)
        {
            Button B = (Button)sender;
            int k = (int)B.Tag;

            // Emptying the stored trigger time is what marks the alarm as not triggered, the same
            // test AlarmsBuild uses; the email, SMS and enable cells are left unchanged.
            Core.Alarms.TrigDateTime[k] = "";
            Event[k].Text = "No Alarm Event";
            State[k].Text = "Inactive";
            Activaton[k].Text = "";
        }

        /// <summary>
        /// Closes the panel by removing it from the grid held in its Tag.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            (Tag as Grid).Children.Remove(this);
        }
    }
}
