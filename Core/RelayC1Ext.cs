/*
 * Holds one Enable flag and serialises it through Utils.File.BufIO; Relay.Exec checks this
 * module's IsProductLicienced to allow slot 0 evaluation.
 */
using System;
using System.Runtime.ExceptionServices;


namespace Core
{
    public class RelayC1Ext
    {

        public static Module module;

        public static DatDef Dat;

        public RelayC1Ext()
        {
            // Passes null for the Exec callback.
            module = new(Module.Id.RelayC1Ext, Default, DataIO, null, true, true, false, "Relay Config Ext (DRADETRO-SM-RCE)");
            Default();
        }

        public static bool Default() { Dat = new DatDef();  return true; }

        /// <summary>
        /// On IoGet a fresh 256-byte buffer replaces buf; returns the first n + 1 bytes, n being
        /// the position BufIO leaves.
        /// </summary>
        public static byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {
            int n;
            byte[] ret;

            if (dir == Utils.DatIODirDef.IoGet)
            {
                int MaxBuf = 256;
                buf = new byte[MaxBuf];
            }

            n = 0;

            Utils.File.BufIO(ref buf, ref n, dir, ref Dat.Enable);

            ret = new byte[n + 1];
            Array.Copy(buf, ret, ret.Length);

            return ret;
        }

        public struct DatDef
        {
            public bool Enable;
        }

    }
}
