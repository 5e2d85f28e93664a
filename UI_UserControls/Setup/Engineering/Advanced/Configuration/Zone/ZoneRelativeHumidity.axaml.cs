/*
 * Edits relative-humidity and dew-point settings per zone in RhDewPt.Dat.rh, four zones at a time.
 * The Block control picks the group of zones. Refresh then loads the enable flags, setpoint and
 * slave address of each shown zone. The checkbox and combo handlers write changes back and set
 * ParmChanged. The heartbeat refreshes the live humidity, temperature and dew-point readings. Exit
 * unsubscribes from the heartbeat and, if anything changed, sets RhDewPt's IsfileWriteReq.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.ModbusMaster;
using Core;
using System.Collections.Generic;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Zone;

public partial class ZoneRelativeHumidity : UserControl
{
    /// <summary>
    /// Zones per page: screen row i shows zone BlockIdx * BlockLen + i.
    /// </summary>
    private int BlockLen = 4;
    private bool ParmChanged = false;
    private int BlockIdx = 0;
    /// <summary>
    /// Rows of the current block that hold a real zone; Refresh hides the rows from this count on.
    /// </summary>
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
        Id = new TextBlock[BlockLen];
        Label = new TextBlock[BlockLen];
        EnRHDisp = new CheckBox[BlockLen];
        SP = new ComboBox[BlockLen];
        Rh = new TextBlock[BlockLen];
        RhT = new TextBlock[BlockLen];
        RhSlaAddr = new TextBlock[BlockLen];
        EnDPDisp = new CheckBox[BlockLen];
        DewPt = new TextBlock[BlockLen];
        string[] std = { "IBase", "ISetup", "IStd" };
        for (int i = 0; i < BlockLen; i++)
        {
            // Rows 8, 11, 14 and 17, above the zone block at row 23.
            int row = 8 + i * 3;
            Id[i] = Utils.UI.TextBlock(row, 2, BaseGrid, std);
            Label[i] = Utils.UI.TextBlock(row, 4, BaseGrid, std);
            // Each control's Tag is its screen row, which the handlers turn back into a zone
            // index.
            EnRHDisp[i] = Utils.UI.CheckBox(row, 13, BaseGrid, Utils.UI.GridType.Setup, "", i);
            EnRHDisp[i].Tapped += ZoneRelativeHumidity_Tapped;
            // The handler stores the selected index itself as the setpoint, so list position i is
            // i %.
            SP[i] = Utils.UI.ComboBox(row, 16, BaseGrid, Utils.UI.ListIdx(Env.BoundarySP.MaxRHSp + 1, false, "", "%"), new[] { "IBase", "ISetup" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 80, i);
            SP[i].SelectionChanged += ZoneRelativeHumidity_SelectionChanged;
            Rh[i] = Utils.UI.TextBlock(row, 21, BaseGrid, std);
            RhT[i] = Utils.UI.TextBlock(row, 25, BaseGrid, std);
            RhSlaAddr[i] = Utils.UI.TextBlock(row, 29, BaseGrid, std);
            EnDPDisp[i] = Utils.UI.CheckBox(row, 32, BaseGrid, Utils.UI.GridType.Setup, "", i);
            EnDPDisp[i].Tapped += ZoneDewPoint_Tapped;
            DewPt[i] = Utils.UI.TextBlock(row, 36, BaseGrid, std);
        }
        // Pages through Env.Dat.max_zones zones, BlockLen at a time.
        Block ZnBlock = new Block(null, true, true, 550, Env.Dat.max_zones, BlockLen);
        Utils.UI.Block(ZnBlock, 23, 2, BaseGrid);
        Grid.SetRowSpan(ZnBlock, 5);
        ZnBlock.BlockIdxIdxChanged += ZnBlock_ZoneBlockIdx;
        Refresh();
        Core.Modules.EvHeartbeat += Heartbeat;
    }

    private void ZoneDewPoint_Tapped(object? sender, RoutedEventArgs e)
    {
        var idx = (int)((CheckBox)sender!).Tag!;
        // Screen row 1 of block 2 is zone 1 + 2 * 4 = 9.
        var rhidx = idx + BlockIdx * BlockLen;
        // Only a real difference marks the page changed, so a value that already matches the
        // stored flag leaves ParmChanged alone.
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
        // Refresh setting SelectedIndex can raise this event; the comparison keeps a page change
        // from counting as an edit, since the stored setpoint already equals the loaded value.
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

    /// <summary>
    /// Receives the new block index and how many of its rows hold zones.
    /// </summary>
    private void ZnBlock_ZoneBlockIdx(int _BlockIdx, int _BlockItems)
    {
        BlockIdx = _BlockIdx;
        BlockItemsVisible = _BlockItems;
        Refresh();
    }
    private void Heartbeat()
    {
        // The readings update controls, so the work is queued on the UI thread.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            for (int i = 0; i < BlockLen; i++)
            {

                {
                    // All BlockLen rows are updated, including those Refresh has hidden.
                    var Idx = BlockIdx * BlockLen + i;
                    // A reading whose valid flag is false shows "?" instead of a stale number.
                    if (RhDewPt.Dat.rh[Idx].IsRhValid)
                    {
                        Rh[i].Text = RhDewPt.Dat.rh[Idx].Rh.ToString() + '%';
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
    /// <summary>
    /// Loads settings only; the readings columns are refilled by the next heartbeat.
    /// </summary>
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

            // The null-forgiving operator only silences the compiler; SlaAddr is still converted
            // to text as is.
            RhSlaAddr[i].Text = RhDewPt.Dat.rh[Idx].SlaAddr!.ToString();
            RhSlaAddr[i].IsVisible = i < BlockItemsVisible;
        }
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        // Unsubscribes before leaving so Heartbeat stops writing to this page's controls.
        Core.Modules.EvHeartbeat -= Heartbeat;
        if (ParmChanged)
        {
            RhDewPt.module.IsfileWriteReq = true;
        }
        ((Grid)Tag!).Children.Remove(this);
    }
}
