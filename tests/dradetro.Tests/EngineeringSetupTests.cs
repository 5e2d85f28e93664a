/*
 * Drives the engineering setup screens in the headless main window and checks what they save by
 * loading the modules again from their data files. Each test opens a screen from the Setup menu
 * with OpenFromSetupMenu. It then changes controls the screen builds in code, reaching them and
 * the private handlers by reflection through Ctrl and Call. It leaves through ExitAndSave so the
 * next engine second writes the files, and Reload then reads them back into the static Core state.
 * One test goes on to run the engine with Tick to see a saved relay follow its zone. Every screen
 * is added to MainWindow.BaseGrid, so the newest one is its last child.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Core;
using Xunit;
using UserSetup = dradetro.UI_UserControls.User.Setup.Setup;
using InitSetup = dradetro.UI_UserControls.Setup.Engineering.Init.Setup;
using IOSetup = dradetro.UI_UserControls.Setup.Engineering.IO.Setup;
using ZonesSetup = dradetro.UI_UserControls.Setup.Engineering.Zones.Setup;
using AdvancedSetup = dradetro.UI_UserControls.Setup.Engineering.Advanced.Setup;

namespace dradetro.Tests
{
    // the engineering setup screens, opened from the home screen's Setup button and the Setup menu's engineering handlers
    public class EngineeringSetupTests
    {
        // the home screen's Setup button, then the menu's handler (IconSetupInit_Click ...), as the menu's buttons call it; the engineer pass code is off
        internal static T OpenFromSetupMenu<T>(MainWindow w, string handler)
        {
            // The click adds the Setup menu to BaseGrid, and RunJobs finishes the queued UI work
            // so that the menu is there when the handler is looked up.
            w.FindControl<Button>("Setup").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
            // The menu's handlers are private instance methods, so they are called by reflection.
            // Last takes the newest Setup menu in case an earlier step left one below it.
            Call(MainWindow.BaseGrid.Children.OfType<UserSetup>().Last(), handler);
            // The handler's screen is the last child of BaseGrid. The cast through object lets any
            // T be named, and a wrong T fails here with an InvalidCastException.
            return ((T)(object)MainWindow.BaseGrid.Children.Last());
        }

        // leaves the screen and the Setup menu by their Exit (the menu holds the file writes while open), then the next Exec saves
        static void ExitAndSave(UserControl screen)
        {
            // The screen's own Exit comes first and the menu's Exit_Click second, so the save in
            // TestEngine.Second only runs once both have closed.
            Click(screen.FindControl<Button>("Exit"));
            Call(MainWindow.BaseGrid.Children.OfType<UserSetup>().Last(), "Exit_Click");
            TestEngine.Second();
        }

        // the System Build's Configure, enabled as the screen asks, then its exit and the save
        internal static void ConfigureAndSave(InitSetup init)
        {
            // The Configure button's build is only taken with ConfigEnable ticked.
            init.FindControl<CheckBox>("ConfigEnable").IsChecked = true;
            Click(init.FindControl<Button>("Config"));
            // The Success check comes before leaving, so a build the screen refuses fails here and
            // not later at the reload asserts.
            Assert.Equal("Success", init.FindControl<TextBlock>("Message").Text);
            ExitAndSave(init);
        }

        static void Reload()
        {
            // After Load(false), the asserts that follow check the values that were read from the
            // files the save wrote.
            new Modules();
            Modules.Load(false);
        }

        static void Call(object screen, string handler)
        {
            // Handlers take (sender, RoutedEventArgs), and sender is passed as null. A wrong
            // handler name makes GetMethod return null, so Invoke throws a NullReferenceException.
            screen.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(screen, new object[] { null, new RoutedEventArgs() });
            Dispatcher.UIThread.RunJobs();
        }

        static void Click(Button b)
        {
            // This raises Click straight on the button with no pointer input, unlike Tap, which
            // goes through the window's mouse events.
            b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        // a click at the control's centre, as a finger on the screen gives it
        internal static void Tap(Window w, Control c)
        {
            // The centre is taken in the control's own coordinates and turned into window
            // coordinates, because MouseDown and MouseUp take window points. For example, a 100 by
            // 40 control gives (50, 20) before translation. Value throws if TranslatePoint finds
            // no path to the window.
            Point p = c.TranslatePoint(new Point(c.Bounds.Width / 2, c.Bounds.Height / 2), w).Value;
            w.MouseDown(p, MouseButton.Left);
            w.MouseUp(p, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
        }

        static void Select(ComboBox cb, int idx)
        {
            // Setting SelectedIndex runs the screen's selection handlers as a user's choice would,
            // and RunJobs finishes the work they queue.
            cb.SelectedIndex = idx;
            Dispatcher.UIThread.RunJobs();
        }

        // a control the screen makes in code, by its field name
        static T Ctrl<T>(object screen, string field)
        {
            // The field is looked up by its private instance name, so the type asked for must
            // match the field exactly, for example ComboBox[] for the per-row arrays.
            return ((T)screen.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen));
        }

        static void Tick(int zn, int t)
        {
            // This writes the reading into channel 0 of zone zn. Pat(zn) on the zone control
            // device's monitor goes with it, and the engine second then runs on the new reading.
            Zone.T.Ch.T[zn, 0] = t;
            ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor.Pat(zn);
            TestEngine.Second();
        }

        [AvaloniaFact]
        public void QuickBuildOfTwoManifoldsOfThreeZonesLinksRelaysToTheirZones()
        {
            MainWindow w = TestEngine.Window();
            InitSetup init = OpenFromSetupMenu<InitSetup>(w, "IconSetupInit_Click");
            // On the Manifolds combo, index 2 selects two manifolds.
            Select(Ctrl<ComboBox>(init, "Manifolds"), 2);
            ComboBox[] zones = Ctrl<ComboBox[]>(init, "ManifoldZoneNumber");
            // Index 3 gives each manifold three zones, so 2 × 3 = 6 zones are expected after the
            // reload.
            Select(zones[0], 3);
            Select(zones[1], 3);
            ConfigureAndSave(init);

            Reload();
            Assert.Equal(6, Env.Dat.max_zones);
            // ZonePf[5] is the sixth and last zone built, and ZonePf[6] is left undef.
            Assert.Equal(Zone.ZnTypeDef.UFH, Zone.ZonePf[5].Type);
            Assert.Equal(Zone.ZnTypeDef.undef, Zone.ZonePf[6].Type);
            // Relay p on the first index 0 is linked to zone p, and on first index 1 to zone 3 +
            // p. For example, p = 2 gives zones 2 and 5.
            for (int p = 0; p < 3; p++)
            {
                Assert.Equal(Relay.RelayTypeDef.Zone, Relay.cfg.RelayType[0, p, 0]);
                Assert.Equal(p, Relay.cfg.RelayIdxP[0, p, 0]);
                Assert.Equal(Relay.RelayTypeDef.Zone, Relay.cfg.RelayType[1, p, 0]);
                Assert.Equal(3 + p, Relay.cfg.RelayIdxP[1, p, 0]);
            }
            // Only three relays per manifold are linked, so the fourth, index 3, stays Undef.
            Assert.Equal(Relay.RelayTypeDef.Undef, Relay.cfg.RelayType[0, 3, 0]);
            Assert.Equal(5, PV.cfg.LL[0, 5, 1].RefIdx);     // cooling PV of the sixth zone (PV Std is enabled)
            w.Close();
        }

        [AvaloniaFact]
        public void RelaySetOnIOSetupIsSavedAndFollowsItsZone()
        {
            MainWindow w = TestEngine.Window();
            IOSetup io = OpenFromSetupMenu<IOSetup>(w, "IconSetupIO_Click");
            // The relay type combo's index is the enum value, hence the cast.
            Select(Ctrl<ComboBox[]>(io, "RelayType")[2], (int)Relay.RelayTypeDef.Zone);
            // The zone index combo is only shown once the relay's type is Zone.
            Assert.True(Ctrl<ComboBox[]>(io, "RelayIdxP")[2].IsVisible);
            // Index 1 links relay 2 to the second zone, which is the zone made a digital RAD zone
            // below.
            Select(Ctrl<ComboBox[]>(io, "RelayIdxP")[2], 1);
            ExitAndSave(io);

            Reload();
            Assert.Equal(Relay.RelayTypeDef.Zone, Relay.cfg.RelayType[0, 2, 0]);
            Assert.Equal(1, Relay.cfg.RelayIdxP[0, 2, 0]);

            // These settings are made in memory after the reload, so the saved relay is tested
            // against a live zone with heating forced on. That leaves the reading alone to decide
            // the demand.
            Env.Dat.max_zones = 2;
            Zone.ZonePf[1].Type = Zone.ZnTypeDef.RAD;
            Zone.ZonePf[1].SrcType = Zone.ZnSensorTypeDef.Digital;
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.AllHeatingON);
            // Each reading is given for two engine seconds before the relay is checked.
            Tick(1, 18);
            Tick(1, 18);
            Assert.True(Relay.RelayState[0, 2].OutputState);
            // The warmer reading of 23 ends the demand, and the linked relay goes off.
            Tick(1, 23);
            Tick(1, 23);
            Assert.False(Relay.RelayState[0, 2].OutputState);
            w.Close();
        }

        [AvaloniaFact]
        public void ZoneSetNotInUseOnZonesSetupIsSavedAndHidden()
        {
            MainWindow w = TestEngine.Window();
            // Two UFH zones are set before opening, so the screen has two zone rows to change.
            Env.Dat.max_zones = 2;
            Zone.ZonePf[0].Type = Zone.ZnTypeDef.UFH;
            Zone.ZonePf[1].Type = Zone.ZnTypeDef.UFH;
            ZonesSetup zs = OpenFromSetupMenu<ZonesSetup>(w, "IconSetupZones_Click");
            // The type combo's index is the ZnTypeDef value, so this sets the second zone to
            // NotInUse.
            Select(Ctrl<ComboBox[]>(zs, "Type")[1], (int)Zone.ZnTypeDef.NotInUse);
            // Zone 0's RH enable is ticked with a pointer tap at its centre, as a user would do
            // it.
            Tap(w, Ctrl<CheckBox[]>(zs, "EnRh")[0]);
            ExitAndSave(zs);

            Reload();
            Assert.Equal(Zone.ZnTypeDef.NotInUse, Zone.ZonePf[1].Type);
            // The RH flag comes back after the reload, so the tap was saved along with the zone
            // type.
            Assert.True(RhDewPt.Dat.rh[0].IsRHEnable);

            zs = OpenFromSetupMenu<ZonesSetup>(w, "IconSetupZones_Click");
            // When the screen reopens, a NotInUse zone's label reads "Zone Not in Use" and its
            // source type combo is hidden, while zone 0's stays shown.
            Assert.Equal("Zone Not in Use", Ctrl<TextBlock[]>(zs, "Label")[1].Text);
            Assert.False(Ctrl<ComboBox[]>(zs, "SourceType")[1].IsVisible);
            Assert.True(Ctrl<ComboBox[]>(zs, "SourceType")[0].IsVisible);
            ExitAndSave(zs);
            w.Close();
        }

        [AvaloniaFact]
        public void EachAdvancedMenuButtonOpensItsScreen()
        {
            MainWindow w = TestEngine.Window();
            AdvancedSetup adv = OpenFromSetupMenu<AdvancedSetup>(w, "IconSetupAdv_Click");
            // Each row pairs a button's text with the end of the full type name of the screen it
            // must open.
            string[,] screens =
            {
                { "VNC", "Configuration.Modules.VNC" }, { "Aux Sensors", "Configuration.AuxSensor.Config" },
                { "VRF", "Configuration.Modules.VRF" }, { "Modbus Master", "Configuration.ModbusMaster.Registers" },
                { "Schedule Defaults", "Configuration.Zone.ScheduleDefaults.Config" }, { "Zone Set Points", "Configuration.Zone.Setpoint.Config" },
                { "Zigbee", "Retrofit.Zone.ZnZigbee" }, { "Weather", "Configuration.ApiClient" },
                { "Environment", "Configuration.Environment.Config" }, { "Alarms", "Configuration.Alarms.Config" },
                { "DHW Priority", "Configuration.DHWPriority.Config" }, { "Digital Inputs", "Configuration.DigitalInput.Config" },
                { "Zone Differential", "Configuration.Zone.Differential.Config" }, { "Zone RH", "Configuration.Zone.ZoneRelativeHumidity" },
                { "Modbus Slave", "Configuration.Modbus.ModbusSlave.Config" }, { "Z-Wave", "Configuration.ZWave.ZWave" },
                { "Zigbee Devices", "Configuration.ZigbeeEditDevice" }, { "Calibration", "System.Calibration" },
                { "App Update", "Diagnostics.AppUpdate" }, { "Passwords", "Environment.Passwords" },
                { "Project Name", "Environment.ProjectName" }, { "Data Files", "Environment.DatFileMgmt" },
                { "FTP", "Environment.FTP" }, { "Wi-Fi Adapter", "System.WifiAdapter" },
                { "System Status", "Diagnostics.SystemStatus" }, { "Zone Comms", "Diagnostics.CommsZones" },
                { "I/O", "Diagnostics.DiagIO" }, { "Demo", "Diagnostics.DiagDemo" },
            };
            // The buttons are the direct Button children of the Advanced screen's own BaseGrid.
            // Single fails if a text is missing or appears twice.
            Button[] buttons = adv.FindControl<Grid>("BaseGrid").Children.OfType<Button>().ToArray();
            for (int i = 0; i < screens.GetLength(0); i++)
            {
                Click(buttons.Single(b => (b.Content as string) == screens[i, 0]));
                Control top = MainWindow.BaseGrid.Children.Last();
                // The leading dot makes the match start at a namespace boundary. For example, a
                // type ending in "XConfiguration.Modules.VNC" would not pass.
                Assert.EndsWith("." + screens[i, 1], top.GetType().FullName);
                // Removing the opened screen keeps the Advanced screen as the last child for the
                // next click.
                MainWindow.BaseGrid.Children.Remove(top);
            }
            Assert.NotNull(adv.FindControl<Button>("Reset"));      // Reset ends the program (Modules._exit): not pressed here
            ExitAndSave(adv);
            Assert.DoesNotContain(adv, MainWindow.BaseGrid.Children);
            w.Close();
        }
    }
}
