namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    ///     Art der Benutzers
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// Benutzer kann sich nur im WinClient einloggen
        /// </summary>
        Login = 1,
        /// <summary>
        /// Benutzer kann sich nur im ServicePersonenClient einloggen
        /// </summary>
        ServicePerson = 2,
        /// <summary>
        /// Benutzer kann sich in beiden Clients einloggen
        /// </summary>
        Both = Login | ServicePerson
    };
}
