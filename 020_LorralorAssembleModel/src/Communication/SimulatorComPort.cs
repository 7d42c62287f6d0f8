/*
 * Stands in for a module communication port without hardware: connecting succeeds whenever
 * connection info is set, the port always reports connected, and reads return random values inside
 * each connector's range. Start and Stop are empty virtual hooks that subclasses can fill; Connect
 * calls Start and Disconnect calls Stop. Writes, configuration and mode calls return OK without
 * doing anything, while address change, reset and module type queries throw
 * NotImplementedException. Because ReConnect always yields OK, GetPortValue and SetPortValue
 * always take their success branch.
 */
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication
{
	public class SimulatorComPort : IComPortMfc
	{
		protected CommunicationInterface _connectInfo;

		private bool _bTracing = false;

		private Random random = new Random();

		public bool Trace
		{
			get
			{
				return _bTracing;
			}
			set
			{
				_bTracing = value;
			}
		}

		public ResultInfo Connect()
		{
			// Reuses the current ConnectInfo, so it must be set first or the result is
			// ComPortMissing.
			return Connect(ConnectInfo);
		}

		public ResultInfo Connect(CommunicationInterface oConnectInfo)
		{
			_connectInfo = oConnectInfo;
			return openWithExceptions();
		}

		/// <summary>
		/// Missing info and a TimeoutException from Start both give ComPortMissing with stop set;
		/// any other exception is also reported to the global schema first.
		/// </summary>
		private ResultInfo openWithExceptions()
		{
			try
			{
				if (_connectInfo == null)
				{
					return new ResultInfo(SystemMessageId.ComPortMissing, new string[1] { "GPS-UNKNOWN COMMUNICATION" }, stop: true);
				}
				Start();
			}
			catch (TimeoutException)
			{
				return new ResultInfo(SystemMessageId.ComPortMissing, new string[1] { "GPS-UNKNOWN COMMUNICATION" }, stop: true);
			}
			catch (Exception ex)
			{
				MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, "Could not connect to simulator port " + ConnectInfo?.ToString() + " " + ex.Message, ex);
				return new ResultInfo(SystemMessageId.ComPortMissing, new string[1] { "GPS-UNKNOWN COMMUNICATION" }, stop: true);
			}
			return ResultInfo.OK;
		}

		protected virtual void Start()
		{
		}

		protected virtual void Stop()
		{
		}

		public ResultInfo Disconnect()
		{
			Stop();
			return ResultInfo.OK;
		}

		/// <summary>
		/// Constant true, even before Connect.
		/// </summary>
		public bool IsConnected => true;

		public ResultInfo ReConnect()
		{
			// The assignment cannot throw, so the result is always ResultInfo.OK.
			ResultInfo r = null;
			try
			{
				r = ResultInfo.OK;
			}
			catch (Exception e)
			{
				r = ResultInfo.Add(r, new ResultInfo(e, new string[1] { "Could not reconnect due to " + _connectInfo?.ToString() }));
			}
			return r;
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

		/// <summary>
		/// Stores the new info, then runs Stop and Start through Disconnect and openWithExceptions,
		/// merging both results; null info yields CantConnect with stop set.
		/// </summary>
		public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
		{
			ResultInfo resultInfo = ResultInfo.OK;
			try
			{
				if (oConnectInfo != null)
				{
					_connectInfo = oConnectInfo;
					resultInfo = ResultInfo.Add(resultInfo, Disconnect());
					resultInfo = ResultInfo.Add(resultInfo, openWithExceptions());
				}
				else
				{
					resultInfo = new ResultInfo(SystemMessageId.CantConnect, new string[1] { "GPS cant connect if CommunicationInterface is null" }, stop: true);
				}
			}
			catch (Exception e)
			{
				resultInfo = ResultInfo.Add(resultInfo, new ResultInfo(e, new string[1] { "Could not 'canconnect' due to " + oConnectInfo.DetailName }));
			}
			return resultInfo;
		}

		public virtual ResultInfo InitializeModul(AnyModulMfc modul)
		{
			return ResultInfo.OK;
		}

		public ResultInfo UnInitializeModul(AnyModulMfc modul)
		{
			return ResultInfo.OK;
		}

		public virtual ResultInfo SetPortValue(BasicPortBaseMfc port)
		{
			// Uses the port's Current connector.
			return SetPortValue(port, port.Current);
		}

		public virtual ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
		{
			ResultInfo result;
			if (ReConnect().CanContinue)
			{
				try
				{
					result = ResultInfo.OK;
				}
				catch (Exception e)
				{
					result = new ResultInfo(e, new string[1] { "Couldn't write value of connector" });
				}
			}
			else
			{
				result = new ResultInfo(SystemMessageId.CantConnect, new string[1] { "Could not reconnect due to " + _connectInfo.DetailName });
			}
			return result;
		}

		public virtual ResultInfo GetPortValue(BasicPortBaseMfc port)
		{
			return GetPortValue(port, port.Current);
		}

		public virtual ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
		{
			ResultInfo result;
			if (ReConnect().CanContinue)
			{
				try
				{
					// The random value is wrapped as DoubleN and stored on the connector together
					// with the port's ReadBeforeWrite flag.
					connector.SetValueFromPin((DoubleN)GetValue(connector), port.ReadBeforeWrite);
					result = ResultInfo.OK;
				}
				catch (Exception e)
				{
					result = new ResultInfo(e, new string[1] { "Couldn't read value of connector" });
				}
			}
			else
			{
				result = new ResultInfo(SystemMessageId.CantConnect, new string[1] { "Could not reconnect due to " + _connectInfo.DetailName });
			}
			return result;
		}

		public ResultInfo Initialize(SchemaMfc schema)
		{
			return ResultInfo.OK;
		}

		public ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress)
		{
			throw new NotImplementedException();
		}

		public ResultInfo ResetModul(ulong iAddress)
		{
			throw new NotImplementedException();
		}

		public ResultInfo GetModulType(int timeout, ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
		{
			throw new NotImplementedException();
		}

		public ResultInfo GetFirstModulType(int timeout, out ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
		{
			throw new NotImplementedException();
		}

		public virtual string[] GetAllModules()
		{
			// Returns 125 entries, all null.
			return new string[125];
		}

		public virtual ResultInfo SetPortConfig(BasicPortBaseMfc port)
		{
			return ResultInfo.OK;
		}

		public ResultInfo GetPortConfig(BasicPortBaseMfc port)
		{
			return ResultInfo.OK;
		}

		public ResultInfo SetPortMode(KombiPortBaseMfc port)
		{
			return ResultInfo.OK;
		}

		public ResultInfo GetPortMode(KombiPortBaseMfc port)
		{
			return ResultInfo.OK;
		}

		private double GetValue(PortConnector Pin)
		{
			return GetValue(Pin.Value, Pin.Min, Pin.Max, (int)Pin.DecimalPlaces, Pin.ValueType);
		}

		/// <summary>
		/// Boolean connectors get 100 when Next(0, 100) exceeds 50, else 0; numbers are drawn as
		/// scaled integers; other types start at 0. Every result is then clamped to Min..Max, so a
		/// Boolean 100 with Max 1 becomes 1.
		/// </summary>
		private double GetValue(DoubleN Value, double Min, double Max, int DecimalPlaces, PortConnectorValueTypes ValueType)
		{
			double num = Min;
			double num2 = Max;
			double num3 = 0.0;
			if (ValueType == PortConnectorValueTypes.Boolean)
			{
				num3 = ((random.Next(0, 100) > 50) ? 100.0 : 0.0);
			}
			else if (ValueType == PortConnectorValueTypes.Number)
			{
				// Example: Min 0, Max 10, DecimalPlaces 1 gives factor 10 and Next(0, 100), whose
				// upper bound is exclusive, so results run from 0.0 to 9.9.
				double num4 = Math.Pow(10.0, DecimalPlaces);
				GetMinMax(num, num2, num4, out var minValue, out var maxValue);
				num3 = 0.0;
				num3 = (double)random.Next(minValue, maxValue) / num4;
			}
			if (num3 > num2)
			{
				num3 = num2;
			}
			if (num3 < num)
			{
				num3 = num;
			}
			return num3;
		}

		/// <summary>
		/// Scales both bounds, clamps them to the int range, truncates toward zero (2.57 times 10
		/// gives 25) and swaps them when reversed, e.g. 5 and -5 become -5 and 5.
		/// </summary>
		private static void GetMinMax(double Min, double Max, double woFaktor, out int minValue, out int maxValue)
		{
			double num = woFaktor * Min;
			double num2 = woFaktor * Max;
			if (num < -2147483648.0)
			{
				minValue = int.MinValue;
			}
			else
			{
				minValue = (int)num;
			}
			if (num2 > 2147483647.0)
			{
				maxValue = int.MaxValue;
			}
			else
			{
				maxValue = (int)num2;
			}
			if (minValue > maxValue)
			{
				int num3 = maxValue;
				maxValue = minValue;
				minValue = num3;
			}
		}

		private string ToStringHelper(BasicPortBaseMfc connector, string source)
		{
			// Formats module address, port address and source separated by colons.
			return connector.Modul.Address.ToString() + ":" + connector.MAddress.ToString() + ":" + source;
		}
	}
}
