/*
 * Tracks per-zone motion settings (in system, enabled, detected) plus a shared password and
 * activation state, all in static fields. The constructor registers Default, DataIO and Exec with
 * a Module. Exec runs repeatedly, and once a countdown set by Activate or
 * ClearAllMotionDetectionStatusFlags reaches zero it raises the global IsMotionDetected if any
 * zone flag is set. ToParmString and FromParmString exchange zone and password settings as
 * comma-separated text in matching order, and DataIO persists them along with the activation flag.
 */
using System;

using Utils;

namespace Core
{
    public class Motion
    {
        public static Module module;

        public static DatDef[] Dat;

        public static string Password;
        public static bool IsMotionDetectionActivated;
        public static bool IsMotionDetected;
        public static bool IsPasswordEnabled;

        /// <summary>
        /// Counts down by one per Exec call; while it is above zero, zone detections are not
        /// gathered into IsMotionDetected.
        /// </summary>
        private static int AcivactionTimer;

        public Motion()
        {
            module = new Module(Module.Id.Motion, Default, DataIO, Exec);
            Default();
        }

        public static bool Default()
        {
            Dat = new DatDef[Zone.MaxZones];

            for (int Idx = 0; Idx < Zone.MaxZones; Idx++)
            {
                Dat[Idx] = new DatDef();
            }

            Password = "0000";
            return true;
        }

        /// <summary>
        /// Per zone it handles IsEnable then IsInSystem, then the activation flag, the password and
        /// the password flag. SerialiseOut gets a fresh buffer of 100 + MaxZones·192 + 40 bytes.
        /// The zone IsMotionDetected flags are not persisted.
        /// </summary>
        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            int bc;
            byte[] bufResult;

            if (dir == DatIODirDef.SerialiseOut)
            {
                int size = 100 + Zone.MaxZones * 3 * 64 + 40;
                buf = new byte[size];
            }

            bc = 0;

            // Serialise
            //
            for (int i = 0; i < Zone.MaxZones; i++)
            {
                File.BufIO(ref buf, ref bc, dir, ref Dat[i].IsEnable);
                File.BufIO(ref buf, ref bc, dir, ref Dat[i].IsInSystem);                
            }
            
            File.BufIO(ref buf, ref bc, dir, ref IsMotionDetectionActivated);
            File.BufIO(ref buf, ref bc, dir, ref Password);
            File.BufIO(ref buf, ref bc, dir, ref IsPasswordEnabled);

            bufResult = new byte[bc + 1];
            Array.Copy(buf, bufResult, bufResult.Length);

            return bufResult;
        }

        /// <summary>
        /// When the product is not licensed it returns the current status without counting down or
        /// checking zones; otherwise the status becomes Running on every call.
        /// </summary>
        public static Module.StatusDef Exec(DateTime dt)
        {
            if (module.IsProductLicienced == false)
            {
                return module.status;
            }

            // Each call either counts the delay down or, once it is zero, checks the zones, so a
            // detection is only gathered on calls made after the count reaches zero.
            if (AcivactionTimer > 0)
            {
                AcivactionTimer--;
            }
            else
            {
                if (IsMotionDetectionActivated)
                {
                    for (int i = 0; i < Zone.MaxZones; i++)
                    {
                        // The global flag is only ever raised here; clearing it is left to
                        // ClearAllMotionDetectionStatusFlags.
                        if (Dat[i].IsMotionDetected)
                        {
                            //this is so that any update of IsMotionDetected like wallthermostat_driver.cs Recieve(SystemIO.Zigbee.ZigbeeMessage RxMessage) will not be overwritten
                            IsMotionDetected = true;
                        }
                    }
                }
            }

            module.status = Module.StatusDef.Running;

            return module.status;
        }

        /// <summary>
        /// Builds "InSystem,Enable," per zone, the opposite field order to DataIO, then the
        /// password and the password flag, each followed by a comma. For example, a zone in the
        /// system but disabled gives "1,0,". The activation state is not included.
        /// </summary>
        public static string ToParmString()
        {
            string MessageStr = "";

            for (int i = 0; i < Zone.MaxZones; i++)
            {
                if (Dat[i].IsInSystem == false) MessageStr += "0,";
                else MessageStr += "1,";

                if (Dat[i].IsEnable == false) MessageStr += "0,";
                else MessageStr += "1,";
            }

            MessageStr += Password + ",";
            
            if (IsPasswordEnabled == false) MessageStr += "0,";
            else MessageStr += "1,";

            return MessageStr;
        }

        /// <summary>
        /// Reads fields in the order ToParmString writes them, and any text other than "0" counts
        /// as true. Fewer than 2·MaxZones + 2 fields makes the indexing throw
        /// IndexOutOfRangeException. The empty element after the trailing comma is ignored.
        /// </summary>
        public static void FromParmString(string ZoneParms)
        {
            string[] Parms = ZoneParms.Split(',');

            int ArrayIndex = 0;

            for (int i = 0; i < Zone.MaxZones; i++)
            {
                if (Parms[ArrayIndex++] == "0")
                {
                    Dat[i].IsInSystem = false;
                }
                else
                {
                    Dat[i].IsInSystem = true;
                }

                if (Parms[ArrayIndex++] == "0")
                {
                    Dat[i].IsEnable = false;
                }
                else
                {
                    Dat[i].IsEnable = true;
                }
            }

            Password = Parms[ArrayIndex++];

            if (Parms[ArrayIndex++] == "0")
            {
                IsPasswordEnabled = false;
            }
            else
            {
                IsPasswordEnabled = true;
            }
        }

        public static void Activate()
        {
            // Clearing comes first because it sets the timer to 20; the assignment below then
            // raises it to 120 Exec calls.
            ClearAllMotionDetectionStatusFlags();
            IsMotionDetectionActivated = true;
            AcivactionTimer = 120; //time from when motion detection is turned on verse off between 60 and 120 seconds
        }

        /// <summary>
        /// Leaves the countdown at the 20 set by ClearAllMotionDetectionStatusFlags.
        /// </summary>
        public static void IsDeActivate()
        {
            ClearAllMotionDetectionStatusFlags();
            IsMotionDetectionActivated = false;
        }

        public static void ClearAllMotionDetectionStatusFlags()
        {
            AcivactionTimer = 20; //time from when motion detection is turned on verse off between 20 and 60 seconds

            IsMotionDetected = false;
            // The bound comes from Env.Dat.max_zones, so it must not exceed the length of Dat,
            // which is Zone.MaxZones.
            for (int Idx = 0; Idx < Env.Dat.max_zones; Idx++)
            {
                Dat[Idx].IsMotionDetected = false;
            }
        }

        public struct DatDef
        {
            public bool IsInSystem;
            public bool IsEnable;
            public bool IsMotionDetected;
        }
    }
}
