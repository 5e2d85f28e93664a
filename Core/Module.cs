/*
 * Wraps one engine module's Default, DataIO and Exec callbacks together with its file and status
 * flags. The constructor registers the object in Modules.List, so the order in which modules are
 * created is the order in which they are loaded and run. Load and Save both go through IO. IO
 * hands the callbacks, the file name taken from the Id and SysEnv.SerialNumber to Utils.File, and
 * marks the module Error when the write fails or anything throws.
 */
using System;
using Utils;

namespace Core
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // one engine module: its data file (Default + DataIO), its 1 s Exec and its product licence flags
    public class Module
    {
        /// <summary>
        /// FileName is the entry's name, so renaming an entry changes which file that module reads
        /// and writes.
        /// </summary>
        public enum Id : byte
        {
            Env, Zone, ZoneSched, PV, PVStd, RelayAdv, RelayC1Ext, Relay, SMS, CentralManager, Cooling, DHWPriority,
            Differential, DigIn, ExSensor, RhDewPt, VRF, AnaIn, ModbusMaster, ModbusSlave, Zigbee, Motion, Smoke,
            CarbonMonoxide, IOModule, Apg_Pvs, Apg_Pva, PVAdv, SysEnv, ApiClient, Alarms,
        }

        public enum StatusDef { Idle, Running, Error }

        public Id id;
        public string label;
        public StatusDef status = StatusDef.Idle;
        /// <summary>
        /// Set to ask for a save; Modules saves the flagged modules after its Exec pass.
        /// </summary>
        public bool IsfileWriteReq;
        public bool IsFileProcessing;

        public Func<bool> Default;
        public Func<byte[], DatIODirDef, byte[]> DataIO;
        public Func<DateTime, StatusDef> Exec;

        // the licence and enable flags: one value each, read under both spellings
        public bool IsProductLicienced { get; private set; }
        /// <summary>
        /// The lowercase forms read and write the same values as the capitalised properties.
        /// </summary>
        public bool isProductLicienced { get { return (IsProductLicienced); } }
        public bool IsProductEnabled { get; set; }
        public bool isProductEnabled { get { return (IsProductEnabled); } set { IsProductEnabled = value; } }

        /// <summary>
        /// Exec may be null, and Modules.Exec skips such modules.
        /// </summary>
        public Module(Id id, Func<bool> Default, Func<byte[], DatIODirDef, byte[]> DataIO, Func<DateTime, StatusDef> Exec = null,
            bool isProductLicienced = false, bool isProductEnabled = false, bool option = false, string label = "")
        {
            this.id = id;
            this.Default = Default;
            this.DataIO = DataIO;
            this.Exec = Exec;
            this.IsProductLicienced = isProductLicienced;
            this.IsProductEnabled = isProductEnabled;
            this.label = label;

            Modules.Register(this);
        }

        public string FileName
        {
            get
            {
                return (id.ToString());
            }
        }

        public void Load()
        {
            IO(DatIODirDef.READfmFILE);
        }

        public void Save()
        {
            // Cleared before writing, so a failed write is not retried until something sets the
            // flag again.
            IsfileWriteReq = false;
            IO(DatIODirDef.WRITEtoFile);
        }

        void IO(DatIODirDef dir)
        {
            IsFileProcessing = true;
            try
            {
                Utils.File.StateDef st = new Utils.File().IOAsync(SysEnv.SerialNumber, dir, Default, DataIO, FileName);
                // Only this state or an exception marks Error, and nothing here resets status.
                if (st == Utils.File.StateDef.ErrUnableToWriteFile)
                {
                    status = StatusDef.Error;
                }
            }
            catch
            {
                status = StatusDef.Error;
            }
            // Reached after both success and failure.
            IsFileProcessing = false;
        }
    }
}
