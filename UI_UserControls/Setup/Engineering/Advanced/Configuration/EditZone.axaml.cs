/*
 * Lists the Zigbee devices in Core.Zigbee.devices.database, ScreenLines rows per page, optionally
 * narrowed to one device type or one zone. The first combo picks the filter kind and refills
 * FilterItem. FilterItem sets DevIdx or ZnIdx. Every change, and every heartbeat, runs
 * PageRefresh. PageRefresh rebuilds DevList, rebuilds the page selector when the page count
 * changes, then fills or hides each row. Edit opens the zone screen of the device on that row.
 * Exit unsubscribes from the heartbeat and, if an edit screen was opened, sets the Zigbee module's
 * IsfileWriteReq.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Core;
using System.Collections.Generic;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration;

public partial class ZigbeeEditDevice : UserControl
{

    /// <summary>
    /// FilterType_IdxSelectionChanged casts the first combo's index to this enum, so the member
    /// order must match the list built from it.
    /// </summary>
    public enum FilterTypeDef
    {
        Unfiltered,
        Filter_By_Device,
        Filter_By_Zone

    }

    private bool parmchanged = false;
    /// <summary>
    /// Row count per page; the column arrays and the page arithmetic in PageRefresh and Edit_Click
    /// all use it.
    /// </summary>
    private int ScreenLines = 8;
    /// <summary>
    /// Compared with the device type cast to int, so a device matches when its enum value equals
    /// the chosen list position.
    /// </summary>
    private int DevIdx = 0;
    /// <summary>
    /// Zero-based zone index, compared with device.znIdx; it also picks the zone that
    /// AddDevice_Click opens while filtering by zone.
    /// </summary>
    private int ZnIdx = 0;
    private FilterTypeDef FilterType = FilterTypeDef.Unfiltered;
    private TextBlock[] ZoneIdx;
    private TextBlock[] ZoneName;
    private TextBlock[] DeviceType;
    private TextBlock[] DeviceFriendlyName;
    private TextBlock[] DeviceStatus;
    private TextBlock[] DeviceStrength;
    private Button[] Edit;
    private Utils.UI.comboBox FilterItem;
    private Block PageBlock;
    /// <summary>
    /// Zero-based page shown; PageRefresh resets it to 0 when it is past the last page.
    /// </summary>
    private int PageIdx = 0;
    private List<int> DevList = new List<int>();    // database index of each device the filter lets through

    public ZigbeeEditDevice()
    {
        InitializeComponent();
        // the filter (all, by device type, by zone) and the device type or zone it filters on
        Utils.UI.comboBox filter = new Utils.UI.comboBox(BaseGrid, 4, 1, Utils.Enumeration.GetEnumList<FilterTypeDef>(), 0, Utils.UI.GridType.Setup);
        filter.Width = 170;
        // Only the index is passed on, and it becomes the FilterTypeDef value.
        filter.selectionChanged += (sender, idx, item) => FilterType_IdxSelectionChanged(idx);
        FilterItem = new Utils.UI.comboBox(BaseGrid, 4, 12, new List<string>(), 0, Utils.UI.GridType.Setup);
        // Hidden while the filter is Unfiltered, because there is nothing to choose then.
        FilterItem.IsVisible = false;
        FilterItem.selectionChanged += FilterItem_selectionChanged;

        string[] hdr = new string[] { "IBase", "ISetup", "IHdr" };
        string[] theme = new string[] { "IBase", "ISetup", "IStd" };
        Utils.UI.TextBlock(8, 1, BaseGrid, hdr, "Zone", 0, 0, 60);
        Utils.UI.TextBlock(8, 4, BaseGrid, hdr, "Zone Name", 0, 0, 160);
        Utils.UI.TextBlock(8, 12, BaseGrid, hdr, "Device", 0, 0, 160);
        Utils.UI.TextBlock(8, 21, BaseGrid, hdr, "Friendly Name", 0, 0, 160);
        Utils.UI.TextBlock(8, 30, BaseGrid, hdr, "Status", 0, 0, 120);
        Utils.UI.TextBlock(8, 36, BaseGrid, hdr, "Strength", 0, 0, 100);
        ZoneIdx = new TextBlock[ScreenLines];
        ZoneName = new TextBlock[ScreenLines];
        DeviceType = new TextBlock[ScreenLines];
        DeviceFriendlyName = new TextBlock[ScreenLines];
        DeviceStatus = new TextBlock[ScreenLines];
        DeviceStrength = new TextBlock[ScreenLines];
        Edit = new Button[ScreenLines];
        for (int i = 0; i < ScreenLines; i++)
        {
            // Rows 10, 12, … 24 sit below the header row 8 and above the page selector at row 26.
            int row = 10 + i * 2;
            ZoneIdx[i] = Utils.UI.TextBlock(row, 1, BaseGrid, theme, "", 0, 0, 60);
            ZoneName[i] = Utils.UI.TextBlock(row, 4, BaseGrid, theme, "", 0, 0, 160);
            DeviceType[i] = Utils.UI.TextBlock(row, 12, BaseGrid, theme, "", 0, 0, 160);
            DeviceFriendlyName[i] = Utils.UI.TextBlock(row, 21, BaseGrid, theme, "", 0, 0, 160);
            DeviceStatus[i] = Utils.UI.TextBlock(row, 30, BaseGrid, theme, "", 0, 0, 120);
            DeviceStrength[i] = Utils.UI.TextBlock(row, 36, BaseGrid, theme, "", 0, 0, 100);
            // The Tag is the screen line, which Edit_Click turns back into a device through
            // DevList.
            Edit[i] = Utils.UI.Button(row, 41, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Edit", i);
            Edit[i].Click += Edit_Click;
        }
        // Exit_Click removes this handler; without that, PageRefresh would keep running after the
        // page has left the grid.
        Core.Modules.EvHeartbeat += App_Heartbeat;
        PageRefresh();
    }

    private void App_Heartbeat()
    {
        // PageRefresh touches controls, so it is posted to the UI thread instead of running in the
        // heartbeat's caller.
        Avalonia.Threading.Dispatcher.UIThread.Post(PageRefresh);
    }

    private void AddDevice_Click(object? sender, RoutedEventArgs e)
    {
        // A new device starts in the zone being filtered on; otherwise it starts in zone 0.
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Retrofit.Zone.ZnZigbee(FilterType == FilterTypeDef.Filter_By_Zone ? ZnIdx : 0, Utils.UI.GridType.Setup, true), 0, 0);
    }

    private void FilterType_IdxSelectionChanged(int Idx)
    {
        FilterType = (FilterTypeDef)Idx;
        List<string> items = new List<string>();
        if (FilterType == FilterTypeDef.Filter_By_Device)
        {
            items = Utils.Enumeration.GetEnumList<Core.Zigbee.IDevice.DeviceType>();
        }
        else if (FilterType == FilterTypeDef.Filter_By_Zone)
        {
            // Zone items read "Zn1 label", "Zn2 label" and so on, so item position z is zone index
            // z.
            for (int z = 0; z < Core.Env.Dat.max_zones; z++)
            {
                items.Add("Zn" + (z + 1).ToString() + " " + Core.Zone.ZonePf[z].label);
            }
        }
        // Both selections restart at the first item, matching the SelectedIndex of 0 set below.
        DevIdx = 0;
        ZnIdx = 0;
        FilterItem.Items = items;
        FilterItem.SelectedIndex = 0;
        FilterItem.IsVisible = FilterType != FilterTypeDef.Unfiltered;
        PageIdx = 0;
        PageRefresh();
    }

    private void FilterItem_selectionChanged(ComboBox sender, int Idx, string item)
    {
        // The else branch also runs for Unfiltered, where ZnIdx is not used in filtering.
        if (FilterType == FilterTypeDef.Filter_By_Device)
        {
            DevIdx = Idx;
        }
        else
        {
            ZnIdx = Idx;
        }
        PageIdx = 0;
        PageRefresh();
    }

    private void PageBlock_BlockIdxIdxChanged(int Idx, int BlockItems)
    {
        PageIdx = Idx;
        PageRefresh();
    }

    private void Edit_Click(object? sender, RoutedEventArgs e)
    {
        parmchanged = true;
        int devIdx = DevList[PageIdx * ScreenLines + (int)((Button)sender).Tag];
        // Opens the screen for the device's zone, not for the device itself, and marks the page as
        // changed before anything is edited.
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, new Retrofit.Zone.ZnZigbee(Core.Zigbee.devices.database[devIdx].device.znIdx, Utils.UI.GridType.Setup, true), 0, 0);
    }

    // the devices the filter lets through, ScreenLines a page, and a page button per page
    private void PageRefresh()
    {
        // DevList is rebuilt on every call, so devices added or removed in the database appear on
        // the next heartbeat.
        DevList.Clear();
        for (int d = 0; d < Core.Zigbee.devices.database.Count; d++)
        {
            Core.Zigbee.Device device = Core.Zigbee.devices.database[d].device;
            if (FilterType == FilterTypeDef.Unfiltered
                || (FilterType == FilterTypeDef.Filter_By_Device && (int)device.deviceType == DevIdx)
                || (FilterType == FilterTypeDef.Filter_By_Zone && device.znIdx == ZnIdx))
            {
                DevList.Add(d);
            }
        }
        // Pages round up, so 17 devices give (17 + 7) / 8 = 3 pages; no devices give 0 pages.
        int pages = (DevList.Count + ScreenLines - 1) / ScreenLines;
        // The page selector is rebuilt only when the page count differs from the count stored in
        // its Tag, or on the first call when none exists yet.
        if (PageBlock == null || PageBlock.Tag is not int p || p != pages)
        {
            BaseGrid.Children.Remove(PageBlock);
            List<string> labels = new List<string>();
            for (int pg = 0; pg < pages; pg++)
            {
                // Labels give the full range of each page, so the third page of 17 devices reads
                // "17-24".
                labels.Add((pg * ScreenLines + 1).ToString() + "-" + ((pg + 1) * ScreenLines).ToString());
            }
            PageBlock = new Block(labels, false, false, 550, DevList.Count, ScreenLines);
            PageBlock.Tag = pages;
            PageBlock.BlockIdxIdxChanged += PageBlock_BlockIdxIdxChanged;
            Utils.UI.Block(PageBlock, 26, 1, BaseGrid);
            Grid.SetRowSpan(PageBlock, 2);
        }
        // Shrinking the list can leave PageIdx past the end; it falls back to the first page.
        if (PageIdx >= pages)
        {
            PageIdx = 0;
        }
        for (int i = 0; i < ScreenLines; i++)
        {
            int l = PageIdx * ScreenLines + i;
            // Lines past the end of DevList are hidden, so with no devices every line is hidden.
            bool IsLine = l < DevList.Count;
            ZoneIdx[i].IsVisible = IsLine;
            ZoneName[i].IsVisible = IsLine;
            DeviceType[i].IsVisible = IsLine;
            DeviceFriendlyName[i].IsVisible = IsLine;
            DeviceStatus[i].IsVisible = IsLine;
            DeviceStrength[i].IsVisible = IsLine;
            Edit[i].IsVisible = IsLine;
            if (IsLine)
            {
                Core.Zigbee.Device device = Core.Zigbee.devices.database[DevList[l]].device;
                ZoneIdx[i].Text = (device.znIdx + 1).ToString();
                ZoneName[i].Text = Core.Zone.ZonePf[device.znIdx].label;
                DeviceType[i].Text = device.deviceType.ToString();
                DeviceFriendlyName[i].Text = device.FriendlyName;
                // Unpaired is checked first, so an unpaired device never shows as Responding or No
                // response.
                DeviceStatus[i].Text = !device.IsPaired ? "Unpaired" : (device.IsResponding ? "Responding" : "No response");
                DeviceStrength[i].Text = device.LinkQuality.ToString();
            }
        }
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Core.Modules.EvHeartbeat -= App_Heartbeat;
        if(parmchanged)
        {
            // Set whenever an Edit screen was opened during this visit, whether or not a value was
            // changed there.
            Zigbee.module.IsfileWriteReq = true;
        }
        ((Grid)Tag!).Children.Remove(this);
    }
}
