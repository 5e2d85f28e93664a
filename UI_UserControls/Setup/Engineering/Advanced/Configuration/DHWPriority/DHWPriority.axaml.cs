/*
 * Edits the DHW priority settings held in Core.DHWPriority.Dat. The constructor copies each stored
 * flag and both input indexes into the page controls. Exit_Click compares them with the stored
 * values, and if any differs it writes them all back and requests a file write. Either way it
 * removes the page from the Grid held in its Tag.
 */
using Avalonia.Interactivity;
using Avalonia.Controls;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.DHWPriority;

public partial class Config : UserControl
{
    /// <summary>
    /// The input module and port lists must be filled before their stored indexes are selected, or
    /// the selection has no items to point to.
    /// </summary>
    public Config()
    {
        InitializeComponent();
        DHWPriorityEnable.IsChecked = Core.DHWPriority.Dat.Enable;
        DHWSourceZone.IsChecked = Core.DHWPriority.Dat.Src_Zone_Enable;
        DHWSourceInput.IsChecked = Core.DHWPriority.Dat.Src_Input_Enable;
        DHWZoneTypeUFH.IsChecked = Core.DHWPriority.Dat.OverrideUFH;
        DHWZoneTypeUProbe.IsChecked = Core.DHWPriority.Dat.OverrideUProbe;
        DHWZoneTypeRAD.IsChecked = Core.DHWPriority.Dat.OverrideRAD;
        DHWZoneTypeProbe.IsChecked = Core.DHWPriority.Dat.OverrideProbe;
        DHWZoneTypeE_UFH.IsChecked = Core.DHWPriority.Dat.OverrideE_UFH;
        InputModule.ItemsSource = Core.IO.ListIO();
        InputModule.SelectedIndex = Core.DHWPriority.Dat.Src_Input_Module_Idx;
        InputPort.ItemsSource = Core.DigIn.ListDigialInput();
        InputPort.SelectedIndex = Core.DHWPriority.Dat.Src_Input_Module_Input_Idx;
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        // All ten values are compared so that closing without an edit leaves the data untouched
        // and requests no save.
        if (
              (Core.DHWPriority.Dat.Enable != DHWPriorityEnable.IsChecked) ||
              (Core.DHWPriority.Dat.Src_Zone_Enable != DHWSourceZone.IsChecked) ||
              (Core.DHWPriority.Dat.Src_Input_Enable != DHWSourceInput.IsChecked) ||
              (Core.DHWPriority.Dat.OverrideUFH != DHWZoneTypeUFH.IsChecked) ||
              (Core.DHWPriority.Dat.OverrideUProbe != DHWZoneTypeUProbe.IsChecked) ||
              (Core.DHWPriority.Dat.OverrideRAD != DHWZoneTypeRAD.IsChecked) ||
              (Core.DHWPriority.Dat.OverrideProbe != DHWZoneTypeProbe.IsChecked) ||
              (Core.DHWPriority.Dat.OverrideE_UFH != DHWZoneTypeE_UFH.IsChecked) ||
              (Core.DHWPriority.Dat.Src_Input_Module_Idx != InputModule.SelectedIndex) ||
              (Core.DHWPriority.Dat.Src_Input_Module_Input_Idx != InputPort.SelectedIndex)
           )
        {
            Core.DHWPriority.Dat.Enable = (bool)DHWPriorityEnable.IsChecked;
            Core.DHWPriority.Dat.Src_Zone_Enable = (bool)DHWSourceZone.IsChecked;
            Core.DHWPriority.Dat.Src_Input_Enable = (bool)DHWSourceInput.IsChecked;
            Core.DHWPriority.Dat.OverrideUFH = (bool)DHWZoneTypeUFH.IsChecked;
            Core.DHWPriority.Dat.OverrideUProbe = (bool)DHWZoneTypeUProbe.IsChecked;
            Core.DHWPriority.Dat.OverrideRAD = (bool)DHWZoneTypeRAD.IsChecked;
            Core.DHWPriority.Dat.OverrideProbe = (bool)DHWZoneTypeProbe.IsChecked;
            Core.DHWPriority.Dat.OverrideE_UFH = (bool)DHWZoneTypeE_UFH.IsChecked;
            // Indexes are stored as list positions, so they depend on the order of Core.IO.ListIO
            // and Core.DigIn.ListDigialInput.
            Core.DHWPriority.Dat.Src_Input_Module_Idx = InputModule.SelectedIndex;
            Core.DHWPriority.Dat.Src_Input_Module_Input_Idx = InputPort.SelectedIndex;
            // Set only when something changed.
            Core.DHWPriority.module.IsfileWriteReq = true;
        }
        (Tag as Grid).Children.Remove((Control)this);
    }

    private void Help_Click(object sender, RoutedEventArgs e)
    {
    }
}
