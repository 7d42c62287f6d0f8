/*
 * Holds one M-Bus variable data response together with its records. Parse checks the CI byte and
 * accepts only 0x72. It then reads the fixed long header and splits the rest of the buffer into
 * VariableDataBlock objects until the buffer ends, an 0x2F filler appears or a
 * manufacturer-specific DIF is seen. The blocks are stored undecoded, so each block's own Parse
 * must run before its values are read. Append merges the blocks of later frames into this object.
 * Parse and Append need an instance from the address-only constructor, the one that allocates the
 * meter ID buffer and the block list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Communication.MBus
{

    public class VariableDataResponse
    {

        /// <summary>
        /// parseDataRecords and Append fill this list, and only the single-argument constructor
        /// creates it.
        /// </summary>
        private List<VariableDataBlock> variableDataBlockList;


        private byte _address;
        /// <summary>
        /// Holds four ID bytes in frame order; GetMeterIDString reverses them, so the last byte is
        /// printed first.
        /// </summary>
        private byte[] _meterId;
        private short _manufacturerID;
        private byte _version;
        private byte _deviceType;
        private byte _accessNumber;
        private byte _status;
        private byte[] _manufacturerData;
        /// <summary>
        /// This is set when a 0x1F DIF ends the records of the last parsed frame, and Append copies
        /// it from the frame being merged.
        /// </summary>
        private bool _readMoreDataRecords;

        /// <summary>
        /// This constructor leaves the block list null and sets no manufacturer data.
        /// </summary>
        public VariableDataResponse(byte address,
            byte[] meterID,
            short manufacturerID,
            byte version,
            byte deviceType,
            byte accessNumber,
            byte status)
        {
            SetAddress(address);
            SetMeterID(meterID);
            SetManufacturerID(manufacturerID);
            SetVersion(version);
            SetDeviceType(deviceType);
            SetAccessNumber(accessNumber);
            SetStatus(status);
        }

        /// <summary>
        /// Header fields other than the address stay zero until Parse reads them, writing the ID
        /// into the 4-byte array allocated here.
        /// </summary>
        public VariableDataResponse(byte address)
        {
            SetAddress(address);
            SetMeterID(new byte[4]);
            variableDataBlockList = new List<VariableDataBlock>();
        }

        public byte Address { get { return _address; } }
        private void SetAddress(byte b)
        {
            _address = b;
        }
        public byte[] MeterID { get { return _meterId; } }
        private void SetMeterID(byte[] b)
        {
            _meterId = b;
        }

        public short ManufacturerID { get { return _manufacturerID; } }
        private void SetManufacturerID(short b)
        {
            _manufacturerID = b;
        }

        public byte Version { get { return _version; } }
        private void SetVersion(byte b)
        {
            _version = b;
        }

        public byte DeviceType { get { return _deviceType; } }
        private void SetDeviceType(byte b)
        {
            _deviceType = b;
        }

        public byte AccessNumber { get { return _accessNumber; } }
        private void SetAccessNumber(byte b)
        {
            _accessNumber = b;
        }

        public byte Status { get { return _status; } }
        private void SetStatus(byte b)
        {
            _status = b;
        }

        public byte[] ManufacturerData { get { return _manufacturerData; } }
        private void SetManufacturerData(byte[] b)
        {
            _manufacturerData = b;
        }

        public bool ReadMoreDataRecords { get { return _readMoreDataRecords; } }
        private void SetReadMoreDataRecords(bool b)
        {
            _readMoreDataRecords = b;
        }

    

        public string GetMeterIDString() {
            return Util.ComposeHexStringFromByteArray(MeterID);
        }

        /// <summary>
        /// Decodes the packed manufacturer field into three letters via Util.VendorID.
        /// </summary>
        public string GetManufacturerIDString()
        {
            return Util.VendorID(ManufacturerID);
        }

        public short GetManufacturerID()
        {
            return ManufacturerID;
        }

        public byte GetVersion()
        {
            return Version;
        }

        public byte GetDeviceType()
        {
            return DeviceType;
        }

        /// <summary>
        /// The blocks of nextRes are appended after the current ones as the same objects. Its
        /// more-records flag replaces this one's, so after a chain of frames the flag reflects the
        /// last one.
        /// </summary>
        public void Append( VariableDataResponse nextRes) {
            this.variableDataBlockList.AddRange(nextRes.variableDataBlockList);
            this.SetReadMoreDataRecords(nextRes.ReadMoreDataRecords);
        }

        /// <summary>
        /// Each call returns a new array, but the blocks in it are the same objects held in the
        /// list.
        /// </summary>
        public VariableDataBlock[] GetVariableDataBlocks()
        {
            return variableDataBlockList.ToArray();
        }

        
        /// <summary>
        /// Reads the fixed part of a long header in order: 4 ID bytes, the manufacturer short,
        /// version, device type, access number and status. It ends with a signature short that is
        /// read and dropped.
        /// </summary>
        private void parseHeader(ByteBuffer buf)
        {
            MeterID[0] = buf.Get();
            MeterID[1] = buf.Get();
            MeterID[2] = buf.Get();
            MeterID[3] = buf.Get();
            SetManufacturerID(buf.GetShort());
            SetVersion(buf.Get());
            SetDeviceType(buf.Get());
            SetAccessNumber(buf.Get());
            SetStatus(buf.Get());
            buf.GetShort(); // signature
            }

        /// <summary>
        /// The block output calls each block's guarded getters, so an unparsed block throws, and
        /// the catch appends the error after the text built so far.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Content of VariableDataResponse:\n");
            try
            {
                sb.Append("Meter ID: ");
                sb.Append(GetMeterIDString());
                sb.Append('\n');
                sb.Append("Address:");
                sb.Append(this.Address);
                sb.Append('\n');
                sb.Append("ManufacturerID:");
                sb.Append(GetManufacturerIDString());
                sb.Append('\n');
                sb.Append("Meter ID: ");
                sb.Append(GetMeterIDString());
                sb.Append('\n');
                sb.Append("Version: ");
                sb.Append(GetVersion());
                sb.Append('\n');
                sb.Append("AccessNumber: ");
                sb.Append(this.AccessNumber);
                sb.Append('\n');
                sb.Append("variableDataBlocks:");
                sb.Append('\n');
                VariableDataBlock[] vdbs = GetVariableDataBlocks();
                for (int i = 0; i < vdbs.Length; i++)
                {
                    sb.Append("Block ");
                    sb.Append(i + 1);
                    sb.Append(':');
                    sb.Append('\n');
                    vdbs[i].ToString(sb);
                }
                sb.Append('\n');
                return sb.ToString();
            }
            catch (Exception e)
            {
                sb.Append("Error decoding:");
                sb.Append(LogMfc.GetExceptionInfo("Error in ToString", e));
            }
            return sb.ToString();
        }

        /**
         * Parse any number of data records according to M-Bus specification beginning with DIF byte.
         * @param b buffer containing the data records (plus manufacturer data)
         * @throws IOException
         */
        private void parseDataRecords(ByteBuffer b)
        {
            // The flag is reset at the start so it reflects only the records in this buffer.
            SetReadMoreDataRecords(false);
            int j;
            // The array has room for the DIF plus up to 10 DIFEs. A longer extension chain
            // overruns it, and the exception leaves through Parse as an IOException; the same
            // holds for VIFRaw.
            byte[] DIFRaw = new byte[11];     //Data Information Field and Block(longest allowed)
            int i;
            int l;
            int k;
            int p;
            int length;
            byte[] VIFRaw = new byte[11];     //Value Information Field and Block (longest)
            // Declared outside the loop, so it keeps the last LVAR read. Every later block is
            // constructed with that value, which VariableDataBlock reads only for code 0x0D.
            int lvar = -1;
            while (b.Position() < b.Length())
            {
                DIFRaw[0] = b.Get();
                long position = b.Position();
                // Masking out bit 4 matches both 0x0F and 0x1F. In either case the remaining bytes
                // are copied whole as manufacturer data and parsing stops. 0x1F additionally
                // signals that more records follow in another frame.
                if ((DIFRaw[0] & 0xef) == 0x0f)
                {
                    if (DIFRaw[0] == ((byte)0x1F))
                    {
                        SetReadMoreDataRecords(true);
                    }
                    int manufacturerDataLength = b.Length() - (int)b.Position();
                    SetManufacturerData(new byte[manufacturerDataLength]);
                    for (k = 0; k < manufacturerDataLength; k++)
                    {
                        ManufacturerData[k] = b.Get();
                    }
                    return;
                }
                // 0x2F is a filler byte; it leaves the loop, and any bytes after it are not
                // examined.
                if (DIFRaw[0] == ((byte)0x2f))
                {
                    break;
                }
                byte dataFieldCode = (byte)(DIFRaw[0] & 0x0f);
                j = 1;
                // DIFEs are read while the previous byte has bit 7 set, so j ends as the DIB
                // length.
                while ((DIFRaw[j - 1] & 0x80) == 0x80) //extension bit set
                {
                    DIFRaw[j] = b.Get();
                    j++;
                }
                p = 0;
                // At least one VIF byte is always read, then VIFEs while bit 7 is set, so p ends
                // as the VIB length.
                do
                {
                    VIFRaw[p] = b.Get();
                    p++;
                } while ((VIFRaw[p - 1] & 0x80) == 0x80);
                // Maps the data field code to the number of value bytes; codes 0x00 and 0x08 carry
                // none. Code 0x0F in any DIF not caught above, such as 0x8F, ends in default.
                switch (dataFieldCode)
                {
                    case 0x00:
                        length = 0;
                        break;        //no data
                    case 0x01:
                        length = 1;
                        break;        //B1_Int
                    case 0x02:
                        length = 2;
                        break;        //B2_Int
                    case 0x03:
                        length = 3;
                        break;        //B3_Int
                    case 0x04:
                        length = 4;
                        break;        //B4_Int
                    case 0x05:
                        length = 4;
                        break;        //B4_Real
                    case 0x06:
                        length = 6;
                        break;        //B6_Int
                    case 0x07:
                        length = 8;
                        break;        //B8_Int
                    case 0x08:
                        length = 0;
                        break;        //Selection for Readout
                    case 0x09:
                        length = 1;
                        break;        //2 Digit
                    case 0x0A:
                        length = 2;
                        break;        //4 Digit
                    case 0x0B:
                        length = 3;
                        break;        //6 Digit
                    case 0x0C:
                        length = 4;
                        break;        //8 Digit
                    case 0x0D:
                        {
                            // The LVAR byte follows the VIB and decides the length. Below 0xC0 it
                            // is the ASCII byte count. Ranges 0xC0-0xC9 and 0xD0-0xD9 give two
                            // bytes per step, so 0xC3 gives 6. Range 0xE0-0xEF gives lvar - 0xE0
                            // bytes, 0xF8 gives 4, and anything else throws.
                            lvar = 255 & b.Get();
                            if (lvar < 0xC0)
                            {
                                //ASCII Data no conversion
                                length = lvar;
                            }
                            else if ((lvar >= 0xC0) && (lvar <= 0xC9))
                            {
                                length = 2 * (lvar - 0xC0);
                            }
                            else if ((lvar >= 0xD0) && (lvar <= 0xD9))
                            {
                                length = 2 * (lvar - 0xD0);
                            }
                            else if ((lvar >= 0xE0) && (lvar <= 0xEF))
                            {
                                length = lvar - 0xE0;
                            }
                            else if (lvar == 248)
                            {
                                //Floating Point
                                length = 4;
                            }
                            else
                            {
                                throw new IOException("Readout selection," + lvar + "not recognized at position: " + (b.Position() - 1));
                            }
                            break;
                        }
                    case 0x0E:
                        length = 6;
                        break;    //12 Digit
                    default:
                        throw new IOException("DataFieldCoding: " + dataFieldCode + " not recognized at bytes" + position);
                }
                // These copies trim the fixed buffers to the lengths found. The value bytes are
                // then read directly from the buffer, reusing p as the index.
                byte[] dib = new byte[j];
                byte[] vib = new byte[p];
                byte[] data = new byte[length];
                for (i = 0; i < j; i++)
                {
                    dib[i] = DIFRaw[i];
                }
                for (l = 0; l < p; l++)
                {
                    vib[l] = VIFRaw[l];
                }
                for (p = 0; p < length; p++)
                {
                    data[p] = b.Get();
                }
                // Each record becomes one block, with no decoding done yet.
                this.variableDataBlockList.Add(new VariableDataBlock(dib, vib, data, lvar));
            }
        }


        public void Parse(ByteBuffer buf)
        {
            try
            {
                // The first byte is the CI field, which chooses the header layout.
                byte b = buf.Get();
                switch (b)
                {
                    // 0x72 is the long header: fixed header bytes first, then data records to the
                    // end of the buffer.
                    case (byte)0x72:
                        //long header
                        parseHeader(buf);
                        parseDataRecords(buf);
                        break;
                    case (byte)0x7a:
                        throw new IOException("Header 'short' not handled.");
                    // 0xA0-0xB7 get their own message, and every other value is rejected as well.
                    default:
                        // manufacturer specific
                        if (b >= 0xa0 && b <= 0xb7)
                            throw new IOException("Manufacturer specific header not handled.");
                        throw new IOException("First byte for data set not effective: " + b);
                }
            }
            catch (Exception e)
            {
                // Every failure, including index and format errors, is rethrown as an IOException
                // carrying only the message, without the original exception or its stack trace.
                throw new IOException(e.Message);
            }
        }

    }
}
