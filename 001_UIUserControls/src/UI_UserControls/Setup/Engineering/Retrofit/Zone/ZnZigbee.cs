using Avalonia.Controls;
using Avalonia.Interactivity;

namespace dradetro.UI_UserControls.Setup.Engineering.Retrofit.Zone
{
    // the Zigbee devices of a zone: pair, list and remove them (opened by the Advanced menu and a zone's advanced screen)
    public class ZnZigbee : UserControl
    {
        Grid grid;
        int ZnIdx;
        bool IsSetup;

        public ZnZigbee(int zoneIdx, Utils.UI.GridType gridType, bool setup)
        {
            ZnIdx = zoneIdx;
            IsSetup = setup;
            grid = new Grid { RowDefinitions = new RowDefinitions("40,*,40") };
            grid.Classes.Add("ISetup");
            Utils.UI.TextBlock(0, 0, grid, new string[] { "IBase", "ISetup", "IHdrWin" }, "Zigbee Devices");
            Button exit = Utils.UI.Button(2, 0, grid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Exit");
            exit.Click += Exit_Click;
            Content = grid;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ((Grid)Tag).Children.Remove(this);
        }
    }
}
