/*
 * Edits the label of the selected zone, by typing, tapping or the on-screen keypad. Each edit
 * writes straight into Core.Zone.ZonePf at Core.Zone.ZnIdx and sets parmChanged. The zone selector
 * changes that shared index and reloads both text views from it. Exit copies any text that still
 * differs into the profile and, if anything changed, raises the module's file-write request.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using Core;
using Avalonia.Input;
using Avalonia.Threading;
using dradetro.Desktop;
using Utils;

namespace dradetro.UI_UserControls.User.Setup;

public partial class EditZoneLabel : UserControl
{
    KeyPad keypad;

    /// <summary>
    /// This flag is not reset when the zone is switched, so edits to several zones lead to one
    /// write request at Exit.
    /// </summary>
    bool parmChanged=false;

    public EditZoneLabel()
    {
        InitializeComponent();

        ZnName.Text = Core.Zone.ZonePf[Core.Zone.ZnIdx].label;
        keypad = new KeyPad(ZnName.Text, 0, false, false, BaseGrid, 14, 0);
        keypad.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
        keypad.Changed += Kp_Changed;

        ZoneSelect.SelectedIndex = Core.Zone.ZnIdx;
        ZoneSelect.ZoneSelectionChanged += ZoneSelect_ZoneSelectionChanged;
    }

    private void ZnName_Tapped(object sender, RoutedEventArgs e)
    {
        Core.Zone.ZonePf[Core.Zone.ZnIdx].label = ZnName.Text;
        parmChanged = true;

    }
    private void ZnName_KeyUp(object sender, KeyEventArgs e)
    {
        TextBox txt = (TextBox)sender;
        Core.Zone.ZonePf[Core.Zone.ZnIdx].label = txt.Text;
        parmChanged = true;
    }

    private void Kp_Changed(string txt, int tag)
    {

        ZnName.Text = txt;
        Core.Zone.ZonePf[Core.Zone.ZnIdx].label = txt;
        parmChanged = true;

    }
    private void ZoneSelect_ZoneSelectionChanged(int ZnIdx)
    {
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            // This is the index shared with the rest of the program, not a copy local to this
            // screen.
            Core.Zone.ZnIdx = ZnIdx;
            keypad.Text = Core.Zone.ZonePf[Core.Zone.ZnIdx].label;
            ZnName.Text = Core.Zone.ZonePf[Core.Zone.ZnIdx].label;
        }, DispatcherPriority.Normal);
    }


    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        if (Core.Zone.ZonePf[Core.Zone.ZnIdx].label != ZnName.Text)
        {
            Core.Zone.ZonePf[Core.Zone.ZnIdx].label = ZnName.Text;

            parmChanged = true;
        }

        if (parmChanged) 
        {
            Core.Zone.module.IsfileWriteReq = true;
        }
        Grid g = (Grid)Tag;
        g.Children.Remove(this);
    }
}
