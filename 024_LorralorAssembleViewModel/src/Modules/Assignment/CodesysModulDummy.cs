/*
 * Builds a CoDeSys module layout of a single pin, address 1, that accepts only LVL.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    /// <summary>
    /// The layout is fixed. Only the address differs between instances.
    /// </summary>
    public class CodesysModulDummy : ModulDummyBase
    {
        public CodesysModulDummy(ulong address) : base(address)
        {
            Type = ModulTypes.CoDeSys;
            PinDummy dummy1 = new PinDummy(){MAddress = 1};
            dummy1.AssignableTypes.Add(PortTypes.LVL);
            Pins.Add(dummy1);
        }
    }
}
