/*
 * Drives the Zigbee screens of a headless MainWindow against a live MQTT broker at
 * SystemIO.Zigbee.Mqtt.Server and Port. Test clients stand in for the zigbee2mqtt bridge,
 * subscribing to the topics the program publishes on and recording each message. Every test starts
 * a fresh engine with three RAD zones fed by Zigbee sensors, then reaches a screen either through
 * Setup and Advanced or through the zone controls. Until advances the engine one second at a time
 * while MQTT traffic arrives. Controls a screen builds in code carry no names, so they are read
 * from its private fields by reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Core;
using dradetro.UI_UserControls;
using dradetro.UI_UserControls.Generic;
using dradetro.UI_UserControls.Zone;
using dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration;
using dradetro.UI_UserControls.Setup.Engineering.Retrofit.Zone;
using MQTTnet;
using Xunit;
using UserSetup = dradetro.UI_UserControls.User.Setup.Setup;
using AdvancedSetup = dradetro.UI_UserControls.Setup.Engineering.Advanced.Setup;

namespace dradetro.Tests
{
    // the Zigbee screens (pairing, device list, a zone's lights) against the mosquitto .ci/run starts; the test plays zigbee2mqtt
    public class ZigbeeScreensTests
    {
        // the engine as App starts it with three RAD zones, and the home screen
        static MainWindow Open()
        {
            TestEngine.Start();
            // With three zones, ZoneSel index 1 and the filter's index 1 both mean the second
            // zone.
            Env.Dat.max_zones = 3;
            for (int z = 0; z < 3; z++)
            {
                Zone.ZonePf[z].Type = Zone.ZnTypeDef.RAD;
                Zone.ZonePf[z].SrcType = Zone.ZnSensorTypeDef.Zigbee;
            }
            MainWindow w = new MainWindow();
            w.Show();
            Dispatcher.UIThread.RunJobs();
            return (w);
        }

        static bool Until(Func<bool> done)
        {
            // The loop runs at most 200 passes, each one engine second plus a 50 ms sleep, so a
            // condition has over ten seconds of wall time. A timeout just returns false, and the
            // caller's Assert.True then fails the test.
            for (int i = 0; i < 200 && !done(); i++)
            {
                TestEngine.Second();
                Thread.Sleep(50);
                Dispatcher.UIThread.RunJobs();
            }
            // The condition is checked once more, so one met on the last pass still counts.
            return (done());
        }

        // zigbee2mqtt's side: hears topic and payload of what the program publishes on the topics
        static IMqttClient Broker(ConcurrentQueue<string> heard, params string[] topics)
        {
            IMqttClient c = new MqttClientFactory().CreateMqttClient();
            // The client's handler runs off the test thread, hence the ConcurrentQueue. Each entry
            // is "topic payload", for example zigbee2mqtt/TRVR/set {"child_lock":"UNLOCK"}, and
            // tests match whole entries.
            c.ApplicationMessageReceivedAsync += e =>
            {
                heard.Enqueue(e.ApplicationMessage.Topic + " " + Encoding.UTF8.GetString(e.ApplicationMessage.Payload));
                return (System.Threading.Tasks.Task.CompletedTask);
            };
            // Connect and each subscribe are awaited, so nothing published after Broker returns is
            // missed.
            c.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer(SystemIO.Zigbee.Mqtt.Server, SystemIO.Zigbee.Mqtt.Port).Build()).Wait();
            foreach (string topic in topics)
            {
                c.SubscribeAsync(topic).Wait();
            }
            return (c);
        }

        static void Click(Button b)
        {
            b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        static void Click(Control parent, string name)
        {
            Click(parent.FindControl<Button>(name));
        }

        static T Top<T>() where T : Control
        {
            // The queue runs first so a screen opened by posted work is already in place. IsType
            // fails the test if the top screen is of another type.
            Dispatcher.UIThread.RunJobs();
            return (Assert.IsType<T>(MainWindow.BaseGrid.Children.Last()));
        }

        // a control the screen makes in code, by its field name
        static T Ctrl<T>(object screen, string field)
        {
            // A renamed field makes GetField return null, and the call then throws.
            return ((T)screen.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen));
        }

        // home screen Setup -> Advanced -> the menu button with that text
        internal static T OpenFromAdvanced<T>(MainWindow w, string button) where T : Control
        {
            Click(w, "Setup");
            Click(Top<UserSetup>(), "IconSetupAdv");
            AdvancedSetup adv = Top<AdvancedSetup>();
            // Single fails if no button, or more than one, carries that text.
            Click(adv.FindControl<Grid>("BaseGrid").Children.OfType<Button>().Single(b => (b.Content as string) == button));
            return (Top<T>());
        }

        // leaves the screen, the Advanced menu and the Setup menu by their Exit
        internal static void ExitAdvanced(Control screen)
        {
            Click(screen, "Exit");
            Click(Top<AdvancedSetup>(), "Exit");
            Click(Top<UserSetup>(), "Exit");
            // After all three exits, Modules.IsDisableWrite must be cleared again.
            Assert.False(Modules.IsDisableWrite);
        }

        static void Pair(ZnZigbee zb, Zigbee.IDevice.DeviceType type, string name)
        {
            // The AddType index is the DeviceType value cast to int, so the picker's items must
            // follow the enum's order.
            zb.FindControl<ComboBox>("AddType").SelectedIndex = (int)type;
            zb.FindControl<TextBox>("FriendlyName").Text = name;
            Click(zb, "Pair");
        }

        [AvaloniaFact]
        public void TrvPairedToZone2IsInTheDeviceListAndSubscribed()
        {
            MainWindow w = Open();
            ZnZigbee zb = OpenFromAdvanced<ZnZigbee>(w, "Zigbee");
            // ZoneSel index 1 is the second zone, asserted below as znIdx 1.
            Ctrl<ComboBox>(zb, "ZoneSel").SelectedIndex = 1;
            Dispatcher.UIThread.RunJobs();
            Pair(zb, Zigbee.IDevice.DeviceType.Radiator_Actuator, "TRVZ2");

            // Pairing adds exactly one entry, and a radiator actuator is created as a
            // TRV_BRT100_ZT.
            Zigbee.IDevice trv = Assert.Single(Zigbee.devices.database);
            Assert.IsType<Zigbee.TRV_BRT100_ZT>(trv);
            Assert.Equal(1, trv.device.znIdx);
            Assert.Equal("TRVZ2", trv.device.FriendlyName);
            Assert.True(Zigbee.module.IsfileWriteReq);
            Assert.Equal("TRVZ2", Ctrl<TextBlock[]>(zb, "DevName")[0].Text);
            // The subscription completes only over MQTT, so it is waited for with engine seconds.
            Assert.True(Until(() => trv.device.SubscribeStatus == Zigbee.SubscribeStatusDef.Subscribed));
            ExitAdvanced(zb);
            w.Close();
        }

        [AvaloniaFact]
        public void RemovingATrvUnlocksItAsksTheBridgeToRemoveItAndDropsIt()
        {
            MainWindow w = Open();
            // This path goes zone set-point, then zone advanced, then AddDevices, which opens
            // ZnZigbee for the current zone; TestEngine.Start set that to index 0.
            Click(w, "ZoneSP");
            ZnSetpoint sp = Top<ZnSetpoint>();
            Click(sp.FindControl<ZoneCtrls>("ZoneControls"), "ZnAdv");
            ZnAdv adv = Top<ZnAdv>();
            Click(adv, "AddDevices");
            ZnZigbee zb = Top<ZnZigbee>();
            Pair(zb, Zigbee.IDevice.DeviceType.Radiator_Actuator, "TRVR");
            Assert.Equal(0, Zigbee.devices.database[0].device.znIdx);
            Assert.True(Until(() => Zigbee.devices.database[0].device.SubscribeStatus == Zigbee.SubscribeStatusDef.Subscribed));

            var heard = new ConcurrentQueue<string>();
            // The test subscribes before Remove is clicked, so both the device's set message and
            // the bridge request are heard.
            IMqttClient z2m = Broker(heard, "zigbee2mqtt/TRVR/set", "zigbee2mqtt/bridge/request/device/remove");
            Click(Ctrl<Button[]>(zb, "Remove")[0]);
            // Removal finishes over several engine seconds. By the time the remove request for
            // TRVR has been heard, the child-lock UNLOCK on the device's set topic must already be
            // in the queue.
            Assert.True(Until(() => Zigbee.devices.database.Count == 0));
            Assert.True(Until(() => heard.Contains("zigbee2mqtt/bridge/request/device/remove {\"id\":\"TRVR\"}")));
            Assert.Contains("zigbee2mqtt/TRVR/set {\"child_lock\":\"UNLOCK\"}", heard);
            // The removed device's row hides its Remove button.
            Assert.False(Ctrl<Button[]>(zb, "Remove")[0].IsVisible);
            Assert.True(Zigbee.module.IsfileWriteReq);

            Click(zb, "Exit");
            // ZnZigbee's Exit returns to ZnAdv, whose zone controls lead back to the home screen.
            Click(Top<ZnAdv>().FindControl<ZoneCtrls>("ZoneControls"), "ZnExit");
            z2m.DisconnectAsync().Wait();
            w.Close();
        }

        [AvaloniaFact]
        public void DeviceListFilteredByZoneShowsOnlyThatZonesDevices()
        {
            MainWindow w = Open();
            // Devices are added in code with zone indexes 0, 1 and 1, so the unfiltered list shows
            // three and the zone 1 filter shows B1 and B2.
            Zigbee.devices.AddDevice(Zigbee.IDevice.DeviceType.Radiator_Actuator, 0, "A1");
            Zigbee.devices.AddDevice(Zigbee.IDevice.DeviceType.Light, 1, "B1");
            Zigbee.devices.AddDevice(Zigbee.IDevice.DeviceType.Radiator_Actuator, 1, "B2");
            ZigbeeEditDevice list = OpenFromAdvanced<ZigbeeEditDevice>(w, "Zigbee Devices");
            TextBlock[] names = Ctrl<TextBlock[]>(list, "DeviceFriendlyName");
            Assert.Equal(3, names.Count(n => n.IsVisible));

            // The first picker in BaseGrid chooses the filter type, and FilterItem then chooses
            // its value.
            list.FindControl<Grid>("BaseGrid").Children.OfType<Utils.UI.comboBox>().First().SelectedIndex = (int)ZigbeeEditDevice.FilterTypeDef.Filter_By_Zone;
            Dispatcher.UIThread.RunJobs();
            Ctrl<Utils.UI.comboBox>(list, "FilterItem").SelectedIndex = 1;
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(new[] { "B1", "B2" }, names.Where(n => n.IsVisible).Select(n => n.Text));
            // Zones are shown counting from 1, so zone index 1 reads "2".
            Assert.All(Ctrl<TextBlock[]>(list, "ZoneIdx").Where(z => z.IsVisible), z => Assert.Equal("2", z.Text));
            ExitAdvanced(list);
            w.Close();
        }

        [AvaloniaFact]
        public void ClickingAZoneLightPublishesItsToggle()
        {
            MainWindow w = Open();
            Zigbee.devices.AddDevice(Zigbee.IDevice.DeviceType.Radiator_Actuator, 0, "TRVL");
            Zigbee.devices.AddDevice(Zigbee.IDevice.DeviceType.Light, 1, "LAMP2");
            Zigbee.devices.AddDevice(Zigbee.IDevice.DeviceType.Light, 0, "LAMP1");
            // The program's own client must be connected before the test subscribes and clicks.
            Assert.True(Until(() => Zigbee.devices.mqtt.IsMqttClientConnected));
            var heard = new ConcurrentQueue<string>();
            IMqttClient z2m = Broker(heard, "zigbee2mqtt/LAMP1/set", "zigbee2mqtt/LAMP2/set");

            Click(w, "ZoneSP");
            ZnSetpoint sp = Top<ZnSetpoint>();
            // Only LAMP1, the light in zone 0 (the zone shown), gets a light button. LAMP2 in zone
            // 1 and the TRV do not.
            ImageButton light = Assert.Single(Ctrl<List<ImageButton>>(sp, "Lights"));
            Assert.Equal("LAMP1", light.Label1);
            // The ImageButton's inner button carries the Click.
            Click(light.FindControl<Grid>("BaseGrid").Children.OfType<Button>().Single());
            Assert.True(Until(() => heard.Contains("zigbee2mqtt/LAMP1/set {\"state\":\"TOGGLE\"}")));
            // This only checks what was heard up to this moment.
            Assert.DoesNotContain(heard, h => h.StartsWith("zigbee2mqtt/LAMP2"));

            Click(sp.FindControl<ZoneCtrls>("ZoneControls"), "ZnExit");
            z2m.DisconnectAsync().Wait();
            w.Close();
        }
    }
}
