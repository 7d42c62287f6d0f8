/*
 * Manages shared MQTT broker connections for input devices and writes diagnostics to a rotating
 * log file. A device passes through MQTTDeviceManager.Start, which registers it in its client's
 * RunningDevices, adds and subscribes the client on its connection, and connects when needed. Stop
 * reverses this, and a connection is closed once its last client leaves. Connections are kept in a
 * static list guarded by syncRoot, which a one-shot heartbeat timer also takes to check heartbeats
 * and reconnect stale connections each minute. LogMQTT redirects Console output to its file, so
 * every Console write in this code lands there, including the certificate details printed by
 * StartConnection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using MQTTnet.Client.Subscribing;
using MQTTnet.Client.Unsubscribing;

namespace Velvodor.MQTTBase
{
	/// <summary>
	/// Base for a device driven by MQTTDeviceManager: Start and Stop read DeviceID and Client and
	/// report problems by writing StatusInfo.
	/// </summary>
	public abstract class IMQTTInputDevice : IDisposable
	{
		public abstract string DeviceID { get; set; }

		public abstract string StatusInfo { get; set; }

		public abstract void OnStatusChanged();

		public abstract MQTT_ClientBase Client { get; set; }

		public abstract void Dispose();

		public abstract MQTT_ClientBase CreateNewClient(MQTT_ConnectInfos connectInfos, MQTT_ClientInfos clientInfos);

		protected IMQTTInputDevice()
		{
		}
	}

	/// <summary>
	/// Writes each line as a timestamp and thread id prefix followed by the message, all through
	/// Console. The first Debug call redirects Console to a file unless Trace2Debug is set.
	/// </summary>
	public static class LogMQTT
	{
		/// <summary>
		/// When true, Debug never opens the file, so lines go to whatever Console.Out currently is.
		/// </summary>
		public static bool Trace2Debug = false;

		public static bool DIONE = false;

		/// <summary>
		/// Null while no file is open; it is reset to null after rotation so the next Debug call
		/// opens a fresh file.
		/// </summary>
		private static FileStream logFile = null;

		/// <summary>
		/// Serialises every Debug write together with file creation and rotation.
		/// </summary>
		private static object logLock = new object();

		public static void DebugExc(string label, Exception ex)
		{
			DebugExcIndent(label, 0, ex);
		}

		/// <summary>
		/// Logs one line per exception in the InnerException chain, numbering the depth: the outer
		/// exception is 0, its inner one is 1, and so on.
		/// </summary>
		private static void DebugExcIndent(string label, int indent, Exception ex)
		{
			Debug(label + StringResources.GetString(-158415172) + indent.ToString() + StringResources.GetString(-158415180) + ex.Message + StringResources.GetString(-158415187) + ex.StackTrace);
			if (ex.InnerException != null)
			{
				indent++;
				DebugExcIndent(label, indent, ex.InnerException);
			}
		}

		/// <summary>
		/// Failures inside are caught and reported on the console, so a logging problem does not
		/// propagate to the caller.
		/// </summary>
		public static void Debug(string message)
		{
			lock (logLock)
			{
				try
				{
					if (logFile == null && !Trace2Debug)
					{
						CreateFile();
					}
					FormattedWriteLine();
					Console.WriteLine(message);
					if (logFile != null)
					{
						logFile.Flush();
						// The length is read after Flush so buffered bytes count. Once the file
						// passes 1,024,000 bytes it is closed and rotated, and the next call
						// creates a new one.
						if (logFile.Length > 1024000)
						{
							logFile.Close();
							logFile = null;
							SaveDebugFiles(GetFileName());
						}
					}
				}
				catch (Exception ex)
				{
					FormattedWriteLine();
					Console.WriteLine(StringResources.GetString(-158415195) + ex.Message);
				}
			}
		}

		/// <summary>
		/// Writes only the prefix, with no newline; the caller's Console.WriteLine completes the
		/// line.
		/// </summary>
		private static void FormattedWriteLine()
		{
			Console.Write(DateTime.Now.ToString(StringResources.GetString(-158415232)));
			Console.Write(StringResources.GetString(-158415114));
			Console.Write(Thread.CurrentThread.ManagedThreadId);
			Console.Write(StringResources.GetString(-158415114));
		}

		public static string GetFileName()
		{
			// Picks one of two fixed paths depending on whether the platform reports as Unix.
			string result = ((Environment.OSVersion.Platform.Equals(PlatformID.Unix) ? StringResources.GetString(-158415122) : StringResources.GetString(-158415168)));
			return result;
		}

		/// <summary>
		/// Any failure is swallowed and leaves logFile null, so output stays on the previous
		/// Console.Out and the next Debug call tries again.
		/// </summary>
		private static void CreateFile()
		{
			try
			{
				// FileMode.Create truncates an existing file, so a log left from an earlier run is
				// overwritten unless it was rotated away.
				logFile = new FileStream(GetFileName(), FileMode.Create);
				// Console itself is redirected, so every Console write in the process goes to this
				// file, not only Debug output.
				Console.SetOut(new StreamWriter(logFile));
				FormattedWriteLine();
				Console.WriteLine(StringResources.GetString(-158415327));
			}
			catch
			{
			}
		}

		public static void TraceBytes(byte[] data, string prefix)
		{
			// A length of -1 tells Bytes2HexString to use the whole array.
			TraceBytes(data, 0, -1, prefix);
		}

		public static void TraceBytes(byte[] data, int length, string prefix)
		{
			TraceBytes(data, 0, length, prefix);
		}

		public static void TraceBytes(byte[] data, int pos, int length, string prefix)
		{
			StringBuilder stringBuilder = new StringBuilder(Thread.CurrentThread.ManagedThreadId);
			stringBuilder.Append(' ');
			stringBuilder.Append(prefix);
			Bytes2HexString(data, pos, length, stringBuilder);
			Debug(stringBuilder.ToString());
		}

		/// <summary>
		/// Appends a hex dump to message. Null data gives a marker, and a length of zero or below,
		/// other than -1, gives another marker. The first byte and the following bytes use
		/// different format strings, and positions past the array end print '?'. Example: with 3
		/// bytes, pos 1 and length 4, the dump holds data[1], data[2], '?' and '?'.
		/// </summary>
		public static void Bytes2HexString(byte[] data, int pos, int length, StringBuilder message)
		{
			if (data == null)
			{
				message.Append(StringResources.GetString(-158415340));
				return;
			}
			if (length == -1)
			{
				length = data.Length;
			}
			if (length > 0)
			{
				message.Append(StringResources.GetString(-158415356));
				if (pos < data.Length)
				{
					message.Append(string.Format(StringResources.GetString(-158415235), data[pos]));
				}
				else
				{
					message.Append('?');
				}
				// The loop covers indexes pos+1 up to pos+length-1, so length counts bytes from
				// pos, not an end index.
				for (int i = pos + 1; i < length + pos; i++)
				{
					if (i < data.Length)
					{
						message.Append(string.Format(StringResources.GetString(-158415255), data[i]));
					}
					else
					{
						message.Append('?');
					}
				}
			}
			else
			{
				message.Append(StringResources.GetString(-158415258));
			}
		}

		/// <summary>
		/// Rotates backups. It deletes numbered slot 5, shifts slots 4..1 up by one, then renames
		/// the live log to a name built with a fixed suffix.
		/// </summary>
		private static void SaveDebugFiles(string filename)
		{
			string directoryName = Path.GetDirectoryName(filename);
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
			string extension = Path.GetExtension(filename);
			// The oldest slot is deleted first because File.Move fails when the destination
			// already exists.
			int num = 5;
			string path = Path.Combine(directoryName, string.Format(StringResources.GetString(-158415273), fileNameWithoutExtension, num, extension));
			if (File.Exists(path))
			{
				File.Delete(path);
			}
			// Counting down frees each destination before the next move writes into it.
			for (int num2 = num - 1; num2 >= 1; num2--)
			{
				string path2 = Path.Combine(directoryName, string.Format(StringResources.GetString(-158415273), fileNameWithoutExtension, num2, extension));
				string destFileName = Path.Combine(directoryName, string.Format(StringResources.GetString(-158415273), fileNameWithoutExtension, num2 + 1, extension));
				if (File.Exists(path2))
				{
					File.Move(path2, destFileName);
				}
			}
			string text = Path.Combine(directoryName, fileNameWithoutExtension + extension);
			string text2 = Path.Combine(directoryName, fileNameWithoutExtension + StringResources.GetString(-158414920) + extension);
			if (File.Exists(text))
			{
				File.Move(text, text2);
			}
		}
	}

	public static partial class MQTTDeviceManager
	{
		/// <summary>
		/// Null until Initialize runs; most public entry points create it on demand, but
		/// PublishValues returns false instead.
		/// </summary>
		private static MqttFactory factory;

		/// <summary>
		/// Registered connections, at most one per broker URL, port, user name and TLS flag, as
		/// RegisterConnection enforces.
		/// </summary>
		private static List<MQTT_ConnectInfos> connections;

		/// <summary>
		/// UTC time of the next reconnect sweep; it moves forward one minute each time the sweep
		/// runs.
		/// </summary>
		private static DateTime nextConnectionCheck;

		/// <summary>
		/// Guards connections, each connection's Clients list and each client's RunningDevices.
		/// </summary>
		private static object syncRoot = new object();

		/// <summary>
		/// Created disarmed (-1, -1) and only ever armed as one-shot, so ticks cannot overlap; each
		/// run re-arms it.
		/// </summary>
		private static Timer heartbeatTimer = new Timer(OnHeartbeatTimer, null, -1, -1);

		/// <summary>
		/// Number of the method that last took syncRoot (1 Initialize … 9 Stop). It is logged when
		/// a wait times out, to show which one holds the lock.
		/// </summary>
		private static int lockStep = 0;

		/// <summary>
		/// Heartbeat ticks do nothing while false.
		/// </summary>
		private static bool isRunning = false;

		/// <summary>
		/// Waits for the lock in one-second slices, logging each wait. Factory is checked again
		/// under the lock so concurrent callers create only one factory and list.
		/// </summary>
		private static void Initialize()
		{
			while (!Monitor.TryEnter(syncRoot, 1000))
			{
				LogMQTT.Debug(StringResources.GetString(-158414883) + lockStep.ToString());
			}
			try
			{
				lockStep = 1;
				if (factory != null)
				{
					return;
				}
				factory = new MqttFactory();
				connections = new List<MQTT_ConnectInfos>();
				nextConnectionCheck = DateTime.UtcNow.AddMinutes(1.0);
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Skips the tick if the lock is busy for 100 ms. Otherwise it calls CheckHeartbeat on
		/// every connection and, once a minute, reconnects stale ones. The early return before the
		/// try leaves the timer disarmed until Start or Stop arms it again.
		/// </summary>
		private static void OnHeartbeatTimer(object state)
		{
			if (connections == null || !isRunning)
			{
				return;
			}
			try
			{
				if (!Monitor.TryEnter(syncRoot, 100))
				{
					LogMQTT.Debug(StringResources.GetString(-158415047) + lockStep.ToString());
					return;
				}
				try
				{
					lockStep = 2;
					foreach (MQTT_ConnectInfos item in connections)
					{
						item.CheckHeartbeat();
					}
					if (DateTime.UtcNow > nextConnectionCheck)
					{
						nextConnectionCheck = DateTime.UtcNow.AddMinutes(1.0);
						{
							foreach (MQTT_ConnectInfos item2 in connections)
							{
								// Unstarted connections and those still connecting are left alone,
								// so the sweep does not interrupt a connect in progress.
								if (!item2.IsStarted || item2.Connection.IsConnecting)
								{
									continue;
								}
								// 36,000,000,000 ticks of 100 ns is 3,600 s, so a connection that
								// serves clients and has had no activity for over an hour is
								// restarted, as is any disconnected one.
								if (!item2.IsConnected || (item2.Clients.Count > 0 && item2.Connection.LastReceivedTicks + 36000000000L < DateTime.UtcNow.Ticks))
								{
									try
									{
										item2.SetStatusInfo(StringResources.GetString(-158415065));
										// Stopping first clears the started flag; without that,
										// StartConnection would return immediately.
										StopConnection(item2);
										StartConnection(item2);
									}
									catch (Exception ex)
									{
										item2.SetStatusInfo(GetExceptionInfo(StringResources.GetString(-158415090), ex));
									}
								}
								else
								{
									item2.PublishConnectedState();
								}
							}
							return;
						}
					}
					return;
				}
				finally
				{
					Monitor.Exit(syncRoot);
				}
			}
			finally
			{
				// Runs even when the lock was not obtained, so the next tick follows one second
				// later.
				heartbeatTimer.Change(1000, -1);
			}
		}

		/// <summary>
		/// Validates BrokerUrl, ClientId and a port of at least 1; on failure it sets status and
		/// returns the argument unregistered. A match on URL, port, user name and TLS flag returns
		/// the existing instance, ignoring ClientId and password, so callers must use the returned
		/// object.
		/// </summary>
		public static MQTT_ConnectInfos RegisterConnection(MQTT_ConnectInfos connectInfos)
		{
			if (factory == null)
			{
				Initialize();
			}
			if (string.IsNullOrEmpty(connectInfos.BrokerUrl))
			{
				connectInfos.SetStatusInfo(StringResources.GetString(-158414982));
				return connectInfos;
			}
			if (string.IsNullOrEmpty(connectInfos.ClientId))
			{
				connectInfos.SetStatusInfo(StringResources.GetString(-158414993));
				return connectInfos;
			}
			if (connectInfos.Port < 1)
			{
				connectInfos.SetStatusInfo(StringResources.GetString(-158415018));
				return connectInfos;
			}
			while (!Monitor.TryEnter(syncRoot, 1000))
			{
				LogMQTT.Debug(StringResources.GetString(-158415687) + lockStep.ToString());
			}
			try
			{
				lockStep = 3;
				foreach (MQTT_ConnectInfos existing in connections)
				{
					if (existing.BrokerUrl == connectInfos.BrokerUrl && existing.Port == connectInfos.Port && existing.UserName == connectInfos.UserName && existing.WithTLS == connectInfos.WithTLS)
					{
						return existing;
					}
				}
				if (connectInfos.Connection == null)
				{
					connectInfos.Connection = new MQTT_Connection();
				}
				connections.Add(connectInfos);
				return connectInfos;
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Removes the connection from the list, stops it and drops its Connection, then empties
		/// every client's RunningDevices and the client list.
		/// </summary>
		public static void DisposeConnection(MQTT_ConnectInfos connectInfos)
		{
			while (!Monitor.TryEnter(syncRoot, 1000))
			{
				LogMQTT.Debug(StringResources.GetString(-158415715) + lockStep.ToString());
			}
			try
			{
				lockStep = 4;
				if (connections.Contains(connectInfos))
				{
					connections.Remove(connectInfos);
				}
				if (connectInfos.Connection != null)
				{
					StopConnection(connectInfos);
					connectInfos.Connection = null;
				}
				foreach (MQTT_ClientBase client in connectInfos.Clients)
				{
					client.RunningDevices.Clear();
				}
				connectInfos.Clients.Clear();
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Reuses a client on this connection whose ClientInfos match the requested topics;
		/// otherwise it creates one through clientInfos.CreateNewClient and adds it. Subscription
		/// happens later, in Start.
		/// </summary>
		public static MQTT_ClientBase AddClient(MQTT_ConnectInfos connectInfos, MQTT_ClientInfos clientInfos)
		{
			if (factory == null)
			{
				Initialize();
			}
			while (!Monitor.TryEnter(syncRoot, 1000))
			{
				LogMQTT.Debug(StringResources.GetString(-158415632) + lockStep.ToString());
			}
			try
			{
				lockStep = 5;
				foreach (MQTT_ClientBase client in connectInfos.Clients)
				{
					if (client.ClientInfos.MatchesTopics(clientInfos))
					{
						return client;
					}
				}
				MQTT_ClientBase mQTT_ClientBase = clientInfos.CreateNewClient(connectInfos);
				connectInfos.Clients.Add(mQTT_ClientBase);
				return mQTT_ClientBase;
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// An empty DeviceID only sets status; the client is still started, but the device is not
		/// added to RunningDevices. A null Client returns false. The first heartbeat is armed for
		/// 10 s.
		/// </summary>
		public static bool Start(IMQTTInputDevice device)
		{
			if (factory == null)
			{
				Initialize();
			}
			if (string.IsNullOrWhiteSpace(device.DeviceID))
			{
				device.StatusInfo = StringResources.GetString(-158415653);
			}
			if (device.Client == null)
			{
				device.StatusInfo = StringResources.GetString(-158415816);
				return false;
			}
			while (!Monitor.TryEnter(syncRoot, 1000))
			{
				LogMQTT.Debug(StringResources.GetString(-158415837) + lockStep.ToString());
			}
			try
			{
				lockStep = 6;
				if (!string.IsNullOrEmpty(device.DeviceID) && !device.Client.RunningDevices.ContainsKey(device.DeviceID))
				{
					device.Client.RunningDevices.Add(device.DeviceID, device);
				}
				// Adds the client to its connection and subscribes it now if the connection is up
				// or connecting, before any connect attempt below.
				AddClient(device.Client);
				isRunning = true;
				if (!device.Client.ConnectInfo.IsConnected)
				{
					StartConnection(device.Client.ConnectInfo);
				}
				else
				{
					device.StatusInfo = StringResources.GetString(-158415862);
				}
				heartbeatTimer.Change(10000, -1);
				return true;
			}
			catch (Exception ex)
			{
				device.StatusInfo = GetExceptionInfo(StringResources.GetString(-158415750), ex);
				return false;
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Re-keys the device in its client's RunningDevices: the old key is removed and the new
		/// one added if it is not already present.
		/// </summary>
		public static void DeviceIdChanged(IMQTTInputDevice device, string oldDeviceID)
		{
			while (!Monitor.TryEnter(syncRoot, 1000))
			{
				LogMQTT.Debug(StringResources.GetString(-158415754) + lockStep.ToString());
			}
			try
			{
				lockStep = 7;
				MQTT_ClientBase client = device.Client;
				if (!string.IsNullOrEmpty(oldDeviceID) && client.RunningDevices.ContainsKey(oldDeviceID))
				{
					client.RunningDevices.Remove(oldDeviceID);
				}
				if (!string.IsNullOrEmpty(device.DeviceID) && !client.RunningDevices.ContainsKey(device.DeviceID))
				{
					client.RunningDevices.Add(device.DeviceID, device);
				}
			}
			catch (Exception ex)
			{
				device.StatusInfo = GetExceptionInfo(StringResources.GetString(-158415785), ex);
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Waits for the lock only once, up to one second, and returns false rather than blocking
		/// longer. The message is sent to the client's publish topic with at-least-once delivery.
		/// </summary>
		public static bool PublishValues(MQTT_ClientBase client, string json2Send)
		{
			if (factory == null)
			{
				return false;
			}
			if (!Monitor.TryEnter(syncRoot, 1000))
			{
				LogMQTT.Debug(StringResources.GetString(-158415427) + lockStep.ToString());
				return false;
			}
			try
			{
				lockStep = 8;
				if (client == null || !client.ConnectInfo.IsConnected)
				{
					return false;
				}
				MqttApplicationMessage applicationMessage = new MqttApplicationMessageBuilder().WithTopic(client.ClientInfos.GetPublishTopic()).WithPayload(json2Send).WithAtLeastOnceQoS()
					.Build();
				// Waits at most ConnectTimeout seconds, as the connect does; an expired wait is a
				// timeout. A publish error arrives wrapped in an AggregateException and is handled
				// by the general catch.
				if (!MqttClientExtensions.PublishAsync(client.ConnectInfo.Connection.MqttClient, applicationMessage).Wait(TimeSpan.FromSeconds(client.ConnectInfo.ConnectTimeout)))
				{
					throw new TimeoutException();
				}
				// A successful publish counts as activity for the heartbeat's one-hour silence
				// test.
				client.ConnectInfo.Connection.SetLastReceivedTicks(DateTime.UtcNow.Ticks);
				return true;
			}
			catch (TimeoutException)
			{
				// Zero ticks make the hour test true, so the next minute sweep restarts the
				// connection if it serves clients.
				client.ConnectInfo.Connection.SetLastReceivedTicks(0L);
				client.StatusInfo = StringResources.GetString(-158415460);
				return false;
			}
			catch (Exception ex)
			{
				client.ConnectInfo.Connection.SetLastReceivedTicks(0L);
				client.StatusInfo = GetExceptionInfo(StringResources.GetString(-158415477), ex);
				return false;
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Removes the device from its client and removes the client once no devices remain, which
		/// may close the connection. The finally block clears device.Client on every path,
		/// including a false return, so a new Start needs a fresh Client.
		/// </summary>
		public static bool Stop(IMQTTInputDevice device)
		{
			if (factory == null)
			{
				Initialize();
			}
			if (device.Client == null)
			{
				return false;
			}
			// The timer is disarmed so no heartbeat runs while the device is being stopped; the
			// finally block re-arms it while other clients still run.
			heartbeatTimer.Change(-1, -1);
			while (!Monitor.TryEnter(syncRoot, 1000))
			{
				LogMQTT.Debug(StringResources.GetString(-158415485) + lockStep.ToString());
			}
			try
			{
				lockStep = 9;
				device.StatusInfo = StringResources.GetString(-158415383);
				MQTT_ClientBase client = device.Client;
				// A device never registered, for example one started with an empty DeviceID,
				// returns false here, yet still loses its Client.
				if (!client.RunningDevices.ContainsKey(device.DeviceID))
				{
					return false;
				}
				client.RunningDevices.Remove(device.DeviceID);
				if (device.Client.RunningDevices.Count < 1)
				{
					RemoveClient(client);
				}
				return true;
			}
			catch (Exception ex)
			{
				device.StatusInfo = GetExceptionInfo(StringResources.GetString(-158415385), ex);
				return false;
			}
			finally
			{
				device.Client = null;
				// Heartbeat and reconnect go on while any connection still serves a client.
				isRunning = connections.Exists(c => c.Clients.Count > 0);
				if (isRunning)
				{
					heartbeatTimer.Change(1000, -1);
				}
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Clears the started flag first so StartConnection can run again. It disconnects with a
		/// normal reason and waits, disposes the client, and nulls MqttClient even when
		/// disconnecting failed. Callers in this class hold syncRoot.
		/// </summary>
		public static void StopConnection(MQTT_ConnectInfos connectInfos)
		{
			if (connectInfos.Connection == null)
			{
				return;
			}
			connectInfos.Connection.SetStarted(false);
			connectInfos.SetStatusInfo(StringResources.GetString(-158415383));
			if (connectInfos.Connection.MqttClient == null)
			{
				return;
			}
			try
			{
				if (connectInfos.Connection.MqttClient != null)
				{
					MqttClientDisconnectOptions options = new MqttClientDisconnectOptions
					{
						ReasonCode = MqttClientDisconnectReason.NormalDisconnection,
						ReasonString = StringResources.GetString(-158415406)
					};
					MqttClientExtensions.DisconnectAsync(connectInfos.Connection.MqttClient, options).Wait();
				}
				if (connectInfos.Connection.MqttClient != null)
				{
					((IDisposable)connectInfos.Connection.MqttClient).Dispose();
				}
			}
			catch (Exception ex)
			{
				connectInfos.SetStatusInfo(GetExceptionInfo(StringResources.GetString(-158415385), ex));
			}
			connectInfos.Connection.MqttClient = null;
		}

		/// <summary>
		/// Marks the client unsubscribed and unsubscribes its topic only when connected. It then
		/// detaches the client; removing the last client stops the connection.
		/// </summary>
		private static void RemoveClient(MQTT_ClientBase client)
		{
			client.Subscribed = false;
			if (client.ConnectInfo.IsConnected && !string.IsNullOrEmpty(client.ClientInfos.GetTopic()))
			{
				try
				{
					MqttClientUnsubscribeOptions options = factory.CreateUnsubscribeOptionsBuilder().WithTopicFilter(client.ClientInfos.GetTopic()).Build();
					client.ConnectInfo.Connection.MqttClient.UnsubscribeAsync(options, CancellationToken.None).Wait();
				}
				catch (Exception ex)
				{
					client.StatusInfo = GetExceptionInfo(StringResources.GetString(-158415556), ex);
				}
			}
			if (client.ConnectInfo != null && client.ConnectInfo.Clients.Contains(client))
			{
				client.ConnectInfo.Clients.Remove(client);
				if (client.ConnectInfo.Clients.Count < 1)
				{
					StopConnection(client.ConnectInfo);
				}
			}
		}

		/// <summary>
		/// Clients with an empty effective topic are neither added to the connection nor
		/// subscribed.
		/// </summary>
		private static void AddClient(MQTT_ClientBase client)
		{
			if (string.IsNullOrEmpty(client.ClientInfos.GetEffectiveTopic()))
			{
				return;
			}
			if (client.ConnectInfo != null && !client.ConnectInfo.Clients.Contains(client))
			{
				client.ConnectInfo.Clients.Add(client);
			}
			SubscribeClient(client);
		}

		/// <summary>
		/// Subscribes only while connected or connecting; otherwise Subscribed keeps its value. A
		/// completed subscription counts as activity.
		/// </summary>
		private static void SubscribeClient(MQTT_ClientBase client)
		{
			if (string.IsNullOrEmpty(client.ClientInfos.GetTopic()))
			{
				return;
			}
			if (client.ConnectInfo.IsConnected || client.ConnectInfo.Connection.IsConnecting)
			{
				MqttClientSubscribeOptions options = factory.CreateSubscribeOptionsBuilder().WithTopicFilter(s => s.WithTopic(client.ClientInfos.GetTopic())).Build();
				client.ConnectInfo.Connection.MqttClient.SubscribeAsync(options, CancellationToken.None).Wait();
				client.ConnectInfo.Connection.SetLastReceivedTicks(DateTime.UtcNow.Ticks);
				client.Subscribed = true;
			}
		}

		/// <summary>
		/// Returns at once if already started. It marks the connection connecting and started
		/// before connecting, so the minute sweep skips it and a re-entrant call returns.
		/// </summary>
		public static void StartConnection(MQTT_ConnectInfos connectInfos)
		{
			StartConnectionContext context = new StartConnectionContext();
			context.connectInfos = connectInfos;
			if (context.connectInfos.IsStarted)
			{
				return;
			}
			if (context.connectInfos.Connection == null)
			{
				context.connectInfos.SetStatusInfo(StringResources.GetString(-158415570));
				return;
			}
			context.connectInfos.Connection.IsConnecting = true;
			context.connectInfos.Connection.SetStarted(true);
			context.certificates = null;
			if (!string.IsNullOrWhiteSpace(context.connectInfos.CertificateName))
			{
				try
				{
					// The file is loaded here only to print its subject, issuer and thumbprint;
					// the list given to TLS is built from Connection.Certificate.
					X509Certificate2 x509Certificate = new X509Certificate2(context.connectInfos.CertificateName);
					Console.WriteLine(StringResources.GetString(-158415597) + x509Certificate.Subject);
					Console.WriteLine(StringResources.GetString(-158415613) + x509Certificate.Issuer);
					Console.WriteLine(StringResources.GetString(-158415502) + x509Certificate.Thumbprint);
				}
				catch (Exception ex)
				{
					context.connectInfos.SetStatusInfo(GetExceptionInfo(StringResources.GetString(-158415515) + context.connectInfos.CertificateName, ex));
				}
				if (context.connectInfos.Connection.Certificate != null)
				{
					context.certificates = new List<X509Certificate2> { context.connectInfos.Connection.Certificate };
				}
			}
			else
			{
				// A missing certificate name only sets status; the connection still goes ahead.
				context.connectInfos.SetStatusInfo(StringResources.GetString(-158415544));
			}
			// HeartbeatDelay and ConnectTimeout are taken as seconds, here and in PublishValues.
			TimeSpan keepAlivePeriod = TimeSpan.FromSeconds(context.connectInfos.HeartbeatDelay);
			TimeSpan communicationTimeout = TimeSpan.FromSeconds(context.connectInfos.ConnectTimeout);
			// Each start creates a new client. The context object carries it and connectInfos into
			// the configuration and event callbacks.
			context.mqttClient = factory.CreateMqttClient();
			context.addressFamily = (context.connectInfos.ControllerHasIPV6Support ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork);
			IMqttClientOptions options;
			// TLS is used only when requested and the controller supports it; otherwise a plain
			// TCP connection is made.
			if (context.connectInfos.WithTLS && context.connectInfos.ControllerHasTLSSupport)
			{
				// The UTC time suffix means each attempt presents a different client id than the
				// previous one.
				options = new MqttClientOptionsBuilder().WithTcpServer(new Action<MqttClientTcpOptions>(context.ConfigureTlsTcpServer))
					.WithCredentials(context.connectInfos.UserName, context.connectInfos.Password)
					.WithClientId(context.connectInfos.ClientId + StringResources.GetString(-158416197) + DateTime.UtcNow.ToString(StringResources.GetString(-158416205)))
					.WithTls(new Action<MqttClientOptionsBuilderTlsParameters>(context.ConfigureTls))
					.WithCleanSession(true)
					.WithKeepAlivePeriod(keepAlivePeriod)
					.WithCommunicationTimeout(communicationTimeout)
					.Build();
			}
			else
			{
				options = new MqttClientOptionsBuilder().WithTcpServer(new Action<MqttClientTcpOptions>(context.ConfigureTcpServer))
					.WithCredentials(context.connectInfos.UserName, context.connectInfos.Password)
					.WithClientId(context.connectInfos.ClientId + StringResources.GetString(-158416197) + DateTime.UtcNow.ToString(StringResources.GetString(-158416205)))
					.WithCleanSession(true)
					.WithKeepAlivePeriod(keepAlivePeriod)
					.WithCommunicationTimeout(communicationTimeout)
					.Build();
			}
			// Handlers are attached before connecting, so the connected event of this attempt
			// reaches them.
			MqttClientExtensions.UseApplicationMessageReceivedHandler(context.mqttClient, new Action<MqttApplicationMessageReceivedEventArgs>(context.OnApplicationMessageReceived));
			MqttClientExtensions.UseConnectedHandler(context.mqttClient, new Action<MqttClientConnectedEventArgs>(context.OnConnected));
			MqttClientExtensions.UseDisconnectedHandler(context.mqttClient, new Action<MqttClientDisconnectedEventArgs>(context.OnDisconnected));
			try
			{
				context.mqttClient.ConnectAsync(options, CancellationToken.None).Wait();
			}
			catch (Exception ex)
			{
				context.connectInfos.Connection.SetLastReceivedTicks(0L);
				context.connectInfos.Connection.IsConnecting = false;
				SetClientsNotSubscribed(context.connectInfos);
				context.connectInfos.SetStatusInfo(GetExceptionInfo(StringResources.GetString(-158416224), ex));
				context.connectInfos.Connection.MqttClient = null;
			}
		}

		private static void SetClientsNotSubscribed(MQTT_ConnectInfos connectInfos)
		{
			foreach (MQTT_ClientBase client in connectInfos.Clients)
			{
				client.Subscribed = false;
			}
		}

		/// <summary>
		/// Text over 200 characters is cut to its first 199 plus a marker.
		/// </summary>
		private static string Shortener(string text)
		{
			if (text.Length > 200)
			{
				return text.Substring(0, 199) + StringResources.GetString(-158416225);
			}
			return text;
		}

		/// <summary>
		/// Logs the whole chain, then builds a one-line summary by recursion. A level without an
		/// inner exception appends its message and stack trace. Otherwise the outer message is
		/// added and the function recurses on the inner exception. Example: "M" with A wrapping B
		/// gives "M" plus A.Message, then B.Message and B's stack trace. Each recursion logs again.
		/// </summary>
		public static string GetExceptionInfo(string message, Exception exc)
		{
			LogMQTT.DebugExc(StringResources.GetString(-158416233) + message, exc);
			if (exc == null || message.Length > 200)
			{
				return Shortener(message);
			}
			string text;
			if (exc.InnerException == null)
			{
				text = message + StringResources.GetString(-158415477) + exc.Message + StringResources.GetString(-158415356) + exc.StackTrace;
				return Shortener(text);
			}
			if (message.StartsWith(StringResources.GetString(-158416139)))
			{
				text = message;
			}
			else
			{
				text = ((message.IndexOf(exc.Message) >= 0) ? (message + StringResources.GetString(-158416153)) : (message + StringResources.GetString(-158415477) + exc.Message + StringResources.GetString(-158415114)));
			}
			if (message.Length > 200)
			{
				return Shortener(text);
			}
			return GetExceptionInfo(text, exc.InnerException);
		}

		private sealed partial class StartConnectionContext
		{
			/// <summary>
			/// Per-call state shared by the callbacks that StartConnection registers.
			/// </summary>
			public AddressFamily addressFamily;

			public MQTT_ConnectInfos connectInfos;

			public IEnumerable<X509Certificate> certificates;

			public IMqttClient mqttClient;
		}
	}

	/// <summary>
	/// Device with subscribe and publish paths and input and output item maps.
	/// </summary>
	public abstract class MQTTIODevice : MQTTInputBase
	{
		public abstract string SubscribePath { get; set; }

		public abstract string PublishPath { get; set; }

		public abstract DateTime LastReceivedTime { get; protected set; }

		public abstract void SendAllItems();

		public abstract void SendItem(IMQTTIOItem item);

		public abstract Dictionary<string, IMQTTIOItem> InputProperties { get; set; }

		public abstract Dictionary<string, IMQTTIOItem> OutputProperties { get; set; }

		public abstract string GetPublishTopic();

		protected MQTTIODevice()
		{
		}

		/// <summary>
		/// Sets the publish topic on the client infos before the base registers the client, and
		/// returns false when there are no client infos.
		/// </summary>
		protected override bool SetSubscribeTopicAndAddClient()
		{
			if (_clientInfos == null)
			{
				return false;
			}
			_clientInfos.SetPublishTopic(GetPublishTopic());
			return base.SetSubscribeTopicAndAddClient();
		}
	}
}
