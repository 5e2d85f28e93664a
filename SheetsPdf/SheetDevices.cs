/*
 * Builds a window sheet that shows the device setup held in the shared zone, relay, PV, sensor and
 * RH configuration, and imports devices from *.kicad_sch files in the drawings folder. Importing
 * reads each checked file through one shared byte cursor, picks out symbols whose library line
 * names a Device.Type, and parses each symbol's Reference text into a number, a label and
 * comma-separated configuration tokens, filling one list per device type. Configuring from import
 * works on the lists left by the last import: it first rejects duplicate or out-of-range numbers,
 * then per-type methods write the tokens into the static configuration, and each module that
 * changed is saved and its Modbus device rebuilt. Both text boxes are rebuilt from scratch each
 * time, the imported one from the sorted lists and the configured one from the live configuration.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Core;
using dradetro.Desktop;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Utils;
using static Utils.UI;
using static Core.IBase;

namespace dradetro.SheetsPdf
{
    public class SheetDevices : Window
    {

        /// <summary>
        /// Every control below is placed on this sheet's grid. In PDF mode the sheet renders itself
        /// at the end of the constructor; otherwise its closing event is wired up.
        /// </summary>
        Sheet sheet;

        /// <summary>
        /// One device parsed from a schematic symbol. ImportDevices fills it, SortandOutputDevice
        /// lists it, and the configure methods turn it into configuration entries.
        /// </summary>
        public class SchDevice
        {
            public Device.Type type;
            /// <summary>
            /// Text from the matched enum name onward on the symbol's library line, minus its last
            /// two characters. IOConfigure and PVConfigure look up only the part after the first
            /// '_', while the zone and sensor code looks up the whole string.
            /// </summary>
            public string device;
            public string label;
            /// <summary>
            /// Tokens taken from the Reference text after its first comma, each stripped by
            /// TrimNonAphhaNumerics; the configure methods dispatch on their leading letters.
            /// </summary>
            public List<string> configuration;
            /// <summary>
            /// Number parsed from the start of the Reference text, or 0 when it has no digits. The
            /// configure methods subtract 1 to get an array index, and several of them skip devices
            /// whose idx is 0.
            /// </summary>
            public int idx;

            public SchDevice() { type = Device.Type.ZND; device = ""; label = ""; idx = 0; }
        }

        /// <summary>
        /// Grid columns of the three blocks: configured list, imported list, and the file and
        /// button controls. The controls on the right are placed at offsets from colSchFiles.
        /// </summary>
        int colConfigured = 2;
        int colImported = 22;
        int colSchFiles = 41;

        TextBox TextBlockDeviceConfigured;
        TextBox TextBlockDeviceImported;
        TextBlock TextBlockDrawingsFolder;
        TextBlock Status;

        StackPanel StackPanelSchFile = new StackPanel();

        /// <summary>
        /// One list per device type. ImportDevices clears and refills them, and
        /// ConfigFromImportDevices and the configure methods read them, so configuring reflects the
        /// most recent import.
        /// </summary>
        List<SchDevice> TSdevices = new List<SchDevice>();
        List<SchDevice> IOdevices = new List<SchDevice>();

        List<SchDevice> PVdevices = new List<SchDevice>();

        List<SchDevice> ZDdevices = new List<SchDevice>();
        List<SchDevice> ZPdevices = new List<SchDevice>();

        List<SchDevice> SDdevices = new List<SchDevice>();
        List<SchDevice> SPdevices = new List<SchDevice>();

        List<SchDevice> FCdevices = new List<SchDevice>();

        List<SchDevice> CTdevices = new List<SchDevice>();

        List<SchDevice> BLdevices = new List<SchDevice>();

        List<SchDevice> HIdevices = new List<SchDevice>();

        List<SchDevice> BMdevices = new List<SchDevice>();

        List<SchDevice> RHdevices = new List<SchDevice>();

        List<SchDevice> VRdevices = new List<SchDevice>();

        /// <summary>
        /// Read cursor over the current schematic file, shared by GetNextLine and every loop in
        /// ImportDevices. Nested loops advance the same index, so a line consumed by an inner loop
        /// is never seen by the outer one.
        /// </summary>
        byte[] buf;
        int BufIdx;
        /// <summary>
        /// Counts the lines GetNextLine has returned; it is only ever increased.
        /// </summary>
        int line = 0;

        /// <summary>
        /// Text built up by SortandOutputDevice across all fourteen lists and then shown in the
        /// imported box; ImportDevices resets it before each rebuild.
        /// </summary>
        string Importbody = "";

        /// <summary>
        /// Lays out the sheet, fills the configured box from the current configuration, lists the
        /// schematic files, and wires each button to its handler. With IsPdf true it renders the
        /// sheet instead of waiting for the user.
        /// </summary>
        public SheetDevices(bool IsPdf = false)
        {
            int GridWidth = 25;
            int GridCount = 36;
            int cellWidth = 370;
            int GridHeight = 900;
            int row = 2;
            // The sheet must exist first, because every helper call below places its control on
            // sheet.grid.
            sheet = new Sheet(new Info("Devices", SysEnv.Dat.ProjectName, Project.Dat.Reference), GridWidth, 20, GridCount, false);

            Utils.UI.TextBlock(row, colConfigured, sheet.grid, Utils.UI.GridType.Grid, Utils.UI.TxtType.Bold, "Configured Devices", 1, 30, cellWidth);
            TextBlockDeviceConfigured = Utils.UI.TextBox(row + 1, colConfigured, sheet.grid, new string[] { "IBase", "ISetup", "IStd" }, "",0, GridHeight, cellWidth, 16, 50);
            TextBlockDeviceConfigured.AcceptsReturn = true;
            TextBlockDeviceConfigured.AcceptsTab = true;
            // Runs only after the configured text box above exists, since it writes straight into
            // TextBlockDeviceConfigured.
            RefreshDevicesConfigured();

            Utils.UI.TextBlock(row, colImported, sheet.grid, Utils.UI.GridType.Grid, Utils.UI.TxtType.Bold, "Imported Devices", 1, 30, cellWidth);
            TextBlockDeviceImported = Utils.UI.TextBox(row + 1, colImported, sheet.grid, new string[] { "IBase", "ISetup", "IStd" }, "", 0, GridHeight, cellWidth, 16, 50);
            TextBlockDeviceImported.AcceptsReturn = true;
            TextBlockDeviceImported.AcceptsTab = true;

            // Status is created before LoadSchFiles runs, because LoadSchFiles reports a missing
            // or unreadable folder through Status.
            Status = Utils.UI.TextBlock(2, colSchFiles, sheet.grid, Utils.UI.GridType.Grid, Utils.UI.TxtType.Small, "", 5, 30, 400, 0, null, true, TextWrapping.Wrap);

            button b = new button(sheet.grid, 5, colSchFiles, button.ButtonWidth.Large, "Drawing Path", 0, button.ButtonColor.Default, null, drawingPath);

            // When no drawings folder has been set, it falls back to
            // ProjectFolder/Kicad/<project>/<project>, but only if that directory exists;
            // otherwise it stays "Undef" and LoadSchFiles reports the failure.
            if(Cfg.dat.DrawingsFolder == "Undef")
            {
                string p = Path.Combine(Cfg.dat.ProjectFolder, "Kicad", SysEnv.Dat.ProjectName, SysEnv.Dat.ProjectName);
                if (Directory.Exists(p) == true)
                {
                    Cfg.dat.DrawingsFolder = p;
                }
            }

            TextBlockDrawingsFolder = Utils.UI.TextBlock(5, colSchFiles+11, sheet.grid, Utils.UI.GridType.Grid, Utils.UI.TxtType.Small, Cfg.dat.DrawingsFolder, 5, 30, 350, 0, null, true, TextWrapping.Wrap);

            // Row 15 is shared by the file checkbox panel and the Check All button; Uncheck All
            // sits two rows lower.
            int idx = 15;
            StackPanelSchFile = Utils.UI.StackPanel(500, 250, sheet.grid, Orientation.Vertical, idx, colSchFiles + 2);
            LoadSchFiles();

            button b1 = new button(sheet.grid, 8, colSchFiles, button.ButtonWidth.Large, "Import from drawings", 0, button.ButtonColor.Default, null, ImportDevices);
            Utils.UI.TextBlock(8, colSchFiles + 11, sheet.grid, Utils.UI.GridType.Grid, Utils.UI.TxtType.Small, "Check required drawing files", 5, 30, 350, 0, null, true, TextWrapping.Wrap);

            button clear= new button(sheet.grid, 10, colSchFiles, button.ButtonWidth.Large, "Clear Configuration", 0, button.ButtonColor.Default, null, configClear);
            Utils.UI.TextBlock(10, colSchFiles + 11, sheet.grid, Utils.UI.GridType.Grid, Utils.UI.TxtType.Small, "Current Configuration will be cleared.", 5, 30, 350, 0, null, true, TextWrapping.Wrap);

            button buildzone = new button(sheet.grid, 12, colSchFiles, button.ButtonWidth.Large, "Configure from Import",  0, button.ButtonColor.Default, null, ConfigFromImportDevices);
            Utils.UI.TextBlock(12, colSchFiles + 11, sheet.grid, Utils.UI.GridType.Grid, Utils.UI.TxtType.Small, "Configure from Import will overwrite current configuration.", 5, 30, 350, 0, null, true, TextWrapping.Wrap);

            button CheckAllButt = new button(sheet.grid, idx, colSchFiles + 12, button.ButtonWidth.Large, "Check All", 0, button.ButtonColor.Default, null, CheckAll);
            button UncheckAllButt = new button(sheet.grid, idx + 2, colSchFiles + 12, button.ButtonWidth.Large, "Uncheck All", 0, button.ButtonColor.Default, null, UncheckAll);

            // In PDF mode the header text becomes the sheet name before pdfGenerate runs, and no
            // closing handler is attached.
            if (IsPdf == false)
            {
                sheet.closing += Sheet_closing;
            }
            else
            {
                sheet._info.SheetName = sheet.Header.Text;
                sheet.pdfGenerate();
            }
        }

        /// <summary>
        /// Rebuilds the checkbox list with one unchecked box per *.kicad_sch file in the drawings
        /// folder, with the file name as content. ImportDevices later joins that content with the
        /// folder to open the file.
        /// </summary>
        private void LoadSchFiles()
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(Cfg.dat.DrawingsFolder);
                FileInfo[] Files = dInfo.GetFiles("*.kicad_sch");

                // The panel is cleared only after GetFiles succeeds. If the folder is missing or
                // invalid, the exception skips the clear and the previous checkboxes stay in
                // place.
                StackPanelSchFile.Children.Clear();
                for (int i = 0; i < Files.Length; i++)
                {
                    CheckBox c = new CheckBox();
                    c.Classes.AddRange(new List<string> { "IBase", "ISetup", "IStd" });
                    c.Content = Files[i].Name;
                    StackPanelSchFile.Children.Add(c);
                }
            }
            catch
            {
                Status.Text = " Unable to load devices. Set the drawings folder path";
            }
        }

        /// <summary>
        /// Shows a folder picker owned by the main window.
        /// </summary>
        async void drawingPath()
        {
            OpenFolderDialog dialog = new OpenFolderDialog();
            string folder = await dialog.ShowAsync(MainWindow.mainWindow);
            Cfg.dat.KicadFolder = folder;
            // A cancelled dialog returns null, which leaves the drawings folder, the config file
            // and the file list unchanged. A chosen folder is saved with Cfg.Write, shown, and
            // used to reload the checkboxes.
            if (folder != null)
            {
                Cfg.dat.DrawingsFolder = folder;
                Cfg.Write(Cfg.dat);
                TextBlockDrawingsFolder.Text = folder;

                LoadSchFiles();
            }
        }

        /// <summary>
        /// Resets every module through Modules.DefaultAll and redraws the configured box. The
        /// imported lists are left alone, so Configure from Import can be run right afterwards.
        /// </summary>
        void configClear()
        {
            Modules.DefaultAll();
            RefreshDevicesConfigured();
            Status.Text = "Successful Clearing of Configuration";
        }

        /// <summary>
        /// Parses every checked schematic file into the per-type device lists, then writes the
        /// sorted lists into the imported box. Devices from all checked files are merged into the
        /// same lists.
        /// </summary>
        void ImportDevices()
        {
            // The position of each name in this list is cast to Device.Type further down, so the
            // list order is taken as the enum's value order.
            List<string> DeviceNames = Utils.Enumeration.GetEnumList<Device.Type>();

            // Clearing first means a repeated import replaces the previous result rather than
            // adding to it.
            TSdevices.Clear();
            IOdevices.Clear();

            PVdevices.Clear();

            ZDdevices.Clear();
            ZPdevices.Clear();

            SDdevices.Clear();
            SPdevices.Clear();

            FCdevices.Clear();

            CTdevices.Clear();

            BLdevices.Clear();

            HIdevices.Clear();

            BMdevices.Clear();

            RHdevices.Clear();

            VRdevices.Clear(); 

            // Tracks whether the catch ran, so the success message below does not overwrite the
            // error message.
            bool importError = false;
            try
            {
                for (int i = 0; i < StackPanelSchFile.Children.Count; i++)
                {
                    // Reset for each file. Lines before the first one containing "junction",
                    // "bus_entry" or "wire" are only checked for those words, so any symbol text
                    // that comes before them is ignored.
                    bool IsJunction = false;

                    CheckBox c = (CheckBox)StackPanelSchFile.Children.ElementAt(i);
                    if (c.IsChecked == true)
                    {
                        // Content holds the bare file name that LoadSchFiles set, so it is joined
                        // with the current drawings folder.
                        string fName = Path.Combine(Cfg.dat.DrawingsFolder, c.Content?.ToString());

                        buf = FileMgr.GetFileBuf(fName);

                        // The cursor restarts for each new buffer; the do-while below then reads
                        // it line by line until BufIdx passes its end.
                        BufIdx = 0;
                        do
                        {
                            string NextLine = GetNextLine();

                            if (IsJunction == false)
                            {
                                if (Regex.IsMatch(NextLine, "junction", RegexOptions.IgnoreCase) == true)
                                {
                                    IsJunction = true;
                                }
                                else  if (Regex.IsMatch(NextLine, "bus_entry", RegexOptions.IgnoreCase) == true)
                                {
                                    IsJunction = true;
                                }
                                else if (Regex.IsMatch(NextLine, "wire", RegexOptions.IgnoreCase) == true)
                                {
                                    IsJunction = true;
                                }
                            }
                            else
                            {
                                // Any line containing "symbol" anywhere, in any case, starts a
                                // device check. The line right after it is read as the library
                                // line and compared against every device type name.
                                if (Regex.IsMatch(NextLine, "symbol", RegexOptions.IgnoreCase) == true)
                                {
                                    string NextLine2 = GetNextLine();
                                    // The loop does not stop at the first match, so every type
                                    // name whose prefix pattern matches the library line yields
                                    // its own device.
                                    for (int j = 0; j < DeviceNames.Count; j++)
                                    {
                                        // The pattern is the fixed library prefix, then the type
                                        // name, then "_", matched case-insensitively; the type
                                        // name is inserted into the regex as it stands.
                                        if (Regex.IsMatch(NextLine2, "LannevioControls:" + DeviceNames[j] + "_", RegexOptions.IgnoreCase) == true)
                                        {
                                            SchDevice d = new SchDevice();
                                            d.type = (Device.Type)j;
                                            // IndexOf here is case-sensitive, unlike the match
                                            // above. Example: a line ending in ZND_ABC") gives
                                            // device "ZND_ABC" once the last two characters are
                                            // dropped.
                                            int idx1 = NextLine2.IndexOf(DeviceNames[j] + "_");
                                            d.device = NextLine2.Substring(idx1);
                                            d.device = d.device.Substring(0, d.device.Length - 2);

                                            bool foundDevice = false;
                                            // Reads forward to the first line containing
                                            // "Reference" (case-sensitive). The lines skipped here
                                            // are used up, and if the buffer ends before such a
                                            // line is found, the device is dropped.
                                            do
                                            {
                                                string NextLine3 = GetNextLine();
                                                if (Regex.IsMatch(NextLine3, "Reference", RegexOptions.None) == true)
                                                {
                                                    NextLine3 = NextLine3.Trim();
                                                    int idx = NextLine3.IndexOf("Reference");
                                                    // Skips 14 characters from the start of "Reference",
                                                    // that is the word plus the five characters after
                                                    // it. The rest of the line is parsed three ways: the
                                                    // leading number, the label, and the comma tokens.
                                                    string devref = NextLine3.Substring(idx + 14);
                                                    d.idx = ExtractNumber(devref);
                                                    d.label = ExtractLabel(devref);
                                                    d.configuration = ExtractConfiguration(devref);
                                                    foundDevice = true;

                                                    // Sends the device to the list for its type. A
                                                    // matched type that is not named here is parsed and
                                                    // then discarded.
                                                    if (d.type == Device.Type.TSD)
                                                        TSdevices.Add(d);
                                                    else if (d.type == Device.Type.IOD)
                                                    {
                                                        IOdevices.Add(d);
                                                    }
                                                    else if (d.type == Device.Type.PVD)
                                                    {
                                                        PVdevices.Add(d);
                                                    }
                                                    else if (d.type == Device.Type.ZND)
                                                        ZDdevices.Add(d);
                                                    else if (d.type == Device.Type.ZNP)
                                                        ZPdevices.Add(d);
                                                    else if (d.type == Device.Type.SSD)
                                                        SDdevices.Add(d);
                                                    else if (d.type == Device.Type.SSP)
                                                        SPdevices.Add(d);
                                                    else if (d.type == Device.Type.FC)
                                                        FCdevices.Add(d);
                                                    else if (d.type == Device.Type.CT)
                                                        CTdevices.Add(d);
                                                    else if (d.type == Device.Type.BL)
                                                    {
                                                        BLdevices.Add(d);
                                                    }
                                                    else if (d.type == Device.Type.HIU)
                                                    {
                                                        HIdevices.Add(d);
                                                    }
                                                    else if (d.type == Device.Type.BMS)
                                                    {
                                                        BMdevices.Add(d);
                                                    }
                                                    else if (d.type == Device.Type.RHD)
                                                    {
                                                        RHdevices.Add(d);
                                                    }
                                                    else if (d.type == Device.Type.VRD)
                                                    {
                                                        VRdevices.Add(d);
                                                    }
                                                }
                                            } while (foundDevice == false && BufIdx < buf.Length);
                                        }
                                    }
                                }
                            }

                        } while (BufIdx < buf.Length);
                    }
                }
            }
            catch
            {
                // Any exception, such as an unreadable file or a failed Substring, stops the loop
                // over the remaining files. The devices already collected are still listed below.
                Status.Text = "Issue importing devices.";
                importError = true;
            }
          
            // Each list is sorted by idx and appended in a fixed type order, with a blank line
            // after each group that is not empty.
            Importbody = "";
            SortandOutputDevice(TSdevices);
            SortandOutputDevice(IOdevices);
            SortandOutputDevice(PVdevices);
            SortandOutputDevice(ZDdevices);
            SortandOutputDevice(ZPdevices);
            SortandOutputDevice(SDdevices);
            SortandOutputDevice(SPdevices);
            SortandOutputDevice(FCdevices);
            SortandOutputDevice(CTdevices);
            SortandOutputDevice(BLdevices);
            SortandOutputDevice(HIdevices);
            SortandOutputDevice(BMdevices);
            SortandOutputDevice(RHdevices);
            SortandOutputDevice(VRdevices);

            // The imported box is replaced as a whole, so any edits typed into it are lost.
            TextBlockDeviceImported.Text = Importbody;
            if (!importError)
                Status.Text = "Successful import of devices.";
        }

        /// <summary>
        /// Applies the imported lists to the live configuration, but only when every numbering
        /// check passes. Modules whose configure method reports a change are saved and their Modbus
        /// device rebuilt, and the configured box is redrawn at the end.
        /// </summary>
        void ConfigFromImportDevices()
        {
            bool changes = false;
            
            // Because of &&, checking stops at the first failing group, and that group's message
            // stays in Status. Digital and probe zones share one numbering, and so do digital and
            // probe sensors, so a number used in both lists of a pair counts as a conflict.
            if (IsAssignmentPass(TSdevices, null, IO.MaxModule, "System may only contain 1 Touch Screen. Check #") &&
                IsAssignmentPass(IOdevices, null, IO.MaxModule, "IO Module Reference conflict. Check IO Module #") &&
                IsAssignmentPass(PVdevices, null, PV.MaxModule, "PV Module Reference conflict. Check PV Module #") &&
                IsAssignmentPass(ZDdevices, ZPdevices, Zone.MaxZones, "Zone Reference conflict. Check Zone #") &&
                IsAssignmentPass(SDdevices, SPdevices, 8, "Probe Sensor Reference conflict. Check Sensor #")
                )
            {
                // The success text is set before the configure methods run; any of them can
                // replace it with an error or an "Invalid Control" message.
                Status.Text = "Successful configuration from imported of devices.";
                ModbusMaster.Remove(ModbusMaster.RegDeviceDef.eFusion_Wifi, true);

                // Zone configuration runs before IOConfigure because it writes Zone relay entries
                // into Relay.cfg, and IOConfigure's scan of that table is what decides whether
                // Relay is saved.
                bool xD = ZNConfigure(ZDdevices);
                bool xP = ZNConfigure(ZPdevices, false);
                if (xD || xP)
                {
                    Zone.module.Save();
                    ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.eZone].Build();
                }
                
                bool xR = RHConfigure(RHdevices);
                if (xR)
                {
                    RhDewPt.module.Save();
                    ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.eRHDewPt].Build();
                }

                bool xS = SNConfigure(SDdevices);
                bool xSP = SNConfigure(SPdevices, false);
                if (xS || xSP)
                {
                    ExSensor.module.Save();
                    ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.eExSensor].Build();
                }

                bool xF = FCConfigure(FCdevices);
                bool xV = PVConfigure(PVdevices);
                if (xF || xV)
                {
                    PV.module.Save();
                    ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.ePv].Build();
                }
            
                // CT, BL, HI, BM and IO all write into Relay.cfg, so Relay is saved and its Modbus
                // device rebuilt just once, after all five have run.
                bool xC = CTConfigure(CTdevices);
                bool xB = BLConfigure(BLdevices);
                bool xH = HIConfigure(HIdevices);
                bool xBMS = BMConfigure(BMdevices);
                bool xI = IOConfigure();

                if (xI || xC || xB || xH || xBMS)
                {
                    Relay.module.Save();
                    ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.eRelay].Build();
                }

                bool xRVF = VRConfigure(VRdevices);

                // Redraws the configured box from the live configuration, so it shows what the
                // configure methods actually stored.
                RefreshDevicesConfigured();
            }
        }
        /// <summary>
        /// Stores the label and module type for each imported IO device, then reports a change when
        /// any relay slot 0 on any module is defined, whether it was set here or by an earlier
        /// configure step.
        /// </summary>
        bool IOConfigure()
        {
            bool changes = false;

            try
            {
                for (int i = 0; i < IOdevices.Count; i++)
                {
                    // Uses the 1-based idx directly as a 0-based index. A device without a number
                    // (idx 0) gives -1 and throws, which lands in the catch.
                    Relay.cfg.IOLabel[IOdevices[i].idx - 1] = IOdevices[i].label;
                    // Only the text after the first '_' is looked up, e.g. device "IOD_ABC"
                    // resolves "ABC" in Device.Id_IO.
                    Relay.cfg.IOModuleType[IOdevices[i].idx - 1] = (Device.Id_IO)Utils.Enumeration.Idx<Device.Id_IO>(IOdevices[i].device.Substring(IOdevices[i].device.IndexOf('_') + 1));
                }

                // Each module is scanned over 16 relay positions, the same bound CTConfigure and
                // BLConfigure check before writing.
                for(int j = 0; j < IO.MaxModule; j++)
                {
                    for( int k = 0; k < 16; k++)
                    {
                        if (Relay.cfg.RelayType[j, k, 0] != Relay.RelayTypeDef.Undef)
                        {
                            changes = true;
                        }
                        // A System relay on any position other than 8 or 9 turns on the RelayC1Ext
                        // product.
                        if ((Relay.cfg.RelayType[j, k, 0] == Relay.RelayTypeDef.System) && ((k < 8) || (k > 9)))
                        {
                            RelayC1Ext.module.isProductEnabled = true;
                        }
                    }
                }
              }
              catch
            {
                Status.Text = "Error : IO Module";
            }

            return changes;
        }

        /// <summary>
        /// Writes each numbered zone's label, type, slave flag, sensor device and IO reference, and
        /// claims the relay it drives as a Zone relay pointing back at the zone. IsDigital picks
        /// the digital or probe device enum and the source type.
        /// </summary>
        bool ZNConfigure(List<SchDevice> Devices, bool IsDigital = true)
        {
            int idx = 0;
            int ty = 0;
            int tx = 0;
            int m = 0;
            int io = 0;
            int idxp = 0;

            bool changes = false;

            try
            {
                for (ty = 0; ty < Devices.Count; ty++)
                {
                    // Devices without a reference number are skipped, so they change nothing.
                    if (Devices[ty].idx > 0)
                    {
                        idx = Devices[ty].idx-1;
                        Zone.ZonePf[idx].label = Devices[ty].label;

                        Zone.ZnLvSlDef LvSl = Zone.ZnLvSlDef.NA;
                        m = 0;
                        Zone.ZnTypeDef Type = Zone.ZnTypeDef.Simple;
                        idxp = 0;

                        // Dispatches on each token's first letter. An empty token throws in
                        // Substring, and the catch then stops processing for this device and for
                        // every device after it.
                        for (tx = 0; tx < Devices[ty].configuration.Count; tx++)
                        {
                            // M reads only the single character after the letter, so modules are
                            // limited to digits 1 to 9; "M2" gives module index 1.
                            if (Devices[ty].configuration[tx].Substring(0, 1) == "M")
                            {
                                m = ExtractNumber(Devices[ty].configuration[tx].Substring(1, 1)) - 1;
                            }
                            else if ((Devices[ty].configuration[tx].Substring(0, 1) == "S"))
                            {
                                // "SS" marks the zone as a slave; any other S token resets it to
                                // NA, so the last S token wins.
                                if (Devices[ty].configuration[tx].Substring(1, 1) == "S")
                                {
                                    LvSl = Zone.ZnLvSlDef.Slave;
                                }
                                else
                                {
                                    LvSl = Zone.ZnLvSlDef.NA;
                                }
                            }
                            else if ((Devices[ty].configuration[tx].Substring(0, 1) == "T"))
                            {
                                // TR, TD and TE pick Regulating, DumpZone and Emitter, and any
                                // other T token picks Simple. The choice is written straight into
                                // the zone profile.
                                if (Devices[ty].configuration[tx].Substring(0, 2) == "TR")
                                {
                                    Zone.ZonePf[idx].Type = Zone.ZnTypeDef.Regulating;
                                }
                                else if (Devices[ty].configuration[tx].Substring(0, 2) == "TD")
                                {
                                    Zone.ZonePf[idx].Type = Zone.ZnTypeDef.DumpZone;
                                }
                                else if (Devices[ty].configuration[tx].Substring(0, 2) == "TE")
                                {
                                    Zone.ZonePf[idx].Type = Zone.ZnTypeDef.Emitter;
                                }
                                else
                                {
                                    Zone.ZonePf[idx].Type = Zone.ZnTypeDef.Simple;
                                }
                            }
                            else if ((Devices[ty].configuration[tx].Substring(0, 1) == "R"))
                            {
                                // R takes every digit after the letter, so relay positions can
                                // have two digits; "R12" gives relay index 11.
                                idxp = ExtractNumber(Devices[ty].configuration[tx].Substring(1)) - 1;
                            }
                            else if ((Devices[ty].configuration[tx].Substring(0, 1) == "I"))
                            {
                                io = ExtractNumber(Devices[ty].configuration[tx].Substring(1, 1))-1;
                            }
                            else
                            {
                                // An unknown token is only reported. Parsing goes on, and Status
                                // keeps just the last message.
                                Status.Text = "Invalid Control : Zone " + idx.ToString() + "-  Control " + Devices[ty].configuration[tx];
                            }
                        }

                        // The whole device string, e.g. "ZND_ABC", is looked up in the digital or
                        // probe zone enum.
                        if (IsDigital)
                        {
                            Zone.ZonePf[idx].device = Utils.Enumeration.Idx<Device.Id_ZN_D>(Devices[ty].device);
                            Zone.ZonePf[idx].SrcType = Zone.ZnSensorTypeDef.Digital;
                        }
                        else
                        {
                            Zone.ZonePf[idx].device = Utils.Enumeration.Idx<Device.Id_ZN_P>(Devices[ty].device);
                            Zone.ZonePf[idx].SrcType = Zone.ZnSensorTypeDef.Hub01;
                        }

                        Zone.ZonePf[idx].LvSl = LvSl;
                        // Example: zone #4 with tokens M2, R5 and TR gives idx 3, m 1 and idxp 4,
                        // so relay [1,4] gets the zone label, type Zone and RelayIdxP 3. Without M
                        // or R the relay is [0,0].
                        Relay.cfg.RelayLabel[m, idxp] = Zone.ZonePf[idx].label;
                        Relay.cfg.RelayType[m, idxp, 0] = Relay.RelayTypeDef.Zone;
                        Relay.cfg.RelayIdxP[m, idxp, 0] = (byte)idx;

                        Zone.ZonePf[idx].SrcZnIORef = (byte)m;
                        Zone.ZonePf[idx].SrcZnIOPortRef = (byte)io;

                        changes = true;
                    }
                }
            }
            catch
            {
                // Reports the 1-based zone number and token position where the exception happened;
                // the changes made before it stay in place.
                Status.Text = "Error : Zone " + (idx + 1).ToString() + "-  Control Idx " + (tx + 1).ToString();
            }

            return changes;
        }

        /// <summary>
        /// Sets the label of each numbered RH zone, and for each A token with an address above 0 it
        /// sets the sensor address and turns on RH and dew point for that zone and for the whole
        /// system.
        /// </summary>
        bool RHConfigure(List<SchDevice> Devices)
        {
            int idx = 0;
            int ty = 0;
            int tx = 0;
            bool changes = false;

            try
            {
                for (ty = 0; ty < Devices.Count; ty++)
                {
                    if (Devices[ty].idx > 0)
                    {
                        idx = Devices[ty].idx - 1;
                        RhDewPt.Dat.rh[idx].label = Devices[ty].label;

                        for (tx = 0; tx < Devices[ty].configuration.Count; tx++)
                        {
                            if ((Devices[ty].configuration[tx].Substring(0, 1) == "A"))
                            {
                                // A reads every digit after the letter, e.g. "A12" gives address
                                // 12. An address of 0 still counts as a change but enables
                                // nothing.
                                int Addr = ExtractNumber(Devices[ty].configuration[tx].Substring(1));
                                if (Addr > 0)
                                {
                                    RhDewPt.Dat.rh[idx].SlaAddr = Addr;
                                    RhDewPt.Dat.rh[idx].IsDewPtEnable = true;
                                    RhDewPt.Dat.rh[idx].IsRHEnable = true;
                                    RhDewPt.Dat.Enable = true;                      //This is a system setting not zone
                                    RhDewPt.module.IsProductEnabled = true;         //requires licensing 
                                }

                                changes = true;
                            }
                            else
                            {
                                Status.Text = "Invalid Control : Relative Humidity Zone " + idx.ToString() + "-  Control " + Devices[ty].configuration[tx];
                            }
                        }
                    }
                }
            }
            catch
            {
                Status.Text = "Error : Relative Humidity  Zone " + (idx + 1).ToString() + "-  Control Idx " + (tx + 1).ToString();
            }
            return changes;
        }

        /// <summary>
        /// Turns each fan coil device into a PV channel on module m, channel cn. A device with the
        /// X switch token is enabled and given a linear 0 to 10 V curve referenced to a zone; a
        /// device without it is disabled.
        /// </summary>
        bool FCConfigure(List<SchDevice> Devices)
        {
            int num = 0;
            int p = 0;
            int tx = 0;
            bool changes = false;

            try
            {
                for (num = 0; num < Devices.Count; num++)
                {
                    // Any fan coil device counts as a change, whether or not its tokens are valid.
                    changes = true;
                    int m = 0;
                    int cn = 0;
                    int ll = 0;
                    Module.Id id = Module.Id.IOModule;
                    PV.SwitchDef sw = PV.SwitchDef.Undef;
                    PV.IOPvRefDef pvref = PV.IOPvRefDef.SrcZnTemp;

                    // Tokens are tested in a fixed order: the single letters M, C, X and L, then
                    // the two-letter SH and SZ, then Z. A one-character token matching none of the
                    // single letters throws at the two-character test.
                    for (tx = 0; tx < Devices[num].configuration.Count; tx++)
                    {
                        if (Devices[num].configuration[tx].Substring(0, 1) == "M")
                        {
                            m = ExtractNumber(Devices[num].configuration[tx].Substring(1)) - 1;
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 1) == "C")
                        {
                            // C reads one digit, giving the zero-based channel within the PV
                            // module; "C3" gives channel 2.
                            cn = ExtractNumber(FCdevices[num].configuration[tx].Substring(1, 1))-1;
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 1) == "X")
                        {
                            sw = PV.SwitchDef.Switch;
                        }
                        else if (FCdevices[num].configuration[tx].Substring(0, 1) == "L")
                        {
                            // L is not reduced by 1, so "L1" selects curve entry 1, the same entry
                            // whose graph and DAC values are set below.
                            ll = ExtractNumber(FCdevices[num].configuration[tx].Substring(1, 1));

                        }
                        else if (FCdevices[num].configuration[tx].Substring(0, 2) == "SH")
                        {
                            pvref = PV.IOPvRefDef.SrcZnHumidity;
                        }
                        else if (FCdevices[num].configuration[tx].Substring(0, 2) == "SZ")
                        {
                            pvref = PV.IOPvRefDef.SrcZnTemp;
                        }
                        else if (FCdevices[num].configuration[tx].Substring(0, 1) == "Z")
                        {
                            // Z gives the zero-based zone whose temperature or humidity (chosen by
                            // SH or SZ, default temperature) feeds the curve.
                            p = ExtractNumber(FCdevices[num].configuration[tx].Substring(1))-1;
                        }
                        else
                        {
                            Status.Text = "Invalid Control : Fan Coil Device " + (num + 1).ToString() + " Control " + Devices[num].configuration[tx];
                            // An unknown token ends token parsing for this device, but the label
                            // and switch handling below still run with the values read so far.
                            break;
                        }
                    }

                    // Example: tokens M1, C3, X, L1, SZ and Z5 give m 0, cn 2, ll 1 and p 4, so
                    // Pv[0,2] is enabled and LL[0,2,1] takes zone 4's temperature as its
                    // reference.
                    PV.cfg.Pv[m, cn].Label = Devices[num].label;

                    if (sw == PV.SwitchDef.Switch)
                    {
                        PV.cfg.Pv[m, cn].Enable = true;
                        PV_Adv.module.IsProductEnabled = true;      //requires licensing

                        PV.cfg.Pv[m, cn].ModuleId = Module.Id.IOModule;
                        PV.cfg.LL[m, cn, ll].Ref = pvref;
                        PV.cfg.LL[m, cn, ll].RefIdx = p;
                        PV.cfg.Pv[m, cn].Switch = PV.SwitchDef.Switch;

                        // These curve settings always go to entry 1, whatever the L token
                        // selected.
                        PV.cfg.LL[m, cn, 1].GraphType = PV.GraphTypeDef.Linear;
                        PV.cfg.LL[m, cn, 1].RefLoType = PV.RefTypeDef.Fixed;
                        PV.cfg.LL[m, cn, 1].RefHiType = PV.RefTypeDef.PeakTemp;
                       
                        //10V for full heat and 0V for full cooling. PV has standardized only 10V system.
                        PV.cfg.LL[m, cn, 1].DACHi = 10;
                        PV.cfg.LL[m, cn, 1].DACLo = 0; 
                    }
                    else
                    {
                        // Reports that the X token is missing and disables the channel; the label
                        // written above is kept.
                        Status.Text = "Invalid Control : Fan Coil Device " + (num + 1).ToString() + " - no switch (X)";
                        PV.cfg.Pv[m, cn].Enable = false;
                        PV_Adv.module.IsProductEnabled = false;     //requires licensing
                    }
                }
            }
            catch
            {
                // ElementAtOrDefault returns null when tx is past the end, so the message can
                // still be built after the token loop has finished.
                Status.Text = "Error: Fan Coil Device " + (num + 1).ToString() + " Control " + Devices[num].configuration.ElementAtOrDefault(tx);
            }

            return changes;
        }

        /// <summary>
        /// Sets the module type of each numbered PV module from the text after the first '_' in its
        /// device string, e.g. "PVD_ABC" resolves "ABC" in Device.Id_PV.
        /// </summary>
        bool PVConfigure(List<SchDevice> Devices)
        {
            int idx = 0;
            bool changes = false;

            try
            {
                for (int i = 0; i < PVdevices.Count; i++)
                {
                    idx = Devices[i].idx - 1;
                    PV.cfg.ModuleType[idx] = (Device.Id_PV)Utils.Enumeration.Idx<Device.Id_PV>(Devices[i].device.Substring(Devices[i].device.IndexOf('_') + 1));
                    changes = true;
                }
            }
            catch
            {
                Status.Text = "Error: PV Device " + (idx + 1).ToString();
            }

            return changes;
        }

        /// <summary>
        /// Turns each contactor device into a relay entry on module m, position p, with a system or
        /// zone function and on/off timers. A relay index of 16 or more is ignored.
        /// </summary>
        bool CTConfigure(List<SchDevice> Devices)
        {
            int num = 0;
            int tx = 0;
            int p = 0;
            int zn = 0;
            int m = 0;
            bool changes = false;

            try
            {
                for (num = 0; num < Devices.Count; num++)
                {
                    m = 0;
                    p = 0;
                    int tn = 0;
                    int tf = 0;
                    // Defaults for one device: relay type Undef, system function MF and zone
                    // function Htg, used when no SF or ZF token sets them.
                    Relay.RelayTypeDef r = Relay.RelayTypeDef.Undef;
                    Relay.RelayTypeSystemDef s = Relay.RelayTypeSystemDef.MF;
                    Relay.RelayTypeZoneDef t = Relay.RelayTypeZoneDef.Htg;

                    for (tx = 0; tx < Devices[num].configuration.Count; tx++)
                    {
                        // The one-letter tests M and R come first; every other token is compared
                        // on its first two characters, so a one-character token that is not M or R
                        // throws.
                        if (Devices[num].configuration[tx].Substring(0, 1) == "M")
                        {
                            m = ExtractNumber(Devices[num].configuration[tx].Substring(1, 1)) - 1;
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 1) == "R")
                        {
                            p = ExtractNumber(Devices[num].configuration[tx].Substring(1)) - 1;
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 2) == "ZN")
                        {
                            zn = ExtractNumber(Devices[num].configuration[tx].Substring(2)) - 1;
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 2) == "TN")
                        {
                            tn = ExtractNumber(Devices[num].configuration[tx].Substring(2)) - 1;
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 2) == "TF")
                        {
                            tf = ExtractNumber(Devices[num].configuration[tx].Substring(2)) - 1;
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 2) == "SF")
                        {
                            r = Relay.RelayTypeDef.System;
                            // SF makes this a System relay and accepts either a function name or
                            // its digit, e.g. "SFBOILER" or "SF3" both give BoilerHt.
                            string param = Devices[num].configuration[tx].Substring(2);
                            // An unknown name still leaves the type as System with the previous or
                            // default function, and only sets Status.
                            if ((param == "UFHHT") || (param == "0"))
                                s = Relay.RelayTypeSystemDef.UfhHt;
                            else if ((param == "RADHT") || (param == "1"))
                                s = Relay.RelayTypeSystemDef.RadHt;
                            else if ((param == "DHWHT") || (param == "2"))
                                s = Relay.RelayTypeSystemDef.DhwHt;
                            else if ((param == "BOILER") || (param == "3"))
                                s = Relay.RelayTypeSystemDef.BoilerHt;
                            else if ((param == "MF") || (param == "4"))
                                s = Relay.RelayTypeSystemDef.MF;
                            else if ((param == "SYSHT") || (param == "5"))
                                s = Relay.RelayTypeSystemDef.SysHt;
                            else if ((param == "SYSCL") || (param == "6"))
                                s = Relay.RelayTypeSystemDef.SysCl;
                            else if ((param == "SYSCLR") || (param == "7"))
                                s = Relay.RelayTypeSystemDef.SysClSrc;
                            else if ((param == "SYSEHT") || (param == "8"))
                                s = Relay.RelayTypeSystemDef.SysElecHt;
                            else if ((param == "CLOVOH") || (param == "9"))
                                s = Relay.RelayTypeSystemDef.Overheat;
                            else
                            {
                                Status.Text = "Invalid Control : Contactor " + (num + 1).ToString() + " - Control " + Devices[num].configuration[tx];
                            }
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 2) == "ZF")
                        {
                            r = Relay.RelayTypeDef.Zone;
                            string param = Devices[num].configuration[tx].Substring(2);

                            // ZF makes this a Zone relay, with names or digits mapped the same
                            // way, e.g. "ZFCL" or "ZF1" give Clg.
                            if ((param == "HT") || (param == "0"))
                                t = Relay.RelayTypeZoneDef.Htg;
                            else if ((param == "CL") || (param == "1"))
                                t = Relay.RelayTypeZoneDef.Clg;
                            else if ((param == "F1") || (param == "2"))
                                t = Relay.RelayTypeZoneDef.F1;
                            else if ((param == "F2") || (param == "3"))
                                t = Relay.RelayTypeZoneDef.F2;
                            else if ((param == "F3") || (param == "4"))
                                t = Relay.RelayTypeZoneDef.F3;
                            else if ((param == "HC") || (param == "5"))
                                t = Relay.RelayTypeZoneDef.Htg2;
                            else if ((param == "SCH") || (param == "6"))
                                t = Relay.RelayTypeZoneDef.SecPmp;
                            else if ((param == "CH1") || (param == "7"))
                                t = Relay.RelayTypeZoneDef.Chrg1;
                            else if ((param == "CH2") || (param == "8"))
                                t = Relay.RelayTypeZoneDef.Ch2;
                            else if ((param == "DIFF") || (param == "9"))
                                t = Relay.RelayTypeZoneDef.Diff;
                            else
                            {
                                Status.Text = "Invalid Control : Contactor " + (num + 1).ToString() + " - Control " + Devices[num].configuration[tx];
                            }
                        }
                        else
                        {
                            Status.Text = "Invalid Control : Contactor " + (num + 1).ToString() + " - Control " + Devices[num].configuration[tx];
                        }
                    }

                    // The first two writes are defaults. The type is then replaced by r, so the
                    // Master flag remains only when no SF or ZF token appeared and the type ends
                    // as Undef.
                    if (p < 16)
                    {
                        Relay.cfg.RelayType[m, p, 0] = Relay.RelayTypeDef.System;
                        Relay.cfg.RelayFlag[m, p, 0] = (byte)Relay.RelayFlagDef.Master;

                        Relay.cfg.RelayType[m, p, 0] = r;
                        if (r == Relay.RelayTypeDef.System)
                        {
                            Relay.cfg.RelayFlag[m, p, 0] = (byte)s;
                        }
                        else if (r == Relay.RelayTypeDef.Zone)
                        {
                            Relay.cfg.RelayFlag[m, p, 0] = (byte)t;
                        }
                        // Timers below 60 are stored. TN and TF values are reduced by 1, so "TN6"
                        // stores 5, and a missing token stores 0.
                        if (tn < 60)
                        {
                            Relay.cfg.Tmr[m, p].TmrOn = tn;
                        }
                        if (tf < 60)
                        {
                            Relay.cfg.Tmr[m, p].TmrOff = tf;
                        }
                        // Example: tokens M1, R3, SFBOILER and TN6 give relay [0,2] of type System
                        // with the BoilerHt flag and an on-timer of 5.
                        changes = true;
                    }
                }
            }
            catch
            {
                Status.Text = "Error: Contactor " + (num + 1).ToString() + " - Control Idx " + (tx + 1).ToString();
            }


            return changes;
        }

        /// <summary>
        /// Turns each boiler device into a System relay with the Boiler flag on module m, position
        /// p, with on/off timers read the same way as in CTConfigure.
        /// </summary>
        bool BLConfigure(List<SchDevice> Devices)
        {
            int num = 0;
            int p = 0;
            int tx = 0;
            bool changes = false;
            int m = 0;

            try
            {
                for (num = 0; num < Devices.Count; num++)
                {
                    m = 0;
                    p = 0;
                    int tn = 0;
                    int tf = 0;
                    Relay.RelayTypeDef r = Relay.RelayTypeDef.Undef;

                    for (tx = 0; tx < Devices[num].configuration.Count; tx++)
                    {
                        if (Devices[num].configuration[tx].Substring(0, 1) == "M")
                        {
                            m = ExtractNumber(Devices[num].configuration[tx].Substring(1, 1)) - 1;
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 1) == "R")
                        {
                            p = ExtractNumber(Devices[num].configuration[tx].Substring(1)) - 1;
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 2) == "TN")
                        {
                            tn = ExtractNumber(Devices[num].configuration[tx].Substring(2)) - 1;
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 2) == "TF")
                        {
                            tf = ExtractNumber(Devices[num].configuration[tx].Substring(2)) - 1;
                        }
                        else
                        {
                            Status.Text = "Invalid Control : Boiler " + (num + 1).ToString() + " - Control " + Devices[num].configuration[tx];
                        }
                    }

                    if (p < 16)
                    {
                        // With no R token the boiler lands on position 0 of the chosen module.
                        Relay.cfg.RelayType[m, p, 0] = Relay.RelayTypeDef.System;
                        Relay.cfg.RelayFlag[m, p, 0] = (byte)Relay.RelayFlagDef.Boiler;
                        if (tn < 60)
                        {
                            Relay.cfg.Tmr[m, p].TmrOn = tn;
                        }
                        if (tf < 60)
                        {
                            Relay.cfg.Tmr[m, p].TmrOff = tf;
                        }

                        // The type was just set to System, so this comes down to whether p is
                        // outside 8 and 9; in that case the RelayC1Ext product is turned on, as in
                        // IOConfigure.
                        if ((Relay.cfg.RelayType[m, p, 0] == Relay.RelayTypeDef.System) && ((p < 8) || (p > 9)))
                        {
                            RelayC1Ext.module.isProductEnabled = true;
                        }
                    }
                    // Marks a change for every boiler device, including one whose relay index was
                    // 16 or more and was skipped.
                    changes = true;
                }
            }
            catch
            {
                Status.Text = "Error: Boiler " + (num + 1).ToString() + " - Control Idx " + (tx + 1).ToString();
            }


            return changes;
        }

        /// <summary>
        /// Passes the HIU devices to DIConfigure and returns whether any device was applied; the
        /// error flag it reports is not used here.
        /// </summary>
        bool HIConfigure(List<SchDevice> Devices)
        {
            bool changes = false;

            bool xh = DIConfigure(Devices, out changes, "Error: HIU ");

            return xh;
        }

        /// <summary>
        /// Handles BMS devices like HIU devices, and also turns on the ModbusSlave product when at
        /// least one device was applied and DIConfigure hit no exception.
        /// </summary>
        bool BMConfigure(List<SchDevice> Devices)
        {
            bool changes = false;

            bool xh = DIConfigure(Devices, out changes, "Error: BMS ");
            // changes receives DIConfigure's IsError out value, so !changes means the parse
            // finished without an exception.
            if(xh && !changes)
            {
                ModbusSlave.module.isProductEnabled = true;
            }

            return xh;
        }

        /// <summary>
        /// Maps each device's digital input onto a relay's secondary slot: FNEN uses slot 13 and
        /// FNOV uses slot 14 of relay [m, xr]. IsError is true only when the catch ran; the return
        /// value is true when any device carried an FN function and an input index within range.
        /// </summary>
        private bool DIConfigure(List<SchDevice> Devices, out bool IsError, string ErrorHdr = "Error ")
        {
            IsError = false;
            int num = 0;
            int tx = 0;
            bool devicechanges = false;

            try
            {
                for (num = 0; num < Devices.Count; num++)
                {
                    int m = 0;
                    int ip = 0;
                    int xr = 0;
                    bool IsFnEn = false;
                    bool IsFnOv = false;
                    bool IsDigi = false;

                    for (tx = 0; tx < Devices[num].configuration.Count; tx++)
                    {
                        if (Devices[num].configuration[tx].Substring(0, 1) == "M")
                        {
                            m = ExtractNumber(Devices[num].configuration[tx].Substring(1, 1)) - 1;
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 1) == "I")
                        {
                            IsDigi = true;
                            ip = ExtractNumber(Devices[num].configuration[tx].Substring(1)) - 1;
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 1) == "R")
                        {
                            xr = ExtractNumber(Devices[num].configuration[tx].Substring(1)) - 1;
                        }
                        else if (Devices[num].configuration[tx].Substring(0, 2) == "FN")
                        {
                            // FN tokens are compared on four characters, so a two- or
                            // three-character FN token throws, and the catch ends processing for
                            // all later devices.
                            if (Devices[num].configuration[tx].Substring(0, 4) == "FNOV")
                            {
                                IsFnOv = true;
                            }
                            else if (Devices[num].configuration[tx].Substring(0, 4) == "FNEN")
                            {
                                IsFnEn = true;
                            }
                        }
                        else
                        {
                            Status.Text = "Invalid Control : " + ErrorHdr + (num + 1).ToString() + " - Control " + Devices[num].configuration[tx];
                        }
                    }

                    if ((ip < DigIn.MaxInputDigital) && (IsFnOv || IsFnEn))
                    {
                        int rms = 0;

                        if (IsDigi)
                        {
                            // When both FNEN and FNOV are given, FNEN wins and slot 13 is used.
                            if (IsFnEn)
                                rms = 13;
                            else
                                rms = 14;
                            // Example: tokens M1, I4, R2 and FNEN give relay [0,1] slot 13 of type
                            // IO, with RelayIdx 0 and RelayIdxP 3.
                            Relay.cfg.RelayType[m, xr, rms] = Relay.RelayTypeDef.IO;
                            Relay.cfg.RelayIdx[m, xr, rms] = (byte)m;
                            Relay.cfg.RelayIdxP[m, xr, rms] = (byte)ip;

                            RelayAdv.module.isProductEnabled = true;      //requires licensing
                        }
                        devicechanges = true;
                    }
                }
            }
            catch
            {
                Status.Text = ErrorHdr + (num + 1).ToString() + " - Control Idx " + (tx + 1).ToString();
                IsError = true;
            }

            return devicechanges;
        }

        /// <summary>
        /// Checks the VRF devices' tokens. Each S token on a numbered device turns on the VRF
        /// product and counts as a change.
        /// </summary>
        bool VRConfigure(List<SchDevice> Devices)
        {
            int idx = 0;
            int ty = 0;
            int tx = 0;
            int ty1 = 0;
            bool changes = false;

            try
            {
                for (ty = 0; ty < Devices.Count; ty++)
                {
                    if (Devices[ty].idx > 0)
                    {
                        ty1 = 0;
                        for (tx = 0; tx < Devices[ty].configuration.Count; tx++)
                        {
                            if ((Devices[ty].configuration[tx].Substring(0, 1) == "Z"))
                            {
                                idx = ExtractNumber(Devices[ty].configuration[tx].Substring(1, 1)) - 1;
                            }
                            else if ((Devices[ty].configuration[tx].Substring(0, 1) == "S"))
                            {
                                // The S branch alone marks a change; the Z branch only reads its
                                // digit.
                                ty1 = ExtractNumber(Devices[ty].configuration[tx].Substring(1, 1)) - 1;
                                VRF.module.isProductEnabled = true;      //requires licensing
                                changes = true;
                            }
                            else
                            {
                                Status.Text = "Invalid Control : VRF " + idx.ToString() + "-  Control " + Devices[ty].configuration[tx];
                            }
                        }
                    }
                }
            }
            catch
            {
                Status.Text = "Error : VRF " + (idx + 1).ToString() + "-  Control Idx " + (tx + 1).ToString();
            }

            return changes;
        }

        /// <summary>
        /// Enables an auxiliary sensor for each numbered device, storing its label and device enum.
        /// IsDigital picks the digital or probe sensor enum.
        /// </summary>
        bool SNConfigure(List<SchDevice> Devices, bool IsDigital = true)
        {
            bool changes = true;

            try
            {
                for (int i = 0; i < Devices.Count; i++)
                {
                    if (Devices[i].idx > 0)
                    {
                        // The 1-based idx becomes the sensor slot; IsAssignmentPass has already
                        // checked it against 8, the same count RefreshDevicesConfigured lists.
                        int idx = Devices[i].idx - 1;
                        ExSensor.cfg.label[idx] = Devices[i].label;
                        
                        if (IsDigital)
                        {
                            // The whole device string is looked up, in the same way as the zone
                            // devices.
                            ExSensor.cfg.device[idx] = Utils.Enumeration.Idx<Device.Id_SR_D>(Devices[i].device);
                        }
                        else
                        {
                            ExSensor.cfg.device[idx] = Utils.Enumeration.Idx<Device.Id_SR_P>(Devices[i].device);
                        }
                        ExSensor.cfg.Enable[idx] = true;
                        changes = true;
                    }
                }
            }
            catch
            {
                Status.Text = "Error: Aux Sensor Device";
            }

            return changes;
        }

        /// <summary>
        /// Rebuilds the configured box from the live configuration in a fixed order: touch screen,
        /// IO modules, PV modules, digital zones, probe zones, sensors, RH. Each group gets a blank
        /// line before its first entry, and the zone groups also get an extra blank line before
        /// their scan.
        /// </summary>
        void RefreshDevicesConfigured()
        {
            bool headerFound;
            string body="";

            // The touch screen line is fixed text and does not depend on any configuration.
            body = body + "TS - CC200HV6 " + Environment.NewLine;

            body += Environment.NewLine;
            
            for (int i = 0; i < IO.MaxModule; i++)
            {
                // Only modules that IO.IsInUse reports are listed; a virtual module shows its
                // label in place of a module type.
                if (IO.IsInUse(i))
                {
                    if (Relay.cfg.Virtual[i] == true)
                    {
                        body = body + "IO #" + (i + 1).ToString() + " - Virtual IO" + Relay.cfg.IOLabel[i] + Environment.NewLine;
                    }
                    else
                    {
                        body = body + "IO #" + (i + 1).ToString() + " - " + Relay.cfg.IOModuleType[i].ToString() + " - " + Relay.cfg.IOLabel[i] + Environment.NewLine;
                    }

                }
            }

            headerFound = false;
            // A PV module is listed once when any of its channels is enabled, with its label and a
            // fixed model text.
            for (int m = 0; m < PV.MaxModule; m++)
            {
                bool moduleFound = false;
                for (int c = 0; c < PV.MaxPvChPerModule; c++)
                {
                    if (PV.cfg.Pv[m, c].Enable == true)
                    {
                        moduleFound = true;
                    }
                }
                if (moduleFound == true)
                {
                    // headerFound makes sure the blank separator is added only before the first
                    // listed entry of the group.
                    if (headerFound == false)
                    {
                        body = body + Environment.NewLine;
                        headerFound = true;
                    }
                    body = body + "PV #" + (m+1).ToString() + " - CC780-PV8 " + PV.cfg.Label[m] + Environment.NewLine;
                }
            }

            headerFound = false;
            body = body + Environment.NewLine;
            for (int i=0; i < Zone.MaxZones; i++)
            {
                if ( (Zone.ZonePf[i].SrcType == Zone.ZnSensorTypeDef.Digital))
                {
                    if (headerFound == false)
                    {
                        body = body + Environment.NewLine;
                        headerFound = true;
                    }
                    // Zone numbers are padded to two digits, e.g. zone index 2 shows as "ZD #03",
                    // followed by the device enum's label and the zone's own label.
                    body = body + "ZD #" + (i + 1).ToString("D2") + " - " + Utils.Enumeration.Label<Device.Id_ZN_D>(Zone.ZonePf[i].device).ToString() + " - " + Zone.ZonePf[i].label + Environment.NewLine;
                }
            }

            headerFound = false;
            body = body + Environment.NewLine;
            for (int i = 0; i < Zone.MaxZones; i++)
            {
                if ((Zone.ZonePf[i].SrcType == Zone.ZnSensorTypeDef.Hub01))
                {
                    if (headerFound == false)
                    {
                        body = body + Environment.NewLine;
                        headerFound = true;
                    }
                    // The IO and port references are stored zero-based and shown 1-based, e.g.
                    // SrcZnIORef 1 and port 2 show as "IO2/P3".
                    body = body + "ZP #" + (i + 1).ToString("D2") + " - IO" + (Zone.ZonePf[i].SrcZnIORef + 1) + "/P" + (Zone.ZonePf[i].SrcZnIOPortRef + 1) + " - " + Utils.Enumeration.Label<Device.Id_ZN_P>(Zone.ZonePf[i].device).ToString() + " - " + Zone.ZonePf[i].label + Environment.NewLine;
                }
            }

            headerFound = false;
            // Sensor slots 0 to 7 are scanned, matching the limit of 8 used when sensor numbers
            // are checked.
            for (int i = 0; i < 8; i++)
            {
                if (ExSensor.cfg.Enable[i])
                {
                    if (headerFound == false)
                    {
                        body = body + Environment.NewLine;
                        headerFound = true;
                    }
                    body = body + "SD #" + (i + 1).ToString("D2") + " - " + ExSensor.cfg.device[i].ToString() + " - " + ExSensor.cfg.label[i] + Environment.NewLine;
                }
            }

            headerFound = false;
            // RH zones are listed only while the system-wide RH flag is on, and then only zones
            // with an address above 0.
            if (RhDewPt.Dat.Enable)
            {
                for (int i = 0; i < Zone.MaxZones ; i++)
                {
                    if (RhDewPt.Dat.rh[i].SlaAddr > 0)
                    {
                        if (headerFound == false)
                        {
                            body = body + Environment.NewLine;
                            headerFound = true;
                        }
                        body = body + "RH #" + (i + 1).ToString("D2") + " -  Addr " + RhDewPt.Dat.rh[i].SlaAddr.ToString() + " - " + RhDewPt.Dat.rh[i].label + Environment.NewLine;
                    }
                }
            }

            TextBlockDeviceConfigured.Text = body;
        }

        /// <summary>
        /// Returns the next line from buf starting at BufIdx, without its '\n' and without any
        /// '\r', and moves the cursor past the newline. At the end of the buffer it returns
        /// whatever text remains, or "" when nothing remains.
        /// </summary>
        private string GetNextLine()
        {
            string str = "";
            while (BufIdx < buf.Length && buf[BufIdx] != '\n')
            {
                if (buf[BufIdx] != '\r')       // Windows line ends
                    str += ((Char)buf[BufIdx]).ToString();
                BufIdx++;
            }
            // Steps over the '\n'. At the end of the buffer this leaves BufIdx one past Length,
            // which still ends the callers' BufIdx < buf.Length loops.
            BufIdx++;
            line++;
            return str;
        }

        /// <summary>
        /// Builds an integer from the digits it finds, skipping non-digits, and stops at the first
        /// '-', '_' or ',' after the first character. For example "12-Kitchen" gives 12, "1A2,"
        /// gives 12, and "" gives 0.
        /// </summary>
        private int ExtractNumber(string s)
        {
            int result = 0;
            try
            {
                int i = 0;
                char[] c = s.ToCharArray();
                // The first character is always read before any stop test. With one-character
                // input such as "2", the stop test reads c[1], which throws, and the empty catch
                // returns the 2 already gathered; the same happens at the end of any input with no
                // stop character.
                do
                {
                    if (c[i] >= '0' && c[i] <= '9')
                    {
                        result = result * 10 + (c[i] - '0');
                    }
                    i++;
                } while (c[i] != '-' && c[i] != '_' && c[i] != ',' && i < c.Length);
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Returns the label part of the Reference text: it skips leading digits, '-', '_' and
        /// spaces, then cuts off the last character and anything from the first comma on. For
        /// example "12-Kitchen,M1,R3)" gives "Kitchen".
        /// </summary>
        private string ExtractLabel(string s)
        {
            int loc = 0;
            string result = "";
            try
            {
                if (s.Length > 0)
                {
                    Char[] c = s.ToCharArray();
                    bool found = false;
                    do
                    {
                        // Advances past digits, '-', '_' and spaces. If the text holds nothing
                        // else, the index runs past the end, the catch fires, and the result stays
                        // "".
                        if (!((c[loc] < '0' || c[loc] > '9') && (c[loc] != '-' && c[loc] != '_')) || c[loc] == ' ')
                        {
                            loc++;
                        }
                        else
                        {
                            found = true;
                        }
                    } while (found == false);

                    if (found == true)
                    {
                        // Removing the last character drops whatever ends the Reference text; the
                        // cut at a comma only applies when the comma is not the first character of
                        // the remainder.
                        result = s.Substring(loc);
                        if ((s.Length > 2) )
                        {
                            result = result.Substring(0, result.Length - 1);
                            int comma = result.IndexOf(",");
                            if (comma > 0)
                            {
                                result = result.Substring(0, comma);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Splits the Reference text on commas and keeps every part after the first, each cleaned
        /// by TrimNonAphhaNumerics. For example "12-Kitchen,M1,R3)" gives ["M1", "R3"]; text
        /// without a comma gives an empty list.
        /// </summary>
        private List<string> ExtractConfiguration(string s)
        {
            List<string> result = new List<string>();
            try
            {
                string[] split = s.Split(',');

                for (int idx = 1; idx < split.Length; idx++)
                {
                    result.Add(TrimNonAphhaNumerics(split[idx]));
                }

            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Keeps only letters, digits, whitespace and '-', so quotes and brackets around a token
        /// disappear but spaces inside it stay.
        /// </summary>
        private string TrimNonAphhaNumerics(string str)
        {
            Char[] s = str.ToCharArray();
            s = Array.FindAll(s, (c => (char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || (c == '-'))));
            str = new string(s);
            return str;
        }

        /// <summary>
        /// Sorts the list in place by idx, ascending, then appends one line per device to
        /// Importbody, plus a blank line only when the list was not empty.
        /// </summary>
        void SortandOutputDevice(List<SchDevice> schdevices)
        {
            bool changes = false;

            // Sorting happens in place, so the lists are in idx order when ConfigFromImportDevices
            // walks them later; devices with equal idx may come out in any order.
            schdevices.Sort(delegate (SchDevice left, SchDevice right) { return left.idx.CompareTo(right.idx); });
            for (int i = 0; i < schdevices.Count; i++)
            {
                Importbody = Importbody + schdevices[i].type.ToString() + " #" + schdevices[i].idx + " - " + schdevices[i].device + " - " + schdevices[i].label + "\n";
                changes = true;
            }
            if (changes)
            {
                Importbody += Environment.NewLine;
            }
        }

        /// <summary>
        /// Checks that every idx in the first list, and then in the optional second list, is at
        /// most max and not already used in either list. On the first failure in a list it writes
        /// ErrorMsg plus the number to Status and stops scanning that list.
        /// </summary>
        bool IsAssignmentPass(List<SchDevice> schDevice1 = null, List<SchDevice> schDevice2 = null, int max = 0, string ErrorMsg = "")
        {
            bool IsAssignmentPass = true;
            // One flag for each number from 0 to max, so idx 0 is tracked too; two unnumbered
            // devices in the same group are reported as a conflict on #0.
            bool[] IsAssigned = new bool[max + 1];

            for (int i = 0; i < schDevice1.Count; i++)
            {
                // Example: with max 8, zone devices numbered 1, 3 and 3 fail on the second 3 and
                // report "Zone Reference conflict. Check Zone #3".
                if (schDevice1[i].idx <= max && IsAssigned[schDevice1[i].idx] == false)
                {
                    IsAssigned[schDevice1[i].idx] = true;
                }
                else
                {
                    Status.Text = ErrorMsg + schDevice1[i].idx;
                    IsAssignmentPass = false;
                    break;
                }
            }

            // The second list is scanned even when the first one failed, so its message can
            // replace the first one in Status.
            if (schDevice2 != null)
            {
                for (int i = 0; i < schDevice2.Count; i++)
                {
                    if (schDevice2[i].idx <= max && IsAssigned[schDevice2[i].idx] == false)
                    {
                        IsAssigned[schDevice2[i].idx] = true;
                    }
                    else
                    {
                        Status.Text = ErrorMsg + schDevice2[i].idx;
                        IsAssignmentPass = false;
                        break;
                    }
                }
            }

            return IsAssignmentPass;
        }

        /// <summary>
        /// Every child of the panel is a CheckBox added by LoadSchFiles, so the casts here and in
        /// UncheckAll hold.
        /// </summary>
        void CheckAll()
        {
            for(int i=0; i < StackPanelSchFile.Children.Count; i++)
            {
                CheckBox c = (CheckBox)StackPanelSchFile.Children.ElementAt(i);
                c.IsChecked = true;
            }
        }

        void UncheckAll()
        {
            for (int i = 0; i < StackPanelSchFile.Children.Count; i++)
            {
                CheckBox c = (CheckBox)StackPanelSchFile.Children.ElementAt(i);
                c.IsChecked = false;
            }
        }

        void Sheet_closing()
        {
            // the import saves what it configures; the requirements this sheet never loaded are not saved here (that wiped them)
        }
    }
}
