/*
 * Diagnostics panel whose buttons either request application exit through a shared flag or remove
 * the panel from its host.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Diagnostics
{
    public partial class AppUpdate : UserControl
    {
        // ===========================  CONSTUCTOR  ================================

        public AppUpdate()
        {
            InitializeComponent();

        }

        // ===========================  FUNCTIONS  =================================

        // Exit application to Update
        private void Update_Click(object sender, RoutedEventArgs e)
        {
            // Only sets the flag; this control never clears it.
            Core.Modules.ExitReq = true;
        }

        /// <summary>
        /// The host must put its Grid in Tag before showing this panel; otherwise the as-cast
        /// yields null and reading Children throws NullReferenceException.
        /// </summary>
        private void Exit_Click(object? sender, RoutedEventArgs e)
        {
            (this.Tag as Grid)!.Children.Remove(this);
        }
    }
}
