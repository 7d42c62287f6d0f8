namespace Lorralor.Assemble.Model.Communication.Wago {
    /// <summary>
    /// WAGO IP interface: the same fieldbus coupler as WAGO Modbus IP, reached over Modbus TCP,
    /// without the process image lock of the Modbus type.
    /// </summary>
    public class WagoComPort : WagoModbusComPort {
    }
}
