using System;
using System.Net.Sockets;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Bus
{
    /// <summary>
    /// Modbus TCP gateway onto a Velvenex RTU bus: the register requests (0x03, 0x04, 0x06, 0x10)
    /// of a TCP client are passed to the RTU link and answered from it. Unit 0 stands for the
    /// general address. A module that does not answer gives exception 0x0B, any other function
    /// exception 0x01.
    /// </summary>
    public class VelvenexModbusGateway
    {
        private readonly byte _generalAddress;
        private readonly ModbusSlaveTCP.TCPHandler _tcpHandler;
        private ConnectModbusRTU _rtu;

        public bool Trace { get; set; }

        public VelvenexModbusGateway(byte generalAddress, int port)
        {
            _generalAddress = generalAddress;
            _tcpHandler = new ModbusSlaveTCP.TCPHandler(port);
            _tcpHandler.DataReceived += TcpHandler_DataReceived;
        }

        /// <summary>
        /// Serves over this RTU link; after a reconnect only the link changes.
        /// </summary>
        public void Start(ConnectModbusRTU rtu)
        {
            _rtu = rtu;
            if (!_tcpHandler.IsOpen())
                _tcpHandler.Connect();
        }

        public void Stop()
        {
            _tcpHandler.Disconnect();
            _rtu = null;
        }

        private void TcpHandler_DataReceived(NetworkStream stream, ModbusSlaveTCP.ModbusMessage message, byte[] bytes)
        {
            try
            {
                byte[] answer = Forward(bytes);
                // MBAP header: transaction and protocol id echoed, then the length of unit id and PDU.
                byte[] frame = new byte[answer.Length + 6];
                frame[0] = (byte)(message.transactionIdentifier >> 8);
                frame[1] = (byte)message.transactionIdentifier;
                frame[2] = (byte)(message.protocolIdentifier >> 8);
                frame[3] = (byte)message.protocolIdentifier;
                frame[4] = (byte)(answer.Length >> 8);
                frame[5] = (byte)answer.Length;
                answer.CopyTo(frame, 6);
                stream.Write(frame, 0, frame.Length);
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc("VelvenexModbusGateway", exc);
            }
        }

        /// <summary>
        /// The answer (unit id and PDU) to one request (unit id and PDU).
        /// </summary>
        internal byte[] Forward(byte[] request)
        {
            byte unit = request[0];
            byte function = request[1];
            byte address = unit == 0 ? _generalAddress : unit;
            ConnectModbusRTU rtu = _rtu;
            if (rtu == null)
                return new byte[] { unit, (byte)(function | 0x80), 0x0B };
            ushort register = (ushort)(request[2] << 8 | request[3]);
            ushort count = (ushort)(request[4] << 8 | request[5]);
            if (Trace)
                LogMfc.Debug("VelvenexModbusGateway " + address + " FC" + function + " " + register + " " + count);
            switch (function)
            {
                case 0x03:
                case 0x04:
                    DoubleN[] values = rtu.ReadMulti(address, (ReadFunctions)function, register, count, Trace);
                    byte[] answer = new byte[3 + count * 2];
                    answer[0] = unit;
                    answer[1] = function;
                    answer[2] = (byte)(count * 2);
                    for (int i = 0; i < count; i++)
                    {
                        if (values == null || i >= values.Length || !values[i].HasValue)
                            return new byte[] { unit, (byte)(function | 0x80), 0x0B };
                        ushort value = (ushort)(int)values[i].Value;
                        answer[3 + i * 2] = (byte)(value >> 8);
                        answer[4 + i * 2] = (byte)value;
                    }
                    return answer;
                case 0x06:
                    bool errorResponse;
                    if (rtu.WriteRegister(address, register, count, Trace, out errorResponse))
                        return new byte[] { unit, function, request[2], request[3], request[4], request[5] };
                    return new byte[] { unit, (byte)(function | 0x80), (byte)(errorResponse ? 0x04 : 0x0B) };
                case 0x10:
                    ushort[] registers = new ushort[count];
                    for (int i = 0; i < count; i++)
                        registers[i] = (ushort)(request[7 + i * 2] << 8 | request[8 + i * 2]);
                    if (rtu.WriteMultiRegister(address, register, registers, Trace))
                        return new byte[] { unit, function, request[2], request[3], request[4], request[5] };
                    return new byte[] { unit, (byte)(function | 0x80), 0x0B };
                default:
                    return new byte[] { unit, (byte)(function | 0x80), 0x01 };
            }
        }
    }
}
