/*
 * Serves a communication interface through IComPortMfc by forwarding calls to one PLCnextSystem
 * shared by all instances. The constructor stores the interface id and creates the shared system
 * only if none exists yet. If GlobalsMfc.ConnectToArpPlc is set, Initialize picks the active
 * modules whose connection id matches, sorts them by address, loads them and starts the system.
 * ConnectInfo must be set beforehand through Connect(info), CanConnect or the property, because
 * the modules are read from its schema. Port values are forwarded directly, and several members
 * return OK without any other action.
 */
using System;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.PHOENIX;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication.Phoenix
{
    /// <summary>
    /// Com-Port-Klasse zur Kommunikation der Phoenix-Controller-Klemme.
    /// </summary>
    public class PhoenixAxlComPort : IComPortMfc
    {
        #region Fields

        /// <summary>
        /// Open Interface ConnectionObject
        /// </summary>
        protected CommunicationInterface _connectInfo;

        /// <summary>
        /// Modules loaded by the last InitializePhoenix call, sorted by address. The field stays
        /// null until then, and GetAllModules treats null as empty.
        /// </summary>
        private AnyModulMfc[] _oModules;
        /// <summary>
        /// Defaults to true, so Disconnect, CanConnect and InitializeModul log on entry until Trace
        /// is turned off.
        /// </summary>
        private Boolean _bTrace = true;
        /// <summary>
        /// Compared with each module's ConnectionObject.ID to decide which modules this port
        /// serves.
        /// </summary>
        private UInt16 _iCommunicationInterfaceId;

        #endregion Fields

        #region Constructor

        public PhoenixAxlComPort(UInt16 communicationInterfaceID)
        {
            this._iCommunicationInterfaceId = communicationInterfaceID;
            
            // Only the first instance creates the shared system; later instances reuse it,
            // whatever interface id they carry.
            if (PhoenixAxlComPort.PlcNextSystem == null)
                PhoenixAxlComPort.PlcNextSystem = new PLCnextSystem();
        }

        #endregion Constructructor

        #region IComPort Members
        /// <summary>
        /// Open Interface ConnectionObject
        /// </summary>
        public CommunicationInterface ConnectInfo
        {
            get { return _connectInfo; }
            set { _connectInfo = value; }
        }

        public Boolean Trace
        {
            get
            {
                return this._bTrace;
            }
            set
            {
                this._bTrace = value;
                // Writes the static PLCnextSystem.Trace, so the setting reaches every port sharing
                // the system. It is only written once the shared instance exists.
                if (PhoenixAxlComPort.PlcNextSystem != null)
                    PLCnextSystem.Trace = this._bTrace;
            }
        }
        /// <summary>
        /// Schreibt die Ports direkt zum Phoenix Controller
        /// </summary>
        /// <returns></returns>
        private ResultInfo InitializePhoenix()
        {
            try
            {
                // A null ConnectInfo throws here, and the exception comes back as a failed
                // ResultInfo instead of propagating.
                this._oModules = this.ConnectInfo.Schema.ModulesMfc.Values
                    .Where(p => this.ModulBelongsToThisConnection(p))
                    .OrderBy(o => o.Address)
                    .ToArray();

                PLCnextSystem.InitializeAndLoad(this._oModules);

                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                return new ResultInfo(ex, "InitializePhoenix failed!");
            }
        }

        public ResultInfo Connect()
        {
            LogMfc.Debug("Enter ...");

            // Starts the shared system and returns OK without checking the outcome; IsConnected
            // reports PlcNextSystem.IsRunning.
            PlcNextSystem.Start();
            
            return ResultInfo.OK;
        }

        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            LogMfc.Debug("Enter ...");
            // Only stores the connection info; nothing is started.
            this._connectInfo = oConnectInfo;

            return ResultInfo.OK;
        }

        public ResultInfo Disconnect()
        {
            if (this._bTrace)
                LogMfc.Debug("Enter ...");
            // Stops the shared system, which stops it for every other port using it too.
            PlcNextSystem.Stop();
            return ResultInfo.OK;
        }

        public Boolean IsConnected
        {
            get { return PlcNextSystem.IsRunning; }
        }

        public ResultInfo ReConnect()
        {
            PlcNextSystem.Restart();

            return ResultInfo.OK;
        }

        public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            if (this._bTrace)
                LogMfc.Debug("Enter ...");
            this._connectInfo = oConnectInfo;
            return ResultInfo.OK;
        }

        public ResultInfo Initialize(SchemaMfc schema)
        {
            // Modules come from ConnectInfo.Schema. The ResultInfo from InitializePhoenix is
            // discarded, so Start still runs and OK is returned even when loading failed.
            if (GlobalsMfc.ConnectToArpPlc)
            {
                Lorralor.Assemble.Model.Compatibility.LogMfc.Debug("call InitializePhoenix() ...");
                this.InitializePhoenix();
                PlcNextSystem.Start();
            }
            else
            {
                LogMfc.Debug("GlobalsMfc.ConnectToArpPlc is false!");
            }

            return ResultInfo.OK;
        }

        public ResultInfo InitializeModul(AnyModulMfc modul)
        {
            if (this._bTrace)
                Lorralor.Assemble.Model.Compatibility.LogMfc.Debug("Enter ...");

            PLCnextSystem.InitializeModul(modul);

            return ResultInfo.OK;
        }

        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        public ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            try
            {
                return PLCnextSystem.SetPortValue(port);
            }
            catch (Exception ex)
            {
                // Exceptions from the shared system come back as a ResultInfo carrying one empty
                // message instead of being thrown; the other port value methods work the same way.
                return new ResultInfo(ex,new string[]{ ""});
            }
        }


        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            try
            {
                return PLCnextSystem.SetPortValue(port, connector);
            }
            catch (Exception ex)
            {
                return new ResultInfo(ex, new string[] { "" });
            }
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            try
            {
                return PLCnextSystem.GetPortValue(port);
            }
            catch (Exception ex)
            {
                return new ResultInfo(ex, new string[] { "" });
            }
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            try
            {
                return PLCnextSystem.GetPortValue(port, connector);
            }
            catch (Exception ex)
            {
                return new ResultInfo(ex, new string[] { "" });
            }
        }

        public String[] GetAllModules()
        {
            if (this._bTrace)
                Lorralor.Assemble.Model.Compatibility.LogMfc.Debug("Enter ...");
            // Yields one FirmwareID string per loaded module in address order, or an empty array
            // before any modules are loaded.
            if (this._oModules == null) return new string[0];
            String[] oOut = new string[this._oModules.Length];
            int i = 0;
            foreach (AnyModulMfc modul in this._oModules)
            {
                oOut[i] = modul.FirmwareID.ToString();
                i++;
            }
            return oOut;
        }

        public ResultInfo ChangeAddress(UInt64 iOldAddress, UInt64 iNewAddress)
        {
            return ResultInfo.OK;
        }

        public ResultInfo GetModulType
            (int timeout,
             UInt64 iAddress,
                out Int32 iFutusType,
                out String strFirmware,
                out String strFullFirmware)
        {
            // Reports type 0 and empty firmware strings for any address without querying the
            // controller.
            iFutusType = 0;

            strFirmware = String.Empty;

            strFullFirmware = String.Empty;
            return ResultInfo.OK;
        }

        public ResultInfo GetFirstModulType
            (int timeout,
                out UInt64 iAddress,
                out Int32 iFutusType,
                out String strFirmware,
                out String strFullFirmware)
        {
            iAddress = 0;
            iFutusType = 0;
            strFirmware = String.Empty;
            strFullFirmware = String.Empty;

            return ResultInfo.OK;
        }

        public ResultInfo ResetModul(UInt64 iAddress)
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

        #endregion IComPortMfc Members

        /// <summary>
        /// hilfsmethode zum gruppieren der Module pro Communication Interface
        /// </summary>
        private bool ModulBelongsToThisConnection(AnyModulMfc x)
        {
            // Inactive modules are excluded even when their connection id matches this interface.
            return x.IsActive && x.ConnectionObject.ID == this._iCommunicationInterfaceId;
        }

        /// <summary>
        /// Shared by every instance and created by the first constructor; some members call
        /// PLCnextSystem's static methods instead.
        /// </summary>
        public static PLCnextSystem PlcNextSystem;
    }
}
