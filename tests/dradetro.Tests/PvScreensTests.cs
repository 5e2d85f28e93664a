/*
 * Drives the PV screens and the screens reached from them: load lines, emulation, screed heat-up
 * and module status, plus the tab rows of the PV and I/O screens. Screens are opened through the
 * Setup and Advanced menus with helpers from other test classes. Their controls are made in code,
 * so Ctl reads them from private fields by reflection. Tests that talk to PV module 1 put the
 * master on a pty line, and the others start with no line and only check what the screens store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Core;
using dradetro.UI_UserControls;
using Xunit;
using PvConfig = dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.PV.Config;
using PvStatus = dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.PV.Status;
using DiagIO = dradetro.UI_UserControls.Setup.Engineering.Advanced.Diagnostics.DiagIO;
using ScreedConfig = dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.ScreedHtUp.Config;
using InitSetup = dradetro.UI_UserControls.Setup.Engineering.Init.Setup;

namespace dradetro.Tests
{
    // the PV screens opened from the Advanced menu's PV button; the test plays PV module 1 (address 41) on a pty line
    public class PvScreensTests
    {
        // the engine as App starts it, the master on one end of the line (if any), the home screen shown
        static MainWindow Start(PtyPair line)
        {
            TestEngine.Start();
            // Tests with no line give null and never touch the master's port.
            if (line != null)
            {
                ModbusMaster.portName = line.A;
                TestEngine.Second();     // the master makes its transport on its first run
                ModbusMaster.serialTransport.Refresh(ModbusMaster.baudRate, ModbusMaster.parity, ModbusMaster.databits, ModbusMaster.stopbits, line.A, true);
            }
            MainWindow w = new MainWindow();
            w.Show();
            return (w);
        }

        // home Setup button, the Setup menu's Advanced button, then the Advanced menu's PV button
        static PvConfig OpenPv(MainWindow w)
        {
            return (ZigbeeScreensTests.OpenFromAdvanced<PvConfig>(w, "PV"));
        }

        static void Click(Button b)
        {
            b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        // a control the screen keeps in a field (made in code, not named in a view)
        static T Ctl<T>(object screen, string field)
        {
            // A boxed field value comes back through the cast, so Ctl<int> works; a misspelt field
            // name ends in a NullReferenceException from GetValue.
            return ((T)screen.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen));
        }

        static Button BlockButton(Block block, int idx)
        {
            // Buttons are counted in the order they were added to the Block's grid, so idx 0 is
            // the first tab.
            return (block.FindControl<Grid>("BaseGrid").Children.OfType<Button>().ElementAt(idx));
        }

        static Button ButtonOf(PvConfig cfg, string text)
        {
            // Single throws unless exactly one button has this text.
            return (cfg.FindControl<Grid>("BaseGrid").Children.OfType<Button>().Single(b => (b.Content as string) == text));
        }

        [AvaloniaFact]
        public void InvertedLoadLineEmulatedMidwayShowsMidScaleAndTheModuleIsSentIt()
        {
            using PtyPair line = new PtyPair();
            MainWindow w = Start(line);
            using SerialPort dev = line.Open();

            // PV #1 a 12 V PV8, channel 1 enabled, load line 20 °C -> 10 V, 40 °C -> 0 V (inverted)
            PvConfig cfg = OpenPv(w);
            // Tab 0 selects channel 1 of PV #1, which the later lines edit.
            Click(BlockButton(Ctl<Block>(cfg, "PvChBlk"), 0));
            Ctl<ComboBox>(cfg, "comboBoxModuleTypeSelection").SelectedIndex = (int)Device.Id_PV.PV_CC780_PV8_12V;
            Ctl<CheckBox>(cfg, "CheckBox_Enable").IsChecked = true;
            // Each list's selected index is the value itself: 40 °C, 20 °C, 10 V and 0 V.
            Ctl<ComboBox>(cfg, "NumericUpDown_RefHi").SelectedIndex = 40;
            Ctl<ComboBox>(cfg, "NumericUpDown_RefLo").SelectedIndex = 20;
            Ctl<ComboBox>(cfg, "NumericUpDown_DACHi").SelectedIndex = 10;
            Ctl<ComboBox>(cfg, "NumericUpDown_DACLo").SelectedIndex = 0;
            // Clicking the graph picture stores the load line as Reverse, and the values typed
            // above are already held in PV.cfg.
            Click(cfg.FindControl<Button>("PictureBox_Graph"));
            Assert.Equal(PV.GraphTypeDef.Reverse, PV.cfg.LL[0, 0, 0].GraphType);
            Assert.Equal(20, PV.cfg.LL[0, 0, 0].RefLo);
            Assert.Equal(40, PV.cfg.LL[0, 0, 0].RefHi);
            Assert.True(PV.cfg.Pv[0, 0].Enable);
            Click(cfg.FindControl<Button>("Exit"));     // the module goes into the master's poll

            // emulating a reference of 30 °C: mid-scale out, shown and sent in the module's next frame
            cfg = OpenPv(w);
            Ctl<CheckBox>(cfg, "CheckBox_Emulate").IsChecked = true;
            // 30 °C is halfway between 20 and 40, so the inverted line gives mid-scale, DAC 128.
            Ctl<Slider>(cfg, "RefEmul").Value = 30;
            TextBlock output = cfg.FindControl<TextBlock>("OutputMsg");
            // The expected text, with the DAC's voltage shown to at most two decimals.
            string shown = "DAC: 128 V: " + PV.DACToV(128).ToString("0.##");
            int sent = -1;
            // Frames for addresses other than 41 are ignored and left unanswered.
            ModbusMasterTests.Run(dev, f =>
            {
                if (f[0] != 41) return (null);
                sent = f[12];       // channel 1's DAC (data byte 1)
                return (ModbusMasterTests.Fc23Reply(41, new byte[18]));
            }, () => output.Text == shown && sent == 128);

            Assert.Equal(shown, output.Text);
            // The output is held in the port status as well as shown and sent.
            Assert.Equal(128, PV.cfg.PortStatus[0, 0].dac);
            Assert.Equal(128, sent);
            Click(cfg.FindControl<Button>("Exit"));
            // Leaving the screen turns emulation off.
            Assert.False(PV.Emulate);
            w.Close();
        }

        [AvaloniaFact]
        public void TheLastTabOfTheChannelAndIoModuleRowsIsChosenWhereItShows()
        {
            MainWindow w = Start(null);
            PvConfig cfg = OpenPv(w);
            // Tab 7 is the last of the channel row; Tap works through the window, where the tab is
            // shown.
            EngineeringSetupTests.Tap(w, BlockButton(Ctl<Block>(cfg, "PvChBlk"), 7));
            // The screen's channel index follows the tapped tab.
            Assert.Equal(7, Ctl<int>(cfg, "PVChannelIdx"));
            ZigbeeScreensTests.ExitAdvanced(cfg);

            // the Advanced menu's I/O button: module 8, the last of one line of tabs
            DiagIO io = ZigbeeScreensTests.OpenFromAdvanced<DiagIO>(w, "I/O");
            // Module 8's tab, index 7, is the last in the I/O screen's row.
            EngineeringSetupTests.Tap(w, BlockButton(Ctl<Block>(io, "IO"), 7));
            Assert.Equal(7, Ctl<int>(io, "ModuleIdx"));
            w.Close();
        }

        [AvaloniaFact]
        public void ChannelsTheQuickBuildEnablesForCoolingAreEditedOnThePvScreen()
        {
            MainWindow w = Start(null);
            InitSetup init = EngineeringSetupTests.OpenFromSetupMenu<InitSetup>(w, "IconSetupInit_Click");
            init.FindControl<CheckBox>("coolingPVStd").IsChecked = true;
            init.FindControl<CheckBox>("coolingVRF").IsChecked = false;
            // Module 1 is set to a PV8 before the quick build, so the build adds a PV8 command, as
            // the next assertion checks.
            PV.cfg.ModuleType[0] = Device.Id_PV.PV_CC780_PV8_12V;
            EngineeringSetupTests.ConfigureAndSave(init);
            Assert.Contains(ModbusMaster.Cmd, c => c.Device == ModbusMaster.RegDeviceDef.i_PV8);

            PvConfig cfg = OpenPv(w);
            Button ch2 = BlockButton(Ctl<Block>(cfg, "PvChBlk"), 1);
            // Channel 2's tab is enabled on the PV screen after the build.
            Assert.True(ch2.IsEnabled);
            Click(ch2);
            // The cover over the edit controls is hidden, so the channel can be edited.
            Assert.False(Ctl<Image>(cfg, "CtrlsCover").IsVisible);
            Ctl<ComboBox>(cfg, "NumericUpDown_DACHi").SelectedIndex = 8;
            Click(cfg.FindControl<Button>("Exit"));
            // Exit stores the edited DAC high value in channel 2's load line.
            Assert.Equal(8, PV.cfg.LL[0, 1, 0].DACHi);
            w.Close();
        }

        [AvaloniaFact]
        public void StartingScreedHeatupSetsThePortsStateAndTheFirstStepsOutput()
        {
            MainWindow w = Start(null);
            PvConfig cfg = OpenPv(w);
            // Channel 2 (index 1) is chosen and enabled before its heat-up sequence is opened.
            Click(BlockButton(Ctl<Block>(cfg, "PvChBlk"), 1));
            Ctl<CheckBox>(cfg, "CheckBox_Enable").IsChecked = true;
            Click(Ctl<Button>(cfg, "HtUpSeq"));
            // The heat-up screen is the last child of MainWindow's grid.
            ScreedConfig screed = (ScreedConfig)MainWindow.BaseGrid.Children.Last();

            Click(Ctl<Button>(screed, "InitButton"));
            Assert.True(PV.cfg.PortInitHt[0, 1].Enable);
            // Starting records today's day of the month by the program's clock.
            Assert.Equal(Utils.RTC.Now.Day, PV.cfg.PortInitHt[0, 1].Day);
            Assert.Equal("Target T: 20°C", screed.FindControl<TextBlock>("Label_status_Target_T").Text);
            // One engine second starts the sequence and sets the port's requested output to the
            // first step.
            TestEngine.Second();
            Assert.True(PV.cfg.PortInitHt[0, 1].Running);
            Assert.Equal(PV.cfg.PortInitHt[0, 1].InitialT, PV.cfg.PortStatus[0, 1].ReqOutput);
            // The first step's output equals the initial temperature, 20.
            Assert.Equal(20, PV.cfg.PortStatus[0, 1].ReqOutput);

            Click(screed.FindControl<Button>("Exit"));
            Click(cfg.FindControl<Button>("Exit"));
            w.Close();
        }

        [AvaloniaFact]
        public void PvStatusShowsAModuleThatStopsAnsweringOutOfComms()
        {
            using PtyPair line = new PtyPair();
            MainWindow w = Start(line);
            using SerialPort dev = line.Open();
            PV.cfg.ModuleType[0] = Device.Id_PV.PV_CC780_PV8_12V;
            PV.cfg.Pv[0, 0].Enable = true;
            // The PV8 device's commands are built by hand, with channel 1 enabled, so module 1 is
            // polled.
            ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.i_PV8].Build();

            PvConfig cfg = OpenPv(w);
            Click(ButtonOf(cfg, "PV Status"));
            PvStatus status = (PvStatus)MainWindow.BaseGrid.Children.Last();
            // PV #1 is the first button of the status screen's only Block.
            Button pv1 = BlockButton(status.FindControl<Grid>("BaseGrid").Children.OfType<Block>().Single(), 0);

            // Module 1 answers until its button shows it in comms.
            ModbusMasterTests.Run(dev, f => f[0] == 41 ? ModbusMasterTests.Fc23Reply(41, new byte[18]) : null, () => (pv1.Content as string).StartsWith("PV #1 √"));
            Assert.StartsWith("PV #1 √", pv1.Content as string);
            // Every request now goes unanswered until the button shows the module out of comms.
            ModbusMasterTests.Run(dev, f => null, () => (pv1.Content as string).StartsWith("PV #1 x"));
            Assert.StartsWith("PV #1 x", pv1.Content as string);

            // Both screens are closed in the order they were opened, top first.
            Click(status.FindControl<Button>("Exit"));
            Click(cfg.FindControl<Button>("Exit"));
            w.Close();
        }
    }
}
