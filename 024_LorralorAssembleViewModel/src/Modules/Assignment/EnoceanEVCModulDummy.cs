/*
 * Builds an EnOcean EVC module with count pins, numbered 1 to count, each accepting only RJ45.
 * Both constructors build the same pins. Type is always set to EnOceanEVC, whatever type value is
 * passed.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    public class EnoceanEVCModulDummy : ModulDummyBase
    {
        /// <summary>
        /// Produces the same pins as the four-argument constructor. A count of zero or less leaves
        /// Pins empty.
        /// </summary>
        public EnoceanEVCModulDummy(ModulBase modul, ulong address, int count, string firmware, ModulTypes type) : base(address)
        {
            Type = ModulTypes.EnOceanEVC;
            for (int i = 0; i < count; i++)
            {
                PinDummy dummy = new PinDummy(){MAddress = (UInt16)(i + 1)};
                dummy.AssignableTypes.Add(PortTypes.RJ45);
                Pins.Add(dummy);
            }
        }

        /// <summary>
        /// For count 3, the pins get addresses 1, 2 and 3. Addresses wrap past 65535 through the
        /// unchecked UInt16 cast.
        /// </summary>
        public EnoceanEVCModulDummy(ulong address, int count, string firmware, ModulTypes type) : base(address)
        {
            Type = ModulTypes.EnOceanEVC;
            for (int i = 0; i < count; i++)
            {
                PinDummy dummy = new PinDummy(){MAddress = (UInt16)(i + 1)};
                dummy.AssignableTypes.Add(PortTypes.RJ45);
                Pins.Add(dummy);
            }
        }
    }
}
