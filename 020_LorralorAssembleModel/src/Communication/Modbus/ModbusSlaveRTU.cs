/*
 * Runs a Modbus RTU slave on a serial port, one byte at a time. Start opens the port and begins a
 * chain of one-byte asynchronous reads. Each completion appends the byte to an assembly buffer and
 * drops the buffer as soon as the address or function code does not match. Once at least eight
 * bytes carry a valid CRC, the frame goes to the dispatcher, which builds the reply with the base
 * class methods and writes it. Callback and dispatcher share the buffers and counters, and a lock
 * keeps Start, Stop and dispatch apart. Repeated timeouts or empty reads make the chain reopen the
 * port, and with ManualRTS the DTR and RTS lines are raised only while a reply is sent.
 */
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Lorralor.Assemble.Model.Communication.Modbus
{
    public class ModbusSlaveRTU : ModbusSlaveBase
    {
        /// <summary>
        /// Held by Start, Stop and sendModbusSlaveToSlave, so a reply is not written while Start or
        /// Stop is opening or closing the port.
        /// </summary>
        private Compatibility.TraceLockObject _LockObjectSendMessage = new Compatibility.TraceLockObject("ModbusSlaveRTU_LockObjectSendMessage");
        #region Fields

        /// <summary>
        /// TimeOut
        /// </summary>
        private int _nullread = 15;
        /// <summary>
        /// Max. Anzahl NullReads bis zum erneuten Öffnen
        /// </summary>
        private int _nullsignal = 100;
        /// <summary>
        /// RS232 Receive-Buffer 256
        /// </summary>
        private byte[] _datenstream = new byte[256];
        /// <summary>
        /// RS232 Receive-Buffer 256
        /// </summary>
        private byte[] _datenstreamaufgenommen = new byte[256];
        /// <summary>
        /// COM-Port
        /// </summary>
        private SerialPort _serialPort;
        /// <summary>
        /// Dürfen die Daten auf der Schnittstelle empfangen werden.
        /// </summary>
        private bool _rcvdata;
        /// <summary>
        /// Auf RS485 werden DTR und RTS Signale benötigt um Daten zu senden
        /// </summary>
        private bool _SigToggle;
        /// <summary>
        /// Die Gegenstelle benötigt eine ausreichende Zeit zwischen dem Empfang einer Nachricht und dem Versand einer Antwort, hier wird die Zeit eingegeben.
        /// </summary>
        private ushort _Answerdelay;
        /// <summary>
        /// Name der Schnittstelle COM1, COM2...
        /// </summary>
        private string _Comport;
        /// <summary>
        /// Übertragungsrate
        /// </summary>
        private int _BaudRate;
        /// <summary>
        /// Übertragungs Databits
        /// </summary>
        private int _dataBits;
        /// <summary>
        /// Übertragungs Parity
        /// </summary>
        private Parity _Parity;
        /// <summary>
        /// Übertragungs Stopbits
        /// </summary>
        private StopBits _Stopbits;
        /// <summary>
        /// TimeoutCounter
        /// </summary>
        private int _timeout;
        /// <summary>
        /// Receive-Counter
        /// </summary>
        private int _i;
        /// <summary>
        /// Zählt die NullReads (Send ohne Inhalt)
        /// </summary>
        private int _countInvalidTimeout;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Only stores the settings and creates the SerialPort object; nothing is opened until
        /// Start.
        /// </summary>
        public ModbusSlaveRTU(int slaveAddress, string comPort, int baudRate, int databits, Parity parity, StopBits stopBits, UInt16 answerDelay)
        {
            AnswerDelay = answerDelay;
            _slaveAddress = slaveAddress;

            _setComPort(comPort);
            _setBaudRate(baudRate);
            _setParity(parity);
            _setDataBits(databits);
            _setStopbits(stopBits);
            _setSerialPort();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// When set, DTR and RTS are held low while idle and raised only for the length of a reply.
        /// </summary>
        public bool ManualRTS
        {
            get { return _SigToggle; }
            set { _SigToggle = value; }
        }

        public ushort AnswerDelay
        {
            get { return _Answerdelay; }
            set { _Answerdelay = value; }
        }

        public string ComPort
        {
            get { return _Comport; }
        }

        private void _setComPort(string value)
        {
            _Comport = value;
        }

        public int BaudRate
        {
            get { return _BaudRate; }
        }

        private void _setBaudRate(int value)
        {
            _BaudRate = value;
        }

        public int DataBits
        {
            get { return _dataBits; }
        }

        private void _setDataBits(int value)
        {
            _dataBits = value;
        }

        public Parity Parity
        {
            get { return _Parity; }
        }

        private void _setParity(Parity value)
        {
            _Parity = value;
        }

        public StopBits Stopbits
        {
            get { return _Stopbits; }
        }

        private void _setStopbits(StopBits value)
        {
            _Stopbits = value;
        }

        /// <summary>
        /// Closes any previous port object first, so the device is released before a new object
        /// claims it. Reads wait up to 5000 ms and writes up to 1000 ms.
        /// </summary>
        private void _setSerialPort()
        {
            if (this._serialPort != null)
            {
                GlobalsMfc.SafeClose(this._serialPort, true);
                this._serialPort = null;
            }

            this._serialPort = new SerialPort(this.ComPort, this.BaudRate, this.Parity, this.DataBits, this.Stopbits);
            _serialPort.ReadTimeout = 5000;
            _serialPort.WriteTimeout = 1000;
        }
        #endregion Properties

        #region Methoden

        /// <summary>
        /// Opens the port twice. The first open clears the driver buffers and, with ManualRTS,
        /// waits five seconds with DTR and RTS low. The port is then closed and opened again before
        /// the read chain starts. Any exception is logged, and the chain is then not started.
        /// </summary>
        public override void Start(SchemaMfc schema)
        {
            MonitorExt.Enter(this._LockObjectSendMessage);
            try
            {
                _schema = schema;
                LogMfc.Debug("Start RTU-Bus-Slave Adresse: " + schema.ModbusSlaveAddress.ToString() + " COM-Port:" + _serialPort.PortName + " BaudRate:" +
                    _serialPort.BaudRate.ToString() + " Parity:" + _serialPort.Parity.ToString() + " Antwortverzögerung:" + AnswerDelay.ToString() +
                    " Rts-Dtr-(Als Input verdrahtet):" + ManualRTS.ToString() + " ###");
                // Secondary keys from an earlier run are dropped, so port searches start afresh.
                _registerPortMapping.Clear();

                // With ManualRTS the lines are set low before opening and again after the reopen,
                // so the transmitter stays off while listening.
                if (ManualRTS)
                {
                    _serialPort.RtsEnable = false;
                    _serialPort.DtrEnable = false;
                }
                _serialPort.Open();
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                if (ManualRTS)
                {
                    Thread.Sleep(5000);
                }

                // SafeClose with false keeps the SerialPort object, which is opened again right
                // after.
                GlobalsMfc.SafeClose(this._serialPort, false);
                _serialPort.Open();
                if (ManualRTS)
                {
                    _serialPort.RtsEnable = false;
                    _serialPort.DtrEnable = false;
                }

                // Must be set before the first read, because the chain stops as soon as it finds
                // the flag false.
                _rcvdata = true;
                _receiveNowAsync();
            }
            catch (Exception ex)
            {
                LogMfc.Debug("Error Port TCP-Listen " + _serialPort.PortName + " - " + ex.Message);
            }
            finally
            {
                MonitorExt.Exit(this._LockObjectSendMessage);
            }
        }

        /// <summary>
        /// _rcvdata is cleared before the port is closed, so the pending read callback, which fails
        /// once the port object is gone, does not issue another read.
        /// </summary>
        public override void Stop()
        {
            MonitorExt.Enter(this._LockObjectSendMessage);
            try
            {
                LogMfc.Debug("Stop RTU-Bus-Slave COM-Port:" + _serialPort.PortName);
                _rcvdata = false;
                _close();
            }
            catch (Exception exp)
            {
                LogMfc.Debug("Stop RTU-Bus-Slave " + exp.Message);
            }
            finally
            {

                MonitorExt.Exit(this._LockObjectSendMessage);
            }
        }

        private void _close()
        {
            GlobalsMfc.SafeClose(this._serialPort, true);
            this._serialPort = null;
        }


        /// <summary>
        /// Returns false after Stop, because _close drops the port object.
        /// </summary>
        public override bool IsRunning()
        {
            return this._serialPort != null && this._serialPort.IsOpen;
        }

        /// <summary>
        /// Issues the next one-byte read. Its completion runs the overload below, which calls this
        /// method again, so the pair forms the receive loop. A closed port is reopened first and
        /// both counters are reset. If reopening fails, the method waits one second and tries
        /// again, repeating until the port opens or _rcvdata is cleared.
        /// </summary>
        private void _receiveNowAsync()
        {
            try
            {
                if (this._rcvdata)
                {
                    bool isOpenedSuccessful = true;
                    if (!this._serialPort.IsOpen)
                    {
                        isOpenedSuccessful = ReOpenCom("Auf einem Stream ohne Inhalt wird Lesen versucht");
                        _countInvalidTimeout = 0;
                        _timeout = 0;
                    }

                    if (isOpenedSuccessful)
                        this._serialPort.BaseStream.BeginRead(this._datenstream, 0, 1, new AsyncCallback(this._receiveNowAsync), null);
                    else
                    {
                        LogMfc.Debug("ReOpenCom = true funkt nicht");
                        Thread.Sleep(1000);
                        this._receiveNowAsync();
                    }
                }
                else
                    LogMfc.Debug("### _rcvdata == false ###");
            }
            catch (TimeoutException)
            {
                LogMfc.Debug("### Timeout bei BeginRead ###");
                this.resetReceiveBytes();
            }
            catch (System.IO.IOException)
            {
                LogMfc.Debug("### IOException bei BeginRead ###");
                this.resetReceiveBytes();
            }
            catch (Exception exp)
            {
                if (this._rcvdata)
                {
                    LogMfc.Debug("### " + exp.Message + " beim BeginRead ###");
                    this.resetReceiveBytes();
                }
            }
        }


        /// <summary>
        /// The asynchronous read operation has completed.
        /// </summary>
        private void _receiveNowAsync(System.IAsyncResult ar)
        {
            // Judges the frame so far after each byte: byte 0 must be the slave address, byte 1 a
            // supported function code, and from eight bytes on the CRC over all bytes must match.
            // A wrong address or function code drops the buffer at once, so the next byte is tried
            // as the start of a new frame.
            int readCount = 0;
            try
            {
                readCount = this._serialPort.BaseStream.EndRead(ar);
                //1:1 Kopie im zweiten Array
                System.Buffer.BlockCopy(this._datenstream, 0, this._datenstreamaufgenommen, this._i, readCount);

                this._i += readCount;

                if (Trace)
                    LogMfc.Debug("### " + readCount.ToString() + " vom Modbus gelesen, die ganze Message hat eine Länge von " + this._i.ToString());

                // A completed read with no data counts toward the _nullsignal limit, and any
                // received byte restarts that count.
                if (readCount == 0)  // es wurde nichts gelesen
                    this._countInvalidTimeout++;
                else
                    this._countInvalidTimeout = 0;      // es wurde was gelesen

                if ((this._i > 0) && (this._datenstreamaufgenommen[0] == this._slaveAddress))   // Daten ungleich Null, Slave-Adresse enthalten
                {
                    if ((this._i > 1) && this.msgfunction_right(this._datenstreamaufgenommen[1]))       // I>1 bedeutet 2 Bytes uns msgfunction_right bedeutet Arrayelemnt 1 mit Funktionscodes
                    {
                        // Read and write-single requests are eight bytes long, so they are
                        // answered as soon as they are complete. A write-multiple request for two
                        // registers has 13 bytes, so the CRC checks at 8 to 12 fail and the frame
                        // keeps growing until the CRC matches at 13.
                        if (this._i >= 8 && CrcHelper.CheckCrc(ref this._datenstreamaufgenommen, _i))
                        {
                            if (Trace) LogMfc.Debug("### Gerätenr.: " + this._datenstreamaufgenommen[0].ToString() + " Modbusfunktion: " + this._datenstreamaufgenommen[1].ToString() + " Gesamtnachrichtengesamtlänge: " + _i.ToString() + " ###");
                            // The frame is answered on this callback before the next read is
                            // issued, so no bytes are collected while the reply is built and sent.
                            this.sendModbusSlaveToSlave();   // Daten vollständig -> bearbeiten
                            #region Cleanup_receive_Array
                            _i = 0;
                            #endregion Cleanup_receive_Array
                        }
                        else if (this._i > 210)        // Falscher CRC, mehr als max. Telegrammlänge empfangen 
                        {
                            LogMfc.Debug("### resetReceiveBytes wegen CRC-Error bzw. zu langer Nachricht, es wurden bisher " + _i.ToString());
                            this._resetReceiving();
                        }
                    }
                    else if (this._i > 1)     // 2 Bytes erhalten, Funktioncode falsch
                    {
                        this._resetReceiving();
                    }
                }
                else     // falsche bzw. keine Slave-Adresse folgt    
                {
                    this._resetReceiving();
                }
                // Any completed read, even an empty or dropped one, clears the timeout count.
                this._timeout = 0;
            }
            catch (TimeoutException)
            {

                LogMfc.Debug("TimeoutException bei EndRead");

                // A timeout also drops the partial frame.
                this._timeout++;
                this._i = 0;
            }
            catch (System.IO.IOException)
            {
                LogMfc.Debug("### IOException bei EndRead ###");
                this.resetReceiveBytes();
                this._i = 0;
            }
            catch (Exception exp)
            {
                if (this._rcvdata)
                {
                    LogMfc.Debug("### Exception bei EndRead: " + exp.Message + " ###");
                    string msgbuffer = string.Empty;
                    // Dumps the whole 256-byte read buffer to the log, not only the byte just
                    // read.
                    for (int ix = 0; ix < _datenstream.Length; ix++)
                    {
                        msgbuffer += "-" + _datenstream[ix].ToString();
                    }
                    LogMfc.Debug("####Readcount: " + readCount.ToString() + " Bufferlänge: " + _datenstream.Length.ToString() + "Buffer: " + msgbuffer);
                    this.resetReceiveBytes();
                    this._i = 0;
                }
            }

            // Fifteen timeouts in a row, or 100 empty reads in a row, reopen the port. Both
            // counters are cleared in either case, so one reopen does not at once trigger the
            // other.
            if (this._timeout >= this._nullread)
            {
                ReOpenCom("Nullread");
                this._timeout = 0;
                this._countInvalidTimeout = 0;
            }

            if (this._countInvalidTimeout >= this._nullsignal)
            {
                ReOpenCom("Nullsignal");
                this._timeout = 0;
                this._countInvalidTimeout = 0;
            }

            // Runs after every completion, including failed ones, so the loop goes on until
            // _rcvdata is false.
            this._receiveNowAsync(); //clean up and create a new RecieveNow thread that waits for data
        }

        /// <summary>
        /// Hinteren Datenpuffer löschen
        /// </summary>
        private void _resetReceiving()
        {
            // Zeroes only the first _i bytes of both buffers and then empties the frame; with
            // Trace set, the dropped bytes are logged.
            string msg0 = string.Empty;
            for (int j = 0; j < _i; j++)
            {
                if (Trace) msg0 += _datenstreamaufgenommen[j].ToString() + "-";

                _datenstream[j] = 0;
                _datenstreamaufgenommen[j] = 0;
            }
            this._i = 0;
            if (Trace) LogMfc.Debug("### resetReceiveBytes ### : " + msg0);
        }

        /// <summary>
        /// Accepts only the four register functions that the dispatcher handles. A frame with any
        /// other code is dropped without a reply.
        /// </summary>
        private bool msgfunction_right(byte dummy)
        {
            if (dummy == (byte)MsgFunction.READ_REGISTER ||
               dummy == (byte)MsgFunction.READ_INPUT_REGISTERS ||
               dummy == (byte)MsgFunction.WRITE_SINGLE_REGISTER ||
               dummy == (byte)MsgFunction.WRITE_MULTIPLE_REGISTERS)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Closes and opens the same SerialPort object twice, with 50 ms pauses. Returns true only
        /// if every step succeeds. On an exception it logs and returns false, and the port may be
        /// left closed, which the read loop detects and retries.
        /// </summary>
        private bool ReOpenCom(string mydescription)
        {
            LogMfc.Debug("### reopen serial port to eliminate blocking read " + mydescription);
            try
            {
                Thread.Sleep(50);
                GlobalsMfc.SafeClose(this._serialPort, false);
                Thread.Sleep(50);
                this._serialPort.Open();
                Thread.Sleep(50);
                GlobalsMfc.SafeClose(this._serialPort, false);
                Thread.Sleep(50);
                this._serialPort.Open();
                Thread.Sleep(50);
                return true;
            }
            catch (Exception exp)
            {
                LogMfc.Debug("### zenvaVo Systementwicklung Error Port " + this._serialPort.PortName + " - " + exp.Message);
            }
            return false;
        }


        /// <summary>
        /// Repeats the address and CRC check and waits AnswerDelay. For each supported function it
        /// copies the request into an int array for the base class and writes the returned frame. A
        /// null answer sends nothing. Afterwards both buffers are cleared in full, and the caller
        /// then resets _i.
        /// </summary>
        private void sendModbusSlaveToSlave()
        {
            MonitorExt.Enter(this._LockObjectSendMessage);
            try
            {
                int jj;
                if (Trace)
                {
                    string msg1 = string.Empty;
                    for (jj = 0; jj < _i; jj++)
                    {
                        msg1 += this._datenstreamaufgenommen[jj].ToString() + "-";
                    }
                    LogMfc.Debug("Daten empfangen: " + msg1);
                }
                int _gadr = this._datenstreamaufgenommen[0];    // Adresssatz am Byte 0 z.Bsp. 112 ist die Adresse des Slaves

                if ((_gadr == this._slaveAddress) && CrcHelper.CheckCrc(ref this._datenstreamaufgenommen, _i))   // Adressen übereinstimmend 
                {
                    var msgfunction = this._datenstreamaufgenommen[1];

                    #region Auswertung_Funktioncode

                    if (this.AnswerDelay > 0)
                        Thread.Sleep((int)this.AnswerDelay);

                    // Starts at one so that, when no reply is written, the DTR/RTS hold time below
                    // still covers one character.
                    int bytesSentToPort = 1;
                    // Raising DTR and RTS turns the RS485 transmitter on before the reply is
                    // written.
                    if (this.ManualRTS)
                    {
                        this._serialPort.DtrEnable = true;     // RTS Düse drehen
                        this._serialPort.RtsEnable = true;
                    }
                    try
                    {
                        switch (msgfunction)
                        {
                            case (byte)MsgFunction.READ_REGISTER:
                            case (byte)MsgFunction.READ_INPUT_REGISTERS:
                                {
                                    // Read and write-single requests are exactly eight bytes
                                    // including the CRC, so the first eight assembled bytes form
                                    // the whole request.
                                    int[] messageReply = new int[] { _gadr, msgfunction, this._datenstreamaufgenommen[2], this._datenstreamaufgenommen[3], this._datenstreamaufgenommen[4], this._datenstreamaufgenommen[5], this._datenstreamaufgenommen[6], this._datenstreamaufgenommen[7] };

                                    if (messageReply[0] == this._slaveAddress)
                                    {
                                        byte[] answer = AnswerRead_Register(messageReply, msgfunction);
                                        if (answer != null && answer.Length > 0)
                                        {
                                            if (Trace)
                                            {
                                                string msg = string.Empty;
                                                for (int kk = 0; kk < answer.Length; kk++)
                                                {
                                                    msg += answer[kk].ToString() + "-";
                                                }
                                                LogMfc.Debug("Modbus-Telegramm Antwort: " + msg);
                                            }
                                            this._serialPort.Write(answer, 0, answer.Length);
                                            bytesSentToPort = answer.Length;
                                        }
                                    }
                                    break;
                                }
                            case (byte)MsgFunction.WRITE_SINGLE_REGISTER:
                                {
                                    int[] messageReply = new int[] { _gadr, msgfunction, this._datenstreamaufgenommen[2], this._datenstreamaufgenommen[3], this._datenstreamaufgenommen[4], this._datenstreamaufgenommen[5], this._datenstreamaufgenommen[6], this._datenstreamaufgenommen[7] };

                                    if (messageReply[0] == this._slaveAddress)
                                    {
                                        byte[] answer = AnswerWrite_Single_Registers(messageReply);
                                        if (answer != null && answer.Length > 0)
                                        {
                                            if (Trace)
                                            {
                                                string msg = string.Empty;
                                                for (int kk = 0; kk < answer.Length; kk++)
                                                {
                                                    msg += answer[kk].ToString() + "-";
                                                }
                                                LogMfc.Debug("Modbus-Telegramm Antwort: " + msg);
                                            }
                                            this._serialPort.Write(answer, 0, answer.Length);
                                            bytesSentToPort = answer.Length;
                                        }
                                    }
                                    break;
                                }
                            case (byte)MsgFunction.WRITE_MULTIPLE_REGISTERS:
                                {
                                    // Write-multiple requests vary in length, so all _i assembled
                                    // bytes are passed on, and the base class reads register data
                                    // from byte 7 on.
                                    int[] messageReply = new int[this._i];

                                    for (int ii = 0; ii < messageReply.Length; ii++)
                                    {
                                        messageReply[ii] = this._datenstreamaufgenommen[ii];
                                    }
                                    if (messageReply[0] == this._slaveAddress)
                                    {
                                        byte[] answer = AnswerWrite_Multiple_Registers(messageReply);
                                        if (answer != null && answer.Length > 0)
                                        {
                                            if (Trace)
                                            {
                                                string msg = string.Empty;
                                                for (int kk = 0; kk < answer.Length; kk++)
                                                {
                                                    msg += answer[kk].ToString() + "-";
                                                }
                                                LogMfc.Debug("Modbus-Telegramm Antwort: " + msg);
                                            }
                                            this._serialPort.Write(answer, 0, answer.Length);
                                            bytesSentToPort = answer.Length;
                                        }
                                    }
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }
                    finally
                    {
                        this._serialPort.BaseStream.Flush();

                        if (this.ManualRTS)
                        {
                            // The lines are held for the reply's transmission time plus an idle
                            // margin, counting 10 bits per character. At 9600 baud CharTime is
                            // about 1.04 ms, and a 9-byte reply gives a sendTime of 9.4 ms.
                            // IdleTime starts at 52 ms, is capped to 10, and is cut to 4 because
                            // fewer than 11 bytes were sent, so the sleep is (int)13.4 + 1 = 14
                            // ms. When that cut applies and the baud rate is above 50000, the
                            // margin is 1 ms instead.
                            double CharTime = (1000.0 * 10.0) / _serialPort.BaudRate;
                            double sendTime = bytesSentToPort * CharTime;
                            double IdleTime = (50.0 * CharTime);
                            if (IdleTime > 10.0)
                                IdleTime = 10.0;
                            if (bytesSentToPort < 11 && IdleTime > 9)
                            {
                                IdleTime = 4;
                                if (_serialPort.BaudRate > 50000)
                                    IdleTime = 1;
                            }
                            Thread.Sleep((int)(sendTime + IdleTime) + 1);
                            this._serialPort.DtrEnable = false;    // RTS Düse wieder zurückdrehen
                            this._serialPort.RtsEnable = false;

                        }
                        this._serialPort.DiscardOutBuffer();
                    }


                    #endregion Auswertung_Funktioncode

                }


            }
            catch (SystemException exp)
            {
                string answer;
                if (this._serialPort.BytesToRead > 0)
                {
                    answer = this._serialPort.ReadExisting();
                    new ASCIIEncoding().GetBytes(answer);
                }
                else
                {
                    answer = "NACK";
                    new ASCIIEncoding().GetBytes(answer);
                }
                LogMfc.Debug("Systemfehler: " + exp.Message);
            }
            finally
            {
                // Clears all 256 bytes of both buffers, not only the frame, so the next frame
                // starts from zeros.
                for (int i = 0; i < this._datenstream.Length; i++)
                {
                    this._datenstream[i] = 0;
                    this._datenstreamaufgenommen[i] = 0;
                }
                MonitorExt.Exit(this._LockObjectSendMessage);
            }
        }



        /// <summary>
        /// Empties the driver's pending input and output. It leaves _i as it is, so callers that
        /// need a fresh frame reset _i themselves.
        /// </summary>
        private void resetReceiveBytes()
        {
            if (this._serialPort.BytesToRead > 0)   // falls noch was im Puffer steht
                this._serialPort.ReadExisting();            // lösche den

            this._serialPort.BaseStream.Flush();    // Versanddaten löschen
            this._serialPort.DiscardInBuffer();     // Empfangsdaten löschen
            this._serialPort.DiscardOutBuffer();    // Versanddaten löschen
        }
        /// <summary>
        /// Funktion "AnswerException" erzeugt die Modbus-Fehlerantwort mit Exception-Code und CRC.
        /// </summary>
        protected override byte[] AnswerException(int msgExceptionSlave, int msgExceptioncode, byte ExceptionCode)
        {
            // Builds a five-byte frame: the address, the function code with 128 added, the
            // exception code, and a CRC over the first three bytes; function 3, for example, is
            // answered with 131. In the RTU read path the base class returns this frame for an
            // unset register, and the dispatcher writes it to the line.
            int psize = 5;  // Anzahl der Byte-ELemente im Byte-Array MsgSend
            byte[] MsgSend = new byte[5];   // Zielvariablen bereits hier festlegen 

            MsgSend[0] = Convert.ToByte(msgExceptionSlave); // Zielvariablen hier deklariert
            MsgSend[1] = Convert.ToByte(msgExceptioncode + 128);    // Funktionscode + 128 kennzeichnet die Fehlermeldung
            MsgSend[2] = ExceptionCode; // Auswahl der Fehlerart
            byte[] crc = CrcHelper.CalculateCrc(ref MsgSend, psize - 2);
            MsgSend[psize - 2] = crc[0];
            MsgSend[psize - 1] = crc[1];

            if (this._serialPort.BytesToRead > 0)  // falls noch Daten im Com-Port vorhanden sind
            {
                string answer = this._serialPort.ReadExisting();            // die löschen
                new ASCIIEncoding().GetBytes(answer);
            }

            return MsgSend;

        }
        #endregion Methoden
    }
}
