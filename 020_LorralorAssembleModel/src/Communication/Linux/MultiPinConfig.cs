/*
 * Byte-sized pin configuration kinds, numbered implicitly from Single as 0 to String as 5.
 */
namespace Lorralor.Assemble.Model.Communication.Linux
{
    public enum MultiPinConfig : byte
    {
        Single, PT1000, PWM, GPIO, Boolean, String
    }
}
