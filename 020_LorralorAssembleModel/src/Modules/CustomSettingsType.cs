/*
 * Serializable one-byte keys for a module's custom settings, numbered 0 to 24 without gaps;
 * Compatiblity50, at 0, is the default.
 */
using System;

namespace Lorralor.Assemble.Model.Modules
{
    [Serializable]
    public enum CustomSettingsType : byte
    {
        Compatiblity50 = 0,
        Port = 1,
        PWMFrequence = 2,
        Baudrate = 3,
        ReadTimeout = 4,
        WriteTimeout = 5,
        Parity = 6,
        Databits = 7,
        Stopbits = 8,
        RTDWire = 9,
        RTDFilter = 10,
        Speed = 11,
        PWMModulType = 12,
        ModulPwmFreq = 13,
        Frequency = 14,
        MODBUS_SERIAL_SPEED = 15,
        CommunicationPLC_Port_Timeoutres = 16,
        CommunicationPLC_Port_Timeoutrese = 17,
        UDPServerPort = 18,
        /// <summary>
        /// The AXLFRS485 and AXLFRTD keys, 19 to 24, are separate from the general Baudrate,
        /// Parity, Stopbits and RTD keys above.
        /// </summary>
        AXLFRS485_BAUDRATE = 19,
        AXLFRS485_BITLENGTH = 20,
        AXLFRS485_PARITY = 21,
        AXLFRS485_STOPBITS = 22,
        AXLFRTD_FILTER = 23,
        AXLFRTD_LEITER = 24
    }
}
