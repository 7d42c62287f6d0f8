/*
 * Builds an EnOcean ESP3 module layout of a single pin, address 1, that accepts only RJ45.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    /// <summary>
    /// The layout is fixed. Only the address varies per instance.
    /// </summary>
    public class EnoceanESP3ModulDummy : ModulDummyBase
    {
        public EnoceanESP3ModulDummy(ulong address) : base(address)
        {
            Type = ModulTypes.EnoceanESP3;
            PinDummy dummy1 = new PinDummy(){MAddress = 1};
            dummy1.AssignableTypes.Add(PortTypes.RJ45);
            Pins.Add(dummy1);
        }
    }
}
