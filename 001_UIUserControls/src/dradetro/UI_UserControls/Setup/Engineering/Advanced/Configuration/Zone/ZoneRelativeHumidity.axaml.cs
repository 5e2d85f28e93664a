using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.ModbusMaster;
using Core;
using System.Collections.Generic;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Zone;

public partial class ZoneRelativeHumidity : UserControl
{
    private int BlockLen = 4;
    private bool ParmChanged = false;
    private int BlockIdx = 0;
    private int BlockItemsVisible = 4;
    private TextBlock[] Id;
    private TextBlock[] Label;

    private CheckBox[] EnRHDisp;
    private ComboBox[] SP;
    private TextBlock[] Rh;
    private TextBlock[] RhT;
    private TextBlock[] RhSlaAddr;

    private CheckBox[] EnDPDisp;
    private TextBlock[] DewPt;
    private TextBlock[] DewPtT;

    public ZoneRelativeHumidity()
    {
        InitializeComponent();
    }

    private void ZoneDewPoint_Tapped(object? sender, RoutedEventArgs e)
    {
        var idx = (int)((CheckBox)sender!).Tag!;
        var rhidx = idx + BlockIdx * BlockLen;
        if (EnDPDisp[idx].IsChecked != RhDewPt.Dat.rh[rhidx].IsDewPtEnable)
        {
            ParmChanged = true;
            RhDewPt.Dat.rh[rhidx].IsDewPtEnable = EnDPDisp[idx].IsChecked!.Value;
        }
    }

    private void ZoneRelativeHumidity_Tapped(object? sender, RoutedEventArgs e)
    {
        var idx = (int)((CheckBox)sender!).Tag!;
        var rhidx = idx + BlockIdx * BlockLen;
        if (EnRHDisp[idx].IsChecked != RhDewPt.Dat.rh[rhidx].IsRHEnable)
        {
            ParmChanged = true;
            RhDewPt.Dat.rh[rhidx].IsRHEnable = EnRHDisp[idx].IsChecked!.Value;
        }
    }

    private void ZoneRelativeHumidity_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var idx = (int)((ComboBox)sender!).Tag!;
        var rhidx = idx + BlockIdx * BlockLen;
        if (SP[idx].SelectedIndex != RhDewPt.Dat.rh[rhidx].SP)
        {
            ParmChanged = true;
            RhDewPt.Dat.rh[rhidx].SP = (sbyte)SP[idx].SelectedIndex;
        }
    }

    private void ModbusMaster_Click(object? sender, RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Registers(), default, default);
    }

    private void ZnBlock_ZoneBlockIdx(int _BlockIdx, int _BlockItems)
    {
        BlockIdx = _BlockIdx;
        BlockItemsVisible = _BlockItems;
        Refresh();
    }
    private void Heartbeat()
    {
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            for (int i = 0; i < BlockLen; i++)
            {

                {
                    var Idx = BlockIdx * BlockLen + i;
                    if (RhDewPt.Dat.rh[Idx].IsRhValid)
                    {
                        Rh[i].Text = '%' + RhDewPt.Dat.rh[Idx].Rh.ToString();
                    }
                    else
                    {
                        Rh[i].Text = '?'.ToString();
                    }

                    if (RhDewPt.Dat.rh[Idx].IsTValid)
                    {
                        RhT[i].Text = RhDewPt.Dat.rh[Idx].T.ToString() + "°C";
                    }
                    else
                    {
                        RhT[i].Text = '?'.ToString();
                    }
                    if (RhDewPt.Dat.rh[Idx].IsDewPtValid)
                    {
                        DewPt[i].Text = RhDewPt.Dat.rh[Idx].DewPt.ToString() + "°C";
                    }
                    else
                    {
                        DewPt[i].Text = '?'.ToString();
                    }
                }
            }
        }
            );

    }
    private void Refresh()
    {
        for (int i = 0; i < BlockLen; i++)
        {
            var Idx = BlockIdx * BlockLen + i;

            Id[i].Text = (Idx + 1).ToString();
            Id[i].IsVisible = i < BlockItemsVisible;

            Label[i].Text = Core.Zone.ZonePf[Idx].label;
            Label[i].IsVisible = i < BlockItemsVisible;

            EnRHDisp[i].IsChecked = RhDewPt.Dat.rh[Idx].IsRHEnable;
            EnRHDisp[i].IsVisible = i < BlockItemsVisible;

            SP[i].SelectedIndex = RhDewPt.Dat.rh[Idx].SP;
            SP[i].IsVisible = i < BlockItemsVisible;

            EnDPDisp[i].IsChecked = RhDewPt.Dat.rh[Idx].IsDewPtEnable;
            EnDPDisp[i].IsVisible = i < BlockItemsVisible;

            RhSlaAddr[i].Text = RhDewPt.Dat.rh[Idx].SlaAddr!.ToString();
            RhSlaAddr[i].IsVisible = i < BlockItemsVisible;
        }
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Core.Modules.EvHeartbeat -= Heartbeat;
        if (ParmChanged)
        {
            Core.Zone.module.IsfileWriteReq = true;
        }
        ((Grid)Tag!).Children.Remove(this);
    }
}
