/*
 * Maps the four 4BS user bytes onto Db3 to Db0, with Db3 as the first byte, and exposes bit 3 of
 * Db0 as IsData.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.common;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    public class EVCPacket4BS : EVCPacket, IParseBase, IParseData0, IParseData1, IParseData4
    {
        public EVCPacket4BS(EVCRawPacket rawPacket) : base(rawPacket)
        {
        }

        public byte Db0 { get; set; }

        public byte Db1 { get; set; }

        public byte Db2 { get; set; }

        public byte Db3 { get; set; }

        public bool IsData { get; set; }

        protected internal override void ParseData()
        {
            base.ParseData();
            Db3 = UserData[0];
            Db2 = UserData[1];
            Db1 = UserData[2];
            Db0 = UserData[3];
            IsData = Bits.IsBitSet(Db0, 3);
        }

        /// <summary>
        /// IsData first overwrites bit 3 of Db0. UserData must be complete before base.FillData
        /// copies it into the payload, so the base call comes last.
        /// </summary>
        protected internal override void FillData()
        {
            Db0 = Bits.SetBit(Db0, 3, IsData);
            UserData[0] = Db3;
            UserData[1] = Db2;
            UserData[2] = Db1;
            UserData[3] = Db0;
            base.FillData();
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(",Db0={0},Db1={1},Db2={2},Db3={3},IsData={4}]", Db0, Db1, Db2, Db3, IsData);
        }
    }
}
