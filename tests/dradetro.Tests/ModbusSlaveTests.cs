using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Avalonia.Headless.XUnit;
using Core;
using Xunit;

namespace dradetro.Tests
{
    // Core.ModbusSlave answering a building management system over a serial line; the test is the BMS master
    public class ModbusSlaveTests
    {
        // Modbus RTU CRC16 (poly 0xA001, init 0xFFFF), low byte first
        static byte[] WithCrc(params byte[] f)
        {
            // Every frame the tests send or expect goes through here. A wrong byte order or
            // polynomial makes the slave drop every request, which looks the same as the bad-CRC
            // case.
            ushort crc = 0xFFFF;
            foreach (byte b in f)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            byte[] r = new byte[f.Length + 2];
            Array.Copy(f, r, f.Length);
            r[f.Length] = (byte)crc;
            r[f.Length + 1] = (byte)(crc >> 8);
            return (r);
        }

        // sends a request and runs the engine until the slave's reply of len bytes is in (null if none)
        static byte[] Ask(SerialPort bms, byte[] req, int len)
        {
            bms.Write(req, 0, req.Length);
            List<byte> rx = new List<byte>();
            // Gives the slave at most 15 engine seconds, 100 ms apart. The loop ends as soon as
            // len bytes have arrived.
            for (int i = 0; i < 15 && rx.Count < len; i++)
            {
                TestEngine.Second();
                Thread.Sleep(100);
                while (bms.BytesToRead > 0) rx.Add((byte)bms.ReadByte());
            }
            // Bytes beyond len are dropped. A short reply counts as no reply.
            return (rx.Count >= len ? rx.GetRange(0, len).ToArray() : null);
        }

        [AvaloniaFact]
        public void SlaveAnswersReadsRefusesBadCrcAndAppliesModeWrite()
        {
            using PtyPair line = new PtyPair();
            TestEngine.Start();
            ModbusSlave.portName = line.A;
            ModbusSlave.SlaAddr = 1;
            ModbusSlave.EnableCRC = true;
            // With no transport yet, the ?. skips the refresh, and portName is already set for
            // whatever opens the port.
            ModbusSlave.serialTransport?.Refresh(ModbusSlave.baudRate, ModbusSlave.parity, ModbusSlave.databits, ModbusSlave.stopbits, line.A, true);
            Env.Dat.max_zones = 1;
            Zone.ZonePf[0].Type = Zone.ZnTypeDef.RAD;
            Zone.ZonePf[0].SrcType = Zone.ZnSensorTypeDef.Digital;
            Zone.T.Ch.T[0, 0] = 19;
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.AllHeatingON);
            TestEngine.Second();
            Zone.ZonePf[0].sp = 22;
            TestEngine.Second();
            using SerialPort bms = line.Open();

            // zone 1 temperature (register 100) and set point (101)
            Assert.Equal(WithCrc(1, 3, 2, 0, 19), Ask(bms, WithCrc(1, 3, 0, 100, 0, 1), 7));
            // The request is slave 1, function 3, start 100, count 1, which is 8 bytes with CRC.
            // The reply is 1, 3, byte count 2, value 0 then 22, which is 7 bytes with CRC.
            Assert.Equal(WithCrc(1, 3, 2, 0, 22), Ask(bms, WithCrc(1, 3, 0, 101, 0, 1), 7));

            // a frame with a bad CRC gets no answer
            byte[] bad = WithCrc(1, 3, 0, 100, 0, 1);
            // Index 7 is the CRC high byte of the 8-byte frame. Flipping all of its bits always
            // breaks the check.
            bad[7] ^= 0xFF;
            Assert.Null(Ask(bms, bad, 7));

            // master mode (register 1) written: echoed, then applied by the engine
            byte[] write = WithCrc(1, 6, 0, 1, 0, (byte)ZoneSchedule.ModeDef.AllHeatingOff);
            // Function 6 answers with an exact copy of the 8-byte request.
            Assert.Equal(write, Ask(bms, write, 8));
            // The mode is checked only after a further engine second, where the written value is
            // applied.
            TestEngine.Second();
            Assert.Equal(ZoneSchedule.ModeDef.AllHeatingOff, ZoneSchedule.Mode);
        }
    }
}
