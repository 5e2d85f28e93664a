/*
 * Shows the cooling quick-setup screen, filling its three required-part labels on construction,
 * and closes by removing itself from the Grid held in its Tag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using static Utils.UI;
using Core;

namespace dradetro.UI_UserControls.Setup.Engineering.Quick;
public partial class QuickSetupCooling : UserControl
{
    void Refresh()
    {
        var numZones = 0;
        if (numZones == 0)
        {
            Req_IOs.Text = "IO Module (cc763): ?";
            Req_SensorPlate.Text = "Plate Sensors (cc767): ?";
            Req_SensorDigital.Text = "Digital Sensors (cc764): ?";
        }
        else
        {

        }
    }

    public QuickSetupCooling()
    {
        InitializeComponent();
        // Refresh writes to text blocks that InitializeComponent creates, so it must come after
        // it.
        Refresh();
    }  

    void Exit_Click(object sender, RoutedEventArgs e)
    {
        ((Grid)Tag).Children.Remove(this);
    }
}   
