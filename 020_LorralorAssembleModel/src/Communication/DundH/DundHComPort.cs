/*
 * Polls a controller over a serial line using fixed 8-byte telegrams, then writes the decoded
 * states, alarms, battery values and counters into the connectors of a DundHPortMfc port. Connect
 * opens the port at 9600 baud, 8N1, with 100 ms timeouts. GetPortValue then runs a fixed sequence
 * of requests; each SendCommand overwrites the shared buffer m_SendData with its reply, and the
 * bytes are handed to an ans* decoder before the next request. ConfigType 0 uses commands 0, 1, 2,
 * 4, 5, 6 and 9 plus the counter burst of ReadCounters, while ConfigType 1 also reads single
 * registers through command 50. A failed write sets m_NeedsReconnect, so the next poll reopens the
 * port before sending.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using System;
using System.IO.Ports;
using System.Threading;

#region Disable StyleCop warnings
// StyleCop-Ausnahme: überflüssige this. Verweise sind schmarrn.
// Ausnahme: Fehlende XML Kommentare (sonst nervt das)
#pragma warning disable SA1101
#pragma warning disable SA1201
#pragma warning disable SA1600
#endregion Disable StyleCop warnings

namespace Lorralor.Assemble.Model.Communication.DundH
{
    /// <summary>
    /// Legt die Verbindung zum serriellen Port an und liest die Stati der Steuerung aus.
    /// </summary>
    public class DundHComPort : IComPortMfc
    {
        /// <summary>
        /// Sende- und Empfangspuffer für ein Telegramm
        /// </summary>
        byte[] m_SendData = new byte[8];

        /// <summary>
        /// Anschluß den wir verwenden möchten
        /// </summary>
        private string m_PortName;

        /// <summary>
        /// Die Baudrate des seriellen Ports
        /// </summary>
        private int m_BaudRate;

        /// <summary>
        /// Der serielle Port
        /// </summary>
        private SerialPort m_SerialPort;

        /// <summary>
        /// Trace ein?
        /// </summary>
        private bool m_Trace;

        /// <summary>
        /// Die informationen zur verbindung
        /// </summary>
        CommunicationInterface m_ConnectInfo;

        /// <summary>
        /// Connect aktive
        /// </summary>
        private bool m_IsConnected;

        /// <summary>
        /// Timeoutzeit
        /// </summary>
        int m_Timeout = 100;

        /// <summary>
        /// Intervallzeit wann die Datenabfrage erfolgen soll.
        /// </summary>
        uint m_DTimer = 60;

        /// <summary>
        /// Set by SendCommand and ReadCounters when writing the request throws. GetPortValue checks
        /// it at the start of the next DundH poll, calls ReConnect, and clears it once the result
        /// can continue. Read timeouts, short replies and checksum mismatches do not set it, so
        /// they never trigger a reopen by themselves.
        /// </summary>
        bool m_NeedsReconnect;

        /// <summary>
        /// Gibt an, ob Start- und Schlusszeichen konfiguriert sind
        /// </summary>
        bool m_UseCannon;

        /// <summary>
        /// Erzeugt eine neue Instanz
        /// </summary>
        public DundHComPort()
        {
        }

        /// <summary>
        /// Gibt an, ob die Telegramme protokolliert werden sollen.
        /// </summary>
        public bool Trace
        {
            // Class-wide trace switch. SendCommand and ReadCounters OR it with the per-call flag,
            // so either one turns on the telegram dumps. The read-error messages in SendCommand
            // look only at this class-wide flag.
            get
            {
                return m_Trace;
            }

            set
            {
                this.m_Trace = value;
            }
        }


        /// <summary>
        /// Die Informationen zur Verbindung
        /// </summary>
        public CommunicationInterface ConnectInfo
        {
            // Settings used by the parameterless Connect and by ReConnect.
            // Connect(CommunicationInterface) and CanConnect replace them with whatever info they
            // were given.
            get
            {
                return m_ConnectInfo;
            }

            set
            {
                m_ConnectInfo = value;
            }
        }

        /// <summary>
        /// Öffnet die Verbindung mit den hinterlegten Verbindungsinformationen
        /// </summary>
        /// <returns>Resultat order Fehlermeldung</returns>
        public ResultInfo Connect()
        {
            // ConnectInfo must be set beforehand, because the overload reads its settings at once.
            return Connect(ConnectInfo);
        }

        /// <summary>
        /// Richtet den seriellen Port ein und öffnet ihn.
        /// </summary>
        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            ResultInfo result = ResultInfo.OK;
            // Storing the info first lets ReConnect reopen with the same settings later, even when
            // this attempt fails to open the port.
            m_ConnectInfo = oConnectInfo;

            // The COM setting is handed unchanged to SerialPort as the port name, e.g. a value
            // such as COM3.
            m_PortName = oConnectInfo.GetStringSetting(InterfaceSettingIndex.COM);

            string schlußzeich = oConnectInfo.GetStringSetting(InterfaceSettingIndex.Custom1);
            string startzeich = oConnectInfo.GetStringSetting(InterfaceSettingIndex.Custom2);


            // The baud rate is fixed here; no setting from the interface info is read for it.
            m_BaudRate = 9600;

            m_UseCannon = String.IsNullOrEmpty(schlußzeich) == false && String.IsNullOrEmpty(startzeich) == false;

            if (result.CanContinue)
            {
                //Bestehenden Port vorm öffnen schließen
                if (m_SerialPort != null)
                {
                    // An earlier port object is handed to GlobalsMfc.SafeClose and dropped first,
                    // so repeated Connect calls replace the instance in m_SerialPort rather than
                    // adding a second one for the same COM name.
                    GlobalsMfc.SafeClose(m_SerialPort, true);
                    m_SerialPort = null;
                }

                // 8 data bits, no parity, one stop bit. The SerialPort constructor does not open
                // the port, so a missing or busy COM port only shows up at Open below.
                m_SerialPort = new SerialPort(m_PortName, m_BaudRate, Parity.None, 8, StopBits.One);

                try
                {
                    // Timeouts are set before Open. With 100 ms, a Read that receives no byte
                    // throws TimeoutException, which SendCommand turns into an error result. A
                    // blocked Write throws the same way and leads to a reconnect request.
                    m_SerialPort.ReadTimeout = m_Timeout;
                    m_SerialPort.WriteTimeout = m_Timeout;
                    m_SerialPort.Open();
                    // GetPortValue checks this field, while the IsConnected property asks the
                    // SerialPort itself.
                    m_IsConnected = true;
                    LogMfc.Debug("DundHComPort 'Open serial port " + m_PortName + " mit " + m_BaudRate.ToString() + " Baudrate");

                }
                catch (Exception ex)
                {
                    LogMfc.Debug("DundHComPort 'Open serial port " + m_PortName + " mit " + m_BaudRate.ToString() + " Baudrate fehlgeschlagen");
                    m_IsConnected = false;
                    // The failure comes back as ComPortMissing with the port name and does not
                    // leave Connect as an exception. m_SerialPort keeps the unopened instance, so
                    // IsConnected reports false afterwards.
                    result = new ResultInfo(ex, SystemMessageId.ComPortMissing, new string[] { m_PortName }, true);
                }
            }

            return result;
        }

        /// <summary>
        /// Schließt den Kommunikationsweg nach draußen.
        /// </summary>
        /// <returns>Resultat order Fehlermeldung</returns>
        public ResultInfo Disconnect()
        {
            // Closes through GlobalsMfc.SafeClose and keeps the object in m_SerialPort; a later
            // Connect closes and replaces it. OK is returned whether or not a port existed.
            if (m_SerialPort != null)
            {
                GlobalsMfc.SafeClose(m_SerialPort, false);
            }

            return ResultInfo.OK;
        }

        /// <summary>
        /// Wir stellen fest ob wirgerade eine Verbindung nach draußen hin halten
        /// </summary>
        public bool IsConnected
        {
            // True only when a port object exists and is open. A port that Connect failed to open,
            // or that Disconnect closed, counts as not connected.
            get { return m_SerialPort != null && m_SerialPort.IsOpen; }
        }


        /// <summary>
        /// Versucht den Kanal neu zu öffnen, wenn die Verbindung nicht aktiv ist.
        /// </summary>
        /// <returns>Gibt die Info zurück, ob es geklappt hat oder nicht</returns>
        public ResultInfo ReConnect()
        {
            // Starts as null; ResultInfo.Add collects the Disconnect and Connect results into it.
            // GetPortValue decides from the outcome whether polling may go on.
            ResultInfo result = null;
            try
            {
                // Only a closed or missing port is reopened. If the port still reports open, for
                // example after a write error on a handle that stayed open, nothing is done and OK
                // is returned.
                if (!IsConnected)
                {
                    LogMfc.Debug("DundHComPort 'versucht erneut zu öffnen: " + m_PortName);
                    result = ResultInfo.Add(result, Disconnect());
                    // Reopening uses the stored ConnectInfo, so the COM name and the other
                    // settings are read again rather than reused from m_PortName.
                    result = ResultInfo.Add(result, Connect(ConnectInfo));

                }
                else
                {
                    result = ResultInfo.OK;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are caught and added to the result instead of being thrown, with the
                // port name as message text.
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[] { "Error '" + m_PortName }));
            }

            return result;
        }

        /// <summary>
        /// Connect nachfragen
        /// </summary>
        /// <param name="oConnectInfo">Alle Parameter für den COM Port</param>
        /// <returns>Resultat order Fehlermeldung</returns>
        public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            // Serves as a connection test by doing a real Disconnect and Connect. On success the
            // port stays open with oConnectInfo, which from then on is also the stored
            // ConnectInfo.
            ResultInfo result = ResultInfo.OK;

            try
            {
                if (oConnectInfo != null)
                {
                    result = ResultInfo.Add(result, Disconnect());
                    result = ResultInfo.Add(result, Connect(oConnectInfo));
                }
                else
                {
                    // Null info gives a CantConnect result with the text 'Parameterset invalid.'
                    // and leaves the current port untouched.
                    result = new ResultInfo(SystemMessageId.CantConnect, new string[] { "Parameterset invalid." }, true);
                }
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[] { "Error '" + oConnectInfo.DetailName }));
            }

            return result;
        }


        /// <summary>
        /// No per-schema or per-module setup is needed; every telegram carries the module address
        /// from port.MAddress itself.
        /// </summary>
        public ResultInfo Initialize(SchemaMfc schema)
        {
            return ResultInfo.OK;
        }

        public ResultInfo InitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            // Polls into the port's Current connector. The decoders still write to the named
            // connectors of the DundH port directly.
            return GetPortValue(port, port.Current);
        }

        /// <summary>
        /// Liest die Stati des verlangten Eingangs per COM Protokoll aus.
        /// </summary>
        /// <param name="port">Der Eingang, dessen Wert ermittelt werden soll</param>
        /// <returns>OK, wenn der Wert erfolgreich ermittelt wurde, andernfalls Fehlermeldung </returns>
        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            // Reflects the outcome of the last Connect call. A port that failed to open gives
            // ComPortMissing here before any telegram is sent.
            if (m_IsConnected == false)
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { m_PortName }, true);


            // A port without a module also yields ComPortMissing, with the COM name as the message
            // argument.
            if (port.Modul == null)
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { m_PortName }, true);

            ResultInfo result;
            byte doo, d1, d22, d32;
            // Set only after the status query (command 5). It stays false when the port type is
            // wrong, when the reconnect does not allow continuing, or when an exception comes
            // before that query; then result is returned instead of OK.
            bool success = false;
            result = ResultInfo.OK;
            try
            {
                // Only DundH ports are handled; any other type returns InvalidPortType with the
                // type name.
                if (port.PortType == PortTypes.DundH)
                {
                    DundHPortMfc dundH = (DundHPortMfc)port;

                    if (dundH.Refresh.Value.HasValueGT0)
                    {
                        m_DTimer = 60;
                    }

                    // A write failure from the previous poll is handled here, before any new
                    // telegram, so the first request goes to a freshly opened port.
                    if (m_NeedsReconnect)
                    {
                        LogMfc.Debug("DundHComPort NeedsReconnect:>");
                        result = ReConnect();
                    }

                    if (result.CanContinue)
                    {
                        // Cleared only when the reconnect, or the initial OK, allows continuing.
                        // After a failed reconnect the flag stays set and the next poll tries
                        // again.
                        m_NeedsReconnect = false;

                        // Abfragen, welche Linien und Gruppen aktiv sind
                        if (result.CanContinue && !dundH.Selector0Asked)
                        {
                            if (port.Trace)
                            {
                                LogMfc.Debug("DundHComPort, vor  ans:= den Selector-Port abfragt ");
                            }
                            // Command 0 is sent only while Selector0Asked is false. Reply byte 5
                            // carries the line and group activity bits that gate most ConfigType 0
                            // decoders, and those flags stay on their connectors between polls.
                            result = ResultInfo.Add(result, SendCommand((byte)port.MAddress, 0, port.Trace));
                            if (result.CanContinue)
                            {
                                if (port.Trace)
                                {
                                    LogMfc.Debug("DundHComPort, vor  ansDundHmReceivesActive ");
                                }
                                // The reply is read straight from m_SendData. It must be consumed
                                // before the next SendCommand, which overwrites the same buffer.
                                ansDundHmReceivesActive(dundH, result, m_SendData[5]);
                            }
                            if (port.Trace)
                            {
                                LogMfc.Debug("DundHComPort, nach ans:= , sagt 'OK'=" + result.CanContinue.ToString() + " mit Abweichungen (mal schauen??)");
                            }
                        }


                        // Laufrichtungen und Störungen abfragen
                        if (port.Trace)
                        {
                            LogMfc.Debug("DundHComPort, vor  ans:=  den  Power-Port abfragen ");
                        }
                        // result is assigned here, not merged, and each later query does the same.
                        // A decoder therefore runs only when its own SendCommand result can
                        // continue, independent of how earlier queries went.
                        result = SendCommand((byte)port.MAddress, 5, port.Trace);
                        if (result.CanContinue)
                        {
                            if (port.Trace)
                            {
                                LogMfc.Debug("DundHComPort, vor  ansDundHPower  ");
                            }
                            // From the command 5 reply, bytes 3, 4 and 6 are decoded; byte 5 is
                            // not used for this command.
                            ansDundHStatus(dundH, result, m_SendData[3], m_SendData[4], m_SendData[6]);
                        }
                        if (port.Trace)
                        {
                            LogMfc.Debug("DundHComPort, nach ans:=, sagt 'OK'=" + result.CanContinue.ToString() + " mit Abweichungen (mal schauen??)");
                        }

                        // success depends on the status query alone. If that query reported no
                        // error, the method ends with OK even when later queries fail, and their
                        // results are not passed on.
                        if (result.IsERROR())
                        {
                            // Ergebnis nicht weiter bearbeiten!
                            success = false;
                        }
                        else
                        {
                            success = true;

                        }

                        // The remaining queries run only when the status query can continue.
                        if (result.CanContinue)
                        {
                            //// Eingänge auf Abweichungen überprüfen, Linie1
                            if (port.Trace)
                            {
                                LogMfc.Debug("DundHComPort, Linie1, vor  ans:= die Line1.1-7 abfragt ");
                            }
                            // Command 1 returns group and central inputs in bytes 3 to 6, which
                            // ansDundHmState1 reads differently for ConfigType 0 and 1.
                            result = SendCommand((byte)port.MAddress, 1, port.Trace);
                            if (result.CanContinue)
                            {
                                if (port.Trace)
                                {
                                    LogMfc.Debug("DundHComPort, Linie1, vor  anLine1_1to7");
                                }
                                ansDundHmState1(dundH, result, m_SendData[3], m_SendData[4], m_SendData[5], m_SendData[6]);
                            }
                            if (port.Trace)
                            {
                                LogMfc.Debug("DundHComPort, Linie1, nach ans:= , sagt 'OK'=" + result.CanContinue.ToString() + " mit Abweichungen (mal schauen??)");
                            }


                            ////Eingänge auf Abweichungen überprüfen, Linie2
                            if (port.Trace)
                            {
                                LogMfc.Debug("DundHComPort, Linie2, vor  ans:=  die Line2.1-7 abfragt ");
                            }
                            result = SendCommand((byte)port.MAddress, 2, port.Trace);
                            if (result.CanContinue)
                            {
                                if (port.Trace)
                                {
                                    LogMfc.Debug("DundHComPort, Linie2, vor  anDundH_Line2_1to7");
                                }
                                ansDundHmState2(dundH, result, m_SendData[3], m_SendData[4]);
                            }
                            if (port.Trace)
                            {
                                LogMfc.Debug("DundHComPort, Linie2, nach ans:=, sagt 'OK'=" + result.CanContinue.ToString() + " mit Abweichungen (mal schauen??)");
                            }

                            //// Eingänge auf Abweichungen überprüfen, Gruppe 1/2/3
                            if (port.Trace)
                            {
                                LogMfc.Debug("DundHComPort, Gruppe, vor  ans:= die  Group1-3-7 ");
                            }
                            // Command 4 runs after command 2. Connectors written by both, such as
                            // L1StatusReset and L1AlarmSchluss, therefore end up with the values
                            // from this reply when both succeed.
                            result = SendCommand((byte)port.MAddress, 4, port.Trace);
                            if (result.CanContinue)
                            {
                                if (port.Trace)
                                {
                                    LogMfc.Debug("DundHComPort, Group, vor  anDundH_Group");
                                }
                                ansDundHGroup(dundH, result, m_SendData[3], m_SendData[4], m_SendData[5]);
                            }
                            if (port.Trace)
                            {
                                LogMfc.Debug("DundHComPort, Group, nach ans:=  , sagt 'OK'=" + result.CanContinue.ToString() + " mit Abweichungen (mal schauen??)");
                            }


                            // Aktuellen Status der Batterie abfragen
                            if (port.Trace)
                            {
                                LogMfc.Debug("DundHComPort, Error, vor  ans:= die Error-Port  ist ");
                            }
                            // Command 6 carries the battery status and the voltages in bytes 3 to
                            // 5.
                            result = SendCommand((byte)port.MAddress, 6, port.Trace);
                            if (result.CanContinue)
                            {
                                if (port.Trace)
                                {
                                    LogMfc.Debug("DundHComPort, Error, vor  anDundHError");
                                }
                                ansDundHPower(dundH, result, m_SendData[3], m_SendData[4], m_SendData[5]);
                            }
                            if (port.Trace)
                            {
                                LogMfc.Debug("DundHComPort, Error, nach ans:=  , sagt 'OK'=" + result.CanContinue.ToString() + " mit Abweichungen (mal schauen??)");
                            }

                            // ConfigType 0 adds the line-fault query and the counter burst.
                            // ConfigType 1 reads registers instead, and any other value skips both
                            // blocks.
                            if (port.ConfigType == 0)
                            {
                                if (port.Trace)
                                {
                                    LogMfc.Debug("DundHComPort, vor  ans:= die Dip-Parameter ");
                                }
                                // Unlike the queries above, this result is merged with the
                                // previous one through ResultInfo.Add.
                                result = ResultInfo.Add(result, this.SendCommand((byte)port.MAddress, 9, port.Trace));
                                if (result.CanContinue)
                                {
                                    if (port.Trace)
                                    {
                                        LogMfc.Debug("DundHComPort, vor  anDipParameters ");
                                    }
                                    ansDundHmValues1(dundH, result, m_SendData[3], m_SendData[4], m_SendData[5]);
                                }
                                if (port.Trace)
                                {
                                    LogMfc.Debug("DundHComPort, nach ans  , sagt 'OK'=" + result.CanContinue.ToString() + " mit Abweichungen (mal schauen??)");
                                }


                                if (port.Trace)
                                {
                                    LogMfc.Debug("DundHComPort, vor  Abfrage TimerMinuten ");
                                }
                                // ReadCounters replaces result. It decodes its telegrams itself
                                // instead of leaving one reply in the buffer.
                                result = ReadCounters((byte)port.MAddress, 7, port.Trace, dundH);
                                if (port.Trace)
                                {
                                    LogMfc.Debug("DundHComPort, nach ans:= , sagt 'OK'=" + result.CanContinue.ToString() + " mit Abweichungen (mal schauen??)");
                                }
                            }

                            if (port.ConfigType == 1)
                            {
                                if (port.Trace)
                                {
                                    LogMfc.Debug("DundHComPort, vor  ans:= den 3 Controllerport der SL5 ");
                                }

                                // Erst mal die Steuerung aktivieren.
                                doo = 0;
                                // doo is built with Bits.SetBit at positions 1 and 4 and sent as
                                // the data byte with command 50 to register 73, before any status
                                // register is read.
                                doo = Bits.SetBit(doo, 1, true);
                                doo = Bits.SetBit(doo, 4, true);
                                result = this.SendCommand((byte)port.MAddress, 50, 73, doo, port.Trace);
                                if (port.Trace)
                                {
                                    LogMfc.Debug("DundHComPort, nach ans  , sagt 'OK'=" + result.CanContinue.ToString() + " mit Abweichungen (mal schauen??)");
                                }

                                // Dann Stati lesen.
                                if (result.CanContinue)
                                {
                                    if (port.Trace)
                                    {
                                        LogMfc.Debug("DundHComPort, vor  ans:=   die Dip-Parameter ");
                                    }

                                    // Position 1 is cleared again, and this value is sent with
                                    // every following register read.
                                    doo = Bits.SetBit(doo, 1, false);
                                    result = SendCommand((byte)port.MAddress, 50, 73, doo, port.Trace);
                                    // Each register read answers in byte 4. The value is copied
                                    // out at once because the next SendCommand overwrites
                                    // m_SendData. Only the last read of each group decides whether
                                    // the decoder runs.
                                    d1 = m_SendData[4];

                                    result = this.SendCommand((byte)port.MAddress, 50, 74, doo, port.Trace);
                                    d22 = m_SendData[4];

                                    if (result.CanContinue)
                                    {
                                        if (port.Trace)
                                        {
                                            LogMfc.Debug("DundHComPort, vor  ansDundHmDILL1LN1 ");
                                        }
                                        // Register 73 supplies the low byte and register 74 the
                                        // high byte of the service timer.
                                        ansDundHmDILL1LN1(dundH, result, d1, d22);
                                    }
                                    if (port.Trace)
                                    {
                                        LogMfc.Debug("DundHComPort, nach 0+1+2 mit  ans  , sagt 'OK'=" + result.CanContinue.ToString() + " mit Abweichungen (mal schauen??)");
                                    }

                                    if (port.Trace)
                                    {
                                        LogMfc.Debug("DundHComPort, vor Abfrage DILG1, L1 und ZENTRALE ");
                                    }
                                    // Registers 75, 76 and 77 give the low, middle and high byte
                                    // of the L1 alarm counter.
                                    result = this.SendCommand((byte)port.MAddress, 50, 75, doo, port.Trace);
                                    d1 = m_SendData[4];
                                    result = this.SendCommand((byte)port.MAddress, 50, 76, doo, port.Trace);
                                    d22 = m_SendData[4];
                                    result = this.SendCommand((byte)port.MAddress, 50, 77, doo, port.Trace);
                                    d32 = m_SendData[4];
                                    if (result.CanContinue)
                                    {
                                        if (port.Trace)
                                        {
                                            LogMfc.Debug("DundHComPort, vor  ansDundHmDILG1LN1Z ");
                                        }
                                        ansDundHmDILG1LN1Z(dundH, result, d1, d22, d32);
                                    }
                                    if (port.Trace)
                                    {
                                        LogMfc.Debug("DundHComPort, nach Abfrage DILG1, L1 und ZENTRALE ans:= , sagt 'OK'=" + result.CanContinue.ToString() + " mit Abweichungen (mal schauen??)");
                                    }

                                    if (port.Trace)
                                    {
                                        LogMfc.Debug("DundHComPort, vor  Abfrage DILG1, LN und Err-Relais ");
                                    }
                                    // Registers 78 to 80 give the low, middle and high byte of the
                                    // fault counter.
                                    result = this.SendCommand((byte)port.MAddress, 50, 78, doo, port.Trace);
                                    d1 = m_SendData[4];
                                    result = this.SendCommand((byte)port.MAddress, 50, 79, doo, port.Trace);
                                    d22 = m_SendData[4];
                                    result = this.SendCommand((byte)port.MAddress, 50, 80, doo, port.Trace);
                                    d32 = m_SendData[4];
                                    if (result.CanContinue)
                                    {
                                        if (port.Trace)
                                        {
                                            LogMfc.Debug("DundHComPort, vor  ansDundHmDILG2LN3E ");
                                        }
                                        ansDundHmDILG2LN3E(dundH, result, d1, d22, d32);
                                    }
                                    if (port.Trace)
                                    {
                                        LogMfc.Debug("DundHComPort, nach Abfrage DILG1, LN und Err-Relais ans:= , sagt 'OK'=" + result.CanContinue.ToString() + " mit Abweichungen (mal schauen??)");
                                    }

                                    if (port.Trace)
                                    {
                                        LogMfc.Debug("DundHComPort, vor  Abfrage Ser-Intervall 1+3 ");
                                    }
                                    // Registers 81 to 83 give the low, middle and high byte of the
                                    // group 1 counter.
                                    result = this.SendCommand((byte)port.MAddress, 50, 81, doo, port.Trace);
                                    d1 = m_SendData[4];
                                    result = this.SendCommand((byte)port.MAddress, 50, 82, doo, port.Trace);
                                    d22 = m_SendData[4];
                                    result = this.SendCommand((byte)port.MAddress, 50, 83, doo, port.Trace);
                                    d32 = m_SendData[4];
                                    if (result.CanContinue)
                                    {
                                        if (port.Trace)
                                        {
                                            LogMfc.Debug("DundHComPort, vor  ansDundHmZusatz ");
                                        }
                                        ansDundHmZusatz(dundH, result, d1, d22, d32);
                                    }

                                    if (port.Trace)
                                    {
                                        LogMfc.Debug("DundHComPort, nach Abfrage Ser-Intervall 1+3 ans:=  , sagt 'OK'=" + result.CanContinue.ToString() + " mit Abweichungen (mal schauen??)");
                                    }
                                }
                            }
                        }

                        m_DTimer -= 60;
                        m_DTimer += port.GetValueInterval;
                    }
                }
                else
                { // keine Überprüfung wenn kein richtiger Port gekommen ist.
                    result = new ResultInfo(SystemMessageId.InvalidPortType, new string[] { port.PortType.ToString() }, true);
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere in the sequence is added to result with the text 'vor
                // Variablen'; success keeps the value it had at that point.
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[] { "vor Variablen" }));
            }

            if (port.Trace)
            {
                // With tracing on, the value of the Current connector is sent as a message after
                // every DundH poll, whatever the outcome.
                port.SendCurrentPortValueMessage(port.Current.Value.ToString());
            }

            if (success)
            {
                return ResultInfo.OK;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Löst einen Befehl ohne zusätzliche Parameter am Modul aus.
        /// </summary>
        /// <param name="address">Die Adresse des Moduls</param>
        /// <param name="command">Der auszuführende Befehl</param>
        /// <param name="trace">Telegramme protokollieren</param>
        private ResultInfo SendCommand(byte address, byte command, bool trace)
        {
            // Sends the command with register and data byte both set to 0.
            return SendCommand(address, command, 0, 0, trace);
        }

        /// <summary>
        /// Löst einen Befehl am Modul aus und liest die 8 Byte lange Antwort in den Puffer.
        /// </summary>
        /// <param name="address">Die Adresse des Moduls</param>
        /// <param name="command">Der auszuführende Befehl</param>
        /// <param name="register">Parameter 1 (Register)</param>
        /// <param name="data">Parameter 3 (Daten)</param>
        /// <param name="trace">Telegramme protokollieren</param>
        private ResultInfo SendCommand(byte address, byte command, byte register, byte data, bool trace)
        {
            ResultInfo result = ResultInfo.OK;

            int i;
            int l, n;
            int readCount = 0;

            // Request layout: start byte 0xAA, address, command, four data bytes, then a CRC8 over
            // bytes 1 to 6. Only buffer indexes 3 and 5 come from parameters; indexes 4 and 6 are
            // always 0.
            m_SendData[0] = 0xAA; // StartByte
            m_SendData[1] = address; //Address
            m_SendData[2] = command; // Command
            m_SendData[3] = register; // Data 1
            m_SendData[4] = 0; // Data 2
            m_SendData[5] = data; // Data 3
            m_SendData[6] = 0; // Data 4

            // The start byte is left out of the checksum. The reply is checked over the same six
            // bytes below.
            m_SendData[7] = Crc8.ComputeChecksum(new byte[] { m_SendData[1], m_SendData[2], m_SendData[3], m_SendData[4], m_SendData[5], m_SendData[6] });


            // The non-short-circuit OR evaluates both flags, so either the class-wide Trace or the
            // per-call trace turns on the dump of the outgoing bytes.
            if (Trace | trace)
            {
                String s = string.Empty;

                for (i = 0; i < m_SendData.Length; i++)
                {
                    s += m_SendData[i].ToString() + @", ";
                }

                LogMfc.Debug("DundH.ans SendData: " + s);
            }


            // Send Command
            try
            {
                // Stale bytes, such as late parts of an earlier reply, are dropped first so that
                // the following Read sees only the answer to this request.
                m_SerialPort.DiscardInBuffer(); // Inputbuffer vor dem Senden löschen 
                m_SerialPort.Write(m_SendData, 0, m_SendData.Length);
            }
            catch (System.IO.IOException ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, "Error when write a byteArray."));
                // Only write failures request a reconnect; the next GetPortValue reopens the port
                // before polling.
                m_NeedsReconnect = true;
                return result;
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, "DundH.ans"));
                m_NeedsReconnect = true;
                return result;
            }

            // The buffer is zeroed after sending. Positions that a short reply does not cover then
            // read as 0 rather than as the request just sent.
            for (l = 0; l < m_SendData.Length; l++)
            {
                m_SendData[l] = 0;
            }

            // Receive Status
            try
            {
                // read the 8 bytes back into a array
                readCount = m_SerialPort.Read(m_SendData, 0, 8);

                if (Trace | trace)
                {
                    string t = string.Empty;

                    for (n = 0; n < readCount; n++)
                    {
                        t += m_SendData[n].ToString() + @", ";
                    }

                    LogMfc.Debug("DundH.Read Data: " + t);
                }
            }
            catch (Exception ex)
            {
                // A timeout or any other read exception ends the call with an error result but
                // does not set m_NeedsReconnect.
                result = ResultInfo.Add(result, new ResultInfo(ex, "DundH.ans.read"));
                if (Trace)
                {
                    LogMfc.Debug("Read Error, " + ex.Message);
                }

                return result;
            }


            // SerialPort.Read returns as soon as some bytes are available and may deliver fewer
            // than 8. Such a reply, e.g. 5 of 8 bytes, becomes ComPortCommandError with the count,
            // and the caller's decoder is skipped when that result cannot continue.
            if (readCount != 8)
            {
                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "empfangen wurden aber leider " + readCount.ToString() }, true));
                if (Trace)
                {
                    LogMfc.Debug("Commandos empfangen Soll" + readCount.ToString() + " mit " + 8.ToString());
                }

                return result;
            }

            // Test den CRC
            byte cr = Crc8.ComputeChecksum(new byte[] { m_SendData[1], m_SendData[2], m_SendData[3], m_SendData[4], m_SendData[5], m_SendData[6] });

            // The checksum is recomputed over reply bytes 1 to 6 and compared with byte 7. On a
            // mismatch the error is added, but the received bytes stay in m_SendData.
            if (cr != m_SendData[7])
            {
                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "but den crc = " + cr.ToString() + " =des  Sendenden != Empfangenen=" + m_SendData[7].ToString() }, true));
                if (Trace)
                {
                    LogMfc.Debug("Trace fehlgeschlagen.");
                }
            }

            return result;
        }


        /// <summary>
        /// Fordert die Zählerstände an und wertet alle eintreffenden Telegramme aus.
        /// </summary>
        /// <param name="address">Die Adresse des Moduls</param>
        /// <param name="command">Der auszuführende Befehl</param>
        /// <param name="trace">Telegramme protokollieren</param>
        /// <param name="dundH">Der Port, in den die Werte geschrieben werden</param>
        private ResultInfo ReadCounters(byte address, byte command, bool trace, DundHPortMfc dundH)
        {
            // Unlike SendCommand, one request is followed by a burst of replies, each tagged in
            // byte 2 with its own code. The loop reads them in 8-byte chunks and maps each code to
            // one or two counters.
            ResultInfo result = ResultInfo.OK;

            int readCount = 0;
            int l, n, p;

            m_SendData[0] = 0xAA; // StartByte
            m_SendData[1] = address; //Address
            m_SendData[2] = command; // Command
            m_SendData[3] = 0; // Data 1
            m_SendData[4] = 0; // Data 2
            m_SendData[5] = 0; // Data 3
            m_SendData[6] = 0; // Data 4
            // Same framing as SendCommand, with all four data bytes 0.
            m_SendData[7] = Crc8.ComputeChecksum(new byte[] { m_SendData[1], m_SendData[2], m_SendData[3], m_SendData[4], m_SendData[5], m_SendData[6] });


            if (Trace | trace)
            {
                String s = string.Empty;

                for (l = 0; l < m_SendData.Length; l++)
                {
                    s += m_SendData[l].ToString() + @", ";
                }

                LogMfc.Debug("DundH.ans SendData: " + s);
            }

            // Send Command
            try
            {
                m_SerialPort.DiscardInBuffer(); // Inputbuffer vor dem Senden löschen 
                m_SerialPort.Write(m_SendData, 0, m_SendData.Length);
            }
            catch (System.IO.IOException ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, "Error when write a byteArray."));
                m_NeedsReconnect = true;
                return result;
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, "DundH.ans"));
                m_NeedsReconnect = true;
                return result;
            }

            for (n = 0; n < m_SendData.Length; n++)
            {
                m_SendData[n] = 0;
            }

            // Receive Status
            try
            {
                readCount = 0;
                byte zaehlerlowbyt = 0;
                byte zaehlerhighbyt = 0;
                // The 100 ms pause gives the controller time to start answering. The loop stops as
                // soon as the input buffer is empty at a check, and the 50 ms pause between chunks
                // lets further telegrams arrive.
                Thread.Sleep(100);
                while (m_SerialPort.BytesToRead > 0)
                {
                    readCount = m_SerialPort.Read(m_SendData, 0, 8);

                    if ((Trace | trace) && readCount > 0)
                    {
                        // Trace output is limited to codes 0xB4, 0xB8, 0xC4 and 0xDC, that is 180,
                        // 184, 196 and 220.
                        if (m_SendData[2] == 0xB4 || m_SendData[2] == (0xB4 + 4) || m_SendData[2] == (0xB4 + 16) || m_SendData[2] == 0xDC)
                        {
                            String s = string.Empty;

                            for (p = 0; p < readCount; p++)
                            {
                                s += m_SendData[p].ToString() + @", ";
                            }

                            LogMfc.Debug("DundH.Read Data: " + s);
                        }
                    }

                    // Counter bytes straddle telegrams. Code 180 fills the L1 alarm counter from
                    // bytes 3 to 5 and keeps byte 6 as the low byte of the next counter. The
                    // carried bytes only fit when codes arrive in the order 180, 184, 188, 192.
                    if (readCount > 0 && m_SendData[2] == 180)
                    {
                        if (dundH.Trace)
                        {
                            LogMfc.Debug("dundH Ausgabe Command: mState1");
                        }
                        ansDundHmZaehler1(dundH, result, m_SendData[3], m_SendData[4], m_SendData[5]);
                        zaehlerlowbyt = m_SendData[6];
                    }

                    if (readCount > 0 && m_SendData[2] == 184)
                    {
                        if (dundH.Trace)
                        {
                            LogMfc.Debug("dundH Ausgabe Command: msState2");
                        }
                        // Code 184 builds the L2 alarm counter from the carried low byte plus
                        // bytes 3 and 4, e.g. carried 16 with bytes 0 and 1 gives 65536 + 0 + 16 =
                        // 65552. Byte 6 is then carried on.
                        ansDundHmZaehler2(dundH, result, zaehlerlowbyt, m_SendData[3], m_SendData[4]);
                        zaehlerlowbyt = m_SendData[6];
                    }

                    if (readCount > 0 && m_SendData[2] == 188)
                    {
                        if (dundH.Trace)
                        {
                            LogMfc.Debug("dundH Ausgabe Command: msValues1");
                        }
                        // Code 188 builds the group 1 counter from the carried byte and bytes 3
                        // and 4. Bytes 5 and 6 are kept as low and middle byte for group 2.
                        ansDundHmZaehler3(dundH, result, zaehlerlowbyt, m_SendData[3], m_SendData[4]);
                        zaehlerlowbyt = m_SendData[5];
                        zaehlerhighbyt = m_SendData[6];
                    }

                    if (readCount > 0 && m_SendData[2] == 192)
                    {
                        if (dundH.Trace)
                        {
                            LogMfc.Debug("dundH Ausgabe Command: mValues2");
                        }
                        // Code 192 completes group 2 from the two carried bytes and byte 3, and
                        // holds all of group 3 in bytes 4 to 6. Both carries are then reset to 0.
                        ansDundHmZaehler4(dundH, result, zaehlerlowbyt, zaehlerhighbyt, m_SendData[3]);
                        if (dundH.Trace)
                        {
                            LogMfc.Debug("dundH Ausgabe Command: mDip Parameters");
                        }
                        ansDundHmZaehler5(dundH, result, m_SendData[4], m_SendData[5], m_SendData[6]);
                        zaehlerlowbyt = 0;
                        zaehlerhighbyt = 0;
                    }

                    if (readCount > 0 && m_SendData[2] == 196)
                    {
                        if (dundH.Trace)
                        {
                            LogMfc.Debug("dundH Ausgabe Command: mValues3");
                        }
                        // Code 196 holds the whole fault counter in bytes 3 to 5.
                        ansDundHmZaehler6(dundH, result, m_SendData[3], m_SendData[4], m_SendData[5]);
                    }

                    if (readCount > 0 && m_SendData[2] == 220)
                    {
                        if (dundH.Trace)
                        {
                            LogMfc.Debug("dundH Ausgabe Command: mSerInter");
                        }
                        // Code 220 holds the service interval in byte 3 and the timer flag in byte
                        // 4.
                        ansDundHmZaehler7(dundH, result, m_SendData[3], m_SendData[4]);
                    }

                    Thread.Sleep(50);
                }
            }
            catch (Exception ex)
            {
                // A read exception ends the burst. Counters decoded before it keep their new
                // values.
                result = ResultInfo.Add(result, new ResultInfo(ex, "DundH.ans.read"));
                if (Trace | trace)
                {
                    LogMfc.Debug("Read Error, " + ex.Message);
                }

                return result;
            }

            return result;
        }

        /// <summary>
        /// Auswerten, welche Linien und Gruppen aktiv sind
        /// </summary>
        /// <param name="port">Der Port, in den die Werte geschrieben werden</param>
        /// <param name="data">Empfangene Values</param>
        void ansDundHmReceivesActive(DundHPortMfc port, ResultInfo result, byte data)
        {
            SetConnectorValue(port.Linie1Active, Bits.IsBitSet(data, 0), result);

            SetConnectorValue(port.Linie2Active, Bits.IsBitSet(data, 1), result);

            SetConnectorValue(port.Group1Active, Bits.IsBitSet(data, 2), result);

            SetConnectorValue(port.Group2Active, Bits.IsBitSet(data, 3), result);

            SetConnectorValue(port.Group3Active, Bits.IsBitSet(data, 4), result);

            if (port.Trace)
            {
                LogMfc.Debug("dundH Ausgabe Command Receives Line1(a0)=" + port.Linie1Active.Value.HasValueGT0.ToString() + " | Line2(a1)=" + port.Linie2Active.Value.HasValueGT0.ToString());

                LogMfc.Debug("dundH Ausgabe Command Receives Group1(a2)=" +
                port.Group1Active.Value.HasValueGT0.ToString() + " | G2(a3)=" + port.Group2Active.Value.HasValueGT0.ToString() + " | G3(a4)=" + port.Group3Active.Value.HasValueGT0.ToString());

            }
        }

        /// <summary>
        /// Auswerten der Gruppen- und Zentralen-Eingänge
        /// </summary>
        void ansDundHmState1(DundHPortMfc port, ResultInfo result, byte data1, byte data2, byte data3, byte data4)
        {
            // Flag connectors are updated read-modify-write: the current value, or 0 when it has
            // none, is cast to the flag enum, the reply bits are set or cleared, and the result is
            // written back, so flags not handled here keep their state. Other config types change
            // nothing.
            DundHPortMfc.DILG1Values m;
            DundHPortMfc.DILZentraleValues o;
            DundHPortMfc.DILL1Values n;

            switch (port.ConfigType)
            {
                case 0:
                    if (port.Group1Active.Value.HasValueGT0)
                    {
                        m = (DundHPortMfc.DILG1Values)(int)(port.G1DIL.Value.HasValue ? port.G1DIL.Value.Value : 0d);
                        m = ApplyGroupBits(m, data1);
                        SetConnectorValue(port.G1DIL, (double)m, result);
                    }

                    if (port.Group2Active.Value.HasValueGT0)
                    {
                        m = (DundHPortMfc.DILG1Values)(int)(port.G2DIL.Value.HasValue ? port.G2DIL.Value.Value : 0d);
                        m = ApplyGroupBits(m, data2);
                        SetConnectorValue(port.G2DIL, (double)m, result);
                    }

                    if (port.Group3Active.Value.HasValueGT0)
                    {
                        m = (DundHPortMfc.DILG1Values)(int)(port.G3DIL.Value.HasValue ? port.G3DIL.Value.Value : 0d);
                        m = ApplyGroupBits(m, data3);
                        SetConnectorValue(port.G3DIL, (double)m, result);
                    }

                    o = (DundHPortMfc.DILZentraleValues)(int)(port.DILZentrale.Value.HasValue ? port.DILZentrale.Value.Value : 0d);
                    // data4 bits 0 to 3 and 5 to 7 map to the central flags; bit 4 is handled
                    // separately below.
                    o = Bits.IsBitSet(data4, 0) ? o | DundHPortMfc.DILZentraleValues.IN_BEA : o & ~DundHPortMfc.DILZentraleValues.IN_BEA;
                    o = Bits.IsBitSet(data4, 1) ? o | DundHPortMfc.DILZentraleValues.IN_YSV : o & ~DundHPortMfc.DILZentraleValues.IN_YSV;
                    o = Bits.IsBitSet(data4, 2) ? o | DundHPortMfc.DILZentraleValues.IN_1S1 : o & ~DundHPortMfc.DILZentraleValues.IN_1S1;
                    o = Bits.IsBitSet(data4, 3) ? o | DundHPortMfc.DILZentraleValues.IN_1T1 : o & ~DundHPortMfc.DILZentraleValues.IN_1T1;
                    o = Bits.IsBitSet(data4, 5) ? o | DundHPortMfc.DILZentraleValues.IN_STOERANZ : o & ~DundHPortMfc.DILZentraleValues.IN_STOERANZ;
                    o = Bits.IsBitSet(data4, 6) ? o | DundHPortMfc.DILZentraleValues.IN_NRT : o & ~DundHPortMfc.DILZentraleValues.IN_NRT;
                    o = Bits.IsBitSet(data4, 7) ? o | DundHPortMfc.DILZentraleValues.IN_BETRIEB : o & ~DundHPortMfc.DILZentraleValues.IN_BETRIEB;
                    SetConnectorValue(port.DILZentrale, (double)o, result);
                    // The earth fault is reported when bit 4 is clear, so the input is low-active.
                    SetConnectorValue(port.StoerungErdschluss, !Bits.IsBitSet(data4, 4), result);
                    break;

                case 1:
                    m = (DundHPortMfc.DILG1Values)(int)(port.G1DIL.Value.HasValue ? port.G1DIL.Value.Value : 0d);
                    m = Bits.IsBitSet(data1, 0) ? m | DundHPortMfc.DILG1Values.HAEND : m & ~DundHPortMfc.DILG1Values.HAEND;
                    m = Bits.IsBitSet(data1, 2) ? m | DundHPortMfc.DILG1Values.KEY : m & ~DundHPortMfc.DILG1Values.KEY;
                    m = Bits.IsBitSet(data1, 3) ? m | DundHPortMfc.DILG1Values.FX3 : m & ~DundHPortMfc.DILG1Values.FX3;
                    m = Bits.IsBitSet(data1, 4) ? m | DundHPortMfc.DILG1Values.FY1 : m & ~DundHPortMfc.DILG1Values.FY1;
                    m = Bits.IsBitSet(data1, 5) ? m | DundHPortMfc.DILG1Values.FX1 : m & ~DundHPortMfc.DILG1Values.FX1;

                    n = (DundHPortMfc.DILL1Values)(int)(port.L1DIL.Value.HasValue ? port.L1DIL.Value.Value : 0d);
                    n = Bits.IsBitSet(data1, 1) ? n | DundHPortMfc.DILL1Values.IN_RZUTASTER : n & ~DundHPortMfc.DILL1Values.IN_RZUTASTER;

                    o = (DundHPortMfc.DILZentraleValues)(int)(port.DILZentrale.Value.HasValue ? port.DILZentrale.Value.Value : 0d);
                    o = Bits.IsBitSet(data1, 6) ? o | DundHPortMfc.DILZentraleValues.IN_1S1 : o & ~DundHPortMfc.DILZentraleValues.IN_1S1;

                    // These three connectors are written even when the groups or lines are not
                    // flagged active.
                    SetConnectorValue(port.G1DIL, (double)m, result);
                    SetConnectorValue(port.L1DIL, (double)n, result);
                    SetConnectorValue(port.DILZentrale, (double)o, result);
                    break;
            }
        }

        /// <summary>
        /// Überträgt die Bits eines Gruppen-Bytes in die Gruppenwerte.
        /// </summary>
        static DundHPortMfc.DILG1Values ApplyGroupBits(DundHPortMfc.DILG1Values m, byte data)
        {
            // Bits 0 to 7 map in order to FY1, FX1, FY3, FX3, NOTAUS, HAEND, ZEIT and KEY. Each
            // flag is set or cleared, and other enum flags are kept. E.g. data 0x11 sets FY1 and
            // NOTAUS and clears the other six.
            m = Bits.IsBitSet(data, 0) ? m | DundHPortMfc.DILG1Values.FY1 : m & ~DundHPortMfc.DILG1Values.FY1;
            m = Bits.IsBitSet(data, 1) ? m | DundHPortMfc.DILG1Values.FX1 : m & ~DundHPortMfc.DILG1Values.FX1;
            m = Bits.IsBitSet(data, 2) ? m | DundHPortMfc.DILG1Values.FY3 : m & ~DundHPortMfc.DILG1Values.FY3;
            m = Bits.IsBitSet(data, 3) ? m | DundHPortMfc.DILG1Values.FX3 : m & ~DundHPortMfc.DILG1Values.FX3;
            m = Bits.IsBitSet(data, 4) ? m | DundHPortMfc.DILG1Values.NOTAUS : m & ~DundHPortMfc.DILG1Values.NOTAUS;
            m = Bits.IsBitSet(data, 5) ? m | DundHPortMfc.DILG1Values.HAEND : m & ~DundHPortMfc.DILG1Values.HAEND;
            m = Bits.IsBitSet(data, 6) ? m | DundHPortMfc.DILG1Values.ZEIT : m & ~DundHPortMfc.DILG1Values.ZEIT;
            m = Bits.IsBitSet(data, 7) ? m | DundHPortMfc.DILG1Values.KEY : m & ~DundHPortMfc.DILG1Values.KEY;
            return m;
        }

        /// <summary>
        /// Auswerten der Linien-Eingänge
        /// </summary>
        void ansDundHmState2(DundHPortMfc port, ResultInfo result, byte data1, byte data2)
        {
            DundHPortMfc.ErrorControllerValues erHmValue;
            DundHPortMfc.DILL1Values n;

            switch (port.ConfigType)
            {
                case 0:
                    if (port.Linie1Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.L1StatusReset, Bits.IsBitSet(data1, 0), result);
                        // The short alarm is true when bit 1 is clear. ansDundHGroup writes the
                        // same connector again from the command 4 reply later in the poll.
                        SetConnectorValue(port.L1AlarmSchluss, !Bits.IsBitSet(data1, 1), result);
                        SetConnectorValue(port.L1StatusRTZUTaste, Bits.IsBitSet(data1, 2), result);

                        n = (DundHPortMfc.DILL1Values)(int)(port.L1DIL.Value.HasValue ? port.L1DIL.Value.Value : 0d);
                        n = ApplyLineBits(n, data1);
                        SetConnectorValue(port.L1DIL, (double)n, result);
                    }

                    if (port.Linie2Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.L2StatusReset, Bits.IsBitSet(data2, 0), result);
                        SetConnectorValue(port.L2AlarmSchluss, !Bits.IsBitSet(data2, 1), result);
                        SetConnectorValue(port.L2StatusRTZUTaste, Bits.IsBitSet(data2, 2), result);

                        n = (DundHPortMfc.DILL1Values)(int)(port.L2DIL.Value.HasValue ? port.L2DIL.Value.Value : 0d);
                        n = ApplyLineBits(n, data2);
                        SetConnectorValue(port.L2DIL, (double)n, result);
                    }
                    break;

                case 1:
                    // Bit 0 is inverted: the line counts as switched off when the bit is clear.
                    SetConnectorValue(port.L1StatusAbgeschaltet, !Bits.IsBitSet(data1, 0), result);
                    SetConnectorValue(port.StatusServiceNotwendig, Bits.IsBitSet(data1, 1), result);
                    SetConnectorValue(port.L1StatusRTZUTaste, Bits.IsBitSet(data1, 2), result);

                    // ErrorController is also read-modify-written in ansDundHStatus and
                    // ansDundHmValues1. Each decoder changes only its own flags, and where two
                    // write the same flag, the later query in GetPortValue wins.
                    erHmValue = (DundHPortMfc.ErrorControllerValues)(int)(port.ErrorController.Value.HasValue ? port.ErrorController.Value.Value : 0d);
                    erHmValue = Bits.IsBitSet(data2, 0) ? erHmValue | DundHPortMfc.ErrorControllerValues.IN_L1Y3TAG : erHmValue & ~DundHPortMfc.ErrorControllerValues.IN_L1Y3TAG;
                    erHmValue = Bits.IsBitSet(data2, 1) ? erHmValue | DundHPortMfc.ErrorControllerValues.IN_L1RZUTASTER : erHmValue & ~DundHPortMfc.ErrorControllerValues.IN_L1RZUTASTER;
                    erHmValue = Bits.IsBitSet(data2, 2) ? erHmValue | DundHPortMfc.ErrorControllerValues.IN_L1X3TAG : erHmValue & ~DundHPortMfc.ErrorControllerValues.IN_L1X3TAG;
                    erHmValue = Bits.IsBitSet(data2, 3) ? erHmValue | DundHPortMfc.ErrorControllerValues.IN_L1RESET : erHmValue & ~DundHPortMfc.ErrorControllerValues.IN_L1RESET;
                    erHmValue = Bits.IsBitSet(data2, 4) ? erHmValue | DundHPortMfc.ErrorControllerValues.IN_L1Y4TAG : erHmValue & ~DundHPortMfc.ErrorControllerValues.IN_L1Y4TAG;
                    erHmValue = Bits.IsBitSet(data2, 5) ? erHmValue | DundHPortMfc.ErrorControllerValues.IN_L1ENDSCH : erHmValue & ~DundHPortMfc.ErrorControllerValues.IN_L1ENDSCH;
                    erHmValue = Bits.IsBitSet(data2, 6) ? erHmValue | DundHPortMfc.ErrorControllerValues.IN_L1XTAG : erHmValue & ~DundHPortMfc.ErrorControllerValues.IN_L1XTAG;
                    erHmValue = Bits.IsBitSet(data2, 7) ? erHmValue | DundHPortMfc.ErrorControllerValues.IN_L1LRM : erHmValue & ~DundHPortMfc.ErrorControllerValues.IN_L1LRM;
                    SetConnectorValue(port.ErrorController, (double)erHmValue, result);
                    break;
            }
        }

        /// <summary>
        /// Überträgt die Bits 4-7 eines Linien-Bytes in die Linienwerte.
        /// </summary>
        static DundHPortMfc.DILL1Values ApplyLineBits(DundHPortMfc.DILL1Values n, byte data)
        {
            // Bits 4 to 7 become IN_ALA, IN_RZUTASTER, IN_XTAG and IN_LRM. Bits 0 to 3 are left to
            // the caller.
            n = Bits.IsBitSet(data, 4) ? n | DundHPortMfc.DILL1Values.IN_ALA : n & ~DundHPortMfc.DILL1Values.IN_ALA;
            n = Bits.IsBitSet(data, 5) ? n | DundHPortMfc.DILL1Values.IN_RZUTASTER : n & ~DundHPortMfc.DILL1Values.IN_RZUTASTER;
            n = Bits.IsBitSet(data, 6) ? n | DundHPortMfc.DILL1Values.IN_XTAG : n & ~DundHPortMfc.DILL1Values.IN_XTAG;
            n = Bits.IsBitSet(data, 7) ? n | DundHPortMfc.DILL1Values.IN_LRM : n & ~DundHPortMfc.DILL1Values.IN_LRM;
            return n;
        }

        /// <summary>
        /// Ermittelt die Laufrichtung aus zwei Bits (0 = keine).
        /// </summary>
        static int GetDirection(byte data, int firstBit, int firstValue, int secondBit, int secondValue)
        {
            // The first bit has priority: with both bits set, firstValue is returned. E.g.
            // GetDirection(0x03, 0, 2, 1, 1) gives 2, GetDirection(0x02, 0, 2, 1, 1) gives 1, and
            // 0x00 gives 0.
            if (Bits.IsBitSet(data, firstBit))
            {
                return firstValue;
            }

            if (Bits.IsBitSet(data, secondBit))
            {
                return secondValue;
            }

            return 0;
        }

        /// <summary>
        /// Auswerten der Gruppen-Adernbrüche, Laufrichtungen und Alarme
        /// </summary>
        void ansDundHGroup(DundHPortMfc port, ResultInfo result, byte data1, byte data2, byte data3)
        {
            // For ConfigType 0, data1 holds the group 1 wire fault (bit 0 inverted), its direction
            // in bits 1 and 2, line resets, temperature and line OK; data2 covers groups 2 and 3;
            // data3 holds alarms, breaks, shorts and central OK. Temperature and central OK ignore
            // the activity flags.
            switch (port.ConfigType)
            {
                case 0:
                    if (port.Group1Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.G1AlarmWireFault, !Bits.IsBitSet(data1, 0), result);
                        SetConnectorValue(port.G1StatusLTLaufrichtung, GetDirection(data1, 1, 1, 2, 2), result);
                    }
                    if (port.Linie1Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.L1StatusReset, Bits.IsBitSet(data1, 3), result);
                        SetConnectorValue(port.L1StatusOk, Bits.IsBitSet(data1, 6), result);
                    }
                    if (port.Linie2Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.L2StatusReset, Bits.IsBitSet(data1, 4), result);
                        SetConnectorValue(port.L2StatusOk, Bits.IsBitSet(data1, 7), result);
                    }
                    SetConnectorValue(port.AlarmTemperatur, Bits.IsBitSet(data1, 5), result);

                    if (port.Group2Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.G2AlarmWireFault, !Bits.IsBitSet(data2, 0), result);
                        SetConnectorValue(port.G2StatusLTLaufrichtung, GetDirection(data2, 1, 1, 2, 2), result);
                    }
                    if (port.Group3Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.G3AlarmWireFault, !Bits.IsBitSet(data2, 4), result);
                        // Group 3 uses the upper nibble of data2: bit 4 is the wire fault, bits 5
                        // and 6 the direction.
                        SetConnectorValue(port.G3StatusLTLaufrichtung, GetDirection(data2, 5, 1, 6, 2), result);
                    }
                    if (port.Group3Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.G3Alarm, Bits.IsBitSet(data3, 2), result);
                    }
                    if (port.Linie1Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.L1Alarm, Bits.IsBitSet(data3, 0), result);
                        SetConnectorValue(port.L1AlarmBruch, Bits.IsBitSet(data3, 3), result);
                        // Here the short alarm follows bit 4 directly, unlike the inverted bit 1
                        // in ansDundHmState2.
                        SetConnectorValue(port.L1AlarmSchluss, Bits.IsBitSet(data3, 4), result);
                    }
                    if (port.Linie2Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.L2Alarm, Bits.IsBitSet(data3, 1), result);
                        SetConnectorValue(port.L2AlarmBruch, Bits.IsBitSet(data3, 5), result);
                        SetConnectorValue(port.L2AlarmSchluss, Bits.IsBitSet(data3, 6), result);
                    }
                    SetConnectorValue(port.StatusZentraleOk, Bits.IsBitSet(data3, 7), result);
                    break;

                case 1:
                    SetConnectorValue(port.G1AlarmWireFault, !Bits.IsBitSet(data1, 0), result);
                    SetConnectorValue(port.G1StatusLTLaufrichtung, GetDirection(data1, 1, 1, 2, 2), result);
                    SetConnectorValue(port.L1StatusReset, Bits.IsBitSet(data1, 3), result);
                    SetConnectorValue(port.StoerungErdschluss, Bits.IsBitSet(data1, 4), result);
                    SetConnectorValue(port.AlarmTemperatur, Bits.IsBitSet(data1, 5), result);
                    SetConnectorValue(port.L1StatusOk, Bits.IsBitSet(data1, 6), result);
                    SetConnectorValue(port.L1Alarm, Bits.IsBitSet(data3, 0), result);
                    SetConnectorValue(port.L1AlarmBruch, Bits.IsBitSet(data3, 3), result);
                    SetConnectorValue(port.L1AlarmSchluss, Bits.IsBitSet(data3, 4), result);
                    SetConnectorValue(port.StatusZentraleOk, Bits.IsBitSet(data3, 7), result);
                    break;
            }
        }

        /// <summary>
        /// Auswerten der Laufrichtungen, Netzausfall und Linienalarme
        /// </summary>
        void ansDundHStatus(DundHPortMfc port, ResultInfo result, byte data1, byte data2, byte data3)
        {
            // Directions come from data1 in one bit pair per group, with the lower bit giving 2
            // and the upper bit 1, the reverse of the pairing in ansDundHGroup. E.g. data1 = 0x06
            // gives group 1 direction 1 and group 2 direction 2 when both groups are active.
            DundHPortMfc.ErrorControllerValues erHmValue;

            switch (port.ConfigType)
            {
                case 0:
                    if (port.Group1Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.G1StatusLaufrichtung, GetDirection(data1, 0, 2, 1, 1), result);
                    }
                    if (port.Group2Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.G2StatusLaufrichtung, GetDirection(data1, 2, 2, 3, 1), result);
                    }
                    if (port.Group3Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.G3StatusLaufrichtung, GetDirection(data1, 4, 2, 5, 1), result);
                    }
                    // The service-timer flag and the mains failure are written regardless of the
                    // activity flags.
                    SetConnectorValue(port.StatusServiceTimerOn, Bits.IsBitSet(data1, 6), result);
                    SetConnectorValue(port.StoerungNetzausfall, Bits.IsBitSet(data2, 1), result);
                    if (port.Linie1Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.L1AlarmRM, Bits.IsBitSet(data2, 2), result);
                        SetConnectorValue(port.L1AlarmRT, Bits.IsBitSet(data2, 3), result);
                        SetConnectorValue(port.L1AlarmBUS, Bits.IsBitSet(data2, 4), result);
                    }
                    if (port.Linie2Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.L2AlarmRM, Bits.IsBitSet(data2, 5), result);
                        SetConnectorValue(port.L2AlarmRT, Bits.IsBitSet(data2, 6), result);
                        SetConnectorValue(port.L2AlarmBUS, Bits.IsBitSet(data2, 7), result);
                    }

                    // Only IN_L1ENDSCH and IN_ZESTOERUNG change here; all other ErrorController
                    // flags keep their earlier value.
                    erHmValue = (DundHPortMfc.ErrorControllerValues)(int)(port.ErrorController.Value.HasValue ? port.ErrorController.Value.Value : 0d);
                    erHmValue = Bits.IsBitSet(data3, 1) ? erHmValue | DundHPortMfc.ErrorControllerValues.IN_L1ENDSCH : erHmValue & ~DundHPortMfc.ErrorControllerValues.IN_L1ENDSCH;
                    // Bit 0 ist invertiert
                    erHmValue = Bits.IsBitSet(data3, 0) ? erHmValue & ~DundHPortMfc.ErrorControllerValues.IN_ZESTOERUNG : erHmValue | DundHPortMfc.ErrorControllerValues.IN_ZESTOERUNG;
                    SetConnectorValue(port.ErrorController, (double)erHmValue, result);
                    break;

                case 1:
                    if (port.Group1Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.G1StatusLaufrichtung, GetDirection(data1, 0, 2, 1, 1), result);
                    }
                    if (port.Group2Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.G2StatusLaufrichtung, GetDirection(data1, 2, 2, 3, 1), result);
                    }
                    if (port.Group3Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.G3StatusLaufrichtung, GetDirection(data1, 4, 2, 5, 1), result);
                    }
                    SetConnectorValue(port.StoerungNetzausfall, Bits.IsBitSet(data2, 1), result);
                    SetConnectorValue(port.L1AlarmRM, Bits.IsBitSet(data2, 2), result);
                    SetConnectorValue(port.L1AlarmRT, Bits.IsBitSet(data2, 3), result);
                    SetConnectorValue(port.L1AlarmBUS, Bits.IsBitSet(data2, 4), result);
                    if (port.Linie2Active.Value.HasValueGT0)
                    {
                        SetConnectorValue(port.L2AlarmRM, Bits.IsBitSet(data2, 5), result);
                    }
                    break;
            }
        }

        /// <summary>
        /// Auswerten des Akkustatus und der Akkuspannungen
        /// </summary>
        void ansDundHPower(DundHPortMfc port, ResultInfo result, byte data1, byte data2, byte data3)
        {
            // The battery status is the first match in a fixed bit order: bit 2 gives 1, bit 6
            // gives 2, bit 5 gives 3, bit 1 gives 4, and for ConfigType 0 only, bit 3 gives 5; no
            // match gives 0. E.g. data1 = 0x42 has bits 1 and 6 set and yields 2.
            int status;

            switch (port.ConfigType)
            {
                case 0:
                    status = 0;
                    if (Bits.IsBitSet(data1, 2))
                    {
                        status = 1;
                    }
                    else if (Bits.IsBitSet(data1, 6))
                    {
                        status = 2;
                    }
                    else if (Bits.IsBitSet(data1, 5))
                    {
                        status = 3;
                    }
                    else if (Bits.IsBitSet(data1, 1))
                    {
                        status = 4;
                    }
                    else if (Bits.IsBitSet(data1, 3))
                    {
                        status = 5;
                    }
                    SetConnectorValue(port.AkkuStatus, status, result);
                    // Raw bytes scale linearly to 0 to 30: 255 gives 30.0, 170 gives 20.0 and 0
                    // gives 0. AkkuSpannungLeerlauf takes data2 and AkkuSpannung takes data3; a
                    // connector whose range is narrower gets the Error null reason.
                    SetConnectorValue(port.AkkuSpannungLeerlauf, data2 * 30d / 255d, result);
                    SetConnectorValue(port.AkkuSpannung, data3 * 30d / 255d, result);
                    break;

                case 1:
                    status = 0;
                    if (Bits.IsBitSet(data1, 2))
                    {
                        status = 1;
                    }
                    else if (Bits.IsBitSet(data1, 6))
                    {
                        status = 2;
                    }
                    else if (Bits.IsBitSet(data1, 5))
                    {
                        status = 3;
                    }
                    else if (Bits.IsBitSet(data1, 1))
                    {
                        status = 4;
                    }
                    SetConnectorValue(port.AkkuStatus, status, result);
                    // ConfigType 1 scales only data3, to 0 to 15.6383: 204 gives 12.51064.
                    // AkkuSpannungLeerlauf is not written for this type.
                    SetConnectorValue(port.AkkuSpannung, data3 * 15.6383 / 255d, result);
                    break;
            }
        }

        /// <summary>
        /// Auswerten der Leitungsstörungen der Linien und der Zentrale
        /// </summary>
        void ansDundHmValues1(DundHPortMfc port, ResultInfo result, byte data1, byte data2, byte data3)
        {
            DundHPortMfc.ErrorControllerValues erHmValue;

            // Only ConfigType 0 is decoded, and GetPortValue sends command 9 only for that type.
            if (port.ConfigType != 0)
            {
                return;
            }

            if (port.Linie1Active.Value.HasValueGT0)
            {
                if (port.Trace)
                {
                    LogMfc.Debug("dundH Ausgabe Command: d=" + data1.ToString());
                }
                SetConnectorValue(port.L1StoerungRMLeitungsbruch, Bits.IsBitSet(data1, 0), result);
                SetConnectorValue(port.L1StoerungRMKurzschluss, Bits.IsBitSet(data1, 1), result);
                SetConnectorValue(port.L1StoerungRTLeitungsbruch, Bits.IsBitSet(data1, 2), result);
                SetConnectorValue(port.L1StoerungRTKurzschluss, Bits.IsBitSet(data1, 3), result);
                SetConnectorValue(port.L1StatusAbgeschaltet, Bits.IsBitSet(data1, 5), result);
            }

            if (port.Linie2Active.Value.HasValueGT0)
            {
                if (port.Trace)
                {
                    LogMfc.Debug("dundH Ausgabe Command L2: d=" + data1.ToString());
                }
                SetConnectorValue(port.L2StoerungRMLeitungsbruch, Bits.IsBitSet(data2, 0), result);
                SetConnectorValue(port.L2StoerungRMKurzschluss, Bits.IsBitSet(data2, 1), result);
                SetConnectorValue(port.L2StoerungRTLeitungsbruch, Bits.IsBitSet(data2, 2), result);
                SetConnectorValue(port.L2StoerungRTKurzschluss, Bits.IsBitSet(data2, 3), result);
                SetConnectorValue(port.L2StatusAbgeschaltet, Bits.IsBitSet(data2, 5), result);
            }

            if (port.Trace)
            {
                LogMfc.Debug("dundH Ausgabe Command Zentrale: d=" + data1.ToString());
            }
            // Central byte data3: bit 2 is mains failure, bit 5 earth fault, and bits 3 and 4 go
            // into ErrorController. These overwrite the values set from commands 1 and 5 earlier
            // in the same poll.
            SetConnectorValue(port.StoerungNetzausfall, Bits.IsBitSet(data3, 2), result);
            SetConnectorValue(port.StoerungErdschluss, Bits.IsBitSet(data3, 5), result);

            erHmValue = (DundHPortMfc.ErrorControllerValues)(int)(port.ErrorController.Value.HasValue ? port.ErrorController.Value.Value : 0d);
            erHmValue = Bits.IsBitSet(data3, 3) ? erHmValue | DundHPortMfc.ErrorControllerValues.IN_L1Y3TAG : erHmValue & ~DundHPortMfc.ErrorControllerValues.IN_L1Y3TAG;
            erHmValue = Bits.IsBitSet(data3, 4) ? erHmValue | DundHPortMfc.ErrorControllerValues.IN_L1ENDSCH : erHmValue & ~DundHPortMfc.ErrorControllerValues.IN_L1ENDSCH;
            SetConnectorValue(port.ErrorController, (double)erHmValue, result);
        }

        /// <summary>
        /// Setzt einen Zähler aus drei Bytes zusammen (nur Konfigurationstyp 0).
        /// </summary>
        void SetCounter(DundHPortMfc port, PortConnector counter, ResultInfo result, byte d, byte e, byte g)
        {
            double myValue;

            // Counters are written only for ConfigType 0; the ConfigType 1 counters come from the
            // register decoders further down.
            if (port.ConfigType != 0)
            {
                return;
            }

            // d is the low byte and g the high byte: d = 52, e = 18, g = 1 gives 65536 + 4608 + 52
            // = 70196. The largest value, 16777215, fits in int before the conversion to double.
            myValue = g * 256 * 256 + e * 256 + d;
            if (port.Trace)
            {
                LogMfc.Debug("dundH Ausgabe Command: d=" + d.ToString() + " e=" + e.ToString() + " g=" + g.ToString() + " Wert=" + myValue.ToString());
            }
            SetConnectorValue(counter, myValue, result);
        }

        /// <summary>
        /// ansDundHmZaehler1 to 6 only choose the target counter for SetCounter: L1 and L2 alarms,
        /// groups 1 to 3, and faults, fed by reply codes 180, 184, 188, 192 (twice) and 196.
        /// </summary>
        void ansDundHmZaehler1(DundHPortMfc port, ResultInfo result, byte d, byte e, byte g)
        {
            SetCounter(port, port.ZaehlerAlarmL1, result, d, e, g);
        }

        void ansDundHmZaehler2(DundHPortMfc port, ResultInfo result, byte d, byte e, byte g)
        {
            SetCounter(port, port.ZaehlerAlarmL2, result, d, e, g);
        }

        void ansDundHmZaehler3(DundHPortMfc port, ResultInfo result, byte d, byte e, byte g)
        {
            SetCounter(port, port.ZaehlerGruppe1, result, d, e, g);
        }

        void ansDundHmZaehler4(DundHPortMfc port, ResultInfo result, byte d, byte e, byte g)
        {
            SetCounter(port, port.ZaehlerGruppe2, result, d, e, g);
        }

        void ansDundHmZaehler5(DundHPortMfc port, ResultInfo result, byte d, byte e, byte g)
        {
            SetCounter(port, port.ZaehlerGruppe3, result, d, e, g);
        }

        void ansDundHmZaehler6(DundHPortMfc port, ResultInfo result, byte d, byte e, byte g)
        {
            SetCounter(port, port.ZaehlerStoerung, result, d, e, g);
        }

        /// <summary>
        /// Auswerten des Serviceintervalls
        /// </summary>
        void ansDundHmZaehler7(DundHPortMfc port, ResultInfo result, byte d, byte e)
        {
            double actInterv;
            bool timerIsOn;

            if (port.ConfigType != 0)
            {
                return;
            }

            // The interval byte counts in steps of 2, e.g. 45 gives 90. Service is flagged as
            // needed only when the timer is on (bit 0 of e) and the interval has reached 0.
            actInterv = d * 2;
            timerIsOn = Bits.IsBitSet(e, 0);
            if (port.Trace)
            {
                LogMfc.Debug("dundH Ausgabe Command: d=" + d.ToString() + " e=" + e.ToString() + " actTime=" + actInterv.ToString());
            }

            SetConnectorValue(port.StatusServiceTimer, actInterv, result);
            SetConnectorValue(port.StatusServiceTimerOn, timerIsOn, result);
            SetConnectorValue(port.StatusServiceNotwendig, timerIsOn && actInterv == 0, result);
        }

        /// <summary>
        /// Auswerten des Servicetimers aus den Registern 73 und 74 (Konfigurationstyp 1)
        /// </summary>
        void ansDundHmDILL1LN1(DundHPortMfc port, ResultInfo result, byte d, byte e)
        {
            // Two register bytes form the timer: d = 44, e = 1 gives 300. Unlike
            // ansDundHmZaehler7, no factor of 2 is applied.
            if (port.ConfigType == 1)
            {
                if (port.Trace)
                {
                    LogMfc.Debug("dundH Ausgabe Command: d=" + d.ToString() + " e=" + e.ToString());
                }
                SetConnectorValue(port.StatusServiceTimer, (double)(e * 256 + d), result);
            }
        }

        /// <summary>
        /// Auswerten des Alarmzählers L1 aus den Registern 75 bis 77 (Konfigurationstyp 1)
        /// </summary>
        void ansDundHmDILG1LN1Z(DundHPortMfc port, ResultInfo result, byte d, byte e, byte g)
        {
            // Same three-byte composition as SetCounter but for ConfigType 1: d = 0, e = 4, g = 0
            // gives 1024.
            if (port.ConfigType == 1)
            {
                if (port.Trace)
                {
                    LogMfc.Debug("dundH Ausgabe Command: d=" + d.ToString() + " e=" + e.ToString() + " g=" + g.ToString());
                }
                SetConnectorValue(port.ZaehlerAlarmL1, (double)(g * 256 * 256 + e * 256 + d), result);
            }
        }

        /// <summary>
        /// Auswerten des Störungszählers aus den Registern 78 bis 80 (Konfigurationstyp 1)
        /// </summary>
        void ansDundHmDILG2LN3E(DundHPortMfc port, ResultInfo result, byte d, byte e, byte g)
        {
            // Low, middle and high byte come from registers 78, 79 and 80 in that order.
            if (port.ConfigType == 1)
            {
                if (port.Trace)
                {
                    LogMfc.Debug("dundH Ausgabe Command: d=" + d.ToString() + " e=" + e.ToString() + " g=" + g.ToString());
                }
                SetConnectorValue(port.ZaehlerStoerung, (double)(g * 256 * 256 + e * 256 + d), result);
            }
        }

        /// <summary>
        /// Auswerten des Zählers Gruppe 1 aus den Registern 81 bis 83 (Konfigurationstyp 1)
        /// </summary>
        void ansDundHmZusatz(DundHPortMfc port, ResultInfo result, byte d, byte e, byte g)
        {
            // Low, middle and high byte come from registers 81, 82 and 83 in that order.
            if (port.ConfigType == 1)
            {
                if (port.Trace)
                {
                    LogMfc.Debug("dundH Ausgabe Command: d=" + d.ToString() + " e=" + e.ToString() + " g=" + g.ToString());
                }
                SetConnectorValue(port.ZaehlerGruppe1, (double)(g * 256 * 256 + e * 256 + d), result);
            }
        }

        /// <summary>
        /// When the result must stop, the connector gets the null reason Invalid instead of the
        /// value. A value outside the connector's Min..Max gets the null reason Error, plus a
        /// ValueOutOfRange entry naming the value and module, e.g. direction 2 on a 0..1 connector.
        /// </summary>
        ResultInfo SetConnectorValue(PortConnector port, double value, ResultInfo result)
        {
            if (result.MustStop)
            {
                port.SetValueFromPin((DoubleN)NullReasons.Invalid, false);
                return result;
            }

            if (value < port.Min || value > port.Max)
            {
                port.SetValueFromPin((DoubleN)NullReasons.Error, false);
                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ValueOutOfRange, new string[] { value.ToString(), port.Port.GetModulInfo() }, true));
            }
            else
            {
                port.SetValueFromPin((DoubleN)value, false);
            }

            return result;
        }

        /// <summary>
        /// true maps to the connector's Max and false to its Min, e.g. 1 and 0 on a 0..1 connector,
        /// so no range check is needed.
        /// </summary>
        void SetConnectorValue(PortConnector port, Boolean value, ResultInfo result)
        {
            if (result.MustStop)
            {
                port.SetValueFromPin((DoubleN)NullReasons.Invalid, false);
                return;
            }

            port.SetValueFromPin((DoubleN)(value ? port.Max : port.Min), false);
        }


        /// <summary>
        /// Ändert die Aktuelle Modul-Adresse in eine Neue.
        /// </summary>
        /// <param name="iOldAddress">Alte Adressse</param>
        /// <param name="iNewAddress">Neue Adresse</param>
        /// <returns>Ergebnis aus DLL</returns>
        public ResultInfo ChangeAddress(UInt64 iOldAddress, UInt64 iNewAddress)
        {
            // Address changes, module type queries, module reset, output writing and port modes
            // are not offered over this serial protocol. These members throw
            // NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ließt den Modultypen aus.
        /// </summary>
        /// <param name="timeout">Timeoutzeit in ms bis der Umlauf des Boards abbrechen soll</param>
        /// <param name="iAddress">die Modulnummer</param>
        /// <param name="iFutusType">die Art des Futusmoduls</param>
        /// <param name="strFirmware">die Firmwareversion als String</param>
        /// <param name="strFullFirmware">die volle Firmwareversion als String</param>
        /// <returns>Ergebnis aus LON</returns>
        public ResultInfo GetModulType(int timeout, UInt64 iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sucht das erste Modul, welches am Bus verfügbar ist.
        /// </summary>
        /// <param name="timeout">Timeoutzeit in ms bis der Umlauf des Boards abbrechen soll</param>
        /// <param name="iAddress">die Modulnummer</param>
        /// <param name="iFutusType">die Art des Futusmoduls</param>
        /// <param name="strFirmware">die Firmwareversion als String</param>
        /// <param name="strFullFirmware">die volle Firmwareversion als String</param>
        /// <returns>Ergebnis aus DLL</returns>
        public ResultInfo GetFirstModulType(int timeout, out UInt64 iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stellt das Modul zurück.
        /// </summary>
        /// <param name="iAddress">die Adresse des Moduls</param>
        /// <returns>Ergebnis aus DLL</returns>
        public ResultInfo ResetModul(UInt64 iAddress)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Schreibt den Wert eines Ports in das Modul.
        /// </summary>
        /// <param name="port">Der anzusprechende Port</param>
        /// <returns>Ergebnis aus DLL</returns>
        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Schreibt den Wert eines Ports in das Modul, holt aber den Wert aus dem übergebenen Connector
        /// </summary>
        /// <param name="port">Der anzusprechende Port</param>
        /// <param name="connector">Der Connector, von dem der Wert geholt wird</param>
        /// <returns>Ergebnis aus DLL</returns>
        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Setzt die Portkonfig des Boards
        /// </summary>
        /// <param name="port">Der anzusprechende Port</param>
        /// <returns>Ergebnis aus DLL</returns>
        public ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            // keine config nötig - einfach weiter!
            return ResultInfo.OK;
        }

        /// <summary>
        /// Holt die Portkonfig des Boards
        /// </summary>
        /// <param name="port">Der anzusprechende Port</param>
        /// <returns>Ergebnis aus DLL</returns>
        public ResultInfo GetPortConfig(BasicPortBaseMfc port)
        {
            // keine config nötig - einfach weiter!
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
    }
}
