/*
 * Edits the function assigned to each digital input of one IO module at a time. A Block pager
 * picks the module index IOIdx and PageRefresh loads that module's row of DigIn.IOInpFn into one
 * combo per input. Each combo is tagged with its input number, and its handler writes the chosen
 * function back to DigIn.IOInpFn for the current module and marks the page changed. Exit_Click
 * requests a file write only after a change, then removes the page from the Grid held in its Tag.
 */
using Avalonia.Interactivity;
using Avalonia.Controls;
using Core;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.DigitalInput;

public partial class Config : UserControl
{
    #region Local Data Declarations  
    private bool ParmChanged = false;
    private int IOIdx = 0;
    /// <summary>
    /// The selection handler checks this flag, and PageRefresh clears it while it sets the combos,
    /// so loaded values are not written back as edits.
    /// </summary>
    private bool init = false;
    private TextBlock[] Id;
    private ComboBox[] Function;
    #endregion
    //--------------------------------
    public Config()
    {
        InitializeComponent();
        // Pages over the IO module list; its index becomes IOIdx.
        Block IOBlk = new Block(Core.IO.ListIO(), true, false, 480);
        Utils.UI.Block(IOBlk, 4, 2, BaseGrid);
        Grid.SetRowSpan(IOBlk, 5);
        IOBlk.BlockIdxIdxChanged += IO_BlockIdxIdxChanged;
        Id = new TextBlock[DigIn.MaxInput];
        Function = new ComboBox[DigIn.MaxInput];
        for (int i = 0; i < DigIn.MaxInput; i++)
        {
            // Two grid rows per input, starting at row 11.
            int row = 11 + i * 2;
            Id[i] = Utils.UI.TextBlock(row, 2, BaseGrid, new[] { "IBase", "ISetup", "IStd" }, (i + 1).ToString());
            Function[i] = Utils.UI.ComboBox(row, 8, BaseGrid, Utils.Enumeration.GetEnumList<DigIn.IOInpFnDef>(), new[] { "IBase", "ISetup" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 180, i);
            Function[i].SelectionChanged += DigitalInput_SelectionChanged;
        }
        PageRefresh();
    }
    //--------------------------------    
    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        if (ParmChanged)
        {
            DigIn.module.IsfileWriteReq = true;
        }
        (Tag as Grid).Children.Remove((Control)this);
    }
    //--------------------------------
    #region Event Handlers 
    //--------------------------------
    //--------------------------------
    private void DigitalInput_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (init)
        {
            ComboBox n = (ComboBox)sender;
            // The tag holds the input number given in the constructor.
            int p = int.Parse(n.Tag.ToString());
            // Both indexes are checked before the [module, input] array is written.
            if (p < DigIn.MaxInput)
            {
                if (IOIdx < Core.IO.MaxModule)
                {
                    if (DigIn.IOInpFn[IOIdx, p] != (DigIn.IOInpFnDef)n.SelectedIndex)
                    {
                        // The list position is taken as the enum value, so the list order must
                        // match DigIn.IOInpFnDef.
                        DigIn.IOInpFn[IOIdx, p] = (DigIn.IOInpFnDef)n.SelectedIndex;
                        ParmChanged = true;
                    }
                }
            }
        }
    }
    //--------------------------------
    #endregion
    //--------------------------------
    #region Control Change Events
    //-------------------------------
    private void IO_BlockIdxIdxChanged(int Idx, int BlockItems)
    {
        IOIdx = Idx;
        PageRefresh();
    }
    //--------------------------------
    #endregion
    //--------------------------------
    #region Support Functions and Procedures
    //--------------------------------
    private void PageRefresh()
    {
        init = false;
        for (int i = 0; i < DigIn.MaxInput; i++)
        {
            // Setting SelectedIndex raises SelectionChanged, which init = false turns into a
            // no-op.
            Function[i].SelectedIndex = (int)DigIn.IOInpFn[IOIdx, i];
        }
        init = true;
    }
    //-------------------------------- 
    private void Help_Click(object sender, RoutedEventArgs e)
    {
    }
    //--------------------------------
    #endregion
    //--------------------------------
}
