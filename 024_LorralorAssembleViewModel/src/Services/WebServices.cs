using System;
using System.ServiceModel;
using Lorralor.Assemble.ViewModel.ActivationService;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.UploadService;

namespace Lorralor.Assemble.ViewModel.Services
{
    /// <summary>
    /// The designer's web service clients: the default customer/upload service, clients for a
    /// project's own customer service and the licence activation service.
    /// </summary>
    public class WebServices
    {
        private static readonly WebServices instance = new WebServices();

        private UploadServiceClient uploadService;
        private ActivationServiceSoapClient activationService;

        private WebServices()
        {
        }

        public static WebServices GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The client of the default customer service (made on first use).
        /// </summary>
        public UploadServiceClient UploadService
        {
            get
            {
                if (uploadService == null)
                    RenewDefaultUploadService();
                return uploadService;
            }
        }

        public ActivationServiceSoapClient ActivationService
        {
            get
            {
                if (activationService == null)
                    activationService = new ActivationServiceSoapClient(CreateBinding(Config.ActivationService), new EndpointAddress(Config.ActivationService));
                return activationService;
            }
        }

        /// <summary>
        /// A client of the customer service at url.
        /// </summary>
        public UploadServiceClient GetNewUploadServiceClient(string url)
        {
            return new UploadServiceClient(CreateBinding(url), new EndpointAddress(url));
        }

        /// <summary>
        /// Replaces the default client (after the settings changed or a call left it faulted).
        /// </summary>
        public void RenewDefaultUploadService()
        {
            UploadServiceClient old = uploadService;
            uploadService = GetNewUploadServiceClient(Const.VelvodorServiceUrl);
            if (old != null)
                old.Abort();
        }

        /// <summary>
        /// Plain SOAP over HTTP, or over HTTPS for an https address; projects and points are large
        /// messages.
        /// </summary>
        private static BasicHttpBinding CreateBinding(string url)
        {
            BasicHttpBinding binding = url.StartsWith("https", StringComparison.OrdinalIgnoreCase)
                ? new BasicHttpBinding(BasicHttpSecurityMode.Transport)
                : new BasicHttpBinding();
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.SendTimeout = Config.CustomerServiceSendTimeout;
            return binding;
        }
    }
}
