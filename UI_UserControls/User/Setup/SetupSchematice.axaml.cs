/*
 * Helps the user work on schematics with KiCad. It stores the folder that holds the KiCad
 * executable, starts that executable, and opens web pages for downloads and a tutorial. The folder
 * is chosen with a dialog, put into Cfg.dat and written to the configuration at once, so the
 * launch button can use it on later runs. Each launch and page open is wrapped in a try block, so
 * a failure only shows a message in Status.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System;
using Avalonia.Interactivity;
using Core;
using dradetro.Desktop;
using Avalonia.Controls.Primitives;
using System.Collections.Generic;
using Avalonia.Threading;
using Avalonia.Input;
using System.Diagnostics;
using Avalonia.Data;
using static Utils.UI;
using Utils;
using System.Linq;
using System.IO.Ports;

namespace dradetro.UI_UserControls.User.Setup;

public partial class Schematics : UserControl
{
    KeyPad keypad;

    public Schematics()
    {
        InitializeComponent();
        KicadFolder.Text = "Kicad Executable Folder: " + Cfg.dat.KicadFolder;
    }

    private void ButtonKiCadSchematic_Click(object sender, RoutedEventArgs e)
    {
        // Without a saved folder there is no path to build, so the launch stops and shows a hint.
        if (string.IsNullOrEmpty(Cfg.dat.KicadFolder))
        {
            Status.Text = "First locate the KiCad Folder (e.g. C:/Program Files/KiCad/8.0/bin)";
            return;
        }
        try
        {
            ProcessStartInfo _procStartInfo = new ProcessStartInfo();
            _procStartInfo.Arguments = "";
            // On Windows, the folder "C:/Program Files/KiCad/8.0/bin" gives "C:/Program
            // Files/KiCad/8.0/bin/Kicad.exe"; on other systems the file name appended is "kicad".
            _procStartInfo.FileName = Cfg.dat.KicadFolder + (OperatingSystem.IsWindows() ? "/Kicad.exe" : "/kicad");
            _procStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            _procStartInfo.CreateNoWindow = true;
            Process.Start(_procStartInfo);      // KiCad runs on its own: the screen does not wait for it
        }
        catch
        {
            Status.Text = "Unable to launch KiCad from application";
        }
    }


    async private void ButtonKiCadFolder_Click(object sender, RoutedEventArgs e)
    {
        OpenFolderDialog dialog = new OpenFolderDialog();
        var folder = await dialog.ShowAsync(MainWindow.mainWindow);

        // A cancelled dialog returns null and leaves the saved folder as it was.
        if (folder != null)
        {
            KicadFolder.Text = "Kicad Executable Folder: " + folder;
            Cfg.dat.KicadFolder = folder;
            Cfg.Write(Cfg.dat);
        }
    }

    private void ButtonDownLoadKiCad_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string url = "https://www.kicad.org/download/";
            // With UseShellExecute, the system opens the address with its default handler instead
            // of starting it as a program.
            var processInfo = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(processInfo);
        }
        catch
        {
            Status.Text = "Unable to Open Site";
        }
    }

    private void ButtonDownLoadLannevioLibrary_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string url = "https://vendor.example/Products/SchematicCapture";
            var processInfo = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(processInfo);
        }
        catch
        {
            Status.Text = "Unable to Open Site";
        }
    }

    private void ButtonKiCadTutorial_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string url = "https://www.youtube.com/watch?v=4Gtd7xY6zS4&list=PLEBQazB0HUyR24ckSZ5u05TZHV9khgA1O&index=4";
            var processInfo = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(processInfo);
        }
        catch
        {
            Status.Text = "Unable to Open Site";
        }
    }
    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Grid g = (Grid)Tag;
        g.Children.Remove(this);
    }
}
