/*
 * Builds the fixed nine-pin layout of a module whose Type is FutusSeriePlus. The pins get
 * different capability sets. Pin 1 takes NTC, LoadLevel, AnalogInput and OpenSwitch. Pin 2 takes
 * the same first three types plus Anwesenheit. Pins 3–6 each take five types. Pins 7–9 take
 * ExtractionAirHumPressure and TemperaturSensor. All nine pins are appended to Pins in address
 * order.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    public class FutusSerieMixModulDummy : ModulDummyBase
    {
        public FutusSerieMixModulDummy(ulong address) : base(address)
        {
            // The type set here is FutusSeriePlus, not a mix type.
            Type = ModulTypes.FutusSeriePlus;

            PinDummy dummy1 = new PinDummy(){MAddress = 1};
            PinDummy dummy2 = new PinDummy(){MAddress = 2};
            PinDummy dummy3 = new PinDummy(){MAddress = 3};
            PinDummy dummy4 = new PinDummy(){MAddress = 4};
            PinDummy dummy5 = new PinDummy(){MAddress = 5};
            PinDummy dummy6 = new PinDummy(){MAddress = 6};
            PinDummy dummy7 = new PinDummy(){MAddress = 7};
            PinDummy dummy8 = new PinDummy(){MAddress = 8};
            PinDummy dummy9 = new PinDummy(){MAddress = 9};

            //Tür
            dummy1.AssignableTypes.Add(PortTypes.NTC);
            // Pin 1's list order is NTC, LoadLevel, AnalogInput, OpenSwitch.
            dummy1.AssignableTypes.Add(PortTypes.LoadLevel);
            dummy1.AssignableTypes.Add(PortTypes.AnalogInput);
            dummy1.AssignableTypes.Add(PortTypes.OpenSwitch);

            //Licht
            dummy2.AssignableTypes.Add(PortTypes.NTC);
            // Pin 2 differs from pin 1 only in its last type, Anwesenheit instead of OpenSwitch.
            dummy2.AssignableTypes.Add(PortTypes.LoadLevel);
            dummy2.AssignableTypes.Add(PortTypes.AnalogInput);
            dummy2.AssignableTypes.Add(PortTypes.Anwesenheit);

            // Pins 3–6 end up with the same list, in this order: Pt1000, Output24V, LoadLevel,
            // Output230, AnalogInput. The blocks below each add one type to all four pins.
            dummy3.AssignableTypes.Add(PortTypes.Pt1000);
            dummy4.AssignableTypes.Add(PortTypes.Pt1000);
            dummy5.AssignableTypes.Add(PortTypes.Pt1000);
            dummy6.AssignableTypes.Add(PortTypes.Pt1000);


            dummy3.AssignableTypes.Add(PortTypes.Output24V);
            dummy4.AssignableTypes.Add(PortTypes.Output24V);
            dummy5.AssignableTypes.Add(PortTypes.Output24V);
            dummy6.AssignableTypes.Add(PortTypes.Output24V);

            // LoadLevel goes in third, so it comes before Output230 in each list.
            dummy3.AssignableTypes.Add(PortTypes.LoadLevel);
            dummy4.AssignableTypes.Add(PortTypes.LoadLevel);
            dummy5.AssignableTypes.Add(PortTypes.LoadLevel);
            dummy6.AssignableTypes.Add(PortTypes.LoadLevel);

            dummy3.AssignableTypes.Add(PortTypes.Output230);
            dummy4.AssignableTypes.Add(PortTypes.Output230);
            dummy5.AssignableTypes.Add(PortTypes.Output230);
            dummy6.AssignableTypes.Add(PortTypes.Output230);

            // AnalogInput is added last, which makes pins 3–6 the only ones here with five types.
            dummy3.AssignableTypes.Add(PortTypes.AnalogInput);
            dummy4.AssignableTypes.Add(PortTypes.AnalogInput);
            dummy5.AssignableTypes.Add(PortTypes.AnalogInput);
            dummy6.AssignableTypes.Add(PortTypes.AnalogInput);

            //RTS-Licht
            dummy7.AssignableTypes.Add(PortTypes.ExtractionAirHumPressure);
            dummy7.AssignableTypes.Add(PortTypes.TemperaturSensor);

            // Pins 8 and 9 get the same pair as pin 7.
            dummy8.AssignableTypes.Add(PortTypes.ExtractionAirHumPressure);
            dummy8.AssignableTypes.Add(PortTypes.TemperaturSensor);

            dummy9.AssignableTypes.Add(PortTypes.ExtractionAirHumPressure);
            dummy9.AssignableTypes.Add(PortTypes.TemperaturSensor);

            // Appending 1 to 9 in order keeps list index i at address i + 1.
            Pins.Add(dummy1);
            Pins.Add(dummy2);
            Pins.Add(dummy3);
            Pins.Add(dummy4);
            Pins.Add(dummy5);
            Pins.Add(dummy6);
            Pins.Add(dummy7);
            Pins.Add(dummy8);
            Pins.Add(dummy9);
        }
    }
}
