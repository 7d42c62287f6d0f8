/*
 * Int-backed transport choice; None is 0, the default for an unset field.
 */
namespace Lorralor.Assemble.Model.Communication.Modbus
{
    public enum ConnectionTypes
    {
        None, TCP, RTU
    }
}
