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
        Wago750 = 230,

        /// <summary>
        /// The designer's names for these series (RSSnn / cclxnn by series number); a project's
        /// series before it was saved is Default. Series7 and In7000 have no modules here.
        /// </summary>
        Default = Futus2020, RSS10 = Andino, RSS20 = Beckhoff, RSS30 = Renvatro, RSS50 = VELVENEX2020,
        RSS60 = Futus2000, Series6 = Futus2000, cclx60 = Futus2000, cclx130 = MECIO, Ea130 = MECIO,
        cclx160 = PhoenixAxioline, cclx230 = Wago750, Series7 = 70, In7000 = 7000,
        Virtual = 250
    }
}
