/*
 * Runs the CommClientQuaveTix protocol over TCP. ClientConnect and Connect each build a new
 * NetworkClientBase with every socket operation asynchronous, set its timeouts, subscribe
 * DelegateClientEvent and connect to IpAddress:Port. Socket events pass through
 * DelegateClientEvent, which may hold SendLock, into DelegateClientEventNoThreadControl. That
 * method requests the communication version on a new connection, hands received bytes to
 * ProcessData, and turns a remote close or an error into the base class callbacks. Two flags are
 * shared across these paths: _mCanCloseSocket silences all events once a close is underway, and
 * _mIsError stops a second error report.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Lorralor.Assemble.Model.Communication.EventArgs;
using Lorralor.Assemble.Model.Communication.Network.Client;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Communication
{
	public class CommClientVMTCP : CommClientQuaveTix, IDisposable
	{
		/// <summary>
		/// Set by Disconnect, by a remote close and by schema-not-available; while it is true,
		/// DelegateClientEventNoThreadControl drops every event. Each connect clears it.
		/// </summary>
		private bool _mCanCloseSocket;

		/// <summary>
		/// Set once an error has been reported or on Disconnect, so a later Error event raises no
		/// further OnErrorReceived; each connect clears it.
		/// </summary>
		private bool _mIsError;

		/// <summary>
		/// Replaced by a new instance in ClientConnect, Connect and TestConnect, and set to null by
		/// Dispose.
		/// </summary>
		private NetworkClientBase _mNccCommand;

		private IPAddress _mIpAddress;

		private int _mPort;

		/// <summary>
		/// Applied to the socket by ClientConnect only; Connect and TestConnect use their timeout
		/// argument for both directions instead.
		/// </summary>
		private int _mReceiveTimeout = 20000;

		private int _mSendTimeout = 20000;

		public CommClientVMTCP(byte missingByte, byte missingBytePos)
			: base(missingByte, missingBytePos)
		{
			// Port stays 50000 unless the Port setter changes it.
			Port = 50000;
		}

		public void SetIPString(string ipadress)
		{
			// IPAddress.Parse throws on text that is not an address, and IpAddress then keeps its
			// old value.
			IpAddress = IPAddress.Parse(ipadress);
		}

		public IPAddress IpAddress
		{
			get => _mIpAddress;
			set => _mIpAddress = value;
		}

		public int Port
		{
			get => _mPort;
			set => _mPort = value;
		}

		public void SetReceiveTimeout(int timeout)
		{
			_mReceiveTimeout = timeout;
		}

		public void SetSendTimeout(int timeout)
		{
			_mSendTimeout = timeout;
		}

		public override void Disconnect()
		{
			// Both flags are set before base.Disconnect, so events the socket raises while closing
			// are ignored and the shutdown is not reported as an error.
			_mCanCloseSocket = true;
			_mIsError = true;
			base.Disconnect();
		}

		protected override void OnRemoteSideDisconnected()
		{
			// The flag is set before the base callback, so later socket events, including a second
			// close notice, are dropped.
			_mCanCloseSocket = true;
			base.OnRemoteSideDisconnected();
		}

		protected override void OnSchemaNotAvailable()
		{
			_mCanCloseSocket = true;
			base.OnSchemaNotAvailable();
		}

		protected override void OnErrorReceived(ErrorMessageEventArgs e)
		{
			// The error is marked as reported first, so a following Error event from the socket is
			// not reported a second time.
			_mIsError = true;
			base.OnErrorReceived(e);
		}

		protected override void ClientConnect()
		{
			// The flags are reset for the new socket; a previous disconnect would otherwise keep
			// silencing every event.
			_mCanCloseSocket = false;
			_mIsError = false;
			_mNccCommand = new NetworkClientBase(
				new CommunicationSettings(CommunicationSettings.SocketOperationFlow.Asynchronous,
					CommunicationSettings.SocketOperationFlow.Asynchronous,
					CommunicationSettings.SocketOperationFlow.Asynchronous,
					CommunicationSettings.SocketOperationFlow.Asynchronous,
					CommunicationSettings.SocketOperationFlow.Asynchronous, true));
			_mNccCommand.Socket.SendTimeout = _mSendTimeout;
			_mNccCommand.Socket.ReceiveTimeout = _mReceiveTimeout;
			// The handler is subscribed before Connect, so the NewConnection event that starts the
			// version request cannot be missed.
			_mNccCommand.OnClientEvent += DelegateClientEvent;
			_mNccCommand.Connect(new IPEndPoint(IpAddress, Port));
			if (Trace)
			{
				LogMfc.Debug("Connecting to " + IpAddress + ":" + Port);
			}
		}

		protected override bool ClientSendData(MessageType type, byte[] data, int length)
		{
			var send = false;
			try
			{
				if (Trace)
				{
					LogMfc.Debug("Trying to send data : " + type);
				}

				// Encryption is done by the base class. A send failure is only logged and gives
				// false; it raises no disconnect callback.
				var encryptedData = EncryptDataToSend(type, data, length);

				_mNccCommand.Send(encryptedData);
				send = true;
			}
			catch (Exception ex)
			{
				LogMfc.Debug(
					"Error sending data : " + type.ToString() + Environment.NewLine + " msg : " +
					ex.Message);
				return false;
			}

			return send;
		}

		protected override bool ClientReceive()
		{
			try
			{
				// A disposed client gives false without a log entry; any other exception is logged
				// and also gives false.
				return _mNccCommand.Receive();
			}
			catch (ObjectDisposedException)
			{
				return false;
			}
			catch (Exception ex)
			{
				LogMfc.Debug("Error receiving, msg : " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Takes no lock of its own; DelegateClientEvent decides whether SendLock is held around
		/// it.
		/// </summary>
		private void DelegateClientEventNoThreadControl(NetworkClientBase.ClientEventTypeEnum evt, object obj)
		{
			// Once a close is underway, every event is dropped, received data included.
			if (_mCanCloseSocket)
			{
				return;
			}

			switch (evt)
			{
				case NetworkClientBase.ClientEventTypeEnum.ConnectionError:
					if (Trace)
					{
						LogMfc.Debug("Socket connection error - Connection aborted");
					}
					// A connection error is only logged, and only under Trace; no callback is
					// raised.
					return;
				case NetworkClientBase.ClientEventTypeEnum.NewConnection:
					LogMfc.Debug("Connection established, requesting communication version");
					// The version request is the first message sent on each new TCP connection.
					RequestCommunicationVersion();
					return;
				case NetworkClientBase.ClientEventTypeEnum.ReceivedData:
					ProcessData((byte[]) obj);
					return;
				case NetworkClientBase.ClientEventTypeEnum.ChennelRemoteSideClosed:
					LogMfc.Debug("Remote side has closed connection");
					// The flag is checked again under the lock on this, because Disconnect or
					// another event may have set it after the first check.
					// OnRemoteSideDisconnected then sets it, so only one notice gets through.
					MonitorExt.Enter(this);
					try
					{
						if (!_mCanCloseSocket)
						{
							OnRemoteSideDisconnected();
						}
					}
					finally
					{
						Monitor.Exit(this);
					}

					return;
				// Error is the only event type that falls through to the code below the switch;
				// SentData and any other types are ignored.
				case NetworkClientBase.ClientEventTypeEnum.Error:
					break;
				default:
					return;
			}

			// An Error event after Disconnect or after a reported error ends here with no second
			// report.
			if (_mIsError)
			{
				return;
			}

			LogMfc.Debug("After launching event unknown error from NCC");
			// A null payload gets a generic text; otherwise the payload's ToString becomes the
			// message.
			if (obj == null)
			{
				OnErrorReceived(new ErrorMessageEventArgs("Unknown error from NCC"));
			}
			else
			{
				OnErrorReceived(new ErrorMessageEventArgs(obj.ToString()));
			}
		}

		protected override void ProcessReceivedData(MessageType type, 
			System.IO.MemoryStream receivedData)
		{
			base.ProcessReceivedData(type, receivedData);
		}

		protected override void ClientDisconnect()
		{
			try
			{
				// Disconnect failures are logged and swallowed. The handler is still removed in
				// finally, so this socket cannot call into the object after a reconnect creates a
				// new one.
				_mNccCommand.Disconnect();
			}
			catch (Exception ex)
			{
				LogMfc.Debug("Error on disconnect from socket :" + ex.Message);
			}
			finally
			{
				_mNccCommand.OnClientEvent -= DelegateClientEvent;
			}
		}

		private void DelegateClientEvent(NetworkClientBase.ClientEventTypeEnum evt, object obj)
		{
			// When RefreshInterval is positive, every event except SentData runs under SendLock,
			// and SentData is dropped before it is dispatched. At zero or below, every event goes
			// straight through, and SentData then falls to the ignored default case.
			if (RefreshInterval > 0D)
			{
				if (evt != NetworkClientBase.ClientEventTypeEnum.SentData)
				{
					MonitorExt.Enter(SendLock);

					try
					{
						DelegateClientEventNoThreadControl(evt, obj);
					}
					finally
					{
						MonitorExt.Exit(SendLock);
					}
				}
			}
			else
			{
				DelegateClientEventNoThreadControl(evt, obj);
			}
		}

		/// <summary>
		/// Reads the local machine's interfaces, not the peer's. It returns the first Ethernet
		/// interface's PhysicalAddress.ToString as hex digits without separators, or an empty
		/// string when there is none.
		/// </summary>
		public string GetRemoteMacAddress()
		{
			var btAddrs = NetworkInterface.GetAllNetworkInterfaces().ToList();
			foreach (var nic in btAddrs)
			{
				if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
				{
					return nic.GetPhysicalAddress().ToString();
				}
			}

			return string.Empty;
		}

		public override void Dispose()
		{
			// The null check lets Dispose run more than once.
			if (_mNccCommand != null)
			{
				_mNccCommand.Disconnect();
				_mNccCommand = null;
			}

			base.Dispose();
		}

		public void Connect(int timeout)
		{
			// Unlike ClientConnect, this also resets the base class state and the not-available
			// flag, and one timeout covers both send and receive.
			_state = CommState.None;
			_ignoreNotAvailable = false;

			_mCanCloseSocket = false;
			_mIsError = false;
			_mNccCommand = new NetworkClientBase(
				new CommunicationSettings(CommunicationSettings.SocketOperationFlow.Asynchronous,
					CommunicationSettings.SocketOperationFlow.Asynchronous,
					CommunicationSettings.SocketOperationFlow.Asynchronous,
					CommunicationSettings.SocketOperationFlow.Asynchronous,
					CommunicationSettings.SocketOperationFlow.Asynchronous, true));
			_mNccCommand.Socket.SendTimeout = timeout;
			_mNccCommand.Socket.ReceiveTimeout = timeout;
			_mNccCommand.OnClientEvent += DelegateClientEvent;
			_mNccCommand.Connect(new IPEndPoint(IpAddress, Port));
			if (Trace)
			{
				LogMfc.Debug("Connecting to " + IpAddress + ":" + Port);
			}
		}

		public bool TestConnect(int timeout)
		{
			_state = CommState.None;
			_ignoreNotAvailable = false;

			_mCanCloseSocket = false;
			_mIsError = false;
			_mNccCommand = new NetworkClientBase(
				new CommunicationSettings(CommunicationSettings.SocketOperationFlow.Asynchronous,
					CommunicationSettings.SocketOperationFlow.Asynchronous,
					CommunicationSettings.SocketOperationFlow.Asynchronous,
					CommunicationSettings.SocketOperationFlow.Asynchronous,
					CommunicationSettings.SocketOperationFlow.Asynchronous, true));
			_mNccCommand.Socket.SendTimeout = timeout;
			_mNccCommand.Socket.ReceiveTimeout = timeout;

			// No event handler is subscribed here, so nothing reaches the protocol. On success the
			// connection is closed at once, but _mNccCommand keeps the tested client.
			var isConnect = _mNccCommand.TestConnect(new IPEndPoint(IpAddress, Port), timeout);
			if (isConnect)
			{
				_mNccCommand.Disconnect();
			}

			return isConnect;
		}
	}
}
