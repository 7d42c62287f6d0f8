/*
 * Explicit byte codes for kinds of template file; reordering members changes no value.
 */
namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Dateityp der Vorlage.
    /// </summary>
    public enum TemplateFileTypes : byte
    {
        RegelungFirmware = 0x00,
        Visualisierung = 0x01,
        Regelung = 0x02,
        Schema = 0x03,
        Elektroplan = 0x04,
        Datenblätter = 0x05,
    }
}
