using System;

namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.SerialPeripheralInterface
{
    /// <summary>
    /// SPI mode.
    /// </summary>
    [Flags]
    public enum SpiMode : uint
    {
        /// <summary>
        /// Clock phase.
        /// </summary>
        ClockPhase = 0x01,

        /// <summary>
        /// Clock polarity.
        /// </summary>
        ClockPolarity = 0x02,

        /// <summary>
        /// Chip select active high.
        /// </summary>
        ChipSelectActiveHigh = 0x04,

        /// <summary>
        /// Least significant bit first.
        /// </summary>
        LeastSignificantBitFirst = 0x08,

        /// <summary>
        /// Three-wire mode for bidirectional data.
        /// </summary>
        ThreeWire = 0x10,

        /// <summary>
        /// Slave-in and slave-out shared.
        /// </summary>
        SlaveInOutShared = 0x10,

        /// <summary>
        /// Loopback mode.
        /// </summary>
        Loopback = 0x20,

        /// <summary>
        /// Chip select not needed.
        /// </summary>
        NoChipSelect = 0x40,

        /// <summary>
        /// Slave pulls low to pause.
        /// </summary>
        Ready = 0x80,

        /// <summary>
        /// Slave pulls low to pause.
        /// </summary>
        SlavePullsLowToPause = 0x80,

        /// <summary>
        /// SPI mode 0. Clock phase 0, clock polarity 0.
        /// </summary>
        Mode0 = 0x00,

        /// <summary>
        /// SPI mode 1. Clock phase 1, clock polarity 0.
        /// </summary>
        Mode1 = 0x01,

        /// <summary>
        /// SPI mode 2. Clock phase 0, clock polarity 1.
        /// </summary>
        Mode2 = 0x02,

        /// <summary>
        /// SPI mode 3. Clock phase 1, clock polarity 1.
        /// </summary>
        Mode3 = 0x03
    }
}
