/*
 * Keeps a service history as text files in a ServiceRecords folder under the project folder. Until
 * a commission date is stored, only the Commission button is offered. Pressing it records the
 * date, saves a first record and enables record creation. Creating a record names it from the
 * clock and unlocks the text for editing by typing or the keypad; saving writes the text and locks
 * it again. The file list is re-read on opening and after each save, and picking a file loads its
 * text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using System;
using Core;
using static Utils.UI;
using System.IO;
using Utils;
using System.Collections.Generic;
using System.Text;
using Avalonia.Layout;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;

namespace dradetro.UI_UserControls.User.Setup;

public partial class ServiceRecord : UserControl
{
    String ServiceHistoryFolder;

    String[] RecordHistory;

    KeyPad keypad;

    public ServiceRecord()
    {
        InitializeComponent();

        // the records are text files in the project folder
        ServiceHistoryFolder = Path.Combine(Utils.File.cc100folderProjectFolder, "ServiceRecords") + Path.DirectorySeparatorChar;
        // This has no effect when the folder already exists, so reopening the screen keeps the
        // earlier records.
        Directory.CreateDirectory(ServiceHistoryFolder);

        keypad = new KeyPad("", 0, false, true, BaseGrid, 18, 0);
        keypad.HorizontalAlignment = HorizontalAlignment.Left;
        keypad.Changed += Kp_Changed;

        // not commissioned yet: commission first, then records
        Commission.IsVisible = string.IsNullOrEmpty(SysEnv.Dat.CommissionDate);
        CreateRecord.IsEnabled = !Commission.IsVisible;

        RefreshRecords();
    }

    private void Commission_Click(object sender, RoutedEventArgs e)
    {
        ((Button)sender).IsVisible = false;

        // Stored as day/month/year; on later openings, a non-empty value hides the Commission
        // button.
        SysEnv.Dat.CommissionDate = Utils.RTC.Now.ToString("dd/MM/yyyy");

        System.DateTime dt = Utils.RTC.Now;

        // The name comes from the clock, with day and month unpadded and the time parts padded to
        // two digits, so 9:07:03 becomes "09.07.03" before ".txt".
        RecordName.Text = dt.Day.ToString() + "-" + dt.Month.ToString() + "-" + dt.Year.ToString() + " " + dt.Hour.ToString("D2") + "." + dt.Minute.ToString("D2") + "." + dt.Second.ToString("D2") + ".txt"; ;
        keypad.Text = "";
        if (RecordText.Text.Length > 0)
        {
            // Text typed before commissioning is kept after the commission date.
            RecordText.Text = "Commission Date: " + SysEnv.Dat.CommissionDate + " - " + RecordText.Text;
        }
        else
        {
            RecordText.Text = "Commission Date: " + SysEnv.Dat.CommissionDate;
        }
        // Called directly with null arguments, which SaveRecord_Click does not use.
        SaveRecord_Click(null, null);

        CreateRecord.IsEnabled = true;
        // Raises the SysEnv file-write request for the new commission date.
        SysEnv.module.IsfileWriteReq = true;

    }
    private void CreateRecord_Click(object sender, RoutedEventArgs e)
    {

        System.DateTime dt = Utils.RTC.Now;

        RecordName.Text = dt.Day.ToString() + "-" + dt.Month.ToString() + "-" + dt.Year.ToString() + " " + dt.Hour.ToString("D2") + "." + dt.Minute.ToString("D2") + "." + dt.Second.ToString("D2") + ".txt"; ;
        keypad.Text = "";
        RecordText.Text = "";
        RecordText.IsEnabled = true;
        SaveRecord.IsEnabled = true;

    }
    private void SaveRecord_Click(object sender, RoutedEventArgs e)
    {
        System.DateTime dt = Utils.RTC.Now;
        try
        {
            byte[] b = System.Text.Encoding.ASCII.GetBytes(RecordText.Text);
            // FileMode.Create replaces any file with the same name, such as a second record saved
            // within the same second.
            FileStream rf = new FileStream(ServiceHistoryFolder + RecordName.Text, FileMode.Create, FileAccess.Write);
            BinaryWriter br = new BinaryWriter(rf);
            br.Write(b, 0, b.Length);
            br.Close();
            rf.Close();

            Status.Text = RecordName.Text + " Saved.";
            // The text is locked only on success; after a failure it stays editable for another
            // try.
            RecordText.IsEnabled = false;
            SaveRecord.IsEnabled = false;
        }
        catch
        {
            Status.Text = "Unable to save " + RecordName.Text;
        }
        RefreshRecords();
    }
    private void RefreshRecords()
    {
        CommissionDate.Text = "Commission Date : " + SysEnv.Dat.CommissionDate;
        RecordHistory = Directory.GetFiles(ServiceHistoryFolder);

        ListBox lst = this.FindControl<ListBox>("ListRecords");

        List<string> names = new List<string>();

        if (RecordHistory.Length != 0)
        {
            for (int i = 0; i < RecordHistory.Length; i++)
            {
                Int32 j;
                j = RecordHistory[i].Length - 1;
                // Scans back from the last character to the final directory separator and keeps
                // what follows, so ".../ServiceRecords/x.txt" gives "x.txt".
                do
                {
                    j--;
                } while ((j > 0) && (RecordHistory[i][j] != Path.DirectorySeparatorChar));
                names.Add((RecordHistory[i].Substring(j + 1)));
            }
            // The list source is replaced only when files exist.
            lst.ItemsSource = names;

            Status.Text = RecordHistory.Length.ToString() + " records in History";
        }
        else
        {
            Status.Text = "No Records in History";
        }
    }
    private void ListRecords_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ListBox lb = (ListBox)sender;
        // When the selection is cleared there is nothing to load.
        if (lb.SelectedItem == null)
        {
            return;
        }
        RecordName.Text = (String)lb.SelectedItem;
        try
        {
            FileStream rf = new FileStream(ServiceHistoryFolder + RecordName.Text, FileMode.Open, FileAccess.Read);
            Byte[] b = Utils.File.ReadAllBytes(rf);
            rf.Close();
            RecordText.Text = Encoding.ASCII.GetString(b);

            Status.Text = "";
        }
        catch
        {
            Status.Text = "Unable to read " + RecordName.Text;
        }
    }
    private void Kp_Changed(string txt, int tag)
    {
        // Keypad input reaches the record only while it is being edited, between Create and a
        // successful save.
        if (RecordText.IsEnabled == true)
        {
            RecordText.Text = txt;
        }
    }
    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Grid g = (Grid)Tag;
        g.Children.Remove(this);
    }
}
