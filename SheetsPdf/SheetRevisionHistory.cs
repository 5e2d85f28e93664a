/*
 * Edits and exports a project's revision history as free text, held in a static History object
 * that every instance shares and reloads on construction. The loaded text is shown as the text box
 * placeholder. Closing an interactive sheet copies the box text back and saves it; PDF mode
 * generates the sheet straight away without saving.
 */
namespace dradetro.SheetsPdf;

using System;
using System.IO;
using Avalonia.Controls;
using dradetro.Desktop;
using Newtonsoft.Json;

public class SheetRevisionHistory: Window
{
    Utils.UI.Sheet sheet;
    /// <summary>
    /// On closing, this box's Text, not its placeholder, is what gets saved.
    /// </summary>
    TextBox TextBoxReqContent;

    public static History history = new();
    public SheetRevisionHistory(bool IsPdf = false, int InitIOIdx = 0, int InitBlockIdx = 0) {
        history.Load();
        int WidthSheet = 25;
        int HeightSheet = 36;

        sheet = new Utils.UI.Sheet(
            sheetInfo: new Utils.UI.Info(
                sheetName: "RevisionHistory",
                session: Core.SysEnv.Dat.ProjectName,
                reference: Core.Project.Dat.Reference
            ),
            cols: WidthSheet, wCell: 20, hCell: HeightSheet,
            GridLineVisible: false,
            GridLineThickness: 0, GridLineColor: 0
        );

        TextBoxReqContent = Utils.UI.TextBox(
            PosH: 3,
            PosV: 1,
            grid: sheet.grid,
            Theme: new string[] { "IBase", "ISetup", "IStd" }, PlaceHolder: history.content,
            Idx: 0,
            cols: 850, colscol: 1350,
            wCell: 16,
            wCol: 50, hCell: 30
        );

        TextBoxReqContent.AcceptsReturn = true;
        TextBoxReqContent.AcceptsTab = true;

        if (!IsPdf)
        {
            sheet.closing += Sheet_closing;
        }
        else
        {
            sheet._info.SheetName = sheet.Header.Text;
            sheet.pdfGenerate();
        }
    }
    void Sheet_closing()
    {
        history.content = TextBoxReqContent.Text;
        history.Save();
    }
    public class History
    {
        public string content;
        public History()
        {
            content = "";
        }
        public void Save()
        {
            try
            {
                // Stored as a JSON string literal in the project's RevisionHistory folder, which
                // is created if missing; the writer replaces any earlier file.
                string fileContent = JsonConvert.SerializeObject(content);
                string path = $"{Cfg.dat.ProjectFolder}/RevisionHistory/";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                using (StreamWriter sw = new StreamWriter(path + "/RevisionHistory.Dat"))
                {
                    sw.Write(fileContent);
                }
            }
            catch (System.Exception e) { string errorM = e.ToString(); }
        }
        public void Load()
        {
            // Any failure, such as a missing file on first use, is caught and not rethrown, so
            // content keeps its previous value.
            try
            {
                string fileContent;
                string path = $"{Cfg.dat.ProjectFolder}/RevisionHistory/";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                using (StreamReader sr = new StreamReader(path + "/RevisionHistory.Dat"))
                {
                    fileContent = sr.ReadToEnd();
                }
                // Reverses Save's JSON encoding, turning the quoted, escaped literal back into
                // multi-line text.
                content = JsonConvert.DeserializeObject<string>(fileContent);
            }
            catch (System.Exception e) { string errorM = e.ToString(); }
        }
    }
}
