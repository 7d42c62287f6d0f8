/*
 * Holds settable shared instances of the licencing, file storage and security services; each stays
 * null until assigned.
 */
using Lorralor.Core.Services.FileStorage;
using Lorralor.Core.Services.Licencing;
using Lorralor.Core.Services.Security;

namespace Lorralor.Core.Services
{
    public static class Default
    {
        public static LicencingService LicencingService { get; set; }
        public static FileStorageService FileStorageService { get; set; }
        public static SecurityService SecurityService { get; set; }
    }
}
