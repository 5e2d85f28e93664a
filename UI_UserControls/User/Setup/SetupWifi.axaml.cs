/*
 * A setup screen whose only behaviour in code is closing itself: Exit removes the control from the
 * Grid stored in its Tag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using Core;
using System.Collections.Generic;
using dradetro.Desktop;
using Avalonia.Threading;
using System.Net.NetworkInformation;

namespace dradetro.UI_UserControls.User.Setup;

public partial class SetupWifi : UserControl
{

    public SetupWifi()
    {
        InitializeComponent();
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Grid g = (Grid)Tag;
        g.Children.Remove(this);
    }
}
