/*
 * Bridges the program's ports and modules to a KNX bus through the native kdriveExpress library,
 * which is bound here with P/Invoke declarations. Connect creates an access point handle,
 * registers a telegram callback, opens it over IP, USB or tiny serial, and then aligns the
 * individual address. Writes encode the port's current value by its data point type and send a
 * group write to the module address. Reads only send a group read request; the value arrives later
 * through the callback, which maps the destination address to a module and stores the decoded
 * value in that module's first port. Initialize must run before Connect so the callback delegate
 * exists when it is registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO.Ports;

using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Communication.KNX
{
    public partial class KNXComPort : IComPortMfc
    {
        #region Struct ComPortInfo

        /// <summary>
        /// Default individual address value exposed as a constant; the connect path takes the
        /// address to assign from the interface's Custom1 setting instead.
        /// </summary>
        public const ushort KNX_PHYSICAL_DEFAULT_ADDRESS = 1535;

        /// <summary>
        /// Chooses the open branch in _Connect: IP, USB or TinySerial; None or any other value
        /// makes the connect fail with ComPortMissing, so it must be set before connecting.
        /// </summary>
        ConnectionTypes _connectionType;

        /// <summary>
        /// Interface settings shared by connect, reconnect and the receive callback, which uses its
        /// ID and Schema to find the module a telegram belongs to.
        /// </summary>
        CommunicationInterface _connectInfo;
        public KNXComPort()
        {
        }

        public ConnectionTypes ConnectionType
        {
            set { _connectionType = value; }
            get { return _connectionType; }
        }

        #endregion

        #region Struct OPCDAComPort

        //Common

        bool _Trace = false;
        /// <summary>
        /// Instance-level trace flag; the logging in this class is gated by each port's own Trace
        /// flag instead.
        /// </summary>
        public bool Trace
        {
            get { return _Trace; }
            set { _Trace = value; }
        }

        #endregion

        #region Connect & Disconnect

        /// <summary>
        /// Native access point handle, -1 while none exists; Disconnect tests it to decide whether
        /// there is anything to close and release.
        /// </summary>
        private int _kdrive_hub = -1;

        public ResultInfo Connect()
        {
            // Reuses whatever interface is currently stored, so ConnectInfo must be set first or
            // _Connect returns ComPortMissing.
            return Connect(ConnectInfo); 
        }

        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            // Stores the interface before connecting because _Connect and the later callbacks read
            // it from the field, not from a parameter.
            _connectInfo = oConnectInfo;

            return _Connect();
        }

        /// <summary>
        /// Order matters: the handle is created and the callback registered before the link is
        /// opened, so no telegram arriving right after opening is missed. Every exit after creation
        /// leaves _kdrive_hub set, so a later Disconnect can still release it even when opening
        /// failed.
        /// </summary>
        unsafe ResultInfo _Connect()
        {
            try
            {
                if (_connectInfo == null)
                    return new ResultInfo(SystemMessageId.ComPortMissing, $"{_connectionType}");

                // A fresh handle per connect; callers go through Disconnect first (ReConnect,
                // CanConnect) so the previous handle is released before being overwritten.
                _kdrive_hub = kdrive_ap_create();
                uint key;
                // The delegate passed here must already be assigned by Initialize; the returned
                // key is kept so Disconnect can unregister exactly this callback.
                kdrive_ap_register_telegram_callback(_kdrive_hub, delKdrive_ap_telegram_callback, &key);
                _kdrive_hub_telegram_callback_key = key;

                // Status of the open call; zero means success and any other value is logged
                // through parseKDriveErrorCode and turned into CantConnect.
                int kdrive_ap_zustand = 0;
                switch (ConnectionType)
                {
                    case ConnectionTypes.IP:
                        var egain_ip = _connectInfo.GetStringSetting(InterfaceSettingIndex.IP);
                        LogMfc.Debug($"Net Communication: KNX communication IP assigned: {egain_ip}");
                        kdrive_ap_zustand = kdrive_ap_open_ip(_kdrive_hub, egain_ip);
                        break;
                    case ConnectionTypes.USB:
                        // The device count is only logged; the open below always uses device ID 0,
                        // the first enumerated USB interface.
                        var kdrive_usb_devices_count = kdrive_ap_enum_usb(_kdrive_hub);
                        LogMfc.Debug($"Net Communication: KNX communication USB devices counted: {kdrive_usb_devices_count}");
                        kdrive_ap_zustand = kdrive_ap_open_usb(_kdrive_hub, 0b0);
                        break;
                    case ConnectionTypes.TinySerial:
                        var com_name = _connectInfo.GetStringSetting(InterfaceSettingIndex.COM);
                        LogMfc.Debug($"Net Communication: KNX communication serial assigned: {com_name}");
                        kdrive_ap_zustand = kdrive_ap_open_tiny_serial(_kdrive_hub, com_name);
                        break;
                    case ConnectionTypes.None:
                    default:
                        // Reached after the handle was created and the callback registered, so the
                        // handle remains allocated until Disconnect.
                        return new ResultInfo(SystemMessageId.ComPortMissing,$"{_connectionType}");
                }

                if (kdrive_ap_zustand != 0)
                {
                    LogMfc.Debug($"Net Communication: KNX communication connect failed: {parseKDriveErrorCode(kdrive_ap_zustand)}");
                    // The handle stays allocated on failure; IsConnected then reports false
                    // through kdrive_ap_is_open, which is what lets ReConnect try again.
                    return new ResultInfo(SystemMessageId.CantConnect, $"{_connectInfo.DetailName}");
                }
                else
                {
                    LogMfc.Debug($"Net Communication: KNX communication connect passed.");
                    
                    // Assign IndividualAddress                    
                    try
                    {
                        // The wanted individual address comes from the Custom1 setting and is cast
                        // to ushort, so only its low 16 bits are used: a setting of 65537 becomes
                        // 1.
                        var iIndividualAddress = (ushort)_connectInfo.GetIntSetting(InterfaceSettingIndex.Custom1);
                        ushort curIndividualAddress;
                        kdrive_ap_get_ind_addr(_kdrive_hub, &curIndividualAddress);
                        LogMfc.Debug($"Net Communication: Current Individual Address is: {curIndividualAddress}");
                        // Writes the address only when it differs from the current one, then reads
                        // it back so the log shows what the interface really holds.
                        if (curIndividualAddress != iIndividualAddress)
                        {
                            curIndividualAddress = iIndividualAddress;
                            LogMfc.Debug($"Net Communication: Individual Address assign to: {curIndividualAddress}");
                            kdrive_ap_set_ind_addr(_kdrive_hub, curIndividualAddress);
                            kdrive_ap_get_ind_addr(_kdrive_hub, &curIndividualAddress);
                            LogMfc.Debug($"Net Communication: Current Individual Address get: {curIndividualAddress}");
                        }
                    }
                    catch(Exception ec)
                    {
                        // A failure while assigning the address is reported, but the connection
                        // stays open and the method still returns OK.
                        MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, $"Net Communication: KNX communication connected to {ConnectionType.ToString()}," +
                            $" but get an error: {ConnectInfo.DetailName.ToString()}, {ec.Message}", ec);
                    }
                }
            }
            catch (Exception e)
            {
                MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, $"Net Communication: KNX communication connect to {ConnectionType.ToString()} reports error: {ConnectInfo.DetailName.ToString()}, {e.Message}", e);
                // Any exception before or during opening is reported and mapped to ComPortMissing
                // regardless of which step threw.
                return new ResultInfo(SystemMessageId.ComPortMissing, $"{_connectionType}");
            }
            return ResultInfo.OK;            
        }

        /// <summary>
        /// Tears down in the reverse order of _Connect: unregister the callback, close the link,
        /// release the handle. Resetting to -1 makes repeated calls harmless, each returning OK.
        /// </summary>
        public ResultInfo Disconnect()
        {
            if (_kdrive_hub >= 0)
            {
                kdrive_ap_remove_telegram_callback(_kdrive_hub, _kdrive_hub_telegram_callback_key);
                kdrive_ap_close(_kdrive_hub);
                kdrive_ap_release(_kdrive_hub);
                _kdrive_hub = -1;

                LogMfc.Debug($"Net Communication: KNX communication disconnected.");
            }
            return ResultInfo.OK;
        }

        public bool IsConnected
        {
            // Asks the library with the current handle, which is -1 before the first connect and
            // after Disconnect.
            get { return kdrive_ap_is_open(_kdrive_hub); }
        }

        /// <summary>
        /// Only rebuilds the connection when the library reports the link closed; an open link
        /// returns OK untouched. The disconnect and connect results are merged with ResultInfo.Add
        /// so a failure in either reaches the caller.
        /// </summary>
        public ResultInfo ReConnect()
        {
            ResultInfo RtApp = null;

            try
            {
                if (!kdrive_ap_is_open(_kdrive_hub))
                {
                    LogMfc.Debug($"Net Communication: KNX communication reconnect {_connectInfo.DetailName}");

                    RtApp = ResultInfo.Add(RtApp, Disconnect());
                    RtApp = ResultInfo.Add(RtApp, _Connect());
                }
                else
                    RtApp = ResultInfo.OK;
            }
            catch (Exception e)
            {
                RtApp = ResultInfo.Add(RtApp, new ResultInfo(e, $"Net Communication: KNX communication reconnect {_connectInfo?.ToString()},"));
            }

            return RtApp;
        }

        public CommunicationInterface ConnectInfo
        {
            set { _connectInfo = value; }
            get { return _connectInfo; }
        }

        /// <summary>
        /// Tests an interface by really connecting with it: the given settings replace the stored
        /// ones and the port is left connected on success. A null interface yields CantConnect
        /// without touching the current link.
        /// </summary>
        public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            ResultInfo RtApp = ResultInfo.OK;

            try
            {
                if (oConnectInfo != null)
                {
                    _connectInfo = oConnectInfo;
                    RtApp = ResultInfo.Add(RtApp, Disconnect());
                    RtApp = ResultInfo.Add(RtApp, _Connect());
                }
                else
                    RtApp = new ResultInfo(SystemMessageId.CantConnect, $"{_connectInfo}");
            }
            catch (Exception e)
            {
                RtApp = ResultInfo.Add(RtApp, new ResultInfo(e, $"Net Communication: OPCDA communication connect test to {oConnectInfo.DetailName}"));
            }

            return RtApp;
        }

        #endregion

        #region Modul manipulating

        public ResultInfo InitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        #endregion

        #region Port manipulating

        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            // Sends the port's current connector value; the overload below encodes from
            // port.Current as well.
            return SetPortValue(port, port.Current);
        }

        /// <summary>
        /// Encodes port.Current into a telegram payload by the port's ConfigType and sends it as a
        /// group write. Nothing is sent and OK is returned when the value has no value or the type
        /// has no case here. Each encoder gets data_len by address so it can write back the length
        /// it produced before the payload goes to _SetPortValue.
        /// </summary>
        public unsafe ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            // KNX Telegrams has a fixed data contents, the maximal length is only 14 octets.
            byte[] data = new byte[14];
            // Starts at the buffer capacity so the encoder knows how much room it has.
            uint data_len = 14;
            ResultInfo RtApp = ResultInfo.OK;

            if (port.Current.Value.HasValue)
            {
                // ConfigType is reinterpreted as the KNX data point type enum; each case picks the
                // encoder whose native parameter type matches.
                switch ((Ports.Extensions.KNX.DataPointTypes)port.ConfigType)
                {
                    case Ports.Extensions.KNX.DataPointTypes.DPT1:
                        {
                            if (port.Trace)
                                LogMfc.Debug($"Amd Write KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()}");

                            // 1 bit, for Input 1 and Ouput 1
                            kdrive_dpt_encode_dpt1(data, &data_len, port.Current.Value.HasValueGT0); // On\Off
                            // Sends any value greater than zero as on and zero or below as off.
                            RtApp = _SetPortValue(port, data, data_len);
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT5:
                        {
                            if (port.Trace)
                                LogMfc.Debug($"Amd Write KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()}");

                            // 8 bit, for Input 1 and Ouput 1
                            kdrive_dpt_encode_dpt5(data, &data_len, System.Convert.ToByte(port.Current.Value.Value)); // Value
                            // System.Convert raises an overflow exception for values outside
                            // 0..255, and this method does not catch it, so callers see it.
                            RtApp = _SetPortValue(port, data, data_len);
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT6:
                        {
                            if (port.Trace)
                                LogMfc.Debug($"Amd Write KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()}");

                            // 8 bit, for Input 1 and Ouput 1
                            kdrive_dpt_encode_dpt6(data, &data_len, System.Convert.ToSByte(port.Current.Value.Value)); // Value
                            // Signed 8-bit range -128..127; values outside it make System.Convert
                            // throw.
                            RtApp = _SetPortValue(port, data, data_len);
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT7:
                        {
                            if (port.Trace)
                                LogMfc.Debug($"Amd Write KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()}");

                            // 16 bit, for Input 1 and Ouput 1
                            kdrive_dpt_encode_dpt7(data, &data_len, System.Convert.ToUInt16(port.Current.Value.Value)); // Value
                            // Unsigned 16-bit range 0..65535 before encoding.
                            RtApp = _SetPortValue(port, data, data_len);
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT8:
                        {
                            if (port.Trace)
                                LogMfc.Debug($"Amd Write KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()}");

                            // 16 bit, for Input 1 and Ouput 1
                            kdrive_dpt_encode_dpt8(data, &data_len, System.Convert.ToInt16(port.Current.Value.Value)); // Value
                            // Signed 16-bit range -32768..32767 before encoding.
                            RtApp = _SetPortValue(port, data, data_len);
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT9:
                        {
                            if (port.Trace)
                                LogMfc.Debug($"Amd Write KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()}");

                            // 16 bit, for Input 1 and Ouput 1
                            kdrive_dpt_encode_dpt9(data, &data_len, System.Convert.ToSingle(port.Current.Value.Value)); // Value
                            // Converted to float, then handed to the DPT9 encoder.
                            RtApp = _SetPortValue(port, data, data_len);
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT10:
                        {
                            if (port.Trace)
                                LogMfc.Debug($"Amd Write KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()}");

                            // The time of day is taken from the local clock at send time, not from
                            // the port value; the port value only has to be present to trigger the
                            // send.
                            DateTime nTime = DateTime.Now;
                            if (port.Trace)
                                LogMfc.Debug($"    => is: {nTime.ToString()}");
                            // Day, hour, minute and second are passed as separate integers; with a
                            // clock of 14:05:09 on the 3rd this sends 3, 14, 5, 9.
                            kdrive_dpt_encode_dpt10(data, &data_len, nTime.Day, nTime.Hour, nTime.Minute, nTime.Second); // Value
                            RtApp = _SetPortValue(port, data, data_len);
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT11:
                        {
                            if (port.Trace)
                                LogMfc.Debug($"Amd Write KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()}");

                            // Sends today's local date, again ignoring the port value itself.
                            DateTime nDate = DateTime.Now;
                            if (port.Trace)
                                LogMfc.Debug($"    => is: {nDate.ToString()}");
                            kdrive_dpt_encode_dpt11(data, &data_len, nDate.Year, nDate.Month, nDate.Day); // Value
                            RtApp = _SetPortValue(port, data, data_len);
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT12:
                        {
                            if (port.Trace)
                                LogMfc.Debug($"Amd Write KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()}");

                            // 32 bit, for Input 1 and Ouput 1
                            kdrive_dpt_encode_dpt12(data, &data_len, System.Convert.ToUInt32(port.Current.Value.Value)); // Value
                            // Unsigned 32-bit conversion; negative values make System.Convert
                            // throw.
                            RtApp = _SetPortValue(port, data, data_len);
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT13:
                        {
                            if (port.Trace)
                                LogMfc.Debug($"Amd Write KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()}");

                            // 32 bit, for Input 1 and Ouput 1
                            kdrive_dpt_encode_dpt13(data, &data_len, System.Convert.ToInt32(port.Current.Value.Value)); // Value
                            // Signed 32-bit conversion before encoding.
                            RtApp = _SetPortValue(port, data, data_len);
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT14:
                        {
                            if (port.Trace)
                                LogMfc.Debug($"Amd Write KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()}");

                            // 32 bit, for Input 1 and Ouput 1
                            kdrive_dpt_encode_dpt14(data, &data_len, System.Convert.ToSingle(port.Current.Value.Value)); // Value
                            // Same float conversion as DPT9 but through the 32-bit DPT14 encoder.
                            RtApp = _SetPortValue(port, data, data_len);
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT16:
                        {
                            if (port.Trace)
                                LogMfc.Debug($"Amd Write KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()}, {port.Current.Value.ToString()}");

                            // chars, for Input 1 and Ouput 1(max length is 14 chars)
                            kdrive_dpt_encode_dpt16(data, &data_len, port.Current.Value.ToString().ToCharArray()); // Value
                            RtApp = _SetPortValue(port, data, data_len);
                        }
                        break;

                    // Data point types without an encoder here fall through silently and the
                    // method reports OK.
                    default: break;
                }
            }

            return RtApp;
        }

        /// <summary>
        /// Sends the encoded payload to the group address taken from the port's module, keeping
        /// only the low 16 bits of that address when casting to ushort.
        /// </summary>
        ResultInfo _SetPortValue(BasicPortBaseMfc port, byte[] data, uint datalen)
        {
            int rtcode = 0;
            if (port.Trace)
                LogMfc.Debug($"KNXComPort:_SetPortValue {port.ConfigType.ToString()}, {port.Modul.Address.ToString()} , {datalen.ToString()}");
            rtcode = kdrive_ap_group_write(_kdrive_hub, (ushort)port.Modul.Address, data, datalen);
            if (port.Trace)
                LogMfc.Debug($"KNXComPort:_SetPortValue {port.ConfigType.ToString()}, {port.Modul.Address.ToString()} , {rtcode.ToString()}");
            // Only positive return codes count as failure here and are mapped to
            // ComPortCommandError; zero and negative codes return OK.
            if (rtcode > 0)
            {
                LogMfc.Debug($"Net Communication: KNX communication _SetPortValue failed: {parseKDriveErrorCode(rtcode)}");
                return new ResultInfo(SystemMessageId.ComPortCommandError);
            }

            return ResultInfo.OK;
        }

        /// <summary>
        /// Starts a read for the port's current connector; the answer comes back asynchronously.
        /// </summary>
        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return GetPortValue(port, port.Current);
        }

        /// <summary>
        /// Only sends a group read request to the module address; the value is not returned here.
        /// The bus reply is a group response, which _OnCommunicationMsgReceived accepts and decodes
        /// into the port, so an OK result means only that the request went out.
        /// </summary>
        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            int rtcode = 0;

            if (port.Trace)
                LogMfc.Debug($"Amd Read KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()}");

            rtcode = kdrive_ap_group_read(_kdrive_hub, (ushort)port.Modul.Address);
            if (port.Trace)
                LogMfc.Debug($"Amd Read KNX {port.ConfigType.ToString()}, {port.Modul.Address.ToString()} , {rtcode.ToString()}");
            // Same positive-only failure rule as the write path.
            if (rtcode > 0)
            {
                LogMfc.Debug($"Net Communication: KNX communication _GetPortValue failed: {parseKDriveErrorCode(rtcode)}");
                return new ResultInfo(SystemMessageId.ComPortCommandError);
            }

            return ResultInfo.OK;
        }

        #endregion

        #region Common

        /// <summary>
        /// Creates a native access point and returns its integer handle, which this class keeps in
        /// _kdrive_hub.
        /// </summary>
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kdrive_ap_create();

        /// <summary>
        /// Frees the handle; called last in Disconnect after close.
        /// </summary>
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool kdrive_ap_release(int accesspoint);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kdrive_ap_open_ip(int accesspoint, String ip);

        /// <summary>
        /// Returns the number of USB interfaces found, only logged by _Connect.
        /// </summary>
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint kdrive_ap_enum_usb(int accesspoint);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kdrive_ap_open_usb(int accesspoint, uint usbID);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kdrive_ap_open_tiny_serial(int accesspoint, String com);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kdrive_ap_close(int accesspoint);

        /// <summary>
        /// Backs IsConnected and the ReConnect check.
        /// </summary>
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool kdrive_ap_is_open(int accesspoint);
        #endregion

        #region Group Communication

        /// <summary>
        /// Sends a group write of the encoded payload; the last argument receives the length filled
        /// in by the encoder.
        /// </summary>
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kdrive_ap_group_write(int accesspoint, UInt16 address, byte[] value, UInt32 bits);

        /// <summary>
        /// Requests the group value; the reply is delivered through the registered telegram
        /// callback.
        /// </summary>
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kdrive_ap_group_read(int accesspoint, UInt16 address);

        #endregion

        #region Callback abstraction
        // Callback declaration
        public delegate void kdrive_ap_telegram_callback(IntPtr telegram, UInt32 telegram_len);

        // Queue declaration
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kdrive_ap_enable_queue(int accesspoint, bool enabled);

        // Connect declaration
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_ap_register_telegram_callback(int accesspoint, kdrive_ap_telegram_callback callback, UInt32* key);

        /// <summary>
        /// Needs the key that registration wrote back, which _Connect stores in
        /// _kdrive_hub_telegram_callback_key.
        /// </summary>
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kdrive_ap_remove_telegram_callback(int accesspoint, UInt32 key);
        #endregion

        #region kdrive_ap_telegram_callback helper

        // Parser declarartion
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool kdrive_ap_is_group_write(IntPtr telegramm, uint len);

        /// <summary>
        /// Together with kdrive_ap_is_group_write this decides whether a telegram carries a value
        /// worth decoding.
        /// </summary>
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool kdrive_ap_is_group_response(IntPtr telegramm, uint len);

        /// <summary>
        /// Copies the telegram payload into data; datalen goes in as the buffer size and is read
        /// back as the payload length.
        /// </summary>
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_ap_get_group_data(IntPtr telegramm, uint len, byte[] data, uint* datalen);

        // Destination address
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_ap_get_dest(IntPtr telegramm, uint len, uint* adress);

        #endregion

        #region Properties of an access point

        /// <summary>
        /// Writes the current individual address through the pointer; used before and after setting
        /// it.
        /// </summary>
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_ap_get_ind_addr(int ap, UInt16* address);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kdrive_ap_set_ind_addr(int ap, UInt16 address);
        #endregion

        #region DataPoint encoders

        /// <summary>
        /// Each encoder fills data and writes the used length through len; each decoder reads len
        /// bytes and writes the value through its pointer.
        /// </summary>
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_encode_dpt1(byte[] data, uint* len, bool value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_decode_dpt1(byte[] data, uint len, bool* value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_encode_dpt5(byte[] data, uint* len, byte value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_decode_dpt5(byte[] data, uint len, byte* value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_encode_dpt6(byte[] data, uint* len, sbyte value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_decode_dpt6(byte[] data, uint len, sbyte* value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_encode_dpt7(byte[] data, uint* len, ushort value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_decode_dpt7(byte[] data, uint len, ushort* value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_encode_dpt8(byte[] data, uint* len, short value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_decode_dpt8(byte[] data, uint len, short* value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_encode_dpt9(byte[] data, uint* len, float value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_decode_dpt9(byte[] data, uint len, float* value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_encode_dpt10(byte[] data, uint* len, Int32 day, Int32 hour, Int32 minute, Int32 second);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_encode_dpt11(byte[] data, uint* len, Int32 year, Int32 month, Int32 day);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_encode_dpt12(byte[] data, uint* len, UInt32 value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_decode_dpt12(byte[] data, uint len, UInt32* value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_encode_dpt13(byte[] data, uint* len, Int32 value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_decode_dpt13(byte[] data, uint len, Int32* value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_encode_dpt14(byte[] data, uint* len, float value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_decode_dpt14(byte[] data, uint len, float* value);

        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int kdrive_dpt_encode_dpt16(byte[] data, uint* len, char[] value);

        /// <summary>
        /// Takes an unmanaged buffer for the decoded text, which the receive helper allocates and
        /// frees around the call.
        /// </summary>
        [DllImport("kdriveExpress.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kdrive_dpt_decode_dpt16(byte[] data, uint len, IntPtr value);
        #endregion

        #region kdrive communication callback

        /// <summary>
        /// Kept in a field so the delegate stays reachable by the garbage collector for as long as
        /// this instance lives, because the native library calls it long after registration.
        /// </summary>
        kdrive_ap_telegram_callback delKdrive_ap_telegram_callback;
        /// <summary>
        /// Registration key from _Connect, needed by Disconnect to unregister the callback.
        /// </summary>
        UInt32 _kdrive_hub_telegram_callback_key;
        /// <summary>
        /// Must be called before Connect: it creates the delegate that _Connect registers with the
        /// library.
        /// </summary>
        public ResultInfo Initialize(SchemaMfc schema)
        {
            delKdrive_ap_telegram_callback = _OnCommunicationMsgReceived;
            LogMfc.Debug(string.Format("Net Communication: KNX communication: initialized, hub ID: {0}.", "callback key"));
            LogMfc.Debug(string.Format("Net Communication: KNX communication: callback to _OnCommunicationMsgReceived() initialized."));
            return ResultInfo.OK;
        }

        /// <summary>
        /// Entry point called by the native library for every telegram. Only group writes and group
        /// responses are decoded; all other telegrams are ignored. Exceptions are reported rather
        /// than let out, so none escapes into the native caller.
        /// </summary>
        void _OnCommunicationMsgReceived(IntPtr telegram, uint telegram_len)
        {
            try
            {
                bool isGroupWrite = kdrive_ap_is_group_write(telegram, telegram_len);
                bool isGroupResponse = kdrive_ap_is_group_response(telegram, telegram_len);
                if (isGroupWrite || isGroupResponse)
                {
                    _OnCommunicationMsgReceived_heler(telegram, telegram_len);
                }
            }
            catch (Exception e)
            {
                MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, $"Net Communication: KNX communication kdrive callback to {ConnectionType.ToString()}," +
                        $" but get an error: {ConnectInfo.ToString()}, {e.Message}", e);
            }
        }

        /// <summary>
        /// Decodes one group telegram and stores its value in the matching port. The module is
        /// looked up by destination address combined with the interface ID, and only the module's
        /// first port receives the value.
        /// </summary>
        unsafe void _OnCommunicationMsgReceived_heler(IntPtr telegram, uint telegram_len)
        {
            // Destination address
            uint destAdress;
            kdrive_ap_get_dest(telegram, telegram_len, &destAdress);
            // Same 14-byte capacity as the send path; bufLen is in/out and holds the payload
            // length after the call.
            byte[] ibuf = new byte[14];
            uint bufLen = 14;
            int errorCode = kdrive_ap_get_group_data(telegram, telegram_len, ibuf, &bufLen);
            if (errorCode != 0)
                LogMfc.Debug($"Net Communication: KNX kdrive error callback, errorCode = {parseKDriveErrorCode(errorCode)}.");
            // find corresponding modul:
            BasicPortBaseMfc port_ = null;
            // Builds the schema key from destination address and interface ID: address 2305 on
            // interface 7 gives 2305 * 100000 + 7 = 230500007. The sum stays distinct per
            // interface only while IDs stay below 100000.
            ulong key = destAdress * 100000ul + _connectInfo.ID;
            AnyModulMfc modul = _connectInfo.Schema.FindModul(key);
            // Telegrams for addresses with no module, or a module without ports, are dropped.
            if ((modul == null) || (modul.PortListMfc.Count <= 0))
                return;
            // The value always goes to the first port of the module, so a module stands for one
            // group address and one value.
            port_ = (BasicPortBaseMfc)modul.PortListMfc.Values[0];
            // Returns without touching the port unless FreigabeEuI is set.
            if (port_ == null || !port_.FreigabeEuI)
                return;

            // The try/finally guarantees the reading flag is cleared even if a decoder or
            // SetValueFromPin throws.
            try
            {
                // Set lock indicator
                port_._isReading = true;

                // Marks the value Missing when payload extraction failed; the switch below still
                // decodes the buffer and may overwrite that mark.
                if (errorCode > 0)
                    port_.Current.Value = NullReasons.Missing;
                Ports.Extensions.KNX.DataPointTypes dataType = (Ports.Extensions.KNX.DataPointTypes)port_.ConfigType;
                if (port_.Trace)
                    LogMfc.Debug($"    => from Address {port_.Modul.Address.ToString()}, Type: {dataType.ToString()}");
                switch (dataType)
                {
                    case Ports.Extensions.KNX.DataPointTypes.DPT1:
                        bool bVal;
                        kdrive_dpt_decode_dpt1(ibuf, bufLen, &bVal);
                        // On/off is mapped to 100 and 0, so the same scale is used for the
                        // equality check and the stored value.
                        double curVal8 = bVal ? 100 : 0;

                        // KNXOut ports skip an update equal to the stored value, so an echo of a
                        // value just written is not applied again; other port types always take
                        // the received value.
                        if (port_.PortType == PortTypes.KNXOut)
                        {
                            if (port_.Current.Value.HasValue && curVal8 == port_.Current.Value.Value)
                                break;

                            if (bVal)
                                port_.Current.SetValueFromPin(100.0, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(0.0, port_.ReadBeforeWrite, true);

                            //Changes signaled from modul to schema => schema.RegisterChange
                        }
                        else
                        {
                            if (bVal)
                                port_.Current.SetValueFromPin(100.0, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(0.0, port_.ReadBeforeWrite, true);

                            //Changes not signaled from modul to schema => port.needRefresh
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT5:
                        byte val8;
                        kdrive_dpt_decode_dpt5(ibuf, bufLen, &val8);

                        if (port_.PortType == PortTypes.KNXOut)
                        {
                            if (port_.Current.Value.HasValue && val8 == port_.Current.Value.Value)
                                break;

                            // Values outside the port's Min..Max are stored as OutOfRange instead
                            // of the number: with Max 80, a received 90 becomes OutOfRange.
                            if (val8 > port_.Current.Max || val8 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val8, port_.ReadBeforeWrite, true);

                            //Changes signaled from modul to schema => schema.RegisterChange
                        }
                        else
                        {
                            if (val8 > port_.Current.Max || val8 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val8, port_.ReadBeforeWrite, true);

                            //Changes not signaled from modul to schema => port.needRefresh
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT6:
                        sbyte val0;
                        // Signed 8-bit value; a negative reading such as -5 is compared against
                        // Min as is.
                        kdrive_dpt_decode_dpt6(ibuf, bufLen, &val0);

                        if (port_.PortType == PortTypes.KNXOut)
                        {
                            if (port_.Current.Value.HasValue && val0 == port_.Current.Value.Value)
                                break;

                            if (val0 > port_.Current.Max || val0 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val0, port_.ReadBeforeWrite, true);

                            //Changes signaled from modul to schema => schema.RegisterChange
                        }
                        else
                        {
                            if (val0 > port_.Current.Max || val0 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val0, port_.ReadBeforeWrite, true);

                            //Changes not signaled from modul to schema => port.needRefresh
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT7:
                        ushort val7;
                        // Unsigned 16-bit decode; the range and equality checks work on the
                        // widened number.
                        kdrive_dpt_decode_dpt7(ibuf, bufLen, &val7);

                        if (port_.PortType == PortTypes.KNXOut)
                        {
                            if (port_.Current.Value.HasValue && val7 == port_.Current.Value.Value)
                                break;

                            if (val7 > port_.Current.Max || val7 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val7, port_.ReadBeforeWrite, true);
                                                       
                            //Changes signaled from modul to schema => schema.RegisterChange
                        }
                        else
                        {
                            if (val7 > port_.Current.Max || val7 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val7, port_.ReadBeforeWrite, true);

                            //Changes not signaled from modul to schema => port.needRefresh
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT8:
                        Int16 val_8;
                        // Signed 16-bit decode, checked against the same Min..Max bounds as the
                        // other numeric types.
                        kdrive_dpt_decode_dpt8(ibuf, bufLen, &val_8);

                        if (port_.PortType == PortTypes.KNXOut)
                        {
                            if (port_.Current.Value.HasValue && val_8 == port_.Current.Value.Value)
                                break;

                            if (val_8 > port_.Current.Max || val_8 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val_8, port_.ReadBeforeWrite, true);
                             
                            //Changes signaled from modul to schema => schema.RegisterChange
                        }
                        else
                        {
                            if (val_8 > port_.Current.Max || val_8 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val_8, port_.ReadBeforeWrite, true);

                            //Changes not signaled from modul to schema => port.needRefresh
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT9:
                        float val9;
                        // The float is compared with exact equality, so a tiny difference still
                        // counts as a change on KNXOut ports.
                        kdrive_dpt_decode_dpt9(ibuf, bufLen, &val9);

                        if (port_.PortType == PortTypes.KNXOut)
                        {
                            if (port_.Current.Value.HasValue && val9 == port_.Current.Value.Value)
                                break;

                            if (val9 > port_.Current.Max || val9 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val9, port_.ReadBeforeWrite, true);
                            
                            //Changes signaled from modul to schema => schema.RegisterChange
                        }
                        else
                        {
                            if (val9 > port_.Current.Max || val9 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val9, port_.ReadBeforeWrite, true);

                            //Changes not signaled from modul to schema => port.needRefresh
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT12:
                        UInt32 val_12;
                        // Unsigned 32-bit decode; large values are still range checked against Max
                        // before storing.
                        kdrive_dpt_decode_dpt12(ibuf, bufLen, &val_12);

                        if (port_.PortType == PortTypes.KNXOut)
                        {
                            if (port_.Current.Value.HasValue && val_12 == port_.Current.Value.Value)
                                break;

                            if (val_12 > port_.Current.Max || val_12 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val_12, port_.ReadBeforeWrite, true);
            
                            
                            //Changes signaled from modul to schema => schema.RegisterChange
                        }
                        else
                        {
                            if (val_12 > port_.Current.Max || val_12 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val_12, port_.ReadBeforeWrite, true);

                            //Changes not signaled from modul to schema => port.needRefresh
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT13:
                        Int32 val_13;
                        // Signed 32-bit decode, handled like the other numeric cases.
                        kdrive_dpt_decode_dpt13(ibuf, bufLen, &val_13);

                        if (port_.PortType == PortTypes.KNXOut)
                        {
                            if (port_.Current.Value.HasValue && val_13 == port_.Current.Value.Value)
                                break;

                            if (val_13 > port_.Current.Max || val_13 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val_13, port_.ReadBeforeWrite, true);
                              
                            //Changes signaled from modul to schema => schema.RegisterChange
                        }
                        else
                        {
                            if (val_13 > port_.Current.Max || val_13 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val_13, port_.ReadBeforeWrite, true);

                            //Changes not signaled from modul to schema => port.needRefresh
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT14:
                        float val_14;
                        // 32-bit float decode, compared and range checked like DPT9.
                        kdrive_dpt_decode_dpt14(ibuf, bufLen, &val_14);

                        if (port_.PortType == PortTypes.KNXOut)
                        {
                            if (port_.Current.Value.HasValue && val_14 == port_.Current.Value.Value)
                                break;

                            if (val_14 > port_.Current.Max || val_14 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val_14, port_.ReadBeforeWrite, true);
                            
                            //Changes signaled from modul to schema => schema.RegisterChange
                        }
                        else
                        {
                            if (val_14 > port_.Current.Max || val_14 < port_.Current.Min)
                                port_.Current.SetValueFromPin(NullReasons.OutOfRange, port_.ReadBeforeWrite, true);
                            else
                                port_.Current.SetValueFromPin(val_14, port_.ReadBeforeWrite, true);

                            //Changes not signaled from modul to schema => port.needRefresh
                        }
                        break;

                    case Ports.Extensions.KNX.DataPointTypes.DPT16:
                        String val_16 = String.Empty;
                        // A 64-byte unmanaged buffer receives the decoded text and is freed right
                        // after the text is copied into a managed string.
                        IntPtr nativeUtf8 = Marshal.AllocHGlobal(64);
                        kdrive_dpt_decode_dpt16(ibuf, bufLen, nativeUtf8);
                        // With an empty payload the text stays String.Empty.
                        if (bufLen > 0)
                        {
                            val_16 = Marshal.PtrToStringAuto(nativeUtf8);
                        }
                        Marshal.FreeHGlobal(nativeUtf8);
                        if (port_.Trace)
                            LogMfc.Debug($"    => Value: [{val_16}] from Address {port_.Modul.Address.ToString()}, Type: {dataType.ToString()}");
                        
                        if (port_.PortType == PortTypes.KNXOut)
                        {
                            // KNXOut ports compare the received text with the stored value's text
                            // form and skip the update when they match.
                            if (port_.Current.Value.HasValue && val_16.Equals(port_.Current.Value.ToString()))
                                break;

                            // Text is stored by constructing a DoubleN from the string and
                            // assigning it directly, bypassing SetValueFromPin and the range
                            // check.
                            DoubleN val = new DoubleN(val_16);
                            port_.Current.Value = val;
                            //Changes signaled from modul to schema => schema.RegisterChange
                        }
                        else
                        {
                            DoubleN val = new DoubleN(val_16);
                            port_.Current.Value = val;
                            //Changes not signaled from modul to schema => port.needRefresh
                        }
                        break;

                    // Types without a decoder here, such as DPT10 and DPT11, leave the port
                    // unchanged apart from a possible Missing mark.
                    default:
                        break;
                }
            }
            finally
            {
                // Cleared on every path, including early breaks from the switch.
                port_._isReading = false;
            }
        }

        /// <summary>
        /// Builds a log text from a library return code: the digits, followed directly by the
        /// KdriveErrorCodes member name when one is defined. A defined code of 3 gives "3" plus its
        /// name with no separator; an undefined code gives only "3".
        /// </summary>
        string parseKDriveErrorCode(int code)
        {
            string result = $"{code}";
            if (Enum.IsDefined(typeof(KdriveErrorCodes), code))
                result += Enum.GetName(typeof(KdriveErrorCodes), code);
            return result;
        }
        #endregion

        #region Port manipulating

        /// <summary>
        /// Nothing is configured on the bus side; the data point type is read from ConfigType on
        /// each write and each receive.
        /// </summary>
        public ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            // Always OK
            return ResultInfo.OK;
        }

        public ResultInfo GetPortConfig(BasicPortBaseMfc port)
        {
            // Always OK
            return ResultInfo.OK;
        }

        public ResultInfo SetPortMode(KombiPortBaseMfc port)
        {
            // Always OK
            return ResultInfo.OK;
        }

        public ResultInfo GetPortMode(KombiPortBaseMfc port)
        {
            // Always OK
            return ResultInfo.OK;
        }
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

        /// <summary>
        /// Throws before assigning any out parameter, so callers must catch NotSupportedException
        /// rather than read the outputs.
        /// </summary>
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
