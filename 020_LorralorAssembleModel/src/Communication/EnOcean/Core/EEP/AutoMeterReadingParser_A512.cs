/*
 * Decodes four-byte meter telegrams into connector values, choosing the field layout by the device
 * type fixed at construction. Counter, electricity and gas types read a 24-bit value, divide it by
 * a factor taken from the low bits of Db0, and route it to either the current or the total
 * connector. The load type reads a current, a temperature and a battery level; the multi-location
 * type spreads ten bit flags over per-location connectors and counts the set ones. The constructor
 * sorts the extra connectors by their EnoceanType so ParsePacket can write straight to fields, and
 * ParsePacket never builds a reply.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.EEP
{
    public class AutoMeterReadingParser_A512 : RadioPacket4BSParser_A5
    {
        public enum DeviceTypes : byte
        {
            Counter_00,
            Electricity_01,
            Gas_02,
            Water_03,
            TempLoad_04,
            TempCont_05,
        }

        private       DeviceTypes _deviceType;

        public const  double      SCALE_24BIT = 16777215F;
        public const  double      SCALE_14BIT = 16383F;
        public const  double      SCALE_TARIFF = 15F;
        public const  int         LOCATIONS    = 10;

        private PortConnector _current;
        private PortConnector _total;
        private PortConnector _tariff;
        private PortConnector _temperature;
        private PortConnector _batteryLevels;
        /// <summary>
        /// Only allocated for TempCont_05, so Locations connectors are only expected together with
        /// that device type.
        /// </summary>
        private PortConnector[]  _location;  // index is the Suffix enocean channel 001 - 010 (here 0 .. 9)

        public AutoMeterReadingParser_A512(DeviceTypes deviceType, PortConnector current, PortConnector[] multi)
            : base(FunctionTypes.AutoMeterReading_12)
        {
            this._deviceType = deviceType;
            this._current    = current;
            if (deviceType==DeviceTypes.TempCont_05)  _location = new PortConnector[LOCATIONS];

            for (int cnt23 = 0; cnt23 < multi.Length; cnt23++)
            {
                // The cast requires every element of multi to be an EnoceanPortConnector; elements
                // whose EnoceanType matches no case are skipped.
                EnoceanPortConnector multi2 = (EnoceanPortConnector) multi[cnt23];
                switch (multi2.EnoceanType)
                {
                    case EnoceanPortConnectorTypes.Total:
                        this._total = multi[cnt23];
                        break;
                    case EnoceanPortConnectorTypes.Tariff:
                        this._tariff = multi[cnt23];
                        break;
                    case EnoceanPortConnectorTypes.Temperature:
                        this._temperature = multi[cnt23];
                        break;
                    case EnoceanPortConnectorTypes.BatteryLevels:
                        this._batteryLevels = multi[cnt23];
                        break;
                    case EnoceanPortConnectorTypes.Locations:
                        // EnoceanSuffix is used directly as the array index, so it has to be in
                        // 0..9.
                        this._location[multi2.EnoceanSuffix] = multi2;
                        break;
                }
            }
        }
        public override byte DeviceType
        {
            get { return (byte) _deviceType; }
        }

        override
        public AnswerPacket ParsePacket(IParseData4 radioPacket4BS)
        {
            int les;
            int val;
            int bit;
            byte db3;

            switch (_deviceType)
            {
                case DeviceTypes.Counter_00 :
                case DeviceTypes.Electricity_01 :
                case DeviceTypes.Gas_02 :
                    // Db3 is the most significant byte: Db3=0x00, Db2=0x01, Db1=0x2C gives 300.
                    val = radioPacket4BS.Db1+(radioPacket4BS.Db2<<8)+(radioPacket4BS.Db3<<16);
                    les = 1;
                    // The divisor is 10 for bit 0, 100 for bit 1 and 1000 for both; 300 with only
                    // bit 1 set becomes 3.0.
                    if (Bits.IsBitSet(radioPacket4BS.Db0, 0)) les *=10;     // Multiplier 1/10
                    if (Bits.IsBitSet(radioPacket4BS.Db0, 1)) les *=100;    // Multiplier 1/100
                    // Bit 2 of Db0 picks the target, set for _current and clear for _total; the
                    // other connector keeps its previous value.
                    if (Bits.IsBitSet(radioPacket4BS.Db0, 2)) _current.Value =(DoubleN) ((double) val/les);
                                                              else            _total.Value =(DoubleN) ((double) val/les);
                    // The upper four bits of Db0 give a tariff number from 0 to 15.
                    _tariff.Value = (DoubleN) (radioPacket4BS.Db0>>4);
                    break;
                case DeviceTypes.TempLoad_04 :
                    _current.Value = (DoubleN) Bits.Get8from2(radioPacket4BS.Db2, radioPacket4BS.Db3, 2);
                    // Db1 is scaled from the raw range 0..0xFF into the temperature connector's
                    // Min..Max with its decimal places.
                    _temperature.Value = (DoubleN) MathMfc.RangeValue(radioPacket4BS.Db1, _temperature.Min, _temperature.Max, 0, 0xFF,_temperature.DecimalPlaces);
                    Battery(radioPacket4BS);
                    break;
                case DeviceTypes.TempCont_05 :
                    // les is reused here as a count of set location flags, and pos walks the
                    // _location array from index 0.
                    les = 0;
                    int pos = 0;
                    
                    bit = 7;
                    db3 = radioPacket4BS.Db3;
                    // These eight calls read Db3 from bit 7 down to bit 0 into locations 0..7.
                    CurrentAndPos(ref les, ref pos, db3, ref bit);
                    CurrentAndPos(ref les, ref pos, db3, ref bit);
                    CurrentAndPos(ref les, ref pos, db3, ref bit);
                    CurrentAndPos(ref les, ref pos, db3, ref bit);
                    CurrentAndPos(ref les, ref pos, db3, ref bit);
                    CurrentAndPos(ref les, ref pos, db3, ref bit);
                    CurrentAndPos(ref les, ref pos, db3, ref bit);
                    CurrentAndPos(ref les, ref pos, db3, ref bit);
                    // The bit cursor restarts at 7 so the next two calls read Db2 bits 7 and 6
                    // into locations 8 and 9; Db3=0x81 with Db2=0x40 sets locations 0, 7 and 8 to
                    // Max and gives a current of 3.
                    bit = 7;
                    db3 = radioPacket4BS.Db2;
                    CurrentAndPos(ref les, ref pos, db3, ref bit);
                    CurrentAndPos(ref les, ref pos, db3, ref bit);
                    _current.Value = (DoubleN) les;
                    _temperature.Value = (DoubleN) MathMfc.RangeValue(radioPacket4BS.Db1, _temperature.Min, _temperature.Max, 0, 0xFF,_temperature.DecimalPlaces);
                    Battery(radioPacket4BS);
                    break;
            }
            return null;
        }

        /// <summary>
        /// Sets the location at pos to its Max or Min from the given bit and counts set bits in
        /// current; pos and bit carry over between calls, so the calls must run in sequence.
        /// </summary>
        private void CurrentAndPos(ref int current, ref int pos, byte db3, ref int bit)
        {
            PortConnector l = _location[pos];
            if (Bits.IsBitSet(db3, bit))
            {
                current++;
                l.Value = (DoubleN) l.Max;
            }
            else
            {
                l.Value = (DoubleN) l.Min;
            }
            pos++;
            bit--;
        }

        private void Battery(IParseData4 radioPacket4BS)
        {
            // Starts at 3 and subtracts 1 for bit 0 and 2 for bit 1 of Db0: neither set gives 3,
            // bit 0 alone 2, bit 1 alone 1, both 0.
            int rc = 3;
            if (Bits.IsBitSet(radioPacket4BS.Db0, 0)) rc--;
            if (Bits.IsBitSet(radioPacket4BS.Db0, 1)) rc -= 2;
            _batteryLevels.Value = (DoubleN) rc;
        }
    }
}
