namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Provider, welche RemoteDaten unterstützen.
    /// </summary>
    public enum RemoteDataTypes : byte
    {
        /// <summary>
        /// Byte-backed values 0 to 3; keep them unchanged wherever a provider type is stored as a
        /// number.
        /// </summary>
        OleDb = 0,
        ODBC = 1,
        SOAP = 2,
        REST = 3
    };
}
