namespace Lorralor.Assemble.Model.PHOENIX
{
    public enum PLCNextLeiter : byte
    {
        /// <summary>
        /// The order is not by conductor count; three-wire is 0x00.
        /// </summary>
        DreiLeiter = 0x00,
        ZweiLeiter = 0x01,
        VierLeiter = 0x02,
        Reserved = 0x03
    }
}
