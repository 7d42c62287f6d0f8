/*
 * Builds the pin layout of a BERT module, and the layout depends entirely on the firmware ID. Any
 * firmware ID above 0 yields 45 pins in six address ranges. A firmware ID of 0 yields the older
 * 31-pin layout. In both cases the pins are appended in ascending address order, so list index i
 * holds address i + 1. Each range adds one of a few fixed capability sets: output pins (Pt1000,
 * Output24V, Output230), input pins (NTC, AnalogInput, Pt1000, LoadLevel), and sensor pins
 * (ExtractionAirHumPressure, TemperaturSensor).
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    public class BertModulDummy : ModulDummyBase
    {
        /// <summary>
        /// Holds the firmware ID passed to the constructor, set before any pins are built.
        /// </summary>
        private UInt16 mFirmware;

        public BertModulDummy(ulong address, UInt16 firmwareID) : base(address)
        {
            mFirmware = firmwareID;

            Type = ModulTypes.BERT;
            // Because the parameter is unsigned, the only value that reaches the else branch is 0.
            if (firmwareID > 0)
            {
                //Ausgänge Digital
                for (UInt16 i = 1; i < 9; i++)
                {
                    // Loop bounds are exclusive: 1 to 8 gives eight output pins.
                    PinDummy dummyDigital = new PinDummy(){MAddress = i};
                    dummyDigital.AssignableTypes.Add(PortTypes.Pt1000);
                    dummyDigital.AssignableTypes.Add(PortTypes.Output24V);
                    dummyDigital.AssignableTypes.Add(PortTypes.Output230);
                    Pins.Add(dummyDigital);
                }

                //Eingänge Digital
                for (UInt16 i = 9; i < 13; i++)
                {
                    // Four input pins, addresses 9–12.
                    PinDummy dummyDigital = new PinDummy(){MAddress = i};
                    dummyDigital.AssignableTypes.Add(PortTypes.NTC);
                    dummyDigital.AssignableTypes.Add(PortTypes.AnalogInput);
                    dummyDigital.AssignableTypes.Add(PortTypes.Pt1000);
                    dummyDigital.AssignableTypes.Add(PortTypes.LoadLevel);
                    Pins.Add(dummyDigital);
                }
                //Eingänge AnalogeTemperatur
                for (UInt16 i = 13; i < 15; i++)
                {
                    // Two sensor pins, addresses 13 and 14.
                    PinDummy dummyAnalogTemperatur = new PinDummy(){MAddress = i};
                    dummyAnalogTemperatur.AssignableTypes.Add(PortTypes.ExtractionAirHumPressure);
                    dummyAnalogTemperatur.AssignableTypes.Add(PortTypes.TemperaturSensor);
                    Pins.Add(dummyAnalogTemperatur);
                }

                //Ausgänge Digital
                for (UInt16 i = 15; i < 31; i++)
                {
                    // The second output range, addresses 15–30, holds sixteen pins with the same
                    // types as 1–8.
                    PinDummy dummyDigital = new PinDummy(){MAddress = i};
                    dummyDigital.AssignableTypes.Add(PortTypes.Pt1000);
                    dummyDigital.AssignableTypes.Add(PortTypes.Output24V);
                    dummyDigital.AssignableTypes.Add(PortTypes.Output230);
                    Pins.Add(dummyDigital);
                }

                //Eingänge Digital
                for (UInt16 i = 31; i < 39; i++)
                {
                    // Eight more input pins, addresses 31–38.
                    PinDummy dummyDigital = new PinDummy(){MAddress = i};
                    dummyDigital.AssignableTypes.Add(PortTypes.NTC);
                    dummyDigital.AssignableTypes.Add(PortTypes.AnalogInput);
                    dummyDigital.AssignableTypes.Add(PortTypes.Pt1000);
                    dummyDigital.AssignableTypes.Add(PortTypes.LoadLevel);
                    Pins.Add(dummyDigital);
                }

                //Eingänge AnalogeTemperatur
                for (UInt16 i = 39; i < 46; i++)
                {
                    // Seven sensor pins, addresses 39–45. This brings the total to 8+4+2+16+8+7 =
                    // 45.
                    PinDummy dummyAnalogTemperatur = new PinDummy(){MAddress = i};
                    dummyAnalogTemperatur.AssignableTypes.Add(PortTypes.ExtractionAirHumPressure);
                    dummyAnalogTemperatur.AssignableTypes.Add(PortTypes.TemperaturSensor);
                    Pins.Add(dummyAnalogTemperatur);
                }

            }

            //Alte BERT Box
            else
            {
                //Ausgänge Digital
                for (UInt16 i = 1; i < 17; i++)
                {
                    // With firmware 0, outputs take addresses 1–16, so the same address means a
                    // different pin kind than with newer firmware.
                    PinDummy dummyDigital = new PinDummy(){MAddress = i};
                    dummyDigital.AssignableTypes.Add(PortTypes.Pt1000);
                    dummyDigital.AssignableTypes.Add(PortTypes.Output24V);
                    dummyDigital.AssignableTypes.Add(PortTypes.Output230);
                    Pins.Add(dummyDigital);
                }

                //Eingänge Digital
                for (UInt16 i = 17; i < 21; i++)
                {
                    // Four input pins, addresses 17–20, with the same four types as the newer
                    // inputs.
                    PinDummy dummyDigital = new PinDummy(){MAddress = i};
                    dummyDigital.AssignableTypes.Add(PortTypes.NTC);
                    dummyDigital.AssignableTypes.Add(PortTypes.AnalogInput);
                    dummyDigital.AssignableTypes.Add(PortTypes.Pt1000);
                    dummyDigital.AssignableTypes.Add(PortTypes.LoadLevel);
                    Pins.Add(dummyDigital);
                }

                //Eingänge AnalogeTemperatur
                for (UInt16 i = 21; i < 25; i++)
                {
                    // In this layout, addresses 21–24 accept only NTC.
                    PinDummy dummyAnalogTemperatur = new PinDummy(){MAddress = i};
                    dummyAnalogTemperatur.AssignableTypes.Add(PortTypes.NTC);
                    Pins.Add(dummyAnalogTemperatur);
                }

                //Eingänge Remix
                for (UInt16 i = 25; i < 32; i++)
                {
                    // Seven sensor pins, addresses 25–31. The total here is 16+4+4+7 = 31.
                    PinDummy dummyRemix = new PinDummy(){MAddress = i};
                    dummyRemix.AssignableTypes.Add(PortTypes.ExtractionAirHumPressure);
                    dummyRemix.AssignableTypes.Add(PortTypes.TemperaturSensor);
                    Pins.Add(dummyRemix);
                }
            }
        }
    }
}
