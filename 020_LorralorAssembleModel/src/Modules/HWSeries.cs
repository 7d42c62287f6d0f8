using System;

namespace Lorralor.Assemble.Model.Modules
{
    [Serializable]
    public enum HWSeries : ushort
    {
        /// <summary>
        /// The values are sparse series codes; do not renumber them, because modules are stored by
        /// these numbers.
        /// </summary>
        Bussysteme = 1,
        Andino = 10,
        Beckhoff = 20,
        Renvatro = 30,
        VELVENEX2020 = 50,
        Futus2000 = 60,
        Futus2020 = 61,
        MECIO = 130,
        PhoenixAxioline = 161,
        RaspberryPI = 180,
        Wago750 = 230
    }
}
