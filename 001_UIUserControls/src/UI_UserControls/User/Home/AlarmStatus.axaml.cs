using Avalonia.Controls;
using Avalonia.Interactivity;


namespace dradetro.UI_UserControls.User.Home
{
    public partial class AlarmStatus : UserControl
    {
        private Button Exit, Help;
        private TextBlock[] Id, Activaton, Event, State, Email, SMS, Enable;
        private Button[] Clr;

        public AlarmStatus()
        {
            InitializeComponent();
        }

        private void AlarmStatus_Click(object sender, RoutedEventArgs e)
        {
            Button B = (Button)sender;
            int k = (int)B.Tag;

            Core.Alarms.TrigDateTime[k] = "";
            Event[k].Text = "No Alarm Event";
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            (Tag as Grid).Children.Remove(this);
        }
    }
}
