/*
 * Builds a module layout of a single pin, address 1, that accepts only DurchgangUndHoldetage.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    /// <summary>
    /// The module type and the pin's single port type share the same name.
    /// </summary>
    public class DundHModulDummy : ModulDummyBase
    {
        public DundHModulDummy(ulong address) : base(address)
        {
            Type = ModulTypes.DurchgangUndHoldetage;
            PinDummy dummy1 = new PinDummy(){MAddress = 1};
            dummy1.AssignableTypes.Add(PortTypes.DurchgangUndHoldetage);
            Pins.Add(dummy1);
        }
    }
}
