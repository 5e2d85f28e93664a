/*
 * Turns digital input assignments into schedule overrides. Each module and input slot can carry a
 * function, and Exec scans them all. While any active slot has a function, Exec forces
 * ZoneSchedule.Mode or Season; once none does, it restores the earlier mode and season.
 * InpSpFnAsserted carries the override state from one Exec call to the next, and ArchiveMode and
 * ArchiveSeason hold the values to restore. Default must run before Exec or DataIO, since it
 * creates the arrays both of them index.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Functions triggered by the digital input pin
    /// </summary>
    public class DigIn
    {
        static public Module module;
        static public int MaxInputDigital = 8;
        static public int MaxInput = 8;
        static public int MaxInputCC771 = 5;
        static public int MaxInputCC773 = 2;

        public enum IOInpFnDef : byte { Unused, Winter_Schedule,Summer_Schedule, Economy_Schedule, Party_Schedule, Vacation_Schedule, Custom_Schedule, Heating_Off, Heating_ON, Heating_DHW_Off }
        /// <summary>
        /// Exec checks this together with IOInpFn; DataIO neither saves nor loads it.
        /// </summary>
        static public bool[,] InputActive;
        /// <summary>
        /// Override state kept between Exec calls; comparing it with InpSpFnAssert detects where an
        /// override starts and where it ends.
        /// </summary>
        static public bool InpSpFnAsserted;
        static public bool InpSpFnAssert;
        static public ZoneSchedule.ModeDef ArchiveMode;
        static public ZoneSchedule.SeasonDef ArchiveSeason;
        public struct _2dnFixDef { public int typeIdx; public string comment; };
        

        static public _2dnFixDef[,] _2dnFix;
        
        static public IOInpFnDef[,] IOInpFn;

                

        public DigIn()
        {
            module = new Module(Module.Id.DigIn, Default, new Func<byte[], Utils.DatIODirDef, byte[]>(DataIO), new Func<DateTime, Module.StatusDef>(Exec),  true, false, false, "Digital Input Functions (DRADETRO-SM-IF)");
            Default();
        }

        static public bool Default()
        {
            IOInpFn = new IOInpFnDef[IO.MaxModule, MaxInput];
            _2dnFix = new _2dnFixDef[IO.MaxModule, MaxInput];
            InputActive = new bool[IO.MaxModule, MaxInput];

            for (int io = 0; io < IO.MaxModule; io++)
            {
                for (int inp = 0; inp < MaxInput; inp++)
                {
                    // Every input starts active, so any slot given a function other than Unused
                    // takes effect in Exec.
                    InputActive[io, inp] = true;
                    _2dnFix[io, inp].comment = "";
                }
            }
            return true;
        }

        static public byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {
            if (dir == Utils.DatIODirDef.Write)
            {
                var wLen = 200;
                buf = null;
                buf = new byte[wLen];
            }

            int ix = 0;

            for (int io = 0; io < IO.MaxModule; io++)
            {
                for (int inp = 0; inp < MaxInput; inp++)
                {
                    // One byte per slot in module-then-input order; with 8 modules and 8 inputs
                    // that is 64 entries in the 200-byte write buffer.
                    IOInpFn[io, inp] = (IOInpFnDef)Utils.File.BufIO(ref buf, ref ix, dir, (byte)IOInpFn[io, inp]);
                }
            }

            var b = new byte[ix + 1];
            Array.Copy(buf, b, b.Length);
            return b;
        }
        static public Module.StatusDef Exec(DateTime dt)
        {
            if(module.IsProductLicienced == true)
            {
               
                // The current mode and season are archived only while no override holds, so the
                // saved pair is the one in force before the override began.
                if (InpSpFnAsserted == false)
                {
                    ArchiveMode = ZoneSchedule.Mode;
                    ArchiveSeason = ZoneSchedule.Season;
                }

                // This flag is recomputed from scratch on each call, and later slots in scan order
                // overwrite earlier ones. For example, if module 0 input 1 asks for Heating_Off
                // and module 2 input 0 asks for Heating_ON, Mode ends as AllHeatingON. Mode and
                // Season are set independently, so a mode function and a season function can both
                // apply.
                InpSpFnAssert = false;
                for (int io = 0; io < IO.MaxModule; io++)
                {
                    for (int inp = 0; inp < MaxInput; inp++)
                    {
                        if (InputActive[io, inp])
                        {
                            if (IOInpFn[io, inp] != IOInpFnDef.Unused)
                            {
                                InpSpFnAssert = true;
                                if (IOInpFn[io, inp] == IOInpFnDef.Heating_ON) ZoneSchedule.Mode = ZoneSchedule.ModeDef.AllHeatingON;
                                else if (IOInpFn[io, inp] == IOInpFnDef.Heating_Off) ZoneSchedule.Mode = ZoneSchedule.ModeDef.AllHeatingOff;
                                else if (IOInpFn[io, inp] == IOInpFnDef.Heating_DHW_Off) ZoneSchedule.Mode = ZoneSchedule.ModeDef.AllHeatingDHWOff;
                                else if (IOInpFn[io, inp] == IOInpFnDef.Winter_Schedule) ZoneSchedule.Season = ZoneSchedule.SeasonDef.Winter;
                                else if (IOInpFn[io, inp] == IOInpFnDef.Summer_Schedule) ZoneSchedule.Season = ZoneSchedule.SeasonDef.Summer ;
                                else if (IOInpFn[io, inp] == IOInpFnDef.Economy_Schedule) ZoneSchedule.Season = ZoneSchedule.SeasonDef.Economy;
                                else if (IOInpFn[io, inp] == IOInpFnDef.Party_Schedule) ZoneSchedule.Season = ZoneSchedule.SeasonDef.Party;
                                else if (IOInpFn[io, inp] == IOInpFnDef.Vacation_Schedule) ZoneSchedule.Season = ZoneSchedule.SeasonDef.Vacation;
                                else if (IOInpFn[io, inp] == IOInpFnDef.Custom_Schedule) ZoneSchedule.Season = ZoneSchedule.SeasonDef.Custom;
                            }
                        }
                    }
                }
                // Zone.Mode_All_Init runs only on the edge into an override and on the edge out of
                // it, not on every call while the override lasts.
                if(InpSpFnAssert == true && InpSpFnAsserted == false)
                {
                    InpSpFnAsserted = true;
                     Zone.Mode_All_Init(Utils.RTC.Now);
                }
                else if (InpSpFnAssert == false && InpSpFnAsserted == true)
                {
                    // Restoring the archived pair undoes every mode and season change the inputs
                    // made during the override.
                    ZoneSchedule.Mode = ArchiveMode;
                    ZoneSchedule.Season = ArchiveSeason;
                    InpSpFnAsserted = false;
                    Zone.Mode_All_Init(Utils.RTC.Now);
                }

                // Running is set only when licensed; unlicensed calls skip the scan and return the
                // existing status.
                module.status = Module.StatusDef.Running;
            }
            return module.status;
        }
        public static List<string> ListDigialInput()
        {
            List<string> s = new List<string>();

            for (int Inp = 0; Inp < MaxInput; Inp++)
            {
                s.Add("Inp #" + (Inp + 1).ToString());
            }

            return s;
        }
    }
}
