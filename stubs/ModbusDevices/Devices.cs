// Stand-in for the Modbus devices on the controller's RS-485 line (IO relay/input modules, zone and aux temperature sensors, PV8 0-10 V output modules, STH01 humidity sensor ...), not the real devices.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ModbusDevices
{
    // what sits at a slave address, by the address ranges of Core.ModbusMaster
    // (SlaAddr = DeviceSlaAddrBase + Idx + 1)
    public enum Kind
    {
        None,       // address 0 (broadcast)
        Rh,         // RH_STH01, base 0 -> 1..30
        Io,         // i_IO_R16_R10i8, base 30 -> 31..40
        Pv,         // i_PV8, base 40 -> 41..50
        Aux,        // i_AuxSr_cc764, base 50 -> 51..60
        Zone,       // i_ZnSr_cc764_cc765, base 60 -> 61..100
        Other,      // 101..247: cc200hv5 (base 100), VRF gateways (base 110): plain register store
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // The tester's values: values file lines (re-read on every frame) after the --set lines.
    // Kept as "kind n key" -> value text, e.g. "zone 1 t" -> "21.5", "io 2 input 3" -> "on".
    public class Values
    {
        private readonly string path;
        private readonly List<string> setLines;
        private string lastText;
        private bool lastMissing;
        private Dictionary<string, string> map = new Dictionary<string, string>();
        private HashSet<int> silent = new HashSet<int>();

        public Values(string path, List<string> setLines)
        {
            this.path = path;
            this.setLines = setLines;
            Reload();
        }

        // re-reads the file; parses only when its text changed (errors are printed once)
        public void Reload()
        {
            string text = "";
            if (path != null)
            {
                try
                {
                    text = File.ReadAllText(path);
                    lastMissing = false;
                }
                catch (IOException)
                {
                    if (lastMissing == false) Console.WriteLine($"values: cannot read {path}, using --set lines and defaults");
                    lastMissing = true;
                    text = "";
                }
            }
            if (lastText != null && text == lastText) return;
            lastText = text;

            var m = new Dictionary<string, string>();
            var s = new HashSet<int>();
            int n = 0;
            foreach (string l in setLines)
            {
                Parse(l, "--set", m, s);
            }
            foreach (string l in text.Split('\n'))
            {
                n++;
                Parse(l, path + ":" + n, m, s);
            }
            map = m;
            silent = s;
        }

        public bool IsSilent(int addr) { return silent.Contains(addr); }

        public string Get(string key) { return map.TryGetValue(key, out string v) ? v : null; }

        // "reg <addr> <reg>" lines for one address: register -> value
        public IEnumerable<KeyValuePair<int, int>> Regs(int addr)
        {
            string pre = "reg " + addr + " ";
            foreach (var kv in map)
            {
                if (kv.Key.StartsWith(pre, StringComparison.Ordinal))
                {
                    yield return new KeyValuePair<int, int>(int.Parse(kv.Key.Substring(pre.Length)), ParseInt(kv.Value));
                }
            }
        }

        // temperature in tenths of a degree: "21.5" -> 215, "open" -> 950, "short" -> -50 (the driver's invalid marks)
        public int T10(string key, int dflt)
        {
            string v = Get(key);
            return v == null ? dflt : ParseT10(v);
        }

        public static int ParseT10(string v)
        {
            if (v == "open") return 950;
            if (v == "short") return -50;
            double d = double.Parse(v, CultureInfo.InvariantCulture);
            return (int)Math.Round(d * 10, MidpointRounding.AwayFromZero);
        }

        public static int ParseInt(string v)
        {
            if (v.StartsWith("0x")) return Convert.ToInt32(v.Substring(2), 16);
            if (v.StartsWith("0b")) return Convert.ToInt32(v.Substring(2), 2);
            return int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static bool ParseOn(string v)
        {
            if (v == "on" || v == "1" || v == "true") return true;
            if (v == "off" || v == "0" || v == "false") return false;
            throw new FormatException("on/off expected");
        }

        private static readonly Dictionary<string, int> bases = new Dictionary<string, int>
        {
            { "rh", 0 }, { "io", 30 }, { "pv", 40 }, { "aux", 50 }, { "zone", 60 }, { "vrf", 110 },
        };

        private static void Parse(string line, string where, Dictionary<string, string> m, HashSet<int> s)
        {
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            string[] w = line.ToLowerInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            try
            {
                int n;
                switch (w[0])
                {
                    case "silent":          // silent 61 | silent zone 1
                        if (w.Length == 2) s.Add(int.Parse(w[1]));
                        else if (w.Length == 3 && bases.ContainsKey(w[1])) s.Add(bases[w[1]] + int.Parse(w[2]));
                        else throw new FormatException("silent <addr> | silent <kind> <n>");
                        return;
                    case "zone":
                    case "aux":             // zone 1 t 21.5 | t2 | type | sp | mode
                        Need(w, 4);
                        n = Num(w[1]);
                        string key = w[2] == "t1" ? "t" : w[2];
                        if (key == "t" || key == "t2") ParseT10(w[3]);
                        else if (key == "type" || (w[0] == "zone" && (key == "sp" || key == "mode"))) ParseInt(w[3]);
                        else throw new FormatException("key t, t2, type" + (w[0] == "zone" ? ", sp, mode" : ""));
                        m[$"{w[0]} {n} {key}"] = w[3];
                        return;
                    case "io":              // io 1 input 3 on | io 1 probe 2 45.5 | io 1 probes 8
                        n = Num(w[1]);
                        if (w.Length == 5 && w[2] == "input") { int k = In(w[3], 8); ParseOn(w[4]); m[$"io {n} input {k}"] = w[4]; }
                        else if (w.Length == 5 && w[2] == "probe") { int k = In(w[3], 8); ParseT10(w[4]); m[$"io {n} probe {k}"] = w[4]; }
                        else if (w.Length == 4 && w[2] == "probes") { ParseInt(w[3]); m[$"io {n} probes"] = w[3]; }
                        else throw new FormatException("io <n> input <1-8> on|off | io <n> probe <1-8> <degC> | io <n> probes <byte>");
                        return;
                    case "rh":              // rh 1 45 | rh 1 rh 45 | rh 1 t 22.0 | rh 1 dp 10.5
                        n = Num(w[1]);
                        if (w.Length == 3) { double.Parse(w[2], CultureInfo.InvariantCulture); m[$"rh {n} rh"] = w[2]; }
                        else if (w.Length == 4 && (w[2] == "rh" || w[2] == "t" || w[2] == "dp")) { double.Parse(w[3], CultureInfo.InvariantCulture); m[$"rh {n} {w[2]}"] = w[3]; }
                        else throw new FormatException("rh <n> <percent> | rh <n> rh|t|dp <value>");
                        return;
                    case "reg":             // reg 111 5 22
                        Need(w, 4);
                        int a = int.Parse(w[1]), r = ParseInt(w[2]);
                        ParseInt(w[3]);
                        if (a < 1 || a > 247 || r < 0 || r > 0xFFFF) throw new FormatException("address 1-247, register 0-65535");
                        m[$"reg {a} {r}"] = w[3];
                        return;
                    default:
                        throw new FormatException("unknown line");
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
            {
                Console.WriteLine($"values: {where}: '{line.Trim()}' ignored ({e.Message})");
            }
        }

        private static void Need(string[] w, int n) { if (w.Length != n) throw new FormatException($"{n} words expected"); }
        private static int Num(string v) { int n = int.Parse(v); if (n < 1 || n > 137) throw new FormatException("device number 1.."); return n; }
        private static int In(string v, int max) { int n = int.Parse(v); if (n < 1 || n > max) throw new FormatException($"1..{max} expected"); return n; }
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // One slave: its holding registers (what the master wrote, FC06/16/23 write part) and the registers it
    // answers reads with (FC03, FC23 read part), made from the values and the holding registers.
    public class Device
    {
        public readonly int Addr;
        public readonly Kind Kind;
        public readonly int N;              // device number as the controller shows it (Idx + 1)
        public readonly Dictionary<int, ushort> Holding = new Dictionary<int, ushort>();
        private readonly Dictionary<string, string> applied = new Dictionary<string, string>();
        private string lastWrites;

        public Device(int addr)
        {
            Addr = addr;
            if (addr == 0) { Kind = Kind.None; N = 0; }
            else if (addr <= 30) { Kind = Kind.Rh; N = addr; }
            else if (addr <= 40) { Kind = Kind.Io; N = addr - 30; }
            else if (addr <= 50) { Kind = Kind.Pv; N = addr - 40; }
            else if (addr <= 60) { Kind = Kind.Aux; N = addr - 50; }
            else if (addr <= 100) { Kind = Kind.Zone; N = addr - 60; }
            else { Kind = Kind.Other; N = addr; }
        }

        public string Name
        {
            get
            {
                switch (Kind)
                {
                    case Kind.Rh: return $"rh {N} @{Addr}";
                    case Kind.Io: return $"io {N} @{Addr}";
                    case Kind.Pv: return $"pv {N} @{Addr}";
                    case Kind.Aux: return $"aux {N} @{Addr}";
                    case Kind.Zone: return $"zone {N} @{Addr}";
                    default: return $"dev @{Addr}";
                }
            }
        }

        // the FC23 read-start field carries Core.ModbusMaster.RegDeviceDef of the polled device
        public int DeviceCode
        {
            get
            {
                switch (Kind)
                {
                    case Kind.Io: return 1;
                    case Kind.Zone: return 2;
                    case Kind.Aux: return 3;
                    case Kind.Pv: return 4;
                    default: return -1;
                }
            }
        }

        private string Key(string k) { return $"{(Kind == Kind.Zone ? "zone" : Kind == Kind.Aux ? "aux" : Kind == Kind.Io ? "io" : Kind == Kind.Pv ? "pv" : "rh")} {N} {k}"; }

        public ushort Hold(int reg) { return Holding.TryGetValue(reg, out ushort v) ? v : (ushort)0; }

        public void Write(int reg, int value) { Holding[reg & 0xFFFF] = (ushort)value; }

        // values that act like someone pressing the device's buttons (zone sp/mode, reg lines):
        // put into the holding registers once, each time the value in the file changes
        public void ApplyKnobs(Values v)
        {
            if (Kind == Kind.Zone)
            {
                Knob(v, Key("sp"), x => Write(3, (Hold(3) & 0xFF00) | (x & 0xFF)));
                Knob(v, Key("mode"), x => Write(4, ((x & 0xFF) << 8) | (Hold(4) & 0xFF)));
            }
            foreach (var kv in v.Regs(Addr))
            {
                string k = "reg " + Addr + " " + kv.Key;
                int val = kv.Value;
                if (applied.TryGetValue(k, out string was) == false || was != val.ToString())
                {
                    applied[k] = val.ToString();
                    Write(kv.Key, val);
                }
            }
        }

        private void Knob(Values v, string key, Action<int> set)
        {
            string s = v.Get(key);
            if (s == null) return;
            if (applied.TryGetValue(key, out string was) && was == s) return;
            applied[key] = s;
            set(Values.ParseInt(s));
        }

        // register answered by FC03 (address reg) and by the FC23 read part (reg = 0.. of the read block)
        public ushort Read(int reg, Values v)
        {
            switch (Kind)
            {
                case Kind.Zone:
                case Kind.Aux:
                    return ReadSensor(reg, v);
                case Kind.Io:
                    return ReadIo(reg, v);
                case Kind.Rh:
                    return ReadRh(reg, v);
                default:
                    return Hold(reg);   // PV8 answers its DAC registers, others what was written
            }
        }

        // cc764/cc765 sensor, as DeviceSrZn.Rcv / DeviceSrAux.Rcv read it:
        // r0 lo = sensor type, r1/r2 = ch1/ch2 in 0.1 degC, r3/r4 = ch1/ch2 whole degC,
        // r5 = setpoint (hi) and mode (lo) [zone only], r6..r8 = 0
        private ushort ReadSensor(int reg, Values v)
        {
            bool zone = Kind == Kind.Zone;
            int t1 = v.T10(Key("t"), 200);
            int t2 = v.T10(Key("t2"), 200);
            switch (reg)
            {
                case 0: return (ushort)(Values.ParseInt(v.Get(Key("type")) ?? (zone ? "0" : "1")) & 0xFF);
                case 1: return (ushort)(short)t1;
                case 2: return (ushort)(short)t2;
                case 3: return (ushort)(short)Whole(t1 + (zone ? (sbyte)(Hold(0) & 0xFF) : 0));   // + the master's tweak (written byte 1)
                case 4: return (ushort)(short)Whole(t2 + (zone ? (sbyte)(Hold(1) >> 8) : 0));     // + tweak (written byte 2)
                case 5: return zone ? (ushort)(((Hold(3) & 0xFF) << 8) | (Hold(4) >> 8)) : (ushort)0;   // sp = written byte 7, mode = written byte 8
                default: return 0;
            }
        }

        private static int Whole(int t10)
        {
            return (int)Math.Round(t10 / 10.0, MidpointRounding.AwayFromZero);
        }

        // R16/R10i8 IO module, as DeviceIO.Rcv reads it:
        // r0 hi = 8 (analog probes present), r0 lo = inputs 1..8 (bit0 = input 1), r1..r8 = probes 1..8 in 0.1 degC
        private ushort ReadIo(int reg, Values v)
        {
            if (reg == 0)
            {
                int probes = Values.ParseInt(v.Get(Key("probes")) ?? "8") & 0xFF;
                int bits = 0;
                for (int k = 1; k <= 8; k++)
                {
                    string s = v.Get(Key("input " + k));
                    if (s != null && Values.ParseOn(s)) bits |= 1 << (k - 1);
                }
                return (ushort)((probes << 8) | bits);
            }
            if (reg >= 1 && reg <= 8)
            {
                return (ushort)(short)v.T10(Key("probe " + reg), 200);
            }
            return 0;
        }

        // STH01, as DeviceSTH01.Rcv reads it: r0 = T, r1 = RH, r2 = dew point, each in 0.01 units;
        // other registers answer what was written
        private ushort ReadRh(int reg, Values v)
        {
            double t = Dbl(v.Get(Key("t")), 20.0);
            double rh = Dbl(v.Get(Key("rh")), 50.0);
            switch (reg)
            {
                case 0: return (ushort)(short)Math.Round(t * 100);
                case 1: return (ushort)Math.Round(Math.Clamp(rh, 0, 100) * 100);
                case 2: return (ushort)(short)Math.Round(Dbl(v.Get(Key("dp")), DewPoint(t, rh)) * 100);
                default: return Hold(reg);
            }
        }

        private static double Dbl(string s, double dflt)
        {
            return s == null ? dflt : double.Parse(s, CultureInfo.InvariantCulture);
        }

        private static double DewPoint(double t, double rh)     // Magnus formula
        {
            if (rh <= 0) rh = 0.1;
            double g = Math.Log(rh / 100.0) + 17.62 * t / (243.12 + t);
            return 243.12 * g / (17.62 - g);
        }

        // what the master's writes mean; null when unchanged since the last call
        public string Writes()
        {
            var sb = new StringBuilder();
            switch (Kind)
            {
                case Kind.Io:
                    {
                        int relays = Hold(0);
                        var on = new List<string>();
                        for (int ch = 0; ch < 16; ch++) if ((relays & (1 << ch)) != 0) on.Add((ch + 1).ToString());
                        sb.Append($"io {N} relays 0b{Convert.ToString(relays, 2).PadLeft(16, '0')} (on: {(on.Count == 0 ? "none" : string.Join(",", on))}) dac {Hold(1) >> 8}");
                        break;
                    }
                case Kind.Zone:
                    {
                        int f = Hold(4) & 0xFF;
                        sb.Append($"zone {N} sp {(sbyte)(Hold(3) & 0xFF)} mode {Hold(4) >> 8} zonetype {Hold(1) & 0xFF} spmax {Hold(2) >> 8} spmin {Hold(2) & 0xFF} opt 0x{Hold(3) >> 8:X2}");
                        sb.Append($" tweak {(sbyte)(Hold(0) & 0xFF)}/{(sbyte)(Hold(1) >> 8)} flags 0b{Convert.ToString(f, 2).PadLeft(8, '0')}");
                        var names = new[] { "cool-valid", "lockout", "heat", "req", "boost", "cool", "offset" };
                        var set = new List<string>();
                        for (int b = 0; b < names.Length; b++) if ((f & (1 << b)) != 0) set.Add(names[b]);
                        if (set.Count > 0) sb.Append(" (" + string.Join(",", set) + ")");
                        break;
                    }
                case Kind.Aux:
                    sb.Append($"aux {N} wrote {Hold(0) >> 8} {Hold(0) & 0xFF} display-channel {Hold(1) >> 8} display-type {Hold(1) & 0xFF}");
                    break;
                case Kind.Pv:
                    {
                        var d = new List<string>();
                        for (int p = 0; p < 8; p++) d.Add(Hold(p).ToString());
                        sb.Append($"pv {N} dac {string.Join(",", d)} (0-255 = 0-10 V)");
                        break;
                    }
                default:
                    {
                        var keys = new List<int>(Holding.Keys);
                        keys.Sort();
                        sb.Append($"{Name} regs");
                        foreach (int k in keys) sb.Append($" {k}={Holding[k]}");
                        break;
                    }
            }
            string s = sb.ToString();
            if (s == lastWrites) return null;
            lastWrites = s;
            return s;
        }
    }
}
