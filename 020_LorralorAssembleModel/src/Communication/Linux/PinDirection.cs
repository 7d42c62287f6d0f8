/*
 * Byte-sized pin directions, numbered implicitly from Input as 0 to IOSync as 4.
 */
namespace Lorralor.Assemble.Model.Communication.Linux
{
    public enum PinDirection : byte
    {
        Input, Output, Inactive, InputOutput, IOSync
    }
}
