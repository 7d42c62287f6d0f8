using System;

namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Interop
{
    /// <summary>
    /// Memory flags.
    /// </summary>
    [Flags]
    public enum MemoryFlags
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Shared.
        /// </summary>
        Shared = 0x001
    }
}
