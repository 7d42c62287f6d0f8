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
    }
}
