/*
 * A zone picker: a combo box built over the BaseGrid lists zone labels and starts at
 * Core.Zone.ZnIdx, and left/right buttons step through the zones with wraparound. Both the combo
 * box and the buttons raise ZoneSelectionChanged, and the control subscribes to its own event,
 * which is how a button step reaches the combo box.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using Core;
using static Utils.UI;
using System;
using Avalonia.Markup.Xaml;

namespace dradetro.UI_UserControls
{
    /// <summary>
    /// Interaction logic for ZoneSelect.xaml
    /// </summary>
    public partial class ZoneSelect : UserControl
    {
        private comboBox ZnSelection;

        public event ZoneSelectionChangedDelegate ZoneSelectionChanged;

        public int SelectedIndex { get { return ZnSelection.SelectedIndex; } set { ZnSelection.SelectedIndex = value; } }
        
        public ZoneSelect()
        {
            AvaloniaXamlLoader.Load(this);
            ZnLeft = this.FindControl<Button>("ZnLeft");
            ZnRight = this.FindControl<Button>("ZnRight");
            ZnSelection = new comboBox(this.FindControl<Grid>("BaseGrid"), 1, 5, Core.Zone.GetLabels(), Core.Zone.ZnIdx, GridType.IUser);
            ZnSelection.Width = 225;
            ZnSelectionType = this.FindControl<TextBlock>("ZnSelectionType");
            // Listening to its own event lets button clicks and outside raisers move the combo
            // box.
            ZoneSelectionChanged += new ZoneSelectionChangedDelegate(this.ZoneSelect_ZoneSelectionChanged);
            ZnSelection.selectionChanged += ZnSelection_selectionChanged;
            ZnSelectionTypeTextSet(Core.Zone.ZnIdx);
        }

        void ZoneSelect_ZoneSelectionChanged(int ZnIdx)
        {
            // Assigns only when the index differs, so a raise carrying the current index changes
            // nothing.
            if (ZnIdx != ZnSelection.SelectedIndex)
                ZnSelection.SelectedIndex = ZnIdx;
        }
        void ZnSelection_selectionChanged(ComboBox sender, int Idx, string item)
        {
            int c = ZnSelection.SelectedIndex;

            ZnSelectionTypeTextSet(c);

            if (ZoneSelectionChanged != null) ZoneSelectionChanged(c);
        }
        private void ZnSelectionTypeTextSet(int ZnIdx)
        {
            // Generic zone types show just the type name; other types append source type and LvSl,
            // joined by "/".
            if (Core.Zone.ZonePf[ZnIdx].Type != Core.Zone.ZnTypeDef.Generic_Z && Core.Zone.ZonePf[ZnIdx].Type != Core.Zone.ZnTypeDef.Generic_ZN)
            {
                ZnSelectionType.Text = (Core.Zone.ZonePf[ZnIdx].Type) + "/" + Core.Zone.ZonePf[ZnIdx].SrcType + "/" + Core.Zone.ZonePf[ZnIdx].LvSl;
            }
            else ZnSelectionType.Text = Core.Zone.ZonePf[ZnIdx].Type.ToString();
        }
        void ZnIdx_Click(object sender, RoutedEventArgs e)
        {
            int  c = ZnSelection.SelectedIndex;
            string s = ((Button)sender).Name;

            // Any button not named ZnRight steps left. With max_zones 8, right from 7 wraps to 0
            // and left from 0 wraps to 7.
            switch (s)
            {
                case "ZnRight":
                    if (c < Env.Dat.max_zones-1) c++; else c = 0;
                break;
                default:
                    if (c > 0) c--; else c = Env.Dat.max_zones - 1;
                break;
            }

            // The click only raises the event; the combo box moves through
            // ZoneSelect_ZoneSelectionChanged.
            if (ZoneSelectionChanged != null) ZoneSelectionChanged(c);
        }
    }
}
