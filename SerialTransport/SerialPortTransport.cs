// SerialTransport: serial port (RS485/RS232) frame transport under ModbusMaster and ModbusSlave
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace SerialTransport
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // result / state of the transport. The order follows Status<T>.ErrLevelDef (UNDEF, COMM_OK, COMM_NG),
    // as ModbusMaster passes (int)Idle, (int)OK, (int)Busy as the level. SUCCESS is the same value as OK.
    public enum ErrDef
    {
        Idle,           // closed, or disabled
        OK,             // opened / frame written
        Busy,           // a frame is still being written
        Error,          // port could not be opened or written
        SUCCESS = OK,
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // port setting codes, as kept in the module files (baudRate, parity, databits, stopbits) and picked
    // by list index in the ComPorts screen. ModbusMaster's default baud code 2 is 57600.
    public enum Rs
    {
        BAUD9600 = 0,
        BAUD19200 = 1,
        BAUD57600 = 2,
        BAUD115200 = 3,

        /// <summary>
        /// Each group starts again at 0, so a number only has meaning in the field it is stored in.
        /// BITS7, NONE and STOP1 are all 0.
        /// </summary>
        NONE = 0,
        ODD = 1,
        EVEN = 2,

        BITS7 = 0,
        BITS8 = 1,

        STOP1 = 0,
        STOP2 = 1,
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // Received bytes are gathered into a frame; the frame is handed to RcvEv when it reaches
    // FrameBufferLength bytes, when the line has been silent for RcvTimeout_Tms, or at latest
    // FrameTimeout ms after its first byte.
    public class SerialPortTransport
    {
        public delegate void RcvDelegate(byte[] frame);
        public delegate void XmtDelegate(byte[] frame);
        public event RcvDelegate RcvEv;     // a received frame
        public event XmtDelegate XmtEv;     // a frame written to the port

        // settings, codes as Rs; taken on Open()
        public string portName = "";
        public int baudRate = (int)Rs.BAUD9600;
        public int parity = (int)Rs.NONE;
        public int databits = (int)Rs.BITS8;
        public int stopbits = (int)Rs.STOP2;
        public bool DataDirCtrlEnable;      // RS485 driver enable on RTS: high while a frame goes out
        public bool enable = true;          // false keeps the port closed

        public int RcvTimeout_Tms = 10;     // longest silence (ms) inside a receive frame
        public int FrameBufferLength = 8;   // a receive frame is complete at this many bytes (0: no limit)
        public int FrameTimeout = 1000;     // ms after its first byte a receive frame is handed over anyway (0: no limit)
        public bool healthEnable;           // reopen the port when nothing was received for HealthTimeout_Tms
        public bool EvOnRcv = true;         // raise RcvEv; when false received bytes are dropped

        private const int HealthTimeout_Tms = 60000;

        private SerialPort port;
        private ErrDef err = ErrDef.Idle;
        private readonly object rcvLock = new object();
        private readonly List<byte> frame = new List<byte>();
        private long frameStartTms;
        private long lastRcvTms;
        private readonly Timer gatherTimer;
        private readonly Timer healthTimer;
        private readonly SemaphoreSlim xmitLock = new SemaphoreSlim(1, 1);

        public SerialPortTransport()
        {
            // Created stopped; it is armed only while a partial frame is held.
            gatherTimer = new Timer(GatherTimer_Tick, null, Timeout.Infinite, Timeout.Infinite);
            // Ticks from construction on, even before any Open. A tick does nothing unless
            // healthEnable, enable and an open port are all true.
            healthTimer = new Timer(HealthTimer_Tick, null, HealthTimeout_Tms, HealthTimeout_Tms);
        }

        public bool IsOpen
        {
            get
            {
                // Read once into a local, because ClosePort may set port to null on another thread
                // between the null test and IsOpen.
                SerialPort sp = port;
                return (sp != null && sp.IsOpen);
            }
        }

        public ErrDef Err
        {
            get
            {
                return (err);
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // opens the port with the coded settings; SUCCESS if open
        public ErrDef Open()
        {
            if (IsOpen)
            {
                err = ErrDef.SUCCESS;
                return (err);
            }
            if (enable == false)
            {
                err = ErrDef.Idle;
                return (err);
            }
            if (string.IsNullOrEmpty(portName))
            {
                err = ErrDef.Error;
                return (err);
            }

            ClosePort();        // a port that dropped out (unplugged) is let go first

            SerialPort sp = null;
            try
            {
                sp = new SerialPort(portName, Baud(baudRate), ParityOf(parity), DataBitsOf(databits), StopBitsOf(stopbits));
                sp.Handshake = Handshake.None;
                // FrameTimeout 0 means no limit here too, so it maps to an infinite timeout rather
                // than to 0.
                sp.ReadTimeout = FrameTimeout > 0 ? FrameTimeout : SerialPort.InfiniteTimeout;
                sp.WriteTimeout = FrameTimeout > 0 ? FrameTimeout : SerialPort.InfiniteTimeout;
                // RTS starts low so an RS485 driver on that line is not left transmitting.
                sp.RtsEnable = false;
                // Subscribed before Open so no arrival is missed. DiscardInBuffer then drops
                // whatever was queued before this open.
                sp.DataReceived += Port_DataReceived;
                sp.Open();
                sp.DiscardInBuffer();

                // lastRcvTms restarts at the open; otherwise the health check would count the
                // closed time as silence and reopen at once.
                lock (rcvLock)
                {
                    frame.Clear();
                    lastRcvTms = Environment.TickCount64;
                }
                // Published only once fully open, so IsOpen stays false during the attempt.
                port = sp;
                err = ErrDef.SUCCESS;
            }
            catch
            {
                if (sp != null)
                {
                    // The handler is removed before Dispose so a failed port does not keep raising
                    // into this object.
                    sp.DataReceived -= Port_DataReceived;
                    sp.Dispose();
                }
                err = ErrDef.Error;
            }
            return (err);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        public void Close()
        {
            ClosePort();
            err = ErrDef.Idle;
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // new settings from the ComPorts screen: closes the port and opens it again if enabled
        public void Refresh(int baudRate, int parity, int databits, int stopbits, string portName, bool enable)
        {
            this.baudRate = baudRate;
            this.parity = parity;
            this.databits = databits;
            this.stopbits = stopbits;
            this.portName = portName;
            this.enable = enable;

            // Close leaves Err at Idle, and that is what remains when enable is false.
            Close();
            if (enable)
            {
                Open();
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // writes one frame; opens the port first if needed. OK when written, Busy while another frame goes out
        public async Task<ErrDef> Xmit(byte[] buf)
        {
            if (buf == null || buf.Length == 0)
            {
                return (ErrDef.Error);
            }
            if (IsOpen == false)
            {
                if (Open() != ErrDef.SUCCESS)
                {
                    // This is Err from Open: Idle when disabled, Error when there is no port name
                    // or the open failed.
                    return (err);
                }
            }
            // Wait(0) does not queue: a second Xmit while a frame is being written gets Busy at
            // once.
            if (xmitLock.Wait(0) == false)
            {
                return (ErrDef.Busy);
            }

            ErrDef result;
            try
            {
                SerialPort sp = port;
                if (DataDirCtrlEnable)
                {
                    Rts(sp, true);
                }
                // Write blocks until the bytes are handed over or WriteTimeout passes, so it runs
                // on a pool thread.
                await Task.Run(() => sp.Write(buf, 0, buf.Length));
                if (DataDirCtrlEnable)
                {
                    await Task.Delay(WireTms(buf.Length));  // let the last byte leave before the driver turns round
                    Rts(sp, false);
                }
                result = ErrDef.OK;
            }
            catch
            {
                ClosePort();            // reopened by the next Xmit / Open
                result = ErrDef.Error;
            }
            finally
            {
                xmitLock.Release();
            }
            err = result;

            if (result == ErrDef.OK)
            {
                // Raised only for a written frame, and only after the lock is released, so a
                // handler may call Xmit again.
                XmtEv?.Invoke(buf);
            }
            return (result);
        }

        #region receive
        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort sp = sender as SerialPort;
            byte[] chunk;
            int n;
            try
            {
                // Only bytes already buffered are read, so Read never waits for ReadTimeout here.
                n = sp.BytesToRead;
                if (n <= 0)
                {
                    return;
                }
                chunk = new byte[n];
                n = sp.Read(chunk, 0, n);
            }
            catch
            {
                // A read that fails while the port closes drops this event; the frame gathered so
                // far is kept.
                return;
            }

            lock (rcvLock)
            {
                long now = Environment.TickCount64;
                lastRcvTms = now;
                if (frame.Count == 0)
                {
                    // The frame age for FrameTimeout is counted from its first byte.
                    frameStartTms = now;
                }
                for (int idx = 0; idx < n; idx++)
                {
                    frame.Add(chunk[idx]);
                    // One chunk may hold several frames. With FrameBufferLength 8 and 20 bytes in,
                    // two frames of 8 go out and 4 bytes wait for more data or for the timers.
                    if (FrameBufferLength > 0 && frame.Count >= FrameBufferLength)
                    {
                        Deliver();
                        // The rest of the chunk starts a new frame, timed from this chunk.
                        frameStartTms = now;
                    }
                }
                // FrameTimeout is checked only here on arrival and in the gather tick.
                if (frame.Count > 0 && FrameTimeout > 0 && now - frameStartTms >= FrameTimeout)
                {
                    Deliver();
                }
                if (frame.Count > 0)
                {
                    // Rearmed on every chunk; the tick checks the real silence and then delivers
                    // or waits again.
                    gatherTimer.Change(SilenceTms, Timeout.Infinite);
                }
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        private void GatherTimer_Tick(object state)
        {
            lock (rcvLock)
            {
                if (frame.Count > 0)
                {
                    long now = Environment.TickCount64;
                    long silent = now - lastRcvTms;
                    if (silent >= SilenceTms || (FrameTimeout > 0 && now - frameStartTms >= FrameTimeout))
                    {
                        Deliver();
                    }
                    else
                    {
                        // Waits only for the remaining silence: with SilenceTms 10 and 4 ms
                        // already silent, the next tick comes in 6 ms.
                        gatherTimer.Change(SilenceTms - silent, Timeout.Infinite);
                    }
                }
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // hands the gathered frame over; called under rcvLock so frames keep their order
        private void Deliver()
        {
            // Copied before clearing, so the handler owns its array and gathering can go on.
            byte[] buf = frame.ToArray();
            frame.Clear();
            if (EvOnRcv)
            {
                // A handler exception is dropped so it cannot escape onto the serial or timer
                // thread.
                try
                {
                    // The handler runs under rcvLock, so further bytes and the gather tick wait
                    // until it returns.
                    RcvEv?.Invoke(buf);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Example at 9600 baud 8N2 (11 bits a byte): WireTms(4) = 5, so the default gives min(10,
        /// 5 + 10) = 10. A RcvTimeout_Tms of 0 or less gives 1 ms.
        /// </summary>
        private long SilenceTms
        {
            get
            {
                // a frame ends after a few characters' silence (Modbus RTU: 3.5), or RcvTimeout_Tms if shorter
                return (RcvTimeout_Tms > 0 ? Math.Min(RcvTimeout_Tms, WireTms(4) + 10) : 1);
            }
        }
        #endregion

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        private void HealthTimer_Tick(object state)
        {
            // A closed or disabled port is left alone here; only Xmit or Open reopens it.
            if (healthEnable && enable && IsOpen)
            {
                long silent;
                lock (rcvLock)
                {
                    // Read under the lock because the receive thread writes it.
                    silent = Environment.TickCount64 - lastRcvTms;
                }
                if (silent >= HealthTimeout_Tms)
                {
                    // Open resets lastRcvTms, so another reopen needs a further full minute of
                    // silence. If Open fails, the port stays closed and this check stops acting.
                    ClosePort();
                    Open();
                }
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // drives the RS485 driver enable; a port without modem lines (auto-direction adapter) is left as it is
        private static void Rts(SerialPort sp, bool on)
        {
            try
            {
                // Only IOException is ignored here; anything else reaches the caller.
                sp.RtsEnable = on;
            }
            catch (System.IO.IOException)
            {
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        private void ClosePort()
        {
            SerialPort sp = port;
            // Cleared first so IsOpen reads false and Xmit reopens instead of using a port that is
            // closing.
            port = null;
            if (sp != null)
            {
                // Unsubscribed before Close so no late DataReceived adds to the frame.
                sp.DataReceived -= Port_DataReceived;
                try
                {
                    sp.Close();
                }
                catch
                {
                }
                sp.Dispose();
            }
            // The partial frame is dropped and the gather timer stopped, so earlier bytes never
            // join a frame from the reopened port.
            lock (rcvLock)
            {
                frame.Clear();
                gatherTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        #region setting codes
        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        private static int Baud(int code)
        {
            // Unknown codes fall back to 9600 baud. The other helpers likewise give no parity, 8
            // data bits and two stop bits for anything but their listed codes.
            switch ((Rs)code)
            {
                case Rs.BAUD19200: return (19200);
                case Rs.BAUD57600: return (57600);
                case Rs.BAUD115200: return (115200);
                default: return (9600);
            }
        }

        private static Parity ParityOf(int code)
        {
            switch ((Rs)code)
            {
                case Rs.ODD: return (Parity.Odd);
                case Rs.EVEN: return (Parity.Even);
                default: return (Parity.None);
            }
        }

        private static int DataBitsOf(int code)
        {
            return ((Rs)code == Rs.BITS7 ? 7 : 8);
        }

        private static StopBits StopBitsOf(int code)
        {
            return ((Rs)code == Rs.STOP1 ? StopBits.One : StopBits.Two);
        }

        // ms a frame of len bytes takes on the wire (start + data + parity + stop bits), rounded up
        private int WireTms(int len)
        {
            int bits = 1 + DataBitsOf(databits) + (ParityOf(parity) == Parity.None ? 0 : 1) + (StopBitsOf(stopbits) == StopBits.Two ? 2 : 1);
            // The long product avoids int overflow for long frames, and +1 rounds up so the result
            // is never 0. For 8 bytes at 9600 8N2: 8 × 11 × 1000 / 9600 = 9, plus 1 = 10 ms.
            return ((int)((long)len * bits * 1000 / Baud(baudRate)) + 1);
        }
        #endregion
    }
}
