/*
 * Avalonia help control that closes itself by removing itself from the Grid that its creator
 * stores in Tag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
namespace dradetro.UI_UserControls.User.Zone;

public partial class ZnHistoryHelp : UserControl {
    public ZnHistoryHelp() {
        InitializeComponent();
    }

    /// <summary>
    /// Tag must hold the hosting Grid before this runs; a null or non-Grid Tag makes the cast
    /// throw.
    /// </summary>
    private void Exit_Click(object sender, RoutedEventArgs e) {
        ((Grid)Tag).Children.Remove(this);
    }
}
