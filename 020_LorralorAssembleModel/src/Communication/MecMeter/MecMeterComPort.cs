/*
 * Reads three-phase power measurements through `MM3Snapshot`, behind the `IComPortMfc` port
 * interface. `Connect`, `ReConnect` and `CanConnect` all store or use the shared connection
 * settings and then go through `_Connect`. `_Connect` checks that a required file exists,
 * initializes `MM3Snapshot`, and only then sets the connected flag. `GetPortValue` fills values
 * only for `ThreePowerMeasurePortMfc` ports, and only once that flag is set. Write calls return
 * `InvalidPortType`, address and module-type queries throw `NotSupportedException`, and the
 * config, mode and init calls are no-ops that return OK.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Wago;

namespace Lorralor.Assemble.Model.Communication.MecMeter
{
	public class MecMeterComPort : IComPortMfc
	{
		/// <summary>
		/// Connection settings shared by `Connect`, `CanConnect`, `ReConnect` and `ConnectInfo`;
		/// `_Connect` reads them only to log their ID, and may find them null.
		/// </summary>
		private CommunicationInterface pMFCConnectInfo;

		/// <summary>
		/// When true, `_Connect` writes debug log lines; exposed as `Trace`.
		/// </summary>
		private bool bDebug;

		/// <summary>
		/// Set only after `MM3Snapshot.Initialize` returns; nothing in this class sets it back to
		/// false, and `Disconnect` leaves it unchanged.
		/// </summary>
		private bool bConnected;

		public bool Trace
		{
			get
			{
				return bDebug;
			}
			set
			{
				bDebug = value;
			}
		}

		public ResultInfo Connect()
		{
			return Connect(ConnectInfo);
		}

		public ResultInfo Connect(CommunicationInterface oConnectInfo)
		{
			pMFCConnectInfo = oConnectInfo;
			return _Connect();
		}

		/// <summary>
		/// Common connect step. The result depends on the file check and `MM3Snapshot.Initialize`,
		/// not on the stored settings. A missing file or any exception both give `ComPortMissing`
		/// with the stop flag, and `bConnected` stays false; the exception path also logs and sends
		/// an exception message to the schema.
		/// </summary>
		private ResultInfo _Connect()
		{
			try
			{
				if (pMFCConnectInfo != null)
				{
					string stringSetting = pMFCConnectInfo.GetStringSetting(InterfaceSettingIndex.ID);
					if (bDebug)
					{
						LogMfc.Debug(ck.yj(-1314767982) + stringSetting);
					}
				}
				else if (bDebug)
				{
					LogMfc.Debug(ck.yj(-1314767952));
				}
				// If this file is missing, the method returns before `MM3Snapshot` is initialized.
				if (!File.Exists(ck.yj(-1314768035)))
				{
					return new ResultInfo(SystemMessageId.ComPortMissing, new string[1] { ck.yj(-1314768059) }, stop: true);
				}
				// Must complete before `bConnected` is set, so a throw here leaves the port marked
				// as not connected.
				MM3Snapshot.Initialize();
				bConnected = true;
				return ResultInfo.OK;
			}
			catch (Exception ex)
			{
				string strInfo = ck.yj(-1314768021);
				LogMfc.DebugExc(ck.yj(-1314767952), ex);
				MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, strInfo + ck.yj(-1314742391) + ex.Message, ex);
				return new ResultInfo(SystemMessageId.ComPortMissing, new string[1] { ck.yj(-1314768059) }, stop: true);
			}
		}

		public ResultInfo Disconnect()
		{
			return ResultInfo.OK;
		}

		public bool IsConnected
		{
			get
			{
				return bConnected;
			}
		}

		/// <summary>
		/// Calls `_Connect` only while not connected. Once a connect has succeeded, `bConnected`
		/// stays true, so later calls return OK without doing anything.
		/// </summary>
		public ResultInfo ReConnect()
		{
			ResultInfo resultInfo = ResultInfo.OK;
			try
			{
				if (!IsConnected)
				{
					LogMfc.Debug(ck.yj(-1314768120) + pMFCConnectInfo.DetailName);
					resultInfo = _Connect();
				}
			}
			catch (Exception ex)
			{
				// Merges the exception into the result so far, tagged with the settings' text;
				// `?.` adds nothing when the settings are null.
				resultInfo = ResultInfo.Add(resultInfo, new ResultInfo(ex, new string[1] { ck.yj(-1314746015) + pMFCConnectInfo?.ToString() }));
				LogMfc.DebugExc(ck.yj(-1314768087), ex);
			}
			return resultInfo;
		}

		public CommunicationInterface ConnectInfo
		{
			get
			{
				return pMFCConnectInfo;
			}
			set
			{
				pMFCConnectInfo = value;
			}
		}

		/// <summary>
		/// A non-null candidate replaces the stored settings, so testing a connection also changes
		/// what this port uses afterwards. A null candidate gives `CantConnect` with the stop flag
		/// and a null name argument.
		/// </summary>
		public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
		{
			ResultInfo resultInfo = ResultInfo.OK;
			try
			{
				if (oConnectInfo != null)
				{
					pMFCConnectInfo = oConnectInfo;
					// `Disconnect` always returns OK, so the combined result reflects only
					// `_Connect`.
					resultInfo = ResultInfo.Add(resultInfo, Disconnect());
					resultInfo = ResultInfo.Add(resultInfo, _Connect());
				}
				else
				{
					resultInfo = new ResultInfo(SystemMessageId.CantConnect, new string[1] { oConnectInfo?.DetailName }, stop: true);
				}
			}
			catch (Exception ex)
			{
				resultInfo = ResultInfo.Add(resultInfo, new ResultInfo(ex, new string[1] { ck.yj(-1314746102) + oConnectInfo?.DetailName }));
				LogMfc.DebugExc(ck.yj(-1314769710), ex);
			}
			return resultInfo;
		}

		public ResultInfo InitializeModul(AnyModulMfc modul)
		{
			return ResultInfo.OK;
		}

		public ResultInfo UnInitializeModul(AnyModulMfc modul)
		{
			return ResultInfo.OK;
		}

		/// <summary>
		/// The connector is ignored; the result comes from the single-argument overload.
		/// </summary>
		public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
		{
			return GetPortValue(port);
		}

		/// <summary>
		/// Any port other than `ThreePowerMeasurePortMfc` gives `InvalidPortType`. While not
		/// connected, it returns OK without filling values, so the result alone does not show
		/// whether fresh values were read.
		/// </summary>
		public ResultInfo GetPortValue(BasicPortBaseMfc port)
		{
			ThreePowerMeasurePortMfc threePowerMeasurePortMfc = port as ThreePowerMeasurePortMfc;
			if (threePowerMeasurePortMfc == null)
			{
				return new ResultInfo(SystemMessageId.InvalidPortType);
			}
			if (bConnected)
			{
				MM3Snapshot.GetThreePowerMeasureValues(threePowerMeasurePortMfc);
			}
			return ResultInfo.OK;
		}

		/// <summary>
		/// Writing is not supported: every port gets `InvalidPortType`.
		/// </summary>
		public ResultInfo SetPortValue(BasicPortBaseMfc port)
		{
			return new ResultInfo(SystemMessageId.InvalidPortType);
		}

		public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
		{
			return new ResultInfo(SystemMessageId.InvalidPortType);
		}

		public ResultInfo Initialize(SchemaMfc schema)
		{
			return ResultInfo.OK;
		}

		/// <summary>
		/// These address and module queries throw instead of returning a `ResultInfo`, so callers
		/// must catch them.
		/// </summary>
		public ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress)
		{
			throw new NotSupportedException();
		}

		public ResultInfo ResetModul(ulong iAddress)
		{
			throw new NotSupportedException();
		}

		public ResultInfo GetModulType(int timeout, ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
		{
			throw new NotSupportedException();
		}

		public ResultInfo GetFirstModulType(int timeout, out ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Config and mode calls are accepted as no-ops that return OK.
		/// </summary>
		public ResultInfo SetPortConfig(BasicPortBaseMfc port)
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
	}
}
