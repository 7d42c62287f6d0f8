namespace Lorralor.Assemble.Model.Communication.Wago {
    /// <summary>
    /// WAGO SRC extension: a WAGO coupler on the SRC board's serial port, reached over Modbus RTU
    /// (CommunicationInterface sets the connection type).
    /// </summary>
    public class WagoSrcExtComPort : WagoModbusComPort {
    }
}
