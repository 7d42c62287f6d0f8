using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Commands
{
    /// <summary>
    /// One read or write of a hardware port through the COM port (driver) of its module. Without
    /// a module or COM port the result is ComPortMissing with stop set; an exception of the driver
    /// comes back as a result, never thrown.
    /// </summary>
    public abstract class PortCommandMfc
    {
        protected readonly BasicPortBaseMfc Port;

        protected PortCommandMfc(BasicPortBaseMfc port)
        {
            Port = port;
        }

        public ResultInfo Execute()
        {
            IComPortMfc comPort = Port.Modul == null ? null : Port.Modul.ComPort;
            if (comPort == null)
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { Port.Name }, true);
            try
            {
                return Execute(comPort);
            }
            catch (Exception ex)
            {
                return new ResultInfo(ex, new string[] { GetType().Name, Port.Name });
            }
        }

        protected abstract ResultInfo Execute(IComPortMfc comPort);
    }

    /// <summary>
    /// Reads the port's value, or only the given connector's.
    /// </summary>
    public class GetValueCommand : PortCommandMfc
    {
        private readonly PortConnector _connector;

        public GetValueCommand(BasicPortBaseMfc port) : base(port) { }

        public GetValueCommand(BasicPortBaseMfc port, PortConnector connector) : base(port)
        {
            _connector = connector;
        }

        protected override ResultInfo Execute(IComPortMfc comPort)
        {
            return _connector == null ? comPort.GetPortValue(Port) : comPort.GetPortValue(Port, _connector);
        }
    }

    /// <summary>
    /// Writes the port's value, or only the given connector's.
    /// </summary>
    public class SetValueCommand : PortCommandMfc
    {
        private readonly PortConnector _connector;

        public SetValueCommand(BasicPortBaseMfc port) : base(port) { }

        public SetValueCommand(BasicPortBaseMfc port, PortConnector connector) : base(port)
        {
            _connector = connector;
        }

        protected override ResultInfo Execute(IComPortMfc comPort)
        {
            return _connector == null ? comPort.SetPortValue(Port) : comPort.SetPortValue(Port, _connector);
        }
    }

    public class GetConfigCommand : PortCommandMfc
    {
        public GetConfigCommand(BasicPortBaseMfc port) : base(port) { }

        protected override ResultInfo Execute(IComPortMfc comPort)
        {
            return comPort.GetPortConfig(Port);
        }
    }

    public class SetConfigCommand : PortCommandMfc
    {
        public SetConfigCommand(BasicPortBaseMfc port) : base(port) { }

        protected override ResultInfo Execute(IComPortMfc comPort)
        {
            return comPort.SetPortConfig(Port);
        }
    }

    public class GetKombiModeCommand : PortCommandMfc
    {
        public GetKombiModeCommand(KombiPortBaseMfc port) : base(port) { }

        protected override ResultInfo Execute(IComPortMfc comPort)
        {
            return comPort.GetPortMode((KombiPortBaseMfc)Port);
        }
    }

    public class SetKombiModeCommand : PortCommandMfc
    {
        public SetKombiModeCommand(KombiPortBaseMfc port) : base(port) { }

        protected override ResultInfo Execute(IComPortMfc comPort)
        {
            return comPort.SetPortMode((KombiPortBaseMfc)Port);
        }
    }
}
