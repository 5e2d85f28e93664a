using Avalonia.Controls;
using Avalonia.Interactivity;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Environment
{
    // the project's data files: copy, back up and restore them
    public class DatFileMgmt : UserControl
    {
        Grid grid;

        public DatFileMgmt()
        {
            grid = new Grid { RowDefinitions = new RowDefinitions("40,*,40") };
            grid.Classes.Add("ISetup");
            Utils.UI.TextBlock(0, 0, grid, new string[] { "IBase", "ISetup", "IHdrWin" }, "Data Files");
            Button exit = Utils.UI.Button(2, 0, grid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "Exit");
            exit.Click += Exit_Click;
            Content = grid;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ((Grid)Tag).Children.Remove(this);
        }
    }
}
