using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Core;

namespace dradetro.UI_UserControls.Setup.Engineering.Zones
{

    public partial class Setup : UserControl
    {
        /// <summary>
        /// Set by every edit handler below; on exit it triggers the device rebuild and the save
        /// requests for zone, environment and RH/dew point data.
        /// </summary>
        private bool ParmChanged;
        /// <summary>
        /// Set only by the Type, SourceType and schedule handlers; Exit_Click assigns it straight
        /// to the zone schedule's write request.
        /// </summary>
        private bool ParmScheduleChanged;
        /// <summary>
        /// False while PageRefresh writes the controls, so the SelectionChanged and Tapped handlers
        /// ignore value changes made by code. It starts false, so no handler acts until the first
        /// refresh has finished.
        /// </summary>
        private bool init;
        /// <summary>
        /// Number of zone rows shown at once. It sets the length of every row array and the step
        /// from a block number to its first zone.
        /// </summary>
        private int BlockLen = 8;
        /// <summary>
        /// Block of zones now shown. Row i shows zone BlockIdx * BlockLen + i.
        /// </summary>
        private int BlockIdx;
        private Button[] Block;

        /// <summary>
        /// The row arrays below hold one control per visible row, indexed 0 to BlockLen - 1. The
        /// zone each row shows changes with BlockIdx; the controls themselves are built once.
        /// </summary>
        private TextBlock[] Id;
        private TextBlock[] Label;
        private CheckBox[] Active;
        private ComboBox[] Type;
        private ComboBox[] LS_Sched;
        private ComboBox[] SourceType;
        private ComboBox[] ZnRef;
        private ComboBox[] IORef;
        private ComboBox[] IOPortRef;
        private CheckBox[] EnRh;
        private CheckBox[] EnDP;
        private ComboBox[] RHSP;

        public Setup()
        {
            // CtrlsBuild must run after InitializeComponent, because it adds its controls to
            // BaseGrid. PageRefresh must run after CtrlsBuild, because it fills the row arrays.
            InitializeComponent();
            CtrlsBuild();
            PageRefresh();
        }

        // the controls made in code: a button per block of zones, a row per zone of the block
        private void CtrlsBuild()
        {
            // Integer division: one button per full block of BlockLen zones.
            Block = new Button[Core.Zone.MaxZones / BlockLen];
            for (int b = 0; b < Block.Length; b++)
            {
                // Buttons sit side by side in grid row 4, starting at column 1 + 5 * b, each
                // spanning 5 columns. For b = 1 the text is "Zones 9-16", from 1 * 8 + 1 and 2 *
                // 8. The last argument is the block number, which Block_Click reads back from the
                // button's Tag.
                Block[b] = Utils.UI.Button(4, 1 + 5 * b, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Zones " + (b * BlockLen + 1).ToString() + "-" + ((b + 1) * BlockLen).ToString(), b);
                Block[b].Width = 95;
                Grid.SetColumnSpan(Block[b], 5);
                Block[b].Click += Block_Click;
            }

            // The same pair of theme names is passed to every combo box in the rows.
            string[] theme = new[] { "IBase", "ISetup" };
            Id = new TextBlock[BlockLen];
            Label = new TextBlock[BlockLen];
            Active = new CheckBox[BlockLen];
            Type = new ComboBox[BlockLen];
            LS_Sched = new ComboBox[BlockLen];
            SourceType = new ComboBox[BlockLen];
            ZnRef = new ComboBox[BlockLen];
            IORef = new ComboBox[BlockLen];
            IOPortRef = new ComboBox[BlockLen];
            EnRh = new CheckBox[BlockLen];
            EnDP = new CheckBox[BlockLen];
            RHSP = new ComboBox[BlockLen];
            for (int i = 0; i < BlockLen; i++)
            {
                // Rows are two grid rows apart, starting at 9: row 0 goes on grid row 9 and row 7
                // on grid row 23.
                int row = 9 + 2 * i;
                Id[i] = Utils.UI.TextBlock(row, 1, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.TxtType.paragraph, "", 2, 1, 20);
                Label[i] = Utils.UI.TextBlock(row, 2, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.TxtType.paragraph, "", 2, 6, 120);
                Active[i] = Utils.UI.CheckBox(row, 8, BaseGrid, Utils.UI.GridType.Setup, "", i);
                Active[i].Tapped += ZoneDeactivate_Tapped;
                // Each handler stores SelectedIndex straight into the zone field as a number. So
                // the position of an item in these lists must match the enum's numeric value.
                Type[i] = Utils.UI.ComboBox(row, 9, BaseGrid, Utils.Enumeration.GetEnumList<Core.Zone.ZnTypeDef>(), theme, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 100, i);
                Type[i].SelectionChanged += Type_SelectionChanged;
                LS_Sched[i] = Utils.UI.ComboBox(row, 14, BaseGrid, Utils.Enumeration.GetEnumList<Core.Zone.ZnLvSlDef>(), theme, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 80, i);
                LS_Sched[i].SelectionChanged += Schedule_SelectionChanged;
                SourceType[i] = Utils.UI.ComboBox(row, 18, BaseGrid, Utils.Enumeration.GetEnumList<Core.Zone.ZnSensorTypeDef>(), theme, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 90, i);
                SourceType[i].SelectionChanged += SourceType_SelectionChanged;
                ZnRef[i] = Utils.UI.ComboBox(row, 23, BaseGrid, Core.Zone.ListZones(false, true), theme, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 60, i);
                ZnRef[i].SelectionChanged += ZoneRef_SelectionChanged;
                IORef[i] = Utils.UI.ComboBox(row, 26, BaseGrid, Core.IO.ListIO(), theme, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 70, i);
                IORef[i].SelectionChanged += IO_SelectionChanged;
                // Port numbers are kept as the list position. IOP_SelectionChanged stores
                // SelectedIndex, and PageRefresh selects by SrcZnIOPortRef.
                IOPortRef[i] = Utils.UI.ComboBox(row, 30, BaseGrid, Utils.UI.ListIdx(16, true, "#", ""), theme, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 40, i);
                IOPortRef[i].SelectionChanged += IOP_SelectionChanged;
                EnRh[i] = Utils.UI.CheckBox(row, 32, BaseGrid, Utils.UI.GridType.Setup, "", i);
                EnRh[i].Tapped += EnRh_Tapped;
                EnDP[i] = Utils.UI.CheckBox(row, 34, BaseGrid, Utils.UI.GridType.Setup, "", i);
                EnDP[i].Tapped += EnDp_Tapped;
                // The list has MaxRHSp + 1 entries, so index n stands for an RH setpoint of n,
                // from 0 to MaxRHSp. RHSP_SelectionChanged stores the index unchanged as SP.
                RHSP[i] = Utils.UI.ComboBox(row, 36, BaseGrid, Utils.UI.ListIdx(Env.BoundarySP.MaxRHSp + 1, false, "", "%"), theme, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 60, i);
                RHSP[i].SelectionChanged += RHSP_SelectionChanged;
            }
        }

        private void Block_Click(object sender, RoutedEventArgs e)
        {
            // Expects the button's Tag to hold its block number as an int. Switching blocks then
            // redraws every row for the zones of that block.
            ZnBlock_ZoneBlockIdx((int)((Button)sender).Tag, 0);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // The device rebuild and the three save requests happen only if some parameter was
            // edited while the page was open.
            if (ParmChanged)
            {
                ModbusMaster.devices[2].Build();
                Core.Zone.module.IsfileWriteReq = true;
                Env.module.IsfileWriteReq = true;
                RhDewPt.module.IsfileWriteReq = true;
            }

            // This is an assignment, not a set-only flag, so leaving without a schedule-related
            // edit writes false here.
            ZoneSchedule.module.IsfileWriteReq = ParmScheduleChanged;
            ((Grid)Tag).Children.Remove(this);
        }

        private void ZoneDeactivate_Tapped(object sender, RoutedEventArgs e)
        {
            if (init)
            {
                // The checkbox Tag is the row number, which GetZnIdx turns into the zone number of
                // the current block.
                CheckBox z = (CheckBox)sender;
                int Idx = GetZnIdx((int)(z.Tag));
                // Writes only when the box differs from the stored flag. Then the block is
                // redrawn, because deactivation hides most of the row's controls.
                if ((bool)z.IsChecked != Core.Zone.ZonePf[Idx].IsDeActivate)
                {
                    Core.Zone.ZonePf[Idx].IsDeActivate = (bool)z.IsChecked;
                    ParmChanged = true;
                    ZnBlock_ZoneBlockIdx(BlockIdx, 0);
                }
            }
        }
        private void EnRh_Tapped(object sender, RoutedEventArgs e)
        {
            if (init)
            {
                CheckBox z = (CheckBox)sender;
                int Idx = GetZnIdx((int)(z.Tag));
                // Same pattern as the deactivate handler, but the value goes to the RH/dew point
                // data for the zone rather than to the zone profile.
                if ((bool)z.IsChecked != RhDewPt.Dat.rh[Idx].IsRHEnable)
                {
                    RhDewPt.Dat.rh[Idx].IsRHEnable = (bool)z.IsChecked;
                    ParmChanged = true;
                    ZnBlock_ZoneBlockIdx(BlockIdx, 0);
                }
            }
        }
        private void EnDp_Tapped(object sender, RoutedEventArgs e)
        {
            if (init)
            {
                CheckBox z = (CheckBox)sender;
                int Idx = GetZnIdx((int)(z.Tag));
                if ((bool)z.IsChecked != RhDewPt.Dat.rh[Idx].IsDewPtEnable)
                {
                    RhDewPt.Dat.rh[Idx].IsDewPtEnable = (bool)z.IsChecked;
                    ParmChanged = true;
                    ZnBlock_ZoneBlockIdx(BlockIdx, 0);
                }
            }
        }

        /// <summary>
        /// A tap on the box changes IsChecked; the handler compares the new state with the stored
        /// flag. PageRefresh sets IsChecked while init is false, so those changes are not treated
        /// as edits.
        /// </summary>
        private void RHSP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (init)
            {
                ComboBox z = (ComboBox)sender;
                int Idx = GetZnIdx((int)(z.Tag));
                // SelectedIndex is the setpoint itself. When the selection is cleared it is -1,
                // which differs from the stored value and is written.
                if (z.SelectedIndex != RhDewPt.Dat.rh[Idx].SP)
                {
                    RhDewPt.Dat.rh[Idx].SP = z.SelectedIndex;
                    ParmChanged = true;
                    ZnBlock_ZoneBlockIdx(BlockIdx, 0);
                }
            }
        }

        private void Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (init)
            {
                ComboBox z = (ComboBox)sender;
                int Idx = GetZnIdx((int)(z.Tag));
                // Changing the type decides which controls PageRefresh shows. It can also lead
                // PageRefresh to replace the zone's source type, so the schedule flag is set as
                // well.
                if (z.SelectedIndex != (byte)Core.Zone.ZonePf[Idx].Type)
                {
                    // The cast through byte takes the position in the type list as the enum's
                    // numeric value.
                    Core.Zone.ZonePf[Idx].Type = (Core.Zone.ZnTypeDef)(byte)z.SelectedIndex;
                    ParmScheduleChanged = true;
                    ParmChanged = true;
                    ZnBlock_ZoneBlockIdx(BlockIdx, 0);
                }
            }
        }

        private void SourceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (init)
            {
                ComboBox z = (ComboBox)sender;
                int Idx = GetZnIdx((int)(z.Tag));
                // The source type decides whether the IO module and port combos are shown, and it
                // is checked when the source combo is coloured red.
                if (z.SelectedIndex != (int)Core.Zone.ZonePf[Idx].SrcType)
                {
                    Core.Zone.ZonePf[Idx].SrcType = (Core.Zone.ZnSensorTypeDef)(byte)z.SelectedIndex;
                    ParmScheduleChanged = true;
                    ParmChanged = true;
                    ZnBlock_ZoneBlockIdx(BlockIdx, 0);
                }
            }
        }

        /// <summary>
        /// Handles the LS_Sched combo. Changing this setting resets the zone's schedule data.
        /// </summary>
        private void Schedule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (init)
            {
                ComboBox z = (ComboBox)sender;
                int Idx = GetZnIdx((int)(z.Tag));
                if (z.SelectedIndex != (int)Core.Zone.ZonePf[Idx].LvSl)
                {
                    Core.Zone.ZonePf[Idx].LvSl = (Core.Zone.ZnLvSlDef)(byte)z.SelectedIndex;
                    // DefaultInit runs after the new LvSl is stored, so the reset is based on the
                    // setting just chosen.
                    ZoneSchedule.DefaultInit(Idx);
                    ParmScheduleChanged = true;
                    ParmChanged = true;
                    ZnBlock_ZoneBlockIdx(BlockIdx, 0);
                }
            }
        }
        private void ZoneRef_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (init)
            {
                ComboBox z = (ComboBox)sender;
                int Idx = GetZnIdx((int)(z.Tag));
                if (z.SelectedIndex != (int)Core.Zone.ZonePf[Idx].SrcZnRef)
                {
                    // The position in the zone list is stored as the source zone reference, cast
                    // to byte.
                    Core.Zone.ZonePf[Idx].SrcZnRef = (byte)z.SelectedIndex;
                    ParmChanged = true;
                    ZnBlock_ZoneBlockIdx(BlockIdx, 0);
                }
            }
        }

        private void IO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (init)
            {
                ComboBox z = (ComboBox)sender;
                int Idx = GetZnIdx((int)(z.Tag));
                if (z.SelectedIndex != (int)Core.Zone.ZonePf[Idx].SrcZnIORef)
                {
                    // The IO module index also selects the entry of Relay.cfg.IOModuleType that
                    // PageRefresh checks to decide the red colour of the source combo.
                    Core.Zone.ZonePf[Idx].SrcZnIORef = (byte)z.SelectedIndex;
                    ParmChanged = true;
                    ZnBlock_ZoneBlockIdx(BlockIdx, 0);
                }
            }
        }

        private void IOP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (init)
            {
                ComboBox z = (ComboBox)sender;
                int Idx = GetZnIdx((int)(z.Tag));
                if (z.SelectedIndex != (int)Core.Zone.ZonePf[Idx].SrcZnIOPortRef)
                {
                    Core.Zone.ZonePf[Idx].SrcZnIOPortRef = (byte)z.SelectedIndex;
                    ParmChanged = true;
                    ZnBlock_ZoneBlockIdx(BlockIdx, 0);
                }
            }
        }

        /// <summary>
        /// Maps a row in the current block to a zone number. For example, BlockIdx 2, BlockLen 8
        /// and row 3 give zone index 19, shown to the user as 20.
        /// </summary>
        private int GetZnIdx(int Idx)
        {
            return ((BlockIdx * BlockLen) + Idx);
        }

        /// <summary>
        /// Used both for switching blocks and for redrawing the current block after an edit, by
        /// passing BlockIdx again.
        /// </summary>
        private void ZnBlock_ZoneBlockIdx(int Idx, int BlockItems)
        {
            BlockIdx = Idx;
            PageRefresh();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {

        }

        private void PageRefresh()
        {

            // All control updates run through the UI dispatcher. init is cleared first and set
            // again at the end, so the handlers treat the control changes below as code, not as
            // user edits.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                init = false;

                for (int i = 0; i < BlockLen; i++)
                {
                    // Same mapping as GetZnIdx.
                    int Idx = (BlockIdx * BlockLen) + i;

                    Active[i].IsChecked = Core.Zone.ZonePf[Idx].IsDeActivate;
                    Id[i].Text = (Idx + 1).ToString();
                    Type[i].SelectedIndex = (int)Core.Zone.ZonePf[Idx].Type;
                    // Zone data is corrected here before it is shown. Any type other than numeric
                    // 0 cannot keep the NotAvailable source, so it becomes ZigBee. These
                    // corrections change the zone data directly and do not set ParmChanged.
                    if ((byte)Core.Zone.ZonePf[Idx].Type != 0)
                    {
                        if (Core.Zone.ZonePf[Idx].SrcType == Core.Zone.ZnSensorTypeDef.NotAvailable)
                            Core.Zone.ZonePf[Idx].SrcType = Core.Zone.ZnSensorTypeDef.ZigBee;
                    }
                    // ZoneTemp and Setback zones allow only Web or ZigBee. Any other source is
                    // replaced by Web, so for these types a NotAvailable source also ends as Web
                    // after the ZigBee step above.
                    if (Core.Zone.ZonePf[Idx].Type == Core.Zone.ZnTypeDef.ZoneTemp || Core.Zone.ZonePf[Idx].Type == Core.Zone.ZnTypeDef.Setback)
                    {
                        if (Core.Zone.ZonePf[Idx].SrcType != Core.Zone.ZnSensorTypeDef.Web && Core.Zone.ZonePf[Idx].SrcType != Core.Zone.ZnSensorTypeDef.ZigBee)
                            Core.Zone.ZonePf[Idx].SrcType = Core.Zone.ZnSensorTypeDef.Web;
                    }
                    // Combos are set only after the corrections above, so they show the corrected
                    // source type.
                    SourceType[i].SelectedIndex = (int)Core.Zone.ZonePf[Idx].SrcType;
                    LS_Sched[i].SelectedIndex = (int)Core.Zone.ZonePf[Idx].LvSl;
                    ZnRef[i].SelectedIndex = (int)Core.Zone.ZonePf[Idx].SrcZnRef;
                    IORef[i].SelectedIndex = (int)Core.Zone.ZonePf[Idx].SrcZnIORef;
                    IOPortRef[i].SelectedIndex = (int)Core.Zone.ZonePf[Idx].SrcZnIOPortRef;
                    EnRh[i].IsChecked = RhDewPt.Dat.rh[Idx].IsRHEnable;
                    EnDP[i].IsChecked = RhDewPt.Dat.rh[Idx].IsDewPtEnable;
                    RHSP[i].SelectedIndex = RhDewPt.Dat.rh[Idx].SP;
                    // A Web source whose IO module slot, chosen by SrcZnIORef, has no module
                    // configured is shown in red; every other case is black. SrcZnIORef is used as
                    // an index into IOModuleType here.
                    if (Core.Zone.ZonePf[Idx].SrcType == Core.Zone.ZnSensorTypeDef.Web && Relay.cfg.IOModuleType[(int)Core.Zone.ZonePf[Idx].SrcZnIORef] == Device.Id_IO.NotAvailable)
                        SourceType[i].Foreground = new SolidColorBrush(Colors.Red, 1);
                    else
                        SourceType[i].Foreground = new SolidColorBrush(Colors.Black, 1);
                    // The type combo is always visible, so a zone that is not in use can be given
                    // a type again.
                    Type[i].IsVisible = true;
                    // A zone not in use shows only its number, the type combo and the label text.
                    if (Core.Zone.ZonePf[Idx].Type == Core.Zone.ZnTypeDef.NotInUse)
                    {
                        Label[i].Text = "Zone Not in Use";
                        Active[i].IsVisible = false;
                        LS_Sched[i].IsVisible = false;
                        SourceType[i].IsVisible = false;
                        ZnRef[i].IsVisible = false;
                        IORef[i].IsVisible = false;
                        IOPortRef[i].IsVisible = false;
                        EnRh[i].IsVisible = false;
                        EnDP[i].IsVisible = false;
                        RHSP[i].IsVisible = false;
                    }
                    else
                    {
                        Active[i].IsVisible = true;
                        
                        // A deactivated zone keeps its Active box so it can be reactivated. EnRh,
                        // EnDP and RHSP are not changed in this branch and keep the visibility set
                        // in an earlier refresh.
                        if (Core.Zone.ZonePf[Idx].IsDeActivate)
                        {
                            Label[i].Text = "Zone Deactivated";
                            LS_Sched[i].IsVisible = false;
                            SourceType[i].IsVisible = false;
                            ZnRef[i].IsVisible = false;
                            IORef[i].IsVisible = false;
                            IOPortRef[i].IsVisible = false;
                        }
                        else if (Core.Zone.ZonePf[Idx].Type == Core.Zone.ZnTypeDef.Bypass)
                        {
                            Label[i].Text = Core.Zone.ZonePf[Idx].label;
                            SourceType[i].IsVisible = false;
                            LS_Sched[i].IsVisible = false;
                            ZnRef[i].IsVisible = false;
                            IORef[i].IsVisible = false;
                            IOPortRef[i].IsVisible = false;
                            EnRh[i].IsVisible = false;
                            EnDP[i].IsVisible = false;
                            RHSP[i].IsVisible = false;
                        }
                        else
                        {
                            Label[i].Text = Core.Zone.ZonePf[Idx].label;
                            SourceType[i].IsVisible = true;
                            ZnRef[i].IsVisible = true;
                            // The RH controls appear only when the RH/dew point module reports its
                            // product as enabled.
                            EnRh[i].IsVisible = RhDewPt.module.IsProductEnabled;
                            EnDP[i].IsVisible = RhDewPt.module.IsProductEnabled;
                            RHSP[i].IsVisible = RhDewPt.module.IsProductEnabled;
                            // The schedule combo appears only for Reset, Setback, Setpoint and
                            // Supply zones.
                            if (Core.Zone.ZonePf[Idx].Type == Core.Zone.ZnTypeDef.Reset || Core.Zone.ZonePf[Idx].Type == Core.Zone.ZnTypeDef.Setback ||
                                    Core.Zone.ZonePf[Idx].Type == Core.Zone.ZnTypeDef.Setpoint || Core.Zone.ZonePf[Idx].Type == Core.Zone.ZnTypeDef.Supply)
                            {
                                LS_Sched[i].IsVisible = true;
                            }
                            else
                                LS_Sched[i].IsVisible = false;
                            // The IO module and port combos appear only for Web and Wired sources.
                            if (Core.Zone.ZonePf[Idx].SrcType == Core.Zone.ZnSensorTypeDef.Web || Core.Zone.ZonePf[Idx].SrcType == Core.Zone.ZnSensorTypeDef.Wired)
                            {
                                IORef[i].IsVisible = true;
                                IOPortRef[i].IsVisible = true;
                            }
                            else
                            {
                                IORef[i].IsVisible = false;
                                IOPortRef[i].IsVisible = false;
                            }
                        }
                    }
                }
                // Set at the end of the dispatched work, so edits are handled again only after
                // every row has been updated.
                init = true;
            });

        }
    }
}
