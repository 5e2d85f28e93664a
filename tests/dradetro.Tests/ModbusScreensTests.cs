/*
 * Drives the Advanced menu's Modbus and diagnostics screens in a headless Avalonia window against
 * a real serial line. Start resets the shared engine, points the master's port at one end of a pty
 * pair and shows MainWindow; the test opens the other end as a SerialPort and plays the slave
 * devices. Open, Top, ButtonOf and At find screens and controls by text or grid cell. Run steps
 * the engine and the UI queue, cuts FC23 requests out of the received bytes and lets a callback
 * reply or stay silent. Each test builds a device's commands, clicks through a screen and waits on
 * a shown value before asserting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Core;
using dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.ModbusMaster;
using dradetro.UI_UserControls.Setup.Engineering.Advanced.Diagnostics;
using Xunit;

namespace dradetro.Tests
{
    // the Modbus and diagnostics screens of the Advanced menu, opened as the menu does, with the test playing the devices on a pty line
    public class ModbusScreensTests
    {
        // the engine as App starts it, the master on one end of the line, the home screen shown; zone 1 has a zone sensor
        static MainWindow Start(PtyPair line)
        {
            TestEngine.Start();
            // Set before the first engine second, so the transport the master makes then is on
            // line.A.
            ModbusMaster.portName = line.A;
            TestEngine.Second();     // the master makes its transport on its first run
            // Reopens the port on line.A with the master's current settings and enables it,
            // whether the transport was just made or survives from an earlier test.
            ModbusMaster.serialTransport.Refresh(ModbusMaster.baudRate, ModbusMaster.parity, ModbusMaster.databits, ModbusMaster.stopbits, line.A, true);
            // The zone setup is done before MainWindow is made, so the window is built for one
            // radiator zone with a digital sensor.
            Env.Dat.max_zones = 1;
            Zone.ZonePf[0].Type = Zone.ZnTypeDef.RAD;
            Zone.ZonePf[0].SrcType = Zone.ZnSensorTypeDef.Digital;
            MainWindow w = new MainWindow();
            w.Show();
            return (w);
        }

        // opens a screen as the Advanced menu's button does
        static T Open<T>(T screen) where T : UserControl
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, screen, 0, 0);
            return (screen);
        }

        /// <summary>
        /// The screen opened last is the last child of MainWindow's grid; the cast throws if the
        /// top screen is of another type.
        /// </summary>
        static T Top<T>() where T : Control
        {
            return ((T)MainWindow.BaseGrid.Children.Last());
        }

        /// <summary>
        /// The screen's own view grid, not MainWindow.BaseGrid; all the lookups below search only
        /// its direct children.
        /// </summary>
        static Grid Grid(UserControl screen)
        {
            return (screen.FindControl<Grid>("BaseGrid"));
        }

        /// <summary>
        /// Raises Click directly and then drains the dispatcher, so work a handler posts has run
        /// before the next assertion.
        /// </summary>
        static void Click(Button b)
        {
            b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        /// <summary>
        /// First throws if no button carries exactly this text.
        /// </summary>
        static Button ButtonOf(UserControl screen, string text)
        {
            return (Grid(screen).Children.OfType<Button>().First(b => (b.Content as string) == text));
        }

        /// <summary>
        /// Matches the grid's row and column properties; the first control of type T in that cell
        /// wins.
        /// </summary>
        static T At<T>(UserControl screen, int row, int col) where T : Control
        {
            return (Grid(screen).Children.OfType<T>().First(c => Avalonia.Controls.Grid.GetRow(c) == row && Avalonia.Controls.Grid.GetColumn(c) == col));
        }

        // a zone sensor's reading of t °C
        static byte[] ZoneSensor(int t)
        {
            // Bytes 2 and 3 hold t × 10 high byte first and byte 7 holds t; for t = 20 the array
            // is 0,0,0,200,0,0,0,20,0,0,21,0.
            return (new byte[] { 0, 0, (byte)((t * 10) >> 8), (byte)(t * 10), 0, 0, 0, (byte)t, 0, 0, 21, 0 });
        }

        // for up to 8 s: runs the engine every 100 ms (if exec) and the UI; each FC23 frame on the line goes to answer, which may reply
        static List<byte[]> Run(SerialPort dev, bool exec, Func<byte[], byte[]> answer, Func<bool> done)
        {
            List<byte[]> frames = new List<byte[]>();
            // Bytes are kept across rounds, because a frame may arrive over more than one 100 ms
            // read.
            List<byte> rx = new List<byte>();
            // At most 80 rounds of 100 ms; done is checked before each round, so a condition
            // already true runs none.
            for (int i = 0; i < 80 && !done(); i++)
            {
                if (exec) TestEngine.Second();
                Thread.Sleep(100);
                Dispatcher.UIThread.RunJobs();
                while (dev.BytesToRead > 0) rx.Add((byte)dev.ReadByte());
                // An FC23 request has 11 header bytes, its write data and a 2-byte CRC, and byte
                // 10 is the write byte count; with rx[10] = 4 the frame is 17 bytes.
                if (rx.Count >= 13 && rx[1] == 23 && rx.Count >= 13 + rx[10])
                {
                    byte[] f = rx.GetRange(0, 13 + rx[10]).ToArray();
                    // Everything buffered is dropped with the frame, including any bytes that
                    // followed it.
                    rx.Clear();
                    frames.Add(f);
                    byte[] r = answer(f);
                    // A null answer leaves the request unanswered, which is how the device-status
                    // tests make a device fall silent.
                    if (r != null) dev.Write(r, 0, r.Length);
                }
            }
            return (frames);
        }

        static string Bytes(string prefix, byte[] buf)
        {
            // Each byte in decimal followed by a comma; prefix "Xmt:" and bytes 61,23 give
            // "Xmt:61,23,".
            return (prefix + string.Join("", buf.Select(b => b.ToString() + ",")));
        }

        [AvaloniaFact]
        public void RegisterEditTestSendPutsTheCommandsFrameOnTheLineAndShowsTheReply()
        {
            using PtyPair line = new PtyPair();
            MainWindow w = Start(line);
            ModbusMaster.devices[(int)ModbusMaster.DeviceDef.Modbus2].Build();     // command 1: zone 1's sensor
            using SerialPort dev = line.Open();

            Registers regs = Open(new Registers());
            Click(ButtonOf(regs, "Edit"));
            RegisterEdit edit = Top<RegisterEdit>();
            Click(ButtonOf(edit, "Test"));
            byte[] reply = ModbusMasterTests.Fc23Reply(61, ZoneSensor(20));
            // The engine is not stepped here, so the only frame on the line is the one the Test
            // button sends; the wait ends once both result rows are filled and the reply has
            // reached zone 1.
            List<byte[]> frames = Run(dev, false, f => reply, () => At<TextBlock>(edit, 24, 2).Text != "" && At<TextBlock>(edit, 25, 2).Text != "" && Zone.T.Ch.T[0, 0] == 20);

            Assert.Single(frames);
            Assert.Equal(61, frames[0][0]);
            Assert.Equal(23, frames[0][1]);
            // Byte 3, the low byte of the read start address, carries the device's register code.
            Assert.Equal((int)ModbusMaster.RegDeviceDef.i_ZnSr_cc764_cc765, frames[0][3]);
            Assert.Equal(Bytes("Xmt:", frames[0]), At<TextBlock>(edit, 23, 2).Text);
            Assert.Equal(Bytes("Rcv:", reply), At<TextBlock>(edit, 24, 2).Text);
            Assert.Equal("Xmit & Rcv Successful", At<TextBlock>(edit, 25, 2).Text);
            // The reply's reading of 20 °C was decoded into zone 1's temperature.
            Assert.Equal(20, Zone.T.Ch.T[0, 0]);
            Click(edit.FindControl<Button>("Exit"));
            Assert.Equal(System.IO.Modbus.FC_CmdDef.FC23_WRITE_READ, ModbusMaster.Cmd[0].FC);
            w.Close();
        }

        [AvaloniaFact]
        public void ComPortsGivesBaudAndParityAndTheMasterOpensItsPortWithThem()
        {
            using PtyPair line = new PtyPair();
            MainWindow w = Start(line);

            Registers regs = Open(new Registers());
            Click(regs.FindControl<Button>("PortSetup"));
            ComPorts ports = Top<ComPorts>();
            // The baud and parity lists are told apart by one entry each list holds.
            ComboBox baud = Grid(ports).Children.OfType<ComboBox>().First(c => ((IEnumerable<string>)c.ItemsSource).Contains("9600"));
            ComboBox parity = Grid(ports).Children.OfType<ComboBox>().First(c => ((IEnumerable<string>)c.ItemsSource).Contains("Even"));
            baud.SelectedItem = "9600";
            parity.SelectedItem = "Even";
            Grid(ports).Children.OfType<CheckBox>().First(c => (c.Content as string) == "Data Direction Control").IsChecked = true;
            // Exit is what applies the choices to the master and its port.
            Click(ports.FindControl<Button>("Exit"));

            Assert.Equal((int)SerialTransport.Rs.BAUD9600, ModbusMaster.baudRate);
            Assert.Equal((int)SerialTransport.Rs.EVEN, ModbusMaster.parity);
            Assert.Equal(line.A, ModbusMaster.portName);
            // The port is checked open with the new speed and parity, not only the master's
            // fields.
            Assert.True(ModbusMaster.serialTransport.IsOpen);
            Assert.Equal((int)SerialTransport.Rs.BAUD9600, ModbusMaster.serialTransport.baudRate);
            Assert.Equal((int)SerialTransport.Rs.EVEN, ModbusMaster.serialTransport.parity);
            // the port's line speed as the system holds it (a pty keeps no parity)
            Process stty = Process.Start(new ProcessStartInfo("stty", "-F " + line.A) { RedirectStandardOutput = true });
            string settings = stty.StandardOutput.ReadToEnd();
            stty.WaitForExit();
            Assert.Contains("speed 9600 baud", settings);
            // The change is flagged for saving to the module's file.
            Assert.True(ModbusMaster.module.IsfileWriteReq);
            Assert.True(ModbusMaster.DataDirCtrlEnable);
            Assert.True(ModbusMaster.serialTransport.DataDirCtrlEnable);
            w.Close();
        }

        [AvaloniaFact]
        public void DeviceStatusShowsASilentDeviceOutOfCommsAndClearsItsErrorCount()
        {
            using PtyPair line = new PtyPair();
            MainWindow w = Start(line);
            ModbusMaster.devices[(int)ModbusMaster.DeviceDef.Modbus2].Build();
            using SerialPort dev = line.Open();
            // The device's monitor is kept so its error count can be read after ResetErrs.
            ModbusMaster.DeviceMonitor monitor = ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor;

            Registers regs = Open(new Registers());
            Click(regs.FindControl<Button>("Comms"));
            DeviceStatus status = Top<DeviceStatus>();
            // The button is named by the RegDeviceDef with the same number as DevIdxDef.ZControl.
            Click(ButtonOf(status, ((ModbusMaster.RegDeviceDef)ModbusMaster.DevIdxDef.ZControl).ToString()));
            Assert.Equal("1", At<TextBlock>(status, 8, 2).Text);
            // Column 5 of row 8 shows the device's address, 61.
            Assert.Equal("61", At<TextBlock>(status, 8, 5).Text);

            int answered = 0;
            // Only the first request is answered, so the wait ends once column 12 shows the device
            // in comms.
            Run(dev, true, f => answered++ == 0 ? ModbusMasterTests.Fc23Reply(61, ZoneSensor(20)) : null, () => At<TextBlock>(status, 8, 12).Text == "√");
            Assert.Equal("√", At<TextBlock>(status, 8, 12).Text);
            // Every request now goes unanswered until the device shows out of comms.
            Run(dev, true, f => null, () => At<TextBlock>(status, 8, 12).Text == "x");
            Assert.Equal("x", At<TextBlock>(status, 8, 12).Text);
            // Column 16 shows the error count, 1 after the silence.
            Assert.Equal("1", At<TextBlock>(status, 8, 16).Text);

            Click(status.FindControl<Button>("ResetErrs"));
            // ResetErrs clears the count in the monitor at once; the screen shows it only after
            // the engine runs again.
            Assert.Equal(0, monitor.ErrCnt(0));
            Run(dev, true, f => null, () => At<TextBlock>(status, 8, 16).Text == "0");
            Assert.Equal("0", At<TextBlock>(status, 8, 16).Text);
            // The device stays out of comms after the reset, because it still does not answer.
            Assert.Equal("x", At<TextBlock>(status, 8, 12).Text);
            Click(status.FindControl<Button>("Exit"));
            w.Close();
        }

        [AvaloniaFact]
        public void DiagIOForcingRelayOneOnPutsItInTheNextIoFrame()
        {
            using PtyPair line = new PtyPair();
            MainWindow w = Start(line);
            // Relay 1 of IO module 1 is given a type, so the module is in use and is polled.
            Relay.cfg.RelayType[0, 0, 0] = Relay.RelayTypeDef.Zone;     // IO module 1 in use
            ModbusMaster.devices[(int)ModbusMaster.DeviceDef.Modbus1].Build();
            using SerialPort dev = line.Open();

            DiagIO diag = Open(new DiagIO());
            CheckBox force = Grid(diag).Children.OfType<CheckBox>().First(c => (c.Content as string) == "Force relays (no timers)");
            force.IsChecked = true;
            // Setting IsChecked does not raise Click, so the event is raised by hand to reach the
            // screen's handler.
            force.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Relay 1's button sits at row 11, column 4 of the screen's grid.
            Button relay1 = At<Button>(diag, 11, 4);
            Click(relay1);
            List<byte[]> frames = new List<byte[]>();
            // Each request is answered as module 31 with 18 zero bytes; the wait ends after the
            // first frame.
            Run(dev, true, f => { frames.Add(f); return (ModbusMasterTests.Fc23Reply(31, new byte[18])); }, () => frames.Count > 0);
            // One more engine second and UI pass, so the button's colour follows the forced state
            // before it is checked.
            TestEngine.Second();
            Dispatcher.UIThread.RunJobs();

            Assert.NotEmpty(frames);
            Assert.All(frames, f => Assert.Equal(31, f[0]));
            // Frame byte 12 is write data byte 1, and its bit 0 carries relay 1.
            Assert.Equal(0x01, frames[0][12] & 0x01);
            Assert.Equal(Colors.Red, ((SolidColorBrush)relay1.Background).Color);
            Click(diag.FindControl<Button>("Exit"));
            // Exit ends the forcing, as the cleared flag shows.
            Assert.False(Relay.DiagRelayControlExcludingTimers);
            w.Close();
        }

        [AvaloniaFact]
        public void DiagDemoFillsTheArchiveThatTheHistoryPlots()
        {
            // No serial line is opened, because the demo fills the archive without any device.
            TestEngine.Start();
            Env.Dat.max_zones = 2;
            MainWindow w = new MainWindow();
            w.Show();

            DiagDemo demo = Open(new DiagDemo());
            Click(demo.FindControl<Button>("Demo"));

            // the history screen's line graph and pie chart of zone 1 over the last 7 days
            Zone.ZnIdx = 0;
            double[] x = null, tch1 = null, tch2 = null, sp = null, y = null;
            string[] label = null;
            // Today by the program's clock, which TestEngine.Start resets to the system time.
            DateTime today = Utils.RTC.Now.Date;
            Assert.Equal(Zone.ErrArchiveDef.Err_None, Zone.LoadFromArchiveLineGraphSingleZone(ref x, ref tch1, ref tch2, ref sp, today, 7));
            // The demo fills at least six full days of zone 1's archive, each reading 20 with a
            // set point of 21.
            Assert.True(tch1.Length >= 6 * Zone.MaxArchiveTicsInDay);
            Assert.All(tch1, t => Assert.Equal(20, t));
            Assert.All(sp, s => Assert.Equal(21, s));
            // The pie chart covers seven days counted from six days back, which ends today.
            Assert.Equal(Zone.ErrArchiveDef.Err_None, Zone.LoadFromArchivePieChartSingleZone(Zone.ArchivePieZoneStateDef.HeatingON, ref x, ref y, ref label, today.AddDays(-6), 7));
            // x[1] must reach 6 × 24 = 144.
            Assert.True(x[1] >= 6 * 24);
            Assert.Equal("Living Room", Zone.ZonePf[0].label);
            w.Close();
        }
    }
}
