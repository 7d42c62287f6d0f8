/*
 * Builds pins for a module whose port types are chosen from its module type. The constructor
 * stores the firmware string and type. It asks GetPortTypes for the type list and creates count
 * pins, numbered 1 to count, each taking every type in that list. TypeString puts the firmware
 * string in front of the base description.
 */
using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    public class BeckhoffModulDummy : ModulDummyBase
    {
        /// <summary>
        /// count sets the pin number. A count of zero or less leaves Pins empty.
        /// </summary>
        public BeckhoffModulDummy(ulong address, int count, string firmware, ModulTypes type) : base(address)
        {
            Firmware = firmware;
            // Type has to be assigned before GetPortTypes runs, because the switch reads it.
            // Swapping these two steps would build pins from the old Type.
            Type = type;

            List<PortTypes> portTypes = GetPortTypes();

            for (int i = 0; i < count; i++)
            {
                // The UInt16 cast wraps in the default unchecked context: a count above 65535
                // would start addresses again at 0.
                PinDummy dummy = new PinDummy(){MAddress = (UInt16)(i + 1)};
                // All pins get identical capabilities, taken from one list built once per
                // constructor call.
                dummy.AssignableTypes.AddRange(portTypes);
                Pins.Add(dummy);
            }
        }

        public string Firmware { get; set; }

        /// <summary>
        /// Builds a fresh list per call. A module type not listed in the switch returns an empty
        /// list, so its pins accept no port type.
        /// </summary>
        private List<PortTypes> GetPortTypes()
        {
            List<PortTypes> portTypes = new List<PortTypes>();

            switch (Type)
            {
                case ModulTypes.BKModulTemperatur:
                    portTypes.Add(PortTypes.Pt1000);
                    portTypes.Add(PortTypes.Output230);
                    portTypes.Add(PortTypes.FlexibleAnalog);
                    break;
                case ModulTypes.BKModulAnalog:
                    portTypes.Add(PortTypes.Pt1000);
                    break;
                case ModulTypes.BKModulProzess:
                    portTypes.Add(PortTypes.ExtractionAirHumPressure);
                    portTypes.Add(PortTypes.TemperaturSensor);
                    break;
                // The two digital variants map to the same single type.
                case ModulTypes.BKModulDigitalDeaktivierend:
                    portTypes.Add(PortTypes.NTC);
                    break;
                case ModulTypes.BKModulDigitalAktivierend:
                    portTypes.Add(PortTypes.NTC);
                    break;
                case ModulTypes.BKModulFeuchte:
                    portTypes.Add(PortTypes.ExtractionAirHumPressure);
                    portTypes.Add(PortTypes.TemperaturSensor);
                    break;
                case ModulTypes.BKModulCo2:
                    portTypes.Add(PortTypes.EMono);
                    portTypes.Add(PortTypes.Co2Sensor);
                    break;
                case ModulTypes.BKModulLuefter:
                    portTypes.Add(PortTypes.AnalogOutput);
                    break;
                case ModulTypes.BKModulDigitalAusgang:
                    portTypes.Add(PortTypes.AnalogInput);
                    break;
            }
            return portTypes;
        }

        public override string TypeString
        {
            // Example: Firmware "X" with a base string "Y" yields "X Y". A null Firmware
            // interpolates as empty, giving " Y".
            get { return $"{Firmware} {base.TypeString}"; }
        }

    }
}
