/*
 * Edits the list of timed slots stored in ZoneSchedule.SchdOnTime for the current zone, for the
 * UISnIdx given to the constructor, and for the day or day group picked with the radio buttons.
 * The constructor builds the day pickers and one row of combo boxes per slot, hooks the
 * zone-select, close and help events, then calls PageRefresh. PageRefresh copies the stored slots
 * into the controls on the UI thread, marks bad times in red and sets what is visible. The edit
 * handlers write a changed value back into the same entry, then call SignalChange, which flags the
 * zone and the file for saving and redraws the page. The static ZoneSchedule.UISnIdx,
 * ZoneSchedule.UIDayIdx and Core.Zone.ZnIdx decide which entry every method reads and writes.
 */
using Avalonia;
using Avalonia.Controls;
using System;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.Interactivity;
using System.Collections.Generic;
using dradetro.UI_UserControls.User.Zone;
using Core;
using Utils;
using static Utils.UI;



namespace dradetro.UI_UserControls.Zone
{
    public partial class ZnSchedule : UserControl
    {
        /// <summary>
        /// Day labels in DayOfWeek order, so Sunday is index 0 and Saturday is index 6; the index
        /// is also the UIDayIdx a tapped button selects in 7-day mode.
        /// </summary>
        private static string[] _Day = new string[] { "Sun", "Mon", "Tue", "Wed", "Thur", "Fri", "Sat" };
        /// <summary>
        /// Index 0 is the weekend group and 1 the weekday group; the constructor uses the same
        /// numbering when it picks today's group.
        /// </summary>
        private static string[] _5Day_2Dat = new string[] { "Sat-Sun", "Mon-Fri" };


        /// <summary>
        /// Each of these arrays has MaxTmSlots entries, and index i is slot i; every combo box also
        /// carries i in its Tag so one handler can serve all rows.
        /// </summary>
        private TextBlock[] TS_Id;
        private comboBox[] TS_StartTimeHr;
        private comboBox[] TS_EndTimeHr;
        private comboBox[] TS_StartTimeMin;
        private comboBox[] TS_EndTimeMin;
        private comboBox[] TS_SP;






        private StackPanel SP_ScheduleWeek;
        private StackPanel SP_Schedule5Day2Day;

        private static DayOfWeek dayOfWeek;
        RadioButton[] SP_ScheduleWeekDays = new RadioButton[7];
        RadioButton[] SP_Schedule5Day2DayDays = new RadioButton[2];
        /// <summary>
        /// False while PageRefresh loads values into the controls, so the selection events those
        /// assignments raise are ignored instead of being written back into the schedule.
        /// </summary>
        private bool init;

        /// <summary>
        /// When true, the zone index is forced to 0 and, on closing, the control is removed from
        /// the Grid held in its Tag instead of from MainWindow.BaseGrid.
        /// </summary>
        private bool IsScheulingException;

        /// <summary>
        /// Kept so Screen_EvClosing can detach itself from the same copy screen it was attached to.
        /// </summary>
        private ZnScheduleCopy Screen;

        public ZnSchedule()
        {

        }
        /// <summary>
        /// _UISnIdx goes into a static field, so it also changes the entry that any other code
        /// reading ZoneSchedule.UISnIdx works on.
        /// </summary>
        public ZnSchedule(int _UISnIdx, bool _IsScheulingException)
        {
            ZoneSchedule.UISnIdx = _UISnIdx;

            IsScheulingException = _IsScheulingException;
            if (IsScheulingException) Core.Zone.ZnIdx = 0;
            // Must run before BaseGrid is used below and before PageRefresh looks up ZnHeader.
            InitializeComponent();

            // the day pickers (the 7 days, or the 5+2 groups), Tag = day
            SP_ScheduleWeek = Utils.UI.StackPanel(600, 30, BaseGrid, Avalonia.Layout.Orientation.Horizontal, 4, 6);
            for (int day = 0; day < 7; day++)
            {
                SP_ScheduleWeekDays[day] = Utils.UI.RadioButton(day, SP_ScheduleWeek, new string[] { "IBase", "IUser", "IStd" }, _Day[day]);
                SP_ScheduleWeekDays[day].Width = 80;
                SP_ScheduleWeekDays[day].Tapped += DayOfWeek_Tapped;
            }
            SP_Schedule5Day2Day = Utils.UI.StackPanel(600, 30, BaseGrid, Avalonia.Layout.Orientation.Horizontal, 4, 6);
            for (int day = 0; day < 2; day++)
            {
                SP_Schedule5Day2DayDays[day] = Utils.UI.RadioButton(day, SP_Schedule5Day2Day, new string[] { "IBase", "IUser", "IStd" }, _5Day_2Dat[day]);
                SP_Schedule5Day2DayDays[day].Width = 120;
                SP_Schedule5Day2DayDays[day].Tapped += DayOfWeek_Tapped;
            }
            // 5+2: today's group first
            if (Env.Dat.Schedule == Env.ScheduleDef._5DayWk2Day)
            {
                // Saturday or Sunday gives 0 (Sat-Sun); any other day gives 1 (Mon-Fri), so a
                // Wednesday opens on Mon-Fri. In 7-day mode UIDayIdx keeps whatever value it
                // already had.
                ZoneSchedule.UIDayIdx = (RTC.Now.DayOfWeek == DayOfWeek.Sunday || RTC.Now.DayOfWeek == DayOfWeek.Saturday) ? 0 : 1;
            }

            // one row per time slot: number, set point, start and end hour and minute, Tag = slot
            List<string> mins = new List<string>();
            // Builds "00" to "59", so a list index equals its minute; the same list serves every
            // minute box.
            for (int m = 0; m < 60; m++)
            {
                mins.Add(m.ToString("00"));
            }
            TS_Id = new TextBlock[ZoneSchedule.MaxTmSlots];
            TS_SP = new comboBox[ZoneSchedule.MaxTmSlots];
            TS_StartTimeHr = new comboBox[ZoneSchedule.MaxTmSlots];
            TS_StartTimeMin = new comboBox[ZoneSchedule.MaxTmSlots];
            TS_EndTimeHr = new comboBox[ZoneSchedule.MaxTmSlots];
            TS_EndTimeMin = new comboBox[ZoneSchedule.MaxTmSlots];
            for (int i = 0; i < ZoneSchedule.MaxTmSlots; i++)
            {
                // Slots are three grid rows apart, starting at row 9: slot 0 is on row 9 and slot
                // 2 on row 15.
                int row = 9 + 3 * i;
                TS_Id[i] = Utils.UI.TextBlock(row, 6, BaseGrid, new string[] { "IBase", "IUser", "IHdr" }, (i + 1).ToString());
                // Starts empty; PageRefresh fills it with the set point range of the zone's type.
                TS_SP[i] = new comboBox(BaseGrid, row, 9, new List<string>(), 0, GridType.IUser);
                TS_SP[i].Width = 80;
                TS_SP[i].Tag = i;
                TS_SP[i].selectionChanged += TS_SP_SelectionChanged;
                // The selected index is stored directly as the hour, so the item order in
                // Utils.UI.time must follow the hours.
                TS_StartTimeHr[i] = new comboBox(BaseGrid, row, 14, new List<string>(Utils.UI.time), 0, GridType.IUser);
                TS_StartTimeHr[i].Width = 80;
                TS_StartTimeHr[i].Tag = i;
                TS_StartTimeHr[i].selectionChanged += TS_StartTimeHr_SelectionChanged;
                TS_StartTimeMin[i] = new comboBox(BaseGrid, row, 18, mins, 0, GridType.IUser);
                TS_StartTimeMin[i].Width = 65;
                TS_StartTimeMin[i].Tag = i;
                TS_StartTimeMin[i].selectionChanged += TS_StartTimeMin_SelectionChanged;
                TS_EndTimeHr[i] = new comboBox(BaseGrid, row, 25, new List<string>(Utils.UI.time), 0, GridType.IUser);
                TS_EndTimeHr[i].Width = 80;
                TS_EndTimeHr[i].Tag = i;
                TS_EndTimeHr[i].selectionChanged += TS_EndTimeHr_SelectionChanged;
                TS_EndTimeMin[i] = new comboBox(BaseGrid, row, 29, mins, 0, GridType.IUser);
                TS_EndTimeMin[i].Width = 65;
                TS_EndTimeMin[i].Tag = i;
                TS_EndTimeMin[i].selectionChanged += TS_EndTimeMin_SelectionChanged;
            }

            // Switching zones, closing and help all reach this page through these events raised by
            // other controls.
            ZoneSelect.ZoneSelectionChanged += ZoneSelect_ZoneSelectionChanged;
            ZoneControls.EvClosing += ZoneControls_EvClosing;
            ZoneControls.EvHelp += ZoneControls_EvHelp;
            PageRefresh();
        }

        private void ZoneControls_EvHelp()
        {
            // Opens the help screen over the main grid.
            ScreenBuild(MainWindow.BaseGrid, new ZoneScheduleHelp(), 0, 0);
        }

        private void ZoneSelect_ZoneSelectionChanged(int ZnIdx)
        {
            // The flag is set on the zone being left, before ZnIdx moves to the new one, and only
            // when a file write is pending.
            if (ZoneSchedule.module.IsfileWriteReq) Core.Zone.ZonePf[Core.Zone.ZnIdx].ScheduleRefreshRequest = true;
            Core.Zone.ZnIdx = ZnIdx;

            // Redraws the slots and the header for the newly selected zone.
            PageRefresh();
        }

        private void ZoneControls_EvClosing()
        {
            // Flags the zone still shown for a schedule refresh when a file write is pending, as
            // when switching zones.
            if (ZoneSchedule.module.IsfileWriteReq) Core.Zone.ZonePf[Core.Zone.ZnIdx].ScheduleRefreshRequest = true;

            // In the exception mode Tag must hold the parent Grid, or the cast fails.
            if (!IsScheulingException) MainWindow.BaseGrid.Children.Remove(this);
            else ((Grid)Tag).Children.Remove(this);

        }
        private void IconSchDefault_Click(object sender, RoutedEventArgs e)
        {
            // Opens the copy screen with true and redraws this page when it closes, so the copied
            // values show up.
            Screen = new ZnScheduleCopy(true);
            ScreenBuild(MainWindow.BaseGrid, Screen, 0, 0);
            Screen.EvClosing += Screen_EvClosing;
        }

        private void Screen_EvClosing()
        {
            // Each click creates a new screen, so the handler is detached from the one that
            // closed.
            Screen.EvClosing -= Screen_EvClosing;
            PageRefresh();
        }

        private void IconCopyZnToZn_Click(object sender,RoutedEventArgs e)
        {
            // Opened with false; no closing handler is attached, so this page is not redrawn when
            // that screen closes.
            ZnScheduleCopy Copy = new ZnScheduleCopy(false);
            ScreenBuild(MainWindow.BaseGrid, Copy, 0, 0);
        }

        private void ZoneControls_EvRefresh()
        {
            PageRefresh();
        }

        private void DayChanged_Tapped(object sender, RoutedEventArgs e)
        {
            if (init)
            {
                ZoneSchedule.UIDayIdx = (int)((RadioButton)sender).Tag;
                PageRefresh();

            }
        }


        private void PageRefresh()
        {
            // Queued on the UI thread, so it runs after the caller returns; setting Items and
            // SelectedIndex inside raises events that see init as false.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                init = false;
                TextBlock ZnHeader = ControlExtensions.FindControl<TextBlock>(this, "ZnHeader");
                // The zone number shown is one-based, so ZnIdx 2 shows "Zn3" followed by the
                // zone's label.
                ZnHeader.Text = "Zn" + (Core.Zone.ZnIdx + 1).ToString() + " " + Core.Zone.ZonePf[Core.Zone.ZnIdx].label;

                DateTime dt = RTC.Now;

                // In 7-day mode the button at UIDayIdx gets the checked style and the other six
                // the plain style.
                if (Env.Dat.Schedule == Env.ScheduleDef._7DayWk)
                {
                    for (int day = 0; day < 7; day++)
                    {
                        if (ZoneSchedule.UIDayIdx == day)
                        {
                            SP_ScheduleWeekDays[day].IsChecked = true;
                            SP_ScheduleWeekDays[day].Classes.Replace(new string[] { "IBase", "IUserChecked", "IStd" });
                        }
                        else
                        {
                            SP_ScheduleWeekDays[day].Classes.Replace(new string[] { "IBase", "IUser", "IStd" });
                        }

                    }
                    SP_ScheduleWeek.IsVisible = true;
                    SP_Schedule5Day2Day.IsVisible = false;


                }
                else if (Env.Dat.Schedule == Env.ScheduleDef._5DayWk2Day)
                {
                    // Any non-zero UIDayIdx becomes 1, so a day index from 7-day mode (for example
                    // 4) maps to the Mon-Fri group.
                    if (ZoneSchedule.UIDayIdx == 0)
                    {
                        ZoneSchedule.UIDayIdx = 0;
                        SP_Schedule5Day2DayDays[0].IsChecked = true;
                        SP_Schedule5Day2DayDays[0].Classes.Replace(new string[] { "IBase", "IUserChecked", "IStd" });
                        SP_Schedule5Day2DayDays[1].Classes.Replace(new string[] { "IBase", "IUser", "IStd" });
                    }
                    else
                    {
                        ZoneSchedule.UIDayIdx = 1;
                        SP_Schedule5Day2DayDays[1].IsChecked = true;
                        SP_Schedule5Day2DayDays[0].Classes.Replace(new string[] { "IBase", "IUser", "IStd" });
                        SP_Schedule5Day2DayDays[1].Classes.Replace(new string[] { "IBase", "IUserChecked", "IStd" });
                    }

                    SP_ScheduleWeek.IsVisible = false;
                    SP_Schedule5Day2Day.IsVisible = true;

                }
                else
                {
                    // In any other schedule mode there is a single day entry at index 0 and both
                    // pickers are hidden.
                    ZoneSchedule.UIDayIdx = 0;
                    SP_ScheduleWeek.IsVisible = false;
                    SP_Schedule5Day2Day.IsVisible = false;
                }

                // The set point range depends on the zone type and sets both the list items and
                // the index offset.
                int MaxSp = Core.Zone.SpMax(Core.Zone.ZonePf[Core.Zone.ZnIdx].Type);
                int MinSp = Core.Zone.SpMin(Core.Zone.ZonePf[Core.Zone.ZnIdx].Type);

                for (int i = 0; i < ZoneSchedule.MaxTmSlots; i++)
                {
                    bool show;
                    // Occ zones get no set point list; their TS_SP items are left as they were.
                    if (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type != Core.Zone.ZnTypeDef.Occ)
                    {
                        List<string> Sp = new List<string>();
                        // Both ends are included: with MinSp 15 and MaxSp 30 this gives 16 items,
                        // "15°" to "30°", and item k stands for MinSp + k.
                        for (int sp = MinSp; sp < MaxSp + 1; sp++)
                        {
                            Sp.Add(sp + "°");
                        }
                        TS_SP[i].Items = Sp;


                        // This is done to prevent a crash if the sch lim's are reduced after a slots have been created
                        // in the higher Sp range
                        
                        if (ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].sp < MinSp) ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].sp = (sbyte)MinSp;
                        // Clamping writes the new value back into the stored schedule, but
                        // SignalChange is not called, so no save flags are set here.
                        if (ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].sp > MaxSp) ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].sp = (sbyte)MaxSp;

                        // With MinSp 15 and a stored sp of 21 the index is 6.
                        int indx = ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].sp - (sbyte)MinSp;

                        if (indx >= 0) TS_SP[i].SelectedIndex = indx;
                        else TS_SP[i].SelectedIndex = 0;
                    }
                    // end fix

                    TS_StartTimeHr[i].SelectedIndex = ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].hr_start;
                    // These assignments raise selection events, but init is false, so nothing is
                    // written back.
                    TS_StartTimeMin[i].SelectedIndex = ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].min_start;
                    TS_EndTimeHr[i].SelectedIndex = ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].hr_end;
                    TS_EndTimeMin[i].SelectedIndex = ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].min_end;

                    show = false;
                    // Only slots below Pts are shown and checked; slots above it keep their old
                    // values but are hidden.
                    if (i < ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].Pts)
                    {
                        show = true;
                        // The fixed date only lets two times of day be compared; an hour above 23
                        // or a minute above 59 would make this constructor throw.
                        DateTime sTime = new DateTime(2020, 1, 1, ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].hr_start, ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].min_start, 0);
                        DateTime eTime = new DateTime(2020, 1, 1, ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].hr_end, ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].min_end, 0);

                        // The end must be strictly after the start, so 08:00 to 08:00 or 09:00 to
                        // 08:30 marks the end boxes red.
                        if (sTime < eTime)
                        {
                            TS_EndTimeHr[i].BorderBrush = new SolidColorBrush(Colors.Black);
                            TS_EndTimeMin[i].BorderBrush = new SolidColorBrush(Colors.Black);
                        }
                        else
                        {
                            TS_EndTimeHr[i].BorderBrush = new SolidColorBrush(Colors.Red);
                            TS_EndTimeMin[i].BorderBrush = new SolidColorBrush(Colors.Red);
                        }
                        // Each slot must start strictly after the previous slot ends; slot 0 has
                        // no previous slot, so its start borders are not changed here.
                        if (i > 0)
                        {
                            sTime = new DateTime(2020, 1, 1, ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i - 1].hr_end, ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i - 1].min_end, 0);
                            eTime = new DateTime(2020, 1, 1, ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].hr_start, ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[i].min_start, 0);

                            if (sTime < eTime)
                            {
                                TS_StartTimeHr[i].BorderBrush = new SolidColorBrush(Colors.Black);
                                TS_StartTimeMin[i].BorderBrush = new SolidColorBrush(Colors.Black);
                            }
                            else
                            {
                                TS_StartTimeHr[i].BorderBrush = new SolidColorBrush(Colors.Red);
                                TS_StartTimeMin[i].BorderBrush = new SolidColorBrush(Colors.Red);
                            }
                        }
                    }

                    TS_Id[i].IsVisible = show;
                    TS_StartTimeHr[i].IsVisible = show;
                    TS_StartTimeMin[i].IsVisible = show;
                    TS_EndTimeHr[i].IsVisible = show;
                    TS_EndTimeMin[i].IsVisible = show;
                    // Zones with a relay source or of type Occ have no set point column.
                    if ((Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.Relay) || (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.Occ))
                    {
                        Label_Sp.IsVisible = false;
                        TS_SP[i].IsVisible = false;
                    }
                    else
                    {
                        Label_Sp.IsVisible = true;
                        // With a single set point only the first row's box is shown, even when Pts
                        // is 0; otherwise a row's box follows that row's visibility.
                        if (Env.Dat.ScheduleSingleSetPoint)
                        {
                            if (i == 0) TS_SP[i].IsVisible = true;
                            else TS_SP[i].IsVisible = false;
                        }
                        else TS_SP[i].IsVisible = show;
                    }

                }
                // Edits are accepted again only after every control holds the stored values.
                init = true;
            }, DispatcherPriority.Normal);
        }

        private void DayOfWeek_Tapped(object sender, RoutedEventArgs e)
        {
            if (init)
            {
                RadioButton rb = (RadioButton)sender;
                // Tag is the day index in 7-day mode or the group index in 5+2 mode, and becomes
                // the UIDayIdx that PageRefresh shows.
                ZoneSchedule.UIDayIdx = (int)rb.Tag;
                PageRefresh();

            }

        }

        private void IconTimeSlotDec_Click(object sender, RoutedEventArgs e)
        {
            // Removes only the last slot; its values stay in OnTime but are hidden. When no slots
            // remain, the zone's Req is cleared.
            if (ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].Pts > 0) ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].Pts--;
            if (ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].Pts == 0) Core.Zone.ZonePf[Core.Zone.ZnIdx].Req = false;

            SignalChange(Core.Zone.ZnIdx);
        }

        private void IconTimeSlotInc_Click(object sender, RoutedEventArgs e)
        {
            // Adds a slot only while Pts is below MaxTmSlots; at the limit the click does nothing.
            if (ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].Pts < ZoneSchedule.MaxTmSlots)
            {
                ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].Pts++;
                int p = ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].Pts - 1;
                // the new slot starts where the one before ends, for an hour, at its set point (the first at the zone's default set point)
                ZoneSchedule.SchedDef ts = new ZoneSchedule.SchedDef();
                // A first slot uses the zone's default set point; a later one takes the previous
                // slot's values below, set point included.
                ts.sp = (sbyte)Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_default;
                if (p > 0)
                {
                    // If the previous slot ends at 09:30, the new one runs from 09:30 to 10:30.
                    ts = ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[p - 1];
                    ts.hr_start = ts.hr_end;
                    ts.min_start = ts.min_end;
                }
                // The end hour stops at 23, so after a slot ending at 23:15 the new one is 23:15
                // to 23:15, which PageRefresh marks red.
                ts.hr_end = (byte)Math.Min(23, ts.hr_start + 1);
                ts.min_end = ts.min_start;
                ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[p] = ts;

                SignalChange(Core.Zone.ZnIdx);
            }
        }

        /// <summary>
        /// Each time handler finds its slot from the Tag, stores the selected index as the hour or
        /// minute, then calls SignalChange, which redraws and checks the times again.
        /// </summary>
        private void TS_StartTimeHr_SelectionChanged(ComboBox ctrl, int Idx, string item)
        {
            if (init)
            {
                int slot = (int)ctrl.Tag;
                ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[slot].hr_start = (byte)ctrl.SelectedIndex;
                SignalChange(Core.Zone.ZnIdx);
            }

        }
        /// <summary>
        /// The selected index is the minute, because the minute list runs from "00" to "59".
        /// </summary>
        private void TS_StartTimeMin_SelectionChanged(ComboBox ctrl, int Idx, string item)
        {
            if (init)
            {
                int slot = (int)ctrl.Tag;
                ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[slot].min_start = (byte)ctrl.SelectedIndex;
                SignalChange(Core.Zone.ZnIdx);
            }
        }

        /// <summary>
        /// A new end hour is checked against this slot's start in the next redraw.
        /// </summary>
        private void TS_EndTimeHr_SelectionChanged(ComboBox ctrl, int Idx, string item)
        {
            if (init)
            {
                int slot = (int)ctrl.Tag;
                ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[slot].hr_end = (byte)ctrl.SelectedIndex;
                SignalChange(Core.Zone.ZnIdx);            }
        }
        /// <summary>
        /// Works like the other time handlers, for the end minute.
        /// </summary>
        private void TS_EndTimeMin_SelectionChanged(ComboBox ctrl, int Idx, string item)
        {
            if (init)
            {
                int slot = (int)ctrl.Tag;
                ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[slot].min_end = (byte)ctrl.SelectedIndex;
                SignalChange(Core.Zone.ZnIdx);            }
        }

        /// <summary>
        /// Turns a list index back into a set point using the same offset PageRefresh used.
        /// </summary>
        private void TS_SP_SelectionChanged(ComboBox ctrl, int Idx, string item)
        {
            if (init)
            {
                int slot = (int)ctrl.Tag;
                // With MinSp 15, index 6 gives 21; the zone is signalled only if the stored value
                // actually changes.
                int SelectedSP = Core.Zone.SpMin(Core.Zone.ZonePf[Core.Zone.ZnIdx].Type) + ctrl.SelectedIndex;
                if (ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[slot].sp != (sbyte)SelectedSP)
                {
                    ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[slot].sp = (sbyte)SelectedSP;
                    SignalChange(Core.Zone.ZnIdx);
                }
            }
        }

        /// <summary>
        /// Flags the zone for a schedule refresh and a transition, marks the schedule file for
        /// writing, then redraws so the red borders match the new values.
        /// </summary>
        private void SignalChange(int ZnIdx)
        {
            Core.Zone.ZonePf[ZnIdx].ScheduleRefreshRequest = true;
            Core.Zone.ZonePf[ZnIdx].ScheduleTransitionRequest = true;
            ZoneSchedule.module.IsfileWriteReq = true;

            PageRefresh();
        }
    }
}
