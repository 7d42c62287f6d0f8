/*
 * Turns a one-byte contact telegram into one connector value, where bit 0 of Db0 selects the
 * connector's Max when set and Min when clear, whatever the device type.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.EEP
{
    public class ContactSwitchParser_D500 : RadioPacket1BSParser_D5
    {
        public enum DeviceTypes : byte
        {
            SingleInput_01 = 1,
        }

        private DeviceTypes _deviceType;
        private PortConnector _contact;

        public ContactSwitchParser_D500(DeviceTypes deviceType, PortConnector contact)
            : base(FunctionTypes.ContactSwitch_00)
        {
            this._deviceType = deviceType;
            this._contact    = contact;
        }

        public override byte DeviceType { get { return (byte) _deviceType; } }

        public override AnswerPacket ParsePacket(IParseData1 radioPacket1BS)
        {
            bool open = Bits.GetBool(radioPacket1BS.Db0, 0);
            _contact.Value = (DoubleN) (open ? _contact.Max : _contact.Min);
            // Null means no answer packet goes back to the device.
            return null;
        }
    }
}
