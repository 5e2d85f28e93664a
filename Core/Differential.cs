/*
 * Holds a single enable flag for the differential function. Default clears it, DataIO moves it
 * through a buffer, and no Exec handler is given to the Module.
 */
using System;


namespace Core
{
    public class Differential
    {
        static public Module module;
        
        public struct DatDef {public bool Enable;};
        static public DatDef Dat;        

        public Differential()  
        {
            module = new Module(Module.Id.Differential, Default, new Func<byte[], Utils.DatIODirDef, byte[]>(DataIO), null, true, true,true, "Differential (DRADETRO-SM-DIFF)"); 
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
                // A 100-byte buffer is allocated for writing even though only the flag goes in;
                // the returned copy keeps bytes 0 through ix.
                var l = 100;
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
