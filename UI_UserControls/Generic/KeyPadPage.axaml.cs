/*
 * Puts a KeyPad in grid row 1, below a text box in row 0, and copies every keypad change into that
 * box through Kp_Changed. Exit raises EvKeyPadClosed with the box's text and the stored tag, then
 * detaches the page. The caller must set Tag to the hosting Grid first.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;

namespace dradetro.UI_UserControls.Generic
{
    public partial class KeyPadPage : UserControl
    {
        private KeyPad keypad;
        private TextBox keypadText;

        int _tag = 0;

        public delegate void KeyPadClosed(string text, int tag);
        public event KeyPadClosed? EvKeyPadClosed;

        public KeyPadPage()
        {
        }

        // a full-screen keypad that edits text and hands it back with its tag when it closes
        public KeyPadPage(string text, int tag)
        {
            InitializeComponent();
            _tag = tag;
            // A null starting text shows as an empty box.
            keypadText = Utils.UI.TextBox(0, 0, BaseGrid, new string[] { "IBase", "IUser", "IStd" }, text ?? "");
            keypad = new KeyPad(text, tag, false, false);
            Grid.SetRow(keypad, 1);
            BaseGrid.Children.Add(keypad);
            keypad.Changed += Kp_Changed;
            Button exit = Utils.UI.Button(2, 0, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Exit");
            exit.Click += Exit_Click;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // The event fires before the page is removed, so handlers run while it is still
            // attached to the grid.
            EvKeyPadClosed?.Invoke(keypadText.Text!, _tag);
            ((Grid)Tag!).Children.Remove(this);
        }

        private void Kp_Changed(string text, int tag)
        {
            keypadText.Text = text;
        }
    }
}
