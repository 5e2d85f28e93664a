/*
 * Collects the options for a zone history chart and opens the matching plot screen. The
 * constructor builds the start-day and duration combos and three choice columns. It sets
 * isStartDateChanged, so the first PageRefresh fills the duration list. Each selection change
 * calls PageRefresh, which is queued on the UI thread; it updates the header, rebuilds the
 * durations only when the start day changed, and shows the chart choices that apply.
 * IconPlot_Click turns the indexes into a start date and a day count, then opens a pie or graph
 * screen.
 */
using System;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Interactivity;
using System.Collections.Generic;
using Utils;

namespace dradetro.UI_UserControls.Zone
{
    public partial class ZnHistory : UserControl
    {
        public ZnHistory()
        {
            InitializeComponent();

            // start day and duration (left), the chart's choices (middle, right); PageRefresh fills Duration and shows the choices that apply
            StartDay = new Utils.UI.comboBox(BaseGrid, 4, 2, Core.Zone.ArchiveStartDay(), 0, Utils.UI.GridType.IUser);
            StartDay.Width = 360;
            StartDay.selectionChanged += StartDay_SelectionChanged;
            Duration = new Utils.UI.comboBox(BaseGrid, 7, 2, new List<string>(), 0, Utils.UI.GridType.IUser);
            Duration.Width = 200;
            Duration.selectionChanged += Duration_SelectionChanged;
            // Index 0 leads to the pie charts and index 1 to the graph; PageRefresh hides the
            // pie-only choices for the graph.
            ChartType = RadioButtonAdd("Data Type", 10, 2, new List<string> { "Heating, Cooling", "Temp, Set-Point" });
            Zone = RadioButtonAdd("Zone Selection", 4, 19, new List<string> { "Zone", "All Zones" });
            Format = RadioButtonAdd("Format", 10, 19, new List<string> { "Percentage", "On Time (hours)" });
            // The Data choices are shown only when Zone Selection is "All Zones" (index 1).
            State = RadioButtonAdd("Data", 4, 29, new List<string> { "Heating ON", "Off", "Cooling ON" });

            ZoneSelect.ZoneSelectionChanged += ZoneSelect_ZoneSelectionChanged;
            ZoneControls.EvClosing += ZoneControls_EvClosing;
            ZoneControls.EvHelp += ZoneControls_EvHelp;
            // Set before the first PageRefresh so that Duration, created empty, gets its items.
            isStartDateChanged = true;
            PageRefresh();
        }

        // a column of choices at (row, col), in the order of the Core.Zone enum it is cast to
        private ParmRadioButton RadioButtonAdd(string label, int row, int col, List<string> list)
        {
            // The choices are stacked vertically; the selection handler re-runs PageRefresh.
            ParmRadioButton p = new ParmRadioButton(label, row, col, BaseGrid, list, Utils.UI.GridType.User, 0, 0, 10, 160, Avalonia.Layout.Orientation.Vertical, 160);
            p.SelectionChanged += SelectionChanged;
            return p;
        }

        Utils.UI.comboBox StartDay, Duration;
        ParmRadioButton ChartType, Zone, Format, State;
        bool isStartDateChanged = false;
        /// <summary>
        /// The start index plus the duration count never exceeds this; for example, start index 3
        /// leaves 4 durations.
        /// </summary>
        int MaxDays = 7;

        private void ZoneControls_EvHelp()
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.User.Zone.ZnHistoryHelp(), 0, 0);
        }

        private void IconPlot_Click(object sender, RoutedEventArgs e)
        {
            DateTime Now = RTC.Now;
            // Today's date at midnight from RTC.Now, so whole days are counted back.
            DateTime date = new DateTime(Now.Year, Now.Month, Now.Day);
            // Start index 2 gives the date two days before today.
            date = date.AddDays(-StartDay.SelectedIndex);
            // Duration index 0 means 1 day.
            int DaysToPlot = Duration.SelectedIndex + 1;

            if (ChartType.SelectedIndex == 0)
            {
                // Zone index 0 plots the current zone only, and index 1 plots all zones; State and
                // Format are cast to the archive enums in list order.
                if(Zone.SelectedIndex == 0)
                {
                    Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.User.Zone.ZnHistoryPlotPieZone((Core.Zone.ArchivePieZoneStateDef)State.SelectedIndex, (Core.Zone.ArchiveUnitTypeDef)Format.SelectedIndex, date, DaysToPlot), 0, 0);
                }
                else
                {
                    Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.User.Zone.ZnHistoryPlotPieZones((Core.Zone.ArchivePieZoneStateDef)State.SelectedIndex, (Core.Zone.ArchiveUnitTypeDef)Format.SelectedIndex, date, DaysToPlot), 0, 0);
                }
            }
            else
            {
                Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.User.Zone.ZnHistoryPlotGraph(date, DaysToPlot), 0, 0);
            }
        }
        /// <summary>
        /// A duration change leaves isStartDateChanged false, so the user's duration choice is not
        /// reset.
        /// </summary>
        private void Duration_SelectionChanged(ComboBox ctrl,int Idx,string item)
        {
            PageRefresh();
        }

        /// <summary>
        /// Only a start-day change forces the duration list to be rebuilt.
        /// </summary>
        private void StartDay_SelectionChanged(ComboBox ctrl,int Idx,string item)
        {
            isStartDateChanged = true;
            PageRefresh();
        }

        private void SelectionChanged()
        {
            PageRefresh();
        }

        private void ZoneSelect_ZoneSelectionChanged(int ZnIdx)
        {
            Core.Zone.ZnIdx = ZnIdx;
            PageRefresh();
        }

        private void ZoneControls_EvClosing()
        {
            MainWindow.BaseGrid.Children.Remove(this);
        }

        private void PageRefresh()
        {
            // Queued on the UI thread at Normal priority, so the body runs after the calling event
            // returns.
            Dispatcher.UIThread.InvokeAsync(new Action(() =>
            {
                TextBlock thdr = this.FindControl<TextBlock>("ZnHeader");
                thdr.Text = "Zn" + (Core.Zone.ZnIdx + 1).ToString() + " " + Core.Zone.ZonePf[Core.Zone.ZnIdx].label;
                if (isStartDateChanged)
                {
                    // Start index 3 with MaxDays 7 gives 4 items, "Duration : 1 days" to "Duration
                    // : 4 days".
                    int DaysAvailable = MaxDays - StartDay.SelectedIndex;
                    List<string> items = new List<string>();
                    for (int i = 0; i < DaysAvailable; i++)
                    {
                        items.Add("Duration : " + (i + 1).ToString() + " days");
                    }
                    Duration.Items    = items;
                    // The selection goes back to 1 day, since the old index may be past the end of
                    // the new list.
                    Duration.SelectedIndex = 0;
                    isStartDateChanged = false;
                }

                // The pie chart uses Zone and Format, and the graph uses none of these choices.
                if (ChartType.SelectedIndex == 0)
                {
                    Zone.IsVisible = true;
                    Format.IsVisible = true;
                    if (Zone.SelectedIndex == 1)
                    {
                        State.IsVisible = true;
                    }
                    else
                    {
                        State.IsVisible = false;
                    }
                }
                else
                {
                    Zone.IsVisible = false;
                    Format.IsVisible = false;
                    State.IsVisible = false;
                }

            }), DispatcherPriority.Normal);
        }
    }
}
