using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;
using Xunit;

namespace Lorralor.Tests.Model
{
    public class FoundationTests
    {
        [Fact]
        public void DoubleNRoundTripsThroughSerializeMfc()
        {
            var serializer = new SerializeMfc(true);
            foreach (var value in new[] { new DoubleN(-21.35), (DoubleN)NullReasons.CommunicationError, new DoubleN("Kessel 1") })
            {
                byte[] bytes = serializer.Serialize(value);
                var back = (DoubleN)serializer.DeSerialize(bytes, typeof(DoubleN));
                Assert.Equal(value, back);
                Assert.Equal(value.NullReason, back.NullReason);
                Assert.Equal(value.ToString(), back.ToString());
            }
        }

        [Fact]
        public void ArithmeticAndComparisonWithNull()
        {
            DoubleN nothing = NullReasons.CommunicationError;
            DoubleN sum = (DoubleN)2d + nothing;
            Assert.False(sum.HasValue);
            Assert.Equal(NullReasons.CommunicationError, sum.NullReason);
            Assert.Equal(5d, ((DoubleN)2d + 3d).Value);
            Assert.False(nothing < 1d);
            Assert.False(nothing > 1d);
            Assert.True((DoubleN)2d < 3d);
            Assert.True(nothing != 0d);
        }

        [Fact]
        public void ResultInfoAddKeepsTheWorseResultAndMustStop()
        {
            var warning = new ResultInfo(SystemMessageId.ComPortSlow, "slow");
            Assert.True(warning.CanContinue);
            Assert.Same(warning, ResultInfo.Add(ResultInfo.OK, warning));

            var combined = ResultInfo.Add(warning, new ResultInfo(new InvalidOperationException("bus"), "read"));
            Assert.True(combined.IsERROR());
            Assert.False(combined.CanContinue);
            Assert.False(combined.MustStop);

            combined = ResultInfo.Add(combined, new ResultInfo(SystemMessageId.ComPortMissing, new[] { "COM1" }, true));
            Assert.True(combined.MustStop);
            Assert.Same(combined, ResultInfo.Add(combined, ResultInfo.OK));
        }

        [Fact]
        public void MemoryTributaryReadsBackAcrossBlocks()
        {
            var data = new byte[MemoryTributary.BlockSize * 2 + 100];
            new Random(7).NextBytes(data);
            using (var stream = new MemoryTributary())
            {
                stream.Write(data, 0, 10);
                stream.Write(data, 10, data.Length - 10);
                Assert.Equal(data, stream.ToArray());

                stream.Position = MemoryTributary.BlockSize - 3;
                var part = new byte[6];
                Assert.Equal(6, stream.Read(part, 0, 6));
                Assert.Equal(new ArraySegment<byte>(data, MemoryTributary.BlockSize - 3, 6), part);
            }
            Assert.Equal(data, new MemoryTributary(data).ToArray());
        }
    }
}
