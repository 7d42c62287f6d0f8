/*
 * Builds a module stub of type Phase with five pins at addresses 1 to 5, each of which accepts
 * both Double64 and Double64Marshaled ports.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
	public class PhaseModulDummy : ModulDummyBase
	{
		public PhaseModulDummy(ulong address) : base(address)
		{
			Type = ModulTypes.Phase;
			PinDummy pin1 = new PinDummy
			{
				MAddress = 1
			};
			PinDummy pin2 = new PinDummy
			{
				MAddress = 2
			};
			PinDummy pin3 = new PinDummy
			{
				MAddress = 3
			};
			PinDummy pin4 = new PinDummy
			{
				MAddress = 4
			};
			PinDummy pin5 = new PinDummy
			{
				MAddress = 5
			};
			// Every pin gets the same pair of types, so for either type the five pins are
			// interchangeable.
			pin1.AssignableTypes.Add(PortTypes.Double64);
			pin2.AssignableTypes.Add(PortTypes.Double64);
			pin3.AssignableTypes.Add(PortTypes.Double64);
			pin4.AssignableTypes.Add(PortTypes.Double64);
			pin5.AssignableTypes.Add(PortTypes.Double64);
			pin1.AssignableTypes.Add(PortTypes.Double64Marshaled);
			pin2.AssignableTypes.Add(PortTypes.Double64Marshaled);
			pin3.AssignableTypes.Add(PortTypes.Double64Marshaled);
			pin4.AssignableTypes.Add(PortTypes.Double64Marshaled);
			pin5.AssignableTypes.Add(PortTypes.Double64Marshaled);

			// Pins are added in address order, so each pin's list index is its address minus one.
			Pins.Add(pin1);
			Pins.Add(pin2);
			Pins.Add(pin3);
			Pins.Add(pin4);
			Pins.Add(pin5);
		}
	}
}
