// Stands for Opc.Ua.Configuration of the OPC Foundation UA .NET Standard stack 1.4: the client application instance,
// its configuration (defaults: no trace, untrusted certificates refused) and its instance certificate check.
using System.Threading.Tasks;

namespace Opc.Ua.Configuration
{
    public class ApplicationInstance
    {
        public string ApplicationName { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public string ConfigSectionName { get; set; }
        public ApplicationConfiguration ApplicationConfiguration { get; private set; }

        public Task<ApplicationConfiguration> LoadApplicationConfiguration(bool silent)
        {
            ApplicationConfiguration = new ApplicationConfiguration { ApplicationName = ApplicationName, ApplicationType = ApplicationType };
            return Task.FromResult(ApplicationConfiguration);
        }

        /// <summary>The instance has a configuration to hold its certificate.</summary>
        public Task<bool> CheckApplicationInstanceCertificate(bool silent, ushort minimumKeySize, ushort lifeTimeInMonths)
        {
            return Task.FromResult(ApplicationConfiguration != null);
        }
    }
}
