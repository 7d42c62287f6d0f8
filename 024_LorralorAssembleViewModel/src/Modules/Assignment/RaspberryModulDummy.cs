/*
 * Builds a one-pin module stub whose pin, at address 1, accepts port types chosen by the given
 * module type.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
	public class RaspberryModulDummy : ModulDummyBase
	{
		private String mFirmware;

		public RaspberryModulDummy(ulong address, ModulTypes type)
			: base(address)
		{
			Type = type;

			PinDummy pin1 = new PinDummy
			{
				MAddress = 1
			};

			// Only DigitalInput and DigitalOutput add types; any other module type leaves the pin
			// with an empty list.
			switch (this.Type)
			{
				case ModulTypes.DigitalInput:
					pin1.AssignableTypes.Add(PortTypes.Double);
					break;
				case ModulTypes.DigitalOutput:
					pin1.AssignableTypes.Add(PortTypes.Int32);
					pin1.AssignableTypes.Add(PortTypes.MarshalValue);
					break;
			}


			Pins.Add(pin1);
		}

		public String Firmware
		{
			get
			{
				return mFirmware;
			}
			set
			{
				mFirmware = value;
			}
		}
	}
}
