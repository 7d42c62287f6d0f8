// Stands for MQTTnet 3.1 (MQTTnet.Client.Options): the connect options and their builder.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace MQTTnet.Client.Options
{
    public interface IMqttClientOptions
    {
        string ClientId { get; }
    }

    internal sealed class MqttClientOptions : IMqttClientOptions
    {
        public string ClientId { get; set; }
        public string UserName;
        public string Password;
        public bool CleanSession = true;
        public TimeSpan KeepAlivePeriod = TimeSpan.FromSeconds(15);
        public TimeSpan CommunicationTimeout = TimeSpan.FromSeconds(10);
        public MqttClientTcpOptions Tcp = new MqttClientTcpOptions();
        public MqttClientOptionsBuilderTlsParameters Tls = new MqttClientOptionsBuilderTlsParameters();
    }

    public class MqttClientTcpOptions
    {
        public string Server { get; set; }

        public int Port { get; set; }

        public AddressFamily AddressFamily { get; set; } = AddressFamily.Unspecified;
    }

    public class MqttClientOptionsBuilderTlsParameters
    {
        public bool UseTls { get; set; }

        /// <summary>Client certificates shown to the broker.</summary>
        public IEnumerable<X509Certificate> Certificates { get; set; }

        public SslProtocols SslProtocol { get; set; } = SslProtocols.Tls12;
    }

    public class MqttClientOptionsBuilder
    {
        private readonly MqttClientOptions options = new MqttClientOptions();

        public MqttClientOptionsBuilder WithTcpServer(Action<MqttClientTcpOptions> configure)
        {
            configure(options.Tcp);
            return this;
        }

        public MqttClientOptionsBuilder WithTls(Action<MqttClientOptionsBuilderTlsParameters> configure)
        {
            configure(options.Tls);
            return this;
        }

        public MqttClientOptionsBuilder WithCredentials(string userName, string password)
        {
            options.UserName = userName;
            options.Password = password;
            return this;
        }

        public MqttClientOptionsBuilder WithClientId(string clientId)
        {
            options.ClientId = clientId;
            return this;
        }

        public MqttClientOptionsBuilder WithCleanSession(bool cleanSession)
        {
            options.CleanSession = cleanSession;
            return this;
        }

        public MqttClientOptionsBuilder WithKeepAlivePeriod(TimeSpan period)
        {
            options.KeepAlivePeriod = period;
            return this;
        }

        public MqttClientOptionsBuilder WithCommunicationTimeout(TimeSpan timeout)
        {
            options.CommunicationTimeout = timeout;
            return this;
        }

        public IMqttClientOptions Build() => options;
    }
}
