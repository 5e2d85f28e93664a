/*
 * Help panel that closes itself by removing itself from the Grid held in its Tag.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;

namespace dradetro.UI_UserControls.User.Zone
{
    public partial class ZnSetpointStatesHelp : UserControl
    {
        public ZnSetpointStatesHelp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tag must already hold the hosting Grid; a null Tag or any other type makes this handler
        /// throw.
        /// </summary>
        private void Exit_Click(object? sender, RoutedEventArgs e)
        {
            ((Grid)Tag).Children.Remove(this);
        }
    }
}
