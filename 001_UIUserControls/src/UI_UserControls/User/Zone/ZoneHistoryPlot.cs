using System.Collections.Generic;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Newtonsoft.Json;
using Core;

namespace dradetro.UI_UserControls.User.Zone;

public partial class ZnHistoryPlotGraph : UserControl
{
    public ZnHistoryPlotGraph() => InitializeComponent();

    private void Exit_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e) => ((Grid)Tag).Children.Remove(this);
}


public partial class ZnHistoryPlotPieZone : UserControl
{
    public ZnHistoryPlotPieZone() => InitializeComponent();
    private void Exit_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e) => ((Grid)Tag).Children.Remove(this);
}


public partial class ZnHistoryPlotPieZones : UserControl
{
    public ZnHistoryPlotPieZones() => InitializeComponent();

    private void Exit_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e) => ((Grid)Tag).Children.Remove(this);
}
