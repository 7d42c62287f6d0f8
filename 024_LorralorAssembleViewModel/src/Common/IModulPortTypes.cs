using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Modules;

namespace Lorralor.Assemble.ViewModel.Common
{
    public interface IModulPortTypes
    {
        /// <summary>
        /// The ports on this modul which are compatible with a realconnector type. (#BusConnector or #WagoPower).
        /// All classes must implement a empty ctor.
        /// </summary>
        List<Type> ValidPortTypes { get; }
        /// <summary>
        /// Numeric identifier, limited to the range 0 to 65535 by ushort.
        /// </summary>
        ushort FirmwareID { get; }
        /// <summary>
        /// Firmware text, as passed to Firmwares.GetModulTypeForFirmware.
        /// </summary>
        string Firmware { get; }
        ModulTypes ModulType { get; }

    }

}
