/*
 * Lets the user set the real-time clock with a date picker and two combo boxes for hour and
 * minute. The constructor reads RTC.Now once, drops the seconds, and preselects the controls from
 * that time. Exit builds a new time from the controls. It writes that time back, and flags every
 * zone schedule for refresh, only when it differs from the time read at opening. The parent Grid
 * must be in Tag, because closing removes the control from it.
 */
using Utils;
using Avalonia.Controls;
using System;
using Avalonia.Interactivity;
using static Utils.UI;

namespace dradetro.UI_UserControls.User.Setup
{

    public partial class DateTime : UserControl
    {

        comboBox ComboBoxTimeHr;
        comboBox ComboBoxTimeMin;


        public event ScreenClosing ScreenClosing;

        System.DateTime Current_dt;

        public DateTime()
        {
            InitializeComponent();

            // the clock as it is when the screen opens: Exit sets the clock only if the user changed it
            System.DateTime now = RTC.Now;
            Current_dt = new System.DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            PresentDatePicker.SelectedDate = new System.DateTimeOffset(Current_dt);
            // The index of each box is the value itself, so index 0 is hour 0 or minute 0; Exit
            // reads SelectedIndex directly as the hour and minute.
            ComboBoxTimeHr = new comboBox(BaseGrid, 16, 8, new System.Collections.Generic.List<string>(time), Current_dt.Hour, GridType.IUser);
            ComboBoxTimeMin = new comboBox(BaseGrid, 16, 15, ListIdx(60, false), Current_dt.Minute, GridType.IUser);
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            System.DateTime newtime = new System.DateTime(PresentDatePicker.SelectedDate.Value.Year,PresentDatePicker.SelectedDate.Value.Month,
                PresentDatePicker.SelectedDate.Value.Day,ComboBoxTimeHr.SelectedIndex,ComboBoxTimeMin.SelectedIndex,0);

            // Only the date, hour and minute are compared, since seconds are zero on both sides.
            // Opened at 10:30 and left on hour 10, minute 30, nothing is written.
            if (Current_dt.Year != newtime.Year || Current_dt.Month != newtime.Month || Current_dt.Day != newtime.Day ||  Current_dt.TimeOfDay.Hours != newtime.TimeOfDay.Hours 
                || Current_dt.TimeOfDay.Minutes != newtime.TimeOfDay.Minutes) 
            {
                Core.ZoneSchedule.ScheduleRefreshAll = true;
                RTC.Now = newtime;
            }
            Grid g = (Grid)Tag;
            g.Children.Remove(this);
            
        }
    }
}
