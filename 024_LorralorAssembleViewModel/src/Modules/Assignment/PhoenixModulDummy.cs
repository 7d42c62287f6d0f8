/*
 * Builds a module stub from a pin count, firmware text and module type, where the port types every
 * pin accepts are looked up from the module type. Both constructors set Type before calling
 * AssignablePortTypes, because that lookup switches on it. The constructor that also takes a
 * module can give coupler modules extra pins whose addresses come from that module's address
 * assignment instead of the running index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
	public class PhoenixModulDummy : ModulDummyBase
	{
		private string mFirmware;

		public PhoenixModulDummy(ModulBase modul, ulong address, int count, string firmware, ModulTypes type)
			: base(address)
		{
			Firmware = firmware;
			Type = type;

			List<PortTypes> availableTypes = AssignablePortTypes();
			for (int i = 0; i < count; i++)
			{
				PinDummy pin = new PinDummy
				{
					MAddress = (UInt16)(i + 1)
				};
				// Only coupler types are renumbered, and only for pin indices above 31; indices 0
				// to 31 keep addresses 1 to 32.
				if (Type == ModulTypes.ECatCoupler || Type == ModulTypes.ECatCouplerCompact)
				{
					if (i > 31)
					{
						IDynamicPins cpldModul = modul as IDynamicPins;

						// A module that is not IDynamicPins leaves the extra pins at address i +
						// 1.
						if (cpldModul != null)
						{
							// Pin index i maps to the (i − 32)th assignment value in enumeration
							// order, parsed as a decimal number; with count 34, index 32 takes the
							// first value and index 33 the second. Fewer than count − 32 values
							// makes the array index throw, and a non-numeric value makes Convert
							// throw.
							String val = cpldModul.AddressAssignment.Values.ToArray()[i - 32];
							pin.MAddress = Convert.ToUInt16(val);
						}
					}
				}
				pin.AssignableTypes.AddRange(availableTypes);
				Pins.Add(pin);
			}

		}

		public PhoenixModulDummy(ulong address, int count, string firmware, ModulTypes type)
			: base(address)
		{
			Firmware = firmware;
			Type = type;

			List<PortTypes> availableTypes = AssignablePortTypes();
			for (int i = 0; i < count; i++)
			{
				PinDummy pin = new PinDummy
				{
					MAddress = (UInt16)(i + 1)
				};

				pin.AssignableTypes.AddRange(availableTypes);
				Pins.Add(pin);
			}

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

		/// <summary>
		/// Returns a new list on each call; a module type with no case here gives an empty list, so
		/// its pins accept no port type.
		/// </summary>
		private List<PortTypes> AssignablePortTypes()
		{
			List<PortTypes> availableTypes = new List<PortTypes>();

			switch (this.Type)
			{
				case ModulTypes.AnalogInput:
				case ModulTypes.AnalogInput320:
				case ModulTypes.AnalogInput540:
				case ModulTypes.AnalogInput545:
					availableTypes.Add(PortTypes.Double);
					availableTypes.Add(PortTypes.MfcDouble);
					availableTypes.Add(PortTypes.MfcHfpDouble);
					break;
				case ModulTypes.Frequency:
					availableTypes.Add(PortTypes.Double);
					break;
				case ModulTypes.AnalogOutput:
				case ModulTypes.AnalogOutput330:
				case ModulTypes.AnalogOutput530:
					availableTypes.Add(PortTypes.Int32);
					availableTypes.Add(PortTypes.MarshalValue);
					break;
				case ModulTypes.PT100Temperature:
				case ModulTypes.PT100Temperature600:
				case ModulTypes.ThermoElementType:
				case ModulTypes.AnalogInput433:
				case ModulTypes.AnalogInput435:
				case ModulTypes.AnalogInput546:
				case ModulTypes.Acceleration630:
					availableTypes.Add(PortTypes.Exosip64Marshaled);
					break;
				case ModulTypes.Acceleration616:
					availableTypes.Add(PortTypes.Double64);
					availableTypes.Add(PortTypes.Double64Marshaled);
					break;
				case ModulTypes.DigitalInput311:
					availableTypes.Add(PortTypes.Boolean);
					break;
				case ModulTypes.Expansion:
				case ModulTypes.Frequency430:
					availableTypes.Add(PortTypes.Exosip64);
					break;
				case ModulTypes.AnalogInputDecimal:
					availableTypes.Add(PortTypes.Double);
					availableTypes.Add(PortTypes.DoubleMarshalValue);
					break;
				case ModulTypes.ECatCoupler:
				case ModulTypes.ECatCouplerCompact:
					availableTypes.Add(PortTypes.ECatValue);
					availableTypes.Add(PortTypes.ECatMarshaled);
					availableTypes.Add(PortTypes.ECatDynamic);
					break;
				case ModulTypes.AnalogInput420:
				case ModulTypes.AnalogInput332:
					availableTypes.Add(PortTypes.Double);
					availableTypes.Add(PortTypes.DoubleMarshalValue);
					availableTypes.Add(PortTypes.Int32);
					availableTypes.Add(PortTypes.MarshalValue);
					break;
				default:
					break;
			}
			return availableTypes;
		}

		/// <summary>
		/// String.Format joins firmware and base text with a space, so firmware F gives "F "
		/// followed by the base text; a null firmware leaves only the leading space.
		/// </summary>
		public override String TypeString
		{
			get
			{
				return String.Format("{0} {1}", Firmware, base.TypeString);
			}
		}
	}
}
