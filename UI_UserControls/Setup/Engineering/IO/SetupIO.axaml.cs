/*
 * Edits the relay setup of one I/O module at a time, reading and writing the shared RelayList.cfg
 * arrays indexed by the chosen module IOIdx and a relay index 0-15. The constructor builds the
 * module pickers and 16 relay rows in code, then Refresh copies cfg into them and calls
 * RefreshCtrl for each relay, which decides from the module type, the range and the relay type
 * which rows and columns show and which lists they hold. Each handler that writes cfg stores only
 * while init is true, so values set by Refresh and RefreshCtrl are not written back; a stored edit
 * sets ParmChanged. Exit_Click uses that flag to queue a device rebuild and file writes, then
 * removes the page from its parent Grid.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.Layout;
using Core;
using static Core.IO;
using static Core.Device;
using static Core.Zone;
using static Core.Relay;
using static Utils.UI;
using static Core.Defines;
using Utils;
using RelayList = Core.Relay;
using EnvList = Core.Env;

namespace dradetro.UI_UserControls.Setup.Engineering.IO
{
	public partial class Setup : UserControl
	{
		/// <summary>
		/// false while code is setting control values, so the handlers fired by those sets neither
		/// write cfg nor set ParmChanged; Refresh and RefreshCtrl clear it and set it again.
		/// </summary>
		private bool init = false;
		/// <summary>
		/// set by every stored edit and read only by Exit_Click to decide whether to rebuild
		/// devices and request file writes.
		/// </summary>
		private bool ParmChanged = false;

		#region Control
		/// <summary>
		/// the module being edited: the first index of every cfg array used here, and it picks the
		/// DIP picture (IOIdx 0 gives DIPAddr1.png).
		/// </summary>
		int IOIdx = 0;
		private comboBox IOModule;
		private comboBox IOModuleType;

		private comboBox IOModuleTypeRange;
		/// <summary>
		/// held only in this page, not in cfg; RefreshCtrl reads it for an EvrefDip module to show
		/// relays 1-10 (Lsw) or relays 11-16.
		/// </summary>
		private ModuleTypeDefRange _IOModuleTypeRange;

		#region Parameter
		/// <summary>
		/// one entry per relay of the module, index = relay number minus one, the same index each
		/// control carries in its Tag.
		/// </summary>
		TextBlock[] RlyId = new TextBlock[16];
		TextBox[] RelayLabel = new TextBox[16];
		comboBox[] RelayType = new comboBox[16];
		comboBox[] RelayFlagZone = new comboBox[16];
		comboBox[] RelayFlagSystem = new comboBox[16];
		comboBox[] RelayIdx = new comboBox[16];
		comboBox[] RelayIdxP = new comboBox[16];
		comboBox[] RelayTOn = new comboBox[16];
		comboBox[] RelayTOff = new comboBox[16];
		CheckBox[] Cycling = new CheckBox[16];
		comboBox[] CyclingInterval = new comboBox[16];
		comboBox[] CyclingDuration = new comboBox[16];
		CheckBox[] FlushEnable = new CheckBox[16];
		comboBox[] FlushStartHr = new comboBox[16];
		comboBox[] FlushStartmin = new comboBox[16];
		comboBox[] FlushDuration = new comboBox[16];
		TextBlock[] ProbeInput;
		#endregion
		#region
		int BlockIdx = 0;
		#endregion
		#endregion
		public Setup()
		{
			// InitializeComponent comes first because BaseGrid and ImageDIP come from the XAML;
			// CtrlsBuild must run before Refresh, which writes into the control arrays.
			InitializeComponent();
			CtrlsBuild();
			Refresh();
		}

		// the controls made in code: the I/O module pickers and a row per relay (relays 11-16 take the rows of relays 1-6: a module shows one range)
		void CtrlsBuild()
		{
			// lists the modules; its selected index becomes IOIdx.
			IOModule = new comboBox(BaseGrid, 4, 1, ListIO(), IOIdx, GridType.Setup);
			IOModule.Width = 100;
			IOModule.Height = 32;
			IOModule.selectionChanged += IOModule_selectionChanged;
			// starts on the stored type of module 0, as IOIdx starts at 0.
			IOModuleType = new comboBox(BaseGrid, 4, 7, Enumeration.GetEnumList<Id_IO>(), (int)RelayList.cfg.IOModuleType[IOIdx], GridType.Setup);
			IOModuleType.Width = 130;
			IOModuleType.Height = 32;
			IOModuleType.selectionChanged += IOModuleType_selectionChanged;
			// starts on the default value of _IOModuleTypeRange.
			IOModuleTypeRange = new comboBox(BaseGrid, 4, 14, Enumeration.GetEnumList<ModuleTypeDefRange>(), (int)_IOModuleTypeRange, GridType.Setup);
			IOModuleTypeRange.Width = 110;
			IOModuleTypeRange.Height = 32;
			IOModuleTypeRange.selectionChanged += IOModuleTypeRange_selectionChanged;

			// the cycling interval list has 101 entries, 0, 5, ... 500; the selected index times 5
			// is the stored interval, so index 7 stands for 35.
			List<string> interval = new List<string>();
			for (int i = 0; i <= 100; i++)
			{
				interval.Add((i * 5).ToString());
			}

			for (int Rly = 0; Rly < 16; Rly++)
			{
				// for example relay index 3 and relay index 13 both land on row 14, which is why
				// RefreshCtrl never shows both.
				int row = 8 + 2 * (Rly % 10);
				RlyId[Rly] = Utils.UI.TextBlock(row, 1, BaseGrid, GridType.Setup, TxtType.paragraph, (Rly + 1).ToString(), 2, 1, 20);
				RelayLabel[Rly] = Utils.UI.TextBox(row, 2, BaseGrid, new[] { "IBase", "ISetup", "ISml" }, RelayList.cfg.RelayLabel[IOIdx, Rly], Rly, 32, 80);
				RelayLabel[Rly].KeyUp += Setup_KeyUp;
				RelayType[Rly] = Combo(row, 6, 80, Enumeration.GetEnumList<RelayTypeDef>(), Rly, RelayType_selectionChanged);
				// the zone flag, system flag and RelayIdx combos share column 10; RefreshCtrl
				// hides the other two when it shows one, and both flag combos write the same
				// RelayFlag slot through one handler.
				RelayFlagZone[Rly] = Combo(row, 10, 60, Enumeration.GetEnumList<RelayTypeZoneDef>(), Rly, RelayFlagZone_selectionChanged);
				RelayFlagSystem[Rly] = Combo(row, 10, 60, Enumeration.GetEnumList<RelayTypeSystemDef>(), Rly, RelayFlagZone_selectionChanged);
				RelayIdx[Rly] = Combo(row, 10, 60, ListIO(), Rly, RelayIdx_Click);
				// these lists are only a start: RefreshCtrl replaces the items of RelayIdxP and
				// RelayIdx to suit the relay type.
				RelayIdxP[Rly] = Combo(row, 13, 60, Utils.UI.ListIdx(MaxZones, true, "#", ""), Rly, RelayIdxP_Click);
				RelayTOn[Rly] = Combo(row, 16, 40, Utils.UI.ListIdx(61, false), Rly, RelayTOn_Click);
				RelayTOff[Rly] = Combo(row, 18, 40, Utils.UI.ListIdx(61, false), Rly, RelayTOff_Click);
				Cycling[Rly] = Utils.UI.CheckBox(row, 20, BaseGrid, GridType.Setup, "", Rly);
				Cycling[Rly].IsCheckedChanged += CyclingFlag_Changed;
				CyclingInterval[Rly] = Combo(row, 21, 60, interval, Rly, CyclingInterval_selectionChanged);
				CyclingDuration[Rly] = Combo(row, 24, 40, Utils.UI.ListIdx(61, false), Rly, CyclingDuration_SelectionChanged);
				FlushEnable[Rly] = Utils.UI.CheckBox(row, 26, BaseGrid, GridType.Setup, "", Rly);
				FlushEnable[Rly].IsCheckedChanged += FlushFlag_Changed;
				FlushStartHr[Rly] = Combo(row, 27, 60, new List<string>(Utils.UI.time), Rly, FlushStartHr_SelectionChanged);
				FlushStartmin[Rly] = Combo(row, 30, 40, Utils.UI.ListIdx(60, false), Rly, FlushStartMin_SelectionChanged);
				FlushDuration[Rly] = Combo(row, 32, 40, Utils.UI.ListIdx(61, false), Rly, FlushDuration_SelectionChanged);
			}
		}

		// a comboBox of a relay row at (row, col), Tag = relay, with its handler
		comboBox Combo(int row, int col, int width, List<string> items, int Rly, comboBox.SelectionChangedHandler handler)
		{
			// created on index 0; Refresh and RefreshCtrl set the stored index later while init is
			// false.
			comboBox cb = new comboBox(BaseGrid, row, col, items, 0, GridType.Setup);
			cb.Width = width;
			cb.Height = 32;
			// the handlers cast Tag back to int to know which relay row fired.
			cb.Tag = Rly;
			cb.selectionChanged += handler;
			return cb;
		}
		/// <summary>
		/// stores the label on every key release, so the cfg text follows each keystroke for relay
		/// Tag of module IOIdx.
		/// </summary>
		private void Setup_KeyUp(object sender, KeyEventArgs e)
		{
			var control = (TextBox)sender;

			if (init)
			{
				var Obj = (int)(control.Tag);
				RelayList.cfg.RelayLabel[IOIdx, Obj] = control.Text;
				ParmChanged = true;
			}
		}
		/// <summary>
		/// the range only changes which rows show, so nothing is marked changed; Refresh redraws
		/// all rows for the new range.
		/// </summary>
		private void IOModuleTypeRange_selectionChanged(ComboBox sender, int Idx, string item)
		{
			if (init)
			{
				_IOModuleTypeRange = (ModuleTypeDefRange)Idx;
				Refresh();
			}
		}
		/// <summary>
		/// the module type decides which relays exist, so the whole page is redrawn.
		/// </summary>
		private void IOModuleType_selectionChanged(ComboBox sender, int Idx, string item)
		{
			if (init)
			{
				RelayList.cfg.IOModuleType[IOIdx] = (Id_IO)Idx;
				ParmChanged = true;
				Refresh();
			}
		}
		/// <summary>
		/// IOIdx changes only when init is true, but Refresh runs either way and reloads every
		/// control from cfg for the current IOIdx.
		/// </summary>
		private void IOModule_selectionChanged(ComboBox sender, int Idx, string item)
		{
			if (init)
			{
				IOIdx = Idx;
			}
			Refresh();
		}

		/// <summary>
		/// keeps the new index and redraws the page.
		/// </summary>
		private void RlyBlk_BlockIdxIdxChanged(int Idx, int BlockItems)
		{
			BlockIdx = Idx;
			Refresh();
		}
		/// <summary>
		/// the comparison skips the redraw when the value did not change; a new type changes the
		/// columns and lists of the row, hence Refresh.
		/// </summary>
		private void RelayType_selectionChanged(ComboBox cb, int Idx, string item)
		{
			if (init)
			{
				int Obj = (int)(cb.Tag);
				if((int)RelayList.cfg.RelayType[IOIdx, Obj, 0] != (byte)cb.SelectedIndex)
				{
					RelayList.cfg.RelayType[IOIdx, Obj, 0]= (RelayTypeDef)cb.SelectedIndex;
					ParmChanged = true;
					Refresh();
				}
			}
		}
		/// <summary>
		/// the stored value is the index in whichever list RefreshCtrl put in this combo for the
		/// relay type.
		/// </summary>
		private void RelayIdxP_Click(ComboBox cb, int Idx, string item)
		{
			if (init)
			{
				int Obj = (int)(cb.Tag);
				if (RelayList.cfg.RelayIdxP[IOIdx, Obj, 0] != (byte)cb.SelectedIndex)
				{
					RelayList.cfg.RelayIdxP[IOIdx, Obj, 0] = (byte)cb.SelectedIndex;
					ParmChanged = true;
					Refresh();
				}
			}
		}
		/// <summary>
		/// the module number is stored without a redraw, as nothing else in the row depends on it.
		/// </summary>
		private void RelayIdx_Click(ComboBox cb, int Idx, string item)
		{

			if (init)
			{
				int Obj = (int)(cb.Tag);
				if (RelayList.cfg.RelayIdx[IOIdx, Obj, 0] != (byte)cb.SelectedIndex)
				{
					RelayList.cfg.RelayIdx[IOIdx, Obj, 0] = (byte)cb.SelectedIndex;
					ParmChanged = true;
				}
			}
		}
		/// <summary>
		/// serves both the zone and the system flag combo; only this row is redrawn, via
		/// RefreshCtrl.
		/// </summary>
		private void RelayFlagZone_selectionChanged(ComboBox cb, int Idx, string item)
		{
			if (init)
			{
				int Rly = (int)(cb.Tag);
				if(RelayList.cfg.RelayFlag[IOIdx, Rly, 0] != Idx)
				{
					RelayList.cfg.RelayFlag[IOIdx, Rly, 0] = (byte)cb.SelectedIndex;
					ParmChanged = true;
					RefreshCtrl(Rly);
				}
			}
		}

		/// <summary>
		/// the stored on time is the index in the 61-entry list, read back the same way by
		/// RefreshCtrl.
		/// </summary>
		private void RelayTOn_Click(ComboBox cb, int Idx, string item)
		{
			if (init)
			{
				int Rly = (int)(cb.Tag);

				if (RelayList.cfg.Tmr[IOIdx, Rly].TmrOn != RelayTOn[Rly].SelectedIndex)
				{
					RelayList.cfg.Tmr[IOIdx, Rly].TmrOn = RelayTOn[Rly].SelectedIndex;
					ParmChanged = true;
				}
			}
		}
		private void RelayTOff_Click(ComboBox cb, int Idx, string item)
		{
			if (init)
			{
				int Rly = (int)(cb.Tag);

				if (RelayList.cfg.Tmr[IOIdx, Rly].TmrOff != RelayTOff[Rly].SelectedIndex)
				{
					RelayList.cfg.Tmr[IOIdx, Rly].TmrOff = RelayTOff[Rly].SelectedIndex;
					ParmChanged = true;
				}
			}
		}

		private void CyclingFlag_Changed(object sender, RoutedEventArgs e)
		{
			if (init)
			{
				var s = (CheckBox)sender;
				int Rly = (int)(s.Tag);

				if(RelayList.cfg.Tmr[IOIdx, Rly].Cycle != (bool)s.IsChecked)
				{
					RelayList.cfg.Tmr[IOIdx, Rly].Cycle = (bool)s.IsChecked;
					ParmChanged = true;
				}
			}
		}
		/// <summary>
		/// index times 5 gives the stored interval, e.g. index 12 stores 60; RefreshCtrl divides by
		/// 5 to get the index back.
		/// </summary>
		private void CyclingInterval_selectionChanged(ComboBox cb, int Idx, string item)
		{
			if (init)
			{
				int Rly = (int)(cb.Tag);
				int Val = (int)cb.SelectedIndex * 5;
				if (RelayList.cfg.Tmr[IOIdx, Rly].CycleInterval != Val)
				{
					RelayList.cfg.Tmr[IOIdx, Rly].CycleInterval = Val;
					ParmChanged = true;
				}
			}
		}
		private void CyclingDuration_SelectionChanged(ComboBox cb, int Idx, string item)
		{
			if (init)
			{
				var Rly = (int)(cb.Tag);

				if (RelayList.cfg.Tmr[IOIdx, Rly].CycleDuration != CyclingDuration[Rly].SelectedIndex)
				{
					RelayList.cfg.Tmr[IOIdx, Rly].CycleDuration = CyclingDuration[Rly].SelectedIndex;
					ParmChanged = true;
				}
			}
		}
		private void FlushFlag_Changed(object sender, RoutedEventArgs e)
		{
			if (init)
			{
				var s = (Control)sender;
				int Rly = (int)(s.Tag);

				if(RelayList.cfg.Tmr[IOIdx, Rly].FlushEnable != FlushEnable[Rly].IsChecked)
				{
					RelayList.cfg.Tmr[IOIdx, Rly].FlushEnable = (bool)FlushEnable[Rly].IsChecked;
					ParmChanged = true;
				}
			}
		}
		private void FlushStartHr_SelectionChanged(ComboBox cb, int Idx, string item)
		{
			if (init)
			{
				// Tag holds the relay index; parsing its text gives the same int.
				int Rly = int.Parse(cb.Tag.ToString());
				if (RelayList.cfg.Tmr[IOIdx, Rly].FlushStartHr != FlushStartHr[Rly].SelectedIndex)
				{
					RelayList.cfg.Tmr[IOIdx, Rly].FlushStartHr = FlushStartHr[Rly].SelectedIndex;
					ParmChanged = true;
				}
			}
		}
		private void FlushStartMin_SelectionChanged(ComboBox cb, int Idx, string item)
		{
			if (init)
			{
				int Rly = int.Parse(cb.Tag.ToString());
				if (RelayList.cfg.Tmr[IOIdx, Rly].FlushStartMin != FlushStartmin[Rly].SelectedIndex)
				{
					RelayList.cfg.Tmr[IOIdx, Rly].FlushStartMin = FlushStartmin[Rly].SelectedIndex;
					ParmChanged = true;
				}
			}
		}
		private void FlushDuration_SelectionChanged(ComboBox cb, int Idx, string item)
		{
			if (init)
			{
				int Rly = int.Parse(cb.Tag.ToString());
				if (RelayList.cfg.Tmr[IOIdx, Rly].FlushDuration != FlushDuration[Rly].SelectedIndex)
				{
					RelayList.cfg.Tmr[IOIdx, Rly].FlushDuration = FlushDuration[Rly].SelectedIndex;
					ParmChanged = true;
				}
			}
		}
		/// <summary>
		/// redraws only the row of the given relay.
		/// </summary>
		private void Setup_EvrefreshCtrl(int Rly, int MaxRelay)
		{
			RefreshCtrl(Rly);
		}
		/// <summary>
		/// sets one relay row from cfg and chooses which of its controls show; it also resets
		/// out-of-range cfg values to 0 so every combo gets a valid index.
		/// </summary>
		void RefreshCtrl(int RlyIdx)
		{
			init = false;
			bool Show = false;

			// OmniOut shows relays 1-10; EvrefDip shows relays 1-10 in the Lsw range and 11-16
			// otherwise; other module types show no row, e.g. EvrefDip outside Lsw shows relay
			// index 12 on row 12 and hides relay index 2 on the same row.
			if(RelayList.cfg.IOModuleType[IOIdx] == Id_IO.OmniOut)
			{
				if (RlyIdx < 10)
					Show = true;
			}
			else if (RelayList.cfg.IOModuleType[IOIdx] == Id_IO.EvrefDip)
			{
				if (_IOModuleTypeRange == ModuleTypeDefRange.Lsw)
				{
					if (RlyIdx < 10)
						Show = true;
				}
				else
				{
					if (RlyIdx >= 10)
						Show = true;
				}
			}


			// a hidden row keeps whatever values its controls held.
			if (!Show)
			{
				RlyId[RlyIdx].IsVisible = false;
				RelayLabel[RlyIdx].IsVisible = false;
				RelayType[RlyIdx].IsVisible = false;
				RelayFlagZone[RlyIdx].IsVisible = false;
				RelayFlagSystem[RlyIdx].IsVisible = false;
				RelayIdx[RlyIdx].IsVisible = false;
				RelayIdxP[RlyIdx].IsVisible = false;
				RelayTOn[RlyIdx].IsVisible = false;
				RelayTOff[RlyIdx].IsVisible = false;

				Cycling[RlyIdx].IsVisible = false;
				CyclingInterval[RlyIdx].IsVisible = false;
				CyclingDuration[RlyIdx].IsVisible = false;
				FlushEnable[RlyIdx].IsVisible = false;
				FlushStartHr[RlyIdx].IsVisible = false;
				FlushStartmin[RlyIdx].IsVisible = false;
				FlushDuration[RlyIdx].IsVisible = false;
			}
			else
			{
				// values are set while init is false, so these sets do not reach the handlers' cfg
				// writes.
				RelayType[RlyIdx].SelectedIndex = (int)RelayList.cfg.RelayType[IOIdx, RlyIdx, 0];
				RelayTOn[RlyIdx].SelectedIndex = RelayList.cfg.Tmr[IOIdx, RlyIdx].TmrOn;
				RelayTOff[RlyIdx].SelectedIndex = RelayList.cfg.Tmr[IOIdx, RlyIdx].TmrOff;
				Cycling[RlyIdx].IsChecked = RelayList.cfg.Tmr[IOIdx, RlyIdx].Cycle;
				CyclingInterval[RlyIdx].SelectedIndex = RelayList.cfg.Tmr[IOIdx, RlyIdx].CycleInterval / 5;
				CyclingDuration[RlyIdx].SelectedIndex = RelayList.cfg.Tmr[IOIdx, RlyIdx].CycleDuration;
				FlushEnable[RlyIdx].IsChecked = RelayList.cfg.Tmr[IOIdx, RlyIdx].FlushEnable;
				FlushStartHr[RlyIdx].SelectedIndex = RelayList.cfg.Tmr[IOIdx, RlyIdx].FlushStartHr;
				FlushStartmin[RlyIdx].SelectedIndex = RelayList.cfg.Tmr[IOIdx, RlyIdx].FlushStartMin;
				FlushDuration[RlyIdx].SelectedIndex = RelayList.cfg.Tmr[IOIdx, RlyIdx].FlushDuration;

				RelayType[RlyIdx].IsVisible = true;
				RlyId[RlyIdx].IsVisible = true;
				RelayLabel[RlyIdx].IsVisible = true;

				// a relay of type None shows only its number, label and type.
				if (RelayList.cfg.RelayType[IOIdx, RlyIdx, 0] == RelayTypeDef.None)
				{
					RelayFlagZone[RlyIdx].IsVisible = false;
					RelayFlagSystem[RlyIdx].IsVisible = false;
					RelayIdx[RlyIdx].IsVisible = false;
					RelayIdxP[RlyIdx].IsVisible = false;
					RelayTOn[RlyIdx].IsVisible = false;
					RelayTOff[RlyIdx].IsVisible = false;

					Cycling[RlyIdx].IsVisible = false;
					CyclingInterval[RlyIdx].IsVisible = false;
					CyclingDuration[RlyIdx].IsVisible = false;
					FlushEnable[RlyIdx].IsVisible = false;
					FlushStartHr[RlyIdx].IsVisible = false;
					FlushStartmin[RlyIdx].IsVisible = false;
					FlushDuration[RlyIdx].IsVisible = false;
				}
				else
				{
					RelayTOn[RlyIdx].IsVisible = true;
					RelayTOff[RlyIdx].IsVisible = true;

					Cycling[RlyIdx].IsVisible = true;
					CyclingInterval[RlyIdx].IsVisible = true;
					CyclingDuration[RlyIdx].IsVisible = true;
					FlushEnable[RlyIdx].IsVisible = true;
					FlushStartHr[RlyIdx].IsVisible = true;
					FlushStartmin[RlyIdx].IsVisible = true;
					FlushDuration[RlyIdx].IsVisible = true;


					if (RelayList.cfg.RelayType[IOIdx, RlyIdx, 0] == RelayTypeDef.Zone)
					{
						RelayFlagSystem[RlyIdx].IsVisible = false;
						RelayIdx[RlyIdx].IsVisible = false;
						RelayFlagZone[RlyIdx].IsVisible = true;
						// an out-of-range flag is reset to 0 in cfg itself, without setting
						// ParmChanged, so it is saved only if another edit is made.
						if (RelayList.cfg.RelayFlag[IOIdx, RlyIdx, 0] >= RelayList.RelayTypeZoneMax)
						{
							RelayList.cfg.RelayFlag[IOIdx, RlyIdx, 0] = 0;
						}
						RelayFlagZone[RlyIdx].SelectedIndex = (int)RelayList.cfg.RelayFlag[IOIdx, RlyIdx, 0];

						RelayIdxP[RlyIdx].IsVisible = true;
						// items are replaced because the same combo holds MaxZones entries for
						// Zone, 16 for IO, DigIn.MaxInput for Heat and 8 for LED, each with its
						// own bound check.
						RelayIdxP[RlyIdx].Items = Utils.UI.ListIdx(MaxZones, true, "#", "");
						if (RelayList.cfg.RelayIdxP[IOIdx, RlyIdx, 0] >= MaxZones)
						{
							RelayList.cfg.RelayIdxP[IOIdx, RlyIdx, 0] = 0;
						}
						RelayIdxP[RlyIdx].SelectedIndex = (int)RelayList.cfg.RelayIdxP[IOIdx, RlyIdx, 0];
					}
					else if (RelayList.cfg.RelayType[IOIdx, RlyIdx, 0] == RelayTypeDef.System)
					{
						RelayFlagZone[RlyIdx].IsVisible = false;
						RelayFlagSystem[RlyIdx].IsVisible = true;
						RelayIdx[RlyIdx].IsVisible = false;
						RelayIdxP[RlyIdx].IsVisible = false;

						if (RelayList.cfg.RelayFlag[IOIdx, RlyIdx, 0] >= RelayList.RelayTypeSystemMax)
							RelayList.cfg.RelayFlag[IOIdx, RlyIdx, 0] = 0;
						RelayFlagSystem[RlyIdx].SelectedIndex = (int)RelayList.cfg.RelayFlag[IOIdx, RlyIdx, 0];
					}
					else
					{
						RelayFlagZone[RlyIdx].IsVisible = false;
						RelayFlagSystem[RlyIdx].IsVisible = false;
						RelayIdxP[RlyIdx].IsVisible = true;

						// IO and Heat relays also pick a module in RelayIdx, bounded by MaxModule.
						if (RelayList.cfg.RelayType[IOIdx, RlyIdx, 0] == RelayTypeDef.IO || RelayList.cfg.RelayType[IOIdx, RlyIdx, 0] == RelayTypeDef.Heat)
						{
							RelayIdx[RlyIdx].IsVisible = true;
							RelayIdx[RlyIdx].Items = ListIO();
							if (RelayList.cfg.RelayIdx[IOIdx, RlyIdx, 0] >= MaxModule)
							{
								RelayList.cfg.RelayIdx[IOIdx, RlyIdx, 0] = 0;
							}
							RelayIdx[RlyIdx].SelectedIndex = (int)RelayList.cfg.RelayIdx[IOIdx, RlyIdx, 0];

							if (RelayList.cfg.RelayType[IOIdx, RlyIdx, 0] == RelayTypeDef.IO)
							{
								RelayIdxP[RlyIdx].Items = Utils.UI.ListIdx(16, true, "#", "");
								if (RelayList.cfg.RelayIdxP[IOIdx, RlyIdx, 0] >= 16)
								{
									RelayList.cfg.RelayIdxP[IOIdx, RlyIdx, 0] = 0;
								}
								RelayIdxP[RlyIdx].SelectedIndex = (int)RelayList.cfg.RelayIdxP[IOIdx, RlyIdx, 0];
							}
							else
							{
								RelayIdxP[RlyIdx].Items = Utils.UI.ListIdx(DigIn.MaxInput, true, "#", "");
								if (RelayList.cfg.RelayIdxP[IOIdx, RlyIdx, 0] >= DigIn.MaxInput)
								{
									RelayList.cfg.RelayIdxP[IOIdx, RlyIdx, 0] = 0;
								}
								RelayIdxP[RlyIdx].SelectedIndex = (int)RelayList.cfg.RelayIdxP[IOIdx, RlyIdx, 0];
							}
						}
						else if (RelayList.cfg.RelayType[IOIdx, RlyIdx, 0] == RelayTypeDef.LED)
						{
							RelayIdx[RlyIdx].IsVisible = false;
							RelayIdxP[RlyIdx].Items = Utils.UI.ListIdx(8, true, "#", "");
							if (RelayList.cfg.RelayIdxP[IOIdx, RlyIdx, 0] >= 8)
							{
								RelayList.cfg.RelayIdxP[IOIdx, RlyIdx, 0] = 0;
							}
							RelayIdxP[RlyIdx].SelectedIndex = (int)RelayList.cfg.RelayIdxP[IOIdx, RlyIdx, 0];
						}
					}
				}
				// lets the handlers store user edits again.
				init = true;
			}
		}
		/// <summary>
		/// sets every control from cfg on the UI thread through Dispatcher.UIThread.InvokeAsync,
		/// with init false during the whole batch and true again once the awaited work is done.
		/// </summary>
		async void Refresh()
		{
			init = false;
			await Dispatcher.UIThread.InvokeAsync(() =>
			{
				IOModuleType.SelectedIndex = (int)RelayList.cfg.IOModuleType[IOIdx];
				ImageDIP.Source = Utils.UI.AssetSource("DIPAddr" + (IOIdx + 1).ToString() + ".png");

				// for any other module type the range picker keeps its visibility.
				switch (RelayList.cfg.IOModuleType[IOIdx])
				{
					case  Id_IO.EvrefDip:
						IOModuleTypeRange.IsVisible = true;
						break;
					case Id_IO.OmniOut:
						IOModuleTypeRange.IsVisible = false;
						break;
				}
				for(int Rly = 0; Rly < 16; Rly ++)
				{
					// the number turns red while OutputPTState is true for that relay, black
					// otherwise; it updates only when Refresh runs.
					if (RelayList.RelayState[IOIdx, Rly].OutputPTState)
						RlyId[Rly].Foreground = new SolidColorBrush(Colors.Red);
					else
						RlyId[Rly].Foreground = new SolidColorBrush(Colors.Black);
					RelayLabel[Rly].Text = RelayList.cfg.RelayLabel[IOIdx, Rly];

					RefreshCtrl(Rly);
				}
			},DispatcherPriority.Normal);
			init = true;
		}

		/// <summary>
		/// leaves the page: when something changed it rebuilds and saves first; Tag must hold the
		/// parent Grid, as the page removes itself from its Children.
		/// </summary>
		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			if (ParmChanged == true)
			{
				Dispatcher.UIThread.InvokeAsync(() =>
				{
					// queued on the UI thread: rebuilds the relay and Env1 devices from the new
					// cfg, then asks both modules to write their files.
					ModbusMaster.devices[(int)DevInst.Relay].Build();
					ModbusMaster.devices[(int)DevInst.Env1].Build();
					RelayList.FileSaveOverride = true;
					RelayList.module.IsfileWriteReq = true;
					EnvList.module.IsfileWriteReq = true;
				}, DispatcherPriority.Normal);

				// cleared only when something changed.
				EnvList.IsSysCoolingOverrideHeating = false;
			}
			((Grid)this.Tag).Children.Remove(this);
		}
	}
}
