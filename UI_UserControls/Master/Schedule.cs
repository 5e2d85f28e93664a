/*
 * Shows a season-schedule screen where the user picks the active season and sets a boost checkbox
 * for each of six seasons. The constructor copies the current season and the `Boost` flags from
 * the shared `ZoneSchedule` state into the controls. Clicks change only the local `season` field
 * and the `parmChanged` flag. `Exit_Click` writes everything back to `ZoneSchedule` only when
 * `parmChanged` is set, then removes the screen from its parent grid.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Collections.Generic;
using Core;
using static Core.ZoneSchedule;
using Avalonia.Media;

namespace dradetro.UI_UserControls.Master
{
    public partial class Schedule : UserControl
    {
        public event ScreenClosing ScreenClosing;

        // UI Section ********************************************| Prototype

        // Screen nodes - need to be allocated for each screen:


        // Methods
        public Schedule()
        {
             InitializeComponent();  //   Required method

             // The working copy of the season lives in the local field, so icon clicks do not
             // touch `ZoneSchedule` until Exit.
             season = ZoneSchedule.Season;
             // `Boost` is indexed by the integer value of each `SeasonDef`, so each checkbox is
             // paired with its season's slot.
             IconSchedCustomCB.IsChecked = ZoneSchedule.Boost[(int)SeasonDef.Custom];
             IconSchedWinterEconomyCB.IsChecked = ZoneSchedule.Boost[(int)SeasonDef.WinterEco];
             IconSchedPartyCB.IsChecked = ZoneSchedule.Boost[(int)SeasonDef.Party];
             IconSchedSummerCB.IsChecked = ZoneSchedule.Boost[(int)SeasonDef.Summer];
             IconSchedVacationCB.IsChecked = ZoneSchedule.Boost[(int)SeasonDef.Vacation];
             IconSchedWinterCB.IsChecked = ZoneSchedule.Boost[(int)SeasonDef.Winter];
             RefreshUI();
        }

        // Private Methods ***************************************| Distinguish from

        bool parmChanged;

        private void Icon_Click(object sender, RoutedEventArgs e)
        {
            // The button's `Tag` holds the season number as text, which is parsed and cast through
            // byte to `SeasonDef`, e.g. a `Tag` of "2" becomes `(SeasonDef)2`; a non-numeric `Tag`
            // makes `int.Parse` throw.
            SeasonDef seas = (SeasonDef)(byte)int.Parse(((Button)sender).Tag.ToString());
            // This is set even when the same season is clicked again, so Exit then rewrites the
            // unchanged values.
            parmChanged = true;

            season = seas;
            RefreshUI();
        }

        private void IconSched_Click(object sender, RoutedEventArgs e)
        {
            // This opens a zone schedule screen on `BaseGrid` for the season number in the
            // button's `Tag`.
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Zone.ZnSchedule(int.Parse(((Button)sender).Tag.ToString()), true), 0, 0);
        }
       
        private void CheckBoxSched_Tapped(object sender, RoutedEventArgs e)
        {
            // Only the dirty flag is set here; the checkbox states are read at Exit.
            parmChanged = true;
        }
 
        Core.ZoneSchedule.SeasonDef season;
        /// <summary>
        /// Each of the six icons gets a white border if it matches `season` and a transparent one
        /// otherwise, so at most one icon appears highlighted.
        /// </summary>
        private void RefreshUI()
        {
            // Summer
            if(season == SeasonDef.Summer)
                IconSchedSummer.BorderBrush = new SolidColorBrush(Colors.White, 1);
            else
                IconSchedSummer.BorderBrush = new SolidColorBrush(Colors.Transparent, 1);
            // Winter
            if (season == SeasonDef.Winter)
                IconSchedWinter.BorderBrush = new SolidColorBrush(Colors.White, 1);
            else
                IconSchedWinter.BorderBrush = new SolidColorBrush(Colors.Transparent, 1);
            // Vacation
            if (season == SeasonDef.Vacation)
                IconSchedVacation.BorderBrush = new SolidColorBrush(Colors.White, 1);
            else
                IconSchedVacation.BorderBrush = new SolidColorBrush(Colors.Transparent, 1);
            // Party
            if (season == SeasonDef.Party)
                IconSchedParty.BorderBrush = new SolidColorBrush(Colors.White, 1);
            else
                IconSchedParty.BorderBrush = new SolidColorBrush(Colors.Transparent, 1);
            // WinterEco
            if (season == SeasonDef.WinterEco)
                IconSchedWinterEconomy.BorderBrush = new SolidColorBrush(Colors.White, 1);
            else
                IconSchedWinterEconomy.BorderBrush = new SolidColorBrush(Colors.Transparent, 1);
            // Custom
            if (season == SeasonDef.Custom)
                IconSchedCustom.BorderBrush = new SolidColorBrush(Colors.White, 1);
            else
                IconSchedCustom.BorderBrush = new SolidColorBrush(Colors.Transparent, 1);
       }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            if (parmChanged)
            {
                ZoneSchedule.Season = season;

                // Casting the nullable `IsChecked` to bool throws if a checkbox is in the
                // indeterminate (null) state.
                ZoneSchedule.Boost[(int)SeasonDef.Custom]     = (bool)IconSchedCustomCB.IsChecked;
                ZoneSchedule.Boost[(int)SeasonDef.WinterEco]  = (bool)IconSchedWinterEconomyCB.IsChecked;
                ZoneSchedule.Boost[(int)SeasonDef.Party]      = (bool)IconSchedPartyCB.IsChecked;
                ZoneSchedule.Boost[(int)SeasonDef.Summer]     = (bool)IconSchedSummerCB.IsChecked;
                ZoneSchedule.Boost[(int)SeasonDef.Vacation] = (bool)IconSchedVacationCB.IsChecked;
                ZoneSchedule.Boost[(int)SeasonDef.Winter] = (bool)IconSchedWinterCB.IsChecked;
                // This flags the schedule module so that the new values get written to file.
                ZoneSchedule.module.IsfileWriteReq = true;
            }
            // `IsDisableWrite` is cleared whether or not anything changed; the following removal
            // requires `Tag` to hold the parent `Grid`.
            Core.Modules.IsDisableWrite = false;
            ((Grid)this.Tag).Children.Remove(this);//    Close/Dispose of current screen after saving selections, etc.

        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // This stacks the help screen on `BaseGrid` over this screen, which stays open.
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new User.Master.MasterScheduleHelp(), 0, 0);
        }
    }
}
