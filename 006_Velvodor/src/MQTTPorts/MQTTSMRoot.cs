/*
 * Defines small Json.NET data classes for JSON objects of the shape {"value": …, "time": …} or
 * just {"value": …}, differing only in the type of value. The JsonProperty attributes bind the
 * lowercase JSON names to the properties. The parameterless constructors let Json.NET create and
 * fill the instances.
 */
using Newtonsoft.Json;

namespace Velvodor.MQTTPorts
{
    public class MQTTSMRootDoubleValueWithTime
    {
        private double value;
        /// <summary>
        /// Time is a 32-bit int in every timed class, whatever type the value has.
        /// </summary>
        private int time;

        public MQTTSMRootDoubleValueWithTime()
        {
        }

        [JsonProperty("value")]
        public double Value { get => value; set => this.value = value; }
        [JsonProperty("time")]
        public int Time { get => time; set => time = value; }
    }

    public class MQTTSMRootIntValueWithTime
    {
        private int value;
        private int time;

        public MQTTSMRootIntValueWithTime()
        {
        }

        [JsonProperty("value")]
        public int Value { get => value; set => this.value = value; }
        [JsonProperty("time")]
        public int Time { get => time; set => time = value; }
    }

    public class MQTTSMRootLongValueWithTime
    {
        /// <summary>
        /// The long variant holds values beyond the int range of the class above.
        /// </summary>
        private long value;
        private int time;

        public MQTTSMRootLongValueWithTime()
        {
        }

        [JsonProperty("value")]
        public long Value { get => value; set => this.value = value; }
        [JsonProperty("time")]
        public int Time { get => time; set => time = value; }
    }

    /// <summary>
    /// This class has no time field, and a missing "value" leaves Value null.
    /// </summary>
    public class MQTTSMRootStringValue
    {
        private string value;

        public MQTTSMRootStringValue()
        {
        }

        [JsonProperty("value")]
        public string Value { get => value; set => this.value = value; }
    }
}
