/*
 * Builds a labelled group of radio buttons from a list of captions and places itself in a parent
 * grid at a given row and column. The constructor creates a stack panel inside the control's
 * BaseGrid, adds a header text block and one button per caption, then applies the initial
 * selection through SelectedIndex. SelectedIndex reads the checked button and, when set, checks
 * one button and swaps style classes on all of them according to the grid type. Tapping a button
 * goes through the same setter and then raises SelectionChanged.
 */
using Avalonia.Controls;
using System.Collections.Generic;
using System.Linq;
using static Utils.UI;
using Avalonia.Interactivity;


namespace dradetro.UI_UserControls
{
    public partial class ParmRadioButton : UserControl
    {
        int Row;
        int Col;
        Grid ParentGrid;
        List<string> list;
        RadioButton [] rb;
        StackPanel panel;
        int ItemsPerPanel;

        /// <summary>
        /// Chooses between the Setup and User style classes for the header and for the checked and
        /// unchecked buttons.
        /// </summary>
        GridType IType;

        public int SelectedIndex
        {
            get
            {
                // Falls back to 0 when no button is checked, so an empty or unselected group reads
                // as index 0.
                int ret = 0;
                // If several buttons report checked, the last one wins.
                for (int i = 0; i < list.Count; i++)
                {
                    if (rb[i].IsChecked == true)
                        ret = i;
                }
                return ret;
            }
            set
            {
                // Values at or past the end are ignored. A negative value matches no button, so
                // every button gets the unchecked classes and none is checked here.
                if (value < list.Count)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i== value)
                        {
                            if (IType == GridType.Setup)
                                rb[i].Classes.Replace(new string[] { "IBase", "ISetupChecked" });
                            else
                                rb[i].Classes.Replace(new string[] { "IBase", "IUserChecked" });
                            rb[i].IsChecked = true;
                        }
                        else
                        {
                            // Other buttons only get their style classes swapped here; their
                            // IsChecked is not set by this loop.
                            if (IType == GridType.Setup)
                                rb[i].Classes.Replace(new string[] { "IBase", "ISetupUnChecked" });
                            else
                                rb[i].Classes.Replace(new string[] { "IBase", "IUserUnChecked" });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Raised only from a tap. Assigning SelectedIndex in code does not raise it.
        /// </summary>
        public event selectionChanged? SelectionChanged;
        public delegate void selectionChanged();

        private string label="";

        private TextBlock ParmRadioButtonLabel = new TextBlock();
        private ComboBox Numeric = new ComboBox();




        #region ConstructorRegion

        public ParmRadioButton()
        {
        }

        /// <param name="_Row"> sets the row to add the UserControl to the composite Grid</param>
        /// <param name="_Col"> sets the column to add the UserControl to the composite grid</param>
        /// <param name="_ParentGrid"> sets the Parent Grid </param>
        /// <param name="_list">List of strings to be used as radio button captions</param>
        public ParmRadioButton(string _label, int _Row, int _Col, Grid _ParentGrid, List<string> _list, 
            GridType _IType = GridType.User, int idx = 0, 
            int _itemsPerPanel = 0,
            int ColSpan = 20,
            int LabelWidth = 200,
            Avalonia.Layout.Orientation _Orientation = Avalonia.Layout.Orientation.Vertical,
            int ButtonWidth = 140)
        {
            IType = _IType;

            label = _label;
            list = _list;
            Row = _Row;
            Col = _Col;
            ParentGrid = _ParentGrid;
            ItemsPerPanel = _itemsPerPanel;

            // Must run before FindControl, because BaseGrid comes from the loaded markup.
            InitializeComponent();
            Grid gridb = this.FindControl<Grid>("BaseGrid");

            panel = new StackPanel();
            panel.Width = 500;
            panel.Height = 300;
            Grid.SetRow(panel, 0);
            Grid.SetColumn(panel, 0);
            Grid.SetRowSpan(panel, 20);
            Grid.SetColumnSpan(panel, ColSpan);
            panel.Orientation = _Orientation;
            panel.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            panel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            gridb.Children.Add(panel);

            if (_IType == GridType.Setup)
                TextBlock(ref ParmRadioButtonLabel, new string[] { "IBase", "ISetup", "IHdr" }, label);
            else
                TextBlock(ref ParmRadioButtonLabel, new string[] { "IBase", "IUser", "IHdr" }, label);
            ParmRadioButtonLabel.Width = LabelWidth;
            ParmRadioButtonLabel.Height = 23;
            panel.Children.Add(ParmRadioButtonLabel);

            // The array is sized from the list once, and SelectedIndex later indexes it with
            // list.Count.
            rb = new RadioButton[list.Count()];

            for (int i = 0; i < list.Count(); i++)
            {
                // Buttons start with the User classes whatever IType is. The SelectedIndex
                // assignment below restyles them for Setup.
                rb[i] = RadioButton(i, panel, new string[] { "IBase", "IUser", "IStd" }, list[i]);
                rb[i].Tapped += ParmRadioButton_Tapped;
                rb[i].Width = ButtonWidth;

            }

            Grid.SetRow(this, Row);
            Grid.SetColumn(this, Col);
            Grid.SetRowSpan(this, 20);
            Grid.SetColumnSpan((UserControl)this, ColSpan);
            ParentGrid.Children.Add(this);


            // With an empty list, or idx past the end, no initial selection is applied. For
            // example, idx 3 with three captions leaves the group unselected.
            if (idx < _list.Count)
            {
                SelectedIndex = idx;
            }
        }

        private void ParmRadioButton_Tapped(object? sender, RoutedEventArgs e)
        {
            // Relies on each button's Tag holding its int index. The setter restyles the buttons
            // before listeners are notified.
            SelectedIndex = (int)((RadioButton)sender!).Tag!;
            SelectionChanged?.Invoke();
        }

        /// <summary>
        /// Declaring Margin here means a margin set through this type goes to the inner panel, not
        /// to the control's position in the parent grid.
        /// </summary>
        public Avalonia.Thickness Margin 
        {
            set
            {
                panel.Margin = value;
            }
        }

        #endregion
    }
}
