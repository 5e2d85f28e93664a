/*
 * Holds the static configuration and run-time state for a grid of output ports (MaxModule modules
 * by MaxPvChPerModule channels, two load lines each) and turns a reference temperature into a
 * 0-255 DAC count for each port. The constructor registers Default, DataIO and Exec with a Module.
 * Default must run before DataIO or Exec because it allocates every cfg array they index. Each
 * Exec call moves a shared round-robin cursor to the next enabled port, picks its load line with
 * GetActiveLL, then reads and clamps its reference through GetRefInput and GetRefLmt. It
 * interpolates an output between limits that CalcDACvalues rebuilds, or, when flow control or the
 * heat-up schedule is on, steps the dac through AdjDAC toward a target flow temperature.
 * ApplyDACCutoffs and fixed range checks then bound the result that GetDAC reads back.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using Utils;

namespace Core
{
    /// <summary>
    /// Every member apart from the constructor is static, so constructing a second instance
    /// registers a new module and resets all of cfg through Default.
    /// </summary>
    public class PV
    {
        /// <summary>
        /// One record per port, kept in PV._2dnFix with the same [module, channel] shape as the cfg
        /// arrays; DataIO stores both fields right after the port's module id.
        /// </summary>
        public struct _2dnFixDef
        {
            public bool IsUsedPort;
            public string comment;
        }

        //  Module types - for ModuleType 
        public enum PVType
        {
            undef = 0,
            PV_Basic = 1,
            PV_Adv = 2,
            PV_WC = 3,
            PV_FCU = 4,
        }

        // Action to take in initialise mode.
        public enum InitAction
        {
            Heating = 0x00,
            Cooling = 0x01
        }

        /// <summary>
        /// DataIO stores this as one byte per module, and a freshly allocated array leaves every
        /// module at the zero value, PVModule24vOutput_Unused.
        /// </summary>
        public enum Module24vOutputDef
        {
            PVModule24vOutput_Unused = 0x00,
            PVModule24vOutput_Valve = 0x01,
            PVModule24vOutput_Fan = 0x02
        }

        // Loadline definitions.
        public enum LoadLineDef
        {
            /// <summary>
            /// Values of the last index of cfg.LL; GetActiveLL only ever returns 0 or 1, matching
            /// these two.
            /// </summary>
            Primary = 0x00,
            Secondary = 0x01
        }
        // Loadline definitions - byte.
        public enum LoadlineDef : byte
        {
            /// <summary>
            /// Exec takes Primary from this byte-typed copy when emulating or when the advanced
            /// product is not licensed.
            /// </summary>
            Primary = 0x00,
            Secondary = 0x01
        }

        // Refer to the following...
        // drawing: "Pipe PV - Reference iniate loadline ref to temperature sensor port.vsdx"
        // document: "Pipe PV - Reference iniate loadline ref to temperature sensor port : v1.docx"
        public enum IOPvRefDef : byte
        {
            /// <summary>
            /// Several names below are aliases that share a value, so a switch over this enum
            /// cannot list both a name and its alias. GetRefInput and GetRefLmt have branches only
            /// for Sensor, Zone, IO_P, HottestZone and Manual.
            /// </summary>
            Sensor = 0,
            Zone = 1,
            IO_P = 2,
            HottestZone = 3,
            Manual = 4,
            AUX_SENSOR = Sensor,
            Remote_ExSensor = Sensor,
            ZONE = Zone,
            Console_Zone = Zone,
            SrcZnTemp = Zone,
            IO_ANALOG = IO_P,
            Local_AI = IO_P,
            ZONE_HOTTEST = HottestZone,
            Remote_Node = 5,
            SrcZnHumidity = 6,
        }

        // Refer to the following...
        // drawing: "Pipe PV - Output initiate loadline.vsdx"
        // document: "Pipe PV - Output initiate loadline : v1.docx"
        public enum IOPvOutputDef : byte
        {
            /// <summary>
            /// GetOutputRef tests only for Sensor; every other value, IO_P included, reads the
            /// analogue input table.
            /// </summary>
            Sensor = 0,
            IO_P = 1,
            Remote_ExSensor = Sensor,
            Local_AI = IO_P,
        }

        // Range or spawn definitions.  Range is good for Min to Max but probably inheritly incorrect for High and Low limit in a non linear graph.
        public enum OutputBoundariesDef
        {
            Fixed = 0x00,
            Source = 0x01
        }

        public enum ErrDef : byte
        {
            /// <summary>
            /// Exec stores one of these per port in PortStatus.error. The trailing names share
            /// values with the Err names, so a comparison matches with either spelling.
            /// </summary>
            ErrNone = 0x00,
            ErrNoFlowTemp = 0x01,
            ErrCoolingNotEnabled = 0x02,
            ErrIdxReference = 0x03,
            ErrBoundaries = 0x04,
            ErrNoZoneCooling = 0x05,     // No zone cooling.
            ErrComms = 0x06,
            NONE = ErrNone,
            INPUT_BOUNDARY_SETUP_ERR = ErrBoundaries,
            MISSING_PARAMETER = ErrIdxReference,
            PV_COMM_ERR = ErrComms,
        }

        // Reference high and low limit selector defines.
        public enum RefTypeDef : byte
        {
            /// <summary>
            /// Selects how GetZoneHiSp and GetZoneLoSp adjust a zone set point. Val makes GetRefLmt
            /// skip the zone and use RefHi or RefLo directly, and SP or PeakTemp match no
            /// adjustment branch and return the bare set point.
            /// </summary>
            Val = 0,
            SP = 1,
            SP_DB = 2,
            SP_DB_F1 = 3,
            SP_DB_F2 = 4,
            SP_DB_F3 = 5,
            SP_SB = 6,
            SP_dtH = 7,
            SP_dtL = 8,
            ValueFDegC = Val,
            Fixed = Val,
            PeakTemp = 9,
        }

        public enum RefHLDef
        {
            /// <summary>
            /// Tells GetRefLmt which of the two limits to return.
            /// </summary>
            Hi = 0,
            Lo = 1,
        }

        // PV Graph type.
        public enum GraphTypeDef : byte
        {
            /// <summary>
            /// Exec, including its low-reference fallback, tests only for Forward, so Reverse and
            /// Linear both take the falling path from MaxLimit down to MinLimit.
            /// </summary>
            Forward = 0,      // Forward graph type - Reference above Hi > High FlowTemp.
            Reverse = 1,      // Reverse graph type - Reference above Hi > Low FlowTemp.
                              // Graph type: reverse = Output high to low (+ve to -ve) with the Set/Ref temp [inverse]; forward = Output low to high (-ve to +ve) with the set/ref temp.          
            Flow_Valve = Forward,
            PSI_DAC = Reverse,
            Linear = 2,
        }

        //  Toggle start and enable switch defines.
        public enum SwitchDef : byte
        {
            NoSwitch = 0,     // No switch.  
            Cooling = 1,      // Net Cooling
            Zone = 2,         // Zone.
            Relay = 3,        // Relay.
            Input = 4,        // Input.
            None = NoSwitch,
            NONE = NoSwitch,
            Undef = NoSwitch,
            Terminal = Zone,
            HiLimit = Relay,
            LoLimit = Input,
            Switch = 5,
        }

        public enum SwitchZoneDef : byte
        {
            Unused = 0,
            zHt = 1,    //  "Heating"
            zCl = 2,    //  "Cooling"
            zF1 = 3,    //  "Cooling F1"
            zF2 = 4,    //  "Cooling F2"
            zF3 = 5,    //  "Cooling F3"
            zHC = 6,    //  "Heating or Cooling"
            zDHW = 7,    //  "DHW Heating"
            zCh1 = 8,    //  "Extra1"
            zCh2 = 9,    //  "Extra2"
            zSch = 10,   //  "Schedule"
            zDiff = 11   //  "Differential Control"
        }

        //  Module definitions.
        public static int MaxModule = 5;
        /// <summary>
        /// These two are static fields, not constants. MaxPvCh below is computed once from them
        /// when the type initialises, so changing either at run time changes neither MaxPvCh nor
        /// the arrays Default has already allocated.
        /// </summary>
        public static int MaxPvChPerModule = 8;

        /// <summary>
        /// Number of ports in the round-robin. Exec uses it as the step budget when searching for
        /// an enabled port: 5 × 8 = 40 with the initial sizes.
        /// </summary>
        public static int MaxPvCh = PV.MaxModule * PV.MaxPvChPerModule;

        //  Fixed defines.
        public const int MaxPVLL = 2;

        public const byte DAC_MGR_AO_FULL = 255;
        /// <summary>
        /// AdjDAC writes this same count, as a literal, when it cannot read an output temperature.
        /// </summary>
        public const byte DAC_MGR_AO_50PC = 125;

        public const int RefMax = 99;

        public const int PVMinIntervalbase = 600;

        //  Fixed parameter limits.
        public const int MaxFlow = 120;
        /// <summary>
        /// Top of the 8-bit DAC range. VinToDAC maps an input of 100 or more to this value, AdjDAC
        /// never steps above it, and Exec's final checks cap every port's dac at it.
        /// </summary>
        public const int MaxDAC = 255;
        public const int MaxDACCal = 50;
        public const int MinDACCal = -50;
        /// <summary>
        /// Used mostly as a scale factor of ten: flow temperatures, DAC settings and night cooling
        /// limits are multiplied by it, and Exec divides the initialise result by it again.
        /// GetRefLmt also uses it as the high limit for a Manual reference.
        /// </summary>
        public const int MaxOutput = 10;

        public const int MaxInitialHeatupInitialDays = 11;
        public const int MaxInitialHeatupFinalDays = 11;
        public const int MaxInitialHeatupTotalDays = 22;
        public const int MaxInitialHeatupInitialT = 61;
        public const int MaxInitialHeatupFinalT = 61;

        //  Uncofigurable result array.
        public static int _PVModuleIdx = 0;
        /// <summary>
        /// Together with _PVModuleIdx this is the round-robin cursor of the last port Exec
        /// calculated. Exec moves it on before use, so from the start values (0,0) the first port
        /// tried is channel 1 of module 0, and port (0,0) is tried last in the first cycle.
        /// </summary>
        public static int _PVChannelIdx = 0;
        /// <summary>
        /// Port indices that Exec uses instead of the cursor while Emulate is set; only
        /// SetEmulationIdx writes them.
        /// </summary>
        private static int PVModuleIdxEmulate = 0;
        private static int PVChannelIdxEmulate = 0;

        public static int PVModuleIdxHt = 0;
        public static int PVChannelIdxHt = 0;

        /// <summary>
        /// Created by the constructor. Exec returns its status, and initHtCtrl sets its
        /// IsfileWriteReq when a heat-up schedule ends.
        /// </summary>
        public static Module module;

        //
        //  PortStatus - Populated at module run time.
        //
        public struct PortStatusDef
        {
            public int Ref;
            public int RefCnts;

            /// <summary>
            /// Reference temperature for the port after the zone fan-speed substitution and the
            /// clamp to the reference limits.
            /// </summary>
            public int RefInput;
            public int ReqOutput;              //  LL
            /// <summary>
            /// Kept between passes: AdjDAC steps it from its previous value, and Exec bounds it to
            /// 0..255 before GetDAC casts it to a byte.
            /// </summary>
            public int dac;                     //  LL
            /// <summary>
            /// Written only on the normal path of Exec, so while emulating it keeps the load line
            /// chosen on the last normal pass.
            /// </summary>
            public int PvIdxLL;                //  Load line active.

            public PV.ErrDef error;

            /// <summary>
            /// Counts Exec calls since this port was last calculated. Each call raises it on every
            /// enabled port, and Exec zeroes it for the port it picks. With all 40 ports enabled it
            /// reaches 40 just before its turn.
            /// </summary>
            public int Tmr;
            public bool enable;

        }

        /// <summary>
        /// Heat-up schedule read by initHtCtrl. The target holds InitialT for the first
        /// InitialDays, holds FinalT for the last FinalDays, and ramps between the two, all counted
        /// from the start date in Day, Month and Year up to TotalDays.
        /// </summary>
        public struct PortInitHtDef
        {
            public bool Enable;
            public int InitialDays;     //  0-99 days
            public int InitialT;        //  0-40C
            public int FinalDays;       //  0-99 days
            public int FinalT;          //  0-40C
            public int TotalDays;       //  0-99 days

            /// <summary>
            /// Recomputed by initHtCtrl on every call and true only while today falls inside the
            /// schedule; DataIO does not store it.
            /// </summary>
            public bool Running;

            //  Start Date.
            public int Day;
            public int Month;
            public int Year;
        }

        /// <summary>
        /// Separate from cfg.PortInitHt, which is the per-port array that Exec and initHtCtrl read.
        /// </summary>
        public static PortInitHtDef PortInitHt;

        //
        //  Configuration.
        //
        // Load line config.  Or IO line.
        public struct PortLLDef
        {
            /// <summary>
            /// Selects the branch taken by GetRefInput, GetRefLmt, the fan-speed substitution in
            /// Exec and ApplyDACCutoffs.
            /// </summary>
            public PV.IOPvRefDef Ref;                       // Reference temperature - hottest always zone.
            /// <summary>
            /// Means a zone, external sensor or analogue module index, depending on Ref.
            /// GetRefInput checks it against the matching table size and returns ErrIdxReference
            /// when it is out of range.
            /// </summary>
            public int RefIdx;                      // Reference index - using refT.
            public int RefIdxPort;                  // IO address of reference T

            /// <summary>
            /// Read only when Ref is Zone or HottestZone; for Sensor and IO_P, GetRefLmt uses RefHi
            /// and RefLo directly whatever these types say.
            /// </summary>
            public PV.RefTypeDef RefHiType;        // Reference high source (boundaries).
            public sbyte RefHi;                       // Reference high.
            public PV.RefTypeDef RefLoType;        // Reference low source (boundaries).
            public sbyte RefLo;                       // Reference low.

            public Boolean RefFanCrowbar;           // If in zone cooling then set fan speed to 3.

            /// <summary>
            /// When set, Exec switches the port to initialise mode. The interpolation limits then
            /// come from FlowLo and FlowHi, and the dac is stepped by AdjDAC against the measured
            /// output temperature.
            /// </summary>
            public bool FlowEnable;                 // Reverse high and low temperature.
            /// <summary>
            /// Controls only whether CalcDACvalues adds DACHiDP and DACLoDP to the DAC range.
            /// </summary>
            public bool OutputDP;                   // Enable Output Deadband - used to give part temp shutdown.
            public int OutputDPVal;                 // Enable Output Deadband - Value - used to give part temp shutdown.
            public PV.IOPvOutputDef OutputRef;                // Output T.
            public int OutputRefIdx;                // Output T index (SensT).
            public int OutputRefIOPort;             // Output T IO Port index (Analogue input).

            /// <summary>
            /// Exec multiplies these by MaxOutput to get maxflow and minflow for initialise mode.
            /// </summary>
            public sbyte FlowHi;                              // High flow temperature.
            public sbyte FlowLo;                              // Low flow temperature.

            /// <summary>
            /// CalcDACvalues multiplies these by MaxOutput and passes the result through VinToDAC,
            /// so a value of 10 gives 100 and the full 255 count.
            /// </summary>
            public sbyte DACHi;                               // High DAC (0.1 V [0-100%/0-10V]).
            public sbyte DACLo;                               // Low DAC (0.1 V [0-100%/0-10V]).

            public sbyte DACHiDP;                             // High DAC deadpoint (1mV).
            public sbyte DACLoDP;                             // Low DAC deadpoint (1mV).

            /// <summary>
            /// Converted the same way into DACDACHi_Cutoff and DACDACLo_Cutoff; their deadpoints
            /// are always added, unlike DACHiDP and DACLoDP.
            /// </summary>
            public sbyte DACHi_Cutoff;                        // DAC high cutoff (10% constant).
            public sbyte DACLo_Cutoff;                        // DAC low cutoff (0% constant).

            public sbyte DACHi_CutoffDP;                      // DAC high cutoff deadpoint (1mV).
            public sbyte DACLo_CutoffDP;                      // DAC high cutoff enadpoint (1mV).

            /// <summary>
            /// Exec adds these to DACMax and DACMin to get maxDAC and minDAC, and ApplyDACCutoffs
            /// adds them to the cutoff counts.
            /// </summary>
            public int DACMaxCalOffset;                    // Max DAC cal offset.
            public int DACMinCalOffset;                    // Min DAC cal offset.
            /// <summary>
            /// DACMax, DACMin and the two cutoff counts are recalculated by CalcDACvalues on every
            /// pass and are not stored by DataIO, so the DACMax set by Default is replaced on first
            /// use.
            /// </summary>
            public int DACMax;                             // Maximum DAC output limit.
            public int DACMin;                             // Minimum DAC output limit.
            public int DACDACHi_Cutoff;                    // DAC cutoff high in cnts.
            public int DACDACLo_Cutoff;                    // DAC cutoff low in cnts.
            public int DACDACLo_NtV;                       // DAC Heating No Transfer Value
            public int DACDACLo_NtVDP;                     // DAC Heating No Transfer Value Deadpoint

            /// <summary>
            /// ApplyDACCutoffs applies each enabled cutoff after all the zone overrides.
            /// </summary>
            public bool DACHi_Cutoff_Enable;                  // DAC high cutoff enable.
            public bool DACLo_Cutoff_Enable;                  // DAC low  cutoff enable.

            public PV.GraphTypeDef GraphType;           // Graph interpolation type.

            /// <summary>
            /// Written by GetRefInput when Ref is HottestZone. It is reset to 0 when no zone is
            /// above its set point plus dead band, and Exec and ApplyDACCutoffs then use zone 0.
            /// </summary>
            public int HottestZone;
            public int HottestZoneT;

            public sbyte EmulRefInput;
            public sbyte EmulFlowSrc;

            /// <summary>
            /// Swaps the sign of the temperature error in AdjDAC, so an output below target lowers
            /// the dac instead of raising it.
            /// </summary>
            public bool RevereseDACForColdWater;           // "RevereseDACForColdWater" checkbox must be enabled

            /// <summary>
            /// These four flags let ApplyDACCutoffs force the dac to DACMin, but only for Zone and
            /// HottestZone references.
            /// </summary>
            public bool EnableOverrideRH;           // Enable "Override RH" config
            public bool EnableOverrideDewPoint;     // Enable "Override dew point" config
            
            public bool EnableDACZnHt;              // Enable "Override output when zone heating is off" config
            public bool EnableDACZnCl;              // Enable "Override output when zone cooling is off" config

            public string Label;
        }

        //
        //  Port Config.
        //
        public struct PortPvDef
        {
            public PV.SwitchDef Switch;           // Switch config.
            public int SwitchIdx;           // Switch index.
            public int SwitchIdxIdx;        // Switch index select index.

            public byte Curve;
            public int Cal;                 // PV cal
            public int RefreshT;            // PV refresh temp (24 seconds)
            /// <summary>
            /// Only enabled ports have their timer raised and are picked by the round-robin in
            /// Exec.
            /// </summary>
            public bool Enable;
            public PV.PVType pvType;
            public string Label;

            /// <summary>
            /// DataIO stores this as one byte.
            /// </summary>
            public Module.Id ModuleId;            // Plate Module idx
        }

        /// <summary>
        /// The per-port arrays are indexed [module, channel], and LL adds the load line as a third
        /// index. ClearCfg and Default allocate all of them.
        /// </summary>
        public struct cfgDef
        {
            public int Rev;

            public PV.Module24vOutputDef[] Module24vOutput;

            public string[] Label;                          // PV PV (6 modules) names.
            public Device.Id_PV[] ModuleType;

            public PV.PortLLDef[,,] LL;
            public PV.PortPvDef[,] Pv;

            public PV.PortStatusDef[,] PortStatus;

            public PV.PortInitHtDef[,] PortInitHt;

            public Module.Id[,] pvId;
        }

        /// <summary>
        /// Shared by every static method. Exec writes PortStatus and the derived DAC counts in LL
        /// back into it on each pass.
        /// </summary>
        public static cfgDef cfg;
        public static _2dnFixDef[,] _2dnFix;

        /// <summary>
        /// While set, Exec calculates the port chosen by SetEmulationIdx on every call, and the
        /// emulated reference and output temperatures replace live readings.
        /// </summary>
        public static bool Emulate;

        /// <summary>
        /// Limits for the port being calculated, overwritten by each Exec pass. minDAC and maxDAC
        /// include the cal offsets, and minflow and maxflow are flow temperatures times MaxOutput.
        /// </summary>
        public static int minflow, maxflow, minDAC, maxDAC;

        // Return the default port LL
        public static bool Default()
        {
            //  Clear cfg.
            ClearCfg();

            // ClearCfg has just allocated LL and Pv, and the remaining arrays are allocated here.
            // DataIO and Exec index all of them, so Default must run first, and every field not
            // set below starts at its zero value.
            cfg.Module24vOutput = new Module24vOutputDef[MaxModule];

            cfg.Label = new String[MaxModule];
            cfg.ModuleType = new Device.Id_PV[MaxModule];

            PV._2dnFix = new _2dnFixDef[MaxModule, MaxPvChPerModule];
            cfg.PortStatus = new PortStatusDef[MaxModule, MaxPvChPerModule];
            cfg.PortInitHt = new PortInitHtDef[MaxModule, MaxPvChPerModule];

            for (int i = 0; i < MaxModule; i++)
            {
                cfg.ModuleType[i] = Device.Id_PV.PV_CC780_PV8;
                cfg.Label[i] = "";
                for (int j = 0; j < MaxPvChPerModule; j++)
                {
                    cfg.Pv[i, j].Label = "";
                    PV._2dnFix[i, j].comment = "";
                    for (byte loadline = 0; loadline < MaxPVLL; loadline++)
                    {
                        // DACHi of 10 maps through CalcDACvalues to the full 255 count, and DACLo
                        // stays 0, so a new load line spans the whole DAC range.
                        cfg.LL[i, j, loadline].DACHi = MaxOutput;
                        cfg.LL[i, j, loadline].DACMax = MaxDAC;
                    }
                    // Default schedule: 20 °C for the first 3 days and 25 °C for the last 4 of 21
                    // days, with a ramp between. It is used only once the port's PortInitHt Enable
                    // is set.
                    cfg.PortInitHt[i, j].InitialDays = 3;
                    cfg.PortInitHt[i, j].FinalDays = 4;
                    cfg.PortInitHt[i, j].TotalDays = 21;
                    cfg.PortInitHt[i, j].InitialT = 20; //  Celcius.
                    cfg.PortInitHt[i, j].FinalT = 25;   //  Celcius.
                }
            }
            // Always reports success.
            return true;
        }

        //
        // Get file data for this service for the file IO.
        //
        public static byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {
            int len;
            byte[] response;

            // On Send, a new 50000-byte buffer replaces buf and cfg is written into it; in the
            // other direction buf holds stored data. The same BufIO sequence serves both
            // directions, so the order of calls below is the file layout and must stay identical
            // for both.
            if (dir == Utils.DatIODirDef.Send)
            {
                int size = 50000;
                buf = new byte[size];
            }

            // len is the running offset, and each BufIO call moves it past the field it handles.
            len = 0;
            for (int i = 0; i < PV.MaxModule; i++)
            {
                Utils.File.BufIO(ref buf, ref len, dir, ref cfg.Label[i]);
                // Enum fields pass through as single bytes and are cast back from BufIO's return
                // value, so each takes one byte in the stream.
                cfg.ModuleType[i] = (Device.Id_PV)Utils.File.BufIO(ref buf, ref len, dir, (byte)cfg.ModuleType[i]);
                cfg.Module24vOutput[i] = (Module24vOutputDef)Utils.File.BufIO(ref buf, ref len, dir, (byte)cfg.Module24vOutput[i]);

                for (int ch = 0; ch < PV.MaxPvChPerModule; ch++)
                {
                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.PortInitHt[i, ch].Enable);
                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.PortInitHt[i, ch].InitialDays);
                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.PortInitHt[i, ch].InitialT);
                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.PortInitHt[i, ch].FinalDays);
                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.PortInitHt[i, ch].FinalT);
                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.PortInitHt[i, ch].TotalDays);
                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.PortInitHt[i, ch].Year);
                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.PortInitHt[i, ch].Month);
                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.PortInitHt[i, ch].Day);

                    cfg.Pv[i, ch].Switch = (SwitchDef)Utils.File.BufIO(ref buf, ref len, dir, (byte)cfg.Pv[i, ch].Switch);
                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.Pv[i, ch].SwitchIdx);
                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.Pv[i, ch].SwitchIdxIdx);

                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.Pv[i, ch].Curve);
                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.Pv[i, ch].Cal);
                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.Pv[i, ch].RefreshT);

                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.Pv[i, ch].Enable);

                    Utils.File.BufIO(ref buf, ref len, dir, ref cfg.Pv[i, ch].Label);

                    cfg.Pv[i, ch].ModuleId = (Module.Id)Utils.File.BufIO(ref buf, ref len, dir, (byte)cfg.Pv[i, ch].ModuleId);

                    Utils.File.BufIO(ref buf, ref len, dir, ref PV._2dnFix[i, ch].IsUsedPort);
                    Utils.File.BufIO(ref buf, ref len, dir, ref PV._2dnFix[i, ch].comment);

                    // The spare bytes and flags hold fixed positions in the layout, so the offsets
                    // of the fields after them stay the same.
                    byte spare_int8u = 0;
                    Utils.File.BufIO(ref buf, ref len, dir, ref spare_int8u);
                    Utils.File.BufIO(ref buf, ref len, dir, ref spare_int8u);
                    Utils.File.BufIO(ref buf, ref len, dir, ref spare_int8u);

                    Boolean spare_int1u = false;
                    Utils.File.BufIO(ref buf, ref len, dir, ref spare_int1u);
                    Utils.File.BufIO(ref buf, ref len, dir, ref spare_int1u);
                    Utils.File.BufIO(ref buf, ref len, dir, ref spare_int1u);
                    Utils.File.BufIO(ref buf, ref len, dir, ref spare_int1u);

                    // Both load lines of a channel follow that channel's own fields, so the layout
                    // runs module, then channel, then load line.
                    for (byte lp = 0; lp < MaxPVLL; lp++)
                    {
                        cfg.LL[i, ch, lp].Ref = (IOPvRefDef)Utils.File.BufIO(ref buf, ref len, dir, (byte)cfg.LL[i, ch, lp].Ref);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].RefIdx);

                        cfg.LL[i, ch, lp].RefHiType = (RefTypeDef)Utils.File.BufIO(ref buf, ref len, dir, (byte)cfg.LL[i, ch, lp].RefHiType);
                        cfg.LL[i, ch, lp].RefLoType = (RefTypeDef)Utils.File.BufIO(ref buf, ref len, dir, (byte)cfg.LL[i, ch, lp].RefLoType);

                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].RefHi);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].RefLo);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].RefFanCrowbar);

                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].FlowHi);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].FlowLo);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACHi);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACLo);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACHiDP);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACLoDP);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACHi_Cutoff);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACLo_Cutoff);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACHi_CutoffDP);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACLo_CutoffDP);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACMaxCalOffset);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACMinCalOffset);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACHi_Cutoff_Enable);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACLo_Cutoff_Enable);

                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].OutputDP);
                        cfg.LL[i, ch, lp].OutputRef = (IOPvOutputDef)Utils.File.BufIO(ref buf, ref len, dir, (byte)cfg.LL[i, ch, lp].OutputRef);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].OutputRefIdx);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].OutputRefIOPort);

                        cfg.LL[i, ch, lp].GraphType = (GraphTypeDef)Utils.File.BufIO(ref buf, ref len, dir, (byte)cfg.LL[i, ch, lp].GraphType);

                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].FlowEnable);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACDACLo_NtV);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].DACDACLo_NtVDP);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].RevereseDACForColdWater);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].RefIdxPort);

                        Utils.File.BufIO(ref buf, ref len, dir, ref spare_int8u);
                        Utils.File.BufIO(ref buf, ref len, dir, ref spare_int8u);
                        Utils.File.BufIO(ref buf, ref len, dir, ref spare_int8u);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].EnableOverrideRH);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].EnableOverrideDewPoint);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].EnableDACZnHt);
                        Utils.File.BufIO(ref buf, ref len, dir, ref cfg.LL[i, ch, lp].EnableDACZnCl);
                    }
                }
            }

            // The result is a copy of the first len + 1 bytes of buf, so its size follows the data
            // handled rather than the 50000-byte working buffer.
            response = new byte[len + 1];
            Array.Copy(buf, response, response.Length);

            return response;
        }

        //
        // Calculate the output of the next enabled PV port.
        //
        public static Module.StatusDef Exec(DateTime dt)
        {
            // Nothing is calculated unless one of the two products is licensed; otherwise the
            // method returns PV.module.status untouched.
            if (PV_Adv.module.IsProductLicienced || PV_Std.module.IsProductLicienced)
            {
                //  Incriment timers.
                {
                    // Timers rise on every enabled port before a port is picked, so the picked
                    // port's timer is zeroed after this pass's increment.
                    for (int m = 0; m < PV.MaxModule; m++)
                    {
                        for (int c = 0; c < PV.MaxPvChPerModule; c++)
                        {
                            if (PV.cfg.Pv[m, c].Enable)
                            {
                                PV.cfg.PortStatus[m, c].Tmr++;
                            }
                        }
                    }
                }


                //  Find next port to execute.
                bool found = false;

                // Emulation always counts as a port found, even if the selected port is not
                // enabled.
                if (PV.Emulate)
                {
                    //
                    //  Override / Emulation.
                    //
                    PV._PVModuleIdx = PV.PVModuleIdxEmulate;
                    PV._PVChannelIdx = PV.PVChannelIdxEmulate;

                    found = true;
                }
                else
                {
                    //
                    //  Normal Mode.
                    //
                    int cnts = PV.MaxPvCh;  // Timeout check.
                    // Searches at most MaxPvCh positions after the cursor. For example, from
                    // module 0 channel 7 the next position is module 1 channel 0, and from module
                    // 4 channel 7 it wraps to module 0. The starting port is checked last, and if
                    // no port is enabled, found stays false and no port is calculated.
                    do
                    {
                        PV._PVChannelIdx = (PV._PVChannelIdx + 1) % PV.MaxPvChPerModule;
                        if (PV._PVChannelIdx == 0)
                        {
                            PV._PVModuleIdx = (PV._PVModuleIdx + 1) % PV.MaxModule;
                        }

                        cnts--;

                        if (PV.cfg.Pv[PV._PVModuleIdx, PV._PVChannelIdx].Enable)
                        {
                            found = true;
                        }
                    } while ((found == false) && (cnts > 0));
                }


                if (found == true)
                {
                    //
                    //  Default.
                    //
                    cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].enable = false;
                    // The chosen port's timer, error and reference are reset before each
                    // calculation, so an error from its previous pass does not carry over.
                    cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].Tmr = 0;
                    cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].error = ErrDef.ErrNone;

                    //  PVs
                    cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].RefInput = 0;

                    //
                    //  Override / Emulation.
                    //
                    int PvIdxLL = 0;

                    // The emulated or unlicensed path always uses the primary load line and
                    // EmulRefInput and reads no live reference, so no reference error is recorded
                    // here.
                    if (PV.Emulate || PV_Adv.module.IsProductLicienced == false)
                    {
                        PvIdxLL = (int)PV.LoadlineDef.Primary;
                        PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].RefInput =
                            PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].EmulRefInput;
                    }
                    else
                    {
                        //
                        //  Normal Mode.
                        //
                        PvIdxLL = GetActiveLL(PV._PVModuleIdx, PV._PVChannelIdx);
                        PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].PvIdxLL = PvIdxLL;
                        PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].error =
                            PV.GetRefInput(PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL, out PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].RefInput);
                    }

                    //
                    //  Reference input before the zone fan speed adjustment.
                    //
                    int RefInput = PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].RefInput;


                    //
                    //  Extra move for hottest zone - PV_Std uses the zone switching
                    //
                    if ((PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.Zone) ||
                        (PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.HottestZone))
                    {
                        // For zone references the measured temperature is replaced by a set point
                        // while the zone's fan speed mode is F1, F2, F3 or Off. The local RefInput
                        // copied above keeps the measured value for the low-reference fallback
                        // further down.
                        int znIdx;

                        if (PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.Zone)
                            znIdx = PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].RefIdx;
                        else
                            znIdx = PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].HottestZone;

                        if ((Zone.ZonePf[znIdx].FanSpeedMode == Zone.ZnCoolingFanSpeedDef.F1) ||
                            (Zone.ZonePf[znIdx].FanSpeedMode == Zone.ZnCoolingFanSpeedDef.F2) ||
                            (Zone.ZonePf[znIdx].FanSpeedMode == Zone.ZnCoolingFanSpeedDef.F3))
                        {
                            // zClF3 is tested first, so the highest active stage wins: with sp 22,
                            // db 2, f2 1 and only zClF2 set, RefInput becomes 25. With none of the
                            // three flags set it stays as measured. The sum is cast to sbyte, so
                            // it must lie in -128..127 to survive.
                            if (Zone.ZonePf[znIdx].zClF3)
                                PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].RefInput = (sbyte)
                                    (Zone.ZonePf[znIdx].sp + Zone.ZonePf[znIdx].db + Zone.ZonePf[znIdx].f3);
                            else if (Zone.ZonePf[znIdx].zClF2)
                                PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].RefInput = (sbyte)
                                    (Zone.ZonePf[znIdx].sp + Zone.ZonePf[znIdx].db + Zone.ZonePf[znIdx].f2);
                            else if (Zone.ZonePf[znIdx].zClF1)
                                PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].RefInput = (sbyte)
                                    (Zone.ZonePf[znIdx].sp + Zone.ZonePf[znIdx].db + Zone.ZonePf[znIdx].f1);
                        }
                        else if (Zone.ZonePf[znIdx].FanSpeedMode == Zone.ZnCoolingFanSpeedDef.Off)
                        {
                            // With the fan off the reference becomes the set point plus dead band,
                            // e.g. 22 + 2 = 24.
                            PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].RefInput = (sbyte)
                                    (Zone.ZonePf[znIdx].sp + Zone.ZonePf[znIdx].db);
                        }
                    }
                    //
                    //  Capture Limits.
                    //

                    //  If Source refernce get the limit if the limit is a fixed temp.
                    //  Else is ref if Zone of Hottest Zone use limit to get ref limmit.
                    //
                    int RefLoLimit = GetRefLmt(PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL, RefHLDef.Lo);
                    // GetRefLmt supplies each limit: the fixed RefLo and RefHi, a zone set point,
                    // or 0 and MaxOutput for a Manual reference.
                    int RefHiLimit = GetRefLmt(PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL, RefHLDef.Hi);



                    //
                    //  Soft clamp.
                    //
                    if (PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].RefInput > RefHiLimit)
                        PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].RefInput = RefHiLimit;

                    // The high clamp runs first, so if RefLoLimit exceeds RefHiLimit the reference
                    // ends at RefLoLimit.
                    if (PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].RefInput < RefLoLimit)
                        PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].RefInput = RefLoLimit;

                    //
                    //  Calc all output values for current IO source.
                    //

                    PV.CalcDACvalues(PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL);

                    //
                    //  Cal offsets.
                    //
                    maxDAC = PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].DACMax + PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].DACMaxCalOffset;
                    // CalcDACvalues has just rebuilt DACMax and DACMin, so these limits follow the
                    // current DACHi, DACLo and deadpoint settings. For example, DACMin 51 with
                    // DACMinCalOffset -5 gives minDAC 46.
                    minDAC = PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].DACMin + PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].DACMinCalOffset;

                    //  Variables.
                    maxflow = (int)PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].FlowHi * PV.MaxOutput;
                    // Flow limits are scaled by ten: FlowLo 25 and FlowHi 45 give minflow 250 and
                    // maxflow 450.
                    minflow = (int)PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].FlowLo * PV.MaxOutput;

                    //
                    //  Initialise by flowtemp calulation.
                    //

                    bool InitialisePV_Lock = false;

                    //
                    //  Main initilise function.
                    //
                    if ((PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].FlowEnable == true) ||
                        (PV.cfg.PortInitHt[_PVModuleIdx, _PVChannelIdx].Enable))
                    {
                        // Flow control on this load line or an enabled heat-up schedule for the
                        // port switches the calculation to initialise mode.
                        InitialisePV_Lock = true;
                    }

                    int MinLimit, MaxLimit;

                    if (InitialisePV_Lock == false)
                    {
                        // Normal mode interpolates straight across DAC counts.
                        MinLimit = minDAC;
                        MaxLimit = maxDAC;
                    }
                    else
                    {
                        // Initialise mode interpolates across scaled flow temperatures, and the
                        // result is later used as a target for AdjDAC.
                        MinLimit = minflow;
                        MaxLimit = maxflow;
                    }

                    //  Calculate output scale limits.  Scale limits are fixed or use requested limits on certain modules.
                    //

                        int L_Lmt, H_Lmt;
                        int Start_Lmt;
                        // A Forward graph starts at MinLimit and rises with the reference; every
                        // other graph type starts at MaxLimit and falls, through Num_Dir = -1.
                        int Num_Dir;

                        L_Lmt = MinLimit;
                        H_Lmt = MaxLimit;

                        if (PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].GraphType == GraphTypeDef.Forward)
                        {
                            Start_Lmt = MinLimit;
                            Num_Dir = 1;
                        }
                        else
                        {
                            Start_Lmt = MaxLimit;
                            Num_Dir = -1;
                        }

                    //
                    //  Calulate output.
                    //
                    int RefyAct = ((int)PV.cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].RefInput - RefLoLimit) * ((int)H_Lmt - (int)L_Lmt) * (int)Num_Dir;
                    // RefyAct is the reference's offset into its range times the output span,
                    // signed by direction. Dividing it by RefRng interpolates linearly, using
                    // integer division that truncates toward zero.
                    int RefRng = RefHiLimit - RefLoLimit;

                        //
                        //  Calc output.
                        //

                        try
                        {

                            if (InitialisePV_Lock == true)
                            {
                                // The heat-up schedule takes precedence over FlowEnable when both
                                // are set.
                                if (PV.cfg.PortInitHt[PV._PVModuleIdx, PV._PVChannelIdx].Enable)
                                {
                                    //
                                    //  Initialise by heat-up schedule.
                                    //

                                    int RefT = 0;
                                    int TrgT = 0;

                                    int DaysRemaining;
                                    // The schedule's target temperature becomes ReqOutput in whole
                                    // degrees, and its error replaces the reference error for this
                                    // pass.
                                    cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].error = initHtCtrl(PV._PVModuleIdx, PV._PVChannelIdx, out RefT, out TrgT, out DaysRemaining);

                                    cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].ReqOutput = TrgT;
                                }
                                else
                                {
                                    //
                                    //  Initialise by flowtemp calc.
                                    //
                                    if (RefRng > 0)
                                    {
                                        // Example: flow limits 250..450, reference 21 within
                                        // limits 18..24, Forward graph. Then RefyAct = 3 × 200 =
                                        // 600 and the result is 250 + 600 / 6 = 350.
                                        cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].ReqOutput = Start_Lmt + RefyAct / RefRng;
                                        // Adding 5 before dividing by MaxOutput rounds to whole
                                        // degrees: (350 + 5) / 10 = 35. When RefRng is not
                                        // positive, ReqOutput keeps its value from the port's
                                        // previous pass.
                                        cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].ReqOutput = (cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].ReqOutput + 5) / PV.MaxOutput;
                                    }
                                }
                            }
                            else
                            {
                                //
                                //  Normal DAC calc.
                                //

                                if (RefRng > 0)
                                {
                                    // Example: limits 18..24, reference 21, minDAC 0 and maxDAC
                                    // 255. A Forward graph gives 0 + 765 / 6 = 127; a Reverse
                                    // graph gives 255 + (-765 / 6) = 255 - 127 = 128.
                                    cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].ReqOutput = Start_Lmt + RefyAct / RefRng;
                                }
                                else
                                {
                                    // A zero or negative reference range, such as both limits
                                    // equal, gives no demand in normal mode.
                                    cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].ReqOutput = 0;
                                }
                            }
                        }
                        catch
                        {
                            // Any exception in the calculation zeroes the demand and marks the
                            // port ErrBoundaries.
                            cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].ReqOutput = 0;
                            cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].error = ErrDef.ErrBoundaries;
                        }

                    //
                    //  PV output.
                    //
                        if (InitialisePV_Lock == true)
                        {
                            //  Initialise - Forward
                            AdjDAC(_PVModuleIdx, _PVChannelIdx, PvIdxLL);
                        }
                        else
                        {
                            //  Normal channel 0 DAC calc.
                            cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].dac = cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].ReqOutput;
                        }

                    //
                    //  Apply cutoff points.
                    //

                    ApplyDACCutoffs(PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL);

                    //
                    //  Mode specific DAC control.
                    //
                    if (InitialisePV_Lock == false)
                    {
                        // In normal mode a measured reference at or below the low limit drives the
                        // dac to the no-demand end: minDAC for Forward, maxDAC otherwise. This
                        // test uses the local copy taken before the fan-speed substitution and
                        // clamp. Because it runs after ApplyDACCutoffs, it overrides the cutoffs.
                        if (RefInput <= RefLoLimit)
                        {
                            if (PV.cfg.LL[PV._PVModuleIdx, PV._PVChannelIdx, PvIdxLL].GraphType == GraphTypeDef.Forward)
                            {
                                cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].dac = PV.minDAC;
                            }
                            else
                            {
                                cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].dac = PV.maxDAC;
                            }
                        }
                    }

                    //
                    //  Limit checks.
                    //
                    if (cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].dac > PV.maxDAC)
                    {
                        cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].dac = PV.maxDAC;
                    }

                    // The fixed 0..MaxDAC checks after the per-port limits keep the value inside a
                    // byte for GetDAC.
                    if (cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].dac > PV.MaxDAC) cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].dac = PV.MaxDAC;

                    // The checks run in this order, so the lower bounds win a conflict: maxDAC 200
                    // with minDAC 220 leaves 220, and a negative minDAC still ends at 0.
                    if (cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].dac < PV.minDAC)
                    {
                        cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].dac = PV.minDAC;
                    }

                    if (cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].dac < 0) cfg.PortStatus[PV._PVModuleIdx, PV._PVChannelIdx].dac = 0;

                    // Set status 'running' is a PV is calculated.
                    if (PV_Std.module.isProductLicienced)
                    {
                        // Running is set only after a port has been calculated, so a pass that
                        // finds no enabled port leaves the status unchanged.
                        PV_Std.module.status = Module.StatusDef.Running;
                    }
                    if (PV_Adv.module.isProductLicienced)
                    {
                        PV_Adv.module.status = Module.StatusDef.Running;
                    }
                }
            }
            return PV.module.status;
        }

        public PV()
        {
            // Registers Default, DataIO and Exec with the module, then calls Default, which
            // allocates and fills cfg.
            PV.module = new Module(Module.Id.PV, Default, DataIO, Exec, false, true, false, "");

            Default();
        }

        /// <summary>
        /// Reads the two static sizes on every access and equals MaxPvCh while they are unchanged:
        /// 40 with the initial values.
        /// </summary>
        public static int PVMinInterval
        {
            get
            {
                return (PV.MaxPvChPerModule * PV.MaxModule);
            }
        }


        //
        //  Clear cfg record before assigning default.
        //
        public static void ClearCfg()
        {
            // New arrays zero every load line and port setting; the other cfg arrays are replaced
            // only by Default.
            cfg.LL = new PortLLDef[MaxModule, MaxPvChPerModule, MaxPVLL];
            cfg.Pv = new PortPvDef[MaxModule, MaxPvChPerModule];
        }

        /// <summary>
        /// Exec uses these indices directly while Emulate is set, so they must lie within MaxModule
        /// and MaxPvChPerModule.
        /// </summary>
        public static void SetEmulationIdx(int PVModuleIdx, int PVChannelIdx)
        {
            // Select laoded plate.
            PVModuleIdxEmulate = PVModuleIdx;
            PVChannelIdxEmulate = PVChannelIdx;
        }

        /// <summary>
        /// Returns one end of the reference range for a port's load line. Exec clamps the reference
        /// to this range and interpolates across it.
        /// </summary>
        public static int GetRefLmt(int PVModuleIdx, int PVChannelIdx, int PvIdxLL, RefHLDef Lmt)
        {
            int val = 0;

            //
            //  Limit put PV ref is manual variable.
            //
            if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.Manual)
            {
                // A Manual reference always spans 0..MaxOutput, i.e. 0..10.
                if (Lmt == RefHLDef.Lo)
                    val = (int)0;
                else
                    val = (int)PV.MaxOutput;
            }
            //
            //  Fixed temperature reference selected.
            //
            else if ((PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.Sensor) ||
                (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.IO_P))
            {
                //  Direct value access (Fixed temperature measurement).
                if (Lmt == RefHLDef.Lo)
                    val = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefLo;
                else
                    val = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefHi;
            }
            //
            //  Dynamic limits, generated based on SP configuration and zone temperature.
            //
            else if ((PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.HottestZone) ||
                    (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.Zone))
            {
                // For zone references each limit has its own source type, so one end can be a
                // fixed value while the other follows the zone set point.
                PV.RefTypeDef RefType;

                if (Lmt == RefHLDef.Hi)
                    RefType = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefHiType;
                else
                    RefType = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefLoType;

                if (RefType == PV.RefTypeDef.Val)
                {
                    //  Direct value access (Fixed temperature measurement).
                    if (Lmt == RefHLDef.Lo)
                        val = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefLo;
                    else
                        val = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefHi;
                }
                else
                {
                    //  Zone setpoint access.
                    if (Lmt == RefHLDef.Lo)
                        val = GetZoneLoSp(PVModuleIdx, PVChannelIdx, PvIdxLL);
                    else
                        val = GetZoneHiSp(PVModuleIdx, PVChannelIdx, PvIdxLL);
                }
            }

            // A Ref with no branch above returns 0 for both limits, which makes RefRng 0, and
            // normal mode then writes ReqOutput 0.
            return val;
        }

        /// <summary>
        /// Zone-derived high limit, adjusted according to RefHiType.
        /// </summary>
        public static int GetZoneHiSp(int PVModuleIdx, int PVChannelIdx, int PvIdxLL)
        {
            int zIdx;

            if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.Zone)
                zIdx = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefIdx;
            else
                zIdx = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].HottestZone;

            // The zone is RefIdx for a Zone reference; otherwise it is the HottestZone found by
            // GetRefInput.
            int sp = Zone.ZonePf[zIdx].sp;

            // Example with sp 21, db 2, sb 1 and f2 1: SP_DB gives 23, SP_SB gives 20 and SP_DB_F2
            // gives 24. SP, Val and PeakTemp match no branch and give 21.
            if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefHiType == PV.RefTypeDef.SP_DB)
                sp += Zone.ZonePf[zIdx].db;
            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefHiType == PV.RefTypeDef.SP_SB)
                sp -= Zone.ZonePf[zIdx].sb;

            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefHiType == PV.RefTypeDef.SP_DB_F1)
                sp = sp + Zone.ZonePf[zIdx].db + Zone.ZonePf[zIdx].f1;
            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefHiType == PV.RefTypeDef.SP_DB_F2)
                sp = sp + Zone.ZonePf[zIdx].db + Zone.ZonePf[zIdx].f2;
            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefHiType == PV.RefTypeDef.SP_DB_F3)
                sp = sp + Zone.ZonePf[zIdx].db + Zone.ZonePf[zIdx].f3;

            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefHiType == PV.RefTypeDef.SP_dtH)
                sp -= Zone.ZonePf[zIdx].DiffHysHi;
            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefHiType == PV.RefTypeDef.SP_dtL)
                sp -= Zone.ZonePf[zIdx].DiffHysLo;

            return sp;
        }

        /// <summary>
        /// Same rules as GetZoneHiSp but driven by RefLoType, so the low limit can be, for example,
        /// the bare set point while the high limit adds the dead band.
        /// </summary>
        public static int GetZoneLoSp(int PVModuleIdx, int PVChannelIdx, int PvIdxLL)
        {
            int zIdx;

            if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.Zone)
                zIdx = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefIdx;
            else
                zIdx = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].HottestZone;

            int sp = Zone.ZonePf[zIdx].sp;

            if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefLoType == PV.RefTypeDef.SP_DB)
                sp += Zone.ZonePf[zIdx].db;
            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefLoType == PV.RefTypeDef.SP_SB)
                sp -= Zone.ZonePf[zIdx].sb;

            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefLoType == PV.RefTypeDef.SP_DB_F1)
                sp = sp + Zone.ZonePf[zIdx].db + Zone.ZonePf[zIdx].f1;
            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefLoType == PV.RefTypeDef.SP_DB_F2)
                sp = sp + Zone.ZonePf[zIdx].db + Zone.ZonePf[zIdx].f2;
            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefLoType == PV.RefTypeDef.SP_DB_F3)
                sp = sp + Zone.ZonePf[zIdx].db + Zone.ZonePf[zIdx].f3;

            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefLoType == RefTypeDef.SP_dtH)
                sp -= Zone.ZonePf[zIdx].DiffHysHi;
            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefLoType == PV.RefTypeDef.SP_dtL)
                sp -= Zone.ZonePf[zIdx].DiffHysLo;

            return sp;
        }

        //
        //  Get reference input. (in deg C)
        //
        public static ErrDef GetRefInput(int PVModuleIdx, int PVChannelIdx, int PvIdxLL, out int RefInput)
        {
            // RefInput is 0 on every error path, and on a Ref value with no branch, which also
            // returns ErrNone.
            RefInput = 0;
            PV.ErrDef error = PV.ErrDef.ErrNone;

            //
            //  If PV is used for Zone Heating or Cooling.
            //
            if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.Zone)
            {
                // A zone index at or beyond Env.Dat.max_zones gives ErrIdxReference without
                // touching the zone tables.
                if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefIdx < Env.Dat.max_zones)
                {
                    Zone.TResult T = Zone.GetRefTResult(PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefIdx);
                    // A failed zone reading gives ErrComms for a communications fault and
                    // ErrBoundaries for any other state.
                    if (T.state == Zone.TState.ErrNone)
                    {
                        RefInput = T.T;
                    }
                    else
                    {
                        //  Error or null values detected.
                        if (T.state == Zone.TState.ErrComms)
                        {
                            error = PV.ErrDef.ErrComms;
                        }
                        else
                        {
                            error = PV.ErrDef.ErrBoundaries;
                        }
                    }
                }
                else error = PV.ErrDef.ErrIdxReference;
            }
            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.Sensor)
            {
                if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefIdx < Env.Dat.max_ExSensors)
                {
                    int RefIdx = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefIdx;
                    int RefIdxPort = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefIdxPort;

                    // A sensor without comms records ErrNoFlowTemp in the port status directly, as
                    // well as returning it.
                    if (ModbusMaster.devices[(int)ModbusMaster.Dev.ExSensor].monitor.IsComms(RefIdx) == false)
                    {
                        error = (PV.cfg.PortStatus[PVModuleIdx, PVChannelIdx].error = PV.ErrDef.ErrNoFlowTemp);
                    }
                    else
                        RefInput = ExSensor.T.Ch.T[RefIdx, RefIdxPort];
                }
                else error = PV.ErrDef.ErrIdxReference;
            }

            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.IO_P)
            {
                // return temperature.
                if ((PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefIdx < ModbusMaster.devices[(int)ModbusMaster.Dev.AnaIn].monitor.Max) &&
                    (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefIdxPort < IO.MaxProbeInput))
                {
                    // The analogue module index is checked against the AnaIn monitor's Max and the
                    // port against IO.MaxProbeInput before the read.
                    RefInput = AnaIn.T.Ch.T[PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefIdx,
                        PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefIdxPort];
                }
                else error = PV.ErrDef.ErrIdxReference;
            }
            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.HottestZone)
            {
                // HottestZone is reset before the search, so when no zone qualifies the later zone
                // lookups use zone 0.
                PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].HottestZone = 0;

                int Temp = 0;
                for (int i = 0; i < Env.Dat.max_zones; i++)
                {
                    //  Zone - reference
                    int zTemp = 0;

                    Zone.TResult T = Zone.GetRefTResult(i);
                    if (T.state == Zone.TState.ErrNone)
                    {
                        zTemp = T.T;
                        if (Zone.ZonePf[i].NrmlMode == Zone.ZnNrmlModeDef.SchHt_AutoCl)
                        {
                            // Only zones in SchHt_AutoCl mode compete, ranked by how far they
                            // exceed set point plus dead band. For example, zone A at 26 with sp
                            // 22 and db 2 scores 2, and zone B at 25 with sp 20 and db 1 scores 4,
                            // so B is chosen and RefInput becomes 25.
                            int HotDiff = zTemp - (Zone.ZonePf[i].sp + Zone.ZonePf[i].db);
                            if (HotDiff > Temp)
                            {
                                Temp = HotDiff;
                                RefInput = zTemp;
                                PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].HottestZone = i;
                                PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].HottestZoneT = zTemp;
                            }
                        }
                    }
                    else
                    {
                        //  Error or null values detected.
                        if (T.state == Zone.TState.ErrComms)
                        {
                            // Errors do not stop the search, and a later zone's error replaces an
                            // earlier one.
                            error = PV.ErrDef.ErrComms;
                        }
                        else
                        {
                            error = PV.ErrDef.ErrBoundaries;
                        }
                    }
                }

                // A zone exactly at its set point plus dead band never counts, and ties keep the
                // earlier zone. When nothing exceeds, ErrNoZoneCooling replaces any earlier zone
                // error.
                if (Temp == 0) error = ErrDef.ErrNoZoneCooling;
            }
            else if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.Manual)
            {
                // A Manual reference reads the floor temperature, which GetRefLmt pairs with a
                // fixed 0..10 range.
                RefInput = Env.Dat.FloorTemp;
            }
            return error;
        }

        //
        //  Load line selection - determines access to the boundries cfg.
        //
        public static int GetActiveLL(int PVModuleIdx, int PVChannelIdx)
        {
            int PvIdxLL = 0;

            //
            //  Return the correct loadline for this port.
            //
            if (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Switch == PV.SwitchDef.NoSwitch)
            {
                PvIdxLL = 0;
            }

            //
            //  If PV is used for Zone Heating or Cooling.
            //
            else if (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Switch == PV.SwitchDef.Zone)
            {
                // Test the selected parameter and return second load line if valid.
                int znIdx = PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdx;
                if (znIdx < Zone.MaxZones)
                {


                    if (
                    (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx == (int)(PV.SwitchZoneDef.zHt) && Zone.ZonePf[znIdx].zHt) ||
                    (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx == (int)(PV.SwitchZoneDef.zCl) && Zone.ZonePf[znIdx].zCl) ||
                    (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx == (int)(PV.SwitchZoneDef.zF1) && Zone.ZonePf[znIdx].zClF1) ||
                    (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx == (int)(PV.SwitchZoneDef.zF2) && Zone.ZonePf[znIdx].zClF2) ||
                    (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx == (int)(PV.SwitchZoneDef.zF3) && Zone.ZonePf[znIdx].zClF3) ||
                    (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx == (int)(PV.SwitchZoneDef.zHC) && Zone.ZonePf[znIdx].zHC) ||
                    (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx == (int)(PV.SwitchZoneDef.zDHW) && Zone.ZonePf[znIdx].zHt) ||
                    (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx == (int)(PV.SwitchZoneDef.zCh1) && Zone.ZonePf[znIdx].zSPCh1) ||
                    (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx == (int)(PV.SwitchZoneDef.zCh2) && Zone.ZonePf[znIdx].zSPCh2) ||
                    (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx == (int)(PV.SwitchZoneDef.zSch) && Zone.ZonePf[znIdx].zSch) ||
                    (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx == (int)(PV.SwitchZoneDef.zDiff) && Zone.ZonePf[znIdx].zDiff)
                    )
                    {
                        PvIdxLL = 1;
                    }
                }
            }

            //
            //  If PV is used for Relay input.
            //
            else if (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Switch == PV.SwitchDef.Relay)
            {
                // Test the relay index and return second load line if valid.
                int idx = PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdx;
                int port = PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx;

                if ((idx < IO.MaxModule) && (port < 16))
                {
                    if (Relay.RelayState[idx, port].OutputPTState) PvIdxLL = 1;
                }
            }

            //
            //  If PV is used for Analogue input, parsed as active if temperature is greater then T.
            //
            else if (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Switch == PV.SwitchDef.Input)
            {
                // The channel counts as active when DigIn reports its input as active.
                if ((PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdx < IO.MaxModule) && (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx < IO.MaxProbeInput))
                {
                    if (DigIn.InputActive[PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdx,
                        PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx] == true)
                    {
                        PvIdxLL = 1;
                    }
                }
            }
            else if (PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Switch == PV.SwitchDef.Cooling)
            {
                // Cooling follows the system-wide cooling state rather than any one zone.
                if (Env.IsSysCooling)
                    PvIdxLL = 1;
            }

            return PvIdxLL;
        }

        //
        //  Out ref
        //
        public static ErrDef GetOutputRef(int PVModuleIdx, int PVChannelIdx, int PvIdxLL, out int OutputTemp)
        {
            // OutputTemp is 0 whenever an error is returned.
            OutputTemp = 0;
            ErrDef error = ErrDef.ErrNone;

            // While emulating, the configured EmulFlowSrc stands in for every output reading and
            // no error is possible.
            if (Emulate)
            {
                OutputTemp = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].EmulFlowSrc;
            }
            else
            {
                //
                //  Add function to read output temp.
                //
                if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].OutputRef == IOPvOutputDef.Sensor)
                {
                    // As in GetRefInput, a sensor index or comms failure is also written straight
                    // into the port's status error.
                    if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].OutputRefIdx < Env.Dat.max_ExSensors)
                    {
                        int RefIdx = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].OutputRefIdx;
                        int RefIdxPort = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].OutputRefIOPort;
                        if (ModbusMaster.devices[(int)ModbusMaster.Dev.ExSensor].monitor.IsComms(RefIdx) == false)
                        {
                            error = (PV.cfg.PortStatus[PVModuleIdx, PVChannelIdx].error = PV.ErrDef.ErrNoFlowTemp);
                        }
                        else
                            OutputTemp = ExSensor.T.Ch.T[RefIdx, RefIdxPort];
                    }
                    else
                    {
                        error = (PV.cfg.PortStatus[PVModuleIdx, PVChannelIdx].error = PV.ErrDef.ErrIdxReference);
                    }
                }
                else
                {
                    // Any OutputRef other than Sensor reads the analogue input table, checked
                    // against IO.MaxModule and IO.MaxProbeInput. An out-of-range index returns 0
                    // with no error.
                    if ((PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].OutputRefIdx < IO.MaxModule) &&
                        (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].OutputRefIOPort < IO.MaxProbeInput))
                    {
                        OutputTemp = AnaIn.T.Ch.T[PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].OutputRefIdx,
                            PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].OutputRefIOPort];
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Moves the port's dac one step toward making the measured output temperature equal
        /// ReqOutput. The dac persists between passes, so with 40 enabled ports each port takes one
        /// step per 40 Exec calls.
        /// </summary>
        public static void AdjDAC(int PVModuleIdx, int PVChannelIdx, int PvIdxLL)
        {
            int OutputTemp;
            ErrDef Output_Error = GetOutputRef(PVModuleIdx, PVChannelIdx, PvIdxLL, out OutputTemp);

            // Without an output temperature the dac is parked: 0 for a HottestZone reference,
            // otherwise the fixed 125 count.
            if (Output_Error != ErrDef.ErrNone)
            {
                //
                // No source so set DAC to 50% max.  Approx 6.5V, 13mA.
                //
                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.HottestZone)
                    cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = 0;
                else
                cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = 125;
            }
            else
            {
                //
                //  DAC hunting.
                //
                int DiffT = 0;
                // DiffT is output minus target, or target minus output when the cold-water
                // reversal is set.
                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RevereseDACForColdWater)
                    DiffT = cfg.PortStatus[PVModuleIdx, PVChannelIdx].ReqOutput - OutputTemp;
                else
                    DiffT = OutputTemp - cfg.PortStatus[PVModuleIdx, PVChannelIdx].ReqOutput;

                int DAC_Adj = 0;

                // Step table for DiffT in degrees: above 3 gives -20, 3 gives -10, 2 gives -5, 1
                // or 0 gives no change, -1 or -2 gives +5, -3 gives +10 and below -3 gives +20.
                // For example, output 48 against target 45 gives DiffT 3 and a 10-count drop.
                if (DiffT > 3) DAC_Adj = -20;
                else if (DiffT < -3) DAC_Adj = +20;
                else if (DiffT > 2) DAC_Adj = -10;
                else if (DiffT < -2) DAC_Adj = +10;
                else if (DiffT > 1) DAC_Adj = -5;
                else if (DiffT < 0) DAC_Adj = +5;
                else DAC_Adj = 0;

                // Steps stop at the ends rather than overshoot: dac 240 with +20 goes to 255, and
                // dac 15 with -20 goes to 0.
                if (DAC_Adj > 0)
                {
                    if ((MaxDAC - cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac) > DAC_Adj)
                        cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac + DAC_Adj;
                    else
                        cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = MaxDAC;
                }
                else
                {
                    if ((cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac + DAC_Adj) > 0)
                        cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac + DAC_Adj;
                    else
                        cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = 0;
                }
            }
        }

        /// <summary>
        /// Applies zone-driven overrides first, then the configured low and high cutoffs; Exec may
        /// still replace the result through its low-reference fallback and range checks.
        /// </summary>
        private static void ApplyDACCutoffs(int PVModuleIdx, int PVChannelIdx, int PvIdxLL)
        {
            //
            //  Returns the PV outputs to specific outputs eg. doesnt cool when zone stops cooling.
            //
            if ((PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.Zone) ||
                    (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.HottestZone))
            {
                // The zone is chosen the same way as in GetZoneHiSp: RefIdx for Zone, HottestZone
                // otherwise.
                int znIdx = 0;

                if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].Ref == PV.IOPvRefDef.Zone)
                    znIdx = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].RefIdx;
                else
                    znIdx = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].HottestZone;

                //
                //  Night cooling and schedule override will be visable in the zone calculations.
                //
                Zone.ZonePf[znIdx].IsNightCoolingOverride = false;

                // IsNightCoolingOverride has just been cleared, so it reflects only this pass. The
                // three mode checks are exclusive, and a disabled zone forces 0 before night
                // cooling is considered.
                if (Zone.ZonePf[znIdx].NrmlMode == Zone.ZnNrmlModeDef.Disable)
                {
                    cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = 0;

                }
                else if (Zone.ZonePf[znIdx].IsNightCoolingLimiterActive && Zone.ZonePf[znIdx].IsNightCoolingEnable)
                {
                    // The night cooling limit is scaled by MaxOutput: NightCoolingLimit 12 caps
                    // the dac at 120 counts and sets the override flag.
                    int dacLimit = Zone.ZonePf[znIdx].NightCoolingLimit * PV.MaxOutput;
                    if (cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac > dacLimit)
                    {
                        Zone.ZonePf[znIdx].IsNightCoolingOverride = true;
                        cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = dacLimit ;
                    }
                }
                else if (Zone.ZonePf[znIdx].NrmlMode == Zone.ZnNrmlModeDef.SchHt_AutoCl)
                {
                    // A scheduled-heating, auto-cooling zone with its cooling schedule on but no
                    // request gets no output.
                    if (Zone.ZonePf[znIdx].IsCoolingScheduleEnable && (Zone.ZonePf[znIdx].Req == false))
                    {
                        cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = 0;
                    }
                }

                //
                // If overridden, output will be written as minimum DAC value
                //
                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].EnableOverrideRH && RhDewPt.Dat.Enable && RhDewPt.Dat.rh[znIdx].IsEnable && RhDewPt.Dat.rh[znIdx].zRh)
                {
                    // The four overrides below run in order, and each sets DACMin without the cal
                    // offset, so any one that applies leaves DACMin for the cutoffs to act on.
                    cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACMin;
                }

                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].EnableOverrideDewPoint && RhDewPt.Dat.rh[znIdx].IsDewPtEnable)
                {
                    // Applies when the dew point is not below the zone temperature, equality
                    // included.
                    if (!(RhDewPt.Dat.rh[znIdx].DewPt < RhDewPt.Dat.rh[znIdx].T))
                    {
                        cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACMin;
                    }
                }

                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].EnableDACZnCl && !Zone.ZonePf[znIdx].zCl)
                {
                    cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACMin;
                }

                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].EnableDACZnHt && !Zone.ZonePf[znIdx].zHt)
                {
                    cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACMin;
                }
            }

            //
            //  Extra cutoff condition.  Probably used for manual control valve backlash.
            //
            if (cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACLo_Cutoff_Enable)
            {
                // DAC_Limit90Pc acts as a floor: the low cutoff count plus the min cal offset.
                int DAC_Limit90Pc = cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACDACLo_Cutoff +
                    cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACMinCalOffset;
                if (cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac < DAC_Limit90Pc)
                    cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = DAC_Limit90Pc;
            }

            if (cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACHi_Cutoff_Enable)
            {
                // DAC_Limit10Pc acts as a ceiling. Because it is applied after the floor, it wins
                // if the two cross.
                int DAC_Limit10Pc = cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACDACHi_Cutoff +
                    cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACMaxCalOffset;
                if (cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac > DAC_Limit10Pc)
                    cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac = DAC_Limit10Pc;
            }
        }

        /// <summary>
        /// Exec has already bounded dac to 0..255, so the cast keeps the value; a port that has
        /// never been calculated reads 0.
        /// </summary>
        public static byte GetDAC(int PVModuleIdx, int PVChannelIdx)
        {
            return (byte)cfg.PortStatus[PVModuleIdx, PVChannelIdx].dac;
        }

        // Convert V in (0-9.999V) to DAC (0-255cnts) for setting 0-100%.
        private static int VinToDAC(int v)
        {
            int dac = 0;

            try
            {
                // The input is a 0-100 scale from CalcDACvalues. For example, 20 gives 255 × 20 /
                // 100 = 51 and anything above 100 gives 255. A negative input gives a negative
                // count, which Exec's final checks raise to 0.
                if (v <= 100)
                {
                    dac = (PV.MaxDAC * v) / 100;
                }
                else
                {
                    dac = PV.MaxDAC;
                }
            }
            catch
            {
                dac = 0;
            }

            return dac;
        }

        // Convert DAC (0-255cnts) to V in (0-9.999V).
        public static double DACToV(int dac)
        {
            double v = 0;

            try
            {
                // Linear over 0-10 V: 255 counts gives 10.0 and 51 gives 2.0.
                v = ((double)dac / 255) * 10;
            }
            catch
            {

            }
            return v;
        }

        public static void CalcDACvalues(int PVModuleIdx, int PVChannelIdx, int PvIdxLL)
        {
            // Calc dac values.
            int temp;
            int temp2;

            // Example: DACHi 8 with DACHiDP 5 and OutputDP set gives 85, which VinToDAC turns into
            // 216 counts; without OutputDP it gives 80 and 204.
            temp = (int)PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACHi * PV.MaxOutput;
            temp2 = (int)PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACLo * PV.MaxOutput;

            // Reference the raw inputs do not copy though.
            if (PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].OutputDP == true)
            {
                temp += PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACHiDP;
                temp2 += PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACLoDP;
            }

            PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACMax = PV.VinToDAC(temp);
            PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACMin = PV.VinToDAC(temp2);

            // Reference cutoff.
            temp = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACLo_Cutoff * PV.MaxOutput + PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACLo_CutoffDP;
            PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACDACLo_Cutoff = PV.VinToDAC(temp);
            temp = PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACHi_Cutoff * PV.MaxOutput + PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACHi_CutoffDP;
            PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvIdxLL].DACDACHi_Cutoff = PV.VinToDAC(temp);
        }

        public static int CalcDACMaxMin(int Input)
        {
            float maxValue = 255;
            // Scales a 0-10 input to 0-255 in floating point and truncates: 4 gives 102 and 10
            // gives 255.
            float MaxVal100pc = ((float)(maxValue) * (float)Input) / (float)10;
            return (int)MaxVal100pc;
        }

        public static bool IsOverride()
        {
            // Returns the same flag as IsEmulationMode.
            bool response = Emulate;

            return response;
        }

        public static bool IsEmulationMode()
        {
            bool response = Emulate;

            return response;
        }
        /// <summary>
        /// Computes the heat-up target temperature for today and reports the measured output
        /// temperature beside it; Exec uses TrgT as ReqOutput for AdjDAC.
        /// </summary>
        public static ErrDef initHtCtrl(int PVModuleIdx, int PVChannelIdx, out int RefT, out int TrgT, out int DaysRemaining)
        {
            ErrDef error = ErrDef.ErrNone;
            DaysRemaining = 0;
            RefT = 0;
            TrgT = 0;

            if (PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].Enable)
            {
                error = GetOutputRef(PVModuleIdx, PVChannelIdx, 0, out int reF);
                RefT = reF;

                try
                {
                    PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].Running = false;

                    DateTime st = Utils.RTC.Now;
                    // Both dates are taken at midnight, so the difference is a whole number of
                    // days.
                    DateTime dt = new DateTime(st.Year, st.Month, st.Day,0,0,0);
                    DateTime ut = new DateTime(PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].Year,
                                                PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].Month,
                                                PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].Day,
                                                0, 0, 0);
                    // Despite the name, this is the number of days elapsed since the start date: a
                    // start 10 days ago gives 10, and a future start gives a negative count that
                    // selects InitialT.
                    DaysRemaining = (int)((dt - ut).TotalDays);

                    // The schedule runs for days 0 to TotalDays inclusive.
                    if (DaysRemaining < (PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].TotalDays+1))
                    {
                        PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].Running = true;

                        // With the defaults (3 days at 20, 4 days at 25, 21 total): day 2 gives
                        // 20, day 18 exceeds 17 and gives 25, and day 10 gives 20 + 5 × 7 / 14 =
                        // 22. The ramp is reached only when InitialDays < days <= TotalDays -
                        // FinalDays, so its divisor is at least 1.
                        if (DaysRemaining <= PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].InitialDays)
                            TrgT = PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].InitialT;
                        else if (DaysRemaining > (PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].TotalDays -
                            PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].FinalDays))
                            TrgT = PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].FinalT;
                        else
                        {
                            // Linear output of target T
                            TrgT = PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].InitialT +
                                ((PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].FinalT -
                                  PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].InitialT) * (DaysRemaining -
                                    PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].InitialDays)) /
                                    (PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].TotalDays -
                                    PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].FinalDays - PV.cfg.PortInitHt[PVModuleIdx,
                                    PVChannelIdx].InitialDays);
                        }
                    }
                    else
                    {
                        // Once the schedule has run its course it disables itself and requests a
                        // file write, so the port leaves initialise mode on a later pass unless
                        // FlowEnable is set.
                        if (PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].Enable)
                        {
                            PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].Enable = false;
                            PV.module.IsfileWriteReq = true;
                        }
                    }
                }
                catch
                {
                    // A stored date that DateTime rejects, such as a zero Year, throws in the
                    // constructor; TrgT then stays 0 and Running stays false.
                    PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].Running = false;
                }
            }
            return error;
        }

        //
        //  Pipe sensor control in PV library to stop namespace clashes.
        //
        public static List<string> ListPV()
        {
            List<string> response = new List<string>();

            // One entry per analogue input module known to the AnaIn monitor, numbered from 1.
            for (int i = 0; i < ModbusMaster.devices[(int)ModbusMaster.Dev.AnaIn].monitor.Max; i++)
            {
                response.Add("PV #" + (i + 1).ToString());
            }

            return response;
        }

        public static List<string> ListPVRefType()
        {
            List<string> response = new List<string>();

            // Entries 0 to 6 follow the same order as RefTypeDef values 0 to 6.
            response.Add("Val");
            response.Add("SP");
            response.Add("SP+DB");
            response.Add("SP+DB+F1");
            response.Add("SP+DB+F2");
            response.Add("SP+DB+F3");
            response.Add("SP-SB");
            response.Add("SP-dt");
            response.Add("SP-dt-F1");
            response.Add("SP-dt-F2");
            response.Add("SP-dt-F3");

            return response;
        }


        public static List<string> ListPVChannels()
        {
            List<string> response = new List<string>();

            // One entry per channel of a module, numbered from 1.
            for (int i = 0; i < PV.MaxPvChPerModule; i++)
            {
                response.Add("Ch #" + (i + 1).ToString());
            }

            return response;
        }

    }


}
