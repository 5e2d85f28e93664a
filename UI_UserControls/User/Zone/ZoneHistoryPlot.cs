using System.Collections.Generic;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Newtonsoft.Json;
using Core;
using ScottPlot;

namespace dradetro.UI_UserControls.User.Zone;

public partial class ZnHistoryPlotGraph : UserControl
{
    public ZnHistoryPlotGraph() => InitializeComponent();

    // the plot drawn into ScottPlotIMage
    public Plot Plot { get; } = new Plot();

    // the current zone's temperatures and set points from the archive, the days up to startDate
    public ZnHistoryPlotGraph(System.DateTime startDate, int days) : this()
    {
        // The header and the data both follow Core.Zone.ZnIdx at the time the plot is created.
        ZnHeader.Text = ZoneHistoryPlot.Header();
        double[] x = null, tch1 = null, tch2 = null, sp = null;
        // If the archive reports an error, no series are added, but the axes, the label and the
        // legend are still drawn.
        if (Core.Zone.LoadFromArchiveLineGraphSingleZone(ref x, ref tch1, ref tch2, ref sp, startDate, days) == Core.Zone.ErrArchiveDef.Err_None)
        {
            Plot.Add.Scatter(x, tch1).LegendText = "Temperature";
            Plot.Add.Scatter(x, tch2).LegendText = "Temperature 2";
            Plot.Add.Scatter(x, sp).LegendText = "Set-Point";
        }
        Plot.Axes.DateTimeTicksBottom();
        Plot.YLabel("°C");
        Plot.ShowLegend();
        ZoneHistoryPlot.Draw(Plot, ScottPlotIMage);
    }

    private void Exit_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e) => ((Grid)Tag).Children.Remove(this);
}


public partial class ZnHistoryPlotPieZone : UserControl
{
    public ZnHistoryPlotPieZone() => InitializeComponent();

    // the plot drawn into ScottPlotIMage
    public Plot Plot { get; } = new Plot();

    // the share of the current zone's states in the archive, the days up to startDate
    public ZnHistoryPlotPieZone(Core.Zone.ArchivePieZoneStateDef state, Core.Zone.ArchiveUnitTypeDef unit, System.DateTime startDate, int days) : this()
    {
        ZnHeader.Text = ZoneHistoryPlot.Header();
        // With days = 7 the range starts at startDate.AddDays(-6), so it covers seven days ending
        // on startDate.
        double[] x = null, y = null;
        string[] label = null;
        // the archive counts the days from the first one on
        if (Core.Zone.LoadFromArchivePieChartSingleZone(state, ref x, ref y, ref label, startDate.AddDays(1 - days), days) == Core.Zone.ErrArchiveDef.Err_None)
        {
            // Pie indexes colors by the same position as the archive values, so there must be one
            // colour per value, in the archive's state order.
            ZoneHistoryPlot.Pie(Plot, x, label, unit, new ScottPlot.Color[] { ScottPlot.Colors.Gray, ScottPlot.Colors.OrangeRed, ScottPlot.Colors.DodgerBlue });
        }
        ZoneHistoryPlot.Draw(Plot, ScottPlotIMage);
    }
    private void Exit_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e) => ((Grid)Tag).Children.Remove(this);
}


public partial class ZnHistoryPlotPieZones : UserControl
{
    public ZnHistoryPlotPieZones() => InitializeComponent();

    // the plot drawn into ScottPlotIMage
    public Plot Plot { get; } = new Plot();

    // one state's share across the zones in the archive, the days up to startDate
    public ZnHistoryPlotPieZones(Core.Zone.ArchivePieZoneStateDef state, Core.Zone.ArchiveUnitTypeDef unit, System.DateTime startDate, int days) : this()
    {
        ZnHeader.Text = ZoneHistoryPlot.Header();
        double[] x = null, y = null;
        string[] label = null;
        // the archive counts the days from the first one on
        if (Core.Zone.LoadFromArchivePieChartZones(state, ref x, ref y, ref label, startDate.AddDays(1 - days), days) == Core.Zone.ErrArchiveDef.Err_None)
        {
            // One palette colour per value, matched to the slice at the same position.
            ScottPlot.Color[] colors = new ScottPlot.Color[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                colors[i] = Plot.Add.Palette.GetColor(i);
            }
            ZoneHistoryPlot.Pie(Plot, x, label, unit, colors);
        }
        // The title is shown even when loading failed.
        Plot.Title("All Zones: " + state.ToString());
        ZoneHistoryPlot.Draw(Plot, ScottPlotIMage);
    }

    private void Exit_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e) => ((Grid)Tag).Children.Remove(this);
}


// what the three history plots share: the zone header, the pie slices and drawing a plot into the view's Image
static class ZoneHistoryPlot
{
    /// <summary>
    /// ZnIdx is zero-based, so zone index 0 is shown as "Zn1" followed by its label.
    /// </summary>
    public static string Header()
    {
        return "Zn" + (Core.Zone.ZnIdx + 1).ToString() + " " + Core.Zone.ZonePf[Core.Zone.ZnIdx].label;
    }

    // one slice per value above zero, labelled with its hours or its share in percent
    public static void Pie(Plot plot, double[] hours, string[] label, Core.Zone.ArchiveUnitTypeDef unit, ScottPlot.Color[] colors)
    {
        // The sum of all values is the base for the percentages. For example, 6 h and 18 h give
        // 25% and 75%.
        double total = 0;
        foreach (double h in hours)
        {
            total += h;
        }
        List<PieSlice> slices = new List<PieSlice>();
        for (int i = 0; i < hours.Length; i++)
        {
            // Values of zero or below get no slice. label and colors are still taken at the
            // value's original position.
            if (hours[i] > 0)
            {
                double value = unit == Core.Zone.ArchiveUnitTypeDef.Percentage ? hours[i] * 100d / total : hours[i];
                string text = unit == Core.Zone.ArchiveUnitTypeDef.Percentage ? value.ToString("0.#") + "%" : value.ToString("0.#") + " h";
                slices.Add(new PieSlice { Value = value, Label = text, LegendText = label[i], FillColor = colors[i] });
            }
        }
        ScottPlot.Plottables.Pie pie = plot.Add.Pie(slices);
        // Places the slice labels beyond the edge of the pie.
        pie.SliceLabelDistance = 1.3;
        plot.Axes.Frameless();
        plot.HideGrid();
        plot.ShowLegend();
    }

    /// <summary>
    /// Renders at the Image's own Width and Height, so both must be set. Fractional sizes are
    /// truncated by the cast.
    /// </summary>
    public static void Draw(Plot plot, Avalonia.Controls.Image image)
    {
        byte[] png = plot.GetImageBytes((int)image.Width, (int)image.Height, ImageFormat.Png);
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(png))
        {
            // The Bitmap is built from the bytes before the stream is disposed.
            image.Source = new Bitmap(stream);
        }
    }
}
