/*
 * Implements a zone setpoint page that shows the currently selected zone's temperature, setpoint,
 * mode, state texts, screed, differential and humidity lines, override and boost controls, and one
 * button per light assigned to the zone. The constructor builds the mode and boost combo boxes,
 * wires the child controls and subscribes to the module heartbeat, and each heartbeat calls
 * PageRefresh to repaint from the global zone data on the UI thread. The init flag is cleared
 * while a refresh or zone switch writes to controls, so handlers ignore selection changes the code
 * makes itself. A page timer widens the Modbus schedule filter after each user action and narrows
 * it again after 60 idle heartbeats, and closing unsubscribes the heartbeat and removes the page
 * from its parent grid.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using dradetro.UI_UserControls.Zone;
using System;
using System.Collections.Generic;

namespace dradetro.UI_UserControls.Zone
{
	public partial class ZnSetpoint : UserControl
	{
		/// <summary>
		/// Heartbeats since the last user action or zone change; it stops at 60, so the schedule
		/// filter is cleared only once per idle period.
		/// </summary>
		private int PageTimer;
		/// <summary>
		/// False while PageRefresh or a zone switch is writing to controls; the mode and setpoint
		/// handlers return early until it is true.
		/// </summary>
		private bool init;
		private Utils.UI.comboBox ZnMode;
		private TextBlock HrdSP;
		/// <summary>
		/// Flipped on every refresh so the heating/cooling icon is shown and hidden on alternate
		/// heartbeats.
		/// </summary>
		private bool ZnHtClSymFlash = true;
		private ComboBox BoostDuration;
		/// <summary>
		/// Mode names offered for the current zone; their order gives the indexes used by ZnMode.
		/// </summary>
		private List<string> ModeSelections = new List<string>();
		private List<dradetro.UI_UserControls.Generic.ImageButton> Lights;
		public ZnSetpoint()
		{
			this.InitializeComponent();
			int itmSelIdx;
			// The mode list and the current mode's index must exist before the combo box that
			// takes them is created.
			this.ModeSelectionsGet(out this.ModeSelections, out itmSelIdx);
			this.ZnMode = new Utils.UI.comboBox(this.BaseGrid, 7, 3, this.ModeSelections, itmSelIdx, Utils.UI.GridType.IUser);
			this.ZnMode.Width = 180;
			this.ZnMode.selectionChanged += this.ZnMode_SelectionChanged;
			// The boost duration combo starts on the stored DHWBoostTSelIdx of the current zone.
			this.BoostDuration = Utils.UI.ComboBox(7, 13, this.BaseGrid, Utils.UI.ListIdx(6, true, "", "0 min"), new string[] { "IBase", "IUser", "IStd" }, Core.Zone.ZonePf[Core.Zone.ZnIdx].DHWBoostTSelIdx);
			this.BoostDuration.SelectionChanged += this.Duration_SelectionChanged;
			this.ZoneSelect.ZoneSelectionChanged += this.ZoneSelect_ZoneSelectionChanged;
			this.ZoneControls.EvClosing += this.ZoneControls_EvClosing;
			this.ZoneControls.EvHelp += this.ZoneControls_EvHelp;
			// Removed again only in ZoneControls_EvClosing; a new delegate for the same method and
			// target compares equal, so that removal works.
			Core.Modules.EvHeartbeat += new Core.Modules.HeartbeatEventHandler(this.App_Heartbeat);
			// Starts with the schedule filter set to All and the idle count at zero.
			this.ResetPageTimer();
			this.LightsBuild();
			this.PageRefresh();
		}
		// an image button per AduroSmart light of the zone, Tag = the light's index in the Zigbee device list
		private void LightsBuild()
		{
			// Removing the previous buttons first keeps a zone switch from leaving the old zone's
			// lights on the grid.
			if (this.Lights != null)
			{
				foreach (dradetro.UI_UserControls.Generic.ImageButton light in this.Lights)
				{
					this.BaseGrid.Children.Remove(light);
				}
			}
			this.Lights = new List<dradetro.UI_UserControls.Generic.ImageButton>();
			for (int devIdx = 0; devIdx < Core.Zigbee.devices.database.Count; devIdx++)
			{
				if (Core.Zigbee.devices.database[devIdx] is Core.Zigbee.Light_AduroSmart81809 && Core.Zigbee.devices.database[devIdx].device.znIdx == Core.Zone.ZnIdx)
				{
					dradetro.UI_UserControls.Generic.ImageButton light = new dradetro.UI_UserControls.Generic.ImageButton();
					light.Tag = devIdx;
					light.Label1 = Core.Zigbee.devices.database[devIdx].device.FriendlyName;
					light.Label2 = "Light";
					light.EvClick += this.Light_EvClick;
					Grid.SetRow(light, 1);
					// Buttons are laid out five columns wide from column 30, so the first lands at
					// 30, the second at 35 and the third at 40.
					Grid.SetColumn(light, 30 + this.Lights.Count * 5);
					Grid.SetRowSpan(light, 6);
					Grid.SetColumnSpan(light, 5);
					this.BaseGrid.Children.Add(light);
					this.Lights.Add(light);
				}
			}
		}
		private async void Light_EvClick(int devIdx)
		{
			// Only the upper bound of the index captured when the buttons were built is checked
			// before it is used.
			if (devIdx < Core.Zigbee.devices.database.Count)
			{
				// Awaits the device's first registered function with arguments 0, 0 and null.
				await Core.Zigbee.devices.database[devIdx].device.FList[0].deviceFunction.Invoke(0, 0, null);
			}
		}
		private void Duration_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Core.Zone.ZonePf[Core.Zone.ZnIdx].DHWBoostTSelIdx = this.BoostDuration.SelectedIndex;
			// Each step of the selection adds 600 seconds: index 0 gives 600 s and index 2 gives
			// 1800 s.
			Core.Zone.ZonePf[Core.Zone.ZnIdx].AdvanceTimerSecs = 600 * (Core.Zone.ZonePf[Core.Zone.ZnIdx].DHWBoostTSelIdx + 1);
		}
		private void Override_Click(object sender, RoutedEventArgs e)
		{
			Core.Zone.SetStateOverride(Core.Zone.ZnIdx);
			// Repaints so the override label and message reflect the new state at once rather than
			// on the next heartbeat.
			this.PageRefresh();
		}
		private void App_Heartbeat()
		{
			// The count stops at 60, so the filter is set to None only on the heartbeat that
			// reaches 60.
			if (this.PageTimer < 60)
			{
				this.PageTimer++;
				if (this.PageTimer == 60)
				{
					Core.ModbusMaster.SchFilter = Core.ModbusMaster.SchFilterDef.None;
				}
			}
			// The page repaints on every heartbeat whether or not the timer is still running.
			this.PageRefresh();
		}
		private void ResetPageTimer()
		{
			this.PageTimer = 0;
			// Any user action or zone change widens the filter again for the next 60 heartbeats.
			Core.ModbusMaster.SchFilter = Core.ModbusMaster.SchFilterDef.All;
		}
		private void ZoneSelect_ZoneSelectionChanged(int ZnIdx)
		{
			this.ResetPageTimer();
			// Everything on the page reads Core.Zone.ZnIdx, so it must be set before the lists and
			// lights are rebuilt.
			Core.Zone.ZnIdx = ZnIdx;
			// The filter device index is one-based: zone index 0 selects device 1.
			Core.ModbusMaster.SchFilterDevIdx = Core.Zone.ZnIdx + 1;
			// Cleared so that replacing ItemsSource and SelectedIndex does not run
			// ZnMode_SelectionChanged and write a mode to the new zone.
			this.init = false;
			int itmSelIdx;
			this.ModeSelectionsGet(out this.ModeSelections, out itmSelIdx);
			this.ZnMode.ItemsSource = this.ModeSelections;
			this.ZnMode.SelectedIndex = itmSelIdx;
			// The handler is unhooked while the stored index is applied, so AdvanceTimerSecs is
			// not recomputed by the switch itself.
			this.BoostDuration.SelectionChanged -= this.Duration_SelectionChanged;
			this.BoostDuration.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].DHWBoostTSelIdx;
			this.BoostDuration.SelectionChanged += this.Duration_SelectionChanged;
			this.LightsBuild();
			this.PageRefresh();
		}
		private void ZoneControls_EvClosing()
		{
			Core.Modules.EvHeartbeat -= new Core.Modules.HeartbeatEventHandler(this.App_Heartbeat);
			// The filter is cleared on close whatever the idle count was.
			Core.ModbusMaster.SchFilter = Core.ModbusMaster.SchFilterDef.None;
			((Grid)base.Tag).Children.Remove(this);
		}
		private void PageRefresh()
		{
			// The update is posted to the UI thread and this method returns before it runs.
			Dispatcher.UIThread.InvokeAsync(delegate
			{
				string text = null;
				string text2 = null;
				string text3 = null;
				string text4 = null;
				string text5 = null;
				string text6 = null;
				this.init = false;
				// The header shows a one-based zone number: index 2 with label "Hall" gives "Zn3
				// Hall".
				this.ZnHeader.Text = "Zn" + (Core.Zone.ZnIdx + 1).ToString() + " " + Core.Zone.ZonePf[Core.Zone.ZnIdx].label;
				string text7 = Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode.ToString();
				// The selection is only moved when the stored mode differs from what the combo
				// shows.
				if (this.ZnMode.SelectedItem.ToString() != text7)
				{
					this.ZnMode.SelectedIndex = Utils.UI.ListGetIdx(this.ModeSelections, text7);
				}
				Core.Zone.TFmt refTFormatted = Core.Zone.GetRefTFormatted(Core.Zone.ZnIdx, false);
				// Schedule-type zones and zones with a digital input or no sensor show a message
				// instead of a measured temperature.
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.ScheduleTypeZone || Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.DigitalInput || Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.NoSensor)
				{
					this.TypeZoneMessage.IsVisible = true;
					this.ZnT.IsVisible = false;
					this.ZnTDegC.IsVisible = false;
					this.ZnSPDegC.IsVisible = false;
				}
				else
				{
					this.TypeZoneMessage.IsVisible = false;
					this.ZnT.Text = refTFormatted.TStr;
					// The degree unit appears only when the reference reading is valid.
					this.ZnTDegC.IsVisible = refTFormatted.IsValid;
					this.ZnT.IsVisible = true;
					this.ZnSPDegC.IsVisible = true;
				}
				this.ZnSP.Text = Core.Zone.ZonePf[Core.Zone.ZnIdx].sp.ToString();
				// The same zones that hide the temperature also hide the setpoint up and down
				// buttons.
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.ScheduleTypeZone || Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.DigitalInput || Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.NoSensor)
				{
					this.SpInc.IsVisible = false;
					this.SpDec.IsVisible = false;
				}
				else
				{
					this.SpInc.IsVisible = true;
					this.SpDec.IsVisible = true;
				}
				// GetEffectiveSp fills the six status strings, and its bool result controls the
				// visibility of the state texts and the setpoint panel; TxtErr receives text but
				// its visibility is not set here.
				bool zoneBits = Core.Zone.GetEffectiveSp(Core.Zone.ZnIdx, Utils.RTC.Now, out text, out text2, out text3, out text4, out text5, out text6);
				this.ZoneState.Text = text;
				this.TxtHeating.Text = text2;
				this.TxtCooling.Text = text3;
				this.TxtOpt.Text = text4;
				this.TxtGeo.Text = text5;
				this.TxtErr.Text = text6;
				this.ZoneState.IsVisible = zoneBits;
				this.TxtHeating.IsVisible = zoneBits;
				this.TxtCooling.IsVisible = zoneBits;
				this.TxtOpt.IsVisible = zoneBits;
				this.TxtGeo.IsVisible = zoneBits;
				this.ZnSPStackPanel.IsVisible = zoneBits;
				// With an inactive heat/cool state or an invalid reading the icon is hidden;
				// otherwise its image is the HCState name plus ".png".
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].HCState == Core.Zone.ZnHCStateDef.Inactive || !refTFormatted.IsValid)
				{
					this.IconZnSym.IsVisible = false;
				}
				else
				{
					this.IconZnSym.IsVisible = this.ZnHtClSymFlash;
					this.ZnHtClSymFlash = !this.ZnHtClSymFlash;
					this.IconZnSym.Source = Utils.UI.AssetSource(Core.Zone.ZonePf[Core.Zone.ZnIdx].HCState.ToString() + ".png");
				}
				// The screed line needs a non-schedule zone with a screed or room sensor, of
				// heating/cooling, room-only or cooling-only type, with at least one screed limit
				// above zero.
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type != Core.Zone.ZnTypeDef.ScheduleTypeZone && (Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.ScreedTemp_4C || Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.RoomTemperature) && (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.HeatingCoolingZone || Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.RoomOnlyZone || Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.CoolingOnlyZone) && (Core.Zone.ZonePf[Core.Zone.ZnIdx].sec_min > 0 || Core.Zone.ZonePf[Core.Zone.ZnIdx].sec_max > 0))
				{
					this.Screed.IsVisible = true;
					string text10 = "";
					string text8 = "";
					// The screed temperature is taken from the zone's second temperature channel.
					Core.Zone.FormatTempStr(Core.Zone.T.Ch.T[Core.Zone.ZnIdx, 1], out text8);
					text10 = string.Concat(new string[] { text10, "Screed T ", text8, " [" });
					// With both limits set, say max 30 and min 5, the text reads "Screed T <t>
					// [Max T 30°C; Min T 5°C]".
					if (Core.Zone.ZonePf[Core.Zone.ZnIdx].sec_max > 0)
					{
						text10 = text10 + "Max T " + Core.Zone.ZonePf[Core.Zone.ZnIdx].sec_max.ToString() + "°C";
					}
					if (Core.Zone.ZonePf[Core.Zone.ZnIdx].sec_min > 0)
					{
						text10 = text10 + "; Min T " + Core.Zone.ZonePf[Core.Zone.ZnIdx].sec_min.ToString() + "°C";
					}
					text10 += "]";
					this.Screed.Text = text10;
				}
				else
				{
					this.Screed.IsVisible = false;
				}
				// The differential line needs both the product enabled and a differential source
				// configured for the zone.
				if (Core.Differential.module.isProductEnabled && Core.Zone.ZonePf[Core.Zone.ZnIdx].DiffSrcType != Core.Zone.ZnDiffSrcTypeDef.None)
				{
					this.AuxTemp.IsVisible = true;
					this.AuxTemp.Text = string.Concat(new string[]
					{
						"Zone Differential is in effect [Ref T: ",
						Core.Zone.ZonePf[Core.Zone.ZnIdx].Zn_Diff_Source_T.ToString(),
						"°C]"
					});
				}
				else
				{
					this.AuxTemp.IsVisible = false;
				}
				string text9 = "";
				// With RH enabled and valid at 55 and dew point enabled but invalid, the label
				// reads "RH %55 / DewPt ?"; with neither enabled it is empty.
				if (Core.RhDewPt.Dat.rh[Core.Zone.ZnIdx].IsRHEnable)
				{
					if (Core.RhDewPt.Dat.rh[Core.Zone.ZnIdx].IsRhValid)
					{
						text9 = "RH %" + Core.RhDewPt.Dat.rh[Core.Zone.ZnIdx].Rh.ToString();
					}
					else
					{
						text9 = "RH ?";
					}
				}
				if (Core.RhDewPt.Dat.rh[Core.Zone.ZnIdx].IsDewPtEnable)
				{
					if (Core.RhDewPt.Dat.rh[Core.Zone.ZnIdx].IsDewPtValid)
					{
						text9 = text9 + " / DewPt " + Core.RhDewPt.Dat.rh[Core.Zone.ZnIdx].DewPt.ToString() + "°C";
					}
					else
					{
						text9 += " / DewPt ?";
					}
				}
				this.LabelRH.Text = text9;
				// The override label is looked up by name on each refresh.
				this.LabelButtonOverride = this.FindControl<TextBlock>("LabelButtonOverride");
				// Override is offered in Schedule mode, or in SchHt_AutoCl mode for zones that are
				// not schedule-type.
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode == Core.Zone.ZnNrmlModeDef.Schedule || (Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode == Core.Zone.ZnNrmlModeDef.SchHt_AutoCl && Core.Zone.ZonePf[Core.Zone.ZnIdx].Type != Core.Zone.ZnTypeDef.ScheduleTypeZone))
				{
					this.Override.IsVisible = true;
					bool flag = false;
					// Only the out flag is used here, telling whether an override is active; the
					// returned string is discarded.
					Core.Zone.ZnModeStrGet(Core.Zone.ZnIdx, out flag);
					if (flag)
					{
						this.LabelButtonOverride.Text = "Remove Override";
						this.LabelButtonOverride.Foreground = new SolidColorBrush(Colors.DarkOrange, 1.0);
						this.OverrideMsg.Text = "Override is Active";
					}
					else
					{
						this.LabelButtonOverride.Text = "Override";
						this.LabelButtonOverride.Foreground = new SolidColorBrush(Colors.White, 1.0);
						this.OverrideMsg.Text = "";
					}
				}
				else
				{
					this.Override.IsVisible = false;
					this.OverrideMsg.Text = "";
				}
				// The boost duration choice is shown only while the zone is in Boost mode.
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode == Core.Zone.ZnNrmlModeDef.Boost)
				{
					this.BoostDuration.IsVisible = true;
				}
				else
				{
					this.BoostDuration.IsVisible = false;
				}
				// Set last, so user input is accepted only after every control holds current data.
				this.init = true;
			}, DispatcherPriority.Normal);
		}
		private void ZnMode_SelectionChanged(ComboBox sender, int Idx, string Item)
		{
			// Selection changes made by PageRefresh or a zone switch arrive while init is false
			// and are ignored.
			if (!this.init)
			{
				return;
			}
			this.ResetPageTimer();
			// The zone is marked modified even when the chosen mode equals the current one.
			Core.Zone.ZonePf[Core.Zone.ZnIdx].IsModified = true;
			if (sender.SelectedItem != null)
			{
				foreach (object obj in Utils.Enumeration.GetValues(typeof(Core.Zone.ZnNrmlModeDef)))
				{
					Core.Zone.ZnNrmlModeDef znNrmlModeDef = (Core.Zone.ZnNrmlModeDef)obj;
					// The item text is matched against enum names, and ModeSet runs only when the
					// mode actually changes.
					if (znNrmlModeDef.ToString() == Item && Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode != znNrmlModeDef)
					{
						Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode = znNrmlModeDef;
						Core.Zone.ModeSet(Core.Zone.ZnIdx, Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode);
					}
				}
			}
		}
		private void ModeSelectionsGet(out List<string> ModeSelections, out int thisSelIdx)
		{
			// Returns the modes valid for the current zone and the index of its current mode; if
			// that mode is not in the list the index stays 0, which is Schedule.
			ModeSelections = new List<string>();
			// num is the index the next added entry will take; for a heating-only zone without
			// valid cooling, in a schedule mode that adds no constant entries, the list is
			// Schedule 0, Stop 1, Disable 2.
			int num = 0;
			thisSelIdx = 0;
			ModeSelections.Add(Core.Zone.ZnNrmlModeDef.Schedule.ToString());
			num++;
			if (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.HeatingCoolingZone || Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.HeatingOnlyZone || Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.RoomOnlyZone || Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.VirtualZone || Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.CoolingOnlyZone)
			{
				// SchHt_AutoCl is added only when cooling is valid for the zone.
				if (Core.Zone.IsCoolingValid(Core.Zone.ZnIdx))
				{
					ModeSelections.Add(Core.Zone.ZnNrmlModeDef.SchHt_AutoCl.ToString());
					if (Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode == Core.Zone.ZnNrmlModeDef.SchHt_AutoCl)
					{
						thisSelIdx = num;
					}
					num++;
				}
			}
			if (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.HeatingCoolingZone || Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.HeatingOnlyZone)
			{
				ModeSelections.Add(Core.Zone.ZnNrmlModeDef.Stop.ToString());
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode == Core.Zone.ZnNrmlModeDef.Stop)
				{
					thisSelIdx = num;
				}
				num++;
			}
			// These zone types get Off_for_Today, Boost, On_for_2Hr and On_for_3Hr in that order.
			if (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.RoomOnlyZone || Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.DHW || Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.VirtualZone || Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.ScheduleTypeZone || Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.CoolingOnlyZone)
			{
				ModeSelections.Add(Core.Zone.ZnNrmlModeDef.Off_for_Today.ToString());
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode == Core.Zone.ZnNrmlModeDef.Off_for_Today)
				{
					thisSelIdx = num;
				}
				num++;
				ModeSelections.Add(Core.Zone.ZnNrmlModeDef.Boost.ToString());
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode == Core.Zone.ZnNrmlModeDef.Boost)
				{
					thisSelIdx = num;
				}
				num++;
				ModeSelections.Add(Core.Zone.ZnNrmlModeDef.On_for_2Hr.ToString());
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode == Core.Zone.ZnNrmlModeDef.On_for_2Hr)
				{
					thisSelIdx = num;
				}
				num++;
				ModeSelections.Add(Core.Zone.ZnNrmlModeDef.On_for_3Hr.ToString());
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode == Core.Zone.ZnNrmlModeDef.On_for_3Hr)
				{
					thisSelIdx = num;
				}
				num++;
			}
			if (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.DHW)
			{
				ModeSelections.Add(Core.Zone.ZnNrmlModeDef.Boost.ToString());
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode == Core.Zone.ZnNrmlModeDef.Boost)
				{
					thisSelIdx = num;
				}
				num++;
			}
			ModeSelections.Add(Core.Zone.ZnNrmlModeDef.Disable.ToString());
			if (Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode == Core.Zone.ZnNrmlModeDef.Disable)
			{
				thisSelIdx = num;
			}
			num++;
			// Constant_On is offered only in Event schedule mode.
			if (Core.ZoneSchedule.Mode == Core.ZoneSchedule.ModeDef.Event)
			{
				ModeSelections.Add(Core.Zone.ZnNrmlModeDef.Constant_On.ToString());
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode == Core.Zone.ZnNrmlModeDef.Constant_On)
				{
					thisSelIdx = num;
				}
				num++;
			}
			// Constant_Off is offered in MultipleNite mode, or in SingleNite mode for zones other
			// than DHW; it is the last entry, so num is not advanced.
			if (Core.ZoneSchedule.Mode == Core.ZoneSchedule.ModeDef.MultipleNite || (Core.ZoneSchedule.Mode == Core.ZoneSchedule.ModeDef.SingleNite && Core.Zone.ZonePf[Core.Zone.ZnIdx].Type != Core.Zone.ZnTypeDef.DHW))
			{
				ModeSelections.Add(Core.Zone.ZnNrmlModeDef.Constant_Off.ToString());
				if (Core.Zone.ZonePf[Core.Zone.ZnIdx].NrmlMode == Core.Zone.ZnNrmlModeDef.Constant_Off)
				{
					thisSelIdx = num;
				}
			}
		}
		private void SpDec_Click(object sender, RoutedEventArgs e)
		{
			if (!this.init)
			{
				return;
			}
			this.ResetPageTimer();
			Core.Zone.ZonePf[Core.Zone.ZnIdx].IsModified = true;
			// With a type minimum of 5, a setpoint of 6 drops to 5, 5 stays 5, and a setpoint of 3
			// is raised to 5.
			int num = Core.Zone.SpMin(Core.Zone.ZonePf[Core.Zone.ZnIdx].Type);
			if (Core.Zone.ZonePf[Core.Zone.ZnIdx].sp > num)
			{
				Core.Zone.ZonePf[Core.Zone.ZnIdx].sp--;
			}
			else
			{
				Core.Zone.ZonePf[Core.Zone.ZnIdx].sp = (sbyte)num;
			}
			this.PageRefresh();
		}
		private void SpInc_Click(object sender, RoutedEventArgs e)
		{
			if (!this.init)
			{
				return;
			}
			this.ResetPageTimer();
			Core.Zone.ZonePf[Core.Zone.ZnIdx].IsModified = true;
			// The setpoint rises by one only while below the type maximum.
			if (Core.Zone.ZonePf[Core.Zone.ZnIdx].sp < Core.Zone.SpMax(Core.Zone.ZonePf[Core.Zone.ZnIdx].Type))
			{
				Core.Zone.ZonePf[Core.Zone.ZnIdx].sp++;
			}
			this.PageRefresh();
		}
		private void ZoneControls_EvHelp()
		{
			// Opens the setpoint help screen at row 0, column 0 of the main window's grid.
			Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.User.Zone.ZoneSetPointHelp(), 0, 0);
		}
	}
}
