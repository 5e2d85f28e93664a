/*
 * Builds the engine's module list and drives it. The constructor clears List and creates each
 * module class, whose constructor registers its Module, so the order of the new calls is the order
 * of Load, Exec and saving. Exec holds the lock while it takes one RTC time, runs each module's
 * Exec, runs the password monitor and saves the modules that asked for it. After releasing the
 * lock it handles an exit request and raises EvHeartbeat. Load, DefaultAll and _exit take the same
 * lock, so they do not overlap a pass.
 */
using System;
using System.Collections.Generic;
using Utils;

namespace Core
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // the registry of all engine modules: creates them, loads their files and runs them every second
    public class Modules
    {
        public delegate void HeartbeatEventHandler();
        public delegate void ScreenClosing();

        /// <summary>
        /// Raised at the end of each Exec after the lock is released; when ExitReq ends the
        /// process, it is not raised.
        /// </summary>
        public static event HeartbeatEventHandler EvHeartbeat;

        public static List<Module> List = new List<Module>();

        /// <summary>
        /// Stops saving in Exec only; _exit still saves pending requests.
        /// </summary>
        public static bool IsDisableWrite;
        public static bool ExitReq;
        /// <summary>
        /// Holds the file name of the module being loaded or saved, and is empty otherwise.
        /// </summary>
        public static string ProcessingModule = "";

        static readonly object locker = new object();

        public class FileProcessing
        {
            public bool IsFileProcessing;
            public string FileInProcessing = "";
        }

        // every module class registers its Module in its constructor
        public Modules()
        {
            lock (locker)
            {
                // Clearing first keeps a second Modules from registering every module twice.
                List.Clear();

                // SysEnv comes first so its file, which holds the serial number, loads before the
                // others, whose file IO uses SysEnv.SerialNumber.
                new SysEnv();
                new Env();
                new Zone();
                new ZoneSchedule();
                new Relay();
                new RelayAdv();
                new RelayC1Ext();
                new PV();
                new PV_Std();
                new PV_Adv();
                new AnaIn();
                new ExSensor();
                new DigIn();
                new DHWPriority();
                new Differential();
                new Cooling();
                new CentralManager();
                new RhDewPt();
                new VRF();
                new Motion();
                new Smoke();
                new CarbonMonoxide();
                new SMS();
                new Alarms();
                new ApiClient();
                new ModbusMaster();
                new ModbusSlave();
                new Zigbee();
            }
        }

        public static void Register(Module m)
        {
            List.Add(m);
        }

        public static void Load(bool reload)
        {
            lock (locker)
            {
                foreach (Module m in List)
                {
                    ProcessingModule = m.FileName;
                    m.Load();
                }
                ProcessingModule = "";
            }
        }

        public static void Exec()
        {
            lock (locker)
            {
                // One timestamp is shared by all modules in this pass.
                DateTime dt = Utils.RTC.Now;

                foreach (Module m in List)
                {
                    if (m.Exec != null)
                    {
                        try
                        {
                            m.status = m.Exec(dt);
                        }
                        catch
                        {
                            // A throwing Exec marks Error for this pass; the next successful call
                            // overwrites it.
                            m.status = Module.StatusDef.Error;
                        }
                    }
                }

                Env.PasswordMonitor(dt);

                if (IsDisableWrite == false)
                {
                    SaveRequested();
                }
            }

            // Checked outside the lock; _exit takes the lock again itself.
            if (ExitReq)
            {
                _exit();
            }

            EvHeartbeat?.Invoke();
        }

        /// <summary>
        /// Runs with the lock already held by its caller.
        /// </summary>
        static void SaveRequested()
        {
            foreach (Module m in List)
            {
                if (m.IsfileWriteReq)
                {
                    ProcessingModule = m.FileName;
                    m.Save();
                }
            }
            ProcessingModule = "";
        }

        public static void DefaultAll()
        {
            lock (locker)
            {
                foreach (Module m in List)
                {
                    m.Default();
                    // Each defaulted module is flagged, so the next Exec pass saves it unless
                    // writing is disabled.
                    m.IsfileWriteReq = true;
                }
            }
        }

        public static bool IsHealthy()
        {
            foreach (Module m in List)
            {
                // A single module in Error makes the whole engine unhealthy.
                if (m.status == Module.StatusDef.Error) return (false);
            }
            return (true);
        }

        public static FileProcessing IsFileProcessing()
        {
            FileProcessing fp = new FileProcessing();
            foreach (Module m in List)
            {
                if (m.IsFileProcessing)
                {
                    // When several modules are busy, the last one in the list is reported.
                    fp.IsFileProcessing = true;
                    fp.FileInProcessing = m.FileName;
                }
            }
            return (fp);
        }

        // saves what is pending and ends the program (update / reset)
        public static void _exit()
        {
            lock (locker)
            {
                SaveRequested();
            }
            Environment.Exit(0);
        }
    }
}
