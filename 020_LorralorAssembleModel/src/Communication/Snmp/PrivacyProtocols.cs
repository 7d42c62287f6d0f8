namespace Lorralor.Assemble.Model.Communication.Snmp
{
    /// <summary>Supported SNMP V3 privacy protocols.</summary>
    public enum PrivacyProtocols
    {
        /// <summary>
        /// None is zero, so a default-initialized value means no privacy protocol.
        /// </summary>
        None,
        DES,
        AES128,
        AES192,
        AES256,
        TripleDES,
    }
}
