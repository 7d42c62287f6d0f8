namespace Lorralor.Core.Services.Licencing
{
    /// <summary>
    /// Licensing service with no members of its own, published through Default.
    /// </summary>
    public class LicencingService : ILicencingService
    {
        public LicencingService()
        {
        }

        /// <summary>
        /// No registration store stands behind this service, so no registration is confirmed.
        /// </summary>
        public bool CheckRegistration(string project, string user, string password, string key)
        {
            return false;
        }

        public bool CheckRegistration(string project, string key)
        {
            return false;
        }
    }
}
