namespace Lorralor.Assemble.Model.Communication.Snmp
{
    /// <summary>
    /// SNMP PDU type codes
    /// </summary>
    /// <remarks>
    /// <para>Defined in the various SNMP RFCs.</para>
    /// </remarks>
    public enum PduType : byte
    {
        /// <summary>
        /// These values are the on-wire PDU tag bytes, so changing any of them breaks encoding and
        /// decoding.
        /// </summary>
        Get = 0xa0,
        GetNext = 0xa1,
        Response = 0xa2,
        Set = 0xa3,
        Trap = 0xa4,
        GetBulk = 0xa5,
        Inform = 0xa6,
        V2Trap = 0xa7,
        Report = 0xa8
    }
}
