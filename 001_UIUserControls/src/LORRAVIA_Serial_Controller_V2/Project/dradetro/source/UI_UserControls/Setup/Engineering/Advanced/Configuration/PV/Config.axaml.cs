using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.IO.Ports;
namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.PV
{
	public partial class Config : UserControl
	{
		private void BuildLayout()
		{
			var nameScope = new NameScope();

			var baseGrid = new Grid();
			Content = baseGrid;
			Register(nameScope, "BaseGrid", baseGrid);
			baseGrid.Background = new ImageBrush { Source = LoadBitmap("resm:dradetro.Assets.BaseScreen.png") };

			baseGrid.RowDefinitions.Add(new RowDefinition(3, GridUnitType.Pixel));
			baseGrid.RowDefinitions.Add(new RowDefinition(7, GridUnitType.Pixel));
			for (int i = 0; i < 33; i++)
			{
				baseGrid.RowDefinitions.Add(new RowDefinition(16, GridUnitType.Pixel));
			}
			baseGrid.RowDefinitions.Add(new RowDefinition(8, GridUnitType.Pixel));

			baseGrid.ColumnDefinitions.Add(new ColumnDefinition(10, GridUnitType.Pixel));
			baseGrid.ColumnDefinitions.Add(new ColumnDefinition(23, GridUnitType.Pixel));
			for (int i = 0; i < 64; i++)
			{
				baseGrid.ColumnDefinitions.Add(new ColumnDefinition(17, GridUnitType.Pixel));
			}
			baseGrid.ColumnDefinitions.Add(new ColumnDefinition(5, GridUnitType.Pixel));

			AddText(baseGrid, nameScope, "WinHeader", "PV Config", 0, 0, "IBase", "ISetup", "IHdrWin");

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
			baseGrid.Children.Add(exit);
			Register(nameScope, "Exit", exit);
			Grid.SetRow(exit, 31);
			Grid.SetColumn(exit, 52);
			exit.Classes.Replace(new[] { "IBase", "IIconStdL1" });
			var exitPanel = new StackPanel();
			exit.Content = exitPanel;
			exitPanel.Children.Add(new Image { Source = LoadBitmap("resm:dradetro.Assets.IconExit.png"), Width = 55 });
			exitPanel.Children.Add(new TextBlock { Text = "Exit", Classes = { "IBase", "ISetup", "IIcon", "" } });

			var flowEmul = new Slider();
			baseGrid.Children.Add(flowEmul);
			Register(nameScope, "FlowEmul", flowEmul);
			flowEmul.UseLayoutRounding = false;
			Grid.SetRow(flowEmul, 5);
			Grid.SetRowSpan(flowEmul, 20);
			Grid.SetColumn(flowEmul, 1);
			Grid.SetColumnSpan(flowEmul, 2);
			flowEmul.Orientation = Orientation.Vertical;

			var refEmul = new Slider();
			baseGrid.Children.Add(refEmul);
			Register(nameScope, "RefEmul", refEmul);
			refEmul.UseLayoutRounding = false;
			Grid.SetRow(refEmul, 24);
			Grid.SetRowSpan(refEmul, 2);
			Grid.SetColumn(refEmul, 2);
			Grid.SetColumnSpan(refEmul, 20);

			AddText(baseGrid, nameScope, "HeaderLoadLine", "", 21, 37, "IBase", "ISetup", "IErr");
			AddText(baseGrid, nameScope, "ErrMsgPVComms", "Comms ErrMsg", 22, 37, "IBase", "ISetup", "IErr");
			AddText(baseGrid, nameScope, "ErrMsgIOComms", "Comms ErrMsg", 23, 37, "IBase", "ISetup", "IErr");

			var labelFlow = AddText(baseGrid, nameScope, "Label_Flow", "Flow", 5, 2, "IBase", "ISetup", "IHdr");
			Grid.SetColumnSpan(labelFlow, 3);
			Grid.SetRowSpan(labelFlow, 2);
			labelFlow.VerticalAlignment = VerticalAlignment.Stretch;
			labelFlow.HorizontalAlignment = HorizontalAlignment.Left;

			AddText(baseGrid, nameScope, "FlowMsg", "Flow", 5, 5, "IBase", "ISetup", "IComment");
			AddText(baseGrid, nameScope, "Label_FlowSource", "Source", 7, 2, "IBase", "ISetup", "IMin");
			AddText(baseGrid, nameScope, "Label_FlowHiLo", "Max/Min(°C)", 7, 10, "IBase", "ISetup", "IMin");

			var pictureBoxGraph = new Button();
			baseGrid.Children.Add(pictureBoxGraph);
			Register(nameScope, "PictureBox_Graph", pictureBoxGraph);
			Grid.SetRow(pictureBoxGraph, 8);
			Grid.SetColumn(pictureBoxGraph, 14);
			Grid.SetRowSpan(pictureBoxGraph, 5);
			Grid.SetColumnSpan(pictureBoxGraph, 5);
			pictureBoxGraph.HorizontalAlignment = HorizontalAlignment.Center;
			pictureBoxGraph.Background = Brushes.Transparent;
			var graph = new Image();
			pictureBoxGraph.Content = graph;
			Register(nameScope, "Graph", graph);
			graph.Source = LoadBitmap("resm:dradetro.Assets.PV_LL_Forward.bmp");
			graph.Stretch = Stretch.Uniform;

			AddText(baseGrid, nameScope, null, "Output", 5, 20, "IBase", "ISetup", "IHdr");
			AddText(baseGrid, nameScope, "OutputMsg", "OutputMsg", 5, 30, "Base", "ISetup", "IComment");
			AddText(baseGrid, nameScope, "LabelDACHiLo", "Max/Min(V)", 7, 20, "IBase", "ISetup", "IMin");
			AddText(baseGrid, nameScope, "LabelNtLinit", "Nt Lo Limit", 10, 20, "IBase", "ISetup", "IMin");

			var labelDacHiDp = AddText(baseGrid, nameScope, "LabelDACHiDP", ".", 9, 24, "IBase", "ISetup", "IHdr");
			labelDacHiDp.Margin = new Thickness(5, -3, 0, 0);

			var labelDacLoDp = AddText(baseGrid, nameScope, "LabelDACLoDP", ".", 12, 24, "IBase", "ISetup", "IHdr");
			labelDacLoDp.Margin = new Thickness(5, -3, 0, 0);

			AddText(baseGrid, nameScope, "LabelDACHiLoCutoff", "Cutoff Max/Min(V)", 7, 30, "IBase", "ISetup", "IMin");

			var labelDacHiDpCutoff = AddText(baseGrid, nameScope, "LabelDACHiDPCutoff", ".", 9, 34, "IBase", "ISetup", "IHdr");
			labelDacHiDpCutoff.Margin = new Thickness(5, -3, 0, 0);
			labelDacHiDpCutoff.Width = 4;

			var labelDacLoDpCutoff = AddText(baseGrid, nameScope, "LabelDACLoDPCutoff", ".", 12, 34, "IBase", "ISetup", "IHdr");
			labelDacLoDpCutoff.Margin = new Thickness(5, -3, 0, 0);
			labelDacLoDpCutoff.Width = 4;

			AddText(baseGrid, nameScope, "LabelDAC_MaxMin", "DAC Max/Min", 7, 40, "IBase", "ISetup", "IMin");

			var reference = AddText(baseGrid, nameScope, null, "Reference", 14, 12, "Base", "ISetup", "IHdr");
			Grid.SetColumnSpan(reference, 20);
			reference.Margin = new Thickness(0, 0, 0, 0);

			AddText(baseGrid, nameScope, "ReferenceMsg", "ReferenceMsg", 14, 18, "IBase", "ISetup", "IComment");
			AddText(baseGrid, nameScope, "LabelNumericUpDown_RefLo", "Min", 16, 12, "IBase", "ISetup", "IMin");
			AddText(baseGrid, nameScope, "LabelNumericUpDown_RefHi", "Max", 16, 19, "IBase", "ISetup", "IMin");
			AddText(baseGrid, nameScope, "Label_RefSource", "Source", 16, 28, "IBase", "ISetup", "IMin");

			var labelLoadLine = AddText(baseGrid, nameScope, "Label_PV_LoadLine", "Load Line", 26, 2, "IBase", "ISetup", "IMin");
			labelLoadLine.Margin = new Thickness(0, -4, 0, 0);

			var labelSwitch = AddText(baseGrid, nameScope, "Label_PV_Switch", "Switch", 26, 8, "IBase", "ISetup", "IMin");
			labelSwitch.Margin = new Thickness(0, -4, 0, 0);

			var errMsg = AddText(baseGrid, nameScope, "ErrMsg", "ErrMsg", 18, 2, "IBase", "ISetup", "IErr");
			errMsg.TextWrapping = TextWrapping.Wrap;
			Grid.SetColumnSpan(errMsg, 8);
			Grid.SetRowSpan(errMsg, 5);
			errMsg.Width = 140;
			errMsg.Height = 100;

			NameScope.SetNameScope(this, nameScope);
			nameScope.Complete();
		}

		private static void Register(NameScope nameScope, string name, StyledElement element)
		{
			element.Name = name;
			nameScope.Register(name, element);
		}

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

		private static Bitmap LoadBitmap(string uri)
		{
			return new Bitmap(AssetLoader.Open(new Uri(uri)));
		}
	}
}
