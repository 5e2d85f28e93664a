using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using static Core.Zone;
using Avalonia.Media;
using static Utils.UI;

namespace dradetro.UI_UserControls.Home
{
    public partial class System : UserControl
    {
        TextBlock[] Id;
        Button[] Label;
        TextBlock[] Mode;
        TextBlock[] T;
        TextBlock[] SP;
        TextBlock[] RH;
        TextBlock[] DP;
        TextBlock[] StHtSched;
        TextBlock[] StHtCl;
        TextBlock[] Status;
        TextBlock Label_Id;
        TextBlock Label_Label;
        TextBlock Label_Mode;
        TextBlock Label_T;
        TextBlock Label_Sp;
        TextBlock Label_RH;
        TextBlock Label_DP;
        TextBlock Label_ScheduleState;
        TextBlock Label_StHtCl;
        TextBlock Label_Status;

        int BlockLen = 8;   //Max Blocks for Refresh
        int BlockItemsVisible = 8;
        int BlockIdx = 0;   //Current Block
        int RowStart = 8;   // System.axaml grid.row=8
        bool initialized = false;

        //*****************************************************
        //* Constructor()
        //*****************************************************
        public System()
        {
            InitializeComponent();
        }

        //*****************************************************
        //* ZnBlk_BlockIdxIdxChanged()
        //*****************************************************
        private void ZnBlk_BlockIdxIdxChanged(int _Idx, int _BlockItems)
        {
            // Reset BlockIndex;
            BlockIdx = _Idx;
            BlockItemsVisible = _BlockItems;
            PageRefresh();
        }

        //*****************************************************
        //* Zone_Click()
        //*****************************************************
        private void Zone_Click(object sender, RoutedEventArgs e)
        {
            Button control = (Button)sender;
            Core.Zone.ZnIdx = (BlockIdx * BlockLen) + (int)control.Tag;
            MainWindow.BaseGrid.ScreenBuild(new Zone.ZnSetpoint(),0,0);
        }

        //*****************************************************
        // App_Heartbeat()
        //*****************************************************
        private void App_Heartbeat()
        {
            PageRefresh();
        }

        //*****************************************************
        //* Exit_Click()
        //*****************************************************
        private void Exit_Click(object? sender, RoutedEventArgs e)
        {
            Core.Modules.EvHeartbeat -= App_Heartbeat;
            Core.Modules.IsDisableWrite = false;
            ((Grid)this.Tag).Children.Remove(this);
        }
        
        //*****************************************************
        //* Help_Click()
        //*****************************************************
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.BaseGrid.ScreenBuild(new User.Setup.SystemHelp(), 0, 0);
        }

        //*****************************************************
        //* Blk_Click()
        //*****************************************************
        private void Blk_Click(object? sender, RoutedEventArgs e)
        {
            Button control = (Button)sender;
            BlockIdx = int.Parse(control.Tag.ToString());
            PageRefresh();
        }

        //*****************************************************
        //* PageRefresh()
        //*****************************************************
        private void PageRefresh()
        {
            if (initialized)
            {
                initialized = false;
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    for (int i = 0; i < BlockLen; i++)
                    {
                        int ZnIdx = (BlockIdx * BlockLen) + i;

                        Id[i].Text = (ZnIdx + 1).ToString();
                        Label[i].Content = ZonePf[ZnIdx].label;
                        if (!(ZnIdx < Core.Env.Dat.max_zones && ZonePf[ZnIdx].deviceStatus != DeviceStatus.HARDWARE_DISABLED && ZonePf[ZnIdx].deviceStatus != DeviceStatus.Uninitialized) || ZonePf[ZnIdx].deviceStatus == DeviceStatus.Undefined)
                        {
                            if (ZnIdx >= Core.Env.Dat.max_zones)
                            {
                                Id[i].IsVisible = false;
                                Label[i].IsVisible = false;
                                Status[i].IsVisible = false;

                            }
                            else if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.Uninitialized)
                            {
                                Id[i].IsVisible = true;
                                Label[i].IsVisible = true;
                                Status[i].IsVisible = true;
                                Status[i].Text = "Uninitialized";

                            }
                            else if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.HARDWARE_DISABLED)
                            {
                                Id[i].IsVisible = true;
                                Label[i].IsVisible = true;
                                Status[i].IsVisible = true;
                                Status[i].Text = "Deactivated";

                            }
                            else if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.Undefined)
                            {
                                Id[i].IsVisible = true;
                                Label[i].IsVisible = true;
                                Status[i].IsVisible = true;
                                Status[i].Text = "Undefined";
            
                            }
                            else
                            {
                                Id[i].IsVisible = false;
                                Label[i].IsVisible = false;
                                Status[i].IsVisible = false;
                            }
                            Mode[i].IsVisible = false;
                            T[i].IsVisible = false;
                            SP[i].IsVisible = false;
                            RH[i].IsVisible = false;
                            DP[i].IsVisible = false;
                            StHtSched[i].IsVisible = false;
                            StHtCl[i].IsVisible = false;
                        }
                        else
                        {
                            Id[i].IsVisible = true;
                            Label[i].IsVisible = true;
                            Mode[i].IsVisible = true;
                            StHtSched[i].IsVisible = true;
                            Status[i].IsVisible = true;

                            bool DidUse = false;
                            Mode[i].Text = Core.Zone.ZnModeStrGet(ZnIdx, out DidUse);

                            if (DidUse)
                                Mode[i].Foreground = new SolidColorBrush(Colors.Red, 1.0);
                            else
                                Mode[i].Foreground = new SolidColorBrush(Colors.White, 1.0);

                            if (ZonePf[ZnIdx].zSch == true)
                            {
                                StHtSched[i].Text = "ON";
                                StHtSched[i].Foreground = new SolidColorBrush(Colors.Red, 1.0);
                            }
                            else
                            {
                                StHtSched[i].Text = "OFF";
                                StHtSched[i].Foreground = new SolidColorBrush(Colors.White, 1.0);
                            }

                            if (ZonePf[ZnIdx].zHt == true)
                            {
                                StHtCl[i].Text = "Heating";
                                StHtCl[i].Foreground = new SolidColorBrush(Colors.Red, 1.0);
                            }
                            else if (ZonePf[ZnIdx].zCl == true)
                            {
                                StHtCl[i].Text = "Cooling";
                                StHtCl[i].Foreground = new SolidColorBrush(Colors.Navy, 1.0);
                            }
                            else // Added November 03 2023 - For cases when IsValid=false and Status=Comms Error, StHtCl is still visible, and retains display state "Heating" or "Cooling".
                            {
                                StHtCl[i].Text = "";
                                StHtCl[i].Foreground = new SolidColorBrush(Colors.White, 1.0);
                            }
                            if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.DialStat || ZonePf[ZnIdx].deviceStatus == DeviceStatus.SCHED)
                            {
                                if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.DialStat)
                                {
                                    Status[i].Text = "Dial Stat";
                                }
                                else
                                {
                                    Status[i].Text = "SCHED Zone";
                                }
                                T[i].IsVisible = false;
                                StHtCl[i].IsVisible = false;
                                SP[i].IsVisible = false;
                            }
                            else
                            {
                                if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.ERROR_NoComms)
                                {
                                    T[i].IsVisible = false; 
                                    SP[i].IsVisible = false;
                                    RH[i].IsVisible = false;
                                    DP[i].IsVisible = false;
                                    StHtCl[i].IsVisible = false;
                                    Status[i].Text = "Comms Error";
                                }
                                else
                                {
                                    T[i].IsVisible = true;
                                    SP[i].IsVisible = true;
                                    StHtCl[i].IsVisible = true;
                                    Status[i].Text = "√";

                                    TFmt a = Core.Zone.GetRefTFormatted(ZnIdx, true);
                                    T[i].Text = a.TStr;
                                    SP[i].Text = ZonePf[ZnIdx].sp.ToString() + "°C";

                                    if (!Core.RhDewPt.module.IsProductEnabled)
                                    {
                                        RH[i].IsVisible = false;
                                        DP[i].IsVisible = false;
                                    }
                                    else
                                    {
                                        if (Core.RhDewPt.Dat.rh![ZnIdx].IsRhValid && Core.RhDewPt.Dat.rh[ZnIdx].IsRHEnable)
                                        {
                                            RH[i].Text = Core.RhDewPt.Dat.rh[ZnIdx].T.ToString() + "°C";
                                        }
                                        else
                                        {
                                            RH[i].Text = "";
                                        }

                                        if (Core.RhDewPt.Dat.rh[ZnIdx].IsDewPtValid && Core.RhDewPt.Dat.rh[ZnIdx].IsDewPtEnable)
                                        {
                                            DP[i].Text = Core.RhDewPt.Dat.rh[ZnIdx].DewPt.ToString() + "°C";
                                        }
                                        else
                                        {
                                            DP[i].Text = "";
                                        }
                                    }
                                }
                            }

                            if (ZonePf[ZnIdx].deviceStatus == DeviceStatus.Running)
                            {
                                Status[i].Foreground = new SolidColorBrush(Colors.White, 1.0);
                            }
                            else
                            {
                                Status[i].Foreground = new SolidColorBrush(Colors.Red, 1.0);
                            }
                        }
                    }
                }, DispatcherPriority.Normal);
            }
            initialized = true; 
        }

        //*****************************************************
        //* SetMode()
        //*****************************************************
        private void SetMode()
        {
        }
    }
}
