/*
 * Edits the relay action table in Core.Relay.cfg for one IO module. Each page shows four of the 16
 * relays and one of four action groups, and every relay row has up to seven action columns of
 * combo boxes. The three Block selectors and the Virtual checkbox set ModuleIdx, RelayBlockIdx,
 * RelayTypeIdx and the module's virtual flag, and each selector change calls Refresh. Refresh maps
 * each screen row and column to an absolute relay and action and fills the controls through
 * RefreshCtrl and IO_RefreshProfile. Selection handlers decode a combo's Tag back to the same
 * indices, write the config and set ParmChanged, but only while init is true. A heartbeat
 * subscription colours relay numbers by output state, and Exit_Click removes it and, when anything
 * changed, rebuilds Modbus device 1 and requests a file write.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Relay
{
    public partial class Config : UserControl
    {
        /// <summary>
        /// Zero-based page of relays shown. Page p shows relays p*4 to p*4+3, so the four pages
        /// cover relays 0..15, the range the 16 checks elsewhere allow.
        /// </summary>
        private int RelayBlockIdx = 0;
        private int RelayBlockLen = 4;
        /// <summary>
        /// IO module whose configuration is shown; every config read and write uses it as the first
        /// array index.
        /// </summary>
        private int ModuleIdx = 0;
        /// <summary>
        /// Number of action columns built per relay row. It equals the largest group (Activate_1_7,
        /// seven actions), and smaller groups hide the rest.
        /// </summary>
        private int CtrlMax = 7;
        private CheckBox? Virtual;
        private int WidthCol = 120;

        /// <summary>
        /// Result of GetiActIdx: Process fills the column from config, Hide hides its combos,
        /// Ignore leaves them as they are.
        /// </summary>
        private enum ActionDef { Hide, Process, Ignore };
        /// <summary>
        /// Action groups shown one at a time. Their absolute action ranges are 0-6, 7-12, 13 and
        /// 14-15, so the 16 slots per relay fit the ActIdx &lt; 16 check.
        /// </summary>
        private enum RelayTypeIdxDef { Activate_1_7, Activate_8_13, Enable, Override };
        /// <summary>
        /// Set only by the control block, whose index is cast straight to this enum, so the block's
        /// item order must follow the declaration order.
        /// </summary>
        private RelayTypeIdxDef RelayTypeIdx;

        public event Core.Modules.ScreenClosing? EvScreenClosing;


        /// <summary>
        /// Id holds the relay number text per screen row; the combo arrays are indexed [screen row,
        /// action column].
        /// </summary>
        TextBlock[] Id;
        ComboBox[,] RelayType;
        ComboBox[,] RelayFlag;
        ComboBox[,] RelayIdx;
        ComboBox[,] RelayIdxP;
        /// <summary>
        /// Set by any handler that changes config; Exit_Click rebuilds the Modbus device and
        /// requests a file write only when it is true.
        /// </summary>
        bool ParmChanged = false;
        /// <summary>
        /// Gate for the selection handlers. It is false while controls are filled from config and
        /// true once IO_RefreshProfile finishes, so programmatic SelectedIndex and ItemsSource
        /// changes are not written back.
        /// </summary>
        bool init = false;

        private bool _IsSheet = false;
        private bool _IsPdf = false;

        public Config() : this(false, false) { }

        public Config(bool IsSheet = false, bool IsPdf = false)
        {
            _IsSheet = IsSheet;
            _IsPdf = IsPdf;
            InitializeComponent();

            // Module, relay page and action group selectors go at rows 24..26 below the relay
            // grid, with the Virtual checkbox at row 22. Each change handler stores the index and
            // redraws.
            Block IOBlk = new Block(Core.IO.ListIO(), false, false, 960);
            Utils.UI.Block(IOBlk, 24, 2, BaseGrid);
            IOBlk.BlockIdxIdxChanged += IO_BlockIdxIdxChanged;
            Block RlyBlk = new Block(new List<string> { "Rlys #1-4", "Rlys #5-8", "Rlys #9-12", "Rlys #13-16" }, false, false, 480);
            Utils.UI.Block(RlyBlk, 25, 2, BaseGrid);
            RlyBlk.BlockIdxIdxChanged += RlyBlk_BlockIdxIdxChanged;
            Block CtrlBlk = new Block(Utils.Enumeration.GetEnumList<RelayTypeIdxDef>(), false, false, 480);
            Utils.UI.Block(CtrlBlk, 26, 2, BaseGrid);
            CtrlBlk.BlockIdxIdxChanged += CtrlBlk_BlockIdxIdxChanged;
            Virtual = Utils.UI.CheckBox(22, 2, BaseGrid, Utils.UI.GridType.Setup, "Virtual");
            Virtual.Tapped += Virtual_Tapped;

            // relay ctl: rows 4 + ctl * 4 (type), + 1 (flag or IO module), + 2 (zone, relay or input); action act: columns 3 + act * 6
            // Tag: act << 8 | ctl, as IO_ConfigGetRlyActIdx reads it
            Id = new TextBlock[RelayBlockLen];
            RelayType = new ComboBox[RelayBlockLen, CtrlMax];
            RelayFlag = new ComboBox[RelayBlockLen, CtrlMax];
            RelayIdx = new ComboBox[RelayBlockLen, CtrlMax];
            RelayIdxP = new ComboBox[RelayBlockLen, CtrlMax];
            for (int ctl = 0; ctl < RelayBlockLen; ctl++)
            {
                int row = 4 + ctl * 4;
                Id[ctl] = Utils.UI.TextBlock(row, 1, BaseGrid, new[] { "IBase", "ISetup", "IHdr" });
                for (int act = 0; act < CtrlMax; act++)
                {
                    int col = 3 + act * 6;
                    int tag = (act << 8) | ctl;
                    // RelayFlag and RelayIdx share the same cell; RefreshCtrl makes at most one of
                    // them visible for a relay's type. The lists given here are only initial:
                    // RefreshCtrl replaces the flag and lower combo lists per type.
                    RelayType[ctl, act] = ActComboBox(row, col, Utils.Enumeration.GetEnumList<Core.Relay.RelayTypeDef>(), tag);
                    RelayType[ctl, act].SelectionChanged += RelayType_Click;
                    RelayFlag[ctl, act] = ActComboBox(row + 1, col, Utils.Enumeration.GetEnumList<Core.Relay.RelayTypeZoneDef>(), tag);
                    RelayFlag[ctl, act].SelectionChanged += RelayFlag_Click;
                    RelayIdx[ctl, act] = ActComboBox(row + 1, col, Core.IO.ListIO(), tag);
                    RelayIdx[ctl, act].SelectionChanged += RelayIdx_Click;
                    RelayIdxP[ctl, act] = ActComboBox(row + 2, col, Core.Relay.ListRelay(), tag);
                    RelayIdxP[ctl, act].SelectionChanged += RelayIdxP_Click;
                }
            }
            // The grid is filled before the heartbeat starts recolouring relay numbers; the
            // subscription is removed only in Exit_Click.
            Refresh();
            Core.Modules.EvHeartbeat += App_HeartbeatAsync;
        }

        private ComboBox ActComboBox(int row, int col, List<string> items, int tag)
        {
            // All action combos share one grid style and width; the tag is stored so the handlers
            // can recover row and column.
            return Utils.UI.ComboBox(row, col, BaseGrid, items, new[] { "IBase", "ISetup" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 125, tag);
        }

        // shows action ActIdx of relay Rly in the controls at screen relay ScrnRly, column iActIdx, as its type reads it (Relay.ExecuteRelayCtrl):
        // Zone: flag + zone (IdxP); System: flag; Relay / Input / AuxSr: IO module or sensor (Idx) + relay, input or channel (IdxP)
        private void RefreshCtrl(int Rly, int ActIdx, int ScrnRly, int iActIdx)
        {
            // Clearing init first keeps the ItemsSource and SelectedIndex assignments below from
            // reaching the handlers; IO_RefreshProfile sets it back to true.
            init = false;
            Core.Relay.RelayTypeDef t = Core.Relay.cfg.RelayType[ModuleIdx, Rly, ActIdx];
            RelayType[ScrnRly, iActIdx].IsVisible = true;
            RelayFlag[ScrnRly, iActIdx].IsVisible = t == Core.Relay.RelayTypeDef.Zone || t == Core.Relay.RelayTypeDef.System;
            // The list is replaced before SelectedIndex is set, so the stored flag indexes the
            // list that matches the type: System flags for System, zone flags otherwise.
            RelayFlag[ScrnRly, iActIdx].ItemsSource = t == Core.Relay.RelayTypeDef.System ? Utils.Enumeration.GetEnumList<Core.Relay.RelayTypeSystemDef>() : Utils.Enumeration.GetEnumList<Core.Relay.RelayTypeZoneDef>();
            RelayFlag[ScrnRly, iActIdx].SelectedIndex = Core.Relay.cfg.RelayFlag[ModuleIdx, Rly, ActIdx];
            RelayIdx[ScrnRly, iActIdx].IsVisible = t == Core.Relay.RelayTypeDef.Relay || t == Core.Relay.RelayTypeDef.Input || t == Core.Relay.RelayTypeDef.AuxSr;
            RelayIdx[ScrnRly, iActIdx].SelectedIndex = Core.Relay.cfg.RelayIdx[ModuleIdx, Rly, ActIdx];
            // The lower combo appears for every type that uses the IO combo, and also for Zone,
            // where it picks the zone.
            RelayIdxP[ScrnRly, iActIdx].IsVisible = RelayIdx[ScrnRly, iActIdx].IsVisible || t == Core.Relay.RelayTypeDef.Zone;
            // Zone list for Zone, digital input list for Input, relay list for Relay, AuxSr and
            // hidden cases.
            RelayIdxP[ScrnRly, iActIdx].ItemsSource = t == Core.Relay.RelayTypeDef.Zone ? Core.Zone.ListZones() : t == Core.Relay.RelayTypeDef.Input ? Core.DigIn.ListDigialInput() : Core.Relay.ListRelay();
            RelayIdxP[ScrnRly, iActIdx].SelectedIndex = Core.Relay.cfg.RelayIdxP[ModuleIdx, Rly, ActIdx];
            // Re-reads the type, may hide or lock this column, and finally re-arms init.
            IO_RefreshProfile(ScrnRly, Rly, ActIdx);
        }

        private void App_HeartbeatAsync()
        {
            // RefreshOutput posts its control updates to the UI thread through the dispatcher.
            RefreshOutput();
        }

        private async void RefreshOutput()
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                for (int ctl = 0; ctl < RelayBlockLen; ctl++)
                {
                    // Page and module are read when the queued action runs, so the current page is
                    // used. For example, page 2 row 1 is relay 9, shown as "10".
                    int Idx = ctl + ((RelayBlockIdx) * RelayBlockLen);
                    if (Idx < 16)
                    {
                        // Red while the relay's output state is set, black otherwise; recoloured
                        // on every heartbeat.
                        if (Core.Relay.RelayState[ModuleIdx, Idx].OutputPTState)
                            Id[ctl].Foreground = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                        else
                            Id[ctl].Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    }
                }
            }, DispatcherPriority.Normal);
        }

        private void Virtual_Tapped(object? sender, RoutedEventArgs e)
        {
            // Only a real change marks ParmChanged, so the rebuild at exit is skipped when the box
            // ends where config already was.
            if (Core.Relay.cfg.Virtual[ModuleIdx] != Virtual.IsChecked.Value)
            {
                Core.Relay.cfg.Virtual[ModuleIdx] = Virtual.IsChecked.Value;
                ParmChanged = true;
            }
        }

        private void RelayType_Click(object? sender, SelectionChangedEventArgs e)
        {
            // Returns at once while init is false, that is, while Refresh or RefreshCtrl are
            // setting this control.
            if (init)
            {
                ComboBox cb = (ComboBox)sender;
                // Example: tag 0x0302 on page 1 in Activate_8_13 decodes to relay 6, column 3,
                // action 10.
                int Tag = Int32.Parse(cb.Tag.ToString());
                int iActIdx;
                if (IO_ConfigGetRlyActIdx(Tag, out int Rly, out int ActIdx, out iActIdx))
                {
                    if (Core.Relay.cfg.RelayType[ModuleIdx, Rly, ActIdx] != (Core.Relay.RelayTypeDef)(byte)cb.SelectedIndex)
                    {
                        Core.Relay.cfg.RelayType[ModuleIdx, Rly, ActIdx] = (Core.Relay.RelayTypeDef)(byte)cb.SelectedIndex;
                        int ScrnRly = Rly - ((RelayBlockIdx) * RelayBlockLen);
                        // A new type changes which combos show and which lists they use, so the
                        // column is rebuilt. ScrnRly undoes the page offset; for example, relay 6
                        // on page 1 is row 2.
                        RefreshCtrl(Rly, ActIdx, ScrnRly, iActIdx);
                        ParmChanged = true;
                    }
                }
                else
                {
                    cb.SelectedIndex = (int)Core.Relay.cfg.RelayType[ModuleIdx, Rly, ActIdx];
                }
            }
        }

        private void RelayFlag_Click(object? sender, SelectionChangedEventArgs e)
        {
            if (init)
            {
                ComboBox cb = (ComboBox)sender;
                int Tag = Int32.Parse(cb.Tag.ToString());
                int iActIdx;
                if (IO_ConfigGetRlyActIdx(Tag, out int Rly, out int ActIdx, out iActIdx))
                {
                    if (Core.Relay.cfg.RelayFlag[ModuleIdx, Rly, ActIdx] != cb.SelectedIndex)
                    {
                        Core.Relay.cfg.RelayFlag[ModuleIdx, Rly, ActIdx] = (byte)cb.SelectedIndex;
                        int ScrnRly = Rly - ((RelayBlockIdx) * RelayBlockLen);
                        // The column is rebuilt after a flag change as after a type change;
                        // RelayIdx_Click and RelayIdxP_Click only store the value, because those
                        // choices do not change the layout.
                        RefreshCtrl(Rly, ActIdx, ScrnRly, iActIdx);
                        ParmChanged = true;
                    }
                }
                else
                {
                    cb.SelectedIndex = (int)Core.Relay.cfg.RelayFlag[ModuleIdx, Rly, ActIdx];
                }
            }
        }

        private void RelayIdx_Click(object? sender, SelectionChangedEventArgs e)
        {
            if (init)
            {
                ComboBox cb = (ComboBox)sender;
                int Tag = Int32.Parse(cb.Tag.ToString());
                int iActIdx;
                if (IO_ConfigGetRlyActIdx(Tag, out int Rly, out int ActIdx, out iActIdx))
                {
                    if (Core.Relay.cfg.RelayIdx[ModuleIdx, Rly, ActIdx] != (byte)cb.SelectedIndex)
                    {
                        Core.Relay.cfg.RelayIdx[ModuleIdx, Rly, ActIdx] = (byte)cb.SelectedIndex;
                        ParmChanged = true;
                    }
                }
                else
                {
                    cb.SelectedIndex = (int)Core.Relay.cfg.RelayIdx[ModuleIdx, Rly, ActIdx];
                }
            }
        }

        private void RelayIdxP_Click(object? sender, SelectionChangedEventArgs e)
        {
            if (init)
            {
                ComboBox cb = (ComboBox)sender;
                int Tag = Int32.Parse(cb.Tag.ToString());
                int iActIdx;
                if (IO_ConfigGetRlyActIdx(Tag, out int Rly, out int ActIdx, out iActIdx))
                {
                    if (Core.Relay.cfg.RelayIdxP[ModuleIdx, Rly, ActIdx] != (byte)cb.SelectedIndex)
                    {

                        Core.Relay.cfg.RelayIdxP[ModuleIdx, Rly, ActIdx] = (byte)cb.SelectedIndex;
                        ParmChanged = true;
                    }
                }
                else
                {
                    cb.SelectedIndex = (int)Core.Relay.cfg.RelayIdxP[ModuleIdx, Rly, ActIdx];
                }
            }
        }

        private bool IO_ConfigGetRlyActIdx(int Tag, out int Rly, out int ActIdx, out int iActIdx)
        {

            // The low nibble is the screen row plus the page offset; bits 8..11 are the column.
            // Example: Override, tag 0x0101 on page 3 gives relay 13, column 1, action 1 + 14 =
            // 15.
            Rly = (Tag & 0x0F) + (RelayBlockIdx) * RelayBlockLen;
            iActIdx = (Tag >> 8) & 0x0F;
            ActIdx = iActIdx;
            // The offsets 7, 13 and 14 match Refresh's Offset values, so a handler writes the same
            // action its column was filled from.
            if (RelayTypeIdx == RelayTypeIdxDef.Activate_8_13)
                ActIdx = iActIdx + 7;                            // 1 - 6 for activate 8 - 13
            else
            if (RelayTypeIdx == RelayTypeIdxDef.Enable)
                ActIdx = iActIdx + (7 + 6);
            else
            if (RelayTypeIdx == RelayTypeIdxDef.Override)
                ActIdx = iActIdx + (7 + 6) + 1;
            // True only when relay and action fit the config's 16 slots and the module is below
            // Core.IO.MaxModule.
            if ((Rly < 16) && (ActIdx < 16) && ModuleIdx < Core.IO.MaxModule)
                return true;
            else return false;
        }

        private void Exit_Click(object? sender, RoutedEventArgs e)
        {
            // Unsubscribing first stops heartbeats from updating controls of a screen that is
            // being removed.
            Core.Modules.EvHeartbeat -= App_HeartbeatAsync;
            if (ParmChanged)
            {
                // Both run only when some handler changed config during this screen's life.
                Core.ModbusMaster.devices[1].Build();
                Core.Relay.module.IsfileWriteReq = true;
            }
            if (EvScreenClosing != null)
            {
                EvScreenClosing();
            }
            (this.Tag as Grid).Children.Remove(this);
        }

        private void CtrlBlk_BlockIdxIdxChanged(int Idx, int BlockItems)
        {
            // Every selector change redraws the whole grid from config. Nothing is lost, since
            // handlers write to config immediately.
            RelayTypeIdx = (RelayTypeIdxDef)Idx;
            Refresh();
        }
        // Request to refresh screen
        private void RlyBlk_BlockIdxIdxChanged(int Idx, int BlockItems)
        {
            RelayBlockIdx = Idx;
            Refresh();
        }
        // Module Id changed request to refresh screen
        private void IO_BlockIdxIdxChanged(int Idx, int BlockItems)
        {
            ModuleIdx = Idx;
            Refresh();
        }

        /// <summary>
        /// Maps an absolute action to its column in the current group and says what to do with it.
        /// From Refresh the action is always in the group, so Process comes back with the column:
        /// Activate_1_7 action 4 gives column 4, Activate_8_13 action 9 gives column 2, Enable
        /// action 13 gives column 0, Override action 15 gives column 1.
        /// </summary>
        private ActionDef GetiActIdx(int Rly, int ActIdx, out int iActIdx)
        {
            ActionDef Action = ActionDef.Process;
            iActIdx = ActIdx;
            if (Rly >= 16)
            {
                Action = ActionDef.Hide;
                // Relays past 16 are hidden, and the column is clamped to 0 when the action lies
                // past the seven columns.
                if (iActIdx >= 7) iActIdx = 0;

            }
            else
            if (RelayTypeIdx == RelayTypeIdxDef.Activate_1_7)
            {
                if (iActIdx < 7)
                    Action = ActionDef.Process;
                else
                    Action = ActionDef.Ignore;
            }
            else
            if (RelayTypeIdx == RelayTypeIdxDef.Activate_8_13)
            {
                if (iActIdx < 7)
                    Action = ActionDef.Ignore;
                else
                {
                    // Actions 7..12 become columns 0..5; action 13 or later belongs to a later
                    // group and is hidden.
                    iActIdx = ActIdx - 7;
                    if (ActIdx >= 13)
                        Action = ActionDef.Hide;
                    else
                        Action = ActionDef.Process;
                }
            }
            else
            if (RelayTypeIdx == RelayTypeIdxDef.Enable)
            {
                if (ActIdx < 7)
                {
                    Action = ActionDef.Ignore;
                }
                else
                {
                    if (ActIdx < 13)
                    {
                        // Activate_8_13 actions reached under Enable map back to their own
                        // columns, for example action 9 to column 2, and are hidden.
                        iActIdx = ActIdx + 1 - 8;
                        Action = ActionDef.Hide;
                    }
                    else if (ActIdx > 13)
                    {
                        iActIdx = ActIdx - 8;
                        Action = ActionDef.Hide;
                    }
                    else
                    {
                        iActIdx = 0;
                        Action = ActionDef.Process;
                    }
                }
            }
            else
            {
                if (ActIdx < 8)
                {
                    Action = ActionDef.Ignore;
                }
                else
                {
                    if (ActIdx < 14)
                    {
                        iActIdx = ActIdx + 2 - 8;
                        Action = ActionDef.Hide;
                    }
                    else
                    {
                        iActIdx = ActIdx - 14;  //15-14 = 1
                        Action = ActionDef.Process;
                    }
                }
            }
            return Action;
        }
        private void Refresh()
        {
            // Setting IsChecked does not raise Tapped, so loading the box writes no config and
            // leaves ParmChanged alone.
            Virtual.IsChecked = Core.Relay.cfg.Virtual[ModuleIdx];

            for (int ctl = 0; ctl < RelayBlockLen; ctl++)
            {
                int Idx = ctl + ((RelayBlockIdx) * RelayBlockLen);
                // Rows past relay 16 get a blank number and, below, all their combos hidden.
                if (Idx < 16)
                {
                    Id[ctl].Text = (Idx + 1).ToString();
                }
                else
                {
                    Id[ctl].Text = "";
                }
                int MaxActions = 0;
                int Offset = 0;
                // Offset is the group's first absolute action and MaxActions is how many of the
                // seven columns it uses: 0/7, 7/6, 13/1 and 14/2.
                if (RelayTypeIdx == RelayTypeIdxDef.Activate_1_7)
                {
                    Offset = 0;
                    MaxActions = 7;
                }
                else if (RelayTypeIdx == RelayTypeIdxDef.Activate_8_13)
                {
                    Offset = 7;
                    MaxActions = 6;
                }
                else if (RelayTypeIdx == RelayTypeIdxDef.Enable)
                {
                    Offset = 13;
                    MaxActions = 1;
                }
                else if (RelayTypeIdx == RelayTypeIdxDef.Override)
                {
                    Offset = 14;
                    MaxActions = 2;
                }

                for (int act = 0; act < CtrlMax; act++)
                {
                    // Unused columns are hidden; used ones go through RefreshCtrl. For example,
                    // Override column 1 of row 0 on page 0 shows relay 0 action 15.
                    if ((Idx >= 16) || (act >= MaxActions))
                    {
                        RelayType[ctl, act].IsVisible = false;
                        RelayFlag[ctl, act].IsVisible = false;
                        RelayIdxP[ctl, act].IsVisible = false;
                        RelayIdx[ctl, act].IsVisible = false;
                    }
                    else
                    {
                        int iAct = Offset + act;
                        RefreshCtrl(Idx, iAct, ctl, act);
                    }
                }
            }
        }

        private void IO_RefreshProfile(int ScrnRly, int Rly, int ActIdx)
        {
            // Kept false until the end so the SelectedIndex set below does not fire
            // RelayType_Click.
            init = false;

            int iActIdx;
            ActionDef Action = GetiActIdx(Rly, ActIdx, out iActIdx);
            // Ignore leaves the column as RefreshCtrl set it.
            if (Action != ActionDef.Ignore)
            {
                if (Action == ActionDef.Hide)
                {
                    if (Action == ActionDef.Hide)
                    {
                        // Hide takes the whole column away, type combo included.
                        RelayType[ScrnRly, iActIdx].IsVisible = false;
                    }
                    else
                    {
                        if (iActIdx == 0)
                            RelayType[ScrnRly, iActIdx].IsVisible = true;
                        else
                            RelayType[ScrnRly, iActIdx].IsVisible = false;
                    }
                    RelayFlag[ScrnRly, iActIdx].IsVisible = false;
                    RelayIdxP[ScrnRly, iActIdx].IsVisible = false;
                    RelayIdx[ScrnRly, iActIdx].IsVisible = false;
                }
                else
                {
                    // re-init data displayed
                    RelayType[ScrnRly, iActIdx].SelectedIndex = (int)Core.Relay.cfg.RelayType[ModuleIdx, Rly, ActIdx];
                    // Column 0 of Activate_1_7 and Activate_8_13 (actions 0 and 7) is locked when
                    // EnableAdvInstallIncBasicInstall is set. Every other processed column is
                    // re-enabled, because the same controls are reused across pages and groups.
                    if (iActIdx == 0 && Core.Relay.cfg.EnableAdvInstallIncBasicInstall &&
                        (RelayTypeIdx == RelayTypeIdxDef.Activate_1_7 || RelayTypeIdx == RelayTypeIdxDef.Activate_8_13))
                    {
                        // restrict change of setting for incremental r1 adv installation
                        RelayType[ScrnRly, iActIdx].IsEnabled = false;
                        RelayFlag[ScrnRly, iActIdx].IsEnabled = false;
                        RelayIdx[ScrnRly, iActIdx].IsEnabled = false;
                        RelayIdxP[ScrnRly, iActIdx].IsEnabled = false;
                    }
                    else
                    {
                        RelayType[ScrnRly, iActIdx].IsEnabled = true;
                        RelayFlag[ScrnRly, iActIdx].IsEnabled = true;
                        RelayIdx[ScrnRly, iActIdx].IsEnabled = true;
                        RelayIdxP[ScrnRly, iActIdx].IsEnabled = true;
                    }


                }

            }

            // Re-arms the handlers; every fill path through RefreshCtrl ends here.
            init = true;
        }


        private void Help_Click(object sender, RoutedEventArgs e)
        {
        }

    }
}
