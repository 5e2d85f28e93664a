/*
 * Handles selection changes from the PV configuration page's selector controls by copying each new
 * SelectedIndex into the shared configuration object cfg. Every selection handler follows the same
 * steps: it ignores events until initialized is true, compares the stored value with the control's
 * index, and only when they differ writes the new value, sets ParameterChanged and calls
 * PageRefresh. Per-link reference and flow settings sit in cfg.LL, addressed by PVModuleIdx,
 * PVChannelIdx and PvLLIdx. Channel-wide switch settings sit in cfg.Pv, addressed by module and
 * channel, and the module type is addressed by module alone. Two click handlers move to other
 * screens, and two helpers read grid positions of named text blocks.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using static Core.Device;
using static Core.PV;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.PV
{
    public partial class Config : UserControl
    {
        /// <summary>
        /// Both sides are cast to byte, so the comparison uses the enum's numeric value. The index
        /// is then stored as that value, so selecting index 3 stores RefTypeDef value 3.
        /// </summary>
        private void ComboBox_RefLo_Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Until initialized is true, any selection event leaves cfg and ParameterChanged
            // untouched.
            if (initialized == true)
            {
                // The write happens only on a difference, so an event that reports the already
                // stored index does not set ParameterChanged or trigger another PageRefresh.
                if ((byte)cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefLoType != (byte)ComboBox_RefLo_Type.SelectedIndex)
                {
                    cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefLoType = (RefTypeDef)(byte)ComboBox_RefLo_Type.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }
        /// <summary>
        /// The index is narrowed to sbyte both for the comparison and for the store, so the two
        /// always agree. For example, index 5 stores RefHi = 5.
        /// </summary>
        private void NumericUpDown_RefHi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefHi != (sbyte)NumericUpDown_RefHi.SelectedIndex)
                {
                    cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefHi = (sbyte)NumericUpDown_RefHi.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }
        private void NumericUpDown_RefLo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefLo != (sbyte)NumericUpDown_RefLo.SelectedIndex)
                {
                    cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefLo = (sbyte)NumericUpDown_RefLo.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }
        /// <summary>
        /// The port and index handlers store SelectedIndex as an int without any cast.
        /// </summary>
        private void ComboBox_RefSourcePort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefIdxPort != ComboBox_RefSourcePort.SelectedIndex)
                {
                    cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefIdxPort = ComboBox_RefSourcePort.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }
        private void ComboBox_RefSourceIdx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefIdx != ComboBox_RefSourceIdx.SelectedIndex)
                {
                    cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefIdx = ComboBox_RefSourceIdx.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }
        /// <summary>
        /// The reference source is stored as an IOPvRefDef through a byte cast, in the same way as
        /// RefLoType.
        /// </summary>
        private void ComboBox_RefSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if ((byte)cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].Ref != (byte)ComboBox_RefSource.SelectedIndex)
                {
                    cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].Ref = (IOPvRefDef)(byte)ComboBox_RefSource.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }

        /// <summary>
        /// The flow handlers repeat the reference handlers' pattern, but they write the OutputRef,
        /// FlowLo, FlowHi, OutputRefIOPort and OutputRefIdx fields of the same cfg.LL entry.
        /// </summary>
        private void ComboBox_FlowSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if ((byte)cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputRef != (byte)ComboBox_FlowSource.SelectedIndex)
                {
                    cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputRef = (IOPvOutputDef)(byte)ComboBox_FlowSource.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }
        private void NumericUpDown_FlowLo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowLo != (sbyte)NumericUpDown_FlowLo.SelectedIndex)
                {
                    cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowLo = (sbyte)NumericUpDown_FlowLo.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }
        private void NumericUpDown_FlowHi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowHi != (sbyte)NumericUpDown_FlowHi.SelectedIndex)
                {
                    cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowHi = (sbyte)NumericUpDown_FlowHi.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }
        private void ComboBox_FlowSourcePort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputRefIOPort != ComboBox_FlowSourcePort.SelectedIndex)
                {
                    cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputRefIOPort = ComboBox_FlowSourcePort.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }
        private void ComboBox_FlowSourceIdx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if (cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputRefIdx != ComboBox_FlowSourceIdx.SelectedIndex)
                {
                    cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputRefIdx = ComboBox_FlowSourceIdx.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }

        /// <summary>
        /// The switch settings live in cfg.Pv, indexed only by module and channel, so they do not
        /// depend on PvLLIdx and apply to the whole channel.
        /// </summary>
        private void ComboBox_PV_Switch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if ((byte)cfg.Pv[PVModuleIdx, PVChannelIdx].Switch != (byte)ComboBox_PV_Switch.SelectedIndex)
                {
                    cfg.Pv[PVModuleIdx, PVChannelIdx].Switch = (SwitchDef)(byte)ComboBox_PV_Switch.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }
        private void ComboBox_Switch_IdxIdx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if (cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx != ComboBox_Switch_IdxIdx.SelectedIndex)
                {
                    cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx = ComboBox_Switch_IdxIdx.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }
        private void ComboBox_Switch_Idx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if (cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdx != ComboBox_Switch_Idx.SelectedIndex)
                {
                    cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdx = ComboBox_Switch_Idx.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }
        /// <summary>
        /// This handler changes which cfg.LL entry the reference and flow handlers address rather
        /// than changing cfg itself. After it runs, later edits go to the newly selected primary or
        /// secondary entry. It still sets ParameterChanged, even though no configuration value
        /// changed.
        /// </summary>
        private void ComboBoxSwitchPriSecSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                if (PvLLIdx != comboBoxSwitchPriSecSelection.SelectedIndex)
                {
                    PvLLIdx = comboBoxSwitchPriSecSelection.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }

        private void comboBoxModuleTypeSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized == true)
            {
                // The control is taken from sender instead of a named field, so this handler
                // assumes it is attached only to a ComboBox.
                ComboBox s = (ComboBox)sender;
                if (s.SelectedIndex != (int)cfg.ModuleType[PVModuleIdx])
                {
                    // The module type is indexed by module only, so one change affects every
                    // channel of PVModuleIdx.
                    cfg.ModuleType[PVModuleIdx] = (Id_PV)s.SelectedIndex;
                    ParameterChanged = true;
                    PageRefresh();
                }
            }
        }

        /// <summary>
        /// This replaces the content of MainWindow.BaseGrid with a new Status screen.
        /// </summary>
        private void PVStatus_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Status());
        }
        private void HtUpSeq_Click(object sender, RoutedEventArgs e)
        {
            // The current module and channel are copied into the Ht fields before the new screen
            // is constructed, so anything that reads them during construction sees the current
            // selection.
            PVModuleIdxHt = PVModuleIdx;
            PVChannelIdxHt = PVChannelIdx;
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new ScreedHtUp.Config());
        }
        /// <summary>
        /// Returns the grid row just below the named TextBlock. A label in row 2 gives 3.
        /// </summary>
        private int _Row(string label)
        {
            TextBlock C = this.FindControl<TextBlock>(label);
            return Grid.GetRow(C) + 1;
        }
        /// <summary>
        /// Returns the named TextBlock's grid column unchanged, unlike _Row, which adds one.
        /// </summary>
        private int _Col(string label)
        {
            TextBlock C = this.FindControl<TextBlock>(label);
            return Grid.GetColumn(C);
        }
    }
}
