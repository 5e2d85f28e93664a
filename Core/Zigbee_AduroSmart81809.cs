/*
 * Wraps two Zigbee devices, a light and a battery-powered motion sensor, each pairing a JSON
 * payload model with the shared Device record. Each constructor builds its Device and hands it
 * delegates to its own methods, then calls device.deviceFunctions so the function list exists at
 * once. Incoming MQTT text goes through Process_Payload, which replaces the payload object and
 * copies link quality (and, for the sensor, battery low) into the Device. DeviceCriticalParms
 * later reads that payload for display. Commands go out through Device.PublishAsync, which adds
 * the zigbee2mqtt/ prefix to each topic.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using Utils;
using Newtonsoft.Json;
using MQTTnet;
using static Core.Zigbee;
using static System.Net.WebRequestMethods;
using static Core.Zigbee.Device;
using static Core.Zigbee.TRV_BRT100_ZT.DeviceProperties;
using static Utils.UI;
using Avalonia.Media.Imaging;
using Avalonia.Media;
using Newtonsoft.Json.Serialization;

namespace Core
{
    public partial class Zigbee
    {

        /// <summary>
        /// Light device: its commands go to "&lt;FriendlyName&gt;/set" and its state comes back as
        /// whole JSON documents through Process_Payload.
        /// </summary>
        public class Light_AduroSmart81809 : IDevice
        {
            #region Device Inteface parameters and functions
            /// <summary>
            /// Replaced wholesale on every decoded message, so it always reflects the last message
            /// rather than a merge of several.
            /// </summary>
            public Payload payload { get; set; }
            public Device device { get; set; }
            public void deviceManualContent() { }

            #endregion
            #region Device Specific Decalarations
            /// <summary>
            /// Backing field for the state property; nothing in this class updates it from incoming
            /// payloads.
            /// </summary>
            private StateDef _state = StateDef.OFF;
            #endregion

            #region Constructor
            public Light_AduroSmart81809(int ZnIdx, string FriendlyName = "", string Name = "", string ClientId = "", bool IsCalibrated = false)
            {
                payload = new Payload();
                // The device must be assigned before the next line runs, because deviceFunctions
                // writes device.FList; false marks the light as not battery powered.
                device = new Device(IDevice.DeviceType.Light, DeviceCriticalParms, deviceExec, devicePayloadProperty, deviceFunctions, deviceRemove, deviceManualContentFill, ZnIdx, FriendlyName, Name, ClientId, false, IsCalibrated);
                device.deviceFunctions();

            }
            #endregion

            #region Device Specific Interface Parameters

            #endregion

            #region Device Specific
            public void deviceFunctions()
            {
                // Rebuilt on each call; entry 0 publishes a toggle and entry 1 returns an empty
                // string, both under the label "??".
                device.FList = new();
                device.FList.Add(new("??", deviceFunction0));
                device.FList.Add(new("??", deviceFunction1));
            }
            /// <summary>
            /// Parameters are accepted to fit the DeviceFunction delegate but are not read; the
            /// result is the status text of the publish, e.g. "Command published successfully." on
            /// success.
            /// </summary>
            public async Task<string> deviceFunction0(int devIdx = 0, int devFnIdx = 0, Grid _BaseGrid = null)
            {
                var topic = device.FriendlyName + "/set";
                var response = await device.PublishAsync(topic, JsonConvert.SerializeObject(new { state = "TOGGLE" }));

                return response.status;
            }
            public async Task<string> deviceFunction1(int devIdx = 0, int devFnIdx = 0, Grid _BaseGrid = null)
            {
                string deviceButtonReturn = "";


                return deviceButtonReturn;
            }


            public static void manualContentFill(Grid BaseGrid)
            {
                // The constructor seeds the standard pairing instructions, so only the title and
                // image differ per device type.
                Zigbee.Device.ManualContent manualContent = new("Light", "ZigbeeDevice_Light_AduroSmart81809.png");
                Devices.BuildManualContent(BaseGrid, manualContent);
            }
            public void deviceManualContentFill(Grid BaseGrid)
            {
                manualContentFill(BaseGrid);
            }
            public class Color
            {
                public int hue { get; set; }
                public int saturation { get; set; }
                public double x { get; set; }
                public double y { get; set; }
            }

            /// <summary>
            /// Property names match the JSON keys, which lets Newtonsoft fill them directly.
            /// </summary>
            public class Payload
            {
                public int brightness { get; set; }
                public Color color { get; set; }
                public string color_mode { get; set; }
                public int color_temp { get; set; }
                public int linkquality { get; set; }
                public string state { get; set; }

                public Payload()
                {
                    // Newtonsoft calls this constructor before applying JSON values, so color
                    // stays a non-null default object when a message carries no color section.
                    color = new();
                }
            }
            #endregion

            #region Pub / Sub
            /// <summary>
            /// A malformed message is swallowed and the old payload and link quality stay; a JSON
            /// literal null sets payload to null, which is why DeviceCriticalParms checks for it.
            /// </summary>
            public void Process_Payload(string payload_str)
            {
                try
                {
                    payload = JsonConvert.DeserializeObject<Payload>(payload_str);
                    device.LinkQuality = payload.linkquality;
                }
                catch
                {

                }
            }
            #endregion

            #region Interface Implementation
            /// <summary>
            /// Starts from the common list, so link quality appears twice. A null string field
            /// throws on ToString and the catch keeps what was added: before any message, state is
            /// null, so only the payload's Link Quality entry follows the common ones.
            /// </summary>
            public List<DataPt> DeviceCriticalParms()
            {
                List<DataPt> dataPts = device.criticalParmsDataPts();
                if (payload != null)
                {
                    try
                    {
                        dataPts.Add(new DataPt("Link Quality", payload.linkquality.ToString()));
                        dataPts.Add(new DataPt("State", payload.state.ToString()));
                        dataPts.Add(new DataPt("Brightness", payload.brightness.ToString()));
                        dataPts.Add(new DataPt("Color Mode", payload.color_mode.ToString()));
                        dataPts.Add(new DataPt("Color Temp", payload.color_temp.ToString()));
                        dataPts.Add(new DataPt("Color Hue", payload.color.hue.ToString()));
                        dataPts.Add(new DataPt("Color Saturation", payload.color.saturation.ToString()));
                        dataPts.Add(new DataPt("Color x", payload.color.x.ToString()));
                        dataPts.Add(new DataPt("Color y", payload.color.y.ToString()));
                    }
                    catch { }
                }
                return dataPts;
            }


            /// <summary>
            /// Every property name gives an empty string.
            /// </summary>
            public string devicePayloadProperty(string prop)
            {
                string propcted_str = "";
                return propcted_str;
            }
            #endregion
            public enum StateDef
            {
                ON,
                OFF,
                TOGGLE
            }
            public StateDef state
            {
                get { return _state; }
                set { _state = value; }
            }

            /// <summary>
            /// async void, so callers cannot await or see failures; an empty name publishes nothing
            /// and a null name throws inside the try and is ignored.
            /// </summary>
            public async void Toggle(string FriendlyName)
            {

                try
                {

                    if (FriendlyName.Length > 0)
                    {
                        await device.PublishAsync(FriendlyName + "/set", JsonConvert.SerializeObject(new { state = "TOGGLE" }));
                    }
                }
                catch { }
            }

            /// <summary>
            /// Devices.Exec calls this on the light's round-robin turn; it does nothing.
            /// </summary>
            public async void deviceExec()
            {

            }
            /// <summary>
            /// Only asks the bridge to remove the device; the local list entry goes when the
            /// bridge's leave notification reaches the leave handler.
            /// </summary>
            public async Task<string> deviceRemove()
            {
                var response = await device.PublishAsync("bridge/request/device/remove", JsonConvert.SerializeObject(new { id = device.FriendlyName }));
                return response.status;
            }
        }
        #region Defined Device Types

        /// <summary>
        /// Motion sensor; it publishes nothing on its own and only records what the sensor reports.
        /// </summary>
        public class MotionSensor_SONOFF_SNZB_03 : IDevice
        {
            #region Device Inteface parameters and functions
            public Payload payload { get; set; }
            public Device device { get; set; }
            public void deviceManualContent() { }

            #endregion
            #region Constructor
            public MotionSensor_SONOFF_SNZB_03(int ZnIdx, string FriendlyName = "", string Name = "", string ClientId = "", bool IsCalibrated = false)
            {
                payload = new Payload();
                // true marks this device as battery powered.
                device = new Device(IDevice.DeviceType.Motion_Sensor, DeviceCriticalParms, deviceExec, devicePayloadProperty, deviceFunctions, deviceRemove, deviceManualContentFill, ZnIdx, FriendlyName, Name, ClientId, true, IsCalibrated);
                device.deviceFunctions();

            }
            #endregion
            #region Device Specific
            public void deviceFunctions()
            {
                device.FList = new();
                device.FList.Add(new("??", deviceFunction0));
                device.FList.Add(new("??", deviceFunction1));

            }
            public async Task<string> deviceFunction0(int devIdx = 0, int devFnIdx = 0, Grid _BaseGrid = null)
            {
                string deviceButtonReturn = "";


                return deviceButtonReturn;
            }
            public async Task<string> deviceFunction1(int devIdx = 0, int devFnIdx = 0, Grid _BaseGrid = null)
            {
                string deviceButtonReturn = "";


                return deviceButtonReturn;
            }
            public static void manualContentFill(Grid BaseGrid)
            {
                Zigbee.Device.ManualContent manualContent = new("Motion Sensor", "ZigbeeDevice_TRV_BRT100_ZT.png");
                Devices.BuildManualContent(BaseGrid, manualContent);
            }
            public void deviceManualContentFill(Grid BaseGrid)
            {
                manualContentFill(BaseGrid);
            }
            public class Payload
            {
                public bool battery_low { get; set; }
                public int linkquality { get; set; }
                public bool occupancy { get; set; }
                public bool tamper { get; set; }
                public bool voltage { get; set; }
            }
            #endregion
            #region Pub / Sub
            /// <summary>
            /// The raw text is stored before parsing so it survives a parse failure; exceptions are
            /// not caught here and reach the caller's catch.
            /// </summary>
            public void Process_Payload(string payload_str)
            {
                device.payload_str = payload_str;
                Payload JsonPayload = JsonConvert.DeserializeObject<Payload>(payload_str);
                payload = JsonPayload;
                device.IsBattLow = JsonPayload.battery_low;
                device.LinkQuality = JsonPayload.linkquality;
            }
            #endregion
            #region Interface Implementation
            public List<DataPt> DeviceCriticalParms()
            {
                List<DataPt> dataPts = device.criticalParmsDataPts();
                // Unlike the light, there is no null check here, so this relies on payload having
                // been set by a successful parse or the constructor.
                dataPts.Add(new DataPt("Link Quality", payload.linkquality.ToString()));
                return dataPts;
            }

            public string devicePayloadProperty(string prop)
            {
                string propcted_str = "";

                return propcted_str;
            }
            #endregion
            public async void deviceExec()
            {

            }
            public async Task<string> deviceRemove()
            {
                // As with the light, the local entry is removed later by the leave handler, not
                // here.
                var response = await device.PublishAsync("bridge/request/device/remove", JsonConvert.SerializeObject(new { id = device.FriendlyName }));
                return response.status;
            }
        }
        #endregion
    }
}
