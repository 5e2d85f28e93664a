/*
 * Drives relay outputs for every IO module from configurable control slots, then shapes them with
 * on/off delay, periodic cycle and flush timers. Default allocates and fills the static cfg
 * configuration and the RelayState runtime arrays, which are indexed by module, relay and, for
 * cfg, control slot. Default must run before Exec touches these arrays, and the constructor calls
 * it after registering the module callbacks. Exec is called with the current time. For each relay
 * it asks ExecuteRelayCtrl to evaluate each permitted slot, combines the results into OutputState,
 * and then derives the pass-through OutputPTState that Relay-type slots of other relays read back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Core
{
    public partial class Relay
    {

        /// <summary>
        /// Registration record built by the constructor; Exec returns its status.
        /// </summary>
        public static Module module;


        /// <summary>
        /// When set, Exec still runs the on/off delay counters but leaves OutputState,
        /// OutputPTState and the cycle and flush timers untouched.
        /// </summary>
        public static bool DiagRelayControlExcludingTimers = false;
        /// <summary>
        /// Checked only when the previous flag is clear: OutputState is then copied from
        /// DiagReqOutputState instead of the control slots, and the delay, cycle and flush timers
        /// still act on it.
        /// </summary>
        public static bool DiagRelayControlIncludingTimers = false;

        public static bool FileSaveOverride = false;

        /// <summary>
        /// Slots 0 to 12 are activation slots in Exec: any of them returning true turns the relay
        /// on.
        /// </summary>
        public static int MAX_IO_OUTPUT_CTRL_ACT = 13;                // Last 3 outputs are Cl, Ht, En. 
        /// <summary>
        /// Evaluates to 1, so only slot 13 is an enable slot; slots from 14 up act as inhibit slots
        /// that switch the output off when true.
        /// </summary>
        public static int MAX_IO_OUTPUT_CTRL_ENA = 3 - 2;             // Last 2 outputs are always Ht and Cl. 

        /// <summary>
        /// Relays per module and also control slots per relay; the 16-slot loop in Exec fills at
        /// most 16 bits of the Int16 OutputCtrlMask.
        /// </summary>
        public const int MaxRelay = 16;
        public const int MaxRelayBank8 = 8;

        public const int MaxRelaycc771 = 16;
        public const int MaxRelaycc771Pwrd = 12;
        public const int MaxRelaycc771SL = 4;

        public const int MaxRelaycc773 = 10;
        /// <summary>
        /// Relay indexes 9 and 8 (the next line) are also used in Exec, which evaluates slot 0 of
        /// those relays even without a licence.
        /// </summary>
        public const int MaxRelaycc773Pwrd = 9;
        public const int MaxRelaycc773PlateSensors = 8;
        public const int MaxRelaycc773SL = 1;


        public const int MaxRelay15 = 14;
        public const int MaxRelay16 = 15;



        public const int MaxRelay_cc772 = 5;
        public const int MaxRelay_cc773 = 10;

        public const int MaxRelayCtrl = 16;
        /// <summary>
        /// These three values match the slot boundaries Exec takes from MAX_IO_OUTPUT_CTRL_ACT and
        /// MAX_IO_OUTPUT_CTRL_ENA: 13 activation slots, enable at 13, inhibit from 14.
        /// </summary>
        public const int MaxRelayCtrlAct = 13;
        public const int RelayCtrlENIdx = 13;
        public const int RelayCtrlOVIdx = 14;

        public static int MaxTimerOnOff = 60;
        public static int MaxCycleInterval = 999;
        public static int MaxCycleDuration = 240;
        public static int MaxFlushDuration = 99;

        /// <summary>
        /// Entry counts of the zone and system enums, set in Default from Utils.Enumeration.Length;
        /// ExecuteRelayCtrl rejects RelayFlag values at or above them.
        /// </summary>
        public static int RelayTypeZoneMax;
        public static int RelayTypeSystemMax;

        /// <summary>
        /// Configuration; most of its arrays are indexed [module, relay, slot].
        /// </summary>
        public static CfgDef cfg;
        public static _2dnFixDef[,] _2dnFix;

    
        /// <summary>
        /// Second dimension of _2dnFix.
        /// </summary>
        public const byte MaxRelayDevices = 19;

        public static int Max_2dnFixNetWorkDevice = 15; // Sensors

        /// <summary>
        /// Default names the entries of each module Sensor 1 to Sensor 15.
        /// </summary>
        public static _2dnFixNetWorkDeviceDef[,] _2dnFixNetWorkDevice;
        public static _2dnFixProbes[,] _2dnFixProbe;

        public static InterfaceDef[] Interface;

        /// <summary>
        /// Runtime state per [module, relay]; Default reallocates it, so calling Default also
        /// clears every running timer.
        /// </summary>
        public static ModuleRelayStateDef[,] RelayState;

        /// <summary>
        /// Kind of source a control slot reads; ExecuteRelayCtrl handles Zone, System, Relay, Input
        /// and AuxSr, while Undef, Alarms and LED slots always evaluate false.
        /// </summary>
        public enum RelayTypeDef : byte 
        { 
            Undef=0, 
            Zone, 
            System, 
            Relay, 
            Input, 
            AuxSr,
            Alarms,  // Up to User.
            Unused = Undef,
            None = Undef,
            /// <summary>
            /// Aliases share values, so IO is Relay (3) and Heat is Input (4); a switch on the type
            /// cannot tell them apart.
            /// </summary>
            IO = Relay,
            Heat = Input,
            LED = 7,
        };

        /// <summary>
        /// For Zone slots, RelayFlag holds one of these values and selects which zone flag is
        /// tested; out-of-range flags are reset to Ht (0).
        /// </summary>
        public enum RelayTypeZoneDef : byte 
        { 
            Ht = 0, 
            Cl, 
            F1, 
            F2, 
            F3,
            HC,
            Sch,
            RH,
            Ch1,
            Ch2,
            Diff,
            Htg = Ht,
            Clg = Cl,
            Htg2 = HC,
            SecPmp = Sch,
            Chrg1 = Ch1,
        };

        /// <summary>
        /// For System slots, RelayFlag selects one of these system conditions; flags at or above
        /// RelayTypeSystemMax evaluate false.
        /// </summary>
        public enum RelayTypeSystemDef : byte
        {
            UfhHt = 0,  // Is System Pump Device. 
            RadHt,
            DhwHt,  // Is System Pump Device. 
            Boiler,
            P_MF,// Is System Pump Device.
            SysHt,  // Is System Pump Device. 
            SysCl,  // Is System Pump Device. 
            SysRH,  // Is System Pump Device. 
            SysEHt, // Is System Pump Device. 
            ClOvH,  // Is System Pump Device. 
            MtDet,  // Motion Detected. 
            BoilerHt = Boiler,
            MF = P_MF,
            SysClSrc = SysRH,
            SysElecHt = SysEHt,
            Overheat = ClOvH,
        }

        // the system flags the device import gives a relay
        public enum RelayFlagDef : byte { Master = RelayTypeSystemDef.P_MF, Boiler = RelayTypeSystemDef.Boiler }

        public enum RelayStateDef
        {
            OFF,
            ON
        }

        /// <summary>
        /// Relay configuration shared by Default, Exec and ExecuteRelayCtrl; ExecuteRelayCtrl both
        /// reads it and writes RelayFlag and RelayCtrlState.
        /// </summary>
        public struct CfgDef
        {
            public Device.Id_IO[] IOModuleType;
            public string[] IOLabel;
            public bool[] Virtual;
            /// <summary>
            /// Slot source type per [module, relay, slot].
            /// </summary>
            public RelayTypeDef[,,] RelayType;
            public string[,] RelayLabel;
            public TimerDef[,] Tmr;
            public int[] CycleTmr;
            /// <summary>
            /// ExecuteRelayCtrl stores the latest result of each slot it evaluates; slots that Exec
            /// skips keep their old value.
            /// </summary>
            public bool[,,] RelayCtrlState;     // Internal not persistent.
            /// <summary>
            /// Subtype selector: a RelayTypeZoneDef or a RelayTypeSystemDef value, depending on
            /// RelayType.
            /// </summary>
            public byte[,,] RelayFlag;
            /// <summary>
            /// For Relay and Input slots the target module, for AuxSr slots the external sensor
            /// device, which must be below 8.
            /// </summary>
            public byte[,,] RelayIdx;
            /// <summary>
            /// Zone index for Zone slots; target relay, input number or comparison type for Relay,
            /// Input and AuxSr slots.
            /// </summary>
            public byte[,,] RelayIdxP;
            public bool EnableBasicInstallExtList;
            public bool EnableAdvInstallIncBasicInstall;
        }

        public struct InterfaceDef
        {
            public string Comment;
            public int Relay;
            public int Image;
        }

        /// <summary>
        /// Per-relay timer settings; minute values are multiplied by 60 when loaded into the
        /// countdowns, which then drop by one per Exec call.
        /// </summary>
        public struct TimerDef
        {
            public int TmrOn;
            public int TmrOff;

            public bool Cycle;
            /// <summary>
            /// Multiplied by 60 into the run countdown; Default sets 2, which gives 120 ticks.
            /// </summary>
            public int CycleDuration;       // Together this is a 24hr value. 
            /// <summary>
            /// Counted down on Exec calls made at second 0 of minute 0, so it is a number of hours;
            /// Default sets 336.
            /// </summary>
            public int CycleInterval;

            public bool FlushEnable;        // Runs for installed hrs. 
            /// <summary>
            /// Compared with dt.Hour, and FlushStartMin with dt.Minute, at second 0 to start a
            /// flush.
            /// </summary>
            public int FlushStartHr;        // Either


            public int FlushStartMin;       // Or.

            /// <summary>
            /// Multiplied by 60 into TmrFlushTmrDuration.
            /// </summary>
            public int FlushDuration;       // Duration. 
        }

        /// <summary>
        /// Runtime state per relay, updated by Exec on every call.
        /// </summary>
        public struct ModuleRelayStateDef
        {
            /// <summary>
            /// Combined demand of the control slots before any timer shaping.
            /// </summary>
            public bool OutputState;
            public bool DiagReqOutputState;
            /// <summary>
            /// Follows OutputState after the on/off delays and is forced on during cycle and flush
            /// runs; Relay-type slots of any relay read this value.
            /// </summary>
            public bool OutputPTState;
            /// <summary>
            /// One bit per evaluated slot that contributed; bits are numbered in evaluation order,
            /// not by slot index.
            /// </summary>
            public Int16 OutputCtrlMask;

            /// <summary>
            /// Countdowns in Exec ticks for the on delay and, below, the off delay.
            /// </summary>
            public int TmrOn;
            public int TmrOff;

            /// <summary>
            /// Hour marks left until the next cycle run; TmrCycleDuration holds the ticks left in a
            /// running one.
            /// </summary>
            public int TmrCycle;
            public int TmrCycleDuration;

            public int TmrFlush;
            public int TmrFlushTmrStart;
            public int TmrFlushTmrDuration;

        }

        public struct _2dnFixDef
        {
            public int RlyIdx;
            public int DeviceIdx;
        }

        public struct _2dnFixNetWorkDeviceDef
        {
            public int DevTypeIdx;
            public string comment;
        }

        public struct _2dnFixProbes
        {
            public string comment;
            public bool ProbeOn;
        }

        /// <summary>
        /// Registers Default, DataIO and Exec with a new Module and then fills defaults, so each
        /// new instance rebinds the static module and arrays.
        /// </summary>
        public Relay()
        {
            module = new(Module.Id.Relay, Default, DataIO, Exec, false, true, false, "");
            Default();
        }

        /// <summary>
        /// Reallocates every cfg and runtime array and discards earlier contents. Afterwards no
        /// slot is configured (all are Undef) and Exec keeps every relay off. Returns true.
        /// </summary>
        public static bool Default()
        {

            cfg.IOModuleType = new Device.Id_IO[IO.MaxModule];
            cfg.Virtual = new bool[IO.MaxModule];
            cfg.IOLabel = new string[IO.MaxModule];
            cfg.RelayLabel = new string[IO.MaxModule, MaxRelay];
            cfg.RelayType = new RelayTypeDef[IO.MaxModule, MaxRelay, MaxRelay];
            cfg.RelayFlag = new byte[IO.MaxModule, MaxRelay, MaxRelay];
            cfg.Tmr = new TimerDef[IO.MaxModule, MaxRelay];

            RelayTypeZoneMax = Utils.Enumeration.Length<RelayTypeZoneDef>();
            RelayTypeSystemMax = Utils.Enumeration.Length<RelayTypeSystemDef>();

            cfg.RelayIdx = new byte[IO.MaxModule, MaxRelay, MaxRelay];   // Index, E.g. Zone Idx.
            cfg.RelayIdxP = new byte[IO.MaxModule, MaxRelay, MaxRelay];   // Index Period, E.g. Zone Time Period.

            cfg.RelayCtrlState = new bool[IO.MaxModule, MaxRelay, MaxRelay];

            RelayState= new ModuleRelayStateDef[IO.MaxModule, MaxRelay];

            _2dnFixProbe = new _2dnFixProbes[IO.MaxModule, 5];

            _2dnFix = new _2dnFixDef[IO.MaxModule , MaxRelayDevices];

            _2dnFixNetWorkDevice = new _2dnFixNetWorkDeviceDef[IO.MaxModule, Max_2dnFixNetWorkDevice];

            Interface = new InterfaceDef[IO.MaxModule];

            for(int m = 0; m < IO.MaxModule; m++)
            {
                // Every module starts as this IO module type.
                cfg.IOModuleType[m] = Device.Id_IO.IO_CC773_R10_I8_D2;
                cfg.IOLabel[m] = "";
                
                for (int x = 0; x < MaxRelay; x++)           // Init each Module.
                {
                    // Labels are 1-based, so relay 0 is Rly #1, matching ListRelay.
                    cfg.RelayLabel[m, x] = "Rly #" + (x + 1);

                    // Default cycle settings; they only act once Cycle is set for the relay.
                    cfg.Tmr[m, x].CycleInterval = 336;
                    cfg.Tmr[m, x].CycleDuration = 2;
                                      
                    for (int c=0; c < MaxRelay; c++)
                    {
                        cfg.RelayType[m, x, c] = RelayTypeDef.Undef;   // Zone, Type etc. 
                        cfg.RelayFlag[m,x,c] = 0;                   // Idx.
                        cfg.RelayIdx[m, x,c] = 0;                   // Idx.
                        cfg.RelayIdxP[m, x, c] = 0;                 // Idx.
                    }
                }

                for ( int i=0; i < Max_2dnFixNetWorkDevice; i++ )
                {
                    _2dnFixNetWorkDevice[m, i].comment = "Sensor " + (i + 1).ToString();
                }

                for (int i = 0; i < 5; i++)
                {
                    _2dnFixProbe[m, i].comment = "";
                    _2dnFixProbe[m, i].ProbeOn = false;
                }

                Interface[m].Comment = "";
            }

            cfg.EnableAdvInstallIncBasicInstall = true;

            return (true);
        }

        /// <summary>
        /// Advances every relay by one tick at time dt. Each call counts as one tick for all
        /// countdowns, while cycle intervals step on calls at hh:00:00 and flushes start on calls
        /// at the configured hh:mm:00. Relays are scanned module by module, relay by relay. A
        /// Relay-type slot therefore sees this call's OutputPTState for targets scanned earlier and
        /// the previous call's value for targets scanned later.
        /// </summary>
        public static Module.StatusDef Exec(DateTime dt)
        {
            bool PrevOutputState;

            for (int m = 0; m < IO.MaxModule; m++)
            {
                for (int r = 0; r < MaxRelay; r++)
                {
                    // Kept to detect a rising or falling edge after the slots are re-evaluated.
                    PrevOutputState = RelayState[m,r].OutputState;

                    // Execute Timers. 
                    // On Time Executes a period when the Relay first turns on, E.g. Radiator Fan Isolation Valve On Time, or a delay. 

                    if ( RelayState[m, r].OutputState )
                    {
                        // Runs on the state left by the previous call; while the output is off the
                        // on delay is held at 0, so it is 0 whenever a rising edge is seen.
                        if (RelayState[m, r].TmrOn > 0)
                            RelayState[m, r].TmrOn--;
                    }
                    else { RelayState[m, r].TmrOn = 0; }

                    // Off Time Executes a period when the Relay first turns off, E.g. Radiator Fan Isolation Valve Off Time.

                    if (!RelayState[m, r].OutputState)
                    {
                        if (RelayState[m, r].TmrOff > 0)
                            RelayState[m, r].TmrOff--;
                    }
                    else { RelayState[m, r].TmrOff = 0; }


                    if (!DiagRelayControlExcludingTimers)
                    {
                        if (DiagRelayControlIncludingTimers)
                        {
                            RelayState[m, r].OutputState = RelayState[m, r].DiagReqOutputState;
                        }
                        else
                        {
                            // Starts off on each tick and only slots returning true switch it back
                            // on, so demand is not latched between calls.
                            RelayState[m, r].OutputState = false;

                            // Mask is the controller event types that can turn the relay on.
                            // You can have up to 13 different types set, one for each condition. 

                            Int16 Bit_Idx = 1;

                            // Rebuilt on every tick.
                            RelayState[m, r].OutputCtrlMask = 0;

                            // Execute Control Outputs.  HtLow ZoneCl Enable.
                            for (int c = 0; c < MaxRelay; c++)
                            {
                                // Without the RelayAdv licence only slot 0 is considered: it is
                                // allowed when RelayC1Ext is licensed, for relays 8 and 9, or, on
                                // the next line, when slot 0 is a Zone slot. Example: unlicensed,
                                // relay 3 with a System slot 0 is never evaluated and stays off.
                                bool _if = RelayAdv.module.IsProductLicienced || (RelayC1Ext.module.IsProductLicienced && c == 0) || ((c == 0) && ((r == MaxRelaycc773PlateSensors) || (r == MaxRelaycc773Pwrd)));

                                bool case1 = _if || ((c == 0) && (cfg.RelayType[m, r, c] == RelayTypeDef.Zone));

                                if (case1)
                                {
                                    // Activation slots combine as OR: any true slot turns the
                                    // relay on.
                                    if (c < MAX_IO_OUTPUT_CTRL_ACT)
                                    {
                                        /// Output is turned on is the selected event is true. 

                                        if (ExecuteRelayCtrl(m, r, c))
                                        {
                                            RelayState[m, r].OutputState = true; 
                                            RelayState[m, r].OutputCtrlMask = (Int16)(RelayState[m, r].OutputCtrlMask | Bit_Idx);
                                        }
                                    }
                                    else
                                    {
                                        // Unconfigured enable or inhibit slots are skipped, so
                                        // they neither block the output nor set a mask bit, yet
                                        // they still use up a bit position.
                                        if (cfg.RelayType[m, r, c] != RelayTypeDef.Undef)
                                        {
                                            // Slot 13: a configured enable slot that is false
                                            // forces the output off, overriding the activation
                                            // slots evaluated before it.
                                            if (c < (MAX_IO_OUTPUT_CTRL_ACT + MAX_IO_OUTPUT_CTRL_ENA))
                                            {
                                                // Turns output off. 
                                                if (!ExecuteRelayCtrl(m, r, c))
                                                {
                                                    RelayState[m, r].OutputState = false;
                                                }
                                                else
                                                {
                                                    RelayState[m, r].OutputCtrlMask = (Int16)(RelayState[m, r].OutputCtrlMask | Bit_Idx);
                                                }
                                            }
                                            else
                                            {
                                                /// Output is on until the selected event is true. 

                                                // Turns output off. 
                                                if (ExecuteRelayCtrl(m, r, c))
                                                {
                                                    // Slots 14 and 15 inhibit: a true result forces the
                                                    // output off even if an activation slot turned it
                                                    // on.
                                                    RelayState[m, r].OutputState = false;
                                                    RelayState[m, r].OutputCtrlMask = (Int16)(RelayState[m, r].OutputCtrlMask | Bit_Idx);
                                                }
                                            }
                                        }
                                    }

                                    // The bit advances only for evaluated slots. Example: with
                                    // RelayAdv licensed all 16 slots advance it, so slot 13 gets
                                    // bit value 8192.
                                    Bit_Idx <<= 1;
                                }
                            }
                        }

                        // This effects the Relay atleast one time. 
                        // Start The On Timer if Relay GOES High.

                        if ((PrevOutputState == false) && RelayState[m, r].OutputState && (RelayState[m, r].TmrOn == 0))
                        {
                            // Loads the on delay on a rising edge: a TmrOn of 2 gives 120 ticks,
                            // so OutputPTState goes true on the 120th call after the edge, or on
                            // the same call if TmrOn is 0.
                            RelayState[m, r].TmrOn = cfg.Tmr[m, r].TmrOn * 60;
                        }
                        else // Start The Off Timer if Relay GOES Low
                            if ((PrevOutputState != false) && !RelayState[m, r].OutputState && (RelayState[m, r].TmrOff == 0))
                        {
                            // Loads the off delay the same way on a falling edge.
                            RelayState[m, r].TmrOff = cfg.Tmr[m, r].TmrOff * 60;
                        }

                        // Timer On and Time Off Passthrough. 

                        if (RelayState[m, r].OutputState && (RelayState[m, r].TmrOn == 0))
                        {
                            // Once the output is on and the on delay has elapsed, the pass-through
                            // output follows and the cycle countdown is cleared.
                            RelayState[m, r].OutputPTState = true;
                            RelayState[m, r].TmrCycle = 0;
                        }

                        if (!RelayState[m, r].OutputState && (RelayState[m, r].TmrOff == 0))
                        {
                            // Goes off only after the off delay; the cycle and flush runs below
                            // may set it true again within the same call.
                            RelayState[m, r].OutputPTState = false;
                        }

                        // Cycle runs: after the output has stayed off for CycleInterval hour
                        // marks, OutputPTState is forced on for CycleDuration*60 ticks. With the
                        // defaults of 336 and 2, a relay left off for 336 hour marks runs for 120
                        // ticks, and then the interval reloads.
                        if (cfg.Tmr[m, r].Cycle)
                        {
                            if (!RelayState[m, r].OutputState)
                            {
                                if (RelayState[m, r].TmrCycle == 0)
                                {
                                    if (RelayState[m, r].TmrCycleDuration == 0)
                                    {
                                        // Reloads only when no run is in progress, so a run
                                        // finishes before the next interval starts.
                                        RelayState[m, r].TmrCycle = cfg.Tmr[m, r].CycleInterval;
                                    }
                                }
                                else
                                {
                                    // Steps only on calls made at second 0 of minute 0.
                                    if (dt.Second == 0 && dt.Minute == 0)
                                    { RelayState[m, r].TmrCycle--; }

                                    if (RelayState[m, r].TmrCycle == 0)
                                    {
                                        RelayState[m, r].TmrCycleDuration = cfg.Tmr[m, r].CycleDuration * 60;
                                    }
                                }

                                if (RelayState[m, r].TmrCycleDuration > 0)
                                {
                                    RelayState[m, r].TmrCycleDuration--;
                                    RelayState[m, r].OutputPTState = true;
                                }
                            }
                            else
                            {
                                // Any demand restarts the full interval and cancels a run in
                                // progress; this also replaces the TmrCycle of 0 set above.
                                RelayState[m, r].TmrCycle = cfg.Tmr[m, r].CycleInterval;
                                RelayState[m, r].TmrCycleDuration = 0;
                            }
                        }

                        // Now check the Flush Enable. 

                        if (cfg.Tmr[m, r].FlushEnable)
                        {
                            // At second 0 of FlushStartHr:FlushStartMin, FlushDuration*60 ticks
                            // are loaded, and during them OutputPTState is forced on whatever
                            // OutputState is.
                            if (dt.Second == 0)
                            {
                                if (dt.Hour == cfg.Tmr[m, r].FlushStartHr)
                                {
                                    if (dt.Minute == cfg.Tmr[m, r].FlushStartMin)
                                    {
                                        RelayState[m, r].TmrFlushTmrDuration = cfg.Tmr[m, r].FlushDuration * 60;
                                    }
                                }
                            }


                            if (RelayState[m, r].TmrFlushTmrDuration > 0)
                            {
                                RelayState[m, r].TmrFlushTmrDuration--;
                                RelayState[m, r].OutputPTState = true;
                            }
                        }
                    }
                }
            }

            // ClOvH slots set this override while cooling. It is cleared once per call after
            // cooling stops, so slots evaluated before a ClOvH slot in the scan see the previous
            // call's value.
            if(!Env.IsSysCooling)
            {
                Env.IsSysCoolingOverrideHeating = false;
            }

            return module.status;
        }


        /// <summary>
        /// Evaluates slot Ctrl of relay Rly on module Mod against the source chosen by its
        /// RelayType, records the result in cfg.RelayCtrlState and returns it. Any type without a
        /// matching case, or any out-of-range index, yields false.
        /// </summary>
        public static bool ExecuteRelayCtrl(int Mod, int Rly, int Ctrl)
        {
            
            bool Result = false;
            int Idx=0;

            switch( cfg.RelayType[Mod, Rly, Ctrl])
            {
                case RelayTypeDef.Undef: break;
                case RelayTypeDef.Zone:

                    // Go Zone. Get Index to Zone List and Trim if Index or Type is Out of Range. 
                                        
                    if (!(cfg.RelayFlag[Mod, Rly, Ctrl] < RelayTypeZoneMax))
                    {
                        // Repairs the stored config: an invalid zone flag becomes Ht (0) from then
                        // on.
                        cfg.RelayFlag[Mod, Rly, Ctrl] = 0;
                    }

                    // Find the zone Index and save it. 

                    Idx = cfg.RelayIdxP[Mod, Rly, Ctrl];

                    // The zone index comes from RelayIdxP; indexes at or above Zone.MaxZones give
                    // false.
                    if (Idx < Zone.MaxZones)
                    {

                        switch ((RelayTypeZoneDef)cfg.RelayFlag[Mod, Rly, Ctrl])
                        {
                            // Zone heating is ignored while the cooling override is latched.
                            case RelayTypeZoneDef.Ht:   if (Zone.ZonePf[Idx].zHt && !Env.IsSysCoolingOverrideHeating) { Result = true; } break; 
                            case RelayTypeZoneDef.Cl:   if (Zone.ZonePf[Idx].zCl) { Result = true; } break;
                            case RelayTypeZoneDef.F1:   if (Zone.ZonePf[Idx].zClF1) { Result = true; } break;
                            case RelayTypeZoneDef.F2:   if (Zone.ZonePf[Idx].zClF2) { Result = true; } break;
                            case RelayTypeZoneDef.F3:   if (Zone.ZonePf[Idx].zClF3) { Result = true; } break;
                            case RelayTypeZoneDef.HC:   if (Zone.ZonePf[Idx].zHC) { Result = true; } break;
                            case RelayTypeZoneDef.Sch:  if (Zone.ZonePf[Idx].zSch) { Result = true; } break;
                            // RH reads the humidity data rather than ZonePf.
                            case RelayTypeZoneDef.RH:   if (RhDewPt.Dat.rh[Idx].zRh) { Result = true; } break;
                            case RelayTypeZoneDef.Ch1:  if (Zone.ZonePf[Idx].zSPCh1) { Result = true; } break;
                            case RelayTypeZoneDef.Ch2:  if (Zone.ZonePf[Idx].zSPCh2) { Result = true; } break;
                            case RelayTypeZoneDef.Diff: if (Zone.ZonePf[Idx].zDiff) { Result = true; } break;
                        }
                    }

                    break;


                case RelayTypeDef.System:

                    // Unlike zone flags, out-of-range system flags are left unchanged and give
                    // false.
                    if ( cfg.RelayFlag[Mod, Rly, Ctrl] < RelayTypeSystemMax )
                    {
                        switch ((RelayTypeSystemDef)cfg.RelayFlag[Mod, Rly, Ctrl])
                        {
                            case RelayTypeSystemDef.UfhHt: if (Env.IsSysUfhHeating && !Env.IsSysCoolingOverrideHeating) { Result = true; } break;
                            case RelayTypeSystemDef.RadHt: if (Env.IsSysRADHeating && !Env.IsSysCoolingOverrideHeating) { Result = true; } break;
                            case RelayTypeSystemDef.DhwHt: if (Env.IsSysDHWHeating) { Result = true; } break;
                            case RelayTypeSystemDef.SysEHt: if (Env.IsSysEUFHHeating && !Env.IsSysCoolingOverrideHeating) { Result = true; } break;
                            // Boiler demand: hot water always counts, but space heating counts
                            // only without the cooling override.
                            case RelayTypeSystemDef.Boiler: if (Env.IsSysDHWHeating || (Env.IsSysHeating && !Env.IsSysCoolingOverrideHeating)) { Result = true; } break;
                            case RelayTypeSystemDef.P_MF: 
                                // True when any zone sourced from this module (SrcZnIORef equal to
                                // Mod) is a UFH zone calling for heat and heating is not
                                // overridden; the loop reuses Idx and scans Env.Dat.max_zones
                                // zones.
                                for(Idx=0; Idx<Env.Dat.max_zones; Idx++)
                                {
                                    if (Mod == Zone.ZonePf[Idx].SrcZnIORef)
                                    {
                                        if (Zone.ZonePf[Idx].Type == Zone.ZnTypeDef.UFH)
                                        {
                                            if (Zone.ZonePf[Idx].zHt && !Env.IsSysCoolingOverrideHeating)
                                            {
                                                Result = true;
                                            }
                                        }
                                    }
                                }

                                break;

                            case RelayTypeSystemDef.SysHt: if (Env.IsSysHeating && !Env.IsSysCoolingOverrideHeating) { Result = true; } break;
                            case RelayTypeSystemDef.SysCl: if (Env.IsSysCooling) { Result = true; } break;
                            case RelayTypeSystemDef.SysRH: if (Env.IsSysCooling) { Result = true; } break;
                            // Besides driving the relay, this latches the cooling override that
                            // blocks the heating cases above; Exec clears it once cooling stops.
                            case RelayTypeSystemDef.ClOvH: if (Env.IsSysCooling) { Result = true; Env.IsSysCoolingOverrideHeating = true; } break;
                            case RelayTypeSystemDef.MtDet: if (Motion.IsMotionDetected) { Result = true; } break;
                        }
                    }

                    break;

                case RelayTypeDef.Relay:

                    // Mirrors another relay: RelayIdx is its module and RelayIdxP its relay, and
                    // its OutputPTState, after its own delays and runs, becomes the result.
                    if (cfg.RelayIdx[Mod, Rly, Ctrl] < IO.MaxModule)
                    {
                        if (cfg.RelayIdxP[Mod, Rly, Ctrl] < MaxRelay)
                        {
                            if (RelayState[(int)cfg.RelayIdx[Mod, Rly, Ctrl], (int)cfg.RelayIdxP[Mod, Rly, Ctrl]].OutputPTState)
                            {
                                Result = true;
                            }
                        }
                    }

                    break;

                case RelayTypeDef.Input:

                    // Digital input: RelayIdx is the module and RelayIdxP the input, and both are
                    // range-checked before DigIn.InputActive is read.
                    if (cfg.RelayIdx[Mod, Rly, Ctrl] < IO.MaxModule)
                    {
                        if(cfg.RelayIdxP[Mod, Rly, Ctrl] < IO.MaxProbeInput)
                        {
                            if( DigIn.InputActive[ (int) cfg.RelayIdx[Mod, Rly, Ctrl], (int) cfg.RelayIdxP[Mod, Rly, Ctrl] ] )
                            {
                                Result = true;
                            }
                        }
                    }

                    break;

                case RelayTypeDef.AuxSr:

                    // Read as a byte, so Device is never negative; the check below limits it to
                    // devices 0 to 7.
                    byte Device = cfg.RelayIdx[Mod, Rly, Ctrl];
                    int Sensor = cfg.RelayIdxP[Mod, Rly, Ctrl];


                   if ( Device < 8 )
                    {
                       
                        // RelayIdxP picks the comparison: the channel 1 or 2 temperature, greater
                        // or less than setpoint 1 or 2 of that device. Any other value leaves the
                        // result false, and equal values give false in both directions.
                        switch( (ExSensor.ComparisonType) Sensor)
                        {
                            case ExSensor.ComparisonType.TgtC1S1: Result = (ExSensor.T.Ch.T[Device, 0] > ExSensor.cfg.sp[Device, 0, 0]) ? true : false; break;
                            case ExSensor.ComparisonType.TltC1S1: Result = (ExSensor.T.Ch.T[Device, 0] < ExSensor.cfg.sp[Device, 0, 0]) ? true : false; break;
                            case ExSensor.ComparisonType.TgtC1S2: Result = (ExSensor.T.Ch.T[Device, 0] > ExSensor.cfg.sp[Device, 0, 1]) ? true : false; break; 
                            case ExSensor.ComparisonType.TltC1S2: Result = (ExSensor.T.Ch.T[Device, 0] < ExSensor.cfg.sp[Device, 0, 1]) ? true : false; break;
                            case ExSensor.ComparisonType.TgtC2S1: Result = (ExSensor.T.Ch.T[Device, 1] > ExSensor.cfg.sp[Device, 1, 0]) ? true : false; break;
                            case ExSensor.ComparisonType.TltC2S1: Result = (ExSensor.T.Ch.T[Device, 1] < ExSensor.cfg.sp[Device, 1, 0]) ? true : false; break;
                            case ExSensor.ComparisonType.TgtC2S2: Result = (ExSensor.T.Ch.T[Device, 1] > ExSensor.cfg.sp[Device, 1, 1]) ? true : false; break;
                            case ExSensor.ComparisonType.TltC2S2: Result = (ExSensor.T.Ch.T[Device, 1] < ExSensor.cfg.sp[Device, 1, 1]) ? true : false; break;  
                        }
                   }
                    break;
            }

            // Written for every evaluated slot, false results included.
            cfg.RelayCtrlState[Mod, Rly, Ctrl] = Result;

            return Result;
        }

        /// <summary>
        /// Returns the fixed names Rly #1 to Rly #16, not the configured RelayLabel values.
        /// </summary>
        public static List<String> ListRelay()
        {
            List<String> Lb = new();

            for (int x = 0; x < MaxRelay; x++)
                Lb.Add("Rly #" + (x + 1));

            return Lb;
        }






    }


}
