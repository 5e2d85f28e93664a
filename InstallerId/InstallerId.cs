/*
 * Keeps the installer's contact details in Installer.json inside
 * Utils.File.cc100folderProjectFolder. Load replaces dat with the file's contents, or with an
 * empty Dat when the file is missing, unreadable or holds JSON null. Save creates the folder if
 * needed and overwrites the file with indented JSON.
 */
using System.IO;
using Newtonsoft.Json;

namespace InstallerId
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // the installer's profile printed on the project sheets, kept in the project folder
    public class Profile
    {
        public class Dat
        {
            /// <summary>
            /// Members absent from the file keep these empty-string defaults, since Json.NET only
            /// sets the members it finds.
            /// </summary>
            public string Company = "";
            public string AddressLine1 = "";
            public string AddressLine2 = "";
            public string AddressLine3 = "";
            public string ContactFirstName = "";
            public string ContactLastName = "";
            public string Phone = "";
            public string Email = "";
            public string Website = "";
        }

        public Dat dat = new Dat();

        static string FileName
        {
            get
            {
                return (Path.Combine(Utils.File.cc100folderProjectFolder, "Installer.json"));
            }
        }

        public void Load()
        {
            try
            {
                dat = JsonConvert.DeserializeObject<Dat>(System.IO.File.ReadAllText(FileName)) ?? new Dat();
            }
            catch
            {
                dat = new Dat();
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Utils.File.cc100folderProjectFolder);
            System.IO.File.WriteAllText(FileName, JsonConvert.SerializeObject(dat, Formatting.Indented));
        }
    }
}
