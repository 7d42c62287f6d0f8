using System.Collections.Generic;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Linux;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication.Raspberry
{
    /// <summary>
    /// Raspberry GPIO through the sysfs files of the Linux driver. A port's MAddress is its GPIO
    /// number; it is an output on a RaspberryDigitalOut module and an input otherwise.
    /// </summary>
    public class RaspberryComPort : LinuxComPort
    {
        public RaspberryComPort()
        {
            IOPathList = new Dictionary<ushort, FilePinHandle>();
        }

        public override ResultInfo InitializeModul(AnyModulMfc modul)
        {
            PinDirection direction = modul.ModulType == (ushort)ModulTypes.RaspberryDigitalOut ? PinDirection.Output : PinDirection.Input;
            foreach (PortBaseMfc port in modul.PortListMfc.Values)
            {
                if (port is BasicPortBaseMfc && !IOPathList.ContainsKey(port.MAddress))
                    IOPathList.Add(port.MAddress, new FilePinHandle { Name = "Raspberry: GPIO " + port.MAddress, Direction = direction, Gpio = port.MAddress, MultiConfig = MultiPinConfig.GPIO });
            }
            return base.InitializeModul(modul);
        }
    }
}
