using System;

namespace Lorralor.Assemble.Model.Connect
{
    [Serializable]
    public enum PortConnectorValueTypes : byte
    {
        /// <summary>
        /// The values are not contiguous; connector comments elsewhere refer to these names.
        /// </summary>
        Boolean = 1,
        Number = 3,
        LinkOnly = 4,
        TimeRange = 11,
        String = 12,
        /// <summary>
        /// Names the ports use for the kinds above: switching kinds are Boolean, text is String,
        /// every numeric kind and the unspecified ones are Number.
        /// </summary>
        Bool = Boolean,
        OnOff = Boolean,
        Switch = Boolean,
        Digital = Boolean,
        Text = String,
        Integer = Number,
        SignedInt = Number,
        Int32Value = Number,
        Long = Number,
        Uint16 = Number,
        mu16Value = Number,
        Decimal = Number,
        Float = Number,
        Analog = Number,
        AI = Number,
        Temp = Number,
        DateTime = Number,
        EquiState = Number,
        Output = Number,
        None = Number,
        /// <summary>
        /// Kinds the designer's lists leave out.
        /// </summary>
        Null = 0,
        AnalogUShort = 20,
        DigitalBool = 21
    }
}
