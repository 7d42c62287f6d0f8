/*
 * Implements the port interface for a board whose pins are files, handing all real pin work to a
 * FileConnectionDriver. The connection methods do nothing and report success, and IsConnected is
 * always true. Port reads and writes look up the FilePinHandle for the port's address in
 * IOPathList, which a derived class must fill before InitializeModul or any port value call.
 * InitializeModul allocates every handle in that map and UnInitializeModul releases them. Driver
 * failures come back as ResultInfo values rather than exceptions, while the address and
 * module-type calls throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication.Linux
{
    public class LinuxComPort : IComPortMfc
    {
        /// <summary>
        /// Kept for the ConnectInfo property; none of the methods here reads it.
        /// </summary>
        private CommunicationInterface linuxcomportfld;
        /// <summary>
        /// Maps a port's MAddress to its pin handle; it stays null until a subclass assigns it.
        /// </summary>
        protected Dictionary<ushort, FilePinHandle> IOPathList;
        private bool traceFld;
        /// <summary>
        /// Each instance owns its own driver, and Trace is forwarded to it.
        /// </summary>
        protected FileConnectionDriver Driver = new FileConnectionDriver();

        public LinuxComPort()
        {
        }

        public bool Trace
        {
            get { return traceFld; }
            set
            {
                traceFld = value;
                // Keeps the driver's tracing in step with this port's flag.
                Driver.Trace = value;
            }
        }

        public ResultInfo Connect()
        {
            return ResultInfo.OK;
        }

        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            // Stores the info, then reports success like the parameterless Connect.
            linuxcomportfld = oConnectInfo;
            return this.Connect();
        }

        public ResultInfo Disconnect()
        {
            return ResultInfo.OK;
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public ResultInfo ReConnect()
        {
            return this.Connect();
        }

        public CommunicationInterface ConnectInfo
        {
            get { return linuxcomportfld; }
            set { linuxcomportfld = value; }
        }

        public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            // Accepts any connection info without storing it.
            return this.Connect();
        }

        public virtual ResultInfo InitializeModul(AnyModulMfc modul)
        {
            // Allocates every handle in the map, whichever module is passed in.
            foreach (FilePinHandle f in IOPathList.Values)
                Driver.AllocatePin(f);
            return ResultInfo.OK;
        }

        public virtual ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            foreach (FilePinHandle f in IOPathList.Values)
                Driver.ReleasePin(f);
            return ResultInfo.OK;
        }

        public virtual ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return SetPortValue(port, port.Current);
        }

        /// <summary>
        /// Checks run in order: module present, address known, then the driver call; only the last
        /// can throw, and its exception is turned into a ResultInfo.
        /// </summary>
        public virtual ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (port.Modul == null)
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "1688661249-6512-459fHHstvqYLQng==" }, true);
            // For example, with the SRC map, whose keys run from 1 to 20, an address of 21 is
            // logged and answered with AddressOutOfRange without reaching the driver.
            if (!IOPathList.ContainsKey(port.MAddress))
            {
                LogMfc.Debug("Der Port " + port.Name + " in dem Modul " + port.MAddress.ToString() + " (csport.Equipment.GetModulTypFile()) ist nicht bekannt.");
                return new ResultInfo(SystemMessageId.AddressOutOfRange, new string[] { "1688661249-6512-459fHHstvqYLQng==" }, true);
            }
            try
            {
                FilePinHandle pinHandle = IOPathList[port.MAddress];
                Driver.SetPortConnectorValue(connector, pinHandle);
                return ResultInfo.OK;
            }
            catch (Exception e)
            {
                return new ResultInfo(e, new string[] { "1688661247-6512-459fHHssNNsFyxPE" });
            }
        }

        public virtual ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return GetPortValue(port, port.Current);
        }

        public virtual ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (port.Modul == null)
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "1688661249-6512-459fHHstvqYLQng==" }, true);
            if (!IOPathList.ContainsKey(port.MAddress))
            {
                LogMfc.Debug("Der Port " + port.Name + " in dem Modul " + port.MAddress.ToString() + " (csport.Equipment.GetModulTypFile()) ist nicht bekannt.");
                return new ResultInfo(SystemMessageId.AddressOutOfRange, new string[] { "1688661249-6512-459fHHstvqYLQng==" }, true);
            }
            try
            {
                FilePinHandle pinHandle = IOPathList[port.MAddress];
                // A false result from the driver becomes InitializePortError instead of an
                // exception.
                bool b = Driver.GetPortConnectorValue(connector, pinHandle);
                if (b)
                    return ResultInfo.OK;
                return new ResultInfo(SystemMessageId.InitializePortError, new string[] { "1688661249-6512-459fHHstvqYLQng==" }, true);
            }
            catch (Exception e)
            {
                return new ResultInfo(e, new string[] { "1688661249-6512-459fHHssN2tBRHpH" });
            }
        }

        public ResultInfo Initialize(SchemaMfc schema)
        {
            return ResultInfo.OK;
        }

        public ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress)
        {
            // Changing addresses, resetting modules and querying module types are not available
            // for file-based pins.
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

        public ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            // Port config and mode calls are accepted as no-ops that report success.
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
