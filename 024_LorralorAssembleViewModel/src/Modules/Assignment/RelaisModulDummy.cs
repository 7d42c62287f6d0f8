/*
 * Builds a module stub of type RelayOutput342 with six pins at addresses 1 to 6, each accepting
 * Int32 and MarshalValue ports.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
	public class RelaisModulDummy : ModulDummyBase
	{
		public RelaisModulDummy(ulong address) : base(address)
		{
			Type = ModulTypes.RelayOutput342;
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
			PinDummy pin6 = new PinDummy
			{
				MAddress = 6
			};

			// Every pin gets the same two types, so no pin is reserved for one kind of port.
			pin1.AssignableTypes.Add(PortTypes.Int32);
			pin2.AssignableTypes.Add(PortTypes.Int32);
			pin3.AssignableTypes.Add(PortTypes.Int32);
			pin4.AssignableTypes.Add(PortTypes.Int32);
			pin5.AssignableTypes.Add(PortTypes.Int32);
			pin6.AssignableTypes.Add(PortTypes.Int32);

			pin1.AssignableTypes.Add(PortTypes.MarshalValue);
			pin2.AssignableTypes.Add(PortTypes.MarshalValue);
			pin3.AssignableTypes.Add(PortTypes.MarshalValue);
			pin4.AssignableTypes.Add(PortTypes.MarshalValue);
			pin5.AssignableTypes.Add(PortTypes.MarshalValue);
			pin6.AssignableTypes.Add(PortTypes.MarshalValue);

			// Pins are added in address order, so list index 0 holds address 1 and index 5 holds
			// address 6.
			Pins.Add(pin1);
			Pins.Add(pin2);
			Pins.Add(pin3);
			Pins.Add(pin4);
			Pins.Add(pin5);
			Pins.Add(pin6);
		}
	}
}
