/*
 * VRF configuration screen that only loads its layout. On Exit it removes itself from the Grid
 * stored in its Tag.
 */
namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Modules
{
    using Avalonia.Controls;
    using global::System.Collections.Generic;

    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Interactivity;
    using Avalonia.Markup.Xaml;
    using Avalonia.Threading;

    using Core;

    public partial class VRF : UserControl
    {
        public VRF()
        {
            this.InitializeComponent();
        }

        private void Exit_Click(object? sender, RoutedEventArgs e)
        {
            (Tag as Grid)!.Children.Remove(this);
        }
    }
}
