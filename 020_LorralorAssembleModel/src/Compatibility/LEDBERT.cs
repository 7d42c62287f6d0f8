namespace Lorralor.Assemble.Model.Compatibility
{
    public enum LEDBERT
    {
        /// <summary>
        /// These values start at one, so zero is not a valid value.
        /// </summary>
        Runtime = 1,
        Schema = 2,
        IsOnline = 3,
        /// <summary>
        /// The online LED shows the connection to the server.
        /// </summary>
        SERVERCONNECT = IsOnline
    }
}
