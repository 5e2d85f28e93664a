/*
 * Keeps per-zone heating and cooling state for up to MaxZones zones in the shared static ZonePf
 * array. Each Exec call runs one control cycle: archive sampling, vacation season switching,
 * night-cooling windows, schedule refresh and comms status, then Flags, which clears the zone's
 * output flags and rebuilds them from its mode, reference temperature and setpoints. Exec then
 * sums these into Env system flags, and later cycles read those back (IsSysCooling,
 * IsSysDHWHeating). A week of 6-minute samples per zone sits in Archive, indexed by weekday,
 * guarded by ArchiveLocker and read by the chart loaders. Default must run first, as the
 * constructor does, because it allocates ZonePf, T and the archive.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utils;

namespace Core
{
    public class Zone
    {
        #region Variables

        /// <summary>
        /// Guards Archive. ArchivePt writes samples under it and the chart loaders read under it,
        /// so a reader does not see a day buffer half replaced at midnight.
        /// </summary>
        static readonly object ArchiveLocker = new();

        /// <summary>
        /// Created by the constructor with Default, DataIO and Exec as callbacks. Exec returns its
        /// status at the end of each cycle.
        /// </summary>
        public static Module module;
        /// <summary>
        /// Zone profiles, allocated once by Default with MaxZones entries. Loops that run the
        /// control cycle stop at Env.Dat.max_zones, which Exec clamps to MaxZones. DataIO, the
        /// parameter string pair and ListZones cover all MaxZones entries. Because ZoneStruct is a
        /// struct, code must write through ZonePf[Idx].field; changing a local copy leaves the
        /// array unchanged.
        /// </summary>
        public static ZoneStruct[] ZonePf;
        /// <summary>
        /// Index of the currently selected zone. Schedule, LoadFromArchivePieChartSingleZone,
        /// LoadFromArchiveLineGraphSingleZone, the pie highlight in LoadFromArchivePieChartZones
        /// and the boost-init step in Exec read it instead of taking a zone argument. It must be
        /// set, and be below Env.Dat.max_zones, before those calls.
        /// </summary>
        public static int ZnIdx;
        /// <summary>
        /// Read in Exec only to skip the vacation season switch. It is separate from
        /// ModbusSlave.IsCentralControlActive, which selects the reduced cycle.
        /// </summary>
        public static bool IsCentralControlActive;
        public static bool CentralControlActive;

        #region Archive

        public enum ArchiveChartTypeDef
        {
            PieChart,
            LineGraph
        };

        public static ArchiveChartTypeDef ArchiveChartType = ArchiveChartTypeDef.PieChart;
        public static int PtIdx = 0;
        /// <summary>
        /// One sample every 6 minutes gives 10 per hour and 24 * 10 = 240 per day. The tick for a
        /// time is Hour * 10 + Minute / 6, so 14:37 maps to 140 + 6 = 146.
        /// </summary>
        public static int MaxArchiveTicsInDay = 240;
        /// <summary>
        /// One buffer per weekday. ArchivePt and the readers index Archive with (int)DayOfWeek, 0
        /// for Sunday through 6 for Saturday, so a day's samples overwrite the same weekday from a
        /// week earlier.
        /// </summary>
        public static int MaxArchiveDay = 7;
        public static int ArchiveDay = 0;
        /// <summary>
        /// Set when ArchivePt records tick 0 and cleared together with BuffersCleared after tick
        /// 239, so the wipe at tick 0 happens once per day.
        /// </summary>
        public static bool RecordReq = true;
        /// <summary>
        /// Stops ArchivePt from wiping the day buffer a second time if another sample lands on tick
        /// 0 before the day ends.
        /// </summary>
        public static bool BuffersCleared = false;
        public static bool[] ArchiveSelectedDay = new bool[7];

        public enum ArchiveSourceDef
        {
            SingleZone,
            AllZones
        };

        public enum ArchivePieZoneStateDef
        {
            HeatingON,
            HeatingOFF,
            CoolingON
        };

        public enum ArchiveUnitTypeDef
        {
            Percentage,
            Time
        };

        /// <summary>
        /// One stored sample for one zone: the effective setpoint, the two channel temperatures
        /// narrowed through sbyte, and whether heating or cooling was called at that tick.
        /// </summary>
        public struct ArchivePointDef
        {
            public int sp_eff;
            public int t_ch1;
            public int t_ch2;
            public bool Ht;
            public bool Cl;
        };

        public struct ArchiveDayDef
        {
            /// <summary>
            /// Indexed [zone, tick], sized MaxZones by MaxArchiveTicsInDay. A fresh array is all
            /// zero and false, which the readers count as no heating and no cooling.
            /// </summary>
            public ArchivePointDef[,] Point;
        };

        public static ArchiveDayDef[] Archive;
        /// <summary>
        /// Raised by ArchivePt on a new 6-minute boundary and consumed by the next ArchivePt call,
        /// which records the sample. Recording therefore happens one call after the boundary is
        /// seen.
        /// </summary>
        public static bool ArchiveRequest = false;
        /// <summary>
        /// Minute value of the last boundary that raised a request. Repeated calls within that same
        /// minute raise only one request.
        /// </summary>
        public static int ArchiveRequestMinute;
        public enum ErrArchiveDef
        {
            Err_None,
            Err_InvalidBoundary,
            Err_InvalidData,
            Err_NoData,
            Err_UnableToCreate,
            Err_UnableToInitialize
        };

        public struct AvgDef
        {
            public int HtTicks;
            public int ClTicks;
        };

        /// <summary>
        /// Yields midnight of each calendar day from from to thru inclusive, ignoring the time
        /// parts. Monday 18:00 to Wednesday 08:00 gives Monday, Tuesday and Wednesday at 00:00; a
        /// from later than thru yields nothing.
        /// </summary>
        public static IEnumerable<DateTime> EachDt(DateTime from, DateTime thru)
        {
            for (DateTime day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                yield return day;
        }

        /// <summary>
        /// Allocates the week of buffers sized by MaxArchiveDay, MaxZones and MaxArchiveTicsInDay.
        /// Default calls it on first allocation, so those sizes must already be set by then.
        /// </summary>
        public static void ArchiveInit()
        {
            Archive = new ArchiveDayDef[MaxArchiveDay];
            for (int Day = 0; Day < MaxArchiveDay; Day++)
            {
                Archive[Day].Point = new ArchivePointDef[MaxZones, MaxArchiveTicsInDay];
            }
        }

        /// <summary>
        /// Runs as a two-step latch on each Exec call. A call on a minute divisible by 6 raises
        /// ArchiveRequest, and the following call records one sample for each active zone at the
        /// tick of its own dt. Both steps run under ArchiveLocker, so chart readers never see the
        /// midnight buffer swap partway through.
        /// </summary>
        public static void ArchivePt(DateTime dt)
        {
            lock (ArchiveLocker)
            {
                if (!ArchiveRequest)
                {
                    // Request a record every 6 minutes
                    if ((dt.Minute % 6) == 0)
                    {
                        // Without this check, every call during minute 12 would raise a new
                        // request. The stored minute lets only the first call through.
                        if (dt.Minute != ArchiveRequestMinute)
                        {
                            ArchiveRequestMinute = dt.Minute;
                            ArchiveRequest = true;
                        }
                    }
                }
                else
                {
                    // The tick comes from the recording call's dt, not from the boundary that
                    // raised the request. A request raised at 09:54 that is recorded at 09:54 or
                    // at 09:55 gives 90 + 9 = 99 either way.
                    int Tick = dt.Hour * 10 + dt.Minute / 6;
                    int DayIdx = (int)dt.DayOfWeek;
                    // At tick 0 this weekday's buffer still holds the samples from seven days
                    // earlier, so it is replaced with a zeroed array once. The Ht and Cl flags
                    // below are only ever set to true, so they rely on this wipe to start the day
                    // false.
                    if (Tick == 0)
                    {
                        RecordReq = true;
                        if (!BuffersCleared)
                        {
                            Archive[DayIdx].Point = new ArchivePointDef[MaxZones, MaxArchiveTicsInDay];
                            BuffersCleared = true;
                        }
                    }
                    // Keeps the tick inside the buffer. With Hour at most 23 and Minute at most
                    // 59, the tick tops out at 230 + 9 = 239.
                    if (Tick < MaxArchiveTicsInDay)
                    {
                        // Only the first Env.Dat.max_zones zones are sampled. Each gets the
                        // current sp_eff and the two channel readings at this tick.
                        for (int Idx = 0; Idx < Env.Dat.max_zones; Idx++)
                        {
                            Archive[DayIdx].Point[Idx, Tick].sp_eff = ZonePf[Idx].sp_eff;
                            // The sbyte cast keeps only the low 8 bits as a signed value, so a
                            // reading of 200 would be stored as -56.
                            Archive[DayIdx].Point[Idx, Tick].t_ch1 = (sbyte)T.Ch.T[Idx, 0];
                            Archive[DayIdx].Point[Idx, Tick].t_ch2 = (sbyte)T.Ch.T[Idx, 1];
                            if (ZonePf[Idx].zHt)
                            {
                                Archive[DayIdx].Point[Idx, Tick].Ht = true;
                            }
                            if (ZonePf[Idx].zCl)
                            {
                                Archive[DayIdx].Point[Idx, Tick].Cl = true;
                            }
                        }
                        // After the last tick of the day both flags are reset, so the next tick 0
                        // wipes the next weekday's buffer.
                        if ((Tick == MaxArchiveTicsInDay - 1) && RecordReq)
                        {
                            RecordReq = false;
                            BuffersCleared = false;
                        }
                    }
                    ArchiveRequest = false;
                }
            }
        }

        /// <summary>
        /// Calls PtsRecordtoFile once for each active zone with the same timestamp.
        /// </summary>
        public static void PtsRecord(DateTime dt)
        {
            for (int Idx = 0; Idx < Env.Dat.max_zones; Idx++)
            {
                PtsRecordtoFile(dt, Idx);
            }
        }

        public static void PtsRecordtoFile(DateTime dt, int ZnIdx)
        {
        }

        /// <summary>
        /// Builds seven labels for choosing a start day. Index 0 is today per RTC.Now, and each
        /// later entry is one day earlier, so the list position equals the number of days back.
        /// Dates use the current culture's long date pattern "D".
        /// </summary>
        public static List<string> ArchiveStartDay()
        {
            List<string> Days = new();
            DateTime Now = RTC.Now;
            DateTime Day = new DateTime(Now.Year, Now.Month, Now.Day);
            for (int Idx = 0; Idx < 7; Idx++)
            {
                Days.Add("Today - " + Idx.ToString() + " : " + Day.ToString("D"));
                Day = Day.AddDays(-1);
            }
            return Days;
        }

        /// <summary>
        /// Counts heating and cooling ticks for one zone over DurationDays, starting at StartDate
        /// and moving forward a day at a time. Any day whose weekday matches today's is counted
        /// only up to the current tick, because later slots of that buffer were wiped at midnight.
        /// A Monday start for 3 days, read Wednesday at 12:00, gives 240 + 240 + 120 = 600
        /// TotalTicks. Ranges past 7 days revisit the same buffers. HtTicks and ClTicks are reset
        /// before the lock is taken and TotalTicks inside it; all three reach the caller through
        /// ref.
        /// </summary>
        public static void ArchiveGetHtClTicks(int ZnIdx, DateTime StartDate, int DurationDays, ref int HtTicks, ref int ClTicks, ref int TotalTicks)
        {
            HtTicks = 0;
            ClTicks = 0;
            lock (ArchiveLocker)
            {
                DateTime Day = StartDate;
                TotalTicks = 0;
                DateTime Now = RTC.Now;
                // Ticks completed so far today. At 12:00 this is 120, so ticks 0 to 119 are read
                // and the tick now being filled is left out.
                int NowTick = Now.Hour * 10 + Now.Minute / 6;
                for (int DayCnt = 0; DayCnt < DurationDays; DayCnt++)
                {
                    int DayIdx = (int)Day.DayOfWeek;
                    int Ticks = MaxArchiveTicsInDay;
                    if (Day.DayOfWeek == Now.DayOfWeek)
                    {
                        Ticks = NowTick;
                    }
                    for (int Tick = 0; Tick < Ticks; Tick++)
                    {
                        if (Archive[DayIdx].Point[ZnIdx, Tick].Ht)
                        {
                            HtTicks++;
                        }
                        if (Archive[DayIdx].Point[ZnIdx, Tick].Cl)
                        {
                            ClTicks++;
                        }
                    }
                    TotalTicks += Ticks;
                    Day = Day.AddDays(1);
                }
            }
        }

        /// <summary>
        /// Each tick covers 6 minutes, so hours are ticks / 10. 45 ticks give 270 minutes, or 4.5
        /// hours.
        /// </summary>
        private static double TicksToHrs(int Ticks)
        {
            double Mins = Ticks * 6d;
            return Mins / 60d;
        }

        /// <summary>
        /// Fills three pie slices for the zone in the static ZnIdx: hours off, hours heating and
        /// hours cooling over ArchiveDuration days from ArchiveStartDate, counted as in
        /// ArchiveGetHtClTicks. The off slice is the remaining time, so 600 total, 150 heating and
        /// 0 cooling ticks give 45 h, 15 h and 0 h. The output arrays are replaced on every call.
        /// Err_NoData is returned when all three values are zero.
        /// </summary>
        public static ErrArchiveDef LoadFromArchivePieChartSingleZone(ArchivePieZoneStateDef ArchivePieZoneState, ref double[] x, ref double[] y, ref string[] label, DateTime ArchiveStartDate, int ArchiveDuration)
        {
            int Slices = 3;
            x = new double[Slices];
            y = new double[Slices];
            label = new string[Slices];
            int HtTicks = 0;
            int ClTicks = 0;
            lock (ArchiveLocker)
            {
                DateTime Day = ArchiveStartDate;
                int TotalTicks = 0;
                DateTime Now = RTC.Now;
                int NowTick = Now.Hour * 10 + Now.Minute / 6;
                for (int DayCnt = 0; DayCnt < ArchiveDuration; DayCnt++)
                {
                    int Ticks = MaxArchiveTicsInDay;
                    if (Day.DayOfWeek == Now.DayOfWeek)
                    {
                        Ticks = NowTick;
                    }
                    int DayIdx = (int)Day.DayOfWeek;
                    for (int Tick = 0; Tick < Ticks; Tick++)
                    {
                        if (Archive[DayIdx].Point[ZnIdx, Tick].Ht)
                        {
                            HtTicks++;
                        }
                        if (Archive[DayIdx].Point[ZnIdx, Tick].Cl)
                        {
                            ClTicks++;
                        }
                    }
                    TotalTicks += Ticks;
                    Day = Day.AddDays(1);
                }
                x[0] = TicksToHrs(TotalTicks - (HtTicks + ClTicks));
                y[0] = 0.2;
                label[0] = "Heating OFF";
                x[1] = TicksToHrs(HtTicks);
                y[1] = 0.2;
                label[1] = "Heating ON";
                // The cooling slice is filled only when the cooling module is licensed. Otherwise
                // x[2] stays 0 from the new array and label[2] stays null, and the no-data check
                // below still treats it as zero.
                if (Core.Cooling.module.IsProductLicienced)
                {
                    x[2] = TicksToHrs(ClTicks);
                    y[2] = 0.2;
                    label[2] = "Cooling";
                }
                if (x[0] == 0d && x[1] == 0d && x[2] == 0d)
                {
                    return ErrArchiveDef.Err_NoData;
                }
                return ErrArchiveDef.Err_None;
            }
        }

        /// <summary>
        /// Builds one pie slice per active zone, showing hours in the state chosen by
        /// ArchivePieZoneState: heating ticks, cooling ticks, or for HeatingOFF the remaining
        /// ticks. Each zone walks the same days with the same today cut-off as ArchiveGetHtClTicks.
        /// NowTick is read once before the lock, so all zones share one cut-off. Every path shown
        /// returns Err_None.
        /// </summary>
        public static ErrArchiveDef LoadFromArchivePieChartZones(ArchivePieZoneStateDef ArchivePieZoneState, ref double[] x, ref double[] y, ref string[] label, DateTime ArchiveStartDate, int ArchiveDuration)
        {
            ErrArchiveDef Err = ErrArchiveDef.Err_None;
            x = new double[Env.Dat.max_zones];
            y = new double[Env.Dat.max_zones];
            label = new string[Env.Dat.max_zones];
            DateTime Now = RTC.Now;
            int NowTick = Now.Hour * 10 + Now.Minute / 6;
            lock (ArchiveLocker)
            {
                for (int Idx = 0; Idx < Env.Dat.max_zones; Idx++)
                {
                    int HtTicks = 0;
                    int ClTicks = 0;
                    int TotalTicks = 0;
                    DateTime Day = ArchiveStartDate;
                    for (int DayCnt = 0; DayCnt < ArchiveDuration; DayCnt++)
                    {
                        int DayIdx = (int)Day.DayOfWeek;
                        int Ticks = MaxArchiveTicsInDay;
                        if (Day.DayOfWeek == Now.DayOfWeek)
                        {
                            Ticks = NowTick;
                        }
                        TotalTicks += Ticks;
                        for (int Tick = 0; Tick < Ticks; Tick++)
                        {
                            if (Archive[DayIdx].Point[Idx, Tick].Ht)
                            {
                                HtTicks++;
                            }
                            if (Archive[DayIdx].Point[Idx, Tick].Cl)
                            {
                                ClTicks++;
                            }
                        }
                        Day = Day.AddDays(1);
                    }
                    if (ArchivePieZoneState == ArchivePieZoneStateDef.HeatingON)
                        x[Idx] = TicksToHrs(HtTicks);
                    else if (ArchivePieZoneState == ArchivePieZoneStateDef.CoolingON)
                        x[Idx] = TicksToHrs(ClTicks);
                    else
                        x[Idx] = TicksToHrs(TotalTicks - (HtTicks + ClTicks));
                    // A zone with no time in the chosen state gets 0.01 hours instead of zero, so
                    // every zone keeps a non-zero value in the chart.
                    if (x[Idx] == 0d) x[Idx] = 0.01;
                    y[Idx] = 0.06;
                }
                // After each zone gets the background y of 0.06, the selected zone in the static
                // ZnIdx is raised to 0.2 so it stands out. ZnIdx must be below Env.Dat.max_zones
                // for this index to fall inside the array.
                y[ZnIdx] = 0.2;
                for (int Idx = 0; Idx < Env.Dat.max_zones; Idx++)
                {
                    // Labels read as "Zn 3 : name" for index 2, numbering zones from 1.
                    label[Idx] = "Zn " + (Idx + 1).ToString() + " : " + ZonePf[Idx].label;
                }
            }
            return Err;
        }

        /// <summary>
        /// Returns one point per stored tick for the zone in the static ZnIdx, covering the
        /// ArchiveDuration days that end on ArchiveStartDate, oldest first. A first pass walks
        /// backward from ArchiveStartDate to size the arrays: 240 ticks per day, except that the
        /// day matching today's weekday counts only ticks so far. A second pass starts
        /// ArchiveDuration - 1 days back and steps forward. Any exception, such as an index out of
        /// range, becomes Err_InvalidData, and whatever was assigned before it stays.
        /// </summary>
        public static ErrArchiveDef LoadFromArchiveLineGraphSingleZone(ref double[] x, ref double[] tch1, ref double[] tch2, ref double[] sp, DateTime ArchiveStartDate, int ArchiveDuration)
        {
            ErrArchiveDef Err = ErrArchiveDef.Err_None;
            try
            {
                DateTime Now = RTC.Now;
                DateTime Day = ArchiveStartDate;
                int PtCount = 0;
                for (int DayCnt = 0; DayCnt < ArchiveDuration; DayCnt++)
                {
                    if (Now.DayOfWeek == Day.DayOfWeek)
                    {
                        // With ArchiveDuration 2 and ArchiveStartDate today, a Wednesday at 12:00,
                        // Wednesday counts 120 and Tuesday 240, giving 360 points. The second pass
                        // then reads all 240 of Tuesday's ticks and Wednesday's first 120.
                        PtCount = PtCount + Now.Hour * 10 + Now.Minute / 6;
                    }
                    else
                    {
                        PtCount += MaxArchiveTicsInDay;
                    }
                    Day = Day.AddDays(-1);
                }
                // Rewinds to the oldest day so the points come out in time order.
                Day = ArchiveStartDate.AddDays(-(ArchiveDuration - 1));
                x = new double[PtCount];
                tch1 = new double[PtCount];
                tch2 = new double[PtCount];
                sp = new double[PtCount];
                int Pt = 0;
                lock (ArchiveLocker)
                {
                    for (int DayCnt = 0; DayCnt < ArchiveDuration; DayCnt++)
                    {
                        for (int Tick = 0; Tick < MaxArchiveTicsInDay; Tick++)
                        {
                            int DayIdx = (int)Day.DayOfWeek;
                            // Once the count is reached, the remaining ticks of the day are
                            // skipped and Day stops advancing.
                            if (Pt < PtCount)
                            {
                                // x holds the point's OLE Automation date, a day count stored as a
                                // double. Day then moves on by 6 minutes, so 240 steps land on the
                                // same time of day on the next day.
                                x[Pt] = Day.ToOADate();
                                tch1[Pt] = Archive[DayIdx].Point[ZnIdx, Tick].t_ch1;
                                tch2[Pt] = Archive[DayIdx].Point[ZnIdx, Tick].t_ch2;
                                sp[Pt] = Archive[DayIdx].Point[ZnIdx, Tick].sp_eff;
                                Day = Day.AddMinutes(6);
                                Pt++;
                            }
                        }
                    }
                }
            }
            catch
            {
                Err = ErrArchiveDef.Err_InvalidData;
            }
            return Err;
        }
        #endregion Archive

        private delegate Task<bool> ZoneTransition(int ZnIdx, bool IsValveOpen);
        private static event ZoneTransition EvZoneTransition;

        /// <summary>
        /// Registers the zone module, handing Default, DataIO and Exec to Module as callbacks. It
        /// then applies the defaults, so ZonePf, T and Archive exist before the first cycle.
        /// </summary>
        public Zone()
        {
            module = new Module(Module.Id.Zone, new Func<bool>(Default), new Func<byte[], DatIODirDef, byte[]>(DataIO), new Func<DateTime, Module.StatusDef>(Exec), false, true, false, "");
            Default();
        }

        /// <summary>
        /// On first use it allocates ZonePf for MaxZones zones, a new T and the archive. Each call
        /// then resets the configuration fields of all MaxZones zones to fixed values. Fields not
        /// set here, such as NrmlMode, Req and the z flags, keep their values on later calls; after
        /// the first allocation they start at zero or false. Always returns true.
        /// </summary>
        public static bool Default()
        {
            if (ZonePf == null)
            {
                ZonePf = new ZoneStruct[MaxZones];
                // Replaces the T made by the static initializer. Static initializers run in
                // textual order, so that one runs while MaxZones, declared further down, still
                // reads 0.
                T = new T.TDef(MaxZones, MaxChannels);
                ArchiveInit();
            }
            for (int Idx = 0; Idx < MaxZones; Idx++)
            {
                ZonePf[Idx].label = "Zone " + (Idx + 1).ToString();
                ZonePf[Idx].Type = ZnTypeDef.undef;
                ZonePf[Idx].device = 5;
                ZonePf[Idx].sp = 21;
                ZonePf[Idx].sp_default = 21;
                ZonePf[Idx].sp_off = 5;
                ZonePf[Idx].sb = 4;
                ZonePf[Idx].bh = 1;
                ZonePf[Idx].db = 4;
                ZonePf[Idx].f1 = 1;
                ZonePf[Idx].f2 = 2;
                ZonePf[Idx].f3 = 3;
                ZonePf[Idx].FanSpeedMode = ZnCoolingFanSpeedDef.Auto;
                ZonePf[Idx].sec_max = 0;
                ZonePf[Idx].sec_min = 0;
                ZonePf[Idx].sp_max_ht = 21;
                ZonePf[Idx].sp_min_ac = 25;
                ZonePf[Idx].fp = 2;
                ZonePf[Idx].BoostStart = 0;
                ZonePf[Idx].BoostStop = 7;
                ZonePf[Idx].Opt = ZnOptDef.AUTO;
                ZonePf[Idx].OptIdxAuto = 4;
                ZonePf[Idx].SrcType = ZnSensorTypeDef.undef;
                // Each zone reads its own sensor by default. GetRefT and GetRefZoneTCh follow
                // SrcZnRef to another zone's readings when it is changed.
                ZonePf[Idx].SrcZnRef = Idx;
                ZonePf[Idx].SrcZnIORef = 0;
                ZonePf[Idx].SrcZnIOPortRef = 0;
                ZonePf[Idx].DiffSrcRef = 0;
                ZonePf[Idx].DiffSrcPortRef = 0;
                ZonePf[Idx].LvSl = ZnLvSlDef.Living;
                ZonePf[Idx].IsDeActivate = false;
                ZonePf[Idx].DHWBoostTSelIdx = 5;
                ZonePf[Idx].DiffSrcType = ZnDiffSrcTypeDef.undef;
                ZonePf[Idx].DiffHysLo = 0;
                ZonePf[Idx].DiffHysHi = 0;
                ZonePf[Idx].DiffSrcRef = 0;
                ZonePf[Idx].DiffSrcPortRef = 0;
                ZonePf[Idx].DiffAlgorithm = DiffAlgorithmDef.Algor_1;
                ZonePf[Idx].NightCoolingStartHr = 23;
                ZonePf[Idx].NightCoolingStartMin = 0;
                ZonePf[Idx].NightCoolingDurationHr = 5;
                ZonePf[Idx].NightCoolingDurationMin = 0;
                ZonePf[Idx].NightCoolingLimit = 5;
                ZonePf[Idx].deviceStatus = DeviceStatus.Unitialized;
            }
            return true;
        }

        /// <summary>
        /// Saves or restores all MaxZones profiles, plus the two ChT10DegTw entries per zone,
        /// through Utils.File.BufIO. The same call sequence runs for both directions, with Pos
        /// carried by ref, so the order of these calls is the stored layout. Inserting, removing or
        /// reordering a field shifts every later field and misreads data saved before the change.
        /// Returns a copy of the first Pos + 1 bytes of buf.
        /// </summary>
        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            if (dir == DatIODirDef.Write)
            {
                // Writing starts from a fresh 10000-byte buffer, so the caller's buf is not used
                // in this direction. All zones' fields must fit in it.
                int BufSize = 10000;
                buf = new byte[BufSize];
            }
            int Pos = 0;
            for (int Idx = 0; Idx < MaxZones; Idx++)
            {
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].label);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].sp_default);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].sp_off);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].sb);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].bh);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].db);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].f1);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].f2);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].f3);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].sec_max);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].sec_min);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].sp_max_ht);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].sp_min_ac);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].fp);
                // Enum fields pass through a byte value that BufIO returns and are cast back.
                // Their numeric values must therefore stay below 256 and must not be renumbered.
                ZonePf[Idx].Type = (ZnTypeDef)Utils.File.BufIO(ref buf, ref Pos, dir, (byte)ZonePf[Idx].Type);
                ZonePf[Idx].SrcType = (ZnSensorTypeDef)Utils.File.BufIO(ref buf, ref Pos, dir, (byte)ZonePf[Idx].SrcType);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SrcZnRef);
                ZonePf[Idx].DiffSrcType = (ZnDiffSrcTypeDef)Utils.File.BufIO(ref buf, ref Pos, dir, (byte)ZonePf[Idx].DiffSrcType);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].DiffSrcRef);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].DiffSrcPortRef);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].DiffHysHi);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].DiffHysLo);
                ZonePf[Idx].DiffAlgorithm = (DiffAlgorithmDef)Utils.File.BufIO(ref buf, ref Pos, dir, (byte)ZonePf[Idx].DiffAlgorithm);
                ZonePf[Idx].NrmlMode = (ZnNrmlModeDef)Utils.File.BufIO(ref buf, ref Pos, dir, (byte)ZonePf[Idx].NrmlMode);
                // When reading, ModeSet re-applies the stored mode. This clears ReqOverride,
                // recomputes AdvanceTimerSecs and replaces timed modes with Schedule on UFH and
                // UFH_PROBE zones.
                if (dir != DatIODirDef.Write) ModeSet(Idx, ZonePf[Idx].NrmlMode);
                ZonePf[Idx].Opt = (ZnOptDef)Utils.File.BufIO(ref buf, ref Pos, dir, (byte)ZonePf[Idx].Opt);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].LkOut);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].IsDeActivate);
                ZonePf[Idx].LvSl = (ZnLvSlDef)Utils.File.BufIO(ref buf, ref Pos, dir, (byte)ZonePf[Idx].LvSl);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].BoostStart);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].BoostStop);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SrcZnIOPortRef);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SrcZnIORef);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].DHWBoostTSelIdx);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].IsCoolingScheduleEnable);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].IsNightCoolingEnable);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].NightCoolingStartHr);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].NightCoolingStartMin);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].NightCoolingDurationHr);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].NightCoolingDurationMin);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].NightCoolingLimit);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].IsEnableCrtlMotion);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].IsEnableCrtlSmoke);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].IsEnableCrtlCO);
                ZonePf[Idx].FanSpeedMode = (ZnCoolingFanSpeedDef)Utils.File.BufIO(ref buf, ref Pos, dir, (byte)ZonePf[Idx].FanSpeedMode);
                T.Ch.ChT10DegTw[Idx, 0] = Utils.File.BufIO(ref buf, ref Pos, dir, T.Ch.ChT10DegTw[Idx, 0]);
                T.Ch.ChT10DegTw[Idx, 1] = Utils.File.BufIO(ref buf, ref Pos, dir, T.Ch.ChT10DegTw[Idx, 1]);
                // Spare entries reserved in the stored layout
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SpareBool);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SpareBool);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SpareBool);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SpareBool);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SpareBool);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SpareBool);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SpareByte);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SpareByte);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SpareByte);
                // ZigbeeIndexDevice sits among the spare entries, and its position must stay as is
                // to keep the layout.
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].ZigbeeIndexDevice);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SpareInt);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SpareInt);
                Utils.File.BufIO(ref buf, ref Pos, dir, ref ZonePf[Idx].SpareInt);
            }
            byte[] ret = new byte[Pos + 1];
            Array.Copy(buf, ret, ret.Length);
            return ret;
        }

        /// <summary>
        /// Runs one control cycle for the time dt. While ModbusSlave.IsCentralControlActive is set,
        /// it only counts that mode's timer down and refreshes each zone's Status. Otherwise it
        /// samples the archive and applies vacation, then for each active zone updates night
        /// cooling, the Legionella timer and the schedule before Status and Flags. Last, it
        /// rebuilds the system-wide Env flags. Flags built at the end, such as IsSysCooling and
        /// IsSysDHWHeating, feed the next cycle's Flags and DHWPriorityOverride. Timers such as
        /// LegionellaTimer and AdvanceTimerSecs lose one per call.
        /// </summary>
        public static Module.StatusDef Exec(DateTime dt)
        {
            // Clamps the active zone count so every loop below stays inside ZonePf.
            if (Env.Dat.max_zones > MaxZones)
            {
                Env.Dat.max_zones = MaxZones;
            }

            if (ModbusSlave.IsCentralControlActive)
            {
                // A timer above zero counts down one per call and ends central control when it
                // reaches 0. A timer already at 0 leaves central control on until something else
                // clears it.
                if (ModbusSlave.IsCentralControlActiveTimer > 0)
                {
                    ModbusSlave.IsCentralControlActiveTimer--;
                    if (ModbusSlave.IsCentralControlActiveTimer == 0)
                    {
                        ModbusSlave.IsCentralControlActive = false;
                    }
                }
                for (int Idx = 0; Idx < Env.Dat.max_zones; Idx++)
                {
                    Status(Idx);
                }
            }
            else
            {
                ArchivePt(dt);

                // Vacation switching runs only while Zone.IsCentralControlActive is clear.
                if (ZoneSchedule.vacationEnable && !IsCentralControlActive)
                {
                    try
                    {
                        // An invalid stored year, month or day makes the DateTime constructor
                        // throw. The empty catch then leaves Season as it was for this cycle.
                        DateTime VacationStart = new DateTime(ZoneSchedule.VacationStartYear, (int)ZoneSchedule.VacationStartMonth, (int)ZoneSchedule.VacationStartDay);
                        DateTime VacationEnd = new DateTime(ZoneSchedule.VacationEndYear, (int)ZoneSchedule.VacationEndMonth, (int)ZoneSchedule.VacationEndDay);
                        // Both dates are midnights and the end is exclusive. A start on the 10th
                        // with an end on the 12th keeps Vacation from 10th 00:00 through 11th
                        // 23:59; an end not after the start never enters the window.
                        if (VacationEnd > VacationStart && dt >= VacationStart && dt < VacationEnd)
                        {
                            // The pre-vacation season is saved only on the first cycle inside the
                            // window and restored once on the first cycle outside it. The season
                            // in force before the vacation therefore comes back afterwards.
                            if (!ZoneSchedule.VacationActiveInitialDetection)
                            {
                                ZoneSchedule.VacationActiveInitialDetection = true;
                                ZoneSchedule.SeasonPreVacation = ZoneSchedule.Season;
                            }
                            ZoneSchedule.Season = ZoneSchedule.SeasonDef.Vacation;
                        }
                        else
                        {
                            if (ZoneSchedule.VacationActiveInitialDetection)
                            {
                                ZoneSchedule.VacationActiveInitialDetection = false;
                                ZoneSchedule.Season = ZoneSchedule.SeasonPreVacation;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                for (int Idx = 0; Idx < Env.Dat.max_zones; Idx++)
                {
                    // Night cooling limiter window
                    ZonePf[Idx].IsNightCoolingLimiterActive = false;
                    // The limiter flag was cleared just above, so a zone with night cooling
                    // disabled, or outside its window, ends the cycle with it false.
                    if (ZonePf[Idx].IsNightCoolingEnable)
                    {
                        // Times here are minutes since midnight. At or after the start, the window
                        // runs until Start + Duration; before the start, only the part that spills
                        // past midnight counts. Start 23:00 (1380) with 5 h (300): 23:30 is 1410 <
                        // 1680, so active. At 02:00 (120), WrapMins is 1680 - 1439 = 241, so the
                        // window stays active through minute 240, 04:00.
                        int CurMins = dt.Hour * 60 + dt.Minute;
                        int StartMins = ZonePf[Idx].NightCoolingStartHr * 60 + ZonePf[Idx].NightCoolingStartMin;
                        int DurationMins = ZonePf[Idx].NightCoolingDurationHr * 60 + ZonePf[Idx].NightCoolingDurationMin;
                        if (CurMins >= StartMins)
                        {
                            if (CurMins < StartMins + DurationMins) ZonePf[Idx].IsNightCoolingLimiterActive = true;
                        }
                        else
                        {
                            int WrapMins = StartMins + DurationMins - 1439;
                            if (WrapMins > 0)
                            {
                                if (CurMins < WrapMins) ZonePf[Idx].IsNightCoolingLimiterActive = true;
                            }
                        }
                    }

                    // Legionella timer
                    if (Env.Dat.DHWLegionellaDuration != 2)
                    {
                        // The timer loses one per call for each active zone. A DHW zone is armed
                        // only when the weekday and hour match Env.Dat and the previous run has
                        // counted out; the new value is (Duration + 1) * 3600, so Duration 1 gives
                        // 7200. While the timer runs, Flags raises the DHW target to 70.
                        if (ZonePf[Idx].LegionellaTimer > 0) ZonePf[Idx].LegionellaTimer--;
                        if (ZonePf[Idx].Type == ZnTypeDef.DHW && Env.Dat.DHWLegionellaDay == (int)dt.DayOfWeek && Env.Dat.DHWLegionellaHour == dt.Hour && ZonePf[Idx].LegionellaTimer == 0)
                        {
                            ZonePf[Idx].LegionellaTimer = (Env.Dat.DHWLegionellaDuration + 1) * 3600;
                        }
                    }

                    // A change of season or weekday since the last cycle, or ScheduleRefreshAll,
                    // marks the zone for a schedule reload and a transition. The comparison relies
                    // on ScheduleSeason and ScheduleDay being updated only after this loop.
                    // Updating them earlier would stop any zone from seeing the change.
                    if ((ZoneSchedule.ScheduleSeason != ZoneSchedule.Season) || (ZoneSchedule.ScheduleDay != (int)dt.DayOfWeek) || ZoneSchedule.ScheduleRefreshAll)
                    {
                        ZonePf[Idx].ScheduleRefreshRequest = true;
                        ZonePf[Idx].ScheduleTransitionRequest = true;
                    }
                    // CurrentInit reloads the zone's current schedule for today's weekday before
                    // StateGet reads it.
                    if (ZonePf[Idx].ScheduleRefreshRequest)
                    {
                        ZoneSchedule.CurrentInit(Idx, (int)dt.DayOfWeek);
                        ZonePf[Idx].ScheduleRefreshRequest = false;
                    }
                    // The order matters. StateGet works out the schedule state, Status refreshes
                    // the IsValidComms that Flags tests, and Flags then clears and rebuilds the
                    // zone's flags. Status therefore builds HCState from the flags left by the
                    // previous cycle's Flags.
                    ZoneSchedule.StateGet(Idx, dt);
                    Status(Idx);
                    Flags(Idx, dt);
                }
                // Recorded only after every active zone has been compared against the old values.
                ZoneSchedule.ScheduleSeason = ZoneSchedule.Season;
                ZoneSchedule.ScheduleDay = (int)dt.DayOfWeek;
                ZoneSchedule.ScheduleRefreshAll = false;

                // System wide heating / cooling summary
                Env.IsSysCooling = false;
                Env.IsSysDHWHeating = false;
                Env.SysDHWPresent = false;
                Env.IsSysHeating = false;
                Env.IsSysUfhHeating = false;
                Env.IsSysRADHeating = false;
                Env.IsSysEUFHHeating = false;
                Env.SysDHWBoostActive = false;
                Env.SysDHWZnIdx = 0;
                // Each flag starts false and is set if any active zone qualifies. SysDHWZnIdx ends
                // on the highest-index DHW zone, whereas GetDHWZoneIdx returns the lowest.
                // IsSysHeating covers RAD, UFH, PROBE and UFH_PROBE; UFH_ELECT sets
                // IsSysEUFHHeating instead.
                for (int Idx = 0; Idx < Env.Dat.max_zones; Idx++)
                {
                    if (ZonePf[Idx].zCl)
                    {
                        Env.IsSysCooling = true;
                    }
                    if (ZonePf[Idx].Type == ZnTypeDef.DHW)
                    {
                        Env.SysDHWPresent = true;
                        Env.SysDHWZnIdx = Idx;
                        if (ZonePf[Idx].AdvanceTimerSecs > 0) Env.SysDHWBoostActive = true;
                        if (ZonePf[Idx].zHt) Env.IsSysDHWHeating = true;
                    }
                    if (ZonePf[Idx].zHt)
                    {
                        if ((ZonePf[Idx].Type == ZnTypeDef.UFH) || (ZonePf[Idx].Type == ZnTypeDef.UFH_PROBE))
                        {
                            Env.IsSysUfhHeating = true;
                        }
                        if ((ZonePf[Idx].Type == ZnTypeDef.RAD) || (ZonePf[Idx].Type == ZnTypeDef.UFH) || (ZonePf[Idx].Type == ZnTypeDef.PROBE) || (ZonePf[Idx].Type == ZnTypeDef.UFH_PROBE))
                        {
                            Env.IsSysHeating = true;
                        }
                        if (ZonePf[Idx].Type == ZnTypeDef.RAD)
                        {
                            Env.IsSysRADHeating = true;
                        }
                        if (ZonePf[Idx].Type == ZnTypeDef.UFH_ELECT)
                        {
                            Env.IsSysEUFHHeating = true;
                        }
                    }
                }

                // A pending boost initialisation requests a schedule transition for the selected
                // zone in the static ZnIdx only.
                if (ZoneSchedule.BoostinitSchedule)
                {
                    ZoneSchedule.BoostinitSchedule = false;
                    ZonePf[ZnIdx].ScheduleTransitionRequest = true;
                }

                // Revert "Off for Today" zones after midnight
                if (dt.Minute == 0)
                {
                    // Any call during minute 00:00 arms the check. The first call in a later
                    // minute, normally 00:01, then returns every active Off_for_Today zone to the
                    // master mode. Splitting arming and acting across minutes makes the restore
                    // run once per night.
                    if (dt.Hour == 0)
                    {
                        CheckZoneStateReq = true;
                    }
                }
                else
                {
                    if (CheckZoneStateReq)
                    {
                        CheckZoneStateReq = false;
                        for (int Idx = 0; Idx < Env.Dat.max_zones; Idx++)
                        {
                            if (ZonePf[Idx].NrmlMode == ZnNrmlModeDef.Off_for_Today)
                            {
                                RestoreZoneModeToMasterMode(Idx);
                            }
                        }
                    }
                }
            }
            return module.status;
        }

        /// <summary>
        /// Writes all MaxZones profiles as one comma-separated line in the exact order
        /// FromParmString reads them. Each field is followed by a comma, enums appear as their byte
        /// numbers and booleans as 1 or 0. Labels must not contain commas, because the reader
        /// splits on every comma. Only part of DataIO's fields are included; the night-cooling
        /// times and the spare entries, for example, are not.
        /// </summary>
        public static string ToParmString()
        {
            string Parms = "";
            for (int Idx = 0; Idx < MaxZones; Idx++)
            {
                Parms += ZonePf[Idx].label + ",";
                Parms += ZonePf[Idx].sp_default.ToString() + ",";
                Parms += ZonePf[Idx].sp_off.ToString() + ",";
                Parms += ZonePf[Idx].sb.ToString() + ",";
                Parms += ZonePf[Idx].bh.ToString() + ",";
                Parms += ZonePf[Idx].db.ToString() + ",";
                Parms += ZonePf[Idx].f1.ToString() + ",";
                Parms += ZonePf[Idx].f2.ToString() + ",";
                Parms += ZonePf[Idx].f3.ToString() + ",";
                Parms += ZonePf[Idx].sec_max.ToString() + ",";
                Parms += ZonePf[Idx].sec_min.ToString() + ",";
                Parms += ZonePf[Idx].sp_max_ht.ToString() + ",";
                Parms += ZonePf[Idx].sp_min_ac.ToString() + ",";
                Parms += ZonePf[Idx].fp.ToString() + ",";
                Parms += ((byte)ZonePf[Idx].Type).ToString() + ",";
                Parms += ((byte)ZonePf[Idx].SrcType).ToString() + ",";
                Parms += ZonePf[Idx].SrcZnRef.ToString() + ",";
                Parms += ((byte)ZonePf[Idx].DiffSrcType).ToString() + ",";
                Parms += ZonePf[Idx].DiffSrcRef.ToString() + ",";
                Parms += ZonePf[Idx].DiffSrcPortRef.ToString() + ",";
                Parms += ZonePf[Idx].DiffHysHi.ToString() + ",";
                Parms += ZonePf[Idx].DiffHysLo.ToString() + ",";
                Parms += ((byte)ZonePf[Idx].DiffAlgorithm).ToString() + ",";
                Parms += ((byte)ZonePf[Idx].NrmlMode).ToString() + ",";
                Parms += ((byte)ZonePf[Idx].Opt).ToString() + ",";
                Parms += ZonePf[Idx].LkOut ? "1," : "0,";
                Parms += ZonePf[Idx].IsDeActivate ? "1," : "0,";
                Parms += ((byte)ZonePf[Idx].LvSl).ToString() + ",";
                Parms += ZonePf[Idx].BoostStart.ToString() + ",";
                Parms += ZonePf[Idx].BoostStop.ToString() + ",";
                Parms += ZonePf[Idx].SrcZnIOPortRef.ToString() + ",";
                Parms += ZonePf[Idx].SrcZnIORef.ToString() + ",";
                Parms += ZonePf[Idx].DHWBoostTSelIdx.ToString() + ",";
                Parms += ZonePf[Idx].IsNightCoolingEnable ? "1," : "0,";
                Parms += ((byte)ZonePf[Idx].FanSpeedMode).ToString() + ",";
            }
            return Parms;
        }

        /// <summary>
        /// Reads the string from ToParmString field by field, advancing Pos through all MaxZones
        /// records. A short or malformed string throws from int.Parse or from the array index
        /// partway through, leaving earlier zones already updated. Values are cast through sbyte or
        /// byte, so out-of-range numbers wrap; 200 becomes -56 as sbyte. Booleans are true for any
        /// text other than "0". NrmlMode is assigned directly, without DataIO's ModeSet call, so
        /// AdvanceTimerSecs and ReqOverride keep their previous values.
        /// </summary>
        public static void FromParmString(string ZoneParms)
        {
            string[] Parms = ZoneParms.Split(',', StringSplitOptions.None);
            int Pos = 0;
            for (int Idx = 0; Idx < MaxZones; Idx++)
            {
                ZonePf[Idx].label = Parms[Pos++];
                ZonePf[Idx].sp_default = (sbyte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].sp_off = (sbyte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].sb = (sbyte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].bh = (sbyte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].db = (sbyte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].f1 = (sbyte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].f2 = (sbyte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].f3 = (sbyte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].sec_max = (sbyte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].sec_min = (sbyte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].sp_max_ht = (sbyte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].sp_min_ac = (sbyte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].fp = (sbyte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].Type = (ZnTypeDef)(byte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].SrcType = (ZnSensorTypeDef)(byte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].SrcZnRef = int.Parse(Parms[Pos++]);
                ZonePf[Idx].DiffSrcType = (ZnDiffSrcTypeDef)(byte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].DiffSrcRef = int.Parse(Parms[Pos++]);
                ZonePf[Idx].DiffSrcPortRef = int.Parse(Parms[Pos++]);
                ZonePf[Idx].DiffHysHi = int.Parse(Parms[Pos++]);
                ZonePf[Idx].DiffHysLo = int.Parse(Parms[Pos++]);
                ZonePf[Idx].DiffAlgorithm = (DiffAlgorithmDef)(byte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].NrmlMode = (ZnNrmlModeDef)(byte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].Opt = (ZnOptDef)(byte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].LkOut = Parms[Pos++] != "0";
                ZonePf[Idx].IsDeActivate = Parms[Pos++] != "0";
                ZonePf[Idx].LvSl = (ZnLvSlDef)(byte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].BoostStart = int.Parse(Parms[Pos++]);
                ZonePf[Idx].BoostStop = int.Parse(Parms[Pos++]);
                ZonePf[Idx].SrcZnIOPortRef = (byte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].SrcZnIORef = (byte)int.Parse(Parms[Pos++]);
                ZonePf[Idx].DHWBoostTSelIdx = int.Parse(Parms[Pos++]);
                ZonePf[Idx].IsNightCoolingEnable = Parms[Pos++] != "0";
                ZonePf[Idx].FanSpeedMode = (ZnCoolingFanSpeedDef)(byte)int.Parse(Parms[Pos++]);
            }
        }

        /// <summary>
        /// Lists the mode names offered for a zone type, as enum identifiers. Schedule is always
        /// first and Disable is always present. The cooling, Stop, timed and Boost entries depend
        /// on the type, and Constant_On or Constant_Off depend on the global ZoneSchedule.Mode. A
        /// RAD zone with cooling enabled under AllWithSchedule gives Schedule, SchHt_AutoCl,
        /// Off_for_Today, On_for_1Hr, On_for_2Hr, On_for_3Hr and Disable.
        /// </summary>
        public static List<string> GetModeList(ZnTypeDef znType, bool coolingEnabled)
        {
            List<string> Modes = new();
            Modes.Add(ZnNrmlModeDef.Schedule.ToString());

            bool IsCoolingType = (znType == ZnTypeDef.UFH) || (znType == ZnTypeDef.UFH_PROBE) || (znType == ZnTypeDef.RAD) || (znType == ZnTypeDef.PROBE) || (znType == ZnTypeDef.UFH_ELECT);
            if (IsCoolingType && coolingEnabled)
            {
                Modes.Add(ZnNrmlModeDef.SchHt_AutoCl.ToString());
            }
            if ((znType == ZnTypeDef.UFH) || (znType == ZnTypeDef.UFH_PROBE))
            {
                Modes.Add(ZnNrmlModeDef.Stop.ToString());
            }

            bool IsTimedType = (znType == ZnTypeDef.RAD) || (znType == ZnTypeDef.DHW) || (znType == ZnTypeDef.PROBE) || (znType == ZnTypeDef.SCHED) || (znType == ZnTypeDef.UFH_ELECT);
            if (IsTimedType)
            {
                Modes.Add(ZnNrmlModeDef.Off_for_Today.ToString());
                Modes.Add(ZnNrmlModeDef.On_for_1Hr.ToString());
                Modes.Add(ZnNrmlModeDef.On_for_2Hr.ToString());
                Modes.Add(ZnNrmlModeDef.On_for_3Hr.ToString());
            }
            if (znType == ZnTypeDef.DHW)
            {
                Modes.Add(ZnNrmlModeDef.Boost.ToString());
            }
            Modes.Add(ZnNrmlModeDef.Disable.ToString());
            if (ZoneSchedule.Mode == ZoneSchedule.ModeDef.AllHeatingON)
            {
                Modes.Add(ZnNrmlModeDef.Constant_On.ToString());
            }
            // Constant_Off is offered under AllHeatingDHWOff for every type, and under
            // AllHeatingOff for every type except DHW.
            if ((ZoneSchedule.Mode == ZoneSchedule.ModeDef.AllHeatingDHWOff) || ((ZoneSchedule.Mode == ZoneSchedule.ModeDef.AllHeatingOff) && (znType != ZnTypeDef.DHW)))
            {
                Modes.Add(ZnNrmlModeDef.Constant_Off.ToString());
            }
            return Modes;
        }

        /// <summary>
        /// Looks up the zone's type and defers to the type overload.
        /// </summary>
        public static int SpMax(int ZnIdx)
        {
            return SpMax(ZonePf[ZnIdx].Type);
        }

        /// <summary>
        /// Upper setpoint limit by type. UFH, UFH_PROBE, RAD and UFH_ELECT use Env.Dat.MaxSp and
        /// DHW uses MaxDHWSp; every other type, including PROBE and SCHED, falls through to
        /// MaxProbeSp.
        /// </summary>
        public static int SpMax(ZnTypeDef Type)
        {
            int SpMax;

            if (Type == ZnTypeDef.UFH || Type == ZnTypeDef.UFH_PROBE || Type == ZnTypeDef.RAD || Type == ZnTypeDef.UFH_ELECT)
            {
                SpMax = Env.Dat.MaxSp;
            }
            else if (Type == ZnTypeDef.DHW)
            {
                SpMax = Env.Dat.MaxDHWSp;
            }
            else
            {
                SpMax = Env.Dat.MaxProbeSp;
            }
            return SpMax;
        }

        public static int SpMin(int ZnIdx)
        {
            return SpMin(ZonePf[ZnIdx].Type);
        }

        /// <summary>
        /// Lower setpoint limit by type. PROBE uses MinProbeSp, DHW uses MinDHWSp, the UFH,
        /// UFH_PROBE, RAD and UFH_ELECT group uses MinSp, and any other type gets 0. The grouping
        /// differs from SpMax, where PROBE shares MaxProbeSp with the fallback.
        /// </summary>
        public static int SpMin(ZnTypeDef Type)
        {
            int SpMin;

            if (Type == ZnTypeDef.PROBE)
            {
                SpMin = Env.Dat.MinProbeSp;
            }
            else if (Type == ZnTypeDef.DHW)
            {
                SpMin = Env.Dat.MinDHWSp;
            }
            else if (Type == ZnTypeDef.UFH || Type == ZnTypeDef.UFH_PROBE || Type == ZnTypeDef.RAD || Type == ZnTypeDef.UFH_ELECT)
            {
                SpMin = Env.Dat.MinSp;
            }
            else
            {
                SpMin = 0;
            }
            return SpMin;
        }

        /// <summary>
        /// Raises sp by one only while it is below the type's maximum. A value already at or above
        /// the maximum comes back unchanged, not pulled down. The type comes from the ref ZonePf
        /// parameter, not from the static field.
        /// </summary>
        public static sbyte SpIncrement(int ZnIdx, ref ZoneStruct[] ZonePf, sbyte sp)
        {
            if (sp < SpMax(ZonePf[ZnIdx].Type)) sp++;
            return sp;
        }

        /// <summary>
        /// Clamps sp down to the type's maximum; values at or below it pass through unchanged.
        /// </summary>
        public static sbyte SpMaxLimit(int ZnIdx, ref ZoneStruct[] ZonePf, sbyte sp)
        {
            var max_sp = SpMax(ZonePf[ZnIdx].Type);
            if (sp > max_sp) sp = (sbyte)max_sp;
            return sp;
        }

        /// <summary>
        /// Lowers sp by one while it is above the type's minimum. At or below the minimum the value
        /// is set to the minimum, so with a minimum of 5 an sp of 3 comes back as 5.
        /// </summary>
        public static sbyte SpDecrement(int ZnIdx, ref ZoneStruct[] ZonePf, sbyte sp)
        {
            int min_sp = SpMin(ZonePf[ZnIdx].Type);
            if (sp > min_sp) sp--;
            else sp = (sbyte)min_sp;
            return sp;
        }

        /// <summary>
        /// Builds the status texts for one zone and returns whether it is a normal controlled zone.
        /// SCHED zones and zones with a Dial or undef sensor return false with only TxtState set.
        /// Otherwise a deactivated zone gets only TxtErr. An active zone without Legionella running
        /// gets its mode text, heating threshold, a cooling threshold in SchHt_AutoCl, an
        /// optimisation note and an outside-temperature line. The schedule text from Schedule(dt)
        /// describes the zone in the static ZnIdx, not the ZnIdx argument.
        /// </summary>
        public static bool GetEffectiveSp(int ZnIdx, DateTime dt, out string TxtState, out string TxtHeating, out string TxtCooling, out string TxtOpt, out string TxtGeo, out string TxtErr)
        {
            bool IsNormMode = true;

            TxtState = "";
            TxtHeating = "";
            TxtCooling = "";
            TxtOpt = "";
            TxtGeo = "";
            TxtErr = "";

            if (ZonePf[ZnIdx].Type == ZnTypeDef.SCHED || ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.Dial || ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.undef)
            {
                IsNormMode = false;

                if (ZonePf[ZnIdx].Type == ZnTypeDef.SCHED)
                {
                    TxtState = Schedule(dt);
                }
                else if (ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.Dial)
                {
                   TxtState = "Dial State type sensor";
                }
                else if (ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.undef)
                { 
                    TxtState = "Undefined Sensor";
                }
            }
            else
            {
                if (ZonePf[ZnIdx].IsDeActivate)
                {
                    TxtErr = "Zone is Inactive";
                }
                else
                {
                    // An offline sensor sets TxtErr, but the state texts are still built from the
                    // last values.
                    if (!ZonePf[ZnIdx].IsValidComms)
                    {
                        TxtErr = "Zone Sensor is OffLine";
                    }

                    // A running Legionella cycle replaces all the mode texts. The remaining time
                    // is LegionellaTimer / 60 in whole minutes, so 3599 seconds shows as 59 Min.
                    if (ZonePf[ZnIdx].LegionellaActive)
                    {
                        TxtState = "Legionella " + (ZonePf[ZnIdx].LegionellaTimer/60).ToString() + " Min left";
                    }
                    else
                    {
                        if (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Disable)
                        {
                            TxtState = "The Zone is Off Indefinitely and the Setpoint is set to frost protection";
                        }
                        else if (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Constant_On)
                        {
                            TxtState = "Zone is On Indefinitely";
                        }
                        else if (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Constant_Off)
                        {
                            TxtState = "Zone is Off Indefinitely";
                        }
                        else if (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Stop)
                        {
                            TxtState = "Zone is in Set Back Indefinitely";
                        }
                        else if (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Off_for_Today)
                        {
                            TxtState = "Zone is Off for Today. Zone will revert to the Schedule Mode at 23:59.";
                        }
                        else if (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Boost || ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.On_for_1Hr || ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.On_for_2Hr || ZonePf[ZnIdx].NrmlMode ==ZnNrmlModeDef.On_for_3Hr)
                        {
                            // TimeSpan.ToString gives hh:mm:ss, so 5400 seconds shows as 01:30:00.
                            TxtState = "Remaining On Time: " + System.TimeSpan.FromSeconds(ZonePf[ZnIdx].AdvanceTimerSecs).ToString();
                        }
                        else if (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Schedule || ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.SchHt_AutoCl)
                        {

                            TxtState = Schedule(dt);

                            // If optimization is enabled and zone is ON at a transition point indicate in status
                            if (!ZonePf[ZnIdx].Req && ZonePf[ZnIdx].Opt != ZnOptDef.OFF)
                            {
                                // The optimisation note appears only while the schedule is off
                                // (Req false) and Opt is not OFF. A transition with an OptOffset
                                // of 0 adds no note.
                                if (!ZoneSchedule.SchedCurrent[ZnIdx].Transition)
                                {
                                    TxtOpt = "Optimization in effect but there is no transition point";
                                }
                                else if (ZonePf[ZnIdx].OptOffset > 0)
                                {
                                    TxtOpt = "Optimization offset " + ZonePf[ZnIdx].OptOffset.ToString() +"°C";
                                }
                            }
                        }
                        // sp_eff is the value the last Flags cycle left, so it already includes
                        // any setback, optimisation, boost or weather offset applied then.
                        TxtHeating = "Heat when T is less than  " + ZonePf[ZnIdx].sp_eff.ToString() + "°C";
                        if (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.SchHt_AutoCl)
                        {
                            TxtCooling = "Cool when T is greater than " + ZonePf[ZnIdx].sp_eff_cl.ToString() + "°C";
                        }

                        if (ApiClient.IsOutsideTemperatureValid)
                        {
                            TxtGeo = "Ext Temp " + ApiClient.OutsideTemperatureStr + "°C ; Geo Offset " + ApiClient.Offset.ToString() + "°C";
                        }
                    }
                }
            }
            return IsNormMode;
        }

        /// <summary>
        /// Shows "--" for zones without a setpoint sensor (SCHED, Dial or undef) and sp otherwise.
        /// It reads the static Zone.ZonePf, not the ref parameter.
        /// </summary>
        public static string GetSensorSP(int ZnIdx, ref ZoneStruct[] ZonePf)
        {
            var sp_txt = "";

            if (Zone.ZonePf[ZnIdx].Type == ZnTypeDef.SCHED || Zone.ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.Dial || Zone.ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.undef)
            {
                sp_txt = "--";
            }
            else
            {
                sp_txt = Zone.ZonePf[ZnIdx].sp.ToString();
            }
            return sp_txt;
        }

        /// <summary>
        /// Sets a zone's mode and the countdown that goes with it. UFH and UFH_PROBE zones do not
        /// take Boost, Off_for_Today or the On_for modes and get Schedule instead. Every path
        /// clears ReqOverride. AdvanceTimerSecs then follows the resulting mode: Boost runs
        /// (DHWBoostTSelIdx + 1) * 10 minutes, so the default index 5 gives 3600 s and index 0
        /// gives 600 s; On_for_nHr runs n hours. Any other mode gets 0, which also cancels a
        /// running countdown.
        /// </summary>
        public static void ModeSet(int ZnIdx, ZnNrmlModeDef ZnMode)
        {
            switch (ZnMode)
            {
                case ZnNrmlModeDef.Boost:
                case ZnNrmlModeDef.Off_for_Today:
                case ZnNrmlModeDef.On_for_1Hr:
                case ZnNrmlModeDef.On_for_2Hr:
                case ZnNrmlModeDef.On_for_3Hr:
                    if (ZonePf[ZnIdx].Type == ZnTypeDef.UFH || ZonePf[ZnIdx].Type == ZnTypeDef.UFH_PROBE)
                    {
                        ZonePf[ZnIdx].NrmlMode = ZnNrmlModeDef.Schedule;
                    }
                    else
                    {
                        ZonePf[ZnIdx].NrmlMode = ZnMode;
                    }
                    ZonePf[ZnIdx].ReqOverride = false;
                    break;
                default:
                    ZonePf[ZnIdx].NrmlMode = ZnMode;
                    ZonePf[ZnIdx].ReqOverride = false;
                    break;
            }
            if (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Boost)
            {
                ZonePf[ZnIdx].AdvanceTimerSecs = (ZonePf[ZnIdx].DHWBoostTSelIdx + 1) * 10 * 60;
            }
            else if(ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.On_for_1Hr)
            {
                ZonePf[ZnIdx].AdvanceTimerSecs = 3600;
            }
            else if (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.On_for_2Hr)
            {
                ZonePf[ZnIdx].AdvanceTimerSecs = 2 * 3600;
            }
            else if (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.On_for_3Hr)
            {
                ZonePf[ZnIdx].AdvanceTimerSecs = 3 * 3600;
            }
            else
            {
               ZonePf[ZnIdx].AdvanceTimerSecs = 0;
            }
        }
        
        /// <summary>
        /// Cooling is allowed only when the cooling module is licensed and the zone is neither
        /// SCHED nor DHW and has a real sensor, meaning anything except Dial or undef.
        /// </summary>
        public static bool IsCoolingValid(int ZnIdx)
        {
            bool IsValid = false;
            //++ check feature licienced status
            if (Core.Cooling.module.IsProductLicienced)
            {
                if ((ZonePf[ZnIdx].Type != ZnTypeDef.SCHED) && (ZonePf[ZnIdx].Type != ZnTypeDef.DHW) &&
                   (ZonePf[ZnIdx].SrcType != ZnSensorTypeDef.Dial) && (ZonePf[ZnIdx].SrcType != ZnSensorTypeDef.undef))
                {
                    IsValid = true;
                }
            }
            return IsValid;
        }

        /// <summary>
        /// Concatenates a three-character code for each active non-SCHED zone: "1" followed by the
        /// index padded to two digits. Zones 0 and 3 give "100103", with no separator.
        /// </summary>
        public static string GetGoogleDevices()
        {
            string TraitList = "";
            
            for (int i=0; i<Env.Dat.max_zones; i++)
            {
                if (ZonePf[i].Type != ZnTypeDef.SCHED)
                {
                    TraitList += "1" + i.ToString().PadLeft(2, '0');
                }
            }
            return TraitList;
        }

        /// <summary>
        /// Returns a copy of the struct, so changes to the result do not reach ZonePf.
        /// </summary>
        public static ZoneStruct ProfileGet(int idx)
        {
            return ZonePf[idx];
        }

        public static string ProfileLabelGet(int idx)
        {
            return ZonePf[idx].label;
        }

        /// <summary>
        /// Numbers zones from 1, so index 2 labelled Kitchen gives "Z3 Kitchen".
        /// </summary>
        public static string LabelGet(int ZnIdx)
        {
            return "Z" + ((int)(ZnIdx + 1)).ToString() + " " + ZonePf[ZnIdx].label;
        }

        /// <summary>
        /// Covers only the active zones up to Env.Dat.max_zones, whereas ListZones always lists
        /// MaxZones entries.
        /// </summary>
        public static List<string> GetLabels()
        {
            List<string> labels = new ();
            for (int i = 0; i < Env.Dat.max_zones; i++)
            {
                labels.Add("Zn" + (i + 1).ToString() + " - " + ZonePf[i].label);
            }
            return labels;
        }

        /// <summary>
        /// Accepts a mode number below MaxMode. With MaxMode at 10 that is 0 to 9, so Constant_Off
        /// (10) is rejected. Within that range, UFH and UFH_PROBE zones accept only Schedule, Stop
        /// and Disable, and other types accept any value.
        /// </summary>
        public static bool ValidMode(int Mode, int ZnIdx)
        {
            bool isValid = false;
            if (Mode < MaxMode)
            {
                if ((ZonePf[ZnIdx].Type == ZnTypeDef.UFH) || (ZonePf[ZnIdx].Type == ZnTypeDef.UFH_PROBE))
                {
                    if ((Mode == (int)ZnNrmlModeDef.Schedule) || (Mode == (int)ZnNrmlModeDef.Stop) || (Mode == (int)ZnNrmlModeDef.Disable))
                        isValid = true;
                }
                else
                {
                    isValid = true;
                }
            }
            return(isValid);
        }

        /// <summary>
        /// Returns each active zone to the master mode through RestoreZoneModeToMasterMode.
        /// </summary>
        public static void Mode_All_Init(DateTime dt)
        {
            for (int ZnIdx = 0; ZnIdx < Env.Dat.max_zones; ZnIdx++)
            {
                RestoreZoneModeToMasterMode(ZnIdx);
            }
        }

        /// <summary>
        /// Maps the global ZoneSchedule.Mode onto one zone and leaves Disable zones untouched. For
        /// other zones, any running countdown is cancelled first. AllHeatingDHWOff forces
        /// Constant_Off. AllWithSchedule, or a SCHED or DHW zone under any other mode, returns to
        /// schedule (with cooling when IsCoolingValid) and requests a transition. Otherwise
        /// AllHeatingOff or AllHeatingON give Constant_Off or Constant_On, and any other global
        /// mode keeps NrmlMode. The non-schedule paths reset sp to sp_default, and ReqOverride is
        /// not changed.
        /// </summary>
        public static void RestoreZoneModeToMasterMode(int ZnIdx)
        {
            if (ZonePf[ZnIdx].NrmlMode != ZnNrmlModeDef.Disable)
            {
                ZonePf[ZnIdx].AdvanceTimerSecs = 0;
                if (ZoneSchedule.Mode == ZoneSchedule.ModeDef.AllHeatingDHWOff)
                {
                    ZonePf[ZnIdx].NrmlMode = ZnNrmlModeDef.Constant_Off;
                    ZonePf[ZnIdx].sp = ZonePf[ZnIdx].sp_default;
                }
                else if ((ZoneSchedule.Mode == ZoneSchedule.ModeDef.AllWithSchedule) || (ZonePf[ZnIdx].Type == ZnTypeDef.SCHED) || (ZonePf[ZnIdx].Type == ZnTypeDef.DHW))
                {
                    if (IsCoolingValid(ZnIdx))
                        ZonePf[ZnIdx].NrmlMode = ZnNrmlModeDef.SchHt_AutoCl;
                    else
                        ZonePf[ZnIdx].NrmlMode = ZnNrmlModeDef.Schedule;
                    ZonePf[ZnIdx].ScheduleTransitionRequest = true;
                }
                else
                {
                    if (ZoneSchedule.Mode == ZoneSchedule.ModeDef.AllHeatingOff) ZonePf[ZnIdx].NrmlMode = ZnNrmlModeDef.Constant_Off;
                    else if (ZoneSchedule.Mode == ZoneSchedule.ModeDef.AllHeatingON) ZonePf[ZnIdx].NrmlMode = ZnNrmlModeDef.Constant_On;
                    ZonePf[ZnIdx].sp = ZonePf[ZnIdx].sp_default;
                }
            }
        }

        /// <summary>
        /// Values outside -5 to 95 show as "--"; 21 gives "21°C" and 96 gives "--".
        /// </summary>
        public static void FormatTempStr(int temp, out string str)
        {
            if ((temp < -5) || (temp > 95)) str = "--";
            else str = temp.ToString() + "°C";
        }

        /// <summary>
        /// For indexes inside ZonePf, only UFH and UFH_PROBE zones return true. An index at or past
        /// MaxZones returns true without reading ZonePf.
        /// </summary>
        public static bool ZnUsesSetBack(int idx)
        {
            bool uses_setback = true;
            if (idx < MaxZones)
            {
                if (ZonePf[idx].Type == ZnTypeDef.UFH || ZonePf[idx].Type == ZnTypeDef.UFH_PROBE)
                    uses_setback = true;
                else
                    uses_setback = false;
            }
            return uses_setback;
        }

        /// <summary>
        /// Reports one alarm per zone by precedence. Deactivated and SCHED zones report none;
        /// otherwise lost comms comes first, then sensor errors. DHW, PROBE and UFH_PROBE zones
        /// check only channel 2, while other types report a channel 1 error before a channel 2 one.
        /// </summary>
        public static ZnAlarmDef ZnAlarmGet(int ZnIdx)
        {
            ZnAlarmDef ret = ZnAlarmDef.None;

            if ((!ZonePf[ZnIdx].IsDeActivate) && (ZonePf[ZnIdx].Type != ZnTypeDef.SCHED))
            {
                if (!ZonePf[ZnIdx].IsValidComms)
                    ret = ZnAlarmDef.Comms;
                else
                {
                    if ((ZonePf[ZnIdx].Type == ZnTypeDef.DHW) || (ZonePf[ZnIdx].Type == ZnTypeDef.PROBE) || (ZonePf[ZnIdx].Type == ZnTypeDef.UFH_PROBE))
                    {
                        if (ZonePf[ZnIdx].zCh2Err == true)
                            ret = ZnAlarmDef.Probe_T;
                    }
                    else
                    {
                        if (ZonePf[ZnIdx].zCh1Err == true)
                            ret = ZnAlarmDef.Air_T;
                        else if (ZonePf[ZnIdx].zCh2Err == true)
                            ret = ZnAlarmDef.Probe_T;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Picks the schedule mode a zone should run: SchHt_AutoCl when IsCoolingValid, otherwise
        /// Schedule. This is the same choice RestoreZoneModeToMasterMode makes.
        /// </summary>
        public static Zone.ZnNrmlModeDef SchORSchWtCooling(int ZnIdx)
        {
            Zone.ZnNrmlModeDef SchType;

            if (IsCoolingValid(ZnIdx))
                SchType = Zone.ZnNrmlModeDef.SchHt_AutoCl;
            else
                SchType = Zone.ZnNrmlModeDef.Schedule;
            return SchType;
        }

        /// <summary>
        /// Only the two schedule modes accept a manual override; every other mode returns false.
        /// </summary>
        public static bool IsOverrideEnabled(ZnNrmlModeDef mode)
        {
            bool IsOVR = false;
            if ((mode == Zone.ZnNrmlModeDef.Schedule) || (mode == Zone.ZnNrmlModeDef.SchHt_AutoCl))
            {
                IsOVR = true;
            }
            return IsOVR;
        }

        /// <summary>
        /// Override is reported only for a schedule mode with ReqOverride set, and the text then
        /// becomes "Ov:Schedule".
        /// </summary>
        public static string ZnModeStrGet(int ZnIdx,out bool Override)
        {
            Override = false;
            if ((ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Schedule) || (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.SchHt_AutoCl))
            {
                if (ZonePf[ZnIdx].ReqOverride)
                    Override = true;
            }
            return(ZnModeStrGet(ZonePf[ZnIdx].NrmlMode, Override));
        }

        /// <summary>
        /// Both schedule modes share the same text, and Constant_Off is shown as "Override Off". A
        /// value outside the enum returns an empty string.
        /// </summary>
        public static string ZnModeStrGet(ZnNrmlModeDef ModeIdx, bool SchOv)
        {
            string ZnModeStr = "";

            if ((ModeIdx == Zone.ZnNrmlModeDef.Schedule) || (ModeIdx == Zone.ZnNrmlModeDef.SchHt_AutoCl))
            {
                if(SchOv)
                    ZnModeStr = "Ov:Schedule";
                else
                    ZnModeStr = "Schedule";
            }
            else if(ModeIdx == Zone.ZnNrmlModeDef.Disable)
                ZnModeStr = "Disable";
            else if(ModeIdx == Zone.ZnNrmlModeDef.On_for_1Hr)
                ZnModeStr = "ON for 1Hr";
            else if(ModeIdx == Zone.ZnNrmlModeDef.On_for_2Hr)
                ZnModeStr = "ON for 2Hr";
            else if(ModeIdx == Zone.ZnNrmlModeDef.On_for_3Hr)
                ZnModeStr = "ON for 3Hr";
            else if(ModeIdx == Zone.ZnNrmlModeDef.Off_for_Today)
                ZnModeStr = "OFF for Today";
            else if(ModeIdx == Zone.ZnNrmlModeDef.Stop)
                ZnModeStr = "Stop";
            else if (ModeIdx == Zone.ZnNrmlModeDef.Constant_On)
                ZnModeStr = "Constant On";
            else if (ModeIdx == Zone.ZnNrmlModeDef.Constant_Off)
                ZnModeStr = "Override Off";
            else if (ModeIdx == Zone.ZnNrmlModeDef.Boost)
                ZnModeStr = "Boost";
            
            return ZnModeStr;
        }

        /// <summary>
        /// Describes the schedule state of the zone in the static ZnIdx. With no transition it
        /// gives the off text. Otherwise it gives the next transition time in 12-hour form, on or
        /// off according to Req, Today or Tomorrow, and a cooling note for SchHt_AutoCl. An
        /// exception is caught and the text built so far, usually empty, is returned.
        /// </summary>
        public static string Schedule(DateTime dt) 
        {
            string ReturnStr = "";

            try
            {
                if (!ZoneSchedule.SchedCurrent[ZnIdx].Transition)
                {
                    ReturnStr = "Zone is Off (No Scheduled Set-Point)";
                }
                else
                {
                    // A NextTransitionMin of 1050 becomes 05:30 PM, giving for example "Zone is
                    // scheduled On until 05:30 PM Today.".
                    _24HrTo_12Hr(ZoneSchedule.SchedCurrent[ZnIdx].NextTransitionMin, out int xhr, out int xmin, out string AMPM);
                    string strtimeexpr = xhr.ToString("00") + ":" + xmin.ToString("00") + " " + AMPM;

                    string state;
                    if (ZonePf[ZnIdx].Req) 
                    {
                        state = "Zone is scheduled On until ";
                    }
                    else 
                    {
                        state = "Zone is scheduled Off until ";
                    }

                    string dayTxt="";
                    if (ZoneSchedule.SchedCurrent[ZnIdx].ScheduleAppliesToCurrentDay) dayTxt = " Today"; else dayTxt = " Tomorrow"; 
                    ReturnStr = state + strtimeexpr + dayTxt;

                    if (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.SchHt_AutoCl)
                    {
                        // The "by schedule" wording is used only when the cooling schedule is
                        // enabled and heating is scheduled off.
                        if (ZonePf[ZnIdx].IsCoolingScheduleEnable && !ZonePf[ZnIdx].Req)
                        {
                            ReturnStr += "; Cooling as required by schedule";
                        }
                        else
                        {
                            ReturnStr += "; Cooling as required";
                        }
                    }
                    ReturnStr += ".";
                }
            }
            catch (Exception)
            {
            }
            return ReturnStr;
        }

        /// <summary>
        /// Splits minutes since midnight into a 12-hour clock. 810 is 13:30 and becomes 1:30 PM; 30
        /// gives hour 0, shown as 12:30 AM; 720 gives 12 PM.
        /// </summary>
        public static void _24HrTo_12Hr(int mins, out int _hr, out int _min, out string AMPM)
        {
            var hr_24 = mins / 60;
            _min = mins - (hr_24 * 60);
            if (hr_24 < 12)
            {
                _hr = hr_24;
                AMPM = "AM";
            }
            else
            {
                _hr = hr_24 - 12;
                AMPM = "PM";
            }
            if (_hr == 0)
            {
                _hr = 12;
            }
        }

        /// <summary>
        /// Toggles the manual override. Turning it on sets Req to the opposite of the scheduled
        /// request ReqSched, and turning it off restores Req to ReqSched. ModeSet clears
        /// ReqOverride whenever the mode changes.
        /// </summary>
        public static void SetStateOverride(int ZnIdx)
        {
            if (ZonePf[ZnIdx].ReqOverride)
            {
                ZonePf[ZnIdx].ReqOverride = false;
                ZonePf[ZnIdx].Req = ZonePf[ZnIdx].ReqSched;
            }
            else
            {
                ZonePf[ZnIdx].ReqOverride = true;
                ZonePf[ZnIdx].Req = !ZonePf[ZnIdx].ReqSched;
            }
        }

        /// <summary>
        /// Finds the lowest-index DHW zone among the active ones. When there is none it returns
        /// false with DHWZnIdx set to 0.
        /// </summary>
        public static bool GetDHWZoneIdx(out int DHWZnIdx)
        {
            bool Response = false;

            DHWZnIdx = 0;
            for(int Idx=0; Idx < Env.Dat.max_zones; Idx++)
            {
                if ((ZonePf[Idx].Type == ZnTypeDef.DHW) && (Response == false))
                {
                    Response = true;
                    DHWZnIdx = Idx;
                }
            }
            return Response;
        }
        /// <summary>
        /// For an offline zone set to follow its request, heating and the schedule pull-in are on
        /// for the timed On modes, Constant_On and Boost, and for a schedule mode whose Req is set.
        /// Otherwise both are off.
        /// </summary>
        public static void SetOffLineFollowReqState(int ZnIdx)
        {
            if ((ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.On_for_1Hr) || (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.On_for_2Hr) || (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.On_for_3Hr) || (ZonePf[ZnIdx].NrmlMode ==ZnNrmlModeDef.Constant_On) || (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Boost) || (((ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Schedule) || (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.SchHt_AutoCl)) && (ZonePf[ZnIdx].Req == true)))
            {
                ZonePf[ZnIdx].zSch = true;
                ZonePf[ZnIdx].zHt = true;
            }
            else
            {
                ZonePf[ZnIdx].zSch = false;
                ZonePf[ZnIdx].zHt = false;
            }
        }

        /// <summary>
        /// Lists all MaxZones entries, not just the active ones, as "Zn #3", or "#3" with
        /// IsShortIdx. " - label" is appended when IsIncludeNames is set.
        /// </summary>
        public static List<string> ListZones(bool IsIncludeNames = false, bool IsShortIdx = false)
        {
            List<string> Lst = new();

            for (int Idx = 0; Idx < Zone.MaxZones; Idx++)
            {
                string znStr = "Zn #";
                if (IsShortIdx)
                    znStr = "#";

                if (!IsIncludeNames)
                {
                    Lst.Add(znStr + (Idx + 1).ToString());
                }
                else
                {
                    Lst.Add(znStr + (Idx + 1).ToString() + " - " + ZonePf[Idx].label);
                }
            }
            return Lst;
        }

        /// <summary>
        /// A zone has its own temperature input for Digital, Probe or Zigbee sources. Dial and
        /// undef do not, so the temperature logic below skips them.
        /// </summary>
        private static bool IsSensor(int ZnIdx)
        {
            if ((ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.Digital) || (ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.Probe) || (ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.Zigbee))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the cooling threshold and the cooling and fan flags for a sensor zone in
        /// SchHt_AutoCl. The threshold is sp + db, plus the weather offset when valid, raised to at
        /// least Env.Dat.max_ac when that is positive. Cooling is called when the reference
        /// temperature exceeds it. In Auto fan mode the highest exceeded stage wins: threshold 25
        /// with f1 1, f2 2 and f3 3 gives F1 at 27, F2 at 28 and F3 from 29, while 26 cools with no
        /// stage. Other fan modes set their fixed stage.
        /// </summary>
        public static void Cooling(int ZnIdx)
        {
            if (IsSensor(ZnIdx))
            {
                if (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.SchHt_AutoCl)
                {
                    ZonePf[ZnIdx].sp_eff_cl = (sbyte)(ZonePf[ZnIdx].sp + ZonePf[ZnIdx].db);
                    //Offset Cooling T by external T
                    if (ApiClient.Weather.IsValid)
                    {
                        ZonePf[ZnIdx].sp_eff_cl = (sbyte)(ZonePf[ZnIdx].sp_eff_cl + ApiClient.Weather.Offset);
                    }

                    if (Env.Dat.max_ac > 0)
                    {
                        if (ZonePf[ZnIdx].sp_eff_cl < Env.Dat.max_ac) ZonePf[ZnIdx].sp_eff_cl = Env.Dat.max_ac;
                    }
                    //Cooling on
                    int curT = GetRefT(ZnIdx);
                    if (curT > ZonePf[ZnIdx].sp_eff_cl)
                    {
                        ZonePf[ZnIdx].zCl = true;
                        if (ZonePf[ZnIdx].FanSpeedMode == ZnCoolingFanSpeedDef.Auto)
                        {
                            if (curT > (ZonePf[ZnIdx].sp_eff_cl + ZonePf[ZnIdx].f3)) ZonePf[ZnIdx].zClF3 = true;
                            else if (curT > (ZonePf[ZnIdx].sp_eff_cl + ZonePf[ZnIdx].f2)) ZonePf[ZnIdx].zClF2 = true;
                            else if (curT > (ZonePf[ZnIdx].sp_eff_cl + ZonePf[ZnIdx].f1)) ZonePf[ZnIdx].zClF1 = true;
                        }
                        else
                        {
                            if (ZonePf[ZnIdx].FanSpeedMode == ZnCoolingFanSpeedDef.F1) ZonePf[ZnIdx].zClF1 = true;
                            else if (ZonePf[ZnIdx].FanSpeedMode == ZnCoolingFanSpeedDef.F2) ZonePf[ZnIdx].zClF2 = true;
                            else if (ZonePf[ZnIdx].FanSpeedMode == ZnCoolingFanSpeedDef.F3) ZonePf[ZnIdx].zClF3 = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the on request, then tunes OptIdxAuto once if the earlier off-cycle AUTO path
        /// armed OptIdxAutoChk. This happens while the zone is in a schedule mode with Opt AUTO. A
        /// reference temperature still below sp_eff at switch-on raises OptIdxAuto by one, up to 6.
        /// One above sp_eff lowers it by one, down to 1. Exactly at sp_eff leaves it unchanged.
        /// </summary>
        public static void HeatingONReqWtOpt(int ZnIdx)
        {
            HeatingONReq(ZnIdx);

            if (ZonePf[ZnIdx].OptIdxAutoChk)
            {
                if (((ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Schedule) || (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.SchHt_AutoCl)) && (ZonePf[ZnIdx].Opt == ZnOptDef.AUTO))
                {
                    ZonePf[ZnIdx].OptIdxAutoChk = false;

                    //Adapt Optimisation 
                    int cur_t = GetRefT(ZnIdx);
                    if (cur_t < ZonePf[ZnIdx].sp_eff)
                    {
                        if (ZonePf[ZnIdx].OptIdxAuto < 6) ZonePf[ZnIdx].OptIdxAuto++;
                    }
                    else
                    {
                        if (cur_t > ZonePf[ZnIdx].sp_eff)
                        {
                            if (ZonePf[ZnIdx].OptIdxAuto > 1) ZonePf[ZnIdx].OptIdxAuto--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Heating-on request for one zone; zSch is set in every case. DHW priority forces heating
        /// off before any temperature check. Sensor zones heat below an effective setpoint: sp,
        /// plus bh when a UFH zone's Boost is set. DHW zones lower sp by Env.Dat.DHWHyst while
        /// zHyst is set. Other sensor zones add the weather offset and then obey the secondary
        /// limits on channel 1. Dial zones follow the IsInvalidHi flag of their configured IO port.
        /// </summary>
        public static void HeatingONReq(int ZnIdx)
        {
            ZonePf[ZnIdx].OptOffset = 0;

            ZonePf[ZnIdx].zSch = true;
            if (DHWPriorityOverride(ZnIdx))
            {
                ZonePf[ZnIdx].zHt = false;
            }
            else
            {
                if (IsSensor(ZnIdx))
                {
                    //Heating on
                    ZonePf[ZnIdx].sp_eff = ZonePf[ZnIdx].sp;
                    if (ZonePf[ZnIdx].Type == Zone.ZnTypeDef.UFH)
                    {
                        //UFH Boost button checking
                        if (ZonePf[ZnIdx].Boost)
                            ZonePf[ZnIdx].sp_eff = (sbyte)(ZonePf[ZnIdx].sp_eff + ZonePf[ZnIdx].bh);
                    }
                    if (ZonePf[ZnIdx].Type == ZnTypeDef.DHW)
                    {
                        // zHyst is set on the cycle heating stops and cleared on the cycle it
                        // starts, by comparing against zHystPrevHtSt saved by Flags. With sp 50
                        // and DHWHyst 5, heating runs up to 50 and then waits until the
                        // temperature falls below 45 before restarting.
                        if (ZonePf[ZnIdx].zHyst)
                        {
                            //DHW Hysteresis checking
                            ZonePf[ZnIdx].sp_eff = (sbyte)(ZonePf[ZnIdx].sp_eff - Env.Dat.DHWHyst);
                        }
                        else
                        {
                            ZonePf[ZnIdx].sp_eff = ZonePf[ZnIdx].sp;
                        }
                        if (GetRefT(ZnIdx) < ZonePf[ZnIdx].sp_eff)
                        { 
                            ZonePf[ZnIdx].zHt = true;
                        }
                        if (ZonePf[ZnIdx].zHystPrevHtSt && !ZonePf[ZnIdx].zHt)
                        {
                            ZonePf[ZnIdx].zHyst = true;
                        }
                        else if (!ZonePf[ZnIdx].zHystPrevHtSt && ZonePf[ZnIdx].zHt)
                        {
                            ZonePf[ZnIdx].zHyst = false;
                        }
                    }
                    else
                    {
                        //Offset Heating T by external T
                        if (ApiClient.Weather.IsValid)
                        {
                            ZonePf[ZnIdx].sp_eff = (sbyte)(ZonePf[ZnIdx].sp_eff + ApiClient.Weather.Offset);
                        }
                        if (GetRefT(ZnIdx) < ZonePf[ZnIdx].sp_eff)
                            ZonePf[ZnIdx].zHt = true;

                        // Secondary limits use channel 1 of the referenced zone. Below sec_min
                        // forces heating on and above sec_max forces it off; the max check runs
                        // last, so it wins if both apply. A limit of 0 or less turns that check
                        // off.
                        if ((ZonePf[ZnIdx].Type == ZnTypeDef.UFH) || (ZonePf[ZnIdx].Type == ZnTypeDef.RAD) || (ZonePf[ZnIdx].Type == ZnTypeDef.UFH_ELECT))
                        {
                            // Secondary T switches
                            int IsT = GetRefZoneTCh(ZnIdx, 1);//UFH Return for UFH Zone Type and UFH Air for RAD Zone Type

                            if ((ZonePf[ZnIdx].sec_min > 0) && (IsT < ZonePf[ZnIdx].sec_min))
                            {
                                ZonePf[ZnIdx].zHt = true;
                            }

                            if ((ZonePf[ZnIdx].sec_max > 0) && (IsT  > ZonePf[ZnIdx].sec_max))
                            {
                                ZonePf[ZnIdx].zHt = false;
                            }
                        }
                    }
                }
                else if (ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.Dial)
                {
                    // The flag is taken from the IO module and port set in SrcZnIORef and
                    // SrcZnIOPortRef.
                    if (AnaIn.T.Ch.IsInvalidHi[ZonePf[ZnIdx].SrcZnIORef, ZonePf[ZnIdx].SrcZnIOPortRef] == true)
                    {
                        ZonePf[ZnIdx].zHt = true;
                    }
                    else
                    {
                        ZonePf[ZnIdx].zHt = false;
                    }
                }
            }
        }

        /// <summary>
        /// Off request with an optimised early start. It applies to RAD, UFH and UFH_ELECT sensor
        /// zones in a schedule mode, while the global mode is AllWithSchedule and Opt is not OFF.
        /// These zones heat ahead of the next on-transition to a lowered target; other sensor zones
        /// fall back to HeatingOFFReq. Non-sensor zones get no request at all, so the zHt that
        /// Flags cleared stays false.
        /// </summary>
        public static void HeatingOFFReqWtOpt(int ZnIdx, DateTime dt)
        {
            ZonePf[ZnIdx].OptOffset = 0;
            int StartIdx = 0;
            if (IsSensor(ZnIdx))
            {
                //Optimisation
                if ((ZonePf[ZnIdx].Type == ZnTypeDef.RAD || ZonePf[ZnIdx].Type == ZnTypeDef.UFH || ZonePf[ZnIdx].Type == ZnTypeDef.UFH_ELECT) && ((ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Schedule) || (ZonePf[ZnIdx].NrmlMode ==ZnNrmlModeDef.SchHt_AutoCl)) && (ZoneSchedule.Mode == ZoneSchedule.ModeDef.AllWithSchedule) && ZonePf[ZnIdx].Opt != ZnOptDef.OFF)
                {
                    if (ZoneSchedule.SchedCurrent[ZnIdx].Transition)
                    {
                        int MinsBeforeNext = 0;
                        int CurMins = (60 * dt.Hour) + dt.Minute;
                        int NextTransitionMins = ZoneSchedule.SchedCurrent[ZnIdx].NextTransitionMin;

                        //++ Calcuate MinsBeforeNext based on appropriate boundary conditions
                        if (ZoneSchedule.SchedCurrent[ZnIdx].ScheduleAppliesToCurrentDay)
                        {
                            // A transition later today is NextTransitionMin - CurMins away. One
                            // tomorrow adds the rest of today, so 23:00 with a 06:30 transition
                            // gives 1440 - 1380 + 390 = 450 minutes.
                            MinsBeforeNext = NextTransitionMins - CurMins;
                        }
                        else
                        {
                            MinsBeforeNext = (60 * 24) - CurMins + NextTransitionMins;
                        }
                        // Each 30 minutes of gap adds one step: 50 minutes gives 50 / 30 + 1 = 2,
                        // 170 gives 6 and 20 gives 1. A gap of 0 or less leaves StartIdx at 0.
                        if (MinsBeforeNext > 0)
                            StartIdx = (int)(MinsBeforeNext / 30) + 1;
                        if (StartIdx < 0) StartIdx = 0;
                    }
                    else
                    {
                        StartIdx = 0;
                    }
                    // Each curve caps how early pre-heat may start: CURVE1 allows up to 2 steps,
                    // CURVE2 up to 4, CURVE3 up to 6 and AUTO up to the learnt OptIdxAuto. Beyond
                    // the cap StartIdx drops to 0, which means no pre-heat yet rather than a
                    // capped amount.
                    if (ZonePf[ZnIdx].Opt == ZnOptDef.CURVE3)
                    {
                        if (StartIdx > 6) StartIdx = 0;
                    }
                    else if (ZonePf[ZnIdx].Opt == ZnOptDef.CURVE2)
                    {
                        if (StartIdx > 4) StartIdx = 0;
                    }
                    else if (ZonePf[ZnIdx].Opt == ZnOptDef.CURVE1)
                    {
                        if (StartIdx > 2) StartIdx = 0;
                    }
                    else if (ZonePf[ZnIdx].Opt == ZnOptDef.AUTO)
                    {
                        if (StartIdx > ZonePf[ZnIdx].OptIdxAuto) StartIdx = 0;
                        // Arms HeatingONReqWtOpt to tune OptIdxAuto when the schedule next turns
                        // on.
                        ZonePf[ZnIdx].OptIdxAutoChk = true;
                    }

                    ZonePf[ZnIdx].OptOffset = (sbyte)StartIdx;
                    if (StartIdx > 0)
                    {
                        // The pre-heat target is sp lowered by StartIdx, so it rises as the
                        // transition nears; sp 21 with StartIdx 2 heats below 19. This path
                        // applies no weather offset and no secondary limits.
                        ZonePf[ZnIdx].sp_eff = (sbyte)(ZonePf[ZnIdx].sp - ZonePf[ZnIdx].OptOffset);
                        if (GetRefT(ZnIdx) < ZonePf[ZnIdx].sp_eff)
                            ZonePf[ZnIdx].zHt = true;
                    }
                    else
                    {
                        HeatingOFFReq(ZnIdx);
                    }
                }
                else HeatingOFFReq(ZnIdx);
            }
        }

        /// <summary>
        /// Heating-off request. Sensor zones keep a floor, sp - sb for UFH and sp_off for other
        /// types, plus the weather offset, and heat below it; a UFH zone with sp 21 and sb 4 heats
        /// below 17. DHW priority then forces heating off, and for UFH, RAD and UFH_ELECT a channel
        /// 1 reading above a positive sec_max stops heating. Unlike HeatingONReq, this path has no
        /// sec_min forcing.
        /// </summary>
        public static void HeatingOFFReq(int ZnIdx)
        {
            if (IsSensor(ZnIdx))
            {
                //Heating off
                if (ZonePf[ZnIdx].Type == ZnTypeDef.UFH)
                { 
                    ZonePf[ZnIdx].sp_eff = (sbyte)(ZonePf[ZnIdx].sp - ZonePf[ZnIdx].sb);
                }
                else
                    ZonePf[ZnIdx].sp_eff = ZonePf[ZnIdx].sp_off;

                //Offset Heating T by external T
                if (ApiClient.Weather.IsValid)
                {
                    ZonePf[ZnIdx].sp_eff = (sbyte)(ZonePf[ZnIdx].sp_eff + ApiClient.Weather.Offset);
                }

                if (GetRefT(ZnIdx) < ZonePf[ZnIdx].sp_eff)
                {
                    ZonePf[ZnIdx].zHt = true;
                }
            }

            if (DHWPriorityOverride(ZnIdx)) 
            { 
                ZonePf[ZnIdx].zHt = false;
            }

            if ((ZonePf[ZnIdx].Type == ZnTypeDef.UFH) || (ZonePf[ZnIdx].Type == ZnTypeDef.RAD) || (ZonePf[ZnIdx].Type == ZnTypeDef.UFH_ELECT))
            {
                // Secondary T switches
                int IsT = GetRefZoneTCh(ZnIdx, 1);//UFH Return for UFH Zone Type and UFH Air for RAD Zone Type
                if ((ZonePf[ZnIdx].sec_max > 0) && (IsT  > ZonePf[ZnIdx].sec_max))
                {
                    ZonePf[ZnIdx].zHt = false;
                }
            }
        }

        /// <summary>
        /// True when the licensed and enabled DHW priority feature is triggered and set to override
        /// this zone's type (UFH, RAD or UFH_ELECT). The trigger is either a DHW zone heating,
        /// taken from Env.IsSysDHWHeating in the previous cycle's summary, or the configured
        /// digital input. Other zone types are never overridden.
        /// </summary>
        public static bool DHWPriorityOverride(int ZnIdx)
        {
            bool IsPriorityActive = false;
            if (DHWPriority.module.isProductLicienced)
            {
                int PriorityModuleIdx = DHWPriority.Dat.Src_Input_Module_Idx;
                int PriorityInputIdx = DHWPriority.Dat.Src_Input_Module_Input_Idx;

                if (DHWPriority.Dat.Enable)
                {
                    if ((DHWPriority.Dat.Src_Zone_Enable && Env.IsSysDHWHeating) || (DHWPriority.Dat.Src_Input_Enable && DigIn.InputActive[PriorityModuleIdx, PriorityInputIdx]))
                    {
                        if ((ZonePf[ZnIdx].Type == ZnTypeDef.UFH && DHWPriority.Dat.OverrideUFH) || (ZonePf[ZnIdx].Type == ZnTypeDef.RAD && DHWPriority.Dat.OverrideRAD) || (ZonePf[ZnIdx].Type == ZnTypeDef.UFH_ELECT && DHWPriority.Dat.OverrideE_UFH))
                        {
                            IsPriorityActive = true;
                        }
                    }
                }
            }
            return IsPriorityActive;
        }
        /// <summary>
        /// Disable mode keeps only a frost floor: sensor zones heat, and set zHtFP, below
        /// Env.Dat.MaxFP. For UFH, RAD and UFH_ELECT, a channel 1 reading above a positive sec_max
        /// clears both flags.
        /// </summary>
        public static void HeatingOFFDisableReq(int ZnIdx)
        {
            if (IsSensor(ZnIdx))
            {
                ZonePf[ZnIdx].sp_eff = Env.Dat.MaxFP;
                if (GetRefT(ZnIdx) < ZonePf[ZnIdx].sp_eff)
                {
                    ZonePf[ZnIdx].zHt = true;
                    ZonePf[ZnIdx].zHtFP = true;
                }
            }

            if ((ZonePf[ZnIdx].Type == ZnTypeDef.UFH) || (ZonePf[ZnIdx].Type == ZnTypeDef.RAD) || (ZonePf[ZnIdx].Type == ZnTypeDef.UFH_ELECT))
            {
                // Secondary T switches
                if ((ZonePf[ZnIdx].sec_max > 0) && (GetRefZoneTCh(ZnIdx, 1) > ZonePf[ZnIdx].sec_max)) //UFH Return for UFH Zone Type and UFH Air for RAD Zone Type
                {
                    ZonePf[ZnIdx].zHt = false;
                    ZonePf[ZnIdx].zHtFP = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds one zone's output flags for this cycle. It saves the previous zHt for the
        /// hysteresis and counts consecutive heating cycles. It then clears the heating, cooling,
        /// fan, pull-in, frost and Legionella flags, ticks the advance countdown and sets the flags
        /// again from mode, sensor and comms state. zDiff is not cleared and carries over between
        /// cycles. Any exception is swallowed, leaving the zone with whatever was set before it.
        /// </summary>
        public static void Flags(int ZnIdx, DateTime dt)
        {
            try
            {
                if (ZonePf[ZnIdx].zHtOld != ZonePf[ZnIdx].zHt)
                {
                    ZonePf[ZnIdx].zHtOld = ZonePf[ZnIdx].zHt;
                }
                ZonePf[ZnIdx].zHystPrevHtSt = ZonePf[ZnIdx].zHt;

                if (ZonePf[ZnIdx].zHt)
                {
                    // Counts cycles while heating stays on, held at 20000, and drops back to 0
                    // after any cycle that ends without heating.
                    if (ZonePf[ZnIdx].ZnHtSecCnts < 20000) ZonePf[ZnIdx].ZnHtSecCnts++;
                }
                else
                {
                    ZonePf[ZnIdx].ZnHtSecCnts = 0;
                }
                ZonePf[ZnIdx].zHt = false;
                ZonePf[ZnIdx].zHC = false;

                ZonePf[ZnIdx].zSPCh1 = false;
                ZonePf[ZnIdx].zSPCh2 = false;
                ZonePf[ZnIdx].zCl = false;
                ZonePf[ZnIdx].zClF1 = false;
                ZonePf[ZnIdx].zClF2 = false;
                ZonePf[ZnIdx].zClF3 = false;
                ZonePf[ZnIdx].zSch = false;
                ZonePf[ZnIdx].zHtFP = false;
                ZonePf[ZnIdx].LegionellaActive = false;

                // Update Zone Boost Timer
                if (ZonePf[ZnIdx].AdvanceTimerSecs > 0)
                {
                    // When a Boost or On_for countdown reaches 0 in this call, the zone returns to
                    // the master mode before the mode switch below runs.
                    ZonePf[ZnIdx].AdvanceTimerSecs--;
                    if (ZonePf[ZnIdx].AdvanceTimerSecs == 0)
                    {
                        RestoreZoneModeToMasterMode(ZnIdx);
                    }
                }

                if (!ZonePf[ZnIdx].IsDeActivate)
                {
                    // SCHED zones have no sensor. They only raise the pull-in zSch, for the timed
                    // On modes or an active schedule request; Constant_On and Boost do not raise
                    // it.
                    if (ZonePf[ZnIdx].Type == ZnTypeDef.SCHED)
                    {
                        //Schedule_PullIn - Make avail. to HeatSources to abide schedule logic
                        if ((ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.On_for_1Hr) || (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.On_for_2Hr) || (ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.On_for_3Hr) || ((ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.Schedule || ZonePf[ZnIdx].NrmlMode == ZnNrmlModeDef.SchHt_AutoCl) && (ZonePf[ZnIdx].Req == true)))
                        {
                            ZonePf[ZnIdx].zSch = true;
                        }
                        else
                        {
                            ZonePf[ZnIdx].zSch = false;
                        }
                    }
                    else
                    {
                        if (ZonePf[ZnIdx].IsValidComms)
                        {
                            // Each mode calls one request routine. An unknown mode value is
                            // replaced by the master mode and produces no request this cycle.
                            switch (ZonePf[ZnIdx].NrmlMode)
                            {
                                case ZnNrmlModeDef.Schedule:
                                    if (ZonePf[ZnIdx].Req)
                                        HeatingONReqWtOpt(ZnIdx);
                                    else
                                        HeatingOFFReqWtOpt(ZnIdx, dt);
                                    break;
                                case ZnNrmlModeDef.Disable:
                                    HeatingOFFDisableReq(ZnIdx);
                                    break;
                                case ZnNrmlModeDef.Off_for_Today:
                                    HeatingOFFReq(ZnIdx);
                                    break;
                                case ZnNrmlModeDef.On_for_1Hr:
                                case ZnNrmlModeDef.On_for_2Hr:
                                case ZnNrmlModeDef.On_for_3Hr:
                                    HeatingONReq(ZnIdx);
                                    break;
                                // Heating is worked out first and Cooling may then override it.
                                // Without a cooling licence the zone's mode is rewritten to
                                // Schedule, so later cycles take the Schedule case.
                                case ZnNrmlModeDef.SchHt_AutoCl:
                                    if (ZonePf[ZnIdx].Req)
                                        HeatingONReqWtOpt(ZnIdx);
                                    else
                                        HeatingOFFReqWtOpt(ZnIdx, dt);

                                    // Also Calculate Cooling Lower Limit
                                    if (Core.Cooling.module.IsProductLicienced)
                                    {
                                        Cooling(ZnIdx);
                                        // Prevent heat calls from happening when a cooling call is made
                                        if (ZonePf[ZnIdx].zCl)
                                        {
                                            ZonePf[ZnIdx].zHt = false;
                                        }
                                    }
                                    else ZonePf[ZnIdx].NrmlMode = Zone.ZnNrmlModeDef.Schedule;
                                    break;
                                case ZnNrmlModeDef.Stop:
                                    HeatingOFFReq(ZnIdx);
                                    break;
                                case ZnNrmlModeDef.Constant_On:
                                    HeatingONReq(ZnIdx);
                                    break;
                                case ZnNrmlModeDef.Constant_Off:
                                    HeatingOFFReq(ZnIdx);
                                    break;
                                case ZnNrmlModeDef.Boost:
                                    HeatingONReq(ZnIdx);
                                    break;
                                default:
                                    RestoreZoneModeToMasterMode(ZnIdx);
                                    break;
                            }
                            // zHC marks a heat or cool call. A heating call counts only while no
                            // zone was cooling in the previous summary (Env.IsSysCooling). zHC is
                            // set before the Legionella step, so Legionella heating alone does not
                            // raise it in this cycle.
                            if ((ZonePf[ZnIdx].zCl || (ZonePf[ZnIdx].zHt && (!Env.IsSysCooling))))
                            {
                                ZonePf[ZnIdx].zHC = true;
                            }
                            // Digital and Probe zones flag each channel of the referenced zone
                            // that reads below sp. Zigbee zones skip this block, the Legionella
                            // step and the differential.
                            if ((ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.Digital) || (ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.Probe))
                            {
                                if (GetRefZoneTCh(ZnIdx, 0) < ZonePf[ZnIdx].sp)
                                    ZonePf[ZnIdx].zSPCh1 = true;
                                if (GetRefZoneTCh(ZnIdx, 1) < ZonePf[ZnIdx].sp)
                                    ZonePf[ZnIdx].zSPCh2 = true;
                                if (ZonePf[ZnIdx].Type == ZnTypeDef.DHW)
                                {
                                    //++ Legionella - Disable for All Heating off state
                                    if (Env.Dat.DHWLegionellaDuration != 2)
                                    {
                                        // Legionella replaces the mode's target with 70 while the
                                        // timer runs, unless everything including DHW is off
                                        // globally. Because it runs after the mode switch, it can
                                        // turn heating on even in Off modes.
                                        if ((ZonePf[ZnIdx].LegionellaTimer > 0) && (ZoneSchedule.Mode != ZoneSchedule.ModeDef.AllHeatingDHWOff))
                                        {
                                            ZonePf[ZnIdx].LegionellaActive = true;
                                            ZonePf[ZnIdx].sp_eff = 70;
                                            if (GetRefT(ZnIdx) < ZonePf[ZnIdx].sp_eff)
                                                ZonePf[ZnIdx].zHt = true;
                                        }
                                    }
                                }
                                
                                // Picks the differential source: AuxSensor reads ExSensor, IO
                                // reads AnaIn, and any other type reads zone channels, each at
                                // DiffSrcRef and DiffSrcPortRef.
                                if (Differential.module.IsProductLicienced)
                                {
                                    if (ZonePf[ZnIdx].DiffSrcType != Zone.ZnDiffSrcTypeDef.undef)
                                    {
                                        if (ZonePf[ZnIdx].DiffSrcType == Zone.ZnDiffSrcTypeDef.AuxSensor)
                                            ZonePf[ZnIdx].Zn_Diff_Source_T = ExSensor.T.Ch.T[ZonePf[ZnIdx].DiffSrcRef, ZonePf[ZnIdx].DiffSrcPortRef];
                                        else if (ZonePf[ZnIdx].DiffSrcType == Zone.ZnDiffSrcTypeDef.IO)
                                            ZonePf[ZnIdx].Zn_Diff_Source_T = AnaIn.T.Ch.T[ZonePf[ZnIdx].DiffSrcRef, ZonePf[ZnIdx].DiffSrcPortRef];
                                        else
                                        {
                                            ZonePf[ZnIdx].Zn_Diff_Source_T = T.Ch.T[ZonePf[ZnIdx].DiffSrcRef, ZonePf[ZnIdx].DiffSrcPortRef];
                                        }

                                        // Algor_1 and Algor_2 compare the source with channel 0 or
                                        // channel 1 of the referenced zone, using two thresholds.
                                        // zDiff turns on above ref + DiffHysHi and off at or below
                                        // ref + DiffHysLo, and keeps its last value in between.
                                        // With ref 30, HysHi 5 and HysLo 2, it turns on above 35
                                        // and off at 32 or less. Algor_3 has no hold band: zDiff
                                        // is on while the source is below sp - DiffHysHi.
                                        if (ZonePf[ZnIdx].DiffAlgorithm == Zone.DiffAlgorithmDef.Algor_1)
                                        {
                                            int T_Mat = GetRefZoneTCh(ZnIdx, 0);
                                            if (ZonePf[ZnIdx].Zn_Diff_Source_T > T_Mat + ZonePf[ZnIdx].DiffHysHi)
                                                ZonePf[ZnIdx].zDiff = true;
                                            else if (ZonePf[ZnIdx].Zn_Diff_Source_T <= T_Mat + ZonePf[ZnIdx].DiffHysLo)
                                                ZonePf[ZnIdx].zDiff = false;
                                        }
                                        else if (ZonePf[ZnIdx].DiffAlgorithm == Zone.DiffAlgorithmDef.Algor_2)
                                        {
                                            int T_ret = GetRefZoneTCh(ZnIdx, 1);
                                            if (ZonePf[ZnIdx].Zn_Diff_Source_T > T_ret + ZonePf[ZnIdx].DiffHysHi)
                                                ZonePf[ZnIdx].zDiff = true;
                                            else if (ZonePf[ZnIdx].Zn_Diff_Source_T <= T_ret + ZonePf[ZnIdx].DiffHysLo)
                                                ZonePf[ZnIdx].zDiff = false;
                                        }
                                        else
                                        {
                                            if (ZonePf[ZnIdx].Zn_Diff_Source_T < ZonePf[ZnIdx].sp - ZonePf[ZnIdx].DiffHysHi)
                                                ZonePf[ZnIdx].zDiff = true;
                                            else
                                                ZonePf[ZnIdx].zDiff = false;
                                        }
                                    }
                                    else
                                    {
                                        ZonePf[ZnIdx].zDiff = false;
                                    }
                                }
                            }
                        }
                        else //Zone is offline
                        {
                            // Offline zones ignore temperatures. ForceOff clears heating, and any
                            // other setting follows the request state through
                            // SetOffLineFollowReqState. DHW zones use Env.Dat.DHWOffLineState and
                            // other zones HeatingOffLineState.
                            if (ZonePf[ZnIdx].Type == ZnTypeDef.DHW)
                            {
                                if (Env.Dat.DHWOffLineState == Env.OffLineStateDef.ForceOff) ZonePf[ZnIdx].zHt = false;
                                else SetOffLineFollowReqState(ZnIdx);
                            }
                            else
                            {
                                if (Env.Dat.HeatingOffLineState == Env.OffLineStateDef.ForceOff) ZonePf[ZnIdx].zHt = false;
                                else SetOffLineFollowReqState(ZnIdx);
                            }
                        }
                    }
                }
                else
                {
                    ZonePf[ZnIdx].zHt = false;
                }
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Reads channel 0 or 1 of the zone named by SrcZnRef, which defaults to the zone itself.
        /// </summary>
        public static int GetRefZoneTCh(int ZnIdx, int Channel=0)
        {
            int RefIdx = ZonePf[ZnIdx].SrcZnRef;
            return(T.Ch.T[RefIdx, Channel]);
        }

        /// <summary>
        /// Carries a reference temperature together with its error state; T starts at 0 and state
        /// at ErrNone.
        /// </summary>
        public class TResult
        { 
            public int T;
            public TState state;
            public TResult()
            { 
                T = 0;
                state = TState.ErrNone;
            }
        }

        public enum TState
        { 
            ErrNone,
            ErrComms,
            ErrInvalidHi,
            ErrInvalidLo
        }

        /// <summary>
        /// Returns only the value and drops the error state; in an error state this is still the
        /// raw channel reading.
        /// </summary>
        public static int GetRefT(int ZnIdx)
        {
            TResult ret = GetRefTResult(ZnIdx);
            return ret.T;
        }
        /// <summary>
        /// Uses the source, type and comms of the referenced zone (SrcZnRef), not the calling zone.
        /// Digital and Zigbee sources read channel 0 for UFH, RAD and UFH_ELECT and channel 1 for
        /// other types. Any other source reads the AnaIn port set in SrcZnIORef and SrcZnIOPortRef.
        /// State precedence is lost comms, then invalid high, then invalid low, and the value is
        /// filled in whatever the state.
        /// </summary>
        public static TResult GetRefTResult(int ZnIdx)
        {
            TResult ret = new TResult();

            bool IsHi=false, IsLo=false;
            int ZnRef = ZonePf[ZnIdx].SrcZnRef;
            
            if ((ZonePf[ZnRef].SrcType == ZnSensorTypeDef.Digital) || (ZonePf[ZnRef].SrcType == ZnSensorTypeDef.Zigbee))
            {
                if ((ZonePf[ZnRef].Type == ZnTypeDef.UFH) || (ZonePf[ZnRef].Type == ZnTypeDef.RAD) || (ZonePf[ZnRef].Type == ZnTypeDef.UFH_ELECT))
                {
                    ret.T = T.Ch.T[ZnRef, 0];//UFH Mat for UFH Zone Type and RAD Air for RAD Zone Type
                    IsHi = T.Ch.IsInvalidHi[ZnRef, 0];//UFH Mat for UFH Zone Type and RAD Air for RAD Zone Type
                    IsLo = T.Ch.IsInvalidLo[ZnRef, 0];//UFH Mat for UFH Zone Type and RAD Air for RAD Zone Type
                }
                else
                {
                    ret.T = T.Ch.T[ZnRef, 1];//Probe/DHW Zone Type
                    IsHi = T.Ch.IsInvalidHi[ZnRef, 1];
                    IsLo = T.Ch.IsInvalidLo[ZnRef, 1];
                }
            }
            else//UFH with ext. T
            {
                byte IO_Module_Idx = ZonePf[ZnRef].SrcZnIORef;
                byte IO_Module_Port_Idx = ZonePf[ZnRef].SrcZnIOPortRef;
                ret.T = AnaIn.T.Ch.T[IO_Module_Idx, IO_Module_Port_Idx];

                IsHi = AnaIn.T.Ch.IsInvalidHi[IO_Module_Idx, IO_Module_Port_Idx];
                IsLo = AnaIn.T.Ch.IsInvalidLo[IO_Module_Idx, IO_Module_Port_Idx];
            }

            if(ZonePf[ZnRef].IsValidComms == false)
            {
                ret.state = TState.ErrComms;
            }
            else if (IsHi)
            {
                ret.state = TState.ErrInvalidHi;
            }
            else if (IsLo)
            {
                ret.state = TState.ErrInvalidLo;
            }

            return ret;
        }

        public class TFmt
        {
            public string TStr;
            public bool IsValid;

            public TFmt()
            {
                IsValid = false;
                TStr = "";
            }
        }

        /// <summary>
        /// Formats the reference temperature for display: "~~" for lost comms, "&gt;|" for invalid
        /// high, "|&lt;" for invalid low. Otherwise it gives the number, with an optional °C, and
        /// sets IsValid true.
        /// </summary>
        public static TFmt GetRefTFormatted(int ZnIdx, bool IsDegCSym = false)
        {
            TFmt ret = new TFmt();

            TResult tres = GetRefTResult(ZnIdx);
            if (tres.state == TState.ErrComms)
            {
                ret.TStr = "~~";
            }
            else if (tres.state == TState.ErrInvalidHi)
            {
                ret.TStr = ">|";
            }
            else if (tres.state == TState.ErrInvalidLo)
            {
                ret.TStr = "|<";
            }
            else
            {
                ret.IsValid = true;
                if (IsDegCSym)
                {
                    ret.TStr = tres.T.ToString("G") + "°C";
                }
                else
                {
                    ret.TStr = tres.T.ToString("G");
                }
            }
            return ret;
        }

        #region Status

        /// <summary>
        /// The aliases share the numeric values of the first eight names, so either spelling
        /// compares equal. Status assigns these values.
        /// </summary>
        public enum DeviceStatus :int
        {
            Unitialized,
            Not_In_System,
            Dial_Stat,
            SCHED_Zone,
            Undef_Zone,
            Deactivated,
            NoComms,
            Working,
            Uninitialized = Unitialized,
            HARDWARE_DISABLED = Deactivated,
            Undefined = Undef_Zone,
            DialStat = Dial_Stat,
            SCHED = SCHED_Zone,
            ERROR_NoComms = NoComms,
            Running = Working,
        };

        /// <summary>
        /// Display symbol for a zone's call; Inactive is an alias of ZnSymNone. Status sets only
        /// ZnSymNone, ZnSymHt, ZnSymCl and the three fan stages.
        /// </summary>
        public enum ZnHCStateDef :int
        {
            ZnSymNone,
            ZnSymHt,
            ZnSymCl,
            ZnSymClF1,
            ZnSymClF2,
            ZnSymClF3,
            ZnSymClFoff,
            ZnSymClL,
            Inactive = ZnSymNone,
        };

        /// <summary>
        /// Works out device status by precedence: Dial, then SCHED, then an undef sensor, then
        /// deactivated, then comms. IsValidComms is refreshed only in that last case, and for Probe
        /// sources the IO reading is copied into the zone's channel 0. HCState comes from the flags
        /// set by the previous Flags call: fan stage 3, 2 or 1, plain cooling, then heating. Any
        /// zone not in Working status gets ZnSymNone.
        /// </summary>
        public static void Status(int ZnIdx)
        {
            ZnHCStateDef ZHCFlg = ZnHCStateDef.ZnSymNone;

            if (ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.Dial)
            {
                ZonePf[ZnIdx].deviceStatus = DeviceStatus.Dial_Stat;
            }
            else if (ZonePf[ZnIdx].Type == ZnTypeDef.SCHED)
            {
                ZonePf[ZnIdx].deviceStatus = DeviceStatus.SCHED_Zone;
            }
            else if (ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.undef)
            {
                ZonePf[ZnIdx].deviceStatus = DeviceStatus.Undef_Zone;
            }
            else if (ZonePf[ZnIdx].IsDeActivate)
            {
                ZonePf[ZnIdx].deviceStatus = DeviceStatus.Deactivated;
            }
            else
            {
                //Check Comms Status
                if (ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.Digital)
                {
                    // Digital zones are checked against the ZControl device monitor by zone index.
                    if (ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor.IsComms(ZnIdx))
                        ZonePf[ZnIdx].IsValidComms = true;
                    else
                        ZonePf[ZnIdx].IsValidComms = false;
                }
                else if (ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.Probe)
                {
                    int idx = ZonePf[ZnIdx].SrcZnIORef; 
                    int port_idx = ZonePf[ZnIdx].SrcZnIOPortRef; 

                    // Probe zones are checked by their IO module index. Channel 0 of the zone
                    // takes the port's reading only while that module has comms; when comms are
                    // lost, the last copied value stays.
                    if (ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.IOControl].monitor.IsComms(idx))
                    {
                        T.Ch.T[ZnIdx, 0] = AnaIn.T.Ch.T[idx, port_idx];
                        ZonePf[ZnIdx].IsValidComms = true;
                    }
                    else
                    {
                        ZonePf[ZnIdx].IsValidComms = false;
                    }
                }
                else if (ZonePf[ZnIdx].SrcType == ZnSensorTypeDef.Zigbee)
                {
                    ZonePf[ZnIdx].IsValidComms = Zigbee.devices.IsComms(ZnIdx, Zigbee.IDevice.DeviceType.Radiator_Actuator);
                }

                if (!ZonePf[ZnIdx].IsValidComms)
                {
                    ZonePf[ZnIdx].deviceStatus = DeviceStatus.NoComms;
                }
                else
                {
                    ZonePf[ZnIdx].deviceStatus = DeviceStatus.Working;
                    if (ZonePf[ZnIdx].zClF3) ZHCFlg = ZnHCStateDef.ZnSymClF3;
                    else if (ZonePf[ZnIdx].zClF2) ZHCFlg = ZnHCStateDef.ZnSymClF2;
                    else if (ZonePf[ZnIdx].zClF1) ZHCFlg = ZnHCStateDef.ZnSymClF1;
                    else if (ZonePf[ZnIdx].zCl) ZHCFlg = ZnHCStateDef.ZnSymCl;
                    else if (ZonePf[ZnIdx].zHt) ZHCFlg = ZnHCStateDef.ZnSymHt;
                }
            }
            ZonePf[ZnIdx].HCState = ZHCFlg;
        }
        #endregion Status

        public enum ZnDiffSrcTypeDef: byte
        {
            undef,
            Zone,
            AuxSensor,
            IO,
            None = undef,
            AuxSr = AuxSensor,
        };

        public enum DiffAlgorithmDef: byte
        {
            Algor_1,
            Algor_2,
            Algor_3
        };

        public enum CommsDef :byte
        {
            TX,
            PASS
        };

        public enum ZnAlarmDef : int
        {
            None,
            Comms,
            Air_T,
            Probe_T
        };

        public enum ZnLivingTypeDef : byte
        {
            Bedroom,
            DiningRoom,
            LivingRoom,
            Batroom,
            TVRoom,
            Office,
            Shower,
            Sauna,
            SteemRoom
        };

        /// <summary>
        /// Values 0 to 7 are the types this code branches on. The aliases reuse those numbers, so
        /// HeatingCoolingZone and UFHZone equal UFH and CoolingOnlyZone equals UFH_ELECT. Nothing
        /// here compares against 8 to 35, so those values take the default branches. DataIO and
        /// ToParmString store the numbers as bytes, so they must not change.
        /// </summary>
        public enum ZnTypeDef :byte
        {
            undef,
            UFH,
            UFH_PROBE,
            UFH_ELECT,
            RAD,
            PROBE,
            SCHED,
            DHW,
            NotInUse = undef,
            HeatingCoolingZone = UFH,
            UFHZone = UFH,
            HeatingOnlyZone = UFH_PROBE,
            CoolingOnlyZone = UFH_ELECT,
            RoomOnlyZone = RAD,
            VirtualZone = PROBE,
            ScheduleTypeZone = SCHED,
            Anhydrite = 8,
            ComfortZone = 9,
            DCAHtCool = 10,
            DirectHt = 11,
            DumpZone = 12,
            EcoZone = 13,
            Emitter = 14,
            Equalisation = 15,
            Make_Up = 16,
            Mixing = 17,
            Multi = 18,
            Occ = 19,
            RSetBackZone = 20,
            Radiant = 21,
            Regulating = 22,
            Screed = 23,
            Simple = 24,
            Slab = 25,
            Text = 26,
            koof = 27,
            Bypass = 28,
            Reset = 29,
            Setback = 30,
            Setpoint = 31,
            Supply = 32,
            ZoneTemp = 33,
            Generic_Z = 34,
            Generic_ZN = 35,
        };

        public enum ZnUFHSchedState : byte
        {
            SETBACK,
            ON,
            DISABLE,
            STOP
        };

        /// <summary>
        /// Only undef, Probe, Dial, Digital and Zigbee are tested in this code, and many aliases
        /// share those numbers. Values 5 to 12 fall outside IsSensor and the Dial checks. The
        /// values are stored as bytes, so they must stay fixed.
        /// </summary>
        public enum ZnSensorTypeDef : byte
        {
            undef,
            Probe,
            Dial,
            Digital,
            Zigbee,
            None = undef,
            NoSensor = undef,
            DigitalInput = Dial,
            ZnSensor = Digital,
            PT1000 = Probe,
            Hub01 = Probe,
            Zn0_10V1 = 5,
            ControlOnOTContact = 6,
            Demand = 7,
            Relay = 8,
            RoomTemperature = 9,
            ScreedTemp_4C = 10,
            CA200 = Digital,
            AntaraModbusTcp = Digital,
            LocalModbus = Probe,
            ZigBee = Zigbee,
            NotAvailable = undef,
            Web = 11,
            Wired = 12,
        };

        /// <summary>
        /// OFF disables the early start. CURVE1 to CURVE3 cap the pre-heat steps at 2, 4 and 6, and
        /// AUTO uses the learnt OptIdxAuto.
        /// </summary>
        public enum ZnOptDef :byte
        {
            OFF,
            CURVE1,
            CURVE2,
            CURVE3,
            AUTO
        };

        public enum ZnLvSlDef :byte
        {
            Living,
            Sleeping,
            undef,
            NA = 3,
            Slave = 4,
        };

        /// <summary>
        /// Stored as a byte and compared as an int against MaxMode in ValidMode, so the numeric
        /// order is part of both the saved data and the mode checks.
        /// </summary>
        public enum ZnNrmlModeDef :byte
        {
            Schedule,
            SchHt_AutoCl,
            Stop,
            Disable,
            Off_for_Today,
            On_for_1Hr,
            On_for_2Hr,
            On_for_3Hr,
            Boost,
            Constant_On,
            Constant_Off
        };

        public enum ZnBoostStateDef : byte
        {
            Normal,
            BoostOverride
        };

        /// <summary>
        /// F1, F2 and F3 fix the fan stage in Cooling, Auto lets the temperature margin pick the
        /// stage, and the FIXED names are aliases.
        /// </summary>
        public enum ZnCoolingFanSpeedDef : byte
        {
            Off,
            F1,
            F2,
            F3,
            Auto,
            FIXED_F1 = F1,
            FIXED_F2 = F2,
            FIXED_F3 = F3,
        };

        public enum StateOnOff :byte
        {
            OFF,
            ON
        };

        public enum cc764_SensorTypeDef :int
        {
            Zone,
            AuxSr,
            CA200 = AuxSr,
        };
        /// <summary>
        /// Everything known about one zone: configuration saved by DataIO, plus runtime state
        /// rebuilt each cycle by Status and Flags. Held in the ZonePf array, it is changed in place
        /// through ZonePf[Idx]; ProfileGet and any local copy only see a snapshot.
        /// </summary>
        public struct ZoneStruct
        {
            public string label;
            /// <summary>
            /// Current setpoint. HeatingONReq, HeatingOFFReq and Cooling derive sp_eff and
            /// sp_eff_cl from it, and RestoreZoneModeToMasterMode resets it to sp_default on the
            /// non-schedule paths.
            /// </summary>
            public int sp;
            public int sp_Schedule;
            public int TmSlot;      //timer slot for schedule
            public int sp_eff;      // Effective Sp (due to setback or setpoint offset)
            public int sp_eff_cl;   // Effective Sp for cooling

            public int sp_default;      // User default Set Point
            public int sp_off;  // Set Point when heating is off
            public int sb;      // Setback

            // Cooling dead band
            public int db;
            //Boost
            public int bh;
            //Fan speed
            public int f1;
            public int f2;
            public int f3;

            //Secondary T's
            public int sec_max;
            public int sec_min;

            // Limits
            public int sp_max_ht;
            public int sp_min_ac;
            public int fp; // Screed Drying or Frost protection temperature

            public ZnCoolingFanSpeedDef FanSpeedMode;


            // Zone configuration
            public ZnTypeDef Type;
            public ZnLivingTypeDef LivingType;

            public ZnSensorTypeDef SrcType;
            public int SrcZnRef; // for internal sensors, select other zones
            public byte SrcZnIORef;
            public byte SrcZnIOPortRef;

            //Differential
            public ZnDiffSrcTypeDef DiffSrcType;
            public int DiffSrcRef; //src_module_idx
            public int DiffSrcPortRef;
            public int DiffHysHi;//+delta
            public int DiffHysLo;//-delta
            public DiffAlgorithmDef DiffAlgorithm;

            //DHW Boost 
            public int DHWBoostTSelIdx; 

            // Setback
            public ZnOptDef Opt;
            public sbyte OptOffset;
            /// <summary>
            /// Learnt pre-heat cap for AUTO, stepped between 1 and 6 by HeatingONReqWtOpt; Default
            /// sets it to 4.
            /// </summary>
            public int OptIdxAuto;
            /// <summary>
            /// Set by the AUTO pre-heat path and consumed once by HeatingONReqWtOpt.
            /// </summary>
            public bool OptIdxAutoChk;

            // State Variables

            public bool OnLine;
            public bool IsModified;

            public bool LkOut;

            public bool IsDeActivate;    // Activate / DeActivate a Zone
            public ZnLvSlDef LvSl;      // Living or Sleeping
            public bool Req;     // Current State = Sp is Higher
            public int Req_TCntr;   // Sample T counter

            public bool ReqOverride;      // Overide local Request
            /// <summary>
            /// Scheduled request; SetStateOverride inverts it into Req while the override is on.
            /// </summary>
            public bool ReqSched;
            public bool Boost;
            public int BoostStart;
            public int BoostStop;

            public ZnNrmlModeDef NrmlMode;//Normal Heating and Cooling Operation
            /// <summary>
            /// Countdown for the Boost and On_for modes, reduced by one per Flags call. Reaching 0
            /// restores the master mode.
            /// </summary>
            public int AdvanceTimerSecs;
            public int device;
            public bool zHt;//Heating
            public int ZnHtSecCnts; //Number of seconds heating has been on
            public int ZnHtMinsVRF;
            public bool zHtOld;
            public bool zCl;//cooling
            public bool zClF1;//Fan1
            public bool zClF2;//Fan2
            public bool zClF3;//Fan3
            public bool zHC;//heat or cool call
            public bool zSPCh1;//Channel1 below SP
            public bool zSPCh2;//Channel2 below SP
            public bool zSch;//Schedule Pull-in
            public bool zRH_Enable; // Enable for each Zone    
            public bool zUpdated;
            
            // Differential
            public bool zDiff;//Differential
            public bool zDiffPrevSt;
 
            public bool zHtFP;//frost protection heating

            public bool zHtZigbee;
            public bool zCardIn;
            public bool zWindowOpen;

            // Summary of Heat/Cool Detection
            public ZnHCStateDef HCState;

            //Comms Status
            public bool IsValidComms;       //Valid Comms status to zone.
            public DeviceStatus deviceStatus;

            public byte RelativeHumidity;

            public bool zHyst;//DHW
            /// <summary>
            /// zHt from the previous Flags call, used by the DHW hysteresis in HeatingONReq.
            /// </summary>
            public bool zHystPrevHtSt;

            public int Zn_Diff_Source_T;
            public int LegionellaTimer;//Sec
            public bool LegionellaActive;
            
            //Sensor Errors
            public bool zCh1Err;         // Sensor ch1 Error
            public bool zCh2Err;         // Sensor ch2 Error

            public bool IsNightCoolingEnable;
            public bool IsNightCoolingOverride;
            /// <summary>
            /// Recomputed by Exec each cycle from the night-cooling start and duration.
            /// </summary>
            public bool IsNightCoolingLimiterActive;
            public bool IsCoolingScheduleEnable;
            public int NightCoolingStartHr;
            public int NightCoolingStartMin;
            public int NightCoolingDurationHr;
            public int NightCoolingDurationMin;
            public int NightCoolingLimit;

            /// <summary>
            /// SpareBool, SpareInt and SpareByte fill the spare entries in DataIO's layout. The
            /// same field is used for several entries, so after a read it holds the last of them.
            /// </summary>
            public bool SpareBool;
            public int SpareInt;
            public byte SpareByte;
            public bool ScheduleRefreshRequest;
            public bool ScheduleTransitionRequest;
            public bool IsInitXmit;
            public bool IsStabalizedComms;
            public bool IsEnableCrtlMotion;
            public bool IsEnableCrtlSmoke;
            public bool IsEnableCrtlCO;
            public cc764_SensorTypeDef cc764_SensorType;
            public int ZigbeeIndexDevice;
        }

        public static int SDhwHt_MAX = 80;
        public static int SDhwHt_DEFAULT = 45;
        public static int SDhwHt_MIN = 0;

        public static int MaxChannels = 2;   // Number of temperatures on each Zone.
        /// <summary>
        /// Exclusive upper bound for mode numbers in ValidMode.
        /// </summary>
        public static int MaxMode = 10;
        #endregion

        /// <summary>
        /// Static initializers run in textual order, so this runs while MaxZones, declared below,
        /// still holds 0. Default replaces T with one sized from MaxZones the first time it
        /// allocates ZonePf.
        /// </summary>
        public static T.TDef T = new T.TDef(Zone.MaxZones, Zone.MaxChannels);


        public static bool TempSourceEnable = false;
        public static bool DHWDifferential = false;

        /// <summary>
        /// Sizes ZonePf, the archive and T when Default first runs; changing it afterwards does not
        /// resize them.
        /// </summary>
        public static int MaxZones = 32;      // Number of Zones in the System.
        public static int MaxZoneCh = 2;      // Number of Channels per Zone
        public static int MaxZonesCC772 = 8;

        public static byte MaxSpSp  = 40;
        public static byte MaxSpSB  = 8;
        public static byte MinSpSB  = 3;  
        public static byte MinSpOFF = 0;
        public static byte MaxSpOFF = 16;
        public static byte MinSpDB = 0;//Hyst band for cooling
        public static byte MaxSpDB = 20;
        public static byte MinSpBH = 0;
        public static byte MaxSpBH = 4;
        public static byte MaxSpF = 10;

        //Max Screed Values
        public static byte MaxSpScreedMax = 99;
        public static byte MaxSpScreedMin = 99;

        public static sbyte MaxSpDHWMax = 60;
        public static sbyte MaxSpDHWMin = 40;
        public static byte MaxZnDifferentialHyst = 99;
        
        public static sbyte SpDefaultDHW = 65;
        public static sbyte SpDefault = 21;

        /// <summary>
        /// Armed by Exec during minute 00:00 and consumed by the first later call, which restores
        /// Off_for_Today zones.
        /// </summary>
        static bool CheckZoneStateReq = false;
    }

}
