/*
 * Edits the relay timer settings in Core.Relay.cfg.Tmr for one IO module at a time, showing eight
 * relay rows per page. Two Block selectors set the module (IOIdx) and which eight of the sixteen
 * relays are shown (BlockIdx). Either change calls PageRefresh, which loads the stored values into
 * the row controls. Each row control carries its row number in Tag, so the shared handlers turn it
 * into the relay index btnidx + BlockIdx * 8, write the new value straight into the configuration
 * and set ParmChanged when it differs. Exit_Click turns that flag into a write request, notifies
 * listeners and removes the control from its parent grid.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;


namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.RelayTimerCycling
{
    public partial class Config : UserControl
    {
        /// <summary>
        /// IOIdx is the first index into Core.Relay.cfg.Tmr. BlockIdx comes from the relay page
        /// selector (0 or 1) and shifts every row by eight relays.
        /// </summary>
        private int IOIdx, BlockIdx;
        /// <summary>
        /// ParmChanged records that some handler changed a stored value and is read on exit. init
        /// stays false while PageRefresh fills the controls, so the handlers ignore the change
        /// events that those assignments raise.
        /// </summary>
        private bool ParmChanged, init;
        /// <summary>
        /// Each control array has one entry per visible row, indexed by the row number 0-7, which
        /// is also stored in the control's Tag.
        /// </summary>
        private TextBlock[] Id;
        private ComboBox[] TOn;
        private ComboBox[] TOff;
        private CheckBox[] Cycling;
        private ComboBox[] CyclingInterval;
        private ComboBox[] CyclingDuration;
        private CheckBox[] FlushEnable;
        private ComboBox[] FlushStartHr;
        private ComboBox[] FlushStartmin;
        private ComboBox[] FlushDuration;
        /// <summary>
        /// Rows per page: two pages of this size cover the sixteen relays named by the page
        /// selector labels and checked by the idx &lt; 16 guards.
        /// </summary>
        private int BlockRlyLen = 8;

        /// <summary>
        /// Raised from Exit_Click, before the control removes itself, when a handler is attached.
        /// </summary>
        public event ScreenClosing EvScreenClosing;

        public Config()
        {
            InitializeComponent();
            // Module selector filled from Core.IO.ListIO(). Its selected index becomes IOIdx.
            Block IOBlk = new Block(Core.IO.ListIO(), true, false, 480);
            Utils.UI.Block(IOBlk, 24, 2, BaseGrid);
            Grid.SetRowSpan(IOBlk, 5);
            IOBlk.BlockIdxIdxChanged += IO_BlockIdxIdxChanged;
            // Page selector: index 0 shows relays 1-8 and index 1 shows relays 9-16.
            Block RlyBlk = new Block(new List<string> { "Rlys #1-8", "Rlys #9-16" }, false, false, 240);
            Utils.UI.Block(RlyBlk, 24, 33, BaseGrid);
            RlyBlk.BlockIdxIdxChanged += RlyBlk_BlockIdxIdxChanged;

            Id = new TextBlock[BlockRlyLen];
            TOn = new ComboBox[BlockRlyLen];
            TOff = new ComboBox[BlockRlyLen];
            Cycling = new CheckBox[BlockRlyLen];
            CyclingInterval = new ComboBox[BlockRlyLen];
            CyclingDuration = new ComboBox[BlockRlyLen];
            FlushEnable = new CheckBox[BlockRlyLen];
            FlushStartHr = new ComboBox[BlockRlyLen];
            FlushStartmin = new ComboBox[BlockRlyLen];
            FlushDuration = new ComboBox[BlockRlyLen];
            // CyclingInterval_SelectionChanged: index * 5
            List<string> interval = new List<string>();
            // Entries step by 5 from 0, so entry n reads n * 5. For example, a MaxCycleInterval of
            // 20 gives 0, 5, 10, 15, 20.
            for (int v = 0; v <= Core.Relay.MaxCycleInterval; v += 5)
            {
                interval.Add(v.ToString());
            }
            // Row i sits on grid row 8 + i * 2, giving rows 8, 10 ... 22. The final argument i is
            // the Tag that the handlers parse back into the row number.
            for (int i = 0; i < BlockRlyLen; i++)
            {
                int row = 8 + i * 2;
                Id[i] = Utils.UI.TextBlock(row, 2, BaseGrid, new[] { "IBase", "ISetup", "IStd" });
                // The handler stores SelectedIndex directly, so index n is saved as n. The cycle
                // duration, flush minute and flush duration combos work the same way.
                TOn[i] = RowComboBox(row, 4, Utils.UI.ListIdx(Core.Relay.MaxTimerOnOff + 1, false), 60, i);
                TOn[i].SelectionChanged += TOn_SelectionChanged;
                TOff[i] = RowComboBox(row, 8, Utils.UI.ListIdx(Core.Relay.MaxTimerOnOff + 1, false), 60, i);
                TOff[i].SelectionChanged += TOff_SelectionChanged;
                Cycling[i] = Utils.UI.CheckBox(row, 13, BaseGrid, Utils.UI.GridType.Setup, "", i);
                Cycling[i].IsCheckedChanged += CyclingFlag_Changed;
                CyclingInterval[i] = RowComboBox(row, 15, interval, 70, i);
                CyclingInterval[i].SelectionChanged += CyclingInterval_SelectionChanged;
                CyclingDuration[i] = RowComboBox(row, 20, Utils.UI.ListIdx(Core.Relay.MaxCycleDuration + 1, false), 60, i);
                CyclingDuration[i].SelectionChanged += CyclingDuration_SelectionChanged;
                FlushEnable[i] = Utils.UI.CheckBox(row, 25, BaseGrid, Utils.UI.GridType.Setup, "", i);
                FlushEnable[i].IsCheckedChanged += FlushFlag_Changed;
                // Each row's hour combo gets its own new List copied from Utils.UI.time. The
                // selected index, not the text, is stored as FlushStartHr.
                FlushStartHr[i] = RowComboBox(row, 27, new List<string>(Utils.UI.time), 80, i);
                FlushStartHr[i].SelectionChanged += FlushStartHr_SelectionChanged;
                FlushStartmin[i] = RowComboBox(row, 33, Utils.UI.ListIdx(60, false), 60, i);
                FlushStartmin[i].SelectionChanged += FlushStartMin_SelectionChanged;
                FlushDuration[i] = RowComboBox(row, 38, Utils.UI.ListIdx(Core.Relay.MaxFlushDuration + 1, false), 60, i);
                FlushDuration[i].SelectionChanged += FlushDuration_SelectionChanged;
            }
            // Loads module 0, page 0. init only becomes true at the end of this call, so building
            // the rows writes nothing.
            PageRefresh();
        }

        // a combo of relay row i (Tag = i)
        private ComboBox RowComboBox(int row, int col, List<string> items, int width, int i)
        {
            // Every row combo shares the same styling and the small width class. Only position,
            // items, pixel width and Tag differ.
            return Utils.UI.ComboBox(row, col, BaseGrid, items, new[] { "IBase", "ISetup" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, width, i);
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // A write request is raised only if some handler actually changed a stored value.
            if (ParmChanged)
            {
                Core.Relay.module.IsfileWriteReq = true;
            }
            // Listeners are notified before the control removes itself from the Grid held in its
            // Tag. Tag must hold that Grid, or the cast throws.
            if (EvScreenClosing != null)
            {
                EvScreenClosing();
            }
            ((Grid)base.Tag).Children.Remove(this);
        }

        private void FlushFlag_Changed(object sender, RoutedEventArgs e)
        {
            // Returns early for events raised while PageRefresh is loading values.
            if (!init) return;
            CheckBox cb = (CheckBox)sender;
            int btnidx = int.Parse(cb.Tag.ToString());
            // Converts the row to a relay index. Row 3 on page 1 gives 3 + 1 * 8 = 11, which is
            // labelled 12.
            int idx = btnidx + BlockIdx * BlockRlyLen;
            // Changes outside the sixteen relays or past Core.IO.MaxModule are dropped without
            // writing.
            if (idx < 16 && IOIdx < Core.IO.MaxModule)
            {
                // Comparing first means that re-selecting the stored value leaves ParmChanged
                // unset.
                if (Core.Relay.cfg.Tmr[IOIdx, idx].FlushEnable != cb.IsChecked.Value)
                {
                    Core.Relay.cfg.Tmr[IOIdx, idx].FlushEnable = cb.IsChecked.Value;
                    this.ParmChanged = true;
                }
            }
        }
        private void TOn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!init) return;
            ComboBox cb = (ComboBox)sender;
            int btnidx = int.Parse(cb.Tag.ToString());
            int idx = btnidx + BlockIdx * BlockRlyLen;

            if (idx < 16 && IOIdx < Core.IO.MaxModule)
            {
                // The index is cast to byte before it is compared and stored.
                if (Core.Relay.cfg.Tmr[IOIdx, idx].TmrOn != (byte)cb.SelectedIndex)
                {
                    Core.Relay.cfg.Tmr[IOIdx, idx].TmrOn = (byte)cb.SelectedIndex;
                    this.ParmChanged = true;
                }
            }
        }

        private void TOff_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!init) return;
            ComboBox cb = (ComboBox)sender;
            int btnidx = int.Parse(cb.Tag.ToString());
            int idx = btnidx + BlockIdx * BlockRlyLen;
            if (idx < 16 && IOIdx < Core.IO.MaxModule)
            {
                if (Core.Relay.cfg.Tmr[IOIdx, idx].TmrOff != (byte)cb.SelectedIndex)
                {
                    Core.Relay.cfg.Tmr[IOIdx, idx].TmrOff = (byte)cb.SelectedIndex;
                    this.ParmChanged = true;
                }
            }
        }

        private void FlushStartHr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!init) return;
            ComboBox cb = (ComboBox)sender;
            int btnidx = int.Parse(cb.Tag.ToString());
            int idx = btnidx + BlockIdx * BlockRlyLen;
            // Reads the selection through the row array entry, which is the same control as
            // sender.
            if (Core.Relay.cfg.Tmr[IOIdx, idx].FlushStartHr != FlushStartHr[btnidx].SelectedIndex)
            {
                Core.Relay.cfg.Tmr[IOIdx, idx].FlushStartHr = FlushStartHr[btnidx].SelectedIndex;
                this.ParmChanged = true;
            }
        }

        private void FlushStartMin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!init) return;
            ComboBox cb = (ComboBox)sender;
            int btnidx = int.Parse(cb.Tag.ToString());
            int idx = btnidx + BlockIdx * BlockRlyLen;
            if (Core.Relay.cfg.Tmr[IOIdx, idx].FlushStartMin != FlushStartmin[btnidx].SelectedIndex)
            {
                Core.Relay.cfg.Tmr[IOIdx, idx].FlushStartMin = FlushStartmin[btnidx].SelectedIndex;
                this.ParmChanged = true;
            }
        }

        private void FlushDuration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!init) return;
            ComboBox cb = (ComboBox)sender;
            int btnidx = int.Parse(cb.Tag.ToString());
            int idx = btnidx + BlockIdx * BlockRlyLen;
            if (Core.Relay.cfg.Tmr[IOIdx, idx].FlushDuration != FlushDuration[btnidx].SelectedIndex)
            {
                Core.Relay.cfg.Tmr[IOIdx, idx].FlushDuration = FlushDuration[btnidx].SelectedIndex;
                this.ParmChanged = true;
            }
        }

        private void CyclingFlag_Changed(object sender, RoutedEventArgs e)
        {
            if (!init) return;
            CheckBox cb = (CheckBox)sender;
            int btnidx = int.Parse(cb.Tag.ToString());
            int idx = btnidx + BlockIdx * BlockRlyLen;
            if (idx < 16 && IOIdx < Core.IO.MaxModule)
            {
                if (Core.Relay.cfg.Tmr[IOIdx, idx].Cycle != cb.IsChecked.Value)
                {
                    Core.Relay.cfg.Tmr[IOIdx, idx].Cycle = cb.IsChecked.Value;
                    this.ParmChanged = true;
                }
            }
        }

        private void CyclingInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!init) return;
            ComboBox cb = (ComboBox)sender;
            int btnidx = int.Parse(cb.Tag.ToString());
            int idx = btnidx + BlockIdx * BlockRlyLen;
            if (idx < 16 && IOIdx < Core.IO.MaxModule)
            {
                // Index back to the listed value: index 4 stores 20, matching the text shown.
                if (Core.Relay.cfg.Tmr[IOIdx, idx].CycleInterval != cb.SelectedIndex * 5)
                {
                    Core.Relay.cfg.Tmr[IOIdx, idx].CycleInterval = cb.SelectedIndex * 5;
                    this.ParmChanged = true;
                }
            }
        }

        private void CyclingDuration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!init) return;
            ComboBox cb = (ComboBox)sender;
            int btnidx = int.Parse(cb.Tag.ToString());
            int idx = btnidx + BlockIdx * BlockRlyLen;
            if (idx < 16 && IOIdx < Core.IO.MaxModule)
            {
                if (Core.Relay.cfg.Tmr[IOIdx, idx].CycleDuration != cb.SelectedIndex)
                {
                    Core.Relay.cfg.Tmr[IOIdx, idx].CycleDuration = cb.SelectedIndex;
                    this.ParmChanged = true;
                }
            }
        }
        private void IO_BlockIdxIdxChanged(int Idx, int BlockItems)
        {
            // A module change keeps the current page and reloads every row.
            this.IOIdx = Idx;
            PageRefresh();
        }

        private void RlyBlk_BlockIdxIdxChanged(int Idx, int BlockItems)
        {
            // A page change keeps the module. Rows now map to relays Idx * 8 through Idx * 8 + 7.
            this.BlockIdx = Idx;
            PageRefresh();
        }

        private void PageRefresh()
        {
            // Cleared first, so every SelectedIndex and IsChecked assignment below makes the
            // handlers return early instead of writing back and setting ParmChanged.
            init = false;
            for (int i = 0; i < BlockRlyLen; i++)
            {
                // Labels are 1-based: page 1, row 0 shows 9.
                int id = BlockRlyLen * this.BlockIdx + i + 1;
                this.Id[i].Text = id.ToString();
            }
            for (int btnidx = 0; btnidx < BlockRlyLen; btnidx++)
            {
                int idx = btnidx + BlockIdx * BlockRlyLen;
                TOn[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].TmrOn;
                TOff[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].TmrOff;
                Cycling[btnidx].IsChecked = Core.Relay.cfg.Tmr[IOIdx, idx].Cycle;
                // Integer division turns the stored value into a list index. A stored 27 selects
                // index 5, which shows 25.
                CyclingInterval[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].CycleInterval / 5;
                CyclingDuration[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].CycleDuration;
                FlushEnable[btnidx].IsChecked = Core.Relay.cfg.Tmr[IOIdx, idx].FlushEnable;
                FlushStartHr[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].FlushStartHr;
                FlushStartmin[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].FlushStartMin;
                FlushDuration[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].FlushDuration;
            }
            // Set only after all rows are loaded, so user edits from here on are written.
            init = true;
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
