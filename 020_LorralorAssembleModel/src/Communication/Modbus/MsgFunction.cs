namespace Lorralor.Assemble.Model.Communication.Modbus
{
    /// <summary>
    /// The Modbus function codes the slave answers.
    /// </summary>
    public enum MsgFunction : byte
    {
        READ_REGISTER = 3,
        READ_INPUT_REGISTERS = 4,
        WRITE_SINGLE_REGISTER = 6,
        WRITE_MULTIPLE_REGISTERS = 16
    }

    /// <summary>
    /// Modbus exception codes sent back in an exception answer.
    /// </summary>
    public enum CheckReturnValue : byte
    {
        ILLEGAL_FUNCTION = 1,
        ILLEGAL_DATA_ADDRESS = 2,
        ILLEGAL_DATA_VALUE = 3
    }
}
