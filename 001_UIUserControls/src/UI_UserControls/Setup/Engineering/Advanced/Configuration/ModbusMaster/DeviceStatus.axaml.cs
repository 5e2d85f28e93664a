using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.ModbusMaster
{
	public partial class DeviceStatus : UserControl
	{
		TextBlock[] HdrRegId, HdrRegIdL2;
		TextBlock[] HdrSlaAddr, HdrSlaAddrL2;
		TextBlock[] HdrDevIdx, HdrDevIdxL2;
		TextBlock[] HdrStatus;
		TextBlock[] HdrErrCnt, HdrErrCntL2;

        TextBlock[] RegId, SlaAddr, DevIdx, Status, ErrCnt;
		Button[] Device;
		List<string> DeviceList;

		int MaxDevice = 32, MaxCol = 2;
		TextBlock bootDt;
		Core.ModbusMaster.RegDeviceDef selectedDevice;

		int DeviceIdx;

		public DeviceStatus()
		{
			InitializeComponent();
		}

		private void ResetErrs_Click(object sender, RoutedEventArgs e)
		{
		    for (int i = 0; i < Core.ModbusMaster.RegsMax; i++)
			{
				if (Core.ModbusMaster.Cmd[i].Device == this.selectedDevice)
				{
					Core.ModbusMaster.devices[(int)this.selectedDevice].monitor.ErrCntClr();
				}
		    }
		}

		private void Device_Click(object sender, RoutedEventArgs e)
		{
			this.DeviceIdx = (int)(sender as Button).Tag;
			this.selectedDevice = Core.ModbusMaster.GetDevice(DeviceList[this.DeviceIdx]);
			Core.ModbusMaster.SchFilterDev = this.selectedDevice;
			Load(this.selectedDevice);
		}

		private void Devices_BlockIdxIdxChanged(int Idx)
		{
			Load(Core.ModbusMaster.GetDevice(DeviceList[Idx]));
		}

		private async void ModbusMaster_MasterXmitEv(byte[] buf, byte[] Dat, int CmdIdx)
		{
			await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
			{
				int idx = Core.ModbusMaster.Cmd[CmdIdx].Idx;

				for (int i = 0; i < MaxDevice; i++)
				{
					try
					{
						string si = RegId[i].Text;

						if (si != "..")
						{
							int j = int.Parse(si) - 1;

							if (idx == j)
							{
								Status[i].Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.DarkOrange);
							}
							else
							{
								Status[i].Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Black);
							}

							if (Core.ModbusMaster.devices[(int)this.selectedDevice].monitor.IsComms(i))
							{
								Status[i].Text = "√";
							}
							else
							{
								Status[i].Text = "x";
							}
							ErrCnt[i].Text = Core.ModbusMaster.devices[(int)this.selectedDevice].monitor.ErrCnt(i).ToString();
						}
					}
					catch
					{
						Status[i].Text = "E";
					}
				}
			});
		}

		private void Load(Core.ModbusMaster.RegDeviceDef device)
		{
			for (int i = 0; i < DeviceList.Count; i++)
			{
				if (i == this.DeviceIdx)
				{
					Device[i].Background = Avalonia.Media.Brushes.DarkOrange;
				}
				else
				{
					Device[i].Background = Avalonia.Media.Brushes.Gray;
				}
			}

			int found = 0;
			for (int i = 0; i < Core.ModbusMaster.RegsMax; i++)
			{
				if (Core.ModbusMaster.Cmd[i].Device == device)
				{
					if (found < MaxDevice)
					{
						RegId[found].Text = (i + 1).ToString();
						RegId[found].IsVisible = true;
						SlaAddr[found].Text = Core.ModbusMaster.SlaAddr(i).ToString();
						SlaAddr[found].IsVisible = true;
						DevIdx[found].IsVisible = true;
						DevIdx[found].Text = Core.ModbusMaster.Designator(i);
						Status[found].IsVisible = true;
						ErrCnt[found].IsVisible = true;

						if (!Core.ModbusMaster.Cmd[i].Enable)
						{
							Status[found].Text = "-";
							ErrCnt[found].Text = "";
						}
						else
						{
							Status[found].Text = "";
							ErrCnt[found].Text = "";
						}

						found++;
					}
				}
			}

			// second set of headers
			int col = 1;
			if (found < MaxDevice / MaxCol)
			{
				HdrRegId[col].IsVisible = false;
				HdrSlaAddr[col].IsVisible = false;
				HdrDevIdx[col].IsVisible = false;
				HdrRegIdL2[col].IsVisible = false;
				HdrSlaAddrL2[col].IsVisible = false;
				HdrDevIdxL2[col].IsVisible = false;
				HdrStatus[col].IsVisible = false;
				HdrErrCnt[col].IsVisible = false;
				HdrErrCntL2[col].IsVisible = false;
			}
			else
			{
				HdrRegId[col].IsVisible = true;
				HdrSlaAddr[col].IsVisible = true;
				HdrDevIdx[col].IsVisible = true;
				HdrRegIdL2[col].IsVisible = true;
				HdrSlaAddrL2[col].IsVisible = true;
				HdrDevIdxL2[col].IsVisible = true;
				HdrStatus[col].IsVisible = true;
				HdrErrCnt[col].IsVisible = true;
				HdrErrCntL2[col].IsVisible = true;
			}

			for (int i = found; i < MaxDevice; i++)
			{
				RegId[i].IsVisible = false;
				SlaAddr[i].IsVisible = false;
				DevIdx[i].IsVisible = false;
				Status[i].IsVisible = false;
				ErrCnt[i].IsVisible = false;
			}
		}

		private void Exit_Click(object sender, RoutedEventArgs e)
		{
            Core.ModbusMaster.SchFilter = Core.ModbusMaster.SchFilterDef.Off;
			Core.ModbusMaster.MasterXmitEv -= ModbusMaster_MasterXmitEv;
			//----- RESTORE PARENT WINDOW -----
			(Tag as Grid).Children.Remove(this);
		}
	}
}
