/*
 * Builds a static grid of per-zone rows in two column blocks, then keeps each configured zone's
 * comms mark current. The constructor lays out the headers and one row of five TextBlocks per
 * zone. It fills each row's label, type and sensor from the zone profiles, calls Refresh once, and
 * subscribes to the heartbeat. Each heartbeat queues Refresh on the UI thread, which shows only
 * zones below the configured count and rewrites their status text. Exit_Click must drop the
 * heartbeat subscription before the control leaves its parent Grid, which is held in Tag.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Core;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Diagnostics
{
    public partial class CommsZones : UserControl
    {
        /// <summary>
        /// One header cell per column block, indexed 0 to MaxCol - 1.
        /// </summary>
        TextBlock[] HdrId;
        TextBlock[] HdrZnLabel;
        TextBlock[] HdrZnType;
        TextBlock[] HdrZnSrcType;
        TextBlock[] HdrZnStatus;

        /// <summary>
        /// One cell per zone, indexed by zero-based zone number across both blocks.
        /// </summary>
        TextBlock[] Id;
        TextBlock[] ZnLabel;
        TextBlock[] ZnType;
        TextBlock[] ZnSrcType;
        TextBlock[] ZnStatus;
#pragma warning disable CS8618
#pragma warning disable CS0108
        /// <summary>
        /// Refresh addresses header block 1 directly, so this must stay at least 2.
        /// </summary>
        int MaxCol = 2;
        public CommsZones()
        {
            InitializeComponent();

            // MaxCol columns of zones under their headers; the heartbeat refreshes each zone's sensor comms
            string[] hdr = new string[] { "IBase", "ISetup", "IHdr" };
            string[] theme = new string[] { "IBase", "ISetup", "IStd" };
            // Zones fill one block top to bottom before moving to the next. For example, if
            // MaxZones were 16, rows is 8 and zone index 10 lands in block 1, grid column 25, grid
            // row 11.
            int rows = Core.Zone.MaxZones / MaxCol;
            HdrId = new TextBlock[MaxCol];
            HdrZnLabel = new TextBlock[MaxCol];
            HdrZnType = new TextBlock[MaxCol];
            HdrZnSrcType = new TextBlock[MaxCol];
            HdrZnStatus = new TextBlock[MaxCol];
            for (int c = 0; c < MaxCol; c++)
            {
                // Each block is 24 grid columns wide: Zn, Label, Type, Sensor and Comms span 2, 7,
                // 5, 5 and 5 columns at offsets 0, 2, 9, 14 and 19.
                int col = 1 + c * 24;
                HdrId[c] = Utils.UI.TextBlock(7, col, BaseGrid, hdr, "Zn", 1, 2, 40);
                HdrZnLabel[c] = Utils.UI.TextBlock(7, col + 2, BaseGrid, hdr, "Label", 1, 7, 140);
                HdrZnType[c] = Utils.UI.TextBlock(7, col + 9, BaseGrid, hdr, "Type", 1, 5, 100);
                HdrZnSrcType[c] = Utils.UI.TextBlock(7, col + 14, BaseGrid, hdr, "Sensor", 1, 5, 100);
                HdrZnStatus[c] = Utils.UI.TextBlock(7, col + 19, BaseGrid, hdr, "Comms", 1, 5, 100);
            }
            Id = new TextBlock[Core.Zone.MaxZones];
            ZnLabel = new TextBlock[Core.Zone.MaxZones];
            ZnType = new TextBlock[Core.Zone.MaxZones];
            ZnSrcType = new TextBlock[Core.Zone.MaxZones];
            ZnStatus = new TextBlock[Core.Zone.MaxZones];
            for (int i = 0; i < Core.Zone.MaxZones; i++)
            {
                int col = 1 + (i / rows) * 24;
                int row = 9 + i % rows;
                Id[i] = Utils.UI.TextBlock(row, col, BaseGrid, theme, (i + 1).ToString(), 1, 2, 40);
                ZnLabel[i] = Utils.UI.TextBlock(row, col + 2, BaseGrid, theme, Core.Zone.ZonePf[i].label, 1, 7, 140);
                ZnType[i] = Utils.UI.TextBlock(row, col + 9, BaseGrid, theme, Core.Zone.ZonePf[i].Type.ToString(), 1, 5, 100);
                ZnSrcType[i] = Utils.UI.TextBlock(row, col + 14, BaseGrid, theme, Core.Zone.ZonePf[i].SrcType.ToString(), 1, 5, 100);
                // Status starts blank and is filled by the Refresh call at the end of the
                // constructor.
                ZnStatus[i] = Utils.UI.TextBlock(row, col + 19, BaseGrid, theme, "", 1, 5, 100);
            }
            // Runs before the subscription so the status column and hidden rows are already
            // correct before the first heartbeat.
            Refresh();
            Core.Modules.EvHeartbeat += App_HeartbeatAsync;
        }

        /// <summary>
        /// Refresh touches TextBlocks, so it is queued on Avalonia's UI thread whatever thread
        /// raised the heartbeat. Being async void, nothing awaits this handler.
        /// </summary>
        private async void App_HeartbeatAsync()
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                Refresh();
            }, DispatcherPriority.Normal);
        }

        private void Refresh()
        {
            // Any exception ends the pass quietly, leaving later rows with their previous
            // visibility and text until the next heartbeat.
            try
            {
                bool state = true;

                // Hides the second header block when fewer zones are configured than half of
                // MaxZones. For example, with MaxZones 16, a max_zones of 7 hides it and 8 keeps
                // it shown.
                if (Env.Dat.max_zones < Core.Zone.MaxZones / 2)
                {
                    state = false;
                }

                HdrId[1].IsVisible = state;
                HdrZnLabel[1].IsVisible = state;
                HdrZnType[1].IsVisible = state;
                HdrZnSrcType[1].IsVisible = state;
                HdrZnStatus[1].IsVisible = state;

                for (int i = 0; i < Core.Zone.MaxZones; i++)
                {
                    // Stays false for any source type not checked below, so such zones show the x
                    // mark.
                    bool watt = false;
                    if (i >= Env.Dat.max_zones)
                    {
                        Id[i].IsVisible = false;
                        ZnLabel[i].IsVisible = false;
                        ZnType[i].IsVisible = false;
                        ZnSrcType[i].IsVisible = false;
                        ZnStatus[i].IsVisible = false;
                    }
                    else
                    {
                        Id[i].IsVisible = true;
                        ZnLabel[i].IsVisible = true;
                        ZnType[i].IsVisible = true;
                        ZnSrcType[i].IsVisible = true;
                        ZnStatus[i].IsVisible = true;
                        string Sadr = "";
                        // Comms for this source type come from device slot 2's monitor, keyed by
                        // zone index, with no address suffix.
                        if (Core.Zone.ZonePf[i].SrcType == Core.Zone.ZnSensorTypeDef.AntaraModbusTcp)
                        {
                            watt = ModbusMaster.devices[2].monitor.IsComms(i);
                        }
                        if (Core.Zone.ZonePf[i].SrcType == Core.Zone.ZnSensorTypeDef.LocalModbus)
                        {
                            // Local sensors are keyed by the zone's IO reference. The suffix shows
                            // reference and port one-based, so references 0 and 3 give [1/4].
                            watt = ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.LocalSensor].monitor.IsComms((int)(Core.Zone.ZonePf[i].SrcZnIORef));
                            Sadr = $"[{(Core.Zone.ZonePf[i].SrcZnIORef + 1).ToString()}/{(Core.Zone.ZonePf[i].SrcZnIOPortRef + 1).ToString()}]";
                        }
                        if ((watt))
                        {
                            ZnStatus[i].Text = "√" + Sadr;
                        }
                        else
                        {
                            ZnStatus[i].Text = "x" + Sadr;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Unsubscribes before removal so the heartbeat stops calling Refresh on a detached
        /// control. Tag must hold the parent Grid, or the cast throws.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Core.Modules.EvHeartbeat -= App_HeartbeatAsync;

            AvaloniaList<Control> ContentCollection = ((Grid)(this.Tag)).Children;
            ContentCollection.Remove(this);
        }
    }
}
