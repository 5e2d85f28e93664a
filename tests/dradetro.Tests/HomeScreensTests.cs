/*
 * Opens the screens behind the home screen's buttons in the headless window, then checks what they
 * show and what they write into the static Core state. Helpers set up RAD zones with digital
 * sensors and feed one temperature to every zone for one engine second. They press buttons by
 * raising Click and read the newest screen as the last child of MainWindow.BaseGrid. The vacation
 * test reloads the modules to see its dates saved. The pass code tests check that the user pass
 * code screen comes first and hands over to the screen asked for.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Core;
using Xunit;

namespace dradetro.Tests
{
    // the screens the home screen's buttons open: master mode, master schedule, vacation, alarm status, system status, user pass code
    public class HomeScreensTests
    {
        // zones 1..n: RAD zones with a digital sensor
        static void Zones(int n)
        {
            // Only zones 0 to n − 1 are set up. Zones from n on keep whatever type they already
            // had.
            Env.Dat.max_zones = n;
            for (int z = 0; z < n; z++)
            {
                Zone.ZonePf[z].Type = Zone.ZnTypeDef.RAD;
                Zone.ZonePf[z].SrcType = Zone.ZnSensorTypeDef.Digital;
            }
        }

        // one heartbeat, every zone's sensor reading t
        static void Tick(int t)
        {
            for (int z = 0; z < Env.Dat.max_zones; z++)
            {
                // The reading goes into channel 0 of each zone, with one Pat per zone on the zone
                // control monitor.
                Zone.T.Ch.T[z, 0] = t;
                ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor.Pat(z);
            }
            TestEngine.Second();
            Dispatcher.UIThread.RunJobs();
        }

        static void Click(Control parent, string name)
        {
            parent.FindControl<Button>(name).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        static Control Top()
        {
            // The newest screen, because every screen is added on top of BaseGrid.
            return (MainWindow.BaseGrid.Children.Last());
        }

        static string[] Texts(Control screen)
        {
            // Collects the Text of every TextBlock below the screen in the logical tree, in tree
            // order.
            return (screen.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text).ToArray());
        }

        [AvaloniaFact]
        public void AllHeatingOffOnModeTurnsEveryZoneDemandOff()
        {
            MainWindow w = TestEngine.Window();
            Zones(2);
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.AllHeatingON);
            // A reading of 18 with all heating on gives a heating demand in both zones.
            Tick(18);
            Assert.True(Zone.ZonePf[0].zHt && Zone.ZonePf[1].zHt);

            Click(w, "MasterMode");
            var mode = Assert.IsType<dradetro.UI_UserControls.User.Master.Mode>(Top());
            Click(mode, "IconMasterAllHtOFF");
            Click(mode, "Exit");
            // Exit removes the Mode screen from BaseGrid.
            Assert.DoesNotContain(mode, MainWindow.BaseGrid.Children);

            // One more second applies the new mode. Both demands drop even though 18 still asked
            // for heat a second earlier.
            Tick(18);
            Assert.Equal(ZoneSchedule.ModeDef.AllHeatingOff, ZoneSchedule.Mode);
            Assert.False(Zone.ZonePf[0].zHt);
            Assert.False(Zone.ZonePf[1].zHt);
            w.Close();
        }

        [AvaloniaFact]
        public void SummerOnMasterScheduleChangesSeasonAndHomeText()
        {
            MainWindow w = TestEngine.Window();
            ZoneSchedule.Season = ZoneSchedule.SeasonDef.Winter;
            // Party's Boost flag is set so the test can check that the screen shows it and that
            // choosing Summer leaves it set.
            ZoneSchedule.Boost[(int)ZoneSchedule.SeasonDef.Party] = true;

            Click(w, "MasterSeason");
            var sch = Assert.IsType<dradetro.UI_UserControls.Master.Schedule>(Top());
            Assert.True(sch.FindControl<CheckBox>("IconSchedPartyCB").IsChecked);
            Click(sch, "IconSchedSummer");
            Click(sch, "Exit");

            Assert.Equal(ZoneSchedule.SeasonDef.Summer, ZoneSchedule.Season);
            Assert.True(ZoneSchedule.Boost[(int)ZoneSchedule.SeasonDef.Party]);
            // The home text changes only after an engine second runs.
            Tick(20);
            Assert.Equal("Schedule: Summer", w.FindControl<TextBlock>("StatusMasterSeason").Text);
            w.Close();
        }

        [AvaloniaFact]
        public void VacationEndBeforeStartIsRefusedAndAValidOneIsSaved()
        {
            MainWindow w = TestEngine.Window();
            DateTime today = Utils.RTC.Now.Date;
            // The stored end day is kept to show that the refused range saves nothing.
            int endDay = ZoneSchedule.VacationEndDay;

            Click(w, "Vacation");
            Control vac = Top();
            vac.FindControl<DatePicker>("VacationStart").SelectedDate = today.AddDays(5);
            vac.FindControl<DatePicker>("VacationEnd").SelectedDate = today.AddDays(2);
            // The message appears as soon as the end is set before the start, without pressing
            // Exit.
            Assert.Equal("The End Date must follow the Start Date.", vac.FindControl<TextBlock>("Msg").Text);
            Click(vac, "Exit");
            Assert.Equal(endDay, ZoneSchedule.VacationEndDay);

            Click(w, "Vacation");
            vac = Top();
            vac.FindControl<DatePicker>("VacationStart").SelectedDate = today.AddDays(2);
            vac.FindControl<DatePicker>("VacationEnd").SelectedDate = today.AddDays(9);
            Click(vac, "Exit");
            Assert.Equal(today.AddDays(9).Day, ZoneSchedule.VacationEndDay);
            // Saving valid dates does not enable the vacation by itself.
            Assert.False(ZoneSchedule.vacationEnable);

            // reopened: the stored dates are shown, and ticking Enable alone is saved
            Click(w, "Vacation");
            vac = Top();
            Assert.Equal(today.AddDays(2), vac.FindControl<DatePicker>("VacationStart").SelectedDate.Value.Date);
            CheckBox enable = vac.FindControl<CheckBox>("VacationCheckbox");
            Dispatcher.UIThread.RunJobs();
            Point p = enable.TranslatePoint(new Point(5, 5), w).Value;
            w.MouseDown(p, MouseButton.Left);
            w.MouseUp(p, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
            Assert.True(enable.IsChecked);
            Click(vac, "Exit");
            // The engine second writes the vacation to its file before the modules are loaded
            // again.
            TestEngine.Second();

            new Modules();
            Modules.Load(false);
            Assert.True(ZoneSchedule.vacationEnable);
            Assert.Equal(today.AddDays(2).Day, ZoneSchedule.VacationStartDay);
            Assert.Equal(today.AddDays(9).Month, ZoneSchedule.VacationEndMonth);

            // once the vacation has started, unticking Enable ends it
            Utils.RTC.Now = today.AddDays(4);
            Click(w, "Vacation");
            vac = Top();
            System.Threading.Thread.Sleep(600);     // a tap of its own, not a double tap with the one before
            EngineeringSetupTests.Tap(w, vac.FindControl<CheckBox>("VacationCheckbox"));
            Click(vac, "Exit");
            Assert.False(ZoneSchedule.vacationEnable);
            w.Close();
        }

        [AvaloniaFact]
        public void AlarmStatusListsAnAlarmAndClearsIt()
        {
            MainWindow w = TestEngine.Window();
            // Alarm 0 is enabled with a message and a trigger time for the status screen to list.
            Alarms.Enable[0] = true;
            Alarms.Msg[0] = "Boiler fault";
            Alarms.TrigDateTime[0] = "07/12/2026 10:00";

            Click(w, "IconAlarm");
            var al = Assert.IsType<dradetro.UI_UserControls.User.Home.AlarmStatus>(Top());
            Assert.Contains("Boiler fault", Texts(al));
            Assert.Contains("07/12/2026 10:00", Texts(al));

            // Each alarm's clear button carries its alarm index as an int Tag, so Tag 0 clears
            // alarm 0.
            Button clr = al.GetLogicalDescendants().OfType<Button>().First(b => b.Tag is int k && k == 0);
            clr.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // These asserts run with no RunJobs, so the clear empties the trigger time and drops
            // the row at once.
            Assert.Equal("", Alarms.TrigDateTime[0]);
            Assert.DoesNotContain("Boiler fault", Texts(al));
            w.Close();
        }

        [AvaloniaFact]
        public void SystemShowsZoneTemperatureAndSetPoint()
        {
            MainWindow w = TestEngine.Window();
            Zones(1);
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.AllHeatingON);
            // A reading of 17 with all heating on is what the System screen should show for zone
            // 0.
            Tick(17);

            Click(w, "Status");
            var sys = Assert.IsType<dradetro.UI_UserControls.Home.System>(Top());
            Dispatcher.UIThread.RunJobs();
            // The temperature is shown in whole degrees with °C.
            Assert.Contains("17°C", Texts(sys));
            Assert.Contains(Zone.ZonePf[0].sp.ToString() + "°C", Texts(sys));

            // The reading of 16 appears on the already open screen, so it refreshes on the engine
            // second.
            Tick(16);
            Assert.Contains("16°C", Texts(sys));
            Click(sys, "Exit");
            w.Close();
        }

        // the user pass code enabled and asked for (its time since the last entry run out)
        static void PassCodeActive(int d1, int d2, int d3, int d4)
        {
            Env.Dat.PwUserEnable = true;
            Env.Dat.PwUserActive = true;
            Env.Dat.UserPasswordTimer = 0;
            // The four digits of the pass code, compared with the screen's four digit combos in
            // order.
            Env.Dat.UserPasswordId1 = d1;
            Env.Dat.UserPasswordId2 = d2;
            Env.Dat.UserPasswordId3 = d3;
            Env.Dat.UserPasswordId4 = d4;
        }

        [AvaloniaFact]
        public void WrongPassCodeKeepsTheScreenClosedAndTheRightOneOpensIt()
        {
            MainWindow w = TestEngine.Window();
            PassCodeActive(1, 2, 3, 4);

            Click(w, "Vacation");
            var pw = Assert.IsType<dradetro.UI_UserControls.Home.UserPassword>(Top());
            ComboBox[] digits = pw.GetLogicalDescendants().OfType<ComboBox>().ToArray();
            // Digit i is SelectedIndex i, so 1, 2, 3, 5 is one digit off the code 1, 2, 3, 4.
            digits[0].SelectedIndex = 1;
            digits[1].SelectedIndex = 2;
            digits[2].SelectedIndex = 3;
            digits[3].SelectedIndex = 5;
            Dispatcher.UIThread.RunJobs();
            Assert.Same(pw, Top());
            // A wrong code keeps the pass code screen on top and leaves the timer at 0.
            Assert.Equal(0, Env.Dat.UserPasswordTimer);

            // Fixing the last digit is enough: the Vacation screen replaces the pass code screen
            // with no confirm press, and the timer starts.
            digits[3].SelectedIndex = 4;
            Dispatcher.UIThread.RunJobs();
            Assert.IsType<dradetro.UI_UserControls.Home.Vacation>(Top());
            Assert.DoesNotContain(pw, MainWindow.BaseGrid.Children);
            Assert.True(Env.Dat.UserPasswordTimer > 0);
            w.Close();
        }

        [AvaloniaFact]
        public void SetupButtonOpensTheSetupMenuAfterTheRightPassCode()
        {
            MainWindow w = TestEngine.Window();
            PassCodeActive(0, 0, 0, 7);

            Click(w, "Setup");
            var pw = Assert.IsType<dradetro.UI_UserControls.Home.UserPassword>(Top());
            // Only the fourth combo is changed; the code's first three digits are 0, matching the
            // combos as they open.
            pw.GetLogicalDescendants().OfType<ComboBox>().ElementAt(3).SelectedIndex = 7;
            Dispatcher.UIThread.RunJobs();
            Assert.IsType<dradetro.UI_UserControls.User.Setup.Setup>(Top());
            w.Close();
        }
    }
}
