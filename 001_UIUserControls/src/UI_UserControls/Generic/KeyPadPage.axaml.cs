using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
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

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            EvKeyPadClosed?.Invoke(keypadText.Text!, _tag);
            ((Grid)Tag!).Children.Remove(this);
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private void Kp_Changed(string text, int tag)
        {
            keypadText.Text = text;
        }
    }
}
