/*
 * Exercises Core.Zigbee through a live MQTT broker, with a test client in the bridge's place. It
 * publishes device reports on zigbee2mqtt topics and records what the program sends on a device's
 * set topic. Each test starts the engine with one RAD zone on a Zigbee sensor and all heating on,
 * adds a device in code, then runs engine seconds with Tick until the expected state or message
 * appears.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Avalonia.Threading;
using Avalonia.Headless.XUnit;
using Core;
using MQTTnet;
using Xunit;

namespace dradetro.Tests
{
    // Core.Zigbee against the mosquitto broker .ci/run starts on this machine; the test plays zigbee2mqtt
    public class ZigbeeTests
    {
        static void Start()
        {
            TestEngine.Start();
            Env.Dat.max_zones = 1;
            Zone.ZonePf[0].Type = Zone.ZnTypeDef.RAD;
            Zone.ZonePf[0].SrcType = Zone.ZnSensorTypeDef.Zigbee;
            // With all heating on, the zone's demand follows its temperature, which is what opens
            // and closes the TRV below.
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.AllHeatingON);
        }

        // one engine second, with the UI thread's queue run as the program's dispatcher would
        static void Tick()
        {
            TestEngine.Second();
            Thread.Sleep(50);
            Dispatcher.UIThread.RunJobs();
        }

        static bool Until(Func<bool> done)
        {
            // This allows at most 200 ticks; a condition still false after them returns false for
            // the caller's assertion.
            for (int i = 0; i < 200 && !done(); i++) Tick();
            return (done());
        }

        static IMqttClient Broker(ConcurrentQueue<string> heard, string topic)
        {
            IMqttClient c = new MqttClientFactory().CreateMqttClient();
            c.ApplicationMessageReceivedAsync += e =>
            {
                // Only the payload is kept, since each client here subscribes to a single topic.
                heard.Enqueue(Encoding.UTF8.GetString(e.ApplicationMessage.Payload));
                return (System.Threading.Tasks.Task.CompletedTask);
            };
            c.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer(SystemIO.Zigbee.Mqtt.Server, SystemIO.Zigbee.Mqtt.Port).Build()).Wait();
            c.SubscribeAsync(topic).Wait();
            return (c);
        }

        static void Publish(IMqttClient c, string topic, string json)
        {
            c.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(json).Build()).Wait();
        }

        [AvaloniaFact]
        public void TrvReportsTemperatureAndIsDrivenByZoneDemand()
        {
            Start();
            Zigbee.devices.AddDevice(Zigbee.IDevice.DeviceType.Radiator_Actuator, 0, "TRV1");
            Assert.True(Until(() => Zigbee.devices.database[0].device.SubscribeStatus == Zigbee.SubscribeStatusDef.Subscribed));

            var heard = new ConcurrentQueue<string>();
            IMqttClient z2m = Broker(heard, "zigbee2mqtt/TRV1/set");

            Publish(z2m, "zigbee2mqtt/TRV1", "{\"local_temperature\":18.5,\"linkquality\":90}");
            // The reported 18.5 shows up as 19 in the zone's temperature table, and the wait is
            // for exactly 19.
            Assert.True(Until(() => Zone.T.Ch.T[0, 0] == 19));
            // a report without the temperature leaves the zone's as it was
            Publish(z2m, "zigbee2mqtt/TRV1", "{\"linkquality\":80}");
            // Waiting for link quality 80 shows this report was handled before the temperature is
            // checked unchanged.
            Assert.True(Until(() => Zigbee.devices.database[0].device.LinkQuality == 80));
            Assert.Equal(19, Zone.T.Ch.T[0, 0]);
            // At 19 with heating on, the program must send the open command to the TRV.
            Assert.True(Until(() => heard.Contains("{\"force\":\"open\"}")));
            Assert.True(Zone.ZonePf[0].IsValidComms);
            // The device belongs to zone index 0 only, so zone index 1 has no radiator comms.
            Assert.False(Zigbee.devices.IsComms(1, Zigbee.IDevice.DeviceType.Radiator_Actuator));

            Publish(z2m, "zigbee2mqtt/TRV1", "{\"local_temperature\":24,\"force\":\"open\",\"linkquality\":90}");
            // A report of 24 must raise the zone temperature and drop its heating demand.
            Assert.True(Until(() => Zone.T.Ch.T[0, 0] == 24 && !Zone.ZonePf[0].zHt));
            Zigbee.devices.database[0].device.PeriodicStateCheckTimeinSecs = 0;
            Assert.True(Until(() => heard.Contains("{\"force\":\"close\"}")));

            // the device list is saved and comes back after a new Load
            Zigbee.module.IsfileWriteReq = true;
            Tick();
            new Modules();
            Modules.Load(false);
            Assert.Single(Zigbee.devices.database);
            Assert.Equal("TRV1", Zigbee.devices.database[0].device.FriendlyName);
            z2m.DisconnectAsync().Wait();
        }

        [AvaloniaFact]
        public void BridgeLeaveRemovesDevice()
        {
            Start();
            Zigbee.devices.AddDevice(Zigbee.IDevice.DeviceType.Radiator_Actuator, 0, "TRV2");
            Assert.True(Until(() => Zigbee.devices.mqtt.IsMqttClientConnected));
            // The subscribed topic goes unused; this client is only needed to publish.
            IMqttClient z2m = Broker(new ConcurrentQueue<string>(), "zigbee2mqtt/none");
            Publish(z2m, "zigbee2mqtt/bridge/event", "{\"type\":\"device_leave\",\"data\":{\"friendly_name\":\"TRV2\",\"ieee_address\":\"0x01\"}}");
            Assert.True(Until(() => Zigbee.devices.database.Count == 0));
            // Once the leave event removes the device, zone index 0 has no radiator comms left.
            Assert.False(Zigbee.devices.IsComms(0, Zigbee.IDevice.DeviceType.Radiator_Actuator));
            z2m.DisconnectAsync().Wait();
        }
    }
}
