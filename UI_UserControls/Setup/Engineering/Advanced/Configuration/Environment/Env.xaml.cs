/*
 * Edits the environment settings held in Env.Dat through a panel of combo boxes, check boxes and
 * radio buttons. The constructor fills the controls from Env.Dat in PageRefresh while init is
 * false, so the change handlers ignore that filling and only later user edits set ParmChanged. On
 * exit, if a change was flagged, the control values are copied back into Env.Dat on the UI thread
 * and file writes are requested for Env and ZoneSchedule; the control then removes itself from the
 * Grid held in its Tag. The cooling combo is built in code instead and writes Env.Dat.max_ac as
 * soon as its selection changes.
 */
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using System.Collections.Generic;
using Avalonia.Media;
using Core;
using Avalonia.Threading;
using System;
using Avalonia;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Environment
{
    public partial class Config : UserControl
    {

        /// <summary>
        /// Exit_Click writes Env.Dat back only when this is set, so leaving without an edit keeps
        /// the stored values as they were.
        /// </summary>
        private bool ParmChanged = false;

        /// <summary>
        /// Setting ItemsSource and SelectedIndex in PageRefresh raises selection events; while this
        /// is false, those events do not count as user changes.
        /// </summary>
        private bool init = false;

        private Utils.UI.comboBox CoolingMin;



        CheckBox LabelScheduleCoolingEnable;

        private bool _IsSheet = false;

        private Utils.UI.GridBuildRet _grid;

        public Config() : this(false)
        {
        }

        /// <summary>
        /// InitializeComponent has to run first because PageRefresh reads the controls named in the
        /// XAML.
        /// </summary>
        public Config(bool IsSheet = false)
        {
            _IsSheet = IsSheet;
            InitializeComponent();
            PageRefresh();
        }

        // shows Env.Dat: a combo's index is its value, as Exit_Click reads it back
        private void PageRefresh()
        {
            init = false;
            // Max and min share one bound, so both lists offer the same range: with a MaxSp bound
            // of 30, Fill gives 31 items, 0 to 30, and a stored 22 selects index 22.
            Fill(SpMax, Env.BoundarySP.MaxSp, Env.Dat.MaxSp);
            Fill(SpMin, Env.BoundarySP.MaxSp, Env.Dat.MinSp);
            Fill(SBMax, Env.BoundarySP.MaxUFHSB, Env.Dat.MaxUFHSB);
            Fill(SBMin, Env.BoundarySP.MaxUFHSB, Env.Dat.MinUFHSB);
            Fill(ProbeSpMax, Env.BoundarySP.MaxProbeSp, Env.Dat.MaxProbeSp);
            Fill(ProbeSpMin, Env.BoundarySP.MaxProbeSp, Env.Dat.MinProbeSp);
            Fill(FrostProtect, Env.BoundarySP.MaxFP, Env.Dat.MaxFP);
            Fill(DHWSPMax, Env.BoundarySP.MaxDHWSp, Env.Dat.MaxDHWSp);
            Fill(DHWSPMin, Env.BoundarySP.MaxDHWSp, Env.Dat.MinDHWSp);
            // Hysteresis has a fixed range of 0 to 10 rather than a boundary from Env.BoundarySP.
            Fill(DHWHys, 10, Env.Dat.DHWHyst);
            // The invariant abbreviated day names start with Sunday, so the stored day index runs
            // 0 for Sunday to 6 for Saturday.
            DHWLegionellaDay.ItemsSource = global::System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedDayNames;
            DHWLegionellaDay.SelectedIndex = Env.Dat.DHWLegionellaDay;
            DHWLegionellaHour.ItemsSource = Utils.UI.time;
            DHWLegionellaHour.SelectedIndex = Env.Dat.DHWLegionellaHour;
            // Zone.Exec: duration index 0 = 1 hour, 1 = 2 hours, 2 = no legionella cycle
            DHWLegionellaDuration.ItemsSource = new List<string> { "1 Hr", "2 Hr", "Off" };
            DHWLegionellaDuration.SelectedIndex = Env.Dat.DHWLegionellaDuration;
            // The month name array has 13 entries; GetRange keeps the first 12, so index 0 is
            // January and 11 is December.
            ServiceDue.ItemsSource = new List<string>(global::System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedMonthNames).GetRange(0, 12);
            ServiceDue.SelectedIndex = Env.Dat.ServiceDueMonth;
            // Its items come from the same MaxSp + 1 count as SpMax, so cooling offers the same
            // range as the setpoints.
            CoolingMin = new Utils.UI.comboBox(BaseGrid, 5, 31, Utils.UI.ListIdx(Env.BoundarySP.MaxSp + 1, false), Env.Dat.max_ac, Utils.UI.GridType.Setup);
            CoolingMin.Width = 65;
            CoolingMin.selectionChanged += CoolingMin_selectionChanged;

            LabelSchedulesingleSP.IsChecked = Env.Dat.ScheduleSingleSetPoint;
            LabelFloorTempEnable.IsChecked = Env.Dat.FloorTempProgEnable;
            // Each radio pair shows one enum value: ForceOff checks the first button, and any
            // other value checks the second.
            SensorHCForceOff.IsChecked = Env.Dat.HeatingOffLineState == Env.OffLineStateDef.ForceOff;
            SensorHCForceReqState.IsChecked = Env.Dat.HeatingOffLineState != Env.OffLineStateDef.ForceOff;
            SensorDHWForceOff.IsChecked = Env.Dat.DHWOffLineState == Env.OffLineStateDef.ForceOff;
            SensorDHWForceReqState.IsChecked = Env.Dat.DHWOffLineState != Env.OffLineStateDef.ForceOff;
            // If Schedule holds none of these three values, no button is checked, and Exit_Click
            // would then save s24Hr through its final else.
            Schedule7Day.IsChecked = Env.Dat.Schedule == Env.ScheduleDef.s7Day;
            Schedule52.IsChecked = Env.Dat.Schedule == Env.ScheduleDef.s52Day;
            Schedule24Hr.IsChecked = Env.Dat.Schedule == Env.ScheduleDef.s24Hr;
            CheckBoxIsServiceDueEnable.IsChecked = Env.Dat.ServiceDueEnable;
            CheckBoxIsServiceDueUnserviced.IsChecked = Env.Dat.ServiceDueUnserviced;
            CheckBoxIsDateTimeRemote.IsChecked = Env.Dat.IsDateTimeRemote;
            // Only from here on do the change handlers mark ParmChanged.
            init = true;
        }

        // items "0" ... max, value selected
        private static void Fill(ComboBox cb, int max, int value)
        {
            cb.ItemsSource = Utils.UI.ListIdx(max + 1, false);
            cb.SelectedIndex = value;
        }

        /// <summary>
        /// Saves at once, whether or not init or ParmChanged is set; the index is the value, so
        /// index 4 stores 4.
        /// </summary>
        private void CoolingMin_selectionChanged(ComboBox sender, int Idx, string item)
        {

            Env.Dat.max_ac = Idx;
            Env.module.IsfileWriteReq = true;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            if (ParmChanged)
            {
                // The lambda sets IsfileWriteReq again after copying, so a write request stands
                // once the new values are in Env.Dat.
                Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        // If no item is selected, SelectedIndex is -1, and that is stored as it
                        // is.
                        Env.Dat.MaxSp = (sbyte)SpMax.SelectedIndex;
                        Env.Dat.MinSp = (sbyte)SpMin.SelectedIndex;

                        Env.Dat.MaxUFHSB = (sbyte)SBMax.SelectedIndex;
                        Env.Dat.MinUFHSB = (sbyte)SBMin.SelectedIndex;

                        Env.Dat.MaxProbeSp = ProbeSpMax.SelectedIndex;
                        Env.Dat.MinProbeSp = ProbeSpMin.SelectedIndex;

                        Env.Dat.MaxFP = (sbyte)FrostProtect.SelectedIndex;

                        Env.Dat.MaxDHWSp = (sbyte)DHWSPMax.SelectedIndex;
                        Env.Dat.MinDHWSp = DHWSPMin.SelectedIndex;
                        Env.Dat.DHWHyst = DHWHys.SelectedIndex;

                        Env.Dat.DHWLegionellaDay = DHWLegionellaDay.SelectedIndex;
                        Env.Dat.DHWLegionellaHour = DHWLegionellaHour.SelectedIndex;
                        Env.Dat.DHWLegionellaDuration = DHWLegionellaDuration.SelectedIndex;

                        // The cast needs IsChecked to hold a value, so these check boxes must stay
                        // two-state; a null would throw here.
                        Env.Dat.ScheduleSingleSetPoint = (bool)LabelSchedulesingleSP.IsChecked!;

                        Env.Dat.FloorTempProgEnable = (bool)LabelFloorTempEnable.IsChecked!;

                        // Comparing with true makes a null state count as unchecked, which selects
                        // FollowReqState.
                        if (SensorHCForceOff.IsChecked == true)
                            Env.Dat.HeatingOffLineState = Env.OffLineStateDef.ForceOff;
                        else
                            Env.Dat.HeatingOffLineState = Env.OffLineStateDef.FollowReqState;

                        if (SensorDHWForceOff.IsChecked == true)
                            Env.Dat.DHWOffLineState = Env.OffLineStateDef.ForceOff;
                        else
                            Env.Dat.DHWOffLineState = Env.OffLineStateDef.FollowReqState;

                        if (Schedule7Day.IsChecked == true)
                            Env.Dat.Schedule = Env.ScheduleDef.s7Day;
                        else if (Schedule52.IsChecked == true)
                            Env.Dat.Schedule = Env.ScheduleDef.s52Day;
                        else
                            Env.Dat.Schedule = Env.ScheduleDef.s24Hr;

                        Env.Dat.ServiceDueMonth = ServiceDue.SelectedIndex;
                        Env.Dat.ServiceDueEnable = (bool)CheckBoxIsServiceDueEnable.IsChecked!;
                        Env.Dat.ServiceDueUnserviced = (bool)CheckBoxIsServiceDueUnserviced.IsChecked!;

                        Env.Dat.IsDateTimeRemote = (bool)CheckBoxIsDateTimeRemote.IsChecked!;

                        Env.module.IsfileWriteReq = true;

                    }, DispatcherPriority.Normal);

                // ZoneSchedule is also asked to write whenever any setting on this page changed.
                ZoneSchedule.module.IsfileWriteReq = true;
                Env.module.IsfileWriteReq = true;

            }

            ((Grid)this.Tag!).Children.Remove(this);
        }

        /// <summary>
        /// Shared by the check boxes and radio buttons; any tap after init counts as a change, even
        /// one that restores the original value.
        /// </summary>
        private void CheckBoxorRadioButton_Tapped(object sender, RoutedEventArgs e)
        {
            if (init)
            {
                ParmChanged = true;
            }
        }

        /// <summary>
        /// Shared by the combo boxes; a selection made after init marks the page changed.
        /// </summary>
        private void ParameterChangedClick(object sender, SelectionChangedEventArgs e)
        {
            if (init)
            {
                ParmChanged = true;
            }
        }


        private void Help_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
