using System;

namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Displays.Ssd1306
{
    /// <summary>
    /// The scroll speed.
    /// </summary>
    [System.Flags]
    public enum ScrollSpeed : byte
    {
        /// <summary>
        /// The frame 2.
        /// </summary>
        F2 = 0b0000_0111,

        /// <summary>
        /// The frame 3.
        /// </summary>
        F3 = 0b0000_0100,

        /// <summary>
        /// The frame 4.
        /// </summary>
        F4 = 0b0000_0101,

        /// <summary>
        /// The frame 5.
        /// </summary>
        F5 = 0b0000_0000,

        /// <summary>
        /// The frame 25.
        /// </summary>
        F25 = 0b0000_0110,

        /// <summary>
        /// The frame 64.
        /// </summary>
        F64 = 0b0000_0001,
        
        /// <summary>
        /// The frame 128.
        /// </summary>
        F128 = 0b0000_0010,

        /// <summary>
        /// The frame 256.
        /// </summary>
        F256 = 0b0000_0011
    }
}
