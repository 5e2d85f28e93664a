/*
 * Declares the enums and structs ZoneSchedule uses for seasons, modes, weekdays and time slots.
 * The hour-and-minute slot structs are what is stored and serialised. The minutes-since-midnight
 * structs are what CurrentInit builds and StateGet compares against the clock.
 */
using System;
using System.Timers;

using Newtonsoft.Json;

using Utils;

namespace Core
{
    public partial class ZoneSchedule
    {
        public static SeasonDef ScheduleSeason;
        public static int ScheduleDay;
        public static bool ScheduleRefreshAll;

        public enum InitTypeDef : byte
        {
            Living,
            Speeping,
            UFH,
            UProbe,
            Radiator,
            Probe,
            DHW,
            Sched,
            Zone,
            ZoneRng
        };

        public enum InitSeasonDef : byte
        {
            Winter,
            Summer,
            Economy,
            Party,
            Vacation,
            Custom,
            All
        };

        /// <summary>
        /// SUMMER equals Summer, and both WINTER_ECO and WinterEco equal Economy, so the three
        /// Economy names compare equal and all cast to 2. The six distinct values, 0 to 5, match
        /// MaxSeasons.
        /// </summary>
        public enum SeasonDef : byte
        {
            Winter = 0,
            Summer = 1,
            Economy = 2,
            Party = 3,
            Vacation = 4,
            Custom = 5,
            SUMMER = Summer,
            WINTER_ECO = Economy,
            WinterEco = Economy,
        }

        public static int UIDayIdx;
        public static int UISnIdx;
        public static bool UISnIdxMaster;

        /// <summary>
        /// Only four distinct values exist, 0 to 3, and every other name is an alias; for example,
        /// Event equals AllHeatingON, so a switch cannot tell aliases apart.
        /// </summary>
        public enum ModeDef : byte
        {
            Schedule = 0,
            AllHeatingON,
            AllHeatingOff,
            AllHeatingDHWOff,
            AllWithSchedule = Schedule,
            AUTOMATIC = Schedule,
            MANUAL_ALL_ON = AllHeatingON,
            MANUAL_ALL_OFF = AllHeatingOff,
            HtOn = AllHeatingON,
            HtOFF = AllHeatingOff,
            HtDHWOff = AllHeatingDHWOff,
            Event = AllHeatingON,
            SingleNite = AllHeatingOff,
            MultipleNite = AllHeatingDHWOff,
        }

        public struct InitSchDef
        {
            public InitTypeDef Type;
            public InitSeasonDef Season;
            public int TmSlots;
            public int ZoneIdx;
            public int ZoneIdxEnd;
            public bool[] day;
            public int[] sp;
            public int[] TmSlotStart;
            public int[] TmSlotStop;
        }

        /// <summary>
        /// Numbered Sun = 0 to Sat = 6, the same order as System.DayOfWeek, which EnvDayIdx relies
        /// on when it treats 0 and 6 as the weekend.
        /// </summary>
        public enum DayofWeekDef : byte
        {
            Sun,
            Mon,
            Tue,
            Wed,
            Thu,
            Fri,
            Sat
        }

        public struct SchedDef
        {
            public sbyte sp;
            public byte hr_start;
            public byte min_start;
            public byte hr_end;
            public byte min_end;
        };

        public struct SchedOnTimeDef
        {
            public SchedDef[] OnTime;
            public byte Pts;
        }

        /// <summary>
        /// Start and end are minutes since midnight; for example, 18:30 becomes 1110, so each bound
        /// is one integer compare.
        /// </summary>
        public struct SchedMinsDef
        {
            public sbyte sp;
            public int min_start;
            public int min_end;
        }

        public struct SchedCurrentDef
        {
            public byte PtsToday;
            public SchedMinsDef[] OnTimeToday;

            public bool PtTomorrow;
            public int Tomorrow_min_start;
            public sbyte Tomorrow_sp;

            public sbyte sp;
            public int NextTransitionMin;
            public bool ScheduleAppliesToCurrentDay;
            public bool Transition;
        }

        public struct SpSchedDefaultDef
        {
            public sbyte sp;
            public byte hr_str;
            public byte hr_end;
        };
    }
}
