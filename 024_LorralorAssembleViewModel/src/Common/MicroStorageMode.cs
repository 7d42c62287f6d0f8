namespace Lorralor.Assemble.ViewModel.Common
{
    /// <summary>
    /// Modus der Micro bzgl Storage
    /// </summary>
    public enum MicroStorageMode

    {
        /// <summary>
        /// Values are implicit, starting at None = 0, so reordering members renumbers them.
        /// </summary>
        None,

        // Einzel Edition mit Flash und sd-Card
        SingleEdition,

        // Multi edition mit Speicherung im Flash für jede Edition
        MultiEdition,

        //Nereus mit Flash und SD-Card
        NereusEdition,
    };

}
