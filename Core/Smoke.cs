/*
 * Keeps a single Enable flag in the static Dat, set up by Default when the constructor registers
 * Default and DataIO with a Module, so Enable starts false.
 */
using System;

using Utils;

namespace Core
{
    public class Smoke
    {
        public static Module module;

        public static DatDef Dat;

        public Smoke()
        {
            module = new Module(Module.Id.Smoke, Default, DataIO);
            Default();
        }

        public static bool Default()
        {
            Dat = new DatDef();

            return true;
        }

        /// <summary>
        /// SerialiseOut replaces buf with a new 232-byte buffer; other directions read from buf.
        /// Enable is the only field passed, and the result holds bc + 1 bytes from the buffer's
        /// start.
        /// </summary>
        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            int bc;
            byte[] bufResult;

            if (dir == DatIODirDef.SerialiseOut)
            {
                int size = (3 * 64) + 40;
                buf = new byte[size];
            }

            bc = 0;

            // Serialise
            //
            File.BufIO(ref buf, ref bc, dir, ref Dat.Enable);

            bufResult = new byte[bc + 1];
            Array.Copy(buf, bufResult, bufResult.Length);

            return bufResult;
        }

        public struct DatDef
        {
            public bool Enable;
        }
    }
}
