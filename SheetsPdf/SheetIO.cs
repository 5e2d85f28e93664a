/*
 * Shows and edits per-relay actuation settings for one IO module, eight relay columns at a time,
 * on a sheet that can also be exported to PDF. Two Block selectors pick the module (ModuleIdx) and
 * which half of the sixteen relays is shown (RelayBlockIdx), and each change calls Refresh.
 * Refresh repopulates the labels, the Virtual box and every cell of the 8×16 combo grids from
 * Relay.cfg. The edit handlers decode a cell's Tag into row and column, add the block offset,
 * write to Relay.cfg only when the value differs, and set ParmChanged, which the closing handler
 * reads.
 */
namespace dradetro.SheetsPdf;

using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using dradetro.UI_UserControls;
using Core;
using Utils;

public partial class SheetIO: Window
{
    /// <summary>
    /// Index of the IO module being shown. It is the first index into every Relay.cfg array used
    /// here, and Refresh adds one to it for the header.
    /// </summary>
    int ModuleIdx;
    /// <summary>
    /// 0 shows relays 1–8 and 1 shows relays 9–16. Multiplying it by RelayBlockLen turns an
    /// on-screen column into a relay number.
    /// </summary>
    int RelayBlockIdx;
    /// <summary>
    /// Number of columns on screen at once. It also sizes Id, RelayLabel and the first dimension of
    /// the combo arrays, and RelayBlockLen*5 = 40 is the indent passed for the block selector.
    /// </summary>
    int RelayBlockLen = 8;
    int WidthCol = 80;
    /// <summary>
    /// Every edit handler returns without writing unless this is true.
    /// </summary>
    bool init;
    /// <summary>
    /// Set by any handler that changed Relay.cfg. The closing handler reads it to decide whether to
    /// rebuild device 1 and request a file write.
    /// </summary>
    bool ParmChanged;

    TextBlock[] Id;
    TextBox[] RelayLabel;
    /// <summary>
    /// The combo grids are indexed [column j 0–7, row i 0–15], and the same two indices are packed
    /// into each control's Tag.
    /// </summary>
    ComboBox[,] RelayType;
    ComboBox[,] RelayFlag;
    ComboBox[,] RelayIdx;
    ComboBox[,] RelayIdxP;
    CheckBox Virtual;

    Utils.UI.Sheet sheet;

    public SheetIO(bool IsPdf = false, int InitIOIdx = 0, int InitBlockIdx = 0) {
        int WidthSheet = 25;
        int HeightSheet = 36;

        this.sheet = new Utils.UI.Sheet(
            sheetInfo: new Utils.UI.Info(
                sheetName: "IO",
                session: Core.SysEnv.Dat.ProjectName,
                reference: Core.Project.Dat.Reference
            ),
            cols: WidthSheet, wCell: 20, hCell: HeightSheet,
            GridLineVisible: false,
            GridLineThickness: 0, GridLineColor: 0
        );

        Block BlockIO = new UI_UserControls.Block(
            Core.IO.ListIO(),
            false, false,
            700,
            0, 8,
            true, InitIOIdx
        );

        int indent = 2;
        Utils.UI.Block(BlockIO, HeightSheet, indent, this.sheet.grid);
        BlockIO.BlockIdxIdxChanged += IO_BlockIdxIdxChanged;

        List<string> items = new List<string>();
        items.Add("Rlys #1-8");
        items.Add("Rlys #9-16");

        Block BlockRlyBlk = new Block(
            items,
            false, false,
            240,
            0, 8,
            true, InitBlockIdx
        );
        // The block selector is given two items, so its index is 0 or 1, matching the values
        // RelayBlockIdx takes.
        Utils.UI.Block(BlockRlyBlk, HeightSheet, RelayBlockLen*5, this.sheet.grid);
        BlockRlyBlk.BlockIdxIdxChanged += RlyBlk_BlockIdxIdxChanged;

        // Starts from module 0's Virtual flag; Refresh then sets it from ModuleIdx.
        this.Virtual = Utils.UI.CheckBox(
            xs:HeightSheet,
            ys:60,
            grid: this.sheet.grid,
            selfStyle: Utils.UI.GridType.ReadOnly,
            Parm: "Virtual",
            Idx: 0, bIdx: 0, FieldCodeId: 0, dock: null!,
            InitialState: Core.Relay.cfg.Virtual[0],
            AcceptInteraction: true
        );
        Virtual.Tapped += Virtual_Tapped;

        Id = new TextBlock[RelayBlockLen];
        RelayLabel = new TextBox[RelayBlockLen];
        RelayType = new ComboBox[RelayBlockLen,16];
        RelayFlag = new ComboBox[RelayBlockLen,16];
        RelayIdx = new ComboBox[RelayBlockLen,16];
        RelayIdxP = new ComboBox[RelayBlockLen,16];

        int HeightRow = 4;
        indent = 2;

        TextBlock hdr = Utils.UI.TextBlock(
            PosH: indent,
            PosV: 3,
            grid: this.sheet.grid,
            Theme: new string[] {"IBase", "ISetup", "IHdr"}, text: "Actuations ....",
            cols: 2,
            rows: 30,
            wCol: 0, HAlign: 0, 
            wCell: 16
        );
        hdr.Margin = new Thickness(0, -4);
        // Row headers line up with the combo rows, since row i sits at PosV 3+4*i. "Enable" lands
        // at 3+4*13 = 55 and "Override" at 3+4*14 = 59, beside rows 13 and 14.
        TextBlock type = Utils.UI.TextBlock(
            PosH: indent,
            PosV: 3+HeightRow*13,
            grid: this.sheet.grid,
            Theme: new string[] {"IBase", "ISetup", "IHdr"}, text: "Enable",
            cols: 2,
            rows: 30,
            wCol: 0, HAlign: 0, 
            wCell: 16
        );
        type.Margin = new Thickness(0, -4);

        TextBlock flag = Utils.UI.TextBlock(
            PosH: indent,
            PosV: 3+HeightRow*14,
            grid: this.sheet.grid,
            Theme: new string[] {"IBase", "ISetup", "IHdr"}, text: "Override ....",
            cols: 2,
            rows: 30,
            wCol: 0, HAlign: 0, 
            wCell: 16
        );
        flag.Margin = new Thickness(0, -4);

        for (int j=0;j<RelayBlockLen;j++) {
            indent = 4;
            int block_indent = 4;
            // Column j starts at 4+4*j, so j = 2 gives 12; its label starts one cell to the left.
            int j_Indent = indent+j*block_indent;

            UI.TextBlock(
                ref Id[j],
                PosH: j_Indent, 2, this.sheet.grid, 
                Theme: new string[] {"IBase", "ISetup", "IStd"}
            );
            RelayLabel[j] = Utils.UI.TextBox(
                PosH: j_Indent-1,
                PosV: 3,
                grid: this.sheet.grid,
                Theme: new string[] {"IBase", "ISetup", "IStd"}, PlaceHolder: "",
                Idx: j,
                cols: WidthCol /4 + 5, colscol: 200,
                wCell: 16,
                wCol: 2, 30
            );
            
            // The label is written back to Relay.cfg on every key release.
            RelayLabel[j].KeyUp += SheetIO_KeyUp;
            RelayLabel[j].Margin = new Thickness(0,-1);

            for (int i=0;i<16;i++) {
                int i_Indent = 3+HeightRow*i;

                RelayType[j,i] = Utils.UI.ComboBox(
                    PosH: indent+block_indent*j, PosV: i_Indent,     
                    grid: this.sheet.grid,
                    ItemsSource: Enumeration.GetEnumList<Relay.RelayTypeDef>(),
                    Theme: new string[] {"IBase", "ISetup", "IStdHighLight"},
                    InitialValue: 0,
                    selfStyle: Utils.UI.GridType.ReadOnly,
                    wCtrl: 0,
                    WidthSheet - 1, 0, 0
                );
                RelayType[j,i].Width = WidthCol;
                // The Tag packs row i into bits 8 and up and column j into the low bits, so i = 3,
                // j = 5 gives 0x305 = 773. The handlers unpack it with >>8 and &0xf.
                RelayType[j,i].Tag = i<<8 | j;
                RelayType[j,i].SelectionChanged += RelayType_Click;

                RelayFlag[j,i] = Utils.UI.ComboBox(
                    PosH: indent+block_indent*j+1, 
                    PosV: i_Indent,     
                    grid: this.sheet.grid,
                    ItemsSource: Enumeration.GetEnumList<Relay.RelayTypeZoneDef>(),
                    Theme: new string[] {"IBase", "ISetup", "IStd"},
                    InitialValue: 0,
                    selfStyle: Utils.UI.GridType.ReadOnly,
                    wCtrl: 0,
                    WidthSheet - 1, 0, 0
                );
                RelayFlag[j,i].Width = WidthCol;
                RelayFlag[j,i].Tag = i<<8 | j;
                RelayFlag[j,i].SelectionChanged += RelayFlag_Click;

                RelayIdx[j,i] = Utils.UI.ComboBox(
                    PosH: indent+block_indent*j+1, 
                    PosV: i_Indent,     
                    grid: this.sheet.grid,
                    ItemsSource: Core.IO.ListIO(),
                    Theme: new string[] {"IBase", "ISetup", "IStd"},
                    InitialValue: 0,
                    selfStyle: Utils.UI.GridType.ReadOnly,
                    wCtrl: 0,
                    WidthSheet - 1, 0, 0
                );
                RelayIdx[j,i].Width = WidthCol;
                RelayIdx[j,i].Tag = i<<8 | j;
                RelayIdx[j,i].SelectionChanged += RelayIdx_Click;

                RelayIdxP[j,i] = Utils.UI.ComboBox(
                    PosH: indent+block_indent*j+2, 
                    PosV: i_Indent,     
                    grid: this.sheet.grid,
                    ItemsSource: Relay.ListRelay(),
                    Theme: new string[] {"IBase", "ISetup", "IStd"},
                    InitialValue: 0,
                    selfStyle: Utils.UI.GridType.ReadOnly,
                    wCtrl: 0,
                    WidthSheet - 1, 0, 0
                );

                RelayIdxP[j,i].Width = WidthCol;
                RelayIdxP[j,i].Tag = i<<8 | j;
                RelayIdxP[j,i].SelectionChanged += RelayIdxP_Click;
            }
        }

        // Refresh reads both indices and every control array, so it can only run after this point.
        ModuleIdx = InitIOIdx;
        RelayBlockIdx = InitBlockIdx;

        // Both paths call Refresh first, so a PDF shows the current Relay.cfg values and takes its
        // sheet name from the header Refresh sets, such as "IO_1_Rly1-8".
        if (!IsPdf) {
            Refresh();
            sheet.closing += Sheet_closing;
        } else {
            Refresh();
            sheet._info.SheetName = sheet.Header.Text;
            sheet.pdfGenerate();
        }
    }

    /// <summary>
    /// Expects the label's Tag to be its on-screen column as an int. Adding the block offset gives
    /// the relay, so column 2 in block 1 writes RelayLabel[ModuleIdx, 10].
    /// </summary>
    void SheetIO_KeyUp(object? sender, KeyEventArgs e) {
        TextBox t = (TextBox)sender!;

        if (init) { 
            int Idx = (int)t.Tag! + RelayBlockIdx * RelayBlockLen;
            Relay.cfg.RelayLabel[ModuleIdx,Idx] = t.Text;
            ParmChanged = true;
        }
    }
    void SheetIO_TextInput(object? sender, TextInputEventArgs e) {

    }
    
    /// <summary>
    /// Does nothing unless a handler changed Relay.cfg, so closing an untouched sheet neither
    /// rebuilds device 1 nor requests a file write.
    /// </summary>
    void Sheet_closing() {
        if (ParmChanged) {
            ModbusMaster.devices[1].Build();
            Relay.module.IsfileWriteReq = true;
        }
    }
    void IO_BlockIdxIdxChanged(int Idx, int BlockItems) {
        ModuleIdx = Idx;
        Refresh();
    }
    void RlyBlk_BlockIdxIdxChanged(int Idx, int BlockItems) {     
        RelayBlockIdx = Idx;
        Refresh();
    }
    void Virtual_Tapped(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
        // Stores the value and flags a change only when the box differs from the stored flag.
        if (Relay.cfg.Virtual[ModuleIdx] != Virtual.IsChecked!.Value) {
            Relay.cfg.Virtual[ModuleIdx] = Virtual.IsChecked!.Value;
            ParmChanged = true;
        }
    }
    void RelayType_Click(
        object? sender,
        SelectionChangedEventArgs Index
    ) {

        if (init) {
            ComboBox bt = (ComboBox)sender!;
            // The Tag holds an int, and ToString followed by Parse recovers it. With tag 773 and
            // RelayBlockIdx 1, relay = 3, col = 5 and BlockIdx = 13.
            int tag = int.Parse(bt.Tag!.ToString()!);
            int relay = (tag >> 8) & 0xf;
            int col = tag & 0xf;
            int BlockIdx = col+RelayBlockIdx*RelayBlockLen;

            if ((int)Relay.cfg.RelayType[ModuleIdx,BlockIdx,relay] != (byte)bt.SelectedIndex) {
                Relay.cfg.RelayType[ModuleIdx,BlockIdx,relay] = (Relay.RelayTypeDef)(byte)bt.SelectedIndex;
                // Only the edited cell is refreshed, not the whole sheet.
                RefreshCtrl(col, relay);
                ParmChanged = true;
            }
        }
    }
    void RelayFlag_Click(
        object? sender,
        SelectionChangedEventArgs Index
    ) {

        if (init) {
            ComboBox bt = (ComboBox)sender!;
            int tag = int.Parse(bt.Tag!.ToString()!);
            int relay = (tag >> 8) & 0xf;
            int col = tag & 0xf;
            int BlockIdx = col+RelayBlockIdx*RelayBlockLen;

            // Same decoding as the Type handler, but the selected index is stored as a raw byte.
            if (Relay.cfg.RelayFlag[ModuleIdx,BlockIdx,relay] != bt.SelectedIndex) {
                Relay.cfg.RelayFlag[ModuleIdx,BlockIdx,relay] = (byte)bt.SelectedIndex;
                RefreshCtrl(col, relay);
                ParmChanged = true;
            }
        }
    }
    void RelayIdx_Click(
        object? sender,
        SelectionChangedEventArgs Index
    ) {

        if (init) {
            ComboBox bt = (ComboBox)sender!;
            int tag = int.Parse(bt.Tag!.ToString()!);
            int relay = (tag >> 8) & 0xf;
            // Here col already includes the block offset, and unlike the Type and Flag handlers no
            // cell refresh follows the write.
            int col = (tag & 0xf)+RelayBlockIdx*RelayBlockLen;

            if (Relay.cfg.RelayIdx[ModuleIdx,col,relay] != (byte)bt.SelectedIndex) {
                Relay.cfg.RelayIdx[ModuleIdx,col,relay] = (byte)bt.SelectedIndex;
                ParmChanged = true;
            }
        }
    }
    void RelayIdxP_Click(
        object? sender,
        SelectionChangedEventArgs Index
    ) {
        if (init) {
            ComboBox bt = (ComboBox)sender!;
            int tag = int.Parse(bt.Tag!.ToString()!);
            int relay = (tag >> 8) & 0xf;
            int col = (tag & 0xf)+RelayBlockIdx*RelayBlockLen;

            if (Relay.cfg.RelayIdxP[ModuleIdx,col,relay] != (byte)bt.SelectedIndex) {
                Relay.cfg.RelayIdxP[ModuleIdx,col,relay] = (byte)bt.SelectedIndex;
                ParmChanged = true;
            }
        }
    }
    /// <summary>
    /// The header names the module and the relay half: ModuleIdx 2 with RelayBlockIdx 1 gives
    /// "IO_3_Rly9-16", and any nonzero block index shows 9–16.
    /// </summary>
    void Refresh() {
        if (RelayBlockIdx == 0) {
            sheet.Header.Text = "IO_"+(ModuleIdx+1).ToString()+"_Rly1-8";
        } else {
            sheet.Header.Text = "IO_"+(ModuleIdx+1).ToString()+"_Rly9-16";
        }

        Virtual.IsChecked = Relay.cfg.Virtual[ModuleIdx];

        for (int j=0;j<RelayBlockLen;j++) {
            // With block index 0 or 1 this stays below 16; a larger value blanks the column's
            // number and label instead of indexing RelayLabel.
            int RelayBlockId = j+RelayBlockIdx*RelayBlockLen;
            if (RelayBlockId < 16) {
                Id[j].Text = ((RelayBlockId+1)).ToString();
                RelayLabel[j].Text = Relay.cfg.RelayLabel[ModuleIdx,RelayBlockId];
            } else {
                Id[j].Text = "";
                RelayLabel[j].Text = "";
            }
            // All 16 rows of column j are redrawn through RefreshCtrl.
            for (int i=0;i<16;i++) {
                RefreshCtrl(j,i);
            }
        }
    }
}
