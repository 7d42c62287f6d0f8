/*
 * Runs a background client that keeps a schema and its tree of function blocks in sync with a
 * remote data server through an IProcessDataClient. Start, under _privateLock, starts the process
 * data client, builds a ConfigPack and launches DataThreadProcedure; Stop clears the schema's send
 * flags, stops the client and waits for that thread to exit. The thread loops every 250 ms through
 * timed stages: history, messages, remote data, configuration requests, full or incremental
 * visualization, and periodic network status. Each stage reports failure by making the
 * server-connect LED blink and by calling OnServerIsConnected(false). Success turns the LED back
 * on in the configuration stage. The tick fields hold the stage timers, and ResetTicks clears
 * them.
 */
using System;
using System.IO;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Points;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Communication
{
	public class CommClientMfc
	{
		/// <summary>
		/// Copied to the schema in SetSchema. When false, the data thread sets the history timer to
		/// now, which holds back the first history send for a full five minutes.
		/// </summary>
		public bool SendStatisticAtRestart = true;

		public TraceLockObject StartLock = new TraceLockObject("start lock");

		/// <summary>
		/// Taken by Start, Stop and PingOnlineServer, so only one of them runs at a time.
		/// </summary>
		public TraceLockObject _privateLock = new TraceLockObject("communication client");

		/// <summary>
		/// Set to now at construction, on each accepted configuration response and by ResetBackup.
		/// </summary>
		public long LastConfigSucceeded = DateTime.Now.Ticks;

		public long StartConfigSucceeded;

		private SchemaMfc _schema;

		/// <summary>
		/// Created by Start and dropped by Stop. The data thread rebuilds it when it is null while
		/// running and clears it after each request.
		/// </summary>
		private ConfigPack _configPack;

		private IProcessDataClient _processDataClient;

		public ConfigLoadedFunctionDelegate ConfigLoadedFunction;

		private Thread _dataThread;

		private bool _isStarting;

		/// <summary>
		/// Shared by the configuration, network configuration, history and status sends. The other
		/// send paths build their own SerializeMfc.
		/// </summary>
		private SerializeMfc _serializerNormal = new SerializeMfc(true);

		/// <summary>
		/// Holds the handshake payload. It is filled once, while empty, and reused as is on later
		/// pings.
		/// </summary>
		private MemoryStream _visuMemoryStream = new MemoryStream();

		/// <summary>
		/// Starts at 10, so the early-return messages in Start are logged before the first real
		/// start. Each real start resets the counter to 0 or adds 1, and the messages show again
		/// only after ten more starts.
		/// </summary>
		private byte _dataThreadTrace = 10;

		private long _hardDataLastTick;

		private long _mediumDataLastTick;

		private long _masterRequestLastTick;

		private long _visualTimerLastTick;

		private long _pointsNetworkTimerLastTick;

		private long _requestMaximumTimerTick;

		private long _addStatusLastTick;

		private long _visualMaximumTimerTick;

		/// <summary>
		/// These four counters run 5, 0, 1, 2, 3, 4, 5, so their stage logs its progress on every
		/// sixth pass. Starting at 5 makes the first pass log.
		/// </summary>
		private int _sendMessageMultipler = 5;

		private int _sendConfigMultipler = 5;

		private int _sendVisualMultiplier = 5;

		private int _sendOnsideMultiplier = 5;

		public Thread DataThread => _dataThread;

		public bool IsStarting => _isStarting;

		/// <summary>
		/// The data thread checks this between stages, so stopping the process data client ends the
		/// loop at its next check.
		/// </summary>
		public bool IsRunning => _processDataClient.IsRunning;

		public bool Trace
		{
			get
			{
				return _processDataClient.Trace;
			}
			set
			{
				_processDataClient.Trace = value;
			}
		}

		public INetworkManager NetworkManager { get; }

		public CommClientMfc(IProcessDataClient pdc, INetworkManager networkManager)
		{
			// Both timestamps start equal to the construction time.
			StartConfigSucceeded = LastConfigSucceeded;
			_processDataClient = pdc;
			NetworkManager = networkManager;
		}

		public void SetSchema(SchemaMfc schema)
		{
			_schema = schema;
			// The flag is copied only here. Later changes to SendStatisticAtRestart reach the
			// schema only through another SetSchema call.
			if (_schema != null)
			{
				_schema.SendStatisticAtRestart = SendStatisticAtRestart;
			}
		}

		public void RefreshVersion(string version)
		{
			// Does something only when the process data client is a ProcessDataOnline instance.
			// Otherwise the call has no effect.
			if (_processDataClient is ProcessDataOnline)
			{
				((ProcessDataOnline)_processDataClient).PingOnlineServer();
			}
		}

		public void PingOnlineServer(string version)
		{
			if (_schema == null)
			{
				LogMfc.Debug("Internal error at (primary null)");
				return;
			}
			MonitorExt.Enter2(_privateLock, _schema);
			try
			{
				Thread.Sleep(1);
				LogMfc.Debug(DateTime.Now.ToString() + " PingOnlineServer Begin");
				// The payload is the serialized schema ControlSystemGuid followed by the
				// serialized version. Once built, later calls send the same bytes, including the
				// version from the first call.
				if (_visuMemoryStream.Length == 0L)
				{
					SerializeMfc serializeMfc = new SerializeMfc(true);
					_visuMemoryStream.Write(serializeMfc.SerializeString(_schema.ControlSystemGuid));
					_visuMemoryStream.Write(serializeMfc.SerializeString(version));
				}
				_processDataClient.ProcessType(MessageType.HandShake, _visuMemoryStream.ToArray(), string.Empty);
				LogMfc.Debug(DateTime.Now.ToString() + " PingOnlineServer End");
			}
			catch (Exception)
			{
			}
			finally
			{
				Monitor.Exit(_privateLock);
			}
		}

		public void Start()
		{
			MonitorExt.Enter2(_privateLock, _schema);
			try
			{
				// An early return here still runs the finally block below. That block clears
				// _isStarting, sets the LED and reports the server as connected.
				if (_schema == null)
				{
					LogMfc.Debug("Internal error at (primary null)");
					return;
				}
				// A call is refused in three cases: the client is already running, another Start
				// is in progress, or the previous data thread is still alive. This keeps a single
				// data thread.
				if (IsRunning)
				{
					if (_dataThreadTrace >= 10)
					{
						LogMfc.Debug("Still running, no need to start (from CommClientMfc.StartClient)");
					}
					return;
				}
				if (_isStarting)
				{
					if (_dataThreadTrace >= 10)
					{
						LogMfc.Debug("Start is already running (from CommClientMfc.StartClient)");
					}
					return;
				}
				if (_dataThread != null && _dataThread.IsAlive)
				{
					if (_dataThreadTrace >= 10)
					{
						LogMfc.Debug("Start is already active (from CommClientMfc.StartClient)");
					}
					return;
				}
				if (_dataThreadTrace >= 10)
				{
					_dataThreadTrace = 0;
				}
				else
				{
					_dataThreadTrace = (byte)(_dataThreadTrace + 1);
				}
				_isStarting = true;
				_schema.SendMessage2Online = true;
				_processDataClient.Start();
				// Built after the process data client starts, so the first configuration request
				// has a pack ready.
				_configPack = new ConfigPack(_schema.FunctionBlock.Guid, _schema.ControlSystemGuid);
				// ResetTicks zeroes most timers, so history, messages and the full visualization
				// request fire on the thread's first pass. The configuration request waits one
				// full ClientRequestInterval.
				ResetTicks();
				_requestMaximumTimerTick = 0L;
				// Creating the thread and sending the Started message happen while StartLock is
				// held.
				MonitorExt.Enter2(StartLock, _schema);
				try
				{
					_dataThread = new Thread(DataThreadProcedure);
					_dataThread.Name = "Client communication manager (begin)";
					_dataThread.Priority = ThreadPriority.BelowNormal;
					_dataThread.Start();
					MsgMfc.SendMessage(_schema, SystemMessageId.Started, new string[1]
					{
						"CommClientMfc has been started"
					});
				}
				finally
				{
					MonitorExt.Exit(StartLock);
				}
			}
			catch (Exception ex)
			{
				MsgMfc.SendExceptionMessage(_schema, "Internal error at (CommClientMfc.StartClient) ", ex);
			}
			finally
			{
				// Runs on every exit from the try block, including the early returns and
				// exceptions. In each case the LED is switched on and OnServerIsConnected(true) is
				// raised.
				_isStarting = false;
				LEDReder.SetState(LEDBERT.SERVERCONNECT, state: true);
				_schema?.OnServerIsConnected(isConnected: true);
				Monitor.Exit(_privateLock);
			}
		}

		public void Stop()
		{
			if (_schema == null)
			{
				LogMfc.Debug("Internal error at CommClientMfc.StopClient: schema is null");
				return;
			}
			// Both checks run before _privateLock is taken. If the client is not running, the LED
			// and the connection state stay as they are.
			if (!IsRunning)
			{
				LogMfc.Debug("CommClientMfc.StopClient: Client is not running");
				return;
			}
			MonitorExt.Enter2(_privateLock, _schema);
			try
			{
				_schema.SendHistory2Online = false;
				_schema.SendMessage2Online = false;
				_schema.SendVisual2Online = false;
				// Stopping the client makes IsRunning false, so the data thread leaves its loop at
				// the next stage check.
				_processDataClient.Stop();
				_configPack = null;
				MsgMfc.SendTraceMessage(_schema, "CommClientMfc.StopClient: Stop client (begin)");
				int num = 0;
				// Polls once a second for at most ten seconds for the data thread to finish on its
				// own.
				while (num < 10 && _dataThread != null && _dataThread.IsAlive)
				{
					LogMfc.Debug("CommClientMfc.StopClient: Stop thread is waiting for client to stop");
					Thread.Sleep(1000);
					num++;
				}
				if (num >= 10 && _dataThread != null && _dataThread.IsAlive)
				{
					// The interrupt raises ThreadInterruptedException in the thread when it
					// blocks, and the loop catches it and ends. Join is skipped while the thread
					// is in WaitSleepJoin at this moment.
					_dataThread.Interrupt();
					if (_dataThread.ThreadState != ThreadState.WaitSleepJoin)
					{
						_dataThread.Join();
					}
					LogMfc.Debug("CommClientMfc.StopClient: Stop thread is waiting...");
					Thread.Sleep(1000);
				}
			}
			catch (Exception ex)
			{
				MsgMfc.SendExceptionMessage(_schema, "Internal error at CommClientMfc.StopClient ", ex);
			}
			finally
			{
				LEDReder.SetState(LEDBERT.SERVERCONNECT, state: false);
				_schema.OnServerIsConnected(isConnected: false);
				Monitor.Exit(_privateLock);
			}
		}

		private void DataThreadProcedure()
		{
			// Records the stage reached in the current pass (1 to 6), so the exception log names
			// where a failure happened.
			byte sendOnlineMultiplier = 0;
			if (!SendStatisticAtRestart)
			{
				_pointsNetworkTimerLastTick = DateTime.Now.Ticks;
			}
			// True until the network configuration has been accepted once after a successful
			// configuration response. Until then, each configuration cycle retries that send.
			bool flag = true;
			bool isAborted = false;
			while (IsRunning && !isAborted && _schema != null)
			{
				try
				{
					sendOnlineMultiplier = 1;
					_mediumDataLastTick = DateTime.Now.Ticks;
					if (Trace)
					{
						LogMfc.Debug("Time:(" + _schema.SendHistory2Online + ") has passed " + 300);
					}
					// DateTime ticks are 100 ns, so 3,000,000,000 ticks is 300 s. History goes out
					// when it is enabled and five minutes have passed, or at once when the schema
					// reports its history as full. The full flag is cleared before sending.
					if (_schema.SendHistory2Online && (_pointsNetworkTimerLastTick + 3000000000L < DateTime.Now.Ticks || _schema.HistoryIsFull))
					{
						_pointsNetworkTimerLastTick = DateTime.Now.Ticks;
						_schema.HistoryIsFull = false;
						LogMfc.Debug(DateTime.Now.ToString() + " SendHistory");
						SendHistoryData();
						LogMfc.Debug(DateTime.Now.ToString() + " SendHistory End");
						_mediumDataLastTick = DateTime.Now.Ticks;
					}
					if (!IsRunning)
					{
						break;
					}
					sendOnlineMultiplier = 2;
					// The interval is 30 s (300,000,000 ticks) while visual sending is off.
					// Otherwise it is OnlineVisualInterval seconds, so an interval of 2 gives
					// 20,000,000 ticks.
					long num = (!_schema.SendVisual2Online) ? 300000000L : (10000000L * ConstMfc.OnlineVisualInterval);
					if (_visualTimerLastTick + num < DateTime.Now.Ticks)
					{
						ThreadManager.Wait4Single();
						_visualTimerLastTick = DateTime.Now.Ticks;
						if (_sendMessageMultipler >= 5)
						{
							LogMfc.Debug(DateTime.Now.ToString() + " SendMessageData is Started");
						}
						// Single messages are sent before multi messages. A failure in either sets
						// the disconnected state without skipping the other.
						if (SendMessageData())
						{
							if (_sendMessageMultipler >= 5)
							{
								LogMfc.Debug(DateTime.Now.ToString() + " SendMessageData is Finished...................");
							}
						}
						else
						{
							LogMfc.Debug(DateTime.Now.ToString() + " SendMessageData (Disconnected)");
							LEDReder.StartBlink(LEDBERT.SERVERCONNECT);
							_schema.OnServerIsConnected(isConnected: false);
						}
						_mediumDataLastTick = DateTime.Now.Ticks;
						if (_sendMessageMultipler >= 5)
						{
							LogMfc.Debug(DateTime.Now.ToString() + " SendMultiMessageData has been Started");
						}
						if (SendMultiMessageData())
						{
							if (_sendMessageMultipler >= 5)
							{
								LogMfc.Debug(DateTime.Now.ToString() + " SendMultiMessageData has been Finished...................");
							}
						}
						else
						{
							LogMfc.Debug(DateTime.Now.ToString() + " SendMultiMessageData (Disconnected)");
							LEDReder.StartBlink(LEDBERT.SERVERCONNECT);
							_schema.OnServerIsConnected(isConnected: false);
						}
						_mediumDataLastTick = DateTime.Now.Ticks;
						if (_sendMessageMultipler >= 5)
						{
							_sendMessageMultipler = 0;
						}
						else
						{
							_sendMessageMultipler++;
						}
						ThreadManager.Wait4Single();
					}
					if (!IsRunning)
					{
						break;
					}
					sendOnlineMultiplier = 3;
					// This stage has no timer of its own. While history is enabled or remote data
					// exists, it runs on every pass, about four times a second. Its result is
					// ignored.
					if (_schema.SendHistory2Online || _schema.HasRemoteData)
					{
						ThreadManager.Wait4Single();
						if (_sendVisualMultiplier >= 5)
						{
							LogMfc.Debug(DateTime.Now.ToString() + " SendRemotePackToLocalServer)");
						}
						SendRemotePackToLocalServer();
						if (_sendVisualMultiplier >= 5)
						{
							LogMfc.Debug(DateTime.Now.ToString() + " SendRemotePackToLocalServer End)");
						}
						_mediumDataLastTick = DateTime.Now.Ticks;
						if (_sendVisualMultiplier >= 5)
						{
							_sendVisualMultiplier = 0;
						}
						else
						{
							_sendVisualMultiplier++;
						}
					}
					if (!IsRunning)
					{
						break;
					}
					sendOnlineMultiplier = 4;
					// Configuration is requested every ClientRequestInterval seconds.
					// _masterRequestLastTick is updated first, so a failed request also waits a
					// full interval before the next try.
					if (_masterRequestLastTick + 10000000L * ConstMfc.ClientRequestInterval < DateTime.Now.Ticks)
					{
						_masterRequestLastTick = DateTime.Now.Ticks;
						if (_configPack == null && IsRunning)
						{
							_configPack = new ConfigPack(_schema.FunctionBlock.Guid, _schema.ControlSystemGuid);
						}
						if (_configPack != null)
						{
							if (_sendConfigMultipler >= 5)
							{
								LogMfc.Debug(DateTime.Now.ToString() + " SendConfigData");
							}
							using (MemoryTributary stream = new MemoryTributary())
							{
								_configPack.Serialize(_serializerNormal, stream);
								_processDataClient.ProcessType(MessageType.GetConfigData, stream.ToArray(), string.Empty);
							}
							// The cycle counts as a success only when the server answers with
							// ConfigData and ConfigLoadedFunction accepts it. Any other reply
							// blinks the LED.
							if (_processDataClient.ResponseType == MessageType.ConfigData && ProcessConfigurationData())
							{
								_mediumDataLastTick = DateTime.Now.Ticks;
								LastConfigSucceeded = DateTime.Now.Ticks;
								if (_sendConfigMultipler >= 5)
								{
									LogMfc.Debug(DateTime.Now.ToString() + " Config data has been succeeded ");
								}
								if (flag)
								{
									LogMfc.Debug(DateTime.Now.ToString() + " SendNetworkConfigurationData ");
									if (SendNetworkConfigurationData())
									{
										LogMfc.Debug(DateTime.Now.ToString() + " Network config data is Finished...");
										flag = false;
									}
									else
									{
										LogMfc.Debug(DateTime.Now.ToString() + " Network config data failed...");
									}
								}
								LEDReder.SetState(LEDBERT.SERVERCONNECT, state: true);
								_schema.OnServerIsConnected(isConnected: true);
							}
							else
							{
								LogMfc.Debug(DateTime.Now.ToString() + " Config data has been failed");
								LEDReder.StartBlink(LEDBERT.SERVERCONNECT);
								_schema.OnServerIsConnected(isConnected: false);
							}
							// Stop can set _configPack to null from another thread during the
							// request, so it is checked again here.
							if (_configPack != null)
							{
								_configPack.Clear();
							}
							if (_sendConfigMultipler >= 5)
							{
								_sendConfigMultipler = 0;
							}
							else
							{
								_sendConfigMultipler++;
							}
							Thread.Sleep(1);
						}
						_mediumDataLastTick = DateTime.Now.Ticks;
					}
					if (!IsRunning)
					{
						break;
					}
					sendOnlineMultiplier = 5;
					// _requestMaximumTimerTick is 0 after a reset, so this branch runs on the
					// first pass. It is then set to DateTime.MaxValue, and later runs happen only
					// when the client reports Aborted or the schema asks for a full pack.
					if (DateTime.Now.Ticks > _requestMaximumTimerTick || _processDataClient.Aborted || _schema.SendFullVisualizationPack)
					{
						_processDataClient.Aborted = false;
						_requestMaximumTimerTick = DateTime.MaxValue.Ticks;
						SendMaximumRequest();
						// Cleared only after SendMaximumRequest, because that method reads the
						// flag to decide whether to force a full update.
						_schema.SendFullVisualizationPack = false;
						_mediumDataLastTick = DateTime.Now.Ticks;
					}
					else if (_visualMaximumTimerTick + 10000000L * ConstMfc.OnlineVisualInterval < DateTime.Now.Ticks && (_schema.SendVisual2Online || _schema.HasImportantLiveData))
					{
						_visualMaximumTimerTick = DateTime.Now.Ticks;
						if (_sendOnsideMultiplier >= 5)
						{
							LogMfc.Debug(" SendOnlineData");
						}
						if (SendOnlineVisualizationData())
						{
							if (_sendOnsideMultiplier >= 5)
							{
								LogMfc.Debug(" SendOnlineData...");
							}
						}
						else
						{
							LogMfc.Debug(" SendOnlineData (Disconnected)");
							LEDReder.StartBlink(LEDBERT.SERVERCONNECT);
							_schema.OnServerIsConnected(isConnected: false);
						}
						_mediumDataLastTick = DateTime.Now.Ticks;
						if (_sendOnsideMultiplier >= 5)
						{
							_sendOnsideMultiplier = 0;
						}
						else
						{
							_sendOnsideMultiplier++;
						}
						ThreadManager.Wait4Single();
					}
					if (!IsRunning)
					{
						break;
					}
					sendOnlineMultiplier = 6;
					// 432,000,000,000 ticks is 43,200 s, so network status is sent every twelve
					// hours. ResetBackup does not touch this timer, so a restart keeps the
					// twelve-hour schedule.
					if (_addStatusLastTick + 432000000000 < DateTime.Now.Ticks)
					{
						_addStatusLastTick = DateTime.Now.Ticks;
						ThreadManager.Wait4Single();
						LogMfc.Debug(DateTime.Now.ToString() + " AddStatistic...........................");
						if (AddStatus())
						{
							LogMfc.Debug(DateTime.Now.ToString() + " AddStatistic finish...........................");
						}
						else
						{
							LEDReder.StartBlink(LEDBERT.SERVERCONNECT);
							_schema.OnServerIsConnected(isConnected: false);
							LogMfc.Debug(DateTime.Now.ToString() + " Sending statistics (Disconnected)");
						}
						_mediumDataLastTick = DateTime.Now.Ticks;
					}
					if (!IsRunning)
					{
						break;
					}
					Thread.Sleep(250);
				}
				catch (ThreadInterruptedException)
				{
					LogMfc.Debug("DataThreadProcedure is sleeping (from CommClientMfc)");
					isAborted = true;
				}
				catch (ThreadAbortException)
				{
					LogMfc.Debug("DataThreadProcedure is aborted (from CommClientMfc)");
					isAborted = true;
				}
				catch (Exception ex2)
				{
					// Any other exception restarts the process data client and the loop continues.
					// Only an interrupt or an abort ends the thread from here.
					LogMfc.DebugExc("while restart the CommClientMfc.DataThreadProcedure... sendOnlineMultiplier = " + sendOnlineMultiplier, ex2);
					_processDataClient.Stop();
					_processDataClient.Start();
				}
			}
			// After the loop ends, the client is stopped and the timers are reset. A later Start
			// then begins from a clean schedule.
			_processDataClient.Stop();
			ResetTicks();
			if (Trace)
			{
				MsgMfc.SendTraceMessage(_schema, "CommClientMfc.DataThreadProcedure: Thread ended (from CommClientMfc)");
			}
		}

		private bool SendNetworkConfigurationData()
		{
			PointsInformation pointsInformation = new PointsInformation(true);
			// Schemas below version 21 are sent the points information with version 1 set.
			if (_schema != null && _schema.VersionNumber < 21)
			{
				pointsInformation.SetVersion(1);
			}
			byte[] array;
			using (MemoryStream stream = new MemoryStream())
			{
				array = _serializerNormal.Serialize(pointsInformation);
			}
			_processDataClient.ProcessType(MessageType.OnlineSendNetworkConfiguration, array, string.Empty);
			// The send counts as successful only when the server answers Validate.
			return _processDataClient.ResponseType == MessageType.Validate;
		}

		public virtual bool ProcessConfigurationData()
		{
			ThreadManager.Wait4Single();
			try
			{
				// Returns false when the response has one byte or fewer, or when no
				// ConfigLoadedFunction is set. An exception is reported to the schema and also
				// gives false.
				if (_processDataClient.ResponseValue.Length > 1 && ConfigLoadedFunction != null)
				{
					// Responses over 65,000 bytes are wrapped in a MemoryTributary. Smaller ones
					// use a plain MemoryStream over the same array.
					if (_processDataClient.ResponseValue.Length > 65000)
					{
						using (MemoryTributary stream = new MemoryTributary(_processDataClient.ResponseValue))
						{
							return ConfigLoadedFunction(stream);
						}
					}
					using (MemoryStream stream2 = new MemoryStream(_processDataClient.ResponseValue))
					{
						return ConfigLoadedFunction(stream2);
					}
				}
			}
			catch (Exception ex)
			{
				MsgMfc.SendExceptionMessage(_schema, "Internal errors to process configuration data: ", ex);
			}
			return false;
		}

		private bool SendRemotePackToLocalServer()
		{
			return SendRemotePackToLocalServer(_schema.FunctionBlock);
		}

		private bool SendRemotePackToLocalServer(FunctionBlockMfc item)
		{
			ThreadManager.Wait4Single();
			SerializeMfc serializer = new SerializeMfc(true);
			// Children are visited only when this block's remote pack was accepted. A failing
			// child marks the result false, but its siblings are still sent.
			bool flag = item.Packs.RemoteDataPack.SendToDataClient(MessageType.DataSnapshot, serializer, _processDataClient, string.Empty, null);
			if (flag)
			{
				for (int i = 0; i < item.FunctionBlockList.Count; i++)
				{
					FunctionBlockMfc item2 = item.FunctionBlockList.Values[i];
					if (!SendRemotePackToLocalServer(item2))
					{
						flag = false;
					}
					ThreadManager.Wait4Single();
				}
			}
			return flag;
		}

		private bool AddStatus()
		{
			try
			{
				// Reads the current network configuration from the NetworkManager and sends it as
				// AddPointsNetworkConfiguration. Only a Validate reply counts as success, and
				// exceptions are logged and give false.
				Lorralor.Assemble.Model.Common.NetworkConfiguration networkConfiguration = NetworkManager.ReadConfig();
				byte[] array;
				MemoryStream memoryStream = new MemoryStream();
				try
				{
					array = _serializerNormal.Serialize(networkConfiguration);
				}
				finally
				{
					((IDisposable)memoryStream)?.Dispose();
				}
				_processDataClient.ProcessType(MessageType.AddPointsNetworkConfiguration, array, string.Empty);
				return _processDataClient.ResponseType == MessageType.Validate;
			}
			catch (Exception ex)
			{
				LogMfc.Debug("Can not add a network configuration: " + ex.Message);
			}
			return false;
		}

		private void SendHistoryData()
		{
			SendHistoryData(_schema.FunctionBlock);
		}

		private void SendHistoryData(FunctionBlockMfc item)
		{
			if (item.Schema.Trace)
			{
				LogMfc.Debug("SendHistoryData: Begin(" + item.Name);
			}
			bool flag = item.Packs.OnlineHistoryPack.SendToDataClient(MessageType.HistorySnapshot, _serializerNormal, _processDataClient, string.Empty, null);
			// Cleared whether or not the send succeeded. Children are sent only when this block's
			// history was accepted, and no result is passed back to the caller.
			item.Packs.OnlineHistoryPack.FullInitialPack = false;
			if (flag)
			{
				for (int i = 0; i < item.FunctionBlockList.Count; i++)
				{
					FunctionBlockMfc item2 = item.FunctionBlockList.Values[i];
					SendHistoryData(item2);
				}
			}
		}

		private void SendMaximumRequest()
		{
			long num = _hardDataLastTick;
			// A full update runs only when the last one is more than ten minutes old or a full
			// pack is requested. When called more often, the method does nothing.
			if (num < DateTime.Now.AddMinutes(-10.0).Ticks || _schema.SendFullVisualizationPack)
			{
				_hardDataLastTick = DateTime.Now.Ticks;
				LogMfc.Debug("SendMaximumRequest: Full system update");
				SerializeMfc serializer = new SerializeMfc(true);
				if (_schema.SendVisualizationDataOnline(_processDataClient, Trace, serializer))
				{
					LogMfc.Debug("SendMaximumRequest: End");
					return;
				}
				// Zeroing the timestamp makes the next trigger retry the full update instead of
				// waiting ten minutes.
				_hardDataLastTick = 0L;
				LogMfc.Debug("SendMaximumRequest: Connection is lost");
			}
		}

		public bool SendOnlineVisualizationData()
		{
			SerializeMfc serializer = new SerializeMfc(true);
			bool result = _schema.Packs.OnlineVisualizationPack.SendToDataClient(MessageType.OnlineData, serializer, _processDataClient, string.Empty, null);
			// The function block tree is sent even when the schema-level pack failed. The result
			// is true only if every send succeeded.
			if (!SendOnlineVisualizationDataFunctionBlocks(_schema.FunctionBlock))
			{
				result = false;
			}
			return result;
		}

		private bool SendOnlineVisualizationDataFunctionBlocks(FunctionBlockMfc item)
		{
			// Each block refreshes its visualization data with GetVisualOnline before its pack is
			// serialized. All children are visited regardless of earlier failures.
			item.GetVisualOnline();
			SerializeMfc serializer = new SerializeMfc(true);
			bool result = item.Packs.OnlineVisualizationPack.SendToDataClient(MessageType.OnlineData, serializer, _processDataClient, string.Empty, null);
			for (int i = 0; i < item.FunctionBlockList.Count; i++)
			{
				FunctionBlockMfc item2 = item.FunctionBlockList.Values[i];
				if (!SendOnlineVisualizationDataFunctionBlocks(item2))
				{
					result = false;
				}
			}
			return result;
		}

		public bool SendMessageData()
		{
			MessagePack onlineMessagePack = _schema.Packs.OnlineMessagePack;
			// The schema-level pack goes first, then every function block in the tree. One failure
			// makes the result false but does not stop the rest.
			bool result = SendMessageData(onlineMessagePack);
			if (!SendMessageData(_schema.FunctionBlock))
			{
				result = false;
			}
			return result;
		}

		public bool SendMultiMessageData()
		{
			MultiMessagePack onlineMultiMessagePack = _schema.Packs.OnlineMultiMessagePack;
			bool result = SendMessageData(onlineMultiMessagePack);
			if (!SendMultiMessageData(_schema.FunctionBlock))
			{
				result = false;
			}
			return result;
		}

		private bool SendMessageData(FunctionBlockMfc functionBlock)
		{
			bool result = SendMessageData(functionBlock.Packs.OnlineMessagePack);
			// Walks the whole subtree depth first. Any failing node makes the result false.
			for (int i = 0; i < functionBlock.FunctionBlockList.Count; i++)
			{
				FunctionBlockMfc item = functionBlock.FunctionBlockList.Values[i];
				if (!SendMessageData(item))
				{
					result = false;
				}
			}
			return result;
		}

		private bool SendMultiMessageData(FunctionBlockMfc functionBlock)
		{
			bool result = SendMessageData(functionBlock.Packs.OnlineMultiMessagePack);
			for (int i = 0; i < functionBlock.FunctionBlockList.Count; i++)
			{
				FunctionBlockMfc item = functionBlock.FunctionBlockList.Values[i];
				if (!SendMultiMessageData(item))
				{
					result = false;
				}
			}
			return result;
		}

		private bool SendMessageData(MessagePack pack)
		{
			// An empty pack returns true without contacting the server. Otherwise, a Validate
			// reply commits the serialized entries and any other reply calls SerializeRollback.
			if (pack.Count > 0)
			{
				SerializeMfc serializer = new SerializeMfc(true);
				byte[] array = pack.SerializeBegin(serializer);
				_processDataClient.ProcessType(MessageType.OnlineMessage, array, string.Empty);
				if (_processDataClient.ResponseType == MessageType.Validate)
				{
					pack.SerializeCommit();
					return true;
				}
				pack.SerializeRollback();
				return false;
			}
			return true;
		}

		private bool SendMessageData(MultiMessagePack pack)
		{
			// Same begin, commit and rollback sequence as the single-message overload, sent as
			// OnlineMultiMessage.
			if (pack.Count > 0)
			{
				SerializeMfc serializer = new SerializeMfc(true);
				byte[] array = pack.SerializeBegin(serializer);
				_processDataClient.ProcessType(MessageType.OnlineMultiMessage, array, string.Empty);
				if (_processDataClient.ResponseType == MessageType.Validate)
				{
					pack.SerializeCommit();
					return true;
				}
				pack.SerializeRollback();
				return false;
			}
			return true;
		}

		public void ResetTicks()
		{
			ResetBackup();
			// Setting this to 0 makes the data thread run the maximum request on its next pass.
			_requestMaximumTimerTick = 0L;
		}

		private void ResetBackup()
		{
			_pointsNetworkTimerLastTick = 0L;
			_visualTimerLastTick = 0L;
			_visualMaximumTimerTick = 0L;
			_hardDataLastTick = 0L;
			_mediumDataLastTick = 0L;
			// Set to now rather than 0, so the first configuration request comes one
			// ClientRequestInterval after a reset. The other timers are zeroed and fire at once.
			_masterRequestLastTick = DateTime.Now.Ticks;
			LastConfigSucceeded = DateTime.Now.Ticks;
			StartConfigSucceeded = LastConfigSucceeded;
		}
	}
}
