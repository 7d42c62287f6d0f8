/*
 * Builds a custom module layout of a single pin, address 1, that accepts only Ethernet.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    /// <summary>
    /// Only Type sets this class apart from CustomEthernetModulDummy's layout.
    /// </summary>
    public class CustomModulDummy : ModulDummyBase
    {
        public CustomModulDummy(ulong address) : base(address)
        {
            Type = ModulTypes.Custom;
            PinDummy dummy1 = new PinDummy(){MAddress = 1};
            dummy1.AssignableTypes.Add(PortTypes.Ethernet);
            Pins.Add(dummy1);
        }
    }
}
