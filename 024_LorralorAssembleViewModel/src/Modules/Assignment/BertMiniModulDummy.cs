/*
 * Builds the fixed 14-pin layout of a BERT Mini module. Three loops add pins in address order.
 * Pins 1–8 take Pt1000, Output24V and Output230. Pins 9–12 take NTC, AnalogInput and Pt1000. Pins
 * 13–14 take ExtractionAirHumPressure and TemperaturSensor.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    public class BertMiniModulDummy : ModulDummyBase
    {
        public BertMiniModulDummy(ulong address) : base(address)
        {
            Type = ModulTypes.BERTMini;

            // Upper bounds are exclusive: 1 to 8 is eight pins.
            for (ushort i = 1; i < 9; i++)
            {
                PinDummy dummy1out = new PinDummy(){MAddress = i};
                dummy1out.AssignableTypes.Add(PortTypes.Pt1000);
                dummy1out.AssignableTypes.Add(PortTypes.Output24V);
                dummy1out.AssignableTypes.Add(PortTypes.Output230);
                Pins.Add(dummy1out);
            }

            // Four pins, 9–12. Their types differ from the full BERT module's inputs, which also
            // take LoadLevel.
            for (ushort i = 9; i < 13; i++)
            {
                PinDummy dummy1in = new PinDummy(){MAddress = i};
                dummy1in.AssignableTypes.Add(PortTypes.NTC);
                dummy1in.AssignableTypes.Add(PortTypes.AnalogInput);
                dummy1in.AssignableTypes.Add(PortTypes.Pt1000);
                Pins.Add(dummy1in);
            }
            // Two pins, 13 and 14, close the layout.
            for (ushort i = 13; i < 15; i++)
            {
                PinDummy dummy2 = new PinDummy(){MAddress = i};
                dummy2.AssignableTypes.Add(PortTypes.ExtractionAirHumPressure);
                dummy2.AssignableTypes.Add(PortTypes.TemperaturSensor);
                Pins.Add(dummy2);
            }
        }
    }
}
