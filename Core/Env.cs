/*
 * Holds the controller's global settings as static state on Env, with most of the stored settings
 * in the DatDef object referenced by Dat. Constructing an Env hands its Default and DataIO methods
 * to a Module, then applies the defaults. DataIO moves a fixed list of Dat fields, plus the
 * manifold layout in Dat.init, to or from a byte record. Init.Build turns that layout into relay,
 * zone, PV and Modbus device configuration, then flags those modules for saving. The payment,
 * user-password and service-due checks read and update flags in Dat, using months numbered from
 * zero.
 */
using System;
using Utils;

namespace Core;

public class Env
{
    public static string InstallerStatusMessage = "";
    public static Module module;
    public static bool IsCentralControlActive;
    public static string RefDir;
    public static string InstallerName;
    public static string InstallerContact;
    public static string InstallerPhone;
    public static int PortPC;

    public static string DefefaultPassword = "password123";
    public static string ModbusRemoteIP;
    public static string DownLoadDir;
    public static string UIPW;

    public static bool EnableWatchDog;

    /// <summary>
    /// Windows through Warmth take the implicit values 0 to 5, so the explicit 6 on Dark is the
    /// next value in sequence.
    /// </summary>
    public enum UIBackgroundImageTypes
    {
        Windows,
        RedSky,
        Shell,
        Smoke,
        Life,
        Warmth,
        Dark = 6,
    }

    /// <summary>
    /// Kept as a byte here, while DatDef.UIHomeBackgroundImage is an int; the two are separate
    /// fields.
    /// </summary>
    public static byte UIHomeBackgroundImage;

    /// <summary>
    /// Static limits held apart from the per-install limits in DatDef. Default writes its own,
    /// different values into Dat, for example MaxSp 30 here against 60 in BoundarySP.
    /// </summary>
    public static class BoundarySP
    {
        public static int MaxFP = 12;
        public static int MaxSp = 60;
        public static int MinSp = 30;
        public static int MaxDHWSp = 70;
        public static int MinDHWSp = 30;
        public static int MaxUFHSB = 10;
        public static int MinUFHSB = 9;
        public static int MaxProbeSp = 99;
        public static int MinProbeSp = 30;
        public static int MaxRHSp = 99;
    }

    /// <summary>
    /// Settings record for the whole controller. DataIO stores only part of it; fields it does not
    /// touch keep whatever value is in memory and fall back to defaults whenever Default replaces
    /// Dat.
    /// </summary>
    public class DatDef
    {
        public byte Rev;

        // Payment and User Password
        public int PymtPw1;

        public int PymtPw2;
        public int PymtPw3;
        public int PymtPw4;
        /// <summary>
        /// While false, PaymentRcvd always returns true and PasswordMonitor never sets
        /// PymtMonthReached.
        /// </summary>
        public bool PymtEnable;
        public bool PymtRcvd;

        /// <summary>
        /// Zero-based month: PasswordMonitor compares PymtMonth + 1 with DateTime.Month, so 0
        /// matches January and 11 matches December.
        /// </summary>
        public int PymtMonth;
        public bool PymtMonthReached;
        public bool PwUserEnable;
        public bool PwUserActive;
        public int UserPasswordId1;
        public int UserPasswordId2;
        public int UserPasswordId3;
        public int UserPasswordId4;
        /// <summary>
        /// Countdown decremented by each PasswordMonitor call. It is not part of the DataIO record,
        /// so its value is kept only in memory.
        /// </summary>
        public int UserPasswordTimer;
        public bool PwEngEnable;
        public int EngPw1;
        public int EngPw2;
        public int EngPw3;
        public int EngPw4;

        /// <summary>
        /// DataIO stores the password, connection string and disable flag. The DHCP IP and
        /// DB-refresh fields are not part of its record.
        /// </summary>
        public string RemoteAccessPassword;
        public string RemoteAccessConnectionString;
        public bool RemoteAccessDisable;
        public string RemoteAccessDCHP_IP;
        public bool RemoteAccessRequestDBRefresh;

        /// <summary>
        /// DataIO does not store these installer fields.
        /// </summary>
        public string InstallerName;
        public string InstallerContact; // Email ID
        public string InstallerPhone;

        // DataBase Password

        public sbyte PswdPayMonth;
        public sbyte PswdCoolingMin;
        public sbyte PswdFrostProtect;
        public bool PswdSchedCoolingMax;
        public bool PswdBAndAConfig;
        public bool ExtendBasicInstall;

        public sbyte EnvDHWSPMax;
        public sbyte EnvDHWSPMin;
        public sbyte EnvDHWHys;
        public sbyte EnvDHWDay;
        public sbyte EnvDHWAMPM;
        public sbyte EnvDHWHour;

        public bool SnsOffHCForce;
        public bool SnsOffDHWForce;
        public bool SnsOffHCFollowReq;
        public bool SnsOffDHWFollowReq;

        public bool EnvSched7Day;
        public bool EnvSched5or2Day;
        public bool EnvSched24Hr;
        public bool EnvSchedSingleSP;

        public sbyte EnvScrnHome;
        public sbyte EnvScrnServiceMnthDue;
        public bool EnvScrnZnAdv;
        public bool EnvScrnEnable;
        public bool EnvScrnUnserviced;

        public sbyte EnvNtwkMaxAux;
        public sbyte EnvNtwkPort;
        public bool EnvNtwkEnable;

        /// <summary>
        /// Set by Default, for example MaxSp 30 and MinSp 16, and stored by DataIO. They are not
        /// tied to BoundarySP.
        /// </summary>
        public int MaxFP;
        public int MaxSp;
        public int MinSp;
        public int MaxDHWSp;
        public int MinDHWSp;
        public int MaxUFHSB; // UFH Sp Boost Max
        public int MinUFHSB; // UFH Sp Boost Min
        public int MaxProbeSp;
        public int MinProbeSp;

        /// <summary>
        /// Build sets this to 7 when VRF cooling is chosen, otherwise to 0.
        /// </summary>
        public int max_ac;

        /// <summary>
        /// Build sets this to the number of zone profiles it allocated, which is 0 for Zigbee
        /// sensors.
        /// </summary>
        public int max_zones;
        public int max_ExSensors;
        public int max_CustomLabels;
        public int UILogoIdx;

        public int UIHomeBackgroundImage;
        public bool UIHomeBackgroundImageLock;
        public int UISubScreenBackgroundImage;
        public bool UISubScreenFollowHomeScreen;

        public bool UIZoneScreenAdvEnable;
        /// <summary>
        /// DataIO stores this as a single byte through a cast. A value outside the enum's three
        /// values would still round-trip unchanged.
        /// </summary>
        public ScheduleDef Schedule;
        public bool FloorTempProgEnable;
        public sbyte FloorTemp;
        public bool EnableArchiveToUSB;
        /// <summary>
        /// DataIO stores both off-line states as single bytes, after the temperature limits.
        /// </summary>
        public OffLineStateDef HeatingOffLineState;
        public OffLineStateDef DHWOffLineState;
        public bool ScheduleSingleSetPoint;
        public bool ScheduleDefaultAdv;

        // DHW
        public int DHWHyst;

        /// <summary>
        /// Default sets day 6 with the note Sat, hour 4 and duration 0.
        /// </summary>
        public int DHWLegionellaDay;
        public int DHWLegionellaHour;
        public int DHWLegionellaDuration;
        public int ConsoleId;

        public bool ServiceDueEnable;
        public bool ServiceDueUnserviced;
        /// <summary>
        /// Zero-based month, matched against DateTime.Month - 1 in ServiceRequired.
        /// </summary>
        public int ServiceDueMonth;
        public bool EnableWatchDog;

        public int SpareInt;
        public byte SpareByte;

        public byte SpareBool;

        public bool FactoryDebug;
        public UITouchScreenDef UITouchScreen;

        // Comm
        public string ComDevice;
        public int Port;
        public int Baud;
        public int Parity;
        public int StopBits;
        public int HandShake;
        public int DataBits;
        public bool DataDirCtrl;

        public bool IsCreatandCopytoCloudCompleted;
        public bool IsDateTimeRemote;

        /// <summary>
        /// Manifold layout used by Init.Build and by the tail of the DataIO record.
        /// </summary>
        public Init init;

        /// <summary>
        /// Every DatDef starts with a fresh default Init, so init is non-null before DataIO indexes
        /// its arrays.
        /// </summary>
        public DatDef()
        {
            init = new Init();
        }
    }

    /// <summary>
    /// Default assigns a new DatDef here. Any reference taken to an earlier Dat no longer follows
    /// the live settings after that.
    /// </summary>
    public static DatDef Dat = new();
    public static int FloorTempMax = 10;

    /// <summary>
    /// Default allocates max_cc200hv5 of these, each with a Zn array of Zone.MaxZones elements.
    /// </summary>
    public struct CC200hv5Def
    {
        public int Id;
        public bool IsModified;
        public int MasterMode;
        public int MasterSeason;
        public ZoneDef[] Zn;
    }

    public static string DeviceId = "";
    public static short EE_ZONE_PROFILE_LEN = 14;
    public static int UserScreenTimerTimeout = 60;
    public static int max_cc200hv5 = 5;
    public static int max_CustomLabels = 20;
    /// <summary>
    /// Length bounds for the remote access password, 8 to 20 characters.
    /// </summary>
    public static int RemoteAccessPasswardMaxLen = 20;
    public static int RemoteAccessPasswardMinLen = 8;

    public static string DefaultRemoteAccessConnectionString =
        "https://www.heatingvendor.example/";

    public static CC200hv5Def[] CC200hv5;

    public enum SystemOverrideDef
    {
        None,
        Emulation,
        RelayOverride,
    }

    /// <summary>
    /// Only three distinct byte values exist (0, 1, 2). Every alias equals one of them, so
    /// comparisons cannot tell aliases of the same value apart.
    /// </summary>
    public enum ScheduleDef : byte
    {
        _7_day,
        _5_2_day,
        _Week,
        _7DayWk = _7_day,
        s7Day = _7_day,
        _5DayWk2Day = _5_2_day,
        Weekday5p2 = _5_2_day,
        s52Day = _5_2_day,
        Daily = _Week,
        s24Hr = _Week,
    }

    public enum UITouchScreenDef : byte
    {
        Size7Inch,
        Size5Inch,
    }

    public enum OffLineStateDef : byte
    {
        FollowReqState,
        ForceOff,
    }

    public enum UIZoneFrameDef
    {
        SetPoint,
        Schedule,
        History,
        Advanced,
    }

    public enum CoolingMaxSelDef : byte
    {
        Off,
        Fan_Speed_1,
        Fan_Speed_2,
        Fan_Speed_3,
    }

    public enum FactorySetupDef : byte
    {
        _Basic,
        _32ZoneNonConf,
        _32ZoneConf,
    }

    /// <summary>
    /// T and SP are static, so they belong to the type and are shared, not held by each element of
    /// a Zn array.
    /// </summary>
    public struct ZoneDef
    {
        public static int T;
        public static int SP;
    }

    public static bool IsSysCooling;
    public static bool IsSysCoolingOverrideHeating;
    public static bool IsSysUfhHeating;
    public static bool IsSysHeating;
    public static bool IsSysDHWHeating;
    public static bool SysDHWPresent;
    public static bool SysDHWBoostActive;
    public static int SysDHWZnIdx;
    public static bool IsSysRADHeating;
    public static bool SysCO2Enabled;
    public static bool SysRelHumidityEnabled;
    public static bool IsSysEUFHHeating;
    public static bool IsSysRelativeHumidityThresholdExceeded;
    /// <summary>
    /// Set by DataIO after every read or write.
    /// </summary>
    public static bool IsRefreshBackground;
    /// <summary>
    /// Default sizes each label array to Dat.max_CustomLabels (20). Entries that have no name are
    /// set to empty strings, not left null.
    /// </summary>
    public static string[] CustomLabelZone;
    public static string[] CustomLabelExSensor;
    public static string[] CustomLabelIODevice;

    /// <summary>
    /// Passes Default and DataIO to the Module as callbacks along with fixed flags, then runs
    /// Default at once so the statics are populated before any load.
    /// </summary>
    public Env()
    {
        module = new Module(
            Module.Id.Env,
            Default,
            DataIO,
            null,
            false,
            true,
            false,
            "");
        Default();
    }

    /// <summary>
    /// Rebuilds the CC200hv5 array and replaces Dat with a new DatDef, so every DatDef field not
    /// assigned below keeps its type default. It also resets the label arrays and the CO2 and
    /// humidity flags. It always returns true.
    /// </summary>
    public static bool Default()
    {
        CC200hv5 = new CC200hv5Def[max_cc200hv5];
        for (int i = 0; i < max_cc200hv5; i++)
        {
            CC200hv5[i] = new CC200hv5Def();
            CC200hv5[i].Zn = new ZoneDef[Zone.MaxZones];
        }

        // Everything assigned to Dat after this point lands on the new object. Fields set before a
        // Default call are lost.
        Dat = new DatDef();
        Dat.RemoteAccessPassword = DefefaultPassword;
        Dat.RemoteAccessConnectionString = "http://localhost:51240//cc200Hub";

        Dat.RemoteAccessDCHP_IP = "";
        Dat.PswdPayMonth = 0;
        Dat.PswdCoolingMin = 0;
        Dat.PswdFrostProtect = 0;
        Dat.PswdSchedCoolingMax = false;
        Dat.PswdBAndAConfig = false;
        Dat.ExtendBasicInstall = false;

        // The Zone limits are cast to sbyte, so the stored value follows the sbyte range.
        Dat.EnvDHWSPMax = (sbyte)Zone.MaxSpDHWMax;
        Dat.EnvDHWSPMin = (sbyte)Zone.MaxSpDHWMin;
        Dat.EnvDHWHys = 0;
        Dat.EnvDHWDay = 0; // MON
        Dat.EnvDHWAMPM = 0; // AM
        Dat.EnvDHWHour = 0;

        Dat.SnsOffHCForce = false;
        Dat.SnsOffDHWForce = false;
        Dat.SnsOffHCFollowReq = false;
        Dat.SnsOffDHWFollowReq = false;

        Dat.EnvSched7Day = false;
        Dat.EnvSched5or2Day = false;
        Dat.EnvSched24Hr = false;
        Dat.EnvSchedSingleSP = false;

        Dat.EnvScrnHome = 0;
        Dat.EnvScrnServiceMnthDue = 0; // Jan
        Dat.EnvScrnZnAdv = false;
        Dat.EnvScrnEnable = false;
        Dat.EnvScrnUnserviced = false;

        Dat.EnvNtwkMaxAux = 0;
        Dat.EnvNtwkPort = 0;
        Dat.EnvNtwkEnable = false;

        Dat.max_zones = 0;
        Dat.max_ExSensors = 0;
        // Defaults differ from BoundarySP, for example MinDHWSp 5 here against 30 there.
        Dat.MaxFP = 4;
        Dat.MaxSp = 30;
        Dat.MinSp = 16;
        Dat.MaxDHWSp = 70;
        Dat.MinDHWSp = 5;
        Dat.MaxUFHSB = 8;
        Dat.MinUFHSB = 3;
        Dat.MaxProbeSp = 30;
        Dat.MinProbeSp = 3;
        Dat.max_ac = 0;

        // Custom Zone labels and panel layout

        Dat.max_CustomLabels = 20;
        // Sized from Dat.max_CustomLabels set just above, so that assignment must come first.
        CustomLabelZone = new string[Env.Dat.max_CustomLabels];
        CustomLabelZone[0] = "Kitchen";
        CustomLabelZone[1] = "Living Room";
        CustomLabelZone[2] = "Sitting Room";
        CustomLabelZone[3] = "Office";
        CustomLabelZone[4] = "Master Bedroom";
        CustomLabelZone[5] = "BedRoom";
        CustomLabelZone[6] = "Ensuite";
        CustomLabelZone[7] = "Den";
        CustomLabelZone[8] = "Lounge";
        CustomLabelZone[9] = "Domestic Hot Water";
        CustomLabelZone[10] = "Immersion";
        // Fills indexes 11 to 19 with empty strings, leaving no null entries.
        for (int i = 11; i < Env.Dat.max_CustomLabels;
             i++)
        {
            CustomLabelZone[i] = "";
        }

        // Custom Labels for External sensors
        CustomLabelExSensor = new string[Env.Dat.max_CustomLabels];
        CustomLabelExSensor[0] = "External Sensor";
        CustomLabelExSensor[1] = "Flow Sensor";
        CustomLabelExSensor[2] = "Return Sensor";
        CustomLabelExSensor[3] = "Pipe Sensor";
        CustomLabelExSensor[4] = "Tank Sensor";
        for (int i = 5; i < Env.Dat.max_CustomLabels;
             i++)
        {
            CustomLabelExSensor[i] = "";
        }

        // Custom Lables for Io Devices
        CustomLabelIODevice = new string[Env.Dat.max_CustomLabels];
        CustomLabelIODevice[0] = "Pump";
        CustomLabelIODevice[1] = "Actuator";
        CustomLabelIODevice[2] = "Boiler";
        CustomLabelIODevice[3] = "Switch";
        for (int i = 4; i < Env.Dat.max_CustomLabels;
             i++)
        {
            CustomLabelIODevice[i] = "";
        }

        // Home screen
        Dat.UILogoIdx = 0;

        // DHW hysteresis 4. Legionella runs on day 6, hour 4, duration 0.
        Dat.DHWHyst = 4;
        Dat.DHWLegionellaDay = 6; // Sat
        Dat.DHWLegionellaHour = 4;
        Dat.DHWLegionellaDuration = 0;

        Dat.ScheduleSingleSetPoint = true;

        SysCO2Enabled = false;
        SysRelHumidityEnabled = false;

        Dat.ConsoleId = 1;

        Dat.PwUserEnable = false;
        Dat.ServiceDueEnable = false;
        Dat.ServiceDueMonth = 0; // Jan
        Dat.HeatingOffLineState = OffLineStateDef.FollowReqState;
        Dat.DHWOffLineState = OffLineStateDef.FollowReqState;

        // Replaces the Init created by the DatDef constructor with another default Init.
        Dat.init = new Init();

        return true;
    }

    /// <summary>
    /// Moves Dat fields through File.BufIO in one fixed order, advancing ptr. Reading and writing
    /// walk the same list, so adding, removing or reordering a call shifts every later field and
    /// misreads records saved before the change. Returns the first ptr + 1 bytes of the buffer.
    /// </summary>
    public static byte[] DataIO(byte[] buf, DatIODirDef dir)
    {
        byte[] result;
        int ptr;

        // For a write the caller's buffer is replaced by a new 600-byte buffer; for a read the
        // caller's buffer is parsed.
        if (dir == DatIODirDef.Write)
        {
            int size = 600;
            buf = new byte[size];
        }

        // Byte offset shared by every BufIO call. Each call advances it past the field it handled.
        ptr = 0;
        // get values
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.max_zones);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.max_ExSensors);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.MaxSp);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.MinSp);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.MaxUFHSB);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.MinUFHSB);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.MaxProbeSp);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.MinProbeSp);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.MaxDHWSp);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.MinDHWSp);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.DHWHyst);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.DHWLegionellaDay);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.DHWLegionellaHour);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.DHWLegionellaDuration);
        // Enum fields use the BufIO overload that takes a byte and returns one, and the result is
        // cast back. This assigns the value in both directions.
        Env.Dat.HeatingOffLineState =
            (OffLineStateDef)File.BufIO(ref buf, ref ptr, dir, (byte)Env.Dat.HeatingOffLineState);
        Env.Dat.DHWOffLineState =
            (OffLineStateDef)File.BufIO(ref buf, ref ptr, dir, (byte)Env.Dat.DHWOffLineState);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.max_ac);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.MaxFP);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.FloorTempProgEnable);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.FloorTemp);
        Env.Dat.Schedule = (ScheduleDef)File.BufIO(ref buf, ref ptr, dir, (byte)Env.Dat.Schedule);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.ScheduleSingleSetPoint);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.ScheduleDefaultAdv);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.PymtPw1);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.PymtPw2);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.PymtPw3);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.PymtPw4);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.PymtEnable);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.PymtRcvd);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.PymtMonth);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.PymtMonthReached);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.PwUserEnable);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.PwUserActive);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.UserPasswordId1);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.UserPasswordId2);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.UserPasswordId3);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.UserPasswordId4);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.PwEngEnable);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.EngPw1);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.EngPw2);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.EngPw3);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.EngPw4);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.UILogoIdx);
        Env.Dat.UITouchScreen = (UITouchScreenDef)File.BufIO(ref buf, ref ptr, dir, (byte)Env.Dat.UITouchScreen);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.ServiceDueEnable);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.ServiceDueUnserviced);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.ServiceDueMonth);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.RemoteAccessPassword);
        // Runs after both read and write, so an empty or "na" password in Dat is replaced by
        // DefefaultPassword either way.
        if (Dat.RemoteAccessPassword.Length == 0 || Dat.RemoteAccessPassword == "na")
        {
            Dat.RemoteAccessPassword = DefefaultPassword;
        }

        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.RemoteAccessConnectionString);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.RemoteAccessDisable);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.EnableArchiveToUSB);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.ConsoleId);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.IsCreatandCopytoCloudCompleted);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.IsDateTimeRemote);

        // The manifold layout comes last. It is read in the same field order that Build later
        // uses.
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.init.Manifolds);
        Env.Dat.init.ZoneType = (Zone.ZnTypeDef)File.BufIO(ref buf, ref ptr, dir, (byte)Env.Dat.init.ZoneType);
        Env.Dat.init.ZoneSensorType =
            (Zone.ZnSensorTypeDef)File.BufIO(ref buf, ref ptr, dir, (byte)Env.Dat.init.ZoneSensorType);
        File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.init.IsDHW);
        // Each manifold contributes four consecutive fields, and there are IO.MaxManifold of them,
        // not Dat.init.Manifolds. Changing IO.MaxManifold changes the record length.
        for (int i = 0; i < IO.MaxManifold; i++)
        {
            File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.init.ManifoldZones[i]);
            File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.init.IsManifoldPump[i]);
            File.BufIO(ref buf, ref ptr, dir, ref Env.Dat.init.IsSystemFlag[i]);
            Env.Dat.init.SystemFlag[i] =
                (Relay.RelayTypeSystemDef)File.BufIO(ref buf, ref ptr, dir, (byte)Env.Dat.init.SystemFlag[i]);
        }

        // Only the VRF type is stored. The IsCooling flags on Init are not part of the record.
        Env.Dat.init.CoolingVRFType = (VRF.VRFTypeDef)File.BufIO(ref buf, ref ptr, dir, (byte)Env.Dat.init.CoolingVRFType);

        // Raised on every load or save so that code watching it can redraw the background.
        IsRefreshBackground = true;
        // The returned array holds indexes 0 to ptr, which is one byte more than the ptr bytes
        // written or read.
        result = new byte[ptr + 1];
        Array.Copy(buf, result, result.Length);
        return result;
    }

    /// <summary>
    /// Returns false only when payment is enabled, not received, and the payment month has been
    /// reached. It is true in every other case, including when payment is disabled.
    /// </summary>
    public static bool PaymentRcvd()
    {
        bool result = true;
        if (Env.Dat.PymtEnable)
        {
            if (Env.Dat.PymtRcvd == false && Env.Dat.PymtMonthReached == true)
            {
                result = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Meant to be called repeatedly with the current time. It latches PymtMonthReached and counts
    /// the user password timer down toward zero.
    /// </summary>
    public static void PasswordMonitor(DateTime dt)
    {
        if (Env.Dat.PymtEnable)
        {
            // For example, PymtMonth 2 matches March. The flag is only ever set here, never
            // cleared.
            if (dt.Month == Env.Dat.PymtMonth + 1)
            {
                Env.Dat.PymtMonthReached = true;
            }
        }

        if (Env.Dat.PwUserEnable)
        {
            // Stops at zero, so repeated calls never make the timer negative.
            if (Env.Dat.UserPasswordTimer > 0)
            {
                Env.Dat.UserPasswordTimer--;
            }
        }
    }

    /// <summary>
    /// True only when user passwords are enabled and active and the timer has run down to 0, either
    /// through PasswordMonitor or through UserPWLock.
    /// </summary>
    public static bool UserPWRequired()
    {
        bool result = false;
        if (Dat.PwUserEnable)
        {
            if (Dat.PwUserActive)
            {
                if (Dat.UserPasswordTimer == 0)
                {
                    result = true;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Opens a window of 600 PasswordMonitor calls before UserPWRequired returns true again.
    /// </summary>
    public static void UserPWInit()
    {
        Env.Dat.UserPasswordTimer = 600;
    }

    /// <summary>
    /// Zeroing the timer makes UserPWRequired return true at once, as long as passwords are enabled
    /// and active.
    /// </summary>
    public static void UserPWLock()
    {
        Env.Dat.UserPasswordTimer = 0;
    }

    /// <summary>
    /// Returns true only during the due month (ServiceDueMonth + 1), while the enabled flag and the
    /// unserviced flag are both set. Outside that month it returns false, even if the unserviced
    /// flag is still set.
    /// </summary>
    public static bool ServiceRequired(DateTime dt)
    {
        bool result = false;
        if (Env.Dat.ServiceDueEnable)
        {
            if ((Env.Dat.ServiceDueMonth + 1) == dt.Month)
            {
                // Latches the unserviced flag only if it is called with a time of exactly 00:00:00
                // on day 1 of the due month. A call that misses that second does not set it.
                if ((dt.Second == 0) && (dt.Minute == 0) && (dt.Hour == 0) && (dt.Day == 1))
                {
                    Env.Dat.ServiceDueUnserviced = true;
                }

                // Nothing here clears the flag, so it stays set through the rest of the month
                // until other code resets it.
                if (Env.Dat.ServiceDueUnserviced)
                    result = true;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns true in every case.
    /// </summary>
    public static bool IsFactoryMode()
    {
        bool result = true;
        return result;
    }

    /// <summary>
    /// Manifold layout that Build expands into relay channels and zone profiles. Its per-manifold
    /// arrays are sized IO.MaxManifold.
    /// </summary>
    public class Init
    {
        public int Manifolds;

        public bool IsDHW;
        /// <summary>
        /// Zone count for each manifold. The constructor defaults each entry to 4, with a pump and
        /// no system flag.
        /// </summary>
        public int[] ManifoldZones;
        public bool[] IsManifoldPump;
        public bool[] IsSystemFlag;
        public Relay.RelayTypeSystemDef[] SystemFlag;

        public Zone.ZnTypeDef ZoneType = Zone.ZnTypeDef.UFH;
        public Zone.ZnSensorTypeDef ZoneSensorType = Zone.ZnSensorTypeDef.Digital;

        public bool IsCoolingPV = false;
        public bool IsCoolingPVAdv = false;
        public bool IsCoolingVRF = false;

        public VRF.VRFTypeDef CoolingVRFType = VRF.VRFTypeDef.VRF_Dakin;

        /// <summary>
        /// Repeats the field initializers and sets the defaults: 2 manifolds, UFH zones, digital
        /// sensors, no DHW.
        /// </summary>
        public Init()
        {
            Manifolds = 2;

            ZoneType = Zone.ZnTypeDef.UFH;
            ZoneSensorType = Zone.ZnSensorTypeDef.Digital;

            ManifoldZones = new int[IO.MaxManifold];
            for (int i = 0; i < IO.MaxManifold; i++)
            {
                ManifoldZones[i] = 4;
            }

            IsDHW = false;

            IsManifoldPump = new bool[IO.MaxManifold];
            for (int i = 0; i < IO.MaxManifold; i++)
            {
                IsManifoldPump[i] = true;
            }

            IsSystemFlag = new bool[IO.MaxManifold];
            for (int i = 0; i < IO.MaxManifold; i++)
            {
                IsSystemFlag[i] = false;
            }

            SystemFlag = new Relay.RelayTypeSystemDef[IO.MaxManifold];
            for (int i = 0; i < IO.MaxManifold; i++)
            {
                SystemFlag[i] = Relay.RelayTypeSystemDef.UfhHt;
            }

            IsCoolingPV = false;
            IsCoolingPVAdv = false;
            IsCoolingVRF = false;

            CoolingVRFType = VRF.VRFTypeDef.VRF_Dakin;
        }

        /// <summary>
        /// Sums ManifoldZones across all IO.MaxManifold entries, not just the first Manifolds of
        /// them. It caps the result at Zone.MaxZones; for example, three entries of 4 give 12 when
        /// that is below the cap.
        /// </summary>
        public int GetMaxZones()
        {
            int z = 0;
            for (int m = 0; m < IO.MaxManifold; m++)
            {
                z += ManifoldZones[m];
            }

            if (z >= Zone.MaxZones)
            {
                z = Zone.MaxZones;
            }

            return z;
        }

        /// <summary>
        /// Clears the relay, zone and PV configuration, then rebuilds it from Dat.init. It sets
        /// Dat.max_zones and max_ac, rebuilds the Modbus devices, and marks the affected modules
        /// for writing. It returns "Success" in every case.
        /// </summary>
        public string Build()
        {
            string result = "Success";

            // Resets channels 0 to 15 of every module, but only layer 0 of the third relay index.
            for (int m = 0; m < IO.MaxModule; m++)
            {
                for (int c = 0; c < 16; c++)
                {
                    Relay.cfg.RelayType[m, c, 0] = Relay.RelayTypeDef.Undef;
                    Relay.cfg.RelayFlag[m, c, 0] = 0;
                    Relay.cfg.RelayIdx[m, c, 0] = 0;
                    Relay.cfg.RelayIdxP[m, c, 0] = 0;
                    Relay.cfg.Tmr[m, c].TmrOn = 0;
                    Relay.cfg.Tmr[m, c].TmrOff = 0;
                }
            }

            // Every zone profile becomes undefined and points at its own index. Only the zones
            // reallocated below get a real type back.
            for (int z = 0; z < Zone.MaxZones; z++)
            {
                Zone.ZonePf[z].Type = Zone.ZnTypeDef.undef;
                Zone.ZonePf[z].SrcType = Zone.ZnSensorTypeDef.undef;
                Zone.ZonePf[z].SrcZnRef = z;
                Zone.ZonePf[z].SrcZnIORef = 0;
                Zone.ZonePf[z].SrcZnIOPortRef = 0;
            }

            PV.ClearCfg();

            int zi = 0;

            int pv = 0;
            int pvi = 0;
            // With Zigbee sensors no relays or zones are allocated, so zi stays 0 and max_zones
            // ends at 0.
            if (!(Env.Dat.init.ZoneSensorType == Zone.ZnSensorTypeDef.Zigbee))
            {
                for (int m = 0; m < Env.Dat.init.Manifolds; m++)
                {
                    // Manifolds above IO.MaxManifold are skipped, because the per-manifold arrays
                    // end there.
                    if (m < IO.MaxManifold)
                    {
                        // System relays take channels downward from 9. ci ends as the first
                        // channel reserved for them, and zone relays must stay below it.
                        int ci = 10;
                        // The pump takes channel 9 with type SysHt and timers 2 on, 1 off.
                        if (Env.Dat.init.IsManifoldPump[m]) 
                        {
                            ci--;
                            int cii = ci;
                            Relay.cfg.RelayType[m, cii, 0] = Relay.RelayTypeDef.System;
                            Relay.cfg.RelayFlag[m, cii, 0] = (byte)Relay.RelayTypeSystemDef.SysHt;
                            Relay.cfg.RelayIdx[m, cii, 0] = 0;
                            Relay.cfg.RelayIdxP[m, cii, 0] = 0;
                            Relay.cfg.Tmr[m, cii].TmrOn = 2;
                            Relay.cfg.Tmr[m, cii].TmrOff = 1; 
                        }

                        // The system flag relay takes the next lower channel: 8 when a pump
                        // exists, 9 otherwise. It uses this manifold's SystemFlag with timers 3
                        // on, 1 off.
                        if (Env.Dat.init.IsSystemFlag[m])
                        {
                            ci--;
                            int cii = ci;
                            Relay.cfg.RelayType[m, cii, 0] = Relay.RelayTypeDef.System;
                            Relay.cfg.RelayFlag[m, cii, 0] = (byte)Env.Dat.init.SystemFlag[m];
                            Relay.cfg.RelayIdx[m, cii, 0] = 0;
                            Relay.cfg.RelayIdxP[m, cii, 0] = 0;
                            Relay.cfg.Tmr[m, cii].TmrOn = 3;
                            Relay.cfg.Tmr[m, cii].TmrOff = 1;
                        }

                        // zi runs across all manifolds, so the zones of manifold 1 follow on after
                        // those of manifold 0.
                        for (int p = 0; p < Env.Dat.init.ManifoldZones[m]; p++)
                        {
                            // Ports at or above ci get no relay, but they still get a zone
                            // profile. For example, with a pump and a flag ci is 8, so a manifold
                            // of 10 zones wires relays for ports 0 to 7 only.
                            if (p < ci)
                            {
                                Relay.cfg.RelayType[m, p, 0] = Relay.RelayTypeDef.Zone;
                                Relay.cfg.RelayFlag[m, p, 0] = 0;
                                Relay.cfg.RelayIdx[m, p, 0] = (byte)m;
                                Relay.cfg.RelayIdxP[m, p, 0] = (byte)zi;
                                Relay.cfg.Tmr[m, p].TmrOn = (int)(0);
                                Relay.cfg.Tmr[m, p].TmrOff = (int)(0);
                            }

                            // Zones beyond Zone.MaxZones are dropped, and zi stops growing at that
                            // limit.
                            if (zi < Zone.MaxZones)
                            {
                                Zone.ZonePf[zi].Type = Env.Dat.init.ZoneType;
                                Zone.ZonePf[zi].SrcType = Env.Dat.init.ZoneSensorType;
                                Zone.ZonePf[zi].SrcZnRef = zi;
                                Zone.ZonePf[zi].SrcZnIORef = (byte)m;
                                Zone.ZonePf[zi].SrcZnIOPortRef = (byte)p;
                                ZoneSchedule.DefaultInit(zi);
                                Zone.ZonePf[zi].ScheduleTransitionRequest = true;
                                zi++;
                            }

                            // One PV channel per zone port. pvi wraps at PV.MaxPvChPerModule and
                            // moves on to the next PV module, and allocation stops once pv reaches
                            // PV.MaxModule.
                            if ((Env.Dat.init.IsCoolingPV) &&
                                (pv < PV.MaxModule))
                            {
                                // Cooling PV allocated for every Zone
                                PV.cfg.LL[pv, pvi, 1].Ref = PV.IOPvRefDef.Zone;
                                PV.cfg.LL[pv, pvi, 1].RefIdx = zi - 1;
                                PV.cfg.LL[pv, pvi, 1].RefHiType = PV.RefTypeDef.SP_DB_F3;
                                PV.cfg.LL[pv, pvi, 1].RefLoType = PV.RefTypeDef.SP_DB;
                                PV.cfg.LL[pv, pvi, 1].DACHi = 10;
                                PV.cfg.LL[pv, pvi, 1].DACLo = 0;

                                PV.cfg.Pv[pv, pvi].Switch = PV.SwitchDef.Cooling;
                                PV.cfg.Pv[pv, pvi].SwitchIdx = zi - 1;
                                PV.cfg.Pv[pv, pvi].Enable = true;
                                PV.cfg.Pv[pv, pvi].ModuleId = Module.Id.PV;
                                PV.cfg.Pv[pv, pvi].Label = "";

                                PV.module.IsfileWriteReq = true;
                                pvi++;
                                if (pvi == PV.MaxPvChPerModule)
                                {
                                    pvi = 0;
                                    pv++;
                                }
                            }
                        }
                    }
                }

                // With DHW selected, the last zone allocated is turned into the DHW zone.
                if ((Env.Dat.init.IsDHW) && (zi > 0))
                {
                    Zone.ZonePf[zi - 1].Type = Zone.ZnTypeDef.DHW;
                }
            }

            // Records the number of zones allocated, which can be fewer than GetMaxZones when
            // ports are capped or Zigbee is used.
            Env.Dat.max_zones = zi;

            // Removes existing Modbus devices before the builds below, so repeated Build calls do
            // not accumulate devices.
            ModbusMaster.Remove(ModbusMaster.RegDeviceDef.Undef, true);

            ModbusMaster.devices[(int)ModbusMaster.DeviceDef.Modbus1].Build();
            ModbusMaster.devices[(int)ModbusMaster.DeviceDef.Modbus2].Build();

            // These checks read this Init's own flags, while the loop above reads Env.Dat.init.
            if ((IsCoolingPV) || (IsCoolingPVAdv))
            {
                ModbusMaster.devices[(int)ModbusMaster.DeviceDef.FloorSensorPV].Build();
            }

            // Only VRF types matched below get a Modbus device built. Any other type still sets
            // max_ac to 7.
            if (IsCoolingVRF)
            {
                Env.Dat.max_ac = 7;

                if (IsCoolingVRF)
                {
                    if (CoolingVRFType == VRF.VRFTypeDef.VRF_Dakin)
                    {
                        ModbusMaster.devices[(int)ModbusMaster.DeviceDef.VRFOptions].Build();
                    }
                    else if (CoolingVRFType == VRF.VRFTypeDef.VRF_IntersisBox_FJ_RC_MBS_1)
                    {
                        ModbusMaster.devices[(int)ModbusMaster.DeviceDef.VRFFujitsu].Build();
                    }
                    else if (CoolingVRFType == VRF.VRFTypeDef.VRF_Procon_MelcoBEMS_Mini_A1M)
                    {
                        ModbusMaster.devices[(int)ModbusMaster.DeviceDef.VRFMelco].Build();
                    }
                    else if (CoolingVRFType == VRF.VRFTypeDef.VRF_Procon_Mod_IP50)
                    {
                        ModbusMaster.devices[(int)ModbusMaster.DeviceDef.VRFModIP50].Build();
                    }
                }
            }
            else
            {
                Env.Dat.max_ac = 0;
            }

            // Flags each rebuilt module, including Env, so its data is written out.
            ModbusMaster.module.IsfileWriteReq = true;
            Relay.module.IsfileWriteReq = true;
            Zone.module.IsfileWriteReq = true;
            ZoneSchedule.module.IsfileWriteReq = true;
            Env.module.IsfileWriteReq = true;
            return result;
        }
    }
}
