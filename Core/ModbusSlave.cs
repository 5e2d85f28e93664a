/*
 * Exposes the controller's zone, system and IO data to a Modbus RTU master over a serial port,
 * acting as a slave. The nested Transport gathers incoming bytes into a frame, checks its CRC and
 * slave address, and answers FC03 reads from static mirror arrays or applies FC06 writes to them,
 * setting "...Set" flags. Exec, which the Module runs periodically, opens the port lazily, then
 * under the same lock pushes flagged master writes into Zone, ZoneSchedule and Env and refreshes
 * every mirror from them. Default and DataIO supply the serial settings and persist them in a
 * fixed field order.
 */
using System;
using System.IO.Modbus;
using System.IO.Ports;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using SerialTransport;
using static Core.PV;
using Utils;
using static Core.Zone;
using static Core.ZoneSchedule;

namespace Core
{
    /// <summary>
    /// Static state and helpers shared with the nested Transport; Transport's handler reads and
    /// writes this class's static buffers, flags and mirrors directly, so there is a single slave
    /// per process.
    /// </summary>
    public class ModbusSlave
    {
        /// <summary>
        /// Raised after each response is transmitted, with the full frame, the register data as
        /// big-endian byte pairs, the slave address and the register address.
        /// </summary>
        public delegate void SlaveXmitDelegate(byte[] buf, byte[] Dat, int SlaAddr, int RegAddr);
        public static event SlaveXmitDelegate SlaveXmitEv;
        /// <summary>
        /// Raised for every complete frame before the CRC and slave-address checks, with Dat
        /// holding bytes 4 and 5 (quantity for FC03, value for FC06) and SlaAddr taken from byte 0
        /// of the frame.
        /// </summary>
        public delegate void SlaveRcvdDelegate(byte[] buf, byte[] Dat, int SlaAddr, int RegAddr);
        public static event SlaveRcvdDelegate SlaveRcvdEv;

        #region status
        /// <summary>
        /// Starts at UNDEF from the constructor; Exec moves it to COMM_OK or COMM_NG according to
        /// Err.
        /// </summary>
        public static Status<SerialTransport.ErrDef> _ModbusSlaveStatus;   // slave status
        /// <summary>
        /// Taken by both the receive handler and Exec so a frame is never answered from, or written
        /// into, the mirror arrays while Exec is halfway through syncing them.
        /// </summary>
        static readonly Object Slavelocker = new object();
        
        public static Status<SerialTransport.ErrDef> ModbusSlaveStatus
        {
            get => _ModbusSlaveStatus;
            set => _ModbusSlaveStatus = value;
        }
        /// <summary>
        /// Last serial error, overwritten by Exec when it opens the port and by every response;
        /// Exec reports it through ModbusSlaveStatus.
        /// </summary>
        public static SerialTransport.ErrDef Err = 0;
        #endregion
     
        /// <summary>
        /// Register base addresses and block sizes; in this file BaseAddress_ZoneCtrl doubles as
        /// the IO status register 200 and BaseAddress_ZoneSched_ZoneDayTSBlockSize supplies the
        /// value 10 used as the receive timeout and as the FC23 byte-count index.
        /// </summary>
        public const int BaseAddress_System = 100;
        public const int BaseAddress_ZoneCtrl = 200;
        public const int BaseAddress_ZoneCtrlBlockSize = 25;
        public const int BaseAddress_ZoneSched = 1000;
        public const int BaseAddress_ZoneSched_ZoneBlockSize = 1000;
        public const int BaseAddress_ZoneSched_ZoneDayBlockSize = 100;
        public const int BaseAddress_ZoneSched_ZoneDayTSBlockSize = 10;
        public const int BaseAddress_IO = 33000;
        public const int BaseAddress_IO_Timers = 33500;
        public const int BaseAddress_ZoneLabel = 34000;

        // default constructor
        public ModbusSlave()
        {
            // The status must exist before Exec runs, since Exec assigns its state on every pass
            // once the transport exists.
            ModbusSlaveStatus = new Status<SerialTransport.ErrDef>("Modbus Slave", new Status<SerialTransport.ErrDef>.State(Status<SerialTransport.ErrDef>.ErrLevelDef.UNDEF, 0));
            // Registers Default, DataIO and Exec as this module's callbacks; Default is then
            // applied so the serial settings hold usable values before any stored settings are
            // read.
            module = new Module(Module.Id.ModbusSlave, Default, DataIO, Exec, true, true, true, "Modbus Slave (DRADETRO-M-MBS)");
            Default();
        }
        /// <summary>
        /// Used by Exec for the licence check and as the source of the returned status.
        /// </summary>
        public static Module module;
        /// <summary>
        /// Created lazily by the first licensed Exec pass with a non-empty port name, and kept for
        /// later passes.
        /// </summary>
        public static Transport transport;

        static int bytesRead;
        
        public static int CommMonitor;
        public static bool CommErr;
        /// <summary>
        /// Local copies of system mode, season and remote access; a master write sets the value
        /// plus its Set flag, and Exec either pushes the value out (flag set) or reloads it (flag
        /// clear).
        /// </summary>
        static ModeDef SysMode;
        static bool SysModeSet;
        static SeasonDef SysSeason;
        static bool SysSeasonSet;
        static bool RemoteAccess;
        static bool RemoteAccessSet;
        /// <summary>
        /// Bit masks written by the master through registers 106 and 107; bit n drives zone n
        /// (first) or zone 16+n (second) while central control is active.
        /// </summary>
        static int Zone_01_16_OnOffOverride;
        static int Zone_17_32_OnOffOverride;
        /// <summary>
        /// Bit m is set when IO module m reports no communication; rebuilt by each Exec pass and
        /// served at register 200.
        /// </summary>
        static int IOStatus;

        static bool _IsCentralControlActive;
        public static int IsCentralControlActiveTimer;
        /// <summary>
        /// Turns on when the master writes an override register; Exec then drives each zone's zHt
        /// from the override masks.
        /// </summary>
        public static bool IsCentralControlActive
        {
            get => _IsCentralControlActive;
            set
            {
                // Each true assignment reloads the timer to 600; assigning false leaves the timer
                // as it is.
                if (value)
                    IsCentralControlActiveTimer = 600;
                _IsCentralControlActive = value;
            }
        }
        
        /// <summary>
        /// Per-zone mirrors indexed by zone number 0..MaxZones-1; the receive handler serves them
        /// and Exec refreshes them, while the bool Set arrays mark values the master wrote that
        /// Exec has not yet applied.
        /// </summary>
        static int[] ZnSP = new int[MaxZones];
        static bool[] ZnSPSet = new bool[MaxZones];
        static int[] ZnT = new int[MaxZones];
        /// <summary>
        /// Bit meanings of a zone's status word at register 105; Exec ORs them together, so a
        /// scheduled zone with zSch and zCl gives 0x0002 | 0x0004 = 0x0006.
        /// </summary>
        public static int MBDA_ZnStatHt = 0x0001;
        public static int MBDA_ZnStatSched = 0x0002;
        public static int MBDA_ZnStatCl = 0x0004;
        public static int MBDA_ZnStatF1 = 0x0008;
        public static int MBDA_ZnStatF2 = 0x0010;
        public static int MBDA_ZnStatF3 = 0x0020;
        public static int MBDA_ZnStatHC = 0x0040;
        public static int MBDA_ZnStatReq = 0x0080;
        public static int MBDA_ZnErrComms = 0x0100;
        static int[] ZnState = new int[MaxZones];
        static int[] ZnStatus = new int[MaxZones];
        static int[] ZnMode = new int[MaxZones];
        static bool[] ZnModeSet = new bool[MaxZones];
        static int[] ZnSrcType = new int[MaxZones];
        /// <summary>
        /// ZnSensorLock is the applied lock per zone, ZnSensorLockDat the value just decoded from a
        /// write, and ZnSensorLockSet marks a change Exec must copy to the zone's LkOut.
        /// </summary>
        static bool[] ZnSensorLock = new bool[MaxZones];
        static bool[] ZnSensorLockDat = new bool[MaxZones];
        static bool[] ZnSensorLockSet = new bool[MaxZones];

        static int[] ZnReq = new int[2];

        /// <summary>
        /// One 16-bit word per IO module, bit n being relay n or digital input n; rebuilt by Exec
        /// and served at registers 201 and 202.
        /// </summary>
        static int[] IORelayOutput = new int[Core.IO.MaxModule];
        static int[] IODigitalInput = new int[Core.IO.MaxModule];

        public static int CntOpen = 0, CntClose = 0;
        /// <summary>
        /// Served at registers 204 to 211.
        /// </summary>
        static int[] IOPVDAC = new int[MaxPvCh];
        public static uint MBDA_IOErrComms = 0x0001;
        public static uint MBDA_IOUndef1 = 0x0002;
        public static uint MBDA_IOUndef2 = 0x0004;

        /// <summary>
        /// Serial settings passed to Transport on creation; later changes take effect only if a new
        /// Transport is created.
        /// </summary>
        public static int baudRate;
        public static int parity;
        public static int databits;
        public static int stopbits;
        public static string portName;
        public static bool DataDirCtrlEnable;
        public static bool enable;
        public static bool CentralControlEnable;

        #region edit
        public static int Diag_WatchdogCnt;
        public static bool _moduleEnable;
        #endregion

        /// <summary>
        /// Owns the serial link: it frames received bytes, decodes requests and builds FC03 and
        /// FC06 replies, using the outer class's static receive buffer and timer.
        /// </summary>
        public class Transport
        {
            // constructor
            public Transport(string portName, int baudRate, int parity, int databits, int stopbits, bool DataDirCtrlEnable, bool enable)
            {
                // Stored in the outer static field, which Exec then polls for IsOpen and reopens.
                serialTransport = new SerialPortTransport();
                serialTransport.portName = portName;
                serialTransport.baudRate = baudRate;
                serialTransport.parity = parity;
                serialTransport.stopbits = stopbits;
                serialTransport.databits = databits;
                serialTransport.DataDirCtrlEnable = DataDirCtrlEnable;
                serialTransport.enable = enable;
                
                // Takes the value 10 from BaseAddress_ZoneSched_ZoneDayTSBlockSize, meant here as
                // milliseconds.
                serialTransport.RcvTimeout_Tms = Core.ModbusSlave.BaseAddress_ZoneSched_ZoneDayTSBlockSize;  // ms
                serialTransport.FrameBufferLength = 8;  // 8 bytes
                serialTransport.FrameTimeout = 1000;    // ms
                serialTransport.healthEnable = false;
                // With EvOnRcv set, received bytes are delivered through RcvEv, which feeds
                // SerialTransport_RcvEv below; the handler is attached before Open so no early
                // bytes are missed.
                serialTransport.EvOnRcv = true;
                serialTransport.RcvEv += SerialTransport_RcvEv;
                serialTransport.Open();

                #region Timeout timer
                // One-shot 200 ms timer that discards a partial frame when no complete frame
                // arrives in time.
                RcvTO = new System.Timers.Timer
                {
                    Interval = 200
                };
                // AutoReset false makes it fire once per Start rather than repeatedly.
                RcvTO.AutoReset = false;
                RcvTO.Elapsed += RcvTO_Elapsed;
                #endregion
            }

            #region Timeout
            /// <summary>
            /// Runs on a timer thread; resetting rcvIdx makes the next byte received start a new
            /// frame, so a truncated or overlong frame cannot block reception for good.
            /// </summary>
            private void RcvTO_Elapsed(object sender, ElapsedEventArgs e)
            {
                rcvIdx = 0;
            }

            #endregion

            #region component SERIAL RECEIVE pass from serialTransport library to this library

            /// <summary>
            /// Collects received bytes into a frame and answers FC03 and FC06 requests addressed to this slave.
            /// </summary>
            private void SerialTransport_RcvEv(byte[] _rcvBuf)
            {
                // Any exception, including one from a short frame or a bad index, is swallowed so
                // the serial event keeps firing for later frames.
                try
                {
                    // The timeout is started on each chunk; if the frame completes it is stopped
                    // below, otherwise its expiry clears the buffer.
                    RcvTO.Start();

                    int frameLength = 0;
                    int funCode = 0;

                    // Appends the chunk to rcvBuf; bytes past LEN_RCVBUF (50) are dropped while
                    // rcvIdx stays at 50.
                    for (int i = 0; i < _rcvBuf.Length; i++)
                    {
                        if (rcvIdx < LEN_RCVBUF)
                        {
                            rcvBuf[rcvIdx] = _rcvBuf[i];
                            rcvIdx++;
                        }
                    }

                    // The function code sits in byte 1, so the expected length is known only once
                    // two bytes are in.
                    if (rcvIdx > 1)
                    {
                        funCode = rcvBuf[1];

                        // FC03 and FC06 requests are both 8 bytes: address, function, register
                        // hi/lo, quantity or value hi/lo, CRC.
                        if (funCode == 03)
                        {
                            frameLength = 8;
                        }
                        else if (funCode == 23)
                        {
                            #region set daily schedule txt
                            // For function 23 the byte count sits at index 10, so the length can
                            // be computed only after 11 bytes; 13 fixed bytes plus that count
                            // gives the full length, e.g. a count of 4 means 17 bytes.
                            if (rcvIdx > BaseAddress_ZoneSched_ZoneDayTSBlockSize)
                            {
                                frameLength = 13 + rcvBuf[Core.ModbusSlave.BaseAddress_ZoneSched_ZoneDayTSBlockSize];
                            }
                            #endregion
                        }
                        else if (funCode == 06) 
                        {
                            frameLength = 8;
                        }
                    }

                    // frameLength stays 0 for any other function code, so such bytes build up
                    // until the timeout clears them.
                    if (frameLength > 0)
                    {
                        // Only an exact match is processed; a longer buffer is not handled and
                        // waits for the timeout.
                        if (rcvIdx == frameLength)
                        {
                            // Stopping the timer here keeps it from clearing the index while the
                            // next frame is arriving.
                            RcvTO.Stop();

                            byte[] _buf = new byte[frameLength];
                            for (int i = 0; i < frameLength; i++)
                                _buf[i] = rcvBuf[i];

                            // Clearing before decoding lets the next frame start at index 0; the
                            // decoding below still reads rcvBuf, which holds this frame until new
                            // bytes arrive.
                            rcvIdx = 0;

                            int _SlaAddr = rcvBuf[0];
                            FCDef _FunCode = (FCDef)rcvBuf[1];
                            int _SA = rcvBuf[0];
                            // Register address is big-endian in bytes 2 and 3, e.g. 0x00, 0x65
                            // gives 101.
                            int _RA = (rcvBuf[2] << 8) + rcvBuf[3];
                            byte _msb = rcvBuf[6];
                            byte _lsb = rcvBuf[7];

                            if (SlaveRcvdEv != null)
                            {
                                byte[] _Dat = new byte[2];
                                _Dat[0] = rcvBuf[4];
                                _Dat[1] = rcvBuf[5];
                                SlaveRcvdEv(_buf, _Dat, _SA, _RA);  // raised for every frame, regardless of slave address
                            }
                            // Only frames passing crc16_valid, given the EnableCRC setting, are
                            // answered; the received event above has already been raised either
                            // way.
                            if (CRC.crc16_valid(_buf, EnableCRC))
                            {
                                // Frames for other slave addresses get no reply, so this slave
                                // stays silent on a shared bus.
                                if (_SA == SlaAddr)
                                {
                                    // Every mirror read and write below happens under Slavelocker,
                                    // the same lock Exec holds while syncing.
                                    lock (Slavelocker)
                                    {
                                        try
                                        {
                                            if (_FunCode == FCDef.READ_HOLDING)
                                            {
                                                #region common register values
                                                // Only the low byte of the requested quantity is
                                                // used; a request for 0 registers yields a reply
                                                // with no data.
                                                int NumOfPoint = rcvBuf[5];
                                                int[] tmp = new int[1];
                                                // Each FC03 register address selects a whole block
                                                // served from index 0, so a read at 101 for 8 points
                                                // returns ZnSP[0..7]; an address not listed here
                                                // gets no reply at all.
                                                if (_RA == 1)
                                                {
                                                    #region 
                                                    tmp[0] = (byte)SysMode;
                                                    // ResponseFC03 returns a task that is not awaited,
                                                    // so the handler carries on while the reply is sent.
                                                    ResponseFC03(_SA, _RA, tmp);
                                                    #endregion
                                                }
                                                else if (_RA == 2)
                                                {
                                                    #region 
                                                    tmp[0] = (byte)SysSeason;
                                                    ResponseFC03(_SA, _RA, tmp);
                                                    #endregion
                                                }
                                                else if (_RA == 3)
                                                {
                                                    // Register 3 reports the configured zone count from
                                                    // Env.
                                                    tmp[0] = Env.Dat.max_zones;
                                                    ResponseFC03(_SA, _RA, tmp);
                                                }

                                                #region zone tempreture
                                                else if (_RA == 100)
                                                {
                                                    // The count is capped at MaxZones, so asking for
                                                    // more returns only MaxZones registers.
                                                    if (NumOfPoint > MaxZones)
                                                    {
                                                        NumOfPoint = MaxZones;
                                                    }
                                                    int[] tmp5 = new int[NumOfPoint];
                                                    for (int j = 0; j < NumOfPoint; j++)
                                                    {
                                                        tmp5[j] = (int)ZnT[j];
                                                    }
                                                    ResponseFC03(_SA, _RA, tmp5);
                                                }
                                                #endregion

                                                #region zone sp
                                                else if (_RA == 101)
                                                {
                                                    if (NumOfPoint > MaxZones)
                                                    {
                                                        NumOfPoint = MaxZones;
                                                    }
                                                    int[] tmp5 = new int[NumOfPoint];
                                                    for (int j = 0; j < NumOfPoint; j++)
                                                    {
                                                        tmp5[j] = ZnSP[j];
                                                    }
                                                    ResponseFC03(_SA, _RA, tmp5);
                                                }
                                                #endregion

                                                #region zone normal mode value
                                                else if (_RA == 102)
                                                {
                                                    if (NumOfPoint > MaxZones)
                                                    {
                                                        NumOfPoint = MaxZones;
                                                    }
                                                    int[] tmp5 = new int[NumOfPoint];
                                                    for (int j = 0; j < NumOfPoint; j++)
                                                    {
                                                        tmp5[j] = ZnMode[j];
                                                    }
                                                    ResponseFC03(_SA, _RA, tmp5);
                                                }
                                                #endregion
                                                #region zone source type
                                                else if (_RA == 103)
                                                {
                                                    if (NumOfPoint > MaxZones)
                                                    {
                                                        NumOfPoint = MaxZones;
                                                    }
                                                    int[] tmp5 = new int[NumOfPoint];
                                                    for (int j = 0; j < NumOfPoint; j++)
                                                    {
                                                        // Register 103 always reads as zeros; the zone
                                                        // source type is served at 109.
                                                        tmp5[j] = 0;
                                                    }
                                                    ResponseFC03(_SA, _RA, tmp5);
                                                }
                                                #endregion
                                                #region zone status
                                                else if (_RA == 104)
                                                {
                                                    if (NumOfPoint > MaxZones)
                                                        NumOfPoint = MaxZones;
                                                    int[] tmp5 = new int[NumOfPoint];
                                                    for (int j = 0; j < NumOfPoint; j++)
                                                    {
                                                        tmp5[j] = ZnState[j];
                                                    }
                                                    ResponseFC03(_SA, _RA, tmp5);
                                                }
                                                else if (_RA == 105)
                                                {
                                                    if (NumOfPoint > MaxZones)
                                                        NumOfPoint = MaxZones;
                                                    int[] tmp5 = new int[NumOfPoint];
                                                    for (int j = 0; j < NumOfPoint; j++)
                                                    {
                                                        tmp5[j] = ZnStatus[j];
                                                    }
                                                    ResponseFC03(_SA, _RA, tmp5);
                                                }
                                                #endregion
                                                #region zone type
                                                else if (_RA == 108)
                                                {
                                                    if (NumOfPoint > MaxZones)
                                                        NumOfPoint = MaxZones;
                                                    int[] tmp5 = new int[NumOfPoint];
                                                    for (int j = 0; j < NumOfPoint; j++)
                                                    {
                                                        tmp5[j] = (byte)ZonePf[j].Type;
                                                    }
                                                    ResponseFC03(_SA, _RA, tmp5);
                                                }
                                                else if (_RA == 109)
                                                {
                                                    if (NumOfPoint > MaxZones)
                                                        NumOfPoint = MaxZones;
                                                    int[] tmp5 = new int[NumOfPoint];
                                                    for (int j = 0; j < NumOfPoint; j++)
                                                    {
                                                        tmp5[j] = (byte)ZonePf[j].SrcType;
                                                    }
                                                    ResponseFC03(_SA, _RA, tmp5);
                                                }
                                                #endregion

                                                #region zone label
                                                else if (_RA >= 150 && _RA < 150 + MaxZones)
                                                {
                                                    // One register per label character as its char code,
                                                    // so "Hall" returns 72, 97, 108, 108; the reply
                                                    // length follows the label, not the requested
                                                    // quantity.
                                                    int zone = _RA - 150;
                                                    int NumOfChars = ZonePf[zone].label.Length;
                                                    int[] chars = new int[NumOfChars];
                                                    char[] charray = ZonePf[zone].label.ToCharArray();
                                                    for (int j = 0; j < NumOfChars; j++)
                                                    {
                                                        chars[j] = charray[j];
                                                    }
                                                    ResponseFC03(_SA, _RA, chars);
                                                }
                                                #endregion
                                                #region IO
                                                #region status
                                                else if (_RA == BaseAddress_ZoneCtrl)
                                                {
                                                    // Register 200, the IO communication fault mask
                                                    // built by Exec.
                                                    tmp[0] = IOStatus;
                                                    ResponseFC03(_SA, _RA, tmp);
                                                }
                                                #endregion
                                                #region relay & DI
                                                else if (_RA == 201)
                                                {
                                                    // IO blocks are capped at Core.IO.MaxModule entries,
                                                    // one word per module.
                                                    if (NumOfPoint > Core.IO.MaxModule)
                                                        NumOfPoint = Core.IO.MaxModule;
                                                    int[] v = new int[NumOfPoint];
                                                    for (int j = 0; j < NumOfPoint; j++)
                                                    {
                                                        v[j] = IORelayOutput[j];
                                                    }
                                                    ResponseFC03(_SA, _RA, v);
                                                }
                                                else if (_RA == 202)
                                                {
                                                    if (NumOfPoint > Core.IO.MaxModule)
                                                        NumOfPoint = Core.IO.MaxModule;
                                                    int[] v = new int[NumOfPoint];
                                                    for (int j = 0; j < NumOfPoint; j++)
                                                    {
                                                        v[j] = IODigitalInput[j];
                                                    }
                                                    ResponseFC03(_SA, _RA, v);
                                                }
                                                else if (_RA == 203)
                                                {
                                                    if (NumOfPoint > Core.IO.MaxModule)
                                                        NumOfPoint = Core.IO.MaxModule;
                                                    int[] v = new int[NumOfPoint];
                                                    for (int j = 0; j < NumOfPoint; j++)
                                                    {
                                                        // Register 203 always reads as zeros.
                                                        v[j] = 0;
                                                    }
                                                    ResponseFC03(_SA, _RA, v);
                                                }
                                                #endregion
                                                #region dac
                                                else if (_RA >= 204 && _RA <= 211)
                                                {
                                                    // Each address from 204 to 211 returns the same
                                                    // block from IOPVDAC[0].
                                                    if (NumOfPoint > Core.IO.MaxModule)
                                                        NumOfPoint = Core.IO.MaxModule;
                                                    int[] v = new int[NumOfPoint];
                                                    for (int j = 0; j < NumOfPoint; j++)
                                                    {
                                                        v[j] = IOPVDAC[j];
                                                    }
                                                    ResponseFC03(_SA, _RA, v);
                                                }
                                                #endregion
                                                #endregion
                                                #endregion
                                            }
                                            #region FC6
                                            else if (_FunCode == FCDef.WRITE_HOLDING)
                                            {
                                                // FC06 carries the new value big-endian in bytes 4
                                                // and 5.
                                                int dat = (rcvBuf[4] << 8) + rcvBuf[5];
                                                int[] tmp = new int[1];
                                                if (_RA == 1)
                                                {
                                                    // An out-of-range mode gets no echo, so the master
                                                    // sees no reply; a valid one is stored with its flag
                                                    // for Exec to hand to ZoneSchedule.
                                                    if (dat < MaxSysModes)
                                                    {
                                                        SysMode = (ModeDef)(byte)dat;
                                                        tmp[0] = dat;
                                                        SysModeSet = true;
                                                        ResponseFC06(_SA, _RA, tmp);
                                                    }
                                                }
                                                else if (_RA == 2)
                                                {
                                                    // Same rule for the season: below MaxSeasons it is
                                                    // stored and echoed, otherwise nothing is sent.
                                                    if (dat < MaxSeasons)
                                                    {
                                                        #region  
                                                        SysSeason = (SeasonDef)(byte)dat;
                                                        tmp[0] = dat;
                                                        SysSeasonSet = true;
                                                        ResponseFC06(_SA, _RA, tmp);
                                                        #endregion
                                                    }
                                                }
                                                #region sensor lock
                                                else if (_RA == 110)
                                                {
                                                    #region 
                                                    // Bit i of the value locks zone i; e.g. 0x0005 locks
                                                    // zones 0 and 2 and unlocks zones 1 and 3 to 15.
                                                    int mask = 0x0001;
                                                    for (int i = 0; i < 16; i++)
                                                    {
                                                        if ((dat & mask) == mask)
                                                        {
                                                            ZnSensorLockDat[i] = true;
                                                        }
                                                        else
                                                        {
                                                            ZnSensorLockDat[i] = false;
                                                        }
                                                        mask <<= 1;
                                                        // Only zones whose lock actually changed are
                                                        // flagged, so Exec rewrites LkOut for those zones
                                                        // alone.
                                                        if (ZnSensorLockDat[i] != ZnSensorLock[i])
                                                        {
                                                            ZnSensorLock[i] = ZnSensorLockDat[i];
                                                            ZnSensorLockSet[i] = true;
                                                        }
                                                    }
                                                    tmp[0] = dat;
                                                    ResponseFC06(_SA, _RA, tmp);
                                                    #endregion
                                                }
                                                else if (_RA == 111)
                                                {
                                                    #region 
                                                    int mask = 0x0001;
                                                    // Same decoding for zones 16 to 31, bit 0 mapping to
                                                    // zone 16.
                                                    for (int i = 16; i < 32; i++)
                                                    {
                                                        if ((dat & mask) == mask)
                                                        {
                                                            ZnSensorLockDat[i] = true;
                                                        }
                                                        else
                                                        {
                                                            ZnSensorLockDat[i] = false;
                                                        }
                                                        mask <<= 1;
                                                        if (ZnSensorLockDat[i] != ZnSensorLock[i])
                                                        {
                                                            ZnSensorLock[i] = ZnSensorLockDat[i];
                                                            ZnSensorLockSet[i] = true;
                                                        }
                                                    }
                                                    tmp[0] = dat;
                                                    ResponseFC06(_SA, _RA, tmp);
                                                    #endregion
                                                }
                                                #endregion
                                                #region override digital output
                                                else if (_RA == 106)
                                                {
                                                    // Writing either override register switches central
                                                    // control on, which reloads its timer to 600; Exec
                                                    // then applies the mask to zHt on every pass.
                                                    Zone_01_16_OnOffOverride = dat;
                                                    IsCentralControlActive = true;
                                                    tmp[0] = dat;
                                                    ResponseFC06(_SA, _RA, tmp);
                                                }
                                                else if (_RA == 107)
                                                {
                                                    Zone_17_32_OnOffOverride = dat;
                                                    IsCentralControlActive = true;
                                                    tmp[0] = dat;
                                                    ResponseFC06(_SA, _RA, tmp);
                                                }
                                                #endregion
                                            }
                                            #endregion
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {

                }
            }
            #endregion


            /// <summary>
            /// (FC03) :: Response function for FC03 (READ_HOLDING)
            /// </summary>
            public async Task<SerialTransport.ErrDef> ResponseFC03(int SlaAddr, int RegAddr, int[] Dat)
            {
                // Err is seeded from the transport so that an exception below still returns the
                // last known error.
                Err = serialTransport.Err;
                try
                {
                    int NumOfPoint = Dat.Length;
                    // Address, function and byte count (3) plus CRC (2) plus two bytes per
                    // register; 2 registers gives a 9-byte frame with byte count 4.
                    int BufSz = 3 + 2 + 2 * NumOfPoint;
                    byte[] buf = new byte[BufSz];
                    
                    buf[0] = (byte)SlaAddr;
                    buf[1] = (byte)FCDef.READ_HOLDING;
                    // Byte count is a single byte, so it matches the data only up to 127
                    // registers.
                    buf[2] = (byte)(NumOfPoint * 2);   // byte count: 2 bytes per register
                    for (int j = 0; j < NumOfPoint; j++)
                    {
                        buf[3 + j * 2] = (byte)(Dat[j] >> 8);
                        buf[4 + j * 2] = (byte)(Dat[j] & 0xFF);
                    }

                    byte msb = 0, lsb = 0;
                    int len = buf.Length;
                    // The CRC covers everything but its own two bytes and is stored low byte
                    // first, as Modbus RTU expects.
                    CRC.crc16(buf, len - 2, ref msb, ref lsb);
                    buf[len - 2] = lsb;
                    buf[len - 1] = msb;
                    // The register address is not part of an FC03 reply; RegAddr is used only for
                    // the transmit event.
                    Err = await serialTransport.Xmit(buf);

                    // The event gets the register values split into big-endian byte pairs,
                    // matching the data part of the frame.
                    if (SlaveXmitEv != null)
                    {
                        byte[] _Dat = new byte[Dat.Length * 2];
                        for (int i = 0; i < Dat.Length; i++)
                        {
                            _Dat[i * 2] = (byte)(Dat[i] >> 8);
                            _Dat[i * 2 + 1] = (byte)(Dat[i] & 0xFF);
                        }
                        SlaveXmitEv(buf, _Dat, SlaAddr, RegAddr);
                        _Dat = null;
                    }
                    buf = null;
                    return Err;
                }
                catch
                {
                }
                return Err;
            }

            /// <summary>
            /// Response function for FC06 system
            /// </summary>
            public async Task<SerialTransport.ErrDef> ResponseFC06(int SlaAddr, int RegAddr, int[] Dat)
            {
                Err = serialTransport.Err;
                try
                {
                    int NumOfPoint = Dat.Length;
                    // The FC06 reply is a fixed 8-byte echo of register address and value; only
                    // Dat[0] is sent.
                    int BufSz = 8;
                    byte[] buf = new byte[BufSz];

                    buf[0] = (byte)SlaAddr;
                    buf[1] = (byte)FCDef.WRITE_HOLDING;
                    // Register address and value are written big-endian, as in the request.
                    buf[2] = (byte)(RegAddr >> 8);
                    buf[3] = (byte)(RegAddr & 0xFF);
                    buf[4] = (byte)(Dat[0] >> 8);
                    buf[5] = (byte)(Dat[0] & 0xFF);

                    byte msb = 0, lsb = 0;
                    int len = buf.Length;
                    CRC.crc16(buf, len - 2, ref msb, ref lsb);
                    buf[len - 2] = lsb;
                    buf[len - 1] = msb;

                    // Err takes the transmit result, and the caller, which does not await, ignores
                    // it.
                    Err = await serialTransport.Xmit(buf);
                    if (SlaveXmitEv != null)
                    {
                        byte[] _Dat = new byte[Dat.Length * 2];
                        for (int i = 0; i < Dat.Length; i++)
                        {
                            _Dat[i * 2] = (byte)(Dat[i] >> 8);
                            _Dat[i * 2 + 1] = (byte)(Dat[i] & 0xFF);
                        }
                        SlaveXmitEv(buf, _Dat, SlaAddr, RegAddr);
                        _Dat = null;
                    }
                    buf = null;
                    return Err;
                }
                catch
                {
                }
                return Err;
            }

            /// <summary>
            /// Closes the serial port if one was created; the transport object itself stays in
            /// place.
            /// </summary>
            public void Close()
            {

                if (serialTransport != null)
                {
                    serialTransport.Close();
                }
            }

        }

        #region variables for pass to another object
        /// <summary>
        /// Receive buffer size; since accepted frames are at most 8 bytes for FC03/FC06, 50 leaves
        /// room for function-23 frames and noise until the timeout clears it.
        /// </summary>
        const int LEN_RCVBUF = 50;

        /// <summary>
        /// Shared by the receive handler and the timeout callback, which also reset rcvIdx.
        /// </summary>
        static byte[] rcvBuf = new byte[LEN_RCVBUF];
        static int rcvIdx;

        /// <summary>
        /// Assigned by the Transport constructor and polled by Exec for IsOpen.
        /// </summary>
        public static SerialPortTransport serialTransport;
        public static System.Timers.Timer RcvTO;

        #endregion
        #region Exec()
        /// <summary>
        /// Periodic module step: it does nothing unless licensed and a port name is set, opens the
        /// port when closed, and otherwise syncs the mirrors both ways under the lock before
        /// setting the status.
        /// </summary>
        public static Module.StatusDef Exec(DateTime dt)
        {
            
            if (module.IsProductLicienced)
            {
                if (portName != null && portName.Length > 0)
                {
                    // The first valid pass builds Transport, which opens the port in its
                    // constructor; later passes reuse it.
                    if (transport == null)
                    {
                        transport = new Transport(portName, baudRate, parity, databits, stopbits, DataDirCtrlEnable, enable);
                    }
                    if (transport != null)
                    {
                        // While the port is closed each pass only retries Open and records its
                        // result; no data is synced until it opens.
                        if (serialTransport.IsOpen == false)
                        {
                            Err = serialTransport.Open();
                        }
                        else
                        {
                            #region lock
                            lock (Slavelocker)
                            {

                                #region system mode, season, RemoteAccess
                                // A pending master write is applied once and its flag cleared; on
                                // every other pass the local copy is reloaded from ZoneSchedule,
                                // so the controller's value wins unless the master just wrote.
                                if (SysModeSet)
                                {
                                    SysModeSet = false;
                                    ZoneSchedule.MasterModeSet(SysMode);
                                }
                                else
                                {
                                    SysMode = ZoneSchedule.Mode;
                                }

                                if (SysSeasonSet)
                                {
                                    SysSeasonSet = false;
                                    ZoneSchedule.Season = SysSeason;
                                }
                                else
                                {
                                    SysSeason = ZoneSchedule.Season;
                                }

                                // Same push-once-then-reload pattern for remote access against
                                // Env.
                                if (RemoteAccessSet)
                                {
                                    RemoteAccessSet = false;
                                    Env.Dat.RemoteAccessDisable = RemoteAccess;
                                }
                                else
                                {
                                    RemoteAccess = Env.Dat.RemoteAccessDisable;
                                }
                                #endregion

                                #region override digital output
                                // j and id are the bit masks for zones 0-15 and 16-31; they shift
                                // only while central control is active.
                                int j = 1;
                                int id = 1;
                                for (int zn = 0; zn < MaxZones; zn++)
                                {
                                    // Copies the zone's current temperature and state into the
                                    // mirrors read at registers 100 and 104.
                                    TResult res = Zone.GetRefTResult(zn);
                                    ZnT[zn] = res.T;
                                    // The status word is rebuilt from zero each pass; scheduled
                                    // zones report zSch, other types report zHt, and the remaining
                                    // bits are common.
                                    ZnStatus[zn] = 0;
                                    if (ZonePf[zn].Type == ZnTypeDef.SCHED)
                                    {
                                        if (Zone.ZonePf[zn].zSch)
                                            ZnStatus[zn] |= MBDA_ZnStatSched;
                                    }
                                    else
                                    {
                                        if (Zone.ZonePf[zn].zHt)
                                            ZnStatus[zn] |= MBDA_ZnStatHt;
                                    }
                                    if (Zone.ZonePf[zn].zCl)
                                        ZnStatus[zn] |= MBDA_ZnStatCl;
                                    if (Zone.ZonePf[zn].zClF1)
                                        ZnStatus[zn] |= MBDA_ZnStatF1;
                                    if (Zone.ZonePf[zn].zClF2)
                                        ZnStatus[zn] |= MBDA_ZnStatF2;
                                    if (Zone.ZonePf[zn].zClF3)
                                        ZnStatus[zn] |= MBDA_ZnStatF3;
                                    if (Zone.ZonePf[zn].zHC)
                                        ZnStatus[zn] |= MBDA_ZnStatHC;
                                    if (Zone.ZonePf[zn].Req)
                                        ZnStatus[zn] |= MBDA_ZnStatReq;
                                    ZnState[zn] = (int)res.state;
                                    // A master setpoint is applied only if strictly between SpMin
                                    // and SpMax for the zone type; either way the mirror is then
                                    // reloaded from the zone, so a rejected value is overwritten.
                                    if (ZnSPSet[zn])
                                    {
                                        ZnSPSet[zn] = false;
                                        if (ZnSP[zn] < Zone.SpMax(ZonePf[zn].Type) && ZnSP[zn] > Zone.SpMin(ZonePf[zn].Type))
                                        {
                                            Zone.ZonePf[zn].sp = ZnSP[zn];
                                        }
                                    }
                                    ZnSP[zn] = (int)Zone.ZonePf[zn].sp;
                                    // A master mode is applied only if Zone.ValidMode accepts it
                                    // for this zone, then the mirror is reloaded as with the
                                    // setpoint.
                                    if (ZnModeSet[zn])
                                    {
                                        ZnModeSet[zn] = false;
                                        if (Zone.ValidMode(ZnMode[zn], zn))
                                        {
                                            Zone.ZonePf[zn].NrmlMode = (ZnNrmlModeDef)(byte)ZnMode[zn];
                                        }
                                    }
                                    ZnMode[zn] = (byte)Zone.ZonePf[zn].NrmlMode;
                                    ZnSrcType[zn] = (byte)ZonePf[zn].SrcType;
                                    // A changed sensor lock is copied to LkOut once, then the
                                    // mirror follows LkOut again.
                                    if (ZnSensorLockSet[zn])
                                    {
                                        ZnSensorLockSet[zn] = false;
                                        Zone.ZonePf[zn].LkOut = ZnSensorLock[zn];
                                    }
                                    ZnSensorLock[zn] = Zone.ZonePf[zn].LkOut;

                                    // With central control on, each zone's zHt follows its
                                    // override bit; e.g. a first mask of 0x0003 sets zHt for zones
                                    // 0 and 1 and clears it for zones 2 to 15.
                                    if (IsCentralControlActive)
                                    {
                                        if (zn < 16)
                                        {
                                            if ((Zone_01_16_OnOffOverride & j) == j)
                                            {
                                                Zone.ZonePf[zn].zHt = true;
                                            }
                                            else
                                            {
                                                Zone.ZonePf[zn].zHt = false;
                                            }
                                            j <<= 1;
                                        }
                                        else
                                        {
                                            if ((Zone_17_32_OnOffOverride & id) == id)
                                            {
                                                Zone.ZonePf[zn].zHt = true;
                                            }
                                            else
                                            {
                                                Zone.ZonePf[zn].zHt = false;
                                            }

                                            id <<= 1;
                                        }
                                    }
                                }
                                #endregion

                                #region IO
                                // IOStatus bit m is set when module m reports no communication, so
                                // modules 0 and 2 failing gives 0x0005.
                                IOStatus = 0;
                                int k = 1;
                                for (int m = 0; m < Core.IO.MaxModule; m++)
                                {
                                    if (Core.IO.CommOK[m] == false)
                                    {
                                        IOStatus |= k;
                                    }
                                    k <<= 1;

                                    IORelayOutput[m] = 0;
                                    int l = 1;
                                    // Relay n of module m becomes bit n of that module's word; 16
                                    // relays fill one register.
                                    for (int n = 0; n < 16; n++)
                                    {
                                        if (Relay.RelayState[m, n].OutputPTState)
                                        {
                                            IORelayOutput[m] |= l;
                                        }
                                        l <<= 1;
                                    }

                                    IODigitalInput[m] = 0;
                                    l = 1;
                                    // Digital inputs are packed the same way, up to
                                    // Core.DigIn.MaxInput bits per module.
                                    for (int n = 0; n < Core.DigIn.MaxInput; n++)
                                    {
                                        if (Core.DigIn.InputActive[m, n])
                                        {
                                            IODigitalInput[m] |= l;
                                        }
                                        l <<= 1;
                                    }
                                }
                                #endregion
                            }
                            #endregion
                        }


                        // Err here may come from the last Open attempt or from the last reply sent
                        // by the receive handler, since both write it.
                        if (Err == SerialTransport.ErrDef.SUCCESS)
                        {
                            ModbusSlaveStatus.state = new Status<SerialTransport.ErrDef>.State(Status<SerialTransport.ErrDef>.ErrLevelDef.COMM_OK, Err);
                        }
                        else
                        {
                            ModbusSlaveStatus.state = new Status<SerialTransport.ErrDef>.State(Status<SerialTransport.ErrDef>.ErrLevelDef.COMM_NG, Err);
                        }
                    }
                }
            }
            // Returns the module's own status, not ModbusSlaveStatus.
            return module.status;
        }
        /// <summary>
        /// Loaded and saved by DataIO and passed to crc16_valid when checking received frames.
        /// </summary>
        public static bool EnableCRC;
        /// <summary>
        /// This slave's Modbus address; frames with another address in byte 0 are not answered.
        /// </summary>
        public static int SlaAddr;

        #endregion

        #region Init()
        /// <summary>
        /// Sizes a data buffer for a register read: a count of 0 becomes 1, and a count below
        /// Boundary is clipped so Reg - BaseReg + Points stays within Boundary.
        /// </summary>
        static void InitDatBuffer(ref int Points, out int[] DatBuf, out int InitIdx, int BaseReg, int Reg, int Boundary)
        {
            InitIdx = 0;
            if (Points == 0)
                Points = 1;
            // E.g. BaseReg 100, Reg 105, Boundary 32, Points 30: InitIdx is 5 and Points is
            // clipped to 27; a count at or above Boundary keeps InitIdx 0 and Points as given.
            if (Points < Boundary)
            {
                InitIdx = Reg - BaseReg;
                if (Points > Boundary - InitIdx)
                {
                    Points = Boundary - InitIdx;
                }
            }
            DatBuf = new int[Points];
        }
        #endregion

        /// <summary>
        /// Set by Default; Transport takes its receive timeout from a constant instead.
        /// </summary>
        public static int RcvTimeout;
        #region Default()
        /// <summary>
        /// Resets the serial settings and central control; SlaAddr and EnableCRC are left as they
        /// are.
        /// </summary>
        public static bool Default()
        {
            CentralControlEnable = false;
            // Assigning false does not reload IsCentralControlActiveTimer.
            IsCentralControlActive = false;

            portName = "COM1";
            DataDirCtrlEnable = false;

            // 9600 baud, no parity, 8 data bits, 2 stop bits on COM1.
            baudRate = (int)Rs.BAUD9600;
            parity = (int)Rs.NONE;
            stopbits = (int)Rs.STOP2;
            databits = (int)Rs.BITS8;
            enable = true;
            RcvTimeout = 30;
            return true;
        }
        #endregion

        #region DataIO()
        /// <summary>
        /// Saves or loads the settings through one sequence of File.BufIO calls; the same order
        /// serves both directions, so fields must stay in this order or stored settings are read
        /// into the wrong fields.
        /// </summary>
        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            if (dir == DatIODirDef.WR)
            {
                // For writing, a fresh 1000-byte scratch buffer is serialized into; for reading,
                // the caller's buffer is parsed.
                int sz = 1000;

                buf = new byte[sz];
            }
            int idx = 0;
            // idx is passed by ref, so each field is placed after the previous one.
            File.BufIO(ref buf, ref idx, dir, ref portName);
            File.BufIO(ref buf, ref idx, dir, ref baudRate);
            File.BufIO(ref buf, ref idx, dir, ref parity);
            File.BufIO(ref buf, ref idx, dir, ref stopbits);
            File.BufIO(ref buf, ref idx, dir, ref databits); 
            File.BufIO(ref buf, ref idx, dir, ref DataDirCtrlEnable);
            File.BufIO(ref buf, ref idx, dir, ref enable);
            File.BufIO(ref buf, ref idx, dir, ref EnableCRC);
            File.BufIO(ref buf, ref idx, dir, ref SlaAddr);

            // Returns the bytes up to and including idx, a copy of idx + 1 bytes of the buffer.
            var tmp = new byte[idx + 1];
            Array.Copy(buf, tmp, tmp.Length);

            return tmp;
        }
        #endregion
    }
}
