/*
 * Bridges the module ports of a schema to a custom byte protocol over Ethernet or a serial line,
 * and decodes the answers into connector values. Connect builds a ConnectCustomEthernet or
 * ConnectCustomSerial bus from ConnectionType and registers this object as its slave reader. Ports
 * are then either polled, with GetPortValue writing a request and reading the answer, or filled by
 * SlaveModeReader when the Custom1 setting turns on listen mode. SetPortConfig must run before
 * slave reading works, because the first registered port supplies the address layout, the answer
 * length and the prepared read message. Both paths decode through ExtractAddress and
 * SetPortValuesFromBuffer, which share the single receive buffer _bData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Net.Sockets;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Communication.CustomProtocol;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.CustomProtocol
{
    /// <summary>
    /// Z.B. FPEthSchalter2
    /// </summary>
    public class CustomComPort : IComPortMfc, ISlaveModeReader
    {
        /// <summary>
        /// Initial size of the receive buffer (10 KiB); GetPortValue enlarges it when a port
        /// expects a longer answer.
        /// </summary>
        private const int MAXDATASIZE = 10 * 1024;
        /// <summary>
        /// The active bus object; null until Connect(CommunicationInterface) has picked a
        /// transport, and every read or write goes through it.
        /// </summary>
        protected ConnectCustomBase _customBus;
        
        private ConnectionTypes _conType;
        /// <summary>
        /// Receive buffer shared by the polling path and the slave reader; decoders index into it
        /// by StartPos plus running offsets.
        /// </summary>
        private byte[] _bData = new byte[MAXDATASIZE];
        /// <summary>
        /// Answer length the slave reader asks the bus for; the default of 8 is replaced by the
        /// first port's MessageAnswerLength in SetPortConfig.
        /// </summary>
        private int _iMinDataSize = 8;
        /// <summary>
        /// Listen mode flag, taken from the Custom1 bool setting at connect time; when true,
        /// Connect starts listening and GetPortValue does not poll.
        /// </summary>
        private bool _blAddress;
        /// <summary>
        /// Ports reachable in slave reader mode, keyed by module address so an incoming address can
        /// be matched to its port; InitializeModul clears it.
        /// </summary>
        private Dictionary<ulong, CustomProtocolPortMfc> _modules = new Dictionary<ulong, CustomProtocolPortMfc>();    //nur für SlaveReaderMode
        private CustomProtocolPortAddressItem _address_EW;
        /// <summary>
        /// Built from the first registered port's read message; while it is null, SlaveModeReader
        /// only waits and returns.
        /// </summary>
        private byte[] _writeMessageForSlaveReaderModeEthernet;         //Vorbereitete Write Message nur für SlaveReaderMode
        private bool _bTrace;
        private CommunicationInterface _connectInfo;
        /// <summary>
        /// Set to false after the wait message is logged once, and back to true on each pass that
        /// gets past the guard, so the message repeats only after a recovery.
        /// </summary>
        private bool _bSlaveModeErrorOutput = true;                   //nur für SlaveReaderMode, damit nicht alle 0,5 Sekunden die Fehlermeldung kommt

        public CustomComPort()
        {
        }

        public CustomProtocolPortAddressItem Address
        {
            get { return _address_EW; }
            set { _address_EW = value; }
        }

        public bool Trace
        {
            get { return this._bTrace; }
            set { this._bTrace = value; }
        }

        public ConnectionTypes ConnectionType
        {
            get { return _conType; }
            set { _conType = value; }
        }


        #region IComPortMfc

        public CommunicationInterface ConnectInfo
        {
            get { return _connectInfo; }
            set { _connectInfo = value; }
        }

        /// <summary>
        /// Opens the existing bus, or builds one first when none exists, in which case the overload
        /// below calls back into this method once the bus is set.
        /// </summary>
        public ResultInfo Connect()
        {
            if (_customBus == null)
                return Connect(_connectInfo);

            ResultInfo oResult = _customBus.Connect();
            if (oResult.CanContinue)
            {
                // Listening starts only after a successful open, so a failed connect never leaves
                // a listener running.
                if (_blAddress)
                    _customBus.StartListen();
            }
            return oResult;
        }

        /// <summary>
        /// Drops any current bus, stores the new connection data and creates a fresh bus for
        /// ConnectionType, which must be set beforehand; the old bus object stays referenced if the
        /// type is unknown.
        /// </summary>
        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            Disconnect();
            _connectInfo = oConnectInfo;

            switch (ConnectionType)
            {
                case ConnectionTypes.Ethernet:
                    _customBus = new ConnectCustomEthernet(_connectInfo); break;
                case ConnectionTypes.Serial:
                    _customBus = new ConnectCustomSerial(_connectInfo); break;
                // Only Ethernet and Serial get a bus; other types return ComPortMissing without
                // connecting.
                default:
                    return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { nameof(ConnectionType) }, true);
            }

            // Read before Connect() runs so that the open step knows whether to start listening.
            _blAddress = _connectInfo.GetBoolSetting(InterfaceSettingIndex.Custom1);
            // Lets the bus call SlaveModeReader on this object when data arrives in listen mode.
            _customBus.SlaveModeReader = this;
            return Connect();
        }

        /// <summary>
        /// Stops listening before disconnecting, and returns OK even when no bus exists.
        /// </summary>
        public ResultInfo Disconnect()
        {
            if (_customBus != null)
            {
                _customBus.StopListen();
                _customBus.Disconnect();
            }
            return ResultInfo.OK;
        }

        public bool IsConnected
        {
            // False both before any Connect and when the bus reports it is not open.
            get { return (_customBus != null && _customBus.IsOpen); }
        }

        /// <summary>
        /// Does nothing when already connected; otherwise disconnects and reconnects with the
        /// stored connection data, and any exception comes back as a ResultInfo instead of
        /// propagating.
        /// </summary>
        public ResultInfo ReConnect()
        {
            ResultInfo oResult = null;
            try
            {
                if (!this.IsConnected)
                {
                    LogMfc.Debug("Reconnect ComPort: " + _connectInfo.DetailName);
                    oResult = ResultInfo.Add(oResult, this.Disconnect());
                    oResult = ResultInfo.Add(oResult, this.Connect());
                }
                else
                    oResult = ResultInfo.OK;
            }
            catch (Exception exc)
            {
                oResult = ResultInfo.Add(oResult, new ResultInfo(exc, new string[] { "ReConnect " + _connectInfo.Name }));
            }
            return oResult;
        }

        
        /// <summary>
        /// Tests connection data by really connecting with it, which replaces the current
        /// connection and leaves the new one open on success.
        /// </summary>
        public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            ResultInfo oResult = ResultInfo.OK;
            try
            {
                // Null connection data gives a CantConnect error without touching the current bus.
                if (oConnectInfo != null)
                {
                    oResult = ResultInfo.Add(oResult, Disconnect());
                    oResult = ResultInfo.Add(oResult, Connect(oConnectInfo));
                }
                else
                    oResult = new ResultInfo(SystemMessageId.CantConnect, new string[] { "Connectdaten fehlen" }, true);
            }
            catch (Exception exc)
            {
                oResult = ResultInfo.Add(oResult, new ResultInfo(exc, new string[] { "CanConnect " + oConnectInfo.DetailName }));
            }
            return oResult;
        }
        #endregion


        #region IComPortMfc

        public ResultInfo Initialize(SchemaMfc schema)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Clearing the map means the next SetPortConfig call captures the address layout and read
        /// message again from its port.
        /// </summary>
        public ResultInfo InitializeModul(AnyModulMfc modul)
        {
            _modules.Clear();
            return ResultInfo.OK;
        }

        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        //Wird nur für den Analyse-Trace gebraucht
        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            // Reads into the port's Current connector.
            return GetPortValue(port, port.Current);
        }


        /// <summary>
        /// Liest die Moduladresse aus dem Empfangspuffer
        /// </summary>
        /// <param name="pfReadBufferPointer"></param>
        /// <param name="iAddress"></param>
        /// <returns>AnyPort Mfc Adresse</returns>
        private ResultInfo ExtractAddress(byte[] pfReadBufferPointer, out ulong iAddress)
        {
            // The slice is taken before the checks, so a slice shorter than Quantity (buffer too
            // short) is caught by the length test in the checksum branch.
            byte[] data = ArrayExt.CopyFromByteArray(pfReadBufferPointer, Address.StartPos, Address.Quantity);
            iAddress = 0;
            try
            {
                // In the checksum mode the address is always 1 and only integrity is tested: seed
                // 0xaa, XOR all bytes before StartPos and the address bytes, and compare with the
                // byte just after the address. Example with StartPos 1, Quantity 1 and buffer
                // {0x01, 0x05, 0xAE}: 0xaa^0x01 = 0xab, ^0x05 = 0xae, which matches 0xAE, so OK.
                // Other byte orders parse ASCII text as decimal or hex, or decode binary through
                // GetRawPortValue.
                if (Address.ByteOrder == ByteOrders.ChecksumWater26)
                {
                    iAddress = 1;
                    if (data.Length != Address.Quantity)
                        return new ResultInfo(SystemMessageId.PortGetValueFailed, new string[] { "Address, Count Mismatch", data.Length.ToString() }, true);

                    int iPruefsumme = 0xaa;
                    for (int i = 0; i < Address.StartPos; i++)
                        iPruefsumme ^= pfReadBufferPointer[i];
                    for (int i = 0; i < Address.Quantity; i++)
                        iPruefsumme ^= data[i];

                    // The checksum byte sits at StartPos + Quantity, right after the address
                    // field.
                    if (iPruefsumme != pfReadBufferPointer[Address.Quantity + Address.StartPos])
                        return new ResultInfo(SystemMessageId.PortGetValueFailed, new string[] { "Address, Prüfsumme", iPruefsumme.ToString("X") + " != " + pfReadBufferPointer[Address.Quantity + Address.StartPos].ToString("X") }, true);
                }
                else if (Address.ByteOrder == ByteOrders.StringDecimal || Address.ByteOrder == ByteOrders.StringHex)
                {
                    // Uses invariant culture, so parsing does not depend on the machine's locale
                    // settings.
                    string str = Encoding.ASCII.GetString(data);
                    bool bRet;
                    if (Address.ByteOrder == ByteOrders.StringHex)
                        bRet = ConvertExt.TryParseHexULong(str, out iAddress);
                    else
                        bRet = ulong.TryParse(str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out iAddress);

                    if (!bRet)
                        return new ResultInfo(SystemMessageId.PortGetValueFailed, new string[] { "Address, Convert", str }, true);
                }
                else
                    iAddress = (ulong)(double)GetRawPortValue(data, Address.ByteOrder, false);

            }
            catch (Exception exc)
            {
                // Any exception, such as an index past the buffer end, becomes a
                // PortGetValueFailed result with iAddress left at its last value.
                return new ResultInfo(SystemMessageId.PortGetValueFailed, new string[] { exc.Message }, true);
            }
            return ResultInfo.OK;
        }



        /// <summary>
        /// Reads three ASCII digit groups from fixed positions (bytes 6-7, 8-9 and 10-13) and
        /// combines them. Example: "12", "03", "0045" gives ((3*53)+12)*65536 + 45 + 0x70000000 =
        /// 11206656 + 45 + 1879048192 = 1890254893. Non-digit text makes ulong.Parse throw.
        /// </summary>
        private static ulong ConvertCode128ToULong(byte[] code128)
        {
            ulong anfangsZiffer6 = ulong.Parse(System.Text.Encoding.ASCII.GetString(code128, 6, 2));
            ulong anfangsZiffer5 = ulong.Parse(System.Text.Encoding.ASCII.GetString(code128, 8, 2));
            ulong buchungsKennZiffern = ulong.Parse(System.Text.Encoding.ASCII.GetString(code128, 10, 4));

            return ((anfangsZiffer5 * 53) + anfangsZiffer6) * 65536 + buchungsKennZiffern + 0x70000000;
        }

        /// <summary>
        /// Decodes one field to a DoubleN: text byte orders are parsed as ASCII, HexStringOfBytes
        /// becomes the hex text of the bytes without dashes (for example {0x1A, 0x2B} gives
        /// "1A2B"), and all others go to GetRawPortValue. Parse failures and exceptions return the
        /// DivisionByZero null reason.
        /// </summary>
        private static DoubleN GetPortValue(byte[] bData, ByteOrders eFutusType, bool bSigned)
        {
            // Initial stays as the result only if no branch assigns a value.
            DoubleN result = NullReasons.Initial;
            bool ret;

            try
            {
                // StringAscii keeps the raw text as a string value, so that branch cannot fail.
                if (eFutusType == ByteOrders.StringDecimal || eFutusType == ByteOrders.StringHex || eFutusType == ByteOrders.StringAscii)
                {
                    string str = Encoding.ASCII.GetString(bData);

                    if (eFutusType == ByteOrders.StringHex)
                    {
                        UInt32 uintVal;
                        ret = Lorralor.Assemble.Model.Common.ConvertExt.TryParseHexUInt(str, out uintVal);
                        // The hex branch converts uintVal even when parsing failed; the ret check
                        // below then replaces that result with the error reason.
                        result = Convert.ToDouble(uintVal);
                    }
                    else if (eFutusType == ByteOrders.StringDecimal)
                    {
                        double dVal;
                        ret = double.TryParse(str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dVal);
                        if (ret)
                            result = dVal;
                    }
                    else
                    {
                        result = new DoubleN(str);
                        ret = true;
                    }

                    if (!ret)
                        return NullReasons.DivisionByZero;
                }
                else if (eFutusType == ByteOrders.HexStringOfBytes)
                {
                    //Hex-String of Bytes
                    return new DoubleN(BitConverter.ToString(bData).Replace("-", string.Empty));
                }
                else
                    result = GetRawPortValue(bData, eFutusType, bSigned);
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("Value, Convert", ex);
                return NullReasons.DivisionByZero;
            }
            return result;
        }





        /// <summary>
        /// Decodes binary fields of 1, 2, 4 or 8 bytes, plus a 14-byte field for
        /// EkeySerial2Address. Any other length, or a byte order without a case for that length,
        /// leaves the DivisionByZero null reason as the result.
        /// </summary>
        private static DoubleN GetRawPortValue(byte[] bData, ByteOrders eFutusType, bool bSigned)
        {
            byte[] tmp;
            DoubleN dRes = NullReasons.DivisionByZero;

            // Single bytes ignore byte order; bSigned selects sbyte, so 0xFF gives -1 signed or
            // 255 unsigned.
            if (bData.Length == 1)
            {
                switch (eFutusType)
                {
                    case ByteOrders.Low_Byte_First:
                    case ByteOrders.High_Byte_First:
                    case ByteOrders.BoolBytes:
                        if (bSigned)
                            dRes = (double) ((sbyte) bData[0]);
                        else
                            dRes = (double) (bData[0]);
                        break;
                    // Byte 0x40 maps to 15, bytes 0x31 to 0x34 map to 0 to 3, and anything else is
                    // an error value.
                    case ByteOrders.EkeyRelaisCode:						//FPEthSchalter2
                        byte b = bData[0];
                        if (b == 0x40)
                            dRes = 15;
                        else if (b < 0x31 || b > 0x34)
                            dRes = NullReasons.DivisionByZero;
                        else
                            dRes = (double) (b - 0x31);
                        break;
                    // '-' means no value (Initial), '0' maps to 9, 'P' to 12, '@' to 13, '1'
                    // through ':' map to 0 through 9, and other bytes are errors.
                    case ByteOrders.EkeyFingerCode:
                        byte b1 = bData[0];
                        if (b1 == '-')
                            dRes = NullReasons.Initial;
                        else if (b1 == '0')
                            dRes = 9;
                        else if (b1 == 'P')
                            dRes = 12;
                        else if (b1 == '@')
                            dRes = 13;
                        else if (b1 < '1' || b1 > ':')
                            dRes = NullReasons.DivisionByZero;
                        else
                            dRes = (double) (b1 - 0x31);
                        break;
                }
            }
            else if (bData.Length == 2)
            {
                switch (eFutusType)
                {
                    // BitConverter reads in host byte order, so High_Byte_First reverses the bytes
                    // first; on a little-endian host {0x01, 0x02} gives 258 here and 513 as
                    // Low_Byte_First.
                    case ByteOrders.High_Byte_First:
                        tmp = new byte[] { bData[1], bData[0] };
                        if (bSigned)
                            dRes = (double) (BitConverter.ToInt16(tmp, 0));
                        else
                            dRes = (double) (BitConverter.ToUInt16(tmp, 0));
                        break;
                    case ByteOrders.Low_Byte_First:
                    case ByteOrders.BoolBytes:
                        if (bSigned)
                            dRes = (double) (BitConverter.ToInt16(bData, 0));
                        else
                            dRes = (double) (BitConverter.ToUInt16(bData, 0));
                        break;
                }
            }
            else if (bData.Length == 4)
            {
                // Same scheme for 32-bit values: reversed for High_Byte_First, read directly for
                // Low_Byte_First and BoolBytes.
                switch (eFutusType)
                {
                    case ByteOrders.High_Byte_First:
                        tmp = new byte[] { bData[3], bData[2], bData[1], bData[0] };
                        if (bSigned)
                            dRes = (double) (BitConverter.ToInt32(tmp, 0));
                        else
                            dRes = (double) (BitConverter.ToUInt32(tmp, 0));
                        break;
                    case ByteOrders.Low_Byte_First:
                    case ByteOrders.BoolBytes:
                        if (bSigned)
                            dRes = (double) (BitConverter.ToInt32(bData, 0));
                        else
                            dRes = (double) (BitConverter.ToUInt32(bData, 0));
                        break;
                }
            }
            else if (bData.Length == 8)
            {
                // Same scheme for 64-bit values; converting to double can lose precision above
                // 2^53.
                switch (eFutusType)
                {
                    case ByteOrders.High_Byte_First:
                        tmp = new byte[] { bData[7], bData[6], bData[5], bData[4], bData[3], bData[2], bData[1], bData[0] };
                        if (bSigned)
                            dRes = (double) (BitConverter.ToInt64(tmp, 0));
                        else
                            dRes = (double) (BitConverter.ToUInt64(tmp, 0));
                        break;
                    case ByteOrders.Low_Byte_First:
                    case ByteOrders.BoolBytes:
                        if (bSigned)
                            dRes = (double) (BitConverter.ToInt64(bData, 0));
                        else
                            dRes = (double) (BitConverter.ToUInt64(bData, 0));
                        break;
                }
            }
            else if (bData.Length == 14 && eFutusType == ByteOrders.EkeySerial2Address)
                return (double)ConvertCode128ToULong(bData);
            return dRes;
        }

        /// <summary>
        /// Writes a value to a connector only when it lies within the connector's Min and Max;
        /// otherwise the connector gets the ReadingEntry null reason and a ValueOutOfRange error is
        /// returned.
        /// </summary>
        private ResultInfo SetPortValue(PortConnector connector, DoubleN dNewCommand)
        {
            if (dNewCommand < connector.Min || dNewCommand > connector.Max)
            {
                connector.ChangeValue(NullReasons.ReadingEntry, DateTime.Now.Ticks);
                return new ResultInfo(SystemMessageId.ValueOutOfRange, new string[] { dNewCommand.ToString(), connector.Port.GetModulInfo() }, true);
            }
            else
            {
                connector.ChangeValue(dNewCommand, DateTime.Now.Ticks);
                return ResultInfo.OK;
            }
        }

        /// <summary>
        /// On a result that must stop, the connector gets TimeoutError; otherwise it is forced to
        /// its Max when regelausgang is true, and to its Min when it is false.
        /// </summary>
        private void SetInvalidValue(PortConnector connector, bool regelausgang, ResultInfo oResult)
        {
            if (oResult.MustStop)
                connector.SetValueFromPin(NullReasons.TimeoutError, false);
            else
                connector.SetValueFromPin((regelausgang ? connector.Max : connector.Min), false);
        }


        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return SetPortValue(port, port.Current);
        }

        /// <summary>
        /// Only SMS ports on a serial bus do work here, and only while the schema is running. The
        /// modem is initialized synchronously and sending is queued on the thread pool, so the call
        /// returns before the message is sent.
        /// </summary>
        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (port.PortType == PortTypes.Sms)
            {
                //Analysetrace ... dann hier Abbrechen
                if (_customBus == null || port.FunctionBlock == null || port.FunctionBlock.Schema == null || !port.FunctionBlock.Schema.IsRunning)
                    return ResultInfo.OK;

                // SMS sending needs the serial bus type; on Ethernet the call falls through to OK.
                if (_customBus is ConnectCustomSerial)
                {
                    _customBus.Trace = Trace || port.Trace;
                    ConnectCustomSerial serialCustomCom = (ConnectCustomSerial)_customBus;

                    SmsPortMfc oSmsPort = (SmsPortMfc)port;
                    ResultInfo oResult = serialCustomCom.SmsModemInitialize(oSmsPort);
                    // Sending is queued only after a successful modem setup and when there is
                    // output text.
                    if (oResult.CanContinue && !string.IsNullOrWhiteSpace(oSmsPort.SmsOutput))
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(serialCustomCom.CallSmsSendMessage), new object[] { oSmsPort });

                    return oResult;
                }
            }
            return ResultInfo.OK;
        }

        #endregion

        #region ISlaveModeReader

        /// <summary>
        /// Called by the bus in listen mode. It reads one answer into _bData, finds the target port
        /// by module address, and decodes the buffer into that port's connectors.
        /// </summary>
        public void SlaveModeReader()
        {
            // Waits while there is no prepared message, while the expected answer is shorter than
            // the prepared message, or while the schema is stopped or starting; the 500 ms sleep
            // paces repeated calls.
            if (_writeMessageForSlaveReaderModeEthernet == null || _iMinDataSize < _writeMessageForSlaveReaderModeEthernet.Length || !_connectInfo.Schema.IsRunning || _connectInfo.Schema.IsStarting)
            {
                if (_bSlaveModeErrorOutput)
                {
                    _bSlaveModeErrorOutput = false;
                    LogMfc.Debug("!Connection Problems or Times up  - Retry connect");
                }
                System.Threading.Thread.Sleep(500);
                return;
            }

            try
            {
                _bSlaveModeErrorOutput = true;
                // Reads at least _iMinDataSize bytes; a false return simply ends this pass.
                if (_customBus.ReadMessage(_writeMessageForSlaveReaderModeEthernet, _iMinDataSize, _bData, false))
                {
                    ulong addr;
                    // An address layout of zero length at position zero means no address in the
                    // answer, so the first registered port gets the data.
                    if (Address.Quantity == 0 && Address.StartPos == 0)         //z.B. FECDSerial
                    {
                        foreach (CustomProtocolPortMfc oPort in _modules.Values)
                        {
                            SetPortValuesFromBuffer(oPort);
                            break;  //gibt nur eine 
                        }
                    }
                    else if (ExtractAddress(_bData, out addr).CanContinue)
                    {
                        // Answers for modules not registered through SetPortConfig are only
                        // traced.
                        if (_modules.ContainsKey(addr))         //Ist Antwort von einem unserer Module
                        {
                            if (Trace)
                                LogMfc.TraceBytes(_bData, _iMinDataSize, "Reader " + addr.ToString());
                            SetPortValuesFromBuffer(_modules[addr]);
                        }
                        else
                            LogMfc.TraceBytes(_bData, _iMinDataSize, "ModulAddress Mismatch " + addr.ToString());
                    }
                    else
                        LogMfc.TraceBytes(_bData, _iMinDataSize, "Reader Address-CheckSum Error " + addr.ToString());
                }
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc("SlaveModeReader", exc);
            }
        }

        #endregion

        #region ComPortMfc

        /// <summary>
        /// Liest Port Werte aus 0-10?V - 4-20mA Futus-Modulen ...
        /// </summary>
        /// <param name="port"></param>
        /// <param name="connector"></param>
        /// <returns>true = value set</returns>
        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            // Both a module and a connected bus are required before any port can be read.
            if (port.Modul == null || _customBus == null)
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "Buscommunication" }, true);

            // Bus tracing turns on when either this port or the com port has tracing enabled.
            _customBus.Trace = Trace || port.Trace;
            ResultInfo oResult = ResultInfo.OK;

            try
            {
                // SMS reading works like sending: the modem is set up now, and reading is queued
                // on the thread pool.
                if (port.PortType == PortTypes.Sms && (_customBus is ConnectCustomSerial))
                {
                    //Analysetrace ... dann hier Abbrechen
                    if (port.FunctionBlock == null || port.FunctionBlock.Schema == null || !port.FunctionBlock.Schema.IsRunning)
                        return oResult;

                    ConnectCustomSerial serialCustomCom = (ConnectCustomSerial)_customBus;

                    SmsPortMfc oSmsPort = (SmsPortMfc)port;
                    oResult = serialCustomCom.SmsModemInitialize(oSmsPort);

                    if (oResult.CanContinue)
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(serialCustomCom.CallSmsReadMessage), new object[] { oSmsPort });

                    return oResult;
                }
                else if (port.PortType ==  PortTypes.CustomProtocol)                                 
                {
                    CustomProtocolPortMfc oPort = (CustomProtocolPortMfc)port;

                    // In listen mode, data arrives through SlaveModeReader, so this call only
                    // resets FlexStringReset outputs and reports whether the bus is still
                    // listening.
                    if (_blAddress)
                    {
                        SetSlavePortConfigValues(oPort);

                        if (_customBus.IsListening)
                            return ResultInfo.OK;
                        else
                            return new ResultInfo(SystemMessageId.CantConnect, new string[] { _connectInfo.DetailName });
                    }

                    // Polling mode: the write message is built from the schema and sent first; a
                    // failed write ends the call before anything is read.
                    byte[] oWriteMessage = oPort.GetCustomWriteMessageBytes().GetCustomMessageBytes(oPort.FunctionBlock.Schema);
                    if (!_customBus.WriteMessage(oWriteMessage, oPort.Trace))
                        return new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "WriteMessage" }, true);

                    byte[] oReadMessageBytes = oPort.GetCustomReadMessageBytes().GetCustomMessageBytes();

                    // Grows the shared buffer when this port's answer is longer than it, so reads
                    // never exceed the buffer.
                    if (_bData.Length < oPort.MessageAnswerLength)
                        _bData = new byte[oPort.MessageAnswerLength];

                    // If the read fails, oResult stays OK and no connector is changed.
                    if (_customBus.ReadMessage(oReadMessageBytes, oPort.MessageAnswerLength, _bData, oPort.Trace))
                    {
                        ulong addr;
                        oResult = ExtractAddress(_bData, out addr);

                        // A module address mismatch is only logged; decoding still goes ahead, and
                        // the address result is replaced by the decoding result.
                        if (oResult.CanContinue && port.Modul.Address != addr)
                            LogMfc.Debug("Reader, ModulAddress Mismatch " + port.Modul.Address.ToString() + " != " + addr.ToString());

                        oResult = SetPortValuesFromBuffer(oPort);
                    }
                }
                else
                    oResult = new ResultInfo(SystemMessageId.InvalidPortType, new string[] { port.PortType.ToString() }, true);
            }
            catch (Exception exc)
            {
                oResult = ResultInfo.Add(oResult, new ResultInfo(exc, new string[] { "GetPortValue" }));
            }
            // port.Current is read after the try block, so a trace message is sent even after an
            // error.
            if (port.Trace)
                port.SendCurrentPortValueMessage(port.Current.Value.ToString());
            return oResult;
        }

        /// <summary>
        /// In listen mode, clears every FlexStringReset output by setting it to an empty string, so
        /// an old barcode or tag id does not linger until new data arrives.
        /// </summary>
        private void SetSlavePortConfigValues(CustomProtocolPortMfc customPort)
        {
            if (!customPort.FreigabeEIC)
                return;

            for (int i = 0; i < customPort.Config.Items.Length; i++)
            {
                CustomProtocolPortConfigItem portConfigItem = customPort.Config.Items[i];
                try
                {
                    // Only output items with a connector and the FlexStringReset order are
                    // touched; an exception on one item is logged and the loop moves to the next.
                    if (portConfigItem != null && portConfigItem.IsOutput && portConfigItem.Connector != null && portConfigItem.ByteOrder == ByteOrders.FlexStringReset)
                    {
                        if (Trace)
                            LogMfc.Debug("SetSlaveLocalButtonAutoConfig");
                        DoubleN value = new DoubleN(String.Empty);
                        SetPortValue(portConfigItem.Connector, value);
                    }
                }
                catch (Exception exc)
                {
                    LogMfc.DebugExc("ERROR IN FreigabeEIC", exc);
                }
            }
        }
        /// <summary>
        /// Decodes every output item of a port from _bData. iPortSum shifts each later item's
        /// StartPos by the extra bytes that earlier variable-length fields used, while iBufferSum
        /// is the buffer offset at which the next ReadBytes call is made, starting at the end of
        /// the fixed answer. Afterwards, the port's Current is set to its Max when all items
        /// succeeded and to its Min otherwise.
        /// </summary>
        private ResultInfo SetPortValuesFromBuffer(CustomProtocolPortMfc customPort)
        {
            // When FreigabeEIC is false, nothing is decoded and the port's status is not changed.
            if (!customPort.FreigabeEIC)
                return ResultInfo.OK;

            int iPortSum = 0;
            int iBufferSum = customPort.MessageAnswerLength;
            ResultInfo oResult = ResultInfo.OK;

            for (int i = 0; i < customPort.Config.Items.Length; i++)
            {
                CustomProtocolPortConfigItem portConfigItem = customPort.Config.Items[i];
                try
                {
                    if (portConfigItem != null && portConfigItem.IsOutput && portConfigItem.Connector != null)
                    {
                        DoubleN dValue;
                        if (portConfigItem.ByteOrder == ByteOrders.StringAsciiDelimited)
                        {
                            int startIndex, count;
                            int delimiter = portConfigItem.StartPos + iPortSum;
                            dValue = new DoubleN(String.Empty);

                            // Scans byte by byte from the field start, calling ReadBytes for each
                            // step, until the Seperator byte is found or ReadBytes returns false.
                            // Example: StartPos 2 with "ABC" at bytes 2 to 4 and the separator at
                            // byte 5 gives count 3 and raises iPortSum by 1+3, so an item with
                            // StartPos 6 is read at 10.
                            for (startIndex = delimiter; _customBus.ReadBytes(_bData, iBufferSum, 1); iBufferSum++, startIndex++)
                            {
                                if (_bData[startIndex] == customPort.Seperator)
                                {
                                    iPortSum++;
                                    break;
                                }
                            }

                            // An empty field stops the item loop, so the remaining items keep
                            // their old values.
                            count = startIndex - delimiter;
                            if (count > 0)
                            {
                                string str = Encoding.ASCII.GetString(_bData, delimiter, count).Trim();
                                dValue = new DoubleN(str);

                                iPortSum += count;
                            }
                            else
                                break;
                        }
                        else if (portConfigItem.ByteOrder == ByteOrders.FlexString || portConfigItem.ByteOrder == ByteOrders.FlexStringReset)
                        {
                            int delimiter, startIndex;
                            double max;

                            // Like the delimited case but limited to Max characters, and the field
                            // must hold at least Min characters; the Max limit ends the scan even
                            // when no separator arrives.
                            delimiter = startIndex = portConfigItem.StartPos + iPortSum;
                            max = startIndex + portConfigItem.Max;
                            for (; startIndex < max && _customBus.ReadBytes(_bData, iBufferSum, 1); iBufferSum++, startIndex++)
                            {
                                if (_bData[startIndex] == customPort.Seperator)
                                {
                                    iPortSum++;
                                    break;
                                }
                            }

                            int count = startIndex - delimiter;
                            // A field that is too short or empty gives an empty value for
                            // FlexStringReset items, so an old id is cleared, but it stops the
                            // item loop for FlexString items.
                            if (count >= portConfigItem.Min && count > 0)
                            {
                                string str = Encoding.ASCII.GetString(_bData, delimiter, count).Trim();
                                dValue = new DoubleN(str);

                                iPortSum += count;

                                if (Trace)
                                    LogMfc.Debug("         Txt: " + str);
                            }
                            else if (portConfigItem.ByteOrder == ByteOrders.FlexStringReset)
                            {
                                if (Trace)
                                    LogMfc.Debug("         Txt: No new BarcodeOrTagId");
                                dValue = new DoubleN(String.Empty);
                            }
                            else
                            {
                                if (Trace)
                                    LogMfc.Debug("         Protocol - No new BarcodeOrTagId at startIndex:");
                                break;
                            }
                        }
                        else if (portConfigItem.ByteOrder == ByteOrders.StringUnicodeNT)
                        {
                            int startIndex, count;
                            int delimiter = portConfigItem.StartPos + iPortSum;
                            dValue = new DoubleN(String.Empty);

                            // Steps through UTF-16 words two bytes at a time; the scan stops at
                            // the first word that is not zero, and count is the number of bytes
                            // before it.
                            for (startIndex = delimiter; _customBus.ReadBytes(_bData, iBufferSum, 2); iBufferSum += 2, startIndex += 2)
                            {
                                //Wort ungleich der Null
                                if (_bData[startIndex] != 0 || _bData[startIndex + 1] != 0)
                                {
                                    iPortSum += 2;
                                    break;
                                }
                            }

                            count = startIndex - delimiter;
                            if (count > 0)
                            {
                                string str = Encoding.Unicode.GetString(_bData, delimiter, count).Trim();
                                dValue = new DoubleN(str);

                                iPortSum += count;
                            }
                            else
                                break;
                        }
                        else if (portConfigItem.ByteOrder == ByteOrders.BoolBytes)
                        {
                            // The item's Min and Max hold the raw byte values meaning off and on;
                            // a match yields the connector's Min or Max, and any other byte yields
                            // an error value.
                            byte boolByte = _bData[portConfigItem.StartPos + iPortSum];
                            if (boolByte == (int)portConfigItem.Min)
                                dValue = portConfigItem.Connector.Min;
                            else if (boolByte == (int)portConfigItem.Max)
                                dValue = portConfigItem.Connector.Max;
                            else
                                dValue = NullReasons.DivisionByZero;
                        }
                        else
                        {
                            // Fixed fields are decoded as signed when the connector's range goes
                            // below zero, and numeric results are divided by Divisor. Example:
                            // Quantity 2, High_Byte_First, bytes {0x01, 0x2C} give 300, and a
                            // Divisor of 10 gives 30.
                            dValue = GetPortValue(ArrayExt.CopyFromByteArray(_bData, portConfigItem.StartPos + iPortSum, (int)portConfigItem.Quantity), portConfigItem.ByteOrder, portConfigItem.Connector.Min < 0);
                            if (dValue.HasValue && !dValue.IsString)
                                dValue = dValue.Value / portConfigItem.Divisor;
                        }

                        // Errors from range checks are collected, so one bad item marks the whole
                        // port as failed without stopping the remaining items.
                        oResult = ResultInfo.Add(oResult, SetPortValue(portConfigItem.Connector, dValue));
                    }
                }
                catch (Exception exc)
                {
                    LogMfc.DebugExc("Can not read data from: ", exc);
                    oResult = ResultInfo.Add(oResult, new ResultInfo(exc));
                    // A failed item is marked with TimeoutError; the loop then carries on with the
                    // next item.
                    portConfigItem.Connector.ChangeValue(NullReasons.TimeoutError, DateTime.Now.Ticks);    //Keine Daten gekommen
                }
            }

            // Current works as a status signal for the port: its Max means all items were decoded,
            // and its Min means at least one failed.
            if (oResult.CanContinue)
            {
                customPort.Current.Value = customPort.Current.Max;
            }
            else
            {
                customPort.Current.Value = customPort.Current.Min;
            }
            return oResult;
        }

        /// <summary>
        /// Address changes, module type queries and port modes are not supported on this bus and
        /// throw NotSupportedException.
        /// </summary>
        public ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress)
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

        /// <summary>
        /// There is nothing to reset on this bus, so this always returns OK.
        /// </summary>
        public ResultInfo ResetModul(ulong iAddress)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Registers custom protocol ports for slave reader mode; any other port type is ignored
        /// and OK is returned.
        /// </summary>
        public ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            //Finde erste Adresse: (alle Module an einem Bus müssen gleich arbeiten!)
            if (port is CustomProtocolPortMfc)
            {
                CustomProtocolPortMfc oPort = (CustomProtocolPortMfc)port;

                // The first port after a clear sets the address layout, answer length and prepared
                // read message for the whole bus, so every module on the bus must use the same
                // layout.
                if (_modules.Count == 0)
                {
                    Address = oPort.Address;
                    _iMinDataSize = oPort.MessageAnswerLength;
                    _writeMessageForSlaveReaderModeEthernet = oPort.GetCustomReadMessageBytes().GetCustomMessageBytes();
                }

                // Only the first port of each module address is kept; later ones with the same
                // address are ignored.
                if (!_modules.ContainsKey(oPort.Modul.Address))
                    _modules.Add(oPort.Modul.Address, oPort);
            }
            return ResultInfo.OK;
        }

        public ResultInfo GetPortConfig(BasicPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

        public ResultInfo SetPortMode(KombiPortBaseMfc port)
        {
            throw new NotSupportedException();
        }

        public ResultInfo GetPortMode(KombiPortBaseMfc port)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
