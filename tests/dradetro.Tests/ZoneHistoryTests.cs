/*
 * Checks the zone history screen against an archive the engine builds during the test. Open starts
 * the engine with an empty archive and two RAD zones, and Run feeds engine seconds at chosen clock
 * times with chosen zone temperatures, so each six-minute point lands at a known place.
 * ArchiveTwoDays writes points over yesterday and today. Each test then sets the clock to noon,
 * opens ZnHistory, picks a duration and options by tapping radio buttons, and reads the plottables
 * of the graph or pie screen that IconPlot opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Core;
using dradetro.UI_UserControls.Zone;
using dradetro.UI_UserControls.User.Zone;
using Xunit;

namespace dradetro.Tests
{
    // the zone history screen: what the engine archived for zone 1, plotted as a line graph or a pie
    public class ZoneHistoryTests
    {
        static readonly DateTime Today = new DateTime(2026, 12, 8);     // a Tuesday

        // the engine as App starts it (an empty archive, no record asked for), two RAD zones with digital sensors, the home screen
        static MainWindow Open(DateTime now)
        {
            TestEngine.Start();
            // The archive is cleared and no record is pending, so only the points Run asks for are
            // stored.
            Zone.ArchiveInit();
            Zone.ArchiveRequest = false;
            Zone.ArchiveRequestMinute = -1;
            Env.Dat.max_zones = 2;
            for (int z = 0; z < 2; z++)
            {
                Zone.ZonePf[z].Type = Zone.ZnTypeDef.RAD;
                Zone.ZonePf[z].SrcType = Zone.ZnSensorTypeDef.Digital;
            }
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.AllHeatingON);
            // Utils.RTC.Now is the engine's clock and is set before the home screen is built.
            Utils.RTC.Now = now;
            MainWindow w = new MainWindow();
            w.Show();
            return (w);
        }

        // two engine seconds at time t with zone 1 at temperature tz: on a 6th minute the archive asks for a point, then writes it
        static void Run(DateTime t, int tz)
        {
            for (int s = 0; s < 2; s++)
            {
                // Two consecutive seconds are used because the archive asks for a point in the
                // first and writes it in the second.
                Utils.RTC.Now = t.AddSeconds(s);
                // Zone 1 gets the test's temperature and zone 2 a fixed 22, set before each
                // second.
                Zone.T.Ch.T[0, 0] = tz;
                Zone.T.Ch.T[1, 0] = 22;
                ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor.Pat(0);
                ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor.Pat(1);
                TestEngine.Second();
            }
        }

        // zone 1: heating at 18°C yesterday 10:06-10:18 and today 9:06-9:12, not heating at 23°C yesterday 10:24
        static void ArchiveTwoDays()
        {
            DateTime yesterday = Today.AddDays(-1);
            Run(yesterday.AddHours(10).AddMinutes(6), 18);
            Run(yesterday.AddHours(10).AddMinutes(12), 18);
            Run(yesterday.AddHours(10).AddMinutes(18), 19);
            Run(yesterday.AddHours(10).AddMinutes(24), 23);
            Run(Today.AddHours(9).AddMinutes(6), 18);
            Run(Today.AddHours(9).AddMinutes(12), 18);
        }

        // the history screen, opened as the zone controls' History button does
        static ZnHistory OpenHistory()
        {
            // ScreenBuild adds the screen to BaseGrid, where Top finds it.
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new ZnHistory());
            return (Top<ZnHistory>());
        }

        static T Top<T>() where T : Control
        {
            Dispatcher.UIThread.RunJobs();
            return (Assert.IsType<T>(MainWindow.BaseGrid.Children.Last()));
        }

        static void Click(Control parent, string name)
        {
            parent.FindControl<Button>(name).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        // a tap on the radio button with this caption
        static void Choose(Window w, Control screen, string caption)
        {
            RadioButton rb = screen.GetVisualDescendants().OfType<RadioButton>().First(r => (string)r.Content == caption);
            // The tap lands 10 px in from the radio button's top-left corner.
            Point p = rb.TranslatePoint(new Point(10, 10), w).Value;
            w.MouseDown(p, MouseButton.Left);
            w.MouseUp(p, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
        }

        // the Duration combo (row 7, column 2): n days
        static void Days(ZnHistory h, int n)
        {
            Grid grid = h.FindControl<Grid>("BaseGrid");
            // Index 0 is one day, so Days(h, 2) selects index 1.
            grid.Children.OfType<ComboBox>().First(c => Grid.GetRow(c) == 7 && Grid.GetColumn(c) == 2).SelectedIndex = n - 1;
            Dispatcher.UIThread.RunJobs();
        }

        static List<ScottPlot.PieSlice> Slices(ScottPlot.Plot plot)
        {
            // Single fails if the plot has no pie or more than one.
            return (plot.GetPlottables().OfType<ScottPlot.Plottables.Pie>().Single().Slices.ToList());
        }

        [AvaloniaFact]
        public void LineGraphPlotsTheArchivedPoints()
        {
            MainWindow w = Open(Today.AddHours(12));
            ArchiveTwoDays();
            Utils.RTC.Now = Today.AddHours(12);
            ZnHistory h = OpenHistory();
            Days(h, 2);
            Choose(w, h, "Temp, Set-Point");
            Click(h, "IconPlot");

            ZnHistoryPlotGraph g = Top<ZnHistoryPlotGraph>();
            IReadOnlyList<ScottPlot.Coordinates> t = g.Plot.GetPlottables().OfType<ScottPlot.Plottables.Scatter>().First().Data.GetScatterPoints();
            // A point every six minutes gives 240 for a whole day, and today up to 12:00 adds 120.
            // Yesterday's 10:06 is index 10 × 10 + 1 = 101, and today's 9:06 is 240 + 91.
            Assert.Equal(240 + 120, t.Count);       // yesterday's 240 ticks and today's up to 12:00
            Assert.Equal(Today.AddDays(-1).AddHours(10).AddMinutes(6).ToOADate(), t[101].X, 6);
            // These four points are the temperatures Run gave at yesterday's 10:06, 10:12, 10:18
            // and 10:24.
            Assert.Equal(new double[] { 18, 18, 19, 23 }, new[] { t[101].Y, t[102].Y, t[103].Y, t[104].Y });
            Assert.Equal(new double[] { 18, 18 }, new[] { t[240 + 91].Y, t[240 + 92].Y });
            Assert.NotNull(g.FindControl<Image>("ScottPlotIMage").Source);
            w.Close();
        }

        [AvaloniaFact]
        public void PieForOneZoneGivesTheShareOfEachState()
        {
            MainWindow w = Open(Today.AddHours(12));
            ArchiveTwoDays();
            Utils.RTC.Now = Today.AddHours(12);
            ZnHistory h = OpenHistory();
            Days(h, 2);
            Click(h, "IconPlot");

            ZnHistoryPlotPieZone p = Top<ZnHistoryPlotPieZone>();
            List<ScottPlot.PieSlice> s = Slices(p.Plot);
            Assert.Equal(new[] { "Heating OFF", "Heating ON" }, s.Select(x => x.LegendText));
            // Only yesterday's 10:06, 10:12 and 10:18 and today's 9:06 and 9:12 heated, 5 of 360
            // points. That puts "Heating ON" at 5 / 360 ≈ 1.39, shown as "1.4%".
            Assert.Equal(100d * 355 / 360, s[0].Value, 6);      // 5 of the 360 ticks heated
            Assert.Equal(100d * 5 / 360, s[1].Value, 6);
            Assert.Equal("1.4%", s[1].Label);
            w.Close();
        }

        [AvaloniaFact]
        public void PieAcrossZonesGivesEachZonesHoursInTheState()
        {
            MainWindow w = Open(Today.AddHours(12));
            ArchiveTwoDays();
            Utils.RTC.Now = Today.AddHours(12);
            ZnHistory h = OpenHistory();
            Days(h, 2);
            Choose(w, h, "All Zones");
            Choose(w, h, "On Time (hours)");
            Choose(w, h, "Off");
            Click(h, "IconPlot");

            ZnHistoryPlotPieZones p = Top<ZnHistoryPlotPieZones>();
            List<ScottPlot.PieSlice> s = Slices(p.Plot);
            Assert.Equal(new[] { "Zn 1 : Zone 1", "Zn 2 : Zone 2" }, s.Select(x => x.LegendText));
            // Each point stands for 0.1 h, so the 360 points make 36 hours, and zone 1's 5 heated
            // points leave 36 − 0.5 = 35.5 hours off. Zone 2 recorded no heated point.
            Assert.Equal(35.5, s[0].Value, 6);      // 36 hours less zone 1's 5 heated ticks of 6 minutes
            Assert.Equal(36, s[1].Value, 6);
            w.Close();
        }

        [AvaloniaFact]
        public void EmptyArchiveGivesEmptyPlots()
        {
            // No Run is made, so the archive stays empty.
            MainWindow w = Open(Today.AddMinutes(3));      // nothing archived yet today
            ZnHistory h = OpenHistory();
            Click(h, "IconPlot");
            ZnHistoryPlotPieZone pie = Top<ZnHistoryPlotPieZone>();
            // With no data the pie adds no plottable, yet an image is still rendered.
            Assert.Empty(pie.Plot.GetPlottables());
            Assert.NotNull(pie.FindControl<Image>("ScottPlotIMage").Source);
            // Exit returns to the same ZnHistory, which is reused for the graph.
            Click(pie, "Exit");

            Choose(w, h, "Temp, Set-Point");
            Click(h, "IconPlot");
            ZnHistoryPlotGraph g = Top<ZnHistoryPlotGraph>();
            // The graph's scatter series may exist, but each has no points.
            Assert.All(g.Plot.GetPlottables().OfType<ScottPlot.Plottables.Scatter>(), x => Assert.Empty(x.Data.GetScatterPoints()));
            Assert.NotNull(g.FindControl<Image>("ScottPlotIMage").Source);
            w.Close();
        }
    }
}
