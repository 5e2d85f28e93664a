/*
 * Refreshes the PV configuration page from the shared Core.PV.cfg tables for the selected module,
 * channel and LL slot (PVModuleIdx, PVChannelIdx, PvLLIdx). PageRefresh rebuilds the channel
 * blocks, switch, reference, DAC, calibration, flow and emulation controls in that order, and
 * calls RefreshReferenceHiLo once the reference source controls are set. The refresh also writes
 * back to the shared config in a few places: it forces Switch to None for Apg_Pvs pages, clamps
 * EmulRefInput, and passes cfg fields by reference to Utils.UI.ComboBoxRefresh. The initialized
 * flag is false for the whole refresh and becomes true only on its last line.
 */
using Avalonia;
using Avalonia.Controls;
using Core;
using Utils;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.PV
{
    public partial class Config : UserControl
    {
        /// <summary>
        /// Reads cfg and writes UI state, with validation messages going to ErrMsg. ErrMsg is
        /// cleared first and then holds only the last message assigned, so a later check overwrites
        /// an earlier one. For example, the external sensor warning in the flow section is replaced
        /// if the emulation range check also fails.
        /// </summary>
        private void PageRefresh()
        {
            // Stays false until the final line, so it is false while the controls below are being
            // assigned; if the method throws partway, it is left false.
            initialized = false;
            ErrMsg.Text = "";

            // One pass per channel of the current module sets each channel block's enabled state
            // and caption.
            for (var i = 0; i < Core.PV.MaxPvChPerModule; i++)
            {
                // A channel is locked only when it is both enabled and owned by a different module
                // id. Its caption then names the owning module, not this page's. Example: page
                // ModuleId Apg_Pvs, channel 0 enabled under Apg_Pva gives a disabled block
                // labelled "Ch#1-PV-Adv".
                if (ModuleId != Core.PV.cfg.Pv[PVModuleIdx, i].ModuleId && Core.PV.cfg.Pv[PVModuleIdx, i].Enable)
                {
                    PvChBlk.IsEnableSet(i, false);

                    if (Core.PV.cfg.Pv[PVModuleIdx, i].ModuleId == Module.Id.Apg_Pvs)
                    {
                        PvChBlk.BlockContent(i, "Ch#" + (i + 1) + "-PV-Std");
                    }
                    else if (Core.PV.cfg.Pv[PVModuleIdx, i].ModuleId == Module.Id.Apg_Pva)
                    {
                        PvChBlk.BlockContent(i, "Ch#" + (i + 1) + "-PV-Adv");
                    }
                }

                else
                {
                    // Channels that are disabled, or already owned by this page's module, are
                    // editable and captioned with this page's module type. If ModuleId is neither
                    // Apg_Pvs nor Apg_Pva, the caption is left as it was.
                    PvChBlk.IsEnableSet(i, true);


                    if (ModuleId == Module.Id.Apg_Pvs)
                    {
                        PvChBlk.BlockContent(i, "Ch#" + (i + 1) + "-PV-Std");
                    }
                    else if (ModuleId == Module.Id.Apg_Pva)
                    {
                        PvChBlk.BlockContent(i, "Ch#" + (i + 1) + "-PV-Adv");
                    }
                }
            }

            // Uses the same ownership test as the loop, applied to the selected channel. The cover
            // is shown when another module type has already enabled the channel.
            if (Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].ModuleId != ModuleId && Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Enable)
            {
                CtrlsCover.IsVisible = true;
            }
            else
            {
                CtrlsCover.IsVisible = false;
            }

            CheckBox_Enable.IsChecked = Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Enable;
            PVChLabel.Text = Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Label;

            // The standard module variant hides the heat-up sequence and the low-limit checkbox
            // and locks both switch combos.
            if (ModuleId == Module.Id.Apg_Pvs)
            {
                HtUpSeq.IsVisible = false;
                CheckBox_NtLowLimit.IsVisible = false;
                // This writes None into the shared config, not just the UI. As a result, the
                // switch check below always takes the None branch for Apg_Pvs.
                Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Switch = Core.PV.SwitchDef.None;
                ComboBox_PV_Switch.IsEnabled = false; //Installer cannot configure switch
                comboBoxSwitchPriSecSelection.IsEnabled = false;
                comboBoxSwitchPriSecSelection.SelectedIndex = 0;
            }
            else
            {
                HtUpSeq.IsVisible = true;
                CheckBox_NtLowLimit.IsVisible = true;
                ComboBox_PV_Switch.IsEnabled = true;
                comboBoxSwitchPriSecSelection.IsEnabled = true;
            }

            //Check if Switching is configured
            ComboBox_PV_Switch.SelectedIndex = (byte)Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Switch;

            // With no switch configured, both switch index combos are hidden and the
            // primary/secondary selector keeps whatever index it already had.
            if (Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Switch == Core.PV.SwitchDef.None)
            {
                ComboBox_Switch_Idx.IsVisible = false;
                ComboBox_Switch_IdxIdx.IsVisible = false;
            }

            else
            {
                // When a switch is configured, the primary/secondary selector mirrors the current
                // LL slot index.
                comboBoxSwitchPriSecSelection.SelectedIndex = PvLLIdx;

                // The Terminal switch selects a zone and then a SwitchZoneDef value from the enum
                // list.
                if (ComboBox_PV_Switch.SelectedIndex == (byte)Core.PV.SwitchDef.Terminal) //Terminal
                {
                    ComboBox_Switch_Idx.IsVisible = true;
                    ComboBox_Switch_IdxIdx.IsVisible = true;
                    Utils.UI.ComboBoxRefresh(ref ComboBox_Switch_Idx, Core.Zone.ListZones(false, false), ref Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdx); //Zones
                    Utils.UI.ComboBoxRefresh(ref ComboBox_Switch_IdxIdx, Enumeration.GetEnumList<Core.PV.SwitchZoneDef>(), ref Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx);
                }

                else if (ComboBox_PV_Switch.SelectedIndex == (byte)Core.PV.SwitchDef.HiLimit || ComboBox_PV_Switch.SelectedIndex == (byte)Core.PV.SwitchDef.LoLimit)
                {
                    // HiLimit and LoLimit both pick an IO module in the first combo. The second
                    // combo lists relays for HiLimit and analog inputs for LoLimit.
                    ComboBox_Switch_Idx.IsVisible = true;
                    ComboBox_Switch_IdxIdx.IsVisible = true;
                    Utils.UI.ComboBoxRefresh(ref ComboBox_Switch_Idx, Core.IO.ListIO(), ref Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdx);
                    if (ComboBox_PV_Switch.SelectedIndex == (byte)Core.PV.SwitchDef.HiLimit)
                    {
                        Utils.UI.ComboBoxRefresh(ref ComboBox_Switch_IdxIdx, Core.Relay.ListRelay(), ref Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx);
                    }
                    else
                    {
                        Utils.UI.ComboBoxRefresh(ref ComboBox_Switch_IdxIdx, AnaIn.ListAnaInput(), ref Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].SwitchIdxIdx);
                    }
                }

                else//none
                {
                    // Any other switch value hides both index combos.
                    ComboBox_Switch_Idx.IsVisible = false;
                    ComboBox_Switch_IdxIdx.IsVisible = false;
                }
            }

            // Only Forward shows the forward diagram; every other GraphType value shows the
            // inverted one.
            if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].GraphType == Core.PV.GraphTypeDef.Forward)
                Graph.Source = Utils.UI.AssetSource("PV_LL_Forward.bmp");
            else
                Graph.Source = Utils.UI.AssetSource("PV_LL_Inverted.bmp");

            // The combo index is the IOPvRefDef value cast to byte, so the combo's item order must
            // match the enum order.
            ComboBox_RefSource.SelectedIndex = (byte)Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].Ref;

            // The reference source decides which index combos apply. Remote_ExSensor needs a
            // sensor and its channel, Console_Zone needs only a zone, and Local_AI needs an IO
            // module and an analog input. Every other source hides both combos.
            if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].Ref == Core.PV.IOPvRefDef.Remote_ExSensor)
            {
                ComboBox_RefSourceIdx.IsVisible = true;
                Utils.UI.ComboBoxRefresh(ref ComboBox_RefSourceIdx, ExSensor.ListAuxSr(), ref Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefIdx);
                ComboBox_RefSourcePort.IsVisible = true;
                Utils.UI.ComboBoxRefresh(ref ComboBox_RefSourcePort, ExSensor.ListAuxSrCh(), ref Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefIdxPort);
            }

            else if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].Ref == Core.PV.IOPvRefDef.Console_Zone) //zone
            {
                ComboBox_RefSourceIdx.IsVisible = true;
                Utils.UI.ComboBoxRefresh(ref ComboBox_RefSourceIdx, Core.Zone.ListZones(false, false), ref Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefIdx);
                ComboBox_RefSourcePort.IsVisible = false;
            }

            else if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].Ref == Core.PV.IOPvRefDef.Local_AI) //Analog in
            {
                ComboBox_RefSourceIdx.IsVisible = true;
                Utils.UI.ComboBoxRefresh(ref ComboBox_RefSourceIdx, Core.IO.ListIO(), ref Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefIdx);
                ComboBox_RefSourcePort.IsVisible = true;
                Utils.UI.ComboBoxRefresh(ref ComboBox_RefSourcePort, AnaIn.ListAnaInput(), ref Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefIdxPort);
            }

            else
            {
                ComboBox_RefSourceIdx.IsVisible = false;
                ComboBox_RefSourcePort.IsVisible = false;
            }

            // Runs after the reference source has been applied, because it branches on the same
            // Ref value to decide how the Hi/Lo limits are shown.
            RefreshReferenceHiLo();

            NumericUpDown_DACHiDPCutoff.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi_CutoffDP;
            NumericUpDown_DACHiCutoff.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi_Cutoff;
            NumericUpDown_DACLoDPCutoff.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo_CutoffDP;
            NumericUpDown_DACLoCutoff.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo_Cutoff;
            // The shared cutoff label is shown when either cutoff is enabled. The
            // non-short-circuit | evaluates both flags but gives the same result as ||.
            LabelDACHiLoCutoff.IsVisible = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi_Cutoff_Enable | Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo_Cutoff_Enable;
            NumericUpDown_DACHiCutoff.IsVisible = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi_Cutoff_Enable;

            // A decimal-part cutoff spinner is shown only when its cutoff is enabled and OutputDP
            // is also set.
            if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi_Cutoff_Enable)
            {
                LabelDACHiDPCutoff.IsVisible = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputDP;
                NumericUpDown_DACHiDPCutoff.IsVisible = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputDP;
            }
            else
            {
                LabelDACHiDPCutoff.IsVisible = false;
                NumericUpDown_DACHiDPCutoff.IsVisible = false;
            }

            NumericUpDown_DACLoCutoff.IsVisible = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo_Cutoff_Enable;

            if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo_Cutoff_Enable)
            {
                LabelDACLoDPCutoff.IsVisible = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputDP;
                NumericUpDown_DACLoDPCutoff.IsVisible = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputDP;
            }
            else
            {
                LabelDACLoDPCutoff.IsVisible = false;
                NumericUpDown_DACLoDPCutoff.IsVisible = false;
            }

            NumericUpDown_DACHi.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi;
            NumericUpDown_DACHiDP.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHiDP;

            // The checkbox state is read here, not loaded from cfg in this method, so it reflects
            // whatever state the checkbox already had. Checked shows the DACDACLo_NtV pair;
            // unchecked or null shows the normal DACLo pair.
            if (CheckBox_NtLowLimit.IsChecked == true)
            {
                NumericUpDown_DACLo.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACDACLo_NtV;
                NumericUpDown_DACLoDP.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACDACLo_NtVDP;
            }

            else
            {
                NumericUpDown_DACLo.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo;
                NumericUpDown_DACLoDP.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLoDP;
            }

            // The decimal-part spinners and labels for DAC Hi/Lo are visible exactly when OutputDP
            // is set.
            if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputDP)
            {
                LabelDACHiDP.IsVisible = true;
                LabelDACLoDP.IsVisible = true;
                NumericUpDown_DACHiDP.IsVisible = true;
                NumericUpDown_DACLoDP.IsVisible = true;
            }
            else
            {
                LabelDACHiDP.IsVisible = false;
                LabelDACLoDP.IsVisible = false;
                NumericUpDown_DACHiDP.IsVisible = false;
                NumericUpDown_DACLoDP.IsVisible = false;
            }

            // The checkboxes are loaded from cfg after their dependent controls' visibility has
            // been decided from the same cfg flags, so both agree.
            CheckBox_DACHi_Cutoff_Enable.IsChecked = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi_Cutoff_Enable;
            CheckBox_DACLo_Cutoff_Enable.IsChecked = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo_Cutoff_Enable;
            CheckBox_OutputDP.IsChecked = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputDP;
            CheckBox_RevereseDACForColdWater.IsChecked = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RevereseDACForColdWater;
            CheckBox_EnableDACZnHt.IsChecked = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EnableDACZnHt;
            CheckBox_EnableDACZnCl.IsChecked = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EnableDACZnCl;
            CheckBox_EnablFlow.IsChecked = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowEnable;

            // Only an explicit false shows the raw DAC Max/Min spinners. A null (indeterminate)
            // checkbox falls into the else branch and shows the calibration controls.
            if (CheckBox_Cal.IsChecked == false)
            {
                CalHi.IsVisible = false;
                CalLo.IsVisible = false;
                NumericUpDown_DAC_Max.IsVisible = true;
                NumericUpDown_DAC_Min.IsVisible = true;
            }

            else
            {
                CalHi.IsVisible = true;
                CalLo.IsVisible = true;
                NumericUpDown_DAC_Max.IsVisible = false;
                NumericUpDown_DAC_Min.IsVisible = false;
            }

            // The +50 shift maps a signed calibration offset onto a non-negative list index. For
            // example, offset -50 gives index 0, offset 0 gives 50 and offset +12 gives 62.
            CalHi.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACMaxCalOffset + 50;
            CalLo.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACMinCalOffset + 50;
            NumericUpDown_DAC_Max.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACMax;
            NumericUpDown_DAC_Min.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACMin;

            // DAC Max/Min are shown read-only here whenever they are visible.
            NumericUpDown_DAC_Max.IsEnabled = false;
            NumericUpDown_DAC_Min.IsEnabled = false;

            // The flow section is hidden only when both flow and PortInitHt are disabled for this
            // channel; either one enabled shows it.
            if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowEnable == false && Core.PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].Enable == false)
            {
                Label_Flow.IsVisible = false;
                Label_FlowHiLo.IsVisible = false;
                NumericUpDown_FlowHi.IsVisible = false;
                NumericUpDown_FlowLo.IsVisible = false;
                Label_FlowSource.IsVisible = false;
                ComboBox_FlowSource.IsVisible = false;
                ComboBox_FlowSourceIdx.IsVisible = false;
                ComboBox_FlowSourcePort.IsVisible = false;
            }

            else
            {
                Label_Flow.IsVisible = true;
                Label_FlowHiLo.IsVisible = true;
                NumericUpDown_FlowHi.IsVisible = true;
                NumericUpDown_FlowLo.IsVisible = true;
                Label_FlowSource.IsVisible = true;
                ComboBox_FlowSource.IsVisible = true;
                ComboBox_FlowSourceIdx.IsVisible = true;

                NumericUpDown_FlowHi.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowHi;
                NumericUpDown_FlowLo.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowLo;
                ComboBox_FlowSourcePort.IsVisible = true;
                // The combo index is the IOPvOutputDef value cast to byte, so item order must
                // follow the enum.
                ComboBox_FlowSource.SelectedIndex = (byte)Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputRef;

                // Only Remote_ExSensor and Local_AI repopulate the flow index and port combos. For
                // any other OutputRef, both combos stay visible with their previous contents.
                if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputRef == Core.PV.IOPvOutputDef.Remote_ExSensor)
                {
                    // This is a warning only: the sensor combos are still refreshed from whatever
                    // ExSensor lists return.
                    if (Env.Dat.max_ExSensors == 0)
                    {
                        ErrMsg.Text = "The system has not been configured with external sensors";
                    }

                    Utils.UI.ComboBoxRefresh(ref ComboBox_FlowSourceIdx, ExSensor.ListAuxSr(), ref Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputRefIdx);
                    Utils.UI.ComboBoxRefresh(ref ComboBox_FlowSourcePort, ExSensor.ListAuxSrCh(), ref Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputRefIOPort);
                }

                else if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputRef == Core.PV.IOPvOutputDef.Local_AI) //Analog in
                {
                    Utils.UI.ComboBoxRefresh(ref ComboBox_FlowSourceIdx, Core.IO.ListIO(), ref Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputRefIdx);
                    Utils.UI.ComboBoxRefresh(ref ComboBox_FlowSourcePort, AnaIn.ListAnaInput(), ref Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputRefIOPort);
                }
            }

            // The global Core.PV.Emulate flag follows this checkbox on every refresh. Only an
            // explicit true turns it on; null turns it off.
            if (CheckBox_Emulate.IsChecked == true)
            {
                Core.PV.Emulate = true;
                RefEmul.IsVisible = true;

                // These start as the raw stored limits, which are used as-is for ExSensor,
                // Local_AI and Remote_Node references, matching how RefreshReferenceHiLo displays
                // them.
                int Hi = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefHi;
                int Lo = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefLo;

                // For other sources, each limit resolves independently. ValueFDegC uses the stored
                // value, and any other type uses the zone setpoint from GetZoneLoSp/GetZoneHiSp.
                if ((Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].Ref != Core.PV.IOPvRefDef.Remote_ExSensor &&
                     Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].Ref != Core.PV.IOPvRefDef.Local_AI &&
                     Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].Ref != Core.PV.IOPvRefDef.Remote_Node
                ))
                {
                    if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefLoType == Core.PV.RefTypeDef.ValueFDegC) Lo = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefLo;
                    else Lo = Core.PV.GetZoneLoSp(PVModuleIdx, PVChannelIdx, PvLLIdx);

                    if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefHiType == Core.PV.RefTypeDef.ValueFDegC)
                    {
                        Hi = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefHi;
                    }
                    else
                    {
                        Hi = Core.PV.GetZoneHiSp(PVModuleIdx, PVChannelIdx, PvLLIdx);
                    }
                }

                // Equal limits also fail. For example, Lo = 70 and Hi = 70 sets the message and
                // leaves the slider range unchanged.
                if (Lo >= Hi) ErrMsg.Text = "Reference Low is less than or equal to Reference High.";
                else
                {
                    // The slider range becomes Lo..Hi. A current slider value outside it clamps
                    // the stored EmulRefInput to the nearer bound. Example: Lo 40, Hi 90, slider
                    // value 95 stores 90 and sets the message.
                    RefEmul.Minimum = Lo;
                    RefEmul.Maximum = Hi;

                    if (RefEmul.Value > Hi)
                    {
                        Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EmulRefInput = (sbyte)Hi;
                        ErrMsg.Text = "Reference Input if greater than Reference High.";
                    }
                    else if (RefEmul.Value < Lo)
                    {
                        Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EmulRefInput = (sbyte)Lo;
                        ErrMsg.Text = "Reference Input if less than Reference Low.";
                    }
                }

                // This uses the same condition as the flow section above, so the FlowHi/FlowLo
                // spinner indices used here were just loaded from cfg.
                if ((Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowEnable || Core.PV.cfg.PortInitHt[PVModuleIdx, PVChannelIdx].Enable) )
                {
                    // Hi must be strictly greater than Lo. Equal values produce the error and
                    // leave the flow slider untouched.
                    if (NumericUpDown_FlowHi.SelectedIndex > NumericUpDown_FlowLo.SelectedIndex)
                    {
                        FlowEmul.Maximum = NumericUpDown_FlowHi.SelectedIndex;
                        FlowEmul.Minimum = NumericUpDown_FlowLo.SelectedIndex;
                        FlowEmul.Value = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EmulFlowSrc;
                    }
                    else
                    {
                        ErrMsg.Text = "Flow Max must be greater than Flow Min";
                    }
                }
            }

            else
            {
                // With emulation off, the emulation sliders' ranges and visibility are not
                // touched.
                Core.PV.Emulate = false;
            }

            // The low-limit label is looked up by name, and its visibility follows the low-limit
            // checkbox even when that checkbox itself is hidden.
            var LabelNtLinit = this.FindControl<TextBlock>("LabelNtLinit");
            LabelNtLinit.IsVisible = (bool)CheckBox_NtLowLimit.IsChecked;

            initialized = true;
        }

        /// <summary>
        /// Shows the reference Low/High limits for the current LL slot. For ExSensor, Local_AI and
        /// Remote_Node sources the type combos are hidden and both limits are editable stored
        /// values. For other sources, each limit is shown by its own type. PageRefresh's emulation
        /// range uses the same rules, so the displayed limits match the slider range.
        /// </summary>
        private void RefreshReferenceHiLo()
        {
            if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].Ref == Core.PV.IOPvRefDef.Remote_ExSensor ||
                Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].Ref == Core.PV.IOPvRefDef.Local_AI ||
                Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].Ref == Core.PV.IOPvRefDef.Remote_Node)
            {
                ComboBox_RefLo_Type.IsVisible = false;
                ComboBox_RefHi_Type.IsVisible = false;
                NumericUpDown_RefLo.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefLo;
                NumericUpDown_RefHi.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefHi;
                NumericUpDown_RefLo.IsEnabled = true;
                NumericUpDown_RefHi.IsEnabled = true;
            }

            else
            {
                ComboBox_RefLo_Type.IsVisible = true;
                // ValueFDegC means a typed-in value: the spinner is editable and shows RefLo, and
                // the type combo is forced to index 0.
                if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefLoType == Core.PV.RefTypeDef.ValueFDegC)
                {
                    NumericUpDown_RefLo.IsEnabled = true;
                    NumericUpDown_RefLo.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefLo;
                    ComboBox_RefLo_Type.SelectedIndex = 0;
                }
                else
                {
                    // Any other type follows a zone setpoint: the spinner is disabled, shows
                    // GetZoneLoSp's result, and the combo index is the type cast to byte.
                    NumericUpDown_RefLo.IsEnabled = false;
                    NumericUpDown_RefLo.SelectedIndex = Core.PV.GetZoneLoSp(PVModuleIdx, PVChannelIdx, PvLLIdx);
                    ComboBox_RefLo_Type.SelectedIndex = (byte)Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefLoType;
                }

                ComboBox_RefHi_Type.IsVisible = true;
                // The High limit uses the same rule as Low, independently, so one limit can be a
                // fixed value while the other follows a zone setpoint.
                if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefHiType == Core.PV.RefTypeDef.ValueFDegC)
                {
                    NumericUpDown_RefHi.IsEnabled = true;
                    NumericUpDown_RefHi.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefHi;
                    ComboBox_RefHi_Type.SelectedIndex = 0;
                }
                else
                {
                    NumericUpDown_RefHi.IsEnabled = false;
                    NumericUpDown_RefHi.SelectedIndex = Core.PV.GetZoneHiSp(PVModuleIdx, PVChannelIdx, PvLLIdx);
                    ComboBox_RefHi_Type.SelectedIndex = (byte)Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefHiType;
                }
            }
        }
    }
}
