/*
 * Runs the home screen: each heartbeat raised by Core.Modules copies system state (mode, season,
 * motion, hot water, alarms, outside weather, controller health, clock) into the on-screen
 * controls, posting the work to the UI thread. Most buttons first refuse while a profile file is
 * being processed, then pass their target screen to CheckPaymentAndPassword. That method builds
 * the screen in the shared root grid, puts it behind the user password screen, or reports pending
 * payment. Opening setup detaches the heartbeat until the setup screen's closing event re-attaches
 * it and re-enables writes. A registration entry checks a serial number and stores it with the MAC
 * address in root data.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Core;
using System;

namespace dradetro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set to the window instance in the constructor, so other code can reach the window
        /// without holding a reference.
        /// </summary>
        public static Window? mainWindow;
        public MainWindow()
        {
            // InitializeComponent must run first, because RootGrid and the other named controls
            // only exist after the layout is loaded.
            InitializeComponent();
            mainWindow = this;
            BaseGrid = RootGrid;
            // From here on, every Core heartbeat refreshes this window. Setup_Click detaches this
            // handler and Screen_EvScreenClosing attaches it again.
            Core.Modules.EvHeartbeat += App_Heartbeat;
        }



        /// <summary>
        /// Host grid handed to Utils.UI.ScreenBuild by every handler that opens a sub-screen. It
        /// holds RootGrid once the constructor has run.
        /// </summary>
        public static Avalonia.Controls.Grid? BaseGrid;
        public static bool PageLock = true;
        public static string TstStr = "";
        /// <summary>
        /// Tracks which company logo was last loaded. RefreshLogo updates it only after the client
        /// logo asset loads without throwing.
        /// </summary>
        private static Core.SysEnv.CompanyIdDef CompanyLogoDisplayed = Core.SysEnv.CompanyIdDef.DRADETRO;

        private void SerialNumberModify_Tapped(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
        }

        private void RegisterCode_DoubleTapped(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                // The expected layout is 16 characters: an 8-character serial, one separator
                // character at index 8, then the remaining 7 characters as the code.
                if (RegisterCode.Text.Length != 16)
                {
                    StatusMsg.Text = "Invalid Entry";
                    return;
                }
                // Characters 0 to 7 are the serial, and Substring(9) takes everything after the
                // separator at index 8. For a 16-character entry that is the last 7 characters.
                string sn = RegisterCode.Text.Substring(0, 8);
                string cde = RegisterCode.Text.Substring(9);
                // The code part must equal the fixed string exactly; any other value stops the
                // registration before anything is stored.
                if (cde != "<REGISTRATION_CODE>")
                {
                    StatusMsg.Text = "Invalid Entry.";
                    return;
                }
                int snNum = 0;
                // If TryParse fails, snNum stays 0, so a non-numeric serial and an all-zero serial
                // are both rejected by the check below.
                int.TryParse(sn, out snNum);
                if (snNum == 0)
                {
                    StatusMsg.Text = "Invalid Serial Number";
                    return;
                }
                Core.SysEnv.Dat.SerialNumber = sn;
                // Root data is read back from storage before the serial, MAC address and
                // registered flag are changed. That way the write below keeps every other field as
                // it was.
                Core.SysEnv.rootDat = System.Root.Folder.Read();
                Core.SysEnv.rootDat.SerialNumber = sn;
                Core.SysEnv.rootDat.MacAddress = System.Root.MACAddress.Get();
                Core.SysEnv.rootDat.IsSerialNumberRegistered = true;
                System.Root.Folder.Write(Core.SysEnv.rootDat);
                // Asks the module to write its data file later, so SysEnv.Dat.SerialNumber set
                // above is also saved.
                Core.SysEnv.module.IsfileWriteReq = true;
                RegisterCode.Text = "";

            }
            catch (Exception ex)
            {
                // Any exception, such as from the root folder read or write, is shown as text in
                // the registration box itself.
                RegisterCode.Text = ex.ToString();
            }
        }


        /// <summary>
        /// Heartbeat handler that may be raised off the UI thread. It reads the clock once here and
        /// posts all control updates to the Avalonia UI thread at Normal priority.
        /// </summary>
        private void App_Heartbeat()
        {

            // The time is read before the dispatch, so the date and time labels show the moment of
            // the heartbeat, not the moment the queued work runs.
            var t = Utils.RTC.Now;
            Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(new Action(delegate
            {
                // The logo is reloaded on every heartbeat, so a change of CompanyId shows up
                // without restarting.
                RefreshLogo();

                switch (ZoneSchedule.Mode)
                {
                    case ZoneSchedule.ModeDef.AUTOMATIC:
                        StatusMasterMode.Text = "Mode: Schedule";
                        StatusMasterMode.Foreground = new SolidColorBrush(Colors.White);
                        break;


                    case ZoneSchedule.ModeDef.MANUAL_ALL_ON:
                        StatusMasterMode.Text = "Mode: Heating On";
                        StatusMasterMode.Foreground = new SolidColorBrush(Colors.DarkOrange);
                        break;
                    case ZoneSchedule.ModeDef.MANUAL_ALL_OFF:
                        StatusMasterMode.Text = "Mode: Heating Off";
                        StatusMasterMode.Foreground = new SolidColorBrush(Colors.DarkOrange);
                        break;

                    default:
                        // Any mode other than the three handled above is shown as all off, in the
                        // warning colour.
                        StatusMasterMode.Text = "Mode: All Off";
                        StatusMasterMode.Foreground = new SolidColorBrush(Colors.DarkOrange);
                        break;

                }





                switch (ZoneSchedule.Season)
                {
                    case ZoneSchedule.SeasonDef.WINTER_ECO:
                        StatusMasterSeason.Text = "Schedule: Winter Eco";
                        break;
                    default:
                        // Every season other than WINTER_ECO shows its enum name as it stands, for
                        // example SUMMER gives "Schedule: SUMMER".
                        StatusMasterSeason.Text = "Schedule: " + ZoneSchedule.Season.ToString();
                        break;
                }

                if (ZoneSchedule.Season == ZoneSchedule.SeasonDef.SUMMER)
                    StatusMasterSeason.Foreground = new SolidColorBrush(Colors.DarkOrange);
                else
                    StatusMasterSeason.Foreground = new SolidColorBrush(Colors.White);


                // Motion status appears only when the product licence flag is set. Otherwise both
                // the motion button and its status line are hidden.
                if (Core.Motion.module.isProductLicienced == true)
                {
                    MasterMotion.IsVisible = true;
                    StatusMotion.Foreground = Avalonia.Media.Brushes.White;

                    if (Core.Motion.IsMotionDetectionActivated == false)
                    {
                        StatusMotion.Text = "Motion Detection: Off";
                        StatusMotion.Foreground = new SolidColorBrush(Colors.White);
                    }
                    else
                    {
                        if (Core.Motion.IsMotionDetected)
                        {
                            StatusMotion.Text = "Motion : Detected";
                            StatusMotion.Foreground = new SolidColorBrush(Colors.DarkOrange);
                        }
                        else
                        {
                            StatusMotion.Text = "Motion Detection: On";
                            StatusMotion.Foreground = new SolidColorBrush(Colors.White);
                        }
                    }

                }
                else
                {
                    MasterMotion.IsVisible = false;
                    StatusMotion.Text = "Motion Detection: Disabled";
                    StatusMotion.IsVisible = false;
                }

                // With no hot-water system present, its button and status are hidden and no zone
                // data is read.
                if (Core.Env.SysDHWPresent == false)
                {
                    DHW.IsVisible = false;
                    StatusDHW.IsVisible = false;
                }
                else
                {
                    DHW.IsVisible = true;
                    StatusDHW.IsVisible = true;

                    if (Core.Env.SysDHWBoostActive == true)
                    {
                        StatusDHW.Foreground = new SolidColorBrush(Colors.Orange);
                        LabelDHWBoostT.Foreground = new SolidColorBrush(Colors.Orange);
                        StatusDHW.Text = "DHW: Boost:Active";
                        int zidx = 0;
                        // If no hot-water zone index is found, the remaining-time label keeps its
                        // previous text.
                        if (Core.Zone.GetDHWZoneIdx(out zidx) == true)
                        {
                            // Integer division rounds the seconds down to whole minutes, for
                            // example 150 seconds gives 2, shown as "2Mins Remaining".
                            int cn = Core.Zone.ZonePf[zidx].AdvanceTimerSecs / 60;
                            LabelDHWBoostT.Text = cn.ToString() + "Mins Remaining";
                        }
                    }
                    else
                    {
                        LabelDHWBoostT.Text = "";
                        // Outside boost, the heating flag is read from the zone at SysDHWZnIdx
                        // directly, not through GetDHWZoneIdx.
                        if (Core.Zone.ZonePf[(int)Core.Env.SysDHWZnIdx].zHt == true)
                        {
                            StatusDHW.Foreground = new SolidColorBrush(Colors.Orange);
                            StatusDHW.Text = "DHW: On";
                        }
                        else
                        {
                            StatusDHW.Foreground = new SolidColorBrush(Colors.White);
                            StatusDHW.Text = "DHW: Off";
                        }
                    }
                }


                // Only ACTIVE and INACTIVE update the alarm display. Any other status leaves the
                // previous text, colour and icon as they were.
                if (Core.Alarms.Status == Core.Alarms.StatusDef.ACTIVE)
                {
                    StatusAlarm.Text = Core.Alarms.AlarmMsg;
                    StatusAlarm.Foreground = new SolidColorBrush(Colors.DarkOrange);
                    IconAlarm.IsVisible = true;
                }
                else if (Core.Alarms.Status == Core.Alarms.StatusDef.INACTIVE)
                {
                    StatusAlarm.Text = "None";
                    StatusAlarm.Foreground = new SolidColorBrush(Colors.White);
                    IconAlarm.IsVisible = false;
                }




                // StatusMsg is rewritten on every heartbeat, so a message set by a button handler,
                // such as "Pending Payment", lasts at most until the next beat. It becomes empty
                // unless a profile is being processed.
                string tmp = "";
                InstallerMsgClr.IsVisible = false;
                Core.Modules.FileProcessing fr = Core.Modules.IsFileProcessing();
                if (fr.IsFileProcessing)
                {
                    tmp = "Processing Profile - " + Core.Modules.ProcessingModule;
                }


                // The registration entry is hidden again on every heartbeat.
                RegisterCode.IsVisible = false;

                StatusMsg.Text = tmp;


                // Outside weather is shown only while the API client marks it valid. Otherwise
                // both labels are hidden rather than showing stale values.
                if (Core.ApiClient.IsOutsideTemperatureValid == true)
                {
                    OutsideTemperature.Text = "Outside Temperature "+Core.ApiClient.OutsideTemperatureStr+"°C";
                    OutsideHumidity.Text = "Outside Humidity "+Core.ApiClient.OutsideHumidityStr;

                    OutsideTemperature.IsVisible = true;
                    OutsideHumidity.IsVisible = true;
                }
                else
                {
                    OutsideTemperature.IsVisible = false;
                    OutsideHumidity.IsVisible = false;
                }

                //Controller Health
                if (Core.Modules.IsHealthy() == true)
                    CCHealth_Img.Source = Utils.UI.AssetSource("CCHealthGood.png");
                else
                    CCHealth_Img.Source = Utils.UI.AssetSource("CCHealthErr.png");



                // Date as full weekday name, two-digit day, full month name and four-digit year.
                // Time is on a 12-hour clock with seconds and an AM/PM designator.
                LabelDate.Text = t.ToString("dddd, dd MMMM yyyy");
                LabelTime.Text = t.ToString("h:mm:ss tt");


            }), Avalonia.Threading.DispatcherPriority.Normal);
        }
        /// <summary>
        /// Returns false while any profile file is being processed and shows that file in the
        /// status line. Every button handler checks this before doing anything else.
        /// </summary>
        private bool IsButtonPressPermitted(bool IsCheckIsCentralControlActive = true)
        {
            var fi = Core.Modules.IsFileProcessing();
            if (fi.IsFileProcessing == true)
            {
                StatusMsg.Text = fi.FileInProcessing;
                return (false);
            }
            return (true);
        }
        /// <summary>
        /// Returns true only when payment is received and no user password is currently required.
        /// If a screen is given in that case, it is built in BaseGrid with writes disabled. When a
        /// password is required (enabled, active and timer at 0), a given screen is wrapped in the
        /// password screen and false is returned. Without payment it shows "Pending Payment" and
        /// returns false.
        /// </summary>
        private bool CheckPaymentAndPassword(Control? screen = null)
        {
            bool tmp = false;
            if (Env.PaymentRcvd() == true)
            {
                if (Env.Dat.PwUserEnable == true && Env.Dat.PwUserActive == true && (Env.Dat.UserPasswordTimer == 0))
                {
                    if (screen != null)
                    {
                        Core.Modules.IsDisableWrite = true;
                        // The target screen is passed to the password screen, which can open it
                        // once the password is entered.
                        Utils.UI.ScreenBuild(BaseGrid, new UI_UserControls.Home.UserPassword(screen));
                    }
                    else
                        tmp = false;
                    return (tmp);
                }
                else
                {

                    if (screen != null)
                    {
                        Core.Modules.IsDisableWrite = true;
                        Utils.UI.ScreenBuild(BaseGrid, screen);
                    }
                    tmp = true;
                    return (tmp);
                }
            }
            else
            {
                StatusMsg.Text = "Pending Payment";
                return (false);
            }
        }


        private async void CCHealth_DoubleTapped(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (IsButtonPressPermitted(false) == false)
                return;
            // The return value is ignored because the method itself opens the diagnostics screen
            // or the password screen.
            CheckPaymentAndPassword(new UI_UserControls.Setup.Engineering.Advanced.Diagnostics.SystemStatus());
        }

        private void ZoneSP_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            Core.Zone.ZnIdx = 0; // must be first zone for ZoneSP
            if (IsButtonPressPermitted() == false)
                return;
            // With no zones configured, no setpoint screen opens.
            if (Core.Env.Dat.max_zones <= 0)
                return;
            Core.Zone.ZnIdx = 0; // must be first zone for ZoneSP
            CheckPaymentAndPassword(new UI_UserControls.Zone.ZnSetpoint());
        }

        private void MasterMode_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (IsButtonPressPermitted() == false)
                return;
            CheckPaymentAndPassword(new UI_UserControls.User.Master.Mode());
        }
        private void MasterSeason_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (IsButtonPressPermitted() == false)
                return;
            CheckPaymentAndPassword(new UI_UserControls.Master.Schedule());
        }

        private void DHW_Tapped(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (IsButtonPressPermitted() == false)
                return;
            // Called without a screen, so when a password is required nothing opens and the boost
            // toggle is skipped. Boost can then be toggled only while no password is pending.
            if (CheckPaymentAndPassword() == false)
                return;

            int zidx = 0;
            if (Core.Zone.GetDHWZoneIdx(out zidx) == true)
            {
                // Marks the hot-water zone modified before its mode changes, whichever way the
                // toggle goes.
                Core.Zone.ZonePf[zidx].IsModified = true;

                // Acts as a toggle: an active boost returns the zone to the master mode, and any
                // other mode starts a boost.
                if (Core.Zone.ZonePf[zidx].NrmlMode == Core.Zone.ZnNrmlModeDef.Boost)
                {
                    Core.Zone.RestoreZoneModeToMasterMode(zidx);
                }
                else
                {
                    Core.Zone.ModeSet(zidx, Core.Zone.ZnNrmlModeDef.Boost);
                }
            }
        }

        private void Vacation_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (IsButtonPressPermitted() == false)
                return;
            CheckPaymentAndPassword(new UI_UserControls.Home.Vacation());
        }

        private void IconAlarm_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (IsButtonPressPermitted() == false)
                return;
            CheckPaymentAndPassword(new UI_UserControls.User.Home.AlarmStatus());
        }

        private void Setup_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (IsButtonPressPermitted() == false)
                return;

            // Stops home-screen refreshes while setup is open. Screen_EvScreenClosing, hooked to
            // the setup screen in both branches below, re-attaches this handler.
            Core.Modules.EvHeartbeat -= new Core.Modules.HeartbeatEventHandler(App_Heartbeat);
            // Unlike CheckPaymentAndPassword, this path does not check payment; it checks only the
            // password conditions.
            if (Core.Env.Dat.PwUserEnable == true && Core.Env.Dat.PwUserActive == true && (Core.Env.Dat.UserPasswordTimer == 0))
            {
                var us = new UI_UserControls.User.Setup.Setup();
                us.EvScreenClosing += Screen_EvScreenClosing;
                // The setup screen is created and wired up first, then wrapped in the password
                // screen, which opens it after the password is accepted.
                Utils.UI.ScreenBuild(BaseGrid, new UI_UserControls.Home.UserPassword(us));
            }
            else
            {
                Core.Modules.IsDisableWrite = true;

                var us = new UI_UserControls.User.Setup.Setup();
                Utils.UI.ScreenBuild(BaseGrid, us);
                us.EvScreenClosing += Screen_EvScreenClosing;
            }
        }

        private void Status_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (IsButtonPressPermitted() == false)
                return;
            CheckPaymentAndPassword(new UI_UserControls.Home.System());
        }

        private void Alarm_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {

        }

        private void MasterMotion_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
        }

        private void ZoneVideo_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
        }

        private void Click_InstallerMsgClrClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Clears the installer message. The heartbeat hides the clear button on every beat.
            Core.Env.InstallerStatusMessage = "";
        }

        private void Factory_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Always sets the main logo. For a known company other than the default, it loads a client
        /// asset named from the enum value, for example CompanyId X gives "Logo_X.png", and leaves
        /// that image hidden.
        /// </summary>
        void RefreshLogo()
        {
            var x = this.FindControl<Image>("LogoImage");
            x.Source = Utils.UI.AssetSource("Logo_LannevioControls.png");

            if (Core.SysEnv.Dat.CompanyId != Core.SysEnv.CompanyIdDef.UNKNOWN && Core.SysEnv.Dat.CompanyId != Core.SysEnv.CompanyIdDef.DRADETRO)
            {
                var x2 = this.FindControl<Image>("LogoClient");

                try
                {
                    string fn = "Logo_" + Core.SysEnv.Dat.CompanyId.ToString() + ".png";
                    x2.Source = Utils.UI.AssetSource(fn);
                    x2.IsVisible = false;
                    CompanyLogoDisplayed = Core.SysEnv.Dat.CompanyId;
                }
                catch
                {
                    return;
                }
                return;
            }
        }
        #region screen control
        /// <summary>
        /// Handles the closing of a setup screen opened by Setup_Click. It re-enables data writes
        /// and re-attaches the heartbeat so the home display resumes updating.
        /// </summary>
        void Screen_EvScreenClosing()
        {
            Core.Modules.IsDisableWrite = false;
            Core.Modules.EvHeartbeat += new Core.Modules.HeartbeatEventHandler(App_Heartbeat);
        }
        #endregion
    }
}
