using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Serializer;
using Xunit;

namespace Lorralor.Tests.Ports
{
    public class HardwarePortTests
    {
        /// <summary>
        /// The port types of the hardware, bus and device ports that PortFactoryMfc builds for a
        /// function block.
        /// </summary>
        private static readonly PortTypes[] HardwareTypes =
        {
            PortTypes.Boolean, PortTypes.Kwh, PortTypes.NetRcv, PortTypes.NetSnd, PortTypes.BusSlaveRcv, PortTypes.BusSlaveSnd,
            PortTypes.Heating, PortTypes.Heatlin, PortTypes.Heatout, PortTypes.Analog, PortTypes.Wmz, PortTypes.RaumTA,
            PortTypes.Phase, PortTypes.Relais, PortTypes.Temperature, PortTypes.TemperatureCustom, PortTypes.Valve,
            PortTypes.Jalousie, PortTypes.MBus, PortTypes.CustomProtocol, PortTypes.Sms, PortTypes.DundH, PortTypes.Lan,
            PortTypes.Bacnet, PortTypes.Modbus, PortTypes.Codesys, PortTypes.OpcXml, PortTypes.Snmp, PortTypes.Owm,
            PortTypes.KNXIn, PortTypes.KNXOut, PortTypes.Enocean, PortTypes.WagoDali, PortTypes.WagoThreePowerMeasure,
            PortTypes.Smi
        };

        private static SchemaMfc Reload(SchemaMfc schema)
        {
            byte[] bytes = new SerializeMfc(true).Serialize(schema);
            var loaded = new SchemaMfc(new PortFactoryMfc());
            loaded.FunctionBlock = new FunctionBlockMfc(loaded);
            using (var stream = new MemoryTributary(bytes))
                loaded.DeSerialize(new SerializeMfc(true), stream);
            return loaded;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(10);
            return condition();
        }

        [Fact]
        public void EveryHardwarePortTypeIsCreatedByTheFactoryAndSurvivesSaving()
        {
            var schema = new SchemaMfc(new PortFactoryMfc());
            PortBaseMfc[] ports = HardwareTypes.Select((type, i) => schema.PortFactory.CreatePort(type, schema.FunctionBlock, (ushort)(i + 1))).ToArray();
            var modbus = (ModbusPortMfc)ports[Array.IndexOf(HardwareTypes, PortTypes.Modbus)];
            var config = new ModbusPortConfig();
            config.Create(2);
            config.Items[0].FunctionRead = ReadFunctions.F3_Read_Holding_Registers;
            config.Items[1].FunctionWrite = WriteFunctions.F6_Write_Single_Register;
            config.Items[1].Max = 1000;
            modbus.LoadModbusConfig(config, false);
            modbus.FindConnector(33).Value = 42d;

            SchemaMfc loaded = Reload(schema);
            for (int i = 0; i < ports.Length; i++)
            {
                PortBaseMfc port = loaded.FunctionBlock.FindFBAddress((ushort)(i + 1));
                Assert.Equal(ports[i].GetType(), port.GetType());
                Assert.Equal(ports[i].PortType, port.PortType);
                Assert.Equal(ports[i].ConnectorList.Count, port.ConnectorList.Count);
            }
            var modbus2 = (ModbusPortMfc)loaded.FunctionBlock.FindFBAddress(modbus.FBAddress);
            Assert.Equal(2, modbus2.ModbusConfig.Items.Length);
            var written = (ModbusPortMfc.ModbusPortConnector)modbus2.FindConnector(33);
            Assert.Same(modbus2.ModbusConfig.Items[1], written.Config);
            Assert.True(written.IsInput);
            Assert.Equal(42d, written.Value.Value);
            Assert.True(modbus2.FindConnector(32).IsOutput);
        }

        [Fact]
        public void SimulatedInterfaceIsReadThroughAnAnalogPortAndARelayIsWritten()
        {
            var schema = new SchemaMfc(new PortFactoryMfc());
            var iface = new CommunicationInterface(schema) { Type = CommunicationInterfaceTypes.Futus };
            schema.Interfaces.Add(iface);
            var modul = new AnyModulMfc(schema) { Address = 5 };
            modul.ConnectionObject = iface;
            schema.AddModul(modul);
            var analog = new AnalogPortMfc(modul, 1);
            var relais = new RelaisPortMfc(modul, 2);
            schema.SimulateInterfaces = true;
            schema.InitializeAndSimulateComPorts();

            schema.Start();
            try
            {
                Assert.True(analog.GetPortValue());
                Assert.True(analog.Current.Value.HasValue);
                Assert.InRange(analog.Current.Value.Value, analog.Current.Min, analog.Current.Max);

                relais.Current.Value = relais.Current.Max;
                Assert.True(WaitFor(() => relais.SetValueOkTicks != 0));
                Assert.Equal(0, relais.ErrorsSinceLastOK);
            }
            finally
            {
                schema.Stop();
            }
        }
    }
}
