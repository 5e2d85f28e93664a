/*
 * Holds shared sizing values for I/O modules, manifolds and probes, per-module communication
 * flags, label lists, and a check of whether a module has any relay operation assigned.
 */
using System.Collections.Generic;


namespace Core
{
    public static class IO
    {
        /// <summary>
        /// Scans a fixed 16 relays by 16 operations in Relay.cfg.RelayType for the given module and
        /// returns true at the first entry that is not Unused. IOIdx must be a valid first index of
        /// that array.
        /// </summary>
        public static bool IsInUse(int IOIdx)
        {
            bool r=false;

            for (int Rly = 0; Rly < 16; Rly++)//scan 16 relays
            {
                for (int o = 0; o < 16; o++)//scan 16 operations
                {
                    if (Relay.cfg.RelayType[IOIdx, Rly, o] != Relay.RelayTypeDef.Unused)
                    {
                        return true;
                    }
                }
            }
            return r;
        }

        public static int IOModuleIdx;
        public static int MaxModule = 8;
        public static int MaxManifold = 8;
        public static int MaxManifoldZones = 16;
        public static int MaxManifoldLoops = 20;
        public const int MaxDigInput_cc771 = 5;
        public static int MaxProbeInput = 8;
        /// <summary>
        /// Sized from MaxModule during type initialization, which works because MaxModule is
        /// declared above it; changing MaxModule later does not resize this array.
        /// </summary>
        public static bool[] CommOK = new bool[MaxModule];
        /// <summary>
        /// Lsw shares the value 0 with Rlys_1_10.
        /// </summary>
        public enum ModuleTypeDefRange: byte { Rlys_1_10, Rlys_11_16, Lsw = Rlys_1_10 }        
        public static List<string> ListIO()
        {
            List<string> s = new List<string>();

            for (int Inp = 0; Inp < MaxModule; Inp++)
            {
                s.Add("I/O #" + (Inp + 1).ToString());
            }

            return s;
        }
        public static List<string> ListProbes()
        {
            List<string> s = new List<string>();

            for (int Inp = 0; Inp < MaxModule; Inp++)
            {
                s.Add("P #" + (Inp + 1).ToString());
            }

            return s;
        }



    }
}
