namespace Lorralor.Assemble.Model.Communication.Snmp
{
    /// <summary>Supported SNMP V3 message authentication protocols.</summary>
    public enum AuthenticationDigests
    {
        /// <summary>
        /// None is zero, so a default-initialized value means no authentication digest.
        /// </summary>
        None,
        MD5,
        SHA1
    }
}
