/*
 * Shows a diagnostics page for one I/O module at a time. The constructor builds 16 relay buttons,
 * probe readouts and digital-input buttons on BaseGrid, then subscribes to the module heartbeat.
 * Each heartbeat repaints them on the UI thread from the shared Core.Relay, AnaIn and DigIn
 * arrays, indexed by the selected module. Two check boxes switch on a forcing mode in which relay
 * clicks toggle a relay state. Opening a configuration screen pauses the heartbeat until that
 * screen closes, and Exit clears both forcing flags before removing the page from its parent
 * panel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Core;
using static Core.Relay;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Diagnostics;

public partial class DiagIO : UserControl
{
    /// <summary>
    /// Label per relay; its colour follows OutputPTState in every mode, not only while forcing.
    /// </summary>
    Avalonia.Controls.TextBlock[] IO_RelayIdx;
    /// <summary>
    /// Relay buttons; they show timer text and are coloured by whichever state the active mode
    /// uses.
    /// </summary>
    Avalonia.Controls.Button[] IO_RelayOuput; 
    Avalonia.Controls.TextBlock[] IO_ProbeInput;
    Avalonia.Controls.Button[] IO_DigialInput;
    Avalonia.Controls.CheckBox RelayControlExcludingTimers;
    Avalonia.Controls.CheckBox RelayControlIncludingTimers;
    Avalonia.Controls.TextBlock ModuleType;
    /// <summary>
    /// Module picker; its entries are relabelled on each heartbeat with a comms mark.
    /// </summary>
    Block IO;
    /// <summary>
    /// Guard for App_Heartbeat: it is false until the controls exist and while one refresh is in
    /// progress, so an overlapping heartbeat is skipped.
    /// </summary>
    bool init = false;
    /// <summary>
    /// Selected module, used as the first index into every [module, channel] array on this page.
    /// </summary>
    int ModuleIdx = 0;

    public DiagIO() {

        InitializeComponent();

        // module pick, relay outputs (buttons force them), probe and digital inputs; the heartbeat fills them
        string[] theme = new string[] { "IBase", "ISetup", "IStd" };
        IO = new Block(Utils.UI.ListIdx(Core.IO.MaxModule, true, "I/O #"), false, false, 700);
        IO.BlockIdxIdxChanged += IO_BlockIdxIdxChanged;
        Utils.UI.Block(IO, 5, 2, BaseGrid);
        ModuleType = Utils.UI.TextBlock(2, 30, BaseGrid, theme, "", 2, 20, 300);
        Utils.UI.TextBlock(9, 2, BaseGrid, theme, "Relays", 1, 10, 200);
        Utils.UI.TextBlock(9, 32, BaseGrid, theme, "Probes", 1, 6, 100);
        Utils.UI.TextBlock(9, 42, BaseGrid, theme, "Inputs", 1, 6, 100);
        IO_RelayIdx = new Avalonia.Controls.TextBlock[16];
        IO_RelayOuput = new Avalonia.Controls.Button[16];
        for (int r = 0; r < 16; r++) {
            // Relays 1–8 fill one column and 9–16 a second 14 grid columns to the right; e.g. r =
            // 10 gives row 11 + 2·2 = 15, label column 16, button column 18.
            IO_RelayIdx[r] = Utils.UI.TextBlock(11 + (r % 8) * 2, 2 + (r / 8) * 14, BaseGrid, theme, "R" + (r + 1).ToString(), 2, 2, 40);
            IO_RelayOuput[r] = Utils.UI.Button(11 + (r % 8) * 2, 4 + (r / 8) * 14, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "", r);
            IO_RelayOuput[r].Width = 170;
            Grid.SetColumnSpan(IO_RelayOuput[r], 9);     // centred right of its label
            IO_RelayOuput[r].Click += DiagIO_Click;
        }
        IO_ProbeInput = new Avalonia.Controls.TextBlock[Core.IO.MaxProbeInput];
        for (int p = 0; p < Core.IO.MaxProbeInput; p++) {
            IO_ProbeInput[p] = Utils.UI.TextBlock(11 + p * 2, 32, BaseGrid, theme, "", 2, 6, 100);
        }
        IO_DigialInput = new Avalonia.Controls.Button[Core.DigIn.MaxInput];
        for (int d = 0; d < Core.DigIn.MaxInput; d++) {
            IO_DigialInput[d] = Utils.UI.Button(11 + d * 2, 42, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, "D" + (d + 1).ToString(), d);
        }
        // Both boxes start from the shared Core.Relay flags, so a mode that is still set shows as
        // ticked when the page opens.
        RelayControlExcludingTimers = Utils.UI.CheckBox(30, 2, BaseGrid, Utils.UI.GridType.Setup, "Force relays (no timers)", 0, 0, 0, null, Core.Relay.DiagRelayControlExcludingTimers);
        RelayControlExcludingTimers.Click += RelayControlExcludingTimers_Tapped;
        RelayControlIncludingTimers = Utils.UI.CheckBox(32, 2, BaseGrid, Utils.UI.GridType.Setup, "Force relays (with timers)", 0, 0, 0, null, Core.Relay.DiagRelayControlIncludingTimers);
        RelayControlIncludingTimers.Click += RelayControlIncludingTimers_Tapped;
        init = true;

        // Subscribed last, once init is true and every array is filled, because the handler
        // indexes all of them.
        Modules.EvHeartbeat += App_Heartbeat;

    }//DiagIO

    private void CfgIO_Click(object sender, RoutedEventArgs e) {

        // The heartbeat is detached while the relay configuration screen is on top;
        // Screen_EvScreenClosing attaches it again.
        Modules.EvHeartbeat -= App_Heartbeat;

        Configuration.Relay.Config cfgpg = new();

        cfgpg.EvScreenClosing += Screen_EvScreenClosing;

        Utils.UI.ScreenBuild(MainWindow.BaseGrid, cfgpg);

    }//CfgIO_Click

    private void CfgTmrs_Click(object sender, RoutedEventArgs e) {

        // Same pause as CfgIO_Click, but for the timer/cycling configuration screen.
        Modules.EvHeartbeat -= App_Heartbeat;

        Configuration.RelayTimerCycling.Config cfgpg = new();

        cfgpg.EvScreenClosing += Screen_EvScreenClosing;

        Utils.UI.ScreenBuild(MainWindow.BaseGrid, cfgpg);

    }//CfgTmrs_Click

    /// <summary>
    /// Shared by both configuration screens; it restores the single subscription removed when they
    /// opened.
    /// </summary>
    void Screen_EvScreenClosing() {

        Modules.EvHeartbeat += App_Heartbeat;

    }//Screen_EvScreenClosing

    //IO Module Selection
    private void IO_BlockIdxIdxChanged(int Idx, int BlockItems) {

        // Changing modules leaves the forcing flags and the earlier module's relay states as they
        // are.
        ModuleIdx = Idx;

    }//IO_BlockIdxIdxChanged

    private void DiagIO_Click(object sender, RoutedEventArgs e) {

        // Clicks do nothing unless a forcing mode is ticked.
        if (((RelayControlExcludingTimers.IsChecked == true) ||
             (RelayControlIncludingTimers.IsChecked == true)) == true) {

            // Tag is read as the relay number 0–15, the second RelayState index.
            int idx = (int)((Avalonia.Controls.Button)sender).Tag;

            // "No timers" mode toggles OutputPTState and "with timers" toggles DiagReqOutputState.
            // These are the same fields App_Heartbeat reads for the button colour in each mode.
            if (RelayControlExcludingTimers.IsChecked == true) RelayState[ModuleIdx, idx].OutputPTState =
                    !RelayState[ModuleIdx, idx].OutputPTState;

            else RelayState[ModuleIdx, idx].DiagReqOutputState =
                    !RelayState[ModuleIdx, idx].DiagReqOutputState;
        }//if (((RelayControlExcludingTimers.IsChecked == true) ||

    }//DiagIO_Click

    private void RelayControlIncludingTimers_Tapped(object? sender, RoutedEventArgs e) {

        // Acts only when the box differs from the shared flag, so a click that leaves them equal
        // changes nothing.
        if (RelayControlIncludingTimers.IsChecked != DiagRelayControlIncludingTimers) {

            DiagRelayControlIncludingTimers = (bool)RelayControlIncludingTimers.IsChecked;

            // Zeroes timers and clears all output states for the 16 relays of the selected module
            // only. Forcing therefore starts from all-off, and other modules keep their state.
            for (int cnt = 0; cnt < 16; cnt++) {

                RelayState[ModuleIdx, cnt].TmrOn = 0;
                RelayState[ModuleIdx, cnt].TmrOff = 0;
                RelayState[ModuleIdx, cnt].DiagReqOutputState = false;

                RelayState[ModuleIdx, cnt].OutputState = false;
                RelayState[ModuleIdx, cnt].OutputPTState = false;

            }//for (int cnt = 0; cnt < 16; cnt++) 

            // Clears the other mode in the flag and the check box, so at most one forcing mode is
            // on.
            DiagRelayControlExcludingTimers = false;
            RelayControlExcludingTimers.IsChecked = false;

        }//if ( RelayControlIncludingTimers.IsChecked != DiagRelayControlIncludingTimers)

    }//RelayControlIncludingTimers_Tapped

    private void RelayControlExcludingTimers_Tapped(object? sender, RoutedEventArgs e) {

        if (RelayControlExcludingTimers.IsChecked != DiagRelayControlExcludingTimers) {

            // Mirror of RelayControlIncludingTimers_Tapped with the roles of the two modes
            // swapped.
            DiagRelayControlExcludingTimers = (bool)RelayControlExcludingTimers.IsChecked;

            for (int cnt = 0; cnt < 16; cnt++) {

                RelayState[ModuleIdx, cnt].TmrOn = 0;
                RelayState[ModuleIdx, cnt].TmrOff = 0;
                RelayState[ModuleIdx, cnt].DiagReqOutputState = false;

                RelayState[ModuleIdx, cnt].OutputState = false;
                RelayState[ModuleIdx, cnt].OutputPTState = false;

            }//for (int cnt = 0; cnt < 16; cnt++) 

            DiagRelayControlIncludingTimers = false;
            RelayControlIncludingTimers.IsChecked = false;

        }//if ( RelayControlExcludingTimers.IsChecked != DiagRelayControlExcludingTimers)

    }//RelayControlExcludingTimers_Tapped 

    /// <summary>
    /// Raised by Modules.EvHeartbeat. The UI work is marshalled onto the UI thread, and init stays
    /// false until that work finishes.
    /// </summary>
    private async void App_Heartbeat() {

        if (init == true) {

            init = false;

            init = false;

            await Dispatcher.UIThread.InvokeAsync(() => {
                //Process Display Items

                for (int cnt = 0; cnt < Core.IO.MaxModule; cnt++) {

                    string str = "I/O #" + (cnt + 1).ToString();

                    // Appends √ when the IOControl Modbus device reports comms with module cnt,
                    // otherwise x; e.g. "I/O #3x".
                    if (Core.ModbusMaster.devices[(int)Core.ModbusMaster.DevIdxDef.IOControl].monitor.IsComms(cnt)) str += "√";
                    else str += "x";

                    IO.BlockContent(cnt, str);
                }//for (int cnt = 0; cnt < IO.MaxModule; cnt++)   

                int displayrelay;

                // A CC771 shows all 16 relay buttons; any other module type shows the first 10 and
                // hides the rest.
                if (Relay.cfg.IOModuleType[ModuleIdx] == Device.Id_IO.CC771) displayrelay = 16;
                else displayrelay = 10;

                for (int cnt = 0; cnt < 16; cnt++) {

                    if (cnt < displayrelay) {

                        string str = "";

                        // Timer text is left empty in "no timers" mode. Otherwise it reads
                        // [configured]current for on/off; e.g. on 30 with 12 elapsed and off 60
                        // with 0 gives "[30]12/[60]0".
                        if (!Relay.DiagRelayControlExcludingTimers) {

                            str = "[" + Relay.cfg.Tmr[ModuleIdx, cnt].TmrOn.ToString() + "]" + Relay.RelayState[ModuleIdx, cnt].TmrOn.ToString() + "/" +
                                  "[" + Relay.cfg.Tmr[ModuleIdx, cnt].TmrOff.ToString() + "]" + Relay.RelayState[ModuleIdx, cnt].TmrOff.ToString();

                            if (Relay.cfg.Tmr[ModuleIdx, cnt].Cycle) {

                                // Cycle part: configured interval and duration in brackets, then
                                // the running cycle counters.
                                str += " /C:[" + Relay.cfg.Tmr[ModuleIdx, cnt].CycleInterval.ToString() + "," + Relay.cfg.Tmr[ModuleIdx, cnt].CycleDuration.ToString() + "]" +
                                       Relay.RelayState[ModuleIdx, cnt].TmrCycle.ToString() + "," + Relay.RelayState[ModuleIdx, cnt].TmrCycleDuration.ToString();

                            }//if (Relay.cfg.Tmr[ModuleIdx,cnt].Cycle)

                            if (Relay.cfg.Tmr[ModuleIdx, cnt].FlushEnable) {

                                // The hour label is split before its last two characters, and ":"
                                // plus the minute is inserted there. A label "10pm" with minute 15
                                // would give "10:15pm".
                                int len = Utils.UI.time[Relay.cfg.Tmr[ModuleIdx, cnt].FlushStartHr].Length;
                                var start = Utils.UI.time[Relay.cfg.Tmr[ModuleIdx, cnt].FlushStartHr][(len - 2)..];
                                var starttime = Utils.UI.time[Relay.cfg.Tmr[ModuleIdx, cnt].FlushStartHr][0..(len - 2)] + ":" + Relay.cfg.Tmr[ModuleIdx, cnt].FlushStartMin + start;

                                str += " /F:[" + starttime + "," + Relay.cfg.Tmr[ModuleIdx, cnt].FlushDuration.ToString() + "]" +
                                       Relay.RelayState[ModuleIdx, cnt].TmrFlushTmrDuration.ToString();

                            }//if (Relay.cfg.Tmr[ModuleIdx,cnt].FlushEnable)

                        }//if (!Relay.DiagRelayControlExcludingTimers)

                        bool val;

                        // The colour source follows the mode: OutputPTState when forcing without
                        // timers, DiagReqOutputState when forcing with timers, otherwise the live
                        // OutputState. Red means on.
                        if (RelayControlExcludingTimers.IsChecked == true) val = Relay.RelayState[ModuleIdx, cnt].OutputPTState;
                        else if (RelayControlIncludingTimers.IsChecked == true) val = Relay.RelayState[ModuleIdx, cnt].DiagReqOutputState;
                        else val = Relay.RelayState[ModuleIdx, cnt].OutputState;

                        if (val) {

                                IO_RelayOuput[cnt].Background = new SolidColorBrush(Colors.Red, 1);
                                IO_RelayOuput[cnt].Foreground = new SolidColorBrush(Colors.Black, 1);

                        } else {

                            IO_RelayOuput[cnt].Background = new SolidColorBrush(Colors.Black, 1);
                            IO_RelayOuput[cnt].Foreground = new SolidColorBrush(Colors.White, 1);

                        }//if (val)

                        IO_RelayOuput[cnt].Content = str; ;
                        IO_RelayOuput[cnt].IsVisible = true;

                        if (Relay.RelayState[ModuleIdx, cnt].OutputPTState) IO_RelayIdx[cnt].Foreground =
                                new SolidColorBrush(Colors.Red, 1);

                        else IO_RelayIdx[cnt].Foreground = new SolidColorBrush(Colors.Black, 1);

                    } else {
                        IO_RelayOuput[cnt].IsVisible = false; ;
                    }/// if (cnt < displayrelay) 

                }//for (int cnt = 0; cnt < 16; cnt++)   

                for (int cnt = 0; cnt < Core.IO.MaxProbeInput; cnt++) {

                    // Probe readings exist only on CC773 modules; other types show "na" for every
                    // probe.
                    if (Relay.cfg.IOModuleType[ModuleIdx] == Device.Id_IO.CC773) {

                            // Out-of-range high and low channels show "Eh" and "El" instead of a
                            // value.
                            if (Core.AnaIn.T.Ch.IsInvalidHi[ModuleIdx, cnt]) {

                                IO_ProbeInput[cnt].Text = "Eh";

                            } else if (Core.AnaIn.T.Ch.IsInvalidLo[ModuleIdx, cnt]) {

                                IO_ProbeInput[cnt].Text = "El";

                            } else {

                                IO_ProbeInput[cnt].Text = Utils.FormatStr.ConvertToStr(Core.AnaIn.T.Ch.ChT10Deg[ModuleIdx, cnt]) + "°C";

                            }//if        

                    } else {

                        IO_ProbeInput[cnt].Text = "na";

                    }//if       

                }//for (int cnt = 0; cnt < Core.IO.MaxProbeInput; cnt++)     

                // displayrelay is reused here as the number of digital inputs for the module type.
                if (Relay.cfg.IOModuleType[ModuleIdx] == Device.Id_IO.CC771) displayrelay = Core.DigIn.MaxInputCC771;
                else displayrelay = Core.DigIn.MaxInputCC773;

                for (int cnt = 0; cnt < Core.DigIn.MaxInput; cnt++) {

                    if (cnt < displayrelay) {

                        // Red marks an active input, black an inactive one.
                        if (Core.DigIn.InputActive[ModuleIdx, cnt]) IO_DigialInput[cnt].Background =
                                    new SolidColorBrush(Colors.Red, 1);

                        else IO_DigialInput[cnt].Background = new SolidColorBrush(Colors.Black, 1);

                        IO_DigialInput[cnt].IsVisible = true;

                    } else IO_DigialInput[cnt].IsVisible = false;

                }//for (int cnt = 0; cnt < Core.DigIn.MaxInput; cnt++)  

                // Shows the configured module type name for the selected module.
                ModuleType.Text = Relay.cfg.IOModuleType[ModuleIdx].ToString() !;

            });//Dispatcher.UIThread.InvokeAsync(() =>  

            // Reopened only after the awaited UI update is done, so the next heartbeat can refresh
            // again.
            init = true;

        }//if (init == true)

    }//App_Heartbeat

    private void Exit_Click(object sender, RoutedEventArgs e) {

        // Unsubscribes first so no refresh runs against a page being removed.
        Modules.EvHeartbeat -= App_Heartbeat;

        // Both forcing flags are shared with the relay logic, so they are cleared on exit.
        // Otherwise relays would stay in a forced mode after the page is gone.
        Core.Relay.DiagRelayControlExcludingTimers = false;
        Core.Relay.DiagRelayControlIncludingTimers = false;

        ((Panel)Tag).Children.Remove(this);

    }//Exit_Click
}//UserControl
