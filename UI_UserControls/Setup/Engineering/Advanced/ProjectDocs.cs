/*
 * Builds a fixed grid in code with one button per project document, plus IO module/bank and PV
 * module/channel/level selectors whose selected indexes feed the IO and PV sheets. A document
 * button constructs its sheet with false, to open it for editing. "Produce PDF files" constructs
 * every sheet with true: two per IO module in use, two per enabled PV channel, then the zone,
 * environment, devices and revision sheets, and the requirements sheet last. It counts each one in
 * PdfCount and reports the total when the requirements sheet raises RequirementsPDFGenerated.
 * Removing the control from the Grid in its Tag closes the screen.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using dradetro.SheetsPdf;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced
{
    // the project's documents (the SheetsPdf sheets): open one to edit it, or produce them all as PDF files
    public class ProjectDocs : UserControl
    {
        Grid grid;
        ComboBox IOModule;
        ComboBox IOBank;
        ComboBox PvModule;
        ComboBox PvChannel;
        ComboBox PvLL;
        TextBlock Status;
        /// <summary>
        /// Reset to 0 on each PDF run and increased as each sheet is constructed; it is shown only
        /// from Requirements_PDFGenerated.
        /// </summary>
        int PdfCount;

        // the documents, in the order of their buttons (Tag = index)
        static readonly string[] Docs = { "Installer", "Requirements", "Revision History", "Devices", "Zones 1-16", "Zones 17-32", "Environment", "IO", "PV" };

        public ProjectDocs()
        {
            // ZoneBase.xaml's 800x480 layout
            grid = new Grid();
            // Rows are a 13 px top row, 35 rows of 17 px and a star row; columns are a 30 px
            // column, 48 columns of 20 px, a 14 px column and a star column.
            grid.RowDefinitions.Add(new RowDefinition(13, GridUnitType.Pixel));
            for (int i = 0; i < 35; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition(17, GridUnitType.Pixel));
            }
            grid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(30, GridUnitType.Pixel));
            for (int i = 0; i < 48; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition(20, GridUnitType.Pixel));
            }
            grid.ColumnDefinitions.Add(new ColumnDefinition(14, GridUnitType.Pixel));
            grid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            grid.Background = Avalonia.Media.Brushes.White;

            Utils.UI.TextBlock(1, 1, grid, new string[] { "IBase", "ISetup", "IHdrWin" }, "Project Documents", 0, 30, 400);

            // a button per document: columns of 4, the IO and PV ones under their selectors
            for (int i = 0; i < Docs.Length; i++)
            {
                // Buttons fill columns of four, three rows apart. Example: i = 5 gives row 5 + 1×3
                // = 8 and column 1 + 1×9 = 10. IO (i = 7) and PV (i = 8) are moved to row 11,
                // below their selectors at columns 19 and 28.
                int row = 5 + (i % 4) * 3;
                int col = 1 + (i / 4) * 9;
                if (i == 7)
                {
                    row = 11;
                    col = 19;
                }
                else if (i == 8)
                {
                    row = 11;
                    col = 28;
                }
                Button b = Utils.UI.Button(row, col, grid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, Docs[i], i);
                b.Width = 160;
                b.HorizontalAlignment = HorizontalAlignment.Left;
                b.Click += Doc_Click;
            }

            Utils.UI.TextBlock(3, 19, grid, Utils.UI.GridType.Setup, Utils.UI.TxtType.Bold, "IO module, relays", 1, 9);
            // The selected index is passed to SheetIO as the module number, and IOBank's index (0
            // for relays 1-8, 1 for relays 9-16) as the bank.
            IOModule = Utils.UI.ComboBox(5, 19, grid, Core.IO.ListIO(), new string[] { "IBase", "ISetup", "IStd" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 8, 160);
            IOBank = Utils.UI.ComboBox(8, 19, grid, new List<string> { "Rlys #1-8", "Rlys #9-16" }, new string[] { "IBase", "ISetup", "IStd" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 8, 160);

            Utils.UI.TextBlock(3, 28, grid, Utils.UI.GridType.Setup, Utils.UI.TxtType.Bold, "PV module, channel", 1, 10);
            // The module, channel and Primary/Secondary indexes are passed to SheetPV in that
            // order.
            PvModule = Utils.UI.ComboBox(5, 28, grid, Utils.UI.ListIdx(Core.PV.MaxModule, true, "PV #"), new string[] { "IBase", "ISetup", "IStd" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 8, 160);
            PvChannel = Utils.UI.ComboBox(8, 28, grid, Utils.UI.ListIdx(Core.PV.MaxPvChPerModule, true, "Ch "), new string[] { "IBase", "ISetup", "IStd" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 4, 75);
            PvLL = Utils.UI.ComboBox(8, 32, grid, new List<string> { "Primary", "Secondary" }, new string[] { "IBase", "ISetup", "IStd" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 6, 110);

            Button pdf = Utils.UI.Button(18, 1, grid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Produce PDF files");
            pdf.Width = 200;
            pdf.HorizontalAlignment = HorizontalAlignment.Left;
            pdf.Click += ProducePdf_Click;
            Status = Utils.UI.TextBlock(21, 1, grid, Utils.UI.GridType.Setup, Utils.UI.TxtType.paragraph, "", 4, 32, 640, 0, null, true, Avalonia.Media.TextWrapping.Wrap);

            // Exit as on the user Setup menu
            StackPanel exitContent = new StackPanel();
            Image exitIcon = new Image();
            exitIcon.Source = Utils.UI.AssetSource("IconExit.png");
            exitIcon.Width = 55;
            exitContent.Children.Add(exitIcon);
            TextBlock exitText = new TextBlock();
            exitText.Classes.AddRange(new string[] { "IBase", "ISetup", "IIcon" });
            exitText.Text = "Exit";
            exitContent.Children.Add(exitText);
            Button exit = new Button();
            exit.Classes.AddRange(new string[] { "IBase", "IIconStdL1" });
            exit.Content = exitContent;
            Grid.SetRow(exit, 18);
            Grid.SetColumn(exit, 35);
            grid.Children.Add(exit);
            exit.Click += Exit_Click;

            Content = grid;
        }

        private void Doc_Click(object sender, RoutedEventArgs e)
        {
            Status.Text = "";
            // The Tag is the document's index in Docs; the constructed sheet is not kept here.
            switch ((int)((Button)sender).Tag)
            {
                case 0:
                    new SheetInstaller();
                    break;
                case 1:
                    new SheetRequirements(false);
                    break;
                case 2:
                    new SheetRevisionHistory(false);
                    break;
                case 3:
                    new SheetDevices(false);
                    break;
                case 4:
                    new SheetZone(false, 0);
                    break;
                case 5:
                    new SheetZone(false, 1);
                    break;
                case 6:
                    new SheetEnvironment(false);
                    break;
                case 7:
                    // The sheet uses whatever the selectors currently show; the PDF run instead
                    // loops over every module and bank.
                    new SheetIO(false, IOModule.SelectedIndex, IOBank.SelectedIndex);
                    break;
                case 8:
                    new SheetPV(Core.Module.Id.PV, false, PvModule.SelectedIndex, PvChannel.SelectedIndex, PvLL.SelectedIndex);
                    break;
            }
        }

        // every document as a PDF file: the IO modules and PV channels in use, the zones, environment, devices, revision history and requirements (last: its completion reports)
        private void ProducePdf_Click(object sender, RoutedEventArgs e)
        {
            Status.Text = "Producing PDF files ...";
            PdfCount = 0;

            // Each module in use yields two sheets, one per relay bank, and each enabled PV
            // channel yields two, one per level. Example: 3 IO modules in use and 4 enabled
            // channels give 6 + 8 + 5 + 1 = 20 files.
            for (int m = 0; m < Core.IO.MaxModule; m++)
            {
                if (Core.IO.IsInUse(m))
                {
                    for (int b = 0; b < 2; b++)
                    {
                        new SheetIO(true, m, b);
                        PdfCount++;
                    }
                }
            }

            for (int m = 0; m < Core.PV.MaxModule; m++)
            {
                for (int c = 0; c < Core.PV.MaxPvChPerModule; c++)
                {
                    if (Core.PV.cfg.Pv[m, c].Enable)
                    {
                        for (int ll = 0; ll < 2; ll++)
                        {
                            new SheetPV(Core.Module.Id.PV, true, m, c, ll);
                            PdfCount++;
                        }
                    }
                }
            }

            new SheetZone(true, 0);
            new SheetZone(true, 1);
            new SheetEnvironment(true);
            new SheetDevices(true);
            new SheetRevisionHistory(true);
            // The five fixed sheets just constructed; the Installer document is not among the PDF
            // files.
            PdfCount += 5;

            // The requirements sheet is produced last; the status keeps reading "Producing PDF
            // files ..." until this sheet raises its event, and the count already includes this
            // sheet.
            SheetRequirements requirements = new SheetRequirements(true, 0, 0, 0);
            requirements.RequirementsPDFGenerated += Requirements_PDFGenerated;
            PdfCount++;
        }

        private void Requirements_PDFGenerated(int sheetIdx)
        {
            // Reports the total counted by ProducePdf_Click; sheetIdx is not used.
            Status.Text = PdfCount.ToString() + " PDF files written to " + Utils.UI.Sheet.Folder;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ((Grid)Tag).Children.Remove(this);
        }
    }
}
