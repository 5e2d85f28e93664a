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
    private int BlockIdx, BlockMax;
    private TextBlock[] Id, SlaAddr, FC, RegAddr, Data, Device, Parm, Idx, Label, En;
    private Button[] Edit;
    private ComboBox By_Type;
    private enum By_TypeDef { By_Register, By_Device }

    private void By_Type_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
    }
    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        int Idx = (BlockIdx * BlockMax) + (int)((Button)sender).Tag!;
        var ctrl = new RegisterEdit(Idx);
        ctrl.EvCmdChanged += RegEdit_EvCmdChanged;
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, ctrl);
    }
    private void RegEdit_EvCmdChanged()
    {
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
    private void ComPort_EvModifyPort(int baudRate, int parity, int databits, int stopbits, string portName, bool enable)
    {
        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            Core.ModbusMaster.baudRate = baudRate;
            Core.ModbusMaster.parity = parity;
            Core.ModbusMaster.databits = databits;
            Core.ModbusMaster.stopbits = stopbits;
            Core.ModbusMaster.portName = portName;
            DataDirCtrlEnable = false;
            Core.ModbusMaster.enable = enable;

            module.IsfileWriteReq = true;
            serialTransport.Refresh(baudRate, parity, databits, stopbits, portName, enable);
        }, Avalonia.Threading.DispatcherPriority.Normal);
    }

    private void Comms_Click(object? sender, RoutedEventArgs e) 
    {
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new DeviceStatus());
    }

    private void IO_BlockIdxIdxChanged(int Idx, int BlockItems)
    {
        BlockIdx = Idx;
        Refresh();
    }
    private void Refresh()
    {
        for(int l=0; l< BlockMax; l++)
        {
            int RegIdx = (BlockMax * BlockIdx) + l;
            Id[l].Text = (RegIdx + 1).ToString(); 
            SlaAddr[l].Text = Core.ModbusMaster.SlaAddr(RegIdx).ToString();
            FC[l].Text = Utils.Enumeration.GetEnum<global::System.IO.Modbus.FCDef>((int)Cmd[RegIdx].FC).ToString();
            RegAddr[l].Text = Core.ModbusMaster.RegAddr(RegIdx).ToString();
            Parm[l].Text = devices[(int)Cmd[RegIdx].Device].deviceParm.PType(Cmd[RegIdx].ParmIdx);
            Idx[l].Text = (Cmd[RegIdx].Idx + 1).ToString();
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
            if (Cmd[RegIdx].Enable)
                En[l].Text = "√";
            else
                En[l].Text = "x";
        }
    }
    private void Exit_Click(object? sender, RoutedEventArgs e)
    {
        ((Grid)Tag).Children.Remove(this);  // Exit
    }
}
