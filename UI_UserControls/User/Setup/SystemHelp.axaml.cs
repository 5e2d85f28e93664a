/*
 * Help panel that closes by removing itself from the Grid its host stores in Tag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace dradetro.UI_UserControls.User.Setup;

public partial class SystemHelp : UserControl
{
    public SystemHelp()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The host must set Tag to the containing Grid first, or the cast throws.
    /// </summary>
    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        // get type: user controls container
        var pCon = ((Grid)Tag!).Children;

        // delete ourselves
        pCon.Remove(this);
    }
}
