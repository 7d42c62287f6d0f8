/*
 * Builds a PID module stub with eight pins and overrides port assignment so that two marshaled
 * port types each claim a fixed group of pins at once. Pins are added out of address order, and
 * the index groups in both TryAssignPort overloads rely on that order. The overload taking a port
 * also binds it to each claimed pin and labels the pins by role.
 */
using System;
using System.Linq;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
	public class PidModulDummy : ModulDummyBase
	{
		public PidModulDummy(ulong address)
			: base(address)
		{
			Type = ModulTypes.Pid;
			PinDummy pin1 = new PinDummy { MAddress = 1 };
			PinDummy pin2 = new PinDummy { MAddress = 2 };
			PinDummy pin3 = new PinDummy { MAddress = 3 };
			PinDummy pin4 = new PinDummy { MAddress = 4 };
			PinDummy pin5 = new PinDummy { MAddress = 5 };
			PinDummy pin6 = new PinDummy { MAddress = 6 };
			PinDummy pin7 = new PinDummy { MAddress = 7 };
			PinDummy pin8 = new PinDummy { MAddress = 8 };

			pin1.AssignableTypes.Add(PortTypes.Double);
			pin2.AssignableTypes.Add(PortTypes.Double);
			pin3.AssignableTypes.Add(PortTypes.Double);
			pin4.AssignableTypes.Add(PortTypes.Double);
			pin5.AssignableTypes.Add(PortTypes.Int32);
			pin6.AssignableTypes.Add(PortTypes.Double64);
			pin7.AssignableTypes.Add(PortTypes.Double64);
			pin8.AssignableTypes.Add(PortTypes.Exosip64Marshaled);

			pin5.AssignableTypes.Add(PortTypes.MarshalValue);
			pin6.AssignableTypes.Add(PortTypes.Double64Marshaled);
			pin7.AssignableTypes.Add(PortTypes.Double64Marshaled);

			pin1.AssignableTypes.Add(PortTypes.MfcDoubleMarshaled);
			pin1.AssignableTypes.Add(PortTypes.MfcHfpDoubleMarshalled);
			pin2.AssignableTypes.Add(PortTypes.MfcDoubleMarshaled);

			pin1.AssignableTypes.Add(PortTypes.MfcDouble);
			pin2.AssignableTypes.Add(PortTypes.MfcDouble);
			pin3.AssignableTypes.Add(PortTypes.MfcDouble);
			pin4.AssignableTypes.Add(PortTypes.MfcDouble);

			pin1.AssignableTypes.Add(PortTypes.MfcHfpDouble);
			pin2.AssignableTypes.Add(PortTypes.MfcHfpDouble);
			pin3.AssignableTypes.Add(PortTypes.MfcHfpDouble);
			pin4.AssignableTypes.Add(PortTypes.MfcHfpDouble);

			// List order after these adds: index 0 = address 6, 1 = 7, 2 = 5, 3 = 8, 4 = 1, 5 = 2,
			// 6 = 3, 7 = 4; reordering these lines changes which pins the indexed groups below
			// claim.
			Pins.Add(pin6);
			Pins.Add(pin7);
			Pins.Add(pin5);
			Pins.Add(pin8);
			Pins.Add(pin1);
			Pins.Add(pin2);
			Pins.Add(pin3);
			Pins.Add(pin4);
		}

		public override bool TryAssignPort(PortTypes portType)
		{
			if (IsFull)
			{
				return false;
			}

			// An MfcHfpDoubleMarshalled port takes indices 0, 3, 4 and 5 (addresses 6, 8, 1, 2)
			// together or nothing; the pins' AssignableTypes are not consulted.
			if (portType == PortTypes.MfcHfpDoubleMarshalled)
			{
				if (Pins[0].IsFree && Pins[3].IsFree && Pins[4].IsFree && Pins[5].IsFree)
				{
					Pins[0].IsFree = false;
					Pins[3].IsFree = false;
					Pins[4].IsFree = false;
					Pins[5].IsFree = false;

					SetIsFull();
					return true;
				}
			}
			else if (portType == PortTypes.MfcDoubleMarshaled)
			{
				// An MfcDoubleMarshaled port tries indices 0, 4, 5 (addresses 6, 1, 2), then
				// indices 1, 6, 7 (addresses 7, 3, 4); if neither group is wholly free it returns
				// false without trying single pins.
				if (Pins[0].IsFree && Pins[4].IsFree && Pins[5].IsFree)
				{
					Pins[0].IsFree = false;
					Pins[4].IsFree = false;
					Pins[5].IsFree = false;
					SetIsFull();
					return true;
				}
				else if (Pins[1].IsFree && Pins[6].IsFree && Pins[7].IsFree)
				{
					Pins[1].IsFree = false;
					Pins[6].IsFree = false;
					Pins[7].IsFree = false;
					SetIsFull();
					return true;
				}
			}
			else
			{
				// Any other type takes the first free pin in list order that lists it, so Double
				// goes to address 1, then 2, 3, 4, and Double64 to address 6 before 7.
				foreach (PinDummy pin in Pins)
				{
					if (pin.IsFree)
					{
						if (pin.AssignableTypes.Contains(portType))
						{
							pin.IsFree = false;
							SetIsFull();
							return true;
						}
					}
				}
			}
			return false;
		}

		public override bool TryAssignPort(BasicPortBase item)
		{
			if (IsFull)
			{
				return false;
			}

			// Same grouping as the type-only overload, with the type read from the port's PortMfc.
			PortTypes type = item.PortMfc.PortType;

			if (type == PortTypes.MfcHfpDoubleMarshalled)
			{
				if (Pins[0].IsFree && Pins[3].IsFree && Pins[4].IsFree && Pins[5].IsFree)
				{
					Pins[0].IsFree = false;
					Pins[3].IsFree = false;
					Pins[4].IsFree = false;
					Pins[5].IsFree = false;

					Pins[0].Port = item;
					Pins[3].Port = item;
					Pins[4].Port = item;
					Pins[5].Port = item;

					// Labels follow list index, so address 6 is Pv, 8 is Gain, 1 is Setpoint and 2
					// is wFb.
					Pins[0].TextAppendix = "Pv";
					Pins[3].TextAppendix = "Gain";
					Pins[4].TextAppendix = "Setpoint";
					Pins[5].TextAppendix = "wFb";

					SetIsFull();
					return true;
				}
			}
			else if (type == PortTypes.MfcDoubleMarshaled)
			{
				if (Pins[0].IsFree && Pins[4].IsFree && Pins[5].IsFree)
				{
					Pins[0].IsFree = false;
					Pins[4].IsFree = false;
					Pins[5].IsFree = false;

					Pins[0].Port = item;
					Pins[4].Port = item;
					Pins[5].Port = item;

					Pins[0].TextAppendix = "Pv";
					Pins[4].TextAppendix = "Setpoint";
					Pins[5].TextAppendix = "wFb";

					SetIsFull();
					return true;
				}
				else if (Pins[1].IsFree && Pins[6].IsFree && Pins[7].IsFree)
				{
					Pins[1].IsFree = false;
					Pins[6].IsFree = false;
					Pins[7].IsFree = false;

					Pins[1].Port = item;
					Pins[6].Port = item;
					Pins[7].Port = item;

					Pins[1].TextAppendix = "Pv";
					Pins[6].TextAppendix = "Setpoint";
					Pins[7].TextAppendix = "wFb";

					SetIsFull();
					return true;
				}
			}
			else
			{
				foreach (PinDummy pin in Pins)
				{
					if (pin.IsFree)
					{
						if (pin.AssignableTypes.Contains(type))
						{
							// An Exosip64Marshaled port fits only when its ConfigType is 2;
							// otherwise the loop moves on, and since only address 8 lists that
							// type the call returns false.
							if (type == PortTypes.Exosip64Marshaled
                                && item.PortMfc.ConfigType != 2)
							{
								continue;
							}

							// An unassigned port takes the first matching free pin; an assigned
							// one only the pin with its own MAddress, so an assigned Double port
							// with MAddress 3 skips free addresses 1 and 2.
							if (!item.IsAssigned || item.MAddress == pin.MAddress)
							{
								pin.IsFree = false;
								pin.Port = item;
								SetIsFull();
								return true;
							}
						}
					}
				}
			}
			return false;
		}
	}
}
