/*
 * Module UI flags stored as ulong powers of two, so several combine with bitwise OR, for example
 * DisplayAddressField 4 plus DisplayFirmwareField 8 gives 12.
 */
using System;

namespace Lorralor.Assemble.ViewModel.Modules
{
    /// <summary>
    /// Besonderheiten in der ModulUI
    /// </summary>
    [Flags]
    public enum ModulUISettings : ulong
    {
        None = 0,

        HideAtDeviceDialog = 1,

        IsObsolete = 2,

        DisplayAddressField = 4,

        DisplayFirmwareField = 8,

        DisplayCustomSettings = 16,

        DisplayExtraList = 64,

        FixedAddress = 128
    }
}
