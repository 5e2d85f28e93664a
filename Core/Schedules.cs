/*
 * Keeps every zone's weekly schedule for each season, builds it from default templates, serialises
 * it, and on each call decides whether a zone is inside an on-slot. Default fills the SchedDefault
 * templates and copies them into SchdOnTime through DefaultInit. CurrentInit turns one zone's
 * stored day into minute ranges in SchedCurrent and notes tomorrow's first start. StateGet
 * compares the time of day with those ranges and writes request, setpoint and boost state into
 * Zone.ZonePf. CurrentInit must run for a zone before StateGet, which reads SchedCurrent without
 * creating it.
 */
using System;

using Newtonsoft.Json;

using SystemIO;
using Utils;

namespace Core
{
    public partial class ZoneSchedule
    {
        public static Module module;

        /// <summary>
        /// Selects the second index of SchdOnTime and the Boost entry. CurrentInit reads it, so a
        /// change reaches a zone's minute ranges only when CurrentInit next runs for that zone.
        /// </summary>
        public static SeasonDef Season;
        /// <summary>
        /// Put back into Season when vacationEnable changes from true to false; nothing shown here
        /// sets it.
        /// </summary>
        public static SeasonDef SeasonPreVacation;
        public static ModeDef Mode;
        public static bool[] Boost;
        /// <summary>
        /// Number of slots in use per template, indexed [season, template type]; a value of 0 gives
        /// a day with no on-slots.
        /// </summary>
        public static byte[,] SchedPtsDefault;
        /// <summary>
        /// Template slots indexed [season, template type, slot], holding a setpoint and whole start
        /// and end hours only.
        /// </summary>
        public static SpSchedDefaultDef[,,] SchedDefault;
        /// <summary>
        /// Backing flag for vacationEnable. DataIO reads and writes it directly, so loading a value
        /// does not run the property's season restore.
        /// </summary>
        private static bool VacationEnable;

        public static bool VacationActiveInitialDetection;
        public static byte VacationStartMonth;
        public static byte VacationStartDay;
        public static int VacationStartYear;
        public static byte VacationEndMonth;
        public static byte VacationEndDay;
        public static int VacationEndYear;

        public static bool BoostinitSchedule;

        /// <summary>
        /// Indexed [zone, season, stored day]. Pts says how many of the MaxTmSlots OnTime entries
        /// are in use, and StateGet scans only those.
        /// </summary>
        public static SchedOnTimeDef[,,] SchdOnTime;
        /// <summary>
        /// One entry per zone, created on the first CurrentInit call.
        /// </summary>
        public static SchedCurrentDef[] SchedCurrent;

        public readonly static object lockerProfileIOAsync = new object();
        public readonly static object lockerSchedule = new object();

        #region R/W static
        public static int MaxSeasons = 6;
        public static int MaxSysModes = (byte)ModeDef.AllHeatingDHWOff + 1;
        public static int MaxTmSlots = 5;
        public static int MaxSpDays = 7;
        /// <summary>
        /// Three template types, indexed through ZnInitSchDef as Living, Sleeping and DHW below.
        /// </summary>
        public static int SchedDefaultTypes = 3;
        #endregion

        #region R/O constant
        public static int InitPts = 12;
        /// <summary>
        /// Also written below as the Economy living setpoint, so that setpoint is 20.
        /// </summary>
        public const int MaxInitPts = 20;
        #endregion

        public ZoneSchedule()
        {
            module = new Module(Module.Id.ZoneSched, Default, DataIO, null, false, true);
            Default();
        }

        /// <summary>
        /// Templates must be filled before the SchdOnTime loop because DefaultInit copies from
        /// them. DefaultInit also reads Zone.ZonePf, so zone data must already exist. Vacation
        /// start and end are both set to today's date from RTC.Now.
        /// </summary>
        public static bool Default()
        {
            Mode = ModeDef.Schedule;
            Season = SeasonDef.Winter;
            var n = RTC.Now;

            VacationStartYear = n.Year;
            VacationEndYear = n.Year;
            VacationStartMonth = (byte)n.Month;
            VacationEndMonth = (byte)n.Month;
            VacationStartDay = (byte)n.Day;
            VacationEndDay = (byte)n.Day;
    
            Boost = new bool[MaxSeasons];

            SchedDefault = new SpSchedDefaultDef[MaxSeasons, SchedDefaultTypes, MaxTmSlots];

            SchedPtsDefault = new byte[MaxSeasons, SchedDefaultTypes];

            // Every season first gets the same templates. All five slots carry the type's
            // setpoint, and two slots get hours: living 7–10 and 18–21, sleeping 5–9 and 22–23,
            // DHW 5–7 and 17–18. Slots 2 to 4 keep hours of 0.
            for (int i = 0; i < MaxSeasons; i++)
            {
                for (int j = 0; j < MaxTmSlots; j++)
                {
                    SchedDefault[i, (int)ZnInitSchDef.Living, j].sp = (sbyte)Zone.SpDefault;
                    SchedDefault[i, (int)ZnInitSchDef.Sleeping, j].sp = 18;
                    SchedDefault[i, (int)ZnInitSchDef.DHW, j].sp = (sbyte)Zone.SpDefaultDHW;
                }

                // Living
                SchedPtsDefault[i, (int)ZnInitSchDef.Living] = 2;

                SchedDefault[i, (int)ZnInitSchDef.Living, 0].hr_str = 7;
                SchedDefault[i, (int)ZnInitSchDef.Living, 0].hr_end = 10;

                SchedDefault[i, (int)ZnInitSchDef.Living, 1].hr_str = 18;
                SchedDefault[i, (int)ZnInitSchDef.Living, 1].hr_end = 21;

                // Sleeping
                SchedPtsDefault[i, (int)ZnInitSchDef.Sleeping] = 2;

                SchedDefault[i, (int)ZnInitSchDef.Sleeping, 0].hr_str = 5;
                SchedDefault[i, (int)ZnInitSchDef.Sleeping, 0].hr_end = 9;

                SchedDefault[i, (int)ZnInitSchDef.Sleeping, 1].hr_str = 22;
                SchedDefault[i, (int)ZnInitSchDef.Sleeping, 1].hr_end = 23;

                // DHW
                SchedPtsDefault[i, (int)ZnInitSchDef.DHW] = 2;

                SchedDefault[i, (int)ZnInitSchDef.DHW, 0].hr_str = 5;
                SchedDefault[i, (int)ZnInitSchDef.DHW, 0].hr_end = 7;

                SchedDefault[i, (int)ZnInitSchDef.DHW, 1].hr_str = 17;
                SchedDefault[i, (int)ZnInitSchDef.DHW, 1].hr_end = 18;
            }

            // Per-season overrides follow the shared loop. Summer living and sleeping get no
            // slots, so those zones have no on-period in summer, while DHW keeps its two.
            SchedPtsDefault[(byte)SeasonDef.Summer, (int)ZnInitSchDef.Living] = 0;
            SchedPtsDefault[(byte)SeasonDef.Summer, (int)ZnInitSchDef.Sleeping] = 0;

            // Economy keeps only slot 0 for living and sleeping, with living at 7–10 and setpoint
            // MaxInitPts. DefaultInit still copies slot 1's setpoint, but with one point StateGet
            // never reaches it.
            SchedPtsDefault[(int)SeasonDef.Economy, (int)ZnInitSchDef.Living] = 1;
            SchedDefault[(int)SeasonDef.Economy, (int)ZnInitSchDef.Living, 0].sp = (sbyte)MaxInitPts;
            SchedPtsDefault[(int)SeasonDef.Economy, (int)ZnInitSchDef.Sleeping] = 1;

            SchedPtsDefault[(int)SeasonDef.Economy, (int)ZnInitSchDef.Living] = 1;
            SchedDefault[(int)SeasonDef.Economy, (int)ZnInitSchDef.Living, 1].sp = (sbyte)MaxInitPts;
            SchedPtsDefault[(int)SeasonDef.Economy, (int)ZnInitSchDef.Sleeping] = 1;
            

            // Vacation has no slots for any template type, so every zone's day is empty.
            SchedPtsDefault[(int)SeasonDef.Vacation, (int)ZnInitSchDef.Living] = 0;
            SchedPtsDefault[(int)SeasonDef.Vacation, (int)ZnInitSchDef.Sleeping] = 0;
            SchedPtsDefault[(int)SeasonDef.Vacation, (int)ZnInitSchDef.DHW] = 0;

            // Party | All day
            SchedDefault[(int)SeasonDef.Party, (int)ZnInitSchDef.Living, 0].hr_end = 23;
            // Party living uses a single slot running 7 to 23, after its end hour is raised just
            // above.
            SchedPtsDefault[(int)SeasonDef.Party, (int)ZnInitSchDef.Living] = 1;

            SchdOnTime = new SchedOnTimeDef[Zone.MaxZones, MaxSeasons, MaxSpDays];

            for (int ZnIdx = 0; ZnIdx < Zone.MaxZones; ZnIdx++)
            {
                for (int SnIdx = 0; SnIdx < MaxSeasons; SnIdx++)
                {
                    for (int TsIdx = 0; TsIdx < 7; TsIdx++)
                    {
                        // OnTime must be allocated before DefaultInit, which writes into it.
                        SchdOnTime[ZnIdx, SnIdx, TsIdx].OnTime = new SchedDef[MaxTmSlots];
                        DefaultInit(TsIdx, SnIdx, ZnIdx);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// For each season it handles the boost flag, then for each template type the first two
        /// slots and the point count, then every zone and stored day with all five slots and Pts.
        /// Mode, season and vacation fields follow. With the current sizes, the SerialiseOut buffer
        /// is 2304 bytes plus 1092 per zone plus 128. Reading and writing must keep this exact
        /// order.
        /// </summary>
        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            int bc;
            byte[] bufResult;

            if (dir == DatIODirDef.SerialiseOut)
            {
                int size = (MaxSeasons * (3 + SchedDefaultTypes) * 64) + (Zone.MaxZones * MaxSeasons * MaxSpDays * (MaxTmSlots * 5 + 1)) + 128;
                buf = new byte[size];
            }

            bc = 0;

            // Serialise
            //
            for (int y = 0; y < MaxSeasons; y++)
            {
                Boost[y] = File.BufIO(ref buf, ref bc, dir, Boost[y]);

                for (int TmSchedDef = 0; TmSchedDef < SchedDefaultTypes; TmSchedDef++)
                {
                    // Only template slots 0 and 1 are persisted; slots 2 to 4 keep whatever
                    // Default gave them.
                    for (int TsIdx = 0; TsIdx < 2; TsIdx++)
                    {
                        SchedDefault[y, TmSchedDef, TsIdx].sp = File.BufIO(ref buf, ref bc, dir, SchedDefault[y, TmSchedDef, TsIdx].sp);
                        SchedDefault[y, TmSchedDef, TsIdx].hr_str = File.BufIO(ref buf, ref bc, dir, SchedDefault[y, TmSchedDef, TsIdx].hr_str);
                        SchedDefault[y, TmSchedDef, TsIdx].hr_end = File.BufIO(ref buf, ref bc, dir, SchedDefault[y, TmSchedDef, TsIdx].hr_end);
                    }

                    File.BufIO(ref buf, ref bc, dir, ref SchedPtsDefault[y, TmSchedDef]);
                }

                for (int x = 0; x < Zone.MaxZones; x++)
                {
                    for (int z = 0; z < MaxSpDays; z++)
                    {
                        for (int k = 0; k < MaxTmSlots; k++)
                        {
                            SchdOnTime[x, y, z].OnTime[k].sp = File.BufIO(ref buf, ref bc, dir, SchdOnTime[x, y, z].OnTime[k].sp);
                            SchdOnTime[x, y, z].OnTime[k].hr_start = File.BufIO(ref buf, ref bc, dir, SchdOnTime[x, y, z].OnTime[k].hr_start);
                            SchdOnTime[x, y, z].OnTime[k].min_start = File.BufIO(ref buf, ref bc, dir, SchdOnTime[x, y, z].OnTime[k].min_start);
                            SchdOnTime[x, y, z].OnTime[k].hr_end = File.BufIO(ref buf, ref bc, dir, SchdOnTime[x, y, z].OnTime[k].hr_end);
                            SchdOnTime[x, y, z].OnTime[k].min_end = File.BufIO(ref buf, ref bc, dir, SchdOnTime[x, y, z].OnTime[k].min_end);
                        }

                        SchdOnTime[x, y, z].Pts = File.BufIO(ref buf, ref bc, dir, SchdOnTime[x, y, z].Pts);
                    }
                }
            }

            Mode = (ModeDef)File.BufIO(ref buf, ref bc, dir, (byte)Mode);
            Season = (SeasonDef)File.BufIO(ref buf, ref bc, dir, (byte)Season);
            // After loading, the mode is reapplied through MasterModeSet so every zone is
            // reinitialised; the loaded season is assigned without such a call.
            if (dir == DatIODirDef.SerialiseIn)
            {
                MasterModeSet(Mode);
            }

            File.BufIO(ref buf, ref bc, dir, ref VacationEnable);
            File.BufIO(ref buf, ref bc, dir, ref VacationStartMonth);
            File.BufIO(ref buf, ref bc, dir, ref VacationStartDay);
            File.BufIO(ref buf, ref bc, dir, ref VacationStartYear);
            File.BufIO(ref buf, ref bc, dir, ref VacationEndMonth);
            File.BufIO(ref buf, ref bc, dir, ref VacationEndDay);
            File.BufIO(ref buf, ref bc, dir, ref VacationEndYear);

            // The result holds bc + 1 bytes copied from the start of the buffer.
            bufResult = new byte[bc + 1];
            Array.Copy(buf, bufResult, bufResult.Length);

            return bufResult;
        }

        /// <summary>
        /// Changing from true to false puts SeasonPreVacation back into Season. Changing from false
        /// to true only stores the flag, and setting the same value does nothing.
        /// </summary>
        public static bool vacationEnable
        {
            get
            {
                return VacationEnable;
            }

            set
            {
                bool newValue = value;

                if (newValue == VacationEnable)
                {
                    // No change
                }
                else
                {
                    if (VacationEnable == true)
                    {
                        // Vacation ended, restore the previous season
                        Season = SeasonPreVacation;
                    }
                    VacationEnable = newValue;
                }
            }
        }

        /**
		* Master - Set Mode
		*/
        public static void MasterModeSet(ModeDef Mode)
        {
            ZoneSchedule.Mode = Mode;
            Zone.Mode_All_Init(Utils.RTC.Now);
        }

        /**
		* Master - Set Season
		*/
        public static void MasterSeasonInit(SeasonDef Season)
        {
            ZoneSchedule.Season = Season;
        }

        /// <summary>
        /// Resets one zone to its template for every season and all seven stored days.
        /// </summary>
        public static void DefaultInit(int ZnIdx)
        {
            for (int SnIdx = 0; SnIdx < MaxSeasons; SnIdx++)
            {
                for (int DayIdx = 0; DayIdx < 7; DayIdx++)
                {
                    DefaultInit(DayIdx, SnIdx, ZnIdx);
                }
            }
        }

        /// <summary>
        /// DHW zones use the DHW template, and other zones use LvSl as the template index, with any
        /// index above DHW falling back to Living. Pts and all five slots are copied with minutes
        /// set to 0; for example, a living slot 7–10 becomes 07:00–10:00.
        /// </summary>
        public static void DefaultInit(int DayIdx, int SnIdx, int ZnIdx)
        {
            int Type;

            if (Zone.ZonePf[ZnIdx].Type == Zone.ZnTypeDef.DHW)
            {
                Type = (int)ZnInitSchDef.DHW;
            }
            else
            {
                Type = (byte)Zone.ZonePf[ZnIdx].LvSl;
            }

            if (Type > (int)ZnInitSchDef.DHW)
            {
                Type = (int)ZnInitSchDef.Living;
            }

            SchdOnTime[ZnIdx, SnIdx, DayIdx].Pts = SchedPtsDefault[SnIdx, Type];

            for (int TsIdx = 0; TsIdx < MaxTmSlots; TsIdx++)
            {
                SchdOnTime[ZnIdx, SnIdx, DayIdx].OnTime[TsIdx].sp = SchedDefault[SnIdx, Type, TsIdx].sp;

                SchdOnTime[ZnIdx, SnIdx, DayIdx].OnTime[TsIdx].hr_start = SchedDefault[SnIdx, Type, TsIdx].hr_str;
                SchdOnTime[ZnIdx, SnIdx, DayIdx].OnTime[TsIdx].min_start = 0;

                SchdOnTime[ZnIdx, SnIdx, DayIdx].OnTime[TsIdx].hr_end = SchedDefault[SnIdx, Type, TsIdx].hr_end;
                SchdOnTime[ZnIdx, SnIdx, DayIdx].OnTime[TsIdx].min_end = 0;
            }

            // Both flags make the zone reload its schedule. ScheduleTransitionRequest forces
            // StateGet's update branch even when the on/off state is unchanged.
            Zone.ZonePf[ZnIdx].ScheduleRefreshRequest = true;

            Zone.ZonePf[ZnIdx].ScheduleTransitionRequest = true;
        }

        /// <summary>
        /// DayIdx runs 0 to 6 and is mapped through EnvDayIdx before indexing SchdOnTime. Start and
        /// end become minutes since midnight, so 18:30 gives 1110. OnTimeToday is replaced on every
        /// call.
        /// </summary>
        public static void CurrentInit(int ZnIdx, int DayIdx)
        {

            if (SchedCurrent == null)
            {
                SchedCurrent = new SchedCurrentDef[Zone.MaxZones];
            }

            int SnIdx = (byte)Season;
            int Today;
            int Tomorrow;

            Today = EnvDayIdx(DayIdx);
            SchedCurrent[ZnIdx].PtsToday = SchdOnTime[ZnIdx, SnIdx, Today].Pts;

            SchedCurrent[ZnIdx].OnTimeToday = new SchedMinsDef[MaxTmSlots];

            for (int TsIdx = 0; TsIdx < MaxTmSlots; TsIdx++)
            {
                SchedCurrent[ZnIdx].OnTimeToday[TsIdx].sp = SchdOnTime[ZnIdx, SnIdx, Today].OnTime[TsIdx].sp;
                SchedCurrent[ZnIdx].OnTimeToday[TsIdx].min_start = 60 * SchdOnTime[ZnIdx, SnIdx, Today].OnTime[TsIdx].hr_start + SchdOnTime[ZnIdx, SnIdx, Today].OnTime[TsIdx].min_start;
                SchedCurrent[ZnIdx].OnTimeToday[TsIdx].min_end = 60 * SchdOnTime[ZnIdx, SnIdx, Today].OnTime[TsIdx].hr_end + SchdOnTime[ZnIdx, SnIdx, Today].OnTime[TsIdx].min_end;
            }

            // Tomorrow wraps from 6 to 0 and is mapped the same way; the Today variable is reused
            // to hold tomorrow's stored day index.
            Tomorrow = DayIdx + 1;

            if (Tomorrow > 6) Tomorrow = 0;
            Today = EnvDayIdx(Tomorrow);

            // Only tomorrow's first slot is kept, and only when that day has at least one point;
            // otherwise PtTomorrow stays false.
            SchedCurrent[ZnIdx].PtTomorrow = false;

            if (SchdOnTime[ZnIdx, SnIdx, Today].Pts > 0)
            {
                SchedCurrent[ZnIdx].PtTomorrow = true;
                SchedCurrent[ZnIdx].Tomorrow_sp = SchdOnTime[ZnIdx, SnIdx, Today].OnTime[0].sp;
                SchedCurrent[ZnIdx].Tomorrow_min_start = 60 * SchdOnTime[ZnIdx, SnIdx, Today].OnTime[0].hr_start + SchdOnTime[ZnIdx, SnIdx, Today].OnTime[0].min_start;
            }
        }

        /// <summary>
        /// Maps a weekday to the stored day used. In 5/2 mode, days 0 and 6 share stored day 0 and
        /// all others share day 1, so Wednesday (3) gives 1. In week mode every day uses 0;
        /// otherwise the index is returned unchanged.
        /// </summary>
        private static int EnvDayIdx(int DayIdx)
        {
            int NewDayIdx = DayIdx;

            if (Env.Dat.Schedule == Env.ScheduleDef._5_2_day)
            {
                if (DayIdx == 0 || DayIdx == 6)
                {
                    NewDayIdx = 0;
                }
                else
                {
                    NewDayIdx = 1;
                }
            }
            else if (Env.Dat.Schedule == Env.ScheduleDef._Week)
            {
                NewDayIdx = 0;
            }

            return NewDayIdx;
        }

        /// <summary>
        /// Pads each hour and minute below 10 with a leading zero, so (7, 5, 18, 0) gives "07:05 -
        /// 18:00".
        /// </summary>
        public static string SchedStrFormat(byte hr_str, byte mn_str,byte hr_end, byte mn_end)
        {
            string strStart = "";
            if (hr_str < 10) strStart = "0";
            strStart += hr_str.ToString();
            strStart += ":";

            if (mn_str < 10) strStart += "0";
            strStart += mn_str.ToString();

            string strStop = "";
            if (hr_end < 10) strStop = "0";
            strStop += hr_end.ToString();
            strStop += ":";

            if (mn_end < 10) strStop += "0";
            strStop += mn_end.ToString();

            string SchedStr = strStart + " - " + strStop;

            return SchedStr;
        }

        /// <summary>
        /// Returns without changing the zone while central control is active. tm is minutes since
        /// midnight, so 14:30 gives 870.
        /// </summary>
        public static void StateGet(int ZnIdx, DateTime dt)
        {

            if (Zone.IsCentralControlActive == true)
            {
                return;
            }

            int tm = 60 * dt.Hour + dt.Minute;
            int min_str;
            int min_end;
            bool QualifyingTmSlotFound;
            int QualifyingTmSlotIdx = 0;

            // The schedule runs when the system mode is Schedule, when the zone's own normal mode
            // is schedule-based, or for DHW zones unless all heating and DHW are off. In every
            // other case, and for non-UFH zones after the schedule step, the zone's Boost flag is
            // cleared at the end.
            if (Mode == ModeDef.Schedule || (Zone.ZonePf[ZnIdx].NrmlMode == Zone.ZnNrmlModeDef.Schedule || Zone.ZonePf[ZnIdx].NrmlMode == Zone.ZnNrmlModeDef.SchHt_AutoCl) || (Zone.ZonePf[ZnIdx].Type == Zone.ZnTypeDef.DHW && Mode != ModeDef.AllHeatingDHWOff))
            {
                QualifyingTmSlotFound = false;
                SchedCurrent[ZnIdx].Transition = false;

                // With no points Transition stays false, so the tomorrow check below still sets
                // the next transition.
                if (SchedCurrent[ZnIdx].PtsToday == 0)
                {
                    // No points today, schedule does not apply
                    Zone.ZonePf[ZnIdx].Req = false;
                    Zone.ZonePf[ZnIdx].sp = Zone.ZonePf[ZnIdx].sp_default;
                }
                else
                {
                    min_str = 60 * 24;
                    min_end = 60 * 24;

                    // Slots are scanned in order, and the first one that contains tm or starts
                    // after it ends the search. Take slots 420–600 and 1080–1260. At 500, slot 0
                    // qualifies and the next transition is 600. At 870, slot 0 is passed over and
                    // slot 1 gives 1080 with no qualifying slot. At 1300, neither slot matches.
                    for (int TsIdx = 0; TsIdx < SchedCurrent[ZnIdx].PtsToday; TsIdx++)
                    {
                        if (SchedCurrent[ZnIdx].Transition == false)
                        {
                            min_str = SchedCurrent[ZnIdx].OnTimeToday[TsIdx].min_start;

                            min_end = SchedCurrent[ZnIdx].OnTimeToday[TsIdx].min_end;

                            if (tm >= min_str && tm < min_end)
                            {
                                QualifyingTmSlotFound = true;
                                QualifyingTmSlotIdx = TsIdx;
                                SchedCurrent[ZnIdx].NextTransitionMin = min_end;
                                SchedCurrent[ZnIdx].Transition = true;                                
                            }
                            else if (tm < min_str)
                            {
                                SchedCurrent[ZnIdx].NextTransitionMin = min_str;
                                SchedCurrent[ZnIdx].Transition = true;
                            }
                        }
                    }
                }

                // If nothing remains today, the next transition is tomorrow's first start, counted
                // in minutes from tomorrow's midnight.
                if (SchedCurrent[ZnIdx].Transition == true)
                {
                    SchedCurrent[ZnIdx].ScheduleAppliesToCurrentDay = true;
                }
                else
                {
                    SchedCurrent[ZnIdx].ScheduleAppliesToCurrentDay = false;

                    if (SchedCurrent[ZnIdx].PtTomorrow == true)
                    {
                        SchedCurrent[ZnIdx].NextTransitionMin = SchedCurrent[ZnIdx].Tomorrow_min_start;
                        SchedCurrent[ZnIdx].Transition = true;
                    }
                }

                // The zone is updated only when a transition was requested, the on/off state
                // changed, or a different slot is now active. When no slot qualifies the index is
                // still 0, so the setpoint comes from slot 0; with ScheduleSingleSetPoint it
                // always does.
                if (Zone.ZonePf[ZnIdx].ScheduleTransitionRequest == true || Zone.ZonePf[ZnIdx].ReqSched != QualifyingTmSlotFound || (QualifyingTmSlotFound == true && Zone.ZonePf[ZnIdx].TmSlot != QualifyingTmSlotIdx))
                {
                    // Transition noted, update
                    Zone.ZonePf[ZnIdx].ScheduleTransitionRequest = false;

                    if (Env.Dat.ScheduleSingleSetPoint == true)
                    {
                        Zone.ZonePf[ZnIdx].sp_Schedule = SchedCurrent[ZnIdx].OnTimeToday[0].sp;
                    }
                    else
                    {
                        Zone.ZonePf[ZnIdx].sp_Schedule = SchedCurrent[ZnIdx].OnTimeToday[QualifyingTmSlotIdx].sp;
                    }

                    Zone.ZonePf[ZnIdx].sp = Zone.ZonePf[ZnIdx].sp_Schedule;
                    Zone.ZonePf[ZnIdx].ReqSched = QualifyingTmSlotFound;
                    Zone.ZonePf[ZnIdx].Req = QualifyingTmSlotFound;
                    Zone.ZonePf[ZnIdx].ReqOverride = false;
                    Zone.ZonePf[ZnIdx].TmSlot = QualifyingTmSlotIdx;
                }

                // Boost applies only to the three UFH zone types. It needs boost on for the
                // current season, bh above 0, and the hour in [BoostStart, BoostStop) with stop
                // after start. With start 5 and stop 7, it is active from 05:00 to 06:59 and sets
                // the next transition to 420. Leaving boost sets BoostinitSchedule, and these
                // zones return here.
                if (Zone.ZonePf[ZnIdx].Type == Zone.ZnTypeDef.UFH || Zone.ZonePf[ZnIdx].Type == Zone.ZnTypeDef.UFH_PROBE || Zone.ZonePf[ZnIdx].Type == Zone.ZnTypeDef.UFH_ELECT)
                {
                    if (Boost[(int)Season] == true && Zone.ZonePf[ZnIdx].bh > 0 && Zone.ZonePf[ZnIdx].BoostStart <= dt.Hour && Zone.ZonePf[ZnIdx].BoostStop > dt.Hour && Zone.ZonePf[ZnIdx].BoostStop > Zone.ZonePf[ZnIdx].BoostStart)
                    {
                        Zone.ZonePf[ZnIdx].Boost = true;
                        Zone.ZonePf[ZnIdx].Req = true;
                        SchedCurrent[ZnIdx].NextTransitionMin = Zone.ZonePf[ZnIdx].BoostStop * 60;
                    }
                    else
                    {
                        if (Zone.ZonePf[ZnIdx].Boost == true)
                        {
                            // Boost schedule exists but sp not within boost off -> on
                            Zone.ZonePf[ZnIdx].Boost = false;
                            BoostinitSchedule = true;
                        }
                    }

                    return;
                }
            }

            // No boost
            Zone.ZonePf[ZnIdx].Boost = false;
        }

        /// <summary>
        /// Formats one stored slot; DayIdx indexes SchdOnTime directly, without the EnvDayIdx
        /// mapping.
        /// </summary>
        public static string SchedStrFormatZnTS(int ZnIdx, int SnIdx, int DayIdx, int TsIdx)
        {
            return SchedStrFormat(SchdOnTime[ZnIdx, SnIdx, DayIdx].OnTime[TsIdx].hr_start, SchdOnTime[ZnIdx,  SnIdx, DayIdx].OnTime[TsIdx].min_start,
                SchdOnTime[ZnIdx, SnIdx, DayIdx].OnTime[TsIdx].hr_end, SchdOnTime[ZnIdx, SnIdx, DayIdx].OnTime[TsIdx].min_end);
        }

    }
}
