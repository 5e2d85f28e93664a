/*
 * Builds the Environment sheet by placing the environment Config user control on a 25-column sheet
 * grid. On an interactive sheet, closing saves the environment module. In PDF mode the header text
 * becomes the sheet name and the PDF is generated at once; no closing handler is attached, so
 * nothing is saved.
 */
namespace dradetro.SheetsPdf;

using System;
using Avalonia.Controls;
using UI_UserControls.Setup.Engineering.Advanced.Configuration.Environment;

public class SheetEnvironment: Window {
    Utils.UI.Sheet sheet;

    public SheetEnvironment(bool IsPdf = false, int InitIOIdx = 0, int InitBlockIdx = 0)
    {
        int WidthSheet = 25;
        int HeightSheet = 36;

        sheet = new Utils.UI.Sheet(
            sheetInfo: new Utils.UI.Info(
                sheetName: "Environment",
                session: Core.SysEnv.Dat.ProjectName,
                reference: Core.Project.Dat.Reference
            ),
            cols: WidthSheet, wCell: 20, hCell: HeightSheet,
            GridLineVisible: false,
            GridLineThickness: 0, GridLineColor: 0
        );

        Utils.UI.ScreenBuild(
            grid: sheet.grid,
            user_control: new dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Environment.Config(true),
            indent: 0,
            marginY: 0
        );

        if (!IsPdf) {
            sheet.closing += Sheet_closing;
        } else {
            sheet._info.SheetName = sheet.Header.Text;
            sheet.pdfGenerate();
        }
    }

    void Sheet_closing() {
        Core.Env.module.Save();
    }
}
