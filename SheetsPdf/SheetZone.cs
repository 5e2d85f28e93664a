/*
 * Builds a window that shows the zone settings for one half of the zone table at a time, as a grid
 * with one row of controls per zone, either for editing on screen or, with no user interaction, to
 * render a PDF sheet. The constructor lays out the column headers, creates and wires every row's
 * controls, and then calls PageRefresh to load values from the shared Core.Zone.ZonePf and
 * Core.RhDewPt.Dat.rh tables. Each change handler turns the control's Tag (its row number) plus
 * the current block into a global zone index and writes the new value straight into those shared
 * tables. The init flag is cleared while PageRefresh assigns control values, so the handlers
 * ignore those changes made by code. Closing the window rebuilds one Modbus device entry and saves
 * both parameter modules.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using dradetro.UI_UserControls;
using Utils;

namespace dradetro.SheetsPdf;

/// <summary>
/// Window whose only content is the grid of a Utils.UI.Sheet; all state beyond the control arrays
/// lives in the Core tables.
/// </summary>
public class SheetZone : Window
{
    /// <summary>
    /// Which half of the zone table is shown: 0 is the first half, 1 the second. The global zone
    /// index is BlockIdx * BlockLen + row.
    /// </summary>
    private int                       BlockIdx = 0;
    /// <summary>
    /// Rows per block, half of MaxZones; every per-row control array below is allocated with this
    /// length.
    /// </summary>
    private int                       BlockLen = Core.Zone.MaxZones / 2;
    private Button?[]                 Block;
    /// <summary>
    /// Handlers act only while this is true; it is false during construction and for the whole of
    /// each PageRefresh.
    /// </summary>
    private bool                      init;
    /// <summary>
    /// The per-row control arrays from here on are indexed by row within the shown block, not by
    /// global zone number.
    /// </summary>
    private TextBlock?[]              Id;
    private TextBox?[]                Label;
    private CheckBox?[]               Active;
    private ComboBox?[]               Type;
    private ComboBox?[]               LS_Sched;
    private ComboBox?[]               SourceType;
    private ComboBox?[]               ZnRef;
    private ComboBox?[]               IORef;
    private ComboBox?[]               IOPortRef;
    private ComboBox?[]               SP_DB;
    private ComboBox?[]               SP_F1;
    private ComboBox?[]               SP_F2;
    private ComboBox?[]               SP_F3;
    private ComboBox?[]               SP_ScreedMax;
    private ComboBox?[]               SP_ScreedMin;
    private CheckBox?[]               EnRh;
    private CheckBox?[]               EnDP;
    private ComboBox?[]               RHSP;
    /// <summary>
    /// Set by every handler that writes a changed value.
    /// </summary>
    private bool                      ParmChanged     = false;
    /// <summary>
    /// Owns the grid that every control is placed on, the header text, and PDF generation.
    /// </summary>
    private Utils.UI.Sheet                  sheet;


/// <summary>
/// IsPdf builds the same sheet but generates a PDF instead of hooking the close handler; BankIdx
/// picks which half is shown first.
/// </summary>
public SheetZone(bool IsPdf = false, int BankIdx = 0)
{
/* Generate PDF Sheet
 * 
 *      This Mode Builds Sheet without user interface
 *      
 */
   BlockIdx = BankIdx;
   
   // Sheet title info comes from the project name and reference; the numeric arguments are passed
   // through unchanged.
   sheet = new Utils.UI.Sheet(new Utils.UI.Info("Zone", Core.SysEnv.Dat.ProjectName, Core.Project.Dat.Reference), 20, 20, 46, false);

   // Arrays are allocated before the row loop, which fills each one at index _zn.
   Id          = new TextBlock?[BlockLen];
   Label       = new TextBox? [BlockLen];
   Active      = new CheckBox?[BlockLen];
   Type        = new ComboBox?[BlockLen];
   LS_Sched    = new ComboBox?[BlockLen];
   SourceType  = new ComboBox?[BlockLen];
   ZnRef       = new ComboBox?[BlockLen];
   IORef       = new ComboBox?[BlockLen];
   IOPortRef   = new ComboBox?[BlockLen];
   SP_DB       = new ComboBox?[BlockLen];
   SP_F1       = new ComboBox?[BlockLen];
   SP_F2       = new ComboBox?[BlockLen];
   SP_F3       = new ComboBox?[BlockLen];
   SP_ScreedMax = new ComboBox?[BlockLen];
   SP_ScreedMin = new ComboBox?[BlockLen];
   EnRh        = new CheckBox?[BlockLen];
   EnDP        = new CheckBox?[BlockLen];
   RHSP        = new ComboBox?[BlockLen];

   string[] _styles = { "IBase", "ISetup", "IHdr" };

   // The row loop passes the row first and the column second to Utils.UI.TextBlock, so _c1 is
   // actually the header row (4) and _r1 walks across the columns.
   int _c1 = 4;
   int _r1 = 2;

   TextBlock _TxtHdr1  = Utils.UI.TextBlock(_c1    , _r1     , sheet.grid, _styles, "Zn");
   TextBlock _TxtHdr2  = Utils.UI.TextBlock(_c1    , _r1 += 1, sheet.grid, _styles, "Label");
   // Group captions go one row above the header row (_c1 - 1). Tracing _r1: Zn 2, Label 3,
   // Deactivate and "|" 12, Type 13, Schedule 20, Source 25, Reference/Zone 31, IO 35, Port 40,
   // Cooling/DB 43, F1 46, F2 49, F3 52, Screed/Max 55, Min 58, RH/SP 61, En 64, EnDewPt 66.
   TextBlock _TxtHdr3  = Utils.UI.TextBlock(_c1 - 1, _r1 += 9, sheet.grid, _styles, "Deactivate");
   TextBlock _TxtHdr4  = Utils.UI.TextBlock(_c1    , _r1     , sheet.grid, _styles, "|");
   TextBlock _TxtHdr5  = Utils.UI.TextBlock(_c1    , _r1 += 1, sheet.grid, _styles, "Type");
   TextBlock _TxtHdr7  = Utils.UI.TextBlock(_c1    , _r1 += 7, sheet.grid, _styles, "Schedule");
   TextBlock _TxtHdr8  = Utils.UI.TextBlock(_c1    , _r1 += 5, sheet.grid, _styles, "Source");
             Utils.UI.TextBlock(_c1 - 1, _r1 += 6, sheet.grid, _styles, "Reference ....");
   TextBlock _TxtHdr9  = Utils.UI.TextBlock(_c1    , _r1     , sheet.grid, _styles, "Zone");
   TextBlock _TxtHdr10 = Utils.UI.TextBlock(_c1    , _r1 += 4, sheet.grid, _styles, "IO");
   TextBlock _TxtHdr11 = Utils.UI.TextBlock(_c1    , _r1 += 5, sheet.grid, _styles, "Port");
             Utils.UI.TextBlock(_c1 - 1, _r1 += 3, sheet.grid, _styles, "Cooling ....");
   TextBlock _TxtHdr12 = Utils.UI.TextBlock(_c1    , _r1     , sheet.grid, _styles, "DB");
   TextBlock _TxtHdr13 = Utils.UI.TextBlock(_c1    , _r1 += 3, sheet.grid, _styles, "F1");
   TextBlock _TxtHdr14 = Utils.UI.TextBlock(_c1    , _r1 += 3, sheet.grid, _styles, "F2");
   TextBlock _TxtHdr15 = Utils.UI.TextBlock(_c1    , _r1 += 3, sheet.grid, _styles, "F3");
             Utils.UI.TextBlock(_c1 - 1, _r1 += 3, sheet.grid, _styles, "Screed ....");
   TextBlock _TxtHdr16 = Utils.UI.TextBlock(_c1    , _r1     , sheet.grid, _styles, "Max");
   TextBlock _TxtHdr17 = Utils.UI.TextBlock(_c1    , _r1 += 3, sheet.grid, _styles, "Min");
             Utils.UI.TextBlock(_c1 - 1, _r1 += 3, sheet.grid, _styles, "Rel Humidity ....");
   TextBlock _TxtHdr18 = Utils.UI.TextBlock(_c1    , _r1     , sheet.grid, _styles, "SP");
   TextBlock _TxtHdr19 = Utils.UI.TextBlock(_c1    , _r1 += 3, sheet.grid, _styles, "En");
   TextBlock _TxtHdr20 = Utils.UI.TextBlock(_c1    , _r1 += 2, sheet.grid, _styles, "EnDewPt");

   // Creates one row of controls per slot in a block; the same controls are reused for both
   // blocks, and only their values change.
   for (int _zn = 0; _zn < BlockLen; _zn++)
   {
      // Each zone takes two grid rows, starting two rows below the header row: with the header at
      // row 4, slot 0 lands on row 6 and slot 5 on row 16.
      int _row0 = Grid.GetRow(_TxtHdr1) + 2 + _zn * 2;

      // Starts empty; PageRefresh writes the 1-based global zone number.
      Id[_zn] = Utils.UI.TextBlock(_row0, Grid.GetColumn(_TxtHdr1), sheet.grid, new[] { "IBase", "ISetup", "IStd" }, "");
     
      Label[_zn] = Utils.UI.TextBox(_row0, Grid.GetColumn(_TxtHdr2), sheet.grid, new[] { "IBase", "ISetup", "IStd" }, "");
      Label[_zn]!.Width  = 170;
      Label[_zn]!.KeyUp += SheetZone_KeyUp;
      // The Tag holds the row number, which SheetZone_KeyUp combines with BlockIdx to find the
      // zone.
      Label[_zn]!.Tag    = _zn;

      // Initial values here are read with the row index, i.e. from the first half of the table;
      // PageRefresh overwrites them with the entries of the block selected by BlockIdx.
      Active[_zn]       = Utils.UI.CheckBox(_row0, Grid.GetColumn(_TxtHdr3), sheet.grid, Utils.UI.GridType.Col, " ", _zn, 0, 0, null, Core.Zone.ZonePf[_zn].IsDeActivate);
      Active[_zn]!.Margin = new Thickness(-5,0);
      Active[_zn]!.Tapped += ZoneDeactivate_Tapped;

      // The items come from the enum list and the selected index is the enum value cast to int, so
      // the handlers can cast SelectedIndex straight back to the enum.
      Type[_zn]   = Utils.UI.ComboBox(_row0, Grid.GetColumn(_TxtHdr5), sheet.grid, Enumeration.GetEnumList<Core.Zone.ZnTypeDef>(), new[] { "IBase", "ISetup", "IStd" },
                                  (int)Core.Zone.ZonePf[_zn].Type, Utils.UI.GridType.Col, Utils.UI.CtrlWidth.small, 0, 125, _zn);
      Type[_zn]!.SelectionChanged += Type_SelectionChanged;

      LS_Sched[_zn] = Utils.UI.ComboBox(_row0, Grid.GetColumn(_TxtHdr7), sheet.grid, Enumeration.GetEnumList<Core.Zone.ZnLvSlDef>(), new[] { "IBase", "ISetup", "IStd" },
                                  (int)Core.Zone.ZonePf[_zn].LvSl, Utils.UI.GridType.Col, Utils.UI.CtrlWidth.small, 0, 90, _zn);
      LS_Sched[_zn]!.SelectionChanged += Schedule_SelectionChanged;

      SourceType[_zn] = Utils.UI.ComboBox(_row0, Grid.GetColumn(_TxtHdr8), sheet.grid, Enumeration.GetEnumList<Core.Zone.ZnSensorTypeDef>(), new[] { "IBase", "ISetup", "IStd" },
                                  (int)Core.Zone.ZonePf[_zn].SrcType, Utils.UI.GridType.Col, Utils.UI.CtrlWidth.small, 0, 100, _zn);
      SourceType[_zn]!.SelectionChanged += SourceType_SelectionChanged;    

      // Entries "1" to MaxZones, so list index i stands for zone i+1; SrcZnRef stores the index.
      List<string> x0 = new List<string>();
      for (int z1 = 0; z1 < Core.Zone.MaxZones; z1++)
      {
          x0.Add((z1 + 1).ToString());
      }

      ZnRef[_zn] = Utils.UI.ComboBox(_row0, Grid.GetColumn(_TxtHdr9), sheet.grid, x0, new[] { "IBase", "ISetup", "INum" }, Core.Zone.ZonePf[_zn].SrcZnRef,
                               Utils.UI.GridType.Col, Utils.UI.CtrlWidth.small, 0, 0, _zn);
      ZnRef[_zn]!.SelectionChanged += ZoneRef_SelectionChanged;
 
      List<string> x1 = new List<string>();
      // One entry per IO module, numbered from 1 and tagged with its type; any module not of type
      // R16 is shown as R10i8.
      for (int iox = 0; iox < Core.IO.MaxModule; iox++)
      {
         if (Core.Relay.cfg.IOModuleType[iox] == Core.Device.Id_IO.R16)
           x1.Add((iox +1).ToString()+"(R16)");
         else
           x1.Add((iox +1).ToString()+"(R10i8)");
      }
      
      IORef[_zn] = Utils.UI.ComboBox(_row0, Grid.GetColumn(_TxtHdr10), sheet.grid, x1, new[] { "IBase", "ISetup", "INum" }, Core.Zone.ZonePf[_zn].SrcZnIORef,
                               Utils.UI.GridType.Col, Utils.UI.CtrlWidth.small, 0, 90, _zn);
      IORef[_zn]!.SelectionChanged += IO_SelectionChanged;


      List<string> x2 = new List<string>();
      // Eight port entries "1" to "8"; SrcZnIOPortRef stores the 0-based index.
      for (int p = 0; p < 8; p++)
      {
          x2.Add((p + 1).ToString());
      }

      IOPortRef[_zn] = Utils.UI.ComboBox(_row0, Grid.GetColumn(_TxtHdr11), sheet.grid, x2, new[] { "IBase", "ISetup", "INum" }, Core.Zone.ZonePf[_zn].SrcZnIOPortRef,
                                                 Utils.UI.GridType.Col, Utils.UI.CtrlWidth.small, 0, 50, _zn);
      IOPortRef[_zn]!.SelectionChanged += IOP_SelectionChanged;

      // The setpoint lists come from Utils.UI.ListIdx with the zone limits, and each stored value
      // (db, f1, f2, f3, sec_max, sec_min) is the selected list index, not a converted value.
      SP_DB[_zn] = Utils.UI.ComboBox(_row0, Grid.GetColumn(_TxtHdr12), sheet.grid, Utils.UI.ListIdx((int)Core.Zone.MaxSpDB, true,""), new[] { "ISetup", "IBase", "INum" }, Core.Zone.ZonePf[_zn].db,
                                 Utils.UI.GridType.Col, Utils.UI.CtrlWidth.small, 0, 50, _zn);
      SP_DB[_zn]!.SelectionChanged += SP_DB_SelectionChanged;

      SP_F1[_zn] = Utils.UI.ComboBox(_row0, Grid.GetColumn(_TxtHdr13), sheet.grid, Utils.UI.ListIdx((int)Core.Zone.MaxSpF, true, ""), new[] { "ISetup", "IBase", "INum" }, Core.Zone.ZonePf[_zn].f1,
                                 Utils.UI.GridType.Col, Utils.UI.CtrlWidth.small, 0, 50, _zn);
      SP_F1[_zn]!.SelectionChanged += SP_F1_SelectionChanged;

      SP_F2[_zn] = Utils.UI.ComboBox(_row0, Grid.GetColumn(_TxtHdr14), sheet.grid, Utils.UI.ListIdx((int)Core.Zone.MaxSpF, true, ""), new[] { "ISetup", "IBase", "INum" }, Core.Zone.ZonePf[_zn].f2,
                                 Utils.UI.GridType.Col, Utils.UI.CtrlWidth.small, 0, 50, _zn);
      SP_F2[_zn]!.SelectionChanged += SP_F2_SelectionChanged;

      SP_F3[_zn] = Utils.UI.ComboBox(_row0, Grid.GetColumn(_TxtHdr15), sheet.grid, Utils.UI.ListIdx((int)Core.Zone.MaxSpF, true, ""), new[] { "ISetup", "IBase", "INum" }, Core.Zone.ZonePf[_zn].f3,
                                 Utils.UI.GridType.Col, Utils.UI.CtrlWidth.small, 0, 50, _zn);
      SP_F3[_zn]!.SelectionChanged += SP_F3_SelectionChanged;

      SP_ScreedMax[_zn] = Utils.UI.ComboBox(_row0, Grid.GetColumn(_TxtHdr16), sheet.grid, Utils.UI.ListIdx((int)Core.Zone.MaxSpScreedMax, true,""), new[] { "ISetup", "IBase", "INum" }, Core.Zone.ZonePf[_zn].sec_max,
                               Utils.UI.GridType.Col, Utils.UI.CtrlWidth.small, 0, 50, _zn);
      SP_ScreedMax[_zn]!.SelectionChanged += SP_ScreedMax_SelectionChanged;

      SP_ScreedMin[_zn] = Utils.UI.ComboBox(_row0, Grid.GetColumn(_TxtHdr17), sheet.grid, Utils.UI.ListIdx((int)Core.Zone.MaxSpScreedMin,true,""), new[] { "ISetup", "IBase", "INum" }, Core.Zone.ZonePf[_zn].sec_min,
                                Utils.UI.GridType.Col, Utils.UI.CtrlWidth.small, 0, 50, _zn);
      SP_ScreedMin[_zn]!.SelectionChanged += SP_ScreedMin_SelectionChanged;


      // The humidity and dew point enables and the humidity setpoint are kept in
      // Core.RhDewPt.Dat.rh, parallel to ZonePf by zone index.
      EnRh[_zn] = Utils.UI.CheckBox(_row0, Grid.GetColumn(_TxtHdr19), sheet.grid, Utils.UI.GridType.Col, " ", _zn, 0, 0, null, Core.RhDewPt.Dat.rh[_zn].IsRHEnable);
      EnRh[_zn]!.Tapped += EnRh_Tapped;


      EnDP[_zn] = Utils.UI.CheckBox(_row0,  Grid.GetColumn(_TxtHdr20), sheet.grid, Utils.UI.GridType.Col, " ", _zn, 0, 0, null, Core.RhDewPt.Dat.rh[_zn].IsDewPtEnable);
      EnDP[_zn]!.Tapped += EnDp_Tapped;

      RHSP[_zn] = Utils.UI.ComboBox(_row0, Grid.GetColumn(_TxtHdr18), sheet.grid, Utils.UI.ListIdx(Core.Env.BoundarySP.MaxRHSp, true, ""), new[] { "ISetup", "IBase", "INum" }, Core.RhDewPt.Dat.rh[_zn].SP,
                      Utils.UI.GridType.Col, Utils.UI.CtrlWidth.small, 0, 50, _zn);
      RHSP[_zn]!.SelectionChanged += RHSP_SelectionChanged;


   }

   // Two fixed labels for the block selector; entry 0 maps to BlockIdx 0 and entry 1 to BlockIdx
   // 1.
   List<string> ZoneBlk = new List<string>();
   ZoneBlk.Add("Zones #1-16");
   ZoneBlk.Add("Zones #17-32");

   // The selector starts on the BlockIdx passed in; !IsPdf is passed so that its setup follows the
   // mode.
   Block blk = new Block(ZoneBlk, false, false,550,0,8, (!IsPdf), BlockIdx);
              
   Utils.UI.Block(blk, 40, sheet.grid);

   // Choosing a block calls ZnBlock_ZoneBlockIdx, which switches BlockIdx and reloads every row.
   blk.BlockIdxIdxChanged += ZnBlock_ZoneBlockIdx;

   // init is still false here, so the change events raised while PageRefresh fills the controls
   // are ignored.
   PageRefresh();

   init = true;

   // On screen, the settings are saved only through the closing handler. In PDF mode no closing
   // handler is hooked, and the header text that PageRefresh just set becomes the sheet name.
   if (!IsPdf)
      sheet.closing += Sheet_closing;
   else
   {
      sheet._info.SheetName = sheet.Header.Text;
      sheet.pdfGenerate();       // build pdf sheet
   }
}

/// <summary>
/// Runs on every key release and writes the whole current text into the zone's label, so the stored
/// label follows each keystroke.
/// </summary>
private void SheetZone_KeyUp(object sender, KeyEventArgs e)
{
   if (init)
   {
      TextBox _s = (TextBox)sender;

      // Also sets the shared Core.Zone.ZnIdx. The index is computed like GetZnIdx: with BlockLen
      // 16, row 3 in block 1 gives 19.
      Core.Zone.ZnIdx = (int)_s.Tag! + BlockIdx * BlockLen;
      Core.Zone.ZonePf[Core.Zone.ZnIdx].label = _s.Text;
   }
}
/// <summary>
/// Runs on every close whether or not ParmChanged was set, so both modules are saved each time. The
/// device rebuild comes before the saves.
/// </summary>
private void Sheet_closing()
{
   Core.ModbusMaster.devices[2].Build();    // rebuild Zone setpoint ModBus translations
   Core.Zone.module.Save();                 // Zone Program Parms
   Core.RhDewPt.module.Save();              // Rel Humidity Parms
}
/// <summary>
/// Like every handler below, it writes to the Core table only when the control's value differs from
/// the stored one.
/// </summary>
private void ZoneDeactivate_Tapped(object? sender, RoutedEventArgs e)
{
   if (init)
   {
      CheckBox? _s = (CheckBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);
      if (_s.IsChecked != Core.Zone.ZonePf[_zn].IsDeActivate)
      {
         Core.Zone.ZonePf[_zn].IsDeActivate = (bool)_s.IsChecked!;
         ParmChanged = true;
      }
   }
}



/// <summary>
/// A type change calls PageRefresh because the type decides which columns are visible and can force
/// a new source type.
/// </summary>
private void Type_SelectionChanged(object? sender, SelectionChangedEventArgs e)
{
   if (init)
   {
      ComboBox? _s = (ComboBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);
      if (_s.SelectedIndex != (byte)Core.Zone.ZonePf[_zn].Type)
      {
         Core.Zone.ZonePf[_zn].Type = (Core.Zone.ZnTypeDef)(byte)_s.SelectedIndex;
         ParmChanged = true;

         PageRefresh();
      }
   }
}
/// <summary>
/// A source change calls PageRefresh because the source decides whether the IO and port columns
/// show and whether the source is drawn in red.
/// </summary>
private void SourceType_SelectionChanged(object? sender, SelectionChangedEventArgs e)
{
   if (init)
   {
      ComboBox? _s = (ComboBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);
      if (_s.SelectedIndex != (int)Core.Zone.ZonePf[_zn].SrcType)
      {
         Core.Zone.ZonePf[_zn].SrcType = (Core.Zone.ZnSensorTypeDef)(byte)_s.SelectedIndex;
         ParmChanged = true;

         PageRefresh();
      }
   }
}
/// <summary>
/// A schedule change also resets that zone's setpoint schedule through
/// Core.ZoneSchedule.DefaultInit; the page is not refreshed.
/// </summary>
private void Schedule_SelectionChanged(object? sender, SelectionChangedEventArgs e)
{
   if (init)
   {
      ComboBox? _s = (ComboBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);
      if (_s.SelectedIndex != (int)Core.Zone.ZonePf[_zn].LvSl)
      {
         Core.Zone.ZonePf[_zn].LvSl = (Core.Zone.ZnLvSlDef)(byte)_s.SelectedIndex;
         Core.ZoneSchedule.DefaultInit(_zn);  // Default Setpoint Schedule
         ParmChanged = true;
      }
   }
}
/// <summary>
/// Stores the list index of the referenced zone, e.g. index 4 means zone 5.
/// </summary>
private void ZoneRef_SelectionChanged(object? sender, SelectionChangedEventArgs e)
{
   if (init)
   {
      ComboBox? _s = (ComboBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);
      if (_s.SelectedIndex != Core.Zone.ZonePf[_zn].SrcZnRef)
      {
         Core.Zone.ZonePf[_zn].SrcZnRef = (byte)_s.SelectedIndex;
         ParmChanged = true;
      }
   }
}
/// <summary>
/// Calls ZnBlock_ZoneBlockIdx with the current block, which keeps the block and runs PageRefresh,
/// so the red/black source colour follows the newly chosen module's type.
/// </summary>
private void IO_SelectionChanged(object? sender, SelectionChangedEventArgs e)
{
   if (init)
   {
      ComboBox? _s = (ComboBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);
      if (_s.SelectedIndex != Core.Zone.ZonePf[_zn].SrcZnIORef)
      {
         Core.Zone.ZonePf[_zn].SrcZnIORef = (byte)_s.SelectedIndex;
         ParmChanged = true;
         ZnBlock_ZoneBlockIdx(BlockIdx, 0);
      }
   }
}
/// <summary>
/// Stores the 0-based port index chosen from the eight entries.
/// </summary>
private void IOP_SelectionChanged(object? sender, SelectionChangedEventArgs e)
{
   if (init)
   {
      ComboBox? _s = (ComboBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);
      if (_s.SelectedIndex != Core.Zone.ZonePf[_zn].SrcZnIOPortRef)
      {
         Core.Zone.ZonePf[_zn].SrcZnIOPortRef = (byte)_s.SelectedIndex;
         ParmChanged = true;
      }
   }
}


/// <summary>
/// Writes the humidity enable flag into the RhDewPt table, not into ZonePf.
/// </summary>
private void EnRh_Tapped(object? sender, RoutedEventArgs e)
{
   if (init)
   {
      CheckBox? _s = (CheckBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);

      if (_s.IsChecked != Core.RhDewPt.Dat.rh[_zn].IsRHEnable)
      {
         Core.RhDewPt.Dat.rh[_zn].IsRHEnable = (bool)_s.IsChecked!;
         ParmChanged = true;
      }
   }
}
/// <summary>
/// Writes the dew point enable flag into the RhDewPt table.
/// </summary>
private void EnDp_Tapped(object? sender, RoutedEventArgs e)
{
   if (init)
   {
      CheckBox? _s = (CheckBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);

      if (_s.IsChecked != Core.RhDewPt.Dat.rh[_zn].IsDewPtEnable)
      {
         Core.RhDewPt.Dat.rh[_zn].IsDewPtEnable = (bool)_s.IsChecked!;
         ParmChanged = true;
      }
   }
}
/// <summary>
/// Stores the list index from the RH setpoint list as the SP value.
/// </summary>
private void RHSP_SelectionChanged(object? sender, SelectionChangedEventArgs e)
{
   if (init)
   {
      ComboBox? _s = (ComboBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);

      if (_s.SelectedIndex != Core.RhDewPt.Dat.rh[_zn].SP)
      {
         Core.RhDewPt.Dat.rh[_zn].SP = _s.SelectedIndex;
         ParmChanged = true;
      }
   }
}
/// <summary>
/// The cooling setpoint handlers (DB, F1, F2, F3) each store the raw list index into their ZonePf
/// field.
/// </summary>
private void SP_DB_SelectionChanged(object? sender, SelectionChangedEventArgs e)
{
   if (init)
   {
      ComboBox? _s = (ComboBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);
      if (_s.SelectedIndex != Core.Zone.ZonePf[_zn].db)
      {
         Core.Zone.ZonePf[_zn].db = _s.SelectedIndex;
         ParmChanged = true;
      }
   }
}
private void SP_F1_SelectionChanged(object? sender, SelectionChangedEventArgs e)
{
   if (init)
   {
      ComboBox? _s = (ComboBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);
      if (_s.SelectedIndex != Core.Zone.ZonePf[_zn].f1)
      {
         Core.Zone.ZonePf[_zn].f1 = _s.SelectedIndex;
         ParmChanged = true;
      }
   }
}
private void SP_F2_SelectionChanged(object? sender, SelectionChangedEventArgs e)
{
   if (init)
   {
      ComboBox? _s = (ComboBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);
      if (_s.SelectedIndex != Core.Zone.ZonePf[_zn].f2)
      {
         Core.Zone.ZonePf[_zn].f2 = _s.SelectedIndex;
         ParmChanged = true;
      }
   }
}
private void SP_F3_SelectionChanged(object? sender, SelectionChangedEventArgs e)
{
   if (init)
   {
      ComboBox? _s = (ComboBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);
      if (_s.SelectedIndex != Core.Zone.ZonePf[_zn].f3)
      {
         Core.Zone.ZonePf[_zn].f3 = _s.SelectedIndex;
         ParmChanged = true;
      }
   }
}
/// <summary>
/// The screed maximum and minimum handlers store list indexes in sec_max and sec_min.
/// </summary>
private void SP_ScreedMax_SelectionChanged(object? sender, SelectionChangedEventArgs e)
{
   if (init)
   {
      ComboBox? _s = (ComboBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);
      if (_s.SelectedIndex != Core.Zone.ZonePf[_zn].sec_max)
      {
         Core.Zone.ZonePf[_zn].sec_max = _s.SelectedIndex;
         ParmChanged = true;
      }
   }
}
private void SP_ScreedMin_SelectionChanged(object? sender, SelectionChangedEventArgs e)
{
   if (init)
   {
      ComboBox? _s = (ComboBox)sender!;
      int    _zn = GetZnIdx((int)_s.Tag!);

      if (_s.SelectedIndex != Core.Zone.ZonePf[_zn].sec_min)
      {
         Core.Zone.ZonePf[_zn].sec_min = _s.SelectedIndex;
         ParmChanged = true;
      }
   }
}

/// <summary>
/// Maps a row number to a global zone index: with BlockLen 16, row 2 gives 2 in block 0 and 18 in
/// block 1.
/// </summary>
private int GetZnIdx(int Idx)
{
   return (BlockIdx * BlockLen) + Idx;
}
/// <summary>
/// Does nothing until init is true, so a block event raised during construction has no effect.
/// </summary>
private void ZnBlock_ZoneBlockIdx(int Idx, int BlockItems)
{
   if (init)
   {
      BlockIdx = Idx;
      PageRefresh();
   }
}


/// <summary>
/// Reloads every row from the Core tables for the current block. Clearing init first means every
/// SelectedIndex and IsChecked assignment below is ignored by the handlers; init is set again at
/// the end.
/// </summary>
private void PageRefresh()
{
    init = false;

    // The header text is fixed for the two blocks; in PDF mode it also becomes the sheet name.
    if (BlockIdx == 0)
       sheet.Header.Text = "Zone_1-16";
    else
       sheet.Header.Text = "Zone_17-32";


   for (int _z = 0; _z < BlockLen; _z++)
   {
      int _Idx = (BlockIdx * BlockLen) + _z; 

       Active[_z]!.IsChecked = Core.Zone.ZonePf[_Idx].IsDeActivate;
       Id[_z]!.Text          = (_Idx + 1).ToString();
       // Shows the stored label, which the NotInUse and Deactivated branches below replace with a
       // fixed message without changing the stored value.
       Label[_z]!.Text       = Core.Zone.ZonePf[_Idx].label;
       Type[_z]!.SelectedIndex = (int)Core.Zone.ZonePf[_Idx].Type;

       // Fixes up data, not just the display: any type other than 0 with no source gets ZnSensor,
       // written into ZonePf and saved on close.
       if ((byte)Core.Zone.ZonePf[_Idx].Type != 0 && Core.Zone.ZonePf[_Idx].SrcType == Core.Zone.ZnSensorTypeDef.None)
          Core.Zone.ZonePf[_Idx].SrcType = Core.Zone.ZnSensorTypeDef.ZnSensor;

        // DCAHtCool and Make_Up zones accept only PT1000 or ZnSensor, and any other source becomes
        // PT1000. Because this runs after the rule above, a Make_Up zone with source None ends up
        // as ZnSensor, not PT1000.
        if (Core.Zone.ZonePf[_Idx].Type == Core.Zone.ZnTypeDef.DCAHtCool || Core.Zone.ZonePf[_Idx].Type == Core.Zone.ZnTypeDef.Make_Up)
        {
           if ((Core.Zone.ZonePf[_Idx].SrcType != Core.Zone.ZnSensorTypeDef.PT1000) && (Core.Zone.ZonePf[_Idx].SrcType != Core.Zone.ZnSensorTypeDef.ZnSensor))
              Core.Zone.ZonePf[_Idx].SrcType = Core.Zone.ZnSensorTypeDef.PT1000;
        }
        SourceType[_z]!.SelectedIndex = (int)Core.Zone.ZonePf[_Idx].SrcType;
        LS_Sched[_z]!.SelectedIndex = (int)Core.Zone.ZonePf[_Idx].LvSl;

        ZnRef[_z]!.SelectedIndex     = Core.Zone.ZonePf[_Idx].SrcZnRef;
        IORef[_z]!.SelectedIndex     = (int)Core.Zone.ZonePf[_Idx].SrcZnIORef;
        IOPortRef[_z]!.SelectedIndex = (int)Core.Zone.ZonePf[_Idx].SrcZnIOPortRef;
        SP_DB[_z]!.SelectedIndex = Core.Zone.ZonePf[_Idx].db;
        SP_F1[_z]!.SelectedIndex = Core.Zone.ZonePf[_Idx].f1;
        SP_F2[_z]!.SelectedIndex = Core.Zone.ZonePf[_Idx].f2;
        SP_F3[_z]!.SelectedIndex = Core.Zone.ZonePf[_Idx].f3;
        SP_ScreedMax[_z]!.SelectedIndex = Core.Zone.ZonePf[_Idx].sec_max;
        SP_ScreedMin[_z]!.SelectedIndex = Core.Zone.ZonePf[_Idx].sec_min;
        EnRh[_z]!.IsChecked = Core.RhDewPt.Dat.rh[_Idx]!.IsRHEnable;
        EnDP[_z]!.IsChecked = Core.RhDewPt.Dat.rh[_Idx]!.IsDewPtEnable;
        RHSP[_z]!.SelectedIndex = Core.RhDewPt.Dat.rh[_Idx]!.SP;

        // Red marks a PT1000 source on a module of type R16; the stored IO index is used directly
        // as the module index.
        if (Core.Zone.ZonePf[_Idx].SrcType == Core.Zone.ZnSensorTypeDef.PT1000 &&
           Core.Relay.cfg.IOModuleType[(int)Core.Zone.ZonePf[_Idx].SrcZnIORef] == Core.Device.Id_IO.R16)
        {
           SourceType[_z]!.Foreground = new SolidColorBrush(Colors.Red);
        }
        else
        {
           SourceType[_z]!.Foreground = new SolidColorBrush(Colors.Black);
        }

        // Type is shown in every case, so an unused zone can still be given a type.
        Type[_z]!.IsVisible                = true;

        switch (Core.Zone.ZonePf[_Idx].Type)
        {
           // A zone not in use shows only its number, the fixed label and the type.
           case Core.Zone.ZnTypeDef.NotInUse:
              Label[_z]!.Text    = "Zone Not in Use";
              Active[_z]!.IsVisible    = false;
              LS_Sched[_z]!.IsVisible  = false;
              SourceType[_z]!.IsVisible = false;
              ZnRef[_z]!.IsVisible     = false;
              IORef[_z]!.IsVisible     = false;
              IOPortRef[_z]!.IsVisible = false;
              SP_DB[_z]!.IsVisible = false;
              SP_F1[_z]!.IsVisible = false;
              SP_F2[_z]!.IsVisible = false;
              SP_F3[_z]!.IsVisible = false;
              SP_ScreedMax[_z]!.IsVisible = false;
              SP_ScreedMin[_z]!.IsVisible = false;
              EnRh[_z]!.IsVisible = false;
              EnDP[_z]!.IsVisible = false;
              RHSP[_z]!.IsVisible = false;
              break;
    
           default:

              Active[_z]!.IsVisible    = true;

              // Deactivated zones hide the schedule, source and reference columns. The setpoint
              // and humidity controls are not touched here, so they keep the visibility an earlier
              // refresh of this row gave them.
              if (Core.Zone.ZonePf[_Idx].IsDeActivate)
              {
                 Label[_z]!.Text    = "Zone Deactivated";
                 LS_Sched[_z]!.IsVisible  = false;
                 SourceType[_z]!.IsVisible = false;
                 ZnRef[_z]!.IsVisible     = false;
                 IORef[_z]!.IsVisible     = false;
                 IOPortRef[_z]!.IsVisible = false;
              }
              else
              {
                 switch (Core.Zone.ZonePf[_Idx].Type)
                 {
                    // Screed zones show only the number, label, deactivate box and type.
                    case  Core.Zone.ZnTypeDef.Screed:            //Screed on/off zone
                         Label[_z]!.Text    = Core.Zone.ZonePf[_Idx].label;
                         SourceType[_z]!.IsVisible  = false;
                         LS_Sched[_z]!.IsVisible    = false;
                         ZnRef[_z]!.IsVisible       = false;
                         IORef[_z]!.IsVisible       = false;
                         IOPortRef[_z]!.IsVisible   = false;
                         SP_DB[_z]!.IsVisible       = false;
                         SP_F1[_z]!.IsVisible       = false;
                         SP_F2[_z]!.IsVisible       = false;
                         SP_F3[_z]!.IsVisible       = false;
                         SP_ScreedMax[_z]!.IsVisible = false;
                         SP_ScreedMin[_z]!.IsVisible = false;
                         EnRh[_z]!.IsVisible        = false;
                         EnDP[_z]!.IsVisible        = false;
                         RHSP[_z]!.IsVisible        = false;
                         break;
 
                    default:
                         Label[_z]!.Text    = Core.Zone.ZonePf[_Idx].label;
                         SourceType[_z]!.IsVisible = true;
                         ZnRef[_z]!.IsVisible = true;
                         EnRh[_z]!.IsVisible      = true;
                         EnDP[_z]!.IsVisible      = true;
                         RHSP[_z]!.IsVisible      = true;
                         SP_DB[_z]!.IsVisible     = true;
                         SP_F1[_z]!.IsVisible     = true;
                         SP_F2[_z]!.IsVisible     = true;
                         SP_F3[_z]!.IsVisible     = true;
                         SP_ScreedMax[_z]!.IsVisible = true;
                         SP_ScreedMin[_z]!.IsVisible = true;

                         // The schedule column is shown for these four types only.
                         if (Core.Zone.ZonePf[_Idx].Type == Core.Zone.ZnTypeDef.DCAHtCool || Core.Zone.ZonePf[_Idx].Type == Core.Zone.ZnTypeDef.Mixing ||
                             Core.Zone.ZonePf[_Idx].Type == Core.Zone.ZnTypeDef.DirectHt || Core.Zone.ZonePf[_Idx].Type == Core.Zone.ZnTypeDef.Radiant )
                            LS_Sched[_z]!.IsVisible = true;
                         else
                            LS_Sched[_z]!.IsVisible = false;
  
                         // The IO module and port columns are shown only for sources that read a
                         // module input, PT1000 and Zn0_10V1.
                         if (Core.Zone.ZonePf[_Idx].SrcType == Core.Zone.ZnSensorTypeDef.PT1000 || Core.Zone.ZonePf[_Idx].SrcType == Core.Zone.ZnSensorTypeDef.Zn0_10V1)
                         {
                            IORef[_z]!.IsVisible       = true;
                            IOPortRef[_z]!.IsVisible   = true;
                         }
                         else
                         {
                            IORef[_z]!.IsVisible       = false;
                            IOPortRef[_z]!.IsVisible   = false;
                         }
                         break;
                 }
              }
              break;
     }
  }


  // The handlers act again once all controls hold the block's values.
  init = true; 
}




}  //public class SheetZone : Window
