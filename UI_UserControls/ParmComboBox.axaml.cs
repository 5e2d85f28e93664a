/*
 * A labeled numeric picker built from one or two combo boxes that adds itself to a parent grid
 * when it is constructed. The full constructor loads the markup and builds a stack panel. The
 * panel holds an optional label and a row with the first combo box, plus a second box when dual
 * mode is requested. Callers then fill the choices with a Refresh overload: either a generated
 * integer range wrapped in prefix and suffix text, or string lists they supply. Value properties
 * offset indexes by the shared Min, and a selection change in either box raises the one
 * parameterless SelectionChanged event.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using System.Collections.Generic;
using Grid = Avalonia.Controls.Grid;

namespace dradetro.UI_UserControls
{
    public partial class ParmComboBox : UserControl
    {
        public delegate void selectionChanged();
        /// <summary>
        /// Raised for either combo box with no arguments, so handlers must read SelectedItem or
        /// SelectedItem2 to learn what changed.
        /// </summary>
        public event selectionChanged? SelectionChanged;
        private ComboBox? Numeric1;
        private ComboBox? Numeric2;
        private bool _IsDualCombobox = false;
        private StackPanel? panel;
        private Utils.UI.GridType IType = Utils.UI.GridType.IUser;
        private int Row;
        private int Col;
        private Grid? ParentGrid;
        /// <summary>
        /// In integer mode Max is the highest listed value. After the list Refresh it holds the
        /// item count instead, and Max2 holds the same for the second box.
        /// </summary>
        private int Max = 0;
        private int Max2 = 0;
        private int Min = 0;
        /// <summary>
        /// Hides the control's own Width and only resizes the first combo box; it has no getter.
        /// </summary>
        public new int Width
        {
            set { Numeric1!.Width = value; }
        }        
        public int SelectedItem
        {
            // Turns an index into a value, e.g. Min 5 and index 2 give 7.
            get { return Numeric1!.SelectedIndex + Min; }
            set
            {
                // A value outside Min..Max is ignored, so the previous selection stays.
                if ((value >= Min) && (value <= Max))
                {
                    Numeric1!.SelectedIndex = value - Min;
                }
            }
        }
        public int SelectedIndex
        {
            get { return Numeric1!.SelectedIndex; }
            set
            { 
                // Unlike SelectedItem, an index that is not below Max - Min is replaced by the
                // first item rather than ignored.
                if (value < (Max - Min))
                {
                    Numeric1!.SelectedIndex = value;
                }
                else {
                    Numeric1!.SelectedIndex = 0;
                }
            }
        }
        public int SelectedItem2
        {
            get {
                // In single mode Numeric2 is never created, so both second-box getters return 0
                // and both setters do nothing.
                if (!_IsDualCombobox) return 0;
                return Numeric2!.SelectedIndex + Min; 
            }
            set
            {
                if (_IsDualCombobox)
                {
                    if ((value >= Min) && (value <= Max2))
                    {
                        Numeric2!.SelectedIndex = value - Min;
                    }
                }
            }
        }
        public int SelectedIndex2
        {
            get
            {
                if (!_IsDualCombobox) return 0;
                return Numeric2!.SelectedIndex;
            }
            set
            {
                if (_IsDualCombobox)
                {
                    // The second box uses the same Min as the first; only its upper bound, Max2,
                    // is separate.
                    if (value < (Max2 - Min))
                    {
                        Numeric2!.SelectedIndex = value;
                    }
                    else
                    {
                        Numeric2!.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the control's own Margin and applies the value to the inner stack panel instead.
        /// </summary>
        public new Thickness Margin { set { panel!.Margin = value; } }

        private string PreTxt = "";
        private string PostTxt = "";
        private string label = "";
        /// <summary>
        /// Starts as an empty TextBlock, so its Height can be read when laying out the row even if
        /// no label text was given.
        /// </summary>
        private TextBlock Label = new TextBlock();
        /// <summary>
        /// Creates no combo boxes or panel; the other members depend on the parameterized
        /// constructor having run.
        /// </summary>
        public ParmComboBox()
        {

        }
        public ParmComboBox(string _label, int _Row, int _Col, Grid _ParentGrid, string _PreTxt = "", string _PostTxt = "", Utils.UI.GridType _IType = Utils.UI.GridType.IUser, int LabelWidth = 200, int NumericWidth =65, bool IsDualCombobox = false, Orientation _Orientation = Orientation.Horizontal)
        {
            _IsDualCombobox = IsDualCombobox;
            label = _label;
            IType = _IType;
            Row = _Row;
            Col = _Col;
            ParentGrid = _ParentGrid;
            PreTxt = _PreTxt;
            PostTxt = _PostTxt;
            // The markup must be loaded before FindControl can locate BaseGrid.
            AvaloniaXamlLoader.Load(this);
            Grid BaseGrid = this.FindControl<Grid>("BaseGrid");
            panel = new StackPanel();
            panel.Width = 500;
            panel.Height = 300;
            Grid.SetRow(panel, 0);
            Grid.SetColumn(panel, 0);
            Grid.SetRowSpan(panel, 20);
            Grid.SetColumnSpan(panel, 30);
            panel.Orientation = _Orientation;
            panel.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            panel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            BaseGrid.Children.Add(panel);

            if (label.Length > 0)
            {
                if (_IType == Utils.UI.GridType.IUser)
                {
                    // The style lists differ only in their second entry, IUser or ISetup, chosen
                    // by grid type; the combo boxes below follow the same rule.
                    Utils.UI.TextBlock(ref Label, new string[] { "IBase", "IUser", "IStd" }, label);
                }
                else
                {
                    Utils.UI.TextBlock(ref Label, new string[] { "IBase", "ISetup", "IStd" }, label);
                }
                Label.Width = LabelWidth;
                Label.Margin = new Thickness(0, 10);
                panel.Children.Add(Label);
            }
            StackPanel Row1Panel = new StackPanel();
            Row1Panel.Width = panel.Width;
            Row1Panel.Height = panel.Height - Label.Height;
            Row1Panel.Orientation = Orientation.Horizontal;
            Row1Panel.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            Row1Panel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            panel.Children.Add(Row1Panel);

            if (_IType == Utils.UI.GridType.IUser)
            {
                Utils.UI.ComboBox(ref Numeric1, new string[] { "IBase", "IUser", "INum" });
            }
            else {
                Utils.UI.ComboBox(ref Numeric1, new string[] { "IBase", "ISetup", "INum" });
            }
            // Both boxes share this handler, so subscribers cannot tell which box fired.
            Numeric1!.SelectionChanged += Numeric_SelectionChanged;
            Numeric1.Width = NumericWidth;
            Row1Panel.Children.Add(Numeric1);
            if (IsDualCombobox)
            {
                if (_IType == Utils.UI.GridType.IUser)
                {
                    Utils.UI.ComboBox(ref Numeric2, new string[] { "IBase", "IUser", "INum" });
                }
                else
                {
                    Utils.UI.ComboBox(ref Numeric2, new string[] { "IBase", "ISetup", "INum" });
                }
                Numeric2!.SelectionChanged += Numeric_SelectionChanged;
                Numeric2.Width = NumericWidth;
                Row1Panel.Children.Add(Numeric2);
            }


            // The control places itself into the caller's grid, so the constructor alone makes it
            // visible. Constructing another with the same grid adds another child.
            Grid.SetRow(this, Row);
            Grid.SetColumn(this, Col);
            Grid.SetRowSpan(this, 30);
            Grid.SetColumnSpan(this, 30);
            ParentGrid.Children.Add(this);
        }
        /// <summary>
        /// Clamps the value into range and lists every value from Min to Max inclusive. For
        /// example, Min 1, Max 3 and PreTxt "x" give "x1", "x2", "x3", and a value of 5 is clamped
        /// to 3, selecting index 2. Only the first box is filled.
        /// </summary>
        public void Refresh(int _Max, int _Min, int _Val)
        {
            Max = _Max;
            Min = _Min;
            if (_Val < _Min) {
                _Val = Min;
            }
            if (_Val > Max) {
                _Val = Max;
            }

            List<string> selections = new List<string>();

            for (int i = Min; i < Max + 1; i++)
            {
                selections.Add(PreTxt + i.ToString() + PostTxt);
            }
            Numeric1!.ItemsSource = selections;
            SelectedItem = _Val;
        }
        /// <summary>
        /// Sets Min to 0 and Max to the item count, so index is checked through SelectedIndex. In
        /// dual mode parmSelections2 must not be null, because its Count is read.
        /// </summary>
        public void Refresh(List<string> parmSelections, int index, List<string>? parmSelections2 = null, int index2 = 0)
        {
            Numeric1!.ItemsSource = parmSelections;
            Max = parmSelections.Count;
            Min = 0;
            SelectedIndex = index;
            if (_IsDualCombobox)
            {
                Numeric2!.ItemsSource = parmSelections2;
                Max2 = parmSelections2!.Count;
                Min = 0;
                SelectedIndex2 = index2;
            }
        }
        private void Numeric_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Forwards the event without the sender or the event arguments.
            SelectionChanged?.Invoke();
        }
    }
}
