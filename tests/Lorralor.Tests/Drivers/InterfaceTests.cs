using System;
using System.Diagnostics;
using System.Threading;
using Lorralor.Assemble.Model.BECKHOFF;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Beckhoff;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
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
