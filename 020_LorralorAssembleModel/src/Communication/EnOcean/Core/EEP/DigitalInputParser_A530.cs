/*
 * Decodes digital-input telegrams into connectors, with the device type fixed at construction
 * deciding which bytes and bits are read. The constructor takes the first input on its own and
 * assigns the remaining connectors from multiOutputs by position, so that array's length and order
 * must fit the type. ParsePacket reads the trace flag from the first input's port on each call and
 * logs the decoded values when it is on. The battery-voltage type keeps the previous raw byte
 * between calls to notice a change, and no reply is ever built.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.EEP
{
    public class DigitalInputParser_A530 : RadioPacket4BSParser_A5
    {
        public enum DeviceTypes : byte
        {
            SingleInBatMon_01 = 1,
            SingleIn_02       = 2,
            FourInWakeTemp_03 = 3,
            ThreeInByte_04    = 4,
            SingleInBatVolt_05= 5,
        }

        public const double TEMP_SCALE_MAX = 40;
        public const double VOLT_SCALE_MAX = 3.3;

        private DeviceTypes _deviceType;

        private PortConnector _input0;
        private PortConnector _input1;
        private PortConnector _input2;
        private PortConnector _input3;
        private PortConnector _input4;
        private PortConnector _count;

        private bool _trace;
        /// <summary>
        /// Last raw Db2 seen for SingleInBatVolt_05; it starts at 0, so a first reading of 0 counts
        /// as unchanged.
        /// </summary>
        private int _lastValue;

        public  DigitalInputParser_A530(DeviceTypes deviceType, PortConnector outIn1, PortConnector[] multiOutputs)
            : base(FunctionTypes.DigitalInput_30)
        {
            this._deviceType = deviceType;
            this._input0     = outIn1;
            // Expected multiOutputs layout: types 01 and 05 need one element, 03 needs five (four
            // inputs, then the count), 04 needs three (two inputs, then the count), 02 none; a
            // shorter array throws IndexOutOfRangeException here.
            switch (deviceType)
            {
                case DeviceTypes.SingleInBatMon_01:
                    _count  = multiOutputs[0];
                    break;
                case DeviceTypes.FourInWakeTemp_03:
                    _input1  = multiOutputs[0];
                    _input2  = multiOutputs[1];
                    _input3  = multiOutputs[2];
                    _input4  = multiOutputs[3];
                    _count   = multiOutputs[4];
                    break;
                case DeviceTypes.ThreeInByte_04:
                    _input1  = multiOutputs[0];
                    _input2  = multiOutputs[1];
                    _count   = multiOutputs[2];
                    break;
                case DeviceTypes.SingleIn_02:
                    break;
                case DeviceTypes.SingleInBatVolt_05:
                    _count = multiOutputs[0];
                    break;
            }
        }
        public override byte DeviceType { get { return (byte) _deviceType; } }

        public override AnswerPacket ParsePacket(IParseData4 radioPacket4BS)
        {
            // Read again on each packet, so switching the port's trace on or off takes effect
            // without rebuilding the parser.
            _trace = _input0.Port.Trace;
            if (_trace) LogMfc.Debug("Parse DigitalInput: " + _deviceType.ToString() + " Packet: " + radioPacket4BS.ToString());
            switch (_deviceType)
            {
                case DeviceTypes.SingleInBatMon_01:
                    // Db1 above 195 sets the input to Max and anything up to 195 to Min; likewise
                    // Db2 above 120 sets _count to Max, so Db1=200 with Db2=100 gives input Max
                    // and count Min.
                    _input0.Value = (DoubleN) (radioPacket4BS.Db1 > 195 ? _input0.Max : _input0.Min);
                    if (radioPacket4BS.Db2 > 120)
                    {
                        _count.Value  = (DoubleN) _count.Max;
                    }
                    else
                    {
                        _count.Value  = (DoubleN) _count.Min;
                    }

                    if (_trace) LogMfc.Debug("Battery Level: " + _count.Value.Value.ToString()+" state Level: "+ _input0.Value.Value.ToString());

                    break;
                case DeviceTypes.SingleIn_02:
                    _input0.Value = (DoubleN) (Bits.IsBitSet(radioPacket4BS.Db0, 0) ? _input0.Max : _input0.Min);
                    if (_trace) LogMfc.Debug("state Level: " + _input0.Value.Value.ToString());
                    break;
                case DeviceTypes.FourInWakeTemp_03:
                    // Bits 0..4 of Db1 feed _input0 through _input4 in that order.
                    _input0.Value = (DoubleN) (Bits.IsBitSet(radioPacket4BS.Db1, 0) ? _input0.Max : _input0.Min);
                    _input1.Value = (DoubleN) (Bits.IsBitSet(radioPacket4BS.Db1, 1) ? _input1.Max : _input1.Min);
                    _input2.Value = (DoubleN) (Bits.IsBitSet(radioPacket4BS.Db1, 2) ? _input2.Max : _input2.Min);
                    _input3.Value = (DoubleN) (Bits.IsBitSet(radioPacket4BS.Db1, 3) ? _input3.Max : _input3.Min);
                    _input4.Value = (DoubleN) (Bits.IsBitSet(radioPacket4BS.Db1, 4) ? _input4.Max : _input4.Min);
                    // Max and Min are passed here in the opposite order to the SingleInBatVolt_05
                    // case, which passes Min then Max.
                    _count.Value  = (DoubleN) MathMfc.RangeValue(radioPacket4BS.Db2, _count.Max, _count.Min, 0, 0xFF,_count.DecimalPlaces);

                    if (_trace) LogMfc.Debug("state Level: " + _count.Value.Value.ToString() + " state Level: " + _input0.Value.Value.ToString()+ " state Level: " + _input1.Value.Value.ToString() + " state Level: " + _input2.Value.Value.ToString() + " state Level: " + _input3.Value.Value.ToString() + " state Level: " + _input4.Value.Value.ToString());
                    break;
                case DeviceTypes.ThreeInByte_04:
                    // Bits 0..2 of Db0 feed the three inputs, and Db1 is copied to _count as a raw
                    // number without scaling.
                    _input0.Value = (DoubleN) (Bits.IsBitSet(radioPacket4BS.Db0, 0) ? _input0.Max : _input0.Min);
                    _input1.Value = (DoubleN) (Bits.IsBitSet(radioPacket4BS.Db0, 1) ? _input1.Max : _input1.Min);
                    _input2.Value = (DoubleN) (Bits.IsBitSet(radioPacket4BS.Db0, 2) ? _input2.Max : _input2.Min);
                    _count.Value = (DoubleN)radioPacket4BS.Db1;

                    if (_trace) LogMfc.Debug("state Level: " + _count.Value.Value.ToString() + " state Level: " + _input0.Value.Value.ToString() + " state Level: " + _input1.Value.Value.ToString() + " state Level: " + _input2.Value.Value.ToString());
                    break;
                case DeviceTypes.SingleInBatVolt_05:
                    // When bit 7 of Db1 is set, only a trace line is written and no connector
                    // changes.
                    if (!Bits.IsBitSet(radioPacket4BS.Db1, 7))
                    {
                        _count.Value = (DoubleN) MathMfc.RangeValue(radioPacket4BS.Db2, _count.Min, _count.Max, 0, 0xFF,_count.DecimalPlaces);
                        // _input0 goes to Max only when Db2 differs from the previous reading and
                        // to Min when it repeats: readings 10, 10, 12 give Max, Min, Max.
                        if (_lastValue != radioPacket4BS.Db2)
                        {
                            _lastValue = radioPacket4BS.Db2;
                            _input0.Value = (DoubleN) _input0.Max;
                        }
                        else
                        {
                            _input0.Value = (DoubleN) _input0.Min;
                        }
                        if (_trace) LogMfc.Debug("state Level: " + _count.Value.Value.ToString() + " state Level: " + _input0.Value.Value.ToString());
                    }
                    else
                    {
                        if (_trace) LogMfc.Debug("Wakeup Pulse 3 beam 1\t" + radioPacket4BS.Db2.ToString());
                    }
                    break;

            }
            return null;
        }
    }
}
