/*
 * Builds an M-Bus module layout of a single pin, address 1, that accepts only MBusSlave.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    /// <summary>
    /// The layout is fixed. Only the address passed to the base constructor varies.
    /// </summary>
    public class MBusModulDummy : ModulDummyBase
    {
        public MBusModulDummy(ulong address) : base(address)
        {
            Type = ModulTypes.MBus;
            PinDummy dummy1 = new PinDummy(){MAddress = 1};
            dummy1.AssignableTypes.Add(PortTypes.MBusSlave);
            Pins.Add(dummy1);
        }
    }
}
