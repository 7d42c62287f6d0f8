/*
 * Names the measured quantities by one-byte, serializable codes; most codes step by three (0x01,
 * 0x04, 0x07, 0x0A), and 0 has no name.
 */
using System;

namespace Lorralor.Assemble.Model.Communication.Wago
{
    /// <summary>
    /// MetIds for DALI Smart
    /// </summary>
    [Serializable]
    public enum MetIds : byte
    {
        Strom = 0x01,
        Spannung = 0x04,
        Wirkleistung = 0x07,
        Blindleistung = 0x0A,
        Scheinleistung = 0x0D,
        Frequenz = 0x10,
        CosPhi = 0x16,
        Leistungsfaktor = 0x19,
        Wirkenergie = 0x40,
        WirkenergieBezug = 0x43,
        WirkenergieLieferung = 0x46,
        StromNullleiter = 0x61
    }
}
