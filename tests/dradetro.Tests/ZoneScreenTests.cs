/*
 * Headless Avalonia tests that drive the zone screens with clicks and combo selections, then check
 * the shared static state in Zone, ZoneSchedule and Env. Each test calls Open first, which starts
 * the engine and sets up two RAD zones before the home window is built. A test then reaches a
 * screen from the home screen or through OpenZoneScreen, acts on it, and leaves through Exit,
 * which asserts the screen is gone and saves are allowed. The top screen is the last child of
 * MainWindow.BaseGrid, so queued dispatcher jobs are run before any screen is looked up.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Core;
using dradetro.UI_UserControls;
using dradetro.UI_UserControls.Zone;
using Xunit;

namespace dradetro.Tests
{
    // the zone screens, opened from the home screen's Zones button and moved between with the zone controls
    public class ZoneScreenTests
    {
        // the engine as App starts it, two RAD zones with digital sensors, and the home screen
        static MainWindow Open()
        {
            TestEngine.Start();
            // max_zones and both profiles are set before MainWindow is constructed, so the screens
            // are built only after this state is in place.
            Env.Dat.max_zones = 2;
            for (int z = 0; z < 2; z++)
            {
                Zone.ZonePf[z].Type = Zone.ZnTypeDef.RAD;
                Zone.ZonePf[z].SrcType = Zone.ZnSensorTypeDef.Digital;
            }
            TestEngine.Second();        // the engine's first second, given at once by App's timer (the zone screens read its schedule state)
            MainWindow w = new MainWindow();
            w.Show();
            return (w);
        }

        static void Click(Control parent, string name)
        {
            // the click event is raised directly, with no pointer input; RunJobs then runs what
            // the handler queued on the UI thread, so the next lookup sees any screen it opened.
            parent.FindControl<Button>(name).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        // the screen on top of the home screen
        static T Top<T>() where T : Control
        {
            Dispatcher.UIThread.RunJobs();
            // IsType fails the test unless the last child is exactly T, and returns that child
            // already cast.
            return (Assert.IsType<T>(MainWindow.BaseGrid.Children.Last()));
        }

        // the home screen's Zones button, then a zone control button
        static T OpenZoneScreen<T>(MainWindow w, string zoneCtrl) where T : Control
        {
            Click(w, "ZoneSP");
            ZnSetpoint sp = Top<ZnSetpoint>();
            Click(sp.FindControl<ZoneCtrls>("ZoneControls"), zoneCtrl);
            // the set point screen must be removed when a zone control opens another screen, so
            // that only the new screen sits on top.
            Assert.DoesNotContain(sp, MainWindow.BaseGrid.Children);
            return (Top<T>());
        }

        // the zone controls' Exit: back to the home screen, saves allowed again
        static void Exit(Control screen)
        {
            Click(screen.FindControl<ZoneCtrls>("ZoneControls"), "ZnExit");
            Assert.DoesNotContain(screen, MainWindow.BaseGrid.Children);
            Assert.False(Modules.IsDisableWrite);
        }

        // the comboBox a screen placed at (row, col)
        static ComboBox ComboAt(Control screen, int row, int col)
        {
            Grid grid = screen.FindControl<Grid>("BaseGrid");
            // First throws when no combo sits at that cell, so a combo moved in the layout fails
            // the test instead of giving null.
            return (grid.Children.OfType<ComboBox>().First(c => Grid.GetRow(c) == row && Grid.GetColumn(c) == col));
        }

        [AvaloniaFact]
        public void SetPointUpRaisesByOneStepUpToTheTypesMaximum()
        {
            MainWindow w = Open();
            int max = Zone.SpMax(Zone.ZnTypeDef.RAD);
            // starting one below the maximum means the first SpInc reaches it and the second must
            // leave it there, e.g. with a maximum of 30: 29, then 30, then still 30.
            Zone.ZonePf[0].sp = max - 1;
            Click(w, "ZoneSP");
            ZnSetpoint sp = Top<ZnSetpoint>();
            Assert.Equal((max - 1).ToString(), sp.FindControl<TextBlock>("ZnSP").Text);     // the screen has shown its zone

            Click(sp, "SpInc");
            Assert.Equal(max, Zone.ZonePf[0].sp);
            // the model is checked straight after the click, but the text is read only after
            // running jobs again, in case its refresh was queued.
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(max.ToString(), sp.FindControl<TextBlock>("ZnSP").Text);
            Click(sp, "SpInc");
            Assert.Equal(max, Zone.ZonePf[0].sp);
            Exit(sp);
            w.Close();
        }

        [AvaloniaFact]
        public void TimeSlotStartHourChangesTheZonesScheduleAndRequestsASave()
        {
            MainWindow w = Open();
            ZnSchedule sch = OpenZoneScreen<ZnSchedule>(w, "ZnSchedule");
            // the flag is cleared after the screen has opened, so a request seen later can only
            // come from the combo change.
            ZoneSchedule.module.IsfileWriteReq = false;

            // the test treats the combo's index as the hour itself: a start of 6 gives 7, index 7
            // is selected, and hr_start must then read 7.
            int hr = ZoneSchedule.SchdOnTime[0, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[0].hr_start + 1;
            ComboAt(sch, 9, 14).SelectedIndex = hr;     // slot 1's start hour, an hour later
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(hr, ZoneSchedule.SchdOnTime[0, ZoneSchedule.UISnIdx, ZoneSchedule.UIDayIdx].OnTime[0].hr_start);
            Assert.True(ZoneSchedule.module.IsfileWriteReq);
            Exit(sch);
            w.Close();
        }

        [AvaloniaFact]
        public void CopyPastesZone1sScheduleToZone2()
        {
            MainWindow w = Open();
            Env.Dat.Schedule = Env.ScheduleDef._7_day;
            // the season is read once, and the same sn addresses both zones' entries below.
            int sn = (int)ZoneSchedule.Season;
            ZnSchedule sch = OpenZoneScreen<ZnSchedule>(w, "ZnSchedule");
            int day = ZoneSchedule.UIDayIdx;
            ZoneSchedule.SchdOnTime[0, sn, day].Pts = 1;
            // zone 1's profile is written after the screen opens, into the day the screen shows.
            ZoneSchedule.SchdOnTime[0, sn, day].OnTime[0] = new ZoneSchedule.SchedDef { sp = 25, hr_start = 6, min_start = 30, hr_end = 8, min_end = 15 };

            Click(sch, "IconCopyZnToZn");
            ZnScheduleCopy copy = Top<ZnScheduleCopy>();
            Grid grid = copy.FindControl<Grid>("BaseGrid");
            // the screen's day index picks the label from this list, e.g. UIDayIdx 1 ticks "Mon".
            grid.Children.OfType<CheckBox>().First(c => (string)c.Content == new[] { "Sun", "Mon", "Tue", "Wed", "Thur", "Fri", "Sat" }[day]).IsChecked = true;
            grid.Children.OfType<CheckBox>().First(c => (string)c.Content == Zone.LabelGet(1)).IsChecked = true;
            ZoneSchedule.module.IsfileWriteReq = false;
            Click(copy, "Paste");

            Assert.DoesNotContain(copy, MainWindow.BaseGrid.Children);
            Assert.Equal(1, ZoneSchedule.SchdOnTime[1, sn, day].Pts);
            // Assert.Equal compares the two OnTime arrays item by item, so each slot must match.
            Assert.Equal(ZoneSchedule.SchdOnTime[0, sn, day].OnTime, ZoneSchedule.SchdOnTime[1, sn, day].OnTime);
            Assert.True(ZoneSchedule.module.IsfileWriteReq);
            Exit(sch);
            w.Close();
        }

        [AvaloniaFact]
        public void AdvancedSettingIsInTheZoneProfileAfterExit()
        {
            MainWindow w = Open();
            ZnAdv adv = OpenZoneScreen<ZnAdv>(w, "ZnAdv");
            Zone.module.IsfileWriteReq = false;

            // with the type's minimum m, index 3 must give sp_default m + 3; this is checked only
            // after Exit, as the test's name sets out.
            ComboAt(adv, 6, 10).SelectedIndex = 3;      // default set point: the 4th from the type's minimum
            Exit(adv);

            Assert.Equal(Zone.SpMin(Zone.ZnTypeDef.RAD) + 3, Zone.ZonePf[0].sp_default);
            Assert.True(Zone.module.IsfileWriteReq);
            w.Close();
        }

        [AvaloniaFact]
        public void NextZoneButtonMovesTheSetPointScreenToZone2()
        {
            MainWindow w = Open();
            // called before the screen opens, so its mode combo is built with the extra entry and
            // lists eight names.
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.AllHeatingON);      // the zones' Constant_On offered too
            Click(w, "ZoneSP");
            ZnSetpoint sp = Top<ZnSetpoint>();
            Assert.Equal(0, Zone.ZnIdx);
            Assert.Equal(new[] { "Schedule", "SchHt_AutoCl", "Off_for_Today", "Boost", "On_for_2Hr", "On_for_3Hr", "Disable", "Constant_On" }, ComboAt(sp, 7, 3).Items.Cast<string>());   // the modes under the engine's names

            Click(sp.FindControl<ZoneSelect>("ZoneSelect"), "ZnRight");
            Dispatcher.UIThread.RunJobs();
            // ZnRight moves the shared Zone.ZnIdx from 0 to 1, and the header shows the zone's
            // number, counted from 1, then its label.
            Assert.Equal(1, Zone.ZnIdx);
            Assert.Equal("Zn2 " + Zone.ZonePf[1].label, sp.FindControl<TextBlock>("ZnHeader").Text);
            Exit(sp);
            w.Close();
        }
    }
}
