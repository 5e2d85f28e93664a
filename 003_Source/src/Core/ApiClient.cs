using System;
using Utils;

namespace Core
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // the outside-weather client: its settings and the last weather read, whose offset moves the set points
    public class ApiClient
    {
        public class DatDef
        {
            public string Latitude = "";
            public string Longitude = "";
            public bool WeatherApiEnable;
            public int WeatherTempRef;
            public int WeatherTempDiff;
        }

        public class WeatherDef
        {
            public bool IsValid;
            public int Offset;
            public string TemperatureStr = "";
            public string HumidityStr = "";
        }

        public static Module module;
        public static DatDef Dat = new DatDef();
        public static WeatherDef Weather = new WeatherDef();

        public static bool IsOutsideTemperatureValid
        {
            get
            {
                return (Weather.IsValid);
            }
        }

        public static string OutsideTemperatureStr
        {
            get
            {
                return (Weather.TemperatureStr);
            }
        }

        public static string OutsideHumidityStr
        {
            get
            {
                return (Weather.HumidityStr);
            }
        }

        public static int Offset
        {
            get
            {
                return (Weather.Offset);
            }
        }

        public ApiClient()
        {
            module = new Module(Module.Id.ApiClient, Default, DataIO);
            Default();
        }

        public static bool Default()
        {
            Dat = new DatDef();
            Weather = new WeatherDef();
            return (true);
        }

        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                buf = new byte[200];
            }

            int ptr = 0;
            Utils.File.BufIO(ref buf, ref ptr, dir, ref Dat.Latitude);
            Utils.File.BufIO(ref buf, ref ptr, dir, ref Dat.Longitude);
            Utils.File.BufIO(ref buf, ref ptr, dir, ref Dat.WeatherApiEnable);
            Utils.File.BufIO(ref buf, ref ptr, dir, ref Dat.WeatherTempRef);
            Utils.File.BufIO(ref buf, ref ptr, dir, ref Dat.WeatherTempDiff);

            byte[] result = new byte[ptr + 1];
            Array.Copy(buf, result, result.Length);
            return (result);
        }
    }
}
