using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.EEP
{
    /// <summary>
    /// EEP function numbers (the FUNC of an RORG-FUNC-TYPE profile) that the parsers decode.
    /// </summary>
    public enum FunctionTypes : byte
    {
        ContactSwitch_00 = 0x00,
        Barometric_05 = 0x05,
        ControllerStatus_11 = 0x11,
        AutoMeterReading_12 = 0x12,
        DigitalInput_30 = 0x30
    }

    /// <summary>
    /// Decodes the radio telegrams of one EnOcean profile into the connectors of its port. A port
    /// is found by sender id and RadioType; teach-in compares FunctionType and DeviceType.
    /// </summary>
    public abstract class EEPParser
    {
        protected EEPParser(byte radioType, FunctionTypes functionType)
        {
            RadioType = radioType;
            FunctionType = (byte)functionType;
        }

        public byte RadioType { get; private set; }

        public byte FunctionType { get; private set; }

        public abstract byte DeviceType { get; }

        /// <summary>
        /// Called when the sender was taught in. The parsers keep no state that a teach-in must
        /// reset, so this does nothing unless a parser overrides it.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Writes the telegram's values to the connectors; returns an answer for the device or null.
        /// </summary>
        public abstract AnswerPacket ParsePacket(RadioPacket radioPacket);
    }

    /// <summary>
    /// Parsers of 4BS telegrams (RORG A5).
    /// </summary>
    public abstract class RadioPacket4BSParser_A5 : EEPParser
    {
        /// <summary>
        /// Full scale of a 10-bit raw value.
        /// </summary>
        public const int SCALE_10BIT = 1023;

        protected RadioPacket4BSParser_A5(FunctionTypes functionType) : base((byte)EnoceanRadioTypes.Radio4BS_A5, functionType)
        {
        }

        public override AnswerPacket ParsePacket(RadioPacket radioPacket)
        {
            return ParsePacket((IParseData4)radioPacket);
        }

        public abstract AnswerPacket ParsePacket(IParseData4 radioPacket4BS);
    }

    /// <summary>
    /// Parsers of 1BS telegrams (RORG D5).
    /// </summary>
    public abstract class RadioPacket1BSParser_D5 : EEPParser
    {
        protected RadioPacket1BSParser_D5(FunctionTypes functionType) : base((byte)EnoceanRadioTypes.Radio1BS_D5, functionType)
        {
        }

        public override AnswerPacket ParsePacket(RadioPacket radioPacket)
        {
            return ParsePacket((IParseData1)radioPacket);
        }

        public abstract AnswerPacket ParsePacket(IParseData1 radioPacket1BS);
    }
}
