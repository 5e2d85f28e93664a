/*
 * Z-Wave setup page: only Exit acts, removing the page from the Grid held in its Tag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Threading.Tasks;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.ZWave;

public partial class ZWave : UserControl
{
    public ZWave()
    {
        InitializeComponent();
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        ((Grid)Tag).Children.Remove(this);
    }

    private async void Discover_Click(object sender, RoutedEventArgs e)
    {
        
    }

    public async Task TurnWallPlugOn()
    {

    }
}
