// Stand-in for the Modbus devices on the controller's RS-485 line (IO relay/input modules, zone and aux temperature sensors, PV8 0-10 V output modules, STH01 humidity sensor ...), not the real devices.
//
// dotnet run --project stubs/ModbusDevices -- --port /tmp/ttyDEV [--baud 57600] [--parity none] [--stop 2]
//     [--values values.txt] [--set zone:1:t=21.5 ...] [--gap 20]
//
// Answers the frames Core.ModbusMaster sends: FC03, FC06, FC16 (Modbus RTU CRC) and the FC23 write-read
// with the controller's 0xAAAA + byte-sum checksum (a standard FC23 with CRC is answered with CRC).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace ModbusDevices
{
    public static class Program
    {
        private static Values values;
        private static readonly Dictionary<int, Device> devices = new Dictionary<int, Device>();

        public static int Main(string[] args)
        {
            string port = null, valuesPath = null;
            int baud = 57600, dataBits = 8, gapMs = 20;
            Parity parity = Parity.None;
            StopBits stop = StopBits.Two;       // ModbusMaster default: stopbits code 1 = two stop bits
            var sets = new List<string>();

            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string a = args[i];
                    string Next() { if (i + 1 >= args.Length) throw new ArgumentException(a + " needs a value"); return args[++i]; }
                    switch (a)
                    {
                        case "--port": port = Next(); break;
                        case "--values": valuesPath = Next(); break;
                        case "--set": sets.Add(Next().Replace(':', ' ').Replace('=', ' ')); break;
                        case "--baud":
                            baud = int.Parse(Next());
                            if (baud >= 0 && baud <= 3) baud = new[] { 9600, 19200, 57600, 115200 }[baud];   // the controller's baud codes
                            break;
                        case "--parity": parity = (Parity)Enum.Parse(typeof(Parity), Next(), true); break;
                        case "--stop": stop = Next() == "1" ? StopBits.One : StopBits.Two; break;
                        case "--data": dataBits = int.Parse(Next()); break;
                        case "--gap": gapMs = int.Parse(Next()); break;
                        case "-h":
                        case "--help": Usage(); return 0;
                        default: throw new ArgumentException("unknown argument " + a);
                    }
                }
                if (port == null) throw new ArgumentException("--port is required");
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                Console.Error.WriteLine(e.Message);
                Usage();
                return 2;
            }

            values = new Values(valuesPath, sets);

            var sp = new SerialPort(port, baud, parity, dataBits, stop)
            {
                Handshake = Handshake.None,
                ReadTimeout = Math.Max(1, gapMs),
                WriteTimeout = 1000,
            };
            try
            {
                sp.Open();
                sp.DiscardInBuffer();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"cannot open {port}: {e.Message}");
                return 1;
            }
            Console.WriteLine($"{Now()} stand-in Modbus devices on {port} {baud} {dataBits}{parity.ToString()[0]}{(stop == StopBits.One ? 1 : 2)}, values {(valuesPath ?? "(none)")}, gap {gapMs} ms");
            Console.CancelKeyPress += (s, e) => { try { sp.Close(); } catch { } };

            Run(sp, gapMs);
            return 0;
        }

        private static void Usage()
        {
            Console.WriteLine("usage: ModbusDevices --port <tty> [--baud 57600|0..3] [--parity none|odd|even] [--stop 1|2] [--data 8]");
            Console.WriteLine("                     [--values values.txt] [--set zone:1:t=21.5]... [--gap ms]");
        }

        public static string Now() { return DateTime.Now.ToString("HH:mm:ss.fff"); }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // receive loop: frames are cut by their length from the header; bytes that make no frame are
        // dropped after gap ms of silence
        private static void Run(SerialPort sp, int gapMs)
        {
            var pending = new List<byte>();
            var buf = new byte[256];
            var quiet = Stopwatch.StartNew();

            while (sp.IsOpen)
            {
                int n = 0;
                try
                {
                    n = sp.Read(buf, 0, buf.Length);
                }
                catch (TimeoutException)
                {
                }
                catch (Exception e) when (e is IOException || e is InvalidOperationException || e is OperationCanceledException)
                {
                    Console.WriteLine($"{Now()} port closed: {e.Message}");
                    return;
                }

                if (n > 0)
                {
                    for (int i = 0; i < n; i++) pending.Add(buf[i]);
                    quiet.Restart();
                }
                else if (pending.Count > 0 && quiet.ElapsedMilliseconds >= gapMs)
                {
                    byte[] junk = pending.ToArray();
                    pending.Clear();
                    // a frame of unknown function code: answer the Modbus exception if its CRC is right
                    if (junk.Length >= 4 && RequestLength(junk) < 0 && Crc.Check(junk, junk.Length))
                    {
                        Handle(sp, junk);
                    }
                    else
                    {
                        Console.WriteLine($"{Now()} RX {Hex(junk)}  (incomplete frame dropped after {gapMs} ms silence)");
                    }
                    continue;
                }

                // Modbus RTU delimits a frame by a silence of 3.5 character times, only a few
                // milliseconds at these baud rates; this stub instead cuts frames by the length
                // the header gives, so back-to-back frames are each answered, and it uses the gap,
                // 20 ms by default, only to drop bytes that make no frame.
                while (pending.Count > 0)
                {
                    int len = RequestLength(pending);
                    if (len <= 0 || pending.Count < len) break;
                    byte[] frame = pending.GetRange(0, len).ToArray();
                    pending.RemoveRange(0, len);
                    Handle(sp, frame);
                }
            }
        }

        // length of a request from its header; 0 = need more bytes, -1 = unknown function code
        private static int RequestLength(IList<byte> b)
        {
            if (b.Count < 2) return 0;
            switch (b[1])
            {
                case 1: case 2: case 3: case 4: case 5: case 6: return 8;
                case 15: case 16: return b.Count < 7 ? 0 : 9 + b[6];
                case 23: return b.Count < 11 ? 0 : 13 + b[10];
                default: return -1;
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        private static void Handle(SerialPort sp, byte[] f)
        {
            values.Reload();

            int addr = f[0], fc = f[1];
            bool sum23 = false;
            string bad = null;

            if (fc == 23 && Sum23.Check(f)) sum23 = true;
            else if (Crc.Check(f, f.Length) == false) bad = fc == 23 ? "bad checksum (neither 0xAAAA+sum nor CRC)" : "bad CRC";

            if (devices.TryGetValue(addr, out Device dev) == false)
            {
                dev = new Device(addr);
                devices[addr] = dev;
            }
            string head = $"{Now()} RX {Hex(f)}  ({dev.Name} FC{fc:00}";
            if (bad != null) { Console.WriteLine($"{head}: {bad}, no answer)"); return; }
            if (addr == 0) { Console.WriteLine($"{head}: broadcast, no answer)"); return; }
            if (values.IsSilent(addr)) { Console.WriteLine($"{head}: silent, no answer)"); return; }

            byte[] reply;
            string note = "";
            string stored = null;
            switch (fc)
            {
                case 3:
                    {
                        dev.ApplyKnobs(values);
                        int start = (f[2] << 8) | f[3], qty = (f[4] << 8) | f[5];
                        if (qty < 1 || qty > 125) { reply = Exception(addr, fc, 3); note = "bad quantity"; break; }
                        reply = new byte[5 + 2 * qty];
                        reply[0] = (byte)addr; reply[1] = 3; reply[2] = (byte)(2 * qty);
                        for (int k = 0; k < qty; k++) Put(reply, 3 + 2 * k, dev.Read(start + k, values));
                        Crc.Add(reply);
                        note = $"read {qty} from {start}";
                        break;
                    }
                case 6:
                    {
                        int reg = (f[2] << 8) | f[3], val = (f[4] << 8) | f[5];
                        dev.ApplyKnobs(values);
                        dev.Write(reg, val);
                        stored = dev.Writes();
                        reply = (byte[])f.Clone();          // echo
                        note = $"write {reg}={val}";
                        break;
                    }
                case 16:
                    {
                        int start = (f[2] << 8) | f[3], qty = (f[4] << 8) | f[5], bc = f[6];
                        if (qty < 1 || qty > 123 || bc != 2 * qty) { reply = Exception(addr, fc, 3); note = "bad quantity/byte count"; break; }
                        dev.ApplyKnobs(values);
                        for (int k = 0; k < qty; k++) dev.Write(start + k, (f[7 + 2 * k] << 8) | f[8 + 2 * k]);
                        stored = dev.Writes();
                        reply = new byte[8];
                        Array.Copy(f, reply, 6);
                        Crc.Add(reply);
                        note = $"write {qty} at {start}";
                        break;
                    }
                case 23:
                    {
                        int rStart = (f[2] << 8) | f[3], rQty = (f[4] << 8) | f[5];
                        int wStart = (f[6] << 8) | f[7], wQty = (f[8] << 8) | f[9], bc = f[10];
                        // Standard FC23 checks the write side too, with write quantity 1 to 121
                        // and byte count = 2 × write quantity, and answers exception 3 otherwise;
                        // this stub checks only the read quantity, logs wQty without using it and
                        // writes (bc + 1) / 2 registers, so bc 11 writes 6 registers and bc 0
                        // writes none.
                        if (rQty < 1 || rQty > 125) { reply = Exception(addr, fc, 3); note = "bad read quantity"; break; }
                        // the controller sends byte count = data length and write quantity = length / 2, so an
                        // odd byte count happens (IO module: 11 bytes); the last byte goes to a register's high byte
                        for (int k = 0; k < (bc + 1) / 2; k++)
                        {
                            int hi = f[11 + 2 * k], lo = 2 * k + 1 < bc ? f[12 + 2 * k] : 0;
                            dev.Write(wStart + k, (hi << 8) | lo);
                        }
                        if (bc > 0) stored = dev.Writes();
                        dev.ApplyKnobs(values);     // after the write: a changed file value acts like the device's buttons
                        // the read-start field is the controller's device code (RegDeviceDef); the block read is
                        // the device's answer registers 0..rQty-1
                        int code = dev.DeviceCode;
                        note = $"write {bc} bytes (qty {wQty}) at {wStart}, read {rQty}";
                        if (code >= 0 && rStart != code) note += $", read-start {rStart} is not this device's code {code}";
                        // Standard FC23 reads from the read-start address; when the device has a
                        // code, this stub reads registers 0..rQty-1 whatever read-start says, and
                        // falls back to read-start only for a device without a code.
                        int rBase = code >= 0 ? 0 : rStart;
                        reply = new byte[5 + 2 * rQty];
                        reply[0] = (byte)addr; reply[1] = 23; reply[2] = (byte)(2 * rQty);
                        for (int k = 0; k < rQty; k++) Put(reply, 3 + 2 * k, dev.Read(rBase + k, values));
                        if (sum23) Sum23.Add(reply); else Crc.Add(reply);
                        if (sum23 == false) note += ", CRC";
                        break;
                    }
                default:
                    reply = Exception(addr, fc, 1);
                    note = "unsupported function";
                    break;
            }

            Console.WriteLine($"{head}: {note})");
            try
            {
                sp.Write(reply, 0, reply.Length);
                Console.WriteLine($"{Now()} TX {Hex(reply)}{Readings(dev, fc)}");
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is InvalidOperationException)
            {
                Console.WriteLine($"{Now()} TX failed: {e.Message}");
            }
            if (stored != null) Console.WriteLine($"{Now()}    stored: {stored}");
        }

        // short decode of a sensor answer for the log
        private static string Readings(Device d, int fc)
        {
            if (fc != 3 && fc != 23) return "";
            switch (d.Kind)
            {
                case Kind.Zone:
                case Kind.Aux:
                    {
                        string s = $"  ({d.Name}: t {T(d.Read(1, values))} t2 {T(d.Read(2, values))} type {d.Read(0, values)}";
                        if (d.Kind == Kind.Zone) s += $" sp {(sbyte)(d.Read(5, values) >> 8)} mode {d.Read(5, values) & 0xFF}";
                        return s + ")";
                    }
                case Kind.Io:
                    {
                        int r0 = d.Read(0, values);
                        return $"  ({d.Name}: inputs 0b{Convert.ToString(r0 & 0xFF, 2).PadLeft(8, '0')} probes-flag {r0 >> 8} probe1 {T(d.Read(1, values))})";
                    }
                case Kind.Rh:
                    return $"  ({d.Name}: t {(short)d.Read(0, values) / 100.0:0.00} rh {d.Read(1, values) / 100.0:0.00} dp {(short)d.Read(2, values) / 100.0:0.00})";
                default:
                    return "";
            }
        }

        private static string T(ushort r)
        {
            short t = (short)r;
            return t == 950 ? "open" : t == -50 ? "short" : (t / 10.0).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static byte[] Exception(int addr, int fc, int code)
        {
            var r = new byte[] { (byte)addr, (byte)(fc | 0x80), (byte)code, 0, 0 };
            Crc.Add(r);
            return r;
        }

        private static void Put(byte[] b, int at, ushort v)
        {
            b[at] = (byte)(v >> 8);
            b[at + 1] = (byte)v;
        }

        public static string Hex(byte[] b)
        {
            var sb = new StringBuilder(b.Length * 3);
            for (int i = 0; i < b.Length; i++)
            {
                if (i > 0) sb.Append(' ');
                sb.Append(b[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // Modbus RTU CRC16 (poly 0xA001 reflected, init 0xFFFF), low byte first
    public static class Crc
    {
        public static ushort Calc(byte[] b, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= b[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        public static bool Check(byte[] f, int len)
        {
            if (len < 4) return false;
            ushort c = Calc(f, len - 2);
            return f[len - 2] == (byte)c && f[len - 1] == (byte)(c >> 8);
        }

        // fills the last two bytes
        public static void Add(byte[] f)
        {
            ushort c = Calc(f, f.Length - 2);
            f[f.Length - 2] = (byte)c;
            f[f.Length - 1] = (byte)(c >> 8);
        }
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // the controller's FC23 frame check: 0xAAAA + sum of all bytes before it, high byte first
    public static class Sum23
    {
        public static int Calc(byte[] f, int len)
        {
            int s = 0xAAAA;
            for (int i = 0; i < len; i++) s += f[i];
            return s & 0xFFFF;
        }

        public static bool Check(byte[] f)
        {
            if (f.Length < 4) return false;
            int s = Calc(f, f.Length - 2);
            return f[f.Length - 2] == (byte)(s >> 8) && f[f.Length - 1] == (byte)s;
        }

        public static void Add(byte[] f)
        {
            int s = Calc(f, f.Length - 2);
            f[f.Length - 2] = (byte)(s >> 8);
            f[f.Length - 1] = (byte)s;
        }
    }
}
