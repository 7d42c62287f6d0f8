using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    /// <summary>
    /// Builds the packet class for a received raw packet: by packet type and, for radio packets,
    /// by the radio type in the first data byte.
    /// </summary>
    public static class PacketFactory
    {
        public static IBasicPacket CreateFrom(IRawPacket rawPacket)
        {
            ESP3RawPacket raw = (ESP3RawPacket)rawPacket;
            switch ((ESP3PacketTypes)raw.Packettype)
            {
                case ESP3PacketTypes.RADIO:
                    if (raw.Payload.Data.Length < 6)
                    {
                        return new UnknownPacket();
                    }
                    switch ((EnoceanRadioTypes)raw.Payload.Data[0])
                    {
                        case EnoceanRadioTypes.Radio4BS_A5:
                            return new RadioPacket4BS(raw);
                        case EnoceanRadioTypes.Radio1BS_D5:
                            return new RadioPacket1BS_D5(raw);
                        case EnoceanRadioTypes.RadioRPS_F6:
                            return new RadioPacketRPS_F6(raw);
                        case EnoceanRadioTypes.RadioVLD_D2:
                            return new RadioPacketVLD_D2(raw);
                        case EnoceanRadioTypes.RadioUTI_D4:
                            return new UniversalTeachIn(raw);
                        default:
                            return new RadioPacket(raw);
                    }
                case ESP3PacketTypes.RESPONSE:
                    return new ResponsePacket(raw);
                case ESP3PacketTypes.EVENT:
                    return new EventPacket(raw);
                default:
                    return new UnknownPacket();
            }
        }
    }
}
