using System;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    [Serializable]
    /// <summary>
    /// Ladezustand in dem sich die Batterie befindet.
    /// HMI
    /// </summary>
    public enum BatteryLevels
    {
        /// <summary>
        /// Listed from high to low; Empty is zero and the default.
        /// </summary>
        Full = 3,
        Good = 2,
        Weak = 1,
        Empty = 0
    }
}
