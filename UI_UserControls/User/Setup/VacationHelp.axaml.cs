/*
 * Help panel that detaches itself from its host grid on exit.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;

namespace dradetro.UI_UserControls.User.Setup
{
    public partial class VacationHelp : UserControl
    {
        public VacationHelp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tag must already hold the hosting Grid, or this cast fails.
        /// </summary>
        private void Exit_Click(object? sender, RoutedEventArgs e)
        {
            ((Grid)Tag).Children.Remove(this);
        }

    }
}
