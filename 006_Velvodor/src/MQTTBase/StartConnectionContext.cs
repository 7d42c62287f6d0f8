using System;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using MQTTnet;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;

namespace Velvodor.MQTTBase
{
	public static partial class MQTTDeviceManager
	{
		/// <summary>
		/// The handlers StartConnection gives to the options and the client of one connection: the
		/// broker address, TLS, and the connect and receive path.
		/// </summary>
		private sealed partial class StartConnectionContext
		{
			public void ConfigureTcpServer(MqttClientTcpOptions options)
			{
				options.Server = connectInfos.BrokerUrl;
				options.Port = connectInfos.Port;
				options.AddressFamily = addressFamily;
			}

			public void ConfigureTlsTcpServer(MqttClientTcpOptions options)
			{
				ConfigureTcpServer(options);
			}

			public void ConfigureTls(MqttClientOptionsBuilderTlsParameters parameters)
			{
				parameters.UseTls = true;
				parameters.Certificates = certificates;
				parameters.SslProtocol = SslProtocols.Tls12;
			}

			/// <summary>
			/// Runs inside ConnectAsync once the broker accepted: the client becomes the
			/// connection's client and every client of the connection subscribes its topic.
			/// </summary>
			public void OnConnected(MqttClientConnectedEventArgs e)
			{
				while (!Monitor.TryEnter(syncRoot, 1000))
				{
					LogMQTT.Debug("OnConnected waits for the lock held by step " + lockStep.ToString());
				}
				try
				{
					lockStep = 10;
					connectInfos.Connection.MqttClient = mqttClient;
					connectInfos.Connection.IsConnecting = false;
					connectInfos.Connection.SetLastReceivedTicks(DateTime.UtcNow.Ticks);
					connectInfos.SetStatusInfo("Connected to " + connectInfos.BrokerUrl + ":" + connectInfos.Port.ToString());
					foreach (MQTT_ClientBase client in connectInfos.Clients)
					{
						try
						{
							SubscribeClient(client);
						}
						catch (Exception ex)
						{
							client.StatusInfo = GetExceptionInfo("Subscribe failed: " + client.ClientInfos.GetTopic(), ex);
						}
					}
				}
				finally
				{
					Monitor.Exit(syncRoot);
				}
			}

			/// <summary>
			/// Only the connection's current client reports; a client already replaced or stopped
			/// says nothing.
			/// </summary>
			public void OnDisconnected(MqttClientDisconnectedEventArgs e)
			{
				if (connectInfos.Connection == null || connectInfos.Connection.MqttClient != mqttClient)
				{
					return;
				}
				SetClientsNotSubscribed(connectInfos);
				connectInfos.SetStatusInfo(e.Exception == null ? "Disconnected from the broker" : GetExceptionInfo("Connection to the broker lost", e.Exception));
			}

			/// <summary>
			/// Hands the UTF-8 payload to every client whose subscribed topic filter matches the
			/// message topic.
			/// </summary>
			public void OnApplicationMessageReceived(MqttApplicationMessageReceivedEventArgs e)
			{
				string topic = e.ApplicationMessage.Topic;
				string payload = e.ApplicationMessage.Payload == null ? string.Empty : Encoding.UTF8.GetString(e.ApplicationMessage.Payload);
				MQTT_ClientBase[] clients;
				lock (syncRoot)
				{
					connectInfos.Connection?.SetLastReceivedTicks(DateTime.UtcNow.Ticks);
					clients = connectInfos.Clients.ToArray();
				}
				foreach (MQTT_ClientBase client in clients)
				{
					if (!TopicMatches(client.ClientInfos.GetTopic(), topic))
					{
						continue;
					}
					try
					{
						client.Received(payload, topic);
					}
					catch (Exception ex)
					{
						client.StatusInfo = GetExceptionInfo("Exception in receiving " + topic, ex);
					}
				}
			}

			/// <summary>
			/// MQTT filter rules: "+" stands for one level, a closing "#" for the level above and
			/// all below it, e.g. "a/+/c" matches "a/b/c" and "a/#" matches "a" and "a/b/c".
			/// </summary>
			private static bool TopicMatches(string filter, string topic)
			{
				if (string.IsNullOrEmpty(filter))
				{
					return false;
				}
				string[] filterLevels = filter.Split('/');
				string[] topicLevels = topic.Split('/');
				for (int i = 0; i < filterLevels.Length; i++)
				{
					if (filterLevels[i] == "#")
					{
						return true;
					}
					if (i >= topicLevels.Length || (filterLevels[i] != "+" && filterLevels[i] != topicLevels[i]))
					{
						return false;
					}
				}
				return filterLevels.Length == topicLevels.Length;
			}
		}
	}
}
