/*
 * Keeps an image of 9999 16-bit Modbus registers and builds the reply frames for read,
 * write-single and write-multiple requests against it, in RTU form (with CRC) or TCP form (without
 * CRC). Outgoing values enter the image through SendValue, scaled to integers by their decimal
 * places. Values the master writes are stored in the image and also passed, scaled back, to
 * receive ports found through the schema. Derived classes own the transport: they must call Start
 * with a schema before any write is answered, then parse frames, call the Answer methods, send
 * what they return and supply the exception frame format.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using System;
using System.Collections.Generic;

namespace Lorralor.Assemble.Model.Communication.Modbus
{
    public abstract class ModbusSlaveBase : IDisposable
    {
        #region Fields
        private bool _Trace;
        protected SchemaMfc _schema;
        /// <summary>
        /// Placed in byte 0 of read replies; the write replies echo the request's address byte
        /// instead.
        /// </summary>
        protected int _slaveAddress;
        /// <summary>
        /// Maps a register index to the secondary key that NextFreePort last returned for it, so
        /// the next write to the same register continues the port search from that key; an entry is
        /// added only when a port was found.
        /// </summary>
        protected Dictionary<int, uint> _registerPortMapping = new Dictionary<int, uint>();
        /// <summary>
        /// Max 9999 Wörter
        /// </summary>
        private ushort?[] registersransmit = new ushort?[9999];
        #endregion Fields

        #region abstract Methoden

        /// <summary>
        /// Receives the schema that the write handlers use for receive ports and trace messages.
        /// </summary>
        public abstract void Start(SchemaMfc schema);

        public abstract void Stop();

        public abstract bool IsRunning();

        protected abstract byte[] AnswerException(int msgExceptionSlave, int msgExceptioncode, byte ExceptionCode);

        #endregion abstract Methoden

        #region Properties

        public bool Trace
        {
            get { return _Trace; }
            set { _Trace = value; }
        }
        #endregion Properties

        #region Methoden

        /// <summary>
        /// Multiplies by 10 once per decimal place, then truncates toward zero. Negative results go
        /// through short and are stored as two's complement: -1.5 with one place becomes -15 and
        /// then 65521. A null value clears the register, and an ID outside the image is ignored
        /// without error.
        /// </summary>
        public void SendValue(int registerID, PortConnector connector)
        {
            double? engval = connector.Value.ToNullableDouble();
            ushort? regvalue = null;
            if (engval != null)
            {
                for (int i = 0; i < connector.DecimalPlaces; i++)
                    engval = engval * 10;

                if (engval < 0)
                    regvalue = (ushort)(short)engval.Value;
                else
                    regvalue = (ushort)engval.Value;
            }

            if (registerID >= 0 && registerID < registersransmit.Length)
                registersransmit[registerID] = regvalue;
        }


        protected byte[] AnswerRead_Register(int[] msg, int functionCode)
        {
            return AnswerRead_Register(msg, functionCode, false);
        }

        /// <summary>
        /// Builds the reply to a register read: address, function code, byte count, two bytes per
        /// register with the high byte first, then two CRC bytes in RTU form. For two registers the
        /// frame is 2*2+3+2 = 9 bytes, with data in bytes 3 to 6 and the CRC in 7 and 8; the TCP
        /// form drops the CRC and has 7 bytes.
        /// </summary>
        protected byte[] AnswerRead_Register(int[] msg, int functionCode, bool tcpFormat)
        {
            byte[] MsgSend;
            int i;
            int size = 0;
            size = 0;

            int StartAdresse = 0;
            // Request bytes 4 and 5 hold the register count and bytes 2 and 3 the start address,
            // each big-endian.
            int NumOfPoints = (((int)(msg[4]) << 8) | msg[5]);
            // Read Register return 2 bytes per register
            size = (2 * NumOfPoints) + 3 + 2;

            if (tcpFormat)
                size -= 2;

            MsgSend = new byte[size];
            MsgSend[0] = (byte)_slaveAddress;      // Slave address
            MsgSend[1] = (byte)functionCode;           // Function Code

            MsgSend[2] = System.Convert.ToByte(2 * NumOfPoints);

            StartAdresse = ((int)(msg[2]) << 8) | msg[3];
            int Counter = 0;
            // A range that reaches past the image is refused: the TCP form gets an exception
            // frame, and the RTU form gets null, which its caller treats as no reply.
            if ((StartAdresse + NumOfPoints) > registersransmit.Length)
            {
                if (registersransmit.Length == 0)
                {
                    if (tcpFormat)
                        return AnswerException(MsgSend[0], MsgSend[1], (byte)CheckReturnValue.ILLEGAL_DATA_ADDRESS);
                    return null;
                }

                if (tcpFormat)
                    return AnswerException(MsgSend[0], MsgSend[1], (byte)CheckReturnValue.ILLEGAL_DATA_VALUE);
                return null;
            }

            // Counter rises with i, so register i lands at bytes 2i+3 and 2i+4. A single unset
            // register aborts the whole reply with an exception frame, in both forms.
            for (i = 0; i < NumOfPoints; i++)
            {
                if (registersransmit[StartAdresse + i] == null)
                    return AnswerException(MsgSend[0], MsgSend[1], (byte)CheckReturnValue.ILLEGAL_DATA_VALUE);
                MsgSend[i + Counter + 3] = System.Convert.ToByte((registersransmit[(StartAdresse + i)] >> 8) & 0x00ff);
                MsgSend[i + Counter + 4] = System.Convert.ToByte(registersransmit[StartAdresse + i] & 0x00ff);
                Counter++;
            }
            if (!tcpFormat)
            {
                var crc2 = CrcHelper.CalculateCrc(ref MsgSend, size - 2);
                MsgSend[size - 2] = crc2[0];
                MsgSend[size - 1] = crc2[1];
            }

            return MsgSend;
        }

        protected byte[] AnswerWrite_Single_Registers(int[] msg)
        {
            return AnswerWrite_Single_Registers(msg, false);
        }

        /// <summary>
        /// The reply is the request echoed back: its first six bytes, plus in RTU form the
        /// request's own two CRC bytes, which stay valid because no byte is changed.
        /// </summary>
        protected byte[] AnswerWrite_Single_Registers(int[] msg, bool tcpFormat)
        {
            BusSlaveRcvPortMfc port;
            int i;
            byte[] answer;
            if (tcpFormat)
                answer = new byte[] { Convert.ToByte(msg[0]), Convert.ToByte(msg[1]), Convert.ToByte(msg[2]), Convert.ToByte(msg[3]), Convert.ToByte(msg[4]), Convert.ToByte(msg[5]) };
            else
                answer = new byte[] { Convert.ToByte(msg[0]), Convert.ToByte(msg[1]), Convert.ToByte(msg[2]), Convert.ToByte(msg[3]), Convert.ToByte(msg[4]), Convert.ToByte(msg[5]), Convert.ToByte(msg[6]), Convert.ToByte(msg[7]) };

            // Bytes 2 and 3 give the register index, and bytes 4 and 5 give the new raw value,
            // read as unsigned 0 to 65535.
            int IndexForValue = (((int)(msg[2]) << 8) | msg[3]);

            if ((IndexForValue + 1) > registersransmit.Length)
            {
                if (registersransmit.Length == 0)
                {
                    if (tcpFormat)
                        return AnswerException(answer[0], answer[1], (byte)CheckReturnValue.ILLEGAL_DATA_ADDRESS);
                    return null;
                }

                if (tcpFormat)
                    return AnswerException(answer[0], answer[1], (byte)CheckReturnValue.ILLEGAL_DATA_VALUE);
                return null;
            }
            ushort Range = Convert.ToUInt16(((((int)msg[4]) << 8) | msg[5]));
            // Storing the value lets a later read of this register return what the master wrote,
            // even when no receive port takes it.
            registersransmit[IndexForValue] = Range;

            port = null;
            uint SecondarykeyCurrent = 0;
            if (_registerPortMapping.ContainsKey(IndexForValue))
                SecondarykeyCurrent = _registerPortMapping[IndexForValue];

            // NextFreePort may change the key passed in. The changed key is written back only when
            // a port is returned, so a failed search leaves the mapping as it was.
            port = _schema.BusSlaveRcvPorts.NextFreePort(IndexForValue, ref SecondarykeyCurrent);
            if (port != null)
            {
                if (_registerPortMapping.ContainsKey(IndexForValue))
                    _registerPortMapping[IndexForValue] = SecondarykeyCurrent;
                else
                    _registerPortMapping.Add(IndexForValue, SecondarykeyCurrent);

                // Divides by 10 once per decimal place: raw 1234 with two places gives 12.34.
                double engineeringValue = Range;
                for (i = 0; i < port.Current.DecimalPlaces; i++)
                    engineeringValue /= 10;

                if (port.Trace) MsgMfc.SendTraceMessage(_schema, "Eingang Port Kommunikation: " + engineeringValue.ToString() + " Register-Wert: " + Range.ToString() + " Name:" + port.Name + " ID:" + SecondarykeyCurrent.ToString());

                // Only ports with FreigabeEuI set receive the value. The comparison uses the value
                // from before the assignment, so ResetRcv runs only when the master writes the
                // value the port already holds.
                if (port.FreigabeEuI)
                {
                    if (port.Current.Value == (DoubleN)engineeringValue)
                    {
                        port.ResetRcv();
                    }
                    port.Current.Value = (DoubleN)engineeringValue;
                }
            }
            return answer;
        }

        protected byte[] AnswerWrite_Multiple_Registers(int[] msg)
        {
            return AnswerWrite_Multiple_Registers(msg, false);
        }

        /// <summary>
        /// The reply is the first six request bytes (address, function, start, count), with a
        /// freshly computed CRC in RTU form. It is built before validation so that error frames can
        /// reuse its first two bytes.
        /// </summary>
        protected byte[] AnswerWrite_Multiple_Registers(int[] msg, bool tcpFormat)
        {
            int i;
            byte[] answer;

            if (tcpFormat)
                answer = new byte[6];
            else
                answer = new byte[8];

            for (i = 0; i < 6; i++)
                answer[i] = Convert.ToByte(msg[i]);
            if (!tcpFormat)
            {
                var crc2 = CrcHelper.CalculateCrc(ref answer, 6);
                answer[6] = crc2[0];
                answer[7] = crc2[1];
            }

            int IndexFirstValue = (((int)(msg[2]) << 8) | msg[3]);

            int countbyte;
            ushort Range;
            int counter;
            int NumOfPoints = (((int)(msg[4]) << 8) | msg[5]);

            if ((IndexFirstValue + 1) > registersransmit.Length || (IndexFirstValue + NumOfPoints) > registersransmit.Length)
            {
                if (registersransmit.Length == 0)
                {
                    if (tcpFormat)
                        return AnswerException(answer[0], answer[1], (byte)CheckReturnValue.ILLEGAL_DATA_ADDRESS);
                    return null;
                }

                if (tcpFormat)
                    return AnswerException(answer[0], answer[1], (byte)CheckReturnValue.ILLEGAL_DATA_VALUE);
                return null;
            }
            // Register data starts at byte 7, after address, function, start, count and the
            // byte-count byte. The request must hold at least 7 + 2*count bytes, for example 11
            // for two registers; the byte-count byte itself is not checked.
            counter = 7;

            if (counter + (2 * NumOfPoints) > msg.Length)
            {
                if (tcpFormat)
                    return AnswerException(answer[0], answer[1], (byte)CheckReturnValue.ILLEGAL_DATA_VALUE);
                return null;
            }

            // Each register goes through the same store, port search and scaling as a single
            // write.
            for (countbyte = IndexFirstValue; countbyte < IndexFirstValue + NumOfPoints; countbyte++)
            {
                Range = Convert.ToUInt16(((((int)msg[counter]) << 8) | msg[counter + 1]));
                counter = counter + 2;
                registersransmit[countbyte] = Range;

                BusSlaveRcvPortMfc port = null;

                uint SecondarykeyCurrent = 0;
                if (_registerPortMapping.ContainsKey(countbyte))      // Falls der Port bereits existiert, dann wird die Secondarykey erkannt
                    SecondarykeyCurrent = _registerPortMapping[countbyte];

                port = _schema.BusSlaveRcvPorts.NextFreePort(countbyte, ref SecondarykeyCurrent);
                if (port != null)
                {
                    if (_registerPortMapping.ContainsKey(countbyte))
                        _registerPortMapping[countbyte] = SecondarykeyCurrent;
                    else
                        _registerPortMapping.Add(countbyte, SecondarykeyCurrent);

                    double engineeringValue = Range;
                    for (int i1 = 0; i1 < port.Current.DecimalPlaces; i1++)
                        engineeringValue /= 10;

                    if (port.Trace) MsgMfc.SendTraceMessage(_schema, "Eingang Port Kommunikation: " + engineeringValue.ToString() + " Register-Wert: " + Range.ToString() + " Name:" + port.Name + " ID:" + SecondarykeyCurrent.ToString());

                    if (port.FreigabeEuI)
                    {
                        if (port.Current.Value == (DoubleN)engineeringValue)
                        {
                            port.ResetRcv();
                        }
                        port.Current.Value = (DoubleN)engineeringValue;
                    }
                }
            }
            return answer;
        }

        /// <summary>
        /// An exception from Stop skips clearing the mapping and dropping the schema; it is only
        /// logged.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Stop();
                this._registerPortMapping.Clear();
                this._schema = null;
            }
            catch (Exception exp)
            {
                LogMfc.Debug("Dispose ModbusSlaveBase: " + exp.Message);
            }
        }
        #endregion Methoden

    }
}
