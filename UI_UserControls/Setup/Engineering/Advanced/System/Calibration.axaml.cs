/*
 * Shows one page of eight rows by two channels of temperature readings for one of three device
 * kinds (zones, aux sensors, IO probe inputs) and lets the user nudge the calibration offset of a
 * single selected channel. The constructor builds the device buttons, two paging blocks and the
 * grid of radio buttons and text cells, then subscribes to a heartbeat event. Each heartbeat
 * repaints the whole grid on the UI thread from the shared Core tables. Device, BlockIdx and the
 * selected row and channel are shared state: the device buttons and paging blocks reset them, the
 * radio buttons set the selection, and the tweak buttons add to the offset at that selection.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Core;
using static Core.ModbusMaster;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.System;

public partial class Calibration : UserControl
{
    /// <summary>
    /// Must equal the length of the devices and deviceIds arrays in the constructor, which both
    /// hold three entries.
    /// </summary>
    private int MaxCC200DeviceTypes = 3;
    /// <summary>
    /// Rows per page. It sizes the cell arrays and is passed to the zone paging block, so a page
    /// index times BlockLen gives the first device on that page.
    /// </summary>
    private int BlockLen = 8;
    private int BlockSpacing = 2;
    /// <summary>
    /// Second dimension of every cell array. Channel 1 is hidden for IO devices.
    /// </summary>
    private int MaxCh = 2;  // max channels per module type

    /// <summary>
    /// Paging control for zones. It shares grid position (4, 2) with IOBlks, and only one of the
    /// two is made visible by the heartbeat.
    /// </summary>
    private Block ZoneZrBlk = default!;
    private Block IOBlks = default!;
    /// <summary>
    /// Indexed [row on page, channel]. All of these buttons share one radio group, so only one of
    /// the sixteen can be checked at a time.
    /// </summary>
    private RadioButton[,] CalibrateSelection = default!;
    private TextBlock[,] Id = default!;
    private TextBlock[,] T = default!;
    private TextBlock[,] Tr = default!;
    private TextBlock[,] CalOffset = default!;
    private TextBlock[] HdrChannel = default!;
    private TextBlock[] HdrId = default!;
    private TextBlock[] HdrT = default!;
    private TextBlock[] HdrTr = default!;
    private TextBlock[] HdrCalOffset = default!;
    private Button[] Cc200Device = default!;

    /// <summary>
    /// Page number reported by whichever paging block changed last. For IO devices it is the IO
    /// module index, not a page.
    /// </summary>
    private int BlockIdx = 0;
    private RegDeviceDef Device = RegDeviceDef.ZoneZrDef;
    /// <summary>
    /// Row within the current page that the tweak buttons act on. CalibrateSelectionChIdx is the
    /// channel.
    /// </summary>
    private int CalibrateSelectionIdx = 0;
    private int CalibrateSelectionChIdx = 0;


    public Calibration()
    {
        // InitializeComponent must run first, because BaseGrid and the tweak buttons used below
        // come from the markup.
        InitializeComponent();
        string[] std = { "IBase", "ISetup", "IStd" };
        string[] hdr = { "IBase", "ISetup", "IHdr" };
        Cc200Device = new Button[MaxCC200DeviceTypes];
        string[] devices = { "Zones", "Aux", "IO" };
        // Paired by position with devices, so button d is tagged with deviceIds[d].
        // DeviceSelection_Click reads that tag back as the new Device.
        RegDeviceDef[] deviceIds = { RegDeviceDef.ZoneZrDef, RegDeviceDef.ExSensorDef, RegDeviceDef.IoDef };
        for (int d = 0; d < MaxCC200DeviceTypes; d++)
        {
            // Buttons step six columns apart: columns 2, 8 and 14.
            Cc200Device[d] = Utils.UI.Button(1, 2 + d * 6, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, devices[d]);
            Cc200Device[d].Tag = deviceIds[d];
            Cc200Device[d].Click += DeviceSelection_Click;
        }
        // Zone paging spans Core.Env.Dat.max_zones items in pages of BlockLen.
        ZoneZrBlk = new Block(null, false, true, 500, Core.Env.Dat.max_zones, BlockLen);
        Utils.UI.Block(ZoneZrBlk, 4, 2, BaseGrid);
        ZoneZrBlk.BlockIdxIdxChanged += BlockIdxIdxChanged;
        // The IO block pages over the list from Core.IO.ListIO() and spans five rows of the grid.
        IOBlks = new Block(Core.IO.ListIO(), true, false, 480);
        Utils.UI.Block(IOBlks, 4, 2, BaseGrid);
        Grid.SetRowSpan(IOBlks, 5);
        IOBlks.BlockIdxIdxChanged += BlockIdxIdxChanged;

        HdrChannel = new TextBlock[MaxCh];
        HdrId = new TextBlock[MaxCh];
        HdrT = new TextBlock[MaxCh];
        HdrTr = new TextBlock[MaxCh];
        HdrCalOffset = new TextBlock[MaxCh];
        // Each channel gets a column band 15 wide, with the radio button at col and the Id, T, Tr
        // and Cal cells at col+2, +5, +8 and +11. For example, channel 1 starts at column 17.
        CalibrateSelection = new RadioButton[BlockLen, MaxCh];
        Id = new TextBlock[BlockLen, MaxCh];
        T = new TextBlock[BlockLen, MaxCh];
        Tr = new TextBlock[BlockLen, MaxCh];
        CalOffset = new TextBlock[BlockLen, MaxCh];
        for (int Ch = 0; Ch < MaxCh; Ch++)
        {
            int col = 2 + Ch * 15;
            HdrChannel[Ch] = Utils.UI.TextBlock(9, col, BaseGrid, hdr, "Ch " + (Ch + 1).ToString());
            HdrId[Ch] = Utils.UI.TextBlock(10, col + 2, BaseGrid, std, "Id");
            HdrT[Ch] = Utils.UI.TextBlock(10, col + 5, BaseGrid, std, "T");
            HdrTr[Ch] = Utils.UI.TextBlock(10, col + 8, BaseGrid, std, "Tr");
            HdrCalOffset[Ch] = Utils.UI.TextBlock(10, col + 11, BaseGrid, std, "Cal");
            for (int i = 0; i < BlockLen; i++)
            {
                // Rows are two apart starting at 12, so page rows 0 to 7 land on grid rows 12 to
                // 26.
                int row = 12 + i * 2;
                // Tag: row << 8 | channel, as Calibration_Tapped reads it
                CalibrateSelection[i, Ch] = Utils.UI.RadioButton((i << 8) | Ch, BaseGrid, new[] { "IBase", "ISetup" }, "");
                CalibrateSelection[i, Ch].GroupName = "Calibrate";
                CalibrateSelection[i, Ch].Width = 30;
                Grid.SetRow(CalibrateSelection[i, Ch], row);
                Grid.SetColumn(CalibrateSelection[i, Ch], col);
                CalibrateSelection[i, Ch].Tapped += Calibration_Tapped;
                Id[i, Ch] = Utils.UI.TextBlock(row, col + 2, BaseGrid, std);
                T[i, Ch] = Utils.UI.TextBlock(row, col + 5, BaseGrid, std);
                Tr[i, Ch] = Utils.UI.TextBlock(row, col + 8, BaseGrid, std);
                CalOffset[i, Ch] = Utils.UI.TextBlock(row, col + 11, BaseGrid, std);
            }
        }
        // Starts with row 0, channel 0 selected, matching the zero defaults of
        // CalibrateSelectionIdx and CalibrateSelectionChIdx.
        CalibrateSelection[0, 0].IsChecked = true;
        TenthUP.Click += CalTweak_Click;
        TenthDown.Click += CalTweak_Click;
        HalfUP.Click += CalTweak_Click;
        HalfDown.Click += CalTweak_Click;
        // The heartbeat drives every display refresh. Exit_Click removes this handler again.
        Modules.EvHeartbeat += App_Heartbeat;
    }

    /// <summary>
    /// Repaints everything on each tick, so a change of Device or BlockIdx made by the click
    /// handlers appears on the next heartbeat, not at once.
    /// </summary>
    private async void App_Heartbeat()
    {
        // Use the Dispatcher to update the UI thread from the Heartbeat event  
        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Which of the devise types is active  
            if (Device == RegDeviceDef.ZoneZrDef)  // Zone board type
            {
                // The highlighted button marks the active device, and the matching paging block is
                // shown. Aux has no paging block, so both are hidden for it.
                Cc200Device[0].Background = Avalonia.Media.Brushes.DarkOrange;
                Cc200Device[1].Background = Avalonia.Media.Brushes.Gray;
                Cc200Device[2].Background = Avalonia.Media.Brushes.Gray;
                ZoneZrBlk.IsVisible = true;
                IOBlks.IsVisible = false;
            }
            else if (Device == RegDeviceDef.ExSensorDef)
            {
                Cc200Device[0].Background = Avalonia.Media.Brushes.Gray;
                Cc200Device[1].Background = Avalonia.Media.Brushes.DarkOrange;
                Cc200Device[2].Background = Avalonia.Media.Brushes.Gray;
                ZoneZrBlk.IsVisible = false;
                IOBlks.IsVisible = false;
            }
            else
            {
                Cc200Device[0].Background = Avalonia.Media.Brushes.Gray;
                Cc200Device[1].Background = Avalonia.Media.Brushes.Gray;
                Cc200Device[2].Background = Avalonia.Media.Brushes.DarkOrange;
                ZoneZrBlk.IsVisible = false;
                IOBlks.IsVisible = true;
            }

            // For Probe Devices only a single channel is present so Channel 2 should not be visible
            // but lets keep things simpler on this since these changes are infrequent.
            bool IsVizible = true;
            // Any device that is neither zone nor aux falls to the IO case here and in every
            // branch below.
            if (Device == RegDeviceDef.IoDef) IsVizible = false;  // Probe inputs hide label towers
            for (int i = 0; i < BlockLen; i++)
            {
                CalibrateSelection[i, 1].IsVisible = IsVizible;  // Probe sensors only report 1 channel
                Id[i, 1].IsVisible = IsVizible;  // and those fields should be hidden
                T[i, 1].IsVisible = IsVizible;
                Tr[i, 1].IsVisible = IsVizible;
                CalOffset[i, 1].IsVisible = IsVizible;
            }
            HdrChannel[1].IsVisible = IsVizible;
            HdrId[1].IsVisible = IsVizible;
            HdrT[1].IsVisible = IsVizible;
            HdrTr[1].IsVisible = IsVizible;
            HdrCalOffset[1].IsVisible = IsVizible;

            // Display the current device ID values (most are static assignments and don't change)
            for (int i = 0; i < BlockLen; i++)
            {
                for (int Ch = 0; Ch < MaxCh; Ch++)
                {
                    if (Device == RegDeviceDef.ZoneZrDef)  // Zone board type
                    {
                        // Zone labels count across pages: for example, BlockIdx 2 and row 3 give j
                        // = 19 and the label "z20". Both channels of a row share the label.
                        int j = BlockIdx * BlockLen + i;
                        Id[i, Ch].Text = "z" + (j + 1).ToString();
                    }
                    else if (Device == RegDeviceDef.ExSensorDef)
                    {
                        // Aux and IO labels restart at 1 on every page, as they use only the row
                        // number.
                        Id[i, Ch].Text = "a" + (i + 1).ToString();
                    }
                    else
                    {
                        Id[i, Ch].Text = "p" + (i + 1).ToString();
                    }
                }
            }

            // For each device type and block index, display the virtual temperature for that channel
            for (int BlkIdx = 0; BlkIdx < BlockLen; BlkIdx++)
            {
                if (Device == RegDeviceDef.ZoneZrDef)  // Zone board type
                {
                    // For devices with 2 channels
                    for (int ChIdx = 0; ChIdx < MaxCh; ChIdx++)
                    {
                        // get zone board index Idx in list from the current block being displayed and monitors are sequential
                        int Idx = (BlockIdx * BlockLen) + BlkIdx;
                        // Communication status is checked before the sensor data, so rows whose
                        // device has a CRC or timeout error never show stale readings. Idx is the
                        // absolute device number: page times 8 plus row.
                        if (devices[(int)Device].monitor.Status(Idx) == DeviceStatDef.Crc_Error)
                        {
                            DisplayChannelError(BlkIdx, ChIdx, "~~");
                        }
                        else if (devices[(int)Device].monitor.Status(Idx) == DeviceStatDef.Timeout_Error)
                        {
                            DisplayChannelError(BlkIdx, ChIdx, "##");
                        }
                        else if (Core.Zone.ZonePf[Idx].SrcType != Core.Zone.ZnSensorTypeDef.CA200)
                        {
                            DisplayChannelError(BlkIdx, ChIdx, "nD");   // not defined
                        }
                        else if (Core.Zone.ZonePf[Idx].SrcType == Core.Zone.ZnSensorTypeDef.CA200 && (int)Core.Zone.ZonePf[Idx].cc764_SensorType != 0)
                        {
                            DisplayChannelError(BlkIdx, ChIdx, "nZ");  // sensor not defined NOT A ZONE DEF
                        }
                        else if (Core.Zone.T.Ch.IsInvalidHi[Idx, ChIdx])
                        {
                            DisplayChannelError(BlkIdx, ChIdx, ">|");  // over range
                        }
                        else if (Core.Zone.T.Ch.IsInvalidLo[Idx, ChIdx])
                        {
                            DisplayChannelError(BlkIdx, ChIdx, "|<");  // under range
                        }
                        else // valid
                        {
                            // Tr shows the raw reading and Cal shows the tweak offset. Both are
                            // stored in tenths of a degree.
                            Tr[BlkIdx, ChIdx].Text = Utils.FormatStr.ConvertToStr(Core.Zone.T.Ch.ChT10Deg[Idx, ChIdx]);
                            CalOffset[BlkIdx, ChIdx].Text = Utils.FormatStr.ConvertToStr(Core.Zone.T.Ch.ChT10DegTw[Idx, ChIdx]);
                            // Adds the offset and rounds to whole degrees. For example, 253 + 4 =
                            // 257, plus 5 is 262, divided by 10 is 26. Integer division truncates
                            // toward zero, so a negative sum of -257 gives -25.
                            T[BlkIdx, ChIdx].Text = ((Core.Zone.T.Ch.ChT10Deg[Idx, ChIdx] + Core.Zone.T.Ch.ChT10DegTw[Idx, ChIdx] + 5) / 10).ToString();
                        }
                    }
                }
                else if (Device == RegDeviceDef.ExSensorDef)
                {
                    for (int ChIdx = 0; ChIdx < MaxCh; ChIdx++)
                    {
                        // get device index Idx in list from the current block being displayed
                        int Idx = (BlockIdx * BlockLen) + BlkIdx;
                        if (devices[(int)Device].monitor.Status(Idx) == DeviceStatDef.Crc_Error)
                        {
                            DisplayChannelError(BlkIdx, ChIdx, "~~");
                        }
                        else if (devices[(int)Device].monitor.Status(Idx) == DeviceStatDef.Timeout_Error)
                        {
                            DisplayChannelError(BlkIdx, ChIdx, "##");
                        }
                        else if (Core.Zone.ZonePf[Idx].cc764_SensorType != Core.Zone.cc764_SensorTypeDef.CA200)
                        {
                            DisplayChannelError(BlkIdx, ChIdx, "nA");  // not an ex sensor
                        }
                        else if (ExSensor.T.Ch.IsInvalidHi[Idx, ChIdx])
                        {
                            DisplayChannelError(BlkIdx, ChIdx, ">|");  // over range
                        }
                        else if (ExSensor.T.Ch.IsInvalidLo[Idx, ChIdx])
                        {
                            DisplayChannelError(BlkIdx, ChIdx, "|<");  // under range
                        }
                        else // valid
                        {
                            Tr[BlkIdx, ChIdx].Text = Utils.FormatStr.ConvertToStr(ExSensor.T.Ch.ChT10Deg[Idx, ChIdx]);
                            CalOffset[BlkIdx, ChIdx].Text = Utils.FormatStr.ConvertToStr(ExSensor.T.Ch.ChT10DegTw[Idx, ChIdx]);
                            T[BlkIdx, ChIdx].Text = ((ExSensor.T.Ch.ChT10Deg[Idx, ChIdx] + ExSensor.T.Ch.ChT10DegTw[Idx, ChIdx] + 5) / 10).ToString();
                        }
                    }
                }
                else // type == iodef
                {
                    // these probe temperature inputs only have 1 channel maximum
                    // note that IO are all probe temperature inputs on cc-564's or cc-524de's
                    for (int ChIdx = 0; ChIdx < Core.IO.MaxProbeInput; ChIdx++)
                    {
                        // For IO, rows are the probe inputs of the single module BlockIdx, and
                        // only column 0 is used. CalTweak_Click indexes AnaIn the same way.
                        int Idx = BlockIdx;
                        if (devices[(int)Device].monitor.Status(Idx) == DeviceStatDef.Crc_Error)
                        {
                            // Arguments are row ChIdx and channel 0, since each probe input
                            // occupies its own row.
                            DisplayChannelError(ChIdx, 0, "~~");
                        }
                        else if (AnaIn.T.Ch.IsInvalidHi[Idx, ChIdx])
                        {
                            DisplayChannelError(ChIdx, 0, ">|");  // over range
                        }
                        else if (AnaIn.T.Ch.IsInvalidLo[Idx, ChIdx])
                        {
                            DisplayChannelError(ChIdx, 0, "|<");  // under range
                        }
                        else // valid
                        {
                            // Same layout and rounding as the zone case, with AnaIn indexed
                            // [module, probe input].
                            Tr[ChIdx, 0].Text = Utils.FormatStr.ConvertToStr(AnaIn.T.Ch.ChT10Deg[Idx, ChIdx]) ?? "";
                            CalOffset[ChIdx, 0].Text = Utils.FormatStr.ConvertToStr(AnaIn.T.Ch.ChT10DegTw[Idx, ChIdx]);
                            T[ChIdx, 0].Text = ((AnaIn.T.Ch.ChT10Deg[Idx, ChIdx] + AnaIn.T.Ch.ChT10DegTw[Idx, ChIdx] + 5) / 10).ToString();
                        }
                    }
                }
            }
        }, Avalonia.Threading.DispatcherPriority.Normal);
    }

    private void CalTweak_Click(object sender, RoutedEventArgs e)
    {
        // The step comes from the clicked button's Tag, counted in tenths of a degree, so 5 means
        // 0.5 degree and 1 means 0.1 degree.
        int s = (int)((Button)sender).Tag!;

        // apply the following calibration offset types
        //   0.5 degree C = 5 * 100mC
        //   0.1 degree C = 1 * 100mC
        // offset was selected earlier by clicking on the calibrateselector blocks
        // CalibrateSelectionCh =  channel of device the 0.1 or 0.5 button is broadcast to
        // CalibrateSelectionOfst = Block offset in Device Index from BlockIdx
        int Idx = (BlockIdx * BlockLen) + CalibrateSelectionIdx;
        // Idx combines the page and the selected row into an absolute device number, the same way
        // App_Heartbeat computes it, so the offset changes on the row the user sees checked.
        if (Device == RegDeviceDef.ZoneZrDef)  // Zone board type
        {
            // short plus int yields int, so the result is cast back to the short element type. The
            // write-request flag is raised after every change.
            Core.Zone.T.Ch.ChT10DegTw[Idx, CalibrateSelectionChIdx] = (short)(Core.Zone.T.Ch.ChT10DegTw[Idx, CalibrateSelectionChIdx] + s);
            Core.Zone.module.IsfileWriteReq = true;
        }
        else if (Device == RegDeviceDef.ExSensorDef)
        {
            ExSensor.T.Ch.ChT10DegTw[Idx, CalibrateSelectionChIdx] = (short)(ExSensor.T.Ch.ChT10DegTw[Idx, CalibrateSelectionChIdx] + s);
            ExSensor.module.IsfileWriteReq = true;
        }
        else
        {
            // IO offsets are indexed by [module, probe input], so the selected row is used
            // directly as the input number and Idx is not used.
            AnaIn.T.Ch.ChT10DegTw[BlockIdx, CalibrateSelectionIdx] = (short)(AnaIn.T.Ch.ChT10DegTw[BlockIdx, CalibrateSelectionIdx] + s);
            AnaIn.module.IsfileWriteReq = true;
        }
    }
    private void Calibration_Tapped(object sender, RoutedEventArgs e)
    {
        // the previous calibrateSelection block index and channel selection is encoded in the
        // button Tag property and extracted from validEventArgs here
        int Tg_ChOfst = (int)((RadioButton)sender).Tag!;
        // The Tag was built as row << 8 | channel. For example, row 3 and channel 1 give 769, and
        // 769 >> 8 = 3 and 769 & 255 = 1. This relies on the channel being below 256.
        CalibrateSelectionIdx = Tg_ChOfst >> 8;         // extracts block index
        CalibrateSelectionChIdx = Tg_ChOfst & 255;      // extracts channel index
    }

    private void DeviceSelection_Click(object sender, RoutedEventArgs e)
    {
        // device index values may change 
        Device = (RegDeviceDef)((Button)sender).Tag!;
        // A new device starts on page 0 with row 0, channel 0 selected, so the previous selection
        // can't point at a row of the wrong device.
        BlockIdx = 0;
        CalibrateSelection[0, 0].IsChecked = true;
        CalibrateSelectionIdx = CalibrateSelectionChIdx = 0;
    }
    private void DisplayChannelError(int Idx, int ChIdx, string err)
    {
        // Puts the same short code in all three value cells of the row and channel. The Id cell
        // keeps its label.
        T[Idx, ChIdx].Text = err;
        Tr[Idx, ChIdx].Text = err;
        CalOffset[Idx, ChIdx].Text = err;
    }

    // called from generic User Control
    private void BlockIdxIdxChanged(int Idx, int BlockItems)
    {
        // Changing page also resets the selection to row 0, channel 0, so a tweak never lands on a
        // row the user has not just chosen on this page.
        BlockIdx = Idx;
        CalibrateSelection[0, 0].IsChecked = true;
        CalibrateSelectionIdx = CalibrateSelectionChIdx = 0;
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        // exit and unwire events
        TenthUP.Click -= CalTweak_Click;
        TenthDown.Click -= CalTweak_Click;
        HalfUP.Click -= CalTweak_Click;
        HalfDown.Click -= CalTweak_Click;
        // Removing the heartbeat handler stops the publisher from calling App_Heartbeat and from
        // holding a reference to this control once it leaves the grid. Tag must hold the parent
        // Grid for the removal that follows.
        Modules.EvHeartbeat -= App_Heartbeat;
        ((Grid)Tag!).Children.Remove(this);
    }
}
