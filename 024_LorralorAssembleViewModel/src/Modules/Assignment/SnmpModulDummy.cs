/*
 * Builds a one-pin module stub of type Snmp; its pin, at address 1, accepts only Byte2Marshaled
 * ports.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
	public class SnmpModulDummy : ModulDummyBase
	{
		public SnmpModulDummy(ulong address) : base(address)
		{
			Type = ModulTypes.Snmp;
			PinDummy pin1 = new PinDummy
			{
				MAddress = 1
			};
			pin1.AssignableTypes.Add(PortTypes.Byte2Marshaled);
			Pins.Add(pin1);
		}
	}
}
