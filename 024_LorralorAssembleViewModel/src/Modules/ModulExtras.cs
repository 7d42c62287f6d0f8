using System;

namespace Lorralor.Assemble.ViewModel.Modules
{
    /// <summary>
    /// Besonderheiten von Modulen
    /// </summary>
    [Flags]
    public enum ModulExtras : ulong
    {
        /// <summary>
        /// Each flag is a distinct power of two, so flags combine with '|'.
        /// </summary>
        None = 0,

        // Eigenschaften
        Is230VDevice = 1,

        //  Eigenschaften
        HasPowerContacts = 2,

        // Eigenschaften
        HasManualControls = 4
    }
}
