namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// Config types of the universal inputs of Velvenex and Renvatro modules, as a port's
    /// ConfigType holds them (Renvatro writes the same numbers as literals). The Ohm variants are
    /// configured on the module like the plain NI1000 ones.
    /// </summary>
    public enum PortConfigsMfc : byte
    {
        AI_VOID = 0,
        AI_010V = 1,
        AI_PT1000 = 2,
        AI_WDSTND = 6,
        AI_NI1000TK6180 = 52,
        AI_NI1000TK5000 = 53,
        AI_NI1000TK6180Ohm = 54,
        AI_NI1000TK5000Ohm = 55,
        AI_PT100 = 56
    }
}
