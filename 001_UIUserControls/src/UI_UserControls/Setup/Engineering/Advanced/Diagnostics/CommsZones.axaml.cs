using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Core;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Diagnostics
{
    public partial class CommsZones : UserControl
    {
        TextBlock[] HdrId;
        TextBlock[] HdrZnLabel;
        TextBlock[] HdrZnType;
        TextBlock[] HdrZnSrcType;
        TextBlock[] HdrZnStatus;

        TextBlock[] Id;
        TextBlock[] ZnLabel;
        TextBlock[] ZnType;
        TextBlock[] ZnSrcType;
        TextBlock[] ZnStatus;
#pragma warning disable CS8618
#pragma warning disable CS0108
        int MaxCol = 2;
        public CommsZones()
        {
            InitializeComponent();
        }

        private async void App_HeartbeatAsync()
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                Refresh();
            }, DispatcherPriority.Normal);
        }

        private void Refresh()
        {
            try
            {
                bool state = true;

                if (Env.Dat.max_zones < Core.Zone.MaxZones / 2)
                {
                    state = false;
                }

                HdrId[1].IsVisible = state;
                HdrZnLabel[1].IsVisible = state;
                HdrZnType[1].IsVisible = state;
                HdrZnSrcType[1].IsVisible = state;
                HdrZnStatus[1].IsVisible = state;

                for (int i = 0; i < Core.Zone.MaxZones; i++)
                {
                    bool watt = false;
                    if (i >= Env.Dat.max_zones)
                    {
                        Id[i].IsVisible = false;
                        ZnLabel[i].IsVisible = false;
                        ZnType[i].IsVisible = false;
                        ZnSrcType[i].IsVisible = false;
                        ZnStatus[i].IsVisible = false;
                    }
                    else
                    {
                        Id[i].IsVisible = true;
                        ZnLabel[i].IsVisible = true;
                        ZnType[i].IsVisible = true;
                        ZnSrcType[i].IsVisible = true;
                        ZnStatus[i].IsVisible = true;
                        string Sadr = "";
                        if (Core.Zone.ZonePf[i].SrcType == Core.Zone.ZnSensorTypeDef.AntaraModbusTcp)
                        {
                            watt = ModbusMaster.devices[2].monitor.IsComms(i);
                        }
                        if (Core.Zone.ZonePf[i].SrcType == Core.Zone.ZnSensorTypeDef.LocalModbus)
                        {
                            watt = ModbusMaster.devices[(int)ModbusMaster.RegDeviceDef.LocalSensor].monitor.IsComms((int)(Core.Zone.ZonePf[i].SrcZnIORef));
                            Sadr = $"[{(Core.Zone.ZonePf[i].SrcZnIORef + 1).ToString()}/{(Core.Zone.ZonePf[i].SrcZnIOPortRef + 1).ToString()}]";
                        }
                        if ((watt))
                        {
                            ZnStatus[i].Text = "√" + Sadr;
                        }
                        else
                        {
                            ZnStatus[i].Text = "x" + Sadr;
                        }
                    }
                }
            }
            catch { }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Core.Modules.EvHeartbeat -= App_HeartbeatAsync;

            AvaloniaList<Control> ContentCollection = ((Grid)(this.Tag)).Children;
            ContentCollection.Remove(this);
        }
    }
}
