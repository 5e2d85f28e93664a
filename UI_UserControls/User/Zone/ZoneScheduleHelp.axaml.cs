/*
 * Help panel that closes itself by removing itself from the Grid held in its Tag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace dradetro.UI_UserControls.User.Zone
{
    public partial class ZoneScheduleHelp : UserControl
    {
        public ZoneScheduleHelp()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Tag must already hold the containing Grid before the button is clicked; otherwise this
        /// throws.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            (Tag as Grid).Children.Remove(this);
        }
    }
}
