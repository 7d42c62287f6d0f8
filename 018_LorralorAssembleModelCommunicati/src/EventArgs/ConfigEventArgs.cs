using System;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication.EventArgs
{
    /// <summary>
    /// Delegate wrapping the config update event
    /// </summary>
    public class ConfigEventArgs : System.EventArgs
    {
        /// <summary>
        /// Data item.
        /// </summary>
        public ConfigItem Item { get; private set; }

        /// <summary>
        /// Create instance.
        /// </summary>
        public ConfigEventArgs(ConfigItem value)
        {
            // The item is stored as given; null is not rejected.
            Item = value;
        }
    }
}
