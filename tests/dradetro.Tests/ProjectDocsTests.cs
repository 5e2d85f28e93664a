/*
 * Checks the project-document sheets reached from the ProjectDocs screen: producing PDFs, editing
 * a zone label or the requirements text on a sheet, and configuring a zone and an IO module from
 * an imported schematic. Open builds the main window through TestEngine.Window, sets the project
 * folder and shows ProjectDocs. OpenSheet presses a document button and takes the newest window
 * owned by the main window as the sheet. Type replaces a box's text through the headless keyboard,
 * and Click finds buttons by caption anywhere in a control's logical tree. The static folder is
 * set by Open and used by the assertions on written files.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Core;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace dradetro.Tests
{
    // the project documents (SheetsPdf) from the ProjectDocs screen the user Setup menu opens
    public class ProjectDocsTests
    {
        /// <summary>
        /// The project folder of the current test, where PDFs are written under SheetImages.
        /// </summary>
        static string folder;

        // the engine and MainWindow as App starts them, on a fresh project folder, and ProjectDocs opened as IconProjectDocs_Click does
        static MainWindow Open(out UI_UserControls.Setup.Engineering.Advanced.ProjectDocs docs)
        {
            MainWindow w = TestEngine.Window();
            folder = Utils.File.cc100folderProjectFolder;
            // The desktop configuration is pointed at the same folder, so sheets save and produce
            // there.
            Desktop.Cfg.dat.ProjectFolder = folder;
            docs = new UI_UserControls.Setup.Engineering.Advanced.ProjectDocs();
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, docs, 0, 0);
            Dispatcher.UIThread.RunJobs();
            return (w);
        }

        static void Click(ILogical parent, string text)
        {
            // Searches all logical descendants, so it reaches buttons in nested panels and in
            // sheet windows. First throws if no caption matches.
            parent.GetLogicalDescendants().OfType<Button>().First(b => (b.Content as string) == text).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        // opens a document by its ProjectDocs button: the sheet shows as a window the main window owns
        static Utils.UI.Sheet OpenSheet(MainWindow w, UI_UserControls.Setup.Engineering.Advanced.ProjectDocs docs, string doc)
        {
            Click(docs, doc);
            // A sheet opens as a window owned by the main window. The newest owned window is the
            // one this click opened.
            Utils.UI.Sheet sheet = (Utils.UI.Sheet)w.OwnedWindows.Last();
            Assert.True(sheet.IsVisible);
            return (sheet);
        }

        static void Type(Window w, TextBox box, string text)
        {
            box.Focus();
            // Selecting all first makes the typed text replace any existing text rather than add
            // to it.
            box.SelectAll();
            w.KeyTextInput(text);
            w.KeyRelease(Key.A, RawInputModifiers.None, PhysicalKey.A, "a");
            Dispatcher.UIThread.RunJobs();
        }

        [AvaloniaFact]
        public void ZoneSheetIsProducedAsOnePagePdfWithItsImage()
        {
            MainWindow w = Open(out var docs);
            // Writes every sheet as a PDF into the SheetImages subfolder of the project folder.
            Click(docs, "Produce PDF files");

            string pdf = Path.Combine(folder, "SheetImages", "Zone_1-16.pdf");
            Assert.True(System.IO.File.Exists(pdf));
            using (PdfDocument doc = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
            {
                Assert.Equal(1, doc.PageCount);
                PdfDictionary xobjects = doc.Pages[0].Resources.Elements.GetDictionary("/XObject");
                // The page's first XObject is a reference, and resolving it gives the image's
                // dictionary.
                PdfDictionary image = (PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)xobjects.Elements.Values.First()).Value;
                Assert.Equal("/Image", image.Elements.GetName("/Subtype"));
                // PageCols × 20 × 3 / 2 is exactly 30 pixels for each page column.
                Assert.Equal(Utils.UI.Sheet.PageCols * 20 * 3 / 2, image.Elements.GetInteger("/Width"));
            }
            // the requirements sheet's completion, raised after every sheet was written, says where
            Assert.Contains(docs.GetLogicalDescendants().OfType<TextBlock>(), t => t.Text != null && t.Text.EndsWith("PDF files written to " + Path.Combine(folder, "SheetImages")));
            w.Close();
        }

        [AvaloniaFact]
        public void ZoneLabelEditedOnTheSheetIsSavedOnClose()
        {
            MainWindow w = Open(out var docs);
            Utils.UI.Sheet sheet = OpenSheet(w, docs, "Zones 1-16");
            TextBox label = sheet.grid.Children.OfType<TextBox>().First();
            Type(sheet, label, "Kitchen");
            Click(sheet, "Close");

            Assert.False(sheet.IsVisible);
            Assert.Equal("Kitchen", Zone.ZonePf[0].label);
            // A fresh Modules and Load(false) read the configuration back from disk, so the label
            // must have been saved, not only held in memory.
            new Modules();
            Modules.Load(false);
            Assert.Equal("Kitchen", Zone.ZonePf[0].label);
            w.Close();
        }

        [AvaloniaFact]
        public void RequirementsTextIsKeptWhenReopenedAndProduced()
        {
            MainWindow w = Open(out var docs);
            Utils.UI.Sheet sheet = OpenSheet(w, docs, "Requirements");
            Type(sheet, sheet.grid.Children.OfType<TextBox>().First(), "Underfloor heating in every room");
            Click(sheet, "Close");

            // After the in-memory object is replaced, the reopened sheet can only show the text if
            // it was stored.
            SheetsPdf.SheetRequirements.requirements = new SheetsPdf.SheetRequirements.Requirements();   // as after a restart
            sheet = OpenSheet(w, docs, "Requirements");
            Assert.Equal("Underfloor heating in every room", sheet.grid.Children.OfType<TextBox>().First().Text);
            Click(sheet, "Close");

            // Producing PDFs must also reload the stored text into a fresh requirements object.
            SheetsPdf.SheetRequirements.requirements = new SheetsPdf.SheetRequirements.Requirements();
            Click(docs, "Produce PDF files");
            Assert.True(System.IO.File.Exists(Path.Combine(folder, "SheetImages", "Requirements.pdf")));
            Assert.Equal("Underfloor heating in every room", SheetsPdf.SheetRequirements.requirements.content);
            sheet = OpenSheet(w, docs, "Requirements");
            Assert.Equal("Underfloor heating in every room", sheet.grid.Children.OfType<TextBox>().First().Text);
            w.Close();
        }

        [AvaloniaFact]
        public void KicadImportConfiguresTheZoneAndTheIOModule()
        {
            MainWindow w = Open(out var docs);
            string drawings = Path.Combine(folder, "Kicad");
            Directory.CreateDirectory(drawings);
            // The schematic holds one zone sensor labelled Kitchen on module 1, relay 3, and one
            // IO module labelled Plant.
            System.IO.File.WriteAllText(Path.Combine(drawings, "plant.kicad_sch"), KicadSch);
            Desktop.Cfg.dat.DrawingsFolder = drawings;

            Utils.UI.Sheet sheet = OpenSheet(w, docs, "Devices");
            // Import has to follow Check All, and Configure has to follow Import, for the devices
            // to reach the configuration.
            Click(sheet, "Check All");
            Click(sheet, "Import from drawings");
            Click(sheet, "Configure from Import");
            Click(sheet, "Close");

            Assert.Equal("Kitchen", Zone.ZonePf[0].label);
            Assert.Equal(Zone.ZnSensorTypeDef.Digital, Zone.ZonePf[0].SrcType);
            // The zone's device is stored as the sensor type's index in Id_ZN_D.
            Assert.Equal(Utils.Enumeration.Idx<Device.Id_ZN_D>(Device.Id_ZN_D.ZND_cc765), Zone.ZonePf[0].device);
            Assert.Equal("Plant", Relay.cfg.IOLabel[0]);
            Assert.Equal(Device.Id_IO.R16, Relay.cfg.IOModuleType[0]);
            // Relay index 2 is relay 3 of module 1, made a zone relay for zone index 0.
            Assert.Equal(Relay.RelayTypeDef.Zone, Relay.cfg.RelayType[0, 2, 0]);
            Assert.Equal(0, Relay.cfg.RelayIdxP[0, 2, 0]);
            Assert.Equal("Kitchen", Relay.cfg.RelayLabel[0, 2]);
            w.Close();
        }

        // a KiCad 8 schematic: a digital zone sensor (zone 1 on IO module 1 relay 3) and an R16 IO module
        const string KicadSch = @"(kicad_sch
	(version 20231120)
	(generator ""eeschema"")
	(generator_version ""8.0"")
	(uuid ""0b6c5c52-3f0e-4c4a-9d7e-1f2a3b4c5d6e"")
	(paper ""A4"")
	(lib_symbols
		(symbol ""LannevioControls:ZND_cc765""
			(exclude_from_sim no)
			(in_bom yes)
			(on_board yes)
		)
		(symbol ""LannevioControls:IOD_R16""
			(exclude_from_sim no)
			(in_bom yes)
			(on_board yes)
		)
	)
	(wire
		(pts
			(xy 50.8 50.8) (xy 76.2 50.8)
		)
		(stroke
			(width 0)
			(type default)
		)
		(uuid ""1c2d3e4f-5a6b-4c7d-8e9f-0a1b2c3d4e5f"")
	)
	(symbol
		(lib_id ""LannevioControls:ZND_cc765"")
		(at 50.8 50.8 0)
		(unit 1)
		(exclude_from_sim no)
		(in_bom yes)
		(on_board yes)
		(dnp no)
		(uuid ""2d3e4f5a-6b7c-4d8e-9f0a-1b2c3d4e5f6a"")
		(property ""Reference"" ""ZD1-Kitchen,M1,R3,TS""
			(at 50.8 45.72 0)
			(effects
				(font
					(size 1.27 1.27)
				)
			)
		)
	)
	(symbol
		(lib_id ""LannevioControls:IOD_R16"")
		(at 101.6 50.8 0)
		(unit 1)
		(exclude_from_sim no)
		(in_bom yes)
		(on_board yes)
		(dnp no)
		(uuid ""3e4f5a6b-7c8d-4e9f-0a1b-2c3d4e5f6a7b"")
		(property ""Reference"" ""IO1-Plant""
			(at 101.6 45.72 0)
			(effects
				(font
					(size 1.27 1.27)
				)
			)
		)
	)
)
";
    }
}
