/*
 * SNMP version codes; Ver3 is 3 rather than 2, so the codes skip 2.
 */
namespace Lorralor.Assemble.Model.Communication.Snmp
{
    /// <summary>SNMP version values.</summary>
    public enum SnmpVersion
    {
        Ver1 = 0,
        Ver2 = 1,
        Ver3 = 3
    }
}
