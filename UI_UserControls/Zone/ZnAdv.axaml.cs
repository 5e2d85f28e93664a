/*
 * Edits the advanced settings of the zone at Core.Zone.ZnIdx, held in Core.Zone.ZonePf. The
 * constructor places combo boxes and radio rows on BaseGrid and hooks the zone-switch, close and
 * help events. It then calls PageRefresh, which loads the zone's values and shows only the
 * controls that fit its type, sensor source and cooling state. Both selection handlers set
 * parmchanged only while init is true, so values loaded by code never count as edits. Before ZnIdx
 * changes or the page closes, UpdateRecord copies every control back into the current zone and
 * requests a file write; it must run first, or the edits would land in the newly selected zone.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Core;
using Utils;
using System.Collections.Generic;

namespace dradetro.UI_UserControls.Zone
{
    public partial class ZnAdv : UserControl
    {
        public ZnAdv()
        {
            InitializeComponent();

            // set points (left), the zone's other settings (right); PageRefresh shows those of the zone's type
            Utils.UI.TextBlock(ref LabelHrdSp, 4, 2, BaseGrid, new string[] { "IBase", "IUser", "IHdr" });
            // The helper creates LabelHrdSp through ref, so its text is set here afterwards;
            // PageRefresh hides it together with the set-point combos.
            LabelHrdSp.Text = "Set-Point";
            // Created with no items, because its range depends on the zone (SpMax/SpMin);
            // ValuesSet and PageRefresh rebuild it for each zone.
            SPDefaultOn = ComboBoxAdd(6, 10, "Default", new List<string>());
            SB = ComboBoxAdd(9, 10, "SetBack", new List<string>());
            // The setback range comes from fixed Core.Zone limits rather than per-zone ones; the
            // initial selection is the current zone's sb.
            SB.ItemsBuild(Core.Zone.MaxSpSB, Core.Zone.MinSpSB, "", "°C", Core.Zone.ZonePf[Core.Zone.ZnIdx].sb);
            // SB and SPOff share row 9, and PageRefresh never shows both: comfort and UFH zones
            // get SB, eco and other zones get SPOff, and the no-set-point case hides both.
            SPOff = ComboBoxAdd(9, 10, "Off", new List<string>());
            SPOff.ItemsBuild(Core.Zone.MaxSpOFF, Core.Zone.MinSpOFF, "", "°C", Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_off);
            // UFHBoostHt and DHWT share row 12: DHWT is shown only for eco zones, and the boost
            // controls only for comfort and UFH zones, so they never overlap.
            UFHBoostHt = ComboBoxAdd(12, 10, "Boost Heat", new List<string>());
            UFHBoostHt.ItemsBuild(Core.Zone.MaxSpBH, Core.Zone.MinSpBH, "+", "°C", Core.Zone.ZonePf[Core.Zone.ZnIdx].bh);
            DHWT = ComboBoxAdd(12, 10, "DHW Boost", Utils.UI.ListIdx(6, true, "", "0 min"));
            // Each time combo gets its own copy of Utils.UI.time, so the two combos do not share
            // one list instance.
            UFHBoostStart = ComboBoxAdd(15, 10, "Boost Start", new List<string>(Utils.UI.time));
            UFHBoostStop = ComboBoxAdd(18, 10, "Boost End", new List<string>(Utils.UI.time));

            // Index 0 is Off and 1 is On; PageRefresh and UpdateRecord rely on this to map the
            // zone's booleans to and from SelectedIndex.
            List<string> OffOn = new List<string> { "Off", "On" };
            SensorLockout = RadioButtonAdd(4, "Sensor Lockout", OffOn);
            // UpdateRecord casts the selected index straight to ZnOptDef, so this list must stay
            // in the enum's order; the same holds for FanSpeed and ZnCoolingFanSpeedDef.
            Optimization = RadioButtonAdd(6, "Optimization", new List<string> { "Off", "Curve 1", "Curve 2", "Curve 3", "Auto" });
            FanSpeed = RadioButtonAdd(8, "Fan Speed", new List<string> { "Off", "F1", "F2", "F3", "Auto" });
            CoolingSchedule = RadioButtonAdd(10, "Cooling Schedule", OffOn);
            NtCoolingLimiter = RadioButtonAdd(12, "Night Cooling", OffOn);
            // Column 27 puts the night cooling combos in the right half; ComboBoxAdd places the
            // label at 27 - 8 = 19, in line with the radio rows.
            NtCoolingLimit = ComboBoxAdd(14, 27, "Night Limit", new List<string>());
            NtCoolingLimit.ItemsBuild(10, 0, "", "", Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingLimit);
            // Minute strings "00" to "59" (m = 5 gives "05"), used as the second list of the
            // two-part time combos, read through SelectedIndex2.
            List<string> mins = new List<string>();
            for (int m = 0; m < 60; m++)
            {
                mins.Add(m.ToString("00"));
            }
            // Built directly rather than through ComboBoxAdd because it takes the extra minutes
            // list, so the handler and the label at column 19 (27 - 8) are added by hand.
            NtCoolingLimiterStartTime = new Utils.UI.comboBox(BaseGrid, 17, 27, new List<string>(Utils.UI.time), 0, Utils.UI.GridType.IUser, mins);
            NtCoolingLimiterStartTime.selectionChanged += selectionChanged;
            LabelAdd(NtCoolingLimiterStartTime, 19, "Night Start");
            // Hours come from Utils.UI.ListIdx(24, false, "", "h") and minutes from the shared
            // mins list; both indexes are stored as the night cooling duration.
            NtCoolingLimiterDuration = new Utils.UI.comboBox(BaseGrid, 20, 27, Utils.UI.ListIdx(24, false, "", "h"), 0, Utils.UI.GridType.IUser, mins);
            NtCoolingLimiterDuration.selectionChanged += selectionChanged;
            LabelAdd(NtCoolingLimiterDuration, 19, "Night Duration");

            // These handlers save any pending edits before the zone index changes or the page is
            // removed.
            ZoneSelect.ZoneSelectionChanged += ZoneSelect_ZoneSelectionChanged;
            ZoneControls.EvClosing += ZoneControls_EvClosing;
            ZoneControls.EvHelp += ZoneControls_EvHelp;
            // Runs last, because PageRefresh and ValuesSet touch every control field, and all of
            // them must exist first.
            PageRefresh();
        }

        // a comboBox at (row, col) with its label, shown with it
        private Utils.UI.comboBox ComboBoxAdd(int row, int col, string label, List<string> items)
        {
            Utils.UI.comboBox c = new Utils.UI.comboBox(BaseGrid, row, col, items, 0, Utils.UI.GridType.IUser);
            c.selectionChanged += selectionChanged;
            // The label goes 8 columns left of the combo on the same row; for example, col 10 puts
            // the label at col 2.
            LabelAdd(c, col - 8, label);
            return c;
        }

        private void LabelAdd(Control c, int col, string label)
        {
            // The row is read from the control itself, so the label always sits on the control's
            // row.
            TextBlock tb = Utils.UI.TextBlock(Grid.GetRow(c), col, BaseGrid, new string[] { "IBase", "IUser", "IStd" }, label);
            // Binds the label's visibility to the control's, so when PageRefresh hides a combo,
            // its label is hidden too.
            tb[!IsVisibleProperty] = c[!IsVisibleProperty];
        }

        // Off/On ... choices in a row at (row, right half)
        private ParmRadioButton RadioButtonAdd(int row, string label, List<string> list)
        {
            // Every row is placed at column 19 with horizontal choices; the caller passes only the
            // row.
            ParmRadioButton p = new ParmRadioButton(label, row, 19, BaseGrid, list, Utils.UI.GridType.User, 0, 0, 30, 145, Avalonia.Layout.Orientation.Horizontal, 70);
            p.SelectionChanged += SelectionChanged;
            return p;
        }

        /// <summary>
        /// init is false while PageRefresh fills the controls. parmchanged records a user edit made
        /// after that and is cleared only by UpdateRecord.
        /// </summary>
        private bool init, parmchanged;
        private TextBlock LabelHrdSp = new TextBlock();

        private Utils.UI.comboBox SPDefaultOn, SB, SPOff, UFHBoostHt, UFHBoostStart, UFHBoostStop, DHWT;
        private ParmRadioButton SensorLockout, Optimization, FanSpeed, CoolingSchedule, NtCoolingLimiter;
        private Utils.UI.comboBox NtCoolingLimit, NtCoolingLimiterStartTime, NtCoolingLimiterDuration;

        /// <summary>
        /// Handler for ParmRadioButton rows; it only flags the change, and saving waits for a zone
        /// switch or close.
        /// </summary>
        private void SelectionChanged()
        {
            if (init)
            {
                parmchanged = true;
            }
        }
        
        /// <summary>
        /// Same role for the combo boxes, whose event passes the sender, index and item, all
        /// ignored here.
        /// </summary>
        private void selectionChanged(ComboBox sender, int Idx, string item)
        {
            if (init)
            {
                parmchanged = true;
            }
        }

        #region UI events...
        /// <summary>
        /// Opens the ZnZigbee screen for the current zone on the main grid without removing this
        /// page.
        /// </summary>
        private void AddDevices_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.Setup.Engineering.Retrofit.Zone.ZnZigbee(Core.Zone.ZnIdx, Utils.UI.GridType.OnBoard, false), 0, 0);
        }

        private void ZoneControls_EvHelp()
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.User.Zone.ZnAdvHelp(), 0, 0);
        }

        /// <summary>
        /// Pending edits are written to the old zone before ZnIdx is replaced; PageRefresh then
        /// loads the new zone.
        /// </summary>
        private void ZoneSelect_ZoneSelectionChanged(int ZnIdx)
        {
            if (parmchanged)
            {
                UpdateRecord();
            }
            Core.Zone.ZnIdx = ZnIdx;
            PageRefresh();
        }

        private void ZoneControls_EvClosing()
        {
            if (parmchanged)
            {
                UpdateRecord();
            }
            // The page removes itself from the main grid only after any pending edits are saved.
            MainWindow.BaseGrid.Children.Remove(this);
        }
        #endregion

        #region Page Refresh, Update Records...
        private void PageRefresh()
        {
            // Cleared first so that the SelectedIndex assignments below do not set parmchanged.
            init = false;
            ValuesSet();

            TextBlock thdr = this.FindControl<TextBlock>("ZnHeader");
            // The header uses a 1-based zone number; for example, ZnIdx 2 gives "Zn3 " followed by
            // the zone's label.
            thdr.Text = "Zn" + (Core.Zone.ZnIdx + 1).ToString() + " " + Core.Zone.ZonePf[Core.Zone.ZnIdx].label;

            // Reduced setback zones and zones controlled on the OT contact show no set-point
            // controls at all.
            if ((Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.RSetBackZone)||(Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.ControlOnOTContact))
            {
                LabelHrdSp.IsVisible = false;
                SPDefaultOn.IsVisible = false;
                SB.IsVisible = false;
                SPOff.IsVisible = false;
                UFHBoostHt.IsVisible = false;
                UFHBoostStart.IsVisible = false;
                UFHBoostStop.IsVisible = false;
                DHWT.IsVisible = false;
            }
            else
            {
                LabelHrdSp.IsVisible = true;
                SPDefaultOn.IsVisible = true;
                // Rebuilt with this zone's own limits and its current default set point.
                SPDefaultOn.ItemsBuild(Core.Zone.SpMax(Core.Zone.ZnIdx), Core.Zone.SpMin(Core.Zone.ZnIdx), "", "°C", Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_default);

                if ((Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.ComfortZone) || (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.UFHZone))
                {
                    SPOff.IsVisible = false;
                    SB.ItemsBuild(Core.Zone.MaxSpSB, Core.Zone.MinSpSB, "", "°C", Core.Zone.ZonePf[Core.Zone.ZnIdx].sb);
                    SB.IsVisible = true;
                    // The three boost controls appear only when ZoneSchedule.Boost is set for the
                    // current season, but their values are loaded either way.
                    UFHBoostHt.IsVisible = ZoneSchedule.Boost[(int)ZoneSchedule.Season];
                    UFHBoostHt.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].bh;
                    UFHBoostStart.IsVisible = ZoneSchedule.Boost[(int)ZoneSchedule.Season];
                    UFHBoostStart.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].BoostStart;
                    UFHBoostStop.IsVisible = ZoneSchedule.Boost[(int)ZoneSchedule.Season];
                    UFHBoostStop.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].BoostStop;
                    DHWT.IsVisible = false;
                }
                else if (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.EcoZone)
                {
                    SB.IsVisible = false;
                    SPOff.IsVisible = true;
                    SPOff.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_off;
                    UFHBoostHt.IsVisible = false;
                    UFHBoostStart.IsVisible = false;
                    UFHBoostStop.IsVisible = false;
                    DHWT.IsVisible = true;
                    DHWT.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].DHWBoostTSelIdx;
                }
                else
                {
                    SB.IsVisible = false;
                    SPOff.IsVisible = true;
                    SPOff.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_off;
                    UFHBoostHt.IsVisible = false;
                    UFHBoostStart.IsVisible = false;
                    UFHBoostStop.IsVisible = false;
                    DHWT.IsVisible = false;
                }
            }

            // Sensor lockout is also hidden for the Demand sensor source, on top of the
            // no-set-point cases.
            if ((Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.RSetBackZone)
                || (Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.Demand)
                || (Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.ControlOnOTContact))
            {
                SensorLockout.IsVisible = false;
            }
            else
            {
                SensorLockout.IsVisible = true;
                // The LkOut boolean maps to index 0 (false) or 1 (true), the reverse of
                // UpdateRecord.
                if (!Core.Zone.ZonePf[Core.Zone.ZnIdx].LkOut)
                {
                    SensorLockout.SelectedIndex = 0;
                }
                else
                {
                    SensorLockout.SelectedIndex = 1;
                }
            }

            // Optimization is hidden for eco zones as well as in the no-set-point cases.
            if ((Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.RSetBackZone) || (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.EcoZone)
                 || (Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.ControlOnOTContact))
            {
                Optimization.IsVisible = false;
            }
            else
            {
                Optimization.IsVisible = true;
                Optimization.SelectedIndex = (int)Core.Zone.ZonePf[Core.Zone.ZnIdx].Opt;
            }

            // Only visibility depends on cooling; the fan speed index is loaded regardless, so
            // UpdateRecord writes back the same value when it is hidden.
            if (Core.Zone.IsCoolingValid(Core.Zone.ZnIdx) == false)
            {
                FanSpeed.IsVisible = false;
            }
            else
            {
                FanSpeed.IsVisible = true;
            }
            FanSpeed.SelectedIndex = (int)Core.Zone.ZonePf[Core.Zone.ZnIdx].FanSpeedMode;

            // Night Cooling Limiter
            if (Cooling.module.IsProductLicienced && Core.Zone.IsCoolingValid(Core.Zone.ZnIdx))
            {
                NtCoolingLimiter.IsVisible = true;
                NtCoolingLimit.IsVisible = true;
                NtCoolingLimiterStartTime.IsVisible = true;
                NtCoolingLimiterDuration.IsVisible = true;
            }
            else
            {
                NtCoolingLimiter.IsVisible = false;
                NtCoolingLimit.IsVisible = false;
                NtCoolingLimiterStartTime.IsVisible = false;
                NtCoolingLimiterDuration.IsVisible = false;
            }

            // Values are loaded even when the controls are hidden, so saving never overwrites them
            // with defaults.
            if (!Core.Zone.ZonePf[Core.Zone.ZnIdx].IsNightCoolingEnable)
                NtCoolingLimiter.SelectedIndex = 0;
            else
                NtCoolingLimiter.SelectedIndex = 1;
            NtCoolingLimit.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingLimit;
            NtCoolingLimiterStartTime.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingStartHr;
            NtCoolingLimiterStartTime.SelectedIndex2 = Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingStartMin;
            NtCoolingLimiterDuration.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingDurationHr;
            NtCoolingLimiterDuration.SelectedIndex2 = Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingDurationMin;

            // Cooling Schedule
            if (Core.Zone.IsCoolingValid(Core.Zone.ZnIdx))
            {
                CoolingSchedule.IsVisible = true;
            }
            else
            {
                CoolingSchedule.IsVisible = false;
            }
            if (!Core.Zone.ZonePf[Core.Zone.ZnIdx].IsCoolingScheduleEnable)
                CoolingSchedule.SelectedIndex = 0;
            else
                CoolingSchedule.SelectedIndex = 1;

            // Set last; from here on, any selection change counts as an edit.
            init = true;
        }

        // every control shows the zone's value, shown or not (UpdateRecord writes them all back)
        private void ValuesSet()
        {
            // The default set point is rebuilt rather than just selected, because its range is
            // zone-specific.
            SPDefaultOn.ItemsBuild(Core.Zone.SpMax(Core.Zone.ZnIdx), Core.Zone.SpMin(Core.Zone.ZnIdx), "", "°C", Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_default);
            SB.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].sb;
            SPOff.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_off;
            UFHBoostHt.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].bh;
            UFHBoostStart.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].BoostStart;
            UFHBoostStop.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].BoostStop;
            DHWT.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].DHWBoostTSelIdx;
            SensorLockout.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].LkOut ? 1 : 0;
            Optimization.SelectedIndex = (int)Core.Zone.ZonePf[Core.Zone.ZnIdx].Opt;
        }

        /// <summary>
        /// Writes every field, visible or not; hidden controls still hold the values that were
        /// loaded, so those fields keep their values.
        /// </summary>
        private void UpdateRecord()
        {
            Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_default = SPDefaultOn.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_off = SPOff.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].sb = SB.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].bh = UFHBoostHt.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].BoostStart = UFHBoostStart.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].BoostStop = UFHBoostStop.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].DHWBoostTSelIdx = DHWT.SelectedIndex;

            if (SensorLockout.SelectedIndex == 0)
            {
                Core.Zone.ZonePf[Core.Zone.ZnIdx].LkOut = false;
            }
            else
            {
                Core.Zone.ZonePf[Core.Zone.ZnIdx].LkOut = true;
            }
            // The index is narrowed to byte before the enum cast; for example, index 4 ("Auto")
            // becomes enum value 4.
            Core.Zone.ZonePf[Core.Zone.ZnIdx].Opt = (Core.Zone.ZnOptDef)(byte)Optimization.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].FanSpeedMode = (Core.Zone.ZnCoolingFanSpeedDef)(byte)FanSpeed.SelectedIndex;
            if (CoolingSchedule.SelectedIndex == 0)
                Core.Zone.ZonePf[Core.Zone.ZnIdx].IsCoolingScheduleEnable = false;
            else
                Core.Zone.ZonePf[Core.Zone.ZnIdx].IsCoolingScheduleEnable = true;

            if (NtCoolingLimiter.SelectedIndex == 0)
                Core.Zone.ZonePf[Core.Zone.ZnIdx].IsNightCoolingEnable = false;
            else
                Core.Zone.ZonePf[Core.Zone.ZnIdx].IsNightCoolingEnable = true;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingLimit = NtCoolingLimit.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingStartHr = NtCoolingLimiterStartTime.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingStartMin = NtCoolingLimiterStartTime.SelectedIndex2;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingDurationHr = NtCoolingLimiterDuration.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingDurationMin = NtCoolingLimiterDuration.SelectedIndex2;

            // Flags the zone module to write its file, then clears parmchanged so the same edits
            // are not saved again.
            Core.Zone.module.IsfileWriteReq = true;
            parmchanged = false;
        }
        #endregion
    }
}
