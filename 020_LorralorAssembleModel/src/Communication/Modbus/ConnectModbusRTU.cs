using System;
using System.IO.Ports;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.Modbus
{
    /// <summary>
    /// Modbus RTU master on a serial port. Frames are built and decoded by the base class in
    /// protocol mode 1 (RTU, trailing checksum). The Torvonix* methods serve the Futus modules:
    /// the "Double" ones try a second time when the first answer is missing or wrong, the
    /// broadcast ones address all modules at once.
    /// </summary>
    public class ConnectModbusRTU : ConnectModbusBase
    {
        private const byte RTU = 1;

        private readonly SerialPort _serialPort;

        private readonly int _sleepTime;

        private readonly string _comm_info;

        /// <summary>
        /// RTS and DTR stay low, for adapters whose direction line is wired as an input.
        /// </summary>
        public bool ManualRTS { get; set; }

        public ConnectModbusRTU(CommunicationInterface ci, string portName, int baudRate, int dataBits, StopBits stopBits, Parity parity, int sleepTime, int sendTimeout, int receiveTimeout) : base(ci)
        {
            _serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            _serialPort.ReadTimeout = receiveTimeout > 0 ? receiveTimeout : 1000;
            _serialPort.WriteTimeout = sendTimeout > 0 ? sendTimeout : 1000;
            _sleepTime = sleepTime;
            _comm_info = portName;
        }

        public int Baudrate => _serialPort.BaudRate;

        public Parity Parity => _serialPort.Parity;

        /// <summary>
        /// Changes line settings; they take effect on the next Connect.
        /// </summary>
        public void ModifyCommPort(int baudRate, Parity parity, int sendTimeout, int receiveTimeout)
        {
            _serialPort.BaudRate = baudRate;
            _serialPort.Parity = parity;
            _serialPort.WriteTimeout = sendTimeout;
            _serialPort.ReadTimeout = receiveTimeout;
        }

        public override void Connect()
        {
            if (_serialPort.IsOpen)
            {
                return;
            }
            if (ManualRTS)
            {
                _serialPort.RtsEnable = false;
                _serialPort.DtrEnable = false;
            }
            _serialPort.Open();
            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();
        }

        public override void Disconnect()
        {
            try
            {
                if (_serialPort.IsOpen)
                {
                    _serialPort.Close();
                }
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc(_comm_info + ": Disconnect", ex);
            }
        }

        public override bool IsOpen()
        {
            return _serialPort.IsOpen;
        }

        /// <summary>
        /// Length of the answer to a request: a read answer carries a byte count, a write answer
        /// echoes six bytes, an exception answer has three; each plus the checksum.
        /// </summary>
        private static int ExpectedLength(byte function, ushort count)
        {
            switch (function)
            {
                case 1:
                case 2:
                    return 5 + (count + 7) / 8;
                case 3:
                case 4:
                    return 5 + 2 * count;
                default:
                    return 8;
            }
        }

        /// <summary>
        /// Sends a frame and reads its answer. Returns the number of bytes received, 0 when nothing
        /// usable came back. A broadcast without answer returns right after sending.
        /// </summary>
        private int WriteAndRead(byte[] message, int length, int expected, bool waitForAnswer, bool trace)
        {
            if (!IsOpen())
            {
                Connect();
            }
            _serialPort.DiscardInBuffer();
            _serialPort.Write(message, 0, length);
            if (trace)
            {
                LogMfc.TraceBytes(message, length, "Send    ");
            }
            if (!waitForAnswer)
            {
                Thread.Sleep(_sleepTime);
                return 0;
            }

            int received = 0;
            DateTime end = DateTime.Now.AddMilliseconds(_serialPort.ReadTimeout);
            while (received < expected && DateTime.Now < end)
            {
                try
                {
                    received += _serialPort.Read(_response_message, received, Math.Min(expected, _response_message.Length) - received);
                }
                catch (TimeoutException)
                {
                    break;
                }
                // An exception answer is shorter: function code with the high bit set.
                if (received >= 2 && (_response_message[1] & 0x80) != 0)
                {
                    expected = 5;
                }
            }
            if (trace)
            {
                LogMfc.TraceBytes(_response_message, received, "Received");
            }
            Thread.Sleep(_sleepTime);
            return received == expected ? received : 0;
        }

        private bool WriteAnswerOk(byte[] message, int received)
        {
            return received == 8 && CrcHelper.CheckCrc(ref _response_message, received)
                && _response_message[0] == message[0] && _response_message[1] == message[1];
        }

        private int ReadFrame(byte address, ushort registerID, ReadFunctions function, ushort count, bool trace)
        {
            uint len;
            CreateReadMessage(RTU, address, registerID, (byte)function, count, _write_message, out len);
            return WriteAndRead(_write_message, (int)len, ExpectedLength((byte)function, count), true, trace);
        }

        public override DoubleN Read(byte address, ModbusPortConfigItem config, bool trace)
        {
            return Read(address, config.RegisterID, config.FunctionRead, config.Quantity, trace, config.DataType, config.Signed, config.ByteOrder);
        }

        public override DoubleN Read(byte address, ushort registerID, ReadFunctions function, ushort count, bool trace, DataTypes dataType, bool signed, ByteOrders order)
        {
            MonitorExt.Enter(ComInterface.LockObject);
            try
            {
                int re = ReadFrame(address, registerID, function, count, trace);
                return DecodeValue(_response_message, re, RTU, address, function, count, dataType, signed, order, trace);
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc(_comm_info + ": Read", ex);
                return (DoubleN)NullReasons.CommunicationError;
            }
            finally
            {
                MonitorExt.Exit(ComInterface.LockObject);
            }
        }

        public override DoubleN ReadDouble(byte address, ushort registerID, ReadFunctions function, ushort count, bool trace, DataTypes dataType, bool signed, ByteOrders order)
        {
            DoubleN value = Read(address, registerID, function, count, trace, dataType, signed, order);
            if (value.NullReason == NullReasons.CommunicationError)
            {
                value = Read(address, registerID, function, count, trace, dataType, signed, order);
            }
            return value;
        }

        public override DoubleN[] ReadMulti(byte address, ModbusPortConfigItem config, bool trace)
        {
            MonitorExt.Enter(ComInterface.LockObject);
            try
            {
                var first = config.MultiConfigs[0];
                var last = config.MultiConfigs[config.MultiConfigs.Count - 1];
                ushort num = (ushort)(last.RegisterID - first.RegisterID + last.Quantity);
                int re = ReadFrame(address, config.RegisterID, config.FunctionRead, num, trace);
                return DecodeMultiValue(_response_message, re, RTU, address, config, num);
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc(_comm_info + ": ReadMulti", ex);
                return CreateMultiCommunicationError(config);
            }
            finally
            {
                MonitorExt.Exit(ComInterface.LockObject);
            }
        }

        public override DoubleN[] ReadMulti(byte address, ReadFunctions function, ushort startRegister, ushort quantity, bool trace)
        {
            MonitorExt.Enter(ComInterface.LockObject);
            try
            {
                int re = ReadFrame(address, startRegister, function, quantity, trace);
                return DecodeMultiValue(_response_message, re, RTU, address, (byte)function, quantity);
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc(_comm_info + ": ReadMulti", ex);
                return CreateMultiCommunicationError(quantity);
            }
            finally
            {
                MonitorExt.Exit(ComInterface.LockObject);
            }
        }

        public override bool Write(byte address, ModbusPortConfigItem config, double value, bool trace)
        {
            MonitorExt.Enter(ComInterface.LockObject);
            try
            {
                uint len;
                CreateWriteMessage(RTU, address, config, value, trace, _write_message, out len);
                if (len == 0)
                {
                    return false;
                }
                return WriteAnswerOk(_write_message, WriteAndRead(_write_message, (int)len, 8, address != 0, trace));
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc(_comm_info + ": Write", ex);
                return false;
            }
            finally
            {
                MonitorExt.Exit(ComInterface.LockObject);
            }
        }

        public override bool WriteRegister(byte address, ushort registerId, ushort value, bool trace, out bool errorResponse)
        {
            errorResponse = false;
            MonitorExt.Enter(ComInterface.LockObject);
            try
            {
                uint len;
                CreateWriteRegisterMessage(RTU, address, registerId, value, _write_message, out len);
                int re = WriteAndRead(_write_message, (int)len, 8, true, trace);
                errorResponse = re == 5 && (_response_message[1] & 0x80) != 0;
                return WriteAnswerOk(_write_message, re);
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc(_comm_info + ": WriteRegister", ex);
                return false;
            }
            finally
            {
                MonitorExt.Exit(ComInterface.LockObject);
            }
        }

        public override bool WriteRegisterDouble(byte address, ushort registerId, ushort value, bool trace)
        {
            return WriteRegister(address, registerId, value, trace) || WriteRegister(address, registerId, value, trace);
        }

        public override bool WriteMultiRegister(byte address, ushort registerId, ushort[] value, bool trace)
        {
            MonitorExt.Enter(ComInterface.LockObject);
            try
            {
                uint len;
                CreateWriteMultiRegisterMessage(RTU, address, registerId, value, _write_message, out len);
                return WriteAnswerOk(_write_message, WriteAndRead(_write_message, (int)len, 8, true, trace));
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc(_comm_info + ": WriteMultiRegister", ex);
                return false;
            }
            finally
            {
                MonitorExt.Exit(ComInterface.LockObject);
            }
        }

        #region Futus modules

        public DoubleN TorvonixReadDouble(byte address, ushort registerID, ReadFunctions function, ushort count, bool trace, DataTypes dataType, bool signed, ByteOrders order)
        {
            return ReadDouble(address, registerID, function, count, trace, dataType, signed, order);
        }

        public DoubleN[] TorvonixReadMultiDouble(byte address, ReadFunctions function, ushort startRegister, ushort quantity, bool trace)
        {
            DoubleN[] values = ReadMulti(address, function, startRegister, quantity, trace);
            if (values.Length > 0 && values[0].NullReason == NullReasons.CommunicationError)
            {
                values = ReadMulti(address, function, startRegister, quantity, trace);
            }
            return values;
        }

        public bool TorvonixWriteRegisterDouble(byte address, ushort registerId, ushort value, bool trace)
        {
            return WriteRegisterDouble(address, registerId, value, trace);
        }

        /// <summary>
        /// Waits retryPause milliseconds before the second try.
        /// </summary>
        public bool TorvonixWriteRegisterDouble(byte address, ushort registerId, ushort value, bool trace, int retryPause)
        {
            if (WriteRegister(address, registerId, value, trace))
            {
                return true;
            }
            Thread.Sleep(retryPause);
            return WriteRegister(address, registerId, value, trace);
        }

        public bool TorvonixWriteMultiRegisterDouble(byte address, ushort registerId, ushort[] value, bool trace)
        {
            return WriteMultiRegister(address, registerId, value, trace) || WriteMultiRegister(address, registerId, value, trace);
        }

        /// <summary>
        /// Modules do not answer a broadcast, so nothing is read back.
        /// </summary>
        public void TorvonixWriteBroadcastRegisterWithoutAnswer(byte address, ushort registerId, ushort value, bool trace)
        {
            MonitorExt.Enter(ComInterface.LockObject);
            try
            {
                uint len;
                CreateWriteRegisterMessage(RTU, address, registerId, value, _write_message, out len);
                WriteAndRead(_write_message, (int)len, 0, false, trace);
            }
            finally
            {
                MonitorExt.Exit(ComInterface.LockObject);
            }
        }

        /// <summary>
        /// A multi-register broadcast that one module answers (the interrupt request). Returns the
        /// raw answer; it is empty when no module answered.
        /// </summary>
        public byte[] TorvonixWriteBroadcastMultiRegister(byte address, ushort registerId, ushort[] value, bool trace)
        {
            MonitorExt.Enter(ComInterface.LockObject);
            try
            {
                uint len;
                CreateWriteMultiRegisterMessage(RTU, address, registerId, value, _write_message, out len);
                int re = WriteAndRead(_write_message, (int)len, 8, true, trace);
                return ArrayExt.CopyFromByteArray(_response_message, 0, re);
            }
            finally
            {
                MonitorExt.Exit(ComInterface.LockObject);
            }
        }

        #endregion
    }
}
