namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.GeneralPurpose
{
    /// <summary>
    /// Represents the edges on which to detect changes.
    /// </summary>
    [System.Flags]
    public enum PinDetectedEdges
    {
        /// <summary>
        /// Not detectable on any edge.
        /// </summary>
        None,

        /// <summary>
        /// Detectable when the pin changes from low to high.
        /// </summary>
        Rising,

        /// <summary>
        /// Detectable when the pin changes from high to low.
        /// </summary>
        Falling,

        /// <summary>
        /// Detectable on both edges.
        /// </summary>
        Both = Rising | Falling
    }
}
