/*
 * Saves and loads the relay configuration of every IO module in one fixed order shared by both
 * directions. For each module it handles the module type, label, virtual flag and interface
 * fields. Then come each relay's label and timer settings, followed by its table of relay links,
 * and then the second-fix device, network device and probe tables. Two global install flags close
 * the file. The layout depends on IO.MaxModule, MaxRelay, MaxRelayDevices, Max_2dnFixNetWorkDevice
 * and the five probe slots, so changing any of them makes older files read into the wrong fields.
 */
using System;
using Utils;

namespace Core
{
    public partial class Relay
    {
        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // serialises the relay configuration (cfg, without the run-time RelayCtrlState) and the 2nd fix tables
        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                // Writing fills a fresh 300000-byte scratch buffer, which must hold everything the
                // loops write.
                buf = new byte[300000];
            }

            int ptr = 0;

            for (int m = 0; m < IO.MaxModule; m++)
            {
                // The enum goes through the byte overload, and the returned value is assigned
                // back.
                cfg.IOModuleType[m] = (Device.Id_IO)File.BufIO(ref buf, ref ptr, dir, (byte)cfg.IOModuleType[m]);
                File.BufIO(ref buf, ref ptr, dir, ref cfg.IOLabel[m]);
                File.BufIO(ref buf, ref ptr, dir, ref cfg.Virtual[m]);
                File.BufIO(ref buf, ref ptr, dir, ref Interface[m].Comment);
                File.BufIO(ref buf, ref ptr, dir, ref Interface[m].Relay);
                File.BufIO(ref buf, ref ptr, dir, ref Interface[m].Image);

                for (int x = 0; x < MaxRelay; x++)
                {
                    File.BufIO(ref buf, ref ptr, dir, ref cfg.RelayLabel[m, x]);
                    File.BufIO(ref buf, ref ptr, dir, ref cfg.Tmr[m, x].TmrOn);
                    File.BufIO(ref buf, ref ptr, dir, ref cfg.Tmr[m, x].TmrOff);
                    File.BufIO(ref buf, ref ptr, dir, ref cfg.Tmr[m, x].Cycle);
                    File.BufIO(ref buf, ref ptr, dir, ref cfg.Tmr[m, x].CycleDuration);
                    File.BufIO(ref buf, ref ptr, dir, ref cfg.Tmr[m, x].CycleInterval);
                    File.BufIO(ref buf, ref ptr, dir, ref cfg.Tmr[m, x].FlushEnable);
                    File.BufIO(ref buf, ref ptr, dir, ref cfg.Tmr[m, x].FlushStartHr);
                    File.BufIO(ref buf, ref ptr, dir, ref cfg.Tmr[m, x].FlushStartMin);
                    File.BufIO(ref buf, ref ptr, dir, ref cfg.Tmr[m, x].FlushDuration);

                    // Each relay's link table also has MaxRelay entries, so a module holds
                    // MaxRelay squared link entries of four fields each; with 10 relays that is
                    // 100 entries.
                    for (int c = 0; c < MaxRelay; c++)
                    {
                        cfg.RelayType[m, x, c] = (RelayTypeDef)File.BufIO(ref buf, ref ptr, dir, (byte)cfg.RelayType[m, x, c]);
                        File.BufIO(ref buf, ref ptr, dir, ref cfg.RelayFlag[m, x, c]);
                        File.BufIO(ref buf, ref ptr, dir, ref cfg.RelayIdx[m, x, c]);
                        File.BufIO(ref buf, ref ptr, dir, ref cfg.RelayIdxP[m, x, c]);
                    }
                }

                for (int d = 0; d < MaxRelayDevices; d++)
                {
                    File.BufIO(ref buf, ref ptr, dir, ref _2dnFix[m, d].RlyIdx);
                    File.BufIO(ref buf, ref ptr, dir, ref _2dnFix[m, d].DeviceIdx);
                }

                for (int i = 0; i < Max_2dnFixNetWorkDevice; i++)
                {
                    File.BufIO(ref buf, ref ptr, dir, ref _2dnFixNetWorkDevice[m, i].DevTypeIdx);
                    File.BufIO(ref buf, ref ptr, dir, ref _2dnFixNetWorkDevice[m, i].comment);
                }

                // The probe count is the literal 5 here and must match the second dimension of
                // _2dnFixProbe.
                for (int i = 0; i < 5; i++)
                {
                    File.BufIO(ref buf, ref ptr, dir, ref _2dnFixProbe[m, i].comment);
                    File.BufIO(ref buf, ref ptr, dir, ref _2dnFixProbe[m, i].ProbeOn);
                }
            }

            // Written once, after all modules.
            File.BufIO(ref buf, ref ptr, dir, ref cfg.EnableBasicInstallExtList);
            File.BufIO(ref buf, ref ptr, dir, ref cfg.EnableAdvInstallIncBasicInstall);

            // The returned array holds the bytes used plus one more.
            byte[] result = new byte[ptr + 1];
            Array.Copy(buf, result, result.Length);
            return (result);
        }
    }
}
