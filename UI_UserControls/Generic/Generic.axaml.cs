/*
 * Builds a header panel by wrapping the supplied grid in a Utils.UI.WinUserControl titled
 * "Header", then placing text-block labels on the grid that wrapper exposes. Every label uses the
 * same style keys and numeric arguments. Labels sit in column 5 or 6, and a running row counter
 * moves down the grid between groups. Nothing is kept on the instance, so the layout lives only in
 * that grid.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection.Emit;
using System.Reflection.Metadata.Ecma335;
using System.Runtime.Intrinsics;
using Utils;

namespace dradetro.UI_UserControls.Generic
{
    public class Generic : UserControl
    {
        public Generic(Grid _BaseGrid)
        {
            Utils.UI.WinUserControl work = new(_BaseGrid, "Header", Utils.UI.GridType.Window, true, true, false, 0);
            Grid BaseGrid = work.BaseGrid;

           int col1 = 5;
            int col2 = 6;
            // row1 starts at 2, and each "row1 += n" argument advances it before the call reads
            // it, so labels land at rows 2, 3, 10, 15, 20, 25 and 30.
            int row1 = 2;
            TextBlock Zone = Utils.UI.TextBlock(col1, row1, BaseGrid, new string[] { "IBase", "ISetup", "IHdr" }, "Zone", 2, 30, 0, 0, 16);
            TextBlock Id = Utils.UI.TextBlock(col2, row1, BaseGrid, new string[] { "IBase", "ISetup", "IHdr" }, "Id", 2, 30, 0, 0, 16);
            TextBlock Name = Utils.UI.TextBlock(col2, row1 += 1, BaseGrid, new string[] { "IBase", "ISetup", "IHdr" }, "Name", 2, 30, 0, 0, 16);

            TextBlock Device = Utils.UI.TextBlock(col1, row1 += 7, BaseGrid, new string[] { "IBase", "ISetup", "IHdr" }, "Device", 2, 30, 0, 0, 16);
            TextBlock Type = Utils.UI.TextBlock(col2, row1, BaseGrid, new string[] { "IBase", "ISetup", "IHdr" }, "Type", 2, 30, 0, 0, 16);;

            // Device and Name are reassigned here, so these locals now refer to the row-15 blocks.
            Device = Utils.UI.TextBlock(col1, row1 += 5, BaseGrid, new string[] { "IBase", "ISetup", "IHdr" }, "Device", 2, 30, 0, 0, 16);;
            Name = Utils.UI.TextBlock(col2, row1, BaseGrid, new string[] { "IBase", "ISetup", "IHdr" }, "Name", 2, 30, 0, 0, 16);;

            TextBlock Status = Utils.UI.TextBlock(col1, row1 += 5, BaseGrid, new string[] { "IBase", "ISetup", "IHdr" }, "Status", 2, 30, 0, 0, 16);;
            TextBlock Strength = Utils.UI.TextBlock(col1, row1 += 5, BaseGrid, new string[] { "IBase", "ISetup", "IHdr" }, "Strength", 2, 30, 0, 0, 16);;
            TextBlock Disconnect = Utils.UI.TextBlock(col1, row1 += 5, BaseGrid, new string[] { "IBase", "ISetup", "IHdr" }, "Disconnect", 2, 30, 0, 0, 16);;
        }

    }
}
