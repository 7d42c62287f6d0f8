/*
 * Implements the M-Bus link layer over an IProtocolConnector. It builds short (0x10) and long
 * (0x68) frames with their checksums in BlockOut and writes them. It reads one reply into BlockIn
 * and turns it into an LPDU, which GetLPDU returns. ReceiveMessage replaces that LPDU on each
 * call, so callers take it after a successful receive and before the next one. Sleep and
 * ReceiveTimeout are public fields that the owner sets after construction.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Communication.MBus {
    public class MBusSerial {

        /// <summary>
        /// 300 bytes hold the longest frame: a length byte of 255 gives 255 + 6 = 261 bytes.
        /// </summary>
        private Byte[] BlockIn = new Byte[300];
        /// <summary>
        /// SendLongMessage writes length + 9 bytes; because the L byte is length + 3, at most 252
        /// data bytes fit, giving 261 bytes.
        /// </summary>
        private Byte[] BlockOut = new Byte[300];

        private LPDU lpdu_;
        private bool Trace_;

        /// <summary>
        /// The connector's trace flag starts as false here, because Trace_ has not been set yet.
        /// </summary>
        public MBusSerial(IProtocolConnector connector) {
            this.ProtocolLayer = connector;
            this.ProtocolLayer.Trace = this.Trace_;
        }

        private IProtocolConnector ProtocolLayer;

        public Boolean Trace {
            get {
                return this.Trace_;
            }
            set {
                this.Trace_ = value;
                if (this.ProtocolLayer != null) {
                    this.ProtocolLayer.Trace = value;
                }
            }
        }

        /// <summary>
        /// Connector exceptions are logged and returned as a ResultInfo instead of propagating.
        /// </summary>
        public ResultInfo Connect() {
            try {
                return this.ProtocolLayer.Connect();
            } catch (Exception ex) {
                LogMfc.Debug("Unexpected Execution in MBusSerial - Connect RuntimeError: " + ex.Message);
                return new ResultInfo(ex, "Unexpected Execution in MBusSerial - Connect");
            }
        }

        public ResultInfo Disconnect() {
            try {
                this.ProtocolLayer.Disconnect();
                return ResultInfo.OK;
            } catch (Exception ex) {
                LogMfc.Debug("Unexpected Execution in MBusSerial - Disconnect RuntimeError: " + ex.Message);
                return new ResultInfo(ex, "Unexpected Execution in MBusSerial - Disconnect");
            }
        }

        /// <summary>
        /// Reads one frame: it waits for a start byte, reads the rest according to the frame type,
        /// then builds and parses an LPDU from the first total bytes of BlockIn. A timeout on the
        /// start byte returns an error at once; other errors are merged into the returned
        /// ResultInfo.
        /// </summary>
        public ResultInfo ReceiveMessage(Boolean trace) {

            ResultInfo ri = ResultInfo.OK;
            Byte b;
            Int32 recvCount = 0, total = 0;
            Boolean msgOk;
            Byte len;

            try {
                this.lpdu_ = null;
                msgOk = true;

                while (msgOk) {
                    if (this.Trace | trace) {
                        LogMfc.Debug("\t Wait for anything...");
                    }

                    // A returned 0 is taken as a timeout.
                    b = this.ProtocolLayer.Wait4Any(LPDU.STARTZEICHEN, this.ReceiveTimeout);
                    if (b == 0) {
                        return ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Timeout waiting for any answer from com-port, timeout=" + this.ReceiveTimeout.ToString() }, true));
                    }

                    this.BlockIn[recvCount] = b;

                    switch (b) {

                        // Long frame: 0x68, L, L, 0x68, then L bytes of C, A, CI and data, a
                        // checksum and 0x16, so total is L + 6; e.g. L = 3 gives 9 bytes. A length
                        // below 3, unequal length bytes or a missing second 0x68 only log and
                        // leave msgOk true, so the loop waits for a new start byte.
                        case 0x68:
                            len = this.ProtocolLayer.ReadByte();
                            if (len < 3) {
                                LogMfc.Debug("Protocol error. Length is smaller than 3. (len=" + len.ToString("X"));
                                break;
                            }

                            recvCount++;
                            this.BlockIn[recvCount] = len;
                            b = this.ProtocolLayer.ReadByte();
                            if (b != len) {
                                LogMfc.Debug("Protocol error. Length is not equal to second length. (len=" + len.ToString("X") + " != len=" + b.ToString("X"));
                                break;
                            }

                            recvCount++;
                            this.BlockIn[recvCount] = b;

                            b = this.ProtocolLayer.ReadByte();
                            if (b != 0x68) {
                                LogMfc.Debug("Protocol error. First Byte missing. Got" + b.ToString("X"));
                                break;
                            }

                            recvCount++;
                            this.BlockIn[recvCount] = b;

                            // Cleared before the remaining read, so a failed ReadBytes still ends
                            // the loop, with an error added to ri.
                            msgOk = false;

                            Int32 max_length = (Int32) (len & 0xff);
                            total = max_length + 6;

                            // Reads the bytes after the four header bytes into BlockIn, starting
                            // at offset 4.
                            if (!this.ProtocolLayer.ReadBytes(this.BlockIn, 4, total - 4, this.ReceiveTimeout)) {
                                ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Can't read " + total + " bytes from com-port, timeout=" + this.ReceiveTimeout }, true));
                                break;
                            }
                            if (this.Trace | trace) {
                                LogMfc.Debug("\t got " + total + " bytes");
                            }
                            break;

                        // Short frame of fixed length 5 (start, C, A, checksum, stop); the four
                        // bytes after the start byte are read here.
                        case 0x10:
                            total = 5;
                            msgOk = false;
                            if (!this.ProtocolLayer.ReadBytes(this.BlockIn, 1, total - 1, this.ReceiveTimeout)) {
                                ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Can't read " + total + " bytes from com-port, timeout=" + this.ReceiveTimeout }, true));
                                break;
                            }

                            if (this.Trace | trace) {
                                LogMfc.Debug("\t got 0x16 SimpleChar");
                            }

                            break;

                        default:
                            // The single byte 0xE5 is a complete frame of length 1. Any other
                            // start byte adds an error but keeps waiting.
                            if (b == 0xE5) {
                                total = 1;
                                msgOk = false;
                                if (this.Trace | trace) {
                                    LogMfc.Debug("\t got 0xE5 as single phantom char");
                                }
                            } else
                                ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Unknown leading character from com-port = " + (b.ToString("X")) }, true));
                            break;
                    }
                }

                // The LPDU is built and parsed even when a read above failed; ri then already
                // carries that error.
                this.lpdu_ = new LPDU(ArrayExt.CopyFromByteArray(this.BlockIn, 0, total));

                String parse_ri = this.lpdu_.Parse();
                // A parse error string becomes a further error entry; LPDU_OK returns ri
                // unchanged.
                if (parse_ri == LPDU.LPDU_OK) {
                    return ri;
                }

                return ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { parse_ri }, true));

            } catch (Exception ex) {
                ri = ResultInfo.Add(ri, new ResultInfo(ex, "Unexpected Error."));
            }

            return ri;
        }

        public LPDU GetLPDU() {
            return this.lpdu_;
        }

        /// <summary>
        /// Builds the 5-byte frame 0x10, C, A, checksum, 0x16, where the checksum is the low byte
        /// of C + A; e.g. C 0x7B to address 5 gives 0x80. It waits Sleep/2 ms and discards pending
        /// input before writing, so stale bytes are not read as the answer. An IOException gives
        /// false.
        /// </summary>
        public bool SendShortMessage(int slaveAddr, int cmd, bool trace) {
            this.BlockOut[0] = (byte) 0x10;
            this.BlockOut[1] = (byte) cmd;
            this.BlockOut[2] = (byte) slaveAddr;
            this.BlockOut[3] = (byte) (cmd + slaveAddr);
            this.BlockOut[4] = (byte) 0x16;

            Thread.Sleep(this.Sleep / 2);

            if (this.Trace | trace) {
                LogMfc.Debug("\t Send short message: 0x" + cmd.ToString("X") + " to " + slaveAddr);
            }

            try {
                this.ProtocolLayer.DiscardBuffer();
                return this.ProtocolLayer.WriteBytes(this.BlockOut, 5);
            } catch (IOException) {
                return false;
            }
        }

        /// <summary>
        /// Builds 0x68, L, L, 0x68, C, A, CI, data, checksum, 0x16 with L = length + 3; for one
        /// data byte the frame is 10 bytes. data may be null only when length is 0.
        /// </summary>
        public bool SendLongMessage(Int32 slaveAddr, Int32 cmd, Int32 ci, Int32 length, Byte[] data, Boolean trace) {
            int i;
            Int32 checksum = 0;

            this.BlockOut[0] = 0x68;
            this.BlockOut[1] = (byte) (length + 3);
            this.BlockOut[2] = (byte) (length + 3);
            this.BlockOut[3] = 0x68;
            this.BlockOut[4] = (byte) cmd;
            this.BlockOut[5] = (byte) slaveAddr;
            this.BlockOut[6] = (byte) ci;

            for (i = 0; i < length; i++) {
                this.BlockOut[7 + i] = data[i];
            }
            for (Int32 k = 4; k < i + 7; k++) {
                checksum = checksum + this.BlockOut[k];
            }
            // The sum from C through the last data byte is cut to one byte by the cast, i.e. taken
            // modulo 256.
            this.BlockOut[i + 7] = (byte) checksum;
            this.BlockOut[i + 8] = 0x16;

            Thread.Sleep(this.Sleep / 2);

            if (this.Trace | trace) {
                LogMfc.Debug("\t Send long message: 0x" + this.BlockOut[0].ToString() + " " + this.BlockOut[1].ToString() + " " + this.BlockOut[2].ToString() + " " + this.BlockOut[3].ToString() + " " + this.BlockOut[4].ToString() + " " + this.BlockOut[5].ToString() + " " + this.BlockOut[6].ToString() + "... " + this.BlockOut[i + 7].ToString() + " " + this.BlockOut[i + 8].ToString());
            }

            try {
                this.ProtocolLayer.DiscardBuffer();
                return this.ProtocolLayer.WriteBytes(this.BlockOut, i + 9);
            } catch (IOException) {
                return false;
            }
        }

        public bool IsOpen {
            get {
                if (this.ProtocolLayer == null) {
                    return false;
                }

                return this.ProtocolLayer.IsOpen();

            }
        }

        /// <summary>
        /// Milliseconds passed to the connector's waits.
        /// </summary>
        public int ReceiveTimeout = 250;

        /// <summary>
        /// Also halved and waited before each send.
        /// </summary>
        public int Sleep = 250; // Sleep time between messages in MS

        /// <summary>
        /// Sends data with CI 0x51 and returns true when ReceiveMessage can continue and an LPDU
        /// exists; the send result itself is not checked.
        /// </summary>
        public Boolean MasterToSlaveDataSend(Int32 slaveAddr, Byte[] data, Boolean trace) {

            this.SendLongMessage(slaveAddr, 0x53, 0x51, data.Length, data, trace);
            if (this.ReceiveMessage(trace).CanContinue) {
                if (this.GetLPDU() != null) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Selects a meter with CI 0x52 sent to address 0xFD. The 32-bit id is written most
        /// significant byte first, e.g. 0x12345678 becomes 12 34 56 78. It is followed by manuf
        /// high byte, manuf low byte, version and medium. The result is true only when a
        /// single-character reply parses.
        /// </summary>
        public Boolean SelectComponent(Int32 id, UInt16 manuf, Byte version, Byte medium, Boolean trace) {

            Byte[] data = new Byte[8];
            for (Int32 i = 0; i < 4; i++) {
                Int32 shift = 8 * i;
                data[3 - i] = (byte) ((id & (0xFF << shift)) >> shift);
            }
            data[4] = (byte) (manuf / 256);
            data[5] = (byte) (manuf % 256);
            data[6] = version;
            data[7] = medium;

            this.SendLongMessage(0xFD, 0x53, 0x52, 8, data, trace);
            if (this.ReceiveMessage(trace).CanContinue) {
                LPDU lpdu = this.GetLPDU();
                if (lpdu != null) {
                    if (lpdu.Parse() == LPDU.LPDU_OK) {
                        if (lpdu.GetMsgType() == LPDU.MSG_TYPE.SIMPLE_CHAR) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
