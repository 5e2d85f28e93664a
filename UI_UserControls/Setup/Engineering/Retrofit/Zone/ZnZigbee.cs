/*
 * Lists up to eight Zigbee devices of one zone from Core.Zigbee.devices.database and lets the user
 * pair, inspect, run functions on and remove them. DevList maps each display line to its database
 * index, and every row button's Tag is its line number, so handlers go from line to DevList to
 * database. PageRefresh rebuilds DevList and every line when the screen opens, when the zone
 * changes, after each action and on every engine heartbeat, which Exit unsubscribes from. In setup
 * mode a combo picks the zone; Manual, Info and screen-type functions open a WinUserControl over
 * the Grid held in Tag.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

namespace dradetro.UI_UserControls.Setup.Engineering.Retrofit.Zone
{
    // the Zigbee devices of a zone: pair, list and remove them (opened by the Advanced menu and a zone's advanced screen)
    public partial class ZnZigbee : UserControl
    {
        /// <summary>
        /// Only the zone's first eight devices, in database order, are listed; others in that zone
        /// get no line.
        /// </summary>
        const int MaxLines = 8;
        /// <summary>
        /// Each line has two function buttons; a device's functions after the first two have no
        /// button.
        /// </summary>
        const int FnMax = 2;
        int ZnIdx;
        bool IsSetup;
        Utils.UI.GridType gridType;
        Utils.UI.comboBox ZoneSel;
        /// <summary>
        /// Rebuilt on every refresh, because removing a device shifts the database indexes that
        /// follow it.
        /// </summary>
        List<int> DevList = new List<int>();    // database index of each line
        TextBlock[] DevType, DevName, Paired, Responding, BattLow, Calibrated, Strength;
        Button[][] Fn;
        Button[] Info, Remove;

        public ZnZigbee(int zoneIdx, Utils.UI.GridType gridType, bool setup)
        {
            InitializeComponent();
            ZnIdx = zoneIdx;
            IsSetup = setup;
            this.gridType = gridType;
            // Pair_Click and Manual_Click cast SelectedIndex back to DeviceType, which relies on
            // this list being in the enum's value order.
            AddType.ItemsSource = Utils.Enumeration.GetEnumList<Core.Zigbee.IDevice.DeviceType>();
            AddType.SelectedIndex = 0;

            // setup: the engineer picks the zone; from a zone's screen the zone is that one
            if (IsSetup)
            {
                List<string> zones = new List<string>();
                // One entry per zone from 0, so the combo's index is the zone index that
                // ZoneSel_selectionChanged stores.
                for (int z = 0; z < Core.Env.Dat.max_zones; z++)
                {
                    zones.Add("Zn" + (z + 1).ToString() + " " + Core.Zone.ZonePf[z].label);
                }
                ZoneSel = new Utils.UI.comboBox(BaseGrid, 1, 34, zones, ZnIdx, gridType);
                ZoneSel.selectionChanged += ZoneSel_selectionChanged;
            }

            string[] hdr = new string[] { "IBase", "ISetup", "IHdr" };
            string[] theme = new string[] { "IBase", "ISetup", "IStd" };
            Utils.UI.TextBlock(8, 1, BaseGrid, hdr, "Type", 0, 0, 120);
            Utils.UI.TextBlock(8, 9, BaseGrid, hdr, "Name", 0, 0, 120);
            Utils.UI.TextBlock(8, 15, BaseGrid, hdr, "Pair", 0, 0, 50);
            Utils.UI.TextBlock(8, 18, BaseGrid, hdr, "Resp", 0, 0, 50);
            Utils.UI.TextBlock(8, 21, BaseGrid, hdr, "Batt", 0, 0, 50);
            Utils.UI.TextBlock(8, 24, BaseGrid, hdr, "Cal", 0, 0, 50);
            Utils.UI.TextBlock(8, 27, BaseGrid, hdr, "LQ", 0, 0, 50);
            DevType = new TextBlock[MaxLines];
            DevName = new TextBlock[MaxLines];
            Paired = new TextBlock[MaxLines];
            Responding = new TextBlock[MaxLines];
            BattLow = new TextBlock[MaxLines];
            Calibrated = new TextBlock[MaxLines];
            Strength = new TextBlock[MaxLines];
            Fn = new Button[FnMax][];
            for (int f = 0; f < FnMax; f++)
            {
                Fn[f] = new Button[MaxLines];
            }
            Info = new Button[MaxLines];
            Remove = new Button[MaxLines];
            for (int i = 0; i < MaxLines; i++)
            {
                int row = 10 + i * 2;
                DevType[i] = Utils.UI.TextBlock(row, 1, BaseGrid, theme, "", 0, 0, 160);
                DevName[i] = Utils.UI.TextBlock(row, 9, BaseGrid, theme, "", 0, 0, 120);
                Paired[i] = Utils.UI.TextBlock(row, 15, BaseGrid, theme, "", 0, 0, 50);
                Responding[i] = Utils.UI.TextBlock(row, 18, BaseGrid, theme, "", 0, 0, 50);
                BattLow[i] = Utils.UI.TextBlock(row, 21, BaseGrid, theme, "", 0, 0, 50);
                Calibrated[i] = Utils.UI.TextBlock(row, 24, BaseGrid, theme, "", 0, 0, 50);
                Strength[i] = Utils.UI.TextBlock(row, 27, BaseGrid, theme, "", 0, 0, 50);
                for (int f = 0; f < FnMax; f++)
                {
                    // The function buttons go at column 30 for function 0 and column 35 for
                    // function 1; all share the line number as Tag.
                    Fn[f][i] = RowButton(row, 30 + f * 5, 95, i);
                    Fn[f][i].Click += Fn_Click;
                }
                Info[i] = RowButton(row, 40, 55, i);
                Info[i].Content = "Info";
                Info[i].Click += Info_Click;
                Remove[i] = RowButton(row, 43, 75, i);
                Remove[i].Content = "Remove";
                Remove[i].Click += Remove_Click;
            }
            Core.Modules.EvHeartbeat += App_Heartbeat;
            PageRefresh();
        }

        private Button RowButton(int row, int col, int width, int idx)
        {
            Button b = Utils.UI.Button(row, col, BaseGrid, gridType, Utils.UI.CtrlWidth.small, "", idx);
            b.Width = width;
            b.HorizontalAlignment = HorizontalAlignment.Left;
            // The span is width/20 + 1 columns: 95 px gives 5, 75 px gives 4, 55 px gives 3.
            Grid.SetColumnSpan(b, width / 20 + 1);
            return b;
        }

        // a screen of its own over this one, with its Exit
        private Utils.UI.WinUserControl Win(string header)
        {
            // Tag is the Grid this screen sits in, so the new window is laid over it there.
            Utils.UI.WinUserControl win = new Utils.UI.WinUserControl((Grid)Tag, header, gridType);
            win.Background = Avalonia.Media.Brushes.White;
            return win;
        }

        private void App_Heartbeat()
        {
            // Post queues PageRefresh on the UI thread, where the controls may be changed,
            // whichever thread raised the heartbeat.
            Avalonia.Threading.Dispatcher.UIThread.Post(PageRefresh);
        }

        private void ZoneSel_selectionChanged(ComboBox sender, int Idx, string item)
        {
            ZnIdx = Idx;
            PageRefresh();
        }

        // the zone's devices, one per line, with their state and functions
        private void PageRefresh()
        {
            ZnHeader.Text = "Zn" + (ZnIdx + 1).ToString() + " " + Core.Zone.ZonePf[ZnIdx].label;
            DevList.Clear();
            for (int d = 0; d < Core.Zigbee.devices.database.Count; d++)
            {
                // Devices after the first MaxLines in this zone are skipped but still counted in
                // the database.
                if (Core.Zigbee.devices.database[d].device.znIdx == ZnIdx && DevList.Count < MaxLines)
                {
                    DevList.Add(d);
                }
            }
            for (int i = 0; i < MaxLines; i++)
            {
                bool IsLine = i < DevList.Count;
                DevType[i].IsVisible = IsLine;
                DevName[i].IsVisible = IsLine;
                Paired[i].IsVisible = IsLine;
                Responding[i].IsVisible = IsLine;
                BattLow[i].IsVisible = IsLine;
                Calibrated[i].IsVisible = IsLine;
                Strength[i].IsVisible = IsLine;
                Info[i].IsVisible = IsLine;
                Remove[i].IsVisible = IsLine;
                for (int f = 0; f < FnMax; f++)
                {
                    // Every function button is hidden first and shown again only for the functions
                    // this device has, so a line that now holds a device with fewer functions
                    // keeps no old button.
                    Fn[f][i].IsVisible = false;
                }
                if (IsLine)
                {
                    Core.Zigbee.Device device = Core.Zigbee.devices.database[DevList[i]].device;
                    DevType[i].Text = device.deviceType.ToString();
                    DevName[i].Text = device.FriendlyName;
                    Paired[i].Text = device.IsPaired ? "Yes" : "No";
                    Responding[i].Text = device.IsResponding ? "Yes" : "No";
                    // "-" marks a device that has no battery.
                    BattLow[i].Text = device.IsBattDevice ? (device.IsBattLow ? "Low" : "OK") : "-";
                    Calibrated[i].Text = device.IsCalibrated ? "Yes" : "No";
                    Strength[i].Text = device.LinkQuality.ToString();
                    for (int f = 0; f < FnMax && f < device.FList.Count; f++)
                    {
                        Fn[f][i].Content = device.FList[f].label;
                        Fn[f][i].IsVisible = true;
                    }
                }
            }
        }

        // adds a device of the chosen type to the zone under its zigbee2mqtt friendly name; the engine subscribes to it
        private void Pair_Click(object sender, RoutedEventArgs e)
        {
            // A null name box is passed as an empty name; the write request flags the Zigbee
            // module so the new device is saved to its file.
            Core.Zigbee.devices.AddDevice((Core.Zigbee.IDevice.DeviceType)AddType.SelectedIndex, ZnIdx, FriendlyName.Text ?? "");
            Core.Zigbee.module.IsfileWriteReq = true;
            Status.Text = "";
            PageRefresh();
        }

        // how to pair a device of the chosen type
        private void Manual_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.WinUserControl win = Win("Manual");
            switch ((Core.Zigbee.IDevice.DeviceType)AddType.SelectedIndex)
            {
                // Any other device type leaves the window empty.
                case Core.Zigbee.IDevice.DeviceType.Radiator_Actuator: Core.Zigbee.TRV_BRT100_ZT.manualContentFill(win.BaseGrid); break;
                case Core.Zigbee.IDevice.DeviceType.Motion_Sensor: Core.Zigbee.MotionSensor_SONOFF_SNZB_03.manualContentFill(win.BaseGrid); break;
                case Core.Zigbee.IDevice.DeviceType.Light: Core.Zigbee.Light_AduroSmart81809.manualContentFill(win.BaseGrid); break;
            }
        }

        // a device function; one that is a screen fills a screen of its own
        private async void Fn_Click(object sender, RoutedEventArgs e)
        {
            int i = (int)((Button)sender).Tag;
            // Both function buttons of a line share the Tag, so the button itself is compared to
            // tell function 1 from function 0.
            int f = (sender == Fn[1][i]) ? 1 : 0;
            int devIdx = DevList[i];
            Core.Zigbee.Device device = Core.Zigbee.devices.database[devIdx].device;
            Grid grid = null;
            // Only a screen-type function gets a grid to fill; any other function receives null.
            if (device.FList[f].IsScreen)
            {
                grid = Win(device.FriendlyName + " " + device.FList[f].label).BaseGrid;
            }
            // The function's returned text goes to Status, and the list is then refreshed to show
            // any state it changed.
            Status.Text = await device.FList[f].deviceFunction.Invoke(devIdx, f, grid);
            PageRefresh();
        }

        // the device's critical parameters
        private void Info_Click(object sender, RoutedEventArgs e)
        {
            // Each critical parameter becomes one row, label at column 2 and value at column 16,
            // starting at row 5.
            Core.Zigbee.Device device = Core.Zigbee.devices.database[DevList[(int)((Button)sender).Tag]].device;
            Utils.UI.WinUserControl win = Win(device.FriendlyName);
            List<Core.DataPt> dataPts = device.criticalParms();
            for (int p = 0; p < dataPts.Count; p++)
            {
                Utils.UI.TextBlock(5 + p, 2, win.BaseGrid, new string[] { "IBase", "ISetup", "IStd" }, dataPts[p].Label, 0, 0, 250);
                Utils.UI.TextBlock(5 + p, 16, win.BaseGrid, new string[] { "IBase", "ISetup", "IStd" }, dataPts[p].Value, 0, 0, 250);
            }
        }

        // unpairs the device at zigbee2mqtt, then drops it from the list
        private async void Remove_Click(object sender, RoutedEventArgs e)
        {
            // The device object, not its index, is kept across the await, because a heartbeat
            // refresh or another removal may shift indexes meanwhile; IndexOf finds its current
            // position, and -1 means it is already gone.
            Core.Zigbee.IDevice dev = Core.Zigbee.devices.database[DevList[(int)((Button)sender).Tag]];
            Status.Text = await dev.device.deviceRemove();
            int devIdx = Core.Zigbee.devices.database.IndexOf(dev);
            if (devIdx >= 0)
            {
                Core.Zigbee.devices.RemoveDevice(devIdx);
            }
            PageRefresh();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Unsubscribing stops heartbeats from refreshing a screen that is no longer shown.
            Core.Modules.EvHeartbeat -= App_Heartbeat;
            ((Grid)Tag).Children.Remove(this);
        }
    }
}
