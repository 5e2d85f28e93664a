/*
 * Configures eight auxiliary sensors. Each sensor has two channels with two setpoints per channel,
 * plus a display type, display channel, device number, label and enable flag. Default allocates
 * the cfg arrays and sets every setpoint to 20, and it must run before DataIO, which walks each
 * sensor in order and each channel within it. The List methods build display labels that match
 * these bounds, and Exec only returns the current status.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    public class ExSensor
    {
        public static Module module;
        public static T.TDef T;
        public const int MaxAuxSensor = 8;
        public const int MaxAuxSensorChannels = 2;
        public const int MaxAuxSensorSp = 2;
        public const int MaxAuxSp = 99;
        public enum ComparisonType : int { TgtC1S1, TltC1S1, TgtC1S2, TltC1S2, TgtC2S1, TltC2S1, TgtC2S2, TltC2S2 }
        public enum DisplayTypeDef : int { Ext_Sensor, Flow_Sensor, Ref_Sensor, Temperature}
        public enum DisplayChannelDef : int { Ch1_Air,Ch2_Probe }
        /// <summary>
        /// sp is indexed [sensor, channel, setpoint], which gives 8 × 2 × 2 = 32 values.
        /// </summary>
        public struct CfgDef { public string[] label; public int[] device, Timeout; public int[,,] sp; public DisplayTypeDef[] DisplayType; public DisplayChannelDef[] DisplayChannel; public bool[,,] IsActive; public bool[] Enable; }
        public static CfgDef cfg;


        public ExSensor()
        {
            module = new Module(Module.Id.ExSensor, Default, new Func<byte[], Utils.DatIODirDef, byte[]>(DataIO), new Func<DateTime, Module.StatusDef>(Exec), false, true, false, "");

            Default();
        }

        public static bool Default()
        {
            T = new T.TDef(MaxAuxSensor, MaxAuxSensorChannels);
            cfg.Timeout = new int[MaxAuxSensor];

            cfg.sp = new int[MaxAuxSensor, MaxAuxSensorChannels, MaxAuxSensorSp];
            cfg.DisplayType = new DisplayTypeDef[MaxAuxSensor];
            cfg.DisplayChannel = new DisplayChannelDef[MaxAuxSensor];

            cfg.Enable = new bool[MaxAuxSensor];
            cfg.device = new int[MaxAuxSensor];
            cfg.label = new string[MaxAuxSensor];

            for (int Sr = 0; Sr < MaxAuxSensor; Sr++)
            {
                cfg.label[Sr] = "";
                for (int Ch = 0; Ch < MaxAuxSensorChannels; Ch++)
                {
                    for (int Sp = 0; Sp < MaxAuxSensorSp; Sp++)
                    {
                        cfg.sp[Sr, Ch, Sp] = 20;
                        cfg.sp[Sr, Ch, Sp] = 20;  // def setpoint is global 20C
                    }
                }
            }
            return true;
        }

        static public byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {
            if (dir == Utils.DatIODirDef.Write)
            {
                // Writes use a fresh 400-byte buffer for all eight sensors, labels included.
                buf = new byte[400];
            }

            int ix = 0;

            for (int Sr = 0; Sr < MaxAuxSensor; Sr++)
            {
                // For each sensor the layout is enable, display type, display channel, device and
                // label, then for each channel its ChT10DegTw value followed by its two setpoints.
                Utils.File.BufIO(ref buf, ref ix, dir, ref cfg.Enable[Sr]);

                // Both enums pass as single bytes, which fits their values of 0 to 3 and 0 to 1.
                cfg.DisplayType[Sr] = (DisplayTypeDef)Utils.File.BufIO(ref buf, ref ix, dir, (byte)cfg.DisplayType[Sr]);
                cfg.DisplayChannel[Sr] = (DisplayChannelDef)Utils.File.BufIO(ref buf, ref ix, dir, (byte)cfg.DisplayChannel[Sr]);

                // device also passes as a byte, so only its low 8 bits are written; a device
                // number of 300 would be stored as 44.
                cfg.device[Sr] = Utils.File.BufIO(ref buf, ref ix, dir, (byte)cfg.device[Sr]);
                Utils.File.BufIO(ref buf, ref ix, dir, ref cfg.label[Sr]);

                for (int Ch = 0; Ch < MaxAuxSensorChannels; Ch++)
                {
                    T.Ch.ChT10DegTw[Sr, Ch] = Utils.File.BufIO(ref buf, ref ix, dir, T.Ch.ChT10DegTw[Sr, Ch]);

                    for (int Sp = 0; Sp < MaxAuxSensorSp; Sp++)
                    {
                        Utils.File.BufIO(ref buf, ref ix, dir, ref cfg.sp[Sr, Ch, Sp]);
                    }
                }
            }

            var b = new byte[ix + 1];
            Array.Copy(buf, b, b.Length);
            return b;
        }

        /// <summary>
        /// Does no work and returns whatever status module already holds.
        /// </summary>
        public static Module.StatusDef Exec(DateTime dt)
        {
            return module.status;
        }

        /// <summary>
        /// Labels count from 1 while sensor indexes start at 0, so "Sr #1" stands for index 0.
        /// </summary>
        public static List<string> ListAuxSr()
        {
            List<string> s = new List<string>();

            for (int Ch = 0; Ch < MaxAuxSensor; Ch++)
            {
                s.Add("Sr #" + (Ch + 1).ToString());
            }

            return s;
        }
        public static List<string> ListAuxSrCh()
        {
            List<string> s = new List<string>();

            for (int Ch = 0; Ch < MaxAuxSensorChannels; Ch++)
            {
                s.Add("Ch #" + (Ch + 1).ToString());
            }

            return s;
        }
        /// <summary>
        /// The eight labels follow ComparisonType in order, so list index i names enum value i; for
        /// example, index 3 is "T&lt;C1S2", which matches TltC1S2.
        /// </summary>
        public static List<string> ListAuxSrSP()
        {
            List<string> s = new List<string>();

            s.Add("T>C1S1");
            s.Add("T<C1S1");
            s.Add("T>C1S2");
            s.Add("T<C1S2");
            s.Add("T>C2S1");
            s.Add("T<C2S1");
            s.Add("T>C2S2");
            s.Add("T<C2S2");

            return s;
        }

    }
}
