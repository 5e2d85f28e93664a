/*
 * Keeps a central control enable flag plus the central control name and cluster name. Default
 * resets them, and DataIO moves them through a buffer in a fixed order: enable flag, control name,
 * cluster name.
 */
using System;


namespace Core
{
    public class CentralManager
    {
        static public Module module;
        public struct DatDef {public bool CentralControlEnable; public string CentralControlName; public string ClusterName ;};      
        static public DatDef Dat;

        public CentralManager()  
        {
            module = new Module(Module.Id.CentralManager, Default, new Func<byte[], Utils.DatIODirDef, byte[]>(DataIO),null, true, false, false, "Central Manager (DRADETRO-M-CTRL-MGR)");
            Default();
        }
        static public bool Default()
        {
            Dat.CentralControlEnable = false;
            Dat.CentralControlName = "undefined";
            Dat.ClusterName = "undefined";
            return true;
        }
        static public byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {
            if (dir == Utils.DatIODirDef.Write)
            {
                // Writes go into a fresh 100-byte buffer shared by the flag and both names. The
                // returned copy holds bytes 0 through the final ix.
                buf = new byte[100];
            }

            int ix = 0;

            Utils.File.BufIO (ref buf, ref ix, dir, ref Dat.CentralControlEnable);
            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.CentralControlName);
            Utils.File.BufIO(ref buf, ref ix, dir, ref Dat.ClusterName);
            var b = new byte[ix + 1];
            Array.Copy(buf, b, b.Length);
            return b;
        }


    }
}
