/*
 * Keeps the desktop settings as indented JSON under the user's home .config folder. Read loads
 * them and, on any failure such as a missing or unreadable file, falls back to defaults and writes
 * those back. Write replaces both the current settings and the whole file.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace dradetro.Desktop
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // the desktop settings: which project folder the controller runs, and the KiCad / drawings folders
    public class Cfg
    {
        public class Dat
        {
            public string ProjectFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "dradetro", "Project");
            public string KicadFolder = "";
            public string DrawingsFolder = "Undef";

            // the hosts the controller talks to: MQTT broker (Zigbee), SMS provider, weather provider
            public string MqttServer = "localhost";
            public int MqttPort = 1883;
            public string SmsServer = "http://localhost:8026";
            public string WeatherServer = "http://localhost:8027";
        }

        public static Dat dat = new Dat();

        static string FileName
        {
            get
            {
                return (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "dradetro", "desktop.json"));
            }
        }

        public static void Read()
        {
            try
            {
                // Fields absent from the file keep their initialiser defaults; a file holding only
                // null gives defaults without being rewritten.
                dat = JsonConvert.DeserializeObject<Dat>(System.IO.File.ReadAllText(FileName)) ?? new Dat();
            }
            catch
            {
                dat = new Dat();
                // An exception from Write here, such as from an unwritable folder, propagates out
                // of Read.
                Write(dat);
            }
        }

        public static void Write(Dat d)
        {
            dat = d;
            // Creates the folder if it is missing, so the first write succeeds.
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            System.IO.File.WriteAllText(FileName, JsonConvert.SerializeObject(d, Formatting.Indented));
        }
    }
}
