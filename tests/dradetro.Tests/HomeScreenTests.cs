/*
 * Starts the program's own App headless for every test in the assembly, then checks the home
 * screen's status texts and buttons against the static Core state. TestApp gives the run its own
 * HOME folder, so settings and project files land in a new temporary folder. Each test builds a
 * window with TestEngine.Window and sets module state directly. Heartbeat then runs one engine
 * second and the dispatcher, so the window shows that state before it is read.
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
using Avalonia.Threading;
using Core;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(dradetro.Tests.TestApp))]

namespace dradetro.Tests
{
    // the program's own App, headless, with its settings and project folder in a fresh home folder
    public class TestApp
    {
        public static AppBuilder BuildAvaloniaApp()
        {
            // HOME is set before the builder is returned, and so before App starts, with a new
            // folder name each run.
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "dradetro-home-" + Guid.NewGuid().ToString("N")));
            // Skia draws (the sheets render to PDF pages with RenderTargetBitmap)
            return (AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false }));
        }
    }

    public class HomeScreenTests
    {
        static void Heartbeat()
        {
            // The engine second updates the state, and RunJobs applies the UI updates queued from
            // it before any text is read.
            TestEngine.Second();
            Dispatcher.UIThread.RunJobs();
        }

        static void Click(Window w, string name)
        {
            // Click is raised straight on the named window button, without pointer input.
            w.FindControl<Button>(name).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        [AvaloniaFact]
        public void ShowsMasterModeAndSeasonAndFollowsChanges()
        {
            MainWindow w = TestEngine.Window();
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.Schedule);
            ZoneSchedule.Season = ZoneSchedule.SeasonDef.Winter;
            Heartbeat();
            Assert.Equal("Mode: Schedule", w.FindControl<TextBlock>("StatusMasterMode").Text);
            Assert.Equal("Schedule: Winter", w.FindControl<TextBlock>("StatusMasterSeason").Text);

            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.AllHeatingOff);
            ZoneSchedule.Season = ZoneSchedule.SeasonDef.Summer;
            Heartbeat();
            Assert.Equal("Mode: Heating Off", w.FindControl<TextBlock>("StatusMasterMode").Text);
            Assert.Equal("Schedule: Summer", w.FindControl<TextBlock>("StatusMasterSeason").Text);
            w.Close();
        }

        [AvaloniaFact]
        public void DhwTapTogglesTheDhwZone()
        {
            MainWindow w = TestEngine.Window();
            Env.Dat.max_zones = 1;
            Zone.ZonePf[0].Type = Zone.ZnTypeDef.DHW;
            Zone.ZonePf[0].NrmlMode = Zone.ZnNrmlModeDef.Schedule;
            Heartbeat();
            Button dhw = w.FindControl<Button>("DHW");
            Assert.True(dhw.IsVisible);

            // (5, 5) lies just inside the button's top-left corner and is turned into window
            // coordinates. A press and release there is one tap.
            Point p = dhw.TranslatePoint(new Point(5, 5), w).Value;
            w.MouseDown(p, MouseButton.Left);
            w.MouseUp(p, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(Zone.ZnNrmlModeDef.Boost, Zone.ZonePf[0].NrmlMode);

            System.Threading.Thread.Sleep(600);     // a second tap, not a double tap
            w.MouseDown(p, MouseButton.Left);
            w.MouseUp(p, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
            // The second tap only has to leave Boost; the mode it returns to is not checked.
            Assert.NotEqual(Zone.ZnNrmlModeDef.Boost, Zone.ZonePf[0].NrmlMode);
            w.Close();
        }

        [AvaloniaFact]
        public void UnpaidScreenButtonOpensNothing()
        {
            MainWindow w = TestEngine.Window();
            Env.Dat.PymtEnable = true;
            // Payment is enabled with the paid month set one before the current month. In January
            // this gives 0.
            Env.Dat.PymtMonth = Utils.RTC.Now.Month - 1;
            Heartbeat();
            // The child count is taken before the click, so the check after it proves that no
            // screen was added.
            int children = MainWindow.BaseGrid.Children.Count;
            Click(w, "MasterMode");
            Assert.Equal("Pending Payment", w.FindControl<TextBlock>("StatusMsg").Text);
            Assert.Equal(children, MainWindow.BaseGrid.Children.Count);
            w.Close();
        }

        [AvaloniaFact]
        public void ActivePassCodeOpensThePasswordScreenFirst()
        {
            MainWindow w = TestEngine.Window();
            // The pass code is enabled and active with its timer at 0, so it is asked for.
            Env.Dat.PwUserEnable = true;
            Env.Dat.PwUserActive = true;
            Env.Dat.UserPasswordTimer = 0;

            // the DHW boost, which opens no screen, waits for the pass code too
            Env.Dat.max_zones = 1;
            Zone.ZonePf[0].Type = Zone.ZnTypeDef.DHW;
            Zone.ZonePf[0].NrmlMode = Zone.ZnNrmlModeDef.Schedule;
            Heartbeat();
            EngineeringSetupTests.Tap(w, w.FindControl<Button>("DHW"));
            // The DHW mode is still Schedule, so the tap's boost was held back by the pass code.
            Assert.Equal(Zone.ZnNrmlModeDef.Schedule, Zone.ZonePf[0].NrmlMode);

            Click(w, "MasterMode");
            Control top = MainWindow.BaseGrid.Children.Last();
            Assert.IsType<dradetro.UI_UserControls.Home.UserPassword>(top);
            w.Close();
        }
    }
}
