/*
 * Builds a module stub of type SmiSlave with 16 pins, each accepting only Int64 ports.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
	public class SmiModulDummy : ModulDummyBase
	{
		public SmiModulDummy(ulong address) : base(address)
		{
			Type = ModulTypes.SmiSlave;
			for (int i = 0; i < 16; i++)
			{
				// Addresses run from 0 to 15, starting at zero rather than one.
				PinDummy pin = new PinDummy
				{
					MAddress = (UInt16)i
				};
				pin.AssignableTypes.Add(PortTypes.Int64);
				Pins.Add(pin);
			}

		}
	}
}
