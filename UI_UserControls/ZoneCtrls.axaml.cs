/*
 * Toolbar shared by the zone screens. Each navigation button builds a new zone screen into
 * MainWindow.BaseGrid, then raises EvClosing so the host screen can close. The button matching
 * thisCtrl does nothing. Exit clears Core.Modules.IsDisableWrite and raises EvClosing without
 * building a screen. Help only raises EvHelp.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace dradetro.UI_UserControls {

    public partial class ZoneCtrls : UserControl
    {



        /*
        This panel's goal is to handle the button selected events.
        */
        public enum Ctrls
        {
            SetPoint, Schedule, History, Adv,
        }

        /// <summary>
        /// Marks which screen hosts this bar, so its own button is ignored. It defaults to
        /// SetPoint, the first enum value, so a host showing another screen must set it.
        /// </summary>
        public Ctrls thisCtrl { get; set; }


        public delegate void Click ();
        public delegate void Help ();
        public delegate void Refresh ();

        public event ScreenClosing EvClosing;
        public event Help          EvHelp;

        public ZoneCtrls()
        {
            InitializeComponent();
        }

        private void ZnAdv_Click(object sender, RoutedEventArgs e)
        {
            // only act upon navigations
            if (thisCtrl == Ctrls.Adv)
                return;
            Zone.ZnAdv q = new ();
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, q);

            // The new screen is already built when subscribers hear of the closing; with no
            // subscriber, nothing is raised.
            EvClosing?.Invoke();
        }

        private void ZnHistory_Click(object sender, RoutedEventArgs e)
        {
            // only act upon navigations
            if (thisCtrl == Ctrls.History)
                return;
            Zone.ZnHistory q = new ();
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, q);

            EvClosing?.Invoke();
        }

        private void ZnSchedule_Click(object sender, RoutedEventArgs e)
        {
            // only act upon navigations
            if (thisCtrl == Ctrls.Schedule)
                return;
            // Passes the Season value of Core.ZoneSchedule as an int.
            Zone.ZnSchedule q = new ((int) Core.ZoneSchedule.Season, false);
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, q);

            EvClosing?.Invoke();
        }

        private void ZnSetpoint_Click(object sender, RoutedEventArgs e)
        {
            if (thisCtrl == Ctrls.SetPoint) // only act upon navigations
                return;
            Zone.ZnSetpoint q = new ();
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, q);

            EvClosing?.Invoke();
        }

        private void ZnExit_Click(object sender, RoutedEventArgs e)
        {
            Core.Modules.IsDisableWrite = false;

            EvClosing?.Invoke();
        }

        private void ZnHelp_Click(object sender, RoutedEventArgs e)
        {
            EvHelp?.Invoke();
        }
    }
}
