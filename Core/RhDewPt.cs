/*
 * Tracks relative humidity per zone and flags zones whose humidity is above their setpoint.
 * Default builds one RH object for each of the Zone.MaxZones slots, and it must run before DataIO
 * or Exec because the array starts with null entries. DataIO persists only the configuration for
 * each zone, while readings and validity flags stay in memory. Exec turns those readings into each
 * zone's zRh flag.
 */
using System;


namespace Core
{
    public class RhDewPt
    {
        static public Module module;
        public class RH
        {
            public string label;
            public int Rh, DewPt, SP, T;
            public bool IsEnable, IsTValid, IsRhValid, IsDewPtValid, IsRHEnable, IsDewPtEnable, zRh;
            public int SlaAddr;

            public RH()
            {
                label = "";
                SP = 85;
            }
        }

        public class DatDef
        {
            public bool Enable;
            /// <summary>
            /// Entries stay null until Default fills them.
            /// </summary>
            public RH[] rh = new RH[Zone.MaxZones];
        };
        static public DatDef Dat;        

        public RhDewPt()  
        {
            module = new Module(Module.Id.RhDewPt, Default, new Func<byte[], Utils.DatIODirDef, byte[]>(DataIO), new Func<DateTime, Module.StatusDef>(Exec),  true, true,true, "Device - Relative Humidity (DRADETRO-D-RH-DP)");
            Default();
        }
        static public bool Default()
        {
            Dat = new DatDef();
            for (int z = 0; z < Zone.MaxZones; z++)
            {
                Dat.rh[z] = new RH();
            }
            return true;
        }
        static public byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {
            if (dir == Utils.DatIODirDef.Write)
            {
                var l = 500;
                buf = null;
                buf = new byte[l];
            }
            int ix = 0;


            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.Enable);

            // For each zone this stores label, setpoint, enable, RH enable and dew point enable;
            // Rh, DewPt, T, SlaAddr and the validity flags are not stored.
            for (int z = 0; z < Zone.MaxZones; z++)
            {
                Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.rh[z].label);
                Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.rh[z].SP);
                Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.rh[z].IsEnable);
                Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.rh[z].IsRHEnable);
                Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.rh[z].IsDewPtEnable);
            }
            var b = new byte[ix + 1];
            Array.Copy(buf, b, b.Length);
            return b;
        }
        static public Module.StatusDef Exec(DateTime dt)
        {
            if (module.IsProductLicienced)
            {
                for (int z = 0; z < Zone.MaxZones; z++)
                {
                    // zRh is cleared first, so a zone that becomes disabled or invalid, or falls
                    // back to its setpoint, loses its flag on the next call.
                    Dat.rh[z].zRh = false;
                    if (Dat.rh[z].IsEnable && Dat.rh[z].IsRhValid)
                    {
                        // The comparison is strict: with SP 85, an Rh of 86 sets zRh but an Rh of
                        // 85 does not.
                        if (Dat.rh[z].Rh > Dat.rh[z].SP)
                        {
                            Dat.rh[z].zRh = true;
                        }
                    }
                }
            }
            // Exec never changes module.status; when the product is unlicensed, every zRh keeps
            // its previous value.
            return module.status;
        }

    }
}
