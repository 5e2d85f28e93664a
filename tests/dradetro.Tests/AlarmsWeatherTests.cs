/*
 * Starts real helper processes on free loopback ports, an aiosmtpd SMTP server under python3 and
 * the ProviderStandIn program serving both SMS and weather, then kills them when each test's using
 * block ends. The tests open the main window through TestEngine and place setup screens on
 * MainWindow.BaseGrid. They drive controls by raising click events or by sending mouse presses at
 * window coordinates, and advance the engine one second at a time. After each action the Avalonia
 * dispatcher is pumped with RunJobs, so queued UI work has run before anything is asserted. Each
 * test then checks the window's text blocks, static engine state and the files the helpers write.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Core;
using dradetro.UI_UserControls;
using dradetro.UI_UserControls.Generic;
using dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Alarms;
using Xunit;

namespace dradetro.Tests
{
    // a process the test starts on a free localhost port and ends when done
    public abstract class LocalHost : IDisposable
    {
        /// <summary>
        /// Set by Start; Dispose kills this process and its whole tree.
        /// </summary>
        protected Process process;

        /// <summary>
        /// Binding a listener to port 0 makes the OS choose an unused loopback port. The port is
        /// read and the listener released, so the helper started afterwards can bind that port by
        /// number.
        /// </summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            // LocalEndpoint holds the chosen port only after Start has bound the listener.
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return (port);
        }

        /// <summary>
        /// output collects stdout lines for the ready check, while errors collects stderr and is
        /// used only in the assertion messages.
        /// </summary>
        readonly System.Text.StringBuilder output = new System.Text.StringBuilder(), errors = new System.Text.StringBuilder();

        // ready: what the process prints once it listens (none: its ports are tried at once)
        protected void Start(string file, string args, string ready, params int[] ports)
        {
            // Both streams must be redirected for BeginOutputReadLine and BeginErrorReadLine to
            // work.
            process = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true });
            // Data handlers run on thread-pool threads, so output is locked both here and where
            // the ready check reads it.
            process.OutputDataReceived += (s, e) => { lock (output) output.Append(e.Data + "\n"); };
            process.ErrorDataReceived += (s, e) => errors.Append(e.Data + "\n");
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Startup is checked in two steps. First the ready text is awaited for up to 15 s.
            // Then each port is awaited in turn for up to 15 s more. A failure in either step
            // fails the test, with the command line and stderr in the message.
            if (ready != null)
            {
                Assert.True(AlarmsWeatherTests.Until(() => { lock (output) return (output.ToString().Contains(ready)); }, 15000), file + " " + args + " does not start: " + errors);
            }
            foreach (int port in ports)
            {
                Assert.True(AlarmsWeatherTests.Until(() => Listens(port), 15000), file + " " + args + " does not listen on " + port + ": " + errors);
            }
        }

        /// <summary>
        /// Returns true once a TCP connect to the loopback port succeeds. A refused connection
        /// throws SocketException, which here means the port is not yet listening.
        /// </summary>
        static bool Listens(int port)
        {
            try
            {
                using TcpClient c = new TcpClient();
                c.Connect(IPAddress.Loopback, port);
                return (true);
            }
            catch (SocketException)
            {
                return (false);
            }
        }

        public void Dispose()
        {
            // Kill(true) also ends child processes of python3 or dotnet. The wait that follows
            // bounds cleanup to 10 s.
            process.Kill(true);
            process.WaitForExit(10000);
        }
    }

    // Debian's aiosmtpd, storing what it receives in a maildir
    public sealed class SmtpServer : LocalHost
    {
        /// <summary>
        /// Field initializers run before the constructor body, so Port and maildir are both set
        /// when Start uses them.
        /// </summary>
        public int Port = FreePort();
        string maildir = Path.Combine(Path.GetTempPath(), "dradetro-mail-" + Guid.NewGuid().ToString("N"));

        public SmtpServer()
        {
            // The Mailbox handler stores each received message as a file under maildir. No ready
            // text is passed, so readiness means the port accepts connections.
            Start("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + Port + " -c aiosmtpd.handlers.Mailbox " + maildir, null, Port);
        }

        // the first mail received, or null
        public string Mail()
        {
            // Messages appear in the maildir's "new" folder. Delivery is asynchronous, so the
            // folder is polled for up to 10 s. A timeout is not an error: the return then falls
            // back to null if the folder was never created.
            string dir = Path.Combine(maildir, "new");
            AlarmsWeatherTests.Until(() => Directory.Exists(dir) && Directory.GetFiles(dir).Length > 0, 10000);
            return (Directory.Exists(dir) ? Directory.GetFiles(dir).Select(File.ReadAllText).FirstOrDefault() : null);
        }
    }

    // stubs/ProviderStandIn (the SMS provider and the weather service), built with the tests
    public sealed class ProviderStandIn : LocalHost
    {
        /// <summary>
        /// The test types these same credentials into the SMS screen. Sending with any other token
        /// fails in SmsTestReachesTheProviderAndAWrongTokenFails.
        /// </summary>
        public const string Account = "AC0123456789abcdef0123456789abcdef";
        public const string Token = "f00dcafe";
        public int SmsPort = FreePort(), WeatherPort = FreePort();
        public string Messages = Path.Combine(Path.GetTempPath(), "dradetro-sms-" + Guid.NewGuid().ToString("N") + ".txt");
        public string WeatherFile = Path.Combine(Path.GetTempPath(), "dradetro-weather-" + Guid.NewGuid().ToString("N") + ".txt");

        public ProviderStandIn(string weather = "")
        {
            File.WriteAllText(WeatherFile, weather);
            // Trimming the trailing separator lets Name give the last folder and Parent.Name the
            // one above it. The loop then climbs until it reaches the folder holding
            // dradetro.csproj.
            DirectoryInfo bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));     // .../bin/<Configuration>/<tfm>
            DirectoryInfo root = bin;
            while (!File.Exists(Path.Combine(root.FullName, "dradetro.csproj"))) root = root.Parent;
            string dll = Path.Combine(root.FullName, "stubs", "ProviderStandIn", "bin", bin.Parent.Name, bin.Name, "ProviderStandIn.dll");
            Start("dotnet", dll + " --sms-port " + SmsPort + " --weather-port " + WeatherPort + " --account " + Account + " --token " + Token +
                " --messages " + Messages + " --weather " + WeatherFile, "stand-in on", SmsPort, WeatherPort);
        }
    }

    // alarms by email and SMS, and the outside-weather client, against the local SMTP server and the stand-ins
    public class AlarmsWeatherTests
    {
        /// <summary>
        /// Checks done before each wait, so a condition that is already true returns at once
        /// without pumping. Otherwise it pumps the UI dispatcher and sleeps 20 ms per round, which
        /// gives roughly 250 rounds for the default 5000 ms. The pumping lets results posted back
        /// to the UI thread take effect. It returns false once more than ms has elapsed.
        /// </summary>
        public static bool Until(Func<bool> done, int ms = 5000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.ElapsedMilliseconds > ms) return (false);
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(20);
            }
            return (true);
        }

        // the engine and MainWindow as App starts them, on a fresh project folder
        static MainWindow Open()
        {
            MainWindow w = TestEngine.Window();
            // Runs the jobs queued while the window starts up.
            Dispatcher.UIThread.RunJobs();
            return (w);
        }

        // a screen opened as the Advanced menu's button opens it
        static T Screen<T>(T screen) where T : UserControl
        {
            // Later code finds screens opened by a screen's buttons as the last child of BaseGrid,
            // so the opening order matters.
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, screen);
            Dispatcher.UIThread.RunJobs();
            return (screen);
        }

        /// <summary>
        /// One engine second, then a pump so the window's status texts show the new state.
        /// </summary>
        static void Heartbeat()
        {
            TestEngine.Second();
            Dispatcher.UIThread.RunJobs();
        }

        static void Click(Control screen, string name)
        {
            // Raising Click directly runs the button's handlers without hit testing or layout.
            screen.FindControl<Button>(name).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        /// <summary>
        /// Setting IsChecked from code raises no Click, so Click is raised by hand with the box
        /// already checked. No pump follows, so the next pumping step runs any queued work.
        /// </summary>
        static void Check(Control screen, string name)
        {
            CheckBox c = screen.FindControl<CheckBox>(name);
            c.IsChecked = true;
            c.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Sends a real press and release at the control's centre, so input goes through hit
        /// testing. The first pump brings layout and Bounds up to date. TranslatePoint returns null
        /// for a control outside the window's visual tree, and .Value then throws.
        /// </summary>
        static void Tap(Window w, Control c)
        {
            Dispatcher.UIThread.RunJobs();
            Point p = c.TranslatePoint(new Point(c.Bounds.Width / 2, c.Bounds.Height / 2), w).Value;
            w.MouseDown(p, MouseButton.Left);
            w.MouseUp(p, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
        }

        [AvaloniaFact]
        public void InputAlarmIsShownMailedAndAutoCleared()
        {
            using SmtpServer smtp = new SmtpServer();
            MainWindow w = Open();

            // The alarm is set up as: input 1 of I/O module 1, a fixed message, enabled, sent by
            // email and cleared automatically.
            Config cfg = Screen(new Config());
            cfg.FindControl<ComboBox>("AlarmType").SelectedIndex = 1;      // Input
            cfg.FindControl<ComboBox>("IO").SelectedIndex = 0;             // I/O #1
            cfg.FindControl<ComboBox>("IdxInput").SelectedIndex = 0;       // Inp #1
            TextBox msg = cfg.FindControl<TextBox>("AlarmMessage");
            msg.Text = "Boiler pressure low";
            // Setting Text from code sends no key events, so one key-up is raised as typing would
            // raise it.
            msg.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyUpEvent, Key = Key.W });
            Check(cfg, "AlarmEnable");
            Check(cfg, "AlarmEnableEmail");
            Check(cfg, "AlarmAutoClr");

            // SetupEmail opens the email screen on top of Config, which makes it the last child of
            // BaseGrid.
            Click(cfg, "SetupEmail");
            AlarmsSetupEmail email = (AlarmsSetupEmail)MainWindow.BaseGrid.Children.Last();
            email.FindControl<TextBox>("Server").Text = "127.0.0.1";
            email.FindControl<TextBox>("Port").Text = smtp.Port.ToString();
            email.FindControl<TextBox>("Email").Text = "service@heating.example";
            // The screens are left in reverse order of opening: email first, then Config.
            Click(email, "Exit");
            Click(cfg, "Exit");

            // The input is off for the first second, giving a baseline with no alarm. It goes on
            // for the next second, raising the alarm with its text and a mail, and off again for
            // the third, so auto-clear returns the status to INACTIVE.
            DigIn.InputActive[0, 0] = false;
            Heartbeat();
            Assert.Equal("None", w.FindControl<TextBlock>("StatusAlarm").Text);

            DigIn.InputActive[0, 0] = true;
            Heartbeat();
            Assert.Equal(Alarms.StatusDef.ACTIVE, Alarms.Status);
            Assert.Equal("Boiler pressure low", w.FindControl<TextBlock>("StatusAlarm").Text);
            // Mail waits up to 10 s for the message to arrive.
            string mail = smtp.Mail();
            Assert.NotNull(mail);
            Assert.Contains("To: service@heating.example", mail);
            Assert.Contains("Subject: Alarm: Boiler pressure low", mail);

            DigIn.InputActive[0, 0] = false;
            Heartbeat();
            Assert.Equal(Alarms.StatusDef.INACTIVE, Alarms.Status);
            Assert.Equal("None", w.FindControl<TextBlock>("StatusAlarm").Text);
            w.Close();
        }

        [AvaloniaFact]
        public void SmsTestReachesTheProviderAndAWrongTokenFails()
        {
            using ProviderStandIn provider = new ProviderStandIn();
            MainWindow w = Open();
            Utils.SMS.Server = "http://localhost:" + provider.SmsPort;

            AlarmsSetupSMS sms = Screen(new AlarmsSetupSMS());
            sms.FindControl<TextBox>("AccountSid").Text = ProviderStandIn.Account;
            sms.FindControl<TextBox>("AuthToken").Text = ProviderStandIn.Token;
            sms.FindControl<TextBox>("PhoneNumber2").Text = "+4915112345678";
            // Tapping FromNumber brings up digit buttons inside the SMS screen's logical tree.
            // Each digit is then entered by tapping the first button whose content is that digit.
            Tap(w, sms.FindControl<TextBox>("FromNumber"));              // the from number, typed on the keypad
            foreach (char d in "4930128")
            {
                Tap(w, sms.GetLogicalDescendants().OfType<Button>().First(b => (b.Content?.ToString() ?? "") == d.ToString()));
            }
            Assert.Equal("4930128", sms.FindControl<TextBox>("FromNumber").Text);

            Click(sms, "Initialize");
            Click(sms, "TestPh2");
            Assert.Equal("", sms.FindControl<TextBlock>("Status").Text);
            Assert.EndsWith("\t4930128\t+4915112345678\tThis is a Test", File.ReadAllLines(provider.Messages).Single());

            // After a new Initialize with a bad token, sending fails with the status message. The
            // messages file still holds only the earlier line.
            sms.FindControl<TextBox>("AuthToken").Text = "wrong";
            Click(sms, "Initialize");
            Click(sms, "TestPh2");
            Assert.Equal("Unable able to send SMS. Check if the numbers is valid and registered.", sms.FindControl<TextBlock>("Status").Text);
            Assert.Single(File.ReadAllLines(provider.Messages));

            // Leaving the screen stores the typed from number in Alarms.SMSFromNumber.
            Click(sms, "Exit");
            Assert.Equal("4930128", Alarms.SMSFromNumber);
            w.Close();
        }

        [AvaloniaFact]
        public void WeatherForTheLocationShowsOnHomeAndOffsetsTheSetPoint()
        {
            using ProviderStandIn provider = new ProviderStandIn("# lat lon temperature humidity\n52.52 13.41 4.0 85\n");
            MainWindow w = Open();
            ApiClient.Server = "http://localhost:" + provider.WeatherPort;
            // The setup is one RAD zone with a digital sensor, heating forced on and 18 degrees.
            // The monitor is patted before each heartbeat that must read the zone. sp is the
            // effective set point before the weather offset.
            Env.Dat.max_zones = 1;
            Zone.ZonePf[0].Type = Zone.ZnTypeDef.RAD;
            Zone.ZonePf[0].SrcType = Zone.ZnSensorTypeDef.Digital;
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.AllHeatingON);
            Zone.T.Ch.T[0, 0] = 18;
            ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor.Pat(0);
            Heartbeat();
            int sp = Zone.ZonePf[0].sp_eff;

            // Spelled out in full because the bare name ApiClient refers to the class whose Server
            // and Dat are set here.
            var screen = Screen(new dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.ApiClient());
            foreach ((string button, string text) in new[] { ("EditLatitude", "52.52"), ("EditLongitude", "13.41") })
            {
                // Each Edit button opens a KeyPadPage on top. The field is cleared, the digits and
                // point are tapped, Enter is tapped where shown, and Exit closes the page.
                Click(screen, button);
                KeyPadPage kp = (KeyPadPage)MainWindow.BaseGrid.Children.Last();
                Button[] keys = kp.GetLogicalDescendants().OfType<Button>().ToArray();
                Tap(w, keys.First(b => (b.Content as string) == "Clear"));
                foreach (char c in text)
                {
                    Tap(w, keys.First(b => b.Content?.ToString() == c.ToString()));
                }
                // The loop taps zero or one Enter button, depending on whether the page shows one.
                foreach (Button enter in keys.Where(b => (b.Content as string) == "Enter" && b.IsVisible))
                {
                    Tap(w, enter);      // a user's "done", where the page offers it
                }
                // Exit is raised as a click rather than tapped.
                keys.First(b => (b.Content as string) == "Exit").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                Dispatcher.UIThread.RunJobs();
            }
            Assert.Equal(("52.52", "13.41"), (ApiClient.Dat.Latitude, ApiClient.Dat.Longitude));
            ParmComboBox[] combos = screen.GetLogicalDescendants().OfType<ParmComboBox>().ToArray();
            // Worked offset: reference 20 °C, outside 4.0 °C and 1 °C per 2 °C below give (20 - 4)
            // / 2 = 8. This is the "Geo Offset: 8" and the sp + 8 asserted below.
            combos[0].SelectedIndex = 4;        // reference 20 °C
            combos[1].SelectedIndex = 1;        // 1 °C more for every 2 °C below it
            Check(screen, "EnableWeather");
            Click(screen, "Test");
            // The test fetch finishes asynchronously, so Until pumps the dispatcher until the
            // temperature text appears, for up to 5 s.
            Assert.True(Until(() => screen.FindControl<TextBlock>("Temperature").Text == "External Temperature: 4.0"));
            Assert.Equal("Geo Offset: 8", screen.FindControl<TextBlock>("Offset").Text);
            Click(screen, "Exit");

            // After Exit, one more second puts the outside readings on the home screen and raises
            // the zone's effective set point by the offset.
            ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor.Pat(0);
            Heartbeat();
            Assert.Equal("Outside Temperature 4.0°C", w.FindControl<TextBlock>("OutsideTemperature").Text);
            Assert.Equal("Outside Humidity 85%", w.FindControl<TextBlock>("OutsideHumidity").Text);
            Assert.Equal(sp + 8, Zone.ZonePf[0].sp_eff);
            w.Close();
        }
    }
}
