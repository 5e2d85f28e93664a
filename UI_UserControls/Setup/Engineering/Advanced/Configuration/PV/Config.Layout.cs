/*
 * Builds the PV configuration screen entirely in code: a fixed-pixel grid becomes the control's
 * content, then text blocks, two sliders, a graph button, combo boxes, check boxes, selector
 * blocks and buttons are placed on its cells and wired to their handlers. Controls kept for later
 * use are stored in the partial class's fields. The helpers assume BaseGrid is already set,
 * because PlaceCombo and PlaceCheck add to it rather than to a grid passed in. Names are collected
 * in one NameScope that is attached to the control and completed only after the last registration.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.Collections.Generic;
namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.PV
{
	public partial class Config : UserControl
	{
		private void BuildLayout()
		{
			// Collects the names of the controls built below; it is only attached to this control
			// and completed at the very end.
			var nameScope = new NameScope();

			// BaseGrid is assigned first because PlaceCombo and PlaceCheck add their controls to
			// this field.
			var baseGrid = BaseGrid = new Grid();
			Content = baseGrid;
			Register(nameScope, "BaseGrid", baseGrid);
			baseGrid.Background = new ImageBrush { Source = LoadBitmap("resm:dradetro.Assets.BaseScreen.png") };

			// The grid has 36 rows, indices 0 to 35: 3 px, 7 px, then 33 rows of 16 px (indices 2
			// to 34), then 8 px. That makes 546 px in total, and every row index used below falls
			// on this map.
			baseGrid.RowDefinitions.Add(new RowDefinition(3, GridUnitType.Pixel));
			baseGrid.RowDefinitions.Add(new RowDefinition(7, GridUnitType.Pixel));
			for (int i = 0; i < 33; i++)
			{
				baseGrid.RowDefinitions.Add(new RowDefinition(16, GridUnitType.Pixel));
			}
			baseGrid.RowDefinitions.Add(new RowDefinition(8, GridUnitType.Pixel));

			// The grid has 67 columns: 10 px, 23 px, then 64 columns of 17 px (indices 2 to 65),
			// then 5 px, for a total width of 1126 px.
			baseGrid.ColumnDefinitions.Add(new ColumnDefinition(10, GridUnitType.Pixel));
			baseGrid.ColumnDefinitions.Add(new ColumnDefinition(23, GridUnitType.Pixel));
			for (int i = 0; i < 64; i++)
			{
				baseGrid.ColumnDefinitions.Add(new ColumnDefinition(17, GridUnitType.Pixel));
			}
			baseGrid.ColumnDefinitions.Add(new ColumnDefinition(5, GridUnitType.Pixel));

			AddText(baseGrid, nameScope, "WinHeader", "PV Config", 0, 0, "IBase", "ISetup", "IHdrWin");

			// A horizontal rule on row 30, starting at column 3 and spanning 55 columns. It is
			// left-aligned, so the bitmap keeps its natural width instead of being centred.
			var divLine = new Image();
			baseGrid.Children.Add(divLine);
			Register(nameScope, "DivLine", divLine);
			divLine.Source = LoadBitmap("resm:dradetro.Assets.LineHorizontalBlack.png");
			Grid.SetRow(divLine, 30);
			Grid.SetColumn(divLine, 3);
			Grid.SetRowSpan(divLine, 1);
			Grid.SetColumnSpan(divLine, 55);
			divLine.HorizontalAlignment = HorizontalAlignment.Left;
			divLine.IsVisible = true;

			var exit = new Button();
			exit.Click += Exit_Click;
			baseGrid.Children.Add(exit);
			Register(nameScope, "Exit", exit);
			Grid.SetRow(exit, 31);
			Grid.SetColumn(exit, 52);
			// Replace discards any classes already on the button, leaving exactly these two.
			exit.Classes.Replace(new[] { "IBase", "IIconStdL1" });
			var exitPanel = new StackPanel();
			exit.Content = exitPanel;
			exitPanel.Children.Add(new Image { Source = LoadBitmap("resm:dradetro.Assets.IconExit.png"), Width = 55 });
			exitPanel.Children.Add(new TextBlock { Text = "Exit", Classes = { "IBase", "ISetup", "IIcon", "" } });

			// The vertical slider covers rows 5 to 24 in columns 1 and 2. Its bottom row is the
			// same row where the horizontal reference slider below begins.
			var flowEmul = FlowEmul = new Slider();
			baseGrid.Children.Add(flowEmul);
			Register(nameScope, "FlowEmul", flowEmul);
			// Layout rounding is turned off on both sliders, so their fractional sizes are not
			// snapped to whole device pixels.
			flowEmul.UseLayoutRounding = false;
			Grid.SetRow(flowEmul, 5);
			Grid.SetRowSpan(flowEmul, 20);
			Grid.SetColumn(flowEmul, 1);
			Grid.SetColumnSpan(flowEmul, 2);
			flowEmul.Orientation = Orientation.Vertical;

			// A horizontal slider on rows 24 and 25, spanning columns 2 to 21.
			var refEmul = RefEmul = new Slider();
			baseGrid.Children.Add(refEmul);
			Register(nameScope, "RefEmul", refEmul);
			refEmul.UseLayoutRounding = false;
			Grid.SetRow(refEmul, 24);
			Grid.SetRowSpan(refEmul, 2);
			Grid.SetColumn(refEmul, 2);
			Grid.SetColumnSpan(refEmul, 20);

			// These three error lines stack on rows 21 to 23 in column 37. The load-line header
			// starts out empty.
			HeaderLoadLine = AddText(baseGrid, nameScope, "HeaderLoadLine", "", 21, 37, "IBase", "ISetup", "IErr");
			ErrMsgPVComms = AddText(baseGrid, nameScope, "ErrMsgPVComms", "Comms ErrMsg", 22, 37, "IBase", "ISetup", "IErr");
			ErrMsgIOComms = AddText(baseGrid, nameScope, "ErrMsgIOComms", "Comms ErrMsg", 23, 37, "IBase", "ISetup", "IErr");

			var labelFlow = Label_Flow = AddText(baseGrid, nameScope, "Label_Flow", "Flow", 5, 2, "IBase", "ISetup", "IHdr");
			Grid.SetColumnSpan(labelFlow, 3);
			Grid.SetRowSpan(labelFlow, 2);
			labelFlow.VerticalAlignment = VerticalAlignment.Stretch;
			labelFlow.HorizontalAlignment = HorizontalAlignment.Left;

			FlowMsg = AddText(baseGrid, nameScope, "FlowMsg", "Flow", 5, 5, "IBase", "ISetup", "IComment");
			Label_FlowSource = AddText(baseGrid, nameScope, "Label_FlowSource", "Source", 7, 2, "IBase", "ISetup", "IMin");
			Label_FlowHiLo = AddText(baseGrid, nameScope, "Label_FlowHiLo", "Max/Min(°C)", 7, 10, "IBase", "ISetup", "IMin");

			// The graph is shown as the content of a button so that clicking the picture raises
			// PictureBox_Graph_Click. The button covers a 5 by 5 cell area starting at row 8,
			// column 14.
			var pictureBoxGraph = new Button();
			pictureBoxGraph.Click += PictureBox_Graph_Click;
			baseGrid.Children.Add(pictureBoxGraph);
			Register(nameScope, "PictureBox_Graph", pictureBoxGraph);
			Grid.SetRow(pictureBoxGraph, 8);
			Grid.SetColumn(pictureBoxGraph, 14);
			Grid.SetRowSpan(pictureBoxGraph, 5);
			Grid.SetColumnSpan(pictureBoxGraph, 5);
			pictureBoxGraph.HorizontalAlignment = HorizontalAlignment.Center;
			// With a transparent background, the bitmap is the only visible part of the button.
			pictureBoxGraph.Background = Brushes.Transparent;
			var graph = Graph = new Image();
			pictureBoxGraph.Content = graph;
			Register(nameScope, "Graph", graph);
			graph.Source = LoadBitmap("resm:dradetro.Assets.PV_LL_Forward.bmp");
			// Uniform scales the bitmap to fit the button while keeping its aspect ratio.
			graph.Stretch = Stretch.Uniform;

			// A null name skips registration, so this label cannot be found by name through the
			// scope.
			AddText(baseGrid, nameScope, null, "Output", 5, 20, "IBase", "ISetup", "IHdr");
			OutputMsg = AddText(baseGrid, nameScope, "OutputMsg", "OutputMsg", 5, 30, "Base", "ISetup", "IComment");
			LabelDACHiLo = AddText(baseGrid, nameScope, "LabelDACHiLo", "Max/Min(V)", 7, 20, "IBase", "ISetup", "IMin");
			AddText(baseGrid, nameScope, "LabelNtLinit", "Nt Lo Limit", 10, 20, "IBase", "ISetup", "IMin");

			var labelDacHiDp = LabelDACHiDP = AddText(baseGrid, nameScope, "LabelDACHiDP", ".", 9, 24, "IBase", "ISetup", "IHdr");
			// Each decimal-point label is nudged 5 px right and 3 px up so the dot sits beside the
			// combo box next to it.
			labelDacHiDp.Margin = new Thickness(5, -3, 0, 0);

			var labelDacLoDp = LabelDACLoDP = AddText(baseGrid, nameScope, "LabelDACLoDP", ".", 12, 24, "IBase", "ISetup", "IHdr");
			labelDacLoDp.Margin = new Thickness(5, -3, 0, 0);

			LabelDACHiLoCutoff = AddText(baseGrid, nameScope, "LabelDACHiLoCutoff", "Cutoff Max/Min(V)", 7, 30, "IBase", "ISetup", "IMin");

			var labelDacHiDpCutoff = LabelDACHiDPCutoff = AddText(baseGrid, nameScope, "LabelDACHiDPCutoff", ".", 9, 34, "IBase", "ISetup", "IHdr");
			labelDacHiDpCutoff.Margin = new Thickness(5, -3, 0, 0);
			// The width of 4 px clips the cutoff point labels to roughly the dot itself.
			labelDacHiDpCutoff.Width = 4;

			var labelDacLoDpCutoff = LabelDACLoDPCutoff = AddText(baseGrid, nameScope, "LabelDACLoDPCutoff", ".", 12, 34, "IBase", "ISetup", "IHdr");
			labelDacLoDpCutoff.Margin = new Thickness(5, -3, 0, 0);
			labelDacLoDpCutoff.Width = 4;

			AddText(baseGrid, nameScope, "LabelDAC_MaxMin", "DAC Max/Min", 7, 40, "IBase", "ISetup", "IMin");

			var reference = AddText(baseGrid, nameScope, null, "Reference", 14, 12, "Base", "ISetup", "IHdr");
			// Spanning 20 columns gives the header room to run past its first cell.
			Grid.SetColumnSpan(reference, 20);
			reference.Margin = new Thickness(0, 0, 0, 0);

			ReferenceMsg = AddText(baseGrid, nameScope, "ReferenceMsg", "ReferenceMsg", 14, 18, "IBase", "ISetup", "IComment");
			AddText(baseGrid, nameScope, "LabelNumericUpDown_RefLo", "Min", 16, 12, "IBase", "ISetup", "IMin");
			AddText(baseGrid, nameScope, "LabelNumericUpDown_RefHi", "Max", 16, 19, "IBase", "ISetup", "IMin");
			AddText(baseGrid, nameScope, "Label_RefSource", "Source", 16, 28, "IBase", "ISetup", "IMin");

			var labelLoadLine = Label_PV_LoadLine = AddText(baseGrid, nameScope, "Label_PV_LoadLine", "Load Line", 26, 2, "IBase", "ISetup", "IMin");
			// A negative top margin lifts the load-line and switch captions 4 px, closer to their
			// combo boxes on row 27.
			labelLoadLine.Margin = new Thickness(0, -4, 0, 0);

			var labelSwitch = AddText(baseGrid, nameScope, "Label_PV_Switch", "Switch", 26, 10, "IBase", "ISetup", "IMin");
			labelSwitch.Margin = new Thickness(0, -4, 0, 0);

			var errMsg = ErrMsg = AddText(baseGrid, nameScope, "ErrMsg", "ErrMsg", 18, 2, "IBase", "ISetup", "IErr");
			// The error text wraps inside a fixed 140 by 100 px box laid over 8 columns and 5 rows
			// from row 18, column 2.
			errMsg.TextWrapping = TextWrapping.Wrap;
			Grid.SetColumnSpan(errMsg, 8);
			Grid.SetRowSpan(errMsg, 5);
			errMsg.Width = 140;
			errMsg.Height = 100;

			// module and channel, the load line's combo boxes and check boxes, the channel's label and enable; each with its handler
			string[] theme = new string[] { "IBase", "ISetup", "IStd" };
			// The module selector is created with PVModuleIdx as its starting index.
			// Utils.UI.Block then places it on the grid at row 2, column 11.
			var pvModule = new Block(Utils.UI.ListIdx(Core.PV.MaxModule, true, "PV #"), false, false, 455, 0, 8, true, PVModuleIdx);
			pvModule.BlockIdxIdxChanged += PVModule_BlockIdxIdxChanged;
			Utils.UI.Block(pvModule, 2, 11, baseGrid);
			PlaceCombo(comboBoxModuleTypeSelection, 2, 38, Utils.Enumeration.GetEnumList<Core.Device.Id_PV>(), comboBoxModuleTypeSelection_SelectionChanged);
			// SelectionChanged is already subscribed at this point, so changing SelectedIndex here
			// can run comboBoxModuleTypeSelection_SelectionChanged during construction. The cast
			// uses the stored enum value directly as a list position.
			comboBoxModuleTypeSelection.SelectedIndex = (int)Core.PV.cfg.ModuleType[PVModuleIdx];
			PlaceCombo(ComboBox_FlowSource, 8, 2, Utils.Enumeration.GetEnumList<Core.PV.IOPvOutputDef>(), ComboBox_FlowSource_SelectionChanged);
			PlaceCombo(ComboBox_FlowSourceIdx, 10, 2, new List<string>(), ComboBox_FlowSourceIdx_SelectionChanged);
			PlaceCombo(ComboBox_FlowSourcePort, 12, 2, new List<string>(), ComboBox_FlowSourcePort_SelectionChanged);
			PlaceCombo(NumericUpDown_FlowHi, 8, 10, Utils.UI.ListIdx(Core.PV.MaxFlow + 1, false), NumericUpDown_FlowHi_SelectionChanged);
			PlaceCombo(NumericUpDown_FlowLo, 10, 10, Utils.UI.ListIdx(Core.PV.MaxFlow + 1, false), NumericUpDown_FlowLo_SelectionChanged);
			PlaceCombo(NumericUpDown_DACHi, 8, 20, Utils.UI.ListIdx(Core.PV.MaxOutput + 1, false), NumericUpDown_DACHi_SelectionChanged);
			PlaceCombo(NumericUpDown_DACLo, 11, 20, Utils.UI.ListIdx(Core.PV.MaxOutput + 1, false), NumericUpDown_DACLo_SelectionChanged);
			PlaceCombo(NumericUpDown_DACHiDP, 8, 25, Utils.UI.ListIdx(10, false), NumericUpDown_DACHiDP_SelectionChanged);
			PlaceCombo(NumericUpDown_DACLoDP, 11, 25, Utils.UI.ListIdx(10, false), NumericUpDown_DACLoDP_SelectionChanged);
			PlaceCombo(NumericUpDown_DACHiCutoff, 8, 30, Utils.UI.ListIdx(Core.PV.MaxOutput + 1, false), NumericUpDown_DACHiCutoff_SelectionChanged);
			PlaceCombo(NumericUpDown_DACLoCutoff, 11, 30, Utils.UI.ListIdx(Core.PV.MaxOutput + 1, false), NumericUpDown_DACLoCutoff_SelectionChanged);
			PlaceCombo(NumericUpDown_DACHiDPCutoff, 8, 35, Utils.UI.ListIdx(10, false), NumericUpDown_DACHiDPCutoff_SelectionChanged);
			PlaceCombo(NumericUpDown_DACLoDPCutoff, 11, 35, Utils.UI.ListIdx(10, false), NumericUpDown_DACLoDPCutoff_SelectionChanged);
			PlaceCombo(NumericUpDown_DAC_Max, 8, 40, Utils.UI.ListIdx(Core.PV.MaxDAC + 1, false), NumericUpDown_DAC_Max_SelectionChanged);
			PlaceCombo(NumericUpDown_DAC_Min, 11, 40, Utils.UI.ListIdx(Core.PV.MaxDAC + 1, false), NumericUpDown_DAC_Min_SelectionChanged);
			// The calibration list holds every integer from MinDACCal to MaxDACCal inclusive, as
			// text. For example, a range of -5 to 5 gives 11 entries, "-5" through "5".
			var cal = new List<string>();
			for (int i = Core.PV.MinDACCal; i <= Core.PV.MaxDACCal; i++)
			{
				cal.Add(i.ToString());
			}
			// CalHi and CalLo occupy the same cells as NumericUpDown_DAC_Max and
			// NumericUpDown_DAC_Min. Because they are added later, they draw on top of those combo
			// boxes.
			PlaceCombo(CalHi, 8, 40, cal, CalHi_SelectionChanged);
			PlaceCombo(CalLo, 11, 40, cal, CalLo_SelectionChanged);
			PlaceCombo(NumericUpDown_RefLo, 17, 12, Utils.UI.ListIdx(Core.PV.RefMax + 1, false), NumericUpDown_RefLo_SelectionChanged);
			PlaceCombo(ComboBox_RefLo_Type, 19, 12, Core.PV.ListPVRefType(), ComboBox_RefLo_Type_SelectionChanged);
			PlaceCombo(NumericUpDown_RefHi, 17, 19, Utils.UI.ListIdx(Core.PV.RefMax + 1, false), NumericUpDown_RefHi_SelectionChanged);
			PlaceCombo(ComboBox_RefHi_Type, 19, 19, Core.PV.ListPVRefType(), ComboBox_RefHi_Type_SelectionChanged);
			PlaceCombo(ComboBox_RefSource, 17, 28, Utils.Enumeration.GetEnumList<Core.PV.IOPvRefDef>(), ComboBox_RefSource_SelectionChanged);
			PlaceCombo(ComboBox_RefSourceIdx, 19, 28, new List<string>(), ComboBox_RefSourceIdx_SelectionChanged);
			PlaceCombo(ComboBox_RefSourcePort, 21, 28, new List<string>(), ComboBox_RefSourcePort_SelectionChanged);
			PlaceCombo(comboBoxSwitchPriSecSelection, 27, 2, Utils.Enumeration.GetEnumList<Core.PV.LoadLineDef>(), ComboBoxSwitchPriSecSelection_SelectionChanged);
			PlaceCombo(ComboBox_PV_Switch, 27, 10, Utils.Enumeration.GetEnumList<Core.PV.SwitchDef>(), ComboBox_PV_Switch_SelectionChanged);
			PlaceCombo(ComboBox_Switch_Idx, 27, 18, new List<string>(), ComboBox_Switch_Idx_SelectionChanged);
			PlaceCombo(ComboBox_Switch_IdxIdx, 27, 26, new List<string>(), ComboBox_Switch_IdxIdx_SelectionChanged);
			// All check boxes sit in 12-column by 2-row slots. Most of them stack in column 47,
			// two rows apart, from row 3 downward.
			PlaceCheck(CheckBox_EnablFlow, 3, 47, "Enable Flow", CheckBox_EnablFlowTapped);
			PlaceCheck(CheckBox_OutputDP, 5, 47, "Output DP", CheckBox_OutputDPTapped);
			PlaceCheck(CheckBox_NtLowLimit, 7, 47, "Nt Lo Limit", CheckBox_NtLowLimitTapped);
			PlaceCheck(CheckBox_DACHi_Cutoff_Enable, 9, 47, "Cutoff Max", CheckBox_DACHi_Cutoff_EnableTapped);
			PlaceCheck(CheckBox_DACLo_Cutoff_Enable, 11, 47, "Cutoff Min", CheckBox_DACLo_Cutoff_EnableTapped);
			PlaceCheck(CheckBox_Cal, 13, 47, "Cal", CheckBox_CalTapped);
			PlaceCheck(CheckBox_RevereseDACForColdWater, 15, 47, "Reverse DAC Cold Water", CheckBox_RevereseDACForColdWaterTapped);
			PlaceCheck(CheckBox_EnableOverrideRH, 17, 47, "Override RH", CheckBox_EnableOverrideRH_Tapped);
			PlaceCheck(CheckBox_EnableOverrideDewPoint, 19, 47, "Override Dew Point", CheckBox_EnableOverrideDewPoint_Tapped);
			PlaceCheck(CheckBox_EnableDACZnHt, 24, 47, "Min when Zone Ht Off", CheckBox_EnableDACZnHt_Tapped);
			PlaceCheck(CheckBox_EnableDACZnCl, 26, 47, "Min when Zone Cl Off", CheckBox_EnableDACZnCl_Tapped);
			PlaceCheck(CheckBox_Emulate, 24, 30, "Emulate", CheckBox_EmulateTapped);
			CtrlsCover = Utils.UI.Image(3, 1, 27, 62, baseGrid, Utils.UI.AssetSource("BaseScreen.png"), Stretch.Fill);
			// The cover image starts hidden, so the controls underneath it stay visible.
			CtrlsCover.IsVisible = false;
			// The channel selector starts at PVChannelIdx. Its row span of 5 covers rows 31 to 35,
			// the bottom of the grid.
			PvChBlk = new Block(Utils.UI.ListIdx(Core.PV.MaxPvChPerModule, true, "Ch#"), true, false, 470, 0, 8, true, PVChannelIdx);
			PvChBlk.BlockIdxIdxChanged += PvChBlk_BlockIdxIdxChanged;
			Utils.UI.Block(PvChBlk, 31, 2, baseGrid);
			Grid.SetRowSpan(PvChBlk, 5);
			PVChLabel = Utils.UI.TextBox(31, 30, baseGrid, theme, "", 0, 0, 150, 0, 2, 9);
			// Edits to the channel label are handled on each key release.
			PVChLabel.KeyUp += PVChLabel_KeyUp;
			PlaceCheck(CheckBox_Enable, 33, 30, "Enable", CheckBox_Enable_Tapped);
			var pvStatus = Utils.UI.Button(31, 40, baseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "PV Status");
			pvStatus.Click += PVStatus_Click;
			HtUpSeq = Utils.UI.Button(33, 40, baseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Heat-up");
			HtUpSeq.Click += HtUpSeq_Click;
			var help = Utils.UI.Button(33, 47, baseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Help");
			help.Click += Help_Click;

			// Completing the scope must come last, because a NameScope refuses further
			// registrations once it is complete. Any Register call moved after this point would
			// throw.
			NameScope.SetNameScope(this, nameScope);
			nameScope.Complete();
		}

		/// <summary>
		/// Places a combo box on a 4-column by 2-row area. With the 17 px columns and 16 px rows,
		/// that is 68 by 32 px. The handler is attached last, so assigning ItemsSource here does
		/// not invoke it.
		/// </summary>
		private void PlaceCombo(ComboBox cb, int row, int column, List<string> items, EventHandler<SelectionChangedEventArgs> handler)
		{
			// Applies the shared theme classes through the utility method before the combo box is
			// added to the grid.
			Utils.UI.ComboBox(ref cb, new string[] { "IBase", "ISetup", "IStd" });
			cb.ItemsSource = items;
			Grid.SetRow(cb, row);
			Grid.SetColumn(cb, column);
			Grid.SetColumnSpan(cb, 4);
			Grid.SetRowSpan(cb, 2);
			BaseGrid.Children.Add(cb);
			cb.SelectionChanged += handler;
		}

		/// <summary>
		/// Classes are appended here rather than replaced. The handler runs on every change of
		/// IsChecked, including changes made from code, not only on user taps.
		/// </summary>
		private void PlaceCheck(CheckBox c, int row, int column, string text, EventHandler<RoutedEventArgs> handler)
		{
			c.Classes.AddRange(new string[] { "IBase", "ISetup", "IStd" });
			c.Content = text;
			Grid.SetRow(c, row);
			Grid.SetColumn(c, column);
			Grid.SetColumnSpan(c, 12);
			Grid.SetRowSpan(c, 2);
			BaseGrid.Children.Add(c);
			c.IsCheckedChanged += handler;
		}

		/// <summary>
		/// Sets the element's Name and records it in the scope under the same string. Registering a
		/// name that the scope already holds for a different element throws.
		/// </summary>
		private static void Register(NameScope nameScope, string name, StyledElement element)
		{
			element.Name = name;
			nameScope.Register(name, element);
		}

		/// <summary>
		/// Creates a text block, adds it to the grid and places it on one cell. It is registered
		/// only when a name is given, and its class list is replaced with the supplied classes. The
		/// block is returned so callers can adjust spans, margins or size.
		/// </summary>
		private static TextBlock AddText(Grid grid, NameScope nameScope, string name, string text, int row, int column, params string[] classes)
		{
			var textBlock = new TextBlock();
			grid.Children.Add(textBlock);
			if (name != null)
			{
				Register(nameScope, name, textBlock);
			}
			textBlock.Text = text;
			Grid.SetRow(textBlock, row);
			Grid.SetColumn(textBlock, column);
			textBlock.Classes.Replace(classes);
			return textBlock;
		}

		/// <summary>
		/// Opens an embedded resource through AssetLoader and decodes it into a bitmap. A URI that
		/// does not resolve makes the open throw, which stops BuildLayout at that point.
		/// </summary>
		private static Bitmap LoadBitmap(string uri)
		{
			return new Bitmap(AssetLoader.Open(new Uri(uri)));
		}
	}
}
