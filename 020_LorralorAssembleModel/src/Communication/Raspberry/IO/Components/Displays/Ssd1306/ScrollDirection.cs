using System;

namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Displays.Ssd1306
{
    /// <summary>
    /// The scroll direction.
    /// </summary>
    [System.Flags]
    public enum ScrollDirection : byte
    {
        /// <summary>
        /// Horizontal right.
        /// </summary>
        HorizontalRight = 0x01,

        /// <summary>
        /// Horizontal left.
        /// </summary>
        HorizontalLeft = 0x02,

        /// <summary>
        /// The vertical and horizontal right.
        /// </summary>
        VerticalAndHorizontalRight = 0x04,

        /// <summary>
        /// The vertical and horizontal left.
        /// </summary>
        VerticalAndHorizontalLeft = 0x05
    }
}
