using System;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// Art und Weise der Bereitstellung der Ports auf der
    /// DALI und Helligkeitszentrale
    /// </summary>
    [Serializable]
    public enum DundHPortTypes : byte
    {
        /// <summary>
        /// Dieser Port wird in der DundH als Modular -> DALIModular, bereitgestellt.
        /// </summary>
        Modular = 0,

        /// <summary>
        /// Dieser Port wird in der DundH als Taster -> DALI4Taste, bereitgestellt
        /// </summary>
        Taster = 1
    }
}
