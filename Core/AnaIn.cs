/*
 * Holds per-module, per-probe settings for analogue inputs and moves them through a byte buffer.
 * The constructor hands Default and DataIO to a new Module and then calls Default. Default must
 * run before DataIO, because it allocates the arrays that DataIO indexes. DataIO walks every
 * module and probe in the same nested order when reading and when writing, so that order is the
 * stored layout.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace Core
{
    public class AnaIn
    {
        static public Module module;

        public static T.TDef T;
        public struct _2dnFixDef { public int typeIdx; public string comment; };


        public static int[,] Input;

        public static _2dnFixDef[,] _2dnFix;

        public AnaIn()
        {
            module = new Module(Module.Id.AnaIn, Default, new Func<byte[], Utils.DatIODirDef, byte[]>(DataIO), null, false, true, false, "");
            Default();
        }

        public static bool Default()
        {
            // Each array is sized IO.MaxModule by IO.MaxProbeInput at the time Default runs; with
            // 8 and 8 that gives 64 slots, and later changes to those counts apply only at the
            // next Default.
            T = new T.TDef(IO.MaxModule, IO.MaxProbeInput);
            Input = new int[IO.MaxModule, IO.MaxProbeInput];
            _2dnFix = new _2dnFixDef[IO.MaxModule, IO.MaxProbeInput];
            for (int io = 0; io < IO.MaxModule; io++)
            {
                for (int inp = 0; inp < IO.MaxProbeInput; inp++)
                {
                    // Comments start as empty strings, since a new struct array leaves them null.
                    _2dnFix[io, inp].comment = "";
                }
            }
            return true;
        }

        static public byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {
            if (dir == Utils.DatIODirDef.Write)
            {
                // Writing starts from a fresh 2000-byte buffer, and each of the 64 slots adds a
                // comment, a type index and a ChT10DegTw value.
                var wLen = 2000;
                buf = null;
                buf = new byte[wLen];
            }

            int ix = 0;

            for (int io = 0; io < IO.MaxModule; io++)
            {
                for (int inp = 0; inp < IO.MaxProbeInput; inp++)
                {
                    Utils.File.BufIO(ref buf, ref ix, dir, ref _2dnFix[io, inp].comment);
                    Utils.File.BufIO(ref buf, ref ix, dir, ref _2dnFix[io, inp].typeIdx);
                    T.Ch.ChT10DegTw[io, inp] = Utils.File.BufIO(ref buf, ref ix, dir, T.Ch.ChT10DegTw[io, inp]);
                }
            }

            // The result keeps bytes 0 through ix, so if ix ends at 40 the copy is 41 bytes; when
            // reading, buf must hold at least that many bytes or Array.Copy throws.
            var b = new byte[ix + 1];
            Array.Copy(buf, b, b.Length);
            return b;
        }

        public static List<string> ListAnaInput()
        {
            List<string> s = new List<string>();

            for (int Inp = 0; Inp < IO.MaxProbeInput; Inp++)
            {
                s.Add("Inp #" + (Inp + 1).ToString());
            }

            return s;
        }

    }

}
