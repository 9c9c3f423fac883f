// Stand-in for the M2Mqtt client library (uPLibrary.Networking.M2Mqtt), with only the members the
// project calls. It hands the work on to the MQTTnet package and talks to a real broker: the
// address is the one the caller passes (the caller's Host setting).
using System;
using System.Buffers;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>
    /// An MQTT client. Connect and Subscribe block until the broker answers, as M2Mqtt's do;
    /// received messages are raised on MQTTnet's receive thread.
    /// </summary>
    public class MqttClient
    {
        public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);
        public delegate void MqttMsgConnectEventHandler();

        /// <summary>Time given to the broker to answer a connect, subscribe or disconnect.</summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private readonly IMqttClient client;
        private readonly string brokerHost;
        private readonly int brokerPort;
        private readonly bool secure;

        /// <summary>Raised when a message arrives on a subscribed topic.</summary>
        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;

        /// <summary>Raised once the broker has accepted the connection.</summary>
        public event MqttMsgConnectEventHandler MyConnectReceived;

        public MqttClient(IPAddress brokerIpAddress, int brokerPort, bool secure, X509Certificate caCert)
        {
            this.brokerHost = brokerIpAddress.ToString();
            this.brokerPort = brokerPort;
            this.secure = secure;
            client = new MqttClientFactory().CreateMqttClient();
            client.ApplicationMessageReceivedAsync += OnMessageReceived;
        }

        public bool IsConnected
        {
            get { return client.IsConnected; }
        }

        /// <summary>
        /// Connects to the broker; returns the broker's return code (0 = accepted).
        /// </summary>
        public byte Connect(string clientId, string username, string password)
        {
            MqttClientOptionsBuilder builder = new MqttClientOptionsBuilder()
                .WithTcpServer(brokerHost, brokerPort)
                .WithClientId(clientId)
                .WithProtocolVersion(MQTTnet.Formatter.MqttProtocolVersion.V311)
                .WithCleanSession(true)
                .WithTimeout(Timeout);
            if (username != null)
                builder = builder.WithCredentials(username, password);
            if (secure)
                builder = builder.WithTlsOptions(o => o.UseTls());
            MqttClientConnectResult result = Run(ct => client.ConnectAsync(builder.Build(), ct));
            byte code = (byte)result.ResultCode;
            if (result.ResultCode == MqttClientConnectResultCode.Success && MyConnectReceived != null)
                MyConnectReceived();
            return code;
        }

        public void Disconnect()
        {
            if (!client.IsConnected) return;
            Run(async ct => { await client.DisconnectAsync(new MqttClientDisconnectOptions(), ct); return 0; });
        }

        /// <summary>
        /// Subscribes to each topic with the QoS level at the same index; returns the packet id.
        /// </summary>
        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            if (topics.Length != qosLevels.Length)
                throw new ArgumentException("Topics and QoS levels must have the same length");
            MqttClientSubscribeOptionsBuilder builder = new MqttClientSubscribeOptionsBuilder();
            for (int i = 0; i < topics.Length; i++)
                builder = builder.WithTopicFilter(topics[i], (MqttQualityOfServiceLevel)qosLevels[i]);
            MqttClientSubscribeResult result = Run(ct => client.SubscribeAsync(builder.Build(), ct));
            return result.PacketIdentifier;
        }

        private Task OnMessageReceived(MqttApplicationMessageReceivedEventArgs e)
        {
            MqttApplicationMessage msg = e.ApplicationMessage;
            MqttMsgPublishEventHandler handler = MqttMsgPublishReceived;
            if (handler != null)
                handler(this, new MqttMsgPublishEventArgs(msg.Topic, msg.Payload.ToArray()));
            return Task.CompletedTask;
        }

        private static T Run<T>(Func<CancellationToken, Task<T>> call)
        {
            using (CancellationTokenSource cts = new CancellationTokenSource(Timeout))
                return Task.Run(() => call(cts.Token)).GetAwaiter().GetResult();
        }
    }
}
