// Stand-in for the M2Mqtt client library (uPLibrary.Networking.M2Mqtt.Messages): the message
// constants and the publish event data the project uses.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    public abstract class MqttMsgBase
    {
        public const byte QOS_LEVEL_EXACTLY_ONCE = 0x02;
    }

    /// <summary>A message received on a subscribed topic.</summary>
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; private set; }
        public byte[] Message { get; private set; }
    }
}
