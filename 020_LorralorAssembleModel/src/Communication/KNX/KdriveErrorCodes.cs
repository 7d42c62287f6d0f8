namespace Lorralor.Assemble.Model.Communication.KNX
{
    /// <summary>
    /// Every value is set explicitly, so reordering members leaves the numbers unchanged.
    /// </summary>
    public enum KdriveErrorCodes
    {
        /// <summary>
        /// Zero is success and also the default, so an uninitialised code reads as no error.
        /// </summary>
        KDRIVE_ERROR_NONE = 0, // everything is OK
        KDRIVE_UNKNOWN_ERROR = 1, // undefined error
        KDRIVE_POCO_ERROR = 2, // underlying POCO error
        KDRIVE_TIMEOUT_ERROR = 3, // timeout during an operation
        KDRIVE_SOCKET_ERROR = 4, // socket error
        KDRIVE_UNSUPPORTED_DEVICE_ERROR = 5, // device does not offer the requested interface
        KDRIVE_BUFFER_TOO_SMALL_ERROR = 6, // buff
        KDRIVE_AP_DESCRIPTOR_NOT_FOUND_ERROR = 7, // ApDescriptor not found
        KDRIVE_SP_DESCRIPTOR_NOT_FOUND_ERROR = 8, // SpDescriptor not found
        KDRIVE_UNSUPPORTED_ERROR = 9, // unsupported operation
        KDRIVE_INVALID_LICENSE_ERROR = 10, // invalid license
        /// <summary>
        /// The values jump from 10 to 13; casting 11 or 12 gives an unnamed value, and ToString
        /// prints only the number.
        /// </summary>
        KDRIVE_GODIAG_DESCRIPTOR_NOT_FOUND_ERROR = 13, // GodiagDescriptor not found
        /// <summary>
        /// Access-port codes start at 0x1000 (4096), apart from the general codes 0 to 13; for
        /// example, 0x100a is 4106.
        /// </summary>
        KDRIVE_AP_ACCESS_PORT_ERROR = 0x00001000, // general
        KDRIVE_AP_NOT_FOUND_AVAILABLE_PORTS_ERROR = 0x00001001, // no ports found to which to connect
        KDRIVE_AP_PORT_NOT_OPEN_ERROR = 0x00001002, // port not open
        KDRIVE_AP_UNSUPPORTED_PORT_TYPE_ERROR = 0x00001003, // unsupported port type
        KDRIVE_AP_UNSUPPORTED_PROTOCOL_ERROR = 0x00001004, // unsupported KNX protocol
        KDRIVE_AP_UNSUPPORTED_LAYER_ERROR = 0x00001005, // unsupported KNX layer
        KDRIVE_AP_PROTOCOL_WRITE_VALIDATION_ERROR = 0x00001006, // device object value after write differs from WriteValue
        KDRIVE_AP_LDM_MGMT_PROPERTY_ERROR = 0x00001007, // error writing property of local device management
        KDRIVE_AP_LDM_WRITE_ERROR = 0x00001008, // error writing data via the local device management
        KDRIVE_AP_NO_RESPONSE_LOCAL_DEVICE_ERROR = 0x00001009, // no response from a local device
        KDRIVE_AP_L_DATA_CONFIRM_TIMEOUT_ERROR = 0x0000100a, // no L_data.con from the local device animplementation
        KDRIVE_AP_KNX_NET_IP_ERROR = 0x0000100b, // error occured on the KNXnet/IP layer
        KDRIVE_AP_HOST_PROTOCOL_TYPE_ERROR = 0x0000100c, // host protocol type not supported by the KNXnet/IP device
        KDRIVE_AP_VERSION_NOT_SUPPORTED_ERROR = 0x0000100d, // KNXnet/IP protocol version not supported by the device
        KDRIVE_AP_SEQUENCE_NUMBER_ERROR = 0x0000100e, // expected sequence number found witin a KNXnet/IP-Frame
        KDRIVE_AP_CONNECTION_TYPE_ERROR = 0x0000100f, // invalid connection type within a KNXnet/I telegram
        KDRIVE_AP_CONNECTION_OPTION_ERROR = 0x00001010, // requested connection option not supported by the KNXnet/IP implementation
        KDRIVE_AP_NO_MORE_CONNECTIONS_ERROR = 0x00001011, // Communication partner has no resources left to open another connection over KNXnet/IP
        KDRIVE_AP_TUNNELING_LAYER_ERROR = 0x00001012, // Tunneling connections only support Tunnel.LinkLayer
        KDRIVE_AP_CONNECTION_ID_ERROR = 0x00001013, // unexpected/unknown connection id was received from server
        KDRIVE_AP_DATA_CONNECTION_ERROR = 0x00001014, // error with the KNXnet/IP DataConnection, if it occurrs, the tunnel is mostly also inactive
        KDRIVE_AP_KNX_CONNECTION_ERROR = 0x00001015, // error with the KNX layer connection
        KDRIVE_AP_INVALID_TELEGRAM_ERROR = 0x00001016, // error with a KNX telegram within KNXnet/IP frame
        KDRIVE_AP_TELEGRAM_TIMEOUT_ERROR = 0x00001017, // no service response received within the expected timeframe
    }
}
