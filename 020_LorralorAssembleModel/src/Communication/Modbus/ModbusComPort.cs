using System;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using System.Timers;
using Lorralor.Assemble.Model.Compatibility;
using System.Threading;
using Lorralor.Assemble.Model.Communication.Interfaces;
using System.IO.Ports;

namespace Lorralor.Assemble.Model.Communication.Modbus
{
	public class ModbusComPort : IComPortMfc
	{
		public ModbusComPort()
		{

		}

		protected ConnectModbusBase _modbus;

		/// <summary>
		/// The Modbus connection, for the mailboxes of the terminals behind it.
		/// </summary>
		internal ConnectModbusBase ModbusConnection => _modbus;

		private ConnectionTypes _connectionType;

		protected long _nextConnectTicks;

		protected int _connectRetries;

		public bool DisconnectAtTimeout = true;

		public ConnectionTypes ConnectionType
		{
			get
			{
				return _connectionType;
			}
			set
			{
				_connectionType = value;
			}
		}

		protected CommunicationInterface _connectInfo;

		private bool _trace;

		public virtual bool Trace
		{
			get
			{
				return _trace;
			}
			set
			{
				_trace = value;
			}
		}

		private bool _reconnected;

		public bool Reconnected
		{
			get
			{
				return _reconnected;
			}
			set
			{
				_reconnected = value;
			}
		}

		public void SetManualRTS(bool value)
		{
			// The type test already rules out null, so the null check adds nothing. Only RTU links
			// have an RTS line to drive.
			if (_modbus is ConnectModbusRTU && _modbus != null)
			{
				((ConnectModbusRTU)_modbus).ManualRTS = value;
			}
		}

		public virtual ResultInfo Connect()
		{
			return Connect(ConnectInfo);
		}

		public ResultInfo Connect(CommunicationInterface oConnectInfo)
		{
			_connectInfo = oConnectInfo;
			LogMfc.Debug("modbus connect  try to connect to PLC " + _connectInfo.DetailName);
			return OpenConnection(log: false);
		}

		private static readonly int[] RetryDelaySeconds = new int[4]
		{
			10,
			20,
			40,
			60
		};

		public int ConnectRetries
		{
			get
			{
				return _connectRetries;
			}
		}

		protected void ConnectFailed(Exception exc, string connectionInfo)
		{
			// Back-off tier from the retry count: 0-1 gives 10 s, 2-10 gives 20 s, 11-80 gives 40
			// s, above 80 gives 60 s. Worked example: the sixth failure has _connectRetries = 5,
			// so index 1 gives a 20 s wait.
			int delayIndex = ((_connectRetries > 80) ? 3 : ((_connectRetries > 10) ? 2 : ((_connectRetries <= 1) ? 0 : 1)));
			// The counter stops rising once it passes 80, so it cannot overflow during an outage
			// that never ends, and the delay stays at 60 s.
			if (delayIndex < 3)
			{
				_connectRetries++;
			}
			// One tick is 100 ns, so 10,000,000 ticks make one second. Example: index 2 sets the
			// next try 400,000,000 ticks (40 s) from now.
			_nextConnectTicks = DateTime.UtcNow.Ticks + 10000000L * RetryDelaySeconds[delayIndex];
		}

		private ResultInfo OpenConnection(bool log)
		{
			string text = string.Empty;
			ConnectionTypes connectionTypes = ConnectionType;
			try
			{
				if (_connectInfo != null)
				{
					int sendTimeout = _connectInfo.GetIntSetting(InterfaceSettingIndex.SendTimeout);
					int receiveTimeout = _connectInfo.GetIntSetting(InterfaceSettingIndex.ReceiveTimeout);
					// Any previous link is dropped before a new transport object replaces the
					// reference. Otherwise an open socket or COM port would be left behind with
					// nothing pointing to it.
					if (_modbus != null)
					{
						_modbus.Disconnect();
					}
					connectionTypes = ConnectionType;
					switch (connectionTypes)
					{
					case ConnectionTypes.TCP:
					{
						string ip = _connectInfo.GetStringSetting(InterfaceSettingIndex.IP);
						// 502 is the standard Modbus TCP port. It is used only when the setting is
						// absent.
						int tcpPort = 502;
						if (_connectInfo.Settings.ContainsKey((byte)InterfaceSettingIndex.Port))
						{
							tcpPort = _connectInfo.GetIntSetting(InterfaceSettingIndex.Port);
						}
						text = ip + " " + tcpPort;
						_modbus = new ConnectModbusTCP(ConnectInfo, ip, tcpPort, sendTimeout, receiveTimeout);
						ConnectModbusTCP connectModbusTCP = (ConnectModbusTCP)_modbus;
						connectModbusTCP.HandleTimeout = DisconnectAtTimeout;
						connectModbusTCP.ReconnectBeforeIO = false;
						break;
					}
					case ConnectionTypes.RTU:
					{
						string comPort = _connectInfo.GetStringSetting(InterfaceSettingIndex.COM);
						// Stop bits default to One when the setting is absent. If it is present,
						// it must name a StopBits member, case-insensitive, or Enum.Parse throws
						// and the connect counts as failed.
						StopBits stopBits = ((!_connectInfo.Settings.ContainsKey((byte)InterfaceSettingIndex.StopBits)) ? StopBits.One : ((StopBits)Enum.Parse(typeof(StopBits), _connectInfo.GetStringSetting(InterfaceSettingIndex.StopBits), ignoreCase: true)));
						int baudRate = _connectInfo.GetIntSetting(InterfaceSettingIndex.BaudRate, 9600);
						// Parity has no default, so a missing or unparsable value throws and goes
						// through ConnectFailed.
						Parity parity = (Parity)Enum.Parse(typeof(Parity), _connectInfo.GetStringSetting(InterfaceSettingIndex.Parity), ignoreCase: true);
						int dataBits = _connectInfo.GetIntSetting(InterfaceSettingIndex.DataBits, 8);
						int sleepTime = _connectInfo.GetIntSetting(InterfaceSettingIndex.SleepTime, 5);
						text = comPort + " " + baudRate + " " + parity;
						_modbus = new ConnectModbusRTU(ConnectInfo, comPort, baudRate, dataBits, stopBits, parity, sleepTime, sendTimeout, receiveTimeout);
						if (_connectInfo.Schema != null && _connectInfo.Schema.ModbusSlaveManualRTS)
						{
							((ConnectModbusRTU)_modbus).ManualRTS = true;
						}
						break;
					}
					default:
						return new ResultInfo(SystemMessageId.ComPortMissing, new string[1] { "ComPort" }, stop: true);
					}
					if (log)
					{
						LogMfc.Debug("Connect to " + ConnectionType.ToString() + " " + text + " Try #" + _connectRetries);
					}
					_modbus.Connect();
					// The result depends on the link being open after Connect, not just on Connect
					// not throwing. A silent failure still leaves Reconnected false.
					Reconnected = _modbus.IsOpen();
					if (Reconnected)
					{
						if (Trace)
						{
							MsgMfc.SendTraceMessage(GlobalsMfc.Schema, "Connect to " + ConnectionType.ToString() + " " + text + " OK. Try #" + _connectRetries);
						}
						// After a success the retry window is moved one minute ahead and the
						// counter is reset, so the next failure starts again at the shortest
						// delay.
						_nextConnectTicks = DateTime.UtcNow.AddMinutes(1.0).Ticks;
						_connectRetries = 0;
						if (log)
						{
							LogMfc.Debug("Connect to " + _connectInfo.DetailName + " connected. try to start ");
						}
						Start();
					}
					if (log)
					{
						LogMfc.Debug("Connect to " + ConnectionType.ToString() + " " + text + " OK");
					}
				}
				else
				{
					return new ResultInfo(SystemMessageId.ComPortMissing, new string[1] { "Connect Type" }, stop: true);
				}
			}
			catch (TimeoutException exc)
			{
				ConnectFailed(exc, text);
				return new ResultInfo(SystemMessageId.ComPortMissing, new string[1] { "Connect Timeout Try=#" + _connectRetries + " '" + text + "' \t\t" + exc.Message + "\t\t" }, stop: true);
			}
			catch (Exception ex)
			{
				ConnectFailed(ex, text);
				MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, "Connect to " + ConnectionType.ToString() + " " + text + " FAILED. Try #" + _connectRetries + "\t\t" + ex.Message, ex);
				return new ResultInfo(SystemMessageId.ComPortMissing, new string[1] { "Connect" }, stop: true);
			}
			return ResultInfo.OK;
		}

		protected virtual void Start()
		{
			LogMfc.Debug("modbus :connect to cp" + _connectInfo.DetailName);
		}

		protected virtual void Stop()
		{
			LogMfc.Debug("modbus: Disconnecing" + _connectInfo.DetailName);
		}

		public bool IsConnected
		{
			get
			{
				if (_modbus != null)
				{
					return _modbus.IsOpen();
				}
				return false;
			}
		}

		public virtual ResultInfo Disconnect()
		{
			LogMfc.Debug("modbus: disconnecting COM " + _connectInfo.DetailName + " Closing port");
			CloseConnection(log: false);
			return ResultInfo.OK;
		}

		private void CloseConnection(bool log)
		{
			if (_modbus != null)
			{
				if (log)
				{
					LogMfc.Debug("Disconnecting from " + _connectInfo.DetailName + " closing");
				}
				_modbus.Disconnect();
			}
			if (log)
			{
				LogMfc.Debug("Disconnecting from " + _connectInfo.DetailName + " closed");
			}
		}

		public virtual ResultInfo ReConnect()
		{
			ResultInfo result;
			try
			{
				if (!IsConnected)
				{
					// While the back-off window set by ConnectFailed is open, the attempt is
					// skipped and no socket or serial port is touched.
					if (DateTime.UtcNow.Ticks < _nextConnectTicks)
					{
						return new ResultInfo(SystemMessageId.ConnectSkipped, new string[1] { _connectInfo.DetailName }, stop: true);
					}
					LogMfc.Debug("Re Start modbus connect " + _connectInfo.DetailName);
					try
					{
						// The old link is closed on a best-effort basis. A failure while closing
						// must not stop the fresh open that follows.
						CloseConnection(log: true);
					}
					catch
					{
					}
					result = OpenConnection(log: true);
				}
				else
				{
					result = ResultInfo.OK;
				}
			}
			catch (Exception exc)
			{
				result = new ResultInfo(exc, new string[1] { "Reconnect,Name=" + _connectInfo.DetailName });
			}
			return result;
		}

		public CommunicationInterface ConnectInfo
		{
			get
			{
				return _connectInfo;
			}
			set
			{
				_connectInfo = value;
			}
		}

		public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
		{
			ResultInfo result = ResultInfo.OK;
			try
			{
				if (oConnectInfo != null)
				{
					_connectInfo = oConnectInfo;
					LogMfc.Debug("Can connect to " + _connectInfo.DetailName + " closing");
					CloseConnection(log: true);
					LogMfc.Debug("Can connect to " + _connectInfo.DetailName + " closed");
					result = ResultInfo.Add(result, OpenConnection(log: true));
				}
				else
				{
					result = new ResultInfo(SystemMessageId.CantConnect, new string[1] { "ComCan" }, stop: true);
				}
			}
			catch (Exception exc)
			{
				// If oConnectInfo were null the method would already be in the else branch, so
				// here the name can be read.
				result = ResultInfo.Add(result, new ResultInfo(exc, new string[1] { "Cannot Connect " + oConnectInfo.DetailName }));
			}
			return result;
		}

		public virtual ResultInfo InitializeModul(AnyModulMfc modul)
		{
			return ResultInfo.OK;
		}

		public virtual ResultInfo UnInitializeModul(AnyModulMfc modul)
		{
			return ResultInfo.OK;
		}

		public virtual ResultInfo SetPortValue(BasicPortBaseMfc port)
		{
			return SetPortValue(port, port.Current);
		}

		public virtual ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
		{
			try
			{
				IModbusPortConfig modbusPortConfig = (IModbusPortConfig)port;
				int itemIndex = 0;
				if (port is ModbusPortMfc)
				{
					// Connector IDs start at 32 for ModbusPortMfc, so ConID 32 maps to item 0.
					// Other port types always use item 0.
					itemIndex = connector.ConID - 32;
				}
				ModbusPortConfigItem modbusPortConfigItem = modbusPortConfig.ModbusConfig.Items[itemIndex];
				if ((int)modbusPortConfigItem.FunctionWrite > 0)
				{
					if (modbusPortConfigItem.MultiConfigs.Count > 0)
					{
						ushort[] values = new ushort[modbusPortConfigItem.MultiConfigs.Count];
						for (ushort index = 0; index < modbusPortConfigItem.MultiConfigs.Count; index++)
						{
							ModbusPortConfigItem subConfig = modbusPortConfigItem.MultiConfigs[index];
							PortConnector assignedConnector = subConfig.AssignedConnector;
							// Sub-items with no value keep 0 in the array, so the whole block is
							// still written in one request.
							if (assignedConnector.Value.HasValue)
							{
								double modbusValue = ConvertDoubleNToModbusValue(assignedConnector.Value, subConfig, assignedConnector, port);
								ushort registerValue;
								if (modbusValue < 0.0)
								{
									// Negative values are cast through short so the
									// two's-complement bit pattern lands in the register. Example:
									// -5 becomes 0xFFFB (65531) instead of an undefined unsigned
									// cast.
									registerValue = (ushort)(short)modbusValue;
								}
								else
								{
									registerValue = (ushort)modbusValue;
								}
								values[index] = registerValue;
							}
						}
						// The per-interface lock serialises requests on the shared bus, so a
						// request and its reply are not interleaved with another port's traffic.
						MonitorExt.Enter2(ConnectInfo.LockObject, port);
						try
						{
							try
							{
								if (_modbus.WriteMultiRegister((byte)port.Modul.Address, modbusPortConfigItem.RegisterID, values, port.Trace))
								{
									// Pending sub-configs are cleared only after a successful
									// block write. After a failure they stay and are sent again on
									// the next call.
									modbusPortConfigItem.MultiConfigs.Clear();
									return ResultInfo.OK;
								}
							}
							catch (TimeoutException)
							{
								LogMfc.Debug(string.Format("SetPortValue Addr {0},Name {1} Timeoutcommand [{2},{3},{4}] ", port.Modul.Address, modbusPortConfigItem.Name, modbusPortConfigItem.RegisterID, modbusPortConfigItem.FunctionWrite, ConnectInfo.Name));
							}
							catch (Exception)
							{
							}
						}
						finally
						{
							MonitorExt.Exit2(ConnectInfo.LockObject, port);
						}
						return new ResultInfo(SystemMessageId.ComPortCommandError, new string[1] { "register: " + modbusPortConfigItem.RegisterID + " Addr: " + port.Modul.Address + " ,Name:" + ConnectInfo.Name }, stop: true);
					}
					if (connector.Value.HasValue)
					{
						double modbusValue = ConvertDoubleNToModbusValue(connector.Value, modbusPortConfigItem, connector, port);
						MonitorExt.Enter2(ConnectInfo.LockObject, port);
						try
						{
							try
							{
								if (_modbus.Write((byte)port.Modul.Address, modbusPortConfigItem, modbusValue, port.Trace))
								{
									if (port != null)
									{
										// The pin records the raw scaled register value, not the
										// engineering value the caller supplied.
										port.Current.PinValue = new DoubleN(modbusValue);
									}
									return ResultInfo.OK;
								}
							}
							catch (TimeoutException)
							{
								LogMfc.Debug(string.Format("SetPortValue Addr {0},Name {1} Timeoutcommand [{2},{3},{4}] ", port.Modul.Address, modbusPortConfigItem.Name, modbusPortConfigItem.RegisterID, modbusPortConfigItem.FunctionWrite, ConnectInfo.Name));
							}
							catch (Exception)
							{
							}
						}
						finally
						{
							MonitorExt.Exit2(ConnectInfo.LockObject, port);
						}
						return new ResultInfo(SystemMessageId.ComPortCommandError, new string[1] { "register: " + modbusPortConfigItem.RegisterID + " Addr: " + port.Modul.Address + " ,Name:" + ConnectInfo.Name }, stop: true);
					}
				}
				return ResultInfo.OK;
			}
			catch (Exception exc)
			{
				return new ResultInfo(exc, new string[1] { "SetPortValue Unhandled Exception Name:" + ConnectInfo.Name });
			}
		}

		public virtual ResultInfo GetPortValue(BasicPortBaseMfc port)
		{
			return GetPortValue(port, port.Current);
		}

		public virtual ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
		{
			try
			{
				IModbusPortConfig modbusPortConfig = (IModbusPortConfig)port;
				int itemIndex = 0;
				ModbusPortConfigItem modbusPortConfigItem = null;
				itemIndex = connector.ConID - 32;
				if (port is ModbusPortMfc)
				{
					// ModbusPortMfc connectors carry their own config item, so itemIndex is used
					// only for other port types.
					modbusPortConfigItem = ((ModbusPortMfc.ModbusPortConnector)connector).Config;
				}
				else
				{
					modbusPortConfigItem = modbusPortConfig.ModbusConfig.Items[itemIndex];
				}
				if ((int)modbusPortConfigItem.FunctionRead > 0)
				{
					try
					{
						if (modbusPortConfigItem.MultiConfigs.Count > 0)
						{
							int count;
							DoubleN[] values;
							MonitorExt.Enter2(ConnectInfo.LockObject, port);
							try
							{
								values = _modbus.ReadMulti((byte)port.Modul.Address, modbusPortConfigItem, port.Trace);
								count = values.Length;
								// The read may return more registers than there are sub-configs.
								// Only the overlapping part is applied, so the loop never indexes
								// past MultiConfigs.
								if (count > modbusPortConfigItem.MultiConfigs.Count)
								{
									count = modbusPortConfigItem.MultiConfigs.Count;
								}
							}
							finally
							{
								MonitorExt.Exit2(ConnectInfo.LockObject, port);
							}
							for (ushort index = 0; index < count; index++)
							{
								ModbusPortConfigItem subConfig = modbusPortConfigItem.MultiConfigs[index];
								PortConnector assignedConnector = subConfig.AssignedConnector;
								DoubleN modbusValue = values[index];
								ApplyReadValue(modbusValue, subConfig, assignedConnector, port, null);
							}
						}
						else
						{
							MonitorExt.Enter2(ConnectInfo.LockObject, port);
							try
							{
								DoubleN read = _modbus.Read((byte)port.Modul.Address, modbusPortConfigItem, port.Trace);
								// Calibration is applied only to single reads. Multi-register
								// reads pass null, so their sub-values are never offset.
								DoubleN kalibri = port.GetKalibri();
								ApplyReadValue(read, modbusPortConfigItem, connector, port, kalibri);
							}
							finally
							{
								MonitorExt.Exit2(ConnectInfo.LockObject, port);
							}
						}
						return ResultInfo.OK;
					}
					catch (TimeoutException)
					{
						LogMfc.Debug(string.Format("GetPortValue Addr {0},Name {1} Timeoutcommand [{2},{3}]", port.Modul.Address, modbusPortConfigItem.Name, modbusPortConfigItem.RegisterID, modbusPortConfigItem.FunctionRead));
						// Values are marked as failed only after more than two connect retries. A
						// single timeout keeps the last good value.
						if (ConnectRetries > 2)
						{
							connector.SetValueFromPin(DoubleN.GetNull(NullReasons.Error), true);
						}
						return new ResultInfo(SystemMessageId.ComPortCommandError, new string[1] { "Timeoutcommand, register: " + modbusPortConfigItem.RegisterID + " Addr: " + port.Modul.Address }, stop: true);
					}
					catch (CRCException)
					{
						LogMfc.Debug(string.Format("GetPortValue Addr {0},Name {1} Timeouterror [{2},{3}]", port.Modul.Address, modbusPortConfigItem.Name, modbusPortConfigItem.RegisterID, modbusPortConfigItem.FunctionRead));
						if (ConnectRetries > 2)
						{
							connector.SetValueFromPin(DoubleN.GetNull(NullReasons.Error), true);
						}
						return new ResultInfo(SystemMessageId.ComPortCommandError, new string[1] { "crcerror, register: " + modbusPortConfigItem.RegisterID + " Addr: " + port.Modul.Address }, stop: true);
					}
				}
				if (port.Trace)
				{
					LogMfc.Debug("GetPortValue Setting null RegType=0");
				}
				return ResultInfo.OK;
			}
			catch (Exception exc)
			{
				return new ResultInfo(exc, new string[1] { "GetPortValue Unhandled Exception" });
			}
		}

		private void ApplyReadValue(DoubleN modbusValue, ModbusPortConfigItem mbconfig, PortConnector conn, BasicPortBaseMfc port, DoubleN kalibri)
		{
			DoubleN doubleN = ConvertModbusValueToDoubleN(modbusValue, mbconfig, conn, port);
			if (port.Trace)
			{
				LogMfc.Debug(string.Format("GetPortValueofConnector Addr {0},Reg {1} F{2}  Value {3} min {4} max {5} converted {6} ", port.Modul.Address, mbconfig.RegisterID, mbconfig.FunctionRead, modbusValue, conn.Min, conn.Max, doubleN));
			}
			// The calibration offset is added after the divisor scaling, in engineering units, and
			// before the range check.
			if (kalibri != null && kalibri.HasValue)
			{
				doubleN += kalibri.Value;
			}
			// An out-of-range value is not clamped. It becomes null with RangeViolation, so
			// consumers see that the reading is invalid.
			if (doubleN > conn.Max || doubleN < conn.Min)
			{
				conn.SetValueFromPin(DoubleN.GetNull(NullReasons.OutOfRange), port.ReadBeforeWrite);
			}
			else
			{
				conn.SetValueFromPin(doubleN, port.ReadBeforeWrite, true);
			}
		}

		public ResultInfo Initialize(SchemaMfc schema)
		{
			LogMfc.Debug(string.Format("Modbus initialize {0}", cb.xi()));
			LogMfc.Debug(string.Format("Modbus {0} {1}", cb.gqw(), cb.xj()));
			string comPort = _connectInfo.GetStringSetting(InterfaceSettingIndex.COM);
			try
			{
				// A failure while creating indexes is only logged, and Initialize still reports
				// OK.
				CreateIndexes(_connectInfo);
			}
			catch (Exception ex)
			{
				LogMfc.Debug("Initialize CreateIndexes failed " + comPort + " : " + ex.Message);
			}
			return ResultInfo.OK;
		}

		public virtual void CreateIndexes(CommunicationInterface interf)
		{
		}

		protected virtual double ConvertDoubleNToModbusValue(DoubleN value, ModbusPortConfigItem config, PortConnector connector, BasicPortBaseMfc port)
		{
			// Engineering value times Divisor gives the register value. Example: 12.3 with Divisor
			// 10 gives 123. The read path divides by the same Divisor.
			return value.Value * config.Divisor;
		}

		protected virtual double ConvertDoubleNToModbusValue(DoubleN value, PortConnector connector)
		{
			switch (connector.ValueType)
			{
			case PortConnectorValueTypes.Number:
				// Example: 1.25 with 2 decimal places becomes 125.
				return value.Value * Math.Pow(10.0, connector.DecimalPlaces);
			case PortConnectorValueTypes.Boolean:
				if (value > 0.0)
				{
					return 1.0;
				}
				return 0.0;
			default:
				return value.Value;
			}
		}

		protected virtual DoubleN ConvertModbusValueToDoubleN(DoubleN value, ModbusPortConfigItem config, PortConnector connector, BasicPortBaseMfc port)
		{
			return value / (double)config.Divisor;
		}

		protected virtual DoubleN ConvertModbusValueToDoubleN(DoubleN value, PortConnector connector)
		{
			switch (connector.ValueType)
			{
			case PortConnectorValueTypes.Number:
				return value / Math.Pow(10.0, connector.DecimalPlaces);
			case PortConnectorValueTypes.Boolean:
				if (value > 0.0)
				{
					// A true register reads back as 100, not 1. Writing sends 1 for any value
					// above zero.
					return 100.0;
				}
				return 0.0;
			default:
				return value;
			}
		}

		public virtual ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress)
		{
			throw new NotSupportedException();
		}

		public virtual ResultInfo ResetModul(ulong iAddress)
		{
			throw new NotSupportedException();
		}

		public virtual ResultInfo GetModulType(int timeout, ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
		{
			throw new NotSupportedException();
		}

		public virtual ResultInfo GetFirstModulType(int timeout, out ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
		{
			throw new NotSupportedException();
		}

		public virtual string[] GetAllModules()
		{
			// This returns one empty slot for each address 1 to 125, the Modbus unicast slave
			// range.
			return new string[125];
		}

		public virtual ResultInfo SetPortConfig(BasicPortBaseMfc port)
		{
			try
			{
				if (port.PortType == PortTypes.WagoRBG)
				{
					_ = ((IModbusPortConfig)port).ModbusConfig.Items[0];
					DoubleN doubleN = _modbus.Read((byte)port.Modul.Address, 12, ReadFunctions.F4_Read_Input_Registers, 1, port.Trace);
					// The value read from input register 12 is XORed with a fixed mask. The result
					// is written to register 38, and that write decides the outcome.
					int code = (int)doubleN.Value ^ 0xAFDE;
					bool writeOK;
					return _modbus.WriteRegister((byte)port.Modul.Address, 38, (ushort)code, port.Trace, out writeOK) ? ResultInfo.OK : new ResultInfo(SystemMessageId.InitializePortError, new string[1] { "InitializePort1" });
				}
			}
			catch (Exception)
			{
				return new ResultInfo(SystemMessageId.InitializePortError, new string[1] { "InitializePort1" });
			}
			return ResultInfo.OK;
		}

		public virtual ResultInfo GetPortConfig(BasicPortBaseMfc port)
		{
			return ResultInfo.OK;
		}

		public virtual ResultInfo SetPortMode(KombiPortBaseMfc port)
		{
			return ResultInfo.OK;
		}

		public virtual ResultInfo GetPortMode(KombiPortBaseMfc port)
		{
			return ResultInfo.OK;
		}
	}
}
