using Avalonia.Controls;
using Avalonia.Interactivity;
using Core;
using Utils;

namespace dradetro.UI_UserControls.Zone
{
    public partial class ZnAdv : UserControl
    {
        public ZnAdv()
        {
            InitializeComponent();
        }

        private bool init, parmchanged;
        private TextBlock LabelHrdSp = new TextBlock();

        private Utils.UI.comboBox SPDefaultOn, SB, SPOff, UFHBoostHt, UFHBoostStart, UFHBoostStop, DHWT;
        private ParmRadioButton SensorLockout, Optimization, FanSpeed, CoolingSchedule, NtCoolingLimiter;
        private Utils.UI.comboBox NtCoolingLimit, NtCoolingLimiterStartTime, NtCoolingLimiterDuration;

        private void SelectionChanged()
        {
            if (init)
            {
                parmchanged = true;
            }
        }
        
        private void selectionChanged(ComboBox sender, int Idx, string item)
        {
            if (init)
            {
                parmchanged = true;
            }
        }

        #region UI events...
        private void AddDevices_Click(object sender, RoutedEventArgs e)
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.Setup.Engineering.Retrofit.Zone.ZnZigbee(Core.Zone.ZnIdx, Utils.UI.GridType.OnBoard, false), 0, 0);
        }

        private void ZoneControls_EvHelp()
        {
            Utils.UI.ScreenBuild(MainWindow.BaseGrid, new dradetro.UI_UserControls.User.Zone.ZnAdvHelp(), 0, 0);
        }

        private void ZoneSelect_ZoneSelectionChanged(int ZnIdx)
        {
            if (parmchanged)
            {
                UpdateRecord();
            }
            Core.Zone.ZnIdx = ZnIdx;
            PageRefresh();
        }

        private void ZoneControls_EvClosing()
        {
            if (parmchanged)
            {
                UpdateRecord();
            }
            MainWindow.BaseGrid.Children.Remove(this);
        }
        #endregion

        #region Page Refresh, Update Records...
        private void PageRefresh()
        {
            init = false;

            TextBlock thdr = this.FindControl<TextBlock>("ZnHeader");
            thdr.Text = "Zn" + (Core.Zone.ZnIdx + 1).ToString() + " " + Core.Zone.ZonePf[Core.Zone.ZnIdx].label;

            if ((Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.RSetBackZone)||(Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.ControlOnOTContact))
            {
                LabelHrdSp.IsVisible = false;
                SPDefaultOn.IsVisible = false;
                SB.IsVisible = false;
                SPOff.IsVisible = false;
                UFHBoostHt.IsVisible = false;
                UFHBoostStart.IsVisible = false;
                UFHBoostStop.IsVisible = false;
                DHWT.IsVisible = false;
            }
            else
            {
                LabelHrdSp.IsVisible = true;
                SPDefaultOn.IsVisible = true;
                SPDefaultOn.ItemsBuild(Core.Zone.SpMax(Core.Zone.ZnIdx), Core.Zone.SpMin(Core.Zone.ZnIdx), "", "°C", Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_default);

                if ((Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.ComfortZone) || (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.UFHZone))
                {
                    SPOff.IsVisible = false;
                    SB.ItemsBuild(Core.Zone.SpMax(Core.Zone.ZnIdx), Core.Zone.SpMin(Core.Zone.ZnIdx), "", "°C", Core.Zone.ZonePf[Core.Zone.ZnIdx].sb);
                    SB.IsVisible = true;
                    UFHBoostHt.IsVisible = ZoneSchedule.Boost[(int)ZoneSchedule.Season];
                    UFHBoostHt.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].bh;
                    UFHBoostStart.IsVisible = ZoneSchedule.Boost[(int)ZoneSchedule.Season];
                    UFHBoostStart.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].BoostStart;
                    UFHBoostStop.IsVisible = ZoneSchedule.Boost[(int)ZoneSchedule.Season];
                    UFHBoostStop.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].BoostStop;
                    DHWT.IsVisible = false;
                }
                else if (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.EcoZone)
                {
                    SB.IsVisible = false;
                    SPOff.IsVisible = true;
                    SPOff.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_off;
                    UFHBoostHt.IsVisible = false;
                    UFHBoostStart.IsVisible = false;
                    UFHBoostStop.IsVisible = false;
                    DHWT.IsVisible = true;
                    DHWT.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].DHWBoostTSelIdx;
                }
                else
                {
                    SB.IsVisible = false;
                    SPOff.IsVisible = true;
                    SPOff.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_off;
                    UFHBoostHt.IsVisible = false;
                    UFHBoostStart.IsVisible = false;
                    UFHBoostStop.IsVisible = false;
                    DHWT.IsVisible = false;
                }
            }

            if ((Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.RSetBackZone)
                || (Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.Demand)
                || (Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.ControlOnOTContact))
            {
                SensorLockout.IsVisible = false;
            }
            else
            {
                SensorLockout.IsVisible = true;
                if (!Core.Zone.ZonePf[Core.Zone.ZnIdx].LkOut)
                {
                    SensorLockout.SelectedIndex = 0;
                }
                else
                {
                    SensorLockout.SelectedIndex = 1;
                }
            }

            if ((Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.RSetBackZone) || (Core.Zone.ZonePf[Core.Zone.ZnIdx].Type == Core.Zone.ZnTypeDef.EcoZone)
                 || (Core.Zone.ZonePf[Core.Zone.ZnIdx].SrcType == Core.Zone.ZnSensorTypeDef.ControlOnOTContact))
            {
                Optimization.IsVisible = false;
            }
            else
            {
                Optimization.IsVisible = true;
                Optimization.SelectedIndex = (int)Core.Zone.ZonePf[Core.Zone.ZnIdx].Opt;
            }

            if (Core.Zone.IsCoolingValid(Core.Zone.ZnIdx) == false)
            {
                FanSpeed.IsVisible = false;
            }
            else
            {
                FanSpeed.IsVisible = true;
            }
            FanSpeed.SelectedIndex = (int)Core.Zone.ZonePf[Core.Zone.ZnIdx].FanSpeedMode;

            // Night Cooling Limiter
            if (Cooling.module.IsProductLicienced && Core.Zone.IsCoolingValid(Core.Zone.ZnIdx))
            {
                NtCoolingLimiter.IsVisible = true;
                NtCoolingLimit.IsVisible = true;
                NtCoolingLimiterStartTime.IsVisible = true;
                NtCoolingLimiterDuration.IsVisible = true;
            }
            else
            {
                NtCoolingLimiter.IsVisible = false;
                NtCoolingLimit.IsVisible = false;
                NtCoolingLimiterStartTime.IsVisible = false;
                NtCoolingLimiterDuration.IsVisible = false;
            }

            if (!Core.Zone.ZonePf[Core.Zone.ZnIdx].IsNightCoolingEnable)
                NtCoolingLimiter.SelectedIndex = 0;
            else
                NtCoolingLimiter.SelectedIndex = 1;
            NtCoolingLimit.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingLimit;
            NtCoolingLimiterStartTime.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingStartHr;
            NtCoolingLimiterStartTime.SelectedIndex2 = Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingStartMin;
            NtCoolingLimiterDuration.SelectedIndex = Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingDurationHr;
            NtCoolingLimiterDuration.SelectedIndex2 = Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingDurationMin;

            // Cooling Schedule
            if (Core.Zone.IsCoolingValid(Core.Zone.ZnIdx))
            {
                CoolingSchedule.IsVisible = true;
            }
            else
            {
                CoolingSchedule.IsVisible = false;
            }
            if (!Core.Zone.ZonePf[Core.Zone.ZnIdx].IsCoolingScheduleEnable)
                CoolingSchedule.SelectedIndex = 0;
            else
                CoolingSchedule.SelectedIndex = 1;

            init = true;
        }

        private void UpdateRecord()
        {
            Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_default = SPDefaultOn.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].sp_off = SPOff.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].sb = SB.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].bh = UFHBoostHt.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].BoostStart = UFHBoostStart.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].BoostStop = UFHBoostStop.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].DHWBoostTSelIdx = DHWT.SelectedIndex;

            if (SensorLockout.SelectedIndex == 0)
            {
                Core.Zone.ZonePf[Core.Zone.ZnIdx].LkOut = false;
            }
            else
            {
                Core.Zone.ZonePf[Core.Zone.ZnIdx].LkOut = true;
            }
            Core.Zone.ZonePf[Core.Zone.ZnIdx].Opt = (Core.Zone.ZnOptDef)(byte)Optimization.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].FanSpeedMode = (Core.Zone.ZnCoolingFanSpeedDef)(byte)FanSpeed.SelectedIndex;
            if (CoolingSchedule.SelectedIndex == 0)
                Core.Zone.ZonePf[Core.Zone.ZnIdx].IsCoolingScheduleEnable = false;
            else
                Core.Zone.ZonePf[Core.Zone.ZnIdx].IsCoolingScheduleEnable = true;

            if (NtCoolingLimiter.SelectedIndex == 0)
                Core.Zone.ZonePf[Core.Zone.ZnIdx].IsNightCoolingEnable = false;
            else
                Core.Zone.ZonePf[Core.Zone.ZnIdx].IsNightCoolingEnable = true;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingLimit = NtCoolingLimit.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingStartHr = NtCoolingLimiterStartTime.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingStartMin = NtCoolingLimiterStartTime.SelectedIndex2;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingDurationHr = NtCoolingLimiterDuration.SelectedIndex;
            Core.Zone.ZonePf[Core.Zone.ZnIdx].NightCoolingDurationMin = NtCoolingLimiterDuration.SelectedIndex2;

            Core.Zone.module.IsfileWriteReq = true;
            parmchanged = false;
        }
        #endregion
    }
}
