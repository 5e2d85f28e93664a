/*
 * Shows per-zone detector enables (motion, smoke, CO, Rh, dew point) one block of BlockLen zones
 * at a time, reusing a single set of row controls for every block. Refresh loads the current block
 * from ZonePf and RhDewPt.Dat.rh, hides rows beyond BlockItemsVisible and hides the columns of
 * unlicensed products. Switching blocks saves the shown checkboxes back to the zone data before
 * reloading. AddDetectors_Click saves, builds the IO_4 Modbus device, flags the Modbus, Zone and
 * RhDewPt modules for file writing, and refreshes.
 */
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
    /// <summary>
    /// This is the number of zone rows shown at once; the row controls are made once and reused for
    /// every block.
    /// </summary>
    int BlockLen = 8;   
    /// <summary>
    /// This counts how many of the BlockLen rows hold a zone in the current block; rows at or past
    /// it are hidden.
    /// </summary>
    int BlockItemsVisible; 
    /// <summary>
    /// This is the current block number; row i shows zone BlockLen * BlockIdx + i.
    /// </summary>
    int BlockIdx; 
    TextBlock[] Id;
    TextBlock[] Label;
    CheckBox[] EnableMotion;
    CheckBox[] EnableSmoke;
    CheckBox[] EnableCO;
    CheckBox[] EnableRh;
    CheckBox[] EnableDewPt;

    public QuickSetupDetectors()
    {
        InitializeComponent();
        CtrlsBuild();
        // With fewer zones than BlockLen, for example 5, only five rows show and no block buttons
        // are made.
        BlockItemsVisible = System.Math.Min(BlockLen, Env.Dat.max_zones);
        Refresh();
    }  

    // the controls made in code: a button per block of zones, a row per zone of the block
    void CtrlsBuild()
    {
        // Block buttons appear only when the zones do not fit in one block. With 20 zones they
        // read "Zones 1-8", "Zones 9-16" and "Zones 17-20".
        if (Env.Dat.max_zones > BlockLen)
        {
            for (int b = 0; b * BlockLen < Env.Dat.max_zones; b++)
            {
                var last = System.Math.Min((b + 1) * BlockLen, Env.Dat.max_zones);
                // Each button spans five columns starting at column 1 + 5 * b, and ZnBlock_Click
                // reads its block number b from Tag.
                var blk = Utils.UI.Button(4, 1 + 5 * b, BaseGrid, GridType.Setup, CtrlWidth.small, "Zones " + (b * BlockLen + 1).ToString() + "-" + last.ToString(), b);
                Grid.SetColumnSpan(blk, 5);
                blk.Click += ZnBlock_Click;
            }
        }

        Id = new TextBlock[BlockLen];
        Label = new TextBlock[BlockLen];
        EnableMotion = new CheckBox[BlockLen];
        EnableSmoke = new CheckBox[BlockLen];
        EnableCO = new CheckBox[BlockLen];
        EnableRh = new CheckBox[BlockLen];
        EnableDewPt = new CheckBox[BlockLen];
        for (int i = 0; i < BlockLen; i++)
        {
            int row = 9 + 2 * i;
            Id[i] = Utils.UI.TextBlock(row, 1, BaseGrid, GridType.Setup, TxtType.paragraph, "", 2, 2, 40);
            Label[i] = Utils.UI.TextBlock(row, 3, BaseGrid, GridType.Setup, TxtType.paragraph, "", 2, 9, 180);
            EnableMotion[i] = Utils.UI.CheckBox(row, 13, BaseGrid, GridType.Setup, "", i);
            EnableSmoke[i] = Utils.UI.CheckBox(row, 17, BaseGrid, GridType.Setup, "", i);
            EnableCO[i] = Utils.UI.CheckBox(row, 21, BaseGrid, GridType.Setup, "", i);
            EnableRh[i] = Utils.UI.CheckBox(row, 25, BaseGrid, GridType.Setup, "", i);
            EnableDewPt[i] = Utils.UI.CheckBox(row, 29, BaseGrid, GridType.Setup, "", i);
        }
    }

    void ZnBlock_Click(object sender, RoutedEventArgs e)
    {
        var b = (int)((Button)sender).Tag;
        // The last block may be short: with 20 zones, block 2 gets Min(8, 20 - 16) = 4 visible
        // rows.
        ZnBlock_ZoneBlockIdx(b, System.Math.Min(BlockLen, Env.Dat.max_zones - b * BlockLen));
    }

    void Next_Click(object sender, RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new QuickSetupCooling(), 0, 0);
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
            // For example, in block 1, row 3 is zone index 11, shown as "12".
            int zn = (BlockLen*BlockIdx + ai);

            Id[ai].Text = (zn+1).ToString();
            Id[ai].IsVisible = ai < BlockItemsVisible;

            Label[ai].Text = ZonePf[zn].label;
            Label[ai].IsVisible = ai < BlockItemsVisible;

            // An unlicensed product hides its column header and its checkbox on every row, and
            // that box is not loaded from the zone data.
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
                // Rh and dew point come from RhDewPt's own per-zone data rather than ZonePf, and
                // they share one license check.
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

        // An IO_4 device in use is what marks the detectors as configured; Config then stays off
        // until Enable Config is checked.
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
        // Save runs while BlockIdx still names the old block, so the checkbox states reach the
        // zones they were shown for before the rows are reloaded.
        Save();
        this.BlockIdx = _BlockIdx;
        this.BlockItemsVisible = _BlockItems;
        Refresh();
    }

    /// <summary>
    /// Copies all five checkboxes of every row into ZonePf and RhDewPt.Dat.rh for the current
    /// block.
    /// </summary>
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
        // The current block's edits are saved before the device is built and the modules are
        // flagged for file writing. Refresh then rechecks whether IO_4 is in use to pick the
        // status message.
        Save();
        ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.IO_4].Build();
        ModbusMaster.module.IsfileWriteReq = true;
        Core.Zone.module.IsfileWriteReq = true;
        RhDewPt.module.IsfileWriteReq = true;
        Refresh();
    }

    void Exit_Click(object sender, RoutedEventArgs e)
    {
        // The hosting Grid is held in Tag, and the screen closes by removing itself from that
        // grid's children.
        var p = (Panel)((Grid)Tag)!;
        p.Children.Remove(this);
    }
}   
