/*
 * Builds a PV sheet by placing the PV Config user control, which is given the module id, the PDF
 * flag and the PV, channel and level indices. On an interactive sheet the header is blanked and
 * closing saves the PV module. In PDF mode a header such as "PV_1_Ch2_Primary" (PvIdx 0, PvChIdx
 * 1, LLIdx 0) becomes the sheet name before the PDF is generated.
 */
namespace dradetro.SheetsPdf;

using Avalonia.Controls;
using Core;
using Utils;

public class SheetPV: Window
{
    int ModuleIdx;
    int RelayBlockIdx;
    bool init;
    bool ParmChanged;
    int RelayBlockLen = 8;
    int WidthCol = 80;

    TextBlock[] Id;
    TextBox[] RelayLabel;
    Utils.UI.Sheet sheet;

    public SheetPV(Module.Id ModuleId = Module.Id.PV, bool IsPdf = false, int PvIdx = 0, int PvChIdx = 0, int LLIdx = 0) {
        int WidthSheet = 25;
        int HeightSheet = 36;

        this.sheet = new Utils.UI.Sheet(
            sheetInfo: new Utils.UI.Info(
                sheetName: "PV",
                session: Core.SysEnv.Dat.ProjectName,
                reference: Core.Project.Dat.Reference
            ),
            cols: WidthSheet, wCell: 20, hCell: HeightSheet,
            GridLineVisible: false,
            GridLineThickness: 0, GridLineColor: 0
        );

        Utils.UI.ScreenBuild(
            grid: this.sheet.grid,
            user_control: new dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.PV.Config(ModuleId, true, IsPdf, PvIdx, PvChIdx, LLIdx),
            indent: 6,
            marginY: 10
        );

        if (!IsPdf) {
            this.sheet.Header.Text = "";
            sheet.closing += Sheet_closing;
        } else {
            // LLIdx 0 gives Primary; any other value gives Secondary.
            if (LLIdx == 0) {
                sheet.Header.Text = "PV_"+(PvIdx+1).ToString()+"_Ch"+(PvChIdx+1).ToString()+"_Primary";
            } else {
                sheet.Header.Text = "PV_"+(PvIdx+1).ToString()+"_Ch"+(PvChIdx+1).ToString()+"_Secondary";
            }
            sheet._info.SheetName = sheet.Header.Text;
            sheet.pdfGenerate();
        }
    }
    void Sheet_closing()
    {
        Core.PV.module.Save();
    }
}
