/*
 * Pairs a DateTime, serialized under the JSON key "utcfrom", with a double serialized as "value";
 * both start at their type defaults.
 */
using System;
using Newtonsoft.Json;

namespace Lorralor.Assemble.Model.Communication
{
	public class Schedule
	{
		private DateTime _timestamp = default(DateTime);

		private double _value = 0.0;

		[JsonProperty("utcfrom")]
		public DateTime Timestamp
		{
			get
			{
				return _timestamp;
			}
			set
			{
				_timestamp = value;
			}
		}

		[JsonProperty("value")]
		public double Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}
	}
}
