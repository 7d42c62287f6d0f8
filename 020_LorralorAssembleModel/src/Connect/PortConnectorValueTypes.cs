using System;

namespace Lorralor.Assemble.Model.Connect
{
    [Serializable]
    public enum PortConnectorValueTypes : byte
    {
        /// <summary>
        /// The values are not contiguous; connector comments elsewhere refer to these names.
        /// </summary>
        Boolean = 1,
        Number = 3,
        LinkOnly = 4,
        TimeRange = 11,
        String = 12
    }
}
