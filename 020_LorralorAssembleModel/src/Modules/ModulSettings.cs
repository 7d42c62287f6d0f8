/*
 * Serializable flags on a ulong: each setting is a power of two from 1 to 256, so settings combine
 * with |, and None (0) means no setting is set.
 */
using System;

namespace Lorralor.Assemble.Model.Modules
{
    /// <summary>
    /// Spezielle Einstellungen
    /// </summary>
    [Serializable]
    [System.Flags]
    public enum ModulSettings : ulong
    {
        None = 0,
        UseInputProcessImage = 1,
        UseOutputProcessImage = 2,
        IsDigital = 4,
        IsAnalog = 8,
        IsRTD = 16,
        IsPhase = 32,
        IsImpuls = 64,
        NoAutoGeneration = 128,
        NoSettingsUpload = 256
    }
}
