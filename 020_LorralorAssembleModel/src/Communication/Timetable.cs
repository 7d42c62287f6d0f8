/*
 * Plain data object for a JSON timetable with a timestamp, device, version, unit and a list of
 * schedules. The JsonProperty attributes bind each property to its lowercase key for
 * Newtonsoft.Json. The accessors only read and write backing fields, with no validation or
 * conversion.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Lorralor.Assemble.Model.Communication
{
    public class Timetable
    {
        private DateTime timestamp;
        
        private string device;
        
        private string version;
        
        private string unit;

        private List<Schedule> schedule;

        /// <summary>
        /// The empty constructor lets Newtonsoft.Json create instances before filling the
        /// properties.
        /// </summary>
        public Timetable()
        {
            
        }

        [JsonProperty("timestamp")]
        public DateTime Timestamp
        {
            get
            { 
                return this.timestamp;
            }

            set
            {
                this.timestamp = value;
            }
        }

        [JsonProperty("device")]
        public string Device
        {
            get
            { 
                return this.device;
            }

            set
            {
                this.device = value;
            }
        }

        [JsonProperty("version")]
        public string Version
        {
            get
            { 
                return this.version;
            }

            set
            {
                this.version = value;
            }
        }

        [JsonProperty("unit")]
        public string Unit
        {
            get
            { 
                return this.unit;
            }

            set
            {
                this.unit = value;
            }
        }


        /// <summary>
        /// Bound to the key "schedule"; the list stays null when the JSON lacks that key, because
        /// no constructor or initializer creates it.
        /// </summary>
        [JsonProperty("schedule")]
        public List<Schedule> Schedules
        {
            get
            { 
                return this.schedule;
            }

            set
            {
                this.schedule = value;
            }
        }
    }
}
