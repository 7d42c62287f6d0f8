/*
 * Builds a KNX module layout of a single pin, address 1, that accepts KnxThree and KnxFour.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    /// <summary>
    /// The one pin carries both KNX port types, in the order KnxThree then KnxFour.
    /// </summary>
    public class KnxModulDummy : ModulDummyBase
    {
        public KnxModulDummy(ulong address) : base(address)
        {
            Type = ModulTypes.Knx;
            PinDummy dummy1 = new PinDummy(){MAddress = 1};
            dummy1.AssignableTypes.Add(PortTypes.KnxThree);
            dummy1.AssignableTypes.Add(PortTypes.KnxFour);
            Pins.Add(dummy1);
        }
    }
}
