namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Expanders.Mcp23017
{
    /// <summary>
    /// Represents an input/output pin.
    /// </summary>
    public enum Mcp23017Pin
    {
        /// <summary>
        /// The pin A0.
        /// </summary>
        A0 = 0x0001,

        /// <summary>
        /// The pin A1.
        /// </summary>
        A1 = 0x0002,

        /// <summary>
        /// The pin A2.
        /// </summary>
        A2 = 0x0004,

        /// <summary>
        /// The pin A3.
        /// </summary>
        A3 = 0x0008,

        /// <summary>
        /// The pin A4.
        /// </summary>
        A4 = 0x0010,

        /// <summary>
        /// The pin A5.
        /// </summary>
        A5 = 0x0020,

        /// <summary>
        /// The pin A6.
        /// </summary>
        A6 = 0x0040,

        /// <summary>
        /// The pin A7.
        /// </summary>
        A7 = 0x0080,

        /// <summary>
        /// The pin B0.
        /// </summary>
        B0 = 0x0101,

        /// <summary>
        /// The pin B1.
        /// </summary>
        B1 = 0x0102,

        /// <summary>
        /// The pin B2.
        /// </summary>
        B2 = 0x0104,

        /// <summary>
        /// The pin B3.
        /// </summary>
        B3 = 0x0108,

        /// <summary>
        /// The pin B4.
        /// </summary>
        B4 = 0x0110,

        /// <summary>
        /// The pin B5.
        /// </summary>
        B5 = 0x0120,

        /// <summary>
        /// The pin B6.
        /// </summary>
        B6 = 0x0140,

        /// <summary>
        /// The pin B7.
        /// </summary>
        B7 = 0x0180
    }
}
