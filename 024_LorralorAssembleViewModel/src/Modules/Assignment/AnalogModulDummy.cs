/*
 * Builds the eight-pin layout of an analog module, with addresses 1 to 8. Which port types each
 * pin accepts depends on the firmware ID passed in. Every pin accepts NTC. Only firmware IDs above
 * 7 add Pt1000 and AnalogInput. The pins are added to Pins in address order, so list index i holds
 * address i + 1.
 */
using System;
using Lorralor.Assemble.Model.Modules;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    public class AnalogModulDummy : ModulDummyBase
    {
        /// <summary>
        /// firmwareID decides the capability set. The address is passed to the base constructor
        /// unchanged.
        /// </summary>
        public AnalogModulDummy(ulong address, UInt16 firmwareID) : base(address)
        {
            Type = ModulTypes.Analog;
            PinDummy dummy1 = new PinDummy(){MAddress = 1};
            PinDummy dummy2 = new PinDummy(){MAddress = 2};
            PinDummy dummy3 = new PinDummy(){MAddress = 3};
            PinDummy dummy4 = new PinDummy(){MAddress = 4};

            PinDummy dummy5 = new PinDummy(){MAddress = 5};
            PinDummy dummy6 = new PinDummy(){MAddress = 6};
            PinDummy dummy7 = new PinDummy(){MAddress = 7};
            PinDummy dummy8 = new PinDummy(){MAddress = 8};

            // NTC is added first on every pin, so it heads each AssignableTypes list whatever the
            // firmware.
            dummy1.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy2.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy3.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy4.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy5.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy6.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy7.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy8.AssignableTypes.Add(Model.Ports.PortTypes.NTC);

            // Strictly greater than 7. Firmware 7 leaves each pin with NTC alone. Firmware 8 gives
            // each pin NTC, Pt1000 and AnalogInput, in that order.
            if (firmwareID > 7)
            {
                // All eight pins get the same upgrade. No bank is treated differently, unlike the
                // mix module.
                dummy1.AssignableTypes.Add(Model.Ports.PortTypes.Pt1000);
                dummy2.AssignableTypes.Add(Model.Ports.PortTypes.Pt1000);
                dummy3.AssignableTypes.Add(Model.Ports.PortTypes.Pt1000);
                dummy4.AssignableTypes.Add(Model.Ports.PortTypes.Pt1000);
                dummy5.AssignableTypes.Add(Model.Ports.PortTypes.Pt1000);
                dummy6.AssignableTypes.Add(Model.Ports.PortTypes.Pt1000);
                dummy7.AssignableTypes.Add(Model.Ports.PortTypes.Pt1000);
                dummy8.AssignableTypes.Add(Model.Ports.PortTypes.Pt1000);

                dummy1.AssignableTypes.Add(Model.Ports.PortTypes.AnalogInput);
                dummy2.AssignableTypes.Add(Model.Ports.PortTypes.AnalogInput);
                dummy3.AssignableTypes.Add(Model.Ports.PortTypes.AnalogInput);
                dummy4.AssignableTypes.Add(Model.Ports.PortTypes.AnalogInput);
                dummy5.AssignableTypes.Add(Model.Ports.PortTypes.AnalogInput);
                dummy6.AssignableTypes.Add(Model.Ports.PortTypes.AnalogInput);
                dummy7.AssignableTypes.Add(Model.Ports.PortTypes.AnalogInput);
                dummy8.AssignableTypes.Add(Model.Ports.PortTypes.AnalogInput);
            }

            // Add order keeps list index and MAddress in step (index 0 is address 1).
            Pins.Add(dummy1);
            Pins.Add(dummy2);
            Pins.Add(dummy3);
            Pins.Add(dummy4);

            Pins.Add(dummy5);
            Pins.Add(dummy6);
            Pins.Add(dummy7);
            Pins.Add(dummy8);
        }
    }
}
