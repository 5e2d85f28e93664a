using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using System.Collections.Generic;
using Avalonia.Media;
using Core;
using Avalonia.Threading;
using System;
using Avalonia;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Environment
{
    public partial class Config : UserControl
    {

        private bool ParmChanged = false;

        private bool init = false;

        private ComboBox SpMax;
        private ComboBox SpMin;

        private ComboBox SBMax;
        private ComboBox SBMin;

        private ComboBox ProbeSpMax;
        private ComboBox ProbeSpMin;


        private Utils.UI.comboBox CoolingMin;
        private ComboBox FrostProtect;


        private ComboBox DHWSPMax;
        private ComboBox DHWSPMin;

        private ComboBox DHWHys;

        private ComboBox DHWLegionellaDay;
        private ComboBox DHWLegionellaHour;
        private ComboBox DHWLegionellaDuration;

        private ComboBox ServiceDue;

        TextBlock LabelCooling;


        CheckBox LabelScheduleCoolingEnable;

        private bool _IsSheet = false;

        private Utils.UI.GridBuildRet _grid;

        public Config()
        {
        }

        public Config(bool IsSheet = false)
        {
            _IsSheet = IsSheet;
            InitializeComponent();

        }

        private void CoolingMin_selectionChanged(ComboBox sender, int Idx, string item)
        {

            Env.Dat.max_ac = Idx;
            Env.module.IsfileWriteReq = true;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            if (ParmChanged)
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        Env.Dat.MaxSp = (sbyte)SpMax.SelectedIndex;
                        Env.Dat.MinSp = (sbyte)SpMin.SelectedIndex;

                        Env.Dat.MaxUFHSB = (sbyte)SBMax.SelectedIndex;
                        Env.Dat.MinUFHSB = (sbyte)SBMin.SelectedIndex;

                        Env.Dat.MaxProbeSp = ProbeSpMax.SelectedIndex;
                        Env.Dat.MinProbeSp = ProbeSpMin.SelectedIndex;

                        Env.Dat.MaxFP = (sbyte)FrostProtect.SelectedIndex;

                        Env.Dat.MaxDHWSp = (sbyte)DHWSPMax.SelectedIndex;
                        Env.Dat.MinDHWSp = DHWSPMin.SelectedIndex;
                        Env.Dat.DHWHyst = DHWHys.SelectedIndex;

                        Env.Dat.DHWLegionellaDay = DHWLegionellaDay.SelectedIndex;
                        Env.Dat.DHWLegionellaHour = DHWLegionellaHour.SelectedIndex;
                        Env.Dat.DHWLegionellaDuration = DHWLegionellaDuration.SelectedIndex;

                        Env.Dat.ScheduleSingleSetPoint = (bool)LabelSchedulesingleSP.IsChecked!;

                        Env.Dat.FloorTempProgEnable = (bool)LabelFloorTempEnable.IsChecked!;

                        if (SensorHCForceOff.IsChecked == true)
                            Env.Dat.HeatingOffLineState = Env.OffLineStateDef.ForceOff;
                        else
                            Env.Dat.HeatingOffLineState = Env.OffLineStateDef.FollowReqState;

                        if (SensorDHWForceOff.IsChecked == true)
                            Env.Dat.DHWOffLineState = Env.OffLineStateDef.ForceOff;
                        else
                            Env.Dat.DHWOffLineState = Env.OffLineStateDef.FollowReqState;

                        if (Schedule7Day.IsChecked == true)
                            Env.Dat.Schedule = Env.ScheduleDef.s7Day;
                        else if (Schedule52.IsChecked == true)
                            Env.Dat.Schedule = Env.ScheduleDef.s52Day;
                        else
                            Env.Dat.Schedule = Env.ScheduleDef.s24Hr;

                        Env.Dat.ServiceDueMonth = ServiceDue.SelectedIndex;
                        Env.Dat.ServiceDueEnable = (bool)CheckBoxIsServiceDueEnable.IsChecked!;
                        Env.Dat.ServiceDueUnserviced = (bool)CheckBoxIsServiceDueUnserviced.IsChecked!;

                        Env.Dat.IsDateTimeRemote = (bool)CheckBoxIsDateTimeRemote.IsChecked!;

                        Env.module.IsfileWriteReq = true;

                    }, DispatcherPriority.Normal);

                ZoneSchedule.module.IsfileWriteReq = true;
                Env.module.IsfileWriteReq = true;

            }

            ((Grid)this.Tag!).Children.Remove(this);
        }

        private void CheckBoxorRadioButton_Tapped(object sender, RoutedEventArgs e)
        {
            if (init)
            {
                ParmChanged = true;
            }
        }

        private void ParameterChangedClick(object sender, SelectionChangedEventArgs e)
        {
            if (init)
            {
                ParmChanged = true;
            }
        }


        private void Help_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
