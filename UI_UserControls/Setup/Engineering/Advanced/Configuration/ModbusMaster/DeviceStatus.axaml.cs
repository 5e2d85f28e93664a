/*
 * Lists the command registers bound to one chosen Modbus master device type and shows their live
 * link status and error counts. The constructor builds a button for each device type, two header
 * column sets and 32 row slots, loads the first device and subscribes to MasterXmitEv. Load fills
 * the rows with the commands whose Device matches. Each transmit event then refreshes status and
 * error counts for the filled rows on the UI thread. Exit_Click unsubscribes and removes the
 * control from its parent grid.
 */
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

		/// <summary>
		/// MaxDevice is the number of row slots, split evenly across MaxCol columns, so 32 / 2
		/// gives 16 rows per column.
		/// </summary>
		int MaxDevice = 32, MaxCol = 2;
		TextBlock bootDt;
		Core.ModbusMaster.RegDeviceDef selectedDevice;

		/// <summary>
		/// Index into both DeviceList and Device. It starts at 0, so the constructor shows the
		/// first listed device.
		/// </summary>
		int DeviceIdx;

		public DeviceStatus()
		{
			InitializeComponent();

			// a button per device (picks the device shown), then MaxCol columns of command rows under two-line headers
			DeviceList = new List<string>();
			// The list runs from the enum value i_IO_R16_R10i8 up to devices.Length. Names come
			// from ToString and are turned back into enum values with GetDevice.
			for (int i = (int)Core.ModbusMaster.RegDeviceDef.i_IO_R16_R10i8; i < Core.ModbusMaster.devices.Length; i++)
			{
				DeviceList.Add(((Core.ModbusMaster.RegDeviceDef)i).ToString());
			}
			Device = new Button[DeviceList.Count];
			for (int i = 0; i < DeviceList.Count; i++)
			{
				// Buttons sit five to a row, 9 grid columns apart, with rows two apart. For
				// example, i = 7 lands at row 3, column 20. Device_Click reads the Tag back as an
				// int index.
				Device[i] = Utils.UI.Button(1 + (i / 5) * 2, 2 + (i % 5) * 9, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, DeviceList[i], i);
				Device[i].Width = 170;
				Device[i].Click += Device_Click;
			}

			string[] hdr = new string[] { "IBase", "ISetup", "IHdr" };
			string[] theme = new string[] { "IBase", "ISetup", "IStd" };
			HdrRegId = new TextBlock[MaxCol];
			HdrRegIdL2 = new TextBlock[MaxCol];
			HdrSlaAddr = new TextBlock[MaxCol];
			HdrSlaAddrL2 = new TextBlock[MaxCol];
			HdrDevIdx = new TextBlock[MaxCol];
			HdrDevIdxL2 = new TextBlock[MaxCol];
			HdrStatus = new TextBlock[MaxCol];
			HdrErrCnt = new TextBlock[MaxCol];
			HdrErrCntL2 = new TextBlock[MaxCol];
			for (int c = 0; c < MaxCol; c++)
			{
				// Header sets start at grid columns 2 and 24.
				int col = 2 + c * 22;
				HdrRegId[c] = Utils.UI.TextBlock(6, col, BaseGrid, hdr, "Reg", 1, 3, 60);
				HdrRegIdL2[c] = Utils.UI.TextBlock(7, col, BaseGrid, hdr, "Idx", 1, 3, 60);
				HdrSlaAddr[c] = Utils.UI.TextBlock(6, col + 3, BaseGrid, hdr, "Sla", 1, 3, 60);
				HdrSlaAddrL2[c] = Utils.UI.TextBlock(7, col + 3, BaseGrid, hdr, "Addr", 1, 3, 60);
				HdrDevIdx[c] = Utils.UI.TextBlock(6, col + 6, BaseGrid, hdr, "Dev", 1, 4, 80);
				HdrDevIdxL2[c] = Utils.UI.TextBlock(7, col + 6, BaseGrid, hdr, "Idx", 1, 4, 80);
				HdrStatus[c] = Utils.UI.TextBlock(6, col + 10, BaseGrid, hdr, "Status", 1, 4, 80);
				HdrErrCnt[c] = Utils.UI.TextBlock(6, col + 14, BaseGrid, hdr, "Err", 1, 3, 60);
				HdrErrCntL2[c] = Utils.UI.TextBlock(7, col + 14, BaseGrid, hdr, "Cnt", 1, 3, 60);
			}

			RegId = new TextBlock[MaxDevice];
			SlaAddr = new TextBlock[MaxDevice];
			DevIdx = new TextBlock[MaxDevice];
			Status = new TextBlock[MaxDevice];
			ErrCnt = new TextBlock[MaxDevice];
			for (int i = 0; i < MaxDevice; i++)
			{
				// Slots 0–15 fill rows 8–23 at column 2, and slots 16–31 fill the same rows at
				// column 24. For example, i = 17 gives column 24, row 9.
				int col = 2 + (i / (MaxDevice / MaxCol)) * 22;
				int row = 8 + i % (MaxDevice / MaxCol);
				// ".." marks a slot that Load has not filled, and the transmit handler skips such
				// rows.
				RegId[i] = Utils.UI.TextBlock(row, col, BaseGrid, theme, "..", 1, 3, 60);
				SlaAddr[i] = Utils.UI.TextBlock(row, col + 3, BaseGrid, theme, "", 1, 3, 60);
				DevIdx[i] = Utils.UI.TextBlock(row, col + 6, BaseGrid, theme, "", 1, 4, 80);
				Status[i] = Utils.UI.TextBlock(row, col + 10, BaseGrid, theme, "", 1, 4, 80);
				ErrCnt[i] = Utils.UI.TextBlock(row, col + 14, BaseGrid, theme, "", 1, 3, 60);
			}

			this.selectedDevice = Core.ModbusMaster.GetDevice(DeviceList[this.DeviceIdx]);
			Load(this.selectedDevice);
			// Exit_Click removes this subscription.
			Core.ModbusMaster.MasterXmitEv += ModbusMaster_MasterXmitEv;
		}

		private void ResetErrs_Click(object sender, RoutedEventArgs e)
		{
		    // Calls ErrCntClr on the selected device's monitor once for each command bound to that
		    // device. If no command matches, it makes no call.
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
			// Narrows the master's scheduling filter to this device. Exit_Click sets SchFilter
			// back to Off.
			Core.ModbusMaster.SchFilterDev = this.selectedDevice;
			Load(this.selectedDevice);
		}

		/// <summary>
		/// Load takes its button highlight from DeviceIdx, which this handler leaves unchanged.
		/// </summary>
		private void Devices_BlockIdxIdxChanged(int Idx)
		{
			Load(Core.ModbusMaster.GetDevice(DeviceList[Idx]));
		}

		private async void ModbusMaster_MasterXmitEv(byte[] buf, byte[] Dat, int CmdIdx)
		{
			// Every control access in this handler runs inside the UI-thread dispatch.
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
							// RegId holds the one-based command index written by Load, so "5"
							// gives Cmd index 4.
							int j = int.Parse(si) - 1;

							// The row turns orange when its command index equals the Idx of the
							// command just transmitted, and black otherwise.
							if (idx == j)
							{
								Status[i].Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.DarkOrange);
							}
							else
							{
								Status[i].Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Black);
							}

							// Link state and error count are read from the selected device's
							// monitor, keyed by the row command's Idx.
							if (Core.ModbusMaster.devices[(int)this.selectedDevice].monitor.IsComms(Core.ModbusMaster.Cmd[j].Idx))
							{
								Status[i].Text = "√";
							}
							else
							{
								Status[i].Text = "x";
							}
							ErrCnt[i].Text = Core.ModbusMaster.devices[(int)this.selectedDevice].monitor.ErrCnt(Core.ModbusMaster.Cmd[j].Idx).ToString();
						}
					}
					catch
					{
						// Any exception in a row, such as a parse failure, marks that row "E" and
						// moves on to the next.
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

			// Counts the matching commands. Only the first MaxDevice of them get a slot.
			int found = 0;
			for (int i = 0; i < Core.ModbusMaster.RegsMax; i++)
			{
				if (Core.ModbusMaster.Cmd[i].Device == device)
				{
					if (found < MaxDevice)
					{
						// Displayed one-based, so command index 4 shows as "5".
						RegId[found].Text = (i + 1).ToString();
						RegId[found].IsVisible = true;
						SlaAddr[found].Text = Core.ModbusMaster.SlaAddr(i).ToString();
						SlaAddr[found].IsVisible = true;
						DevIdx[found].IsVisible = true;
						DevIdx[found].Text = Core.ModbusMaster.Designator(i);
						Status[found].IsVisible = true;
						ErrCnt[found].IsVisible = true;

						// Disabled commands show "-". Enabled ones stay blank until the first
						// transmit event fills them.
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
			// With 15 or fewer rows the second header set is hidden. With 16 or more it is shown.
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

			// Hides the slots left unused by this device.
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
			// Unsubscribing first stops transmit events from reaching a control that is being
			// removed. Tag is expected to hold the parent Grid.
			Core.ModbusMaster.MasterXmitEv -= ModbusMaster_MasterXmitEv;
			//----- RESTORE PARENT WINDOW -----
			(Tag as Grid).Children.Remove(this);
		}
	}
}
