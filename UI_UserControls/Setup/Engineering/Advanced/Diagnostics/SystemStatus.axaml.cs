/*
 * Shows a table, filled once at construction, of every module in Core.Modules.List in two columns:
 * its file name, status and product-enabled mark. Exit removes the page from the Grid held in its
 * Tag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Core;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Diagnostics;

public partial class SystemStatus : UserControl
{
    public SystemStatus()
    {
        InitializeComponent();

        // each engine module in two columns: its name, its status and whether it is enabled
        string[] hdr = new string[] { "IBase", "ISetup", "IHdr" };
        string[] theme = new string[] { "IBase", "ISetup", "IStd" };
        // Rows per column round up, so 7 modules give 4 rows.
        int rows = (Core.Modules.List.Count + 1) / 2;
        for (int c = 0; c < 2; c++)
        {
            Utils.UI.TextBlock(7, 2 + c * 24, BaseGrid, hdr, "Module", 1, 10, 200);
            Utils.UI.TextBlock(7, 12 + c * 24, BaseGrid, hdr, "Status", 1, 6, 120);
            Utils.UI.TextBlock(7, 18 + c * 24, BaseGrid, hdr, "En", 1, 2, 40);
        }
        for (int i = 0; i < Core.Modules.List.Count; i++)
        {
            Core.Module m = Core.Modules.List[i];
            // With 4 rows, modules 0–3 fill the left column and 4–6 the right, 24 grid columns
            // further.
            int col = 2 + (i / rows) * 24;
            int row = 9 + i % rows;
            Utils.UI.TextBlock(row, col, BaseGrid, theme, m.FileName, 1, 10, 200);
            Utils.UI.TextBlock(row, col + 10, BaseGrid, theme, m.status.ToString(), 1, 6, 120);
            // A check mark means IsProductEnabled is true and "x" means false.
            Utils.UI.TextBlock(row, col + 16, BaseGrid, theme, m.IsProductEnabled ? "√" : "x", 1, 2, 40);
        }
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        ((Grid)Tag!).Children.Remove(this);
    }
}
