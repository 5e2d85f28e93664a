/*
 * Shows the auxiliary sensor configuration one page of eight sensors at a time and writes each
 * edit straight into ExSensor.cfg. The constructor builds a fixed grid of controls per row and
 * tags each control with its row, or for set points a packed row, channel and set point. A Block
 * pager sets BlockIdx, and a page row i maps to sensor BlockIdx * BlockLen + i. PageRefresh
 * reloads the page from ExSensor on each page change and on every heartbeat. Exit_Click
 * unsubscribes the heartbeat, rebuilds a Modbus device and requests a file write if anything
 * changed.
 */
using Avalonia.Interactivity;
using Avalonia.Controls;
using Core;
using Avalonia.Threading;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.AuxSensor;

public partial class Config : UserControl
{
    #region Local Data Declarations  
    /// <summary>
    /// Current page from the Block pager; the sensor shown on row i is BlockIdx * BlockLen + i.
    /// </summary>
    private int BlockIdx = 0;
    /// <summary>
    /// Rows per page; the control arrays are sized from it, and the pager is given it as its page
    /// length.
    /// </summary>
    private int BlockLen = 8;
    /// <summary>
    /// Set by the edit handlers and read only by Exit_Click to decide whether to rebuild and save.
    /// </summary>
    private bool ParmChanged = false;
    /// <summary>
    /// Stays false until the first PageRefresh, so selections made while the constructor builds the
    /// controls are not written to the configuration.
    /// </summary>
    private bool init = false;
    private TextBlock[] Id;
    private ComboBox[] DisplayType;
    private ComboBox[] DisplayChannel;
    /// <summary>
    /// Indexed [row, channel, set point]; ChT is indexed [row, channel].
    /// </summary>
    private ComboBox[,,] ChSp;
    private TextBlock[,] ChT;
    private CheckBox[] Enable;
    #endregion
    //--------------------------------
    public Config()
    {
        InitializeComponent();
        Id = new TextBlock[BlockLen];
        DisplayType = new ComboBox[BlockLen];
        DisplayChannel = new ComboBox[BlockLen];
        Enable = new CheckBox[BlockLen];
        ChT = new TextBlock[BlockLen, ExSensor.MaxAuxSensorChannels];
        ChSp = new ComboBox[BlockLen, ExSensor.MaxAuxSensorChannels, ExSensor.MaxAuxSensorSp];
        // Style names passed to every editable control on the page.
        string[] setup = { "IBase", "ISetup" };
        for (int i = 0; i < BlockLen; i++)
        {
            // Each sensor uses two grid rows starting at row 9, so rows 0 to 7 sit on grid rows 9
            // to 23.
            int row = 9 + i * 2;
            Id[i] = Utils.UI.TextBlock(row, 2, BaseGrid, new[] { "IBase", "ISetup", "IStd" });
            DisplayType[i] = Utils.UI.ComboBox(row, 4, BaseGrid, Utils.Enumeration.GetEnumList<ExSensor.DisplayTypeDef>(), setup, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 90, i);
            DisplayType[i].SelectionChanged += DisplayType_SelectionChanged;
            DisplayChannel[i] = Utils.UI.ComboBox(row, 10, BaseGrid, Utils.Enumeration.GetEnumList<ExSensor.DisplayChannelDef>(), setup, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 90, i);
            DisplayChannel[i].SelectionChanged += DisplayChannel_SelectionChanged;
            Enable[i] = Utils.UI.CheckBox(row, 16, BaseGrid, Utils.UI.GridType.Setup, "", i);
            Enable[i].Tapped += Enable_Tapped;
            for (int j = 0; j < ExSensor.MaxAuxSensorChannels; j++)
            {
                // Each channel takes an 11-column band: its temperature at 18 + j * 11, and set
                // point k at 21 + j * 11 + k * 4, so channel 1 set point 1 lands on column 36.
                ChT[i, j] = Utils.UI.TextBlock(row, 18 + j * 11, BaseGrid, new[] { "IBase", "ISetup", "IStd" });
                for (int k = 0; k < ExSensor.MaxAuxSensorSp; k++)
                {
                    // Tag: row << 16 | channel << 8 | set point, as ChSp_SelectionChanged reads it
                    ChSp[i, j, k] = Utils.UI.ComboBox(row, 21 + j * 11 + k * 4, BaseGrid, Utils.UI.ListIdx(ExSensor.MaxAuxSp + 1, false), setup, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 60, (i << 16) | (j << 8) | k);
                    ChSp[i, j, k].SelectionChanged += ChSp_SelectionChanged;
                }
            }
        }
        // Pages over ExSensor.MaxAuxSensor entries in steps of BlockLen.
        Block SrBlock = new Block(null, false, true, 550, ExSensor.MaxAuxSensor, BlockLen);
        Utils.UI.Block(SrBlock, 26, 2, BaseGrid);
        SrBlock.BlockIdxIdxChanged += ZnBlock_ZoneBlockIdx;
        PageRefresh();
        // Keeps the shown temperatures live; Exit_Click removes this handler.
        Core.Modules.EvHeartbeat += App_Heartbeat;
    }
    //--------------------------------
    private void App_Heartbeat()
    {
        PageRefresh();
    }
    //--------------------------------
    #region Event Handlers 
    //--------------------------------
    //--------------------------------
    private void Enable_Tapped(object sender, RoutedEventArgs e)
    {
        if (init)
        {
            CheckBox c = (CheckBox)sender;
            int qw = (int)c.Tag;
            // Converts the row to a sensor index, for example page 2 row 3 gives 2 * 8 + 3 = 19.
            int q2 = (BlockIdx * BlockLen) + qw;
            if (ExSensor.cfg.Enable[q2] != (bool)c.IsChecked)
            {
                ExSensor.cfg.Enable[q2] = (bool)c.IsChecked;
            }
            // Marked changed on every tap after init, even when the stored value already matched.
            ParmChanged = true;
        }
    }
    //-------------------------------- 
    private void DisplayType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (init)
        {
            ComboBox cb = (ComboBox)sender;
            int qw = (int)cb.Tag;
            int q2 = (BlockIdx * BlockLen) + qw;
            // Stores the selected list position as the enum value, so list order must match the
            // enum order.
            ExSensor.cfg.DisplayType[q2] = (ExSensor.DisplayTypeDef)DisplayType[qw].SelectedIndex;
            ParmChanged = true;
        }
    }
    //-------------------------------- 
    private void DisplayChannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (init)
        {
            ComboBox cb = (ComboBox)sender;
            int qw = (int)cb.Tag;
            int q2 = (BlockIdx * BlockLen) + qw;
            ExSensor.cfg.DisplayChannel[q2] = (ExSensor.DisplayChannelDef)DisplayChannel[qw].SelectedIndex;
            ParmChanged = true;
        }
    }
    //-------------------------------- 
    private void ChSp_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (init)
        {
            ComboBox cb = (ComboBox)sender;
            int qw = (int)cb.Tag;
            // Unpacks the constructor's tag: the low byte is the set point, the next byte the
            // channel, the third the row; for example tag 196864 gives set point 0, channel 1, row
            // 3.
            int w1 = qw & 0xff;
            qw = qw >> 8;
            int w2 = qw & 0xff;
            qw = qw >> 8;
            int w3 = qw & 0xff;
            int ExSensor_channel = (BlockIdx * BlockLen) + w3;
            // Only a real change is written and marks the page as changed.
            if (ExSensor.cfg.sp[ExSensor_channel, w2, w1] != ChSp[w3, w2, w1].SelectedIndex)
            {
                ExSensor.cfg.sp[ExSensor_channel, w2, w1] = (int)ChSp[w3, w2, w1].SelectedIndex;
                ParmChanged = true;
            }
        }
    }
    //-------------------------------- 
    #endregion
    //--------------------------------
    #region Control Change Events
    //-------------------------------
    private void ZnBlock_ZoneBlockIdx(int Idx, int BlockItems)
    {
        BlockIdx = Idx;
        PageRefresh();
    }
    //--------------------------------
    #endregion
    //--------------------------------
    #region Poll Functions and Procedures
    //------------------------------
    private void PageRefresh()
    {
        // Posts the update to the UI thread, because the heartbeat can call this from another
        // thread.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            for (int i = 0; i < BlockLen; i++)
            {
                int pa = (BlockIdx * BlockLen) + i;
                Id[i].Text = ((pa + 1).ToString());
                DisplayType[i].SelectedIndex = (int)ExSensor.cfg.DisplayType[pa];
                DisplayChannel[i].SelectedIndex = (int)ExSensor.cfg.DisplayChannel[pa];
                Enable[i].IsChecked = ExSensor.cfg.Enable[pa];
                // Fills channels 0 and 1 and set points 0 and 1 for each row.
                for (int j = 0; j < 2; j++)
                {
                    ChT[i, j].Text = ExSensor.T.Ch.T[pa, j].ToString() + "°C";
                    for (int k = 0; k < 2; k++)
                    {
                        ChSp[i, j, k].SelectedIndex = (int)ExSensor.cfg.sp[pa, j, k];
                    }
                }
            }
        }, DispatcherPriority.Normal);
        // Runs as soon as the update is posted, not after the posted work has run.
        init = true;
    }
    //-------------------------------- 
    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Core.Modules.EvHeartbeat -= App_Heartbeat;
        if (ParmChanged)
        {
            // Runs only after an edit, together with the save request; the control is removed
            // either way.
            Core.ModbusMaster.devices[3].Build();
            ExSensor.module.IsfileWriteReq = true;
        }
        (Tag as Grid).Children.Remove((Control)this);
    }
    //--------------------------------
    #endregion
    //--------------------------------
}
