/*
 * Exit removes this control from the parent Grid kept in its Tag, and the cast throws if Tag holds
 * anything else.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.System
{
    public partial class WifiAdapter : UserControl
    {
        public WifiAdapter()
        {
            InitializeComponent();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ((Grid)Tag).Children.Remove(this);
        }
    }
}
