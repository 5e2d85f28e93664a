/*
 * Shows a panel that copies the current zone's schedule (Core.Zone.ZnIdx) for the displayed season
 * and day onto chosen days and zones. In restore mode it resets those days and zones to defaults
 * instead. The constructor builds day check boxes from the week layout and one check box per zone.
 * The select buttons only change zones whose Multi type agrees with the current zone's. Paste
 * sends the checked days through CopyToZones, raises EvClosing, adds the write request to
 * ZoneSchedule.module, and removes the panel from the Grid held in Tag; Exit removes it without
 * copying.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using SystemIO.Zigbee;
using Core;

namespace dradetro.UI_UserControls.Zone;

public partial class ZnScheduleCopy : UserControl
{
    /// <summary>
    /// A checked box's index is used as the target day slot, so these names must follow the slot
    /// order, 0 Sunday to 6 Saturday.
    /// </summary>
    private String[] _Day = { "Sun", "Mon", "Tue", "Wed", "Thur", "Fri", "Sat" };
    /// <summary>
    /// Sat-Sun sits at index 0 and Mon-Fri at index 1, matching the day slots that the 5+2 branch
    /// of PasteClick writes.
    /// </summary>
    private String[] _Day5_2 = {"Sat-Sun", "Mon-Fri"};
    /// <summary>
    /// CopyToZones sets this only when a zone is written. It stays false when no box was checked or
    /// no checked zone matched.
    /// </summary>
    bool WrReq = false;
    public bool IsFactorDefaults;
    
    CheckBox[] Day;

    private int DayMax;
    private Button Exit;
    private CheckBox[] Zone;
    
    private enum SelectionType
    {
        Select,
        Deselect
    }

    
    public event ScreenClosing EvClosing;
    
    
    public ZnScheduleCopy(bool _IsFactorDefaults)
    {
        IsFactorDefaults = _IsFactorDefaults;
        InitializeComponent();

        WinHeader1.Text = IsFactorDefaults ? "Restore Default Schedule" : "Copy Zone Schedule";
        WinHeader2.Text = Core.Zone.LabelGet(Core.Zone.ZnIdx);
        LabelPaste.Text = IsFactorDefaults ? "Restore" : "Paste";

        // the days to paste to (the 7 days, the 5+2 groups, none for one daily schedule), Tag = day
        string[] days = Env.Dat.Schedule == Env.ScheduleDef._7DayWk ? _Day : Env.Dat.Schedule == Env.ScheduleDef._5DayWk2Day ? _Day5_2 : new string[0];
        // DayMax bounds the day select loops and the 7-day paste loop. It is 0 for a daily
        // schedule, so the day buttons then do nothing.
        DayMax = days.Length;
        Day = new CheckBox[DayMax];
        for (int dc = 0; dc < DayMax; dc++)
        {
            Day[dc] = Utils.UI.CheckBox(9 + 2 * dc, 2, BaseGrid, Utils.UI.GridType.IUser, days[dc], dc);
        }
        // the zones to paste to, 8 a column, Tag = zone
        Zone = new CheckBox[Env.Dat.max_zones];
        for (int zc = 0; zc < Env.Dat.max_zones; zc++)
        {
            // Zone 10 gets positions 9 + 2 * 2 = 13 and 7 + 7 * 1 = 14, the third entry of the
            // second group of 8.
            Zone[zc] = Utils.UI.CheckBox(9 + 2 * (zc % 8), 7 + 7 * (zc / 8), BaseGrid, Utils.UI.GridType.IUser, Core.Zone.LabelGet(zc), zc);
        }
        Exit = Utils.UI.Button(26, 42, BaseGrid, Utils.UI.GridType.IUser, Utils.UI.CtrlWidth.small, "Exit");
        Exit.Click += Exit_Click;
    }

    public ZnScheduleCopy()
    {
    }


    /// <summary>
    /// Tag must hold the parent Grid. Leaving this way raises no EvClosing and sets no write flag.
    /// </summary>
    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        ((Grid)Tag).Children.Remove(this);
    }

    /// <summary>
    /// Among the zones IsCheckValid accepts, this checks the Sleeping ones and clears the rest.
    /// Zones of the other Multi kind keep their state.
    /// </summary>
    private void SelectSleeping_Click(object sender, RoutedEventArgs e)
    {
        for (int zc = 0; zc < Env.Dat.max_zones; zc++)
        {
            if (IsCheckValid(zc))
            {
                if (Core.Zone.ZonePf[zc].LvSl == Core.Zone.ZnLvSlDef.Sleeping)
                {
                    Zone[zc].IsChecked = true;
                }
                else
                {
                    Zone[zc].IsChecked = false;
                }
            }
        }

    }

    /// <summary>
    /// Same as the Sleeping selection, but keyed on Living.
    /// </summary>
    private void SelectLiving_Click(object sender, RoutedEventArgs e)
    {
        for (int zc = 0; zc < Env.Dat.max_zones; zc++)
        {
            if (IsCheckValid(zc))
            {
                if (Core.Zone.ZonePf[zc].LvSl == Core.Zone.ZnLvSlDef.Living)
                {
                    Zone[zc].IsChecked = true;
                }
                else
                {
                    Zone[zc].IsChecked = false;
                }
            }
        }

    }

    private void DeSelectAll_Click(object sender, RoutedEventArgs e)
    {
        for (int zc = 0; zc < Env.Dat.max_zones; zc++)
        {
            if (IsCheckValid(zc))
            {
                Zone[zc].IsChecked = false;
            }
        }
    }

    private void SelectAll_Click(object sender, RoutedEventArgs e)
    {
        for (int zc = 0; zc < Env.Dat.max_zones; zc++)
        {
            if (IsCheckValid(zc))
            {
                Zone[zc].IsChecked = true;
            }
        }

    }

    /// <summary>
    /// The parameter is the target zone, and the current zone is read through Core.Zone.ZnIdx. The
    /// result is true when both are Multi or both are not; for example, a Multi current zone and a
    /// non-Multi target give false.
    /// </summary>
    private bool IsCheckValid(int ZnIdx)
    {
        bool ret = false;
        
        if (    ((Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.Multi) && (Core.Zone.ZonePf[ZnIdx].Type == Core.Zone.ZnTypeDef.Multi)) 
             || ((Core.Zone.ZonePf[Core.Zone.ZnIdx].Type != Core.Zone.ZnTypeDef.Multi) && (Core.Zone.ZonePf[ZnIdx].Type != Core.Zone.ZnTypeDef.Multi))
        )
        {
            ret = true;
        }

        return ret;
    }

    private void DeSelectALLDays_Click(object sender, RoutedEventArgs e)
    {
        for (int dc = 0; dc < DayMax; dc++)
        {
            Day[dc].IsChecked = false;
        }
    }

    private void SelectAllDays_Click(object sender, RoutedEventArgs e)
    {
        for (int dc = 0; dc < DayMax; dc++)
        {
            Day[dc].IsChecked = true;
        }
    }

    private void PasteClick(object? sender, RoutedEventArgs e)
    {
        // 0 Sunday
        // 1 Monday
        // 2 Tuesday
        // 3 Wednesday
        // 4 Thursday
        // 5 Friday
        // 6 Saturday


        if (Env.Dat.Schedule == Env.ScheduleDef.Daily)
        {
            // A daily schedule copies slot 0 onto slot 0 and ignores the day boxes.
            CopyToZones(0, 0);
        }
        else if (Env.Dat.Schedule == Env.ScheduleDef.Weekday5p2)
        {

            // The Mon-Fri box writes slot 1 and the Sat-Sun box writes slot 0. Both copy from the
            // day shown in the schedule screen (UIDayIdx).
            if (Day[1].IsChecked == true)
            {
                CopyToZones(1, (uint)ZoneSchedule.UIDayIdx);
            }

            if (Day[0].IsChecked == true)
            {
                CopyToZones(0, (uint)ZoneSchedule.UIDayIdx);
            }

        }
        else
        {
            // Each checked box's index is its target slot; for example, the Wed box, dc = 3,
            // receives the shown day in slot 3.
            for (uint dc = 0; dc < DayMax; dc++)
            {
                if (Day[dc].IsChecked == true)
                {
                    CopyToZones(dc, (uint)ZoneSchedule.UIDayIdx);             
                }

            }

        }

        // Call event..
        if (EvClosing != null)
        {
            // This is raised after all copies and before the write flag is set and the panel is
            // removed.
            EvClosing.Invoke();
        }

        // The OR keeps a write request that was already pending.
        ZoneSchedule.module.IsfileWriteReq |= WrReq;
        
        ((Grid)Tag).Children.Remove(this);
    }


    /// <summary>
    /// For each checked zone, this writes day toDay of season UISnIdx, either from the current
    /// zone's day fromDay or from the defaults.
    /// </summary>
    private void CopyToZones(uint toDay, uint fromDay)
    {
        for (uint zc = 0; zc < Env.Dat.max_zones; zc++)
        {
            if (Zone[zc].IsChecked == true)
            {
                // Copy mode repeats the IsCheckValid test, so a zone of the other Multi kind that
                // was checked by hand is skipped.
                if (!IsFactorDefaults)
                {
                    if ((Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.Multi) &&
                        (Core.Zone.ZonePf[zc].Type == Core.Zone.ZnTypeDef.Multi) ||
                        (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type != Core.Zone.ZnTypeDef.Multi) &&
                        (Core.Zone.ZonePf[zc].Type != Core.Zone.ZnTypeDef.Multi))
                    {
                        // Pts and the five fields of each of the MaxTmSlots slots are copied one
                        // by one. If the source zone is itself checked and toDay equals fromDay,
                        // it is copied onto itself unchanged.
                        ZoneSchedule.SchdOnTime[zc, ZoneSchedule.UISnIdx, toDay].Pts =
                            ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, fromDay].Pts;

                        for (int skc = 0; skc < ZoneSchedule.MaxTmSlots; skc++)
                        {

                            ZoneSchedule.SchdOnTime[zc, ZoneSchedule.UISnIdx, toDay].OnTime[skc].sp =
                                ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, fromDay]
                                    .OnTime[skc].sp;
                            ZoneSchedule.SchdOnTime[zc, ZoneSchedule.UISnIdx, toDay].OnTime[skc].hr_start =
                                ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, fromDay]
                                    .OnTime[skc].hr_start;
                            ZoneSchedule.SchdOnTime[zc, ZoneSchedule.UISnIdx, toDay].OnTime[skc].min_start =
                                ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, fromDay]
                                    .OnTime[skc].min_start;
                            ZoneSchedule.SchdOnTime[zc, ZoneSchedule.UISnIdx, toDay].OnTime[skc].hr_end =
                                ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, fromDay]
                                    .OnTime[skc].hr_end;
                            ZoneSchedule.SchdOnTime[zc, ZoneSchedule.UISnIdx, toDay].OnTime[skc].min_end =
                                ZoneSchedule.SchdOnTime[Core.Zone.ZnIdx, ZoneSchedule.UISnIdx, fromDay]
                                    .OnTime[skc].min_end;
                        }

                        // These flags are set only on zones actually written.
                        Core.Zone.ZonePf[zc].ScheduleRefreshRequest = true;
                        Core.Zone.ZonePf[zc].ScheduleTransitionRequest = true;
                        WrReq = true;

                    }
                }
                else
                {
                    // Restore mode skips the Multi test, so every checked zone gets its defaults
                    // for this day and season.
                    ZoneSchedule.DefaultInit((int)toDay, ZoneSchedule.UISnIdx, (int)zc);
                    WrReq = true;
                }
            }
            
        }
    }
}
