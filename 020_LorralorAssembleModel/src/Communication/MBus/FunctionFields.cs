namespace Lorralor.Assemble.Model.Communication.MBus
{
    //Functionfield of datablock in a data record
    public enum FunctionFields : byte
    {
        /// <summary>
        /// Values 0 to 3 fit in two bits; Actual is the default.
        /// </summary>
        Actual = 0x00,
        Maximum = 0x01,
        Minimum = 0x02,
        Error = 0x03
    }
}
