/*
 * Builds a DALI module layout of 97 pins, addresses 1 to 97, each accepting only DALIAdress.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    public class DaliModulDummy : ModulDummyBase
    {
        public DaliModulDummy(ulong address) : base(address)
        {
            Type = ModulTypes.DALI;

            // Loop indices 0–96 map to addresses 1–97, so the pin count is 97.
            for (int i = 0; i < 97; i++)
            {
                PinDummy dummy = new PinDummy(){MAddress = (UInt16)(i + 1)};
                dummy.AssignableTypes.Add(PortTypes.DALIAdress);
                Pins.Add(dummy);
            }
        }
    }
}
