/*
 * Builds a one-pin module stub of type OpcXml; its single pin, at address 1, accepts only Exosip
 * ports.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
	public class OpcXmlModulDummy : ModulDummyBase
	{
		public OpcXmlModulDummy(ulong address) : base(address)
		{
			Type = ModulTypes.OpcXml;
			PinDummy pin1 = new PinDummy
			{
				MAddress = 1
			};
			pin1.AssignableTypes.Add(PortTypes.Exosip);
			Pins.Add(pin1);
		}
	}
}
