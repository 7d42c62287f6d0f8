namespace Lorralor.Assemble.Model.Communication.Raspberry
{
    /// <summary>
    /// An enumeration of the models of Raspberry Pi computers.
    /// </summary>
    public enum Model
    {
        /// <summary>
        /// The computer is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// The "Model A" computer.
        /// </summary>
        A,

        /// <summary>
        /// The improved "Model A+" computer.
        /// </summary>
        APlus,

        /// <summary>
        /// The original "Model B" computer.
        /// </summary>
        BRev1,

        /// <summary>
        /// The improved "Model B rev 2" computer.
        /// </summary>
        BRev2,

        /// <summary>
        /// The improved "Model B+" computer.
        /// </summary>
        BPlus,

        /// <summary>
        /// The "Compute Module" computer.
        /// </summary>
        ComputeModule,

        /// <summary>
        /// The "Model 2B" computer.
        /// </summary>
        B2,

        /// <summary>
        /// The "Model 4B" computer.</summary>
        B4
    }
}
