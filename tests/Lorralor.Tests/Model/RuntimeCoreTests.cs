using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Xunit;

namespace Lorralor.Tests.Model
{
    public class RuntimeCoreTests
    {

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
        public void SavedSchemaStartsAndComputesThroughItsConnection()
        {
            var schema = new SchemaMfc(new PortFactoryMfc());
            FunctionBlockMfc fb = schema.FunctionBlock;
            var compute = (ComputePortMfc)schema.PortFactory.CreatePort(PortTypes.Compute, fb, 1);
            var compare = (ComparePortMfc)schema.PortFactory.CreatePort(PortTypes.Compare, fb, 2);
            compute.ConfigType = 2;
            compare.Value2.Value = 10d;
            new PortConnectionMfc(fb, compute.Current, compare.Value1, new PortConnectionValues());

            SchemaMfc loaded = Reload(schema);
            var compute2 = (ComputePortMfc)loaded.FunctionBlock.FindFBAddress(1);
            var compare2 = (ComparePortMfc)loaded.FunctionBlock.FindFBAddress(2);
            Assert.Equal(2, compute2.ConfigType);
            Assert.Equal(1, loaded.FunctionBlock.PortConnectionList.Connections.Count);

            loaded.Start();
            try
            {
                Assert.True(loaded.IsRunning);
                compute2.Value1.Value = 4d;
                compute2.Value2.Value = 5d;
                Assert.True(WaitFor(() => compare2.Current.Value == (DoubleN)10d));
                Assert.Equal(20d, compute2.Current.Value.Value);
                Assert.Equal(compare2.IsGT.Max, compare2.IsGT.Value.Value);
                Assert.Equal(compare2.IsLT.Min, compare2.IsLT.Value.Value);
            }
            finally
            {
                loaded.Stop();
            }
            Assert.False(loaded.IsRunning);
            compute2.Value1.Value = 1d;
            Thread.Sleep(300);
            Assert.Equal(20d, compute2.Current.Value.Value);
        }

        [Fact]
        public void LinearConnectionMapsSourceRangeAndSurvivesSaving()
        {
            var schema = new SchemaMfc(new PortFactoryMfc());
            FunctionBlockMfc fb = schema.FunctionBlock;
            var source = new ComputePortMfc(fb, 1);
            var sink = new ComputePortMfc(fb, 2);
            var connection = new PortConnectionMfc(fb, source.Current, sink.Value1, new PortConnectionValues());
            connection.ModeProp.DirectMove = false;
            connection.ModeProp.FromMinValue = 0d;
            connection.ModeProp.FromMaxValue = 10d;
            connection.ModeProp.ToMinValue = 0d;
            connection.ModeProp.ToMaxValue = 100d;

            SchemaMfc loaded = Reload(schema);
            var source2 = (ComputePortMfc)loaded.FunctionBlock.FindFBAddress(1);
            var sink2 = (ComputePortMfc)loaded.FunctionBlock.FindFBAddress(2);
            PortConnectionMfc connection2 = loaded.FunctionBlock.PortConnectionList.Connections.Value(0);
            source2.Current.Value = 5d;
            Assert.True(connection2.ConvertValue());
            Assert.Equal(50d, sink2.Value1.Value.Value);
        }

        [Fact]
        public void BooleanSourceSendsTheOnAndOffNumbers()
        {
            var schema = new SchemaMfc(new PortFactoryMfc());
            FunctionBlockMfc fb = schema.FunctionBlock;
            var counter = new UpDownCounterPortMfc(fb, 1);
            var sink = new ComputePortMfc(fb, 2);
            var connection = new PortConnectionMfc(fb, counter.Reset, sink.Value1, new PortConnectionValues());
            Assert.False(connection.ModeProp.DirectMove);
            connection.ModeProp.ToMaxValue = 80d;
            connection.ModeProp.ToMinValue = 20d;

            counter.Reset.Value = counter.Reset.Max;
            connection.ConvertValue();
            Assert.Equal(80d, sink.Value1.Value.Value);
            counter.Reset.Value = counter.Reset.Min;
            connection.ConvertValue();
            Assert.Equal(20d, sink.Value1.Value.Value);
        }

        [Fact]
        public void ConnectionToAnUnknownBlockIsLeftOutWhenLoading()
        {
            var schema = new SchemaMfc(new PortFactoryMfc());
            FunctionBlockMfc fb = schema.FunctionBlock;
            var source = new ComputePortMfc(fb, 1);
            var sink = new ComputePortMfc(fb, 2);
            var connection = new PortConnectionMfc(fb, source.Current, sink.Value1, new PortConnectionValues());
            connection.SinkFBGuid = Guid.NewGuid().ToString();

            SchemaMfc loaded = Reload(schema);
            Assert.NotNull(loaded.FunctionBlock.FindFBAddress(1));
            Assert.NotNull(loaded.FunctionBlock.FindFBAddress(2));
            Assert.Equal(0, loaded.FunctionBlock.PortConnectionList.Connections.Count);
        }
    }
}
