using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Core;
using System.Collections.Generic;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration;

public partial class ZigbeeEditDevice : UserControl
{

    public enum FilterTypeDef
    {
        Unfiltered,
        Filter_By_Device,
        Filter_By_Zone

    }

    private bool parmchanged = false;
    private int ScreenLines = 8;
    private int DevIdx = 0;
    private int ZnIdx = 0;
    private FilterTypeDef FilterType = FilterTypeDef.Unfiltered;
    private TextBlock[] ZoneIdx;
    private TextBlock[] ZoneName;
    private TextBlock[] DeviceType;
    private TextBlock[] DeviceFriendlyName;
    private TextBlock[] DeviceStatus;
    private TextBlock[] DeviceStrength;
    private Button[] Edit;

    public ZigbeeEditDevice()
    {
        InitializeComponent();
    }

    private void AddDevice_Click(object? sender, RoutedEventArgs e)
    {

    }

    private void FilterType_IdxSelectionChanged(int Idx)
    {
        
    }

    private void Edit_Click(object? sender, RoutedEventArgs e)
    {
        parmchanged = true;
    }

    private void PageRefresh()
    {
        
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        if(parmchanged)
        {
            Zigbee.module.IsfileWriteReq = true;
        }
        ((Grid)Tag!).Children.Remove(this);
    }
}
