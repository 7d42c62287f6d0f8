// Stands for MQTTnet 3.1 (MQTTnet.Client.Connecting/.Disconnecting/.Subscribing/.Unsubscribing): request options and event arguments.
using System;
using System.Collections.Generic;

namespace MQTTnet.Client.Connecting
{
    public class MqttClientConnectedEventArgs
    {
    }
}

namespace MQTTnet.Client.Disconnecting
{
    public enum MqttClientDisconnectReason
    {
        NormalDisconnection = 0
    }

    /// <summary>Reason code and text belong to MQTT 5; an MQTT 3.1.1 DISCONNECT carries neither.</summary>
    public class MqttClientDisconnectOptions
    {
        public MqttClientDisconnectReason ReasonCode { get; set; }

        public string ReasonString { get; set; }
    }

    public class MqttClientDisconnectedEventArgs
    {
        internal MqttClientDisconnectedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        /// <summary>Why the connection was lost; null after a disconnect asked for by this side.</summary>
        public Exception Exception { get; }
    }
}

namespace MQTTnet.Client.Subscribing
{
    public class MqttClientSubscribeOptions
    {
        internal List<string> TopicFilters { get; } = new List<string>();
    }

    public class MqttClientSubscribeOptionsBuilder
    {
        private readonly MqttClientSubscribeOptions options = new MqttClientSubscribeOptions();

        public MqttClientSubscribeOptionsBuilder WithTopicFilter(Action<MqttTopicFilterBuilder> configure)
        {
            var filter = new MqttTopicFilterBuilder();
            configure(filter);
            options.TopicFilters.Add(filter.Topic);
            return this;
        }

        public MqttClientSubscribeOptions Build() => options;
    }
}

namespace MQTTnet.Client.Unsubscribing
{
    public class MqttClientUnsubscribeOptions
    {
        internal List<string> TopicFilters { get; } = new List<string>();
    }

    public class MqttClientUnsubscribeOptionsBuilder
    {
        private readonly MqttClientUnsubscribeOptions options = new MqttClientUnsubscribeOptions();

        public MqttClientUnsubscribeOptionsBuilder WithTopicFilter(string topic)
        {
            options.TopicFilters.Add(topic);
            return this;
        }

        public MqttClientUnsubscribeOptions Build() => options;
    }
}
