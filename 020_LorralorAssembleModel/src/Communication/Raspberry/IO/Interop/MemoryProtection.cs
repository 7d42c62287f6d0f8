using System;

namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Interop
{
    /// <summary>
    /// Memory protection.
    /// </summary>
    [Flags]
    public enum MemoryProtection
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// Read.
        /// </summary>
        Read = 0x0001,

        /// <summary>
        /// Write.
        /// </summary>
        Write = 0x0002,

        /// <summary>
        /// Read/write.
        /// </summary>
        ReadWrite = Read | Write
    }
}
