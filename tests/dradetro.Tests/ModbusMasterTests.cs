using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Avalonia.Threading;
using Avalonia.Headless.XUnit;
using Core;
using Xunit;

namespace dradetro.Tests
{
    // a serial line made by socat: the program opens one end, the test the other
    public sealed class PtyPair : IDisposable
    {
        Process socat;
        public string A, B;

        public PtyPair()
        {
            // Eight hex characters keep the link names of parallel tests apart.
            string n = Guid.NewGuid().ToString("N").Substring(0, 8);
            A = "/tmp/dradetro-" + n + "-a";
            B = "/tmp/dradetro-" + n + "-b";
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + A + " pty,raw,echo=0,link=" + B);
            // Waits at most 50 × 50 ms = 2.5 s for both links. It does not fail here; a missing
            // link fails later in Open.
            for (int i = 0; i < 50 && !(File.Exists(A) && File.Exists(B)); i++) Thread.Sleep(50);
        }

        public SerialPort Open()
        {
            // The test's end of the line; reads time out after 50 ms.
            SerialPort p = new SerialPort(B, 57600, Parity.None, 8, StopBits.Two) { ReadTimeout = 50 };
            p.Open();
            return (p);
        }

        public void Dispose()
        {
            // true also kills socat's child processes.
            socat.Kill(true);
            socat.WaitForExit(10000);
        }
    }

    // Core.ModbusMaster polling the RS-485 devices over a serial line; the test answers as the devices
    public class ModbusMasterTests
    {
        static void Start(PtyPair line)
        {
            TestEngine.Start();
            ModbusMaster.portName = line.A;
            // serialTransport is null before the master's first run. The Refresh is then skipped,
            // and only portName carries the line.
            ModbusMaster.serialTransport?.Refresh(ModbusMaster.baudRate, ModbusMaster.parity, ModbusMaster.databits, ModbusMaster.stopbits, line.A, true);
            Env.Dat.max_zones = 1;
            Zone.ZonePf[0].Type = Zone.ZnTypeDef.RAD;
            Zone.ZonePf[0].SrcType = Zone.ZnSensorTypeDef.Digital;
        }

        // the FC23 reply of a device: address, 23, byte count, data, checksum 0xAAAA + sum (high byte first)
        internal static byte[] Fc23Reply(byte addr, byte[] dat)
        {
            byte[] r = new byte[5 + dat.Length];
            r[0] = addr;
            r[1] = 23;
            r[2] = (byte)dat.Length;
            Array.Copy(dat, 0, r, 3, dat.Length);
            int ck = 0xAAAA;
            // Sums every byte before the two checksum bytes. For 61, 23, 0 this is 0xAAAA + 84 =
            // 0xAAFE, sent as 0xAA then 0xFE; bits above 16 are dropped.
            for (int i = 0; i < r.Length - 2; i++) ck += r[i];
            r[r.Length - 2] = (byte)(ck >> 8);
            r[r.Length - 1] = (byte)ck;
            return (r);
        }

        // a zone sensor's reading: type, ch1/ch2 in tenths, ch1/ch2 in degrees, and the set point and mode
        // the master wrote to it (request data bytes 7 and 8), as a sensor nobody touched gives them back
        static byte[] ZoneSensor(byte[] req, int t)
        {
            // Tenths go high byte first: 18 gives 180, as 0 then 180. The request's data starts at
            // byte 11, so bytes 7 and 8 are frame bytes 18 and 19.
            return (new byte[] { 0, 0, (byte)((t * 10) >> 8), (byte)(t * 10), 0, 0, 0, (byte)t, 0, 0, req[11 + 7], req[11 + 8] });
        }

        // runs the engine for up to 8 s; each frame the master sends is handed to answer, which may reply
        internal static List<byte[]> Run(SerialPort dev, Func<byte[], byte[]> answer, Func<bool> done)
        {
            List<byte[]> frames = new List<byte[]>();
            List<byte> rx = new List<byte>();
            // done is checked before each pass, so the loop stops as soon as it holds. If it never
            // holds, the loop ends after 150 passes and the asserts report it.
            for (int i = 0; i < 150 && !done(); i++)
            {
                TestEngine.Second();
                Thread.Sleep(100);
                Dispatcher.UIThread.RunJobs();
                while (dev.BytesToRead > 0) rx.Add((byte)dev.ReadByte());
                // An FC23 request is a 13-byte frame plus rx[10] data bytes; 12 data bytes make
                // 25. The loop takes every complete frame in the buffer, and a partial one waits
                // for the next pass.
                while (rx.Count >= 13 && rx[1] == 23 && rx.Count >= 13 + rx[10])
                {
                    byte[] f = rx.GetRange(0, 13 + rx[10]).ToArray();
                    rx.RemoveRange(0, f.Length);
                    frames.Add(f);
                    byte[] r = answer(f);
                    if (r != null) dev.Write(r, 0, r.Length);
                }
                // Bytes that do not start an FC23 frame are dropped, so the parser cannot stall on
                // them.
                if (rx.Count >= 2 && rx[1] != 23) rx.Clear();
            }
            return (frames);
        }

        [AvaloniaFact]
        public void ZoneSensorReadingReachesZoneAndDemandDrivesIoRelay()
        {
            using PtyPair line = new PtyPair();
            Start(line);
            ModbusMaster.devices[(int)ModbusMaster.DeviceDef.Modbus2].Build();
            // The relay is configured before Modbus1 is built, as zone 0's heating relay at index
            // 2 of module 0.
            Relay.cfg.RelayType[0, 2, 0] = Relay.RelayTypeDef.Zone;
            Relay.cfg.RelayFlag[0, 2, 0] = (byte)Relay.RelayTypeZoneDef.Ht;
            Relay.cfg.RelayIdxP[0, 2, 0] = 0;
            ModbusMaster.devices[(int)ModbusMaster.DeviceDef.Modbus1].Build();
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.AllHeatingON);
            using SerialPort dev = line.Open();

            // a warm room: no demand, the relay stays off; then a cold one: demand, the relay closes
            bool relayOn = false;
            int t = 25;
            // Address 61 is answered as the zone sensor and 31 as the IO module; any other address
            // gets no reply.
            Func<byte[], byte[]> devices = f =>
            {
                if (f[0] == 61) return (Fc23Reply(61, ZoneSensor(f, t)));
                if (f[0] == 31)
                {
                    // Frame byte 12 is request data byte 1; this test takes bit 0x04 as the relay
                    // configured at index 2.
                    relayOn = (f[12] & 0x04) != 0;
                    return (Fc23Reply(31, new byte[18]));
                }
                return (null);
            };
            Run(dev, devices, () => Zone.T.Ch.T[0, 0] == 25 && !Zone.ZonePf[0].zHt && !relayOn);
            Assert.False(relayOn);
            // The lambda reads t when it runs, so later replies give 18.
            t = 18;
            Run(dev, devices, () => relayOn);

            Assert.Equal(18, Zone.T.Ch.T[0, 0]);
            Assert.Equal(180, Zone.T.Ch.ChT10Deg[0, 0]);
            Assert.True(ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor.IsComms(0));
            Assert.True(Zone.ZonePf[0].zHt);
            Assert.True(relayOn);
        }

        [AvaloniaFact]
        public void SilentZoneSensorGoesOutOfComms()
        {
            using PtyPair line = new PtyPair();
            Start(line);
            ModbusMaster.devices[(int)ModbusMaster.DeviceDef.Modbus2].Build();
            using SerialPort dev = line.Open();
            ModbusMaster.DeviceMonitor monitor = ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor;

            int answered = 0;
            // Only the first frame is answered, enough to bring comms up once.
            Run(dev, f => answered++ == 0 ? Fc23Reply(61, ZoneSensor(f, 20)) : null, () => answered > 0 && monitor.IsComms(0));
            Assert.True(monitor.IsComms(0));

            // From here on the sensor stays silent until the monitor drops it.
            Run(dev, f => null, () => !monitor.IsComms(0));
            Assert.False(monitor.IsComms(0));
            Assert.True(monitor.ErrCnt(0) > 0);
            // One more engine second carries the monitor's state into the zone.
            TestEngine.Second();
            Assert.False(Zone.ZonePf[0].IsValidComms);
        }
    }
}
