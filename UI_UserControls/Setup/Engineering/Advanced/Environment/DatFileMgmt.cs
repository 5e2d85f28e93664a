/*
 * Lists the project folder's .Dat files and copies them out to, or in from, a folder picked with
 * the system folder picker; it can also reset every module to its defaults. Copy-in and Defaults
 * both snapshot the payment and password fields of Core.Env.Dat first, then write them back over
 * the reloaded or defaulted values and flag the environment module for a file write. Defaults acts
 * only on a second press, and defaultsAsked carries the first press from one click to the next.
 * Removing this control from the Grid held in its Tag closes the screen.
 */
using System.Collections.Generic;
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Environment
{
    // the project's data files (one per engine module): list them, copy them to or from a chosen folder, restore defaults
    public partial class DatFileMgmt : UserControl
    {
        /// <summary>
        /// Set by the first Defaults press and cleared by the second; no other button clears it, so
        /// any later Defaults press acts once this is armed.
        /// </summary>
        bool defaultsAsked = false;

        public DatFileMgmt()
        {
            InitializeComponent();
            PageRefresh();
        }

        private void PageRefresh()
        {
            ProjectFolder.Text = "Project Folder: " + Utils.File.cc100folderProjectFolder;

            List<string> names = new List<string>();
            // A null result is treated like an empty folder and gives an empty list.
            string[] files = Utils.File.GetFiles(Utils.File.Path(), "*.Dat");
            if (files != null)
            {
                foreach (string f in files)
                {
                    names.Add(Path.GetFileName(f));
                }
            }
            // Sorting by name makes the list's order independent of the order the folder listing
            // returns.
            names.Sort();
            Files.ItemsSource = names;
        }

        private async void Browse_Click(object sender, RoutedEventArgs e)
        {
            TopLevel top = TopLevel.GetTopLevel(this);
            if (top == null)
            {
                return;
            }
            // A cancelled picker returns no folders and leaves Folder.Text as it was;
            // TryGetLocalPath gives null for a folder with no local path, which the copy buttons
            // treat as no folder chosen.
            IReadOnlyList<IStorageFolder> folders = await top.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = "Data Files Folder" });
            if (folders.Count > 0)
            {
                Folder.Text = folders[0].TryGetLocalPath();
            }
        }

        private void CopyOut_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Folder.Text))
            {
                Status.Text = "First choose a folder";
                return;
            }
            try
            {
                // StateDef.None means the copy succeeded; any other state is shown by its name.
                Utils.File.StateDef st = Utils.File.Copy(Utils.File.Path(), Folder.Text);
                Status.Text = (st == Utils.File.StateDef.None) ? "Data files copied to " + Folder.Text : "Unable to copy: " + st;
            }
            catch
            {
                Status.Text = "Unable to copy to " + Folder.Text + " (are the files there already?)";
            }
        }

        private void CopyIn_Click(object sender, RoutedEventArgs e)
        {
            // With no folder chosen, files is null and the message is the same as for a folder
            // holding no .Dat files.
            string[] files = string.IsNullOrEmpty(Folder.Text) ? null : Utils.File.GetFiles(Folder.Text, "*.Dat");
            if (files == null || files.Length == 0)
            {
                Status.Text = "No data files in the folder";
                return;
            }
            // The lock fields are taken before the files are replaced so that a copied-in project
            // cannot change the installer's payment lock or pass codes.
            Core.Env.DatDef locks = LocksGet();
            try
            {
                // The project folder is emptied first so that no .Dat file missing from the source
                // folder is left behind.
                Utils.File.DeleteFilesInDirectory(Utils.File.Path());
                Utils.File.StateDef st = Utils.File.Copy(Folder.Text, Utils.File.Path());
                Status.Text = (st == Utils.File.StateDef.None) ? "Data files copied from " + Folder.Text : "Unable to copy: " + st;
            }
            catch
            {
                Status.Text = "Unable to copy from " + Folder.Text;
            }
            // Load runs on the files now in the project folder, and LocksSet must follow it;
            // otherwise the loaded values would overwrite the saved lock fields.
            Core.Modules.Load(true);
            LocksSet(locks);
            PageRefresh();
        }

        private void Defaults_Click(object sender, RoutedEventArgs e)
        {
            if (defaultsAsked == false)
            {
                defaultsAsked = true;
                Status.Text = "Press Defaults again to set every module's data to its defaults";
                return;
            }
            // Disarming here means the next reset needs two presses again.
            defaultsAsked = false;
            Core.Env.DatDef locks = LocksGet();
            // As with copy-in, DefaultAll would also reset the lock fields, so they are restored
            // after it.
            Core.Modules.DefaultAll();
            LocksSet(locks);
            Status.Text = "Defaults restored";
        }

        // the payment lock and the pass codes are the installer's, not the project's data: they stay as they are
        private static Core.Env.DatDef LocksGet()
        {
            Core.Env.DatDef d = new Core.Env.DatDef();
            LocksCopy(Core.Env.Dat, d);
            return d;
        }

        private static void LocksSet(Core.Env.DatDef d)
        {
            LocksCopy(d, Core.Env.Dat);
            // The write request makes the restored lock fields reach the environment module's file
            // as well as memory.
            Core.Env.module.IsfileWriteReq = true;
        }

        /// <summary>
        /// Copies exactly nineteen fields, the payment and pass-code ones; every other field of to
        /// keeps its value.
        /// </summary>
        private static void LocksCopy(Core.Env.DatDef from, Core.Env.DatDef to)
        {
            to.PymtPw1 = from.PymtPw1;
            to.PymtPw2 = from.PymtPw2;
            to.PymtPw3 = from.PymtPw3;
            to.PymtPw4 = from.PymtPw4;
            to.PymtEnable = from.PymtEnable;
            to.PymtRcvd = from.PymtRcvd;
            to.PymtMonth = from.PymtMonth;
            to.PymtMonthReached = from.PymtMonthReached;
            to.PwUserEnable = from.PwUserEnable;
            to.PwUserActive = from.PwUserActive;
            to.UserPasswordId1 = from.UserPasswordId1;
            to.UserPasswordId2 = from.UserPasswordId2;
            to.UserPasswordId3 = from.UserPasswordId3;
            to.UserPasswordId4 = from.UserPasswordId4;
            to.PwEngEnable = from.PwEngEnable;
            to.EngPw1 = from.EngPw1;
            to.EngPw2 = from.EngPw2;
            to.EngPw3 = from.EngPw3;
            to.EngPw4 = from.EngPw4;
        }

        /// <summary>
        /// Tag holds the Grid this screen was added to, so removing it from that Grid closes the
        /// screen.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ((Grid)Tag).Children.Remove(this);
        }
    }
}
