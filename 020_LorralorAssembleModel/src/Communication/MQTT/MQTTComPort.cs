/*
 * Adapts an MQTT broker connection to the IComPortMfc port interface. Connect, ReConnect and
 * CanConnect all end in ConnectToBroker. It reads the stored CommunicationInterface settings into
 * an MQTT_ConnectInfos object, registers that object with MQTTDeviceManager and starts the
 * connection. Disconnect and IsConnected then work on the object the manager returned. The
 * connection info field is shared state: Connect and CanConnect overwrite it, while ReConnect and
 * the parameterless Connect reuse it. Per-port and per-module calls return OK without doing
 * anything, and the addressing calls throw NotSupportedException.
 */
using Velvodor.MQTTBase;
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication.MQTT
{
   public partial class MQTTComPort : IComPortMfc
   {
      #region private decl
      /// <summary>
      /// Settings source for ConnectToBroker, set by Connect(info), CanConnect and the ConnectInfo
      /// setter, and read again by ReConnect and the parameterless Connect.
      /// </summary>
      private CommunicationInterface connectionInfo;
      /// <summary>
      /// Backing field of MqttConnectInfos; after a connect it holds whatever object
      /// MQTTDeviceManager.RegisterConnection returned, not necessarily the one created in the
      /// constructor.
      /// </summary>
      private MQTT_ConnectInfos bMQTTConnectInfos;
      private bool bTrace = false;

      #endregion

      #region public props

      public MQTTComPort()
      {
         // Created up front so Disconnect and IsConnected have an object to work on before any
         // connect has run.
         MqttConnectInfos = new MQTT_ConnectInfos();
      }

      public MQTT_ConnectInfos MqttConnectInfos
      {
         get { return bMQTTConnectInfos; }
         private set { bMQTTConnectInfos = value; }
      }

      #endregion

      #region private/local proc

      public bool Trace { get => bTrace; set => bTrace = value; }

      #endregion

      #region IComPortMfc Member
      /**	<summary>
      * 	Connect to the MQTT broker.
      * 	</summary>
      */
      public ResultInfo Connect()
      {
         // Reuses the currently stored connection info; if none was set, ConnectToBroker returns
         // ComPortMissing.
         return Connect(ConnectInfo);
      }

      /**	<summary>
      * 	Connect to the MQTT broker with a connection info object as
      * 	input parameter.
      * 	</summary>
      */
      public ResultInfo Connect(CommunicationInterface oConnectInfo)
      {
         // Stored before connecting so later ReConnect calls use the same settings.
         connectionInfo = oConnectInfo;

         return ConnectToBroker();
      }
      /**	<summary>
      * 	Connect to the MQTT broker.
      * 	</summary>
      */
      private ResultInfo ConnectToBroker()
      {
         try
         {
            if (connectionInfo != null)
            {
               // The recheck runs before ControllerHasTLSSupport is copied into the infos below,
               // so the copied flag reflects the rechecked state.
               if (!GlobalsMfc.ControllerHasTLSSupport)
               {
                  GlobalsMfc.RecheckTLSCommunication();
               }

               var technology = connectionInfo.GetStringSetting(InterfaceSettingIndex.ID);
               var username = connectionInfo.GetStringSetting(InterfaceSettingIndex.Custom1);
               var password = connectionInfo.GetStringSetting(InterfaceSettingIndex.Custom2);
               var clientId = connectionInfo.GetStringSetting(InterfaceSettingIndex.Custom3);
               var tls = connectionInfo.GetBoolSetting(InterfaceSettingIndex.TlsEncrypted);

               // Logs the settings only when Trace is on; the password value itself is not written
               // to the log.
               if (bTrace)
               {
                  LogMfc.Debug("connectionInfo[UserName:" + technology + ", Password:" + username + ":" + "****" + ", ClientId:" + clientId + ",Tls:" + tls.ToString() + "]");
               }

               // The ID setting must parse as a URI whose host and port become the broker address;
               // an unparsable value throws into the catch below, which returns ComPortMissing.
               var id = new Uri(connectionInfo.GetStringSetting(InterfaceSettingIndex.ID));

               MqttConnectInfos.ControllerHasTLSSupport = GlobalsMfc.ControllerHasTLSSupport;
               MqttConnectInfos.ControllerHasIPV6Support = GlobalsMfc.CanUseIPV6(id.Host);
               MqttConnectInfos.Port = id.Port;
               MqttConnectInfos.BrokerUrl = id.Host;
               MqttConnectInfos.UserName = connectionInfo.GetStringSetting(InterfaceSettingIndex.Custom1);
               MqttConnectInfos.Password = connectionInfo.GetStringSetting(InterfaceSettingIndex.Custom2);
               // The control system GUID is appended so the client id differs per control system,
               // e.g. Custom3 "plc" gives "plc_" followed by the GUID.
               MqttConnectInfos.ClientId = connectionInfo.GetStringSetting(InterfaceSettingIndex.Custom3) + "_" + connectionInfo.Schema.ControlSystemGuid;
               MqttConnectInfos.WithTLS = connectionInfo.GetBoolSetting(InterfaceSettingIndex.TlsEncrypted);
               // Custom7 supplies the heartbeat delay and Custom8 the connect timeout, each read
               // with 100 passed as the default.
               MqttConnectInfos.HeartbeatDelay = connectionInfo.GetIntSetting(InterfaceSettingIndex.Custom7, 100);

               var certificateFilename = connectionInfo.GetStringSetting(InterfaceSettingIndex.Custom4);
               // A bare file name is resolved inside the certificate directory; an empty name
               // leaves CertificateName empty.
               if (string.IsNullOrEmpty(certificateFilename))
               {
                  MqttConnectInfos.CertificateName = string.Empty;
               }
               else
               {
                  MqttConnectInfos.CertificateName = System.IO.Path.Combine(FlashMfc.CertificateDirectoryName, certificateFilename);
               }

               MqttConnectInfos.ConnectTimeout = connectionInfo.GetIntSetting(InterfaceSettingIndex.Custom8, 100);

               MqttConnectInfos.AllowPublishClientState = connectionInfo.GetBoolSetting(InterfaceSettingIndex.Custom5);

               // RegisterConnection may hand back a different infos object, and the property is
               // replaced with it so StartConnection, Disconnect and IsConnected all use the
               // registered instance.
               MqttConnectInfos = MQTTDeviceManager.RegisterConnection(MqttConnectInfos);
               MQTTDeviceManager.StartConnection(MqttConnectInfos);
            }
            else
            {
               //Error: no connection info
               return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "" }, true);
            }
         }
         catch (Exception e)
         {
            // Any failure while reading settings, registering or starting is logged and reported
            // as an exception message for the global schema. It is then mapped to the same
            // ComPortMissing result as a missing connection info.
            var sError = "Can't connect to Broker" + ConnectInfo.DetailName.ToString() + " \n";

            LogMfc.DebugExc("MqttConnect: ", e);
            MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, sError + "\n" + e.Message, e);

            return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "" }, true);
         }

         // OK only means nothing threw; whether the broker link is up is read separately through
         // IsConnected.
         return ResultInfo.OK;
      }

      public ResultInfo Disconnect()
      {
         // Stops whatever connection the current infos object describes and always reports OK.
         MQTTDeviceManager.StopConnection(MqttConnectInfos);

         return ResultInfo.OK;
      }

      public bool IsConnected { get { return MqttConnectInfos.IsConnected; } }

      public ResultInfo ReConnect()
      {
         var result = ResultInfo.OK;

         try
         {
            // An existing connection is left alone, and OK is returned without touching the
            // broker.
            if (MqttConnectInfos.IsConnected)
            {
               return result;
            }

            LogMfc.Debug("ReConnect() : bSerialConnected = false for " + connectionInfo.DetailName);

            // Runs the full connect again with the stored settings; an exception here is folded
            // into the returned result instead of propagating.
            result = ConnectToBroker();
         }
         catch (Exception e)
         {
            result = ResultInfo.Add(result, new ResultInfo(e, new string[] { "Reconnect-Exc: " + connectionInfo?.ToString() }));

            LogMfc.DebugExc("ReConnect() : SP-Exc", e);
         }

         return result;
      }

      public CommunicationInterface ConnectInfo
      {
         get { return connectionInfo; }
         set { connectionInfo = value; }
      }


      public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
      {
         var result = ResultInfo.OK;

         try
         {
            if (oConnectInfo != null)
            {
               // The given info replaces the stored one and stays in effect afterwards, so this
               // performs a real disconnect and reconnect.
               connectionInfo = oConnectInfo;

               // Both results are merged with ResultInfo.Add, so an error from either step shows
               // up in the returned result.
               result = ResultInfo.Add(result, Disconnect());
               result = ResultInfo.Add(result, ConnectToBroker());
            }
            else
            {
               // Here oConnectInfo is null, so the message argument passed is null.
               result = new ResultInfo (SystemMessageId.CantConnect, new string[] { oConnectInfo?.DetailName }, true);
            }
         }
         catch (Exception e)
         {
            result = ResultInfo.Add(result, new ResultInfo(e, new string[] { "CanConnect-Exc: " + oConnectInfo.DetailName }));

            LogMfc.DebugExc("ReConnect() : SP-Exc", e);
         }

         return result;
      }

      /// <summary>
      /// Module setup and teardown do nothing for this port and always return OK.
      /// </summary>
      public ResultInfo InitializeModul(AnyModulMfc modul)
      {
         return ResultInfo.OK;
      }

      public ResultInfo UnInitializeModul(AnyModulMfc modul)
      {
         return ResultInfo.OK;
      }

      /// <summary>
      /// Ignores the connector and delegates to the single-argument overload, which does nothing
      /// and returns OK.
      /// </summary>
      public ResultInfo GetPortValue( BasicPortBaseMfc port, PortConnector connector )
      {
         return GetPortValue(port);
      }
      public ResultInfo GetPortValue(BasicPortBaseMfc port)
      {
         return ResultInfo.OK;
      }

      public ResultInfo SetPortValue(BasicPortBaseMfc port)
      {
         return ResultInfo.OK;
      }

      public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
      {
         return ResultInfo.OK;
      }

      public ResultInfo Initialize(SchemaMfc schema)
      {
         return ResultInfo.OK;
      }

      #region Not implemented

      public ResultInfo SetPortConfig(BasicPortBaseMfc port)
      {
         //Method not implemented
         return ResultInfo.OK;
      }

      public ResultInfo GetPortConfig(BasicPortBaseMfc port)
      {
         //Method not implemented
         return ResultInfo.OK;
      }

      public ResultInfo SetPortMode(KombiPortBaseMfc port)
      {
         //Method not implemented
         return ResultInfo.OK;
      }

      public ResultInfo GetPortMode(KombiPortBaseMfc port)
      {
         //Method not implemented
         return ResultInfo.OK;
      }

      #endregion


      #endregion

      #region Module addressing
      // The bus has no addressable modules to query, readdress or reset.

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

      #endregion

   }
}
