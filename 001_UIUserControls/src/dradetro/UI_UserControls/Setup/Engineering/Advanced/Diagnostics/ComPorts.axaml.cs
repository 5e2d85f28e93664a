using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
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
    private Action action = Action.Attach;
    private enum Action
    {
        Attach,
        Detach
    }
    private ComboBox PortSelections;
    private TextBlock PortSelectionsErr;
    public event ModifyPort? EvModifyPort;
    public delegate void ModifyPort(int baudRate, int parity, int databits, int stopbits, string portName, bool enable);
    public ComPorts()
    {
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
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        if (EvModifyPort is not null)
        {
            EvModifyPort(
              BaudRate.SelectedIndex,
              Parity.SelectedIndex,
              DataBits.SelectedIndex,
              StopBits.SelectedIndex,
              Port.Text,
              Enable.IsChecked!.Value
              );
        }
        ((Grid)Tag!).Children.Remove(this);
    }

    private void PortAttachDetach_Click(object sender, RoutedEventArgs e)
    {
        if (((string?)PortAttachDetach.Content) == "Attach")
        {
            
            Port.Text = (string?)PortSelections.SelectedItem;
            action = Action.Detach;
        }
        else
        {
            Port.Text = "";
            action = Action.Attach;
        }
        Refresh();
    }
}
