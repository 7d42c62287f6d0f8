/*
 * Decodes one M-Bus data record from the three byte arrays the response parser cut out of a frame:
 * the data information block, the value information block and the raw value bytes. Parse must run
 * first, because until it does the decoded getters and ToString throw. Parse reads function,
 * storage number, tariff and device unit from the DIB. It then walks the bits of the first VIB
 * byte, or of the byte after an 0xFD extension, to pick a description, unit and decimal exponent,
 * and finally decodes the value bytes according to the DIF data field code. The raw value lands in
 * Data, and saveOutputData turns it into the scaled text kept in OutputData.
 */
using System;
using System.Text;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports.Logic;

namespace Lorralor.Assemble.Model.Communication.MBus
{
    public class VariableDataBlock
    {
        private byte[] DIB;
        private byte[] VIB;
        private byte[] _mData;
        /// <summary>
        /// Holds the LVAR byte handed in by the response parser. Parse reads it only for data field
        /// code 0x0D, where values below 192 mean ASCII text.
        /// </summary>
        private int _dataField;
        private bool _isDataCalculated;
        /// <summary>
        /// Holds the raw decoded value, whose boxed type depends on the data field code: byte,
        /// short, int, long, string or BCD. For Date and DateTime records it is a day count
        /// instead.
        /// </summary>
        public object Data;
        public string OutputData;

        private FunctionFields _functionField;
        private byte _dataFormat;      //值得类型的标志
        private long _storageNumber;
        private int _tariff;
        private short _deviceUnit;
        private EnergyTypes                _description;
        /// <summary>
        /// Holds a signed decimal exponent in a byte through two's-complement wrap-around. An
        /// exponent of -3 is stored as 253, and saveOutputData maps values of 128 and above back by
        /// subtracting 256.
        /// </summary>
        private byte _scaler;
        /// <summary>
        /// Only VIF branches that also assign a scaler set this. When it is false, OutputData is
        /// the plain text of Data with no scaling.
        /// </summary>
        private bool _hasNumericValue;
        private Units _unit;

        /// <summary>
        /// The arrays are stored by reference and nothing is decoded here. Parse must be called
        /// before the decoded getters or ToString can be used.
        /// </summary>
        public VariableDataBlock(byte[] dib, byte[] vib, byte[] data, int lvar)
        {
            DIB = dib;
            VIB = vib;
            _dataField = lvar;
            _mData = data;
            this._isDataCalculated = false;
            this._hasNumericValue = false;
        }

        /// <summary>
        /// Calls the guarded getters, so before Parse this throws at GetDescription, before
        /// anything has been appended to sb.
        /// </summary>
        public void ToString(StringBuilder sb)
        {
            sb.Append(GetDescription());
            sb.Append(' ');
            sb.Append(GetFunctionField());
            sb.Append("    ");
            sb.Append(GetData());
            sb.Append(' ');
            sb.Append(GetUnit());
            sb.Append('\n');
            sb.Append("DIB:");
            sb.Append(Util.ComposeHexStringFromByteArray(GetDIB()));
            sb.Append(" VIB:");
            sb.Append(Util.ComposeHexStringFromByteArray(GetVIB()));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                this.ToString(sb);
            }
            catch (Exception e)
            {
                // A block that was not parsed yields the exception text from
                // LogMfc.GetExceptionInfo instead of its values.
                sb.Append(LogMfc.GetExceptionInfo("Error in ToString", e));
            }
            return sb.ToString();
        }

        public byte[] GetDIB()
        {
            return DIB;
        }

        public byte[] GetVIB()
        {
            return VIB;
        }


        public byte[] GetDataBytes()
        {
            return _mData;
        }

        /**
         * Return user reading.
         * @return user reading.
         */
        public string GetData()
        {
            // Every decoded getter below repeats this guard, so reading a field before Parse
            // throws instead of returning defaults.
            if (!this._isDataCalculated)
            {
                throw new Exception("Data is not parsed yet");
            }
            return this.OutputData;
        }

        public FunctionFields GetFunctionField()
        {
            if (!this._isDataCalculated)
            {
                throw new Exception("Data is not parsed yet");
            }
            return this._functionField;
        }

        public byte GetDataField()
        {
            if (!this._isDataCalculated)
            {
                throw new Exception("Data is not parsed yet");
            }
            return this._dataFormat;
        }

        public long GetStorageNumber()
        {
            if (!this._isDataCalculated)
            {
                throw new Exception("Data is not parsed yet");
            }
            return this._storageNumber;
        }

        public int GetTariff()
        {
            if (!this._isDataCalculated)
            {
                throw new Exception("Data is not parsed yet");
            }
            return this._tariff;
        }

        public short GetDeviceUnit()
        {
            if (!this._isDataCalculated)
            {
                throw new Exception("Data is not parsed yet");
            }
            return this._deviceUnit;
        }

        public EnergyTypes GetDescription()
        {
            if (!this._isDataCalculated)
            {
                throw new Exception("Data is not parsed yet");
            }
            return this._description;
        }

        public byte GetScaler()
        {
            if (!this._isDataCalculated)
            {
                throw new Exception("Data is not parsed yet");
            }
            return this._scaler;
        }

        public Units GetUnit()
        {
            if (!this._isDataCalculated)
            {
                throw new Exception("Data is not parsed yet");
            }
            return this._unit;
        }

        /**
         * Parse the stored data
         */
        public string Parse(Boolean debug)
        {
            // The flag is cleared at entry and set again only at the end, after the value bytes
            // were decoded or the decoding error was logged.
            this._isDataCalculated = false;
            int i, j;
            DateTime date;
            int year;
            bool hasTimeInformation = false;
            bool hasDateInformation = false;

            // Bits 4 and 5 of the DIF give the function: 0 actual, 1 maximum, 2 minimum, 3 error.
            // All four values are covered.
            switch ((DIB[0] & 0x30) >> 4)
            {
                case 0x00:
                    this._functionField = FunctionFields.Actual;
                    break;
                case 0x01:
                    this._functionField = FunctionFields.Maximum;
                    break;
                case 0x02:
                    this._functionField = FunctionFields.Minimum;
                    break;
                case 0x03:
                    this._functionField = FunctionFields.Error;
                    break;
            }

            // The low nibble is the data field code that selects the value decoding further down.
            // It is the same code the response parser used to size _mData.
            this._dataFormat = (byte)(DIB[0] & 0x0f);
            // DIF bit 6 is the least significant storage number bit, and the DIFEs add higher bits
            // starting at bit 1.
            this._storageNumber = (DIB[0] & 0x40) >> 6;
            this._deviceUnit = 0;
            this._tariff = 0;
            // Each DIFE at index i contributes three things: bit 6 to device unit bit i-1, bits
            // 4-5 to tariff bits from 2(i-1), and its low nibble to the storage number from bit
            // 4(i-1)+1. For example, DIF 0xC4 with DIFE 0x11 gives storage 1 + (1 << 1) = 3,
            // tariff 1 and device unit 0.
            for (i = 1; i < DIB.Length; i++)
            {
                _deviceUnit += (short)((((DIB[i] & 0x40) >> 6) << (i - 1)));
                _tariff += (((DIB[i] & 0x30) >> 4) << ((i - 1) * 2));
                _storageNumber += ((DIB[i] & 0x0f) << ((i - 1) * 4 + 1));
            }


            // Branches without a scaler, such as runtime, date or the 0xFD version codes, leave it
            // at 0.
            this._scaler = 0;

            // With bit 7 clear, the first VIB byte is a primary VIF, decoded by testing its bits
            // from 0x40 downward. The low bits that remain are either the exponent offset or a
            // unit selector.
            if ((VIB[0] & 0x80) == 0x00)
            {
                if ((VIB[0] & 0x40) == 0x00)
                {
                    if ((VIB[0] & 0x20) == 0x00)
                    {
                        if ((VIB[0] & 0x10) == 0x00)
                        {
                            if ((VIB[0] & 0x08) == 0x00)
                            {
                                this._description = EnergyTypes.Energy;
                                // Energy in Wh uses the low three bits minus 3, so VIF 0x03 is 1
                                // Wh per count and VIF 0x06 is 10^3 Wh per count.
                                _scaler = (byte)((VIB[0] & 0x07) - 3);
                                this._hasNumericValue = true;
                                this._unit = Units.WATT_HOUR;
                            }
                            else
                            {
                                this._description = EnergyTypes.Energy;
                                _scaler = (byte)((VIB[0] & 0x07));
                                this._hasNumericValue = true;
                                this._unit = Units.JOULE;
                            }
                        }
                        else
                        {
                            if ((VIB[0] & 0x08) == 0x00)
                            {
                                this._description = EnergyTypes.Volume;
                                // Volume in m³ subtracts 6, so VIF 0x13 gives 3 - 6 = -3, stored
                                // as 253, which is 0.001 m³ per count.
                                _scaler = (byte)((VIB[0] & 0x07) - 6);
                                this._hasNumericValue = true;
                                this._unit = Units.CUBIC_METRE;
                            }
                            else
                            {
                                this._description = EnergyTypes.Mass;
                                _scaler = (byte)((VIB[0] & 0x07) - 3);
                                this._hasNumericValue = true;
                                this._unit = Units.KILOGRAM;
                            }
                        }
                    }
                    else
                    {
                        if ((VIB[0] & 0x10) == 0x00)
                        {
                            if ((VIB[0] & 0x08) == 0x00)
                            {
                                // Both on time and operating time map to Runtime. No scaler is
                                // set, so the value is reported unscaled in the unit picked by the
                                // two low bits: 00 seconds, 01 minutes, 10 hours, 11 days.
                                if ((VIB[0] & 0x04) == 0x00)
                                {
                                    this._description = EnergyTypes.Runtime;    // On time
                                }
                                else
                                {
                                    this._description = EnergyTypes.Runtime;    // Operating time
                                }
                                if ((VIB[0] & 0x02) == 0x00)
                                {
                                    if ((VIB[0] & 0x01) == 0x00)
                                    {
                                        this._unit = Units.SECOND;
                                    }
                                    else
                                    {
                                        this._unit = Units.MIN;
                                    }
                                }
                                else
                                {
                                    if ((VIB[0] & 0x01) == 0x00)
                                    {
                                        this._unit = Units.HOUR;
                                    }
                                    else
                                    {
                                        this._unit = Units.DAY;
                                    }
                                }
                            }
                            else
                            {
                                this._description = EnergyTypes.Power;
                                _scaler = (byte)((VIB[0] & 0x07) - 3);
                                this._hasNumericValue = true;
                                this._unit = Units.WATT;
                            }
                        }
                        else
                        {
                            if ((VIB[0] & 0x08) == 0x00)
                            {
                                this._description = EnergyTypes.Power;
                                _scaler = (byte)((VIB[0] & 0x07));
                                this._hasNumericValue = true;
                                this._unit = Units.JOULE_PER_HOUR;
                            }
                            else
                            {
                                this._description = EnergyTypes.VolumeFlow;
                                _scaler = (byte)((VIB[0] & 0x07) - 6);
                                this._hasNumericValue = true;
                                this._unit = Units.CUBIC_METRE_PER_HOUR;
                            }
                        }
                    }
                }
                else
                {
                    if ((VIB[0] & 0x20) == 0x00)
                    {
                        if ((VIB[0] & 0x10) == 0x00)
                        {
                            if ((VIB[0] & 0x08) == 0x00)
                            {
                                // External volume flow per minute and per second use offsets of 7
                                // and 9 on the three low bits.
                                this._description = EnergyTypes.VolumeFlowExternal;
                                _scaler = (byte)((VIB[0] & 0x07) - 7);
                                this._hasNumericValue = true;
                                this._unit = Units.CUBIC_METRE_PER_MINUTE;
                            }
                            else
                            {
                                this._description = EnergyTypes.VolumeFlowExternal;
                                _scaler = (byte)((VIB[0] & 0x07) - 9);
                                this._hasNumericValue = true;
                                this._unit = Units.CUBIC_METRE_PER_SECOND;
                            }
                        }
                        else
                        {
                            if ((VIB[0] & 0x08) == 0x00)
                            {
                                this._description = EnergyTypes.MassFlow;
                                _scaler = (byte)((VIB[0] & 0x07) - 3);
                                this._hasNumericValue = true;
                                this._unit = Units.KILOGRAM_PER_HOUR;
                            }
                            else if ((VIB[0] & 0x04) == 0x00)
                            {
                                // Temperatures use only the two low bits minus 3, so VIF 0x59
                                // gives 1 - 3 = -2, which is 0.01 °C per count. Bit 2 separates
                                // flow temperature (0x58-0x5B) from return temperature
                                // (0x5C-0x5F).
                                this._description = EnergyTypes.FlowTemperature;
                                _scaler = (byte)((VIB[0] & 0x03) - 3);
                                this._hasNumericValue = true;
                                this._unit = Units.DEGREE_CELSIUS;
                            }
                            else // if they are equal, c.f. else if ((VIF[0] & 0x3c) == 0x2c)
                            {
                                this._description = EnergyTypes.ReturnTemperature;
                                _scaler = (byte)((VIB[0] & 0x03) - 3);
                                this._hasNumericValue = true;
                                this._unit = Units.DEGREE_CELSIUS;
                            }
                        }
                    }
                    else
                    {
                        if ((VIB[0] & 0x10) == 0x00)
                        {
                            if ((VIB[0] & 0x08) == 0x00)
                            {
                                if ((VIB[0] & 0x04) == 0x00)
                                {
                                    this._description = EnergyTypes.TemperatureDifference;
                                    _scaler = (byte)((VIB[0] & 0x03) - 3);
                                    this._hasNumericValue = true;
                                    this._unit = Units.KELVIN;
                                }
                                else
                                {
                                    this._description = EnergyTypes.ExternalTemperature;
                                    _scaler = (byte)((VIB[0] & 0x03) - 3);
                                    this._hasNumericValue = true;
                                    this._unit = Units.DEGREE_CELSIUS;
                                }
                            }
                            else
                            {
                                if ((VIB[0] & 0x04) == 0x00)
                                {
                                    this._description = EnergyTypes.Pressure;
                                    _scaler = (byte)((VIB[0] & 0x03) - 3);
                                    this._hasNumericValue = true;
                                    this._unit = Units.BAR;
                                }
                                else
                                {
                                    // Only 0x6C and 0x6D are recognized here. The flags they set
                                    // switch the 16-bit and 32-bit decoding below to the calendar
                                    // formats G and F.
                                    if ((VIB[0] & 0x02) == 0x00)
                                    {
                                        if ((VIB[0] & 0x01) == 0x00)
                                        {
                                            this._description = EnergyTypes.Date;
                                            hasDateInformation = true;
                                        }
                                        else
                                        {
                                            this._description = EnergyTypes.DateTime;
                                            hasTimeInformation = true;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This matches only 0x78. Other codes from 0x70 to 0x7F leave the
                            // description and unit as they were.
                            if ((VIB[0] & 0x08) != 0x00 && (VIB[0] & 0x04) == 0x00 && (VIB[0] & 0x02) == 0x00 && (VIB[0] & 0x01) == 0x00)
                            {
                                this._description = EnergyTypes.FabricationNumber;
                            }
                        }
                    }
                }
            }
            else
            {
                // Bit 7 set means an extension follows, and 0xFD selects the second table read
                // from VIB[1]. Because 0xFD has its extension bit set, the response parser always
                // reads at least one more VIB byte, so VIB[1] exists. Any other value with bit 7
                // set, including a primary VIF carrying VIFEs, is only logged, and only when debug
                // is on.
                if (VIB[0] == ((byte)0xfd))
                {
                    if ((VIB[1] & 0x70) == 0x40)
                    {
                        this._description = EnergyTypes.Voltage;
                        // Voltage is the low nibble minus 9, so VIFE 0x48 gives -1, which is 0.1 V
                        // per count. Current (0x50-0x5F) subtracts 12, so 0x59 gives 0.001 A per
                        // count.
                        _scaler = (byte)((VIB[1] & 0x0f)- 9);
                        this._hasNumericValue = true;
                        this._unit = Units.VOLT;
                    }
                    else if ((VIB[1] & 0x70) == 0x50)
                    {
                        this._description = EnergyTypes.Current;
                        _scaler = (byte)((VIB[1] & 0x0f) - 12);
                        this._hasNumericValue = true;
                        this._unit = Units.AMPERE;
                    }
                    else if ((VIB[1] & 0x7f) == 0x0b)
                    {
                        this._description = EnergyTypes.ParameterSetId;         //VIB has special Coding
                    }
                    else if ((VIB[1] & 0x7f) == 0x0c)
                    {
                        this._description = EnergyTypes.ModelVersion;
                    }
                    else if ((VIB[1] & 0x7f) == 0x0d)
                    {
                        this._description = EnergyTypes.HardwareVersion;
                    }
                    else if ((VIB[1] & 0x7f) == 0x0e)
                    {
                        this._description = EnergyTypes.FirmwareVersion;
                    }
                }
                else if (VIB[0] == ((byte)0xff))
                {
                    if (debug)
                    {
                        LogMfc.Debug("VIF file extended coding, plese see OMS-Specification Volume 2 section 8.4.5 for more information.");
                    }
                }
                else
                {
                    if (debug)
                    {
                        LogMfc.Debug("VIF ext coding not recognized, plese see OMS-Specification Volume 2 section 8.4.5 for more information.");
                    }
                }
            }

            if (debug)
            {
                LogMfc.Debug("DIBFunctionField: " + _functionField.ToString() + " Description: " + _description.ToString() + " Unit: " + _unit.ToString());
                LogMfc.Debug("DataFormat: " + _dataFormat.ToString("X2"));
            }
            // Any exception while decoding the value, such as too few bytes or an invalid calendar
            // date, is logged and swallowed. The block is still marked as parsed below.
            try                        //parsing the data block
            {
                switch (_dataFormat)
                {
                    // The value is unsigned, 0 to 255, kept as a byte.
                    case 0x01:		// INTEGER 8 Bit
                        {
                            //DataF Length=8 Bit, Integer
                            byte data = (byte)(_mData[0]);
                            this.Data = data;
                            this.saveOutputData(debug);
                            break;
                        }
                    // Without the date flag, the two bytes are little-endian and cast to short, so
                    // 34 12 gives 4660 and FF FF gives -1.
                    case 0x02:		// INTEGER 16 Bit
                        {
                            // Format G stores the day in bits 0-4 of byte 0 and the month in bits
                            // 0-3 of byte 1. The year offset is split between bits 5-7 of byte 0
                            // (its low three bits) and bits 4-7 of byte 1, which are shifted to
                            // land at bit 3.
                            if (hasDateInformation) //Format Type G (Date)
                            {
                                int day = ((31) & _mData[0]);
                                int month = ((15) & _mData[1]);
                                int year1 = (_mData[0] & (224)) >> 5;
                                int year2 = ((_mData[1] & 0xf0) >> 1);
                                // For example, bytes 6F 13 give day 15, month 3, year1 3 and year2
                                // 8, which is 15 March 2011.
                                year = 2000 + year1 + year2;
                                date = new DateTime(year, month, day);
                                // The date becomes a whole day count: ticks since
                                // DatePortMfc._minDate, divided by 864,000,000,000 (one day of 100
                                // ns ticks), plus 1. The minimum date itself is therefore day 1.
                                this.Data = (int)((date.Ticks - DatePortMfc._minDate.Ticks) / 864000000000 + 1);
                                this.saveOutputData(debug);
                            }
                            else
                            {
                                //DataF Length=16 Bit, Integer
                                this.Data = (short)((_mData[0] & 0xff) + ((_mData[1] & 0xff) << 8));
                                this.saveOutputData(debug);
                            }
                        }
                        break;
                    // This is an unsigned little-endian 24-bit value, 0 to 16,777,215, boxed as
                    // int.
                    case 0x03:		// INTEGER 24 Bit
                        {
                            //DataF Length=24 Bit, Integer
                            this.Data = (_mData[0] & 0xff) + ((_mData[1] & 0xff) << 8) +
                                    ((_mData[2] & 0xff) << 16);
                            this.saveOutputData(debug);
                            break;
                        }
                    // Without the time flag, the four bytes are summed as an int, so a set top bit
                    // gives a negative value; FF FF FF FF gives -1.
                    case 0x04:		// INTEGER 32 Bit
                        {
                            if (hasTimeInformation) //Format Type F (Time&Date)
                            {
                                // Format F stores the minute in bits 0-5 of byte 0 and the hour in
                                // bits 0-4 of byte 1. Day, month and the year offset follow format
                                // G in bytes 2 and 3, and the century sits in bits 5-6 of byte 1.
                                int minute = (_mData[0] & 0x3f);
                                int hour = (_mData[1] & 0x1f);
                                int day = (_mData[2] & 0x1f);
                                int month = (_mData[3] & 0x0f);
                                
                                int year1 = (_mData[2] & (0xe0))>>5;
                                int year2 = (_mData[3] & 0xf0)>>1;
                                int year3 = (_mData[1] & (0x60))>>5;
                                // A century field of 0 is treated as 1, so it yields 2000 plus the
                                // year offset.
                                if (year3 == 0)         // refer to 4.16.3 in EN13757
                                    year3 = 1;

                                // For example, century 0, year1 3 and year2 8 give 1900 + 100 + 11
                                // = 2011. Seconds are always 0.
                                year = 1900 + 100 * year3 + year1 + year2;
                                date = new DateTime(year, month, day, hour, minute, 0);
                                // As for format G, the result is a day count, and the integer
                                // division drops the hour and minute.
                                this.Data = (int)((date.Ticks - DatePortMfc._minDate.Ticks) / 864000000000 + 1);
                                this.saveOutputData(debug);
                            }
                            else
                            {
                                //DataF Length=32 Bit, Integer
                                this.Data = (_mData[0] & 0xff) + ((_mData[1] & 0xff) << 8) +
                                        ((_mData[2] & 0xff) << 16) + ((_mData[3] & 0xff) << 24);
                                this.saveOutputData(debug);
                            }
                            break;
                        }
                    // From byte 3 onward the masks are long, so the sum is a long and the 48-bit
                    // value is never negative.
                    case 0x06:		// INTEGER 48 Bit
                        {
                            //DataF Length=48 Bit Integer
                            this.Data = (_mData[0] & 0xff) + ((_mData[1] & 0xff) << 8) +
                                    ((_mData[2] & 0xff) << 16) + ((_mData[3] & 0xffL) << 24) +
                                    ((_mData[4] & 0xffL) << 32) + ((_mData[5] & 0xffL) << 40);
                            this.saveOutputData(debug);
                            break;
                        }
                    // This follows the same pattern over eight bytes; the top byte shifted by 56
                    // can make the long negative.
                    case 0x07:		// INTEGER 64 Bit
                        {
                            //DataF Length=64 Bit, Integer
                            this.Data = (_mData[0] & 0xff) + ((_mData[1] & 0xff) << 8) +
                                    ((_mData[2] & 0xff) << 16) + ((_mData[3] & 0xffL) << 24) +
                                    ((_mData[4] & 0xffL) << 32) + ((_mData[5] & 0xffL) << 40) +
                                    ((_mData[6] & 0xffL) << 48) + ((_mData[7] & 0xffL) << 56);
                            this.saveOutputData(debug);
                            break;
                        }
                    // The bytes go unchanged to BCD, and saveOutputData works on the text from its
                    // ToString.
                    case 0x0a:
                    case 0x0b:
                    case 0x0c:
                        {
                            //DataF Length=4,6,8 Digit, BCD coded
                            this.Data = new BCD(_mData);
                            this.saveOutputData(debug);
                            break;
                        }
                    case 0x0d:
                        {
                            // An LVAR below 192 means ASCII text sent least significant character
                            // first, so the bytes are reversed: 43 42 41 becomes "CBA" reversed
                            // into "ABC". Other LVAR values decode nothing here, leaving Data and
                            // OutputData as they were.
                            if(this._dataField<192)     // decode ASCII string
                            {
                                char[] mCharArray=new char[_mData.Length];
                                //The data field is decoded with least significant character first
                                for(i=0;i<_mData.Length;i++)
                                {
                                    mCharArray[i]=(char)_mData[_mData.Length-1-i];
                                }//end for i
                                this.Data = new string(mCharArray);
                                this.saveOutputData(debug);
                            }//end if for ASCII coding
                            break;
                        }//end case 0x0d
                    case 0x0e:
                        {
                            //DataF Length=12 Digit, BCD coded
                            this.Data = new BCD(_mData);
                            this.saveOutputData(debug);
                            break;
                        }
                    // Codes 0x00, 0x05, 0x08 and 0x09 land here. No value is stored, and this log
                    // line is the only trace.
                    default:
                        LogMfc.Debug("DataFormat: " + _dataFormat.ToString("X2") + " outside scope of OMS");
                        break;
                }//end switch each dataFormat

            }
            catch (Exception e)
            {
                LogMfc.Debug("Error in result parse: " + e.Message + ";" + e.StackTrace);
            }

            // This is set even when decoding failed, so the getters still work and GetData returns
            // whatever OutputData holds, which is null if no value was ever saved.
            this._isDataCalculated = true;
            
            // The return value is always empty; results are read through the getters.
            return string.Empty;
        }

        /// <summary>
        /// Turns Data into OutputData. Without a scaler, OutputData is Data's text; otherwise the
        /// text is parsed to a double and multiplied by 10 to the signed exponent. For example,
        /// Data 12345 with VIF 0x13 (scaler 253) gives 12345 * 10^(253-256) = 12.345.
        /// </summary>
        private void saveOutputData(Boolean debug)
        {
            if (!this._hasNumericValue)
            {
                this.OutputData = this.Data.ToString();
                if (debug)
                {
                    LogMfc.Debug("OutputData: " + this.OutputData);
                }
                return;
            }

            string rv = this.Data.ToString();

            if (debug)
            {
                LogMfc.Debug("Data: " + rv);
            }

            double calcVal;
            try
            {
                // Both the parse and the final ToString use the current culture, so the decimal
                // separator in OutputData follows it.
                calcVal = Convert.ToDouble(rv);
                if (_scaler < 128)
                {
                    calcVal *= Math.Pow(10, _scaler);
                }
                else
                {
                    calcVal *= Math.Pow(10, (_scaler - 256));
                }
                this.OutputData = calcVal.ToString();
                if (debug)
                {
                    LogMfc.Debug("OutputData: " + this.OutputData);
                }
            }
            catch (Exception ex)
            {
                LogMfc.Debug("Error in calculate norm val from: " + rv + " with error: " + ex.Message);
                // On a parse or conversion failure, OutputData becomes an empty string instead of
                // the raw text.
                this.OutputData = string.Empty;
            }
        }



    }
}
