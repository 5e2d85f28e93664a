/*
 * Edits one PV channel's settings and one of its load-line entries in the shared Core.PV.cfg
 * tables. The entry is picked by a module index, a channel index and a load-line index. Most
 * handlers do nothing until initialized is true. After that, each copies its control's value into
 * the table only when it differs, sets ParameterChanged and calls PageRefresh. Changing the module
 * or channel sends the load line back to 0 and moves emulation through Core.PV.SetEmulationIdx.
 * Heartbeats are sent to the UI thread to run UpdateStatus. Exit unhooks the heartbeat, commits
 * any edits, turns emulation off and removes the control from the Grid held in Tag.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Core;
using Avalonia.Media;
using Avalonia.Threading;
using Utils;
using Avalonia.Controls.Primitives;
using Avalonia.Collections;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.PV;

public partial class Config : UserControl
{
	#region Main init
	/// <summary>
	/// Gate checked by the edit and selection handlers, so events raised while controls are being
	/// filled do not write back into Core.PV.cfg; PictureBox_Graph_Click, Exit_Click, Heartbeat and
	/// the label update in CheckBox_CalTapped ignore it.
	/// </summary>
	bool initialized = false;
	/// <summary>
	/// Set by every accepted edit. Exit_Click reads it to decide whether to rebuild the Modbus
	/// master device at index 4 and set IsfileWriteReq; toggling emulation does not set it.
	/// </summary>
	bool ParameterChanged = false;
	/// <summary>
	/// The module and channel indices are the first two indices into both cfg.Pv and cfg.LL.
	/// </summary>
	int PVModuleIdx;
	int PVChannelIdx;
	/// <summary>
	/// Third index into cfg.LL, choosing the load line; it returns to 0 whenever the module or
	/// channel changes.
	/// </summary>
	int PvLLIdx;
	public Config()
	{
		InitializeComponent();
	}
	/// <summary>
	/// Stores the selection indices and flags before InitializeComponent runs, so they are already
	/// in place when the control tree is built.
	/// </summary>
	public Config(Core.Module.Id _ModuleId, bool IsSheet = false, bool IsPdf = false, int PvIdx = 0, int PvChIdx = 0, int LLIdx = 0)
	{
		_IsSheet = IsSheet;
		_IsPdf = IsPdf;
		PVModuleIdx = PvIdx;
		PVChannelIdx = PvChIdx;
		PvLLIdx = LLIdx;
		ModuleId = _ModuleId;
		InitializeComponent();
	}
	#endregion Main init

	#region Pageupdate

	private void PVModule_BlockIdxIdxChanged(int Idx, int BlockItems)
	{
		if (initialized)
		{
			PVModuleIdx = Idx;
			PvLLIdx = 0;
			comboBoxSwitchPriSecSelection.SelectedIndex = PvLLIdx;
			Core.PV.SetEmulationIdx(PVModuleIdx, PVChannelIdx);
			PageRefresh();
		}
	}
	private void PvChBlk_BlockIdxIdxChanged(int Idx, int BlockItems)
	{
		if (initialized)
		{
			PVChannelIdx = Idx;
			PvLLIdx = 0;
			comboBoxSwitchPriSecSelection.SelectedIndex = PvLLIdx;
			Core.PV.SetEmulationIdx(PVModuleIdx, PVChannelIdx);
			PageRefresh();
		}
	}
	/// <summary>
	/// Writes the label on every key release, so it follows each keystroke. Any key, even one that
	/// leaves the text unchanged, marks the page as changed.
	/// </summary>
	private void PVChLabel_KeyUp(object sender, Avalonia.Input.KeyEventArgs e)
	{
		if (initialized)
		{
			Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Label = (sender as TextBox).Text;
			ParameterChanged = true;
		}
	}
	/// <summary>
	/// Two-way toggle: Flow_Valve becomes PSI_DAC, and any other value, PSI_DAC included, becomes
	/// Flow_Valve. It is not gated by initialized.
	/// </summary>
	private void PictureBox_Graph_Click(Object sender, RoutedEventArgs e)
	{
		if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].GraphType == Core.PV.GraphTypeDef.Flow_Valve) Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].GraphType = Core.PV.GraphTypeDef.PSI_DAC;
		else Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].GraphType = Core.PV.GraphTypeDef.Flow_Valve;
		ParameterChanged = true;
		PageRefresh();
		return;
	}
	/// <summary>
	/// The heartbeat is unhooked first, so later ticks stop queuing UpdateStatus for a control that
	/// is being removed. Tag must hold the parent Grid, otherwise the cast gives null and the
	/// removal throws.
	/// </summary>
	private void Exit_Click(Object sender, RoutedEventArgs e)
	{
		Core.Modules.EvHeartbeat -= Heartbeat;
		if (ParameterChanged)
		{
			Core.ModbusMaster.devices[4].Build();
			Core.PV.module.IsfileWriteReq = true;
		}
		// Emulation is switched off on every exit, whether or not anything was edited.
		Core.PV.Emulate = false;
		(Tag as Grid).Children.Remove(this);
	}
	/// <summary>
	/// Sending the call through Dispatcher.UIThread lets UpdateStatus touch controls whatever
	/// thread raises EvHeartbeat. InvokeAsync queues the work and returns without waiting for it.
	/// </summary>
	private void Heartbeat()
	{
		Dispatcher.UIThread.InvokeAsync(delegate
		{
			UpdateStatus();
		}, DispatcherPriority.Normal);
	}
	/// <summary>
	/// Pattern shared by the checkbox handlers: compare first, then write, so setting a checkbox
	/// back to its stored value marks nothing as changed. Enabling also stamps ModuleId onto the
	/// channel entry.
	/// </summary>
	private void CheckBox_Enable_Tapped(object sender, RoutedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Enable != CheckBox_Enable.IsChecked.Value)
			{
				Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].Enable = CheckBox_Enable.IsChecked.Value;
				Core.PV.cfg.Pv[PVModuleIdx, PVChannelIdx].ModuleId = ModuleId;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	private void CheckBox_DACHi_Cutoff_EnableTapped(object sender, RoutedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi_Cutoff_Enable != CheckBox_DACHi_Cutoff_Enable.IsChecked.Value)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi_Cutoff_Enable = CheckBox_DACHi_Cutoff_Enable.IsChecked.Value;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	private void CheckBox_DACLo_Cutoff_EnableTapped(object sender, RoutedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo_Cutoff_Enable != CheckBox_DACLo_Cutoff_Enable.IsChecked.Value)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo_Cutoff_Enable = CheckBox_DACLo_Cutoff_Enable.IsChecked.Value;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	/// <summary>
	/// Emulate is runtime state, not stored configuration, so ParameterChanged is left alone.
	/// </summary>
	private void CheckBox_EmulateTapped(object sender, RoutedEventArgs e)
	{
		if (initialized)
		{
			Core.PV.Emulate = CheckBox_Emulate.IsChecked.Value;
			PageRefresh();
		}
	}
	private void CheckBox_EnablFlowTapped(object sender, RoutedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowEnable != CheckBox_EnablFlow.IsChecked.Value)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].FlowEnable = CheckBox_EnablFlow.IsChecked.Value;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	/// <summary>
	/// After OutputDP is stored, the NtLowLimit handler is reused to reload the low DAC combos.
	/// That call also performs the PageRefresh, so this handler has none of its own.
	/// </summary>
	private void CheckBox_OutputDPTapped(object sender, RoutedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputDP != CheckBox_OutputDP.IsChecked.Value)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].OutputDP = CheckBox_OutputDP.IsChecked.Value;
				CheckBox_NtLowLimitTapped(null, null);
				ParameterChanged = true;
			}
		}
	}
	/// <summary>
	/// The NtLowLimit checkbox chooses which fields the DACLo and DACLoDP combos edit. Checked
	/// shows DACDACLo_NtV and DACDACLo_NtVDP with the label "Max". Unchecked shows DACLo and
	/// DACLoDP with "Max/Min". Setting SelectedIndex fires their SelectionChanged handlers, which
	/// read this same checkbox and find the value equal, so nothing is written back.
	/// </summary>
	private void CheckBox_NtLowLimitTapped(object sender, RoutedEventArgs e)
	{
		if (initialized)
		{
			if (CheckBox_NtLowLimit.IsChecked == true)
			{
				LabelDACHiLo.Text = "Max";
				NumericUpDown_DACLo.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACDACLo_NtV;
				NumericUpDown_DACLoDP.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACDACLo_NtVDP;
			}
			else
			{
				LabelDACHiLo.Text = "Max/Min";
				NumericUpDown_DACLo.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo;
				NumericUpDown_DACLoDP.SelectedIndex = Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLoDP;
			}
			PageRefresh();
		}
	}
	/// <summary>
	/// The refresh waits for initialized, but the DAC label is updated on every tap. FindControl
	/// looks it up by name, and it reads "Cal Max/Min" while Cal is checked.
	/// </summary>
	private void CheckBox_CalTapped(object sender, RoutedEventArgs e)
	{
		if (initialized)
		{
			PageRefresh();
		}
		var ltx = this.FindControl<TextBlock>("LabelDAC_MaxMin");
		if (CheckBox_Cal.IsChecked == true) ltx.Text = "Cal Max/Min";
		else ltx.Text = "DAC Max/Min";
	}
	private void CheckBox_RevereseDACForColdWaterTapped(object sender, RoutedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RevereseDACForColdWater != CheckBox_RevereseDACForColdWater.IsChecked.Value)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RevereseDACForColdWater = CheckBox_RevereseDACForColdWater.IsChecked.Value;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	private void CheckBox_EnableOverrideDewPoint_Tapped(object sender, RoutedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EnableOverrideDewPoint != CheckBox_EnableOverrideDewPoint.IsChecked.Value)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EnableOverrideDewPoint = CheckBox_EnableOverrideDewPoint.IsChecked.Value;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	private void CheckBox_EnableDACZnHt_Tapped(object sender, RoutedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EnableDACZnHt != CheckBox_EnableDACZnHt.IsChecked.Value)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EnableDACZnHt = CheckBox_EnableDACZnHt.IsChecked.Value;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	private void CheckBox_EnableDACZnCl_Tapped(object sender, RoutedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EnableDACZnCl != CheckBox_EnableDACZnCl.IsChecked.Value)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EnableDACZnCl = CheckBox_EnableDACZnCl.IsChecked.Value;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	private void CheckBox_EnableOverrideRH_Tapped(object sender, RoutedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EnableOverrideRH != CheckBox_EnableOverrideRH.IsChecked.Value)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].EnableOverrideRH = CheckBox_EnableOverrideRH.IsChecked.Value;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	/// <summary>
	/// In the cutoff combos the SelectedIndex is itself the stored value, narrowed to sbyte; e.g.
	/// index 12 stores 12 in DACLo_CutoffDP.
	/// </summary>
	private void NumericUpDown_DACLoDPCutoff_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo_CutoffDP != (sbyte)NumericUpDown_DACLoDPCutoff.SelectedIndex)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo_CutoffDP = (sbyte)NumericUpDown_DACLoDPCutoff.SelectedIndex;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	private void NumericUpDown_DACHiDPCutoff_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi_CutoffDP != (sbyte)NumericUpDown_DACHiDPCutoff.SelectedIndex)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi_CutoffDP = (sbyte)NumericUpDown_DACHiDPCutoff.SelectedIndex;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	private void NumericUpDown_DACLoCutoff_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo_Cutoff != (sbyte)NumericUpDown_DACLoCutoff.SelectedIndex)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo_Cutoff = (sbyte)NumericUpDown_DACLoCutoff.SelectedIndex;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	private void NumericUpDown_DACHiCutoff_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi_Cutoff != (sbyte)NumericUpDown_DACHiCutoff.SelectedIndex)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi_Cutoff = (sbyte)NumericUpDown_DACHiCutoff.SelectedIndex;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	/// <summary>
	/// The branch follows NtLowLimit, so this combo writes the same field that
	/// CheckBox_NtLowLimitTapped loaded into it.
	/// </summary>
	private void NumericUpDown_DACLoDP_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (initialized)
		{
			if (CheckBox_NtLowLimit.IsChecked == true)
			{
				if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACDACLo_NtVDP != (sbyte)NumericUpDown_DACLoDP.SelectedIndex)
				{
					Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACDACLo_NtVDP = (sbyte)NumericUpDown_DACLoDP.SelectedIndex;
					ParameterChanged = true;
					PageRefresh();
				}
			}
			else
			{
				if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLoDP != (sbyte)NumericUpDown_DACLoDP.SelectedIndex)
				{
					Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLoDP = (sbyte)NumericUpDown_DACLoDP.SelectedIndex;
					ParameterChanged = true;
					PageRefresh();
				}
			}
		}
	}
	private void NumericUpDown_DACHiDP_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHiDP != (sbyte)NumericUpDown_DACHiDP.SelectedIndex)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHiDP = (sbyte)NumericUpDown_DACHiDP.SelectedIndex;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	/// <summary>
	/// Same split as the DP handler: checked writes DACDACLo_NtV, unchecked writes DACLo, each only
	/// when the new index differs from what is stored.
	/// </summary>
	private void NumericUpDown_DACLo_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (initialized)
		{
			if (CheckBox_NtLowLimit.IsChecked == true)
			{
				if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACDACLo_NtV != (sbyte)NumericUpDown_DACLo.SelectedIndex)
				{
					Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACDACLo_NtV = (sbyte)NumericUpDown_DACLo.SelectedIndex;
					ParameterChanged = true;
					PageRefresh();
				}
			}
			else
			{
				if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo != (sbyte)NumericUpDown_DACLo.SelectedIndex)
				{
					Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACLo = (sbyte)NumericUpDown_DACLo.SelectedIndex;
					ParameterChanged = true;
					PageRefresh();
				}
			}
		}
	}
	private void NumericUpDown_DACHi_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi != (sbyte)NumericUpDown_DACHi.SelectedIndex)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACHi = (sbyte)NumericUpDown_DACHi.SelectedIndex;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	/// <summary>
	/// Reads CalLo rather than the sender's own combo, so it writes DACMinCalOffset exactly as
	/// CalLo_SelectionChanged does.
	/// </summary>
	private void NumericUpDown_DAC_Min_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACMinCalOffset != (sbyte)(CalLo.SelectedIndex - 50))
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACMinCalOffset = (sbyte)(CalLo.SelectedIndex - 50);
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	/// <summary>
	/// Reads CalHi, so it writes DACMaxCalOffset exactly as CalHi_SelectionChanged does.
	/// </summary>
	private void NumericUpDown_DAC_Max_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACMaxCalOffset != (sbyte)(CalHi.SelectedIndex - 50))
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACMaxCalOffset = (sbyte)(CalHi.SelectedIndex - 50);
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	/// <summary>
	/// The calibration combos are centred on index 50, and the stored offset is SelectedIndex minus
	/// 50: index 0 gives -50, 50 gives 0, and 53 gives +3.
	/// </summary>
	private void CalLo_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACMinCalOffset != (sbyte)(CalLo.SelectedIndex - 50))
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACMinCalOffset = (sbyte)(CalLo.SelectedIndex - 50);
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	/// <summary>
	/// Same offset rule for the high end; e.g. index 45 stores -5 in DACMaxCalOffset.
	/// </summary>
	private void CalHi_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACMaxCalOffset != (sbyte)(CalHi.SelectedIndex - 50))
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].DACMaxCalOffset = (sbyte)(CalHi.SelectedIndex - 50);
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	/// <summary>
	/// The index is cast through byte to RefTypeDef, so the combo's item order must match the
	/// enum's numeric values; index 2 selects (RefTypeDef)2.
	/// </summary>
	private void ComboBox_RefHi_Type_SelectionChanged(object? sender, SelectionChangedEventArgs e)
	{
		if (initialized)
		{
			if (Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefHiType != (Core.PV.RefTypeDef)(byte)ComboBox_RefHi_Type.SelectedIndex)
			{
				Core.PV.cfg.LL[PVModuleIdx, PVChannelIdx, PvLLIdx].RefHiType = (Core.PV.RefTypeDef)(byte)ComboBox_RefHi_Type.SelectedIndex;
				ParameterChanged = true;
				PageRefresh();
			}
		}
	}
	#endregion Pageupdate

	#region UserControls
	/// <summary>
	/// These fields start as default-constructed controls, and the handlers read their
	/// SelectedIndex or IsChecked directly as the stored values.
	/// </summary>
	ComboBox comboBoxModuleTypeSelection = new ComboBox();
	ComboBox ComboBox_PV_Switch = new ComboBox();
	ComboBox comboBoxSwitchPriSecSelection = new ComboBox();
	ComboBox ComboBox_Switch_Idx = new ComboBox();
	ComboBox ComboBox_Switch_IdxIdx = new ComboBox();
	ComboBox ComboBox_FlowSource = new ComboBox();
	ComboBox ComboBox_FlowSourceIdx = new ComboBox();
	ComboBox ComboBox_FlowSourcePort = new ComboBox();
	ComboBox NumericUpDown_FlowHi = new ComboBox();
	ComboBox NumericUpDown_FlowLo = new ComboBox();
	ComboBox NumericUpDown_DACHi = new ComboBox();
	ComboBox NumericUpDown_DACLo = new ComboBox();
	ComboBox NumericUpDown_DACHiDP = new ComboBox();
	ComboBox NumericUpDown_DACLoDP = new ComboBox();
	ComboBox NumericUpDown_DACHiCutoff = new ComboBox();
	ComboBox NumericUpDown_DACLoCutoff = new ComboBox();
	ComboBox NumericUpDown_DACHiDPCutoff = new ComboBox();
	ComboBox NumericUpDown_DACLoDPCutoff = new ComboBox();
	ComboBox NumericUpDown_DAC_Max = new ComboBox();
	ComboBox NumericUpDown_DAC_Min = new ComboBox();
	ComboBox NumericUpDown_RefLo = new ComboBox();
	ComboBox NumericUpDown_RefHi = new ComboBox();
	ComboBox ComboBox_RefLo_Type = new ComboBox();
	ComboBox ComboBox_RefHi_Type = new ComboBox();
	ComboBox ComboBox_RefSource = new ComboBox();
	ComboBox ComboBox_RefSourceIdx = new ComboBox();
	ComboBox ComboBox_RefSourcePort = new ComboBox();
	ComboBox CalHi = new ComboBox();
	ComboBox CalLo = new ComboBox();
	CheckBox CheckBox_DACHi_Cutoff_Enable = new CheckBox();
	CheckBox CheckBox_DACLo_Cutoff_Enable = new CheckBox();
	CheckBox CheckBox_Emulate = new CheckBox();
	CheckBox CheckBox_EnablFlow = new CheckBox();
	CheckBox CheckBox_OutputDP = new CheckBox();
	CheckBox CheckBox_NtLowLimit = new CheckBox();
	CheckBox CheckBox_Cal = new CheckBox();
	CheckBox CheckBox_RevereseDACForColdWater = new CheckBox();
	CheckBox CheckBox_EnableOverrideRH = new CheckBox();
	CheckBox CheckBox_EnableOverrideDewPoint = new CheckBox();
	CheckBox CheckBox_EnableDACZnHt = new CheckBox();
	CheckBox CheckBox_EnableDACZnCl = new CheckBox();
	/// <summary>
	/// The fields below have no initialiser and stay null until they are assigned.
	/// </summary>
	Grid BaseGrid;
	TextBlock ErrMsg;
	TextBlock ErrMsgPVComms;
	TextBlock ErrMsgIOComms;
	Slider RefEmul;
	Slider FlowEmul;
	TextBlock Label_PV_LoadLine;
	TextBlock LabelDACHiLoCutoff;
	TextBlock LabelDACHiDPCutoff;
	TextBlock LabelDACLoDPCutoff;
	TextBlock Label_Flow;
	TextBlock Label_FlowHiLo;
	TextBlock Label_FlowSource;
	TextBlock LabelDACHiDP;
	TextBlock LabelDACLoDP;
	TextBlock LabelDACHiLo;
	TextBlock FlowMsg;
	TextBlock ReferenceMsg;
	TextBlock HeaderLoadLine;
	TextBlock OutputMsg;
	TextBox PVChLabel;
	Image Graph;
	CheckBox CheckBox_Enable = new CheckBox();
	/// <summary>
	/// Written into the channel entry whenever its Enable flag is changed.
	/// </summary>
	Core.Module.Id ModuleId;
	Image CtrlsCover;
	Button HtUpSeq;
	Block PvChBlk;
	/// <summary>
	/// Display flags taken from the constructor.
	/// </summary>
	private bool _IsSheet;
	private bool _IsPdf;
	#endregion UserControls
}
