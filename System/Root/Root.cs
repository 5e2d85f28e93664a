/*
 * Finds the controller's folder under the user profile and keeps its RootDat registration there as
 * root.json. Read falls back to defaults on any failure, and Write rewrites the whole file.
 * MACAddress returns the first non-empty, non-zero hardware address, and Linux.Cmd runs one shell
 * command line in a given folder, reporting its exit status and error output.
 */
using System.Diagnostics;
using System.IO;

namespace System.Root
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // the controller's root folder (~/cc200hv5/), the one CloudIO syncs its Project folder in
    public static class Folder
    {
        static string RootDatFile
        {
            get
            {
                return (Path.Combine(RootDirectory(), "root.json"));
            }
        }

        public static string RootDirectory()
        {
            // The trailing separator lets callers append a file name by plain concatenation.
            return (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "cc200hv5") + Path.DirectorySeparatorChar);
        }

        // the controller's registration, kept beside the projects
        public static RootDat Read()
        {
            try
            {
                // A missing or broken file, or JSON null, yields a fresh RootDat with empty serial
                // and MAC, not registered.
                return (Newtonsoft.Json.JsonConvert.DeserializeObject<RootDat>(System.IO.File.ReadAllText(RootDatFile)) ?? new RootDat());
            }
            catch
            {
                return (new RootDat());
            }
        }

        public static void Write(RootDat dat)
        {
            Directory.CreateDirectory(RootDirectory());
            System.IO.File.WriteAllText(RootDatFile, Newtonsoft.Json.JsonConvert.SerializeObject(dat));
        }
    }

    public class RootDat
    {
        public string SerialNumber = "";
        public string MacAddress = "";
        public bool IsSerialNumberRegistered;
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    public static class MACAddress
    {
        // the first network interface's hardware address
        public static string Get()
        {
            foreach (System.Net.NetworkInformation.NetworkInterface n in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                string mac = n.GetPhysicalAddress().ToString();
                // Order follows GetAllNetworkInterfaces and all-zero addresses are skipped; an
                // empty string means none was found.
                if (mac.Length > 0 && mac != "000000000000") return (mac);
            }
            return ("");
        }
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    public static class Linux
    {
        // runs cmd through the shell in folder dir; true when it exits 0
        public static bool Cmd(string dir, string cmd, out string err)
        {
            err = "";
            try
            {
                Directory.CreateDirectory(dir);
                ProcessStartInfo psi = new ProcessStartInfo("/bin/sh") { WorkingDirectory = dir, RedirectStandardError = true, RedirectStandardOutput = true };
                psi.ArgumentList.Add("-c");
                // The whole cmd is one argument after -c, so the shell, not Process, splits and
                // interprets it.
                psi.ArgumentList.Add(cmd);
                using Process p = Process.Start(psi);
                // Standard output is read and discarded; only the error text comes back in err.
                p.StandardOutput.ReadToEnd();
                err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode == 0);
            }
            catch (Exception ex)
            {
                // A start failure, such as a folder that cannot be created, ends here with the
                // exception's message.
                err = ex.Message;
                return (false);
            }
        }
    }
}
