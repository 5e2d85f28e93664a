namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.PV
{
    using Avalonia.Controls;
    using Avalonia.Markup.Xaml;
    using Avalonia.Data;

    public partial class Config : UserControl
    {
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
