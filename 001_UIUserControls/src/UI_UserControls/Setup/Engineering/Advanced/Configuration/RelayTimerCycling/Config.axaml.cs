using Avalonia.Controls;
using Avalonia.Interactivity;


namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.RelayTimerCycling
{
    public partial class Config : UserControl
    {
        private int IOIdx, BlockIdx;
        private bool ParmChanged, init;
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
        private TextBlock BasicInstallMsg;
        private int BlockRlyLen;

        public event ScreenClosing EvScreenClosing;

        public Config()
        {
            InitializeComponent();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            if (ParmChanged)
            {
                Core.Relay.module.IsfileWriteReq = true;
            }
            if (EvScreenClosing != null)
            {
                EvScreenClosing();
            }
            ((Grid)base.Tag).Children.Remove(this);
        }

        private void FlushFlag_Changed(object sender, RoutedEventArgs e)
        {
            if (!init) return;
            CheckBox cb = (CheckBox)sender;
            int btnidx = int.Parse(cb.Tag.ToString());
            int idx = btnidx + BlockIdx * BlockRlyLen;
            if (idx < 16 && IOIdx < Core.IO.MaxModule)
            {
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
            this.IOIdx = Idx;
            PageRefresh();
        }

        private void RlyBlk_BlockIdxIdxChanged(int Idx, int BlockItems)
        {
            this.BlockIdx = Idx;
            PageRefresh();
        }

        private void PageRefresh()
        {
            init = false;
            for (int i = 0; i < BlockRlyLen; i++)
            {
                int id = BlockRlyLen * this.BlockIdx + i + 1;
                this.Id[i].Text = id.ToString();
            }
            for (int btnidx = 0; btnidx < BlockRlyLen; btnidx++)
            {
                int idx = btnidx + BlockIdx * BlockRlyLen;
                TOn[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].TmrOn;
                TOff[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].TmrOff;
                Cycling[btnidx].IsChecked = Core.Relay.cfg.Tmr[IOIdx, idx].Cycle;
                CyclingInterval[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].CycleInterval / 5;
                CyclingDuration[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].CycleDuration;
                FlushEnable[btnidx].IsChecked = Core.Relay.cfg.Tmr[IOIdx, idx].FlushEnable;
                FlushStartHr[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].FlushStartHr;
                FlushStartmin[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].FlushStartMin;
                FlushDuration[btnidx].SelectedIndex = Core.Relay.cfg.Tmr[IOIdx, idx].FlushDuration;
            }
            init = true;
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
