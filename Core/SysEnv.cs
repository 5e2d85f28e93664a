/*
 * Holds the controller's identity in Dat and saves it through DataIO; it has no Exec, so the
 * registry only loads and saves it. SerialNumber falls back to a fixed default while none is
 * stored, and every module's file IO passes that value. CompanyGet maps a company name or an id to
 * a Company record, and the watchdog keeps the time of its last pat.
 */
using System;
using Utils;

namespace Core
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // the controller's identity: project, company, installer ids, serial number and registration
    public class SysEnv
    {
        public enum CompanyIdDef { UNKNOWN, DRADETRO }

        public class Company
        {
            public CompanyIdDef Id;
            public string Code = "";
        }

        public class DatDef
        {
            public string ProjectName = "";
            /// <summary>
            /// New data starts with the named company rather than UNKNOWN.
            /// </summary>
            public CompanyIdDef CompanyId = CompanyIdDef.DRADETRO;
            public string CommissionDate = "";
            public string SerialNumber = "";
            public int InstallerId1;
            public int InstallerId2;
            public int InstallerId3;
            public int InstallerId4;
        }

        public class WatchdogDef
        {
            public DateTime LastPat;

            public void Pat()
            {
                // Uses the system clock, not the RTC time that the module passes use.
                LastPat = DateTime.Now;
            }
        }

        public static Module module;
        public static DatDef Dat = new DatDef();
        public static System.Root.RootDat rootDat = new System.Root.RootDat();
        public static WatchdogDef watchdog = new WatchdogDef();
        public static bool IsReset;

        public static string SerialNumber
        {
            get
            {
                // A null or empty stored serial gives the default, so files are handled under it
                // until a serial number has been loaded.
                return (string.IsNullOrEmpty(Dat.SerialNumber) ? "99999999" : Dat.SerialNumber);
            }
        }

        public SysEnv()
        {
            module = new Module(Module.Id.SysEnv, Default, DataIO);
            Default();
        }

        public static bool Default()
        {
            // Only Dat is reset; rootDat and the watchdog keep their values.
            Dat = new DatDef();
            return (true);
        }

        public static Company CompanyGet(CompanyIdDef id)
        {
            // Code is left empty.
            return (new Company { Id = id });
        }

        public static Company CompanyGet(string name)
        {
            CompanyIdDef id = CompanyIdDef.UNKNOWN;
            // The parse ignores case and leaves UNKNOWN on failure. A numeric string such as "1"
            // also parses, even to a value the enum does not name.
            Enum.TryParse(name, true, out id);
            return (CompanyGet(id));
        }

        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                buf = new byte[1000];
            }

            int ptr = 0;
            Utils.File.BufIO(ref buf, ref ptr, dir, ref Dat.ProjectName);
            // The company id is stored as an int.
            Dat.CompanyId = (CompanyIdDef)Utils.File.BufIO(ref buf, ref ptr, dir, (int)Dat.CompanyId);
            Utils.File.BufIO(ref buf, ref ptr, dir, ref Dat.CommissionDate);
            Utils.File.BufIO(ref buf, ref ptr, dir, ref Dat.SerialNumber);
            Utils.File.BufIO(ref buf, ref ptr, dir, ref Dat.InstallerId1);
            Utils.File.BufIO(ref buf, ref ptr, dir, ref Dat.InstallerId2);
            Utils.File.BufIO(ref buf, ref ptr, dir, ref Dat.InstallerId3);
            Utils.File.BufIO(ref buf, ref ptr, dir, ref Dat.InstallerId4);

            byte[] result = new byte[ptr + 1];
            Array.Copy(buf, result, result.Length);
            return (result);
        }
    }
}
