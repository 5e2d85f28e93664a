using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Utils;
using static Utils.UI;
using Core;
using static Core.Zone;

namespace dradetro.UI_UserControls.Setup.Engineering.Quick;
public partial class QuickSetupDetectors : UserControl
{
    int BlockLen = 8;   
    int BlockItemsVisible; 
    int BlockIdx; 
    TextBlock labelMotion;
    TextBlock labelSmoke;
    TextBlock labelCO;
    TextBlock labelRh;
    TextBlock labelDewPt;
    TextBlock[] Id;
    TextBlock[] Label;
    CheckBox[] EnableMotion;
    CheckBox[] EnableSmoke;
    CheckBox[] EnableCO;
    CheckBox[] EnableRh;
    CheckBox[] EnableDewPt;
    TextBlock Message;
    CheckBox ConfigEnable;
    Button Config;
    Button Next;

    public QuickSetupDetectors()
    {
        InitializeComponent();
    }  
    
    void ConfigEnable_Checked(object sender, RoutedEventArgs e)
    {
        Config.IsEnabled = true;
    }
 
    void Refresh()
    {
        for (int i=0; i<BlockLen; ++i)
        {
            int ai = i;
            int zn = (BlockLen*BlockIdx + ai);

            Id[ai].Text = (zn+1).ToString();
            Id[ai].IsVisible = ai < BlockItemsVisible;

            Label[ai].Text = ZonePf[zn].label;
            Label[ai].IsVisible = ai < BlockItemsVisible;

            if (Motion.module.isProductLicienced)
            {
                EnableMotion[ai].IsChecked = ZonePf[zn].IsEnableCrtlMotion;
                EnableMotion[ai].IsVisible =  ai < BlockItemsVisible;
            }
            else
            {
                labelMotion.IsVisible = false;
                EnableMotion[ai].IsVisible = false;
            }
            
            if (Smoke.module.isProductLicienced)
            {
                EnableSmoke[ai].IsChecked = ZonePf[zn].IsEnableCrtlSmoke;
                EnableSmoke[ai].IsVisible = ai < BlockItemsVisible;
            }
            else
            {
                labelSmoke.IsVisible = false;
                EnableSmoke[ai].IsVisible = false;
            }

            if (CarbonMonoxide.module.isProductLicienced)
            {
                EnableCO[ai].IsChecked = ZonePf[zn].IsEnableCrtlCO;
                EnableCO[ai].IsVisible = ai < BlockItemsVisible;
            }
            else
            {
                labelCO.IsVisible = false;
                EnableCO[ai].IsVisible = false;
            }

            if (RhDewPt.module.isProductLicienced)
            {
                EnableRh[ai].IsChecked = RhDewPt.Dat.rh[zn].IsRHEnable;
                EnableRh[ai].IsVisible = (ai < BlockItemsVisible); 

                EnableDewPt[ai].IsChecked = RhDewPt.Dat.rh[zn].IsDewPtEnable;
                EnableDewPt[ai].IsVisible = (ai < BlockItemsVisible); 
            }
            else
            {
                labelRh.IsVisible = false;
                EnableRh[ai].IsVisible = false;

                labelDewPt.IsVisible = false;
                EnableDewPt[ai].IsVisible = false;
            }
        }

        if  (ModbusMaster.IsDeviceInUse(ModbusMaster.RegDeviceDef.IO_4) == true)
        {
            ConfigEnable.IsVisible = true;
            ConfigEnable.IsChecked = false;
            Config.IsEnabled = false;
            Message.Text = "Detectors are configured. 'Enable Config' must be checked to re-configure the detectors. Re-Configuring the system will erase previous settings."; 
        }
        else
        {
            ConfigEnable.IsVisible = false;
            ConfigEnable.IsChecked = false;
            Config.IsEnabled = true;
            Message.Text = "Detectors are unconfigured."; 
        }
    }

    void ZnBlock_ZoneBlockIdx(int _BlockIdx, int _BlockItems)
    {
        Save();
        this.BlockIdx = _BlockIdx;
        this.BlockItemsVisible = _BlockItems;
        Refresh();
    }

    void Save()
    {
        for (int i=0; i<BlockLen; ++i)
        {
            int ai = i;
            int zn = (BlockLen*BlockIdx + ai);

            ZonePf[zn].IsEnableCrtlMotion = EnableMotion[ai].IsChecked.Value;
            ZonePf[zn].IsEnableCrtlSmoke = EnableSmoke[ai].IsChecked.Value;
            ZonePf[zn].IsEnableCrtlCO = EnableCO[ai].IsChecked.Value;

            RhDewPt.Dat.rh[zn].IsRHEnable = EnableRh[ai].IsChecked.Value;
            RhDewPt.Dat.rh[zn].IsDewPtEnable = EnableDewPt[ai].IsChecked.Value;
        }
    }
    
    void AddDetectors_Click(object sender, RoutedEventArgs e) 
    {
        Save();
        ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.IO_4].Build();
        ModbusMaster.module.IsfileWriteReq = true;
        Refresh();
    }

    void Exit_Click(object sender, RoutedEventArgs e)
    {
        var p = (Panel)((Grid)Tag)!;
        p.Children.Remove(this);
    }
}   
