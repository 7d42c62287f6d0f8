using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Linux;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication.Raspberry
{
    /// <summary>
    /// Raspberry GPIO through the sysfs files of the Linux driver. A Raspberry module is one pin:
    /// its address is the GPIO number, an output on a RaspberryDigitalOut module and an input
    /// otherwise.
    /// </summary>
    public class RaspberryComPort : LinuxComPort
    {
        private readonly Dictionary<ulong, FilePinHandle> _pins = new Dictionary<ulong, FilePinHandle>();

        public override ResultInfo InitializeModul(AnyModulMfc modul)
        {
            if (!_pins.ContainsKey(modul.Address))
            {
                FilePinHandle pin = new FilePinHandle
                {
                    Name = "Raspberry: GPIO " + modul.Address,
                    Direction = modul.ModulType == (ushort)ModulTypes.RaspberryDigitalOut ? PinDirection.Output : PinDirection.Input,
                    Gpio = (ushort)modul.Address,
                    MultiConfig = MultiPinConfig.GPIO
                };
                Driver.AllocatePin(pin);
                _pins.Add(modul.Address, pin);
            }
            return ResultInfo.OK;
        }

        public override ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            FilePinHandle pin;
            if (_pins.TryGetValue(modul.Address, out pin))
            {
                Driver.ReleasePin(pin);
                _pins.Remove(modul.Address);
            }
            return ResultInfo.OK;
        }

        private FilePinHandle GetPin(BasicPortBaseMfc port)
        {
            FilePinHandle pin = null;
            if (port.Modul != null)
                _pins.TryGetValue(port.Modul.Address, out pin);
            return pin;
        }

        public override ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            FilePinHandle pin = GetPin(port);
            if (pin == null)
                return new ResultInfo(SystemMessageId.AddressOutOfRange, new string[] { port.Name }, true);
            try
            {
                return Driver.GetPortConnectorValue(connector, pin) ? ResultInfo.OK : new ResultInfo(SystemMessageId.InitializePortError, new string[] { pin.Name }, true);
            }
            catch (Exception e)
            {
                return new ResultInfo(e, new string[] { "RaspberryComPort.GetPortValue " + pin.Name });
            }
        }

        public override ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            FilePinHandle pin = GetPin(port);
            if (pin == null)
                return new ResultInfo(SystemMessageId.AddressOutOfRange, new string[] { port.Name }, true);
            try
            {
                Driver.SetPortConnectorValue(connector, pin);
                return ResultInfo.OK;
            }
            catch (Exception e)
            {
                return new ResultInfo(e, new string[] { "RaspberryComPort.SetPortValue " + pin.Name });
            }
        }
    }
}
