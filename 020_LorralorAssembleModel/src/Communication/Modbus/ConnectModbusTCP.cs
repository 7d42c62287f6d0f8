/*
 * Talks Modbus to a device over a TCP socket. It opens the connection with an asynchronous connect
 * bounded by a wait, then serves register reads and writes by building a request, sending it and
 * reading the reply into buffers held by the base class. Connect, send and receive all follow one
 * pattern: reset a shared ManualResetEvent, start a Begin* call whose callback records success or
 * the caught exception in shared fields and signals the event, then wait with a timeout. Every
 * public read, write and disconnect holds ComInterface.LockObject for its whole exchange, so the
 * shared event, flags and buffers serve one operation at a time on that lock. Repeated send or
 * receive timeouts are counted, and after enough of them the connection is closed so that the next
 * IO call with ReconnectBeforeIO set reconnects.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports.Extensions;
namespace Lorralor.Assemble.Model.Communication.Modbus
{
    public class ConnectModbusTCP : ConnectModbusBase
    {
        /// <summary>
        /// Result flag shared by the connect, read and write callbacks. Each callback clears it
        /// first and sets it only after its End* call returns, and the waiting method reads it
        /// after the event fires.
        /// </summary>
        private bool _TcpSuccess = false;
        /// <summary>
        /// Signalled in the finally block of every callback, including on failure, so a waiter
        /// wakes either with a result or at its own timeout. Each caller resets it before starting
        /// its Begin* operation.
        /// </summary>
        private ManualResetEvent TimeoutObject = new ManualResetEvent(false);
        /// <summary>
        /// Exception caught by the most recent callback. It is cleared before each operation and
        /// rethrown by the waiting method when the callback reports failure.
        /// </summary>
        private Exception _ExceptionContent = null;
        /// <summary>
        /// Port Number
        /// </summary>
        private int _port = 502;
        /// <summary>
        /// Milliseconds. Applied to TcpClient.SendTimeout and the stream's WriteTimeout, and used
        /// as the wait in _SendTcpPacket.
        /// </summary>
        private int _send_timeout = 1000;
        /// <summary>
        /// Milliseconds. Applied to TcpClient.ReceiveTimeout and the stream's ReadTimeout, and used
        /// as the wait in _ReceiveTcpPacket.
        /// </summary>
        private int _receive_timeout = 2000;
        public bool HandleTimeout = true;
        /// <summary>
        /// Set for the duration of a connect attempt. A second attempt that sees it set returns
        /// "busy" without trying the lock.
        /// </summary>
        private bool _connection_busy = false;
        /// <summary>
        /// Consecutive send timeouts. It is reset to 0 by a successful send and by a successful
        /// connect; _SendToTcpc uses it to decide when to disconnect.
        /// </summary>
        private int _sending_busy = 0;

		/// <summary>
		/// Whether reconnect connection before IO operation is executed if connection is not connected. Default is yes.
		/// </summary>
		public bool ReconnectBeforeIO { get; set; } = true;

        /// <summary>
        /// Communications port.
        /// </summary>
        System.Net.Sockets.TcpClient _client;

        /// <summary>
        /// Network Stream.
        /// </summary>
        System.Net.Sockets.NetworkStream _stream;

        /// <summary>
        /// _comm_info is built in the constructor as "ip : port" and prefixes every log line this
        /// instance writes.
        /// </summary>
        string _ip = "", _comm_info = "";


        /// <summary>
        /// Construction of instance
        /// </summary>
        /// <param name="ci"> Interface connected communcation</param>
        /// <param name="ip">IP address</param>
        /// <param name="port">Port</param>
        /// <param name="sendTimeout">Communications send timeout</param>
        /// <param name="receiveTimeout">Communcation receive timeout</param>
        public ConnectModbusTCP(CommunicationInterface ci, string ip, int port, int sendTimeout, int receiveTimeout) : base(ci)
        {
            _ip = ip;
            _port = port;
            _comm_info = ip + " : " + _port.ToString();
            IPAddress ip_address;
            IPAddress.TryParse(ip, out ip_address);
			ReconnectBeforeIO = true;
            // int.MinValue means keep the default, so sendTimeout stays 1000 ms and receiveTimeout
            // stays 2000 ms. Any other value, including zero or a negative one, is taken as given;
            // the port argument always replaces 502.
            if (sendTimeout != int.MinValue)
            {
                _send_timeout = sendTimeout;
            }
            if (receiveTimeout != int.MinValue)
            {
                _receive_timeout = receiveTimeout;
            }
        }
        #region Traces
        /// <summary>
        /// Writes a debug line prefixed with the endpoint text and a colon.
        /// </summary>
        private void TraceDebug(string s)
        {
            LogMfc.Debug(this._comm_info + ":" + s);
        }
        #endregion

		/// <summary>
		/// Opens a fresh connection and waits up to millisecondsTimeout for the connect callback.
		/// It returns true on success and false with a short reason when there is no lock object,
		/// another attempt is running, the lock cannot be had within 1000 ms, the socket did not
		/// connect, or the wait ran out. An exception captured by the callback is rethrown instead.
		/// Any previous client and stream are closed first, so calling it on an open connection
		/// drops that connection.
		/// </summary>
		private bool _TcpConnectWithTimeout(int millisecondsTimeout, out string reason)
		{
			if (ComInterface == null || ComInterface.LockObject == null)
			{
				reason = "no com int";
				return false;
			}


			// The busy check short-circuits before TryEnter, and both failing paths return before
			// the try block. The finally that releases the lock therefore runs only when the lock
			// was actually taken.
			if (_connection_busy || !MonitorExt.TryEnter(ComInterface.LockObject, 1000))
			{
				reason = "busy";
				return false;
			}

			try
			{
				_connection_busy = true;
				// Reset and cleared before BeginConnect so a signal or exception left over from an
				// earlier operation cannot be read as this connect's result.
				TimeoutObject.Reset();
				this._ExceptionContent = null;
				_CloseTcpc("");
				LogMfc.Debug(this._comm_info + ": Start TCP connect");
				// The callback compares its state with this field. Assigning the new client before
				// BeginConnect is what lets the callback accept it, while a client from an earlier
				// attempt is seen as stale and closed.
				_client = new System.Net.Sockets.TcpClient();
				_client.ReceiveTimeout = this._receive_timeout;
				_client.SendTimeout = this._send_timeout;
			   
				_client.BeginConnect(this._ip, this._port, new System.AsyncCallback(evTcpAsyncConnected), _client);
				// The callback signals even when it fails, so a signal means the attempt finished.
				// The flag and the captured exception then separate success, error and a socket
				// that did not connect.
				if (TimeoutObject.WaitOne(millisecondsTimeout, false))
				{
					if (_TcpSuccess)
					{
						reason = "";
						return true;
					}
					else
					{
						// An exception from EndConnect or from stream setup is rethrown after the
						// client is closed; Connect turns it into a TimeoutException.
						if (_ExceptionContent != null)
						{
							TraceDebug(this._ExceptionContent.Message);
							_CloseTcpc("Exception Close");
							throw this._ExceptionContent;
						}
					   
						else
						{
							reason = "Not connected";
							TraceDebug( reason );
							_CloseTcpc("Not connection Close");
							return false;
						}
					   
					}
				}
				else
				{
					// On timeout the client is closed and _client becomes null. A connect callback
					// that arrives later fails the identity check and closes its own client.
					reason = "TCP connect timeout";
					TraceDebug( reason );
                    _CloseTcpc("Timeout Close");
                    return false;
				}
			}
			finally
			{
                // Cleared before the lock is released, including when the exception path throws.
                _connection_busy = false;
                MonitorExt.Exit(ComInterface.LockObject);
			}
		}

        /// <summary>
        /// Close TCP-connection
        /// </summary>
        private void _CloseTcpc(string reason)
        {
			// The stream is closed before its client, and both fields are nulled. Afterwards
			// IsOpen reports false and a late connect callback treats its client as stale. The
			// reason is used only in log text, and each client close costs the 250 ms wait in
			// _CloseClient.
			if (_stream != null)
			{
				_CloseStream(_stream);
				_stream = null;
			}
			if (_client != null)
			{
				_CloseClient(_client, reason);
				_client = null;
			}
        }

        /// <summary>
        /// BeginConnect callback
        /// </summary>
        /// <param name="ar">IAsyncResult</param>
        private void evTcpAsyncConnected(IAsyncResult ar)
        {
            // Clearing the flag first means every early exit reports failure to the waiter.
            _TcpSuccess = false;
            TcpClient temp = ar.AsyncState as TcpClient;
            try
            {
                // A callback for a client that is no longer current, because a newer attempt
                // replaced it or a timeout nulled the field, only closes that client. The finally
                // still signals the event.
                if( temp != this._client)
                {
                    LogMfc.Debug(this._comm_info + ": evTcpAsyncConnected ignore");
                    _CloseClient(temp, "evTcpAsyncConnected");
                    return;
                }
                // If the client's socket is already gone, nothing is set, and the caller sees
                // failure without an exception, which _TcpConnectWithTimeout reports as "Not
                // connected".
                if (temp.Client != null)
                {

                    if (temp.Connected)
                    {
						// On success both busy counters are zeroed so timeouts from the previous
						// connection do not count against this one. The stream gets the same read
						// and write timeouts as the client.
						temp.EndConnect(ar);
						_TcpSuccess = true;
						_receive_busy = 0;
						_sending_busy = 0;
						_stream = temp.GetStream();
						_stream.ReadTimeout = this._receive_timeout;
						_stream.WriteTimeout = this._send_timeout;
					}
                    else
                    {
                        LogMfc.Debug(this._comm_info + ": evTcpAsyncConnected , temp.Connected is false");
                        _CloseClient(temp, "evTcpAsyncConnected");
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception, including one from EndConnect, is stored for the waiting thread
                // to rethrow, and the client is closed.
                _TcpSuccess = false;
                this._ExceptionContent = err;
                _CloseClient(temp, "evTcpAsyncConnected err");
            }
            finally
            {
                // Signalled on every path, so the waiter does not run to its full timeout once the
                // callback has run.
                TimeoutObject.Set();
            }
        }
        /// <summary>
        /// Byte count from the last EndRead; the receive callback publishes it and
        /// _ReceiveTcpPacket returns it.
        /// </summary>
        private int _endread_length = 0;
        /// <summary>
        /// Consecutive receive timeouts. It is reset by a successful receive and by a successful
        /// connect.
        /// </summary>
        private int _receive_busy = 0;
        /// <summary>
        /// Receive data
        /// </summary>
        /// <param name="receiveTimeout"></param>
        /// <returns></returns>
        private int _ReceiveTcpPacket(int receiveTimeout)
        {

            // Starts one asynchronous read of up to 255 bytes into _response_message and waits up
            // to receiveTimeout ms. It returns the byte count on success, rethrows the callback's
            // exception on failure and throws TimeoutException when the wait runs out. A missing
            // lock object is also reported as TimeoutException.
            if (ComInterface == null || ComInterface.LockObject == null)
            {
                throw new System.TimeoutException("no com int");
            }
            // Taken even though the public callers already hold it. It keeps the shared event and
            // flags for this one read.
            MonitorExt.Enter(this.ComInterface.LockObject);

            try
            {

                TimeoutObject.Reset();
                this._ExceptionContent = null;
                // A single read returns whatever bytes have arrived, up to 255, so the count can
                // be smaller than a complete reply.
                _stream.BeginRead(_response_message, 0, 255, new AsyncCallback(_AsyncReceivedPacketCallback), _stream);

                if (TimeoutObject.WaitOne(receiveTimeout, false))
                {
                    if (_TcpSuccess)
                    {
                        return this._endread_length;
                    }
                    else
                    {
                        throw this._ExceptionContent;
                    }
                }
                else
                {
                    string reason = "Connect Timeout";
                    throw new System.TimeoutException(reason);
                }
            }
            finally
            {
                MonitorExt.Exit(this.ComInterface.LockObject);
            }
        }

        /// <summary>
        /// BeginRead asynchronous callback
        /// </summary>
        /// <param name="ar"></param>
        private void _AsyncReceivedPacketCallback(IAsyncResult ar)
        {
            // Length and flag are cleared before EndRead so a failed callback leaves zero bytes
            // and failure. EndRead returning 0 means the peer closed the connection, which still
            // counts as success here, with length 0.
            try
            {
                _endread_length = 0;
                this._TcpSuccess = false;
                NetworkStream client_stream = ar.AsyncState as System.Net.Sockets.NetworkStream;
                if (client_stream != null)
                {
                    _endread_length = client_stream.EndRead(ar);
                    this._TcpSuccess = true;
                }


            }
            catch (Exception err)
            {
                this._TcpSuccess = false;
                this._ExceptionContent = err;
            }
            finally
            {
                TimeoutObject.Set();
            }
        }

        /// <summary>
        /// Completes a BeginWrite started by _SendTcpPacket. It reports success only when EndWrite
        /// returns without throwing, stores any exception for the sender to rethrow and always
        /// signals the event.
        /// </summary>
        private void _EndWritePacketCallback(IAsyncResult ar)
        {
            try
            {
                this._TcpSuccess = false;
                Object client_stream = ar.AsyncState as System.Net.Sockets.NetworkStream;
                if (client_stream != null)
                {
                    NetworkStream tt = (NetworkStream)client_stream;
                    tt.EndWrite(ar);
                    this._TcpSuccess = true;
                }


            }
            catch (Exception err)
            {
                this._TcpSuccess = false;
                this._ExceptionContent = err;
            }
            finally
            {
                TimeoutObject.Set();
            }
        }
        /// <summary>
        /// send byte 
        /// </summary>
        /// <param name="sendTimeout"></param>
        /// <param name="write_message"></param>
        /// <param name="len"></param>
        private void _SendTcpPacket(int sendTimeout, byte[] write_message, int len)
        {
            // Writes len bytes from write_message asynchronously and waits up to sendTimeout ms.
            // It returns only when the write completed; otherwise it throws the callback's
            // exception or a TimeoutException.
            if (ComInterface == null || ComInterface.LockObject == null)
            {
                throw new System.TimeoutException("no com int");
            }
            MonitorExt.Enter(this.ComInterface.LockObject);
            try
            {
                TimeoutObject.Reset();
                this._ExceptionContent = null;
                _stream.BeginWrite(write_message, 0, len, new AsyncCallback(_EndWritePacketCallback), _stream);
                if (TimeoutObject.WaitOne(sendTimeout, false))
                {
                    if (_TcpSuccess)
                    {
                        return;
                    }
                    else
                    {
						throw this._ExceptionContent;
					}
                }
                else
                {
                    throw new System.TimeoutException("EndWritePacketCallback timeout");
                }
            }
            finally
            {
                MonitorExt.Exit(this.ComInterface.LockObject);
            }
        }
        /// <summary>
        /// Establish Tcp Connect
        /// </summary>
        public override void Connect()
        {
            bool re;
            string reason;
            try
            {
                // Waits 30 s for the connect callback. Any failure surfaces as TimeoutException: a
                // captured exception is rewrapped with its message, and a false result carries
                // reason text such as "busy" or "TCP connect timeout".
                re = _TcpConnectWithTimeout(30000, out reason);
            }
            catch (Exception err)
            {
                LogMfc.Debug(this._comm_info + ": " + err.Message);
                throw new System.TimeoutException(err.Message);
            }
            // if connection is error, always throw exception. 
            if( !re)
            {
                throw new System.TimeoutException(reason);
            }
        }
        /// <summary>
        /// Get the communication with Tcp connection 
        /// </summary>
        /// <returns></returns>
        public override bool IsOpen()
        {
            // Returns the socket's Connected property, which reflects the state after the last
            // completed operation. A peer that dropped silently can therefore still read as open
            // until a send or receive fails.
            if (this._client == null)
                return false;
            if (this._client.Client == null)
                return false;
            return this._client.Client.Connected;

        }

		/// <summary>
		/// Read Modbus, Always force to do connect command.
		/// </summary>
		/// <param name="address"></param>
		/// <param name="config"></param>
		/// <param name="trace"></param>
		/// <returns></returns>
		public override DoubleN Read(byte address, ModbusPortConfigItem config, bool trace)
        {
            // Returns CommunicationError when there is no lock object or the connection is still
            // closed after the optional reconnect. Exceptions from Connect or from the
            // send/receive path are not caught here; they leave the method, and the finally
            // releases the lock.
            if (ComInterface == null || ComInterface.LockObject == null)
            {
                return (DoubleN)NullReasons.CommunicationError;
            }
            MonitorExt.Enter(this.ComInterface.LockObject);
            try
            {

                // With ReconnectBeforeIO false, a closed connection is never reopened here, and
                // every read returns CommunicationError until Connect is called.
                if (!IsOpen() && ReconnectBeforeIO)
                {
                    this.Connect();
                }

                if (!IsOpen())
                {
                    return (DoubleN)NullReasons.CommunicationError;
                }
                uint len;
                // The request is built into the shared _write_message buffer, and len gives its
                // byte count. The reply lands in _response_message, which DecodeValue reads using
                // the received count re.
                CreateReadMessage(0, address, config.RegisterID, (byte)config.FunctionRead, config.Quantity, this._write_message, out len);

                int re;
                _write_and_read_bytes(trace, _write_message, (int)len, out re);

                return ConnectModbusBase.DecodeValue(_response_message, re,0, address, config, trace);
            }
            finally
            {
                MonitorExt.Exit(this.ComInterface.LockObject);
            }
        }

        /// <summary>
        /// Read a value as double
        /// </summary>
        /// <param name="address"></param>
        /// <param name="registerID"></param>
        /// <param name="function"></param>
        /// <param name="count"></param>
        /// <param name="trace"></param>
        /// <param name="dataType"></param>
        /// <param name="signed"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override DoubleN ReadDouble(byte address, ushort registerID, ReadFunctions function, ushort count, bool trace, DataTypes dataType, bool signed, ByteOrders order)
        {
            // Forwards unchanged to Read with the same arguments.
            return Read(address, registerID, function, count, trace, dataType, signed, order);
        }

        /// <summary>
        /// Read a value with the given data type and byte order
        /// </summary>
        /// <param name="address"></param>
        /// <param name="registerID"></param>
        /// <param name="function"></param>
        /// <param name="count"></param>
        /// <param name="trace"></param>
        /// <param name="dataType"></param>
        /// <param name="signed"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override DoubleN Read(byte address, ushort registerID, ReadFunctions function, ushort count, bool trace, DataTypes dataType, bool signed, ByteOrders order)
        {
            // Same flow as the config-based Read. Register, function, count, data type, sign and
            // byte order are passed explicitly to the builder and the decoder.
            if (ComInterface == null || ComInterface.LockObject == null)
            {
                return (DoubleN)NullReasons.CommunicationError;
            }
            MonitorExt.Enter(this.ComInterface.LockObject);
            try
            {
                if (!IsOpen() && ReconnectBeforeIO)
                {
                    this.Connect();
                }

                if (!IsOpen())
                {
                    return (DoubleN)NullReasons.CommunicationError;
                }
                uint len;
                CreateReadMessage(0, address, registerID, (byte)function, count, this._write_message, out len);

                int re;
                _write_and_read_bytes(trace, _write_message, (int)len, out re);

                return ConnectModbusBase.DecodeValue(_response_message, re, 0, address, function, count, dataType, signed, order, trace);
            }
            finally
            {
                MonitorExt.Exit(this.ComInterface.LockObject);
            }
        }

		/// <summary>
		/// Read Multiple Registers
		/// </summary>
		/// <param name="address"></param>
		/// <param name="config"></param>
		/// <param name="trace"></param>
		/// <returns></returns>
		public override DoubleN[] ReadMulti(byte address, ModbusPortConfigItem config, bool trace)
		{

			if (ComInterface == null || ComInterface.LockObject == null)
			{
				return CreateMultiCommunicationError(config);
			}
			MonitorExt.Enter(this.ComInterface.LockObject);
			try
			{
				if (!IsOpen() && ReconnectBeforeIO)
				{
					this.Connect();
				}
				if (!IsOpen())
				{
					return CreateMultiCommunicationError(config);
				}
				// Reads one block spanning every item in MultiConfigs. num counts registers from
				// the first item's start to the end of the last item: first at 100 and last at 104
				// with Quantity 2 gives 104 - 100 + 2 = 6. The items must be ordered by register,
				// and First() and Last() throw on an empty list. The request itself starts at
				// config.RegisterID.
				var lastConfig = config.MultiConfigs.Last();
				ushort num = (ushort)(lastConfig.RegisterID - config.MultiConfigs.First().RegisterID + lastConfig.Quantity);
				uint len;
				CreateReadMessage(0, address, config.RegisterID, (byte)config.FunctionRead, num, this._write_message, out len);

				int re;
				_write_and_read_bytes(trace, _write_message, (int)len, out re);

				return ConnectModbusBase.DecodeMultiValue(_response_message, re, 0, address, config, num);
			}
			finally
			{
				MonitorExt.Exit(this.ComInterface.LockObject);
			}
		}

		/// <summary>
		/// Unlike the config-based overload, this one catches decoding failures and turns them into
		/// an array of quantity CommunicationError values. Exceptions from Connect, send or receive
		/// still propagate.
		/// </summary>
		public override DoubleN[] ReadMulti(byte address, ReadFunctions function, ushort startRegister, ushort quantity, bool trace)
        {
            if (ComInterface == null || ComInterface.LockObject == null)
            {
                return CreateMultiCommunicationError(quantity);
            }
            MonitorExt.Enter(this.ComInterface.LockObject);
            try
            {
              
              
                if (!IsOpen() && ReconnectBeforeIO)
                {
                    this.Connect();
                }
                if (!IsOpen())
                {
                    return CreateMultiCommunicationError(quantity);
                }

                uint len;

                CreateReadMessage(0, address, startRegister, (byte)function, quantity, _write_message, out len);

                int re;
                _write_and_read_bytes(trace, _write_message, (int)len, out re);

                try
                {
                    return this.DecodeMultiValue(_response_message, re, 0, address, (byte)function, quantity);
                }
                catch(Exception)
                {
                    return CreateMultiCommunicationError(quantity);
                }
            }
            finally
            {
                MonitorExt.Exit(this.ComInterface.LockObject);
            }
        }
        /// <summary>
        /// Send a packet over the TCP connection
        /// </summary>
        /// <param name="send_packet"></param>
        /// <param name="packetLength"></param>
        private void _SendToTcpc(byte[] send_packet, int packetLength)
        {
            //TCP在連線的狀態下，傳送很容易忽然斷線。
            //所以我們用select來偵測TCP狀態
            //確保連線狀態才能傳送資訊。
            if (HandleTimeout)
            {
                try
                {
                    // Poll waits up to 700000 microseconds (0.7 s) for the socket to become
                    // writable, then checks for a pending error with a 10 µs poll. Sending goes
                    // ahead only if the socket is writable and shows no error.
                    if (!(_client.Client.Poll(700000, SelectMode.SelectWrite)
                     && !(_client.Client.Poll(10, SelectMode.SelectError))))
                    {
                        string reason = " [_SendToTcpc] Send Error, Connection might lost!";
                        LogMfc.Debug(this._comm_info + reason);
                        throw new System.TimeoutException(
                            "Polling received unexpected state, Connection may has been terminated--"
                            + this._comm_info);
                    }
                    else
                    {
                        _SendTcpPacket(this._send_timeout, send_packet, packetLength);
                        _sending_busy = 0;
                    }
                }
                catch (System.TimeoutException)
                {

                    // The TimeoutException thrown by the poll check above is caught here too. The
                    // counter starts at 0 and rises on each of the first three consecutive
                    // timeouts. The fourth finds it at 3 and disconnects, as does each later one
                    // until a successful send or a new connection resets it. The exception is
                    // rethrown either way.
                    if (_sending_busy > 2)
                    {
                        //放了兩次後
                        string reason = " [_SendToTcpc] Connection TimeOut , Close!";
                        LogMfc.Debug(this._comm_info + reason);
                        this.Disconnect();
                    }
                    else
                    {
                        _sending_busy++;
                    }
                    throw;
                }
                catch (System.Exception ex)
                {
                    // Any other failure, such as the client or its socket having been closed,
                    // disconnects at once and is reported as TimeoutException carrying the
                    // original message.
                    string reason = " _SendToTcpc: exception when connection, Message:" + ex.Message;
                    LogMfc.Debug(this._comm_info + reason);
                    this.Disconnect();
                    throw new System.TimeoutException("_SendToTcpc exception " + this._comm_info + " reason: " + ex.Message);
                }

            }
            else
            {
                // Without polling, the counter is raised (up to 5) before the blocking Write and
                // reset after it, so it stays raised only when Write throws. Exceptions from Write
                // propagate unwrapped, and nothing is disconnected here.
                if (_sending_busy < 5)
                {
                    _sending_busy++;
                }
                this._stream.Write(send_packet, 0, packetLength);
                _sending_busy = 0;
            }

        }


        /// <summary>
        /// Receive a packet from the TCP connection
        /// </summary>
        /// <returns>Length of the received packet</returns>
        private int _RecvFromTcpc()
        {

            int packetLength;
            if (HandleTimeout)
            {
                try
                {
                    // SelectRead is true when data is waiting and also when the peer has closed
                    // the connection. A closed connection therefore passes this check, and the
                    // read that follows returns 0 bytes.
                    if (!(_client.Client.Poll(700000, SelectMode.SelectRead)
                         && !(_client.Client.Poll(10, SelectMode.SelectError))))
                    {
                        string reason = " [_RecvFromTcpc] Receive Error, Connection might lost!";
                        LogMfc.Debug(this._comm_info + reason);
                        throw new System.TimeoutException(
                            "Polling received unexpected state, Connection may has been terminated--"
                            + this._comm_info);
                    }
                    else
                    {
                        packetLength = _ReceiveTcpPacket(this._receive_timeout);
                        _receive_busy = 0;
                    }
                }
                catch (System.TimeoutException)
                {
                    // Same counting as in _SendToTcpc: the fourth consecutive receive timeout, and
                    // each one after it, disconnects before rethrowing.
                    if (_receive_busy > 2)
                    {
                        //放了兩次後
                        string reason = " [_RecvFromTcpc] Connection TimeOut , Close!";
                        LogMfc.Debug(this._comm_info + reason);
                        this.Disconnect();
                    }
                    else
                    {
                        _receive_busy++;
                    }
                    throw;
                }
                catch (Exception err)
                {
                    string reason = " _RecvFromTcpc: exception when connection, err: "+err.Message;
                    LogMfc.Debug(this._comm_info + reason);
                    this.Disconnect();
                    throw new System.TimeoutException("_RecvFromTcpc exception " + this._comm_info + " reason: " + err.Message);

                }
            }
            else
            {
                // Blocking read of up to 255 bytes, limited by the stream's ReadTimeout. A timeout
                // here surfaces as the stream's own exception rather than TimeoutException, and
                // the counter stays raised.
                if (_receive_busy < 5)
                {
                    _receive_busy++;
                }
                int receive = 
                 this._stream.Read(this._response_message, 0, 255);
                _receive_busy = 0;

                return receive;
            }

            return packetLength;
        }

		/// <summary>
		/// if occur err, will return err.
		/// </summary>
		/// <param name="trace"></param>
		/// <param name="write_bytes"></param>
		/// <param name="len"></param>
		/// <param name="response_length"></param>
		private void _write_and_read_bytes(bool trace,byte[] write_bytes , int len, out int response_length)
        {
            // Sends one request and returns in response_length the size of the reply left in
            // _response_message. With trace set, it logs the elapsed time for the send and for the
            // receive and dumps both frames.
            Stopwatch sw = null;
            if (trace)
            {
                sw = new Stopwatch();
                sw.Start();
            }

			// Repeats the callers' reconnect check right before the stream is used.
			if (!IsOpen() && ReconnectBeforeIO)
			{
				this.Connect();
			}
			this._stream.Flush();
            _SendToTcpc(write_bytes, len);

          
            if (trace)
            {
                TraceDebug("ElapsedMilliseconds 1: " + sw.ElapsedMilliseconds.ToString());
                sw.Restart();
            }


            if (trace)
            {
                LogMfc.TraceBytes(write_bytes, len, "Send    ");
            }

            response_length = _RecvFromTcpc();

            if (trace)
            {
                TraceDebug("ElapsedMilliseconds 2 :" + sw.ElapsedMilliseconds.ToString());
                sw.Stop();
            }

            if (trace)
            {
                LogMfc.TraceBytes(this._response_message, response_length, "Received");
            }


            
            // A reply whose first two bytes differ from the request's is treated as left over from
            // an earlier exchange and discarded by reading again, at most 64 more times. The loop
            // also stops when a read returns 0 bytes. If all 64 reads mismatch, the last
            // mismatched reply is what the caller decodes.
            int count = 64;

            while (response_length > 0 && count > 0)
            {
                if ( write_bytes[0] == this._response_message[0] &&
                    write_bytes[1] == this._response_message[1])
                {
                    break;
                }
                count--;
                response_length = _RecvFromTcpc();
                if (trace)
                {
                    TraceDebug("dump invalid value:ElapsedMilliseconds 3:" );
                    LogMfc.TraceBytes(this._response_message, response_length, "Received dump invalid value:");
                    
                }
            }
            if(trace)
            {
                sw.Stop();
            }

        }


        #region Write commands
        /// <summary>
        /// Write Modbus with trace information
        /// </summary>
        /// <param name="address"></param>
        /// <param name="config"></param>
        /// <param name="value"></param>
        /// <param name="trace"></param>
        /// <returns></returns>
        public override bool Write(byte address, ModbusPortConfigItem config, double value, bool trace)
        {
            // Returns false when there is no lock object, the connection is still closed or
            // ResponseMatchRequest rejects the reply. Exceptions from reconnect, send or receive
            // propagate. Unlike the read path, it makes a single receive and does not discard
            // stale replies.
            if (ComInterface == null || ComInterface.LockObject == null)
            {
                return false;
            }
            MonitorExt.Enter(this.ComInterface.LockObject);
            try
            {

                if (!IsOpen() && ReconnectBeforeIO)
                {
                    this.Connect();
                }

                if (!IsOpen())
                {
                    return false;
                }
                if (trace)
                {
                    this.TraceDebug("TraceWrite" + value.ToString());
                }
                uint len;
                // CreateWriteMessage encodes value according to config into the shared
                // _write_message buffer.
                CreateWriteMessage((byte)0, address, (ModbusPortConfigItem)config, value, trace, _write_message, out len);
                this._stream.Flush();
                _SendToTcpc(_write_message, (int)len);
                if (trace)
                {
                    LogMfc.TraceBytes(this._write_message, (int)len, "Send write   ");
                }
                int re;

                re = _RecvFromTcpc();
                if (trace)
                {
                    LogMfc.TraceBytes(this._response_message, re, "Received    ");
                }
                // Success depends only on ResponseMatchRequest comparing the request with the
                // bytes received.
                if (ResponseMatchRequest(_write_message, _response_message, re, trace))
                {
                    return true;
                }
                return false;
            }
            finally
            {
                MonitorExt.Exit(this.ComInterface.LockObject);
            }
        }

        /// <summary>
        /// Writing values for functions that require double values
        /// </summary>
        /// <param name="address">Address</param>
        /// <param name="registerId">Register ID</param>
        /// <param name="value">Value</param>
        /// <param name="trace">Whether leave the traces or not</param>
        /// <returns></returns>
        public override bool WriteRegisterDouble(byte address, ushort registerId, ushort value, bool trace)
        {
            // The errorResponse output of WriteRegister is dropped; only the boolean result is
            // returned.
            bool errorResponse;
            return WriteRegister(address, registerId, value, trace, out errorResponse);
        }

        /// <summary>
        /// Writing Registers for  function 6/16
        /// </summary>
        /// <param name="address"></param>
        /// <param name="registerId"></param>
        /// <param name="value"></param>
        /// <param name="trace"></param>
        /// <returns></returns>
        public override bool WriteRegister(byte address, ushort registerId, ushort value, bool trace, out bool errorResponse)
        {
            // errorResponse is set false at entry, and nothing later in this body changes it.
            errorResponse = false;
            if (ComInterface == null || ComInterface.LockObject == null)
            {
                return false;
            }
            MonitorExt.Enter(this.ComInterface.LockObject);
            try
            {

                if (!IsOpen() && ReconnectBeforeIO)
                {
                    this.Connect();
                }

                if (!IsOpen())
                {
                    return false;
                }
                uint len;
                
                CreateWriteRegisterMessage((byte)0, address, registerId, value, _write_message, out  len);
                this._stream.Flush();
                _SendToTcpc(_write_message, (int)len);
                if (trace)
                {
                    LogMfc.TraceBytes(this._write_message, (int)len, "Send write   ");
                }
                int re;

                re = _RecvFromTcpc();
                if (trace)
                {
                    LogMfc.TraceBytes(this._response_message, re, "Received    ");
                }


                if (ResponseMatchRequest(_write_message, _response_message, re, trace))
                {
                    return true;
                }
                return false;
            }
            finally
            {
				MonitorExt.Exit(this.ComInterface.LockObject);
				
			}
        }

        /// <summary>
        /// Writing Multiple Registers
        /// </summary>
        /// <param name="address"></param>
        /// <param name="registerId"></param>
        /// <param name="value"></param>
        /// <param name="trace"></param>
        /// <returns></returns>
        public override bool WriteMultiRegister(byte address, ushort registerId, ushort[] value, bool trace)
        {
            // Same send, receive and compare flow as WriteRegister, with every element of value
            // placed in one multi-register request starting at registerId. The trace line appends
            // the array length.
            if (ComInterface == null || ComInterface.LockObject == null)
            {
                return false;
            }
            MonitorExt.Enter(this.ComInterface.LockObject);
            try
            {
				if (!IsOpen() && ReconnectBeforeIO)
				{
					this.Connect();
				}

				if (!IsOpen())
				{
					return false;
				}

				uint len;
               
                CreateWriteMultiRegisterMessage((byte)0, address, registerId, value, _write_message, out len);
                this._stream.Flush();
                _SendToTcpc(_write_message, (int)len);
                if (trace)
                {
                    LogMfc.TraceBytes(this._write_message, (int)len, "Send write   "+value.Length.ToString());
                }
                int re;

                re = _RecvFromTcpc();
                if (trace)
                {
                    LogMfc.TraceBytes(this._response_message, re, "Received    ");
                }
                if (ResponseMatchRequest(_write_message, _response_message, re, trace))
                {
                    return true;
                }
                return false;
            }
            finally
            {
                MonitorExt.Exit(this.ComInterface.LockObject);
            }
        }
        #endregion

        #region Disconnect & Close Client

        public override void Disconnect()
        {
            // Does nothing without a lock object. Otherwise it closes the stream and client under
            // the lock, leaving both fields null so IsOpen is false and the next IO call
            // reconnects when ReconnectBeforeIO is set.
            if (ComInterface == null || ComInterface.LockObject == null)
            {
                
                return;
            }
            MonitorExt.Enter(this.ComInterface.LockObject);
            try
            {
                _CloseTcpc("Disconnect");
                
            }
            finally
            {
                MonitorExt.Exit(this.ComInterface.LockObject);
            }
        }

        void _CloseClient(TcpClient client, string reason)
        {
            // Closes the client's socket if it still has one, then always waits 250 ms and
            // disposes the client. Every close therefore blocks the caller for at least 250 ms,
            // including closes on connect timeout or failure paths that run while the lock is
            // held. Errors are only logged.
            try
            {
                if (client.Client != null)
                {
                    client.Client.Close(1000);
                }

            }
            catch (Exception err)
            {
                LogMfc.DebugExc(this._comm_info + ": _CloseClient "+ reason, err);
            }
            finally
            {
                Thread.Sleep(250);
                _CloseClientNetOnly(client, reason);
            }
        }
        /// <summary>
        /// Dispose the TcpClient Only.
        /// </summary>
        /// <param name="client"></param>
        void _CloseClientNetOnly(TcpClient client, string reason)
        {
            try
            {
                // Errors from Dispose are logged and not rethrown, so closing a client never
                // throws to the caller.
                client.Dispose();
            }
            catch (Exception err)
            {
                LogMfc.DebugExc(this._comm_info + ": _CloseClientNetOnly "+ reason, err);
            }
        }

      

        void _CloseStream(NetworkStream networkStream)
        {
            try
            {
                // Closes the stream with a timeout argument of 1000, then disposes it in the
                // finally. Exceptions from either step are only logged.
                networkStream.Close(1000);
            }
            catch (Exception err)
            {
                LogMfc.DebugExc(this._comm_info + ": _CloseStream", err);
            }
            finally
            {
                _CloseStreamNetOnly(networkStream);
            }
        }

        void _CloseStreamNetOnly(NetworkStream networkStream)
        {
            try
            {
                networkStream.Dispose();
            }
            catch (Exception err)
            {
                LogMfc.DebugExc(this._comm_info + ": _CloseStreamNetOnly", err);
            }
        }
        #endregion
    }
}
