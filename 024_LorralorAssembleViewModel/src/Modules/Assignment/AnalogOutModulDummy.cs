/*
 * Builds the pin layout of an analog output module. It creates eight pins with addresses 1 to 8,
 * each accepting only NTC, and adds them to Pins in address order. Nothing depends on firmware,
 * and there is no assignment method, so the layout is fixed after construction.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    public class AnalogOutModulDummy : ModulDummyBase
    {
        public AnalogOutModulDummy(ulong address) : base(address)
        {
            Type = ModulTypes.AnalogOut;

            PinDummy dummy1 = new PinDummy(){MAddress = 1};
            PinDummy dummy2 = new PinDummy(){MAddress = 2};
            PinDummy dummy3 = new PinDummy(){MAddress = 3};
            PinDummy dummy4 = new PinDummy(){MAddress = 4};

            PinDummy dummy5 = new PinDummy(){MAddress = 5};
            PinDummy dummy6 = new PinDummy(){MAddress = 6};
            PinDummy dummy7 = new PinDummy(){MAddress = 7};
            PinDummy dummy8 = new PinDummy(){MAddress = 8};

            // All eight pins get the same single type. There is no split into input and output
            // banks here.
            dummy1.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy2.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy3.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy4.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy5.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy6.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy7.AssignableTypes.Add(Model.Ports.PortTypes.NTC);
            dummy8.AssignableTypes.Add(Model.Ports.PortTypes.NTC);


            // List index i holds address i + 1 because the pins are appended in numeric order.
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
