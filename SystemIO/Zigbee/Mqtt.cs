// MQTT link (MQTTnet 5) to the zigbee2mqtt broker: connects, subscribes and raises the zigbee2mqtt bridge / device events used by Core.Zigbee.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using MQTTnet;
using MQTTnet.Packets;
using MQTTnet.Protocol;

using Newtonsoft.Json.Linq;

namespace SystemIO.Zigbee
{
    /// <summary>
    /// One instance holds one MQTT client for its whole life; the client object is reused across
    /// reconnects, and the topic list survives them.
    /// </summary>
    public class Mqtt
    {
        #region Settings
        // Broker address; set before ClientConnect() (tests point it at a local mosquitto).
        public static string Server { get; set; } = "localhost";
        public static int Port { get; set; } = 1883;
        #endregion

        #region Events
        public delegate void BridgePayload(byte[] payload);
        public delegate void DevicePayload(string topic, byte[] payload);

        // zigbee2mqtt/bridge/event, raw payload bytes of the bridge event JSON.
        public event BridgePayload EvBridgeDeviceLeavePayload;
        public event BridgePayload EvBridgeDeviceAnnouncePayload;
        public event BridgePayload EvBridgeDeviceInterviewPayload;
        // zigbee2mqtt/<friendly name>: full topic ("zigbee2mqtt/" + friendly name) and raw payload bytes.
        public event DevicePayload EvBridgeDeviceEventPayload;
        #endregion

        const string BaseTopic = "zigbee2mqtt/";
        const string BridgeEventTopic = "zigbee2mqtt/bridge/event";
        const int ConnectTimeoutSecs = 10;
        const int ReconnectDelaySecs = 5;

        /// <summary>
        /// _lock serialises creating _client and starting the connect loop; _topics is locked on
        /// its own.
        /// </summary>
        readonly object _lock = new();
        readonly HashSet<string> _topics = new();
        IMqttClient _client;
        /// <summary>
        /// Only one connect loop runs at a time: a new one starts only when this task has finished.
        /// </summary>
        Task _connectTask;

        // The connected client, null while there is no broker connection (callers test it for null before PublishAsync).
        public IMqttClient client
        {
            get
            {
                // Read once into a local so the null and IsConnected checks see the same object.
                IMqttClient c = _client;
                if ((c != null) && c.IsConnected)
                {
                    return c;
                }
                return null;
            }
        }

        public bool IsMqttClientConnected
        {
            get
            {
                IMqttClient c = _client;
                return (c != null) && c.IsConnected;
            }
        }

        #region Connect
        // Starts connecting in the background and returns at once; retries until connected, reconnects after a lost connection.
        public void ClientConnect()
        {
            lock (_lock)
            {
                if (_client == null)
                {
                    // Handlers are attached just once, when the client is created.
                    _client = new MqttClientFactory().CreateMqttClient();
                    _client.ApplicationMessageReceivedAsync += Client_ApplicationMessageReceivedAsync;
                    _client.DisconnectedAsync += Client_DisconnectedAsync;
                }
                if ((_connectTask == null) || _connectTask.IsCompleted)
                {
                    _connectTask = Task.Run(ConnectLoopAsync);
                }
            }
        }

        async Task ConnectLoopAsync()
        {
            // Retries until connected, with no cancellation: a refused connection is retried about
            // every 5 s, an unanswered one about every 15 s (10 s timeout plus 5 s delay).
            while (!_client.IsConnected)
            {
                try
                {
                    // Server and Port are read on every attempt, so a change applies at the next
                    // retry; every attempt also gets a new random client id of eight hex digits.
                    MqttClientOptions options = new MqttClientOptionsBuilder()
                        .WithTcpServer(Server, Port)
                        .WithClientId("dradetro_" + Guid.NewGuid().ToString("N").Substring(0, 8))
                        .WithCleanSession(true)
                        .Build();
                    using (CancellationTokenSource cts = new(TimeSpan.FromSeconds(ConnectTimeoutSecs)))
                    {
                        await _client.ConnectAsync(options, cts.Token);
                    }
                }
                catch { }

                if (_client.IsConnected)
                {
                    // After subscribing, the loop condition is false and the task ends, which lets
                    // a later ClientConnect start a new loop.
                    await SubscribeAllAsync();
                }
                else
                {
                    await Task.Delay(TimeSpan.FromSeconds(ReconnectDelaySecs));
                }
            }
        }

        // Bridge events always; device topics again after a reconnect (clean session drops them).
        async Task SubscribeAllAsync()
        {
            List<string> topics;
            lock (_topics)
            {
                // Copied under the lock so Subscribe can add topics while the awaits below run.
                topics = new List<string>(_topics);
            }
            // The bridge topic is always subscribed first and is not stored in _topics.
            topics.Insert(0, BridgeEventTopic);
            foreach (string topic in topics)
            {
                try
                {
                    // A failed topic is skipped and the rest are still tried.
                    await _client.SubscribeAsync(SubscribeOptions(topic));
                }
                catch { }
            }
        }

        Task Client_DisconnectedAsync(MqttClientDisconnectedEventArgs e)
        {
            // Disconnects of a client that was never connected are left to the loop that is
            // already retrying.
            if (e.ClientWasConnected)
            {
                ClientConnect();    // Background reconnect; never from inside the client's own handler.
            }
            return Task.CompletedTask;
        }
        #endregion

        #region Subscribe
        // Subscribes for real; never throws (the caller awaits it in async void): on failure ReasonString holds the error.
        public async Task<MqttClientSubscribeResult> Subscribe(string topic)
        {
            lock (_topics)
            {
                // Recorded even when not connected, so the next connect subscribes it; a repeated
                // topic is kept once.
                _topics.Add(topic);  // Re-subscribed on every (re)connect.
            }
            IMqttClient c = client;
            if (c == null)
            {
                return Failed("MQTT client not connected.");
            }
            try
            {
                return await c.SubscribeAsync(SubscribeOptions(topic));
            }
            catch (Exception ex)
            {
                return Failed(ex.Message);
            }
        }

        static MqttClientSubscribeOptions SubscribeOptions(string topic)
        {
            return new MqttClientSubscribeOptionsBuilder()
                .WithTopicFilter(topic, MqttQualityOfServiceLevel.AtLeastOnce)
                .Build();
        }

        static MqttClientSubscribeResult Failed(string reason)
        {
            // No result items, so a caller counting granted topics sees none.
            return new MqttClientSubscribeResult(0, Array.Empty<MqttClientSubscribeResultItem>(), reason, Array.Empty<MqttUserProperty>());
        }
        #endregion

        #region Receive
        Task Client_ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs e)
        {
            try
            {
                string topic = e.ApplicationMessage.Topic;
                byte[] payload = e.ApplicationMessage.Payload.ToArray();   // Copy: handlers use it after this returns.

                // Exact match; the other bridge topics fall to the filter below and are excluded
                // there.
                if (topic == BridgeEventTopic)
                {
                    BridgeEvent(payload);
                }
                else if (topic.StartsWith(BaseTopic, StringComparison.Ordinal)
                    && (topic.Length > BaseTopic.Length)
                    && !topic.StartsWith(BaseTopic + "bridge/", StringComparison.Ordinal)
                    && !topic.EndsWith("/set", StringComparison.Ordinal)
                    && !topic.EndsWith("/get", StringComparison.Ordinal)
                    && !topic.EndsWith("/availability", StringComparison.Ordinal))
                {
                    // Only plain device topics get here: zigbee2mqtt/kitchen_sensor is raised,
                    // while zigbee2mqtt/, zigbee2mqtt/bridge/devices,
                    // zigbee2mqtt/kitchen_sensor/set and zigbee2mqtt/kitchen_sensor/availability
                    // are not.
                    EvBridgeDeviceEventPayload?.Invoke(topic, payload);
                }
            }
            catch { }
            // Exceptions from parsing or from event handlers are swallowed above, so a failing
            // handler never reaches the client.
            return Task.CompletedTask;
        }

        // {"type":"device_leave"|"device_announce"|"device_interview"|..., "data":{"friendly_name":..., "ieee_address":...}}
        void BridgeEvent(byte[] payload)
        {
            // A payload without "type" gives null, which matches no case; unparsable JSON throws
            // into the caller's catch. Other event types are ignored.
            string type = (string)JObject.Parse(System.Text.Encoding.UTF8.GetString(payload))["type"];
            switch (type)
            {
                case "device_leave": EvBridgeDeviceLeavePayload?.Invoke(payload); break;
                case "device_announce": EvBridgeDeviceAnnouncePayload?.Invoke(payload); break;
                case "device_interview": EvBridgeDeviceInterviewPayload?.Invoke(payload); break;
            }
        }
        #endregion
    }
}
