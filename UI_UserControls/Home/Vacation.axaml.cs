/*
 * Vacation-mode settings screen: it loads the vacation start date, end date and enable flag from
 * ZoneSchedule into the pickers and checkbox, and writes them back when the screen is closed. Date
 * edits and control taps set the prameterChanged flag, and Exit_Click reads it to decide whether
 * to commit anything. IsError checks the dates against the real-time clock's current day, shows a
 * message in Msg, and gates both the change flag and the full write.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using dradetro.UI_UserControls.User.Setup;
using Core;
using Utils;

namespace dradetro.UI_UserControls.Home;

public partial class Vacation : UserControl
{
    //==================================================================
    // Vacation Mode
    //==================================================================
    
    private bool init;
    
    /// <summary>
    /// Becomes true only after a valid date edit or a tap on a control; Exit_Click commits nothing
    /// while it stays false.
    /// </summary>
    private bool prameterChanged = false;

    //=======================================================
    // explicit instatiation
    //=======================================================
    public Vacation()
    {
        InitializeComponent();

        VacationStart.SelectedDate = new global::System.DateTimeOffset(new global::System.DateTime(ZoneSchedule.VacationStartYear, ZoneSchedule.VacationStartMonth, ZoneSchedule.VacationStartDay));
        VacationEnd.SelectedDate = new global::System.DateTimeOffset(new global::System.DateTime(ZoneSchedule.VacationEndYear, ZoneSchedule.VacationEndMonth, ZoneSchedule.VacationEndDay));
        VacationCheckbox.IsChecked = ZoneSchedule.vacationEnable;
        // Cleared after the pickers are filled, so opening and closing the screen with no edits
        // requests no config write.
        prameterChanged = false;
    }
    
    //=======================================================
    // UI Inputs
    //=======================================================
    
    private void Vacation_SelectedDateChanged(object sender, DatePickerSelectedValueChangedEventArgs e)
    {
        // An edit that leaves the dates invalid does not mark the form as changed, though Msg
        // still shows the error.
        if(!IsError())
        {
            prameterChanged = true;
        }
    }

    private void IconSchedule_Click(object sender, RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Zone.ZnSchedule(4,true), 0, 0);
    }
    
    private void Ctrl_Tapped(object? sender, RoutedEventArgs e)
    {
        prameterChanged = true;
    }
    
    //=======================================================
    // Write_Config
    //=======================================================
    private void Exit_Click(object? sender, RoutedEventArgs e)
    {
        // The dates are saved only when they pass IsError, and the enable flag is saved with them.
        if(prameterChanged && !IsError())
        {
            ZoneSchedule.VacationStartYear = VacationStart.SelectedDate.Value.Year;
            ZoneSchedule.VacationStartMonth = (byte)VacationStart.SelectedDate.Value.Month;
            ZoneSchedule.VacationStartDay = (byte)VacationStart.SelectedDate.Value.Day;
            
            ZoneSchedule.VacationEndYear = VacationEnd.SelectedDate.Value.Year;
            ZoneSchedule.VacationEndMonth = (byte)VacationEnd.SelectedDate.Value.Month;
            ZoneSchedule.VacationEndDay = (byte)VacationEnd.SelectedDate.Value.Day;
            
            ZoneSchedule.vacationEnable = VacationCheckbox.IsChecked.Value;
            
            ZoneSchedule.module.IsfileWriteReq = true;
        }
        else if(prameterChanged && VacationCheckbox.IsChecked != true)
        {
            // With invalid dates and the checkbox cleared, only the disable is saved. For example,
            // a start date of yesterday with the box unchecked turns vacation off and keeps the
            // stored dates.
            ZoneSchedule.vacationEnable = false;
            
            ZoneSchedule.module.IsfileWriteReq = true;
        }
     
        // Runs on every exit path, whether or not anything was saved, before the control removes
        // itself from the Grid held in Tag.
        Modules.IsDisableWrite = false;
        ((Grid)Tag!).Children.Remove(this);
    }
    
    private void Help_Click(object? sender, RoutedEventArgs e)
    {

        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new VacationHelp(), 0, 0);
    }

    bool IsError()
    {
        // Starts as true so that both message branches and the catch report an error. Only the
        // fully valid path clears it.
        bool Error = true;
        try
        {
            
            global::System.DateTime dtyyyymmdd = new global::System.DateTime(VacationStart.SelectedDate.Value.Year,VacationStart.SelectedDate.Value.Month,VacationStart.SelectedDate.Value.Day);
            global::System.DateTime dtyyyymmdd2 = new global::System.DateTime(VacationEnd.SelectedDate.Value.Year,VacationEnd.SelectedDate.Value.Month,VacationEnd.SelectedDate.Value.Day);
            global::System.DateTime dt = RTC.Now;
            // The time of day is dropped so that a start date of today passes. With the clock at
            // 15:00 on the 10th, a start on the 10th is not earlier than Today.
            global::System.DateTime Today = new global::System.DateTime(dt.Year, dt.Month, dt.Day);
            if(dtyyyymmdd < Today)
            {
                Msg.Text = "The Start Date cannot precede Today's Date.";
            }
            else if(dtyyyymmdd2 < dtyyyymmdd)
            {
                Msg.Text = "The End Date must follow the Start Date.";
            }
            else
            {
                Msg.Text = "";
                Error = false;
            }
        }
        catch
        {
            // Reached when a picker has no date, because reading Value on an empty nullable
            // throws.
            Msg.Text = "Invalid Vacation Dates";
        }
      
        return Error;
    }
}
