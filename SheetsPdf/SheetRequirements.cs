/*
 * Edits and exports free-text project requirements held in one static Requirements object that
 * every instance shares. Each constructor reloads it from the project folder and shows the loaded
 * text as the text box placeholder. On an interactive sheet, closing copies the box text into it
 * and saves. In PDF mode the sheet is generated at once, and when a sheet id other than 0xff was
 * given, completion is reported through RequirementsPDFGenerated with that id.
 */
namespace dradetro.SheetsPdf;

using System;
using System.IO;
using Avalonia.Controls;
using dradetro.Desktop;
using Newtonsoft.Json;

public class SheetRequirements : Window
{
    public Utils.UI.Sheet sheet;
    TextBox TextBoxReqContent;

    public static Requirements requirements = new();
    int SheetId;
    public delegate void requirementsPDFGenerated(int sheetIdx);
    public event requirementsPDFGenerated RequirementsPDFGenerated;
    /// <summary>
    /// The default 0xff means no id, so no completion handler is attached to the sheet.
    /// </summary>
    public SheetRequirements(bool IsPdf = false, int InitIOIdx = 0, int InitBlockIdx = 0, int sheetId = 0xff) {
        SheetId = sheetId;
        requirements.Load();

        int WidthSheet = 25;
        int HeightSheet = 36;

        sheet = new Utils.UI.Sheet(
            sheetInfo: new Utils.UI.Info(
                sheetName: "Requirements",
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
            Theme: new string[] { "IBase", "ISetup", "IStd" }, PlaceHolder: requirements.content,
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
            if (SheetId != 0xff) sheet.PDFGenerationComplete += Sheet_PDFGenerationComplete;
            sheet.pdfGenerate();
        }
    }
    private void Sheet_PDFGenerationComplete()
    {
        // Nothing is raised if no handler is attached at the moment generation completes.
        if (RequirementsPDFGenerated is not null)
        {
            RequirementsPDFGenerated(SheetId);
        }
    }
    void Sheet_closing()
    {
        requirements.content = TextBoxReqContent.Text;
        requirements.Save();
    }
    public class Requirements
    {
        public string content;
        public Requirements()
        {
            content = "";
        }
        public void Save()
        {
            try
            {
                // The text is stored as a JSON string literal, so line breaks and quotes are
                // escaped and Load has to deserialize it the same way.
                string fileContent = JsonConvert.SerializeObject(content);
                string path = $"{Cfg.dat.ProjectFolder}/Requirements/";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // StreamWriter replaces any existing file rather than appending to it.
                using (StreamWriter sw = new StreamWriter(path + "/Requirements.Dat"))
                {
                    sw.Write(fileContent);
                }
            }
            catch (System.Exception e) { string errorM = e.ToString(); }
        }
        public void Load()
        {
            try
            {
                string fileContent;
                string path = $"{Cfg.dat.ProjectFolder}/Requirements/";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                using (StreamReader sr = new StreamReader(path + "/Requirements.Dat"))
                {
                    fileContent = sr.ReadToEnd();
                }
                // If the file is absent the reader throws, and the catch leaves content at its
                // previous value, which is empty on first use.
                content = JsonConvert.DeserializeObject<string>(fileContent);
            }
            catch (System.Exception e) { string errorM = e.ToString(); }
        }
    }
}
