/*
 * Edits the differential settings of the zone profiles in Zone.ZonePf, eight zones per page. The
 * constructor builds one row of controls per page slot and hooks up a paging control. PageRefresh
 * copies the current page's profile values into the rows. ZnBlock_ZoneBlockIdx copies the rows
 * back into the profiles, then switches page and refreshes. Every user selection goes through
 * ParmChanged_SelectionChanged, which saves and redraws the same page, while the init flag keeps
 * selections set during a refresh from being saved back.
 */
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Core;
using Avalonia.Media;
using Avalonia.Controls;
using Utils;
using System.Collections.Generic;
using Avalonia.Threading;
using static Core.ModbusMaster;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Zone.Differential
{
    using Zone = Core.Zone;

    public partial class Config : UserControl
    {
        int MaxBlock;
        int BlockLen = 8;
        /// <summary>
        /// ParmChanged becomes true with the first saved edit and stays true until the control
        /// closes. init is false while PageRefresh fills the rows and true afterwards, and it gates
        /// the selection handler.
        /// </summary>
        bool ParmChanged, init;
        /// <summary>
        /// Zero-based page number; slot i of the page maps to zone index BlockIdx * BlockLen + i.
        /// </summary>
        int BlockIdx;
        TextBlock[] Id, Label;
        ComboBox[] DiffSrcType, DiffSrcRef, DiffSrcPortRef, DiffHi, DiffLo, DiffAlgorithm;

        public Config()
        {
            InitializeComponent();
            Id = new TextBlock[BlockLen];
            Label = new TextBlock[BlockLen];
            DiffSrcType = new ComboBox[BlockLen];
            DiffSrcRef = new ComboBox[BlockLen];
            DiffSrcPortRef = new ComboBox[BlockLen];
            DiffHi = new ComboBox[BlockLen];
            DiffLo = new ComboBox[BlockLen];
            DiffAlgorithm = new ComboBox[BlockLen];
            for (int i = 0; i < BlockLen; i++)
            {
                // Rows are two grid rows apart starting at 8, so slot 0 sits on row 8 and slot 7
                // on row 22.
                int row = 8 + i * 2;
                Id[i] = Utils.UI.TextBlock(row, 2, BaseGrid, new[] { "IBase", "ISetup", "IStd" });
                Label[i] = Utils.UI.TextBlock(row, 4, BaseGrid, new[] { "IBase", "ISetup", "IStd" });
                // The SelectedIndex of this combo is read and written as the enum value, so each
                // item's position must match its enum value.
                DiffSrcType[i] = RowComboBox(row, 14, Enumeration.GetEnumList<Zone.ZnDiffSrcTypeDef>(), 90, i);
                // The reference and port lists start empty; PageRefresh fills them according to
                // the row's source type.
                DiffSrcRef[i] = RowComboBox(row, 21, new List<string>(), 60, i);
                DiffSrcPortRef[i] = RowComboBox(row, 25, new List<string>(), 60, i);
                DiffHi[i] = RowComboBox(row, 30, Utils.UI.ListIdx(11, false), 60, i);
                DiffLo[i] = RowComboBox(row, 34, Utils.UI.ListIdx(11, false), 60, i);
                DiffAlgorithm[i] = RowComboBox(row, 39, Enumeration.GetEnumList<Zone.DiffAlgorithmDef>(), 90, i);
            }
            // The paging control is sized from Env.Dat.max_zones and the page length. Its
            // page-change event triggers the save-then-switch handler.
            Block ZnBlock = new Block(null, false, true, 550, Env.Dat.max_zones, BlockLen);
            Utils.UI.Block(ZnBlock, 25, 2, BaseGrid);
            ZnBlock.BlockIdxIdxChanged += ZnBlock_ZoneBlockIdx;
            // Fills the first page. init stays false until this queued refresh finishes, so
            // selections made during setup are not treated as edits.
            PageRefresh();
        }

        // a combo of zone row i (Tag = i)
        private ComboBox RowComboBox(int row, int col, List<string> items, int width, int i)
        {
            ComboBox cb = Utils.UI.ComboBox(row, col, BaseGrid, items, new[] { "IBase", "ISetup" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, width, i);
            // All row combos share this handler, so any change saves and redraws the whole current
            // page.
            cb.SelectionChanged += ParmChanged_SelectionChanged;
            return cb;
        }

        /// <summary>
        /// Closes by removing itself from the panel held in Tag, so whoever opens it must set Tag
        /// to that panel.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            if (ParmChanged)
            {
                // The profiles are already updated on each edit; this only asks the module to
                // write them to file.
                Zone.module.IsfileWriteReq = true;
            }
            ((Panel)Tag).Children.Remove(this);
        }

        private void ParmChanged_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores changes raised before the first refresh completes or while PageRefresh is
            // assigning selections.
            if (init)
            {
                ParmChanged = true;
                // Passing the current BlockIdx saves the rows and redraws the same page. For
                // example, choosing a new source type rebuilds that row's reference and port lists
                // and shows or hides its controls.
                ZnBlock_ZoneBlockIdx(BlockIdx, 0);
            }
        }

        // ****************** Refresh UI ******************************  
        private void PageRefresh()
        {
            // The work is queued on the UI thread, so a refresh requested from the save handler
            // runs only after the save has read every combo.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                init = false;
                for (int i = 0; i < BlockLen; i++)
                {
                    // For example, page 2, slot 3 gives zone index 19, shown as Id 20.
                    int Idx = (BlockIdx * BlockLen) + i;
                    //UI UPDATE
                    Id[i].Text = ((Idx + 1).ToString());
                    Label[i].Text = Zone.ZonePf[Idx].label;
                    DiffSrcType[i].SelectedIndex = (int)Zone.ZonePf[Idx].DiffSrcType;
                    DiffLo[i].SelectedIndex = Zone.ZonePf[Idx].DiffHysLo;
                    DiffHi[i].SelectedIndex = Zone.ZonePf[Idx].DiffHysHi;
                    DiffAlgorithm[i].SelectedIndex = (int)Zone.ZonePf[Idx].DiffAlgorithm;

                    // Slots past the configured zone count, which can occur on the last page, show
                    // a placeholder label and hide every combo.
                    if (Idx >= Env.Dat.max_zones)
                    {
                        Label[i].Text = "Not in Use";
                        DiffSrcType[i].IsVisible = false;
                        DiffSrcRef[i].IsVisible = false;
                        DiffSrcPortRef[i].IsVisible = false;
                        DiffHi[i].IsVisible = false;
                        DiffLo[i].IsVisible = false;
                        DiffAlgorithm[i].IsVisible = false;
                    }
                    else
                    {
                        Label[i].Text = Zone.ZonePf[Idx].label;
                        DiffSrcType[i].IsVisible = true;
                        // A row with no differential source shows only its type combo.
                        if (Zone.ZonePf[Idx].DiffSrcType == Zone.ZnDiffSrcTypeDef.None)
                        {
                            DiffSrcRef[i].IsVisible = false;
                            DiffSrcPortRef[i].IsVisible = false;
                            DiffHi[i].IsVisible = false;
                            DiffLo[i].IsVisible = false;
                            DiffAlgorithm[i].IsVisible = false;
                        }
                        else
                        {
                            DiffSrcRef[i].IsVisible = true;
                            DiffSrcPortRef[i].IsVisible = true;
                            DiffHi[i].IsVisible = true;
                            DiffLo[i].IsVisible = true;
                            DiffAlgorithm[i].IsVisible = true;
                            List<string> Ds = new List<string>();
                            List<string> Ports = new List<string>();
                            // Each branch rebuilds the reference and port lists for its source
                            // type. A stored value outside the list falls back to the first item:
                            // an AuxSr reference of 9 selects Sr1, and the next save writes that
                            // fallback.
                            if (Zone.ZonePf[Idx].DiffSrcType == Zone.ZnDiffSrcTypeDef.AuxSr)
                            {
                                for (int s = 0; s < 8; s++)
                                    Ds.Add("Sr" + (s + 1));
                                DiffSrcRef[i].ItemsSource = Ds;
                                if (Zone.ZonePf[Idx].DiffSrcRef < 8)
                                    DiffSrcRef[i].SelectedIndex = Zone.ZonePf[Idx].DiffSrcRef;
                                else
                                    DiffSrcRef[i].SelectedIndex = 0;
                                for (int s = 0; s < 2; s++)
                                    Ports.Add("Ch" + (s + 1));
                                DiffSrcPortRef[i].ItemsSource = Ports;
                                if (Zone.ZonePf[Idx].DiffSrcPortRef < 2)
                                    DiffSrcPortRef[i].SelectedIndex = Zone.ZonePf[Idx].DiffSrcPortRef;
                                else
                                    DiffSrcPortRef[i].SelectedIndex = 0;
                            }
                            else if (Zone.ZonePf[Idx].DiffSrcType == Zone.ZnDiffSrcTypeDef.IO)
                            {
                                for (int s = 0; s < Core.IO.MaxModule; s++)
                                    Ds.Add("IO" + (s + 1));
                                DiffSrcRef[i].ItemsSource = Ds;
                                // The stored reference is kept only when it is below the monitor
                                // maximum of devices[1]; otherwise IO1 is selected.
                                if (Zone.ZonePf[Idx].DiffSrcRef < devices[1].monitor.Max)
                                    DiffSrcRef[i].SelectedIndex = Zone.ZonePf[Idx].DiffSrcRef;
                                else
                                    DiffSrcRef[i].SelectedIndex = 0;
                                for (int s = 0; s < Core.IO.MaxProbeInput; s++)
                                    Ports.Add("P" + (s + 1));
                                DiffSrcPortRef[i].ItemsSource = Ports;
                                if (Zone.ZonePf[Idx].DiffSrcPortRef < Core.IO.MaxProbeInput)
                                    DiffSrcPortRef[i].SelectedIndex = Zone.ZonePf[Idx].DiffSrcPortRef;
                                else
                                    DiffSrcPortRef[i].SelectedIndex = 0;
                            }
                            else
                            {
                                for (int s = 0; s < Zone.MaxZones; s++)
                                    Ds.Add("Zn" + (s + 1));
                                DiffSrcRef[i].ItemsSource = Ds;
                                // The stored zone reference is kept only when it is below the
                                // configured zone count; otherwise Zn1 is selected.
                                if (Zone.ZonePf[Idx].DiffSrcRef < Env.Dat.max_zones)
                                    DiffSrcRef[i].SelectedIndex = Zone.ZonePf[Idx].DiffSrcRef;
                                else
                                    DiffSrcRef[i].SelectedIndex = 0;
                                for (int s = 0; s < 2; s++)
                                    Ports.Add("Ch" + (s + 1));
                                DiffSrcPortRef[i].ItemsSource = Ports;
                                if (Zone.ZonePf[Idx].DiffSrcPortRef < 2)
                                    DiffSrcPortRef[i].SelectedIndex = Zone.ZonePf[Idx].DiffSrcPortRef;
                                else
                                    DiffSrcPortRef[i].SelectedIndex = 0;
                            }
                        }
                    }
                }
                // This is set again only after every slot has been assigned, so user changes made
                // from this point on are saved.
                init = true;
            }, DispatcherPriority.Normal);
        }

        private void ZnBlock_ZoneBlockIdx(int _Idx, int _BlockItems)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                for (int i = 0; i < BlockLen; i++)
                {
                    // This uses the old BlockIdx, so each row is written to the zone it displays.
                    // BlockIdx must change only after this loop, or one page's values would be
                    // written to another page's zones.
                    int Idx = (BlockIdx * BlockLen) + i;
                    // A combo with no selection (-1) leaves that field unchanged. Hidden rows are
                    // still written from whatever their combos currently hold.
                    if (DiffSrcType[i].SelectedIndex != -1) Zone.ZonePf[Idx].DiffSrcType = (Zone.ZnDiffSrcTypeDef)(byte)DiffSrcType[i].SelectedIndex;
                    if (DiffSrcRef[i].SelectedIndex != -1) Zone.ZonePf[Idx].DiffSrcRef = DiffSrcRef[i].SelectedIndex;
                    if (DiffSrcPortRef[i].SelectedIndex != -1) Zone.ZonePf[Idx].DiffSrcPortRef = DiffSrcPortRef[i].SelectedIndex;
                    if (DiffLo[i].SelectedIndex != -1) Zone.ZonePf[Idx].DiffHysLo = DiffLo[i].SelectedIndex;
                    if (DiffHi[i].SelectedIndex != -1) Zone.ZonePf[Idx].DiffHysHi = DiffHi[i].SelectedIndex;
                    if (DiffAlgorithm[i].SelectedIndex != -1) Zone.ZonePf[Idx].DiffAlgorithm = (Zone.DiffAlgorithmDef)(byte)DiffAlgorithm[i].SelectedIndex;
                }
                // Switches page; the queued refresh then reloads the rows from the new page's
                // profiles.
                BlockIdx = _Idx;
                PageRefresh();
            }, DispatcherPriority.Normal);
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
