/*
 * A single method, SetPortValue, which returns a bool result to its caller.
 */
namespace Lorralor.Assemble.Model.Ports
{
    public interface IOutputPort
    {
        bool SetPortValue();
    }
}
