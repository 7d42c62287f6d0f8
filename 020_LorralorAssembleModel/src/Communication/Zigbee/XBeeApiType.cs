/*
 * Serializable one-byte XBee frame type codes; every response, status, received packet and
 * indicator here has a code of 0x80 or above, and every request or command has one below.
 */
using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the XBee API Message types.
    /// </summary>
    [Serializable]
    public enum XBeeApiType : byte
    {
        /// <summary>
        /// Members are not in numeric order. Paired codes differ by 0x80: AtCommand 0x08 and
        /// AtCommandResponse 0x88, RemoteAtCommandRequest 0x17 and RemoteAtCommandResponse 0x97.
        /// </summary>
        ModemStatus = 0x8A,
        AtCommand = 0x08,
        AtCommandQueueParameterValue = 0x09,
        AtCommandResponse = 0x88,
        RemoteAtCommandRequest = 0x17,
        RemoteAtCommandResponse = 0x97,
        /// <summary>
        /// TxRequest64 has 0, so default(XBeeApiType) and an unset field read as TxRequest64.
        /// </summary>
        TxRequest64 = 0x00,
        TxRequest16 = 0x01,
        TxStatus = 0x89,
        RxPacket64 = 0x80,
        RxPacket16 = 0x81,
        ZNetTxRequest = 0x10,
        ExplicitAddressingZigBeeCommandFrame = 0x11,
        ZNetTxStatus = 0x8B,
        ZNetRxPacket = 0x90,
        ZNetExplicitRxIndicator = 0x91,
        ZNetIODataSampleRxIndicator = 0x92,
        XBeeSensorReadIndicator = 0x94,
        NodeIdentificationIndicator = 0x95
    }
}
