/*
 * Fetches the current outside temperature and humidity over HTTP and turns them into a
 * whole-degree set point offset. While Dat.WeatherApiEnable is set, Exec starts WeatherGet at most
 * once per ten minutes. The task's continuation swaps the finished WeatherDef into Weather, and
 * the static properties read that object. WeatherGet reports any failure as an invalid reading
 * rather than throwing. DataIO stores only Dat, so readings start empty after a load.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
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
            /// <summary>
            /// WeatherTempRef is the outside temperature below which the offset starts, and
            /// WeatherTempDiff is the number of degrees per step of offset; 0 or less turns the
            /// offset off.
            /// </summary>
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

        // the weather provider (Open-Meteo's forecast API)
        public static string Server = "http://localhost:8027";

        public static Module module;
        public static DatDef Dat = new DatDef();
        public static WeatherDef Weather = new WeatherDef();

        /// <summary>
        /// MinValue makes the first enabled Exec fetch at once.
        /// </summary>
        static DateTime NextGet = DateTime.MinValue;

        /// <summary>
        /// Each property reads the current Weather object; since Exec replaces it whole, two reads
        /// can come from different fetches.
        /// </summary>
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
            module = new Module(Module.Id.ApiClient, Default, DataIO, Exec);
            Default();
        }

        public static bool Default()
        {
            Dat = new DatDef();
            Weather = new WeatherDef();
            // Resetting this makes the next enabled Exec fetch at once.
            NextGet = DateTime.MinValue;
            return (true);
        }

        // reads the outside temperature and humidity at Dat.Latitude/Longitude; the set point offset is one degree
        // for every WeatherTempDiff degrees the outside is below WeatherTempRef
        public static async Task<WeatherDef> WeatherGet()
        {
            // Starts invalid with offset 0. A timeout after 10 s, an HTTP error, bad JSON or a
            // missing field throws into the catch, and this invalid object is returned.
            WeatherDef w = new WeatherDef();
            try
            {
                using HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                string json = await client.GetStringAsync(Server + "/v1/forecast?latitude=" + Uri.EscapeDataString(Dat.Latitude) + "&longitude=" + Uri.EscapeDataString(Dat.Longitude) + "&current=temperature_2m,relative_humidity_2m");
                JToken current = JObject.Parse(json)["current"];
                double t = (double)current["temperature_2m"];
                double rh = (double)current["relative_humidity_2m"];
                // Invariant culture keeps the decimal point a dot whatever the system locale.
                w.TemperatureStr = t.ToString("0.0", CultureInfo.InvariantCulture);
                w.HumidityStr = rh.ToString("0", CultureInfo.InvariantCulture) + "%";
                if (Dat.WeatherTempDiff > 0 && t < Dat.WeatherTempRef)
                {
                    // Truncates toward zero. With Ref 20, Diff 5 and 7.3 outside, (20 − 7.3) / 5 =
                    // 2.54, which gives 2; at or above Ref the offset stays 0.
                    w.Offset = (int)((Dat.WeatherTempRef - t) / Dat.WeatherTempDiff);
                }
                w.IsValid = true;
            }
            catch
            {
                w.IsValid = false;
            }
            return (w);
        }

        // while the client is enabled, reads the weather every 10 minutes (zone control adds its offset to the set
        // points); disabled, there is no outside reading
        public static Module.StatusDef Exec(DateTime dt)
        {
            if (Dat.WeatherApiEnable)
            {
                // The second test catches a clock set back: NextGet 12:10 with the clock now at
                // 09:00 is more than 10 minutes ahead, so a fetch starts now.
                if (dt >= NextGet || NextGet - dt > TimeSpan.FromMinutes(10))     // due, or the clock was set back
                {
                    NextGet = dt.AddMinutes(10);
                    // Not awaited, so Exec returns at once. A fetch still running when the client
                    // is disabled can put a valid reading back, which the next disabled Exec
                    // clears.
                    WeatherGet().ContinueWith(t => Weather = t.Result);
                }
            }
            else
            {
                // Re-enabling the client then fetches on the next Exec.
                NextGet = DateTime.MinValue;
                if (Weather.IsValid)
                {
                    Weather = new WeatherDef();
                }
            }
            return (Module.StatusDef.Running);
        }

        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                // Writing fills a fresh 200-byte scratch buffer.
                buf = new byte[200];
            }

            int ptr = 0;
            // The field order is the file layout, shared by reading and writing.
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
