// Utils.UI: control builders for the screens and sheets (place TextBlocks, TextBoxes, ComboBoxes ... on a Grid with the App.axaml style classes), ScreenBuild, assets, lists, and the comboBox control.
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Utils
{
    // partial: Sheet and Info are written in another file.
    public static partial class UI
    {
        #region Types
        /// <summary>Look of a control: IUser/User are user screens ("IUser", white text), all others are setup screens and sheets ("ISetup", black text).</summary>
        public enum GridType
        {
            Setup,
            IUser,
            User,
            UI,
            Window,
            OnBoard,
            BACNET,
            Grid,
            Col,
            col,
            ReadOnly
        }

        /// <summary>Text kind of a TextBlock, gives its style class.</summary>
        public enum TxtType
        {
            paragraph,
            header,
            space,
            footer,
            Bold,
            Small
        }

        /// <summary>Width of a ComboBox or Button.</summary>
        public enum CtrlWidth
        {
            small,
            x61
        }

        public class GridBuildRet
        {
            public Grid grid;
            public int row;
            public int col;
        }

        /// <summary>Hour labels, index = hour of the day: "12am" ... "11am", "12pm" ... "11pm".</summary>
        public static readonly string[] time =
        {
            "12am", "1am", "2am", "3am", "4am", "5am", "6am", "7am", "8am", "9am", "10am", "11am",
            "12pm", "1pm", "2pm", "3pm", "4pm", "5pm", "6pm", "7pm", "8pm", "9pm", "10pm", "11pm"
        };
        #endregion

        #region Screens, assets, lists
        /// <summary>Adds a screen to a grid, spanning it from column indent, marginY pixels down. Tag = grid (every Exit removes itself from ((Grid)Tag)).</summary>
        public static void ScreenBuild(this Grid grid, Control user_control, int indent = 0, int marginY = 0)
        {
            Grid.SetRow(user_control, 0);
            Grid.SetColumn(user_control, indent);
            // Spans must be at least 1. A grid with no row or column definitions, or an indent at
            // or past the last column, still gets a span of 1.
            Grid.SetRowSpan(user_control, Math.Max(1, grid.RowDefinitions.Count));
            Grid.SetColumnSpan(user_control, Math.Max(1, grid.ColumnDefinitions.Count - indent));
            if (marginY != 0)
            {
                user_control.Margin = new Thickness(0, marginY, 0, 0);
            }
            // Exit_Click casts Tag back to this grid to remove the screen, so Tag must stay the
            // parent grid.
            user_control.Tag = grid;
            grid.Children.Add(user_control);
        }

        /// <summary>The same for a UserControl. C# does not let `using static Utils.UI` callers call an extension method by its bare name (ZnSchedule does); this one they can.</summary>
        public static void ScreenBuild(Grid grid, UserControl user_control, int indent = 0, int marginY = 0)
        {
            // The cast makes this call resolve to the Control extension overload; without it the
            // call would match this UserControl overload again and recurse without end.
            ScreenBuild(grid, (Control)user_control, indent, marginY);
        }

        /// <summary>Bitmap of the embedded asset avares://dradetro/Assets/file, null if missing.</summary>
        public static Bitmap AssetSource(string file)
        {
            try
            {
                Uri uri = new Uri("avares://dradetro/Assets/" + file);
                if (!AssetLoader.Exists(uri))
                {
                    return null;
                }
                using (var stream = AssetLoader.Open(uri))
                {
                    return new Bitmap(stream);
                }
            }
            catch
            {
                // A malformed URI or a file that fails to decode is treated the same as a missing
                // asset.
                return null;
            }
        }

        /// <summary>n labels pre + number + post, numbered from 1 if oneBased, else from 0.</summary>
        public static List<string> ListIdx(int n, bool oneBased, string pre = "", string post = "")
        {
            List<string> list = new List<string>();
            for (int i = 0; i < n; i++)
            {
                // With oneBased, n = 3 gives "1", "2", "3"; otherwise it gives "0", "1", "2".
                list.Add(pre + (oneBased ? i + 1 : i).ToString() + post);
            }
            return list;
        }

        /// <summary>Index of item in list, 0 if not there.</summary>
        public static int ListGetIdx(List<string> list, string item)
        {
            int idx = list.IndexOf(item);
            // It returns 0 rather than -1 so the result can go straight into SelectedIndex; an
            // unknown item selects the first entry.
            return idx < 0 ? 0 : idx;
        }

        /// <summary>Fills cb with items and selects idx (idx out of range is set to 0).</summary>
        public static void ComboBoxRefresh(ref ComboBox cb, List<string> items, ref int idx)
        {
            cb.ItemsSource = items;
            // The corrected index is written back through ref so the caller's stored index matches
            // what is shown. With an empty list, idx becomes 0 while the box shows no selection.
            if (idx < 0 || idx >= items.Count)
            {
                idx = 0;
            }
            cb.SelectedIndex = items.Count > 0 ? idx : -1;
        }

        /// <summary>Fills cb with "1" ... max and selects idx.</summary>
        public static void ComboBoxRefresh(ref ComboBox cb, int max, ref int idx)
        {
            // max 3 gives "1", "2", "3"; idx stays a 0-based index.
            ComboBoxRefresh(ref cb, ListIdx(max, true), ref idx);
        }
        #endregion

        #region Builders
        // Row/column, and spans where > 0, then adds c to grid.
        private static void Place(Grid grid, Control c, int row, int col, int rowSpan = 0, int colSpan = 0)
        {
            Grid.SetRow(c, row);
            Grid.SetColumn(c, col);
            // A span of 0 leaves the control's current span, which is 1 unless it was set earlier.
            if (rowSpan > 0)
            {
                Grid.SetRowSpan(c, rowSpan);
            }
            if (colSpan > 0)
            {
                Grid.SetColumnSpan(c, colSpan);
            }
            grid.Children.Add(c);
        }

        private static string LookClass(GridType gridType)
        {
            // Only IUser and User get the white-text look; every other GridType, ReadOnly
            // included, gets ISetup.
            return (gridType == GridType.IUser || gridType == GridType.User) ? "IUser" : "ISetup";
        }

        private static string TxtClass(TxtType txtType)
        {
            switch (txtType)
            {
                // header and Bold share one class; paragraph and space fall through to IStd.
                case TxtType.header:
                case TxtType.Bold:
                    return "IHdr";
                case TxtType.footer:
                    return "IComment";
                case TxtType.Small:
                    return "IMin";
                default:
                    return "IStd";
            }
        }

        private static void SetWidth(Control c, CtrlWidth width)
        {
            // x61 is a fixed width of 61 pixels; small leaves the width to the IWidthShort style.
            if (width == CtrlWidth.x61)
            {
                c.Width = 61;
            }
            else
            {
                c.Classes.Add("IWidthShort");
            }
        }

        /// <summary>Sets the style classes and text of tb (made if null).</summary>
        public static void TextBlock(ref TextBlock tb, string[] Theme, string text)
        {
            if (tb == null)
            {
                tb = new TextBlock();
            }
            tb.Classes.AddRange(Theme);
            tb.Text = text;
        }

        /// <summary>Makes tb if null, with the style classes, and puts it at (row PosH, column PosV).</summary>
        public static void TextBlock(ref TextBlock tb, int PosH, int PosV, Grid grid, string[] Theme)
        {
            if (tb == null)
            {
                tb = new TextBlock();
            }
            tb.Classes.AddRange(Theme);
            // A control that already has a parent cannot be added to another panel, so calling
            // this again with the same block only adds style classes.
            if (tb.Parent == null)
            {
                Place(grid, tb, PosH, PosV);
            }
        }

        /// <summary>
        /// TextBlock at (row PosH, column PosV) with the style classes Theme.
        /// cols: row span, rows: column span, wCol: width, HAlign: (HorizontalAlignment) when not 0, wCell: font size; 0 keeps the style's value.
        /// </summary>
        public static TextBlock TextBlock(int PosH, int PosV, Grid grid, string[] Theme, string text = "", int cols = 0, int rows = 0, int wCol = 0, int HAlign = 0, int wCell = 0)
        {
            TextBlock tb = new TextBlock();
            tb.Classes.AddRange(Theme);
            tb.Text = text;
            if (wCol > 0)
            {
                tb.Width = wCol;
            }
            if (HAlign != 0)
            {
                // Because 0 means keep the style's value, HorizontalAlignment.Stretch (0) cannot
                // be set here; the other values map onto the enum.
                tb.HorizontalAlignment = (HorizontalAlignment)HAlign;
            }
            if (wCell > 0)
            {
                tb.FontSize = wCell;
            }
            Place(grid, tb, PosH, PosV, cols, rows);
            return tb;
        }

        /// <summary>TextBlock at (row, col) styled by gridType and txtType; width/height 0 keep the style's value. dock is not used (every caller passes null).</summary>
        public static TextBlock TextBlock(int row, int col, Grid grid, GridType gridType, TxtType txtType, string text, int rowSpan = 1, int colSpan = 1, int width = 0, int height = 0, object dock = null, bool visible = true, TextWrapping wrap = TextWrapping.NoWrap)
        {
            TextBlock tb = new TextBlock();
            tb.Classes.AddRange(new[] { "IBase", LookClass(gridType), TxtClass(txtType) });
            tb.Text = text;
            if (width > 0)
            {
                tb.Width = width;
            }
            if (height > 0)
            {
                tb.Height = height;
            }
            tb.IsVisible = visible;
            tb.TextWrapping = wrap;
            Place(grid, tb, row, col, rowSpan, colSpan);
            return tb;
        }

        /// <summary>
        /// TextBox at (row PosH, column PosV) showing PlaceHolder as its Text, Tag = Idx.
        /// cols: height, colscol: width, wCell: font size, wCol: row span, hCell: column span; 0 keeps the style's value.
        /// </summary>
        public static TextBox TextBox(int PosH, int PosV, Grid grid, string[] Theme, string PlaceHolder = "", int Idx = 0, int cols = 0, int colscol = 0, int wCell = 0, int wCol = 0, int hCell = 0)
        {
            TextBox t = new TextBox();
            t.Classes.AddRange(Theme);
            t.Text = PlaceHolder;
            t.Tag = Idx;
            if (cols > 0)
            {
                t.Height = cols;
            }
            if (colscol > 0)
            {
                t.Width = colscol;
            }
            if (wCell > 0)
            {
                t.FontSize = wCell;
            }
            Place(grid, t, PosH, PosV, wCol, hCell);
            return t;
        }

        /// <summary>Sets the style classes of cb (made if null).</summary>
        public static void ComboBox(ref ComboBox cb, string[] Theme)
        {
            if (cb == null)
            {
                cb = new ComboBox();
            }
            cb.Classes.AddRange(Theme);
        }

        /// <summary>
        /// ComboBox at (row PosH, column PosV) with the items, InitialValue selected, Tag = idx.
        /// selfStyle is carried by Theme; wCtrl: width class unless width > 0; colSpan 0 keeps the style's span.
        /// </summary>
        public static ComboBox ComboBox(int PosH, int PosV, Grid grid, List<string> ItemsSource, string[] Theme, int InitialValue = 0, GridType selfStyle = GridType.Setup, CtrlWidth wCtrl = CtrlWidth.small, int colSpan = 0, int width = 0, int idx = 0)
        {
            ComboBox cb = new ComboBox();
            cb.Classes.AddRange(Theme);
            if (width > 0)
            {
                cb.Width = width;
            }
            else
            {
                SetWidth(cb, wCtrl);
            }
            cb.ItemsSource = ItemsSource;
            // An out-of-range InitialValue leaves nothing selected rather than selecting the first
            // item.
            if (InitialValue >= 0 && InitialValue < ItemsSource.Count)
            {
                cb.SelectedIndex = InitialValue;
            }
            cb.Tag = idx;
            Place(grid, cb, PosH, PosV, 0, colSpan);
            return cb;
        }

        /// <summary>CheckBox at (row xs, column ys) labelled Parm, Tag = Idx. bIdx, FieldCodeId and dock are not used (every caller passes 0 / null).</summary>
        public static CheckBox CheckBox(int xs, int ys, Grid grid, GridType selfStyle, string Parm, int Idx = 0, int bIdx = 0, int FieldCodeId = 0, object dock = null, bool InitialState = false, bool AcceptInteraction = true)
        {
            CheckBox c = new CheckBox();
            c.Classes.AddRange(new[] { "IBase", LookClass(selfStyle), "IStd" });
            c.Content = Parm;
            c.IsChecked = InitialState;
            c.IsHitTestVisible = AcceptInteraction;
            c.Tag = Idx;
            Place(grid, c, xs, ys);
            return c;
        }

        /// <summary>RadioButton with text added to panel, Tag = idx.</summary>
        public static RadioButton RadioButton(int idx, Panel panel, string[] Theme, string text)
        {
            RadioButton rb = new RadioButton();
            rb.Classes.AddRange(Theme);
            rb.Content = text;
            rb.Tag = idx;
            panel.Children.Add(rb);
            return rb;
        }

        /// <summary>Button at (row, col) with text, Tag = Idx. bIdx and dock are not used (every caller passes 0 / null).</summary>
        public static Button Button(int row, int col, Grid grid, GridType gridType, CtrlWidth width, string text, int Idx = 0, int bIdx = 0, object dock = null)
        {
            Button b = new Button();
            b.Classes.AddRange(new[] { "IBase", LookClass(gridType) });
            SetWidth(b, width);
            b.Content = text;
            b.Tag = Idx;
            Place(grid, b, row, col);
            return b;
        }

        /// <summary>StackPanel of width x height at (row, col).</summary>
        public static StackPanel StackPanel(int width, int height, Grid grid, Orientation orientation, int row, int col)
        {
            StackPanel p = new StackPanel();
            p.Width = width;
            p.Height = height;
            p.Orientation = orientation;
            p.HorizontalAlignment = HorizontalAlignment.Left;
            p.VerticalAlignment = VerticalAlignment.Top;
            // The panel spans from col to the grid's last column, and at least 1.
            Place(grid, p, row, col, 1, Math.Max(1, grid.ColumnDefinitions.Count - col));
            return p;
        }

        /// <summary>Image of source at (row, col) spanning rowSpan x colSpan. dock is not used (every caller passes null).</summary>
        public static Image Image(int row, int col, int rowSpan, int colSpan, Grid grid, IImage source, Stretch stretch, object dock = null)
        {
            Image img = new Image();
            img.Source = source;
            img.Stretch = stretch;
            Place(grid, img, row, col, rowSpan, colSpan);
            return img;
        }

        /// <summary>Puts a Block (dradetro.UI_UserControls.Block) at (row, column 0).</summary>
        public static void Block(Control block, int row, Grid grid)
        {
            Block(block, row, 0, grid);
        }

        /// <summary>Puts a Block (dradetro.UI_UserControls.Block) at (row, col), left/top aligned over two rows (its buttons' height) and the rest of the grid's columns.</summary>
        public static void Block(Control block, int row, int col, Grid grid)
        {
            block.HorizontalAlignment = HorizontalAlignment.Left;
            block.VerticalAlignment = VerticalAlignment.Top;
            Place(grid, block, row, col, 2, Math.Max(1, grid.ColumnDefinitions.Count - col));
        }
        #endregion

        #region WinUserControl
        /// <summary>
        /// A screen (800x480 grid of ZoneBase.xaml) added to parent by ScreenBuild: background BaseScreen.png, header text, Exit button.
        /// Fill BaseGrid. help is not used (its only caller passes false).
        /// </summary>
        public class WinUserControl : UserControl
        {
            public Grid BaseGrid;

            public WinUserControl(Grid parent, string header, GridType gridType, bool exit = true, bool showHeader = true, bool help = false, int indent = 0)
            {
                BaseGrid = new Grid();
                // Row r (1 to 35) starts 13 + 17 * (r - 1) pixels down. For example, row 30 (the
                // Exit button) starts at 506. The star row takes any height left over.
                BaseGrid.RowDefinitions.Add(new RowDefinition(13, GridUnitType.Pixel));
                for (int i = 0; i < 35; i++)
                {
                    BaseGrid.RowDefinitions.Add(new RowDefinition(17, GridUnitType.Pixel));
                }
                BaseGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
                // Column c (1 to 48) starts 30 + 20 * (c - 1) pixels across. For example, column
                // 47 (the Exit button) starts at 950. The star column takes any width left over.
                BaseGrid.ColumnDefinitions.Add(new ColumnDefinition(30, GridUnitType.Pixel));
                for (int i = 0; i < 48; i++)
                {
                    BaseGrid.ColumnDefinitions.Add(new ColumnDefinition(20, GridUnitType.Pixel));
                }
                BaseGrid.ColumnDefinitions.Add(new ColumnDefinition(14, GridUnitType.Pixel));
                BaseGrid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));

                Bitmap background = AssetSource("BaseScreen.png");
                // A missing background asset gives a plain white screen instead of failing.
                if (background != null)
                {
                    BaseGrid.Background = new ImageBrush(background);
                }
                else
                {
                    BaseGrid.Background = Brushes.White;
                }
                Content = BaseGrid;

                if (showHeader)
                {
                    TextBlock hdr = new TextBlock();
                    hdr.Classes.AddRange(new[] { "IBase", LookClass(gridType), "IHdrWin" });
                    hdr.Text = header;
                    Grid.SetRow(hdr, 2);
                    Grid.SetColumn(hdr, 2);
                    BaseGrid.Children.Add(hdr);
                }

                if (exit)
                {
                    StackPanel p = new StackPanel();
                    Bitmap icon = AssetSource("IconExit.png");
                    // Without the icon asset, the button shows the "Exit" text alone.
                    if (icon != null)
                    {
                        Image img = new Image();
                        img.Source = icon;
                        p.Children.Add(img);
                    }
                    TextBlock txt = new TextBlock();
                    txt.Classes.AddRange(new[] { "IBase", LookClass(gridType), "IIcon" });
                    txt.Text = "Exit";
                    p.Children.Add(txt);

                    Button b = new Button();
                    b.Classes.AddRange(new[] { "IBase", "IIconStdL1" });
                    b.Content = p;
                    b.Click += Exit_Click;
                    Grid.SetRow(b, 30);
                    Grid.SetColumn(b, 47);
                    BaseGrid.Children.Add(b);
                }

                // This runs last, so the screen is added to parent fully built and its Tag is set
                // to parent.
                ScreenBuild(parent, this, indent);
            }

            /// <summary>
            /// This relies on Tag having been set by ScreenBuild at the end of the constructor.
            /// </summary>
            private void Exit_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
            {
                ((Grid)Tag).Children.Remove(this);
            }
        }
        #endregion

        #region comboBox
        /// <summary>
        /// ComboBox raising selectionChanged(sender, index, item) when the user or the code selects an item.
        /// Items: the item list; ItemsBuild: items pre+min..max+post, SelectedIndex then reads and takes the value (index + min).
        /// Made with items2 it is dual: a second ComboBox beside it, read by SelectedIndex2.
        /// </summary>
        public class comboBox : ComboBox
        {
            public delegate void SelectionChangedHandler(ComboBox sender, int Idx, string item);
            public event SelectionChangedHandler selectionChanged;

            /// <summary>
            /// Avalonia picks a control's theme by its style key, so without this the subclass
            /// would find no ComboBox theme and show no template.
            /// </summary>
            protected override Type StyleKeyOverride => typeof(ComboBox);

            private int min;
            private ComboBox combo2;

            public comboBox()
            {
                SelectionChanged += (s, e) => Raise();
            }

            /// <summary>comboBox at (row, col) of grid with items, sel selected; with items2, a second ComboBox beside it (sel2 selected).</summary>
            public comboBox(Grid grid, int row, int col, List<string> items, int sel, GridType gridType, List<string> items2 = null, int sel2 = 0) : this()
            {
                string width = items2 == null ? "IStd" : "INum";
                Classes.AddRange(new[] { "IBase", LookClass(gridType), width });
                Items = items;
                // No handler can be attached yet inside the constructor, so this first selection
                // reaches no selectionChanged subscriber.
                SelectedIndex = sel;
                Grid.SetRow(this, row);
                Grid.SetColumn(this, col);
                grid.Children.Add(this);

                if (items2 != null)
                {
                    combo2 = new ComboBox();
                    combo2.Classes.AddRange(new[] { "IBase", LookClass(gridType), width });
                    combo2.ItemsSource = items2;
                    // It shares this control's row and column, and the left margin shifts it
                    // beside the first box in the same cell.
                    combo2.Margin = new Thickness(70, 0, 0, 0);
                    SelectedIndex2 = sel2;
                    // A change in the second box is raised with this control as sender and with
                    // the first box's index and item, so handlers read SelectedIndex2 themselves.
                    combo2.SelectionChanged += (s, e) => Raise();
                    Grid.SetRow(combo2, row);
                    Grid.SetColumn(combo2, col);
                    grid.Children.Add(combo2);
                }
            }

            /// <summary>
            /// This hides ItemsControl.Items; through a base-typed reference, Items is the base
            /// item collection.
            /// </summary>
            public new List<string> Items
            {
                get { return ItemsSource as List<string>; }
                set
                {
                    // A plain item list is read by raw index, so any offset left by an earlier
                    // ItemsBuild is dropped.
                    min = 0;
                    ItemsSource = value;
                }
            }

            public new int Tag
            {
                // A Tag that is not an int reads as 0. This property hides Control.Tag, so code
                // that holds the control as a ComboBox or Control still sees the object Tag.
                get { return base.Tag is int i ? i : 0; }
                set { base.Tag = value; }
            }

            /// <summary>Selected index, plus min after ItemsBuild; -1 if none. Out of range selects the first item.</summary>
            public new int SelectedIndex
            {
                // No selection stays -1 and is not shifted by min.
                get { return base.SelectedIndex < 0 ? -1 : base.SelectedIndex + min; }
                // The value is shifted back by min before clamping. With min 5, a value of 3
                // becomes raw -2, so the first item is selected and SelectedIndex then reads 5.
                // With no items, nothing is selected.
                set { base.SelectedIndex = Clamp(value - min, ItemCount); }
            }

            /// <summary>Selected index of the second ComboBox; 0 if not dual.</summary>
            public int SelectedIndex2
            {
                // The second box has no min offset; its raw index is returned.
                get { return combo2 == null ? 0 : combo2.SelectedIndex; }
                set
                {
                    if (combo2 != null)
                    {
                        combo2.SelectedIndex = Clamp(value, combo2.ItemCount);
                    }
                }
            }

            /// <summary>Items pre + min ... max + post, value val selected.</summary>
            public void ItemsBuild(int max, int min, string pre, string post, int val)
            {
                List<string> list = new List<string>();
                // If max is below min the list is empty, and the selection becomes -1.
                for (int i = min; i <= max; i++)
                {
                    list.Add(pre + i.ToString() + post);
                }
                // Order matters here: the Items setter resets min to 0, so min is set after it,
                // and the SelectedIndex setter needs the new min to turn val into a raw index. For
                // example, ItemsBuild(10, 5, "", "", 7) gives "5" ... "10", raw index 2 is
                // selected, and SelectedIndex reads 7.
                Items = list;
                this.min = min;
                SelectedIndex = val;
            }

            protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
            {
                base.OnPropertyChanged(change);
                // combo2 is a sibling in the grid, not a child of this control, so it would
                // otherwise stay visible when this one is hidden.
                if (combo2 != null && change.Property == IsVisibleProperty)
                {
                    combo2.IsVisible = IsVisible;
                }
            }

            private static int Clamp(int idx, int count)
            {
                if (idx >= 0 && idx < count)
                {
                    return idx;
                }
                // -1 is returned only when there are no items; any other out-of-range index falls
                // back to the first item.
                return count > 0 ? 0 : -1;
            }

            private void Raise()
            {
                // Nothing is raised while the first box has no selection. This holds even when the
                // change came from the second box, so handlers never get -1.
                if (base.SelectedIndex >= 0)
                {
                    selectionChanged?.Invoke(this, SelectedIndex, SelectedItem?.ToString());
                }
            }
        }
        #endregion
    }
}
