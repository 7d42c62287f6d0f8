using System;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.Model.Serializer;
using Xunit;

namespace Lorralor.Tests.Database
{
    public class LiveDataSerializerTests
    {
        [Fact]
        public void LiveDataReadsBackAsWritten()
        {
            var data = new LiveData
            {
                ControlSystemID = Guid.NewGuid(), FunctionBlockID = Guid.NewGuid(), FBAddress = -1, ConId = 3, Property = 7, Modus = -1,
                LastModified = new DateTime(2024, 5, 1, 12, 30, 15), Value = 21.5, NewValue = null, ValueString = "on", NewValueString = "off", NullReason = 4
            };
            var serializer = new SerializeMfc(true);
            var stream = new MemoryTributary();
            LiveDataSerializer.Serialize(data, serializer, stream);
            stream.Position = 0;

            var read = new LiveData();
            LiveDataSerializer.DeSerialize(read, serializer, stream);

            Assert.Equal(new object[] { data.ControlSystemID, data.FunctionBlockID, (short)-1, (byte)3, (short)7, (short)-1, data.LastModified, 21.5, null, "on", "off", (byte)4 },
                         new object[] { read.ControlSystemID, read.FunctionBlockID, read.FBAddress, read.ConId, read.Property, read.Modus, read.LastModified, read.Value, read.NewValue, read.ValueString, read.NewValueString, read.NullReason });
        }
    }
}
