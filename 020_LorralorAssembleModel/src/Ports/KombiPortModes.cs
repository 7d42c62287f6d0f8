using System;

namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// Werte für
    /// Binding: 1 von 2 für Kombiports
    /// </summary>
    [Serializable]
    public enum KombiPortModes : byte
    {
        /// <summary>
        /// Freischalten des Kombiports.
        /// Es gibt keine neu interpretation des freigeschaltenen Kombiports erfolgt.
        /// </summary>
        Clear = 0,

        /// <summary>
        /// 1 Kombiport aus 2 Kombiports  : freischalten
        /// </summary>
        Only1Of2 = 1,

        // The designer's names for the same two modes.
        Normal = Clear,
        Kombi = Only1Of2
    }
}
