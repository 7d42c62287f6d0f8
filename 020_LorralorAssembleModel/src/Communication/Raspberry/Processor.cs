namespace Lorralor.Assemble.Model.Communication.Raspberry
{
    /// <summary>
    /// An enumeration of the processor in a Raspberry Pi computer.
    /// </summary>
    public enum Processor
    {
        /// <summary>
        /// The processor in the computer is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// The BCM2708 processor on the computer.
        /// </summary>
        Bcm2708,

        /// <summary>
        /// The BCM2709 processor on the computer.
        /// </summary>
        Bcm2709,

        /// <summary>The BCM2835 processor.</summary>
        Bcm2835,

        /// <summary>
        /// The BCM2836 processor on the computer.
        /// </summary>
        Bcm2836,

        /// <summary>
        /// Has value 5 as the last member, so earlier members keep their numbers; inserting it
        /// elsewhere would shift stored values.
        /// </summary>
        Bcm2711,
    }
}
