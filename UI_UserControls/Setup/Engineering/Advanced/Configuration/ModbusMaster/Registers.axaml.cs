/*
 * Shows the Modbus master's command list one page at a time. The constructor builds a fixed grid
 * of text rows and Edit buttons on BaseGrid, adds a type combo and a page selector, and then calls
 * Refresh. Refresh fills each row from Cmd and the Core.ModbusMaster lookups for the page in
 * BlockIdx. Choosing a page sets BlockIdx and refills the rows. An Edit button opens RegisterEdit
 * for the command's absolute index; when the editor reports a change, the module is flagged for a
 * file write and the list refreshes. The port screen returns its settings through an event, and
 * they are copied into Core.ModbusMaster and the serial transport on the UI thread.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia.Interactivity;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using System.Collections.Generic;
using static Core.ModbusMaster;
using Utils;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.ModbusMaster;

public partial class Registers : UserControl
{
    /// <summary>
    /// BlockIdx is the zero-based page on show; BlockMax is rows per page, set once in the
    /// constructor, and it sizes every row array.
    /// </summary>
    private int BlockIdx, BlockMax;
    /// <summary>
    /// parallel column arrays: element l of each one belongs to row l of the visible page.
    /// </summary>
    private TextBlock[] Id, SlaAddr, FC, RegAddr, Data, Device, Parm, Idx, Label, En;
    private Button[] Edit;
    private ComboBox By_Type;
    private enum By_TypeDef { By_Register, By_Device }

    // the master's command list, BlockMax commands a page; the Block below the list picks the page
    public Registers()
    {
        InitializeComponent();
        BlockMax = 16;
        Id = new TextBlock[BlockMax];
        SlaAddr = new TextBlock[BlockMax];
        FC = new TextBlock[BlockMax];
        RegAddr = new TextBlock[BlockMax];
        Data = new TextBlock[BlockMax];
        Device = new TextBlock[BlockMax];
        Parm = new TextBlock[BlockMax];
        Idx = new TextBlock[BlockMax];
        Label = new TextBlock[BlockMax];
        En = new TextBlock[BlockMax];
        Edit = new Button[BlockMax];
        string[] theme = new string[] { "IBase", "ISetup", "IStd" };
        for (int l = 0; l < BlockMax; l++)
        {
            // page row l sits on grid row 5 + l, so row 15 lands on grid row 20.
            int row = 5 + l;
            Id[l] = Utils.UI.TextBlock(row, 2, BaseGrid, theme, "", 1, 2, 40);
            SlaAddr[l] = Utils.UI.TextBlock(row, 4, BaseGrid, theme, "", 1, 2, 40);
            FC[l] = Utils.UI.TextBlock(row, 6, BaseGrid, theme, "", 1, 2, 40);
            RegAddr[l] = Utils.UI.TextBlock(row, 8, BaseGrid, theme, "", 1, 2, 40);
            Data[l] = Utils.UI.TextBlock(row, 10, BaseGrid, theme, "", 1, 2, 40);
            Device[l] = Utils.UI.TextBlock(row, 12, BaseGrid, theme, "", 1, 10, 200);
            Parm[l] = Utils.UI.TextBlock(row, 22, BaseGrid, theme, "", 1, 4, 80);
            Idx[l] = Utils.UI.TextBlock(row, 26, BaseGrid, theme, "", 1, 2, 40);
            Label[l] = Utils.UI.TextBlock(row, 28, BaseGrid, theme, "", 1, 12, 240);
            En[l] = Utils.UI.TextBlock(row, 40, BaseGrid, theme, "", 1, 2, 40);
            // Edit_Click casts the button's Tag to int and treats it as the row within the page.
            Edit[l] = Utils.UI.Button(row, 42, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Edit", l);
            Edit[l].Height = 17;
            Edit[l].Click += Edit_Click;
        }
        By_Type = Utils.UI.ComboBox(1, 2, BaseGrid, Utils.Enumeration.GetEnumList<By_TypeDef>(), new string[] { "IBase", "ISetup" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 160);
        By_Type.SelectionChanged += By_Type_SelectionChanged;
        List<string> pages = new List<string>();
        // integer division, so only whole pages are listed; with RegsMax 64 there would be 4
        // pages.
        for (int p = 0; p < RegsMax / BlockMax; p++)
        {
            // labels are one-based: p = 1 gives "17-32".
            pages.Add((p * BlockMax + 1).ToString() + "-" + ((p + 1) * BlockMax).ToString());
        }
        Block pageBlock = new Block(pages, true, false, 450);
        pageBlock.BlockIdxIdxChanged += IO_BlockIdxIdxChanged;
        Utils.UI.Block(pageBlock, 22, 2, BaseGrid);
        Grid.SetRowSpan(pageBlock, 5);
        // fills the rows for page 0 before the control is first shown.
        Refresh();
    }

    private void By_Type_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
    }
    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        // turns the page row into an absolute command index: page 2, row 3 gives 2 * 16 + 3 = 35.
        int Idx = (BlockIdx * BlockMax) + (int)((Button)sender).Tag!;
        var ctrl = new RegisterEdit(Idx);
        // subscribed before the editor is shown, so its changes flag the save and redraw this
        // list.
        ctrl.EvCmdChanged += RegEdit_EvCmdChanged;
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, ctrl);
    }
    private void RegEdit_EvCmdChanged()
    {
        // flags the configuration for writing to file, then redraws the page so the edited row
        // shows its new values.
        module.IsfileWriteReq = true;
        Refresh();
    }
    private void Monitor_Click(object? sender, RoutedEventArgs e)
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new UI_UserControls.Setup.Engineering.Advanced.Diagnostics.ModbusMonitor(
            UI_UserControls.Setup.Engineering.Advanced.Diagnostics.ModbusMonitor.ModbusMonitorTypeDef.Master));
    }
    private void PortSetup_Click(object? sender, RoutedEventArgs e)
    {
        var ctrl = new UI_UserControls.Setup.Engineering.Advanced.Diagnostics.ComPorts(
            baudRate, parity, databits, stopbits, portName, DataDirCtrlEnable, Core.ModbusMaster.enable);
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, ctrl);
        ctrl.EvModifyPort += ComPort_EvModifyPort;
    }
    private void ComPort_EvModifyPort(int baudRate, int parity, int databits, int stopbits, string portName, bool dataDirCtrlEnable, bool enable)
    {
        // the new settings are posted to the Avalonia UI thread and applied there together, after
        // this handler returns.
        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            Core.ModbusMaster.baudRate = baudRate;
            Core.ModbusMaster.parity = parity;
            Core.ModbusMaster.databits = databits;
            Core.ModbusMaster.stopbits = stopbits;
            Core.ModbusMaster.portName = portName;
            // unqualified, this is the statically imported Core.ModbusMaster member, not the
            // parameter.
            DataDirCtrlEnable = dataDirCtrlEnable;
            Core.ModbusMaster.enable = enable;

            module.IsfileWriteReq = true;
            // the stored settings are updated first, then the transport is reconfigured with the
            // same values.
            serialTransport.DataDirCtrlEnable = dataDirCtrlEnable;
            serialTransport.Refresh(baudRate, parity, databits, stopbits, portName, enable);
        }, Avalonia.Threading.DispatcherPriority.Normal);
    }

    private void Comms_Click(object? sender, RoutedEventArgs e) 
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new DeviceStatus());
    }

    private void IO_BlockIdxIdxChanged(int Idx, int BlockItems)
    {
        // Idx is the zero-based page from the Block; BlockItems is not read.
        BlockIdx = Idx;
        Refresh();
    }
    private void Refresh()
    {
        for(int l=0; l< BlockMax; l++)
        {
            // page 1, row 0 gives index 16, which Id shows as 17.
            int RegIdx = (BlockMax * BlockIdx) + l;
            Id[l].Text = (RegIdx + 1).ToString(); 
            SlaAddr[l].Text = Core.ModbusMaster.SlaAddr(RegIdx).ToString();
            FC[l].Text = Utils.Enumeration.GetEnum<global::System.IO.Modbus.FCDef>((int)Cmd[RegIdx].FC).ToString();
            RegAddr[l].Text = Core.ModbusMaster.RegAddr(RegIdx).ToString();
            // the parameter type is looked up through the command's device entry even when Device
            // is 0 and the column is hidden.
            Parm[l].Text = devices[(int)Cmd[RegIdx].Device].deviceParm.PType(Cmd[RegIdx].ParmIdx);
            Idx[l].Text = (Cmd[RegIdx].Idx + 1).ToString();
            // device 0 hides the Parm and Idx columns; any other device shows them.
            if (Cmd[RegIdx].Device == 0)
            {
                Parm[l].IsVisible = false;
                Idx[l].IsVisible = false;
            }
            else
            {
                Parm[l].IsVisible = true;
                Idx[l].IsVisible = true;
            }
            Device[l].Text = Cmd[RegIdx].Device.ToString();
            Label[l].Text = Core.ModbusMaster.Label(RegIdx);
            // the En column shows √ for an enabled command and x for a disabled one.
            if (Cmd[RegIdx].Enable)
                En[l].Text = "√";
            else
                En[l].Text = "x";
        }
    }
    /// <summary>
    /// Tag holds the parent Grid, and the control removes itself from it to close.
    /// </summary>
    private void Exit_Click(object? sender, RoutedEventArgs e)
    {
        ((Grid)Tag).Children.Remove(this);  // Exit
    }
}
