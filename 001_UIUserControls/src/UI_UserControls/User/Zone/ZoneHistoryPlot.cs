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

    // the current zone's temperatures and set points from the archive, from startDate for days
    public ZnHistoryPlotGraph(System.DateTime startDate, int days) : this()
    {
    }

    private void Exit_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e) => ((Grid)Tag).Children.Remove(this);
}


public partial class ZnHistoryPlotPieZone : UserControl
{
    public ZnHistoryPlotPieZone() => InitializeComponent();

    // the share of the current zone's states in the archive, from startDate for days
    public ZnHistoryPlotPieZone(Core.Zone.ArchivePieZoneStateDef state, Core.Zone.ArchiveUnitTypeDef unit, System.DateTime startDate, int days) : this()
    {
    }
    private void Exit_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e) => ((Grid)Tag).Children.Remove(this);
}


public partial class ZnHistoryPlotPieZones : UserControl
{
    public ZnHistoryPlotPieZones() => InitializeComponent();

    // one state's share across the zones in the archive, from startDate for days
    public ZnHistoryPlotPieZones(Core.Zone.ArchivePieZoneStateDef state, Core.Zone.ArchiveUnitTypeDef unit, System.DateTime startDate, int days) : this()
    {
    }

    private void Exit_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e) => ((Grid)Tag).Children.Remove(this);
}
