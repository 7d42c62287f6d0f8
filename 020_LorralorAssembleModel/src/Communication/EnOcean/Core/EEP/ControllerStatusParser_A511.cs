/*
 * Serves only the sending side of the controller-status profile: incoming telegrams are ignored,
 * and SetValue builds an outgoing four-byte data telegram only for the temperature-controller
 * output type when the given connector is an input holding a value. That connector value is scaled
 * into Db3, and bits 3 and 4 of Db0 are set.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.EEP
{
    public class ControllerStatusParser_A511 : RadioPacket4BSParser_A5, IEnoceanSetValue
    {
        public enum DeviceTypes : byte
        {
            LightingController_01            = 1,
            TemperatureControllerOutput_02  = 2,
            BlindStatus_03                  = 3,
            ExtendedLightingStatus_04       = 3,
        }

        private DeviceTypes _deviceType;

        private PortConnector _output;

        public ControllerStatusParser_A511(DeviceTypes deviceType, PortConnector outPos, PortConnector[] multiOutputs)
            : base(FunctionTypes.ControllerStatus_11)
        {
            this._deviceType= deviceType;
            this._output    = outPos;
        }

        public override byte DeviceType { get { return (byte) _deviceType; } }

        public override AnswerPacket ParsePacket(IParseData4 radioPacket4BS) { return null; }

        public ResultInfo SetValue(EnoceanPortConnector connector, out AnswerPacket answer)
        {
            answer = null;
            // Every path returns OK, and answer stays null unless this branch builds a packet, so
            // callers have to look at answer to learn whether anything is to be sent.
            if (_deviceType == DeviceTypes.TemperatureControllerOutput_02 && connector.IsInput)
            {
                if (connector.Value.HasValue) answer = AnswerTemperatureController(connector);
                return ResultInfo.OK;
            }

            return ResultInfo.OK;
        }

        private AnswerPacket AnswerTemperatureController(EnoceanPortConnector connector)
        {
            AnswerPacket4BS t = new AnswerPacket4BS(EnoceanRadioTypes.Radio4BS_A5) {IsData = true};
            t.Db0 = Bits.SetBit(t.Db0, 3, true);
            t.Db0 = Bits.SetBit(t.Db0, 4, true);
            // Maps the connector value from its own Min..Max onto 0..0xFF; the result is cast to
            // byte, so it has to land inside that range.
            t.Db3 = (byte) MathMfc.RangeValue(connector.Value.Value, 0, 0xFF, connector.Min, connector.Max);
            return t;
        }
    }
}
