using System;
using System.Diagnostics;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Xunit;

namespace Lorralor.Tests.Ports
{
    /// <summary>
    /// A running schema uses the process-wide logic processor, which stopping a schema stops: the
    /// tests that run schemas run one after another, apart from the others.
    /// </summary>
    [CollectionDefinition("LogicPorts", DisableParallelization = true)]
    public class LogicPortsCollection { }

    [Collection("LogicPorts")]
    public class LogicPortTests
    {
        private static SchemaMfc NewSchema()
        {
            return new SchemaMfc(new PortFactoryMfc());
        }

        /// <summary>
        /// Saves and loads the schema as the designer sends it, then starts it.
        /// </summary>
        private static SchemaMfc LoadAndStart(SchemaMfc schema)
        {
            byte[] bytes = new SerializeMfc(true).Serialize(schema);
            var loaded = new SchemaMfc(schema.PortFactory);
            loaded.FunctionBlock = new FunctionBlockMfc(loaded);
            using (var stream = new MemoryTributary(bytes))
                loaded.DeSerialize(new SerializeMfc(true), stream);
            loaded.Start();
            return loaded;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(10);
            return condition();
        }

        private static T Port<T>(SchemaMfc schema, ushort address) where T : PortBaseMfc
        {
            return (T)schema.FunctionBlock.FindFBAddress(address);
        }

        [Fact]
        public void HysteresisSwitchesAtItsThresholds()
        {
            SchemaMfc schema = NewSchema();
            var port = (HysteresePortMfc)schema.PortFactory.CreatePort(PortTypes.Hysterese, schema.FunctionBlock, 1);
            port.OnValue.Value = 20d;
            port.OffValue.Value = 10d;

            SchemaMfc loaded = LoadAndStart(schema);
            try
            {
                var hysterese = Port<HysteresePortMfc>(loaded, 1);
                hysterese.Input.Value = 15d;
                Assert.True(WaitFor(() => hysterese.Current.Value == (DoubleN)hysterese.Current.Min));
                hysterese.Input.Value = 25d;
                Assert.True(WaitFor(() => hysterese.Current.Value == (DoubleN)hysterese.Current.Max));
                hysterese.Input.Value = 11d;
                Thread.Sleep(200);
                Assert.Equal(hysterese.Current.Max, hysterese.Current.Value.Value);
                hysterese.Input.Value = 9d;
                Assert.True(WaitFor(() => hysterese.Current.Value == (DoubleN)hysterese.Current.Min));
            }
            finally
            {
                loaded.Stop();
            }
        }

        [Fact]
        public void MinMaxAndSummaryComputeOverTheirInputs()
        {
            SchemaMfc schema = NewSchema();
            FunctionBlockMfc fb = schema.FunctionBlock;
            var minMax = (MinMaxPortMfc)schema.PortFactory.CreatePort(PortTypes.MinMax, fb, 1);
            var summary = (SummaryPortMfc)schema.PortFactory.CreatePort(PortTypes.Summary, fb, 2);
            minMax.ConnectorCount = 3;
            minMax.ConfigType = (byte)MinMaxPortTypes.MAX;
            new PortConnectionMfc(fb, minMax.Current, summary.Inputs[0], new PortConnectionValues());

            SchemaMfc loaded = LoadAndStart(schema);
            try
            {
                var minMax2 = Port<MinMaxPortMfc>(loaded, 1);
                var summary2 = Port<SummaryPortMfc>(loaded, 2);
                Assert.Equal(3, minMax2.Inputs.Length);
                minMax2.Inputs[0].Value = 3d;
                minMax2.Inputs[1].Value = 7d;
                minMax2.Inputs[2].Value = 5d;
                summary2.Inputs[1].Value = 2d;
                Assert.True(WaitFor(() => summary2.Sum.Value == (DoubleN)9d));
                Assert.Equal(7d, minMax2.Current.Value.Value);
                Assert.Equal(2d, summary2.Count.Value.Value);

                minMax2.ConfigType = (byte)MinMaxPortTypes.AVG;
                Assert.True(WaitFor(() => summary2.Sum.Value == (DoubleN)7d));
            }
            finally
            {
                loaded.Stop();
            }
        }

        [Fact]
        public void MuxSelectsItsInput()
        {
            SchemaMfc schema = NewSchema();
            var mux = (MuxPortMfc)schema.PortFactory.CreatePort(PortTypes.Mux, schema.FunctionBlock, 1);
            mux.ConnectorCount = 3;

            SchemaMfc loaded = LoadAndStart(schema);
            try
            {
                var mux2 = Port<MuxPortMfc>(loaded, 1);
                mux2.Channels[0].Value = 10d;
                mux2.Channels[1].Value = 20d;
                mux2.Channels[2].Value = 30d;
                mux2.Select.Value = 2d;
                Assert.True(WaitFor(() => mux2.Current.Value == (DoubleN)20d));
                mux2.Channels[1].Value = 25d;
                Assert.True(WaitFor(() => mux2.Current.Value == (DoubleN)25d));
                mux2.Select.Value = 3d;
                Assert.True(WaitFor(() => mux2.Current.Value == (DoubleN)30d));
            }
            finally
            {
                loaded.Stop();
            }
        }

        [Fact]
        public void CommentKeepsItsTextAndRunsWithTheSchema()
        {
            SchemaMfc schema = NewSchema();
            var comment = (CommentPortMfc)schema.PortFactory.CreatePort(PortTypes.Comment, schema.FunctionBlock, 1);
            comment.Text = "Pump group";

            SchemaMfc loaded = LoadAndStart(schema);
            try
            {
                Assert.True(loaded.IsRunning);
                Assert.Equal("Pump group", Port<CommentPortMfc>(loaded, 1).Text);
            }
            finally
            {
                loaded.Stop();
            }
        }
    }
}
