// Stands for MQTTnet 3.1 (namespace MQTTnet): the factory, application messages and topic filters the callers use.
using System.Text;
using MQTTnet.Client;
using MQTTnet.Client.Subscribing;
using MQTTnet.Client.Unsubscribing;

namespace MQTTnet
{
    public class MqttFactory
    {
        public IMqttClient CreateMqttClient() => new MqttClient();

        public MqttClientSubscribeOptionsBuilder CreateSubscribeOptionsBuilder() => new MqttClientSubscribeOptionsBuilder();

        public MqttClientUnsubscribeOptionsBuilder CreateUnsubscribeOptionsBuilder() => new MqttClientUnsubscribeOptionsBuilder();
    }

    public class MqttApplicationMessage
    {
        public string Topic { get; set; }

        public byte[] Payload { get; set; }

        /// <summary>0 (at most once) or 1 (at least once).</summary>
        internal int QualityOfServiceLevel { get; set; }
    }

    public class MqttApplicationMessageBuilder
    {
        private readonly MqttApplicationMessage message = new MqttApplicationMessage();

        public MqttApplicationMessageBuilder WithTopic(string topic)
        {
            message.Topic = topic;
            return this;
        }

        public MqttApplicationMessageBuilder WithPayload(string payload)
        {
            message.Payload = payload == null ? new byte[0] : Encoding.UTF8.GetBytes(payload);
            return this;
        }

        public MqttApplicationMessageBuilder WithAtLeastOnceQoS()
        {
            message.QualityOfServiceLevel = 1;
            return this;
        }

        public MqttApplicationMessage Build() => message;
    }

    public class MqttApplicationMessageReceivedEventArgs
    {
        internal MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage applicationMessage)
        {
            ApplicationMessage = applicationMessage;
        }

        public MqttApplicationMessage ApplicationMessage { get; }
    }

    public class MqttTopicFilterBuilder
    {
        internal string Topic { get; private set; }

        public MqttTopicFilterBuilder WithTopic(string topic)
        {
            Topic = topic;
            return this;
        }
    }
}
