using System;
using Avalonia.Controls;

namespace Core
{
    // the sheets' own controls
    public static class IBase
    {
        // a button placed on a sheet's grid that runs its action when clicked
        public class button
        {
            public enum ButtonWidth { Large }
            public enum ButtonColor { Default }

            public Button Button;

            public button(Grid grid, int row, int col, ButtonWidth width, string text, int idx, ButtonColor color, object dock, Action action)
            {
                Button = Utils.UI.Button(row, col, grid, Utils.UI.GridType.Grid, Utils.UI.CtrlWidth.small, text, idx);
                // The width is forced to 160 after creation, overriding whatever the helper set.
                Button.Width = 160;
                Button.Click += (s, e) => action();
            }
        }
    }
}
