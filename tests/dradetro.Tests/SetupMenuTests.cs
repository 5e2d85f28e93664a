/*
 * Drives the user Setup menu in a headless Avalonia window. Each test starts a fresh engine and
 * MainWindow through TestEngine.Window, opens the menu with the home screen's Setup button, and
 * reaches a sub-screen either by raising Click on named buttons or by real mouse presses. Screens
 * stack as children of the static MainWindow.BaseGrid, so Top reads the last child to find what a
 * click opened. After each step the UI thread's queue is run, so posted work is done before
 * assertions read engine state such as Env.Dat, Zone.ZonePf or a module's write flag.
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
using Avalonia.VisualTree;
using Core;
using dradetro.UI_UserControls.User.Setup;
using Xunit;

namespace dradetro.Tests
{
    // the user Setup menu opened by the home screen's Setup button, and the screens it opens
    public class SetupMenuTests
    {
        /// <summary>
        /// MainWindow.BaseGrid is static, so this sees whichever window the current test built, and
        /// the last child is the screen added most recently.
        /// </summary>
        static Control Top()
        {
            return (MainWindow.BaseGrid.Children.Last());
        }

        /// <summary>
        /// The routed Click event is raised straight on the button, with no hit testing, so the
        /// button need not be visible or laid out. RunJobs then lets queued handler work finish
        /// before the caller checks anything. An unknown name makes FindControl return null, and
        /// the call then throws.
        /// </summary>
        static void Click(Control parent, string name)
        {
            parent.FindControl<Button>(name).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        // a mouse click in the middle of c, or x from its left
        static void Press(Window w, Control c, double x = -1)
        {
            // TranslatePoint maps the point from c's coordinates into the window's. It returns
            // null when c is not in the window's visual tree, so .Value throws. The default x of
            // -1 picks the horizontal centre, while Press(w, box, 8) aims 8 px from the left edge
            // at half height.
            Point p = c.TranslatePoint(new Point(x < 0 ? c.Bounds.Width / 2 : x, c.Bounds.Height / 2), w).Value;
            // Unlike Click, this goes through the window's input, so whatever control is hit at p
            // receives the press.
            w.MouseDown(p, MouseButton.Left);
            w.MouseUp(p, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
        }

        static Setup OpenSetup(Window w)
        {
            // The cast below throws if the Setup button opened any other screen, which fails the
            // test at that point.
            Click(w, "Setup");
            return ((Setup)Top());
        }

        // the pass code pickers of the menu in grid row row, left to right
        static Utils.UI.comboBox[] Pickers(Setup s, int row)
        {
            // Pickers are matched by grid row rather than by name, and sorting by column puts the
            // leftmost digit first. The rows the tests pass, 11 for the user code and 24 for the
            // engineer code, tie them to the menu's layout.
            return (s.GetVisualDescendants().OfType<Utils.UI.comboBox>().Where(c => Grid.GetRow(c) == row).OrderBy(c => Grid.GetColumn(c)).ToArray());
        }

        [AvaloniaFact]
        public void ZoneLabelTypedOnEditZoneLabelIsKeptAfterExit()
        {
            MainWindow w = TestEngine.Window();
            // Two zones make zone index 1 selectable on the label screen.
            Env.Dat.max_zones = 2;
            Setup s = OpenSetup(w);
            Click(s, "IconEditLabels");
            EditZoneLabel ed = (EditZoneLabel)Top();

            // Index 1 in the zone selector's first picker chooses the second zone, which is why
            // the label is checked on Zone.ZonePf[1].
            ed.FindControl<UI_UserControls.ZoneSelect>("ZoneSelect").GetVisualDescendants().OfType<Utils.UI.comboBox>().First().SelectedIndex = 1;
            Dispatcher.UIThread.RunJobs();
            // The on-screen keys carry no names, so they are found by their text and pressed with
            // the mouse.
            Button[] keys = ed.GetVisualDescendants().OfType<Button>().ToArray();
            // Clear comes first so the label ends up as exactly the seven letters typed.
            Press(w, keys.First(b => b.Content?.ToString() == "Clear"));
            foreach (char c in "kitchen")
            {
                Press(w, keys.First(b => b.Content?.ToString() == c.ToString()));
            }
            Click(ed, "Exit");

            Assert.Equal("kitchen", Zone.ZonePf[1].label);
            // Exit only flags the zone module for writing; the write itself isn't awaited here.
            Assert.True(Zone.module.IsfileWriteReq);
            w.Close();
        }

        [AvaloniaFact]
        public void EngineerCodeKeepsIOSetupClosedUntilRight()
        {
            MainWindow w = TestEngine.Window();
            Env.Dat.PwEngEnable = true;
            Env.Dat.EngPw1 = 1;
            Env.Dat.EngPw2 = 2;
            Env.Dat.EngPw3 = 3;
            Env.Dat.EngPw4 = 4;
            Setup s = OpenSetup(w);
            Utils.UI.comboBox[] eng = Pickers(s, 24);

            // A picker's SelectedIndex is its digit, so 1,2,3,5 is wrong only in the last digit,
            // and the IO button must leave the Setup menu on top.
            eng[0].SelectedIndex = 1;
            eng[1].SelectedIndex = 2;
            eng[2].SelectedIndex = 3;
            eng[3].SelectedIndex = 5;
            Click(s, "IconSetupIO");
            Assert.Same(s, Top());

            // With 4 the code matches 1,2,3,4, and the same button now opens the engineering IO
            // Setup screen.
            eng[3].SelectedIndex = 4;
            Click(s, "IconSetupIO");
            Assert.IsType<UI_UserControls.Setup.Engineering.IO.Setup>(Top());
            w.Close();
        }

        [AvaloniaFact]
        public void UserPassCodeSetOnTheMenuIsSavedAndThenRequired()
        {
            MainWindow w = TestEngine.Window();
            Env.Dat.PwUserEnable = true;        // the installer's switch (Passwords screen)
            Setup s = OpenSetup(w);
            Utils.UI.comboBox[] user = Pickers(s, 11);
            // Indexes 4,3,2,1 must come back as UserPasswordId1 to UserPasswordId4 after the
            // reload below.
            user[0].SelectedIndex = 4;
            user[1].SelectedIndex = 3;
            user[2].SelectedIndex = 2;
            user[3].SelectedIndex = 1;
            Press(w, s.FindControl<CheckBox>("CheckBoxPwUserActive"), 8);
            Click(s, "Exit");
            // One engine second lets the module write what Exit requested, so the file holds the
            // new code before Load reads it.
            TestEngine.Second();

            // Both values are reset in memory first, so the assertions can only pass if Load read
            // them back from the file.
            Env.Dat.UserPasswordId1 = 0;
            Env.Dat.PwUserActive = false;
            Env.module.Load();
            Assert.Equal(new[] { 4, 3, 2, 1 }, new[] { Env.Dat.UserPasswordId1, Env.Dat.UserPasswordId2, Env.Dat.UserPasswordId3, Env.Dat.UserPasswordId4 });
            Assert.True(Env.Dat.PwUserActive);

            // With the code active, MasterMode now opens the user password screen.
            Click(w, "MasterMode");
            Assert.IsType<UI_UserControls.Home.UserPassword>(Top());
            w.Close();
        }

        [AvaloniaFact]
        public void ServiceRecordCreatedIsListedAfterReopening()
        {
            MainWindow w = TestEngine.Window();
            SysEnv.Dat.CommissionDate = "01/03/2026";
            Setup s = OpenSetup(w);
            Click(s, "IconSetupServiceRecord");
            ServiceRecord sr = (ServiceRecord)Top();
            Click(sr, "CreateRecord");
            sr.FindControl<TextBox>("RecordText").Text = "Pump 2 replaced";
            Click(sr, "SaveRecord");
            // The record's name is made by the screen, so it is read back after saving and must
            // then appear exactly in the reopened list.
            string name = sr.FindControl<TextBlock>("RecordName").Text;
            Click(sr, "Exit");

            // Reopening builds a new ServiceRecord screen, so finding the record shows it was
            // stored and not only held by the first screen.
            Click(s, "IconSetupServiceRecord");
            sr = (ServiceRecord)Top();
            ListBox list = sr.FindControl<ListBox>("ListRecords");
            Assert.Contains(name, list.ItemsSource.Cast<string>());
            // Selecting the name loads that record's text back into RecordText.
            list.SelectedItem = name;
            Dispatcher.UIThread.RunJobs();
            Assert.Equal("Pump 2 replaced", sr.FindControl<TextBox>("RecordText").Text);
            w.Close();
        }

        [AvaloniaFact]
        public void DatFileMgmtCopiesTheModuleFilesOutAndBack()
        {
            MainWindow w = TestEngine.Window();
            // A GUID in the folder name keeps each run's backup apart.
            string backup = Path.Combine(Path.GetTempPath(), "dradetro-backup-" + Guid.NewGuid().ToString("N"));
            Zone.ZonePf[0].label = "Before";
            // This save makes "Before" the content of the Zone.Dat that CopyOut copies.
            Zone.module.Save();
            Setup s = OpenSetup(w);
            Click(s, "IconSetupProjectDatFiles");
            var d = (UI_UserControls.Setup.Engineering.Advanced.Environment.DatFileMgmt)Top();

            d.FindControl<TextBox>("Folder").Text = backup;
            Click(d, "CopyOut");
            Assert.True(File.Exists(Path.Combine(backup, "Zone.Dat")));

            // Saving "After" overwrites the project's file, so the label reads "Before" again only
            // if CopyIn restores the backup and reloads it into Zone.ZonePf.
            Zone.ZonePf[0].label = "After";
            Zone.module.Save();
            Click(d, "CopyIn");
            Assert.Equal("Before", Zone.ZonePf[0].label);
            w.Close();
        }

        [AvaloniaFact]
        public void ModulesScreenDisablesALicensedProductAndShowsAnUnlicensedOne()
        {
            MainWindow w = TestEngine.Window();
            // Constructing the Module is enough for it to be listed on the Modules screen as "Test
            // Product", and the screen shows it as not licensed.
            Module unlicensed = new Module(Module.Id.SMS, () => true, (b, d) => b, null, false, false, false, "Test Product");
            Setup s = OpenSetup(w);
            Click(s, "IconModules");
            var m = (UI_UserControls.Setup.Engineering.Advanced.Environment.Modules)Top();
            CheckBox[] boxes = m.GetVisualDescendants().OfType<CheckBox>().ToArray();

            Assert.True(Cooling.module.IsProductEnabled);
            // Unchecking the box switches the product off at once, with no Exit needed.
            boxes.First(c => (string)c.Content == Cooling.module.label).IsChecked = false;
            Assert.False(Cooling.module.IsProductEnabled);

            CheckBox t = boxes.First(c => (string)c.Content == "Test Product");
            // The licence text sits one row below and one column to the right of the product's
            // check box, and it is found by that offset.
            TextBlock licence = m.GetVisualDescendants().OfType<TextBlock>().First(b => Grid.GetRow(b) == Grid.GetRow(t) + 1 && Grid.GetColumn(b) == Grid.GetColumn(t) + 1);
            Assert.Equal("Not licensed", licence.Text);
            Assert.False(t.IsEnabled);
            // The box is disabled, but IsChecked can still be set in code; the product must stay
            // disabled even so.
            t.IsChecked = true;
            Assert.False(unlicensed.IsProductEnabled);
            w.Close();
        }
    }
}
