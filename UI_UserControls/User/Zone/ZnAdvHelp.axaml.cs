/*
 * A help panel that closes itself by removing itself from the Grid held in its Tag.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Styling;
using dradetro.UI_UserControls.Setup;
using Core;
using System.Collections.Generic;

namespace dradetro.UI_UserControls.User.Zone;

public partial class ZnAdvHelp : UserControl
{
    public ZnAdvHelp()
    {
        this.InitializeComponent();
       
    }    
 

    /// <summary>
    /// Tag must hold the hosting Grid before this click, or the cast yields null and the removal
    /// throws.
    /// </summary>
    private void Exit_Click(object? sender, RoutedEventArgs e)
    {
        (Tag as Grid)!.Children.Remove(this);
    }
}
