/*
 * Stores one cooling enable flag, persists it through DataIO, and reports status through Exec,
 * which is handed to the Module as a DateTime callback together with Default and DataIO.
 */
using System;


namespace Core
{
    public class Cooling
    {
        static public Module module;        
        public struct DatDef { public bool Enable; };
        static public DatDef Dat;        

        public Cooling()  
        {
            module = new Module(Module.Id.Cooling, Default, new Func<byte[], Utils.DatIODirDef, byte[]>(DataIO), new Func<DateTime, Module.StatusDef>(Exec),  true, true, false, "Cooling (DRADETRO-M-CL)"); 
            Default();
        }
        static public bool Default()
        {
            // Replacing Dat with a new struct clears Enable to false.
            Dat = new DatDef();
            return true;
        }
        static public byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {
             if (dir == Utils.DatIODirDef.Write)
            {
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
        static public Module.StatusDef Exec(DateTime dt)
        {
            // Status becomes Running only while the product is licensed; otherwise the status
            // module already held is returned unchanged, and dt is never read.
            if (module.IsProductLicienced == true)
            {
                module.status = Module.StatusDef.Running;
            }           
            
            return module.status;
        }

    }
}
