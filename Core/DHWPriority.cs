/*
 * Keeps domestic hot water priority settings: a master enable, five Override flags, and source
 * settings made of a zone flag, an input flag, a module index and an input index. The constructor
 * hands Default and DataIO to a Module, and Default sets the starting values. DataIO moves the
 * fields in the order the struct declares them.
 */
using System;


namespace Core
{
    /// <summary>
    /// The DHW priority provides a way to set the override and supply where the DHW priority is eminent
    /// </summary>
    public class DHWPriority
    {
        static public Module module;

        public struct DatDef
        {
            public bool Enable;
            public bool OverrideUFH, OverrideUProbe, OverrideRAD, 
                OverrideProbe, OverrideE_UFH;

            public bool Src_Zone_Enable, Src_Input_Enable;
            public int Src_Input_Module_Idx, Src_Input_Module_Input_Idx;
        };

        static public DatDef Dat;        

        public DHWPriority()  
        {
            module = new Module(Module.Id.DHWPriority, Default, new Func<byte[], Utils.DatIODirDef, byte[]>(DataIO), null, true,true,true, "DHW Priority (DRADETRO-M-DHW-P)"); 
            Default();
        }
        static public bool Default()
        {
            Dat = new DatDef();

            Dat.Enable = false;

            // By default only the UFH and UProbe overrides are on, the zone source is enabled, the
            // input source is off, and both indexes are zero.
            Dat.OverrideUFH = true;
            Dat.OverrideUProbe = true;
            Dat.OverrideRAD = false;
            Dat.OverrideProbe = false;
            Dat.OverrideE_UFH = false;

            Dat.Src_Zone_Enable = true;
            Dat.Src_Input_Enable = false;
            Dat.Src_Input_Module_Idx = 0;
            Dat.Src_Input_Module_Input_Idx = 0;
            return true;
        }
        static public byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {
            if (dir == Utils.DatIODirDef.Write)
            {
                var l = 100;
                buf = null;
                buf = new byte[l];
            }

            int ix = 0;

            // Field order here is the stored layout: enable, the five overrides, the two source
            // flags, then the module and input indexes. Inserting a field shifts everything after
            // it.
            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.Enable);

            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.OverrideUFH);
            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.OverrideUProbe);
            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.OverrideRAD);
            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.OverrideProbe);
            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.OverrideE_UFH);

            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.Src_Zone_Enable);
            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.Src_Input_Enable);
            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.Src_Input_Module_Idx);
            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.Src_Input_Module_Input_Idx);

            // The buffer is returned whole rather than cut down to ix: on write that is the full
            // 100-byte array, and on read it is the array the caller passed in.
            return buf;
        }
    }
}
