/*
 * Lets a port expose its Modbus settings as one ModbusPortConfig.
 */
namespace Lorralor.Assemble.Model.Ports.Extensions
{
    public interface IModbusPortConfig
    {
        ModbusPortConfig ModbusConfig { get; }
    }
}
