/*
 * A zone picker that keeps the chosen index in the shared Core.Zone.ZnIdx and mirrors it in a
 * combo box and header text. ZnSelections (or Activate, which calls it) sets the zone count that
 * arrow navigation wraps on, and user changes raise EvRefresh. Buttons whose Tag holds a number
 * pass that choice with the hosting window through EvClosing.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace dradetro.UI
{
    public partial class ZoneBase : UserControl
    {
        private Window _thisZnWin;
        /// <summary>
        /// Number of zone labels, set in ZnSelections; it stays zero until that runs.
        /// </summary>
        private int MaxZn;

        public Window thisWindow
        {
            get { return _thisZnWin; }
            set { _thisZnWin = value; }
        }

        /// <summary>
        /// Write-only: true hides the setpoint, schedule, history and advanced controls.
        /// </summary>
        public bool IsViewOnlyThis
        {
            set
            {
                ZnSetpoint.IsVisible = !value;
                ZnSchedule.IsVisible = !value;
                ZnHistory.IsVisible = !value;
                ZnAdv.IsVisible = !value;
            }
        }

        public ZoneBase()
        {
            InitializeComponent();
        }

        private void SetZnIdx(int ZnIdx)
        {
            Core.Zone.ZnIdx = ZnIdx;
            ZnSelection.SelectedIndex = ZnIdx;
            ZnHeader.Text = ZnSelection.SelectedItem.ToString();
        }

        private void ZnIdx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetZnIdx(((ComboBox)(sender)).SelectedIndex);
            EvRefresh?.Invoke();
        }

        private void ZnIdx_Click(object sender, RoutedEventArgs e)
        {
            string BtnName = ((Button)(sender)).Name;
            if (BtnName == "ZnRight")
            {
                // With 4 zones, Right from index 3 wraps to 0, and Left from 0 wraps to 3.
                if (Core.Zone.ZnIdx < (MaxZn - 1))
                    Core.Zone.ZnIdx++;
                else
                    Core.Zone.ZnIdx = 0;
            }
            else
            {
                if (Core.Zone.ZnIdx > 0)
                    Core.Zone.ZnIdx--;
                else
                    Core.Zone.ZnIdx = (MaxZn - 1);
            }
            SetZnIdx(Core.Zone.ZnIdx);
            EvRefresh?.Invoke();
        }

        public void Activate(List<string> zoneLabels)
        {
            ZnSelections(zoneLabels);
            EvRefresh?.Invoke();

            // Precondition: thisWindow must be assigned first, since this dereferences it.
            _thisZnWin.Show();
        }

        public void ZnSelections(List<string> zoneLabels)
        {
            MaxZn = zoneLabels.Count;

            ZnSelection.ItemsSource = zoneLabels;

            // Resets a stale index when the list shrinks: index 5 with 3 labels becomes 0.
            if (Core.Zone.ZnIdx >= MaxZn)
            {
                Core.Zone.ZnIdx = 0;
            }
            SetZnIdx(Core.Zone.ZnIdx);
        }

        private void ZnWinClick(object sender, RoutedEventArgs e)
        {
            // The Tag must be a string holding an integer, which is cast to ZnWindows.
            ZnWindows ZnWin = (ZnWindows)int.Parse((string)((Button)sender).Tag);
            EvClosing?.Invoke(_thisZnWin, ZnWin);
        }

        public event Closing EvClosing;
        public event Refresh EvRefresh;
    }
}
