using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using Core;
using MQTTnet;

namespace dradetro.Tests
{
    // the tests share one process: each starts the engine as App does, with the screens of earlier tests
    // no longer hearing the engine's events and the file writes they may have held back freed
    static class TestEngine
    {
        // returns the fresh project folder the modules' files go to
        public static string Start()
        {
            foreach ((Type type, string ev) in new[] { (typeof(Modules), "EvHeartbeat"), (typeof(ModbusMaster), "MasterXmitEv"), (typeof(ModbusMaster), "MasterRcvdEv"),
                (typeof(ModbusSlave), "SlaveXmitEv"), (typeof(ModbusSlave), "SlaveRcvdEv"), (typeof(SMTP), "EvSMPT") })
            {
                type.GetField(ev, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            // the broker client of the engine before stops hearing and reconnecting
            SystemIO.Zigbee.Mqtt mqtt = Zigbee.devices?.mqtt;
            IMqttClient client = mqtt == null ? null : (IMqttClient)typeof(SystemIO.Zigbee.Mqtt).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mqtt);
            if (client != null)
            {
                client.ApplicationMessageReceivedAsync -= (Func<MqttApplicationMessageReceivedEventArgs, Task>)Delegate.CreateDelegate(typeof(Func<MqttApplicationMessageReceivedEventArgs, Task>), mqtt, "Client_ApplicationMessageReceivedAsync");
                client.DisconnectedAsync -= (Func<MqttClientDisconnectedEventArgs, Task>)Delegate.CreateDelegate(typeof(Func<MqttClientDisconnectedEventArgs, Task>), mqtt, "Client_DisconnectedAsync");
                client.DisconnectAsync();
            }
            // the tests give the engine its seconds themselves: App's own 1 s timer, started after any AfterSetup, is stopped
            ((Timer)typeof(App).GetField("HeartBeat", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))?.Dispose();
            Modules.IsDisableWrite = false;
            Utils.RTC.Now = DateTime.Now;           // the clock a test set
            ModbusMaster.SchIdxLock = false;        // the master's poll, held by a Modbus screen left open
            if (ModbusMaster.serialTransport != null)
            {
                ModbusMaster.serialTransport.DataDirCtrlEnable = false;     // the master's port outlives the engine: the RTS turn-round a port screen gave it
            }
            PV.SetEmulationIdx(0, 0);               // the channel a PV screen chose last
            Zone.ZonePf = null;                     // zones made anew, as at the program's start, zone 1 chosen
            Zone.ZnIdx = 0;
            string folder = Path.Combine(Path.GetTempPath(), "dradetro-test-" + Guid.NewGuid().ToString("N"));
            Utils.File.cc100folderProjectFolder = folder;
            new Modules();
            Modules.Load(false);
            return (folder);
        }

        // the engine started and MainWindow shown, as App does
        public static MainWindow Window()
        {
            Start();
            MainWindow w = new MainWindow();
            w.Show();
            return (w);
        }

        // one second of the engine as App's timer gives it: Modules.Exec on a pool thread, the UI thread's queue run meanwhile
        public static void Second()
        {
            Task exec = Task.Run(Modules.Exec);
            while (!exec.IsCompleted)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(1);
            }
            exec.GetAwaiter().GetResult();
            Dispatcher.UIThread.RunJobs();
        }
    }
}
