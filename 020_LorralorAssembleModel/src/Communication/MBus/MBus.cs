/*
 * Reads M-Bus meters over a serial line, maps their values onto port inputs, and can send
 * application resets. Connect builds a serial protocol connector and an MBusSerial link layer from
 * the connection settings. GetPortValue then calls ReadMeter once per configured C-field.
 * ReadMeter sends requests through l_ReceiveAnyShortResponse, parses the returned long frame into
 * a VariableDataResponse, and copies selected data blocks into ActualMeterValues_. The last reply
 * stays in ActualVariableDataResponse, which the ActualMeter* properties read. Each value is then
 * scaled and range-checked by l_SetValue before it reaches a connector.
 */
using System;
using System.IO.Ports;
using System.Threading;

using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.MBus {
    public class MBus: IComPortMfc {
        /// <summary>
        /// Link layer. It is null until the first Connect(CommunicationInterface), so IsOpen,
        /// IsConnected and Disconnect check it before use.
        /// </summary>
        private MBusSerial bll;
        /// <summary>
        /// ORed with the per-call trace flag throughout this class, so when true it turns on debug
        /// logging for every meter regardless of the port's own Trace.
        /// </summary>
        private bool Trac2;
        /// <summary>
        /// Holds the reply of the last ReadMeter. It is reset to null at the start of each read and
        /// left null when no usable reply arrives.
        /// </summary>
        public VariableDataResponse ActualVariableDataResponse;
        /// <summary>
        /// Filled by l_CopyDataToMfcMem with one entry per configured item; -1 marks a missing or
        /// non-numeric block.
        /// </summary>
        private double[] ActualMeterValues_;
        private IProtocolConnector ProtocolLayer;
        private bool Trace_;
        private CommunicationInterface ConnectInfo_;
        private string mBSPort = string.Empty;

        /// <summary>
        /// Subcodes for ApplicationReset(String, Byte, bool), which sends the chosen byte as the
        /// single data byte of the reset frame.
        /// </summary>
        public static Byte APL_RESET_ALL                         = 0x00;
        public static Byte APL_RESET_USER_DATA                   = 0x10;
        public static Byte APL_RESET_SIMPLE_BILLING              = 0x20;
        public static Byte APL_RESET_ENHANCED_BILLING            = 0x30;
        public static Byte APL_RESET_MULTI_TARIF_BILLING         = 0x40;
        public static Byte APL_RESET_INST_VALUES                 = 0x50;
        public static Byte APL_RESET_LOAD_MANAGEMENT             = 0x60;
        public static Byte APL_RESET_INSTALLATION                = 0x80;
        public static Byte APL_RESET_TESTING                     = 0x90;
        public static Byte APL_RESET_CALIBRATION                 = 0xA0;
        public static Byte APL_RESET_MANUFACTURING               = 0xB0;
        public static Byte APL_RESET_DEVELOPMENT                 = 0xC0;
        public static Byte APL_RESET_SELFTEST                    = 0xD0;

        public bool IsOpen {
            get {
                if (this.bll == null) {
                    return false;
                }
                return this.bll.IsOpen;
            }
        }

        /// <summary>
        /// Queries the meter at the port's module address and returns its ID, address, medium and a
        /// copy of the selected values; when a needed reply is missing, every field of the result
        /// is null. For CFMU it first sends 0x40, then requests with 0x7B and keeps requesting
        /// while the meter flags more records, for at most 20 follow-ups. Any other C-field is sent
        /// once.
        /// </summary>
        public MBusMeterData ReadMeter(MBusPortMfc port, CFields cfield) {
            MBusMeterData result = new MBusMeterData();

            // Clearing first means a failed read never leaves the previous meter's reply behind
            // for the ActualMeter* properties.
            this.ActualVariableDataResponse = null;

            int iAddr = (int) port.Modul.Address;

            if (cfield == CFields.CFMU) {
                // The reply to 0x40 is only checked and logged; reading continues even if no
                // simple character came back.
                LPDU lpdu = this.l_ReceiveAnyShortResponse(iAddr, 0x40, port.Trace);
                if (lpdu == null || lpdu.GetMsgType() != LPDU.MSG_TYPE.SIMPLE_CHAR) {
                    LogMfc.Debug("No Simple Char recorded from meter " + iAddr + " after Reset User Data");
                }
                // C-field for the first follow-up. After each follow-up it flips between 0x5B and
                // 0x7B, which differ only in bit 0x20, so the requests run 0x7B, 0x5B, 0x7B, 0x5B
                // and so on.
                int frame = 0x5B;
                VariableDataResponse vdr = this.l_ReceiveVariableDataResponse(iAddr, 0x7B, port.Trace);
                if (vdr == null) {
                    LogMfc.Debug("No variable data response received from meter " + iAddr + ".");
                    return result;
                }
                // Caps follow-ups at 20, so a meter that keeps setting the more-records flag
                // cannot hold the loop forever.
                int maxtry = 20;
                while (vdr.ReadMoreDataRecords && maxtry > 0) {
                    maxtry--;
                    VariableDataResponse nvdr = this.l_ReceiveVariableDataResponse(iAddr, frame, port.Trace);
                    // A failed follow-up discards every record gathered so far, because
                    // ActualVariableDataResponse is still null at this point.
                    if (nvdr == null) {
                        LogMfc.Debug("No variable data response received from meter " + iAddr + " while reading more data records.");
                        return result;
                    }
                    // Append gathers the follow-up's records into the first response, so parsing
                    // and copying later see the records of all telegrams.
                    vdr.Append(nvdr);
                    if (frame == 0x5B) {
                        frame = 0x7B;
                    } else {
                        frame = 0x5B;
                    }
                }

                this.ActualVariableDataResponse = vdr;
            } else {
                // The enum value is cast straight to the C-field byte of the request frame.
                this.ActualVariableDataResponse = this.l_ReceiveVariableDataResponse(iAddr, (int) cfield, port.Trace);
            }

            if (this.ActualVariableDataResponse != null) {
                // Parsing runs before the copy, and the copy reads each block's OutputData.
                this.l_ParseDeviceVariableDataResponse(this.ActualVariableDataResponse);
                this.l_CopyDataToMfcMem(port.Config, port.Trace);

                result.MeterAdress = this.ActualMeterAdress;
                result.MeterID = this.ActualMeterID;
                result.MeterMedium = this.ActualMeterMedium;
                // Cloned so the returned array stays unchanged when a later ReadMeter replaces
                // ActualMeterValues_.
                result.MeterValues = (double[]) this.ActualMeterValues.Clone();
            }

            return result;
        }

        /// <summary>
        /// Sends one request with the given C-field and turns a long-frame reply into a
        /// VariableDataResponse for bus_adr. Any other reply type, no reply or a closed link gives
        /// null. The condition tries &lt; 1 allows a single pass; repeats happen only inside
        /// l_ReceiveAnyShortResponse.
        /// </summary>
        private VariableDataResponse l_ReceiveVariableDataResponse(int bus_adr, int frame, bool trace) {

            bool gotValidResponse = false;
            int tries = 0;
            VariableDataResponse result = null;
            while (gotValidResponse == false && tries < 1) {
                tries++;
                // When the link is closed nothing is sent and null is returned.
                if (this.bll.IsOpen) {
                    LPDU lpdu = this.l_ReceiveAnyShortResponse(bus_adr, frame, trace);
                    if (lpdu == null) {
                        LogMfc.Debug("No LPDU received at try " + tries + " from meter " + bus_adr);
                    } else {
                        if (lpdu.GetMsgType() == LPDU.MSG_TYPE.LONG_MSG) {
                            result = new VariableDataResponse((Byte) bus_adr);
                            result.Parse(lpdu.GetAPDU());
                        }
                    }

                    if (result != null) {
                        if (trace)
                            LogMfc.Debug("Got response on try " + tries + " from meter " + bus_adr + " with valid checksum.");
                        gotValidResponse = true;
                        if (this.Trac2 | trace) {
                            LogMfc.Debug(result.ToString());
                        }
                        return result;
                    } else {
                        LogMfc.Debug("Got response on try " + tries + " from meter " + bus_adr + ".");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// These three properties dereference ActualVariableDataResponse and throw while it is
        /// null, so read them only after ReadMeter got a reply.
        /// </summary>
        public String ActualMeterID {
            get {
                return this.ActualVariableDataResponse.GetMeterIDString();
            }
        }

        public String ActualMeterAdress {
            get {
                return this.ActualVariableDataResponse.Address.ToString();
            }

        }

        public String ActualMeterMedium {
            get {
                return this.ActualVariableDataResponse.DeviceType.ToString();
            }
        }

        public Double[] ActualMeterValues {
            get {
                return this.ActualMeterValues_;
            }

        }

        /// <summary>
        /// Sends a 0x10 frame with the given C-field and waits for any reply, at most twice. It
        /// returns the received LPDU of whatever type, or null after two failed receives.
        /// </summary>
        private LPDU l_ReceiveAnyShortResponse(int bus_adr, int frame, bool trace) {

            int retry = 0;
            while (retry < 2) {
                retry++;
                if (this.Trac2 | trace) {
                    LogMfc.Debug("\t try " + retry + " on meter " + bus_adr + " with frame 0x" + frame.ToString("X"));
                }

                // Copies the caller's flag to the link layer on every call, overriding the value
                // set through the Trace property.
                bll.Trace = trace;
                this.bll.SendShortMessage(bus_adr, frame, trace);
                // Gives the meter bll.Sleep milliseconds to answer before reading;
                // SendShortMessage already waited half that long before sending.
                Thread.Sleep(this.bll.Sleep);
                ResultInfo ri = this.bll.ReceiveMessage(trace);
                if (ri.CanContinue) {
                    return this.bll.GetLPDU();
                } else {
                    if (this.Trac2 | trace) {
                        LogMfc.Debug(ri);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Parses every data block in turn, each inside its own try, so a failing block only
        /// produces a trace message and the rest are still parsed.
        /// </summary>
        private void l_ParseDeviceVariableDataResponse(VariableDataResponse vdr) {

            VariableDataBlock[] recs = vdr.GetVariableDataBlocks();

            for (int count = 0; count < recs.Length; count++) {
                try {
                    String sOut = recs[count].Parse(this.Trace | this.Trac2);

                    if (sOut != string.Empty) {
                        MsgMfc.SendTraceMessage(null, sOut);
                    }
                } catch (Exception ex) {
                    MsgMfc.SendTraceMessage(null, "Error in Parse --> " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds the 1-based block positions from the config's item Ids. It loops over
        /// config.Array.Length, so Items must have at least that many entries.
        /// </summary>
        private void l_CopyDataToMfcMem(MBusPortConfig config, bool trace) {
            int[] poss = new int[config.Array.Length];
            for(int i = 0; i < config.Array.Length; i++) {
                poss[i] = config.Items[i].Id;
            }
            this.l_CopyDataToMfcMem(poss, trace);
        }

        private void l_CopyDataToMfcMem(int[] poss, bool trace) {

            this.ActualMeterValues_ = new double[poss.Length];
            VariableDataBlock[] recs = this.ActualVariableDataResponse.GetVariableDataBlocks();

            for (int i = 0; i < poss.Length; i++) {
                int pos = poss[i] - 1;

                if (recs.Length > pos) {
                    try {
                        this.ActualMeterValues_[i] = Convert.ToDouble(recs[pos].OutputData);

                        if (trace || this.Trac2) {
                            LogMfc.Debug(this.ActualMeterValues_[i].ToString());
                        }
                    } catch {
                        this.ActualMeterValues_[i] = -1;

                        if (trace || this.Trac2) {
                            LogMfc.Debug(this.ActualMeterValues_[i].ToString());
                        }
                    }
                } else {
                    this.ActualMeterValues_[i] = -1;

                    if (trace || this.Trac2) {
                        LogMfc.Debug(this.ActualMeterValues_[i].ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Sends an application reset as a long frame with C-field 0x53 and checks for a
        /// single-character acknowledgement. With f_withSubCode the frame carries subCode as one
        /// data byte; otherwise it carries none. When Util.GetAddrType returns 1, the frame goes
        /// straight to the parsed address. Otherwise SelectComponent first selects the meter with
        /// manufacturer 0xFFFF and version and medium 0xFF, and the reset goes to address 0xFD.
        /// </summary>
        private void l_ApplicationReset(String meterAddr, bool f_withSubCode, Byte subCode, bool trace) {

            Int32 addrType = Util.GetAddrType(meterAddr);
            Int32 len;
            Byte[] data;

            if (f_withSubCode) {
                len = 1;
                data = new Byte[1];
                data[0] = subCode;
            } else {
                len = 0;
                data = null;
            }

            if (addrType == 1) {
                if (trace) {
                    LogMfc.Debug("Appl. Reset addressed with secondary addr...");
                }
                bll.SendLongMessage(Util.GetAddress(meterAddr), 0x53, 50, len, data, trace);
            } else if (bll.SelectComponent(Util.GetAddress(meterAddr), 0xFFFF, (Byte) 0xFF, (Byte) 0xFF, trace)) {
                bll.SendLongMessage(0xFD, 0x53, 50, len, data, trace);
            } else {
                // A failed selection throws before any reset is sent.
                throw new Exception("Error in secondary address selection before application reset");
            }

            // Problems with the acknowledgement are only logged, and a failed receive is passed
            // over, so only a failed selection reaches the caller.
            try {
                if (bll.ReceiveMessage(trace).CanContinue) {
                    LPDU lpdu = bll.GetLPDU();
                    lpdu.Parse();
                    if (this.Trac2) {
                        LogMfc.Debug(lpdu.ToString());
                    }

                    // Any reply other than a single-character frame lands in the catch below.
                    if (lpdu.GetMsgType() != LPDU.MSG_TYPE.SIMPLE_CHAR) {
                        throw new System.IO.IOException("LPDU type SIMPLE_CHAR expected with all last Appl. Reset");
                    }
                }
            } catch (Exception ex) {
                LogMfc.DebugExc("Error in response to last appl. Reset", ex);
            }
        }

        public void ApplicationReset(String meterAddr, bool trace) {
            l_ApplicationReset(meterAddr, false, (Byte) 0, trace);
        }

        public void ApplicationReset(String meterAddr, Byte subCode, bool trace) {
            l_ApplicationReset(meterAddr, true, subCode, trace);
        }
        #region[Public Members]
        /// <summary>
        /// Setting it also pushes the flag to an existing link layer; a link created later by
        /// Connect does not receive it from here.
        /// </summary>
        public bool Trace {
            get {
                return this.Trace_;
            }
            set {
                this.Trace_ = value;
                if (this.bll != null) {
                    this.bll.Trace = value;
                }
            }
        }
        #endregion[Public Members]

        #region IComPortMfc Members

        /// <summary>
        /// Reuses the existing protocol connector when there is one; otherwise it builds everything
        /// from ConnectInfo, which must then be set.
        /// </summary>
        public ResultInfo Connect() {

            if (this.ProtocolLayer == null) {
                return this.Connect(this.ConnectInfo);
            } else {
                return this.ProtocolLayer.Connect();
            }
        }

        /// <summary>
        /// Creates a new serial connector (even parity, one stop bit, baud rate from the BaudRate
        /// setting) and a new MBusSerial on every call, replacing earlier ones. Sleep comes
        /// straight from SleepTime. ReceiveTimeout keeps MBusSerial's default of 250 ms unless the
        /// setting exists, with int.MinValue marking an absent setting.
        /// </summary>
        public ResultInfo Connect(CommunicationInterface oConnectInfo) {
            this.ConnectInfo = oConnectInfo;

            this.mBSPort = this.ConnectInfo.GetStringSetting(InterfaceSettingIndex.COM);
            int speed = this.ConnectInfo.GetIntSetting(InterfaceSettingIndex.BaudRate, int.MinValue);

            this.ProtocolLayer = new SerialPortProtocolConnector(this.mBSPort, speed, Parity.Even, StopBits.One);

            this.bll = new MBusSerial(this.ProtocolLayer);

            this.bll.Sleep = oConnectInfo.GetIntSetting(InterfaceSettingIndex.SleepTime, int.MinValue);

            int ReceiveTimeout = this.ConnectInfo.GetIntSetting(InterfaceSettingIndex.ReceiveTimeout, int.MinValue);
            if (ReceiveTimeout != int.MinValue) {
                this.bll.ReceiveTimeout = ReceiveTimeout;
            }
            return this.bll.Connect();
        }

        /// <summary>
        /// Returns OK when no link was ever created.
        /// </summary>
        public ResultInfo Disconnect() {
            if (this.bll == null) {
                return ResultInfo.OK;
            } else {
                return this.bll.Disconnect();
            }
        }

        public Boolean IsConnected {
            get {
                return (this.bll != null) && (this.bll.IsOpen);
            }
        }

        /// <summary>
        /// Rebuilds only a closed link, by disconnecting and connecting again with the stored
        /// ConnectInfo. Both results are merged, and an exception becomes part of the result
        /// instead of propagating.
        /// </summary>
        public ResultInfo ReConnect() {
            ResultInfo ri = null;
            try {
                if (!this.IsConnected) {
                    LogMfc.Debug("MBus ReConnect MBus-Connection Line: " + this.ConnectInfo.DetailName);
                    ri = ResultInfo.Add(ri, this.Disconnect());
                    ri = ResultInfo.Add(ri, this.Connect(this.ConnectInfo));
                } else {
                    ri = ResultInfo.OK;
                }
            } catch (Exception ex) {
                ri = ResultInfo.Add(ri, new ResultInfo(ex, new[] { "MBus ReConnect MBus-Connection Line: " + this.mBSPort.ToString() }));
            }

            return ri;
        }

        public CommunicationInterface ConnectInfo {
            get {
                return this.ConnectInfo_;
            }
            set {
                this.ConnectInfo_ = value;
            }
        }

        /// <summary>
        /// Tests the settings by reconnecting with them, so on success the object stays connected
        /// with oConnectInfo as its ConnectInfo. Null settings give a CantConnect result without
        /// touching the link.
        /// </summary>
        public ResultInfo CanConnect(CommunicationInterface oConnectInfo) {

            ResultInfo ri = ResultInfo.OK;
            try {
                if (oConnectInfo != null) {
                    //Nur so bekomme ich einen Neuaufbau der Verbindung.
                    ri = ResultInfo.Add(ri, this.Disconnect());
                    ri = ResultInfo.Add(ri, this.Connect(oConnectInfo));
                } else {
                    ri = new ResultInfo(SystemMessageId.CantConnect, new String[] { "IP_and_Port" }, true);
                }
            } catch (Exception ex) {
                ri = ResultInfo.Add(ri, new ResultInfo(ex, new[] { "GPRS - Can NOT Connect to " + oConnectInfo.DetailName }));
            }
            return ri;
        }

        /// <summary>
        /// Modules need no setup or teardown here, so both calls return OK.
        /// </summary>
        public ResultInfo InitializeModul(AnyModulMfc modul) {
            return ResultInfo.OK;
        }

        public ResultInfo UnInitializeModul(AnyModulMfc modul) {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Uses the port's Current connector.
        /// </summary>
        public ResultInfo SetPortValue(BasicPortBaseMfc port) {
            return this.SetPortValue(port, port.Current);
        }

        /// <summary>
        /// For an M-Bus port, setting a value means sending an application reset without subcode to
        /// "M" followed by the module address; the connector argument is not used. Exceptions are
        /// logged and returned as a result.
        /// </summary>
        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector) {

            ResultInfo ri;
            try {
                if (port.Modul == null) {
                    ri = new ResultInfo(SystemMessageId.ComPortMissing, new[] { "MBus-Adapter" }, true);
                } else {

                    ri = ResultInfo.OK;
                    if (port.PortType == PortTypes.MBus) {

                        this.ApplicationReset("M" + port.Modul.Address.ToString(), port.Trace);
                        ri = ResultInfo.OK;
                    } else {
                        ri = new ResultInfo(SystemMessageId.InvalidPortType, new string[] { port.PortType.ToString() }, true);
                    }
                }
            } catch (Exception ex) {
                LogMfc.DebugExc("Error in CPU-" + port.MAddress.ToString() + " SetPortValue", ex);
                ri = new ResultInfo(ex, new string[] { "Error while Setting the Port" });
            }

            return ri;
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port) {
            return this.GetPortValue(port, port.Current);
        }

        /// <summary>
        /// Connects on demand, then reads the meter once per configured C-field and writes value i
        /// to MultiInputs[i] for each index present in both arrays. A later C-field overwrites
        /// inputs that an earlier one set. port.Current receives 100 when some read returned values
        /// and the merged result still allows continuing; otherwise, and after an exception, it
        /// receives 0.
        /// </summary>
        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector) {

            if (!this.IsOpen) {
                this.Connect();
            }

            if (!this.IsOpen) {
                return new ResultInfo(SystemMessageId.ComPortMissing, new[] { "MBus-Adapter" }, true);
            }

            if (port.Modul == null) {
                return new ResultInfo(SystemMessageId.ComPortMissing, new[] { "MBus-Adapter" }, true);
            }

            ResultInfo ri = ResultInfo.OK;
            try {
                if (port.PortType == PortTypes.MBus) {

                    int port_addr;

                    MBusPortMfc mPort = (MBusPortMfc) port;
                    MBusPortConfig mConfig = mPort.Config;

                    CFields[] cfields = mPort.Config.GetCFields();
                    bool iHasValues = false;
                    for (int i = 0; i < cfields.Length; i++) {

                        // Zero entries in the C-field list are skipped.
                        if (cfields[i] == 0x00) continue;

                        CFields cf = cfields[i];
                        MBusMeterData Test = this.ReadMeter(mPort, cf);

                        if (Test.MeterValues != null && Test.MeterValues.Length > 0) {
                            iHasValues = true;
                            for (port_addr = 0; port_addr < mPort.MultiInputs.Length; port_addr++) {
                                if (mPort.MultiInputs[port_addr] != null && port_addr < Test.MeterValues.Length) {
                                    // ri is threaded through each call, so once a result demands
                                    // stopping, l_SetValue marks every remaining input as not sent
                                    // instead of writing it.
                                    ri = this.l_SetValue(mPort.MultiInputs[port_addr], Test.MeterValues[port_addr], ri, port.ReadBeforeWrite);
                                }
                            }
                        }
                    }

                    if (ri.CanContinue & iHasValues) {
                        this.l_SetValue(port.Current, 100, ri, port.ReadBeforeWrite);
                    } else {
                        this.l_SetValue(port.Current, 0, ri, port.ReadBeforeWrite);
                    }

                } else {
                    ri = new ResultInfo(SystemMessageId.InvalidPortType, new string[] { port.PortType.ToString() }, true);
                }
            } catch (Exception ex) {

                this.l_SetValue(port.Current, 0.0, ri, port.ReadBeforeWrite);

                ri = ResultInfo.Add(ri, new ResultInfo(ex, new string[] { "Error while Getting the Ports Value" }));
            }

            if (port.Trace) {
                port.SendCurrentPortValueMessage(port.Current.Value.ToString());
            }
            return ri;
        }
        #endregion

        /// <summary>
        /// setzt einen MBus-Wert
        /// </summary>
        private ResultInfo l_SetValue(PortConnector connector, Double iValue, ResultInfo ri, bool iStoreInPort) {

            // A result that must stop marks the connector with NotSended and skips scaling and
            // range checks.
            if (ri.MustStop) {
                connector.SetValueFromPin((DoubleN) NullReasons.NotSended, iStoreInPort);
                return ri;
            }

            // Scaling divides the raw value before the range check, so Min and Max are in scaled
            // units; e.g. 1500 with Scale 10 becomes 150.
            if (connector.CanScale) {
                if (connector.Scale != 1) {
                    iValue = iValue / connector.Scale;
                }
            }

            // Out-of-range values are stored as IllegalPortValue and add a ValueOutOfRange entry
            // to the returned result; values equal to Min or Max count as in range.
            if (iValue < connector.Min || iValue > connector.Max) {
                connector.SetValueFromPin((DoubleN) NullReasons.IllegalPortValue, iStoreInPort);
                ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ValueOutOfRange, new[] { iValue.ToString(), connector.Port.GetModulInfo() }, true));
            } else {
                connector.SetValueFromPin(iValue, iStoreInPort);
            }

            return ri;
        }


        #region Schema

        #region IComPortMfc Members

        /// <summary>
        /// No schema setup is needed, so this returns OK.
        /// </summary>
        public ResultInfo Initialize(SchemaMfc schema) {
            return ResultInfo.OK;
        }

        #endregion

        #endregion


        #region Module addressing
        // The bus has no addressable modules to query, readdress or reset.

        public ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress)
        {
            throw new NotSupportedException();
        }

        public ResultInfo ResetModul(ulong iAddress)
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

        #endregion

        // Meters have no port configuration or mode to write or read.

        public ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

        public ResultInfo GetPortConfig(BasicPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

        public ResultInfo SetPortMode(KombiPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

        public ResultInfo GetPortMode(KombiPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

    }
}
