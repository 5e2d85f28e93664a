/*
 * Lays out a text label, a button and a second label in one grid row, at columns 0, 2 and 5.
 * Label1 and Label2 read and write the two labels directly, and a button click is reported through
 * EvClick with this control's Tag as the index.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.VisualTree;

namespace dradetro.UI_UserControls.Generic
{
    public partial class ImageButton : UserControl
    {
        private TextBlock line1;
        private Button btn;
        private TextBlock line2;

        public delegate void ClickDef(int Idx);
        public event ClickDef? EvClick;

        public string Label1 { get { return line1.Text!; } set { line1.Text = value; } }
        public string Label2 { get { return line2.Text!; } set { line2.Text = value; } }

        public bool IsImageButtonVisible { get { return btn.IsVisible; } set { btn.IsVisible = value; } }

        public ImageButton()
        {
            InitializeComponent();
            line1 = Utils.UI.TextBlock(0, 0, BaseGrid, new string[] { "IBase", "IUser", "IStd" });
            btn = Utils.UI.Button(2, 0, BaseGrid, Utils.UI.GridType.IUser, Utils.UI.CtrlWidth.small, "");
            btn.Click += Btn_Click;
            line2 = Utils.UI.TextBlock(5, 0, BaseGrid, new string[] { "IBase", "IUser", "IStd" });
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // Tag must hold a boxed int before any click, or the unboxing cast throws; with no
            // subscribers the click does nothing.
            EvClick?.Invoke((int)Tag!);
        }
    }
}
