/*
 * Drives a DALI line through a serially attached Wago module, exchanging frames laid out as sync
 * byte 0x99, total length, inverted length, message type, subtype or data length, request id, data
 * and a checksum byte. Connect opens the serial connector, starts a background thread that reads
 * and checks incoming frames, and then sends three system requests. Write commands go out without
 * waiting for a reply. A query claims a slot in m_Requests under its request id minus 0x80, and
 * the receive thread stores the matching reply payload in the same slot of m_Answers. The sending
 * thread polls that slot and then ProccessDaliAnswer decodes the value onto port connectors and
 * frees the slot. Dimming and blinking each run on their own threads and stop when a shared flag
 * is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Communication.Dali;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Wago;

namespace Lorralor.Assemble.Model.Communication.Wago
{
    /// <summary>
    /// Serielle Anbindung eines Wago-DALI-Moduls, wertet die DALI-Nachrichten der seriellen Schnittstelle aus
    /// </summary>
    public class WagoSrcDaliComPort : IComPortMfc
    {
        /// <summary>
        /// Nachrichtentypen im seriellen Datenstrom
        /// </summary>
        private enum DaliMessageType : byte
        {
            /// <summary>
            /// Zero value of the type byte; the receive loop has no branch of its own for it, so
            /// such a frame reaches the generic raw-data trace at the end of the type checks.
            /// </summary>
            NULL = 0x00,
            /// <summary>
            /// Systemanfrage / Systemantwort
            /// </summary>
            SYS = 0x01,
            /// <summary>
            /// DALI-Antwortdaten
            /// </summary>
            DRD = 0x02,
            /// <summary>
            /// DALI-Schreibauftrag
            /// </summary>
            DWR = 0x03,
            /// <summary>
            /// Status des Moduls
            /// </summary>
            STATUS = 0x04,
        }
        #region Fields
        /// <summary>
        /// Zero-length payload for system requests that carry no data; with it the send method
        /// builds the minimum 7-byte frame.
        /// </summary>
        private static byte[] EMPTY = new byte[0];
        /// <summary>
        /// Single sync byte that starts every frame; the receive loop waits for it before reading a
        /// length, and the send method writes it into byte 0.
        /// </summary>
        private static byte[] HEADER_SYNC = new byte[] { 0x99 };
        /// <summary>
        /// Source of the serial settings read by Connect and of the DetailName shown in reconnect
        /// and cannot-connect messages.
        /// </summary>
        private CommunicationInterface m_ConnectInfo = null;
        /// <summary>
        /// Created by Connect; the receive loop keeps running only while this connector is set and
        /// open, and every frame is written through it.
        /// </summary>
        private IProtocolConnector m_CurrentProtocolConnector;
        private TraceLockObject m_SyncObj = new TraceLockObject("WagoSrcDaliComPort");
        /// <summary>
        /// Module whose ports are searched by address when an unsolicited QueryStatus answer
        /// arrives; InitializeModul must set it before such answers can be mapped to ports.
        /// </summary>
        private AnyModulMfc AnyModul;
        /// <summary>
        /// Last request id handed out; the send method increments it before use, so the first frame
        /// after construction carries 0x81, and it wraps from 254 back to 0x80, keeping every id in
        /// 0x80..0xFE.
        /// </summary>
        private byte m_RequestId = 0x80;
        /// <summary>
        /// One slot per request id 0x80..0xFE (index = id - 0x80, 127 slots); a non-null entry is
        /// the connector still waiting for its query answer, and null means the slot is free.
        /// </summary>
        private PortConnector[] m_Requests = new PortConnector[127];
        /// <summary>
        /// Reply payloads stored by the receive thread, parallel to m_Requests; a non-null entry
        /// tells the polling sender that its answer has arrived.
        /// </summary>
        private byte[][] m_Answers = new byte[127][];
        /// <summary>
        /// Loop flag for DoDimmingWork threads; StartDimming sets it, StopDimming or a send
        /// exception inside the loop clears it, and every running dimming thread reads the same
        /// field.
        /// </summary>
        private bool m_DoDimming;
        /// <summary>
        /// Loop flag for DoBlinkingWork threads, set and cleared the same way as the dimming flag.
        /// </summary>
        private bool m_DoBlinking;
        /// <summary>
        /// Enables the extra logging of unsolicited answers, request-slot bookkeeping and answer
        /// processing.
        /// </summary>
        private bool m_Trace = false;
        #endregion
        #region Constructor
        /// <summary>
        /// Does no setup; Connect opens the line and InitializeModul supplies the module.
        /// </summary>
        public WagoSrcDaliComPort()
        {
        }
        /// <summary>
        /// Switch for additional trace output in the receive loop, the slot handling of the send
        /// method and ProccessDaliAnswer.
        /// </summary>
        public bool Trace
        {
            get { return m_Trace; }
            set { m_Trace = value; }
        }
        #endregion Constructor
        #region Connection
        /// <summary>
        /// Settings used by the parameterless Connect; Connect(CommunicationInterface) overwrites
        /// them with its argument.
        /// </summary>
        public CommunicationInterface ConnectInfo
        {
            get { return m_ConnectInfo; }
            set { m_ConnectInfo = value; }
        }
        /// <summary>
        /// Setting this to null or to a closed connector ends the receive loop at its next
        /// condition check, because the loop reads this property on every pass.
        /// </summary>
        public IProtocolConnector ProtocolConnector
        {
            get { return m_CurrentProtocolConnector; }
            set { m_CurrentProtocolConnector = value; }
        }
        /// <summary>
        /// Uses the settings stored in ConnectInfo.
        /// </summary>
        public ResultInfo Connect()
        {
            return Connect(ConnectInfo);
        }
        /// <summary>
        /// Stores the given settings, builds and opens a serial connector from them, starts the
        /// receive thread and sends the default system requests; a null argument or any exception
        /// along the way gives a ComPortMissing result.
        /// </summary>
        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            m_ConnectInfo = oConnectInfo;
            ResultInfo result;
            try
            {

                if (null != m_ConnectInfo)
                {
                    String sComPort = m_ConnectInfo.GetStringSetting(InterfaceSettingIndex.COM);
                    // Integer settings fall back to int.MinValue when they are missing.
                    int nBaudRate = m_ConnectInfo.GetIntSetting(InterfaceSettingIndex.BaudRate, int.MinValue);
                    // Parity and stop bits are stored as enum member names and parsed here; a
                    // missing or unknown name throws and ends in the catch block with a
                    // ComPortMissing result.
                    Parity parity = (Parity)Enum.Parse(typeof(Parity), m_ConnectInfo.GetStringSetting(InterfaceSettingIndex.Parity));
                    StopBits stopBits = (StopBits)Enum.Parse(typeof(StopBits), m_ConnectInfo.GetStringSetting(InterfaceSettingIndex.StopBits));
                    int nDataBits = m_ConnectInfo.GetIntSetting(InterfaceSettingIndex.DataBits, int.MinValue);
                    int nSleepTime = m_ConnectInfo.GetIntSetting(InterfaceSettingIndex.SleepTime, int.MinValue);
                    int nSendTimeout = m_ConnectInfo.GetIntSetting(InterfaceSettingIndex.SendTimeout, int.MinValue);
                    int nReceiveTimeout = m_ConnectInfo.GetIntSetting(InterfaceSettingIndex.ReceiveTimeout, int.MinValue);
                    // The connector gets port name, baud rate, parity and stop bits; the receive
                    // and send timeouts are then set directly on its underlying SerialPort before
                    // it is opened.
                    m_CurrentProtocolConnector = new SerialPortProtocolConnector(sComPort, nBaudRate, parity, stopBits);
                    m_CurrentProtocolConnector.ConnectInfo = m_ConnectInfo;
                    ((SerialPortProtocolConnector)m_CurrentProtocolConnector).GetPort().ReadTimeout = nReceiveTimeout;
                    ((SerialPortProtocolConnector)m_CurrentProtocolConnector).GetPort().WriteTimeout = nSendTimeout;
                    // The result of opening is returned as it is, but the listener thread is
                    // started whatever it reports; if the port did not open, the thread's loop
                    // condition fails at once and the thread ends.
                    var info = m_CurrentProtocolConnector.Connect();
                    Thread listen = new Thread(DaliAnswerReceiving);
                    listen.Start();
                    // Sent only after the listener is running, so the module's system answers are
                    // read by the receive loop and traced.
                    CreateDefaultRequests();
                    result = info;
                }
                else
                {
                    // Without settings no connector is created, and ProtocolConnector keeps
                    // whatever it held before.
                    result = new ResultInfo(SystemMessageId.ComPortMissing,
                        new string[] { "0x853FDA" }, true);
                }

            }
            catch (Exception exc)
            {
                #region Message / Exception
                // Any failure while parsing settings, creating the connector or opening the port
                // is logged here and reported with the same result as missing settings.
                MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, "ConnectAndListen to '" +
                    ConnectInfo.ToString() + "' Exception: " + exc.Message, exc);
                result = new ResultInfo(SystemMessageId.ComPortMissing,
                    new string[] { "0x853FDA" }, true);
                #endregion
            }

            return result;
        }
        /// <summary>
        /// Empfangt Daten
        /// </summary>
        private void DaliAnswerReceiving()
        {
            // Runs on its own thread for as long as the connector exists and is open; each pass
            // waits for one sync byte, reads one whole frame, checks it, and dispatches on the
            // type byte.
            while (ProtocolConnector != null && ProtocolConnector.IsOpen())
            {
                try
                {
                    // A one-second wait without a sync byte just starts the next pass, so closing
                    // the port is noticed within about that time.
                    if (ProtocolConnector.Wait4Sync(HEADER_SYNC, 1000))
                    {
                        // The length counts the whole frame, sync and checksum included, and is
                        // followed by its inverted copy.
                        byte gesamtLaenge = ProtocolConnector.ReadByte();
                        byte gesamtLaengeInvert = ProtocolConnector.ReadByte();
                        // A frame needs at least 7 bytes (sync, length, inverse, type,
                        // subtype/length, request id, checksum), and length plus inverse must be
                        // 255, e.g. 0x0C with 0xF3; the sum is computed as int, so 0xFF + 0xFF
                        // gives 510 and is rejected too. On failure the loop looks for the next
                        // sync byte.
                        if (gesamtLaenge < 7 || gesamtLaenge + gesamtLaengeInvert != 255)
                        {
                            #region Diagnose WrongGesamtLaenge
                            LogMfc.Debug("Warning WrongGesamtLaenge " + gesamtLaenge.ToString("x02") +
                                " with inverse " + gesamtLaengeInvert.ToString("x02"));
                            #endregion
                            continue;
                        }
                        // The buffer holds the complete frame, header included, because the
                        // checksum covers every byte but the last.
                        byte[] buffer = new byte[gesamtLaenge];
                        buffer[0] = HEADER_SYNC[0];
                        buffer[1] = gesamtLaenge;
                        buffer[2] = gesamtLaengeInvert;
                        // The remaining length-3 bytes must arrive within 100 ms; an incomplete
                        // frame is dropped and the loop resynchronizes.
                        if (!ProtocolConnector.ReadBytes(buffer, 3, gesamtLaenge - 3, 100))
                        {
                            #region Diagnose ReadBytes
                            LogMfc.Debug("Warning ReadBytes failed for gesamtLaenge " + gesamtLaenge.ToString("x02"));
                            #endregion
                            continue;
                        }

                        // The received checksum is the last byte and must equal the value computed
                        // over all bytes before it.
                        byte pruefsummeWire = buffer[gesamtLaenge - 1];
                        byte pruefsumme = DaliCommandBytesSumPrueffziffer(buffer);
                        if (pruefsummeWire != pruefsumme)
                        {
                            #region Diagnose WrongChecksum
                            // Trace-Ausgabe
                            LogMfc.TraceBytes(buffer, gesamtLaenge, "Warning WrongChecksum!: calc " +
                                pruefsumme.ToString("x02") + " <> wire " + buffer[gesamtLaenge - 1].ToString("x02"));
                            #endregion
                            continue;
                        }

                        // Byte 3 is the type, byte 4 the data length or subtype, and byte 5 the
                        // request id that the module echoes from the sent frame.
                        DaliMessageType messageType = (DaliMessageType)buffer[3];
                        byte requestId = buffer[5];
                        // Null for ids outside 0x80..0xFE or for a free slot; here the connector
                        // is only used to label log lines.
                        PortConnector requestIdPort = FindRequest(requestId);

                        // Write confirmations from the module are only logged; they never fill an
                        // answer slot.
                        if (messageType == DaliMessageType.DWR)
                        {
                            // For this type byte 4 is the data length, and total length = data
                            // length + 7, the same rule the send method uses.
                            int answerByteLaenge = buffer[4];

                            // At least five data bytes are required because the code below reads
                            // up to buffer[10] (data starts at byte 6); the five-byte payload
                            // built by DaliRequestSend(DaliCommand, ...) gives a 12-byte frame
                            // that passes.
                            if (answerByteLaenge < 5 ||
                                (answerByteLaenge + 7) != gesamtLaenge)
                            {
                                #region Diagnose WrongAnswerLaenge
                                LogMfc.Debug("Warning WrongAnswerLaenge with requestId " + this.DebugGetRequestsId(requestIdPort) +
                                    ": answerByteLaenge(" + gesamtLaenge.ToString("x02") +
                                    ") and answerByteLaenge(" + answerByteLaenge.ToString("x02"));
                                #endregion
                                continue;
                            }

                            // Data byte 2 of the echo; the sender places 0x10 there, with DaliMid
                            // and DaliLow following in bytes 9 and 10.
                            byte daliAW = buffer[8];
                            if (daliAW == 0x10)
                            {
                                byte daliAWD0 = buffer[9];
                                byte daliAWD1 = buffer[10];
                                // Trace-Ausgabe
                                LogMfc.TraceBytes(buffer, gesamtLaenge,
                                    "DALI-WriteAnswer " + this.DebugGetRequestsId(requestIdPort) +
                                    " for requestId " + requestId.ToString() +
                                    " with data " + daliAWD0.ToString("x02") + " / " + daliAWD1.ToString("x02"));
                            }
                            else
                            {
                                // Trace-Ausgabe
                                LogMfc.TraceBytes(buffer, gesamtLaenge,
                                    "DALI-WriteAnswer " + this.DebugGetRequestsId(requestIdPort) +
                                    " for requestId " + requestId.ToString() +
                                    " as bytes: " + daliAW.ToString("x02"));
                            }
                        }
                        else if (messageType == DaliMessageType.DRD)
                        {
                            #region Reply from Dali-Slave-Module
                            // Reply data from the DALI line; byte 6 is a status byte and any reply
                            // data starts at byte 7.
                            int answerByteLaenge = buffer[4];

                            byte daliAR = buffer[6];

                            bool error = false;
                            string errorMsg = string.Empty;

                            // Bits 5 and 7 of the status byte add error text; bit 4 clear adds
                            // "ErrMerk" in both branches below.
                            if (Bits.IsBitSet(daliAR, 5))
                                errorMsg = "StmtTimeFail, ";
                            if (Bits.IsBitSet(daliAR, 7))
                                errorMsg += "CollisionMon" + ", ";

                            // The local named error is true exactly when bit 0 is set, and below
                            // it selects the path that stores reply data.
                            if (Bits.IsBitSet(daliAR, 0))
                            {
                                #region DALI-Daten bereit
                                error = true;
                                if (!Bits.IsBitSet(daliAR, 4))
                                    errorMsg += "ErrMerk";
                                #endregion
                            }
                            else
                            {
                                #region Keine DALI-Daten bereit
                                error = false;
                                if (!Bits.IsBitSet(daliAR, 4))
                                    errorMsg += "ErrMerk";
                                #endregion
                            }

                            // Stored only when bit 0 is set, no error text was built (bits 5 and 7
                            // clear, bit 4 set) and at least one byte follows the status byte,
                            // i.e. total length 9 or more.
                            if (error && errorMsg == string.Empty && gesamtLaenge > 8)
                            {

                                // Replies to own requests (id 0x80 and up) in frames of 10 bytes
                                // or more are traced only when Trace is on.
                                if (this.Trace || requestId < 0x80 || gesamtLaenge < 10)
                                {
                                    // Trace-Ausgabe
                                    LogMfc.TraceBytes(buffer, gesamtLaenge,
                                        "DALI-AnswerData " + this.DebugGetRequestsId(requestIdPort) +
                                        " with requestId " + requestId.ToString() +
                                        " and gesamtLaenge " + gesamtLaenge.ToString() +
                                        " and answerByteLaenge " + answerByteLaenge.ToString());
                                }

                                byte[] daliAnswerBuffer;
                                // Longer frames copy everything from byte 7 up to the checksum:
                                // for length 11 that is bytes 7, 8 and 9, whose first byte
                                // ProccessDaliAnswer reads as the size code.
                                if (gesamtLaenge > 9)
                                {
                                    daliAnswerBuffer = ArrayExt.CopyFromByteArray(buffer, 7, gesamtLaenge - 8);
                                }
                                else
                                {
                                    // A 9-byte frame carries a single value byte, so the size code
                                    // 0x08 is put in front of it, which ProccessDaliAnswer decodes
                                    // as a one-byte value.
                                    daliAnswerBuffer = new byte[] { 0x08, buffer[7] };
                                }
                                // Makes the payload visible to the thread polling that slot in
                                // DaliRequestSend(DaliCommand, PortConnector); ids without a
                                // waiting connector are only traced.
                                SetDaliAnswerData(requestId, daliAnswerBuffer);
                            }
                            else if (error || errorMsg != string.Empty)
                            {
                                #region Diagnose MessageType
                                // Trace-Ausgabe
                                LogMfc.TraceBytes(buffer, gesamtLaenge,
                                    "DALI-AnswerData " + this.DebugGetRequestsId(requestIdPort) +
                                    " with ERROR " + errorMsg +
                                    " for requestId " + requestId.ToString() +
                                    " and gesamtLaenge " + gesamtLaenge.ToString() +
                                    " and answerByteLaenge " + answerByteLaenge.ToString() +
                                    " " + (error ? "true" : "false"));
                                #endregion
                                // Replies with error text, or with bit 0 set but no data byte, are
                                // logged and dropped; any sender waiting on that id keeps polling
                                // until its countdown runs out.
                                continue;
                            }
                            else
                            {
                                #region Spam-Aussgabe
                                // Bit 0 clear and no error text: ids below 0x80 were not handed
                                // out by this class, so these frames are not replies to own
                                // requests and are decoded by their function byte at byte 7.
                                if (requestId < 0x80)
                                {

                                    byte daliFB = buffer[7];
                                    // Copies from byte 8 up to the checksum; for a 12-byte frame
                                    // that gives bytes 8, 9 and 10, the three bytes
                                    // SetQueryStatusAnswer needs.
                                    byte[] answerBuffer = ArrayExt.CopyFromByteArray(buffer, 8, gesamtLaenge - 9);
                                    bool daliAnswer = false;
                                    if (daliFB == 0x19) // QueryStatus-Antwort
                                    {
                                        daliAnswer = SetQueryStatusAnswer(answerBuffer);
                                    }

                                    // Processed answers are logged only with Trace on;
                                    // unidentified ones always are.
                                    if (Trace == true || !daliAnswer)
                                    {
                                        // Trace-Ausgabe
                                        LogMfc.TraceBytes(buffer, gesamtLaenge,
                                            "DALI-Spam-Answer " + (daliAnswer ? "ProcessedOk" : "NotIdentified") +
                                            " for requestId " + requestId.ToString() +
                                            " with daliFB " + daliFB.ToString("x02"));
                                    }
                                }
                                else if (gesamtLaenge > 8)
                                {
                                    // Trace-Ausgabe
                                    LogMfc.TraceBytes(buffer, gesamtLaenge,
                                        "DALI-Spam-Answer " + this.DebugGetRequestsId(requestIdPort) +
                                        " for requestId " + requestId.ToString() +
                                        " and gesamtLaenge " + gesamtLaenge.ToString());
                                }
                                #endregion
                            }
                            #endregion
                        }
                        else if (messageType == DaliMessageType.STATUS)
                        {
                            #region Status-Item from Dali-Slave-Module
                            // A status frame must carry exactly one data byte, which sits at byte
                            // 6.
                            int answerByteLaenge = buffer[4];

                            if (answerByteLaenge != 1)
                            {
                                #region Diagnose WrongLaenge
                                LogMfc.Debug("StatusItemFromDALI with requestId " + this.DebugGetRequestsId(requestIdPort) +
                                    ": gesamtLaenge(" + gesamtLaenge.ToString("x02") +
                                    ") and answerByteLaenge(" + answerByteLaenge.ToString("x02"));
                                #endregion
                                continue;
                            }

                            byte state = buffer[6];
                            // Revision from bits 1 and 2, speed mode from bits 3 and 4: for a
                            // state of 0x1A bit 1 gives revision 1 and (0x1A >> 3) & 3 gives mode
                            // 3.
                            byte rev = DaliProtocolRevisionCheckBits(state);
                            int mode = (byte)((state >> 3) & 0x03);
                            string stateStr = string.Empty;
                            if (Bits.IsBitSet(state, 0))
                                stateStr += "DLValue, ";
                            // Bits 5 and 6 assign instead of append, so each replaces any text
                            // built before it; bit 7 text is still appended after them.
                            if (Bits.IsBitSet(state, 5))
                                stateStr = "StmtTimeFail, ";
                            if (Bits.IsBitSet(state, 6))
                                stateStr = "ConnError, ";
                            if (Bits.IsBitSet(state, 7))
                                stateStr += "CollisionMon" + ", ";

                            // Trace-Ausgabe
                            LogMfc.TraceBytes(buffer, gesamtLaenge, "Status=" + stateStr +
                                " " + this.DebugGetRequestsId(requestIdPort) +
                                " for requestId " + requestId.ToString() +
                                " and RevID=" + rev.ToString() +
                                " with Speedmode=" + mode.ToString() +
                                " and gesamtLaenge " + gesamtLaenge.ToString() +
                                " and answerByteLaenge " + answerByteLaenge.ToString() + " ");
                            #endregion
                        }
                        else if (messageType == DaliMessageType.SYS)
                        {
                            #region System-Antwort vom Dali-Modul
                            string answerTyp = string.Empty;
                            // Byte 4 of a system answer is the subtype; values not listed leave
                            // the text empty but the frame is still traced.
                            switch (buffer[4])
                            {
                                case 0x01:
                                    answerTyp = "Ram Test Answer, ";
                                    break;
                                case 0x02:
                                    answerTyp = "Flash Test Answer, ";
                                    break;
                                case 0x03:
                                    answerTyp = "Memory Check Answer, ";
                                    break;
                                case 0x04:
                                    answerTyp = "DALI interface Answer, ";
                                    break;
                                case 0x05:
                                    answerTyp = "COM interface Answer, ";
                                    break;
                                case 0xff:
                                    answerTyp = "Watchdog Response, ";
                                    break;
                            }

                            // Trace-Ausgabe
                            LogMfc.TraceBytes(buffer, gesamtLaenge, "Status=" + answerTyp +
                                " " + this.DebugGetRequestsId(requestIdPort) +
                                " for requestId " + requestId.ToString() +
                                " and gesamtLaenge " + gesamtLaenge.ToString());
                            #endregion
                        }
                        else
                        {
                            #region Diagnose MessageType
                            // Trace-Ausgabe
                            LogMfc.TraceBytes(buffer, gesamtLaenge, "DaliRawData MessageType " + messageType.ToString() +
                                " " + this.DebugGetRequestsId(requestIdPort) +
                                " for requestId " + requestId.ToString());
                            #endregion
                        }
                    }

                }
                catch (ThreadInterruptedException)
                {
                    // An interrupt of the thread ends the loop for good; any other exception is
                    // logged and the loop carries on with the next frame.
                    LogMfc.Debug("ReceiveEvent flag was set to false ThreadInterruptedException");
                    break;
                }
                catch (Exception exc)
                {
                    LogMfc.Debug("ThreadAborted because: " + exc.Message);
                }
            }
        }
        /// <summary>
        /// Speichert Slave-Status
        /// </summary>
        internal bool SetQueryStatusAnswer(byte[] DALIAntwortJeNode)
        {
            // Needs at least three bytes: a flag byte, an address byte and the status value.
            if (DALIAntwortJeNode != null && DALIAntwortJeNode.Length >= 3)
            {
                #region Nachricht zu einem Dali-Slave auf der DALI-Linie
                // Accepted when the first byte is 0x01 or has bit 0x20 set; any other first byte
                // falls through to the same log line and false result as a null or short buffer.
                if (DALIAntwortJeNode[0] == 0x01 || (DALIAntwortJeNode[0] & 0x20) == 0x20)
                {
                    // DALI-Adresse
                    int DaliAdress = (DALIAntwortJeNode[1] >> 1) & 0x003f;
                    // Status
                    byte DaliAntwortQueryStatus = DALIAntwortJeNode[2];

                    // The DALI address is bits 1..6 of the address byte (byte 0x0B gives 0x05); it
                    // is mapped to a module address, which is then looked up in the module's
                    // ports.
                    byte DaliBaseAdress = DaliCommandGenerator.GetMAdressFromDaliActorAdress((byte)DaliAdress);
                    BasicPortBaseMfc port = (BasicPortBaseMfc)AnyModul.FindMAddress(DaliBaseAdress);
                    if (port != null)
                    {
                        if (port.Trace || this.Trace)
                        {
                            LogMfc.Debug(string.Format("DALIAntwortJeNode({0}) Input for port(modul={1};madress={2};name={3};type={4})",
                                DaliAntwortQueryStatus, port.Modul.Address, port.MAddress, port.Name, (DaliPortType)port.ConfigType));
                        }

                        DaliPortMfc DaliPort = (DaliPortMfc)port;
                        // Only ports of the RGB multi-color type that have at least one multi
                        // input take the status; other ports leave it unused and return false.
                        if (port.ConfigType != (byte)DaliPortType.ActorCompleteV2ReadMultiColorRGB || DaliPort.MultiInputs.Length == 0)
                        {
                            return false;
                        }

                        // The raw status goes to the first multi input, honouring the port's
                        // ReadBeforeWrite setting.
                        DaliPort.MultiInputs[0].SetValueFromPin(DaliAntwortQueryStatus,
                            DaliPort.ReadBeforeWrite, true);
                        if (port.Trace || this.Trace)
                        {
                            LogMfc.Debug(string.Format("DALIAntwortJeNode({0}) Output for port(modul={1};madress={2};name={3};type={4}",
                                DaliAntwortQueryStatus, DaliPort.Modul.Address, DaliPort.MAddress, port.Name, (DaliPortType)port.ConfigType));
                        }

                        // After a stored status the port's current connector is set to 100.
                        port.Current.SetValueFromPin(100d, false);

                        return true;
                    }

                    // An address with no matching port is logged only with Trace on.
                    if (this.Trace)
                    {
                        LogMfc.Debug(string.Format("DALIAntwortJeNode for unknown DaliBaseAdress({0} -> {1}) DaliAdress",
                            DaliAdress, DaliBaseAdress));
                    }
                    return false;
                }
                #endregion
            }

            LogMfc.Debug(string.Format("GetDALIAntwortJeNode() DALIAntwortJeNode is Null or Empty"));
            return false;
        }
        /// <summary>
        /// Builds a log label "port[name;maddress;conid]" from a request's connector, or "NULL"
        /// when there is none.
        /// </summary>
        private string DebugGetRequestsId(PortConnector port)
        {
            if (port == null)
            {
                return "NULL";
            }
            StringBuilder strBuild = new StringBuilder("port[");
            strBuild.Append(port.Port.Name);
            strBuild.Append(";");
            strBuild.Append(port.Port.MAddress);
            strBuild.Append(";");
            strBuild.Append(port.ConID);
            strBuild.Append(']');
            return strBuild.ToString();
        }
        /// <summary>
        /// Bildet aus den Bits 1,2 die Rev-ID Nummer
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        private static byte DaliProtocolRevisionCheckBits(byte b)
        {
            // Bit 1 adds 1 and bit 2 adds 2, so the result is 0..3; other bits are ignored.
            byte rev = 0;
            if (Bits.IsBitSet(b, 1))
                rev = 1;
            if (Bits.IsBitSet(b, 2))
                rev += 2;
            return rev;
        }
        /// <summary>
        /// RequestId ist ein Index im Array -> Liefert ihn aus
        /// </summary>
        /// <param name="requestId"></param>
        /// <returns>Kleiner Null wenn Id nicht in den Wertebereich passt</returns>
        private int GetRequestIdArrayIndex(byte requestId)
        {
            //RequestId 0x80 -> Array index 0
            int requestIndex = requestId - 128;
            // Ids 0x80..0xFE map to 0..126; 0xFF gives 127 and ids below 0x80 give negative
            // indexes, so both return -1.
            if (requestIndex < 0 || requestIndex >= m_Requests.Length)
            {
                return -1;
            }
            return requestIndex;
        }
        /// <summary>
        /// Liefert den PortConnector zu einer RequestId
        /// </summary>
        /// <param name="requestId"></param>
        /// <returns></returns>
        private PortConnector FindRequest(byte requestId)
        {
            // Returns null both for ids outside the slot range and for free slots.
            int requestIndex = GetRequestIdArrayIndex(requestId);
            if (requestIndex < 0)
            {
                return null;
            }
            return m_Requests[requestIndex];
        }
        /// <summary>
        /// Setzt die Answers eines PortConnectors
        /// </summary>
        /// <param name="requestId"></param>
        /// <returns></returns>
        private bool SetDaliAnswerData(byte requestId, byte[] answerBuffer)
        {
            // Stores a reply payload only for an id in range whose slot still holds a waiting
            // connector; a reply arriving after ProccessDaliAnswer freed the slot is only traced.
            int requestIndex = GetRequestIdArrayIndex(requestId);
            if (requestIndex < 0)
            {
                #region Diagnose RequestIdOutOfRange
                LogMfc.TraceBytes(answerBuffer, answerBuffer.Length, "DALI-Received requestIdOutOfRange for requestId " + requestId.ToString() + " ");
                #endregion
                return false;
            }
            // A free slot means nobody is polling for this id, so the payload is traced instead of
            // kept.
            if (m_Requests[requestIndex] == null)
            {
                #region Diagnose RequestIdNotFoundForPortConnector
                LogMfc.TraceBytes(answerBuffer, answerBuffer.Length, "DALI-Received requestIdNotFoundForPortConnector for requestId " + requestId.ToString() + " ");
                #endregion
                return false;
            }

            // DaliAnswerBuffer wird von ProccessDaliAnswer() ausgewertet
            m_Answers[requestIndex] = answerBuffer;

            return true;
        }

        /// <summary>
        /// Auswertung des empfangenen Dali-Antwort-Pakets, empfangenes "requestId" muss vorhanden sein in
        /// "WagoSrcDaliComPort.m_Requests" und "WagoSrcDaliComPort.m_Answers"
        /// </summary>
        /// <param name="requestIndex"></param>
        /// <returns></returns>
        private bool ProccessDaliAnswer(byte requestIndex)
        {
            // The argument is a slot index (request id minus 0x80), not the request id itself;
            // both slots must be filled when this runs.
            PortConnector requestPort = m_Requests[requestIndex];
            byte[] answerBuffer = m_Answers[requestIndex];
            try
            {
                #region Out-Data Decoding
                // The query command is derived again from the connector, since only the connector
                // is kept per slot.
                DaliCommandNumber activeRequestCommand = GetQueryCommand(requestPort);
                // Stays as the wrong-length marker when the size code is not recognised.
                DoubleN value = NullReasons.WrongInputLengthError;
                bool okay = true;

                // The first payload byte selects the value width and the value is taken from the
                // last bytes: 0x08 uses 1 byte, 0x10 uses 2, 0x18 uses 3; any other code leaves
                // okay false.
                switch (answerBuffer[0])
                {
                    case 0x08:
                        if (answerBuffer.Length > 0)
                        {
                            value = (DoubleN)answerBuffer[answerBuffer.Length - 1];
                        }
                        else
                        {
                            okay = false;
                        }
                        break;
                    case 0x10:
                        if (answerBuffer.Length > 1)
                        {
                            // BitConverter uses machine byte order, so on little-endian hosts the
                            // last byte becomes the high byte: trailing bytes 0x12 0x34 give
                            // 0x3412 = 13330.
                            value = (DoubleN)BitConverter.ToUInt16(new byte[] {
                                answerBuffer[answerBuffer.Length - 2],
                                answerBuffer[answerBuffer.Length - 1] }, 0);
                        }
                        else
                        {
                            okay = false;
                        }
                        break;
                    case 0x18:
                        if (answerBuffer.Length > 2)
                        {
                            // A zero fourth byte pads the three bytes to a 32-bit value; trailing
                            // 0x01 0x02 0x03 give 0x030201 = 197121 on little-endian hosts.
                            value = (DoubleN)BitConverter.ToUInt32(new byte[] {
                                answerBuffer[answerBuffer.Length - 3],
                                answerBuffer[answerBuffer.Length - 2],
                                answerBuffer[answerBuffer.Length - 1],
                                0x00 }, 0);
                        }
                        else
                        {
                            okay = false;
                        }
                        break;
                    default:
                        // Länge nicht im Wertebereich
                        okay = false;
                        break;
                }

                // The port of the requesting connector provides the Trace flag, the type and the
                // State and Error connectors.
                DaliPortMfc DaliPort = requestPort.Port as DaliPortMfc;

                // Unrecognised payloads are always traced; decoded ones only when the port traces.
                if (DaliPort.Trace || !okay)
                {
                    // Trace-Ausgabe
                    LogMfc.TraceBytes(answerBuffer, answerBuffer.Length,
                        "DALI-AnswerData" + (okay ? "ProcessedOk" : "NotIdentified") +
                        " RequestId " + requestIndex.ToString() + " " +
                        this.DebugGetRequestsId(requestPort) + " and activeRequestCommand " +
                        activeRequestCommand.ToString() + " value " + value.ToString() + " as bytes: " +
                        answerBuffer[0].ToString());
                }

                // For the RGB multi-color type the value goes straight to the connector that
                // asked, whatever command was used.
                if (DaliPort.ConfigType == (byte)DaliPortType.ActorCompleteV2ReadMultiColorRGB)
                {
                    requestPort.SetValueFromPin(value, DaliPort.ReadBeforeWrite, true);
                }
                else
                {
                    switch (activeRequestCommand)
                    {
                        // A status query fills State with the raw byte and sets Error to 100 when
                        // bit 0, 1 or 7 is set, otherwise 0: status 0x02 gives 100, 0x04 gives 0.
                        case DaliCommandNumber.QueryStatus:
                            #region ConnectorType.State
                            if (!value.HasValue)
                            {
                                break;
                            }
                            DaliPort.State.SetValueFromPin(value, DaliPort.ReadBeforeWrite, true);

                            // The value is cut down through long to a byte, which keeps a one-byte
                            // answer of 0..255 unchanged.
                            byte status = (byte)(long)value.Value;
                            if (Bits.IsBitSet(status, 0) ||
                                Bits.IsBitSet(status, 1) ||
                                Bits.IsBitSet(status, 7))
                            {
                                DaliPort.Error.SetValueFromPin(100, DaliPort.ReadBeforeWrite, true);
                            }
                            else
                            {
                                DaliPort.Error.SetValueFromPin(0, DaliPort.ReadBeforeWrite, true);
                            }
                            #endregion
                            break;
                        case DaliCommandNumber.QueryActualLevel:
                            #region ConnectorType.Value
                            // A level query from the Value connector updates only that connector;
                            // from any other connector it updates State, except on
                            // ActorBasicV2Switch ports.
                            if (requestPort.ConID == (byte)DaliPortMfc.Connectors.Value)
                            {
                                requestPort.SetValueFromPin(value, DaliPort.ReadBeforeWrite, true);
                                break;
                            }
                            #endregion
                            #region ConnectorType.State
                            if (DaliPort.ConfigType == (byte)DaliPortType.ActorBasicV2Switch)
                            {
                                break;
                            }
                            DaliPort.State.SetValueFromPin(value, DaliPort.ReadBeforeWrite, true);
                            #endregion
                            break;
                        case DaliCommandNumber.QueryLampFailure:
                            #region ConnectorType.Error
                            // Any lamp-failure answer above zero is reported as 100 on the asking
                            // connector, otherwise 0.
                            if (value.HasValueGT0)
                            {
                                requestPort.SetValueFromPin(100, DaliPort.ReadBeforeWrite, true);
                            }
                            else
                            {
                                requestPort.SetValueFromPin(0, DaliPort.ReadBeforeWrite, true);
                            }
                            #endregion
                            break;
                        default:
                            LogMfc.Debug("ProccessDaliAnswer() unknown command " + activeRequestCommand.ToString() + " / " + value.ToString());
                            break;
                    }
                }


                #endregion
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc("ProccessDaliAnswer(..)", exc);
                return false;
            }
            finally
            {
                // Runs whether decoding succeeded or threw, so the slot is freed in every case; a
                // later reply with this id then finds no connector in SetDaliAnswerData.
                if (Trace)
                {
                    LogMfc.Debug("ProccessDaliAnswer(): " + this.DebugGetRequestsId(requestPort) + " for requestId " + requestIndex.ToString());
                }
                //Request löschen, jetzt kann ein neuer Request genommen werden
                m_Requests[requestIndex] = null;
                // With both slots null the send method can hand this id out again without treating
                // it as timed out.
                m_Answers[requestIndex] = null;
            }

            return true;
        }

        /// <summary>
        /// Closes the connector and swallows any error, so the result is always OK; the receive
        /// loop ends once the connector reports itself closed.
        /// </summary>
        public ResultInfo Disconnect()
        {
            if (ProtocolConnector != null)
            {
                try
                {
                    ProtocolConnector.Disconnect();
                }
                catch { }
            }
            return ResultInfo.OK;
        }

        /// <summary>
        /// True only when a connector exists and reports itself open.
        /// </summary>
        public bool IsConnected
        {
            get { return ProtocolConnector != null && ProtocolConnector.IsOpen(); }
        }

        /// <summary>
        /// Reopens an existing connector that is closed and always returns OK; without a connector
        /// nothing happens, and the receive thread is started only by Connect.
        /// </summary>
        public ResultInfo ReConnect()
        {
            if (ProtocolConnector != null && !ProtocolConnector.IsOpen())
            {
                LogMfc.Debug("ReConnect() for " + m_ConnectInfo.DetailName);

                ProtocolConnector.Connect();
            }
            return ResultInfo.OK;
        }

        /// <summary>
        /// Accepts every configuration without checking it.
        /// </summary>
        public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Needs no schema setup and always returns OK.
        /// </summary>
        public ResultInfo Initialize(SchemaMfc schema)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Sendet nach dem Verbinden die System-Anfragen an das Modul
        /// (DALI-Schnittstelle, COM-Schnittstelle, Speicherprüfung)
        /// </summary>
        private void CreateDefaultRequests()
        {
            // Three system requests, subtypes 4 (with one data byte 0x01), 5 and 3, sent without a
            // connector, so they claim no slot; each still consumes a request id, and their
            // answers are only traced by the receive loop.
            DaliRequestSend(DaliMessageType.SYS, 0x04, new byte[] { 0x01, }, false, null);
            DaliRequestSend(DaliMessageType.SYS, 0x05, EMPTY, false, null);
            DaliRequestSend(DaliMessageType.SYS, 0x03, EMPTY, false, null);
        }
        public ResultInfo InitializeModul(AnyModulMfc modul)
        {
            // Required before unsolicited QueryStatus answers can be mapped to ports.
            AnyModul = modul;
            return ResultInfo.OK;
        }
        /// <summary>
        /// Keeps the stored module; nothing is undone here.
        /// </summary>
        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }
        /// <summary>
        /// Port configuration is not sent to the module and the call always returns OK.
        /// </summary>
        public ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            return ResultInfo.OK;
        }
        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            // Writes the value of the port's current connector.
            return SetPortValue(port, port.Current);
        }
        /// <summary>
        /// Translates a connector value into one DALI write command and sends it without waiting
        /// for a reply; a connector without a value sends nothing and returns OK.
        /// </summary>
        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            // Both the command and the data byte come from the connector, defaulting to
            // DirectArcPower in 16-bit standard form.
            if (connector.Value.HasValue)
            {
                DaliCommandNumber inputOutputAW = DaliCommandNumber.DirectArcPower;
                DaliPortMfc DaliPort = (DaliPortMfc)port;
                DaliProtocolTypes daliProtocolType = DaliProtocolTypes.DALIStandard16Bit;
                // For the RGB multi-color type the command and protocol come from config item
                // ConID - 32 (ConID 32 uses item 0), and boolean connectors that are off send
                // nothing.
                if (DaliPort.ConfigType == (byte)DaliPortType.ActorCompleteV2ReadMultiColorRGB)
                {
                    //Spezial für die ActorCompleteRGBV2
                    //Signale, die aus sind, werden nicht gesendet
                    if (connector.ValueType == PortConnectorValueTypes.Boolean && !connector.Value.HasValueGT0)
                    {
                        return ResultInfo.OK;
                    }
                    // A ConID past the configured items marks the connector with an error value
                    // instead of sending.
                    if ((connector.ConID - 32) >= DaliPort.Config.Items.Length)
                    {
                        connector.SetValueFromPin(NullReasons.WrongInputMerkError, true);
                        return ResultInfo.OK;
                    }
                    DaliPortConfigItem item = DaliPort.Config.Items[connector.ConID - 32];
                    if (item == null)
                    {
                        connector.SetValueFromPin(NullReasons.WrongInputMerkError, true);
                        return ResultInfo.OK;
                    }
                    inputOutputAW = item.Command;
                    daliProtocolType = item.Type;
                }
                else
                {
                    // Other port types map the connector to a fixed command; step and switch
                    // connectors send only when their value is above zero, and a connector not
                    // listed here keeps DirectArcPower.
                    switch ((DaliPortMfc.Connectors)connector.ConID)
                    {
                        case DaliPortMfc.Connectors.OnDimmUp:
                            inputOutputAW = DaliCommandNumber.RecallMaxLevel;
                            break;
                        case DaliPortMfc.Connectors.OffDimmDown:
                            inputOutputAW = DaliCommandNumber.Off;
                            break;
                        case DaliPortMfc.Connectors.OnOff:
                            if (connector.Value.HasValueGT0)
                            {
                                inputOutputAW = DaliCommandNumber.RecallMaxLevel;
                            }
                            else
                            {
                                inputOutputAW = DaliCommandNumber.Off;
                            }
                            break;
                        case DaliPortMfc.Connectors.OnAndStepUp:
                            if (connector.Value.HasValueGT0)
                            {
                                inputOutputAW = DaliCommandNumber.OnAndStepUp;
                            }
                            else
                            {
                                return ResultInfo.OK;
                            }
                            break;
                        case DaliPortMfc.Connectors.StepDownAndOff:
                            if (connector.Value.HasValueGT0)
                            {
                                inputOutputAW = DaliCommandNumber.StepDownAndOff;
                            }
                            else
                            {
                                return ResultInfo.OK;
                            }
                            break;
                        case DaliPortMfc.Connectors.Percentage:
                            inputOutputAW = DaliCommandNumber.DirectArcPower;
                            break;
                        case DaliPortMfc.Connectors.Switch:
                            if (connector.Value.HasValueGT0)
                            {
                                inputOutputAW = DaliCommandNumber.GoToScene0;
                            }
                            else
                            {
                                return ResultInfo.OK;
                            }
                            break;
                    }
                }

                // The port's module address is converted to the DALI address before the command is
                // built.
                byte DaliAdress = (byte)port.MAddress;
                if (connector.Value.HasValue)
                {
                    try
                    {
                        // MADRESSE -> DALI-ADRESSE
                        DaliAdress = DaliCommandGenerator.GetDaliAdressFromMAdress(port, DaliAdress);
                        DaliPortType configType = (DaliPortType)port.ConfigType;
                        // The connector's value, cast to byte, is passed as the data argument of
                        // the command.
                        DaliCommand command = DaliCommandGenerator.Create(daliProtocolType, inputOutputAW,
                            configType, DaliAdress, (byte)connector.Value.Value);
                        // True means the frame was written, not that the lamp acknowledged it.
                        if (DaliRequestSend(command, port.Trace))
                        {
                            return ResultInfo.OK;
                        }

                    }
                    catch (TimeoutException)
                    {
                        // A timeout is logged, any other exception is ignored, and both, like a
                        // failed write, end in a ComPortCommandError result naming the port and
                        // the command.
                        LogMfc.Debug(string.Format("TimeoutException for port[modul={0};name={1};type={2};dali-adress={3};io-aw={4}]",
                            port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, DaliAdress, inputOutputAW));
                    }
                    catch (Exception)
                    {
                    }
                    return new ResultInfo(SystemMessageId.ComPortCommandError,
                        new string[] { string.Format("port[modul={0};name={1};type={2};dali-adress={3};io-aw={4}]",
                            port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, DaliAdress, inputOutputAW) }, true);
                }
            }
            return ResultInfo.OK;
        }
        /// <summary>
        /// Reopens the line if needed and starts a new DoDimmingWork thread for the connector; all
        /// dimming threads share one flag, so StopDimming stops every one of them.
        /// </summary>
        public ResultInfo StartDimming(BasicPortBaseMfc port, PortConnector connector)
        {
            if (ReConnect().CanContinue)
            {
                try
                {
                    m_DoDimming = true;
                    Thread thr = new Thread(DoDimmingWork);
                    thr.Start(connector);
                    return ResultInfo.OK;
                }
                catch (Exception exc)
                {
                    return new ResultInfo(exc, "0x83FF1C");
                }
            }
            else // can't connect -> return false
            {
                return new ResultInfo(SystemMessageId.CantConnect, new string[] { "CantConnect => " + m_ConnectInfo.DetailName });
            }
        }
        /// <summary>
        /// Only clears the flag; a running thread notices it after its current pass, which includes
        /// a 200 ms sleep.
        /// </summary>
        public ResultInfo StopDimming(BasicPortBaseMfc port, PortConnector connector)
        {
            try
            {
                m_DoDimming = false;
                return ResultInfo.OK;
            }
            catch (Exception exc)
            {
                return new ResultInfo(exc, "0x843F1E");
            }
        }
        /// <summary>
        /// Repeats one step command every 200 ms for at most 110 passes, about 22 seconds, until
        /// the flag is cleared; the OnDimmUp connector sends Up, OffDimmDown sends Down, and any
        /// other connector keeps DirectArcPower.
        /// </summary>
        private void DoDimmingWork(object obj)
        {
            int iCount = 110;
            PortConnector portConnector = (PortConnector)obj;
            DaliPortMfc DaliPort = (DaliPortMfc)portConnector.Port;
            DaliCommandNumber inputOutputAW = DaliCommandNumber.DirectArcPower;
            DaliProtocolTypes daliProtocolType = DaliProtocolTypes.DALIStandard16Bit;
            switch ((DaliPortMfc.Connectors)portConnector.ConID)
            {
                case DaliPortMfc.Connectors.OnDimmUp:
                    inputOutputAW = DaliCommandNumber.Up;
                    break;
                case DaliPortMfc.Connectors.OffDimmDown:
                    inputOutputAW = DaliCommandNumber.Down;
                    break;
            }
            // If the connector has no value, the thread ends at once without sending anything.
            byte DaliAdress = (byte)DaliPort.MAddress;
            DoubleN value = portConnector.Value;
            if (value.HasValue)
            {
                try
                {
                    // MADRESSE -> DALI-ADRESSE
                    DaliAdress = DaliCommandGenerator.GetDaliAdressFromMAdress(DaliPort, DaliAdress);
                    value = portConnector.Value;
                    // The step command is built once before the loop and sent unchanged on every
                    // pass.
                    DaliCommand command = DaliCommandGenerator.Create(daliProtocolType, inputOutputAW, (DaliPortType)DaliPort.ConfigType, DaliAdress, (byte)value.Value);
                    // Once one extra Off or OnAndStepUp command has been sent, no more checks are
                    // made and only the step command goes out.
                    bool PhysicalLimitReached = false;
                    do
                    {
                        try
                        {
                            if (!PhysicalLimitReached)
                            {
                                value = DaliPort.Value.Value;
                                if (value.HasValueGT0)
                                {
                                    value = DaliPort.Value.Value;
                                    // For connector ID 18, a port level above 0 and below 150
                                    // sends Off once before the step command.
                                    if (value.Value < 150.0 && portConnector.ConID == 18)
                                    {
                                        value = portConnector.Value;
                                        DaliCommand offCommand = DaliCommandGenerator.Create(daliProtocolType, DaliCommandNumber.Off, (DaliPortType)DaliPort.ConfigType, DaliAdress, (byte)value.Value);
                                        if (DaliRequestSend(offCommand, DaliPort.Trace))
                                        {
                                            PhysicalLimitReached = true;
                                        }
                                    }
                                }
                            }
                            if (!PhysicalLimitReached)
                            {
                                value = DaliPort.Value.Value;
                                // For connector ID 17, a port level that is not above zero sends
                                // OnAndStepUp once before the step command.
                                if (!value.HasValueGT0 && portConnector.ConID == 17)
                                {
                                    value = portConnector.Value;
                                    DaliCommand onCommand = DaliCommandGenerator.Create(daliProtocolType, DaliCommandNumber.OnAndStepUp, (DaliPortType)DaliPort.ConfigType, DaliAdress, (byte)value.Value);
                                    if (DaliRequestSend(onCommand, DaliPort.Trace))
                                    {
                                        PhysicalLimitReached = true;
                                    }
                                }
                            }
                            // The step command is sent on every pass, including the pass that sent
                            // the extra command.
                            DaliRequestSend(command, DaliPort.Trace);
                        }
                        catch (TimeoutException)
                        {
                            LogMfc.Debug(string.Format("TimeoutException for port[modul={0};name={1};type={2};dali-adress={3};io-aw={4}]",
                                DaliPort.Modul.Address, DaliPort.Name, (DaliPortType)DaliPort.ConfigType, DaliAdress, inputOutputAW));
                            // A timeout or any other exception clears the shared flag, which also
                            // ends every other dimming thread.
                            m_DoDimming = false;
                        }
                        catch (Exception)
                        {
                            m_DoDimming = false;
                        }
                        // The pass count and the sleep apply after each send, whether it failed or
                        // not.
                        iCount--;
                        Thread.Sleep(200);
                    }
                    while (m_DoDimming && iCount > 0);


                }
                catch (Exception)
                {
                    LogMfc.Debug(string.Format("port[modul={0};name={1};type={2};dali-adress={3};io-aw={4}]",
                        DaliPort.Modul.Address, DaliPort.Name, (DaliPortType)DaliPort.ConfigType, DaliAdress, inputOutputAW));
                }
            }
        }

        /// <summary>
        /// Reopens the line if needed and starts a DoBlinkingWork thread; all blink threads share
        /// one flag and StopBlinking stops them all.
        /// </summary>
        public ResultInfo StartBlinking(BasicPortBaseMfc port, PortConnector connector)
        {
            if (ReConnect().CanContinue)
            {
                try
                {
                    m_DoBlinking = true;
                    Thread thr = new Thread(DoBlinkingWork);
                    thr.Start(connector);
                    return ResultInfo.OK;
                }
                catch (Exception exc)
                {
                    return new ResultInfo(exc, "0x83FF1C");
                }
            }
            else // can't connect -> return false
            {
                return new ResultInfo(SystemMessageId.CantConnect, new string[] { "CantConnect => " + m_ConnectInfo.DetailName });
            }
        }
        /// <summary>
        /// Only clears the flag; the running thread finishes its current on/off cycle first.
        /// </summary>
        public ResultInfo StopBlinking(BasicPortBaseMfc port, PortConnector connector)
        {
            try
            {
                m_DoBlinking = false;
                return ResultInfo.OK;
            }
            catch (Exception exc)
            {
                return new ResultInfo(exc, "0x843F1E");
            }
        }
        /// <summary>
        /// Alternates RecallMaxLevel and Off, each followed by one second, until the flag is
        /// cleared; a connector without a value ends the thread at once.
        /// </summary>
        private void DoBlinkingWork(object b)
        {
            PortConnector connector = (PortConnector)b;
            DaliPortMfc DaliPort = (DaliPortMfc)connector.Port;
            DaliProtocolTypes daliProtocolType = DaliProtocolTypes.DALIStandard16Bit;

            byte DaliAdress = (byte)DaliPort.MAddress;
            if (connector.Value.HasValue)
            {
                try
                {
                    // MADRESSE -> DALI-ADRESSE
                    DaliAdress = DaliCommandGenerator.GetDaliAdressFromMAdress(DaliPort, DaliAdress);
                    // Both commands are built once and reused for every cycle.
                    DaliCommand command = DaliCommandGenerator.Create(daliProtocolType, DaliCommandNumber.RecallMaxLevel, (DaliPortType)DaliPort.ConfigType, DaliAdress, (byte)connector.Value.Value);
                    DaliCommand command2 = DaliCommandGenerator.Create(daliProtocolType, DaliCommandNumber.Off, (DaliPortType)DaliPort.ConfigType, DaliAdress, (byte)connector.Value.Value);
                    do
                    {
                        try
                        {
                            DaliRequestSend(command, DaliPort.Trace);
                        }
                        catch (TimeoutException)
                        {
                            LogMfc.Debug(string.Format("TimeoutException for port[modul={0};name={1};type={2};dali-adress={3};io-aw={4}]",
                                DaliPort.Modul.Address, DaliPort.Name, (DaliPortType)DaliPort.ConfigType, DaliAdress,
                                DaliCommandNumber.DirectArcPower));
                            // Send exceptions clear the shared flag, so the loop ends after the
                            // current cycle.
                            m_DoBlinking = false;
                        }
                        catch (Exception)
                        {
                            m_DoBlinking = false;
                        }
                        // The Off command below is sent even if the flag was cleared during this
                        // sleep, so a stop during the on phase still switches the lamp off.
                        Thread.Sleep(1000);
                        try
                        {
                            DaliRequestSend(command2, DaliPort.Trace);
                        }
                        catch (TimeoutException)
                        {
                            LogMfc.Debug(string.Format("TimeoutException for port[modul={0};name={1};type={2};dali-adress={3};io-aw={4}]",
                                DaliPort.Modul.Address, DaliPort.Name, (DaliPortType)DaliPort.ConfigType, DaliAdress, DaliCommandNumber.DirectArcPower));
                            m_DoBlinking = false;
                        }
                        catch (Exception)
                        {
                            m_DoBlinking = false;
                        }

                        // Skips the second sleep once stopping, so the thread exits right after
                        // sending Off.
                        if (m_DoBlinking)
                            Thread.Sleep(1000);
                    }
                    while (m_DoBlinking);


                }
                catch (Exception)
                {
                    LogMfc.Debug(string.Format("port[modul={0};name={1};type={2};dali-adress={3};io-aw={4}]",
                        DaliPort.Modul.Address, DaliPort.Name, (DaliPortType)DaliPort.ConfigType, DaliAdress, DaliCommandNumber.DirectArcPower));
                }
            }
        }
        /// <summary>
        /// Sends AddToGroup0 with the connector's value as data; a connector without a value
        /// returns OK without sending anything.
        /// </summary>
        public ResultInfo AddToGroup(BasicPortBaseMfc port, PortConnector connector)
        {
            if (ReConnect().CanContinue)
            {
                try
                {
                    DaliPortMfc DaliPort = (DaliPortMfc)connector.Port;
                    DaliProtocolTypes daliProtocolType = DaliProtocolTypes.DALIStandard16Bit;

                    DaliCommandNumber inputOutputAW = DaliCommandNumber.AddToGroup0;

                    byte DaliAdress = (byte)DaliPort.MAddress;
                    if (connector.Value.HasValue)
                    {
                        try
                        {
                            // MADRESSE -> DALI-ADRESSE
                            DaliAdress = DaliCommandGenerator.GetDaliAdressFromMAdress(DaliPort, DaliAdress);
                            DaliCommand command = DaliCommandGenerator.Create(daliProtocolType, inputOutputAW, (DaliPortType)DaliPort.ConfigType, DaliAdress, (byte)connector.Value.Value);

                            // The single & runs both sends, so the command always goes out twice,
                            // and OK needs both writes to succeed.
                            if (DaliRequestSend(command, DaliPort.Trace) & DaliRequestSend(command, DaliPort.Trace))
                            {
                                return ResultInfo.OK;
                            }
                        }
                        catch (TimeoutException)
                        {
                            // Failures are logged and reported as ComPortCommandError with the
                            // port and command.
                            LogMfc.Debug(string.Format("TimeoutException for port[modul={0};name={1};type={2};dali-adress={3};io-aw={4}]",
                                DaliPort.Modul.Address, DaliPort.Name, (DaliPortType)DaliPort.ConfigType, DaliAdress, inputOutputAW));
                        }
                        catch (Exception)
                        {
                            LogMfc.Debug(string.Format("port[modul={0};name={1};type={2};dali-adress={3};io-aw={4}]",
                                DaliPort.Modul.Address, DaliPort.Name, (DaliPortType)DaliPort.ConfigType, DaliAdress, inputOutputAW));
                        }
                        return new ResultInfo(SystemMessageId.ComPortCommandError,
                            new string[] { string.Format("port[modul={0};name={1};type={2};dali-adress={3};io-aw={4}]",
                                DaliPort.Modul.Address, DaliPort.Name, (DaliPortType)DaliPort.ConfigType, DaliAdress, inputOutputAW) }, true);
                    }
                    // Reached only when the connector has no value, so nothing was sent.
                    return ResultInfo.OK;
                }
                catch (Exception exc)
                {
                    // An exception outside the send block, such as from the cast of the
                    // connector's port, gives an error result with this code.
                    return new ResultInfo(exc, "0xA5E3DA");
                }
            }
            else // can't connect -> return false
            {
                return new ResultInfo(SystemMessageId.CantConnect, new string[] { "CantConnect => " + m_ConnectInfo.DetailName });
            }
        }
        /// <summary>
        /// Sends RemoveFromGroup0 with the group number, cast to byte, as data; unlike AddToGroup,
        /// no connector value is required.
        /// </summary>
        public ResultInfo RemoveFromGroup(BasicPortBaseMfc port, PortConnector connector, double group)
        {
            if (ReConnect().CanContinue)
            {
                try
                {
                    DaliPortMfc DaliPort = (DaliPortMfc)connector.Port;
                    DaliProtocolTypes daliProtocolType = DaliProtocolTypes.DALIStandard16Bit;

                    DaliCommandNumber inputOutputAW = DaliCommandNumber.RemoveFromGroup0;

                    byte DaliAdress = (byte)DaliPort.MAddress;
                    try
                    {
                        // MADRESSE -> DALI-ADRESSE
                        DaliAdress = DaliCommandGenerator.GetDaliAdressFromMAdress(DaliPort, DaliAdress);
                        DaliCommand command = DaliCommandGenerator.Create(daliProtocolType, inputOutputAW, (DaliPortType)DaliPort.ConfigType, DaliAdress, (byte)group);

                        // Sent twice the same way as in AddToGroup, and both writes must succeed
                        // for OK.
                        if (DaliRequestSend(command, DaliPort.Trace) & DaliRequestSend(command, DaliPort.Trace))
                        {
                            return ResultInfo.OK;
                        }
                    }
                    catch (TimeoutException)
                    {
                        LogMfc.Debug(string.Format("TimeoutException for port[modul={0};name={1};type={2};dali-adress={3};io-aw={4}]",
                            DaliPort.Modul.Address, DaliPort.Name, (DaliPortType)DaliPort.ConfigType, DaliAdress, inputOutputAW));
                    }
                    catch (Exception)
                    {
                        LogMfc.Debug(string.Format("port[modul={0};name={1};type={2};dali-adress={3};io-aw={4}]",
                            DaliPort.Modul.Address, DaliPort.Name, (DaliPortType)DaliPort.ConfigType, DaliAdress, inputOutputAW));
                    }
                    return new ResultInfo(SystemMessageId.ComPortCommandError,
                        new string[] { string.Format("port[modul={0};name={1};type={2};dali-adress={3};io-aw={4}]",
                            DaliPort.Modul.Address, DaliPort.Name, (DaliPortType)DaliPort.ConfigType, DaliAdress, inputOutputAW) }, true);
                }
                catch (Exception exc)
                {
                    return new ResultInfo(exc, "0xA5E42C");
                }
            }
            else // can't connect -> return false
            {
                return new ResultInfo(SystemMessageId.CantConnect, new string[] { "CantConnect => " + m_ConnectInfo.DetailName });
            }
        }

        /// <summary>
        /// Sendet ein DALI-Kommando zu einem Dali-Slave auf einer Dali-Linie
        /// </summary>
        /// <param name="command"></param>
        /// <param name="trace"></param>
        /// <returns></returns>
        private bool DaliRequestSend(DaliCommand command, bool trace)
        {
            // Fire-and-forget write: first data byte 0x01 and no connector, so no slot is claimed
            // and the 12-byte frame's echo is only logged.
            return DaliRequestSend(DaliMessageType.DWR, 0x00,
                new byte[] { 0x01, 0x01, 0x10, command.DaliMid, command.DaliLow },
                trace, null);
        }

        /// <summary>
        /// Sendet ein DALI-Kommando mit Rückmeldezuordnung zu einem Dali-Slave auf einer Dali-Linie
        /// und wartet auf die Antwort
        /// </summary>
        /// <param name="command"></param>
        /// <param name="connector"></param>
        /// <returns></returns>
        private bool DaliRequestSend(DaliCommand command, PortConnector connector)
        {
            // Query variant: first data byte 0x05, the connector claims the slot of the new
            // request id, and the caller's thread polls that slot for the reply.
            LogMfc.Debug("DaliRequestSend() request " + DebugGetRequestsId(connector));
            if (DaliRequestSend(DaliMessageType.DWR, 0x00,
                new byte[] { 0x05, 0x01, 0x10, command.DaliMid, command.DaliLow },
                connector.Port.Trace, connector))
            {
                // The slot is taken from m_RequestId right after the send, which is the id that
                // send used as long as no other send ran in between.
                int requestIndex = m_RequestId - 0x80;
                int waitMax = 100;
                if (Trace)
                {
                    LogMfc.Debug("DaliRequestSend() waiting for answer " + DebugGetRequestsId(connector) + " for requestIndex " + requestIndex.ToString());
                }
                // Polls for up to 100 rounds of 10 ms, about one second, for the receive thread to
                // store the reply.
                while (m_Answers[requestIndex] == null && waitMax > 0)
                {
                    waitMax--;
                    Thread.Sleep(10);
                }

                if (m_Answers[requestIndex] != null)
                {
                    // A reply present after the wait is decoded even if it arrived in the final
                    // round.
                    ProccessDaliAnswer((byte)requestIndex);
                }
                LogMfc.Debug("DaliRequestSend() answer wait finished " + DebugGetRequestsId(connector) +
                    " for requestIndex " + requestIndex.ToString() + " ReqTimeout " + waitMax.ToString());
                // True only when the countdown did not run out; a reply found exactly as it
                // reached zero is processed but reported as false.
                return waitMax > 0;
            }
            LogMfc.Debug("DaliRequestSend() waiting for answer " + DebugGetRequestsId(connector) + " (error)");
            return false;
        }

        /// <summary>
        /// Baut ein Datenpaket auf und sendet es:
        /// Sync(0x99), Länge, inverse Länge, Typ, Unterfunktion bzw. Datenlänge, RequestId, Daten, Prüfziffer
        /// </summary>
        private bool DaliRequestSend(DaliMessageType messageType, byte subType, byte[] bData, bool trace, PortConnector connector)
        {
            // Advances the request id first, wrapping from 254 back to 0x80, so every id stays
            // within the 127 slots and the range check below cannot fail while m_RequestId is
            // changed only here.
            if (m_RequestId >= 254)
            {
                m_RequestId = 0x80;
            }
            else
            {
                m_RequestId += 1;
            }

            int requestIndex = m_RequestId - 0x80;
            if (requestIndex < 0 || requestIndex >= m_Requests.Length)
            {
                LogMfc.Debug("DaliRequestSend() requestIndex out of range " + requestIndex.ToString());
            }
            else
            {
                // Letzter Request auf diesem Platz wurde nicht beantwortet
                if (m_Requests[requestIndex] != null)
                {
                    // The slot still holds a connector from 127 sends earlier whose reply was
                    // never processed, so it is treated as timed out before being replaced.
                    SetRequestTimeout(m_Requests[requestIndex]);
                }
                // Writes and system requests pass no connector and leave the slot as it is.
                if (connector == null)
                {
                    if (Trace)
                    {
                        LogMfc.Debug("DaliRequestSend() without answer for requestIndex " + requestIndex.ToString());
                    }
                }
                else
                {
                    // The old answer is cleared before the connector is stored, so the poller
                    // cannot pick up a stale reply for this id.
                    m_Answers[requestIndex] = null;
                    m_Requests[requestIndex] = connector;
                    // Counts reads on the connector; SetRequestTimeout uses the count to decide
                    // whether to mark a timeout.
                    connector.ReadCount++;
                    if (Trace)
                    {
                        LogMfc.Debug("DaliRequestSend() add request for requestIndex " + requestIndex.ToString() + " " + DebugGetRequestsId(connector));
                    }
                }
            }

            // Frame = 6 header bytes + data + 1 checksum byte; a one-byte system request gives 8
            // bytes, 0x99 0x08 0xF7 0x01 0x04 id 0x01 checksum.
            int iLenData = bData.Length + 7;
            byte[] ucData = new byte[iLenData];

            ucData[0] = HEADER_SYNC[0];
            ucData[1] = (byte)iLenData;
            //Inverse länge
            ucData[2] = (byte)(0xff - iLenData);
            //Typ
            ucData[3] = (byte)messageType;
            // Write frames carry the data length at byte 4; system and other frames carry the
            // subtype there.
            if (messageType == DaliMessageType.DWR)
            {
                ucData[4] = (byte)bData.Length;
            }
            else
            {
                ucData[4] = subType;
            }
            ucData[5] = m_RequestId;

            if (bData.Length != 0)
            {
                //Daten
                bData.CopyTo(ucData, 6);
            }
            //Die Prüfziffer wird erst hier erzeugt
            byte pruefziffer = DaliCommandBytesSumPrueffziffer(ucData);
            ucData[ucData.Length - 1] = pruefziffer;
            ProtocolConnector.DiscardBuffer();
            // A one-second write timeout; the slot stays claimed even if the write fails.
            bool sent = ProtocolConnector.WriteTimed(ucData, 1000);
            if (sent)
            {
                LogMfc.TraceBytes(ucData, ucData.Length,
                    "DALI-Send " + DebugGetRequestsId(connector) + " for requestId " + m_RequestId.ToString() +
                    " with subType " + subType.ToString("x02"));
            }
            else
            {
                // Trace-Ausgabe
                LogMfc.TraceBytes(ucData, ucData.Length,
                    "DALI-Send(ERROR) " + DebugGetRequestsId(connector) + " for requestId " + m_RequestId.ToString() +
                    " with subType " + subType.ToString("x02"));
            }
            return sent;
        }

        /// <summary>
        /// Reads the value of the port's current connector.
        /// </summary>
        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return GetPortValue(port, port.Current);
        }
        /// <summary>
        /// Sends the query matching the connector and waits for and applies the reply; the result
        /// of the query is not checked, so OK is returned even on a timeout, and a command of None
        /// sends nothing.
        /// </summary>
        public virtual ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (ReConnect().CanContinue)
            {
                try
                {
                    DaliPortMfc DaliPort = (DaliPortMfc)port;
                    DaliCommandNumber inputOutputAW;

                    // The DALI address is derived before the query command, so a failure there
                    // also ends in the error result with this code.
                    byte DaliAdress = DaliCommandGenerator.GetDaliAdressFromMAdress(port, (byte)port.MAddress);
                    DaliProtocolTypes daliProtocolType = DaliProtocolTypes.DALIStandard16Bit;

                    inputOutputAW = GetQueryCommand(connector);
                    if (inputOutputAW != DaliCommandNumber.None)
                    {
                        DaliCommand command = DaliCommandGenerator.Create(daliProtocolType, inputOutputAW,
                            (DaliPortType)DaliPort.ConfigType, DaliAdress);
                        DaliRequestSend(command, connector);
                    }
                    return ResultInfo.OK;
                }
                catch (Exception exc)
                {
                    return new ResultInfo(exc, "0x8510C2");
                }
            }
            else
            {
                return new ResultInfo(SystemMessageId.CantConnect, new string[] { "CantConnect => " + m_ConnectInfo.DetailName });
            }
        }
        /// <summary>
        /// Ein Request wurde nicht rechtzeitig beantwortet
        /// </summary>
        /// <param name="requestPort"></param>
        private void SetRequestTimeout(PortConnector requestPort)
        {
            // Logs the unanswered request and marks the connector with a timeout value only when
            // its read count is above 1; a connector with one counted read is only logged.
            DaliPortMfc DaliPort = requestPort.Port as DaliPortMfc;
            LogMfc.Debug(string.Format("TimeOutRequestPort(modul={0};name={1};type={2})",
                DaliPort.Modul.Address, DaliPort.Name, (DaliPortType)DaliPort.ConfigType));
            if (requestPort.ReadCount > 1)
            {
                requestPort.SetValueFromPin(NullReasons.TimeoutError, true);
            }
        }

        /// <summary>
        /// Ermittelt das Abfrage-Kommando für einen PortConnector
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>
        private DaliCommandNumber GetQueryCommand(PortConnector connector)
        {
            // Level query is the default, also for connectors not handled below.
            DaliCommandNumber activeCommandMode = DaliCommandNumber.QueryActualLevel;
            DaliPortMfc DaliPort = connector.Port as DaliPortMfc;
            // For the RGB multi-color type the query comes from config item ConID - 32, the same
            // item used for writing; a missing item marks the connector with an error and returns
            // None, so nothing is sent.
            if (DaliPort.ConfigType == (byte)DaliPortType.ActorCompleteV2ReadMultiColorRGB)
            {
                //Spezial für ActorCompleteRGBV2
                if ((connector.ConID - 32) < DaliPort.Config.Items.Length)
                {
                    DaliPortConfigItem item = DaliPort.Config.Items[connector.ConID - 32];
                    if (item != null)
                    {
                        activeCommandMode = item.Command;
                    }
                    else
                    {
                        connector.SetValueFromPin(NullReasons.WrongInputMerkError, true);
                        activeCommandMode = DaliCommandNumber.None;// keine DALI-Daten aktiv
                    }
                }
                else
                {
                    connector.SetValueFromPin(NullReasons.WrongInputMerkError, true);
                    activeCommandMode = DaliCommandNumber.None;// keine DALI-Daten aktiv
                }
            }
            else
            {
                switch ((DaliPortMfc.Connectors)connector.ConID)
                {
                    case DaliPortMfc.Connectors.Value:
                        activeCommandMode = DaliCommandNumber.QueryActualLevel;
                        break;
                    case DaliPortMfc.Connectors.State:
                        // On ActorBasicV2Switch ports the State connector uses a status query,
                        // whose reply ProccessDaliAnswer spreads over State and Error.
                        if (DaliPort.ConfigType == (byte)DaliPortType.ActorBasicV2Switch)
                        {
                            activeCommandMode = DaliCommandNumber.QueryStatus;
                        }
                        else
                        {
                            activeCommandMode = DaliCommandNumber.QueryActualLevel;
                        }
                        break;
                    // The Error connector queries lamp failure; its reply is turned into 0 or 100.
                    case DaliPortMfc.Connectors.Error:
                        activeCommandMode = DaliCommandNumber.QueryLampFailure;
                        break;
                }
            }
            return activeCommandMode;
        }
        /// <summary>
        /// Address changes are not supported by this module and are reported as OK.
        /// </summary>
        public ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress)
        {
            return ResultInfo.OK;
        }
        /// <summary>
        /// Module type queries are not supported on this line and always throw.
        /// </summary>
        public ResultInfo GetModulType(int timeout, ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            throw new System.NotSupportedException();
        }
        public ResultInfo GetFirstModulType(int timeout, out ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            throw new System.NotSupportedException();
        }
        /// <summary>
        /// No reset is sent; the call always returns OK.
        /// </summary>
        public ResultInfo ResetModul(ulong iAddress)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Port configuration is not read back and the call always returns OK.
        /// </summary>
        public ResultInfo GetPortConfig(BasicPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Port modes are not written or read here; both calls always return OK.
        /// </summary>
        public ResultInfo SetPortMode(KombiPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

        public ResultInfo GetPortMode(KombiPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Berechnet auf einem DALI-Paket die Prüfziffer über alle Bytes außer dem letzten
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        static byte DaliCommandBytesSumPrueffziffer(byte[] b)
        {
            // Adds all bytes except the last, keeps the low byte and subtracts it from 0xFF, so
            // the whole frame sums to 0xFF modulo 256; for 0x99 0x07 0xF8 0x01 0x05 0x82 the sum
            // is 544, low byte 0x20, checksum 0xDF.
            int s = 0;
            for (int i = 0; i < b.Length - 1; i++)
            {
                s += b[i];
            }
            s = s & 0xff;
            // Subtraction binds tighter than &, so this is (0xFF - s) & 0xFF, which with s in
            // 0..255 is simply 0xFF - s.
            return (byte)(0xff - s & 0xff);
        }
        #endregion
    }
}
