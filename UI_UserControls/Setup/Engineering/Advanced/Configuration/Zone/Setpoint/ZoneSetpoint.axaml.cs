/*
 * Shows zone setpoint parameters from Core.Zone.ZonePf in pages of BlockLen zones, with a Block
 * pager choosing which page. Most stored values equal the combo index, but the dead band is offset
 * by one so that index 0 means -1. An edit marks the page changed and calls the pager handler with
 * the current block, which writes all rows back and reloads them. Saving and reloading are both
 * queued on the UI thread. Exit raises the Zone and Env file-write flags only when something
 * changed.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Zone.Setpoint;

public partial class Config : UserControl
{
    private bool ParmChanged;
    /// <summary>
    /// False during PageRefresh so the combo handlers ignore selections set by code.
    /// </summary>
    private bool init;
    /// <summary>
    /// Current page; row c shows zone BlockIdx * BlockLen + c.
    /// </summary>
    private int BlockIdx = 0;

    #region AxamlInitDecl

    private TextBlock[] Id = null!;
    private TextBlock[] Label = null!;
    private ComboBox[] SP_DB = null!;
    private ComboBox[] SP_F1 = null!;
    private ComboBox[] SP_F2 = null!;
    private ComboBox[] SP_F3 = null!;
    private ComboBox[] SP_ScreedMax = null!;
    private ComboBox[] SP_ScreedMin = null!;
    #endregion

    private int BlockLen = 8;

    public Config()
    {
        InitializeComponent();
        Id = new TextBlock[BlockLen];
        Label = new TextBlock[BlockLen];
        SP_DB = new ComboBox[BlockLen];
        SP_F1 = new ComboBox[BlockLen];
        SP_F2 = new ComboBox[BlockLen];
        SP_F3 = new ComboBox[BlockLen];
        SP_ScreedMax = new ComboBox[BlockLen];
        SP_ScreedMin = new ComboBox[BlockLen];
        // dead band items from -1 (PageRefresh selects db + 1)
        List<string> db = new List<string>();
        // Twelve items from -1 to 10, so index i stores i - 1: index 0 is -1 and index 4 is 3.
        for (var v = -1; v <= 10; v++)
        {
            db.Add(v.ToString());
        }
        for (var c = 0; c < BlockLen; c++)
        {
            var row = 8 + c * 2;
            Id[c] = Utils.UI.TextBlock(row, 2, BaseGrid, new[] { "IBase", "ISetup", "IStd" });
            Label[c] = Utils.UI.TextBlock(row, 4, BaseGrid, new[] { "IBase", "ISetup", "IStd" });
            SP_DB[c] = RowComboBox(row, 14, db, c);
            SP_F1[c] = RowComboBox(row, 18, Utils.UI.ListIdx(11, false), c);
            SP_F2[c] = RowComboBox(row, 22, Utils.UI.ListIdx(11, false), c);
            SP_F3[c] = RowComboBox(row, 26, Utils.UI.ListIdx(11, false), c);
            // Sized MaxSp + 1 so the screed limit index can reach MaxSp, and the index is stored
            // directly.
            SP_ScreedMax[c] = RowComboBox(row, 30, Utils.UI.ListIdx(Core.Env.BoundarySP.MaxSp + 1, false), c);
            SP_ScreedMin[c] = RowComboBox(row, 35, Utils.UI.ListIdx(Core.Env.BoundarySP.MaxSp + 1, false), c);
        }
        // Pager over max_zones zones in pages of BlockLen rows.
        Block ZnBlock = new Block(null, false, true, 550, Core.Env.Dat.max_zones, BlockLen);
        Utils.UI.Block(ZnBlock, 25, 2, BaseGrid);
        ZnBlock.BlockIdxIdxChanged += ZnBlock_ZoneBlockIdx;
        PageRefresh();
    }

    // a combo of zone row c (Tag = c)
    private ComboBox RowComboBox(int row, int col, List<string> items, int c)
    {
        // The last argument c becomes the row index; every combo shares Parm_SelectionChanged.
        ComboBox cb = Utils.UI.ComboBox(row, col, BaseGrid, items, new[] { "IBase", "ISetup" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 60, c);
        cb.SelectionChanged += Parm_SelectionChanged;
        return cb;
    }

    // Exit, Save, Cancel buttons
    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        if (ParmChanged)
        {
            Core.Zone.module.IsfileWriteReq = true;
            Core.Env.module.IsfileWriteReq = true;
        }
        ((Grid)Tag!).Children.Remove(this);
    }

    // Block has changed
    private void ZnBlock_ZoneBlockIdx(int _Idx, int _BlockItems)
    {
        // Queued on the UI thread, so the save and reload run after the current event finishes.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Save setpoint changes
            for (var z = 0; z < BlockLen; z++)
            {
                // BlockIdx still holds the page being left because it is reassigned only after the
                // loop, so edits land on the right zones; with BlockIdx 1 and z 3 this is zone 11.
                var idx = BlockIdx * BlockLen + z; // Calculate zone index

                // An index of -1 means nothing is selected, so the stored value is kept.
                if (SP_DB[z].SelectedIndex != -1)
                {
                    // Removes the one-step offset of the dead band list.
                    Core.Zone.ZonePf[idx].db = (sbyte)(SP_DB[z].SelectedIndex - 1);
                }

                if (SP_F1[z].SelectedIndex != -1)
                {
                    Core.Zone.ZonePf[idx].f1 = (sbyte)SP_F1[z].SelectedIndex;
                }

                if (SP_F2[z].SelectedIndex != -1)
                {
                    Core.Zone.ZonePf[idx].f2 = (sbyte)SP_F2[z].SelectedIndex;
                }
                if (SP_F3[z].SelectedIndex != -1)
                {
                    Core.Zone.ZonePf[idx].f3 = (sbyte)SP_F3[z].SelectedIndex;
                }
                if (SP_ScreedMax[z].SelectedIndex != -1)
                {
                    Core.Zone.ZonePf[idx].sec_max = (sbyte)SP_ScreedMax[z].SelectedIndex;
                }
                if (SP_ScreedMin[z].SelectedIndex != -1)
                {
                    Core.Zone.ZonePf[idx].sec_min = (sbyte)SP_ScreedMin[z].SelectedIndex;
                }
            }
            // Takes the new page only after the old one is saved.
            BlockIdx = _Idx;
            PageRefresh();
        }, DispatcherPriority.Normal);
    }

    private void Parm_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (init)
        {
            ParmChanged = true;
            // Passes the current block, so the pager handler saves this page and reloads it
            // without moving.
            ZnBlock_ZoneBlockIdx(BlockIdx, 0);
        }
    }

    private void Help_Click(object sender, RoutedEventArgs e)
    {
    }

    private void PageRefresh()
    {
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            init = false;
            for (var c = 0; c < BlockLen; c++)
            {
                var n = BlockIdx * BlockLen + c;

                // koof and Text zones hide all setpoint combos, Slab, Screed and Equalisation show
                // all of them, and other types hide only the screed limits.
                if (Core.Zone.ZonePf[n].Type == Core.Zone.ZnTypeDef.koof || Core.Zone.ZonePf[n].Type == Core.Zone.ZnTypeDef.Text)
                {
                    SP_DB[c].IsVisible = false;
                    SP_F1[c].IsVisible = false;
                    SP_F2[c].IsVisible = false;
                    SP_F3[c].IsVisible = false;
                    SP_ScreedMax[c].IsVisible = false;
                    SP_ScreedMin[c].IsVisible = false;
                }
                else if (Core.Zone.ZonePf[n].Type == Core.Zone.ZnTypeDef.Slab || Core.Zone.ZonePf[n].Type == Core.Zone.ZnTypeDef.Screed || Core.Zone.ZonePf[n].Type == Core.Zone.ZnTypeDef.Equalisation)
                {
                    SP_DB[c].IsVisible = true;
                    SP_F1[c].IsVisible = true;
                    SP_F2[c].IsVisible = true;
                    SP_F3[c].IsVisible = true;
                    SP_ScreedMax[c].IsVisible = true;
                    SP_ScreedMin[c].IsVisible = true;
                }
                else
                {
                    SP_DB[c].IsVisible = true;
                    SP_F1[c].IsVisible = true;
                    SP_F2[c].IsVisible = true;
                    SP_F3[c].IsVisible = true;
                    SP_ScreedMax[c].IsVisible = false;
                    SP_ScreedMin[c].IsVisible = false;
                }
                // Zone numbers are shown 1-based.
                Id[c].Text = (n + 1).ToString();
                Label[c].Text = Core.Zone.ZonePf[n].label;
                // Adds the dead band offset, so a stored -1 selects index 0.
                SP_DB[c].SelectedIndex = Core.Zone.ZonePf[n].db + 1;
                SP_F1[c].SelectedIndex = Core.Zone.ZonePf[n].f1;
                SP_F2[c].SelectedIndex = Core.Zone.ZonePf[n].f2;
                SP_F3[c].SelectedIndex = Core.Zone.ZonePf[n].f3;
                SP_ScreedMax[c].SelectedIndex = Core.Zone.ZonePf[n].sec_max;
                SP_ScreedMin[c].SelectedIndex = Core.Zone.ZonePf[n].sec_min;
            }
            // Turns the edit handlers back on once every row is loaded.
            init = true;

        }, DispatcherPriority.Normal);
    }
}
