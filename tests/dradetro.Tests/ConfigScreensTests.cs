/*
 * Opens screens of the Advanced setup menu on MainWindow.BaseGrid over an engine started by
 * TestEngine.Window. The tests set values through the screens' combo boxes, buttons and check
 * boxes, then leave through each screen's Exit button. They check the engine's static state
 * afterwards, and some create a new Modules and call Load(false) to prove the value was saved to
 * the project folder. Controls without names are located by their grid row and column, so these
 * tests depend on each screen's layout. TestEngine.Second runs one engine second, which is also
 * when pending file writes happen.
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
using Adv = dradetro.UI_UserControls.Setup.Engineering.Advanced;

namespace dradetro.Tests
{
    // the configuration and system screens of the Advanced setup menu, opened as its buttons open them, over the running program
    public class ConfigScreensTests
    {
        // as the Advanced menu's handlers do
        static T Open<T>(T screen) where T : UserControl
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, screen, 0, 0);
            Dispatcher.UIThread.RunJobs();
            return (screen);
        }

        // the control the screen made at (row, column) of its grid
        static T At<T>(Control screen, int row, int col) where T : Control
        {
            // Returns the first logical descendant of type T at that row and column. If none
            // exists, First throws InvalidOperationException, so a changed screen layout fails the
            // test here.
            return (screen.GetLogicalDescendants().OfType<T>().First(c => Grid.GetRow(c) == row && Grid.GetColumn(c) == col));
        }

        static void Pick(ComboBox cb, int idx)
        {
            cb.SelectedIndex = idx;
            Dispatcher.UIThread.RunJobs();
        }

        static void Press(Button b)
        {
            b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        static void Exit(Control screen)
        {
            // Finds the first button with a TextBlock reading "Exit" among its descendants and
            // presses it.
            Press(screen.GetLogicalDescendants().OfType<Button>().First(b => b.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text == "Exit")));
        }

        static void Tap(Window w, Control c)
        {
            // Taps 5 units inside the control's top-left corner, converted to window coordinates.
            // Unlike the centre tap in the alarms tests, it does not pump before measuring, so the
            // control must already be laid out.
            Point p = c.TranslatePoint(new Point(5, 5), w).Value;
            w.MouseDown(p, MouseButton.Left);
            w.MouseUp(p, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
        }

        static void Heartbeat()
        {
            TestEngine.Second();
            Dispatcher.UIThread.RunJobs();
        }

        [AvaloniaFact]
        public void EnvironmentLimitIsSavedOnExit()
        {
            MainWindow w = TestEngine.Window();
            // Schedule and offline state are set before the screen opens, so the test can show
            // that Exit keeps them while saving MaxSp.
            Env.Dat.Schedule = Env.ScheduleDef.s52Day;
            Env.Dat.HeatingOffLineState = Env.OffLineStateDef.ForceOff;
            var env = Open(new Adv.Configuration.Environment.Config());

            // The test expects the selected index to become MaxSp directly: index 28 stores 28.
            Pick(env.FindControl<ComboBox>("SpMax"), 28);
            Exit(env);
            Assert.DoesNotContain(env, MainWindow.BaseGrid.Children);
            Assert.Equal(28, Env.Dat.MaxSp);
            Assert.Equal(Env.ScheduleDef.s52Day, Env.Dat.Schedule);
            Assert.Equal(Env.OffLineStateDef.ForceOff, Env.Dat.HeatingOffLineState);

            // The engine second performs the pending write. A fresh Modules followed by Load then
            // reads 28 back from disk.
            TestEngine.Second();
            Assert.False(Env.module.IsfileWriteReq);
            new Modules();
            Modules.Load(false);
            Assert.Equal(28, Env.Dat.MaxSp);
            w.Close();
        }

        [AvaloniaFact]
        public void LivingScheduleDefaultBecomesANewZonesSchedule()
        {
            MainWindow w = TestEngine.Window();
            var defaults = Open(new Adv.Configuration.Zone.ScheduleDefaults.Config());

            Pick(At<ComboBox>(defaults, 15, 12), 6);    // winter, living, slot 1 starts at 6am
            Exit(defaults);

            // Zone 4 is made a living RAD zone. DefaultInit then fills its schedule from the
            // winter living defaults just edited, so Monday's first slot starts at 6.
            Zone.ZonePf[3].Type = Zone.ZnTypeDef.RAD;
            Zone.ZonePf[3].LvSl = Zone.ZnLvSlDef.Living;
            ZoneSchedule.DefaultInit(3);
            var monday = ZoneSchedule.SchdOnTime[3, (int)ZoneSchedule.SeasonDef.Winter, (int)DayOfWeek.Monday];
            Assert.Equal(6, monday.OnTime[0].hr_start);
            w.Close();
        }

        [AvaloniaFact]
        public void SummerScheduleInputSwitchesTheSeasonWhenActive()
        {
            MainWindow w = TestEngine.Window();
            ZoneSchedule.Season = ZoneSchedule.SeasonDef.Winter;
            DigIn.InputActive[0, 0] = false;
            var inputs = Open(new Adv.Configuration.DigitalInput.Config());

            // The enum value is used as the item index, so the combo's items follow
            // DigIn.IOInpFnDef's order.
            Pick(At<ComboBox>(inputs, 11, 8), (int)DigIn.IOInpFnDef.Summer_Schedule);   // module 1, input 1
            Exit(inputs);
            // The input is assigned but inactive, so after one second the season is still winter.
            TestEngine.Second();
            Assert.Equal(ZoneSchedule.SeasonDef.Winter, ZoneSchedule.Season);

            DigIn.InputActive[0, 0] = true;
            TestEngine.Second();
            Assert.Equal(ZoneSchedule.SeasonDef.Summer, ZoneSchedule.Season);

            DigIn.InputActive[0, 0] = false;      // and back (DigIn keeps its asserted state in statics a new Modules does not reset)
            TestEngine.Second();
            Assert.Equal(ZoneSchedule.SeasonDef.Winter, ZoneSchedule.Season);
            w.Close();
        }

        [AvaloniaFact]
        public void CalibrationHalfUpRaisesTheZoneTemperature()
        {
            MainWindow w = TestEngine.Window();
            Env.Dat.max_zones = 1;
            Zone.ZonePf[0].SrcType = Zone.ZnSensorTypeDef.CA200;
            // The channel reads 200 tenths, which is 20.0 °C and shows as "20".
            Zone.T.Ch.ChT10Deg[0, 0] = 200;
            ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor.Pat(0);
            var cal = Open(new Adv.System.Calibration());
            Heartbeat();
            TextBlock t = At<TextBlock>(cal, 12, 7);     // zone 1, channel 1: calibrated temperature
            Assert.Equal("20", t.Text);

            // HalfUP puts 5 tenths in the trim ChT10DegTw. The calibrated total of 205 tenths,
            // which is 20.5 °C, shows as "21".
            Press(cal.FindControl<Button>("HalfUP"));
            ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor.Pat(0);
            Heartbeat();
            Assert.Equal(205, Zone.T.Ch.ChT10Deg[0, 0] + Zone.T.Ch.ChT10DegTw[0, 0]);
            Assert.Equal("21", t.Text);
            // The heartbeat after the press has already saved the change.
            Assert.False(Zone.module.IsfileWriteReq);     // saved
            Exit(cal);
            w.Close();
        }

        [AvaloniaFact]
        public void RelayOnDelayHoldsTheRelayOffForItsMinutes()
        {
            MainWindow w = TestEngine.Window();
            Env.Dat.max_zones = 1;
            Zone.ZonePf[0].Type = Zone.ZnTypeDef.RAD;
            Zone.ZonePf[0].SrcType = Zone.ZnSensorTypeDef.Digital;
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.AllHeatingON);
            // Relay 1 of module 1 becomes the heating relay of zone 1.
            Relay.cfg.RelayType[0, 0, 0] = Relay.RelayTypeDef.Zone;
            Relay.cfg.RelayFlag[0, 0, 0] = (byte)Relay.RelayTypeZoneDef.Ht;
            Relay.cfg.RelayIdxP[0, 0, 0] = 0;
            var timers = Open(new Adv.Configuration.RelayTimerCycling.Config());

            // Picking index 1 sets a one-minute on-delay for that relay.
            Pick(At<ComboBox>(timers, 8, 4), 1);     // relay 1 on-delay: 1 minute
            Exit(timers);
            Assert.Equal(1, Relay.cfg.Tmr[0, 0].TmrOn);

            int on = -1, through = -1;
            // Each second the loop re-feeds 18 degrees and patting. It records the first second
            // the output turns on and the first second the pass-through state is set, and stops at
            // that second or after 70 seconds.
            for (int s = 0; s < 70 && through < 0; s++)
            {
                Zone.T.Ch.T[0, 0] = 18;
                ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor.Pat(0);
                TestEngine.Second();
                if (on < 0 && Relay.RelayState[0, 0].OutputState)
                {
                    on = s;
                }
                if (Relay.RelayState[0, 0].OutputPTState)
                {
                    through = s;
                }
            }
            Assert.True(on >= 0);
            Assert.InRange(through - on, 58, 60);      // 60 s; a tick or two of the program's heartbeat may come between
            w.Close();
        }

        [AvaloniaFact]
        public void PasswordsSavesTheEngineerCode()
        {
            MainWindow w = TestEngine.Window();
            var pw = Open(new Adv.Environment.Passwords());

            // The check box is tapped with the pointer. Then the four code digits at row 4,
            // columns 18, 22, 26 and 30, are set to 1, 2, 3 and 4.
            Tap(w, pw.FindControl<CheckBox>("PwEngEnable"));
            for (int i = 0; i < 4; i++)
            {
                Pick(At<ComboBox>(pw, 4, 18 + i * 4), i + 1);
            }
            Exit(pw);
            Assert.True(Env.Dat.PwEngEnable);
            // One second saves the change, and the reload below checks that it reached disk.
            TestEngine.Second();

            new Modules();
            Modules.Load(false);
            Assert.True(Env.Dat.PwEngEnable);
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { Env.Dat.EngPw1, Env.Dat.EngPw2, Env.Dat.EngPw3, Env.Dat.EngPw4 });
            w.Close();
        }

        [AvaloniaFact]
        public void EachScreenOpensAndItsExitClosesIt()
        {
            MainWindow w = TestEngine.Window();
            // These screens get no test of their own here. Each only has to open and close through
            // its Exit.
            UserControl[] screens =
            {
                new Adv.Configuration.Zone.Differential.Config(),
                new Adv.Configuration.Zone.Setpoint.Config(),
                new Adv.Configuration.Zone.ZoneRelativeHumidity(),
                new Adv.Configuration.DHWPriority.Config(),
                new Adv.Configuration.AuxSensor.Config(),
                new Adv.Configuration.Relay.Config(),
                new Adv.Environment.ProjectName(),
                new Adv.Diagnostics.AppUpdate(),
                new Adv.Configuration.Modules.VNC(),
                new Adv.Configuration.Modules.VRF(),
                new Adv.Configuration.ZWave.ZWave(),
                new Adv.Environment.FTP(),
                new Adv.System.WifiAdapter(),
            };
            foreach (UserControl s in screens)
            {
                // One heartbeat runs while each screen is open, so its per-second updates run once
                // before Exit must remove it from BaseGrid.
                Open(s);
                Heartbeat();
                Assert.Contains(s, MainWindow.BaseGrid.Children);
                Exit(s);
                Assert.DoesNotContain(s, MainWindow.BaseGrid.Children);
            }
            w.Close();
        }
    }
}
