/*
 * Builds a module stub of type TemperatureController with nine pins at addresses 1 to 9. Pins 1 to
 * 8 accept Double, MfcDouble, MfcHfpDouble and DoubleMarshaled ports, pins 1 and 2 also accept
 * ExosipMarshaled and Exosip64, and pin 9 accepts only Boolean.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
	public class TemperaturModulDummy : ModulDummyBase
	{
		public TemperaturModulDummy(ulong address) : base(address)
		{
			Type = ModulTypes.TemperatureController;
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
			PinDummy pin7 = new PinDummy
			{
				MAddress = 7
			};
			PinDummy pin8 = new PinDummy
			{
				MAddress = 8
			};
			PinDummy pin9 = new PinDummy
			{
				MAddress = 9
			};

			// Only addresses 1 and 2 take the Exosip types, so those ports have just two candidate
			// pins.
			pin1.AssignableTypes.Add(PortTypes.ExosipMarshaled);
			pin2.AssignableTypes.Add(PortTypes.ExosipMarshaled);
			pin1.AssignableTypes.Add(PortTypes.Exosip64);
			pin2.AssignableTypes.Add(PortTypes.Exosip64);
			pin1.AssignableTypes.Add(PortTypes.Double);
			pin2.AssignableTypes.Add(PortTypes.Double);
			pin3.AssignableTypes.Add(PortTypes.Double);
			pin4.AssignableTypes.Add(PortTypes.Double);
			pin5.AssignableTypes.Add(PortTypes.Double);
			pin6.AssignableTypes.Add(PortTypes.Double);
			pin7.AssignableTypes.Add(PortTypes.Double);
			pin8.AssignableTypes.Add(PortTypes.Double);
			// Pin 9 is the only pin for Boolean ports and gets none of the double types added
			// below.
			pin9.AssignableTypes.Add(PortTypes.Boolean);

			// The MfcDouble, MfcHfpDouble and DoubleMarshaled groups below cover pins 1 to 8 alike
			// and skip pin 9.
			pin1.AssignableTypes.Add(PortTypes.MfcDouble);
			pin2.AssignableTypes.Add(PortTypes.MfcDouble);
			pin3.AssignableTypes.Add(PortTypes.MfcDouble);
			pin4.AssignableTypes.Add(PortTypes.MfcDouble);
			pin5.AssignableTypes.Add(PortTypes.MfcDouble);
			pin6.AssignableTypes.Add(PortTypes.MfcDouble);
			pin7.AssignableTypes.Add(PortTypes.MfcDouble);
			pin8.AssignableTypes.Add(PortTypes.MfcDouble);

			pin1.AssignableTypes.Add(PortTypes.MfcHfpDouble);
			pin2.AssignableTypes.Add(PortTypes.MfcHfpDouble);
			pin3.AssignableTypes.Add(PortTypes.MfcHfpDouble);
			pin4.AssignableTypes.Add(PortTypes.MfcHfpDouble);
			pin5.AssignableTypes.Add(PortTypes.MfcHfpDouble);
			pin6.AssignableTypes.Add(PortTypes.MfcHfpDouble);
			pin7.AssignableTypes.Add(PortTypes.MfcHfpDouble);
			pin8.AssignableTypes.Add(PortTypes.MfcHfpDouble);

			pin1.AssignableTypes.Add(PortTypes.DoubleMarshaled);
			pin2.AssignableTypes.Add(PortTypes.DoubleMarshaled);
			pin3.AssignableTypes.Add(PortTypes.DoubleMarshaled);
			pin4.AssignableTypes.Add(PortTypes.DoubleMarshaled);
			pin5.AssignableTypes.Add(PortTypes.DoubleMarshaled);
			pin6.AssignableTypes.Add(PortTypes.DoubleMarshaled);
			pin7.AssignableTypes.Add(PortTypes.DoubleMarshaled);
			pin8.AssignableTypes.Add(PortTypes.DoubleMarshaled);

			// Pins are added in address order, so pin 9 ends up last, at list index 8.
			Pins.Add(pin1);
			Pins.Add(pin2);
			Pins.Add(pin3);
			Pins.Add(pin4);
			Pins.Add(pin5);
			Pins.Add(pin6);
			Pins.Add(pin7);
			Pins.Add(pin8);
			Pins.Add(pin9);
		}
	}
}
