/*
 * Builds a Modbus module layout of a single pin, address 1, that accepts Rs485 and Modbus.
 */
using System;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
    /// <summary>
    /// The one pin accepts two port types, listed in the order Rs485 then Modbus.
    /// </summary>
    public class ModbusModulDummy : ModulDummyBase
    {
        public ModbusModulDummy(ulong address) : base(address)
        {
            Type = ModulTypes.Modbus;
            PinDummy dummy1 = new PinDummy(){MAddress = 1};
            dummy1.AssignableTypes.Add(PortTypes.Rs485);
            dummy1.AssignableTypes.Add(PortTypes.Modbus);
            Pins.Add(dummy1);
        }
    }
}
