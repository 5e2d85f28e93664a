// Utils.UI.Sheet and Utils.UI.Info: the frame of the project's document sheets (dradetro.SheetsPdf): a page of square cells with a header and a title block, shown as a window of its own while edited (closing is raised when it is closed) or written as an A4 landscape PDF page (pdfGenerate).
using System;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Utils
{
    public static partial class UI
    {
        #region Info
        /// <summary>What a sheet is: its name (the header, the title block and the PDF file name), the project (session) and a reference.</summary>
        public class Info
        {
            public string SheetName { get; set; }
            public string Session { get; set; }
            public string Reference { get; set; }

            public Info(string sheetName, string session, string reference)
            {
                SheetName = sheetName;
                Session = session;
                Reference = reference;
            }
        }
        #endregion

        #region Sheet
        /// <summary>
        /// A document sheet: grid is a page of square cells (wCell pixels, 20 if 0) the caller fills, at least PageCols x PageRows cells,
        /// the last TitleRows rows carry the title block. Header (rows 0-1) starts with the sheet name.
        /// Made, it shows as a window of its own (owned by the main window) with a Close button once the caller's constructor has returned;
        /// closing the window raises closing.
        /// pdfGenerate instead writes the page to {Folder}/{_info.SheetName}.pdf, never shows the window,
        /// and raises PDFGenerationComplete later (on the UI thread, after the callers' constructors have returned).
        /// </summary>
        public class Sheet : Window
        {
            /// <summary>Page size in cells: 72 x 50 cells of 20 px (1440 x 1000 px) is about A4 landscape and holds every sheet.</summary>
            public const int PageCols = 72;
            public const int PageRows = 50;
            public const int TitleRows = 4;

            /// <summary>The project's documents folder: the sheets' PDF files (Utils.File.RootTypeDef.SheetImages, PrintTargetDef.Pdf).</summary>
            public static string Folder
            {
                get
                {
                    // A null project folder is read as empty rather than passed to Path.Combine.
                    return (Path.Combine(File.cc100folderProjectFolder ?? "", File.RootTypeDef.SheetImages.ToString()));
                }
            }

            /// <summary>Resolution of the PDF image: 1.5 renders the 96 dpi page at 144 dpi (about 200 dpi on the A4 page).</summary>
            private const double PdfScale = 1.5;

            public Grid grid;
            public TextBlock Header;
            public Info _info;

            /// <summary>The sheet's window was closed (save here).</summary>
            public event Action closing;
            /// <summary>pdfGenerate has ended, raised also when writing the PDF failed (see the console).</summary>
            public event Action PDFGenerationComplete;

            private readonly Border page;
            private readonly DockPanel dock;
            private readonly TextBlock titleSession;
            private readonly TextBlock titleReference;
            private readonly TextBlock titleSheet;
            private readonly TextBlock titleDate;
            private bool isPdf;

            /// <summary>
            /// cols, hCell: least number of columns and of rows above the title block (the page is never smaller than PageCols x PageRows).
            /// wCell: cell size in pixels. GridLineVisible draws the cell lines, GridLineThickness px (0: 1 px) in GridLineColor 0xRRGGBB (0: light grey).
            /// </summary>
            public Sheet(Info sheetInfo, int cols, int wCell, int hCell, bool GridLineVisible, int GridLineThickness = 0, int GridLineColor = 0)
            {
                _info = sheetInfo;
                // A cell size of 0 or less falls back to 20 px.
                int cell = wCell > 0 ? wCell : 20;
                // Example: cols 40 and hCell 30 give 72 columns and max(30, 46) + 4 = 50 rows;
                // cols 100 and hCell 60 give 100 x 64. The TitleRows rows are always added after
                // the rows asked for.
                int colCount = Math.Max(cols, PageCols);
                int rowCount = Math.Max(hCell, PageRows - TitleRows) + TitleRows;

                grid = new Grid();
                for (int i = 0; i < rowCount; i++)
                {
                    grid.RowDefinitions.Add(new RowDefinition(cell, GridUnitType.Pixel));
                }
                for (int i = 0; i < colCount; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition(cell, GridUnitType.Pixel));
                }

                if (GridLineVisible)
                {
                    // GridLineColor gets a full alpha byte OR'ed in. 0 selects light grey, so
                    // plain black cannot be chosen this way.
                    CellLines lines = new CellLines(cell, GridLineThickness > 0 ? GridLineThickness : 1,
                        GridLineColor == 0 ? Colors.LightGray : Color.FromUInt32(0xFF000000 | (uint)GridLineColor));
                    // ZIndex -1 keeps the lines under everything the caller places. The control
                    // ignores hit tests, so clicks reach the cells.
                    lines.ZIndex = -1;
                    Place(grid, lines, 0, 0, rowCount, colCount);
                }

                // header, rows 0-1, above whatever the caller adds
                Header = new TextBlock();
                Header.Text = sheetInfo.SheetName;
                Header.FontSize = 22;
                Header.FontWeight = FontWeight.Bold;
                Header.Foreground = Brushes.Black;
                Header.VerticalAlignment = VerticalAlignment.Center;
                Header.ZIndex = 1;
                // The header spans from column 1 over colCount-2 columns, leaving one empty column
                // at each side.
                Place(grid, Header, 0, 1, 2, colCount - 2);

                // title block, last TitleRows rows, right
                Grid tb = new Grid();
                tb.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
                tb.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
                tb.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
                tb.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
                titleSession = TitleCell(tb, 0, 0);
                titleReference = TitleCell(tb, 0, 1);
                titleSheet = TitleCell(tb, 1, 0);
                titleDate = TitleCell(tb, 1, 1);
                Border title = new Border();
                title.BorderBrush = Brushes.Black;
                title.BorderThickness = new Thickness(1);
                title.Background = Brushes.White;
                // The half-cell bottom margin keeps the title block off the page's lower border.
                title.Margin = new Thickness(0, 0, 0, cell / 2);
                title.Child = tb;
                title.ZIndex = 1;
                // colCount is never below PageCols, so this is always 24. The block ends one
                // column short of the right edge, e.g. columns 47-70 of 72.
                int titleCols = Math.Min(24, colCount - 1);
                Place(grid, title, rowCount - TitleRows, colCount - 1 - titleCols, TitleRows, titleCols);
                // Filled now for the window and again in pdfGenerate, so a PDF carries the date it
                // was written.
                TitleRefresh();

                page = new Border();
                page.Width = colCount * cell;
                page.Height = rowCount * cell;
                page.Background = Brushes.White;
                page.BorderBrush = Brushes.Black;
                page.BorderThickness = new Thickness(1);
                page.Child = grid;

                // on screen: a Close bar over the page in a ScrollViewer
                Button close = new Button();
                close.Content = "Close";
                close.Margin = new Thickness(4);
                close.Click += Close_Click;
                DockPanel.SetDock(close, Dock.Top);

                ScrollViewer scroll = new ScrollViewer();
                scroll.HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
                scroll.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
                scroll.Content = page;

                dock = new DockPanel();
                dock.Background = Brushes.LightGray;
                dock.Children.Add(close);
                dock.Children.Add(scroll);
                Content = dock;

                Title = sheetInfo.SheetName;
                // The +40 and +80 leave room for the scroll bars and the Close bar. The window is
                // capped at 1280 x 800 and scrolls beyond that.
                Width = Math.Min(page.Width + 40, 1280);
                Height = Math.Min(page.Height + 80, 800);
                Closed += Sheet_Closed;

                // the caller fills the grid, then subscribes closing (edit) or calls pdfGenerate
                Dispatcher.UIThread.Post(ShowForEdit);
            }

            /// <summary>Writes the page as one A4 landscape page to {Folder}/{_info.SheetName}.pdf; the sheet's window is not shown.</summary>
            public void pdfGenerate()
            {
                // Set first, so the posted ShowForEdit does not show the window and the Close
                // below does not raise closing.
                isPdf = true;
                Grid host = dradetro.MainWindow.BaseGrid;
                try
                {
                    TitleRefresh();
                    // a window not shown has no visual tree (templates half made, no layout): the page is laid out on the main
                    // window's grid for the moment it is drawn (never shown there: it leaves before the next frame)
                    Size size = new Size(page.Width, page.Height);
                    if (host != null)
                    {
                        // The dock is taken out of the window first, since a control can have only
                        // one parent.
                        Content = null;
                        ScreenBuild(host, dock);
                        // Forces measuring and arranging now, so the render below sees the final
                        // sizes.
                        dock.UpdateLayout();
                    }
                    else
                    {
                        // Without a main window grid, the page is laid out on its own at its full
                        // size.
                        page.Measure(size);
                        page.Arrange(new Rect(size));
                    }

                    using (MemoryStream png = new MemoryStream())
                    {
                        // Example: a 1440 x 1000 page becomes a 2160 x 1500 bitmap at 144 dpi.
                        PixelSize px = new PixelSize((int)Math.Ceiling(size.Width * PdfScale), (int)Math.Ceiling(size.Height * PdfScale));
                        using (RenderTargetBitmap bmp = new RenderTargetBitmap(px, new Vector(96 * PdfScale, 96 * PdfScale)))
                        {
                            bmp.Render(page);
                            bmp.Save(png);
                        }
                        // Rewound so XImage reads the PNG from its start.
                        png.Position = 0;

                        string folder = Folder;
                        Directory.CreateDirectory(folder);
                        string name = _info.SheetName;
                        // Only the file name is cleaned; the PDF title keeps the sheet name as
                        // given.
                        foreach (char c in Path.GetInvalidFileNameChars())
                        {
                            name = name.Replace(c, '_');
                        }

                        using (PdfDocument doc = new PdfDocument())
                        {
                            doc.Info.Title = _info.SheetName;
                            PdfPage pdfPage = doc.AddPage();
                            pdfPage.Width = XUnit.FromMillimeter(297);
                            pdfPage.Height = XUnit.FromMillimeter(210);
                            using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
                            using (XImage img = XImage.FromStream(png))
                            {
                                // fit the page image inside 10 mm margins, keeping its proportions
                                double margin = XUnit.FromMillimeter(10).Point;
                                double w = pdfPage.Width.Point - 2 * margin;
                                double h = pdfPage.Height.Point - 2 * margin;
                                // Example: 297 x 210 mm is about 841.9 x 595.3 pt, leaving 785.2 x
                                // 538.6 pt inside the margins. For a 1440 x 1000 page, k =
                                // min(0.545, 0.539) = 0.539, so the image is 775.6 x 538.6 pt,
                                // centred with 4.8 pt spare at left and right.
                                double k = Math.Min(w / size.Width, h / size.Height);
                                gfx.DrawImage(img, margin + (w - size.Width * k) / 2, margin + (h - size.Height * k) / 2, size.Width * k, size.Height * k);
                            }
                            doc.Save(Path.Combine(folder, name + ".pdf"));
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Sheet " + _info.SheetName + ": PDF not written: " + e.Message);
                }
                finally
                {
                    // Runs on success and on failure: the dock leaves the main window before the
                    // next frame, the window is closed, and completion is always raised. Posting
                    // lets handlers subscribed after pdfGenerate returns still receive it.
                    host?.Children.Remove(dock);
                    Close();
                    Dispatcher.UIThread.Post(() => PDFGenerationComplete?.Invoke());
                }
            }

            private void ShowForEdit()
            {
                if (!isPdf)
                {
                    Window owner = dradetro.MainWindow.mainWindow;
                    // The main window becomes the owner only while it is visible; otherwise the
                    // sheet opens unowned.
                    if (owner != null && owner.IsVisible)
                    {
                        Show(owner);
                    }
                    else
                    {
                        Show();
                    }
                }
            }

            private void Close_Click(object sender, RoutedEventArgs e)
            {
                Close();
            }

            private void Sheet_Closed(object sender, EventArgs e)
            {
                // Raised only for a sheet being edited, never for the Close at the end of
                // pdfGenerate.
                if (!isPdf)
                {
                    closing?.Invoke();
                }
            }

            private void TitleRefresh()
            {
                titleSession.Text = "Project: " + _info.Session;
                titleReference.Text = "Reference: " + _info.Reference;
                titleSheet.Text = "Sheet: " + _info.SheetName;
                titleDate.Text = "Date: " + DateTime.Now.ToString("yyyy-MM-dd");
            }

            private static TextBlock TitleCell(Grid tb, int row, int col)
            {
                TextBlock t = new TextBlock();
                t.FontSize = 13;
                t.Foreground = Brushes.Black;
                t.VerticalAlignment = VerticalAlignment.Center;
                t.Margin = new Thickness(6, 0);
                t.TextTrimming = TextTrimming.CharacterEllipsis;
                Grid.SetRow(t, row);
                Grid.SetColumn(t, col);
                tb.Children.Add(t);
                return (t);
            }

            /// <summary>The cell lines of a sheet (GridLineVisible).</summary>
            private class CellLines : Control
            {
                private readonly int cell;
                private readonly Pen pen;

                public CellLines(int cell, int thickness, Color color)
                {
                    this.cell = cell;
                    pen = new Pen(new SolidColorBrush(color), thickness);
                    IsHitTestVisible = false;
                }

                /// <summary>
                /// Draws a line every cell pixels from 0, including the far edge when the size is a
                /// whole number of cells.
                /// </summary>
                public override void Render(DrawingContext context)
                {
                    for (double x = 0; x <= Bounds.Width; x += cell)
                    {
                        context.DrawLine(pen, new Point(x, 0), new Point(x, Bounds.Height));
                    }
                    for (double y = 0; y <= Bounds.Height; y += cell)
                    {
                        context.DrawLine(pen, new Point(0, y), new Point(Bounds.Width, y));
                    }
                }
            }
        }
        #endregion
    }
}
