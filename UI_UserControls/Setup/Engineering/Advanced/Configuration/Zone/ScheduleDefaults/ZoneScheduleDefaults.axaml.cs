/*
 * Edits the default schedule tables in Core.ZoneSchedule, where each entry is chosen by a season
 * index and a type index set through two Block selectors. The constructor builds one row of
 * setpoint, start-hour and end-hour combos for each of MaxTmSlots slots, plus a combo for the slot
 * count. PageRefresh loads the chosen [SnIdx, LSD_TypeIdx] entry into the controls. Any user edit
 * writes the whole page back through SaveParameters. Changing either selector saves the page under
 * the old indices first, then switches the index and reloads.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Core;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Zone.ScheduleDefaults;

public partial class Config : UserControl
{
    private int MaxBlock;
    /// <summary>
    /// Set once a user edit has been saved; Exit_Click copies it into the module's file-write flag.
    /// </summary>
    private bool ParmChanged;
    /// <summary>
    /// False while PageRefresh fills the controls, so the SelectionChanged handlers don't save a
    /// half-loaded page back into the tables.
    /// </summary>
    private bool init;
    private int BlockIdx = 0;

    private int BlockLen = 8;

    // Axaml Defs
    #region INIT

    private ComboBox Ts = null!;

    private ParmComboBox[] Sp = null!;

    private ComboBox[] EndHour = null!;

    private ComboBox[] StartHour = null!;
    #endregion

    /// <summary>
    /// Season and type indices; together they select the [SnIdx, LSD_TypeIdx] slice of
    /// SchedPtsDefault and SchedDefault.
    /// </summary>
    private int SnIdx = 0;
    private int LSD_TypeIdx = 0;

    public Config()
    {
        InitializeComponent();
        Block SnBlk = new Block(Utils.Enumeration.GetEnumList<ZoneSchedule.SeasonDef>(), false, false, 600);
        Utils.UI.Block(SnBlk, 5, 2, BaseGrid);
        SnBlk.BlockIdxIdxChanged += SnBlk_Changed;
        Block LSD_TypeBlk = new Block(Utils.Enumeration.GetEnumList<ZnInitSchDef>(), false, false, 360);
        Utils.UI.Block(LSD_TypeBlk, 7, 2, BaseGrid);
        LSD_TypeBlk.BlockIdxIdxChanged += LSD_TypeBlk_BlockIdxIdxChanged;

        // Built from MaxTmSlots + 1, one larger than the number of slot rows, so the selected
        // index can reach MaxTmSlots.
        TimeSlots.ItemsSource = Utils.UI.ListIdx(Core.ZoneSchedule.MaxTmSlots + 1, false);
        Sp = new ParmComboBox[Core.ZoneSchedule.MaxTmSlots];
        StartHour = new ComboBox[Core.ZoneSchedule.MaxTmSlots];
        EndHour = new ComboBox[Core.ZoneSchedule.MaxTmSlots];
        for (var c = 0; c < Core.ZoneSchedule.MaxTmSlots; c++)
        {
            // Slot rows sit two grid rows apart starting at row 15, so slot 2 lands on row 19;
            // columns 6, 12 and 18 hold setpoint, start and end.
            var row = 15 + c * 2;
            Sp[c] = new ParmComboBox("", row, 6, BaseGrid, "", "", Utils.UI.GridType.Setup);
            // ParmComboBox raises a parameterless event, so it is routed through
            // Config_SelectionChanged into the shared handler.
            Sp[c].SelectionChanged += Config_SelectionChanged;
            StartHour[c] = Utils.UI.ComboBox(row, 12, BaseGrid, new List<string>(Utils.UI.time), new[] { "IBase", "ISetup" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 90, c);
            StartHour[c].SelectionChanged += ParmChanged_SelectionChanged;
            EndHour[c] = Utils.UI.ComboBox(row, 18, BaseGrid, new List<string>(Utils.UI.time), new[] { "IBase", "ISetup" }, 0, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 90, c);
            EndHour[c].SelectionChanged += ParmChanged_SelectionChanged;
        }
        PageRefresh();
    }

    // Block has changed
    private void SnBlk_Changed(int Idx, int BlockItems)
    {
        if (init)
        {
            // Saving before SnIdx changes matters: updating the index first would write the
            // displayed page into the newly chosen season.
            SaveParameters();
            SnIdx = Idx;
            PageRefresh();
        }
    }

    // Block has changed
    private void LSD_TypeBlk_BlockIdxIdxChanged(int Idx, int BlockItems)
    {
        if (init)
        {
            SaveParameters();
            LSD_TypeIdx = Idx;
            PageRefresh();
        }
    }
    private void Config_SelectionChanged()
    {
        // The shared handler never reads its arguments, so nulls are passed.
        ParmChanged_SelectionChanged(null!, null!);
    }
    private void ParmChanged_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (init)
        {
            SaveParameters();
            ParmChanged = true;
        }
    }

    // Exit, Save, Cancel buttons
    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        // Removes itself from the parent Grid held in Tag, which the caller must set when adding
        // this control.
        Core.ZoneSchedule.module.IsfileWriteReq = ParmChanged;
        ((Grid)Tag!).Children.Remove(this);
    }

    /// <summary>
    /// Writes every slot row, not just the count chosen in TimeSlots; combo indices are stored as
    /// bytes, so an hour's combo index is its stored value.
    /// </summary>
    private void SaveParameters()
    {
        // Step 5. Save Parameters
        Core.ZoneSchedule.SchedPtsDefault[SnIdx, LSD_TypeIdx] = (byte)TimeSlots.SelectedIndex;

        for (var c = 0; c < Core.ZoneSchedule.MaxTmSlots; c++)
        {
            Core.ZoneSchedule.SchedDefault[SnIdx, LSD_TypeIdx, c].sp= (sbyte)Sp[c].SelectedItem;
            Core.ZoneSchedule.SchedDefault[SnIdx, LSD_TypeIdx, c].hr_str= (byte)StartHour[c].SelectedIndex;
            Core.ZoneSchedule.SchedDefault[SnIdx, LSD_TypeIdx, c].hr_end = (byte)EndHour[c].SelectedIndex;
        }

        Core.ZoneSchedule.module.IsfileWriteReq = true;
    }

    private void PageRefresh()
    {
        init = false;

        int Min = 0, Max = 0;
        // Type index 2 takes the Anhydrite setpoint limits; every other type takes the Slab
        // limits.
        if (LSD_TypeIdx == 2)
        {
            Min = Core.Zone.SpMin(Core.Zone.ZnTypeDef.Anhydrite); Max = Core.Zone.SpMax(Core.Zone.ZnTypeDef.Anhydrite);
        }
        else
        {
            Min = Core.Zone.SpMin(Core.Zone.ZnTypeDef.Slab); Max = Core.Zone.SpMax(Core.Zone.ZnTypeDef.Slab);
        }
        // Step 2. Time Slots
        TimeSlots.SelectedIndex = Core.ZoneSchedule.SchedPtsDefault[SnIdx, LSD_TypeIdx];

        // Step 3. Setpoints and hours
        for (var c = 0; c < Core.ZoneSchedule.MaxTmSlots; c++)
        {
            // Refresh gets the range first, then the stored setpoint to show.
            Sp[c].Refresh(Max, Min, Core.ZoneSchedule.SchedDefault[SnIdx, LSD_TypeIdx, c].sp);
            EndHour[c].SelectedIndex = Core.ZoneSchedule.SchedDefault[SnIdx, LSD_TypeIdx, c].hr_end;
            StartHour[c].SelectedIndex = Core.ZoneSchedule.SchedDefault[SnIdx, LSD_TypeIdx, c].hr_str;
        }

        init = true;

    }
    private void Help_Click(object sender, RoutedEventArgs e)
    {
    }

}
