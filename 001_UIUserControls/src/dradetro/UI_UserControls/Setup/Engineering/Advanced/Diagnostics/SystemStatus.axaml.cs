using Avalonia.Controls;
using Avalonia.Interactivity;
using Core;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Diagnostics;

public partial class SystemStatus : UserControl
{
    public SystemStatus()
    {
        InitializeComponent();
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        ((Grid)Tag!).Children.Remove(this);
    }
}
