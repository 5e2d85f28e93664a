namespace Utils
{
    // points the program at a newly chosen project folder
    public static class Paths
    {
        /// <summary>
        /// The three statics are set together. The name is the folder's last segment, e.g.
        /// "C:\Jobs\Line4" gives "Line4".
        /// </summary>
        public static void SetProjectPaths(string folder)
        {
            Utils.File.cc100folderProjectFolder = folder;
            Utils.File.ProjectPath = folder;
            Utils.File.ProjectName = Utils.File.GetRootFolderFromPath(folder);
        }

        // the project's drawings are looked for again under the new project (SheetDevices)
        public static void SetKiCadPath(string folder)
        {
            dradetro.Desktop.Cfg.dat.DrawingsFolder = "Undef";
            dradetro.Desktop.Cfg.Write(dradetro.Desktop.Cfg.dat);
        }
    }
}
