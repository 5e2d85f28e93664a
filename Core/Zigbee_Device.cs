/*
 * Runs the Zigbee module: a static device registry, MQTT notification handlers, a per-tick
 * scheduler and saving and loading device records. The Zigbee constructor creates Devices (which
 * creates the MQTT client), registers Default, DataIO and Devices.Exec with a Module, and attaches
 * handlers for bridge leave, announce, interview and device-event messages. Each Exec tick moves
 * Devices through Uninitialized, Initializing and Running; while running it starts at most one
 * subscription per tick, counts down per-device timers and calls deviceExec on one device in
 * round-robin order. Device holds the state every device type shares, plus PublishAsync, through
 * which commands go; TRV_BRT100_ZT keeps a radiator valve forced open or closed to follow its
 * zone's heating demand.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using MQTTnet;
using Newtonsoft.Json;
using Utils;
using SystemIO.Zigbee;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using static Utils.UI;
using MQTTnet.Protocol;

namespace Core
{
    public partial class Zigbee
    {
        #region Module
        /// <summary>
        /// Static so nested device classes can set IsfileWriteReq after changes that must be saved.
        /// </summary>
        public static Module module;
        /// <summary>
        /// DevicesInSystem is the record count written first by DataIO and read back to size the
        /// load loop.
        /// </summary>
        public static DatDef Dat;
        /// <summary>
        /// Static so every nested device class reaches the MQTT client through devices.mqtt;
        /// constructing another Zigbee replaces it.
        /// </summary>
        public static Devices devices;
        public event ZoneTransition EvZoneTransition;
        /// <summary>
        /// Raised with 0 after the radiator Toggle function and with 1 after deviceReset.
        /// </summary>
        public static event evFunctionComplete EvFunctionComplete;
        public delegate void evFunctionComplete(int FnIdx = 0);

        /// <summary>
        /// Order matters: devices must exist before the Module is built, since Module receives
        /// devices.Exec, and before the handlers attach to devices.mqtt.
        /// </summary>
        public Zigbee()
        {
            devices = new Devices();
            module = new Module(Module.Id.Zigbee, Default, DataIO, devices.Exec, true, false, false, "Zigbee (DRADETRO-SM-ZB)");
            Default();
            devices.mqtt.EvBridgeDeviceLeavePayload += Mqtt_EvBridgeDeviceLeavePayload;
            devices.mqtt.EvBridgeDeviceAnnouncePayload += Mqtt_EvBridgeDeviceAnnouncePayload;
            devices.mqtt.EvBridgeDeviceInterviewPayload += Mqtt_EvBridgeDeviceInterviewPayload;
            devices.mqtt.EvBridgeDeviceEventPayload += Mqtt_EvBridgeDeviceEventPayload;
        }
        /// <summary>
        /// Decodes the bridge's leave message and, on Avalonia's UI thread, removes the first
        /// device whose friendly name matches; bad JSON or a missing data section throws and is
        /// ignored, leaving the list unchanged.
        /// </summary>
        private async void Mqtt_EvBridgeDeviceLeavePayload(byte[] payload)
        {
            try
            {
                string payload_str = Encoding.UTF8.GetString(payload);
                Payload JsonPayload = JsonConvert.DeserializeObject<Payload>(payload_str);
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    for (int devIdx = 0; devIdx < devices.database.Count; devIdx++)
                    {
                        // Returning on the first match means a second device with the same
                        // friendly name stays in the list.
                        if (devices.database[devIdx].device.FriendlyName == JsonPayload.data.friendly_name)
                        {
                            devices.RemoveDevice(devIdx);
                            return;
                        }
                    }
                }, DispatcherPriority.Normal);
            }
            catch { }
        }
        /// <summary>
        /// Decodes the announce message on the UI thread; the text is not read further here.
        /// </summary>
        private async void Mqtt_EvBridgeDeviceAnnouncePayload(byte[] payload)
        {
            try
            {
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    string payload_str = Encoding.UTF8.GetString(payload);
                }, DispatcherPriority.Normal);
            }
            catch { }
        }
        /// <summary>
        /// Decodes the interview message on the UI thread; the text is not read further here.
        /// </summary>
        private async void Mqtt_EvBridgeDeviceInterviewPayload(byte[] payload)
        {
            try
            {
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    string payload_str = Encoding.UTF8.GetString(payload);
                }, DispatcherPriority.Normal);
            }
            catch { }
        }
        /// <summary>
        /// Routes a device's state message to the device with the same friendly name; a topic
        /// shorter than the prefix makes Substring throw, which the catch ignores.
        /// </summary>
        private async void Mqtt_EvBridgeDeviceEventPayload(string topic, byte[] payload)
        {
            try
            {
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // Skips the 12 characters of "zigbee2mqtt/": "zigbee2mqtt/hall_trv" gives
                    // "hall_trv". A topic with more segments after the name gives a string that
                    // matches no device.
                    string FriendlyName = topic.Substring(12);
                    for (int devIdx = 0; devIdx < devices.database.Count; devIdx++)
                    {
                        if (devices.database[devIdx].device.FriendlyName == FriendlyName)
                        {
                            // Only the first device with that name receives the message.
                            devices.database[devIdx].Process_Payload(Encoding.UTF8.GetString(payload));
                            return;
                        }
                    }
                }, DispatcherPriority.Normal);
            }
            catch { }
        }
        /// <summary>
        /// Used both as the module's default-data callback and by the constructor; resetting Dat
        /// sets DevicesInSystem to 0.
        /// </summary>
        public static bool Default()
        {
            Dat = new DatDef();
            return true;
        }
        #endregion
        #region Data
        public struct DatDef
        {
            public int DevicesInSystem;
        }

        #endregion
        #region Device and Topic
        /// <summary>
        /// Contract that Devices and the handlers use for each device type; device ties the
        /// implementation to its shared Device record.
        /// </summary>
        public interface IDevice
        {
            Device device { get; set; }

            List<DataPt> DeviceCriticalParms();
            void deviceExec();
            Task<string> deviceRemove();
            string devicePayloadProperty(string prop);
            void deviceManualContentFill(Grid BaseGrid);
            /// <summary>
            /// Has a default empty body, so a class without its own Process_Payload ignores
            /// incoming messages; the classes here declare a matching public method, which takes
            /// its place.
            /// </summary>
            void Process_Payload(string payload_str) { }
            /// <summary>
            /// DataIO stores these as integers, so reordering the members changes how saved records
            /// load.
            /// </summary>
            public enum DeviceType
            {
                Radiator_Actuator,
                Motion_Sensor,
                Light
            }
        }
        #region Topic Templates
        /// <summary>
        /// Shape of bridge notifications; the leave handler reads data.friendly_name.
        /// </summary>
        class Payload
        {
            public PayloadData data { get; set; }
            public string status { get; set; }

        }
        class PayloadData
        {
            public string friendly_name { get; set; }
            public string ieee_address { get; set; }
        }
        /// <summary>
        /// Holds topic lists with two cursors that wrap to 0 instead of going out of range: with 3
        /// topics, setting topicsIdx to 3 gives 0.
        /// </summary>
        class Topic
        {
            protected List<string> _topics = new();
            public List<string> topics { get { return _topics; } }
            int _topicsIdx = 0;
            public int topicsIdx
            {
                get { return _topicsIdx; }
                set
                {
                    if (value < topics.Count)
                    {
                        _topicsIdx = value;
                    }
                    else
                    {
                        _topicsIdx = 0;
                    }
                }
            }
            protected List<List<string>> _topicmsgs = new();
            public List<List<string>> topicmsgss { get { return _topicmsgs; } }
            int _topicMsgIdx = 0;
            public int topicMsgIdx
            {
                get { return _topicMsgIdx; }
                set
                {
                    // Bounded by the message list of the current topic, so _topicmsgs must hold an
                    // entry for _topicsIdx or this indexer throws.
                    if (value < _topicmsgs[_topicsIdx].Count)
                    {
                        _topicMsgIdx = value;
                    }
                    else
                    {
                        _topicMsgIdx = 0;
                    }
                }
            }
        }



        #endregion
        /// <summary>
        /// Devices.Exec picks only Unsubscribed devices, and the subscribe handler ends each
        /// attempt in Subscribed or UnableToSubscribe, so a device marked UnableToSubscribe is not
        /// picked again.
        /// </summary>
        public enum SubscribeStatusDef
        {
            Unsubscribed,
            SubscribeRequest,
            SubscribePending,
            UnableToSubscribe,
            Subscribed
        }
        /// <summary>
        /// State common to every device type, plus callbacks into the owning class and the publish
        /// path used for all commands.
        /// </summary>
        public class Device
        {
            #region Device Parms
            IDevice.DeviceType _deviceType;
            /// <summary>
            /// Used as a row index into Zone.T.Ch.T and Zone.ZonePf; a value at or above
            /// Zone.MaxZones is ignored and the old value, 0 after construction, stays.
            /// </summary>
            public int znIdx
            {
                get
                {
                    return _znIdx;
                }
                set
                {
                    if (value < Zone.MaxZones)
                    {
                        _znIdx = value;
                    }
                }
            }
            protected int _znIdx = 0;
            public IDevice.DeviceType deviceType
            {
                get
                {
                    return _deviceType;
                }
                set
                {
                    _deviceType = value;
                }
            }
            string _FriendlyName = "";
            public string FriendlyName
            {
                get
                {
                    return _FriendlyName;
                }
                set
                {
                    _FriendlyName = value;
                }
            }
            string _Name = "";
            public string Name
            {
                get
                {
                    return _Name;
                }
                set
                {
                    _Name = value;
                }
            }
            string _ClientId = "";
            public string ClientId
            {
                get
                {
                    return _ClientId;
                }
                set
                {
                    _ClientId = value;
                }
            }
            bool _IsCalibrated;
            public bool IsCalibrated
            {
                get
                {
                    return _IsCalibrated;
                }
                set
                {
                    _IsCalibrated = value;
                }
            }
            bool _IsBattDevice;
            public bool IsBattDevice
            {
                get
                {
                    return _IsBattDevice;
                }
                set
                {
                    _IsBattDevice = value;
                }

            }
            bool _IsBattLow;
            public bool IsBattLow
            {
                get
                {
                    return _IsBattLow;
                }
                set
                {
                    _IsBattLow = value;
                }
            }
            /// <summary>
            /// Number of Exec ticks a device has to answer a publish before it is marked not
            /// responding; PublishAsync loads it into IsRespondingTimer.
            /// </summary>
            public static int IsRespondingTimOut = 60;
            int _IsRespondingTimer = 0;
            /// <summary>
            /// Counted down by Devices.Exec each running tick; reaching 0 from above clears
            /// IsResponding and adds one to IsRespondingTimeOutCntr. The radiator's Process_Payload
            /// sets it to 0, which stops the countdown.
            /// </summary>
            public int IsRespondingTimer
            {
                get
                {
                    return _IsRespondingTimer;
                }
                set
                {
                    _IsRespondingTimer = value;
                }
            }
            bool _IsResponding = false;
            public bool IsResponding
            {
                get
                {
                    return _IsResponding;
                }
                set
                {
                    _IsResponding = value;
                }
            }
            /// <summary>
            /// Number of times the response countdown ran out; cleared by Reset.
            /// </summary>
            int _IsRespondingTimeOutCntr = 0;
            public int IsRespondingTimeOutCntr
            {
                get
                {
                    return _IsRespondingTimeOutCntr;
                }
                set
                {
                    _IsRespondingTimeOutCntr = value;
                }
            }
            /// <summary>
            /// Countdown in Exec ticks: Exec lowers it by one while it is above 0, and
            /// IsPeriodicStateCheck reads true only at 0.
            /// </summary>
            public int PeriodicStateCheckTimeinSecs = 0;
            /// <summary>
            /// The setter works the other way round from the getter: setting true loads 60, so the
            /// getter reads false until 60 ticks pass. The radiator's deviceExec relies on this to
            /// space its runs.
            /// </summary>
            public bool IsPeriodicStateCheck
            {
                get
                {
                    if (PeriodicStateCheckTimeinSecs == 0) return true; else return false;
                }
                set
                {
                    if (value)
                    {
                        PeriodicStateCheckTimeinSecs = 60;
                    }
                    else
                    {
                        PeriodicStateCheckTimeinSecs = 0;
                    }
                }
            }
            bool _IsBusy = false;
            /// <summary>
            /// Set while the radiator's deviceExec is awaiting publishes, so a later tick does not
            /// start a second run on the same device.
            /// </summary>
            public bool IsBusy
            {
                get
                {
                    return _IsBusy;
                }
                set
                {
                    _IsBusy = value;
                }
            }
            string _deviceImage;
            public string DeviceImage
            {
                get
                {
                    return _deviceImage;
                }
                set
                {
                    _deviceImage = value;
                }
            }
            SubscribeStatusDef _SubscribeStatus = SubscribeStatusDef.Unsubscribed;
            /// <summary>
            /// Written by the subscribe handler in Devices; Exec uses it to find the next device to
            /// subscribe.
            /// </summary>
            public SubscribeStatusDef SubscribeStatus
            {
                get
                {
                    return _SubscribeStatus;
                }
                set
                {
                    _SubscribeStatus = value;
                }
            }




            /// <summary>
            /// Raised by PublishAsync: success when the broker accepts, unable for any other reason
            /// code, exception when the publish throws.
            /// </summary>
            public int PublishSuccessCntr
            {
                get { return _PublishSuccessCntr; }
                set { _PublishSuccessCntr = value; }
            }
            public int PublishUnableCntr
            {
                get { return _PublishUnableCntr; }
                set { _PublishUnableCntr = value; }
            }

            public int PublishExceptionCntr
            {
                get { return _PublishExceptionCntr; }
                set { _PublishExceptionCntr = value; }
            }
            int _PublishSuccessCntr = 0;
            int _PublishUnableCntr = 0;
            int _PublishExceptionCntr = 0;
            int _LinkQuality = 0;
            /// <summary>
            /// Copied from each decoded payload's linkquality.
            /// </summary>
            public int LinkQuality
            {
                get
                {
                    return _LinkQuality;
                }
                set
                {
                    _LinkQuality = value;
                }
            }
            public int IndexDevice
            {
                get
                {
                    return _IndexDevice;
                }
                set
                {
                    _IndexDevice = value;
                }
            }
            int _IndexDevice;
            string _payload_str = "";
            /// <summary>
            /// The motion sensor stores its last raw message here.
            /// </summary>
            public string payload_str
            {
                get
                {
                    return _payload_str;
                }
                set
                {
                    _payload_str = value;
                }
            }
            #endregion
            #region Meter Mechanics - Refresh Functions and Critical Parms
            /// <summary>
            /// Bound by the constructor to the owning class's DeviceCriticalParms, which starts
            /// from criticalParmsDataPts and adds its own entries.
            /// </summary>
            public CriticalParms criticalParms;
            public delegate List<DataPt> CriticalParms();
            /// <summary>
            /// Entries every device type shows first; the publish counters are combined into one
            /// value, e.g. 5 successes, none refused and 1 exception give "S5/U0/E1".
            /// </summary>
            public List<DataPt> criticalParmsDataPts()
            {
                List<DataPt> dataPts = new List<DataPt>();

                dataPts.Add(new DataPt("Id", FriendlyName.ToString()));
                dataPts.Add(new DataPt("Link Quality", LinkQuality.ToString()));
                dataPts.Add(new DataPt("Is Responding", IsResponding.ToString()));
                dataPts.Add(new DataPt("Is Responding Timeout Cntr", IsRespondingTimeOutCntr.ToString()));
                dataPts.Add(new DataPt("Is Busy", IsBusy.ToString()));
                dataPts.Add(new DataPt("Publish Cnts", "S" + PublishSuccessCntr.ToString() + "/U" + PublishUnableCntr.ToString() + "/E" + PublishExceptionCntr.ToString()));

                return dataPts;
            }
            /// <summary>
            /// These delegates let Device call back into its owning class without knowing its
            /// concrete type; each is set once in the constructor.
            /// </summary>
            public delegate void SimpleFunction();
            public SimpleFunction deviceExec;
            public delegate string DevicePayloadProperty(string prop);
            public DevicePayloadProperty devicePayloadProperty;
            public DeviceRemove deviceRemove;
            public SimpleFunction deviceFunctions;
            public delegate Task<string> DeviceRemove();
            public GridContentFill deviceManualContentFill;
            public delegate void GridContentFill(Grid BaseGrid);
            public class DeviceProperties<T>
            {
            }
            #endregion
            #region Device Functions
            /// <summary>
            /// A device counts as paired when it has a friendly name; the constructors default it
            /// to "".
            /// </summary>
            public bool IsPaired
            {
                get
                {
                    if (FriendlyName.Length > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            #endregion
            #region device Function
            /// <summary>
            /// One button-style entry in FList: label is the caption, deviceFunction is what runs,
            /// and IsScreen marks a function that builds its own controls in BaseGrid. The label
            /// can change later: the radiator rewrites entry 0 after each valve command.
            /// </summary>
            public class deviceFn
            {
                public Grid BaseGrid;
                public string label;
                public DeviceFunction deviceFunction;
                public bool IsScreen;
                public deviceFn(string _label, DeviceFunction _deviceFunction, bool _IsScreen = false, Grid _BaseGrid = null)
                {
                    label = _label;
                    deviceFunction = _deviceFunction;
                    IsScreen = _IsScreen;
                    BaseGrid = _BaseGrid;
                }

            }
            public List<deviceFn> FList;
            /// <summary>
            /// Matches the deviceFunctionN methods, which may ignore any of these arguments.
            /// </summary>
            public delegate Task<string> DeviceFunction(int _devIdx = 0, int _devFnIdx = 0, Grid _BaseGrid = null);
            #endregion
            #region Manual Content
            /// <summary>
            /// One line of instruction text with its display style.
            /// </summary>
            public class ManualTxt
            {
                public Utils.UI.TxtType txtType;
                public string txt;
                public ManualTxt(Utils.UI.TxtType _txtType, string _txt = "")
                {
                    txtType = _txtType;
                    txt = _txt;
                }
            }
            /// <summary>
            /// The constructor seeds five lines (header, paragraph, space, footer, space) before
            /// callers add more; the radiator adds four, so BuildManualContent lays out nine.
            /// </summary>
            public class ManualContent
            {
                public List<ManualTxt> content;
                public Bitmap bitmap;
                public string name;
                public ManualContent(string _name, string _image)
                {
                    name = _name;
                    content = new List<ManualTxt>();
                    content.Add(new ManualTxt(Utils.UI.TxtType.header, "To Add " + name + " to the System:"));
                    content.Add(new ManualTxt(Utils.UI.TxtType.paragraph, "Press the 'Pair' button at the Touch Screen initiate pairing of Radiator Actuator."));
                    content.Add(new ManualTxt(Utils.UI.TxtType.space, ""));
                    content.Add(new ManualTxt(Utils.UI.TxtType.footer, "A device must be added within 20 seconds."));
                    content.Add(new ManualTxt(Utils.UI.TxtType.space, ""));
                    // Loads the named image through Utils.UI.AssetSource; BuildManualContent
                    // places it next to the text.
                    bitmap = Utils.UI.AssetSource(_image);
                }
                public void Add(ManualTxt manualTxt)
                {
                    content.Add(manualTxt);
                }
            }
            /// <summary>
            /// Pairs a button with instruction lines; unlike ManualContent it starts with no text.
            /// </summary>
            public class ScreenFunctionContent
            {
                public List<ManualTxt> content;
                public Button Fn;
                public string name;
                public ScreenFunctionContent(string _name, Button _Fn)
                {
                    name = _name;
                    content = new List<ManualTxt>();
                    Fn = _Fn;
                }
                public void Add(ManualTxt manualTxt)
                {
                    content.Add(manualTxt);
                }
            }
            #endregion



            /// <summary>
            /// Called by each device class with delegates to its own methods; battery flag and
            /// calibration come from the caller, and ClientId defaults to "?" only when no value is
            /// passed.
            /// </summary>
            public Device(IDevice.DeviceType _deviceType, CriticalParms _criticalParms, SimpleFunction _deviceExec,
                DevicePayloadProperty _devicePayloadProperty, SimpleFunction _deviceFunctions, DeviceRemove _deviceRemove, GridContentFill _ManualContentFill, int _znIdx, string _FriendlyName = "", string _Name = "", string _ClientId = "?",
                bool _IsBattDevice = true, bool _IsCalibrated = false)
            {
                deviceType = _deviceType;
                FriendlyName = _FriendlyName;
                Name = _Name;
                ClientId = _ClientId;
                // Goes through the property, so a zone index at or above Zone.MaxZones leaves
                // znIdx at 0.
                znIdx = _znIdx;
                IsBattDevice = _IsBattDevice;
                IsCalibrated = _IsCalibrated;
                criticalParms = _criticalParms;
                deviceExec = _deviceExec;
                devicePayloadProperty = _devicePayloadProperty;
                deviceRemove = _deviceRemove;
                deviceFunctions = _deviceFunctions;
                deviceManualContentFill = _ManualContentFill;
            }
            /// <summary>
            /// Clears the four diagnostic counters only; IsResponding and the timers are left as
            /// they are.
            /// </summary>
            public void Reset()
            {
                PublishSuccessCntr = 0;
                PublishUnableCntr = 0;
                PublishExceptionCntr = 0;
                IsRespondingTimeOutCntr = 0;
            }
            #region Mqtt Publish Command Response
            /// <summary>
            /// Result of PublishAsync; status is text meant for display.
            /// </summary>
            public class PublishAsyncCommandResponse
            {
                public string status;
                public bool IsSuccess;

                /// <summary>
                /// A plain new() selects this constructor over the one with all-optional
                /// parameters, so it starts as a success with empty status; the radiator's
                /// deviceExec relies on that.
                /// </summary>
                public PublishAsyncCommandResponse()
                {
                    IsSuccess = true;
                    status = "";
                }
                public PublishAsyncCommandResponse(bool _IsSuccess = false, string _status = "")
                {
                    IsSuccess = _IsSuccess;
                    status = _status; ;
                }
            }
            /// <summary>
            /// Returns a result in every case instead of throwing. The topic gets the zigbee2mqtt/
            /// prefix, so callers pass e.g. "hall_trv/set"; qos is cast straight to the MQTTnet
            /// level, and the default 2 is exactly-once delivery.
            /// </summary>
            public async Task<PublishAsyncCommandResponse> PublishAsync(string topic, string payload, bool retainFlag = false, int qos = 2)
            {
                PublishAsyncCommandResponse response;
                try
                {
                    // The response countdown starts before the client is checked, so even a
                    // publish that never leaves starts the timeout.
                    IsRespondingTimer = IsRespondingTimOut;
                    MqttApplicationMessage message = new MqttApplicationMessageBuilder()
                             .WithTopic("zigbee2mqtt/" + topic)
                             .WithPayload(payload)
                             .WithQualityOfServiceLevel((MqttQualityOfServiceLevel)qos)
                             .WithRetainFlag(retainFlag)
                             .Build();

                    // A missing client counts toward none of the publish counters.
                    if (devices.mqtt.client != null)
                    {
                        var result = await devices.mqtt.client.PublishAsync(message);
                        if (result.ReasonCode == MqttClientPublishReasonCode.Success)
                        {
                            PublishSuccessCntr++;
                            response = new PublishAsyncCommandResponse(true, "Command published successfully.");
                        }
                        else
                        {
                            PublishUnableCntr++;
                            // The payload text is added to the status so the display shows which
                            // command was refused.
                            response = new PublishAsyncCommandResponse(false, "Unable to publish command." + payload);
                        }
                    }
                    else
                    {
                        response = new PublishAsyncCommandResponse(false, "Adapter may be disconnected.");
                    }
                }
                catch (Exception ex)
                {
                    PublishExceptionCntr++;
                    // Exception text and payload go into status so the failure can be shown on
                    // screen.
                    response = new PublishAsyncCommandResponse(false, "Unable to publish command exception" + payload + " - " + ex.ToString());
                }
                return response;
            }
            #endregion
        }
        #region Devices
        /// <summary>
        /// Exposes only the shared Device record.
        /// </summary>
        public interface IDevices
        {
            Device device { get; set; }
        }
        #endregion
        #region Device Specific
        /// <summary>
        /// Radiator actuator: merges partial state reports into deviceProperties, feeds its
        /// temperature into the zone table and, through deviceExec, keeps lock settings and the
        /// forced valve position in step with the zone.
        /// </summary>
        public class TRV_BRT100_ZT : IDevice
        {
            /// <summary>
            /// Merged view of every report so far; Process_Payload updates it through Set.
            /// </summary>
            public DeviceProperties deviceProperties;
            #region Device Interface Parameters and functions
            Device _device;
            public Device device
            {
                get
                {
                    return _device;
                }
                set
                {
                    _device = value;
                }

            }
            /// <summary>
            /// Static, so the controls built by the last Calibrate screen are shared by every
            /// radiator instance; BtnCalibration_Click writes to these.
            /// </summary>
            static Utils.UI.comboBox cb;
            static TextBlock status;
            static Button BtnCalibration;
            /// <summary>
            /// Temperature captured when the Calibrate screen is built; the selection list is
            /// centred on it.
            /// </summary>
            static decimal lt;
            /// <summary>
            /// Merges the report, marks the device responding, stops the response countdown and
            /// writes the temperature into the zone table. Any exception is caught and its text is
            /// not used further.
            /// </summary>
            public void Process_Payload(string payload_str)
            {
                try
                {
                    Payload payload = JsonConvert.DeserializeObject<Payload>(payload_str);
                    deviceProperties.Set(payload);

                    var lq = payload.linkquality;          // 0 to 255, typically 0 to 128
                    device.LinkQuality = payload.linkquality;
                    // Clearing the timer here stops Devices.Exec from timing out the device after
                    // a publish.
                    device.IsResponding = true;
                    device.IsRespondingTimer = 0;

                    // The zone temperature written below is whole degrees, rounded away from zero
                    // at .5: 21.5 becomes 22, 21.4 becomes 21.
                    var temp = deviceProperties.local_temperature;

                    // temperature Set for Simulation - Early Functionality Test
                    Zone.T.Ch.T[device.znIdx, 0] = (int)Math.Round(deviceProperties.local_temperature, 0, MidpointRounding.AwayFromZero);
                    Zone.T.Ch.T[device.znIdx, 1] = 0;   // No decimal required for this temperature resolution is 0.5c

                }
                catch (Exception ex)
                {
                    string st = ex.ToString();
                }
            }
            #endregion
            #region Constructor
            /// <summary>
            /// deviceProperties is created before Device so that methods which the Device delegates
            /// call find it non-null.
            /// </summary>
            public TRV_BRT100_ZT(int ZnIdx, string FriendlyName = "", string Name = "", string ClientId = "", bool IsCalibrated = false)
            {
                deviceProperties = new();
                device = new Device(IDevice.DeviceType.Radiator_Actuator, DeviceCriticalParms, deviceExec, devicePayloadProperty,
                deviceFunctions, deviceRemove, deviceManualContentFill, ZnIdx, FriendlyName, Name, ClientId, true, IsCalibrated);
                // Builds FList now, since deviceFunctions reads device, which the line above
                // assigns.
                device.deviceFunctions();

            }
            #endregion

            #region Device Specific
            public static void manualContentFill(Grid BaseGrid)
            {
                // The leading space in the title follows the constructor's "To Add " text.
                Zigbee.Device.ManualContent manualContent = new(" Radiator Actuator", "ZigbeeDevice_TRV_BRT100_ZT.png");
                manualContent.Add(new(Utils.UI.TxtType.header, "At the Radiator Actuator"));
                manualContent.Add(new(Utils.UI.TxtType.paragraph, "On the the Radiator Actuator: Press the Boost button to turn on the display and then press and hold the 'Switch' and 'Comfort' buttons for 3 seconds."));
                manualContent.Add(new(Utils.UI.TxtType.space, ""));
                manualContent.Add(new(Utils.UI.TxtType.footer, "Press Boost for 3 seconds to disable Child Lock, if enabled "));
                // The four lines added here follow the five standard lines, so the grid holds nine
                // text entries.
                Devices.BuildManualContent(BaseGrid, manualContent);
            }
            public void deviceManualContentFill(Grid BaseGrid)
            {
                manualContentFill(BaseGrid);
            }
            /// <summary>
            /// A null string property throws on ToString and the catch adds one "Unavailable" entry
            /// after what was already added: before any report, force is null, so the list holds
            /// the common entries, Battery Low and then "*** Device Parms".
            /// </summary>
            public List<DataPt> DeviceCriticalParms() 
            {
                List<DataPt> dataPts = device.criticalParmsDataPts();
                try
                {
                    dataPts.Add(new DataPt("Battery Low", deviceProperties.battery_low.ToString()));
                    dataPts.Add(new DataPt("Force State", deviceProperties.force.ToString()));
                    dataPts.Add(new DataPt("Child Lock", deviceProperties.child_lock.ToString()));
                    dataPts.Add(new DataPt("Temperature", deviceProperties.local_temperature.ToString()));
                    dataPts.Add(new DataPt("Temperature Calibration Offset", deviceProperties.local_temperature_calibration.ToString()));
                    dataPts.Add(new DataPt("Running State", deviceProperties.running_state.ToString()));
                    dataPts.Add(new DataPt("Setpoint", deviceProperties.current_heating_setpoint.ToString()));
                    dataPts.Add(new DataPt("Auto Lock", deviceProperties.auto_lock.ToString()));
                    dataPts.Add(new DataPt("System Mode", deviceProperties.system_mode.ToString()));
                    dataPts.Add(new DataPt("Window Detection", deviceProperties.CloseCntr.ToString()));
                    dataPts.Add(new DataPt("Preset", deviceProperties.preset.ToString()));
                    dataPts.Add(new DataPt("OpenCnrt", deviceProperties.OpenCntr.ToString()));
                    dataPts.Add(new DataPt("CloseCntr", deviceProperties.CloseCntr.ToString()));
                }
                catch
                {
                    dataPts.Add(new DataPt("*** Device Parms", "Unavailable"));
                }
                return dataPts;
            }
            /// <summary>
            /// Only "force" is recognised; any other name, or force still null, gives an empty
            /// string.
            /// </summary>
            public string devicePayloadProperty(string prop)
            {
                string propcted_str = "";
                try
                {
                    if (prop == "force")
                    {
                        propcted_str = deviceProperties.force.ToString();
                    }
                }
                catch
                {

                }

                return propcted_str;
            }
            /// <summary>
            /// Runs when the periodic countdown is 0 and no earlier run is active. It sets child
            /// lock to LOCK, window detection to OFF and auto lock to MANUAL, then forces the valve
            /// to follow the zone's heating flag. Each step goes ahead only if the last publish
            /// succeeded, and a setting already reported with the target value is skipped. Values
            /// come from device reports, so a setting is sent again on each run until a report
            /// shows it.
            /// </summary>
            public async void deviceExec()
            {
                if (device.IsPeriodicStateCheck)
                {
                    if (!device.IsBusy)
                    {
                        device.IsBusy = true;
                        // new() gives a successful response, so the chain goes on when child lock
                        // is already LOCK and nothing is published.
                        Device.PublishAsyncCommandResponse response = new();
                        string topic = device.FriendlyName + "/set";
                        try
                        {
                            if (deviceProperties.child_lock == null || deviceProperties.child_lock.ToString() != "LOCK")
                            {
                                response = await device.PublishAsync(topic, JsonConvert.SerializeObject(new { child_lock = "LOCK" }));
                            }
                            if (response.IsSuccess)
                            {
                                if (deviceProperties.window_detection == null || deviceProperties.window_detection.ToString() != "OFF")
                                {
                                    response = await device.PublishAsync(topic, JsonConvert.SerializeObject(new { window_detection = "OFF" }));
                                }
                            }
                            if (response.IsSuccess)
                            {
                                if (deviceProperties.auto_lock == null || deviceProperties.auto_lock.ToString() != "MANUAL")
                                {
                                    response = await device.PublishAsync(topic, JsonConvert.SerializeObject(new { auto_lock = "MANUAL" }));
                                }
                            }
                            if (response.IsSuccess)
                            {
                                // Heating wanted: a valve reported as normal, close or not yet
                                // known is forced open; one already forced open gets no publish.
                                if (Zone.ZonePf[device.znIdx].zHt)
                                {
                                    if ((deviceProperties.force == null) || (deviceProperties.force.ToString() == "normal") || (deviceProperties.force.ToString() == "close"))
                                    {
                                        string result = await ValveState("open");
                                    }
                                }

                                else if (!Zone.ZonePf[device.znIdx].zHt)
                                {
                                    if ((deviceProperties.force == null) || (deviceProperties.force.ToString() == "normal") || (deviceProperties.force.ToString() == "open"))
                                    {
                                        string result = await ValveState("close");
                                    }
                                }
                            }
                        }
                        catch { }
                        finally
                        {
                            // Runs after success, failure or exception: re-arming loads 60 ticks
                            // before the next run, and clearing IsBusy lets that run start. With
                            // three devices each device gets a turn every third tick, so the next
                            // run happens on its first turn after the countdown reaches 0.
                            device.IsPeriodicStateCheck = true;
                            device.IsBusy = false;
                        }
                    }
                }
            }
            /// <summary>
            /// Unlocks the child lock first and asks the bridge to remove the device only if that
            /// publish succeeded; the returned status comes from the last publish attempted.
            /// </summary>
            public async Task<string> deviceRemove()
            {
                string topic = device.FriendlyName + "/set";
                var response = await device.PublishAsync(topic, JsonConvert.SerializeObject(new { child_lock = "UNLOCK" }));
                if (response.IsSuccess)
                {
                    response = await device.PublishAsync("bridge/request/device/remove", JsonConvert.SerializeObject(new { id = device.FriendlyName }));
                }
                return response.status;
            }
            #endregion
            #region Functions
            /// <summary>
            /// Entry 0 is the valve toggle, whose label ValveState rewrites; entry 1 is the
            /// Calibrate screen, marked as a screen function.
            /// </summary>
            public void deviceFunctions()
            {
                device.FList = new();
                device.FList.Add(new("Toggle", deviceFunction0));
                device.FList.Add(new("Calibrate", deviceFunction1, true));
            }
            /// <summary>
            /// Forces the valve to the opposite of its last reported forced state: "open" leads to
            /// close, anything else, including "normal", to open. With no report yet it publishes
            /// nothing and returns "Invalid device". EvFunctionComplete fires with 0 in all cases.
            /// </summary>
            public async Task<string> deviceFunction0(int devIdx = 0, int devFnIdx = 0, Grid _BaseGrid = null)
            {
                string result = device.FriendlyName;
                if (deviceProperties.force == null)
                {
                    result = "Invalid device";
                }
                else
                {
                    // Goes through the Device delegate, which is bound to this class's
                    // devicePayloadProperty.
                    if (device.devicePayloadProperty("force") == "open")
                    {
                        result = await ValveState("close");
                    }
                    else
                    {
                        result = await ValveState("open");
                    }
                }

                EvFunctionComplete?.Invoke(0);
                return result;
            }
            /// <summary>
            /// Builds the calibration screen into the given grid and stores its status line,
            /// selection box and button in the static fields shared with the click handler. status
            /// is created before the try so the catch can write to it. Each call makes a new button
            /// with its own click handler.
            /// </summary>
            public async Task<string> deviceFunction1(int devIdx = 0, int devFnIdx = 0, Grid _BaseGrid = null)
            {
                string deviceButtonReturn = "";
                int rowHrd = 5;
                int col = 2;
                status = Utils.UI.TextBlock(rowHrd + 20, 2, _BaseGrid, Utils.UI.GridType.UI, Utils.UI.TxtType.footer, "", 1, 30, 0, 0, null, true, Avalonia.Media.TextWrapping.NoWrap);
                try
                {
                    Utils.UI.TextBlock(rowHrd, col, _BaseGrid, Utils.UI.GridType.UI, Utils.UI.TxtType.header, "Calibration Prodedure", 1, 30, 500, 50, null, true, Avalonia.Media.TextWrapping.NoWrap);
                    Utils.UI.TextBlock(rowHrd + 2, col, _BaseGrid, Utils.UI.GridType.UI, Utils.UI.TxtType.paragraph, "Step 1: Turn the heating ON in the zone.", 1, 30, 500, 50, null, true, Avalonia.Media.TextWrapping.NoWrap);
                    Utils.UI.TextBlock(rowHrd + 3, col, _BaseGrid, Utils.UI.GridType.UI, Utils.UI.TxtType.paragraph, "Step 2: Wait for zone to heat up.", 1, 30, 500, 50, null, true, Avalonia.Media.TextWrapping.NoWrap);
                    Utils.UI.TextBlock(rowHrd + 4, col, _BaseGrid, Utils.UI.GridType.UI, Utils.UI.TxtType.paragraph, "Step 3: Record the temperature in the zone (using and independent thermostat).", 1, 30, 700, 50, null, true, Avalonia.Media.TextWrapping.NoWrap);
                    Utils.UI.TextBlock(rowHrd + 5, col, _BaseGrid, Utils.UI.GridType.UI, Utils.UI.TxtType.paragraph, "Step 4: Set the 'Actual Temperature' and Press 'Calibrate'", 1, 30, 500, 50, null, true, Avalonia.Media.TextWrapping.NoWrap);
                    Utils.UI.TextBlock(rowHrd + 6, col, _BaseGrid, Utils.UI.GridType.UI, Utils.UI.TxtType.paragraph, "Step 5: Confirn that Radiator Actuator is displaying the correct temperature.", 1, 30, 500, 50, null, true, Avalonia.Media.TextWrapping.NoWrap);
                    Utils.UI.TextBlock(rowHrd + 10, col + 4, _BaseGrid, Utils.UI.GridType.UI, Utils.UI.TxtType.paragraph, "Temperature", 1, 30, 0, 0, null, true, Avalonia.Media.TextWrapping.NoWrap);
                    lt = deviceProperties.local_temperature;
                    Utils.UI.TextBlock(rowHrd + 10, col + 18, _BaseGrid, Utils.UI.GridType.UI, Utils.UI.TxtType.paragraph, deviceProperties.local_temperature.ToString() + "°C", 1, 30, 0, 0, null, true, Avalonia.Media.TextWrapping.NoWrap);
                    Utils.UI.TextBlock(rowHrd + 12, col + 4, _BaseGrid, Utils.UI.GridType.UI, Utils.UI.TxtType.paragraph, "Actual Temperature", 1, 30, 0, 0, null, true, Avalonia.Media.TextWrapping.NoWrap);

                    List<string> aTempSelectList = new();
                    for (int idx = 0; idx < 20; idx++)
                    {
                        // Twenty choices in 0.5 °C steps starting 5 °C below the captured
                        // temperature: with lt = 21.0 they run 16.0 to 25.5 °C, and index 10
                        // equals lt.
                        decimal tempsel = lt - 5 + 0.5m * idx;
                        aTempSelectList.Add(tempsel.ToString() + "°C");
                    }
                    cb = new(_BaseGrid, rowHrd + 12, col + 18, aTempSelectList, 0, Utils.UI.GridType.UI);
                    col = 8;
                    BtnCalibration = Utils.UI.Button(rowHrd + 16, col + 2, _BaseGrid, Utils.UI.GridType.col, Utils.UI.CtrlWidth.x61, "", 0, 0, null);
                    BtnCalibration.Click += BtnCalibration_Click;
                    RefreshUI();



                }
                catch
                {
                    status.Text = "Device Properties Unavailable.";
                }




                return deviceButtonReturn;

            }

            /// <summary>
            /// The button toggles between setting and clearing, so its caption follows
            /// IsCalibrated.
            /// </summary>
            private void RefreshUI()
            {
                if (device.IsCalibrated)
                {
                    BtnCalibration.Content = "Clear Calibration";
                }
                else
                {
                    BtnCalibration.Content = "Calibrate";
                }
            }
            /// <summary>
            /// When calibrated, publishes a zero offset and clears the flag; otherwise publishes
            /// the offset picked in the selection box and sets it. On success module.IsfileWriteReq
            /// asks for a save, since DataIO stores IsCalibrated. On failure the flag stays and the
            /// status shows the publish error.
            /// </summary>
            private async void BtnCalibration_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
            {
                if (device.IsCalibrated)
                {
                    string topic = device.FriendlyName + "/set";
                    var response = await device.PublishAsync(topic, JsonConvert.SerializeObject(new { local_temperature_calibration = 0 }));
                    if (response.IsSuccess)
                    {
                        status.Text = "Calibration offset clear published.";
                        device.IsCalibrated = false;
                        RefreshUI();

                        module.IsfileWriteReq = true;
                    }
                    else
                    {
                        status.Text = "Publish Error." + response.status;
                    }
                }
                else
                {

                    decimal t = deviceProperties.local_temperature;
                    if ((deviceProperties.local_temperature == null))
                    {
                        status.Text = "Device Properties Unavailable";
                    }
                    else
                    {
                        // The current temperature drops out of cal = c - t, leaving cal = 0.5 ×
                        // SelectedIndex − 5: index 14 gives +2.0 °C and index 10 gives 0.
                        decimal c = deviceProperties.local_temperature - 5 + 0.5m * cb.SelectedIndex;
                        decimal cal = c - t;
                        string topic = device.FriendlyName + "/set";
                        var response = await device.PublishAsync(topic, JsonConvert.SerializeObject(new { local_temperature_calibration = cal }));
                        if (response.IsSuccess)
                        {
                            status.Text = "Calibration offset " + cal.ToString() + "°C published.";
                            device.IsCalibrated = true;
                            RefreshUI();
                            module.IsfileWriteReq = true;
                        }
                        else
                        {
                            status.Text = "Publish Error." + response.status;
                        }
                    }
                }
            }
            #endregion
            /// <summary>
            /// Clears the shared diagnostic counters and the valve open and close counts, then
            /// raises EvFunctionComplete with 1.
            /// </summary>
            public async Task<string> deviceReset()
            {
                device.Reset();
                deviceProperties.CloseCntr = 0;
                deviceProperties.OpenCntr = 0;

                string deviceButtonReturn = "";

                EvFunctionComplete?.Invoke(1);

                return deviceButtonReturn;
            }
            #region Scratch Pad
            /// <summary>
            /// Publishes the forced valve position, then counts the command and relabels the Toggle
            /// entry even if the publish failed; after "open" the label reads "Open-&gt;Close".
            /// </summary>
            private async Task<string> ValveState(string state)
            {
                string topic = device.FriendlyName + "/set";
                var response = await device.PublishAsync(topic, JsonConvert.SerializeObject(new { force = state }));
                if (state == "open")
                {
                    deviceProperties.OpenCntr++;

                    device.FList[0].label = "Open->Close";
                }
                else
                {
                    deviceProperties.CloseCntr++;
                    device.FList[0].label = "Close->Open";
                }
                return response.status;
            }

            /// <summary>
            /// Shape of one report; nullable and string members stay null when a report leaves them
            /// out, which lets DeviceProperties.Set keep earlier values.
            /// </summary>
            public class Payload
            {
                public string auto_lock { get; set; }
                public string away_mode { get; set; }
                public int away_preset_days { get; set; }
                public decimal away_preset_temperature { get; set; }
                public bool? battery_low { get; set; }
                public decimal boost_time { get; set; }
                public string child_lock { get; set; }
                public decimal comfort_temperature { get; set; }
                public decimal? current_heating_setpoint { get; set; }
                public decimal eco_temperature { get; set; }
                public string force { get; set; }
                public Day_Parms[] holidays { get; set; }
                public string holidays_schedule { get; set; }
                public int linkquality { get; set; }
                public decimal? local_temperature { get; set; }
                public decimal? local_temperature_calibration { get; set; }
                public decimal max_temperature { get; set; }
                public decimal min_temperature { get; set; }
                public decimal position { get; set; }
                public string preset { get; set; }
                public string running_state { get; set; }
                public string system_mode { get; set; }
                public string week { get; set; }
                public string window_detection { get; set; }
                public Window_Detection_Parms window_detection_parms { get; set; }
                public bool window_open { get; set; }
                public Day_Parms[] workdays { get; set; }
                public string workdays_schedule { get; set; }

                public Payload()
                {
                    // Defaults of six entries each; Newtonsoft puts in the JSON's arrays when a
                    // report carries them.
                    holidays = new Day_Parms[6];
                    workdays = new Day_Parms[6];
                    window_detection_parms = new Window_Detection_Parms();
                }

                public class Day_Parms
                {
                    public int hour { get; set; }
                    public int minute { get; set; }
                    public int temperature { get; set; }
                }

                public class Window_Detection_Parms
                {
                    public int minutes { get; set; }
                    public int temperature { get; set; }
                }
            }


            /// <summary>
            /// Last known values merged from all reports; OpenCntr and CloseCntr count valve
            /// commands sent from here and are not part of any report.
            /// </summary>
            public class DeviceProperties
            {
                public bool battery_low { get; set; }
                public decimal local_temperature { get; set; }
                public decimal local_temperature_calibration { get; set; }

                public string auto_lock { get; set; }
                public string force { get; set; }
                public string child_lock { get; set; }
                public string system_mode { get; set; }

                public string running_state { get; set; }
                public decimal max_temperature { get; set; }
                public decimal min_temperature { get; set; }

                public decimal position { get; set; }
                public string preset { get; set; }

                public string away_mode { get; set; }
                public decimal boost_time { get; set; }
                public decimal comfort_temperature { get; set; }
                public decimal current_heating_setpoint { get; set; }
                public decimal eco_temperature { get; set; }

                public int OpenCntr { get; set; }
                public int CloseCntr { get; set; }
                public string window_detection { get; set; }


                /// <summary>
                /// Copies only what the report carries for the nullable and string members, so a
                /// report holding just linkquality leaves local_temperature and force as they were.
                /// </summary>
                public void Set(Payload payload)
                {
                    if (payload.battery_low != null)
                    {
                        battery_low = payload.battery_low.Value;
                    }
                    if (payload.local_temperature != null)
                    {
                        local_temperature = payload.local_temperature.Value;
                    }
                    if (payload.local_temperature_calibration != null)
                    {
                        local_temperature_calibration = payload.local_temperature_calibration.Value;
                    }
                    if (payload.auto_lock != null)
                    {
                        auto_lock = payload.auto_lock;
                    }
                    if (payload.force != null)
                    {
                        force = payload.force;
                    }
                    if (payload.child_lock != null)
                    {
                        child_lock = payload.child_lock;
                    }
                    if (payload.system_mode != null)
                    {
                        system_mode = payload.system_mode;
                    }
                    if (payload.running_state != null)
                    {
                        running_state = payload.running_state;
                    }
                    if (payload.max_temperature != null)
                    {
                        max_temperature = payload.max_temperature;
                    }
                    if (payload.min_temperature != null)
                    {
                        min_temperature = payload.min_temperature;
                    }
                    if (payload.position != null)
                    {
                        position = payload.position;
                    }
                    if (payload.preset != null)
                    {
                        preset = payload.preset;
                    }
                    if (payload.away_mode != null)
                    {
                        away_mode = payload.away_mode;
                    }
                    if (payload.comfort_temperature != null)
                    {
                        comfort_temperature = payload.comfort_temperature;
                    }
                    if (payload.current_heating_setpoint != null)
                    {
                        current_heating_setpoint = payload.current_heating_setpoint.Value;
                    }
                    if (payload.eco_temperature != null)
                    {
                        eco_temperature = payload.eco_temperature;
                    }
                    if (payload.window_detection != null)
                    {
                        window_detection = payload.window_detection;
                    }
                }
            }
            #endregion

        }
        #endregion

        #endregion
        #region Method to dataexchange with file
        /// <summary>
        /// Saves or loads device records in one layout: device count, then per device its type and
        /// zone as integers, three strings and the calibration flag. Writing allocates a 10000-byte
        /// buffer; reading clears the device list and rebuilds it through AddDevice. Both return a
        /// copy cut to the bytes used plus one.
        /// </summary>
        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            if (dir == DatIODirDef.Write)
            {
                int BufLen = 10000; // Default size
                buf = new byte[BufLen];
            }

            int idx = 0;

            if (dir == DatIODirDef.Read)
            {
                devices.database.Clear();
                // Reads the count into Dat.DevicesInSystem, which then bounds the loop.
                File.BufIO(ref buf, ref idx, dir, ref Dat.DevicesInSystem);
                // Write
                for (int devIdx = 0; devIdx < Dat.DevicesInSystem; devIdx++)
                {
                    IDevice.DeviceType deviceType = (IDevice.DeviceType)File.BufIO(ref buf, ref idx, DatIODirDef.Read, 0);
                    int znIdx = File.BufIO(ref buf, ref idx, DatIODirDef.Read, 0);
                    string FriendlyName = "";
                    File.BufIO(ref buf, ref idx, DatIODirDef.Read, ref FriendlyName);
                    // The local names do not match what they hold: by position, the first string
                    // goes to AddDevice's FriendlyName, the second to Name and the third to
                    // ClientId, the same order the write path uses.
                    string Name = FriendlyName;
                    FriendlyName = "";
                    File.BufIO(ref buf, ref idx, DatIODirDef.Read, ref FriendlyName);
                    string ClientId = FriendlyName;
                    FriendlyName = "";
                    File.BufIO(ref buf, ref idx, DatIODirDef.Read, ref FriendlyName);
                    string ManuCert = FriendlyName;

                    bool IsCalibrated = false;
                    IsCalibrated = File.BufIO(ref buf, ref idx, DatIODirDef.Read, IsCalibrated);
                    // New devices start Unsubscribed, so Exec subscribes them again one per tick
                    // once running.
                    devices.AddDevice(deviceType, znIdx, Name, ClientId, ManuCert, IsCalibrated);
                }
            }
            else
            {
                // The count comes from the live list so the loop and the saved count agree.
                Dat.DevicesInSystem = devices.database.Count;
                File.BufIO(ref buf, ref idx, dir, ref Dat.DevicesInSystem);
                // Read
                for (int DatIdx = 0; DatIdx < Dat.DevicesInSystem; DatIdx++)
                {
                    // Field order here must stay the same as in the read path above.
                    File.BufIO(ref buf, ref idx, DatIODirDef.Write, (int)devices.database[DatIdx].device.deviceType);
                    File.BufIO(ref buf, ref idx, DatIODirDef.Write, devices.database[DatIdx].device.znIdx);
                    string str = devices.database[DatIdx].device.FriendlyName;
                    File.BufIO(ref buf, ref idx, DatIODirDef.Write, ref str);
                    str = devices.database[DatIdx].device.Name;
                    File.BufIO(ref buf, ref idx, DatIODirDef.Write, ref str);
                    str = devices.database[DatIdx].device.ClientId;
                    File.BufIO(ref buf, ref idx, DatIODirDef.Write, ref str);
                    bool IsCalib = devices.database[DatIdx].device.IsCalibrated;
                    File.BufIO(ref buf, ref idx, DatIODirDef.Write, ref IsCalib);
                }
            }
            // Keeps idx + 1 bytes: if the records end at idx 57, the result is 58 bytes.
            byte[] TrimBuf = new byte[idx + 1];
            Array.Copy(buf, TrimBuf, TrimBuf.Length);
            return TrimBuf;
        }

        public delegate Task<bool> ZoneTransition(int ZnIdx, bool IsValveOpen);
        #endregion



        #region Devices class
        /// <summary>
        /// Owns the device list and the MQTT client, drives connection and subscription state each
        /// tick, and schedules one device's deviceExec per tick.
        /// </summary>
        public class Devices
        {
            public List<IDevice> database;
            public enum StatusDef
            {
                Uninitialized,
                Initializing,
                Error,
                Running

            }
            /// <summary>
            /// Its ModuleStatus picks the Exec branch; the number passed with each state is given
            /// without further meaning here.
            /// </summary>
            public Status<StatusDef> _Status;
            public Status<StatusDef> Status
            {
                get { return _Status; }
                set { _Status = value; }
            }
            /// <summary>
            /// Round-robin cursor for deviceExec; static, so it is shared across Devices instances.
            /// </summary>
            private static int devIdxSchedule = 0;

            bool _IsExecSuspend = false;
            public bool IsExecSuspend
            {
                get { return _IsExecSuspend; }
                set { _IsExecSuspend = value; }
            }
            public SystemIO.Zigbee.Mqtt mqtt;
            public Devices()
            {
                _Status = new("Zigbee Devices State", new Status<StatusDef>.State(0, StatusDef.Uninitialized));
                database = new List<IDevice>();
                // The client must exist before the Zigbee constructor attaches its bridge
                // handlers.
                mqtt = new();  // Has to be created at the same time as device class object.
                EvSubscribe += Devices_EvSubscribe;
            }
            /// <summary>
            /// Subscribes to the device's own topic and records the result: the first item's code
            /// at or below GrantedQoS2 (the MQTT granted codes 0 to 2) means Subscribed, and
            /// anything else, including an empty result, means UnableToSubscribe.
            /// </summary>
            private async void Devices_EvSubscribe(int IdxDev)
            {
                devices.database[IdxDev].device.SubscribeStatus = SubscribeStatusDef.Unsubscribed;
                var result = await devices.mqtt.Subscribe("zigbee2mqtt/" + devices.database[IdxDev].device.FriendlyName);
                if (result.Items.Count > 0 && (int)System.Linq.Enumerable.First(result.Items).ResultCode <= (int)MqttClientSubscribeResultCode.GrantedQoS2)
                {
                    devices.database[IdxDev].device.SubscribeStatus = SubscribeStatusDef.Subscribed;
                }
                else
                {
                    devices.database[IdxDev].device.SubscribeStatus = SubscribeStatusDef.UnableToSubscribe;
                }

            }
            /// <summary>
            /// Ticks left to wait for the broker connection before Exec moves to Error.
            /// </summary>
            static int ClientConnectTimerCntr = 0;
            private delegate MqttClientDisconnectedEventArgs MqttSubscribeEvent();
            private event Subscribe EvSubscribe;
            private delegate void Subscribe(int IdxDev);
            /// <summary>
            /// One module tick. Uninitialized starts the connection and waits up to 60 ticks in
            /// Initializing; a connection moves it to Running, and running out of ticks moves it to
            /// Error, for which there is no branch, so it stays there. Returns the module's status,
            /// not this object's.
            /// </summary>
            public Module.StatusDef Exec(DateTime dt)
            {
                switch (Status.state.ModuleStatus)
                {
                    case StatusDef.Uninitialized:
                        mqtt.ClientConnect();
                        Status.state = new(2, StatusDef.Initializing); // Connection takes some time.
                        ClientConnectTimerCntr = 60;
                        break;
                    case StatusDef.Initializing:
                        if (mqtt.IsMqttClientConnected)
                        {
                            Status.state = new(1, StatusDef.Running);
                        }
                        else
                        {
                            if (ClientConnectTimerCntr == 0)
                            {
                                Status.state = new(2, StatusDef.Error);
                            }
                            else
                            {
                                ClientConnectTimerCntr--;
                            }
                        }
                        break;
                    case StatusDef.Running:
                        if (database.Count > 0)       // Subscribe to device being commissioned.
                        {
                            bool IsFoundIdx = false;
                            int Idx = 0;

                            // Scans from the start for the first named device that is still
                            // Unsubscribed and starts only that subscription, so one begins per
                            // tick: with devices subscribed, unnamed, unsubscribed, the third is
                            // chosen.
                            do
                            {
                                if (!(database[Idx].device.FriendlyName.Length == 0))
                                {
                                    if (database[Idx].device.SubscribeStatus == SubscribeStatusDef.Unsubscribed)
                                    {
                                        // The handler is async void, so Exec does not wait for the
                                        // broker's answer.
                                        EvSubscribe.Invoke(Idx);
                                        IsFoundIdx = true;
                                    }
                                }
                                Idx++;
                            } while ((Idx < database.Count) && (!IsFoundIdx));
                        }
                        // Suspension stops the timers and deviceExec but not the subscription step
                        // above.
                        if (!IsExecSuspend)
                        {
                            if (database.Count > 0)
                            {
                                for (int devIdx = 0; devIdx < database.Count; devIdx++)
                                {
                                    if (database[devIdx].device.PeriodicStateCheckTimeinSecs > 0)
                                    {
                                        // Counts down the radiator's 60-tick spacing between
                                        // deviceExec runs.
                                        database[devIdx].device.PeriodicStateCheckTimeinSecs--; // Reduce Periodic Timer Count
                                    }
                                    if (database[devIdx].device.IsRespondingTimer > 0)
                                    {
                                        database[devIdx].device.IsRespondingTimer--;    // Reduce Respond Timeout Timer
                                        if (database[devIdx].device.IsRespondingTimer == 0)
                                        {
                                            database[devIdx].device.IsResponding = false;
                                            database[devIdx].device.IsRespondingTimeOutCntr++;
                                        }
                                    }
                                }
                                // The list may have shrunk since the last tick, e.g. after a leave
                                // message: a cursor of 3 with three devices goes back to 0.
                                if (devIdxSchedule >= database.Count) { devIdxSchedule = 0; }
                                // deviceExec is async void, so this returns at its first await and
                                // the tick ends without waiting for any publish.
                                database[devIdxSchedule].deviceExec();
                                devIdxSchedule++;
                                if (!(devIdxSchedule < database.Count)) { devIdxSchedule = 0; }
                            }


                        }
                        break;
                }
                return module.status;
            }
            /// <summary>
            /// True when any device of the given type in the given zone is marked responding; a
            /// device's IsResponding stays false until its first report sets it.
            /// </summary>
            public bool IsComms(int ZnIdx, IDevice.DeviceType deviceType)
            {
                bool IsCommsFound = false;
                if (database.Count > 0)
                {
                    for (int i = 0; i < database.Count; i++)
                    {
                        if (database[i].device.deviceType == deviceType && database[i].device.znIdx == ZnIdx)
                        {
                            if (database[i].device.IsResponding)
                            {
                                return IsCommsFound = true;
                            }
                        }
                    }
                }
                return IsCommsFound;
            }
            #region Database Management

            /// <summary>
            /// The light and motion sensor ignore IsCalibrated; a type with no case here adds
            /// nothing.
            /// </summary>
            public void AddDevice(IDevice.DeviceType deviceType, int znIdx, string FriendlyName = "", string Name = "", string ClientId = "", bool IsCalibrated = false)
            {
                switch (deviceType)
                {
                    case IDevice.DeviceType.Light: database.Add(new Light_AduroSmart81809(znIdx, FriendlyName, Name, ClientId)); break;
                    case IDevice.DeviceType.Motion_Sensor: database.Add(new MotionSensor_SONOFF_SNZB_03(znIdx, FriendlyName, Name, ClientId)); break;
                    case IDevice.DeviceType.Radiator_Actuator: database.Add(new TRV_BRT100_ZT(znIdx, FriendlyName, Name, ClientId, IsCalibrated)); break;
                }
            }
            /// <summary>
            /// An index past the end is ignored; a removal asks for a save so the stored list
            /// matches.
            /// </summary>
            public void RemoveDevice(int devIdx)
            {
                if (devIdx < database.Count)
                {
                    database.Remove(database[devIdx]);
                    module.IsfileWriteReq = true;
                }
            }
            #endregion

            /// <summary>
            /// Lays out each text line at row 5 + 2 × i, so nine lines use rows 5 to 21, passing 2
            /// as the second argument for headers and 3 otherwise, then puts the image at a fixed
            /// spot. Any exception stops the layout without being reported.
            /// </summary>
            public static void BuildManualContent(Grid BaseGrid, Zigbee.Device.ManualContent manualContent)
            {
                try
                {
                    int rowOFfs = 5;
                    if (manualContent.content.Count > 0)
                    {
                        for (int i = 0; i < manualContent.content.Count; i++)
                        {
                            int rowHgt;
                            if (manualContent.content[i].txtType == Utils.UI.TxtType.header)
                            {
                                rowHgt = 2;
                            }
                            else
                            {
                                rowHgt = 3;
                            }
                            Utils.UI.TextBlock(rowOFfs + i * 2, rowHgt, BaseGrid, Utils.UI.GridType.UI, manualContent.content[i].txtType, manualContent.content[i].txt, 1, 30, 500, 50, null, true, Avalonia.Media.TextWrapping.NoWrap);
                        }
                    }
                    Utils.UI.Image(3, 34, 25, 10, BaseGrid, manualContent.bitmap, Avalonia.Media.Stretch.Uniform, null);
                }
                catch { }
            }


        }
        #endregion

        #region Enums
        public enum DeviceStatus { Unassigned, Connected, Disconnected }
        #endregion

    }
}
