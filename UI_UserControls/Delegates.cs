namespace dradetro.UI_UserControls
{
    // the screens' shared events
    public delegate void ScreenClosing();
    public delegate void ZoneSelectionChangedDelegate(int ZnIdx);
    /// <summary>
    /// Idx is the clicked block and BlockItems is the number of items it holds, as computed in
    /// IO_Click.
    /// </summary>
    public delegate void BlockIdx(int Idx, int BlockItems);
}

namespace dradetro.UI
{
    // ZoneBase (the older zone frame): its buttons' Tags are the window to open
    public enum ZnWindows { Setpoint, Schedule, History, Adv, Help, Exit }
    /// <summary>
    /// ZnWin is the window being left and ZnNext is the one chosen.
    /// </summary>
    public delegate void Closing(Avalonia.Controls.Window ZnWin, ZnWindows ZnNext);
    public delegate void Refresh();
}
