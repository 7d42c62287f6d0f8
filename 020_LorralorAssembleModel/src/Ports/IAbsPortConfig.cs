/*
 * Delay and runtime as whole seconds in uint, which can't be negative, plus an on value.
 */
namespace Lorralor.Assemble.Model.Ports
{
    public interface IAbsPortConfig
    {
        uint DelaySEC { get; set; }
        uint RuntimeSEC { get; set; }
        double OnValue { get; set; }
    }
}
