/*
 * Runs the user setup screen: it edits the user pass code, asks for the engineer pass code before
 * opening engineering screens, picks the project folder and opens other setup screens. PwChanged
 * records any pass code edit made after construction. On exit, the picked digits and the active
 * flag are written back to Core.Env.Dat, a file write is requested and the user lock is applied.
 * The closing event is raised before the control removes itself from its parent grid.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace dradetro.UI_UserControls.User.Setup;

/// <summary>
/// Raised by Exit_Click so the opener can react once this screen closes.
/// </summary>
public delegate void ScreenClosing();
public partial class Setup : UserControl
{

    public event ScreenClosing? EvScreenClosing;

    bool init = false;
    bool PwChanged = false;
    
    /// <summary>
    /// User pickers start on the stored pass code digits; engineer pickers start at 0 and must be
    /// set by hand each time.
    /// </summary>
    Utils.UI.comboBox[] PwUser = new Utils.UI.comboBox[4];
    Utils.UI.comboBox[] PwEng = new Utils.UI.comboBox[4];

    TextBlock StatusMsg = new TextBlock();
    TextBlock ProjectFolder = new TextBlock();

    public Setup()
    {
        this.InitializeComponent();

        // the digit pickers of the user pass code (shown) and of the engineer pass code (entered)
        int[] pwUser = { Core.Env.Dat.UserPasswordId1, Core.Env.Dat.UserPasswordId2, Core.Env.Dat.UserPasswordId3, Core.Env.Dat.UserPasswordId4 };
        for (int i = 0; i < 4; i++)
        {
            PwUser[i] = new Utils.UI.comboBox(BaseGrid, 11, 23 + i * 4, Utils.UI.ListIdx(10, false), pwUser[i], Utils.UI.GridType.IUser);
            PwUser[i].Width = 65;
            PwUser[i].Tag = i;
            // Only the user pickers mark the pass code as changed; engineer pickers are read only
            // when IsSetupAllowed runs.
            PwUser[i].selectionChanged += Setup_selectionChanged;

            PwEng[i] = new Utils.UI.comboBox(BaseGrid, 24, 23 + i * 4, Utils.UI.ListIdx(10, false), 0, Utils.UI.GridType.IUser);
            PwEng[i].Width = 65;
            PwEng[i].Tag = i;
        }
        Utils.UI.TextBlock(ref ProjectFolder, 5, 20, BaseGrid, new string[] { "IBase", "IUser", "IStd" });
        ProjectFolder.Width = 380;
        Utils.UI.TextBlock(ref StatusMsg, 26, 3, BaseGrid, new string[] { "IBase", "IUser", "IStd" });
        StatusMsg.Width = 400;

        CheckBoxPwUserActive.IsChecked = Core.Env.Dat.PwUserActive;
        PageRefresh();
        // Turned on last, so the preselected values and the checkbox set above do not count as
        // edits.
        init = true;
    }


    private void IconProjectSchematics_Click(object? sender, RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Schematics(), 0, 0);
    }

  

    private void Setup_selectionChanged(ComboBox? sender, int Idx, string? item)
    {
        if( init)
        {
            PwChanged = true;
        }
    }
    
   
    private void Click_EditLabels(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new EditZoneLabel(), 0, 0);
    }

    private void Click_DateTime(object? sender, RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new DateTime(), 0, 0);
    }
    private void IconSetupWifi_Click(object? sender, RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new SetupWifi(), 0, 0);
    }
    private void IconSetupServiceRecord_Click(object? sender, RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new User.Setup.ServiceRecord(), 0, 0);
    }

    private async void IconSetupProjectFolder_Click(object? sender, RoutedEventArgs e)
    {
        StatusMsg.Text = "";
        var dialog = new OpenFolderDialog();

        // The dialog opens in the folder already stored in the desktop config.
        dialog.Directory = Desktop.Cfg.dat.ProjectFolder;

        string? folder = await dialog.ShowAsync(MainWindow.mainWindow);

        if (folder != null)
        {


            

            Utils.File.cc100folderProjectFolder = folder;
            Desktop.Cfg.dat.ProjectFolder = folder;

            // The folder is stored and written before the name check, so a folder whose name check
            // fails stays saved.
            Desktop.Cfg.Write(Desktop.Cfg.dat);

            StatusMsg.Text = "Folder Set Successfully";

            // An empty root folder name leaves project paths, modules and the project name
            // unchanged.
            string ProjectName = Utils.File.GetRootFolderFromPath(folder);

            if (ProjectName.Length > 0)
            {
                // Paths are set first so that Modules.Load(true) works from the new folder; the
                // name is then stored and saved.
                Utils.Paths.SetProjectPaths(folder);
                Utils.Paths.SetKiCadPath(folder);

                Core.Modules.Load(true);

                Core.SysEnv.Dat.ProjectName = ProjectName;

                Core.SysEnv.module.Save();

                PageRefresh();
            }
            else
            {
                StatusMsg.Text = "Invalid ProjectName";
            }
        }
        else
        {
            // ShowAsync returns null when the dialog is closed without a choice.
            StatusMsg.Text = "Invalid Folder";
        }
    }


    private void IconSetupProjectDatFiles_Click(object? sender, RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.Setup.Engineering.Advanced.Environment.DatFileMgmt(), 0, 0);
    }

    private void IconProjectDocs_Click(object? sender, RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.Setup.Engineering.Advanced.ProjectDocs(), 0, 0);
    }

    /// <summary>
    /// Toggling the checkbox counts as a change and refreshes at once, so the pass code message
    /// shows or hides with it.
    /// </summary>
    private void CheckBoxPwUserActive_Tapped(object? sender, RoutedEventArgs e)
    {
        if (init)
        {
            PwChanged = true;

            PageRefresh();
        }
    }


    private void IconModules_Click(object? sender, RoutedEventArgs e)
    {
        if (IsSetupAllowed())
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.Setup.Engineering.Advanced.Environment.Modules(), 0, 0);
        }
    }
    private void IconSetupInit_Click(object? sender, RoutedEventArgs e)
    {
        if (IsSetupAllowed())
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.Setup.Engineering.Init.Setup(), 0, 0);

            
        }
    }

    private void IconSetupIO_Click(object? sender, RoutedEventArgs e)
    {
        if (IsSetupAllowed())
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.Setup.Engineering.IO.Setup(), 0, 0);
        }
    }

    private void IconSetupZones_Click(object? sender, RoutedEventArgs e)
    {
        if (IsSetupAllowed())
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.Setup.Engineering.Zones.Setup(), 0, 0);
        }
    }
    
    private void IconSetupAdv_Click(object? sender, RoutedEventArgs e)
    {
        if( IsSetupAllowed() )
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.Setup.Engineering.Advanced.Setup(), 0, 0);
        }
    }

    private void IconRetrofitSetup_Click(object? sender, RoutedEventArgs e) 
    { 
       
    }

    /// <summary>
    /// Allows every engineering screen when the engineer code is off. When it is on, pickers 0 to 3
    /// must equal EngPw1 to EngPw4; for a stored 5,0,0,7 a single picker off by one denies access.
    /// </summary>
    private bool IsSetupAllowed()
    {
        if((Core.Env.Dat.PwEngEnable == false) ||
            (Core.Env.Dat.PwEngEnable &&

                                       PwEng[0].SelectedIndex == Core.Env.Dat.EngPw1 &&
                                       PwEng[1].SelectedIndex == Core.Env.Dat.EngPw2 &&
                                       PwEng[2].SelectedIndex == Core.Env.Dat.EngPw3 &&
                                       PwEng[3].SelectedIndex == Core.Env.Dat.EngPw4))
        {
            return true;
        }
        else { return false; }
    }
   

    /// <summary>
    /// Building the sheet with false is the whole action of this icon.
    /// </summary>
    private void IconDeviceRequirements_Click(object? sender, RoutedEventArgs e)
    {
        SheetsPdf.SheetDevices ss = new SheetsPdf.SheetDevices(false);
    }

  

    /// <summary>
    /// Digits are saved only if PwChanged is set, so opening and closing without edits keeps the
    /// stored code untouched.
    /// </summary>
    private void Exit_Click(object? sender, RoutedEventArgs e)
    {
        if (PwChanged)
        {
            Core.Env.Dat.UserPasswordId1 = PwUser[0].SelectedIndex;
            Core.Env.Dat.UserPasswordId2 = PwUser[1].SelectedIndex;
            Core.Env.Dat.UserPasswordId3 = PwUser[2].SelectedIndex;
            Core.Env.Dat.UserPasswordId4 = PwUser[3].SelectedIndex;

            // IsChecked is a nullable bool; its Value is read directly here.
            Core.Env.Dat.PwUserActive = CheckBoxPwUserActive.IsChecked.Value;

            Core.Env.module.IsfileWriteReq = true;

            Core.Env.UserPWLock();
        }

        // The write block is cleared whether or not anything changed.
        Core.Modules.IsDisableWrite = false;

        if (EvScreenClosing != null)
        {
            EvScreenClosing();
        }

        ((Grid)Tag).Children.Remove(this);
    }

    /// <summary>
    /// Reads the checkbox rather than the stored flag, so the message follows unsaved toggles.
    /// </summary>
    private void PageRefresh()
    {
        PWMsg.IsVisible = CheckBoxPwUserActive.IsChecked.Value;

        ProjectFolder.Text = "Project Folder: " + Desktop.Cfg.dat.ProjectFolder;
        ProjectName.Text = "Project Name: " + Core.SysEnv.Dat.ProjectName;
    }

    
}
