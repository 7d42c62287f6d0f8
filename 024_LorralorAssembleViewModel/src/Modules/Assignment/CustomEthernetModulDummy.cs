/*
 * Builds a custom Ethernet module layout of a single pin, address 1, that accepts only Ethernet.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    /// <summary>
    /// The pin layout matches CustomModulDummy. Only the Type value set below differs.
    /// </summary>
    public class CustomEthernetModulDummy : ModulDummyBase
    {
        public CustomEthernetModulDummy(ulong address) : base(address)
        {
            Type = ModulTypes.CustomEthernet;
            PinDummy dummy1 = new PinDummy(){MAddress = 1};
            dummy1.AssignableTypes.Add(PortTypes.Ethernet);
            Pins.Add(dummy1);
        }
    }
}
