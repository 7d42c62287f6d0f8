using System;
using System.Collections.Generic;
using System.Threading;
using Velvodor.OCPP16.MessageBase;

namespace Velvodor.OCPP16
{
    /// <summary>
    /// One connector of a charge point as the program sees it. While enabled it is registered with its
    /// OCPP manager, which assigns it to the charging point of the connection with its ChargePointID.
    /// </summary>
    public abstract class OCPP_ConnectorBase : IDisposable
    {
        /// <summary>Period of StatusCheck in milliseconds.</summary>
        private const int StatusCheckPeriod = 30000;

        protected bool _enabled;
        protected bool _chargingOnOff;
        protected int _connectorStatusID;
        private readonly Timer _statusTimer;

        protected OCPP_ConnectorBase()
        {
            _statusTimer = new Timer(OnStatusTimer, null, StatusCheckPeriod, StatusCheckPeriod);
        }

        public OCPP_Manager OcppManager { get; protected set; }

        public virtual IOCPP_ChargingPoint ChargingPoint { get; set; }

        public virtual int ConnectorID { get; set; }

        public virtual string ChargePointID { get; set; }

        public virtual string ServerHostPath { get; set; }

        /// <summary>
        /// The listener key under which the manager has enabled this connector; empty while disabled.
        /// </summary>
        public string EnabledListenerKey { get; protected internal set; }

        public bool TraceChargingPoint { get; set; }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                if (value)
                    OcppManager.EnableConnector(this);
                else
                    OcppManager.DisableConnector(this);
            }
        }

        /// <summary>
        /// Asks for charging to start (true) or stop (false).
        /// </summary>
        public virtual bool ChargingOnOff
        {
            get { return _chargingOnOff; }
            set
            {
                _chargingOnOff = value;
                StartStopCharging();
            }
        }

        /// <summary>
        /// The listener key of this connector: connectors of one key share a listener.
        /// </summary>
        protected internal virtual string GetListenerKey() => ServerHostPath;

        protected abstract void StartStopCharging();

        /// <summary>
        /// Called every StatusCheckPeriod.
        /// </summary>
        protected virtual void StatusCheck()
        {
        }

        private void OnStatusTimer(object state)
        {
            try
            {
                StatusCheck();
            }
            catch (Exception ex)
            {
                LogOCPP.DebugExc(ChargePointID + ": StatusCheck failed", ex);
            }
        }

        public virtual void Dispose()
        {
            _statusTimer.Dispose();
            _enabled = false;
            OcppManager?.DisableConnector(this);
        }
    }

    /// <summary>
    /// A connector on the central-system side: the program answers the station's authorizations and
    /// takes its meter values.
    /// </summary>
    public abstract class OCPP_ConnectorServer : OCPP_ConnectorBase
    {
        public event EventHandler ConnectorStatusChanged;

        protected internal void OnConnectorStatusChanged()
        {
            ConnectorStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The ID of the last charge point refused on this connector's listener.
        /// </summary>
        protected internal string WaitingChargePointIDBase { get; internal set; }

        /// <summary>
        /// The id tag and answer of the last transaction start that the central system accepted.
        /// </summary>
        public IdToken StartTransactionIdTag { get; private set; }
        public IdTagInfo StartTransactionIdTagInfo { get; private set; }

        /// <summary>
        /// The charging point while this connector is enabled, else null.
        /// </summary>
        protected IOCPP_ChargingPoint GetEnabledChargingPoint()
        {
            return _enabled ? ChargingPoint : null;
        }

        protected bool ClientIsConnectedBase
        {
            get { return GetEnabledChargingPoint() is IOCPP_ChargingPointServer server && server.ClientState == ConnectionStates.Connected; }
        }

        public void SetStartTransactionAuthorize(IdToken idTag, IdTagInfo idTagInfo)
        {
            StartTransactionIdTag = idTag;
            StartTransactionIdTagInfo = idTagInfo;
        }

        internal IdTagInfo AuthorizeIdToken(IOCPP_ChargingPoint chargePoint, IdToken token, bool startTransaction) => DoAuthorizeIdToken(chargePoint, token, startTransaction);

        internal void ProcessMeterValues(IOCPP_ChargingPoint chargePoint, IEnumerable<MeterValue> meterValues) => DoProcessMeterValues(chargePoint, meterValues);

        protected abstract IdTagInfo DoAuthorizeIdToken(IOCPP_ChargingPoint chargePoint, IdToken token, bool startTransaction);

        protected abstract void DoProcessMeterValues(IOCPP_ChargingPoint chargePoint, IEnumerable<MeterValue> meterValues);
    }

    /// <summary>
    /// A connector on the charge-point side; it has its own connection to the central system.
    /// </summary>
    public abstract class OCPP_ConnectorClient : OCPP_ConnectorBase
    {
        public string Username { get; set; }

        public string Password { get; set; }

        protected internal override string GetListenerKey() => ServerHostPath.EndsWith("/") ? ServerHostPath + ChargePointID : ServerHostPath + "/" + ChargePointID;
    }
}
