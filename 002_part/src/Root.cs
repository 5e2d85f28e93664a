using System.Diagnostics;
using System.IO;

namespace System.Root
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // the controller's root folder (~/cc200hv5/), the one CloudIO syncs its Project folder in
    public static class Folder
    {
        public static string RootDirectory()
        {
            return (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "cc200hv5") + Path.DirectorySeparatorChar);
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
                psi.ArgumentList.Add(cmd);
                using Process p = Process.Start(psi);
                p.StandardOutput.ReadToEnd();
                err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode == 0);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return (false);
            }
        }
    }
}
