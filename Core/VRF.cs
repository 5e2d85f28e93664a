/*
 * Holds one enable flag for VRF devices. Default clears it, DataIO moves it through a buffer, and
 * no Exec handler is given to the Module. VRFTypeDef lists device type values but is not read
 * anywhere in this class.
 */
using System;


namespace Core
{
    public class VRF
    {
        public enum VRFTypeDef: int
        {
            VRF_Procon_Mod_IP50,
            VRF_Procon_MelcoBEMS_Mini_A1M,
            VRF_IntersisBox_FJ_RC_MBS_1,
            VRF_Dakin
        }
        static public Module module;
        public struct DatDef { public bool Enable; };
        static public DatDef Dat;

        public VRF()  
        {
            module = new Module(Module.Id.VRF, Default, new Func<byte[], Utils.DatIODirDef, byte[]>(DataIO), null, true, true,false, "Device-VRF (DRADETRO-D-VRF)"); 
            Default();
        }
        static public bool Default()
        {
            Dat = new DatDef();
            return true;
        }
        static public byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {
            if (dir == Utils.DatIODirDef.Write)
            {
                // The flag is written into a fresh 50-byte buffer, and the returned copy keeps
                // bytes 0 through ix.
                var l = 50;
                buf = null;
                buf = new byte[l];
            }
            int ix = 0;

            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.Enable);

            var b = new byte[ix + 1];
            Array.Copy(buf, b, b.Length);
            return b;
        }
    }
}
