/*
 * Runs a Modbus master over one serial port by cycling through a fixed table of commands (Cmd)
 * that the device handlers fill from the engine's configuration. On each Exec tick with no reply
 * outstanding, the round-robin scheduler picks the next enabled command, the matching handler in
 * devices produces the payload, and the EvXmit handler frames it by function code (03, 06, 16 or
 * 23) and sends it. Received bytes build up in rcvBuf until a frame of the expected length
 * arrives; it is then checked and passed to the handler's Rcv, which updates shared engine state
 * on the UI thread. Each handler's DeviceMonitor compares sends with replies to judge whether each
 * unit has comms. The constructor must run first: it loads the defaults that allocate Cmd and
 * devices, and Exec creates the transport on its first call.
 */
using Avalonia.Threading;
using SerialTransport;
using System;
using System.Collections.Generic;
using System.IO.Modbus;
using System.Threading;
using System.Threading.Tasks;
using Utils;

namespace Core
{
    public class ModbusMaster
    {
        /// <summary>
        /// Registered in the constructor with Default, DataIO and Exec as its callbacks; the device
        /// handlers set its IsfileWriteReq flag after changing the table, and the VRF handlers set
        /// its status, which Exec returns.
        /// </summary>
        public static Module module;
        /// <summary>
        /// One handler per RegDeviceDef value, indexed by (int)Cmd[i].Device; SlaAddr, RegAddr,
        /// Label, Exec and the receive handler all reach a device through this array.
        /// </summary>
        public static IDevice[] devices;

        /// <summary>
        /// All state is static, so every instance shares the same table, transport and scheduler;
        /// constructing again resets the defaults and moves EvXmit to the new instance's handler.
        /// </summary>
        public ModbusMaster()
        {
            // Status starts in the Idle state; after that it is only replaced, with Busy or OK,
            // after each transmit in ModbusMaster_EvXmit.
            Core.ModbusMaster.ModbusMasterStatus = new Utils.Status<SerialTransport.ErrDef>("Mosbus Master", new Utils.Status<SerialTransport.ErrDef>.State((int)SerialTransport.ErrDef.Idle, SerialTransport.ErrDef.Idle));

            module = new Core.Module(Core.Module.Id.ModbusMaster, Default, DataIO, Exec, false, true, false);
            // Default allocates Cmd and devices, which Exec, the scheduler and every device
            // handler index into, so it has to run before the module is first executed.
            Default();

            ModbusMaster.EvXmit = null;     // one master on the line: a new engine's master replaces the last one's
            ModbusMaster.EvXmit += new Core.ModbusMaster.XmitDelegate(ModbusMaster_EvXmit);
        }
        //***************************************************************
        /// <summary>
        /// Loads the defaults
        /// </summary>
        /// <returns>true if successfull</returns>
        public static bool Default()
        {
            // Sized as the highest mapped enum value plus one, so RegDeviceDef values 0 (Undef) to
            // 10 (VRF_Dakin) each get a slot; higher values such as eFusion_Wifi (11) have none.
            devices = new IDevice[(int)RegDeviceDef.VRF_Dakin + 1];

            // The Undef slot holds an IO handler, so lookups made through an empty command's
            // Device still reach an object with a SlaAddrBase and a deviceParm.
            devices[(int)RegDeviceDef.Undef] = new DeviceIO(IO.MaxModule);
            devices[(int)RegDeviceDef.i_IO_R16_R10i8] = new DeviceIO(IO.MaxModule);    // device i_IO_R16_R10i8
            devices[(int)RegDeviceDef.i_ZnSr_cc764_cc765] = new DeviceSrZn(Zone.MaxZones);    // device i_ZnSr_cc764_c765
            devices[(int)RegDeviceDef.i_AuxSr_cc764] = new DeviceSrAux(8);    // device i_AuxSr_cc764
            devices[(int)RegDeviceDef.i_PV8] = new DevicePV(PV.MaxModule);    // device i_PV8

            // Sized by the environment's max_cc200hv5 rather than by the class's own _MaxDevices
            // constant.
            devices[(int)RegDeviceDef.i_cc200hv5] = new DeviceCC200hv5(Env.max_cc200hv5);   // device i_cc200hv5

            devices[(int)RegDeviceDef.RH_STH01] = new DeviceSTH01(Zone.MaxZones);   // device RH_STH01

            devices[(int)RegDeviceDef.VRF_Procon_Mod_IP50] = new DeviceVRFProcon_MOD_IP50Def(Zone.MaxZones);
            devices[(int)RegDeviceDef.VRF_Procon_MelcoBEMS_Mini_A1M] = new DeviceVRFProcon_MelcoBEMS_Mini_A1M(Zone.MaxZones);
            devices[(int)RegDeviceDef.VRF_IntersisBox_FJ_RC_MBS_1] = new DeviceVRFIntersisBox_FJ_RC_MBS_1(Zone.MaxZones);
            
            devices[(int)RegDeviceDef.VRF_Dakin] = new DeviceVRFDaikin(Zone.MaxZones);


            // Replaces the whole table with RegsMax empty commands, discarding anything that was
            // built or loaded before; DataIO reading and each handler's Build write into these
            // slots afterwards.
            Cmd = new CmdDef[RegsMax];
            for (int i = 0; i < RegsMax; i++)
            {
                Cmd[i] = new CmdDef();
            }

            // These serial settings are copied into the transport only when Exec first creates it,
            // so changing them later has no effect on a transport that already exists.
            MasterMax = 0;

            portName = "COM4";
            DataDirCtrlEnable = false;
            baudRate = 2;   // 57600
            parity = 0;
            stopbits = 1;
            databits = 1;
            enable = true;


            return true;
        }

        /// <summary>
        /// Writes (Write) or reads back (any other direction) the port settings and the whole
        /// command table in one fixed field order, with Utils.File.BufIO advancing len past each
        /// field. Both directions share this sequence, so inserting, removing or reordering a field
        /// shifts every later field and makes existing stored data read back wrong. The result is a
        /// trimmed copy of the buffer that was used.
        /// </summary>
        public static byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {
            int len;
            if (dir == Utils.DatIODirDef.Write)
            {
                // On write a fresh scratch buffer replaces the caller's; the settings plus RegsMax
                // commands, each with a label string, must fit in these 60000 bytes.
                int max_len = 60000;
                buf = new byte[max_len];
            }
            // len is both the cursor and, at the end, the number of bytes used; it has to start at
            // zero for either direction.
            len = 0;
            Utils.File.BufIO(ref buf, ref len, dir, ref portName);
            Utils.File.BufIO(ref buf, ref len, dir, ref baudRate);
            Utils.File.BufIO(ref buf, ref len, dir, ref parity);
            Utils.File.BufIO(ref buf, ref len, dir, ref stopbits);
            Utils.File.BufIO(ref buf, ref len, dir, ref databits);
            Utils.File.BufIO(ref buf, ref len, dir, ref DataDirCtrlEnable);
            Utils.File.BufIO(ref buf, ref len, dir, ref enable);

            Utils.File.BufIO(ref buf, ref len, dir, ref EnableCRC);
            Utils.File.BufIO(ref buf, ref len, dir, ref EnableToken);
            Utils.File.BufIO(ref buf, ref len, dir, ref Address);
            Utils.File.BufIO(ref buf, ref len, dir, ref RcvTimeout);
            // The three calls below keep three int-sized slots in the stream: on write they store
            // zero, and on read the values land in this local variable and are discarded.
            int i = 0;

            Utils.File.BufIO(ref buf, ref len, dir, ref i);
            Utils.File.BufIO(ref buf, ref len, dir, ref i);
            Utils.File.BufIO(ref buf, ref len, dir, ref i);

            // Runs over RegsMax entries, so Cmd must already hold that many commands (Default
            // allocates them); a stored table written with a different RegsMax would read back
            // misaligned.
            for (int idx = 0; idx < RegsMax; idx++)
            {
                Utils.File.BufIO(ref buf, ref len, dir, ref Cmd[idx].ParmData);
                // Enum fields go through the value-returning BufIO overload as a single byte: it
                // takes the current value cast to byte and returns the byte written or read, which
                // is cast back to the enum.
                Cmd[idx].Device = (Core.ModbusMaster.RegDeviceDef)Utils.File.BufIO(ref buf, ref len, dir, (byte)Cmd[idx].Device);
                Utils.File.BufIO(ref buf, ref len, dir, ref Cmd[idx].Enable);
                Utils.File.BufIO(ref buf, ref len, dir, ref Cmd[idx].Idx);
                Utils.File.BufIO(ref buf, ref len, dir, ref Cmd[idx].ParmIdx);
                Utils.File.BufIO(ref buf, ref len, dir, ref Cmd[idx].ParmIdxIdx);
                Cmd[idx].FC = (System.IO.Modbus.FC_CmdDef)Utils.File.BufIO(ref buf, ref len, dir, (byte)Cmd[idx].FC);
                Utils.File.BufIO(ref buf, ref len, dir, ref Cmd[idx].ParmDelay);
                Utils.File.BufIO(ref buf, ref len, dir, ref Cmd[idx].LabelPostFix);
            }
            // Copies len + 1 bytes, one more than the cursor reached, so the returned block ends
            // with one extra byte taken from the working buffer.
            byte[] _buf = new byte[len + 1];
            Array.Copy(buf, _buf, _buf.Length);
            return _buf;
        }

        /// <summary>
        /// Advances the scheduler to the next enabled command and requests its transmission.
        /// Allows stepping through every command in the table constantly.
        /// </summary>
        public static void Step()
        {
            // Sets _ReqXmit only if an enabled command matching the filter was found. Exec sends
            // only when no reply is pending, and with SchIdxLock off it calls NextSchedCmdIdx
            // itself first, which moves one more slot; so Step's choice is what gets sent only
            // while the lock is set.
            _ReqXmit = NextSchedCmdIdx();
        }

        /// <summary>
        /// Index into Cmd of the command last chosen. NextSchedCmdIdx increments before testing, so
        /// from the initial 0 the first command tried is slot 1, and slot 0 is reached only after a
        /// wrap.
        /// </summary>
        private static int _SchIdx = 0;                 // scheduler
        /// <summary>
        /// Set by NextSchedCmdIdx, Step or CmdIdxReq and cleared by Exec just before sending, so
        /// each request produces one transmission.
        /// </summary>
        private static bool _ReqXmit = false;
        private static bool _SchIdxLock = false;   // Setting to true locks the scheduler on _SchIdx. 
        private static bool _SchIdxReq;         // requests the sched idx to be loaded with _SchIdx

        /// <summary>
        /// Selects how NextSchedCmdIdx narrows its search: Sla compares against _SchFilterSla, and
        /// Dev compares against _SchFilterDev and _SchFilterDevIdx; any other value lets every
        /// enabled command through.
        /// </summary>
        private static SchFilterDef _SchFilter = SchFilterDef.None;
        private static int _SchFilterSla;
        private static RegDeviceDef _SchFilterDev;
        private static int _SchFilterDevIdx;

        /// <summary>
        /// Walks forward from the slot after _SchIdx, wrapping at RegsMax, and stops at the first
        /// enabled command with a valid device that passes the filter. At most RegsMax slots are
        /// examined, so when nothing qualifies _SchIdx ends where it began and false is returned.
        /// Example with RegsMax 160: from _SchIdx 158 the slots tried are 159, then 0, 1 and so on.
        /// </summary>
        private static bool NextSchedCmdIdx()
        {
            bool found = false;
            int i = 0;

            do
            {
                _SchIdx++;
                // Wrap-around: with RegsMax 160, slot 159 is followed by 0.
                if (_SchIdx >= RegsMax) _SchIdx = 0;
                // Slots with Device Undef are empty (Remove and Default fill them with fresh
                // CmdDef objects), so they are skipped whatever their Enable flag.
                if (Cmd[_SchIdx].Device != (RegDeviceDef)RegDeviceDef.Undef)
                {
                    // device is valid
                    if (_SchFilter == ModbusMaster.SchFilterDef.Sla)
                    {
                        // Target slave address, computed as the device's SlaAddrBase plus Idx plus
                        // 1; the Sla filter only lets through commands addressed to that one
                        // slave.
                        int sa = ModbusMaster.SlaAddr(_SchIdx);
                        if (sa == _SchFilterSla)
                        {
                            found = (bool)Cmd[_SchIdx].Enable;
                        }
                    }
                    else if (_SchFilter == ModbusMaster.SchFilterDef.Dev)
                    {
                        if (Cmd[_SchIdx].Device == _SchFilterDev)
                        {
                            // A device index filter of 0 means every unit of the device; any other
                            // value is 1-based, so _SchFilterDevIdx 3 matches only commands whose
                            // Idx is 2.
                            if (_SchFilterDevIdx == 0)
                            {
                                found = (bool)Cmd[_SchIdx].Enable;
                            }
                            else
                            {
                                if ((int)Cmd[_SchIdx].Idx == (int)_SchFilterDevIdx - 1)
                                {
                                    found = (bool)Cmd[_SchIdx].Enable;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached for None and also for All (3), neither of which has a branch of
                        // its own, so both pass every valid, enabled command.
                        found = (bool)Cmd[_SchIdx].Enable;
                    }
                }
                // Counts the slots examined, so a table with nothing enabled ends the loop after
                // one full lap instead of spinning.
                i++;
            } while (found == false && i < RegsMax);

            return found;
        }
        /// <summary>
        /// Set after every transmit, whether or not the send succeeded; cleared by the receive
        /// handler on an accepted reply or by Exec when the countdown runs out. While it is true,
        /// Exec schedules nothing new.
        /// </summary>
        public static bool RcvPending;    // flag used for modbus cmds with no responses
        /// <summary>
        /// Countdown of Exec ticks, loaded with RcvPendingCntrMax (3) after each transmit. If no
        /// reply clears RcvPending, the third tick releases the line and counts one error in
        /// RcvPendingErrsCntr.
        /// </summary>
        private static int RcvPendingCntr;
        private static int RcvPendingCntrMax = 3;
        private static int RcvPendingErrsCntr;

        public static Utils.Status<SerialTransport.ErrDef> _ModbusMasterStatus;
        public static int CmdIdx;

        /// <summary>
        /// Called once per engine tick; dt is not used. The first call only creates and configures
        /// the transport and sends nothing. Later calls either send the next scheduled command or,
        /// while a reply is still awaited, count down toward giving up on it.
        /// </summary>
        public static Module.StatusDef Exec(DateTime dt)
        {
            if (serialTransport == null)
            {
                // The transport is created lazily here from the stored settings, so Default and
                // DataIO must have loaded them before the first Exec.
                serialTransport = new SerialPortTransport();
                serialTransport.portName = portName;
                serialTransport.baudRate = baudRate;
                serialTransport.parity = parity;
                serialTransport.stopbits = stopbits;
                serialTransport.databits = databits;
                serialTransport.DataDirCtrlEnable = DataDirCtrlEnable;
                serialTransport.enable = enable;
                // The receive timeout is fixed at 900 here, and the frame timeout at 1000 two
                // lines below; the RcvTimeout value that DataIO stores is not copied into the
                // transport.
                serialTransport.RcvTimeout_Tms = 900;
                // LEN_RCVBUF is 50; the FC03 and FC06 frame builders later set FrameBufferLength
                // to 8 before each of their frames.
                serialTransport.FrameBufferLength = LEN_RCVBUF;
                serialTransport.FrameTimeout = 1000;
                serialTransport.healthEnable = false;   // module is used as master only, so health monitoring is off
                serialTransport.EvOnRcv = true;
                // Incoming bytes are delivered to SerialTransport_RcvEv, which assembles them into
                // frames and clears RcvPending when a reply is accepted.
                serialTransport.RcvEv +=SerialTransport_RcvEv ;
            }
            else
            {
                // Only one request is outstanding at a time; a new command is picked only after
                // the previous reply was handled or timed out.
                if (RcvPending == false)
                {
                    // With the lock off the scheduler advances on every idle tick; with it on,
                    // _SchIdx stays put and only _ReqXmit set by CmdIdxReq or Step causes a send.
                    if (_SchIdxLock == false) _ReqXmit = NextSchedCmdIdx();
                    if (_ReqXmit)
                    {
                        _ReqXmit = false;
                        // XmitDat runs first and counts a send on the device's monitor, then its
                        // payload goes to the EvXmit handler, whose Task is not awaited here.
                        // RcvPending is set by that handler only after the serial write has
                        // completed.
                        EvXmit?.Invoke(_SchIdx, devices[(int)Cmd[_SchIdx].Device].XmitDat(_SchIdx));
                    }
                }
                else
                {
                    // The guard keeps the counter from going below zero, so a pending flag whose
                    // counter is already 0 is not released by this path.
                    if (RcvPendingCntr > 0)
                    {
                        RcvPendingCntr--;

                        if (RcvPendingCntr == 0)
                        {
                            RcvPending = false;
                            RcvPendingErrsCntr++;
                        }
                    }
                }
            }
            // status is also written by the VRF handlers' XmitDat (Running or Error), so the value
            // reported here reflects the last VRF command that was built.
            return module.status;
        }


        #region Delegates
        /// <summary>
        /// Handler that frames and sends one command; the returned transport code feeds the
        /// master's status.
        /// </summary>
        public delegate Task<SerialTransport.ErrDef> XmitDelegate(int CmdIdx, byte[] Dat);
        /// <summary>
        /// Static, so a single handler serves every instance; the constructor clears it before
        /// subscribing, which leaves exactly one subscriber.
        /// </summary>
        public static event XmitDelegate EvXmit;

        public delegate void rcvCmdDelegate(int CmdIdx, byte[] Dat);
        #endregion


        #region Device templates  
        /// <summary>
        /// Contract for each device type: a table of parameter registers, a base for slave
        /// addresses, a label prefix, XmitDat to build a command's payload, Rcv to take a reply's
        /// payload, and Build and Remove to add or drop that device's commands in Cmd.
        /// </summary>
        public interface IDevice
        {
            DeviceParm deviceParm { get; }
            int SlaAddrBase { get; }
            string Prefix { get; }
            bool IsDeviceParmIdxIdx { get; }
            DeviceMonitor monitor { get; }
            event rcvCmdDelegate EvRcv;

            /// <summary>
            /// Receives the index of the command that was answered and the reply payload: for FC03
            /// and FC23 the data bytes without address, function code, byte count or check bytes;
            /// for FC06 the two value bytes echoed by the slave.
            /// </summary>
            Task<DeviceErrDef> Rcv(int CmdIdx, byte[] Dat);
            void Build();
            /// <summary>
            /// Produces the payload for Cmd[CmdIdx]; the handlers also count a send on their
            /// DeviceMonitor here, which is how unanswered requests are detected.
            /// </summary>
            byte[] XmitDat(int CmdIdx);

            void Remove();
        }

        /// <summary>
        /// One row of a device's parameter table. DeviceParm's accessors read these fields back by
        /// position in the list.
        /// </summary>
        public class DeviceParmProperty
        {
            public string type { get; set; }
            public int idx { get; set; }
            public Core.ModbusMaster.RW rw { get; set; }
            public FC_CmdDef rFC { get; set; }
            public bool IsDelay { get; set; }
        }

        /// <summary>
        /// Parameter rows kept in the order added. Each accessor takes a list position and returns
        /// a fixed fallback when the position is at or past the end, so a bad index yields a
        /// default rather than an exception.
        /// </summary>
        public class DeviceParm
        {
            private List<DeviceParmProperty> parms = new List<DeviceParmProperty>();
            public void Add(DeviceParmProperty parm)
            {
                parms.Add(parm);
            }
            public List<string> Types()
            {
                List<string> types = new List<string>();
                for (int i = 0; i < parms.Count; i++)
                {
                    types.Add(parms[i].type);
                }
                return types;
            }
            /// <summary>
            /// Positions past the end come back as the text "Out of Bounds", so a display shows
            /// that marker instead of failing.
            /// </summary>
            public string PType(int idx)
            {
                if (idx < parms.Count)
                {
                    return parms[idx].type;
                }
                else
                {
                    return "Out of Bounds";
                }
            }
            /// <summary>
            /// Resolves a position to the register number stored in that row; RegAddr adds
            /// ParmIdxIdx to it to build the register address. A position past the end gives 0,
            /// i.e. register 0.
            /// </summary>
            public int PIdx(int idx)
            {
                if (idx < parms.Count)
                {
                    return parms[idx].idx;
                }
                else
                {
                    return 0;
                }
            }
            /// <summary>
            /// Positions past the end report read-only access.
            /// </summary>
            public Core.ModbusMaster.RW rw(int idx)
            {
                if (idx < parms.Count)
                {
                    return parms[idx].rw;
                }
                else
                {
                    return Core.ModbusMaster.RW.R;
                }
            }
            public FC_CmdDef rFC(int idx)
            {
                if (idx < parms.Count)
                {
                    return parms[idx].rFC;
                }
                else
                {
                    return 0;
                }
            }
            public bool isDelay(int idx)
            {
                if (idx < parms.Count)
                {
                    return parms[idx].IsDelay;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Tracks comms for each unit of one device type. Every send increments that unit's timeout
        /// count and every reply resets it; MaxErr (4) unanswered sends in a row record one
        /// communication error, and the unit counts as without comms until the next reply.
        /// </summary>
        public class DeviceMonitor
        {
            private int max = 0;
            public int Max { get { return max; } }
            /// <summary>
            /// Static, so the same limit of 4 applies to every device type's monitor.
            /// </summary>
            private static int MaxErr = 4;

            /// <summary>
            /// Arrays are sized once by the constructor's _Max; an index at or above it is ignored
            /// by Xmit, IsComms and ErrCnt.
            /// </summary>
            private int[] TimeOutCnt;
            private int[] CommErrCnt;
            private bool[] Initialized;

            public DeviceMonitor(int _Max)
            {
                max = _Max;
                TimeOutCnt = new int[max];
                CommErrCnt = new int[max];
                Initialized = new bool[max];
            }

            /// <summary>
            /// The count stops at MaxErr, so an outage records exactly one error. Example: sends 1
            /// to 4 without replies raise the count to 4 and log one error on the fourth; further
            /// sends change nothing until Pat resets the count.
            /// </summary>
            public void Xmit(int Idx)
            {
                if (Idx >= 0 && Idx < max)
                {
                    if (TimeOutCnt[Idx] < MaxErr)
                    {
                        TimeOutCnt[Idx]++;

                        if (TimeOutCnt[Idx] == MaxErr)
                        {
                            CommErrCnt[Idx]++;
                        }
                    }
                }
            }
            /// <summary>
            /// Called on every accepted reply: it marks the unit as seen at least once, clears its
            /// timeout count and also pats the system watchdog, so replies from any device keep the
            /// watchdog alive. Only the upper bound of Idx is checked here.
            /// </summary>
            public void Pat(int Idx)
            {
                if (Idx< max)
                {
                    Initialized[Idx] = true;
                    TimeOutCnt[Idx] = 0;
                    Core.SysEnv.watchdog.Pat();
                }
            }

            /// <summary>
            /// False until the first reply since the monitor was created; after that, true while
            /// fewer than 4 sends in a row have gone unanswered.
            /// </summary>
            public bool IsComms(int Idx)
            {
                if (Idx >= 0 && Idx < max)
                {
                    if (Initialized[Idx] == false) return false;
                    if (TimeOutCnt[Idx] < MaxErr) return true;
                }
                return false;
            }
            public int ErrCnt(int Idx)
            {
                if (Idx >= 0 && Idx < max)
                {
                    return CommErrCnt[Idx];
                }
                else return 0;
            }
            /// <summary>
            /// Clears the error totals only; timeout counts and the seen-once flags stay as they
            /// are.
            /// </summary>
            public void ErrCntClr()
            {
                for (int idx = 0; idx < max; idx++)
                {
                    CommErrCnt[idx] = 0;
                }
            }
            /// <summary>
            /// An index at or above Max reports NotinSystem; inside the range the result is Active
            /// or NoComms, never Crc_Error.
            /// </summary>
            public ModbusMaster.DeviceStatDef Status(int Idx)
            {
                if (Idx < Max)
                {
                    if (IsComms(Idx))
                    {
                        return ModbusMaster.DeviceStatDef.Active;
                    }
                    else
                    {
                        return ModbusMaster.DeviceStatDef.NoComms;
                    }
                }
                else return ModbusMaster.DeviceStatDef.NotinSystem;
            }
        }
        #endregion Device templates
        #region CC200Hv5
        /// <summary>
        /// Handler for the controllers listed in the environment's CC200hv5 table. Slave addresses
        /// start after base 100, so controller Idx 0 is slave 101. Every parameter row leaves rFC
        /// at 0.
        /// </summary>
        public class DeviceCC200hv5 : IDevice
        {
            public const int _MaxDevices = 5;
            public const int _SlaAddrBase = (int)DeviceSlaAddrBase.cc200Hv5;

            private DeviceParm DeviceParm = new DeviceParm();
            public DeviceParm deviceParm { get { return DeviceParm; } }

            private DeviceMonitor Monitor;

            public DeviceCC200hv5(int _Max)
            {
                Monitor = new DeviceMonitor(_Max);

                // The idx values are register numbers, not list positions; Build resolves
                // Parms.ZoneT (position 7) to register 120 through PIdx.
                deviceParm.Add(new DeviceParmProperty { type = "Master Mode", idx = 1, rw = Core.ModbusMaster.RW.RW, rFC = 0, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "Master Season", idx = 2, rw = Core.ModbusMaster.RW.RW, rFC = 0, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "Remote Access", idx = 3, rw = Core.ModbusMaster.RW.RW, rFC = 0, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "Zone Status", idx = 40, rw = Core.ModbusMaster.RW.R, rFC = 0, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "Zone Req z1-16", idx = 75, rw = Core.ModbusMaster.RW.R, rFC = 0, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "Zone Req z17-32", idx = 76, rw = Core.ModbusMaster.RW.R, rFC = 0, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "Zone SP", idx = 80, rw = Core.ModbusMaster.RW.RW, rFC = 0, IsDelay = false});
                deviceParm.Add(new DeviceParmProperty { type = "Zone T", idx = 120, rw = Core.ModbusMaster.RW.R, rFC = 0, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "Zone Mode", idx = 160, rw = Core.ModbusMaster.RW.RW, rFC = 0, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "IO Status", idx = 200, rw = Core.ModbusMaster.RW.R, rFC = 0, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "IO Relay", idx = 210, rw = Core.ModbusMaster.RW.R, rFC = 0, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "IO Digin", idx = 220, rw = Core.ModbusMaster.RW.R, rFC = 0, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "PV Status", idx = 230, rw = Core.ModbusMaster.RW.R, rFC = 0, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "PV DAC", idx = 240, rw = Core.ModbusMaster.RW.R, rFC = 0, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "Alarm", idx = 270, rw = Core.ModbusMaster.RW.R, rFC = 0, IsDelay = false });
            }
            public int MaxDevices { get { return _MaxDevices; } }
            public int SlaAddrBase { get { return _SlaAddrBase; } }
            public string Prefix { get { return "Id"; } }
            /// <summary>
            /// The only handler shown that reports true here.
            /// </summary>
            public bool IsDeviceParmIdxIdx { get { return true; } }
            public DeviceMonitor monitor { get { return Monitor; } }

            public enum Parms
            {
                SystemMasterMode = 0,
                SystemMasterSeason = 1,
                SystemRemoteAccess = 2,
                ZoneStatus = 3,
                ZoneReqz1_16 = 4,
                ZoneReqz17_32 = 5,
                ZoneSP = 6,
                ZoneT = 7,
                ZoneMode = 8,
                PvStatus = 9,
                PvDAC = 10,
                Alarms = 11
            }

            // device specific code
            public event rcvCmdDelegate EvRcv;
            /// <summary>
            /// The reply payload is not parsed: a reply only marks the controller alive and clears
            /// its IsModified flag. The work is posted to the UI thread so that shared engine state
            /// is changed from one thread, and any exception inside is dropped.
            /// </summary>
            public async Task<DeviceErrDef> Rcv(int CmdIdx, byte[] Dat)
            {
                DeviceErrDef err = DeviceErrDef.None;

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    int CC200Idx = ModbusMaster.Cmd[CmdIdx].Idx;

                    // Guards against a command whose Idx lies outside the environment's controller
                    // table before that table is indexed.
                    if (CC200Idx >= 0 && CC200Idx < Env.max_cc200hv5)
                    {
                        try
                        {
                            Monitor.Pat(CC200Idx);
                            Env.CC200hv5[CC200Idx].IsModified = false;
                        }
                        catch
                        {

                        }
                    }
                }, DispatcherPriority.Normal);

                return err;
            }
            /// <summary>
            /// Returns a two-byte payload and counts a send on the monitor; an Idx at or past
            /// max_cc200hv5 gets the zero-filled array back without a send being counted.
            /// </summary>
            public byte[] XmitDat(int CmdIdx)
            {
                byte[] Dat = new byte[2];
                int CC200Idx = ModbusMaster.Cmd[CmdIdx].Idx;

                if (CC200Idx < Env.max_cc200hv5)
                {
                    Dat[0] = 0;
                    Dat[0] = 1;
                    Monitor.Xmit(CC200Idx);

                }
                return Dat;
            }

            /// <summary>
            /// Drops this device's commands, then adds one command for each controller entry whose
            /// Id is above 0, using the same parameter for all. FC stays 0, and Xmit frames any
            /// code other than its 06, 23 and 16 branches as FC03.
            /// </summary>
            public void Build()
            {
                Remove();

                int idx = 0;
                for (int i = 0; i < Env.max_cc200hv5; i++)
                {
                    if (Env.CC200hv5[i].Id > 0)
                    {
                        CmdDef CmdDef = new CmdDef();

                        CmdDef.FC = 0; // FC assigned here 

                        CmdDef.Device = ModbusMaster.RegDeviceDef.i_cc200hv5;
                        CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.ZoneT);
                        CmdDef.Idx = i;
                        CmdDef.Enable = true;

                        Core.ModbusMaster.Add(CmdDef);
                        idx++;
                    }
                }
                // Set after the table changes, as every Build and Remove in this file except the
                // Melco Build does.
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
            public void Remove()
            {
                Core.ModbusMaster.Remove(ModbusMaster.RegDeviceDef.i_cc200hv5);
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
        }
        #endregion
        #region i_AuxSr_cc764
        /// <summary>
        /// Handler for up to 8 auxiliary sensors, exchanged with FC23 write-read frames; slaves are
        /// numbered from base 50, so sensor Idx 0 is slave 51.
        /// </summary>
        public class DeviceSrAux : IDevice
        {
            private DeviceParm DeviceParm = new DeviceParm();
            public DeviceParm deviceParm { get { return DeviceParm; } }

            private DeviceMonitor Monitor;

            public DeviceSrAux(int _Max)
            {
                Monitor = new DeviceMonitor(_Max);

                deviceParm.Add(new DeviceParmProperty { type = "T", idx = (int)Parms.T, rw = Core.ModbusMaster.RW.R, rFC = FC_CmdDef.FC23_WRITE_READ, IsDelay = false});
            }
            public enum Parms { T = 0 }

            public DeviceMonitor monitor { get { return Monitor; } }

            public event rcvCmdDelegate EvRcv;
            public int SlaAddrBase { get { return (int)DeviceSlaAddrBase.AuxSr; } }
            public string Prefix { get { return "Sr"; } }
            public bool IsDeviceParmIdxIdx { get { return false; } }
            /// <summary>
            /// Decodes the reply on the UI thread. Byte 1 is the sensor type; bytes 2-3 and 4-5 are
            /// big-endian signed readings for channels 0 and 1, flagged invalid-high when exactly
            /// 950 and invalid-low when exactly -50; bytes 6-9 hold two further big-endian values.
            /// The reading is checked against these values, so 0x03 0xB6 decodes to 950 and sets
            /// IsInvalidHi.
            /// </summary>
            public async Task<DeviceErrDef> Rcv(int CmdIdx, byte[] Dat)
            {
                DeviceErrDef err = DeviceErrDef.None;

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    int Idx = ModbusMaster.Cmd[CmdIdx].Idx;
                    // The hard-coded 8 matches the channel count used by the constructor and
                    // Build.
                    if (Idx >= 0 && Idx < 8)
                    {
                        Monitor.Pat(Idx);
                        Zone.ZonePf[Idx].cc764_SensorType = (Zone.cc764_SensorTypeDef)Dat[0 + 1];

                        // Shift and add rebuild the 16-bit word and the short cast restores the
                        // sign: 0xFF 0xCE gives 65486, which the cast turns into -50.
                        ExSensor.T.Ch.ChT10Deg[Idx, 0] = (short)((Dat[2] << 8) + Dat[3]);
                        if (ExSensor.T.Ch.ChT10Deg[Idx, 0] == 950) ExSensor.T.Ch.IsInvalidHi[Idx, 0] = true; else ExSensor.T.Ch.IsInvalidHi[Idx, 0] = false;
                        if (ExSensor.T.Ch.ChT10Deg[Idx, 0] == -50) ExSensor.T.Ch.IsInvalidLo[Idx, 0] = true; else ExSensor.T.Ch.IsInvalidLo[Idx, 0] = false;

                        ExSensor.T.Ch.ChT10Deg[Idx, 1] = (short)((Dat[4] << 8) + Dat[5]);
                        if (ExSensor.T.Ch.ChT10Deg[Idx, 1] == 950) ExSensor.T.Ch.IsInvalidHi[Idx, 1] = true; else ExSensor.T.Ch.IsInvalidHi[Idx, 1] = false;
                        if (ExSensor.T.Ch.ChT10Deg[Idx, 1] == -50) ExSensor.T.Ch.IsInvalidLo[Idx, 1] = true; else ExSensor.T.Ch.IsInvalidLo[Idx, 1] = false;

                        ExSensor.T.Ch.T[Idx, 0] = (short)((Dat[6] << 8) + Dat[7]);
                        ExSensor.T.Ch.T[Idx, 1] = (short)((Dat[8] << 8) + Dat[9]);
                    }
                }, DispatcherPriority.Normal);

                return err;
            }
            /// <summary>
            /// Sends four bytes: the low byte of each channel's reading, then the configured
            /// display channel and display type. The byte casts keep only the low 8 bits, so a
            /// reading of 300 goes out as 44.
            /// </summary>
            public byte[] XmitDat(int CmdIdx)
            {
                byte[] Dat = new byte[4];
                int Idx = ModbusMaster.Cmd[CmdIdx].Idx;
                if (Idx < 8)
                {
                    Dat[0] = (byte)ExSensor.T.Ch.ChT10Deg[Idx, 0];
                    Dat[1] = (byte)ExSensor.T.Ch.ChT10Deg[Idx, 1];
                    Dat[2] = (byte)ExSensor.cfg.DisplayChannel[Idx];
                    Dat[3] = (byte)ExSensor.cfg.DisplayType[Idx];
                    Monitor.Xmit(Idx);
                }
                return Dat;
            }


            /// <summary>
            /// Adds one FC23 command for each of the 8 channels enabled in the sensor
            /// configuration, after clearing this device's old commands.
            /// </summary>
            public void Build()
            {
                Remove();

                for (int i = 0; i < 8; i++)
                {
                    if (ExSensor.cfg.Enable[i])
                    {
                        CmdDef CmdDef = new CmdDef();

                        CmdDef.Device = RegDeviceDef.i_AuxSr_cc764;
                        CmdDef.FC = FC_CmdDef.FC23_WRITE_READ;
                        CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.T);
                        CmdDef.Idx = i;
                        CmdDef.Enable = true;

                        Core.ModbusMaster.Add(CmdDef);
                    }
                }
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
            public void Remove()
            {
                Core.ModbusMaster.Remove(ModbusMaster.RegDeviceDef.i_AuxSr_cc764);
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
        }
        #endregion i_AuxSr_cc764
        #region i_IO_R16_R10i8
        public class DeviceIO : IDevice
        {
            /// <summary>
            /// Payload size: three fixed bytes followed by one byte per probe input.
            /// </summary>
            private static int LEN = 3 + IO.MaxProbeInput;

            public enum RegDeviceParmDRADETRO
            {
                Propitery = 1
            }

            private DeviceParm DeviceParm = new DeviceParm();
            public DeviceParm deviceParm { get { return DeviceParm; } }

            private DeviceMonitor Monitor;

            public DeviceIO(int _Max)
            {
                Monitor = new DeviceMonitor(_Max);

                deviceParm.Add(new DeviceParmProperty { type = "IO", idx = 0, rw = Core.ModbusMaster.RW.R, rFC = FC_CmdDef.FC23_WRITE_READ, IsDelay = false});
            }
            public int SlaAddrBase { get { return (int)DeviceSlaAddrBase.IO; } }
            public string Prefix { get { return "IO"; } }
            public bool IsDeviceParmIdxIdx {get { return false; } }
            public DeviceMonitor monitor { get { return Monitor; } }


            // device specific code
            public event rcvCmdDelegate EvRcv;
            /// <summary>
            /// Decodes on the UI thread. Byte 1 is a digital-input bit mask, bit 0 for probe 0.
            /// Byte 0 equal to 8 means analog readings follow as big-endian pairs from byte 2; any
            /// other value zeroes them. Any exception skips the rest of the decode, including the
            /// Pat, so the reply does not count toward comms.
            /// </summary>
            public async Task<DeviceErrDef> Rcv(int CmdIdx, byte[] Dat)
            {
                DeviceErrDef err = DeviceErrDef.None;

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    int IOIdx = ModbusMaster.Cmd[CmdIdx].Idx;
                    
                    if (IOIdx >= 0 && IOIdx < IO.MaxModule)
                    {
                        try
                        {
                            int bit = 1;
                            int x = Dat[1];
                            for (int probe = 0; probe < IO.MaxProbeInput; probe++)
                            {
                                // Example: mask 0x05 sets probes 0 and 2 active and probes 1, 3, 4
                                // and 5 inactive.
                                if ((x & bit) == bit) DigIn.InputActive[IOIdx, probe] = true; else DigIn.InputActive[IOIdx, probe] = false;
                                bit <<= 1;
                                // Probes 6 and above end up active whatever their bit says,
                                // because this runs after the bit test.
                                if (probe > 5)
                                {
                                    DigIn.InputActive[IOIdx, probe] = true;
                                }
                            }

                            for (int probe = 0; probe < IO.MaxProbeInput; probe++)
                            {
                                if (Dat[0] == 8)
                                {
                                    AnaIn.T.Ch.ChT10Deg[IOIdx, probe] = (short)((Dat[2 + probe * 2] << 8) + Dat[3 + probe * 2]);
                                }
                                else
                                {
                                    AnaIn.T.Ch.ChT10Deg[IOIdx, probe] = 0;
                                }
                                // Values exactly 950 or -50 are flagged invalid-high or
                                // invalid-low; zeroed readings (byte 0 not 8) are flagged as
                                // neither.
                                if (AnaIn.T.Ch.ChT10Deg[IOIdx, probe] == 950) AnaIn.T.Ch.IsInvalidHi[IOIdx, probe] = true; else AnaIn.T.Ch.IsInvalidHi[IOIdx, probe] = false;
                                if (AnaIn.T.Ch.ChT10Deg[IOIdx, probe] == -50) AnaIn.T.Ch.IsInvalidLo[IOIdx, probe] = true; else AnaIn.T.Ch.IsInvalidLo[IOIdx, probe] = false;
                            }

                            for (int probe = 0; probe < IO.MaxProbeInput; probe++)
                            {
                                // Adds the ChT10DegTw term and rounds to whole units with +5 then
                                // integer division: 215 + 0 + 5 = 220, and 220 / 10 = 22. Division
                                // truncates toward zero, so -50 gives -45 / 10 = -4.
                                AnaIn.T.Ch.T[IOIdx, probe] = (AnaIn.T.Ch.ChT10Deg[IOIdx, probe] + AnaIn.T.Ch.ChT10DegTw[IOIdx, probe] + 5) / 10;
                            }
                            Monitor.Pat(IOIdx);
                        }
                        catch
                        {

                        }
                    }
                }, DispatcherPriority.Normal);

                return err;
            }
            /// <summary>
            /// Packs the module's 16 relay outputs into a word, channel 0 as bit 0, and sends it
            /// big-endian in bytes 0-1. Example: relays 0 and 9 closed give 0x0201, so byte 0 is
            /// 0x02 and byte 1 is 0x01. Byte 2 carries port 0's DAC value of the PV module with the
            /// same index; the remaining bytes stay zero.
            /// </summary>
            public byte[] XmitDat(int CmdIdx)
            {
                byte[] Dat = new byte[LEN];
                int IOIdx = ModbusMaster.Cmd[CmdIdx].Idx;
                if (IOIdx < IO.MaxModule)
                {
                    int RelayBit = 1;
                    int RelayVByte = 0;
                    for (int ch = 0; ch < 16; ch++)
                    {
                        if (Relay.RelayState[IOIdx, ch].OutputPTState)   // closed, ON
                        {
                            RelayVByte |= RelayBit;
                        }
                        RelayBit <<= 1;
                    }
                    Dat[0] = (byte)(RelayVByte >> 8);
                    Dat[1] = (byte)RelayVByte;

                    // The IO index doubles as a PV module index and is only used while it is below
                    // PV.MaxModule; above that, byte 2 stays 0.
                    if (ModbusMaster.Cmd[CmdIdx].Idx < PV.MaxModule)
                    {
                        Dat[2] = (byte)PV.cfg.PortStatus[ModbusMaster.Cmd[CmdIdx].Idx, 0].dac; // 0 - 255
                    }

                    Monitor.Xmit(IOIdx);
                }
                return Dat;
            }

            /// <summary>
            /// Adds one FC23 command for each IO module that is in use and not virtual, after
            /// clearing this device's old commands.
            /// </summary>
            public void Build()
            {
                Remove();

                for (int i = 0; i < Core.IO.MaxModule; i++)
                {
                    if(IO.IsInUse(i))
                    {
                        if (Core.Relay.cfg.Virtual[i] == false)
                        {
                            CmdDef CmdDef = new CmdDef();

                            CmdDef.Device = RegDeviceDef.i_IO_R16_R10i8;
                            CmdDef.FC = FC_CmdDef.FC23_WRITE_READ;
                            // DeviceIO declares no Parms of its own, so this resolves to
                            // ModbusMaster.Parms.IO, position 0 of the single parameter row.
                            CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.IO);
                            CmdDef.Idx = i;
                            CmdDef.Enable = true;

                            Core.ModbusMaster.Add(CmdDef);
                        }
                    }
                }
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
            public void Remove()
            {
                Core.ModbusMaster.Remove(RegDeviceDef.i_IO_R16_R10i8);
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
        }
        #endregion i_IO_R16_R10i8
        #region PV
        /// <summary>
        /// Handler for PV output modules, which are written with FC23 frames; slaves start after
        /// base 40.
        /// </summary>
        public class DevicePV : IDevice
        {
            private DeviceParm DeviceParm = new DeviceParm();
            public DeviceParm deviceParm { get { return DeviceParm; } }

            private DeviceMonitor Monitor;

            public DevicePV(int _Max)
            {
                Monitor = new DeviceMonitor(_Max);

                deviceParm.Add(new DeviceParmProperty { type = "PV", idx = (int)Parms.PV, rw = Core.ModbusMaster.RW.R, rFC = FC_CmdDef.FC23_WRITE_READ, IsDelay = false});
            }
            public enum Parms { PV = 0 }
            public int SlaAddrBase { get { return (int)DeviceSlaAddrBase.PV; } }
            public FCDef FC { get { return FCDef.FC23_WRITE_READ; } }
            public string Prefix { get { return "PV"; } }
            public bool IsDeviceParmIdxIdx { get { return false; } }
            public DeviceMonitor monitor { get { return Monitor; } }

            // device specific code
            public event rcvCmdDelegate EvRcv;
            /// <summary>
            /// A reply only marks the module alive; its payload is not read. The bound checked here
            /// is IO.MaxModule, while DeviceMonitor.Pat applies its own PV-sized limit.
            /// </summary>
            public async Task<DeviceErrDef> Rcv(int CmdIdx, byte[] Dat)
            {
                DeviceErrDef err = DeviceErrDef.None;

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    int Idx = ModbusMaster.Cmd[CmdIdx].Idx;
                    if (Idx >= 0 && Idx < IO.MaxModule)
                    {
                        Monitor.Pat(Idx);
                    }
                }, DispatcherPriority.Normal);

                return err;
            }
            /// <summary>
            /// Fills the 18-byte payload in pairs per channel: a zero high byte then the channel's
            /// DAC value (0-255) as the low byte, so channel p uses bytes 2p and 2p+1. Bytes after
            /// the last channel stay zero.
            /// </summary>
            public byte[] XmitDat(int CmdIdx)
            {
                byte[] Dat = new byte[FC23_WRITE_DAT_BYTE_LEN];
                int PVIdx = ModbusMaster.Cmd[CmdIdx].Idx;
                if (ModbusMaster.Cmd[CmdIdx].Idx < PV.MaxModule)
                {
                    for (int p = 0; p < PV.MaxPvChPerModule; p++)
                    {
                        Dat[p * 2] = 0;
                        Dat[1 + p * 2] = (byte)PV.cfg.PortStatus[PVIdx, p].dac; // 0 - 255
                    }
                    Monitor.Xmit(PVIdx);
                }

                return Dat;
            }

            /// <summary>
            /// A module gets one command if at least one of its channels is enabled and its module
            /// type is one of the two PV8 variants; other types are skipped even with channels
            /// enabled.
            /// </summary>
            public void Build()
            {
                Remove();

                int idx = 0;

                for (int i = 0; i < PV.MaxModule; i++)
                {
                    bool enabled = false;

                    for (int p = 0; p < PV.MaxPvChPerModule; p++)
                    {
                        if (PV.cfg.Pv[i, p].Enable && (PV.cfg.ModuleType[i] == Device.Id_PV.PV_CC780_PV8_12V || PV.cfg.ModuleType[i] == Device.Id_PV.PV_CC780_PV8_24V))
                        {
                            enabled = true;
                        }
                    }

                    if (enabled)
                    {
                        CmdDef CmdDef = new CmdDef();

                        CmdDef.Device = RegDeviceDef.i_PV8;
                        CmdDef.FC = FC_CmdDef.FC23_WRITE_READ;
                        CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.PV);
                        CmdDef.Idx = i;
                        CmdDef.Enable = true;

                        Core.ModbusMaster.Add(CmdDef);
                    }
                }
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
            public void Remove()
            {
                Core.ModbusMaster.Remove(ModbusMaster.RegDeviceDef.i_PV8);
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
        }
        #endregion
        #region i_ZnSr_cc764_cc765
        /// <summary>
        /// Handler for zone sensors with digital sources, exchanged with FC23; zone Idx 2 has slave
        /// address 60 + 2 + 1 = 63.
        /// </summary>
        public class DeviceSrZn : IDevice
        {
            private enum Parms { Zn = 0 }

            private DeviceParm DeviceParm = new DeviceParm();
            public DeviceParm deviceParm { get { return DeviceParm; } }
            private DeviceMonitor Monitor;

            public DeviceSrZn(int _Max)
            {
                Monitor = new DeviceMonitor(_Max);

                deviceParm.Add(new DeviceParmProperty { type = "Zn", idx = (int)Parms.Zn, rw = Core.ModbusMaster.RW.R, rFC = FC_CmdDef.FC23_WRITE_READ, IsDelay = false });
            }
            public int SlaAddrBase { get { return (int)DeviceSlaAddrBase.Zone; } }
            public string Prefix { get { return "Zn"; } }
            public bool IsDeviceParmIdxIdx {get { return false; } }
            public DeviceMonitor monitor { get{ return Monitor; } }

            // device specific code
            public event rcvCmdDelegate EvRcv;
            /// <summary>
            /// Decodes on the UI thread with the same layout as the auxiliary sensor for bytes 1-9,
            /// plus the setpoint at byte 10 and the mode at byte 11. Any exception drops the rest
            /// of the reply's handling.
            /// </summary>
            public async Task<DeviceErrDef> Rcv(int CmdIdx, byte[] Dat)
            {
                DeviceErrDef err = DeviceErrDef.None;

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    int ZnIdx = ModbusMaster.Cmd[CmdIdx].Idx;
                    
                    if (ZnIdx >= 0 && ZnIdx < Zone.MaxZones)
                    {
                        try
                        {
                            Monitor.Pat(ZnIdx);

                            // Save into Environment
                            if (Zone.ZonePf[ZnIdx].IsModified == false)
                            {
                                Zone.ZonePf[ZnIdx].cc764_SensorType = (Core.Zone.cc764_SensorTypeDef)Dat[0 + 1];

                                Zone.T.Ch.ChT10Deg[ZnIdx, 0] = (short)((Dat[2] << 8) + Dat[3]);
                                if (Zone.T.Ch.ChT10Deg[ZnIdx, 0] == 950) Zone.T.Ch.IsInvalidHi[ZnIdx, 0] = true; else Zone.T.Ch.IsInvalidHi[ZnIdx, 0] = false;
                                if (Zone.T.Ch.ChT10Deg[ZnIdx, 0] == -50) Zone.T.Ch.IsInvalidLo[ZnIdx, 0] = true; else Zone.T.Ch.IsInvalidLo[ZnIdx, 0] = false;

                                Zone.T.Ch.ChT10Deg[ZnIdx, 1] = (short)((Dat[4] << 8) + Dat[5]);
                                if (Zone.T.Ch.ChT10Deg[ZnIdx, 1] == 950) Zone.T.Ch.IsInvalidHi[ZnIdx, 1] = true; else Zone.T.Ch.IsInvalidHi[ZnIdx, 1] = false;
                                if (Zone.T.Ch.ChT10Deg[ZnIdx, 1] == -50) Zone.T.Ch.IsInvalidLo[ZnIdx, 1] = true; else Zone.T.Ch.IsInvalidLo[ZnIdx, 1] = false;

                                Zone.T.Ch.T[ZnIdx, 0] = (short)((Dat[6] << 8) + Dat[7]);
                                Zone.T.Ch.T[ZnIdx, 1] = (short)((Dat[8] << 8) + Dat[9]);

                                // Read as a signed byte, so 0xFE becomes a setpoint of -2.
                                Zone.ZonePf[ZnIdx].sp = (sbyte)Dat[10];
                                Zone.ModeSet(ZnIdx, (Zone.ZnNrmlModeDef)Dat[11]);
                            }
                            Zone.ZonePf[ZnIdx].IsModified = false;
                        }
                        catch
                        {

                        }
                    }
                }, DispatcherPriority.Normal);

                return err;
            }
            /// <summary>
            /// Builds the 10-byte payload for one zone: byte 0 is fixed at 3; then the low bytes of
            /// the two ChT10DegTw values, the zone type, the setpoint limits for that type, the
            /// option byte, the setpoint, the normal mode and a flag byte. A zone index out of
            /// range gets all zeros and no send is counted.
            /// </summary>
            public byte[] XmitDat(int CmdIdx)
            {
                byte[] Dat = new byte[10];
                int ZnIdx = ModbusMaster.Cmd[CmdIdx].Idx;
                if(ZnIdx >= 0 && ZnIdx < Zone.MaxZones)
                {
                    Dat[0] = 3;

                    // External T display
                    Dat[1] = (byte)(Zone.T.Ch.ChT10DegTw[ZnIdx, 0]);      // <------- CH 1
                    Dat[2] = (byte)(Zone.T.Ch.ChT10DegTw[ZnIdx, 1]);      // <------- CH 2

                    Dat[3] = (byte)Zone.ZonePf[ZnIdx].Type;

                    Dat[4] = (byte)Zone.SpMax(Core.Zone.ZonePf[ZnIdx].Type);
                    Dat[5] = (byte)Zone.SpMin(Core.Zone.ZonePf[ZnIdx].Type);

                    // We can't set unused bits to 0 as the controller will reset the sensor configuration!
                    Dat[6] = (byte)Zone.ZonePf[ZnIdx].Opt;

                    Dat[7] = (byte)Zone.ZonePf[ZnIdx].sp;              // setpoint is stored as 1 byte

                    Dat[8] = (byte)(Zone.ZonePf[ZnIdx].NrmlMode);

                    // Flag bits: 0x01 cooling valid, 0x02 lockout, 0x04 zHt, 0x08 Req, 0x10 Boost,
                    // 0x20 zCl, 0x40 positive OptOffset; for example, cooling valid plus Boost
                    // gives 0x11.
                    int Flags = 0;

                    if (Zone.IsCoolingValid(ZnIdx)) Flags |= 0x01;
                    if (Zone.ZonePf[ZnIdx].LkOut) Flags |= 0x02;
                    if (Zone.ZonePf[ZnIdx].zHt) Flags |= 0x04;
                    if (Zone.ZonePf[ZnIdx].Req) Flags |= 0x08;
                    if (Zone.ZonePf[ZnIdx].Boost) Flags |= 0x10;
                    if (Zone.ZonePf[ZnIdx].zCl) Flags |= 0x20;
                    if (Zone.ZonePf[ZnIdx].OptOffset > 0) Flags |= 0x40;


                    Dat[9] = (byte)Flags;
                    Monitor.Xmit(ZnIdx);
                }
                return Dat;
            }

            /// <summary>
            /// Adds one FC23 command for each zone whose source type is Digital, then stores in
            /// Env.Dat.max_zones the number of zones with any source type. The VRF Builds loop over
            /// that count, so this Build must run before them for the VRF table to cover the right
            /// zones.
            /// </summary>
            public void Build()
            {
                Remove();

                int idx = 0;

                for (int i = 0; i < Zone.MaxZones; i++)
                {
                    if ((int)Zone.ZonePf[i].SrcType != (int)Zone.ZnSensorTypeDef.None)
                    {
                        if (Zone.ZonePf[i].SrcType == Zone.ZnSensorTypeDef.Digital)
                        {
                            CmdDef CmdDef = new CmdDef();

                            CmdDef.Device = RegDeviceDef.i_ZnSr_cc764_cc765;
                            CmdDef.FC = FC_CmdDef.FC23_WRITE_READ;
                            CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.Zn);
                            CmdDef.Idx = i;
                            CmdDef.Enable = true;

                            Core.ModbusMaster.Add(CmdDef);

                        }
                    }

                    if ((int)Zone.ZonePf[i].SrcType != (int)Zone.ZnSensorTypeDef.None)
                    {
                        idx++;
                    }
                }
                Core.Env.Dat.max_zones = idx;
                Core.Env.module.IsfileWriteReq = true;
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
            public void Remove()
            {
                Core.ModbusMaster.Remove(ModbusMaster.RegDeviceDef.i_ZnSr_cc764_cc765);
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
        }
        #endregion i_ZnSr_cc764_cc765
        #region RH_STH01
        /// <summary>
        /// Handler for RH sensors read with FC03: list positions 0-2 read T, RH and dew point from
        /// registers 0-2, and the fourth row is a read-write register 0x200 written with FC16. RH
        /// base is 0, so sensor Idx 0 is slave 1.
        /// </summary>
        public class DeviceSTH01 : IDevice
        {
            public enum Parms { T = 00, RH = 01, DP = 02 }

            private DeviceParm DeviceParm = new DeviceParm();
            public DeviceParm deviceParm { get { return DeviceParm; } }

            private DeviceMonitor Monitor;

            public DeviceSTH01(int _Max)
            {
                Monitor = new DeviceMonitor(_Max);

                deviceParm.Add(new DeviceParmProperty { type = "T", idx = (int)Parms.T, rw = Core.ModbusMaster.RW.R, rFC = FC_CmdDef.FC03_READ_HOLDING_REGISTERS, IsDelay = false});
                deviceParm.Add(new DeviceParmProperty { type = "RH", idx = (int)Parms.RH, rw = Core.ModbusMaster.RW.R, rFC = FC_CmdDef.FC03_READ_HOLDING_REGISTERS, IsDelay = false});
                deviceParm.Add(new DeviceParmProperty { type = "DewPoint", idx = (int)Parms.DP, rw = Core.ModbusMaster.RW.R, rFC = FC_CmdDef.FC03_READ_HOLDING_REGISTERS, IsDelay = false});
                deviceParm.Add(new DeviceParmProperty { type = "Address", idx = 0x200, rw = Core.ModbusMaster.RW.RW, rFC = FC_CmdDef.FC16_PRESET_MULTIPLE_REGISTERS, IsDelay = false});
            }
            public int SlaAddrBase { get { return (int)DeviceSlaAddrBase.RH; } }
            public string Prefix { get { return "RH"; } }
            public bool IsDeviceParmIdxIdx { get { return false; } }
            public DeviceMonitor monitor { get { return Monitor; } }


            // device specific code
            public event rcvCmdDelegate EvRcv;
            /// <summary>
            /// ParmIdx 0, 1 and 2 select temperature, RH or dew point; each value is the big-endian
            /// word plus 50, divided by 100, which rounds to whole units: a raw 2345 gives 2395 /
            /// 100 = 23. Each branch also marks its reading valid.
            /// </summary>
            public async Task<DeviceErrDef> Rcv(int CmdIdx, byte[] Dat)
            {
                DeviceErrDef err = DeviceErrDef.None;

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    int RhIdx= ModbusMaster.Cmd[CmdIdx].Idx;

                    if (RhIdx >= 0 && RhIdx < Zone.MaxZones)
                    {
                        Monitor.Pat(RhIdx);

                        // Save into Environment
                        if (ModbusMaster.Cmd[CmdIdx].ParmIdx == 0)
                        {
                            int _T10x = (Dat[0] << 8) + Dat[1] + 50;
                            RhDewPt.Dat.rh[RhIdx].T = (int)(_T10x / 100);
                            RhDewPt.Dat.rh[RhIdx].IsTValid = true;
                        }
                        else if (ModbusMaster.Cmd[CmdIdx].ParmIdx == 1)
                        {
                            int _Rh = (Dat[0] << 8) + Dat[1] + 50;
                            RhDewPt.Dat.rh[RhIdx].Rh = (int)(_Rh / 100);
                            RhDewPt.Dat.rh[RhIdx].IsRhValid = true;
                        }
                        else if (ModbusMaster.Cmd[CmdIdx].ParmIdx == 2)
                        {
                            int _DewPt = (Dat[0] << 8) + Dat[1] + 50;
                            RhDewPt.Dat.rh[RhIdx].DewPt= (int)(_DewPt / 100);
                            RhDewPt.Dat.rh[RhIdx].IsDewPtValid = true;
                        }
                    }
                }, DispatcherPriority.Normal);

                return err;
            }               
            /// <summary>
            /// The send is counted before anything else, for any index. FC16 commands send ParmData
            /// as a big-endian word; every other function code sends 1 then 0, and XmitFC03 uses
            /// byte 0 as the register count, so a single register is read.
            /// </summary>
            public byte[] XmitDat(int CmdIdx)
            {
                int RhIdx = ModbusMaster.Cmd[CmdIdx].Idx;
                Monitor.Xmit(RhIdx);
                byte[] Dat = new byte[2];

                if (ModbusMaster.Cmd[CmdIdx].FC == FC_CmdDef.FC16_PRESET_MULTIPLE_REGISTERS)
                {
                    Dat[0] = (byte)(ModbusMaster.Cmd[CmdIdx].ParmData >> 8);
                    Dat[1] = (byte)(ModbusMaster.Cmd[CmdIdx].ParmData & 255);
                }
                else
                {
                    Dat[0] = 1;        // Point to read
                    Dat[1] = 0;
                }
                return Dat;
            }
            /// <summary>
            /// Builds an FC06-style frame addressed to the current slave with the new address in
            /// bytes 4-5, adds the CRC and sends it through XmitRaw, which bypasses the command
            /// table, the scheduler and ActiveCmdIdx. Only the low 8 bits of CurrentSlaAddr fit
            /// into byte 0.
            /// </summary>
            public static async Task<SerialTransport.ErrDef> XmitDatAssignSlaveAddress(int CurrentSlaAddr, int NewSlaAddr)
            {
                byte[] XmitBuf = { 0x00, 0x06, 0x00, 0x66, 0x00, 0x00, 0x00, 0x00 };
                XmitBuf[0] = (byte)CurrentSlaAddr;
                XmitBuf[4] = (byte)(NewSlaAddr >> 8);
                XmitBuf[5] = (byte)(NewSlaAddr & 0xFF);
                XmitBuf = CRC.AddCRC(XmitBuf);
                SerialTransport.ErrDef err = await ModbusMaster.XmitRaw(XmitBuf);
                return err;
            }
            public static async Task<SerialTransport.ErrDef> XmitDatRetrieveAddress()
            {
                // Sends this fixed, pre-built frame unchanged, check bytes included.
                SerialTransport.ErrDef err = await ModbusMaster.XmitRaw(new byte[] { 0xFA, 0x03, 0x00, 0x64, 0x00, 0x02, 0x90, 0x5F });

                return err;
            }
            /// <summary>
            /// Builds an FC03 read frame for the given slave, adds the CRC and sends it directly,
            /// outside the command table.
            /// </summary>
            public static async Task<SerialTransport.ErrDef> XmitDatTest(int SlaAddr)
            {
                byte[] XmitBuf = { 0x00, 0x03, 0x00, 0x01, 0x00, 0x02, 0x00, 0x00 };
                XmitBuf[0] = (byte)SlaAddr;
                XmitBuf = CRC.AddCRC(XmitBuf);
                SerialTransport.ErrDef err = await ModbusMaster.XmitRaw(XmitBuf);
                return err;
            }

            /// <summary>
            /// Adds two commands per enabled sensor, RH then T, so MaxInSystem reports two per
            /// sensor. Reusing one CmdDef is safe because Add copies its fields into a new object.
            /// FC stays at its default 0, so Xmit frames these as FC03.
            /// </summary>
            public void Build()
            {
                Remove();

                int idx = 0;
                for (int i = 0; i < Zone.MaxZones; i++)
                {
                    if (RhDewPt.Dat.rh[i].IsEnable) 
                    {
                        CmdDef CmdDef = new CmdDef();

                        CmdDef.Device = RegDeviceDef.RH_STH01;
                        CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.RH);
                        CmdDef.Idx = i;
                        CmdDef.Enable = true;

                        Core.ModbusMaster.Add(CmdDef);

                        CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.T);
                        Core.ModbusMaster.Add(CmdDef);

                        idx++;
                    }
                }
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
            public void Remove()
            {
                Core.ModbusMaster.Remove(ModbusMaster.RegDeviceDef.RH_STH01);
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
        }
        #endregion
        #region VRF
        /// <summary>
        /// Handler for VRF units written one register at a time with FC06; units are addressed per
        /// zone from base 110.
        /// </summary>
        public class DeviceVRFProcon_MOD_IP50Def : IDevice
        {
            public enum Parms { AC_SP = 0, AC_Mode = 1, AC_Fan_Speed = 2, AC_OnOff = 3 }

            private DeviceParm DeviceParm = new DeviceParm();
            public DeviceParm deviceParm { get { return DeviceParm; } }

            private DeviceMonitor Monitor;

            public DeviceVRFProcon_MOD_IP50Def(int _Max)
            {
                Monitor = new DeviceMonitor(_Max);

                deviceParm.Add(new DeviceParmProperty { type = "Set-Point", idx = 5, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "Mode", idx = 6, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = true });
                deviceParm.Add(new DeviceParmProperty { type = "Fan Speed", idx = 7, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "On/Off", idx = 9, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = true });
            }
            public int SlaAddrBase { get { return (int)DeviceSlaAddrBase.VRF; } }
            public string Prefix { get { return "VRF"; } }
            public bool IsDeviceParmIdxIdx { get { return false; } }
            public DeviceMonitor monitor { get { return Monitor; } }


            // device specific code
            public event rcvCmdDelegate EvRcv;
            /// <summary>
            /// Runs on the caller's thread, not the UI thread, and only marks the zone's unit
            /// alive; the payload is not read.
            /// </summary>
            public async Task<DeviceErrDef> Rcv(int CmdIdx, byte[] Dat)
            {
                DeviceErrDef err = DeviceErrDef.None;

                int ZnIdx = Core.ModbusMaster.Cmd[CmdIdx].Idx;
                if (ZnIdx >= 0 && ZnIdx < Zone.MaxZones)
                {
                    Monitor.Pat(ZnIdx);
                }
                return err;
            }
            /// <summary>
            /// Without a VRF licence a zero byte is returned and no send is counted. Otherwise one
            /// byte is chosen from the zone's state for the parameter the command names, a send is
            /// counted and the module status is set to Running; a zone index out of range sets
            /// Error instead.
            /// </summary>
            public byte[] XmitDat(int CmdIdx)
            {
                byte[] Dat = new byte[1];

                if (VRF.module.IsProductLicienced)
                {

                    int ZnIdx = ModbusMaster.Cmd[CmdIdx].Idx;
                    Parms parm = (Parms)deviceParm.PIdx(ModbusMaster.Cmd[CmdIdx].ParmIdx);
                    if (ZnIdx < Zone.MaxZones)
                    {
                        if (parm == Parms.AC_SP)
                        {
                            Dat[0] = (byte)Zone.ZonePf[ZnIdx].sp;
                        }
                        else if (parm == Parms.AC_Mode)
                        {
                            // ParmDelay is in minutes: 5 gives 300 seconds, so heating only counts
                            // once ZnHtSecCnts exceeds 300. Mode is then 1 while cooling, 2 once
                            // heating has passed the delay, otherwise 0.
                            int DelaySec = ModbusMaster.Cmd[CmdIdx].ParmDelay * 60;
                            if (Zone.ZonePf[ZnIdx].zCl == true) Dat[0] = 1; else if (Zone.ZonePf[ZnIdx].ZnHtSecCnts > DelaySec) Dat[0] = 2; else Dat[0] = 0;
                        }
                        else if (parm == Parms.AC_Fan_Speed)
                        {
                            // Fan code 3 for zClF3, 1 for zClF2, otherwise 0; zClF3 wins when both
                            // are set.
                            if (Zone.ZonePf[ZnIdx].zClF3 == true) Dat[0] = 3; else if (Zone.ZonePf[ZnIdx].zClF2 == true) Dat[0] = 1; else Dat[0] = 0;
                        }
                        else if (parm == Parms.AC_OnOff)
                        {
                            int DelaySec = ModbusMaster.Cmd[CmdIdx].ParmDelay * 60;
                            // On while cooling, or while heating has lasted longer than the delay;
                            // otherwise off.
                            if (Zone.ZonePf[ZnIdx].zCl == true || Zone.ZonePf[ZnIdx].ZnHtSecCnts > DelaySec) Dat[0] = 1; else Dat[0] = 0;
                        }

                        Monitor.Xmit(ZnIdx);
                        Core.ModbusMaster.module.status = Module.StatusDef.Running;
                    }
                    else
                    {
                        ModbusMaster.module.status = Module.StatusDef.Error;
                    }
                }
                return Dat;
            }

            /// <summary>
            /// Clears this device's commands, then adds four commands per zone, in the order
            /// set-point, fan speed, mode, on/off, for zones 0 up to Env.Dat.max_zones. That count
            /// comes from DeviceSrZn.Build, so a zone-sensor rebuild changes how many VRF zones are
            /// covered.
            /// </summary>
            public void Build()
            {
                Remove();

                for (int i = 0; i < Env.Dat.max_zones; i++)
                {
                    CmdDef CmdDef = new CmdDef();

                    CmdDef.FC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER;
                    CmdDef.Device = RegDeviceDef.VRF_Procon_Mod_IP50;
                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_SP);
                    CmdDef.Idx = i;
                    CmdDef.Enable = true;
                    Core.ModbusMaster.Add(CmdDef);

                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_Fan_Speed);
                    Core.ModbusMaster.Add(CmdDef);

                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_Mode);
                    Core.ModbusMaster.Add(CmdDef);

                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_OnOff);
                    Core.ModbusMaster.Add(CmdDef);
                }
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
            public void Remove()
            {
                Core.ModbusMaster.Remove(ModbusMaster.RegDeviceDef.VRF_Procon_Mod_IP50);
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
        }
        /// <summary>
        /// Handler for another VRF gateway; its parameter rows address registers 40001-40003 and
        /// 40008, all written with FC06.
        /// </summary>
        public class DeviceVRFProcon_MelcoBEMS_Mini_A1M : IDevice
        {
            public enum Parms { AC_Mode = 0, AC_Fan_Speed = 1, AC_SP = 2, AC_OnOff = 3 }

            private DeviceParm DeviceParm = new DeviceParm();
            public DeviceParm deviceParm { get { return DeviceParm; } }
            private DeviceMonitor Monitor;

            public DeviceVRFProcon_MelcoBEMS_Mini_A1M(int _Max)
            {
                Monitor = new DeviceMonitor(_Max);

                deviceParm.Add(new DeviceParmProperty { type = "AC Mode", idx = 40001, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = true });
                deviceParm.Add(new DeviceParmProperty { type = "AC Set-Point", idx = 40002, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "Ac Fan Speed", idx = 40003, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "Ac On/Off", idx = 40008, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = true });
            }
            public int SlaAddrBase { get { return (int)DeviceSlaAddrBase.VRF; } }
            public string Prefix { get { return "VRF"; } }
            public bool IsDeviceParmIdxIdx { get { return false; } }
            public DeviceMonitor monitor { get { return Monitor; } }


            // device specific code
            public event rcvCmdDelegate EvRcv;
            public async Task<DeviceErrDef> Rcv(int CmdIdx, byte[] Dat)
            {
                DeviceErrDef err = DeviceErrDef.None;

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    int ZnIdx = Core.ModbusMaster.Cmd[CmdIdx].Idx;
                    if (ZnIdx >= 0 && ZnIdx < Zone.MaxZones)
                    {
                        Monitor.Pat(ZnIdx);
                    }
                }, DispatcherPriority.Normal);

                return err;
            }

            /// <summary>
            /// Same licence, bounds and status handling as the other VRF handlers; mode codes are 3
            /// cooling, 1 heating past the delay and 0 otherwise, and fan codes are 6, 5 or 3.
            /// </summary>
            public byte[] XmitDat(int CmdIdx)
            {
                byte[] Dat = new byte[1];

                if (VRF.module.IsProductLicienced)
                {
                    int ZnIdx = Core.ModbusMaster.Cmd[CmdIdx].Idx;
                    if (ZnIdx < Zone.MaxZones)
                    {
                        Parms parm = (Parms)deviceParm.PIdx(ModbusMaster.Cmd[CmdIdx].ParmIdx);
                        if (parm == Parms.AC_Mode)
                        {
                            int DelaySec = ModbusMaster.Cmd[CmdIdx].ParmDelay * 60;
                            if (Zone.ZonePf[ZnIdx].zCl == true) Dat[0] = 3; else if (Zone.ZonePf[ZnIdx].ZnHtSecCnts > DelaySec) Dat[0] = 1; else Dat[0] = 0;
                        }
                        else if (parm == Parms.AC_SP)
                        {
                            Dat[0] = (byte)Zone.ZonePf[ZnIdx].sp;
                        }
                        else if (parm == Parms.AC_Fan_Speed)
                        {
                            if (Zone.ZonePf[ZnIdx].zClF3 == true) Dat[0] = 6; else if (Zone.ZonePf[ZnIdx].zClF2 == true) Dat[0] = 5; else Dat[0] = 3;
                        }
                        else if (parm == Parms.AC_OnOff)
                        {
                            int DelaySec = ModbusMaster.Cmd[CmdIdx].ParmDelay * 60;
                            if (Zone.ZonePf[ZnIdx].zCl == true || Zone.ZonePf[ZnIdx].ZnHtSecCnts > DelaySec) Dat[0] = 1; else Dat[0] = 0;
                        }

                        Monitor.Xmit(ZnIdx);
                        Core.ModbusMaster.module.status = Module.StatusDef.Running;
                    }
                    else
                    {
                        ModbusMaster.module.status = Module.StatusDef.Error;
                    }
                }
                return Dat;
            }

            /// <summary>
            /// Adds the same four commands per zone as the other VRF Builds.
            /// </summary>
            public void Build()
            {
                Remove();

                for (int i = 0; i < Env.Dat.max_zones; i++)
                {
                    CmdDef CmdDef = new CmdDef();
                    CmdDef.FC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER;
                    CmdDef.Device = RegDeviceDef.VRF_Procon_MelcoBEMS_Mini_A1M;
                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_SP);
                    CmdDef.Idx = i;
                    CmdDef.Enable = true;

                    Core.ModbusMaster.Add(CmdDef);

                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_Fan_Speed);
                    Core.ModbusMaster.Add(CmdDef);

                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_Mode);
                    Core.ModbusMaster.Add(CmdDef);

                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_OnOff);
                    Core.ModbusMaster.Add(CmdDef);
                }
            }
            public void Remove()
            {
                Core.ModbusMaster.Remove(ModbusMaster.RegDeviceDef.VRF_Procon_MelcoBEMS_Mini_A1M);
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
        }
        /// <summary>
        /// Handler for a VRF interface whose register numbers equal its list positions 0-4, all
        /// written with FC06.
        /// </summary>
        public class DeviceVRFIntersisBox_FJ_RC_MBS_1 : IDevice
        {
            public enum Parms { AC_OnOff = 0, AC_Mode = 1, AC_Fan_Speed = 2, AC_Vane_Position = 3, AC_SP = 4 }

            private DeviceParm DeviceParm = new DeviceParm();
            public DeviceParm deviceParm { get { return DeviceParm; } }

            private DeviceMonitor Monitor;

            public DeviceVRFIntersisBox_FJ_RC_MBS_1(int _Max)
            {
                Monitor = new DeviceMonitor(_Max);

                deviceParm.Add(new DeviceParmProperty { type = "AC On/Off", idx = (int)Parms.AC_OnOff, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = true });
                deviceParm.Add(new DeviceParmProperty { type = "AC Mode", idx = (int)Parms.AC_Mode, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = true });
                deviceParm.Add(new DeviceParmProperty { type = "AC Fan Speed", idx = (int)Parms.AC_Fan_Speed, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "AC Vane Position", idx = (int)Parms.AC_Vane_Position, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "AC SP", idx = (int)Parms.AC_SP, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = false });
            }
            public int SlaAddrBase { get { return (int)DeviceSlaAddrBase.VRF; } }
            public string Prefix { get { return "VRF"; } }
            public bool IsDeviceParmIdxIdx { get { return false; } }
            public DeviceMonitor monitor { get { return Monitor; } }


            // device specific code
            public event rcvCmdDelegate EvRcv;
            public async Task<DeviceErrDef> Rcv(int CmdIdx, byte[] Dat)
            {
                DeviceErrDef err = DeviceErrDef.None;

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    int ZnIdx = Core.ModbusMaster.Cmd[CmdIdx].Idx;
                    if (ZnIdx >= 0 && ZnIdx < Zone.MaxZones)
                    {
                        Monitor.Pat(ZnIdx);
                    }
                }, DispatcherPriority.Normal);

                return err;
            }
            /// <summary>
            /// Mode codes are 4 cooling, 1 heating past the delay and 0 otherwise; fan speed has
            /// four steps (3, 2, 1 for zClF3, zClF2, zClF1, else 0); vane position comes straight
            /// from the command's ParmData.
            /// </summary>
            public byte[] XmitDat(int CmdIdx)
            {
                byte[] Dat = new byte[1];

                if (VRF.module.IsProductLicienced)
                {
                    int ZnIdx = ModbusMaster.Cmd[CmdIdx].Idx;
                    if (ZnIdx < Zone.MaxZones)
                    {
                        Parms parm = (Parms)deviceParm.PIdx(ModbusMaster.Cmd[CmdIdx].ParmIdx);

                        if (parm == Parms.AC_OnOff)
                        {
                            int DelaySec = ModbusMaster.Cmd[CmdIdx].ParmDelay * 60;
                            if (Zone.ZonePf[ZnIdx].zCl == true || Zone.ZonePf[ZnIdx].ZnHtSecCnts > DelaySec) Dat[0] = 1; else Dat[0] = 0;
                        }
                        else if (parm == Parms.AC_Mode)
                        {
                            int DelaySec = ModbusMaster.Cmd[CmdIdx].ParmDelay * 60;
                            if (Zone.ZonePf[ZnIdx].zCl == true) Dat[0] = 4; else if (Zone.ZonePf[ZnIdx].ZnHtSecCnts > DelaySec) Dat[0] = 1; else Dat[0] = 0;
                        }
                        else if (parm == Parms.AC_Fan_Speed)
                        {
                            if (Zone.ZonePf[ZnIdx].zClF3 == true) Dat[0] = 3; else if (Zone.ZonePf[ZnIdx].zClF2 == true) Dat[0] = 2; else if (Zone.ZonePf[ZnIdx].zClF1 == true) Dat[0] = 1; else Dat[0] = 0;
                        }
                        else if (parm == Parms.AC_Vane_Position)
                        {
                            Dat[0] = (byte)ModbusMaster.Cmd[CmdIdx].ParmData;
                        }
                        else if (parm == Parms.AC_SP)
                        {
                            Dat[0] = (byte)Zone.ZonePf[ZnIdx].sp;
                        }

                        Monitor.Xmit(ZnIdx);
                        Core.ModbusMaster.module.status = Module.StatusDef.Running;
                    }
                    else
                    {
                        ModbusMaster.module.status = Module.StatusDef.Error;
                    }
                }
                return Dat;
            }

            /// <summary>
            /// Adds four commands per zone (set-point, fan speed, mode, on/off); no vane-position
            /// command is created here.
            /// </summary>
            public void Build()
            {
                Remove();

                for (int i = 0; i < Env.Dat.max_zones; i++)
                {
                    CmdDef CmdDef = new CmdDef();
                    CmdDef.FC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER;
                    CmdDef.Device = RegDeviceDef.VRF_IntersisBox_FJ_RC_MBS_1;
                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_SP);
                    CmdDef.Idx = i;
                    CmdDef.Enable = true;

                    Core.ModbusMaster.Add(CmdDef);

                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_Fan_Speed);
                    Core.ModbusMaster.Add(CmdDef);

                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_Mode);
                    Core.ModbusMaster.Add(CmdDef);

                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_OnOff);
                    Core.ModbusMaster.Add(CmdDef);
                }
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
            public void Remove()
            {
                Core.ModbusMaster.Remove(ModbusMaster.RegDeviceDef.VRF_IntersisBox_FJ_RC_MBS_1);
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
        }
        /// <summary>
        /// Handler for a further VRF interface with registers 1-5, all written with FC06.
        /// </summary>
        public class DeviceVRFDaikin : IDevice
        {
            public enum Parms { AC_SP = 0, AC_Fan_Speed = 1, AC_Mode = 2, AC_Inhibit = 3, AC_OnOff = 4 }
            
            private DeviceParm DeviceParm = new DeviceParm();
            public DeviceParm deviceParm { get { return DeviceParm; } }

            private DeviceMonitor Monitor;

            public DeviceVRFDaikin(int _Max)
            {
                Monitor = new DeviceMonitor(_Max);

                deviceParm.Add(new DeviceParmProperty { type = "AC SP", idx = 1, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "AC Fan Speed", idx = 2, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "AC Mode", idx = 3, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = true });
                deviceParm.Add(new DeviceParmProperty { type = "AC Inhibit", idx = 4, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = false });
                deviceParm.Add(new DeviceParmProperty { type = "AC On/Off", idx = 5, rw = Core.ModbusMaster.RW.W, rFC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER, IsDelay = true });
           }
            public int SlaAddrBase { get { return (int)DeviceSlaAddrBase.VRF; } }
            public string Prefix { get { return "VRF"; } }
            public bool IsDeviceParmIdxIdx { get { return false; } }
            public DeviceMonitor monitor { get { return Monitor; } }


            // device specific code
            public event rcvCmdDelegate EvRcv;
            public async Task<DeviceErrDef> Rcv(int CmdIdx, byte[] Dat)
            {
                DeviceErrDef err = DeviceErrDef.None;

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    int ZnIdx = Core.ModbusMaster.Cmd[CmdIdx].Idx;
                    if (ZnIdx >= 0 && ZnIdx < Zone.MaxZones)
                    {
                        Monitor.Pat(ZnIdx);
                    }
                }, DispatcherPriority.Normal);

                return err;
            }
            /// <summary>
            /// Fan codes are 3, 2 or 1, so this unit never receives 0 for fan speed; mode codes are
            /// 3 cooling, 1 heating past the delay and 0 otherwise; the inhibit value comes from
            /// ParmData.
            /// </summary>
            public byte[] XmitDat(int CmdIdx)
            {
                byte[] Dat = new byte[1];

                if (VRF.module.IsProductLicienced)
                {
                    int  ZnIdx = ModbusMaster.Cmd[CmdIdx].Idx;
                    if (ZnIdx < Zone.MaxZones)
                    {
                        Parms parm = (Parms)deviceParm.PIdx(ModbusMaster.Cmd[CmdIdx].ParmIdx);

                        if (parm == Parms.AC_SP)
                        {
                            Dat[0] = (byte)Zone.ZonePf[ZnIdx].sp;
                        }
                        else if (parm == Parms.AC_Fan_Speed)
                        {
                            if (Zone.ZonePf[ZnIdx].zClF3 == true) Dat[0] = 3; else if (Zone.ZonePf[ZnIdx].zClF2 == true) Dat[0] = 2; else Dat[0] = 1;
                        }
                        else if (parm == Parms.AC_Mode)
                        {
                            int DelaySec = ModbusMaster.Cmd[CmdIdx].ParmDelay * 60;
                            if (Zone.ZonePf[ZnIdx].zCl == true) Dat[0] = 3; else if (Zone.ZonePf[ZnIdx].ZnHtSecCnts > DelaySec) Dat[0] = 1; else Dat[0] = 0;
                        }
                        else if (parm == Parms.AC_Inhibit)
                        {
                            Dat[0] = (byte)ModbusMaster.Cmd[CmdIdx].ParmData;
                        }
                        else if (parm == Parms.AC_OnOff)
                        {
                            int DelaySec = ModbusMaster.Cmd[CmdIdx].ParmDelay * 60;
                            if (Zone.ZonePf[ZnIdx].zCl == true || Zone.ZonePf[ZnIdx].ZnHtSecCnts > DelaySec) Dat[0] = 1; else Dat[0] = 0;
                        }
                        Monitor.Xmit(ZnIdx);
                        Core.ModbusMaster.module.status = Module.StatusDef.Running;
                    }
                    else
                    {
                        ModbusMaster.module.status = Module.StatusDef.Error;
                    }
                }
                return Dat;
            }

            /// <summary>
            /// Adds four commands per zone (set-point, fan speed, mode, on/off); no inhibit command
            /// is created here.
            /// </summary>
            public void Build()
            {
                Remove();

                for (int i = 0; i < Env.Dat.max_zones; i++)
                {
                    CmdDef CmdDef = new CmdDef();
                    CmdDef.FC = FC_CmdDef.FC06_PRESET_SINGLE_REGISTER;
                    CmdDef.Device = RegDeviceDef.VRF_Dakin;
                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_SP);
                    CmdDef.Idx = i;
                    CmdDef.Enable = true;

                    Core.ModbusMaster.Add(CmdDef);

                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_Fan_Speed);
                    Core.ModbusMaster.Add(CmdDef);

                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_Mode);
                    Core.ModbusMaster.Add(CmdDef);

                    CmdDef.ParmIdx = deviceParm.PIdx((int)Parms.AC_OnOff);
                    Core.ModbusMaster.Add(CmdDef);
                }
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
            public void Remove()
            {
                Core.ModbusMaster.Remove(ModbusMaster.RegDeviceDef.VRF_Dakin);
                
                Core.ModbusMaster.module.IsfileWriteReq = true;
            }
        }
        /// <summary>
        /// Placeholder handler whose methods do nothing and whose payload is one zero byte; Default
        /// puts an IO handler in the Undef slot of devices, not this class.
        /// </summary>
        public class Undef : IDevice
        {
            public enum Parms  { Undef = 0 }
            private CancellationToken cancellationToken;

            private DeviceParm DeviceParm = new DeviceParm();
            public DeviceParm deviceParm { get { return DeviceParm; } }

            private DeviceMonitor Monitor;

            public Undef(int _Max)
            {
                Monitor = new DeviceMonitor(_Max);

                deviceParm.Add(new DeviceParmProperty { type = "Undef", idx = (int)Parms.Undef, rw = Core.ModbusMaster.RW.R, rFC = FC_CmdDef.FC03_READ_HOLDING_REGISTERS, IsDelay = false });
            }
            public int SlaAddrBase { get { return 0; } }
            public string Prefix { get { return ""; } }
            public bool IsDeviceParmIdxIdx { get { return false; } }
            public DeviceMonitor monitor { get { return Monitor; } }


            // device specific code
            public event rcvCmdDelegate EvRcv;
            public async Task<DeviceErrDef> Rcv(int CmdIdx, byte[] Dat)
            {
                return DeviceErrDef.None;
            }
            public void Build()
            {

            }
            public byte[] XmitDat(int CmdIdx)
            {
                byte[] Dat = new byte[1];
                return Dat;
            }
            public void Remove()
            {

            }
        }
        #endregion

        public enum DeviceErrDef
        {
            None,
            Err,
        }

        public enum Parms
        {
            IO = 0
        }

        public enum RW
        {
            R = 0,
            W = 1,
            RW = 2
        }

        /// <summary>
        /// Numeric values are sent on the wire as byte 3 of FC23 frames, index devices, and are
        /// cast to RegDeviceDesignatorDef by Designator, so renumbering changes all three. The
        /// alias names share their target's value.
        /// </summary>
        public enum RegDeviceDef : int
        {
            Undef = 0,
            i_IO_R16_R10i8 = 1,
            i_ZnSr_cc764_cc765 = 2,
            i_AuxSr_cc764 = 3,
            i_PV8 = 4,
            i_cc200hv5 = 5,
            RH_STH01 = 6,
            VRF_Procon_Mod_IP50 = 7,
            VRF_Procon_MelcoBEMS_Mini_A1M = 8,
            VRF_IntersisBox_FJ_RC_MBS_1 = 9,
            VRF_Dakin = 10,
            IO_4 = i_IO_R16_R10i8,
            IO_module = i_IO_R16_R10i8,
            IoDef = i_IO_R16_R10i8,
            LocalSensor = i_IO_R16_R10i8,
            eRelay = i_IO_R16_R10i8,
            ZoneZrDef = i_ZnSr_cc764_cc765,
            eZone = i_ZnSr_cc764_cc765,
            ExSensorDef = i_AuxSr_cc764,
            eExSensor = i_AuxSr_cc764,
            PV_module = i_PV8,
            ePv = i_PV8,
            STH01RH = RH_STH01,
            eRHDewPt = RH_STH01,
            eFusion_Wifi = 11,
        }

        // devices[] indexes under the names the engine's other modules use
        public enum DeviceDef : int
        {
            Modbus1 = (int)RegDeviceDef.i_IO_R16_R10i8,
            Modbus2 = (int)RegDeviceDef.i_ZnSr_cc764_cc765,
            FloorSensorPV = (int)RegDeviceDef.i_PV8,
            VRFOptions = (int)RegDeviceDef.VRF_Dakin,
            VRFFujitsu = (int)RegDeviceDef.VRF_IntersisBox_FJ_RC_MBS_1,
            VRFMelco = (int)RegDeviceDef.VRF_Procon_MelcoBEMS_Mini_A1M,
            VRFModIP50 = (int)RegDeviceDef.VRF_Procon_Mod_IP50,
        }

        public enum DevIdxDef : int
        {
            ZControl = (int)RegDeviceDef.i_ZnSr_cc764_cc765,
            IOControl = (int)RegDeviceDef.i_IO_R16_R10i8,
        }

        public enum Dev : int
        {
            ExSensor = (int)RegDeviceDef.i_AuxSr_cc764,
            AnaIn = (int)RegDeviceDef.i_IO_R16_R10i8,
        }

        /// <summary>
        /// Matched to RegDeviceDef by number only, so 1 is IO, 2 Zn, 3 Sr, 4 Pv and 5 DRADETRO; a
        /// Device of value 7 therefore shows as Rh.
        /// </summary>
        public enum RegDeviceDesignatorDef : int
        {
            U = 0,
            IO,
            Zn,
            Sr,
            Pv,
            DRADETRO,
            RH_STH01,
            Rh,
            Dp,
            VRF_IP50,
            VRF_Procon_MelcoBEMS_Mini_A1M,
            VRF_IntersisBox_FJ_RC_MBS_1,
            VRF_Dakin
        }

        /// <summary>
        /// All has its own value 3, which NextSchedCmdIdx treats like None.
        /// </summary>
        public enum SchFilterDef
        {
            None,
            Sla,
            Dev,
            noFilter = None,
            Off = None,
            SchedulerSlaFilter = Sla,
            DeviceFilter = Dev,
            All = 3,
        }

        public enum RegErrDef : int
        {
            None,
            RegsFull,
        }

        /// <summary>
        /// DeviceMonitor.Status returns only the first three values.
        /// </summary>
        public enum DeviceStatDef
        {
            Active,
            NoComms,
            NotinSystem,
            Timeout_Error = NoComms,
            Crc_Error = 3,
        }

        /// <summary>
        /// SlaAddr adds Idx + 1 to these bases: zone Idx 2 gives 60 + 2 + 1 = 63, and RH Idx 0
        /// gives slave 1.
        /// </summary>
        public enum DeviceSlaAddrBase
        {
            RH = 0,
            DewPt = 10,
            IO = 30,
            PV = 40,
            AuxSr = 50,
            Zone = 60,
            cc200Hv5 = 100,
            VRF = 110
        }

        /// <summary>
        /// Write-only. Setting None also clears all filter criteria; setting Sla or Dev keeps the
        /// criteria set earlier, so set SchFilterSla, SchFilterDev or SchFilterDevIdx as well.
        /// </summary>
        public static Core.ModbusMaster.SchFilterDef SchFilter
        {
            set
            {
                _SchFilter = value;
                if (_SchFilter == Core.ModbusMaster.SchFilterDef.None)
                {
                    _SchFilterSla = 0;
                    _SchFilterDev = RegDeviceDef.Undef;
                    _SchFilterDevIdx = 0;
                }
            }
        }
        /// <summary>
        /// Releasing the lock writes the filter field directly, so the old filter criteria stay
        /// stored and apply again if a filter is switched back on.
        /// </summary>
        public static bool SchIdxLock
        {
            set
            {
                _SchIdxLock = value;
                if (_SchIdxLock == false)
                {
                    _SchFilter = SchFilterDef.None;    // when this is set false the scheduler steps through all commands again
                }
            }
        }
        public static bool SchIdxReq
        {
            set
            {
                _SchIdxReq = value;
            }
        }
        /// <summary>
        /// Jumps the scheduler to this index and requests a send; values at or above RegsMax are
        /// ignored. With SchIdxLock off, Exec advances once more before sending, so the command
        /// after this index is the one sent.
        /// </summary>
        public static int CmdIdxReq
        {
            set
            {
                if (value < Core.ModbusMaster.RegsMax)
                {
                    _SchIdx = value;
                    _ReqXmit = true;
                }
            }
        }
        public static int SchFilterSla { set { _SchFilterSla = value; } }
        public static RegDeviceDef SchFilterDev { set { _SchFilterDev = value; } }
        public static int SchFilterDevIdx { set { _SchFilterDevIdx = value; } }

        /// <summary>
        /// Holds the result of the last XmitRaw call.
        /// </summary>
        public static SerialTransport.ErrDef err = (SerialTransport.ErrDef)SerialTransport.ErrDef.Idle;


        public static string portName = "";
        public static int baudRate;
        public static int parity;
        public static int databits;
        public static int stopbits;
        public static bool DataDirCtrlEnable;
        public static bool enable;

        public static int CntOpen = 0;

        public static int CntClose = 0;
        public static int RcvTimeout;
        public static int RCVbufLen = 100;

        public static bool InSetup;

        #region Parameter Model

        /// <summary>
        /// Holds whatever the last frame builder stored: FC23 and FC16 store the target slave's
        /// address, FC03 and FC06 store this master's Address setting.
        /// </summary>
        private static int XmitSlaAddr = 0;
        private static int XmitRegAddr = 0;
        /// <summary>
        /// Set by every frame builder; the receive handler compares the reply's slave address with
        /// this command's slave and passes the payload to this command's device.
        /// </summary>
        public static int ActiveCmdIdx = 0;     // used to verify rcv cmdIdx is correct
        /// <summary>
        /// Reply assembly buffer of 50 bytes; rcvIdx is its write position and is reset by each
        /// frame builder and after each complete frame.
        /// </summary>
        private static byte[] rcvBuf = new byte[LEN_RCVBUF];
        private static int rcvIdx;

        /// <summary>
        /// One scheduled request; Add copies these fields into a new object, so a caller can reuse
        /// and change its own instance between calls.
        /// </summary>
        public class CmdDef
        {
            public Core.ModbusMaster.RegDeviceDef Device;
            public bool Enable;
            public int Idx;
            public int ParmIdx;
            public int ParmIdxIdx;
            public int ParmData;
            public FC_CmdDef FC;    // Enables modbus parameter to be fully configurable
            public int ParmDelay;   // Used for AC units. The time in minutes before the ParmData is acknowledged, before defaulting to zone control
            public string LabelPostFix;
            public int Timeout;

            public CmdDef()
            {
                this.Device = RegDeviceDef.Undef;
                ParmIdx = 0;
                Idx = 0;
                ParmData = 0;
                Enable = false;
                ParmDelay = 0;
                LabelPostFix = "";
                Timeout = 0;
            }
        }
        /// <summary>
        /// Default allocates Cmd with this count, and every table loop is bounded by it, so
        /// changing it through regMax only takes effect safely when Default runs again.
        /// </summary>
        public static int RegsMax = 160;
        public static CmdDef[] Cmd;
        /// <summary>
        /// Passed to the CRC check of FC03 replies; FC23 replies use the additive checksum instead.
        /// </summary>
        public static bool EnableCRC;         // if valid crc appended to fc types (16 & 23)
        public static bool EnableToken;  // enables passing token 
        public static int Address;
        public static int MasterMax;
        public static bool TokenInPossessionOf;
        public static int TokenInPossessionOfMontor;
        public static int TokenTickCntrMonitor;
        public static bool TokenTickCntrMonitorInitiate;
        public static int TokenTickCntrMax;
        public static bool TokenTickCntrMonitorTripDetected;
        public static int TokenTickCntrAbsoluteMax;

        #endregion
        /// <summary>
        /// returns the length of the register
        /// </summary>
        public static int regMax { get { return RegsMax; } set { RegsMax = value; } }
        public static bool Enable { get { return enable; } set { enable = value; } }

        public static RegDeviceDef ActiveDevice;
        /// <summary>
        /// Reply bytes beyond 50 are dropped, so a reply whose expected length (5 plus its byte
        /// count) is over 50 can never complete and is released only by the pending countdown.
        /// </summary>
        private const int LEN_RCVBUF = 50;
        public const int InValidT = (int)65486;
        /// <summary>
        /// PV payload length; FC23 frames add 13 bytes of header and checksum, giving 31 bytes on
        /// the wire.
        /// </summary>
        public const int FC23_WRITE_DAT_BYTE_LEN = 18;

        #region DeviceFramwork

        public static Utils.Status<SerialTransport.ErrDef> ModbusMasterStatus
        {
            get { return _ModbusMasterStatus; }
            set { _ModbusMasterStatus = value; }
        }

        /// <summary>
        /// Frames and sends the command, records Busy or OK in the status (any other code is kept
        /// as the status value under the OK state), then always arms the wait for a reply: a failed
        /// send also holds the line for 3 Exec ticks.
        /// </summary>
        private async Task<SerialTransport.ErrDef> ModbusMaster_EvXmit(int CmdIdx, byte[] Dat)
        {

            SerialTransport.ErrDef err = await Xmit(CmdIdx, Dat);

            if (err == SerialTransport.ErrDef.Busy)
            {
                ModbusMasterStatus.state = new Utils.Status<SerialTransport.ErrDef>.State((int)SerialTransport.ErrDef.Busy, err);
            }
            else
            {
                ModbusMasterStatus.state = new Utils.Status<SerialTransport.ErrDef>.State((int)SerialTransport.ErrDef.OK, err);
            }
            ModbusMaster.RcvPending = true;
            ModbusMaster.RcvPendingCntr = ModbusMaster.RcvPendingCntrMax;


            return (err);
        }

        /// <summary>
        /// Appends the incoming bytes to rcvBuf, working out the frame length from the function
        /// code once three bytes exist: 5 plus the byte count for FC03 and FC23, 8 for FC06 and
        /// FC16. When the frame is complete and its slave matches the active command, the payload
        /// goes to the device handler and MasterRcvdEv. A reply that is rejected leaves RcvPending
        /// set, so Exec's countdown releases the line.
        /// </summary>
        private static async void SerialTransport_RcvEv(byte[] _rcvBuf)
        {
            try
            {
                int RcvLen = 0;
                int FC = 0;
                for (int idx = 0; idx < _rcvBuf.Length; idx++)
                {
                    if(rcvIdx < LEN_RCVBUF)
                    {
                        // 0xFF bytes are skipped only while a frame has not started; after the
                        // first byte every value is kept.
                        if ((rcvIdx == 0 && _rcvBuf[idx] != 0xFF) || rcvIdx > 0)
                        {
                            rcvBuf[rcvIdx] = _rcvBuf[idx];
                            rcvIdx++;
                        }
                    }
                }

                if (rcvIdx > 2)
                {
                    FC = rcvBuf[1];

                    // FC03 and FC23 replies carry their byte count in byte 2: a count of 4 gives 5
                    // + 4 = 9 bytes (address, code, count, data, two check bytes).
                    if (FC == 3)        // FC 3
                    {
                        RcvLen = 5 + (int)rcvBuf[2];
                    }
                    if (FC == 16)
                    {
                        RcvLen = 8;
                    }
                    else if (FC == 23)
                    {
                        RcvLen = 5 + (int)rcvBuf[2];        // 23 is sent by PV and IO and CC200Hv5
                    }
                    else if (FC == 6)
                    {
                        RcvLen = 8;
                    }
                }
                if (RcvLen > 0)
                {
                    // Any bytes received past RcvLen in the same delivery are discarded when the
                    // write position is reset.
                    if (rcvIdx >= RcvLen)
                    {
                        rcvIdx = 0;
                        int SlaAdr = (int)rcvBuf[0];

                        // Frames from any other slave are dropped here; the buffer has already
                        // been reset, so the next byte starts a new frame.
                        if (SlaAdr == ModbusMaster.SlaAddr(ModbusMaster.ActiveCmdIdx))
                        {
                            if (FC == 3 || FC == 23)
                            {
                                int byteCount = rcvBuf[2];

                                // Shorter payloads are dropped without clearing RcvPending.
                                if (byteCount >= 2)
                                {
                                    byte[] Dat = new byte[byteCount];

                                    for (int byteIdx = 0; byteIdx < byteCount; byteIdx++)
                                    {
                                        Dat[byteIdx] = rcvBuf[3 + byteIdx];
                                    }

                                    byte[] Buf = new byte[byteCount + 5];
                                    for (int byteIdx = 0; byteIdx < Buf.Length; byteIdx++)
                                    {
                                        Buf[byteIdx] = rcvBuf[byteIdx];
                                    }

                                    if (FC == 23)
                                    {
                                        // Checksum: 0xAAAA plus the sum of every byte except the
                                        // last two, compared with those two bytes read big-endian.
                                        // With at most 48 summed bytes the total stays below
                                        // 0xAAAA + 48 * 255 = 55930, so it never exceeds 16 bits
                                        // and needs no mask.
                                        int cksm = 0xAAAA;
                                        for (int idx = 0; idx < Buf.Length - 2; idx++)
                                        {
                                            cksm += (int)Buf[idx];
                                        }

                                        int rcvd_cksm = ((int)Buf[Buf.Length - 2] << 8) + (int)Buf[Buf.Length - 1];

                                        if (cksm == rcvd_cksm)
                                        {
                                            await ModbusMaster.devices[(int)Cmd[ActiveCmdIdx].Device].Rcv(ActiveCmdIdx, Dat);
                                            MasterRcvdEv?.Invoke(Buf, Dat, ActiveCmdIdx);
                                            ModbusMaster.RcvPending = false;
                                        }
                                    }
                                    else // FC == 03
                                    {
                                        // The whole reply buffer and the EnableCRC setting go to
                                        // the CRC check; only on success is the payload handed to
                                        // the device.
                                        if (CRC.crc16_valid(rcvBuf, EnableCRC))
                                        {
                                            await devices[(int)Cmd[ActiveCmdIdx].Device].Rcv(ActiveCmdIdx, Dat);   // ActiveCmdIdx is an index into Cmd[x]
                                            MasterRcvdEv?.Invoke(Buf, Dat, ActiveCmdIdx);
                                            ModbusMaster.RcvPending = false;
                                        }
                                    }
                                }
                            }
                            else if (FC == 16)
                            {

                                // FC16 replies are only reported through MasterRcvdEv; no device
                                // Rcv is called, and RcvPending is cleared only when that event
                                // has a subscriber.
                                byte[] MRcvbuf = new byte[RcvLen];
                                for (int idx = 0; idx < RcvLen; idx++)
                                {
                                    MRcvbuf[idx] = rcvBuf[idx];
                                }
                                byte[] Dat = new byte[2];
                                if (MasterRcvdEv != null)
                                {
                                    Dat[0] = rcvBuf[2];
                                    Dat[1] = rcvBuf[3];
                                    MasterRcvdEv?.Invoke(MRcvbuf, Dat, ActiveCmdIdx);
                                    ModbusMaster.RcvPending = false;
                                }
                            }
                            else if (FC == 6)
                            {
                                byte[] MRcvbuf = new byte[RcvLen];
                                for (int idx = 0; idx < RcvLen; idx++)
                                {
                                    MRcvbuf[idx] = rcvBuf[idx];
                                }
                                byte[] Dat = new byte[2];
                                // Bytes 4-5 of an FC06 reply are the value echoed by the slave,
                                // handed on as a two-byte payload.
                                Dat[0] = rcvBuf[4];
                                Dat[1] = rcvBuf[5];
                                if (MasterRcvdEv != null)
                                {
                                    MasterRcvdEv?.Invoke(MRcvbuf, Dat, ActiveCmdIdx);
                                    ModbusMaster.RcvPending = false;
                                }
                                // The device's Rcv runs even when no listener cleared RcvPending
                                // above.
                                await devices[(int)Cmd[ActiveCmdIdx].Device].Rcv(ActiveCmdIdx, Dat);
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

        #region Xmit Helpers
        /// <summary>
        /// Builds an 8-byte FC03 read request for the command's slave and register and appends the
        /// CRC; payload byte 0 is the register count. It resets the receive buffer and sets
        /// ActiveCmdIdx, so it must only be called for the request whose reply is expected next.
        /// </summary>
        public static byte[] XmitFC03(int CmdIdx, byte[] Dat)     // Local comms between controller and device, controller is the master
        {
            rcvIdx = 0;
            ModbusMaster.ActiveCmdIdx = CmdIdx;

            // Taken from the device's payload; the RH handler supplies 1.
            int NumOfRegOrFunc = Dat[0];

            serialTransport.FrameBufferLength = 8;

            byte[] Buf = new byte[serialTransport.FrameBufferLength];
            Buf[0] = (byte)ModbusMaster.SlaAddr(CmdIdx);
            ModbusMaster.XmitSlaAddr = ModbusMaster.Address;
            Buf[1] = 3; // Function 3, ReadHoldingRegisters
            // Register address is the parameter row's register plus ParmIdxIdx; an RH command with
            // ParmIdx 1 gives 1 + 0 = 1, sent as 0x00 0x01.
            ModbusMaster.XmitRegAddr = ModbusMaster.RegAddr(CmdIdx);
            Buf[2] = (byte)(ModbusMaster.XmitRegAddr >> 8);
            Buf[3] = (byte)(ModbusMaster.XmitRegAddr & 0xFF);

            // The count is cast to byte before the shift, so the high byte is always 0 and only
            // counts up to 255 can be sent.
            Buf[4] = (byte)((byte)NumOfRegOrFunc >> 8);
            Buf[5] = (byte)((byte)NumOfRegOrFunc & 0xFF);

            Buf = CRC.AddCRC(Buf);

            return Buf;
        }

        /// <summary>
        /// Builds an FC06 write of the command's ParmData to its register: ParmData 300 goes out as
        /// 0x01 0x2C. The payload from the device's XmitDat is not an argument here.
        /// </summary>
        public static byte[] XmitFC06(int CmdIdx)     // Local comms between controller and device, controller is the master
        {
            rcvIdx = 0;
            ModbusMaster.ActiveCmdIdx = CmdIdx;
            byte[] Buf = new byte[8];

            serialTransport.FrameBufferLength = 8;
            Buf[0] = (byte)ModbusMaster.SlaAddr(CmdIdx);
            ModbusMaster.XmitSlaAddr = ModbusMaster.Address;
            Buf[1] = 6; // Function 6, PresetSingleRegister
            ModbusMaster.XmitRegAddr = ModbusMaster.RegAddr(CmdIdx);
            Buf[2] = (byte)(ModbusMaster.XmitRegAddr >> 8);
            Buf[3] = (byte)(ModbusMaster.XmitRegAddr & 255);

            Buf[4] = (byte)((int)ModbusMaster.Cmd[CmdIdx].ParmData >> 8); //  parms (hi)
            Buf[5] = (byte)((int)ModbusMaster.Cmd[CmdIdx].ParmData & 255); //  parms (lo)

            Buf = CRC.AddCRC(Buf);

            return Buf;
        }

        /// <summary>
        /// Builds the FC23 frame: slave, 23, then bytes 2-3 carry 0 and the numeric device type,
        /// bytes 4-5 a read count of 9, bytes 6-8 zero, byte 9 the payload length halved and byte
        /// 10 the length, followed by the payload and two checksum bytes. A 10-byte zone payload
        /// gives a 23-byte frame.
        /// </summary>
        public static byte[] XmitFC23(int CmdIdx, byte[] Dat)
        {
            rcvIdx = 0;
            ModbusMaster.ActiveCmdIdx = CmdIdx;

            int _len = 13 + Dat.Length;

            byte[] Buf = new byte[_len];
            ModbusMaster.XmitSlaAddr = ModbusMaster.SlaAddr(CmdIdx);
            Buf[0] = (byte)ModbusMaster.XmitSlaAddr;
            Buf[1] = 23;        // Function 23, WriteReadMultipleRegister
            Buf[2] = 0;
            // The device type travels as its RegDeviceDef number, so a zone sensor frame carries 2
            // here.
            Buf[3] = (byte)Core.ModbusMaster.Cmd[CmdIdx].Device;

            Buf[4] = 0;
            Buf[5] = 0x09;  // No. of reg to be read

            Buf[6] = 0;
            Buf[7] = 0;
            Buf[8] = 0;
            Buf[9] = (byte)(Dat.Length >> 1);
            Buf[10] = (byte)(Dat.Length);

            for (int idx = 0; idx < Dat.Length; idx++)
            {
                Buf[11 + idx] = (byte)Dat[idx];
            }

            byte cksm_hi = 0;
            byte cksm_lo = 0;

            // Same additive checksum the receive handler checks, sent high byte first despite the
            // variable names: a total of 0xABCD goes out as 0xAB then 0xCD.
            int cksm = 0xAAAA;
            for (int idx = 0; idx < _len - 2; idx++)
            {
                cksm += (int)Buf[idx];
            }
            cksm_lo = (byte)(cksm >> 8);
            cksm_hi = (byte)(cksm);

            Buf[_len - 2] = cksm_lo;
            Buf[_len - 1] = cksm_hi;

            return Buf;
        }

        /// <summary>
        /// Builds an 11-byte FC16 frame writing one register (byte count 2) with the payload's
        /// first two bytes, followed by a standard Modbus CRC-16 computed inline. The payload must
        /// hold at least two bytes.
        /// </summary>
        public static byte[] XmitFC16(int CmdIdx, byte[] Dat)                   // AO16 Analog Output
        {
            rcvIdx = 0;
            ModbusMaster.ActiveCmdIdx = CmdIdx;
            int NoOfBytes = 11;

            byte[] Buf = new byte[NoOfBytes];
            ModbusMaster.XmitSlaAddr = ModbusMaster.SlaAddr(CmdIdx);
            Buf[0] = (byte)ModbusMaster.XmitSlaAddr;
            Buf[1] = 16;
            ModbusMaster.XmitRegAddr = ModbusMaster.RegAddr(CmdIdx);
            Buf[2] = (byte)(ModbusMaster.XmitRegAddr >> 8);
            Buf[3] = (byte)(ModbusMaster.XmitRegAddr & 255);

            Buf[4] = 0; // no of regs hi
            Buf[5] = 1; // no of regs lo

            Buf[6] = 2;
            Buf[7] = Dat[0];
            Buf[8] = Dat[1];

            // crc
            byte crc_lo = 0;
            byte crc_hi = 0;
            // Modbus CRC-16: starts at 0xFFFF, XORs in each byte, then for each of 8 bits shifts
            // right and XORs 0xA001 whenever the bit shifted out was 1; the low byte is sent
            // first.
            ushort crc16 = 0xFFFF;
            ushort Odd;

            for (int idx = 0; idx < NoOfBytes - 2; idx++)
            {
                ushort Byte = (ushort)Buf[idx];
                Odd = (ushort)((byte)Byte);
                crc16 ^= Byte;

                for (int bitIdx = 0; bitIdx < 8; bitIdx++)
                {
                    if ((crc16 & 1) == 1)
                    {
                        crc16 >>= 1;
                        crc16 ^= 0xA001;
                    }
                    else
                    {
                        crc16 >>= 1;
                    }
                }
            }
            crc_hi = (byte)(crc16 >> 8);
            crc_lo = (byte)(crc16);

            Buf[NoOfBytes - 2] = crc_lo;
            Buf[NoOfBytes - 1] = crc_hi;

            return Buf;
        }
        #endregion
        #region Xmit commands for master
        /// <summary>
        /// Send a command to the device
        /// Builds the frame for the command's function code and transmits it out on the comms port
        /// </summary>
        /// <param name="CmdIdx"></param>
        /// <param name="Dat"></param>
        /// <returns></returns>
        public static async Task<SerialTransport.ErrDef> Xmit(int CmdIdx, byte[] Dat)
        {
            // build buffer
            byte[] XmitDat = new byte[1];


            // Chooses the frame builder from the command's function code; every code other than
            // 06, 23 and 16, including the 0 left by some Builds, is framed as FC03.
            if(ModbusMaster.Cmd[CmdIdx].FC == FC_CmdDef.FC06_PRESET_SINGLE_REGISTER)
            {
                XmitDat = XmitFC06(CmdIdx);
            }
            else if (ModbusMaster.Cmd[CmdIdx].FC == FC_CmdDef.FC23_WRITE_READ)
            {
                XmitDat = XmitFC23(CmdIdx, Dat);
            }
            else if(ModbusMaster.Cmd[CmdIdx].FC == FC_CmdDef.FC16_PRESET_MULTIPLE_REGISTERS)
            {
                XmitDat = XmitFC16(CmdIdx, Dat);
            }
            else
            {
                XmitDat = XmitFC03(CmdIdx, Dat);
            }

            // Waits for the serial write; MasterXmitEv is raised only when the transport reports
            // OK.
            SerialTransport.ErrDef err = await serialTransport.Xmit(XmitDat);

            if (err == SerialTransport.ErrDef.OK)
            {
                MasterXmitEv?.Invoke(XmitDat, Dat, CmdIdx);
            
            }

            return err;
        }
        #endregion

        #region Xmit Helpers fo Base
        /// <summary>
        /// Sends a ready-made frame without touching the command table, ActiveCmdIdx or the receive
        /// buffer; a null frame returns Error without sending. The result is also kept in err.
        /// </summary>
        public static async Task<SerialTransport.ErrDef> XmitRaw(byte[] XmitDat)
        {
            err = SerialTransport.ErrDef.Error;
            if (XmitDat != null)
            {
                err = await serialTransport.Xmit(XmitDat);
            }
            return err;
        }
        #endregion
        #region Device management
        /// <summary>
        /// Undef is never reported as in use, even though empty slots hold it.
        /// </summary>
        public static bool IsDeviceInUse(Core.ModbusMaster.RegDeviceDef Device)
        {
            if (Device != RegDeviceDef.Undef)
            {
                for (int i = 0; i < ModbusMaster.RegsMax; i++)
                {
                    if (ModbusMaster.Cmd[i].Device == Device)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts commands, not units: an RH sensor adds two and a VRF zone four.
        /// </summary>
        public static int MaxInSystem(Core.ModbusMaster.RegDeviceDef Device)
        {
            int num = 0;
            if (Device != RegDeviceDef.Undef)
            {
                for (int i = 0; i < ModbusMaster.RegsMax; i++)
                {
                    if (ModbusMaster.Cmd[i].Device == Device)
                    {
                        num++;
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Matches the text against ToString of each value. For values that carry several names,
        /// such as i_IO_R16_R10i8 and its aliases, .NET returns only one name, so looking up an
        /// alias can fail and yield Undef.
        /// </summary>
        public static RegDeviceDef GetDevice(string devStr)
        {
            foreach (RegDeviceDef device in (RegDeviceDef[])Enum.GetValues(typeof(RegDeviceDef)))
            {
                if (device.ToString().Equals(devStr))
                {
                    return device;
                }
            }
            return RegDeviceDef.Undef;
        }

        /// <summary>
        /// Replaces each matching slot with a fresh empty command, leaving gaps that Add fills
        /// first. With the default arguments it only re-creates slots that are already empty;
        /// IsRemoveAll empties the whole table.
        /// </summary>
        public static void Remove(RegDeviceDef device = (RegDeviceDef)RegDeviceDef.Undef, bool IsRemoveAll = false)
        {
            for (int i = 0; i < ModbusMaster.RegsMax; i++)
            {
                if (ModbusMaster.Cmd[i].Device == device || IsRemoveAll)
                {
                    ModbusMaster.Cmd[i] = new CmdDef();
                }
            }
        }

        /// <summary>
        /// Copies the command into the first empty slot and returns RegsFull when every slot is
        /// taken. A command whose Device is Undef is stored and reported as added, yet its slot
        /// still counts as empty for the next Add.
        /// </summary>
        public static RegErrDef Add(CmdDef cmd)
        {
            RegErrDef rErr = RegErrDef.RegsFull;
            bool added = false;
            for (int i = 0; i < ModbusMaster.RegsMax; i++)
            {
                if (added == false)
                {
                    if (ModbusMaster.Cmd[i].Device == RegDeviceDef.Undef)
                    {
                        ModbusMaster.Cmd[i] = new CmdDef { Device = cmd.Device, Enable = cmd.Enable, Idx = cmd.Idx, ParmIdx = cmd.ParmIdx, ParmIdxIdx = cmd.ParmIdxIdx, ParmData = cmd.ParmData, FC = cmd.FC, ParmDelay = cmd.ParmDelay, LabelPostFix = cmd.LabelPostFix, Timeout = cmd.Timeout };
                        added = true;
                        rErr = RegErrDef.None;
                    }
                }
            }
            return rErr;
        }

        /// <summary>
        /// Example: a zone sensor command with Idx 4 gives 60 + 4 + 1 = 65.
        /// </summary>
        public static int SlaAddr(int CmdIdx)
        {
            return (int)Core.ModbusMaster.devices[(int)Core.ModbusMaster.Cmd[CmdIdx].Device].SlaAddrBase + Core.ModbusMaster.Cmd[CmdIdx].Idx + 1;
        }

        public static int RegAddr(int CmdIdx)
        {
            return (int)Core.ModbusMaster.devices[(int)Core.ModbusMaster.Cmd[CmdIdx].Device].deviceParm.PIdx(Core.ModbusMaster.Cmd[CmdIdx].ParmIdx) + Core.ModbusMaster.Cmd[CmdIdx].ParmIdxIdx;
        }

        /// <summary>
        /// Same numbering as SlaAddr, taken from an explicit base: cc200Hv5 with idx 0 gives 101.
        /// </summary>
        public static int cc200SlaAddr(DeviceSlaAddrBase device, int idx)
        {
            return ((int)device) + idx + 1;
        }

        /// <summary>
        /// Builds text such as "i_ZnSr_cc764_cc765 Zn #3 - North" from the device name, its prefix,
        /// the 1-based unit number and the optional suffix; empty slots read "Undef".
        /// </summary>
        public static string Label(int CmdIdx)
        {
            string lbl = "";

            if (Core.ModbusMaster.Cmd[CmdIdx].Device == Core.ModbusMaster.RegDeviceDef.Undef)
            {
                lbl = "Undef";
            }
            else
            {
                lbl = Core.ModbusMaster.Cmd[CmdIdx].Device.ToString() + " " + Core.ModbusMaster.devices[(int)Core.ModbusMaster.Cmd[CmdIdx].Device].Prefix + " #" + (Core.ModbusMaster.Cmd[CmdIdx].Idx + 1).ToString();
                if (Core.ModbusMaster.Cmd[CmdIdx].LabelPostFix.Length > 0)
                {
                    lbl += " - " + Core.ModbusMaster.Cmd[CmdIdx].LabelPostFix;
                }
            }

            return lbl;
        }

        /// <summary>
        /// Example: device value 2 with Idx 4 gives "Zn5", using the designator enum's name for the
        /// same number.
        /// </summary>
        public static string Designator(int CmdIdx)
        {
            return "" + (Core.ModbusMaster.RegDeviceDesignatorDef)(Core.ModbusMaster.Cmd[CmdIdx].Device) + (Core.ModbusMaster.Cmd[CmdIdx].Idx + 1).ToString();
        }
        #endregion

        public UInt32 _address = 0;
        /// <summary>
        /// Instance view of the static register address that the last frame builder stored.
        /// </summary>
        public int xmitRegAddr
        {
            get { return ModbusMaster.XmitRegAddr; }
            set { ModbusMaster.XmitRegAddr = value; }
        }
        public uint address
        {
            get { return this._address; }
            set { this._address = value; }
        }

        /// <summary>
        /// Closes the transport if one was created; the field keeps its reference, so Exec does not
        /// create a new transport afterwards.
        /// </summary>
        public void Close()
        {
            if (serialTransport != null)
            {
                serialTransport.Close();
            }
        }

        /// <summary>
        /// Shared by every instance and created by the first Exec; the frame builders change its
        /// FrameBufferLength before FC03 and FC06 frames.
        /// </summary>
        public static SerialTransport.SerialPortTransport serialTransport;

        #region Comms events
        /// <summary>
        /// Raised after a frame has been sent, and after a reply has been received
        /// </summary>
        public static event MasterXmitDelegate MasterXmitEv;
        /// <summary>
        /// Raised with the reply frame, its payload and ActiveCmdIdx; for FC06 and FC16 replies,
        /// whether it has a subscriber decides whether RcvPending is cleared.
        /// </summary>
        public static event MasterRcvdDelegate MasterRcvdEv;
        #endregion
    }
}
