using System;

namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Interop
{
    /// <summary>
    /// Unix file modes.
    /// </summary>
    [Flags]
    public enum UnixFileMode
    {
        /// <summary>
        /// Read only type.
        /// </summary>
        ReadOnly = 0x0001,

        /// <summary>
        /// Read/write type.
        /// </summary>
        ReadWrite = 0x0002,

        /// <summary>
        /// Non-blocking type.
        /// </summary>
        NonBlocking = 0x0004,

        /// <summary>
        /// Synchronized type.
        /// </summary>
        Synchronized = 0x2710,
    }
}
