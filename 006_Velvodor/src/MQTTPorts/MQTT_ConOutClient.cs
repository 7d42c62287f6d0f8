using System;
using System.Collections.Generic;
using MQTTnet;
using MQTTnet.Packets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Velvodor.MQTTPorts
{
    #region RenvatroIO

    /// <summary>
    /// A generic class to parse a itemvalue message from renvatroIO MQTT JSON message
    /// </summary>
    public class RenvatroIO
    {
        /// <summary>
        /// Gets or sets the publish time stamp 
        /// </summary>
        [JsonProperty("time")]
        public DateTime Time { get; set; }
        /// <summary>
        /// Gets or sets the device id of the controller physical device owning this io device
        /// </summary>
        [JsonProperty("device")]
        public string Device { get; set; }
        /// <summary>
        /// Gets or sets the dynamic list of variable values 
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, JToken> Variables { get; set; }
    }

    /// <summary>
    /// A class for Json value under prop generic information and its content variations is scalar or  
    /// object type containing a sub tree for complext cockpit dependency of the value
    /// </summary>
    public class HiveMQPropV
    {
        /// <summary>
        /// Gets/Sets the name of the property value
        /// </summary>
        [JsonProperty("n")]
        public string Name { get; set; }
        /// <summary>
        /// Gets/Sets the value of the property item
        /// </summary>
        [JsonProperty("v")]
        public JToken Value { get; set; }
    }

    #endregion RenvatroIO
}
