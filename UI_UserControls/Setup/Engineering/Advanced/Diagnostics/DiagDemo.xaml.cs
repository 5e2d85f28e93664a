/*
 * Builds a diagnostics panel that fills the in-memory zone archive with synthetic temperature and
 * set-point data for testing. The constructor places day check boxes, temperature, set-point and
 * variance pickers and a zone selector on BaseGrid. CreateArchive_Click reads those controls and
 * writes every tic of each checked day for the chosen zones, then derives heat and cool flags from
 * the values it wrote. Demo_Click chains archive creation with resetting zones and relays and
 * naming eight zones, ClearArchive_Click resets the archive, and Exit_Click detaches the panel
 * from the Grid held in Tag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Core;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Diagnostics;

public partial class DiagDemo : UserControl
{
    int MaxDays = 7; // not MaxArchiveDay because user can only see 7 days
    CheckBox[] cbDay;
    TextBlock StatusMsg;
    ParmComboBox ComboBoxZone;
    ParmComboBox ComboBoxT;             // Temp
    ParmComboBox ComboBoxSP;            // sp_eff
    ParmComboBox ComboBoxVariance;      // Magnitude - +/-
    ParmComboBox ComboBoxVarianceTransition;
    ZoneSelect zoneSelect;
    CheckBox CheckBoxAppltoAllZones;
    CheckBox CheckBoxAddVariance;

    private enum DayofWk
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday
    }
    public DiagDemo()
    {
        this.InitializeComponent();

        // the days, temperatures and zones the demo archive is made of
        string[] theme = new string[] { "IBase", "ISetup", "IStd" };
        // One box per archive day; box d controls Archive[d] and takes its label from DayofWk, so
        // index 0 is Sunday.
        cbDay = new CheckBox[Core.Zone.MaxArchiveDay];
        for (int d = 0; d < Core.Zone.MaxArchiveDay; d++)
        {
            cbDay[d] = Utils.UI.CheckBox(8, 2 + d * 6, BaseGrid, Utils.UI.GridType.Setup, ((DayofWk)d).ToString(), d, 0, 0, null, true);
        }
        // CreateArchive_Click adds 16 to the selected index of this box and of ComboBoxSP, so
        // index 0 means 16 °C and index 5 means 21 °C.
        ComboBoxT = new ParmComboBox("Temperature", 11, 2, BaseGrid, "", "°C", Utils.UI.GridType.Setup);
        ComboBoxT.Refresh(30, 16, 20);
        ComboBoxSP = new ParmComboBox("Set Point", 11, 26, BaseGrid, "", "°C", Utils.UI.GridType.Setup);
        ComboBoxSP.Refresh(30, 16, 21);
        ComboBoxVariance = new ParmComboBox("Variance", 15, 2, BaseGrid, "±", "°C", Utils.UI.GridType.Setup);
        ComboBoxVariance.Refresh(5, 0, 0);
        ComboBoxVarianceTransition = new ParmComboBox("Variance Points", 15, 26, BaseGrid, "", "", Utils.UI.GridType.Setup);
        ComboBoxVarianceTransition.Refresh(20, 0, 0);
        CheckBoxAddVariance = Utils.UI.CheckBox(19, 2, BaseGrid, Utils.UI.GridType.Setup, "Add Variance");
        CheckBoxAppltoAllZones = Utils.UI.CheckBox(21, 2, BaseGrid, Utils.UI.GridType.Setup, "All Zones", 0, 0, 0, null, true);
        zoneSelect = new ZoneSelect();
        Grid.SetRow(zoneSelect, 19);
        Grid.SetColumn(zoneSelect, 20);
        Grid.SetRowSpan(zoneSelect, 10);
        Grid.SetColumnSpan(zoneSelect, 26);
        BaseGrid.Children.Add(zoneSelect);
        StatusMsg = Utils.UI.TextBlock(28, 2, BaseGrid, theme, "", 1, 30, 600);
    }

    private void Demo_Click(object? sender, RoutedEventArgs e)
    {
        // The null arguments are harmless because the handler never reads them. The archive is
        // built before Zone.Default runs, so its cooling checks use the zone settings from before
        // the reset.
        CreateArchive_Click(null, null);             // semi-randomized demo data
        Core.Zone.Default();
        Relay.Default();
        StatusMsg.Text = Env.Dat.init.Build();
        // These assignments need at least eight zone profiles.
        Core.Zone.ZonePf[0].label = "Living Room";
        Core.Zone.ZonePf[1].label = "Dining Room";
        Core.Zone.ZonePf[3].label = "Office";
        Core.Zone.ZonePf[2].label = "Master Bedroom";
        Core.Zone.ZonePf[4].label = "Kids Bedroom";
        Core.Zone.ZonePf[5].label = "Visitor Bedroom";
        Core.Zone.ZonePf[6].label = "Bathroom";
        Core.Zone.ZonePf[7].label = "Utility Room";
    }
    private void CreateArchive_Click(object? sender, RoutedEventArgs e)
    {
        // magX is the upward offset added to temperatures. It is declared outside all loops, so
        // its cycle carries on across days and zones instead of restarting for each one.
        int magX = 0;
        for (int z=0; z<Env.Dat.max_zones; z++) {
            int varianceMag = this.ComboBoxVariance.SelectedIndex;                  // Magnitude - +/-
            int tempRateChange = this.ComboBoxVarianceTransition.SelectedIndex;     // Points for the same temp
            int rateChange = 0;
            int eff = ComboBoxSP.SelectedIndex+16;
            int temp = ComboBoxT.SelectedIndex+16;
            int spValid = 0;

            // Make copy to all zones or the selected zone
            if (this.CheckBoxAppltoAllZones.IsChecked==true || z==zoneSelect.SelectedIndex) {
                // Days whose box is unchecked keep whatever the archive already held.
                for (int day=0; day<Core.Zone.MaxArchiveDay; day++) {                // Use all days to avoid NULL reference
                    if (this.cbDay[day].IsChecked==true) {
                        for (int tic=0; tic<Core.Zone.MaxArchiveTicsInDay; tic++) {
                            Core.Zone.Archive[day].Point[z, tic].sp_eff = (sbyte)eff;            // SetPoint
                            if (this.CheckBoxAddVariance.IsChecked==true)                   // add variance
                            {
                                Core.Zone.Archive[day].Point[z, tic].t_ch1 = (sbyte)(temp+magX);
                                // t_ch2 is always written 6 below t_ch1, with or without variance.
                                Core.Zone.Archive[day].Point[z, tic].t_ch2 = (sbyte)(temp+magX-6);
                            } else {
                                Core.Zone.Archive[day].Point[z, tic].t_ch1 = (sbyte)temp;
                                Core.Zone.Archive[day].Point[z, tic].t_ch2 = (sbyte)(temp-6);
                            }
                            // Heating is flagged when the written temperature is below set point,
                            // so 20 °C against a 21 °C set point gives Ht true.
                            if (Core.Zone.Archive[day].Point[z, tic].t_ch1 < Core.Zone.Archive[day].Point[z, tic].sp_eff) {
                                Core.Zone.Archive[day].Point[z, tic].Ht = true;
                                ++spValid;
                            } else
                                Core.Zone.Archive[day].Point[z, tic].Ht = false;
                            // Only set Cooling if configured cooling
                            if (Core.Zone.IsCoolingValid(z)) {
                                // Cooling needs the temperature above set point plus the zone's
                                // db. When the zone isn't valid for cooling, Cl is left as it was.
                                if (Core.Zone.Archive[day].Point[z, tic].t_ch1 > Core.Zone.Archive[day].Point[z, tic].sp_eff + Core.Zone.ZonePf[z].db)
                                    Core.Zone.Archive[day].Point[z, tic].Cl = true;
                                else
                                    Core.Zone.Archive[day].Point[z, tic].Cl = false;
                            }
                            // magX advances once every tempRateChange+1 tics and wraps to 0 once
                            // it passes varianceMag, so it only ranges from 0 to varianceMag. With
                            // variance 2 and points 1, successive tics get offsets 0,0,1,1,2,2,0.
                            // magX keeps cycling even when Add Variance is off; it just isn't
                            // applied then.
                            if (rateChange==tempRateChange) {
                                rateChange = 0;
                                magX++;
                                if (magX>varianceMag)
                                    magX = 0;
                            } else {
                                rateChange++;
                            }
                        }
                    }
                }
            }
        }
        StatusMsg.Text = "Archive Created";
    }
    private void ClearArchive_Click(object? sender, RoutedEventArgs e)
    {
        // Only the archive is reset; zone and relay settings stay as they are.
        Core.Zone.ArchiveInit();
        StatusMsg.Text = "Archive Cleared";
    }
    /// <summary>
    /// Tag must hold the Grid that hosts this control. Otherwise the cast yields null and the
    /// Remove call throws.
    /// </summary>
    private void Exit_Click(object? sender, RoutedEventArgs e)
    {
        (Tag as Grid)!.Children.Remove(this);
    }

}
