/*
 * Builds the pin layout of an analog mix module and lets a caller claim NTC pins from it. The
 * constructor creates eight pins with addresses 1 to 8 and adds them to Pins in that order, so
 * list index i always holds address i + 1. TryAssignPort depends on that order. It treats indices
 * 0–3 as the input bank and 4–7 as the output bank. It marks the first free pin of the chosen bank
 * as taken, then calls SetIsFull.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    public class AnalogMixModulDummy : ModulDummyBase
    {
        public AnalogMixModulDummy(ulong address) : base(address)
        {
            Type = ModulTypes.AnalogMix;

            // Pins 1–4 form the bank that takes three port types.
            PinDummy dummy1 = new PinDummy(){MAddress = 1};
            PinDummy dummy2 = new PinDummy(){MAddress = 2};
            PinDummy dummy3 = new PinDummy(){MAddress = 3};
            PinDummy dummy4 = new PinDummy(){MAddress = 4};

            PinDummy dummy5 = new PinDummy(){MAddress = 5};
            PinDummy dummy6 = new PinDummy(){MAddress = 6};
            PinDummy dummy7 = new PinDummy(){MAddress = 7};
            PinDummy dummy8 = new PinDummy(){MAddress = 8};

            dummy1.AssignableTypes.Add(PortTypes.NTC);
            dummy2.AssignableTypes.Add(PortTypes.NTC);
            dummy3.AssignableTypes.Add(PortTypes.NTC);
            dummy4.AssignableTypes.Add(PortTypes.NTC);

            dummy1.AssignableTypes.Add(PortTypes.Pt1000);
            dummy2.AssignableTypes.Add(PortTypes.Pt1000);
            dummy3.AssignableTypes.Add(PortTypes.Pt1000);
            dummy4.AssignableTypes.Add(PortTypes.Pt1000);

            dummy1.AssignableTypes.Add(PortTypes.AnalogInput);
            dummy2.AssignableTypes.Add(PortTypes.AnalogInput);
            dummy3.AssignableTypes.Add(PortTypes.AnalogInput);
            dummy4.AssignableTypes.Add(PortTypes.AnalogInput);


            // Pins 5–8 get NTC only. An output NTC request in TryAssignPort therefore lands on a
            // pin whose only assignable type is NTC.
            dummy5.AssignableTypes.Add(PortTypes.NTC);
            dummy6.AssignableTypes.Add(PortTypes.NTC);
            dummy7.AssignableTypes.Add(PortTypes.NTC);
            dummy8.AssignableTypes.Add(PortTypes.NTC);


            // The add order must stay 1 to 8, because TryAssignPort picks banks by list index, not
            // by MAddress.
            Pins.Add(dummy1);
            Pins.Add(dummy2);
            Pins.Add(dummy3);
            Pins.Add(dummy4);

            Pins.Add(dummy5);
            Pins.Add(dummy6);
            Pins.Add(dummy7);
            Pins.Add(dummy8);
        }

        /// <summary>
        /// Returns true only when an NTC pin was claimed. Any other port type returns false and
        /// changes nothing.
        /// </summary>
        public bool TryAssignPort(PortTypes portType, bool isOutput)
        {
            // Once IsFull is set, every request is refused without looking at the pins.
            if (IsFull)
                return false;

            if (portType == PortTypes.NTC)
            {
                if (isOutput == false)
                {
                    // Example: if pins 1 and 2 are taken, an input request claims index 2 (address
                    // 3). If all of 1–4 are taken, it falls through to false, even when pins 5–8
                    // are free.
                    for (int i = 0; i < 4; i++)
                    {
                        if (Pins[i].IsFree)
                        {
                            Pins[i].IsFree = false;
                            // SetIsFull runs after each successful claim, before returning, so the
                            // next call's IsFull check sees the new pin state.
                            SetIsFull();
                            return true;
                        }
                    }
                }
                else
                {
                    // Output requests scan indices 4–7 (addresses 5–8) only.
                    for (int i = 4; i < 8; i++)
                    {
                        if (Pins[i].IsFree)
                        {
                            Pins[i].IsFree = false;
                            SetIsFull();
                            return true;
                        }
                    }
                }
            }
            // Reached for non-NTC types and when the chosen bank has no free pin.
            return false;
        }
    }
}
