using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lorralor.Assemble.Model.BECKHOFF;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Beckhoff;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Ports.Futus;
using Xunit;

namespace Lorralor.Tests.Drivers
{
    public class InterfaceTests
    {
        private static AnyModulMfc AddModul(SchemaMfc schema, CommunicationInterface ci, ulong address)
        {
            var modul = new AnyModulMfc(schema) { Address = address, ConnectionObject = ci };
            schema.AddModul(modul);
            return modul;
        }

        [Fact]
        public void BeckhoffPortsAreReadFromTheirIndexGroupAndOffset()
        {
            var schema = new SchemaMfc(new PortFactoryMfc());
            var ci = new CommunicationInterface(schema, 1) { Type = CommunicationInterfaceTypes.Beckhoff };
            ci.AddOrUpdateSetting(InterfaceSettingIndex.Address, "10.9.8.7.1.1");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.BeckhoffPortA, "61472");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.BeckhoffPortE, "61488");
            schema.Interfaces.Add(ci);
            var comPort = Assert.IsType<BeckhoffADSComPort>(ci.ToComPort());
            Assert.True(comPort.Connect(ci).CanContinue);

            // Module 1: two digital inputs (bits 0 and 1 of input byte 0); module 2: a PT1000 input,
            // the word at input byte 1.
            AnyModulMfc digital = AddModul(schema, ci, 1);
            var di1 = new FastDIPortMfc(digital, 1);
            var di3 = new FastDIPortMfc(digital, 3);
            AnyModulMfc rtd = AddModul(schema, ci, 2);
            var temperature = new TemperaturePortMfc(rtd, 1) { ConfigType = (byte)TemperaturePortType.PT1000 };
            comPort.InitializeModul(rtd);

            // The coupler's input image, written through a manager of the same device.
            BeckhoffAdsManager coupler = BeckhoffAdsRouter.Connect("coupler", "10.9.8.7.1.1", 300);
            coupler.Write(61488, 0, new byte[] { 0x02, 215, 0 });

            Assert.True(comPort.GetPortValue(di1).CanContinue);
            Assert.True(comPort.GetPortValue(di3).CanContinue);
            Assert.True(comPort.GetPortValue(temperature).CanContinue);
            Assert.Equal(0d, di1.Current.Value.Value);
            Assert.Equal(100d, di3.Current.Value.Value);
            Assert.Equal(21.5d, temperature.Current.Value.Value);
        }

        [Fact]
        public void ModbusTcpDriverWritesAndReadsHoldingRegistersOfTheBusSlave()
        {
            var schema = new SchemaMfc(new PortFactoryMfc());
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int tcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var slave = new ModbusSlaveTCP(1, tcpPort);
            slave.Start(schema);
            var ci = new CommunicationInterface(schema, 1) { Type = CommunicationInterfaceTypes.ModbusIP };
            ci.AddOrUpdateSetting(InterfaceSettingIndex.IP, "127.0.0.1");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.Port, tcpPort.ToString());
            schema.Interfaces.Add(ci);
            var comPort = Assert.IsType<ModbusComPort>(ci.ToComPort());
            try
            {
                Assert.True(comPort.Connect(ci).CanContinue);
                // Register 7 is written with function 6 and read back with function 3; register 8
                // holds what the slave itself puts out.
                var port = new ModbusPortMfc(AddModul(schema, ci, 1), 1);
                var config = new ModbusPortConfig();
                config.Create(3);
                config.Items[0].RegisterID = 7;
                config.Items[0].FunctionWrite = WriteFunctions.F6_Write_Single_Register;
                config.Items[1].RegisterID = 7;
                config.Items[1].FunctionRead = ReadFunctions.F3_Read_Holding_Registers;
                config.Items[2].RegisterID = 8;
                config.Items[2].FunctionRead = ReadFunctions.F3_Read_Holding_Registers;
                port.LoadModbusConfig(config, false);
                PortConnector written = config.Items[0].AssignedConnector, read = config.Items[1].AssignedConnector, slaveValue = config.Items[2].AssignedConnector;
                slave.SendValue(8, new PortConnector(port, 99, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 65535d)) { Value = 4711d });

                written.Value = 123d;
                Assert.True(comPort.SetPortValue(port, written).CanContinue);
                Assert.True(comPort.GetPortValue(port, read).CanContinue);
                Assert.True(comPort.GetPortValue(port, slaveValue).CanContinue);
                Assert.Equal(123d, read.Value.Value);
                Assert.Equal(4711d, slaveValue.Value.Value);
            }
            finally
            {
                comPort.Disconnect();
                slave.Stop();
            }
        }

        [Fact]
        public void InterfacePollsItsRegisteredInputPortsOnceStarted()
        {
            var schema = new SchemaMfc(new PortFactoryMfc()) { SimulateInterfaces = true };
            var ci = new CommunicationInterface(schema, 1) { Type = CommunicationInterfaceTypes.Futus };
            schema.Interfaces.Add(ci);
            AnyModulMfc modul = AddModul(schema, ci, 5);
            var port = new TemperaturePortMfc(modul, 1);
            Assert.True(ci.InputPorts.Contains(port));
            Assert.False(port.Current.Value.HasValue);

            schema.InitializeAndSimulateComPorts();
            schema.Start();
            try
            {
                var watch = Stopwatch.StartNew();
                while (!port.Current.Value.HasValue && watch.ElapsedMilliseconds < 5000)
                    Thread.Sleep(20);
                Assert.True(port.Current.Value.HasValue);
                Assert.IsType<SimulatorComPort>(modul.ComPort);
            }
            finally
            {
                schema.Stop();
            }
        }
    }
}
