/*
 * Gives 1BS telegrams one named data byte, Db0, and exposes bit 3 of it as IsData. ParseData reads
 * Db0 after the base decode. FillData writes it into UserData before the base encode copies
 * UserData into the payload.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.common;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    public class EVCPacket1BS : EVCPacket, IParseBase, IParseData0, IParseData1
    {
        public EVCPacket1BS(EVCRawPacket rawPacket) : base(rawPacket)
        {
        }

        public byte Db0 { get; set; }

        public bool IsData { get; set; }

        protected internal override void ParseData()
        {
            base.ParseData();
            Db0 = UserData[0];
            IsData = Bits.IsBitSet(Db0, 3);
        }

        protected internal override void FillData()
        {
            Db0 = Bits.SetBit(Db0, 3, IsData);
            UserData[0] = Db0;
            base.FillData();
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(",Db0={0},IsData={1}]", Db0, IsData);
        }
    }
}
