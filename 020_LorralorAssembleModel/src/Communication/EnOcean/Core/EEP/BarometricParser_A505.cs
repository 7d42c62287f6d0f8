/*
 * Decodes the barometric four-byte telegram for its single device type into a pressure connector
 * and an event-triggered flag, and never builds a reply.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.EEP
{
    public class BarometricParser_A505 : RadioPacket4BSParser_A5
    {
        public enum DeviceTypes : byte
        {
            Range_01 = 1,
        }

        private DeviceTypes _deviceType;
        private PortConnector _connector;
        private PortConnector _eventTriggered;

        public BarometricParser_A505(DeviceTypes deviceType, PortConnector current, PortConnector eventTriggered)
            : base(FunctionTypes.Barometric_05)
        {
            this._deviceType     = deviceType;
            this._connector      = current;
            this._eventTriggered = eventTriggered;
        }
        public override byte DeviceType { get { return (byte) _deviceType; } }

        public override AnswerPacket ParsePacket(IParseData4 radioPacket4BS)
        {
            // Any other device type leaves both connectors unchanged.
            if (_deviceType == DeviceTypes.Range_01)
            {
                // A 10-bit raw value taken from Db2 and Db3 is scaled from 0..SCALE_10BIT onto the
                // connector's Min..Max with its decimal places.
                int v = Bits.Get10from2(radioPacket4BS.Db2, radioPacket4BS.Db3);
                _connector.Value = (DoubleN) MathMfc.RangeValue(v, _connector.Min, _connector.Max, 0, SCALE_10BIT, _connector.DecimalPlaces);
                // The flag is two-state within the connector's own range: bit 0 of Db0 set gives
                // Max, clear gives Min.
                _eventTriggered.Value = (DoubleN) (Bits.IsBitSet(radioPacket4BS.Db0, 0) ? _eventTriggered.Max : _eventTriggered.Min);
            }

            return null;
        }
    }
}
