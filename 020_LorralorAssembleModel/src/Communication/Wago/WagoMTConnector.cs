using Lorralor.Assemble.Model.Compatibility;
using MBusTunnel = Wago.MBusConnector.MBusTunnelProtocol.MBusTunnel;

namespace Lorralor.Assemble.Model.Communication.Wago
{
    /// <summary>
    /// The M-Bus tunnel of a WAGO M-Bus terminal at the terminal's baud rate: opened by Start,
    /// reopened before a frame when the terminal has dropped it.
    /// </summary>
    public class WagoMTConnector
    {
        private readonly int _speed;

        public WagoMTConnector(MBusTunnel tunnel, int speed)
        {
            WMbusTunnel = tunnel;
            _speed = speed;
        }

        public MBusTunnel WMbusTunnel { get; }

        public bool Start()
        {
            bool ok = WMbusTunnel.OpenMBusTunnel(_speed);
            if (!ok)
                LogMfc.Debug("WagoMTConnector: opening the M-Bus tunnel at " + _speed + " Bd failed");
            return ok;
        }

        public bool SendFrame(byte[] frame)
        {
            if (!WMbusTunnel.IsTunnelEstablished)
            {
                Start();
                return false;
            }
            return WMbusTunnel.SendMBusFrame(frame);
        }
    }
}
