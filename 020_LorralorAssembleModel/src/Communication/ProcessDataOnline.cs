/*
 * Sends typed messages to a remote server over one TCP socket and falls back to an on-disk queue
 * for statistic data whenever that socket is unusable. ProcessType is the central path. It creates
 * the FileHistory queue on first use, connects through HostnameToConnection while _tryConnect is
 * set, and checks or rebuilds the socket. Statistic data is then written to the queue for
 * RunBackgroundSending to forward; other types are sent at once and the reply is decoded. Socket
 * work is serialized through _lockTO. The string overload of CheckSocketStateIsConnected is the
 * shared teardown: it closes the socket and sets _tryConnect, so the next ProcessType reconnects.
 * PingOnlineServer asks the server for an address and writes a changed one into the schema.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Network.Client;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// Results do not come back as return values. Callers read ResponseType and ResponseValue, or
    /// the ResponseOk/ResponseFailed outcome, after each ProcessType call; PingOnlineServer and the
    /// version handshake use that pattern themselves.
    /// </summary>
    public class ProcessDataOnline : CommBaseResponse, IProcessDataClient, IDisposable
    {
        /// <summary>
        /// Guards the socket, the queue and connection setup. Each acquisition has its own limit:
        /// 30 s for a ping, 10 s to connect, 20 s per background pass and 1 s for the repair check.
        /// On timeout each of them skips its work instead of blocking.
        /// </summary>
        private TraceLockObject _lockTO = new TraceLockObject(ck.yj(-1314669083));
        /// <summary>
        /// Limits the ClientCantConnect message to one per run of failures. A successful version
        /// handshake sets it back to true, so the next failure is reported again. It also decides
        /// whether connection exceptions are logged.
        /// </summary>
        private bool _isNotYetConnected = true;
        /// <summary>
        /// Set by Start and cleared by Stop; IsAvailable requires it for every message type.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Set to true by every teardown through the string overload of
        /// CheckSocketStateIsConnected; nothing in this class clears it except the Aborted setter.
        /// </summary>
        private bool _abort;
        /// <summary>
        /// A negative value turns off queuing of statistic data, because both ProcessType and
        /// StoreStat require it to be &gt;= 0. The value only reaches FileHistory when the queue is
        /// created, so later changes only affect those &gt;= 0 checks.
        /// </summary>
        private int _keepFreeStatisticMB;
        /// <summary>
        /// Created lazily by ProcessType before any StoreStat call; StoreStat and
        /// RunBackgroundSending assume it already exists.
        /// </summary>
        private FileHistory _statQueue;
        /// <summary>
        /// Started by ProcessType on the first queued statistic write with a live socket, and
        /// started again whenever the previous thread has ended.
        /// </summary>
        private Thread _historyThread;
        private IPEndPoint _endPoint;
        private Socket _socket;
        private string _hostname;
        private ushort _port;
        private bool _connected;
        /// <summary>
        /// True means the next ProcessType must run HostnameToConnection first.
        /// GetConnectionWithIPAddress clears it as soon as a socket exists, even before the version
        /// handshake succeeds; every teardown sets it again.
        /// </summary>
        private bool _tryConnect = true;
        /// <summary>
        /// 5 * 60 * 1000 = 300000 ms, so each single receive call may wait up to five minutes. A
        /// reply split over several reads can wait that long per read.
        /// </summary>
        private int _socketReceiveTimeout = 5 * 60 * 1000;

        private SchemaMfc _schemaMfc;
        private string _version;
        private bool _aktivGrüneLED;
        /// <summary>
        /// Request payload for PingOnlineServer, built only while empty, so it keeps the
        /// ControlSystemGuid and version from the first ping.
        /// </summary>
        private MemoryStream _msStat = new MemoryStream();

        /// <summary>
        /// Shared by the version handshake and by response decoding; Dispose sets it to null.
        /// </summary>
        private SerializeMfc _serializer = new SerializeMfc(true);

        /// <summary>
        /// Without a schema, SetHostnameAndPort changes nothing, so host and port stay at these
        /// values until SetGlobalSchema supplies one.
        /// </summary>
        public ProcessDataOnline(string version) : this(version, null, ck.yj(-1314746094), 0) { }
        public ProcessDataOnline(string version, SchemaMfc schema, string hostname, ushort port)
        {
            _version = version;
            _schemaMfc = schema;
            _hostname = hostname;
            _port = port;
            // 800 MB, passed to FileHistory when ProcessType creates the queue.
            KeepFreeStatisticMB = 800;
        }

        /// <summary>
        /// Statistic data counts as available without a connection because ProcessType can still
        /// queue it on disk; other types need _connected as set by the last CreateSocket.
        /// </summary>
        public bool IsAvailable(MessageType type)
        {
            return _isRunning && (_connected || type == MessageType.StatisticData);
        }

        public bool IsRunning => _isRunning;

        public bool Aborted
        {
            get { return _abort; }
            set { _abort = value; }
        }

        public int KeepFreeStatisticMB
        {
            get { return _keepFreeStatisticMB; }
            set { _keepFreeStatisticMB = value; }
        }

        public string Hostname => _hostname;

        /// <summary>
        /// The schema's port is always taken, but its hostname only when it differs from the
        /// constant compared here; otherwise the current _hostname stays.
        /// </summary>
        private void SetHostnameAndPort()
        {
            if (_schemaMfc != null)
            {
                if (_schemaMfc.ClientHostname != ck.yj(-1314669179)) _hostname = _schemaMfc.ClientHostname;
                _port = _schemaMfc.ClientPort;
            }
        }

        public void Start()
        {
            Start(false);
        }
        /// <summary>
        /// The argument is unboxed to bool, so anything other than a boxed bool throws. Passing
        /// true keeps the hostname and port given to the constructor.
        /// </summary>
        public void Start(object ignoreSchemaHostName)
        {
            if (_aktivGrüneLED)
                LED.SetState(LEDState.GreenYellow);
            _isRunning = true;

            if (!(bool)ignoreSchemaHostName)
                SetHostnameAndPort();
        }

        /// <summary>
        /// Tearing down the socket here makes the next ProcessType reconnect to the host and port
        /// just read from the new schema. From now on Start and Stop also drive the LED.
        /// </summary>
        public void SetGlobalSchema(SchemaMfc schema)
        {
            _schemaMfc = schema;
            SetHostnameAndPort();
            CheckSocketStateIsConnected("SchemaMfc reicht..");
            _aktivGrüneLED = true;

            if (_isRunning)
                LED.SetState(LEDState.GreenYellow);
        }

        public void RefreshHostname()
        {
            SetHostnameAndPort();
        }
         

        /// <summary>
        /// Closing the socket here means a later Start followed by ProcessType reconnects from
        /// scratch.
        /// </summary>
        public void Stop()
        {
            if (_aktivGrüneLED)
            {
                LED.SetState(LEDState.Green);
            }
            _isRunning = false;
            CheckSocketStateIsConnected(ck.yj(-1314680846));
            
        }



        /// <summary>
        /// Returns true when the server answers a ServerIPRequest with ServerIPData that decodes
        /// without error; the decoded address may update the schema's ClientHostname. Any
        /// exception, a missing schema, or failing to get _lockTO within 30 s gives false.
        /// </summary>
        public bool PingOnlineServer()
        {
            if (_schemaMfc == null)
            {
                LogMfc.Debug(ck.yj(-1314669221));
                return false;
            }
            SetHostnameAndPort();

            if (!MonitorExt.TryEnter(_lockTO, 30000))
            {
                LogMfc.Debug("TryEnter(_lockTO, 30000)");
                return false;
            }
            try
            {
                // After SetHostnameAndPort this only differs when the schema's hostname equals the
                // constant that SetHostnameAndPort skips, and in that case the socket to the old
                // host is dropped.
                if (_hostname != _schemaMfc.ClientHostname)
                {
                    try
                    {
                        CheckSocketStateIsConnected("ClientHostname wurde geändert - beenden");
                    }
                    catch (Exception exc)
                    {
                        LogMfc.DebugExc("ClientHostname wurde geändert!", exc);
                    }
                }
                Thread.Sleep(1);
                var currentTime = DateTime.Now;
                LogMfc.Debug(currentTime + " -> PingOnlineServer() - Anfang");
                bool result = false;
                // Built once, then reused on every ping.
                if (_msStat.Length == 0)
                {
                    var ser = new SerializeMfc(true);
                    _msStat.Write(ser.SerializeString(_schemaMfc.ControlSystemGuid));
                    _msStat.Write(ser.SerializeString(_version));
                }
                // Runs the full ProcessType path, including connecting when _tryConnect is set,
                // while this method already holds _lockTO.
                ProcessType(MessageType.ServerIPRequest, _msStat.ToArray(), string.Empty);
                if (ResponseType == MessageType.ServerIPData)
                {
                    result = GetServerIpInformationFromRespons();
                }
                else
                {
                    result = false; //nicht erreichbar
                }
                // A ping made while stopped should not leave the connection it opened behind.
                if (!IsRunning)
                {
                    CheckSocketStateIsConnected("PingOnlineServer: IsRunning == false");
                }
                if (result)
                {
                    currentTime = DateTime.Now;
                    LogMfc.Debug(currentTime + " -> PingOnlineServer() - Ende - TRUE");
                    return true;
                }
                currentTime = DateTime.Now;
                LogMfc.Debug(currentTime + " -> PingOnlineServer() - Ende - FALSE");
                return false;
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(ck.yj(-1314668552) + _hostname + ck.yj(-1314668563), exc);
                return false;
            }
            finally
            {
                MonitorExt.Exit2(_lockTO, _schemaMfc);
            }
        }

        /// <summary>
        /// Returns null both when DNS gives no addresses and when resolution throws, so callers
        /// test for null and empty together.
        /// </summary>
        private IPAddress[] GetIPAddresses()
        {
            try
            {
                var ipHostInfo = Dns.GetHostEntry(_hostname);
                if (ipHostInfo.AddressList.Length < 1)
                {
                    LogMfc.Debug(ck.yj(-1314668647) + _hostname);
                    return null;
                }
                return ipHostInfo.AddressList;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private bool HostnameToConnection()
        {
            ClrUseVersion();

            if (_hostname.IsNullOrEmpty())
            {
                LogMfc.Debug("HostnameToConnection(): _hostname == String.Empty");
                return false;
            }

            IPAddress ipStart = null;
            try
            {
                ipStart = IPAddress.Parse(_hostname);
                if (GetConnectionWithIPAddress(ipStart))
                {
                    return true;
                }
                return false;
            }
            catch (ThreadAbortException)
            {
                LogMfc.Debug(ck.yj(-1314668690));
                return false;
            }

            catch (Exception)
            {
                var addresses = GetIPAddresses();
                if (addresses == null || addresses.Length < 1)
                {
                    LogMfc.Debug(ck.yj(-1314668647) + _hostname);
                    return false;
                }

                foreach (var address in addresses)
                {
                    if (GetConnectionWithIPAddress(address)) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true only when a socket opens and the server agrees a UseVersion above 0. It
        /// stores _endPoint, which CheckAndRepareSocketConnection later reuses to reconnect.
        /// </summary>
        private bool GetConnectionWithIPAddress(IPAddress ipAddress)
        {
            bool result = false;

            try
            {
                if (Trace || _schemaMfc.Trace)
                {
                    LogMfc.Debug("ProcessDataOnline.SocketConnection() - ipAddress = " + ipAddress.ToString());
                }
                _endPoint = new IPEndPoint(ipAddress, _port);
                _socket = CreateSocket();

                if (_socket != null)
                {
                    if (_tryConnect)
                    {
                        LogMfc.Debug("CommunicationTerminated = false, weil _isAloneTransaction == true");
                    }
                    // Cleared before the handshake so the nested ProcessType call below skips the
                    // connect step instead of recursing into HostnameToConnection. As a result the
                    // nested call runs while the caller already holds _lockTO.
                    _tryConnect = false;
                    if (Trace || _schemaMfc.Trace)
                    {
                        LogMfc.Debug("Connected with server using _endPoint: " + ipAddress.ToString() + ":" + _port.ToString() + ck.yj(-1314670428));
                    }
                    // The payload is the serialized count 2; the server's answer is read back from
                    // ResponseType and ResponseValue.
                    ProcessType(MessageType.ComVersionRequest, _serializer.SerializeCount(2), string.Empty);
                    if (ResponseType == MessageType.ComVersionResponse && GetUseVersionFromResponse())
                    {
                        // A negotiated version of 0 is reported as NoVersionReceived and counts as
                        // a failed connection.
                        if (UseVersion > 0)
                        {
                            // Meldung erst wiedergeben, wenn auch ein sinnvoller Wert erkannt wurde
                            _isNotYetConnected = true;
                            MsgMfc.SendMessage(_schemaMfc, SystemMessageId.Connected, new string[] { ck.yj(-1314670513) + _hostname }, true);
                            result = true;
                        }
                        else
                        {
                            MsgMfc.SendMessage(_schemaMfc, SystemMessageId.NoVersionReceived, true);
                        }
                    }
                    else
                    {
                        if (_isNotYetConnected)
                        {
                            MsgMfc.SendMessage(_schemaMfc, SystemMessageId.ClientCantConnect, new string[] { _hostname, _port.ToString() }, true);
                            _isNotYetConnected = false;
                        }
                    }
                }
                else
                {
                    if (Trace || _schemaMfc.Trace)
                    {
                        LogMfc.Debug("CreateSocket() War nicht erfolgreich - _endPoint = " + ipAddress.ToString());
                    }
                }
            }
            catch (ThreadAbortException)
            {
                LogMfc.Debug("SocketConnection() wurde unterbrochen");
            }
            catch (Exception exc)
            {
                if (_isNotYetConnected)
                {
                    LogMfc.DebugExc("SocketConnection(), devVMC nicht erreichbar, _hostname = " + _hostname + ", _port = " + _port.ToString() + ck.yj(-1314748001), exc);
                }
            }
            return result;
        }

        /// <summary>
        /// Opens a blocking IPv4 TCP connection to _endPoint and records the outcome in _connected
        /// on every call, success or not. On failure it closes the half-made socket, which includes
        /// a 500 ms pause, and runs the teardown, which nulls _socket and sets _tryConnect. It then
        /// returns null, and callers store that null in _socket.
        /// </summary>
        private Socket CreateSocket()
        {
            Socket socket = null;
            bool createSercerSocket = false;

            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);
                socket.Connect(_endPoint);
                createSercerSocket = true;
            }
            catch (SocketException exc)
            {
                LogMfc.DebugExc("devVMC nicht erreichbar, _hostname = " + _hostname + ", ErrorCode = " + exc.ErrorCode.ToString(), exc);
                CloseSocket(socket);
                socket = null;
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc("devVMC nicht erreichbar, _hostname = " + _hostname, exc);
                CloseSocket(socket);
                socket = null;
            }

            _connected = createSercerSocket;

            if (createSercerSocket)
            {
                if (Trace || _schemaMfc.Trace)
                {
                    DateTime currentTime = DateTime.Now;
                    LogMfc.Debug(currentTime + " -> devVMC erreichbar, _hostname = " + _hostname + " Verbindung OK");
                }
                return socket;
            }
            if (Trace || _schemaMfc.Trace)
            {
                DateTime currentTime = DateTime.Now;
                LogMfc.Debug(currentTime + " -> devVMC erreichbar, _hostname = " + _hostname + " Verbindung abgebrochen");
            }

            CheckSocketStateIsConnected(ck.yj(-1314670215));
            return null;
        }

        /// <summary>
        /// Used only on the failed-connect path; the 500 ms pause slows repeated attempts. A null
        /// socket makes Close throw, which CloseSocketDirect catches and logs.
        /// </summary>
        private void CloseSocket(Socket socket)
        {
            CloseSocketDirect(socket);
            Thread.Sleep(500);
        }

        /// <summary>
        /// Flow: create the queue if needed, connect if _tryConnect is set, check or rebuild the
        /// socket, then send under _lockTO. When the queue is open and _keepFreeStatisticMB &gt;=
        /// 0, statistic data is always written to the disk queue, answered locally, and sent later
        /// by the background thread. Other data is sent at once and the reply decoded. Every
        /// failure tears down the socket and goes through StoreStat, which queues statistic data or
        /// reports ResponseFailed.
        /// </summary>
        public virtual void ProcessType(MessageType type, byte[] data, string remoteAddress)
        {
            try
            {
                if (_statQueue == null)
                {
                    if (!System.IO.Directory.Exists(FlashMfc.StatDirectoryName))
                    {
                        System.IO.Directory.CreateDirectory(FlashMfc.StatDirectoryName);
                    }
                    _statQueue = new FileHistory(FlashMfc.StatDirectoryName, "pdon.", _keepFreeStatisticMB);
                    LogMfc.Debug("ProcessDataOnline(" + _hostname + ") - new FileHistory(" + FlashMfc.StatDirectoryName + ", " + _keepFreeStatisticMB.ToString());
                }
                _statQueue.Trace = (Trace || _schemaMfc.Trace);
                if (_tryConnect)
                {
                    // If the lock is not free within 10 s, the data goes straight to StoreStat
                    // without a connection attempt.
                    if (MonitorExt.TryEnter(_lockTO, 10000))
                    {
                        try
                        {
                            if (!HostnameToConnection())
                            {
                                if (type == MessageType.StatisticData)
                                    LogMfc.Debug("Es wurde keine Verbindung hergestellt!");
                                StoreStat(type, data);
                                return;
                            }
                            else
                            {
                                if (type == MessageType.StatisticData)
                                    LogMfc.Debug("Die Verbindung(_tryConnect.. true) wurde hergestellt !");
                            }
                        }
                        finally
                        {
                            MonitorExt.Exit2(_lockTO, _schemaMfc);
                        }
                    }
                    else
                    {
                        LogMfc.Debug("SocketConnection() abgebrochen für: " + type.ToString() + ck.yj(-1314669999));
                        StoreStat(type, data);
                        return;
                    }
                }

                // Uses its own 1 s lock attempt and may replace or null _socket before the
                // connected check below.
                CheckAndRepareSocketConnection();

                // Unlike the other acquisitions in this class, this one is made without a timeout
                // argument.
                MonitorExt.Enter2(_lockTO, _schemaMfc);
                try
                {
                    if (CheckSocketStateIsConnected(_socket))
                    {
                        _statQueue.Trace = (Trace || _schemaMfc.Trace);
                        if ((_keepFreeStatisticMB >= 0) && (type == MessageType.StatisticData) && _statQueue.IsOpen)
                        {
                            // The background thread ends on a lock timeout, an exception or a
                            // closed queue, so it is started again here when needed.
                            if (_historyThread == null || !_historyThread.IsAlive)
                            {
                                _historyThread = new Thread(new ThreadStart(RunBackgroundSending));
                                _historyThread.Name = "ProcessDataOnline()";
                                _historyThread.Priority = ThreadPriority.BelowNormal;
                                _historyThread.Start();
                            }
                            if (_statQueue.Write(data))
                            {
                                ResponseOk();
                            }
                            else
                            {
                                ResponseFailed();
                            }
                        }
                        else if (SendDataOverSocket(type, data))
                        {
                            byte[] buffer = ReceiveDataFromSocket();
                            // An empty buffer means the receive failed, timed out or ended
                            // mid-frame; the socket is dropped so the next call reconnects.
                            if (buffer.Length != 0)
                            {
                                DecodeResponse(buffer);
                                if (Trace || _schemaMfc.Trace)
                                {
                                    LogMfc.Debug("(" + _hostname + ") Daten verschickt, Antwort erhalten: " + ResponseType.ToString());
                                }
                            }
                            else
                            {
                                CheckSocketStateIsConnected("Keine Antwort erhalten!");
                                StoreStat(type, data);
                            }
                        }
                        else
                        {
                            CheckSocketStateIsConnected("Daten konnten nicht verschickt werden");
                            StoreStat(type, data);
                        }
                    }
                    else
                    {
                        CheckSocketStateIsConnected("Die Verbindung konnte nicht hergerstellt werden. Bevor neue Verbindung (keep-alive) offen!");
                        StoreStat(type, data);
                    }
                }
                finally
                {
                    MonitorExt.Exit2(_lockTO, _schemaMfc);
                }
            }
            catch (ThreadAbortException)
            {
                LogMfc.Debug("ProcessData() wurde unterbrochen");
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc("Fehler bei der Datenübertragung an " + _hostname, exc);
                CheckSocketStateIsConnected("DoProcessing() Exception!");
                StoreStat(type, data);
            }
        }

        /// <summary>
        /// Each pass takes _lockTO for up to 20 s and ends the thread if that fails. With a live
        /// socket it reads a queue entry, sends it and waits for the reply. Commit is called only
        /// after DataReceivedOk; any other outcome leaves the entry uncommitted. This thread never
        /// reconnects, so without a socket it just loops every 10 ms until ProcessType restores the
        /// connection. Exceptions other than ThreadInterruptedException end the thread through the
        /// outer catch.
        /// </summary>
        private void RunBackgroundSending()
        {
            try
            {
                while (_statQueue.IsOpen)
                {
                    if (!MonitorExt.TryEnter(_lockTO, 20000)) //wenn es 20sekunden brauch der nächste soll sich reinpacken
                    {
                        LogMfc.Debug("_locker.TryLock(_historyThread)) - RunBackgroundSending MUSS ABGEBROCHEN WERDEN!!!!");
                        return;
                    }
                    try
                    {
                        _statQueue.Trace = (Trace || _schemaMfc.Trace);
                        if (CheckSocketStateIsConnected(_socket))
                        {
                            if (Trace || _schemaMfc.Trace)
                            {
                                LogMfc.Debug("(" + _hostname + ") Hintergrundverbindung verfügbar, _statQueue.Read() .....");
                            }
                            byte[] statdata = _statQueue.Read();
                            if (SendDataOverSocket(MessageType.StatisticData, statdata))
                            {
                                byte[] buffer = ReceiveDataFromSocket();
                                if (buffer.Length != 0)
                                {
                                    DecodeResponse(buffer);
                                    if (ResponseType == MessageType.DataReceivedOk)
                                    {
                                        _statQueue.Commit();
                                        if (Trace || _schemaMfc.Trace)
                                        {
                                            LogMfc.Debug("(" + _hostname + ") Hintergrunddaten verschickt, Antwort(OK) erhalten!");
                                        }
                                    }
                                    else
                                    {
                                        LogMfc.Debug("(" + _hostname + ") Hintergrunddaten verschickt, Übertragung fehlerhaft!" + ResponseType.ToString());
                                    }
                                }
                                else
                                {
                                    LogMfc.Debug("(" + _hostname + ") Hintergrunddaten verschickt, nicht bestätigt!");
                                }
                            }
                            else
                            {
                                LogMfc.Debug("(" + _hostname + ") Hintergrunddaten nicht verschickt!");
                            }
                        }
                        else if (Trace || _schemaMfc.Trace)
                        {
                            LogMfc.Debug("(" + _hostname + ") Keine Hintergrundverbindung!");
                        }
                    }
                    catch (ThreadInterruptedException)
                    {
                        LogMfc.Debug("(" + _hostname + ") Hintergrunddatenversendung abgebrochen!");
                        return;
                    }
                    finally
                    {
                        MonitorExt.Exit2(_lockTO, _schemaMfc);
                    }
                    // The 10 ms sleep is taken outside the lock, which lets ProcessType get
                    // _lockTO between background sends.
                    Thread.Sleep(10);
                }
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc("!ERROR! Exception on RunBackgroundSending(" + _hostname, exc);
            }
        }

        /// <summary>
        /// Rebuilds the socket from the last _endPoint when it is null or Poll reports an error.
        /// Poll takes microseconds, so 1000 means a 1 ms wait. An exception during the check closes
        /// the socket and leaves _socket null, and CheckSocketStateIsConnected then reports it as
        /// not connected. If the 1 s lock attempt fails, nothing is checked.
        /// </summary>
        private void CheckAndRepareSocketConnection()
        {
            if (!MonitorExt.TryEnter(_lockTO, 1000))
            {
                LogMfc.Debug("CheckAndRepareSocketConnection() Über werden wegen devVMC.. abgebrochen!");
                return;
            }
            try
            {
                if (_socket == null)
                {
                    LogMfc.Debug(DateTime.Now.ToString() + " -> devVMC nicht erreichbar, _hostname = " + _hostname + ", _socket == null");
                    _socket = CreateSocket();
                    return;
                }
                try
                {
                    if (_socket.Poll(1000, SelectMode.SelectError))
                    {
                        LogMfc.Debug(DateTime.Now.ToString() + " -> devVMC nicht erreichbar, _hostname = " + _hostname + ", _socket.Poll(1000, SelectMode.SelectError) geschlossen");
                        CloseSocketDirect(_socket);
                        _socket = CreateSocket();
                    }
                    return;
                }
                catch (Exception)
                {
                    if (_socket != null)
                    {
                        CloseSocketDirect(_socket);
                        _socket = null;
                    }
                    return;
                }
            }
            finally
            {
                MonitorExt.Exit2(_lockTO, _schemaMfc);
            }
        }

        /// <summary>
        /// Precondition: _statQueue already exists, as ProcessType creates it first. Only statistic
        /// data is queued, and only while _keepFreeStatisticMB &gt;= 0; a successful write answers
        /// ResponseOk. Every other case, including a failed write or any other message type,
        /// answers ResponseFailed.
        /// </summary>
        private void StoreStat(MessageType type, byte[] data)
        {
            if ((_keepFreeStatisticMB >= 0) && type == MessageType.StatisticData)
            {
                _statQueue.Trace = (Trace || _schemaMfc.Trace);
                if (_statQueue.Write(data))
                {
                    LogMfc.Debug(DateTime.Now.ToString() + " -> _statQueue.Write(data) ok");
                    ResponseOk();
                    return;
                }
            }
            if (type == MessageType.StatisticData)
                LogMfc.Debug(DateTime.Now.ToString() + " -> ResponseFailed();");
            ResponseFailed();
        }

        /// <summary>
        /// Returns false when there is no socket or the send throws; the throw also triggers a
        /// teardown. The payload goes through EncryptDataIfPossible, and the message type is sent
        /// as a single byte.
        /// </summary>
        private bool SendDataOverSocket(MessageType type, byte[] data)
        {
            bool result = false;

            try
            {
                if (Trace || _schemaMfc.Trace)
                {
                    LogMfc.Debug("(" + _hostname + ") Sende " + data.Length.ToString() + " Daten von Typ " + type.ToString());
                }
                if (_socket != null)
                {
                    var payload = EncryptDataIfPossible(data);
                    result = ApplicationLayerTransmitionControl.SendPrefix(_socket, (byte)type, ref payload);
                }
            }
            catch (Exception exc)
            {
                MsgMfc.SendMessage(_schemaMfc, SystemMessageId.SendDataOfTypeFailed, new string[] { ck.yj(-1314670513) + _hostname + " Type: " + type.ToString(), exc.Message }, true);
                LogMfc.DebugExc("Exception in SendDat(" + type.ToString(), exc);
                CheckSocketStateIsConnected("Socketfehler!");
            }
            return result;
        }

        /// <summary>
        /// The first read decides everything: if it is empty, an empty array is returned. Otherwise
        /// reads continue until IsIntegratedDataWaiting accepts the buffer as one complete frame,
        /// and an empty read mid-frame throws. That throw is caught, the socket is torn down and
        /// the method returns empty. Bytes left in data after extraction are not kept.
        /// </summary>
        private byte[] ReceiveDataFromSocket()
        {
            byte[] data = ReceiveSocketBytes(_socket);

            if (data.Length != 0)
            {
                try
                {
                    while (!ApplicationLayerTransmitionControl.IsIntegratedDataWaiting(data))
                    {
                        if (Trace || _schemaMfc.Trace)
                        {
                            LogMfc.Debug(DateTime.Now.ToString() + " -> devVMC nicht erreichbar, _hostname = " + _hostname + ", Warte auf weitere Daten im Socket");
                        }
                        byte[] _socketBuffer2 = ReceiveSocketBytes(_socket);
                        if (_socketBuffer2.Length != 0)
                        {
                            data = data.AddByteArrays(_socketBuffer2);
                        }
                        else
                        {
                            throw new InvalidOperationException(_hostname + ", Fehler beim Empfangen von weiteren Daten (fehlende Daten)");
                        }
                    }
                    return ApplicationLayerTransmitionControl.ExtractIntegratedDataFromBuffer(ref data);
                }
                catch (Exception exc)
                {
                    CheckSocketStateIsConnected("ReceiveDataFrom() war nicht erfolgreich: " + exc.Message);
                    MsgMfc.SendMessage(_schemaMfc, SystemMessageId.ReceiveDataFailed, new string[] { "SN:" + _hostname, exc.Message }, true);
                }
            }
            return new byte[0];
        }
        /// <summary>
        /// SocketMfc.Receive reports errors as a string and success as String.Empty. The received
        /// bytes are returned in both cases, so callers must judge success by the array length. An
        /// error also tears down the socket.
        /// </summary>
        private byte[] ReceiveSocketBytes(Socket socket)
        {
            var result = SocketMfc.Receive(socket, _socketReceiveTimeout, out var receivedBytes);
            if (result == String.Empty)
            {
                if (Trace || _schemaMfc.Trace)
                {
                    LogMfc.Debug("(" + _hostname + ") Empfang von " + receivedBytes.Length.ToString() + " Daten OK.");
                }
            }
            else
            {
                CheckSocketStateIsConnected("ReceiveDataFrom() war nicht erfolgreich: " + result);
                if (Trace || _schemaMfc.Trace)
                {
                    MsgMfc.SendMessage(_schemaMfc, SystemMessageId.ReceiveDataFailed, new string[] { ck.yj(-1314670513) + _hostname, result }, true);
                }
            }
            return receivedBytes;
        }

        /// <summary>
        /// Decodes the version from ResponseValue. True only means SetUseVersion accepted it; the
        /// caller separately requires UseVersion &gt; 0. A rejected version is reported, the
        /// negotiated version cleared, and false returned.
        /// </summary>
        private bool GetUseVersionFromResponse()
        {
            ThreadManager.Wait4Single();
            try
            {
                var version = 0x00000000U;
                using (var stream = new System.IO.MemoryStream(ResponseValue))
                {
                    version = _serializer.DeSerializeCount(stream);
                }
                if (!SetUseVersion(version))
                {
                    MsgMfc.SendMessage(_schemaMfc, SystemMessageId.InvalidVersionReceived, new string[] { version.ToString() + ck.yj(-1314742512) + _hostname });
                    ClrUseVersion();
                    return false;
                }
                if (Trace || _schemaMfc.Trace)
                {
                    LogMfc.Debug("(" + _hostname + ") UseVersion = " + UseVersion.ToString() + " vereinbart");
                }
                return true;
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc("Exception on GetUseVersionFromResponse() " + _hostname, exc);
            }
            return false;
        }

        /// <summary>
        /// Returns true whenever the string decodes, even when it is empty or unchanged, so
        /// PingOnlineServer treats any decodable answer as reachable. A new non-empty address is
        /// written to the schema, queued in FlashConfigPack and announced. The next
        /// SetHostnameAndPort then moves _hostname to it.
        /// </summary>
        private bool GetServerIpInformationFromRespons()
        {
            ThreadManager.Wait4Single();
            try
            {
                string ipInfo = String.Empty;
                using (var stream = new System.IO.MemoryStream(ResponseValue))
                {
                    ipInfo = _serializer.DeSerializeString(stream);
                }
                if (!ipInfo.IsNullOrEmpty() && _schemaMfc.ClientHostname != ipInfo)
                {
                    _schemaMfc.ClientHostname = ipInfo;
                    _schemaMfc.FlashConfigPack.Enqueue(new ConfigItem(0, ConfigProperties.ClientHostname, _serializer.SerializeString(ipInfo), _schemaMfc.ControlSystemGuid, 65535));
                    MsgMfc.SendMessage(_schemaMfc, SystemMessageId.Changed, new string[] { ConfigProperties.ClientHostname.ToString(), ipInfo });
                }
                return true;
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(ck.yj(-1314670608) + _hostname, exc);
            }
            return false;
        }

        /// <summary>
        /// Before ProcessType or the background thread sends, any bytes still waiting on the socket
        /// are read and discarded, so leftovers from an earlier exchange are not taken as the next
        /// reply. A disconnected socket is torn down. If an exception occurs, the connected value
        /// computed before it is returned.
        /// </summary>
        private bool CheckSocketStateIsConnected(Socket socket)
        {
            if (socket == null) return false;
            bool connected = false;
            try
            {
                connected = SocketMfc.IsConnected(socket, 0);
                if (socket.Available > 0)
                {
                    LogMfc.Debug(DateTime.Now.ToString() + " -> devVMC nicht erreichbar, _hostname = " + _hostname + ", _socket.Available = " + socket.Available.ToString() + ", Restdaten gelöscht");
                    byte[] _socketBuffer2 = new byte[socket.Available];
                    socket.Receive(_socketBuffer2);
                    LogMfc.Debug(DateTime.Now.ToString() + " -> devVMC nicht erreichbar, _hostname = " + _hostname + ", Ausstehende Restdaten erfolgreich vollständig empfangen");
                }
                if (!connected)
                {
                    CheckSocketStateIsConnected("Socket ist nicht verbunden");
                }
                return connected;
            }
            catch (SocketException exc)
            {
                LogMfc.DebugExc("ProcessDataOnline.SocketIsUsable() - Unbekannte Socketexception _hostname " + _hostname + ", ErrorCode = " + exc.ErrorCode.ToString(), exc);
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc("ProcessDataOnline.SocketIsUsable() - Unbekannte Exception _hostname " + _hostname, exc);
            }
            return connected;
        }

        /// <summary>
        /// Shared teardown: sets _tryConnect and _abort and closes and nulls _socket. It logs only
        /// the first teardown after a connect, when _tryConnect was still false. _connected is left
        /// alone; only CreateSocket changes it.
        /// </summary>
        private void CheckSocketStateIsConnected(string info)
        {
            if (!_tryConnect)
            {
                LogMfc.Debug("CheckSocketStateIsConnected() - _isNotYetConnected wird auf true gesetzt - Grund: " + info);
            }
            _tryConnect = true;
            _abort = true;
            if (_socket != null)
            {
                CloseSocketDirect(_socket);
                _socket = null;
            }
        }

        /// <summary>
        /// Any exception from Close, including one from a null socket, is caught and logged, so
        /// callers can close without a guard.
        /// </summary>
        private void CloseSocketDirect(Socket socket)
        {
            try
            {
                socket.Close();
            }
            catch (Exception exc)
            {
                LogMfc.Debug("devVMC.SocketDirectClose.Exception:" + _hostname + "(" + exc.Message);
            }
        }


        /// <summary>
        /// Only the socket is closed here; the background thread and the queue are not touched
        /// before the schema and serializer are set to null.
        /// </summary>
        public void Dispose()
        {
            CheckSocketStateIsConnected("Globale Abschaltung durch VMC erfolgt!");
            _schemaMfc = null;
            _serializer = null;
        }
    }
}
