/*
 * A help panel whose only code closes it: the exit handler removes the panel from the grid stored
 * in its Tag.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;


namespace dradetro.UI_UserControls.User.Master
{
    public partial class MasterScheduleHelp : UserControl
    {
        public MasterScheduleHelp()
        {
            InitializeComponent();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            (Tag as Grid).Children.Remove(this);
        }
    }
}
