using System;

namespace Lorralor.Assemble.Model.Connect
{
    /// <summary>
    /// Schema Serialisierung Versionsabhängig.
    /// </summary>
    [Serializable]
    public enum SerializeVersion
    {
        /// <summary>
        /// The order matters because the values are implicit; new versions must only be appended,
        /// never inserted.
        /// </summary>
        V312,
        V32x,
        V33x,
        V400,
        V410,
        V420,
        V500,
        V501,
        V502,
        V510,
        V511,
        V520,
        V521,
        V530,
        V531,
        V532,
        V533,
        V534,
        V540,
        V503,
        V504,

        /// <summary>
        /// Names the ports compare by: the 2.x formats come before V312, and V3 is the last 3.x
        /// format. They take numbers of their own so the values above stay as they are.
        /// </summary>
        V200 = -3,
        V211 = -2,
        V220 = -1,
        V3 = V33x,
        /// <summary>
        /// The sixteenth version by number.
        /// </summary>
        Version16 = 16
    }
}
