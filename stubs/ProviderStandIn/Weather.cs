// Stand-in for the weather service (Open-Meteo's /v1/forecast), not the real service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;

namespace ProviderStandIn
{
    // GET /v1/forecast?latitude=..&longitude=..&current=temperature_2m,relative_humidity_2m answered from the
    // weather file, re-read on every request; a line per location:
    //     latitude longitude temperature humidity      e.g. 52.52 13.41 4.0 85
    //     * * temperature humidity                     any other location
    // (# starts a comment). A location the file does not hold: 400 {"error":true,"reason":...}.
    public class Weather
    {
        private readonly string file;

        public Weather(string file)
        {
            this.file = file;
        }

        public void Handle(HttpListenerContext c)
        {
            if (c.Request.HttpMethod != "GET" || c.Request.Url.AbsolutePath != "/v1/forecast")
            {
                Program.Reply(c, 404, "{\"error\":true,\"reason\":\"Not Found\"}");
                return;
            }
            string latS = c.Request.QueryString["latitude"], lonS = c.Request.QueryString["longitude"];
            if (!double.TryParse(latS, NumberStyles.Float, CultureInfo.InvariantCulture, out double lat) ||
                !double.TryParse(lonS, NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
            {
                Error(c, "Parameter 'latitude' and 'longitude' must have the same number of elements");
                return;
            }
            if (lat < -90 || lat > 90)
            {
                Error(c, "Latitude must be in range of -90 to 90°. Given: " + latS + ".");
                return;
            }
            if (lon < -180 || lon > 180)
            {
                Error(c, "Longitude must be in range of -180 to 180°. Given: " + lonS + ".");
                return;
            }

            double[] w = Find(lat, lon);
            if (w == null)
            {
                Console.WriteLine($"{Program.Now()} weather: no line for {latS} {lonS} in {file}");
                Error(c, "No weather for latitude " + latS + " longitude " + lonS + " in " + file);
                return;
            }

            var units = new Dictionary<string, object> { { "time", "iso8601" }, { "interval", "seconds" } };
            // The time is cut to the full hour here, while Open-Meteo reports current values on a
            // 15-minute grid, as its interval of 900 seconds says.
            var current = new Dictionary<string, object> { { "time", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:00") }, { "interval", 900 } };
            foreach (string v in (c.Request.QueryString["current"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                if (v == "temperature_2m")
                {
                    units[v] = "°C";
                    current[v] = w[0];
                }
                else if (v == "relative_humidity_2m")
                {
                    units[v] = "%";
                    current[v] = (int)Math.Round(w[1]);
                }
                else
                {
                    // Open-Meteo also knows other current variables, such as wind_speed_10m; this
                    // stub answers 400 for anything besides temperature_2m and
                    // relative_humidity_2m.
                    Error(c, "Cannot initialize WeatherVariable from invalid String value " + v + " for key current");
                    return;
                }
            }
            // latitude and longitude echo the request and elevation is 0.0 here; Open-Meteo
            // answers with the coordinates of its grid cell and that cell's elevation.
            var answer = new Dictionary<string, object>
            {
                { "latitude", lat }, { "longitude", lon }, { "generationtime_ms", 0.02 }, { "utc_offset_seconds", 0 },
                { "timezone", "GMT" }, { "timezone_abbreviation", "GMT" }, { "elevation", 0.0 },
                { "current_units", units }, { "current", current },
            };
            Console.WriteLine($"{Program.Now()} weather {latS} {lonS}: {w[0]} °C {w[1]} %");
            Program.Reply(c, 200, Program.Json(answer));
        }

        // temperature and humidity of the file's line for the location (to 0.01°), else of its "* *" line
        private double[] Find(double lat, double lon)
        {
            double[] any = null;
            if (!File.Exists(file))
            {
                return (null);
            }
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw;
                int k = line.IndexOf('#');
                if (k >= 0)
                {
                    line = line.Substring(0, k);
                }
                string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length < 4 ||
                    !double.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double t) ||
                    !double.TryParse(p[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double rh))
                {
                    continue;
                }
                if (p[0] == "*" && p[1] == "*")
                {
                    any = any ?? new[] { t, rh };
                }
                else if (double.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double la) &&
                         double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lo) &&
                         Math.Abs(la - lat) < 0.01 && Math.Abs(lo - lon) < 0.01)
                {
                    return (new[] { t, rh });
                }
            }
            return (any);
        }

        private static void Error(HttpListenerContext c, string reason)
        {
            Program.Reply(c, 400, Program.Json(new { error = true, reason = reason }));
        }
    }
}
