/*
 * Builds a serial-port settings panel in BaseGrid, with the baud rate, parity, data bits and stop
 * bits combo boxes preselected by list position. A button switches between picking a port from the
 * system's port names and showing the attached port name. The constructor lays out the controls,
 * chooses the mode from whether a port name was given, then calls Refresh to show the matching
 * controls. On exit, the selections go to EvModifyPort subscribers and the panel removes itself
 * from the Grid held in its Tag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Core;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Diagnostics;

public partial class ComPorts : UserControl
{
    private ComboBox BaudRate;
    private ComboBox Parity;
    private ComboBox DataBits;
    private ComboBox StopBits;
    private TextBlock Port;
    private CheckBox DataDir;
    private CheckBox Enable;
    private Button PortAttachDetach;
    /// <summary>
    /// Holds the operation the button offers next; Refresh reads it to set the button label and
    /// which port control is visible.
    /// </summary>
    private Action action = Action.Attach;
    private enum Action
    {
        Attach,
        Detach
    }
    private ComboBox PortSelections;
    private TextBlock PortSelectionsErr;
    public event ModifyPort? EvModifyPort;
    public delegate void ModifyPort(int baudRate, int parity, int databits, int stopbits, string portName, bool dataDirCtrlEnable, bool enable);
    public ComPorts()
    {
    }

    // the port settings of the Modbus master or slave, in the codes SerialTransport uses (Rs): the list positions
    public ComPorts(int baudRate, int parity, int databits, int stopbits, string portName, bool dataDirCtrlEnable, bool enable)
    {
        InitializeComponent();
        Grid g = BaseGrid;
        string[] theme = new string[] { "IBase", "ISetup", "IStd" };
        Utils.UI.TextBlock(7, 2, g, theme, "Baud Rate");
        BaudRate = Utils.UI.ComboBox(6, 10, g, new List<string> { "9600", "19200", "57600", "115200" }, theme, baudRate);
        Utils.UI.TextBlock(10, 2, g, theme, "Parity");
        Parity = Utils.UI.ComboBox(9, 10, g, new List<string> { "None", "Odd", "Even" }, theme, parity);
        Utils.UI.TextBlock(13, 2, g, theme, "Data Bits");
        DataBits = Utils.UI.ComboBox(12, 10, g, new List<string> { "7", "8" }, theme, databits);
        Utils.UI.TextBlock(16, 2, g, theme, "Stop Bits");
        StopBits = Utils.UI.ComboBox(15, 10, g, new List<string> { "1", "2" }, theme, stopbits);
        Utils.UI.TextBlock(19, 2, g, theme, "Port");
        Port = Utils.UI.TextBlock(19, 10, g, theme, portName);
        // Occupies roughly the same cells as Port and starts at index 0; Refresh keeps only one of
        // the two visible.
        PortSelections = Utils.UI.ComboBox(18, 10, g, new List<string>(SerialPort.GetPortNames()), theme, 0);
        // The error text is non-empty only when the system reports no serial ports.
        PortSelectionsErr = Utils.UI.TextBlock(19, 22, g, theme, SerialPort.GetPortNames().Length == 0 ? "No serial port" : "");
        PortAttachDetach = Utils.UI.Button(18, 17, g, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Detach");
        PortAttachDetach.Click += PortAttachDetach_Click;
        DataDir = Utils.UI.CheckBox(22, 10, g, Utils.UI.GridType.Setup, "Data Direction Control", 0, 0, 0, null, dataDirCtrlEnable);
        Enable = Utils.UI.CheckBox(24, 10, g, Utils.UI.GridType.Setup, "Enable", 0, 0, 0, null, enable);
        // A non-empty port name counts as already attached, so the button offers Detach; an empty
        // name offers Attach.
        action = portName.Length > 0 ? Action.Detach : Action.Attach;
        Refresh();
    }

    private void Refresh()
    {
        if (action == Action.Attach)
        {
            PortAttachDetach.Content = "Attach";
            PortSelections.IsVisible = true;
            Port.IsVisible = false;
        }
        else
        {
            PortAttachDetach.Content = "Detach";
            PortSelections.IsVisible = false;
            Port.IsVisible = true;
        }
    }
    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        // Subscribers receive SelectedIndex values rather than the displayed text; for example,
        // Parity "Even" arrives as 2. The panel is removed from its Grid whether or not anyone
        // subscribed.
        if (EvModifyPort is not null)
        {
            EvModifyPort(
              BaudRate.SelectedIndex,
              Parity.SelectedIndex,
              DataBits.SelectedIndex,
              StopBits.SelectedIndex,
              Port.Text,
              DataDir.IsChecked!.Value,
              Enable.IsChecked!.Value
              );
        }
        ((Grid)Tag!).Children.Remove(this);
    }

    private void PortAttachDetach_Click(object sender, RoutedEventArgs e)
    {
        // Branches on the button label, which Refresh keeps in step with action.
        if (((string?)PortAttachDetach.Content) == "Attach")
        {
            
            // Copies the chosen name into Port, so Exit_Click reports it as the port name.
            Port.Text = (string?)PortSelections.SelectedItem;
            action = Action.Detach;
        }
        else
        {
            // Clearing the name means Exit_Click reports an empty port name after a detach.
            Port.Text = "";
            action = Action.Attach;
        }
        Refresh();
    }
}
