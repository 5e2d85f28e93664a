/*
 * Shows a paged table of zone status: each page has a header row plus eight rows, and each row
 * lists a zone's number, name, mode, temperature, setpoint, RH, dew point, schedule, heat/cool
 * state and comms status. RowsBuild creates all the controls once in BaseGrid, and when there are
 * more than eight zones it adds one button per page. PageRefresh then fills the eight rows for the
 * current BlockIdx, reading Core.Zone.ZonePf, and it runs at construction, on every Core.Modules
 * heartbeat and when a page button is clicked. Clicking a zone name stores that zone in
 * Core.Zone.ZnIdx and opens the setpoint screen.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using static Core.Zone;
using Avalonia.Media;
using static Utils.UI;

namespace dradetro.UI_UserControls.Home
{
    public partial class System : UserControl
    {
        /// <summary>
        /// One control per visible row in each of these arrays, indexed by row within the current
        /// page (0 to BlockLen-1), not by zone; the zone is BlockIdx * BlockLen + row.
        /// </summary>
        TextBlock[] Id;
        /// <summary>
        /// Zone-name buttons; each carries its row index in Tag, which Zone_Click turns back into a
        /// zone index.
        /// </summary>
        Button[] Label;
        TextBlock[] Mode;
        TextBlock[] T;
        TextBlock[] SP;
        TextBlock[] RH;
        TextBlock[] DP;
        TextBlock[] StHtSched;
        TextBlock[] StHtCl;
        TextBlock[] Status;
        /// <summary>
        /// Column header text blocks, placed two grid rows above the first zone row.
        /// </summary>
        TextBlock Label_Id;
        TextBlock Label_Label;
        TextBlock Label_Mode;
        TextBlock Label_T;
        TextBlock Label_Sp;
        TextBlock Label_RH;
        TextBlock Label_DP;
        TextBlock Label_ScheduleState;
        TextBlock Label_StHtCl;
        TextBlock Label_Status;

        /// <summary>
        /// Rows per page: it sizes every row array and sets the zone-to-row mapping and the page
        /// count, so changing it moves every index.
        /// </summary>
        int BlockLen = 8;   //Max Blocks for Refresh
        int BlockItemsVisible = 8;
        /// <summary>
        /// Zero-based page number; page 1 shows zones 9 to 16 with BlockLen 8.
        /// </summary>
        int BlockIdx = 0;   //Current Block
        /// <summary>
        /// Zone row i sits at grid row RowStart + 2*i, so rows 8, 10, …, 22; the header is at row
        /// 6.
        /// </summary>
        int RowStart = 8;   // System.axaml grid.row=8
        /// <summary>
        /// PageRefresh does nothing until RowsBuild has created the row controls and set this.
        /// </summary>
        bool initialized = false;

        //*****************************************************
        //* Constructor()
        //*****************************************************
        public System()
        {
            InitializeComponent();
            // The row controls must exist before PageRefresh, which writes into every array slot.
            RowsBuild();
            PageRefresh();
            // Repaints on each heartbeat; Exit_Click removes this handler again.
            Core.Modules.EvHeartbeat += App_Heartbeat;
        }

        //*****************************************************
        //* RowsBuild(): the header, one row per zone of a block (Label opens the zone, Tag = row), a button per block of zones
        //*****************************************************
        private void RowsBuild()
        {
            // Short local names for the grid and text styles that every Utils.UI call below uses.
            Utils.UI.GridType g = Utils.UI.GridType.IUser;
            Utils.UI.TxtType p = Utils.UI.TxtType.paragraph;
            Utils.UI.TxtType h = Utils.UI.TxtType.header;
            int RowHdr = RowStart - 2;
            // Arguments are grid row, first column, parent grid, styles, text, row span, column
            // span and width, matching the per-row controls below so that headers line up with the
            // data.
            Label_Id = Utils.UI.TextBlock(RowHdr, 1, BaseGrid, g, h, "ZN", 1, 2, 30);
            Label_Label = Utils.UI.TextBlock(RowHdr, 3, BaseGrid, g, h, "Name", 1, 6, 120);
            Label_Mode = Utils.UI.TextBlock(RowHdr, 9, BaseGrid, g, h, "Mode", 1, 6, 120);
            Label_T = Utils.UI.TextBlock(RowHdr, 15, BaseGrid, g, h, "T", 1, 3, 60);
            Label_Sp = Utils.UI.TextBlock(RowHdr, 18, BaseGrid, g, h, "SP", 1, 3, 60);
            Label_RH = Utils.UI.TextBlock(RowHdr, 21, BaseGrid, g, h, "RH", 1, 3, 60);
            Label_DP = Utils.UI.TextBlock(RowHdr, 24, BaseGrid, g, h, "DP", 1, 3, 60);
            Label_ScheduleState = Utils.UI.TextBlock(RowHdr, 27, BaseGrid, g, h, "Sched", 1, 3, 60);
            Label_StHtCl = Utils.UI.TextBlock(RowHdr, 30, BaseGrid, g, h, "State", 1, 4, 80);
            Label_Status = Utils.UI.TextBlock(RowHdr, 34, BaseGrid, g, h, "Comms", 1, 6, 120);

            Id = new TextBlock[BlockLen];
            Label = new Button[BlockLen];
            Mode = new TextBlock[BlockLen];
            T = new TextBlock[BlockLen];
            SP = new TextBlock[BlockLen];
            RH = new TextBlock[BlockLen];
            DP = new TextBlock[BlockLen];
            StHtSched = new TextBlock[BlockLen];
            StHtCl = new TextBlock[BlockLen];
            Status = new TextBlock[BlockLen];
            for (int i = 0; i < BlockLen; i++)
            {
                // Every other grid row is used, so with i = 3 the controls go on row 14.
                int row = RowStart + (i * 2);
                Id[i] = Utils.UI.TextBlock(row, 1, BaseGrid, g, p, "", 1, 2, 30);
                // The last argument i becomes the button's Tag; Zone_Click reads it back as an
                // int.
                Label[i] = Utils.UI.Button(row, 3, BaseGrid, g, Utils.UI.CtrlWidth.small, "", i);
                Label[i].Width = 120;
                Label[i].HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                Grid.SetColumnSpan(Label[i], 6);
                Label[i].Click += Zone_Click;
                Mode[i] = Utils.UI.TextBlock(row, 9, BaseGrid, g, p, "", 1, 6, 120);
                T[i] = Utils.UI.TextBlock(row, 15, BaseGrid, g, p, "", 1, 3, 60);
                SP[i] = Utils.UI.TextBlock(row, 18, BaseGrid, g, p, "", 1, 3, 60);
                RH[i] = Utils.UI.TextBlock(row, 21, BaseGrid, g, p, "", 1, 3, 60);
                DP[i] = Utils.UI.TextBlock(row, 24, BaseGrid, g, p, "", 1, 3, 60);
                StHtSched[i] = Utils.UI.TextBlock(row, 27, BaseGrid, g, p, "", 1, 3, 60);
                StHtCl[i] = Utils.UI.TextBlock(row, 30, BaseGrid, g, p, "", 1, 4, 80);
                Status[i] = Utils.UI.TextBlock(row, 34, BaseGrid, g, p, "", 1, 6, 120);
            }

            // Ceiling division to get the page count: max_zones 20 gives (20 + 7) / 8 = 3 pages.
            int Blocks = (Core.Env.Dat.max_zones + BlockLen - 1) / BlockLen;
            // With eight or fewer zones Blocks is 1 and no page buttons are made, so BlockIdx
            // stays 0.
            for (int b = 0; Blocks > 1 && b < Blocks; b++)
            {
                // Last zone number on page b, clipped to the zone count: with 20 zones, page 2
                // ends at 20, not 24.
                int ZnEnd = global::System.Math.Min((b + 1) * BlockLen, Core.Env.Dat.max_zones);
                // Page buttons go one grid row below the last zone row (8 + 16 + 1 = 25), five
                // columns apart, with Tag = page number; 20 zones give labels "Zones 1-8", "Zones
                // 9-16", "Zones 17-20".
                Button Blk = Utils.UI.Button(RowStart + (BlockLen * 2) + 1, 1 + (b * 5), BaseGrid, g, Utils.UI.CtrlWidth.small, "Zones " + ((b * BlockLen) + 1).ToString() + "-" + ZnEnd.ToString(), b);
                Grid.SetColumnSpan(Blk, 4);
                Blk.Click += Blk_Click;
            }
            initialized = true;
        }

        //*****************************************************
        //* ZnBlk_BlockIdxIdxChanged()
        //*****************************************************
        private void ZnBlk_BlockIdxIdxChanged(int _Idx, int _BlockItems)
        {
            // Reset BlockIndex;
            BlockIdx = _Idx;
            // Stores the row count it is given, and then repaints the page selected by _Idx.
            BlockItemsVisible = _BlockItems;
            PageRefresh();
        }

        //*****************************************************
        //* Zone_Click()
        //*****************************************************
        private void Zone_Click(object sender, RoutedEventArgs e)
        {
            Button control = (Button)sender;
            // Turns the button's row back into a zone index: page 1, row 3 gives 8 + 3 = 11, shown
            // on screen as zone 12.
            Core.Zone.ZnIdx = (BlockIdx * BlockLen) + (int)control.Tag;
            // The zone is stored in the shared Core.Zone.ZnIdx before the setpoint screen is
            // built.
            MainWindow.BaseGrid.ScreenBuild(new Zone.ZnSetpoint(),0,0);
        }

        //*****************************************************
        // App_Heartbeat()
        //*****************************************************
        private void App_Heartbeat()
        {
            // Runs from the Core.Modules heartbeat event, so the table follows live zone data
            // without user action.
            PageRefresh();
        }

        //*****************************************************
        //* Exit_Click()
        //*****************************************************
        private void Exit_Click(object? sender, RoutedEventArgs e)
        {
            // Unsubscribes first so no heartbeat repaints this control after it has been removed.
            Core.Modules.EvHeartbeat -= App_Heartbeat;
            // Clears the shared Core.Modules.IsDisableWrite flag when leaving this screen.
            Core.Modules.IsDisableWrite = false;
            ((Grid)this.Tag).Children.Remove(this);
        }
        
        //*****************************************************
        //* Help_Click()
        //*****************************************************
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help screen through the main window's grid.
            MainWindow.BaseGrid.ScreenBuild(new User.Setup.SystemHelp(), 0, 0);
        }

        //*****************************************************
        //* Blk_Click()
        //*****************************************************
        private void Blk_Click(object? sender, RoutedEventArgs e)
        {
            Button control = (Button)sender;
            // The Tag holds the page number set in RowsBuild; it is parsed back to an int and that
            // page is redrawn.
            BlockIdx = int.Parse(control.Tag.ToString());
            PageRefresh();
        }

        //*****************************************************
        //* PageRefresh()
        //*****************************************************
        private void PageRefresh()
        {
            // Skipped until RowsBuild has finished; the flag is cleared while the update is queued
            // and set again at the end.
            if (initialized)
            {
                initialized = false;
                // All control changes are queued on the Avalonia UI thread, so PageRefresh can be
                // called from the heartbeat handler whichever thread raises it.
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    for (int i = 0; i < BlockLen; i++)
                    {
                        // Zone index for this row on the current page, e.g. page 2, row 5 gives
                        // 21.
                        int ZnIdx = (BlockIdx * BlockLen) + i;

                        // Shown one-based; the Id is set even for rows hidden below.
                        Id[i].Text = (ZnIdx + 1).ToString();
                        Label[i].Content = ZonePf[ZnIdx].label;
                        // A row takes the reduced display when its zone is past max_zones, or is
                        // hardware disabled, uninitialized or undefined; only the remaining zones
                        // show readings.
                        if (!(ZnIdx < Core.Env.Dat.max_zones && ZonePf[ZnIdx].deviceStatus != DeviceStatus.HARDWARE_DISABLED && ZonePf[ZnIdx].deviceStatus != DeviceStatus.Uninitialized) || ZonePf[ZnIdx].deviceStatus == DeviceStatus.Undefined)
                        {
                            // Rows past the zone count (e.g. rows 4 to 7 on the third page of 20
                            // zones) are hidden completely.
                            if (ZnIdx >= Core.Env.Dat.max_zones)
                            {
                                Id[i].IsVisible = false;
                                Label[i].IsVisible = false;
                                Status[i].IsVisible = false;

                            }
                            else if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.Uninitialized)
                            {
                                // A zone that exists but cannot report keeps its number, name and
                                // a status word, so it can still be seen and opened.
                                Id[i].IsVisible = true;
                                Label[i].IsVisible = true;
                                Status[i].IsVisible = true;
                                Status[i].Text = "Uninitialized";

                            }
                            else if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.HARDWARE_DISABLED)
                            {
                                Id[i].IsVisible = true;
                                Label[i].IsVisible = true;
                                Status[i].IsVisible = true;
                                Status[i].Text = "Deactivated";

                            }
                            else if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.Undefined)
                            {
                                Id[i].IsVisible = true;
                                Label[i].IsVisible = true;
                                Status[i].IsVisible = true;
                                Status[i].Text = "Undefined";
            
                            }
                            else
                            {
                                Id[i].IsVisible = false;
                                Label[i].IsVisible = false;
                                Status[i].IsVisible = false;
                            }
                            // No readings in the reduced display, so every data column is hidden
                            // whatever the branch above chose.
                            Mode[i].IsVisible = false;
                            T[i].IsVisible = false;
                            SP[i].IsVisible = false;
                            RH[i].IsVisible = false;
                            DP[i].IsVisible = false;
                            StHtSched[i].IsVisible = false;
                            StHtCl[i].IsVisible = false;
                        }
                        else
                        {
                            Id[i].IsVisible = true;
                            Label[i].IsVisible = true;
                            Mode[i].IsVisible = true;
                            StHtSched[i].IsVisible = true;
                            Status[i].IsVisible = true;

                            bool DidUse = false;
                            // ZnModeStrGet returns the mode text and sets DidUse, which turns the
                            // mode red.
                            Mode[i].Text = Core.Zone.ZnModeStrGet(ZnIdx, out DidUse);

                            if (DidUse)
                                Mode[i].Foreground = new SolidColorBrush(Colors.Red, 1.0);
                            else
                                Mode[i].Foreground = new SolidColorBrush(Colors.White, 1.0);

                            // The schedule column reads ON in red when zSch is set and OFF in
                            // white otherwise.
                            if (ZonePf[ZnIdx].zSch == true)
                            {
                                StHtSched[i].Text = "ON";
                                StHtSched[i].Foreground = new SolidColorBrush(Colors.Red, 1.0);
                            }
                            else
                            {
                                StHtSched[i].Text = "OFF";
                                StHtSched[i].Foreground = new SolidColorBrush(Colors.White, 1.0);
                            }

                            // Heating takes priority over cooling when both flags are set; with
                            // neither set the text is cleared so a previous Heating or Cooling
                            // does not stay on screen.
                            if (ZonePf[ZnIdx].zHt == true)
                            {
                                StHtCl[i].Text = "Heating";
                                StHtCl[i].Foreground = new SolidColorBrush(Colors.Red, 1.0);
                            }
                            else if (ZonePf[ZnIdx].zCl == true)
                            {
                                StHtCl[i].Text = "Cooling";
                                StHtCl[i].Foreground = new SolidColorBrush(Colors.Navy, 1.0);
                            }
                            else // Added November 03 2023 - For cases when IsValid=false and Status=Comms Error, StHtCl is still visible, and retains display state "Heating" or "Cooling".
                            {
                                StHtCl[i].Text = "";
                                StHtCl[i].Foreground = new SolidColorBrush(Colors.White, 1.0);
                            }
                            // Dial-stat and schedule-only zones show just their type; temperature,
                            // setpoint and heat/cool state are hidden.
                            if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.DialStat || ZonePf[ZnIdx].deviceStatus == DeviceStatus.SCHED)
                            {
                                if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.DialStat)
                                {
                                    Status[i].Text = "Dial Stat";
                                }
                                else
                                {
                                    Status[i].Text = "SCHED Zone";
                                }
                                T[i].IsVisible = false;
                                StHtCl[i].IsVisible = false;
                                SP[i].IsVisible = false;
                            }
                            else
                            {
                                // With no communication, all readings are hidden and only "Comms
                                // Error" is shown.
                                if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.ERROR_NoComms)
                                {
                                    T[i].IsVisible = false; 
                                    SP[i].IsVisible = false;
                                    RH[i].IsVisible = false;
                                    DP[i].IsVisible = false;
                                    StHtCl[i].IsVisible = false;
                                    Status[i].Text = "Comms Error";
                                }
                                else
                                {
                                    T[i].IsVisible = true;
                                    SP[i].IsVisible = true;
                                    StHtCl[i].IsVisible = true;
                                    // A check mark is shown for every other status; its colour
                                    // below is white only when the status is Running.
                                    Status[i].Text = "√";

                                    // The reference temperature comes already formatted from
                                    // Core.Zone; the setpoint is the raw sp value with °C added.
                                    TFmt a = Core.Zone.GetRefTFormatted(ZnIdx, true);
                                    T[i].Text = a.TStr;
                                    SP[i].Text = ZonePf[ZnIdx].sp.ToString() + "°C";

                                    // RH and dew point columns only appear when the RhDewPt
                                    // product is enabled.
                                    if (!Core.RhDewPt.module.IsProductEnabled)
                                    {
                                        RH[i].IsVisible = false;
                                        DP[i].IsVisible = false;
                                    }
                                    else
                                    {
                                        RH[i].IsVisible = true;
                                        DP[i].IsVisible = true;
                                        // A value is shown only when both its valid and its enable
                                        // flags are true; otherwise the cell is emptied rather
                                        // than left with an old reading.
                                        if (Core.RhDewPt.Dat.rh![ZnIdx].IsRhValid && Core.RhDewPt.Dat.rh[ZnIdx].IsRHEnable)
                                        {
                                            RH[i].Text = Core.RhDewPt.Dat.rh[ZnIdx].T.ToString() + "°C";
                                        }
                                        else
                                        {
                                            RH[i].Text = "";
                                        }

                                        if (Core.RhDewPt.Dat.rh[ZnIdx].IsDewPtValid && Core.RhDewPt.Dat.rh[ZnIdx].IsDewPtEnable)
                                        {
                                            DP[i].Text = Core.RhDewPt.Dat.rh[ZnIdx].DewPt.ToString() + "°C";
                                        }
                                        else
                                        {
                                            DP[i].Text = "";
                                        }
                                    }
                                }
                            }

                            // Status text is white only for Running; every other status, including
                            // Comms Error, Dial Stat and the check mark on a non-Running zone, is
                            // red.
                            if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.Running)
                            {
                                Status[i].Foreground = new SolidColorBrush(Colors.White, 1.0);
                            }
                            else
                            {
                                Status[i].Foreground = new SolidColorBrush(Colors.Red, 1.0);
                            }
                        }
                    }
                }, DispatcherPriority.Normal);
            }
            // Set again right after queuing, so later heartbeats and page clicks can trigger
            // PageRefresh again.
            initialized = true; 
        }

        //*****************************************************
        //* SetMode()
        //*****************************************************
        private void SetMode()
        {
        }
    }
}
