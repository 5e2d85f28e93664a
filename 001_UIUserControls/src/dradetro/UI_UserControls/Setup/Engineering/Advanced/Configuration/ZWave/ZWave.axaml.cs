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

    private async void Discover_Click(object sender, RoutedEventArgs e)
    {
        
    }

    public async Task TurnWallPlugOn()
    {

    }
}
