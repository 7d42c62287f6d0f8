/*
 * Builds a BACnet module layout of a single pin, address 1, that accepts only BacnetMassage.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    /// <summary>
    /// Every BACnet module gets this one pin, and its layout does not depend on any argument but
    /// the address.
    /// </summary>
    public class BacnetModulDummy : ModulDummyBase
    {
        public BacnetModulDummy(ulong address) : base(address)
        {
            Type = ModulTypes.Bacnet;
            PinDummy dummy1 = new PinDummy(){MAddress = 1};
            dummy1.AssignableTypes.Add(PortTypes.BacnetMassage);
            Pins.Add(dummy1);
        }
    }
}
