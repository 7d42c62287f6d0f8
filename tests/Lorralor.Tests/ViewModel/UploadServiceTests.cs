using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Lorralor.Assemble.Connect;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.Model.Points;
using Lorralor.Assemble.ViewModel.Services;
using Xunit;

namespace Lorralor.Tests.ViewModel
{
    /// <summary>
    /// The designer's upload client talks to the customer service's contract (012's
    /// IUploadService), hosted here on loopback.
    /// </summary>
    public class UploadServiceTests
    {
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class AliveService : IUploadService
        {
            public string LastCustomer;
            public bool IsAlive() => true;
            public bool IsRecorded(string username, string password, string customerId) { LastCustomer = customerId; return username == "user"; }
            public bool IsSystemRecorded(string username, string password, string customerId, string controlsystemid) => false;
            public string GetID(string username, string password, string customerId) => null;
            public PointsInformation GetPointCountOfSystem(string username, string password, string customerId, Guid controlSystemid) => null;
            public int GetPointCount(string username, string password, string customerId) => 0;
            public byte[] GetPoints(string username, string password, string customerId, string id, int count) => null;
            public CustomDesign GetCustomDesign(string username, string password, string customerId, string host) => null;
            public int AddPoints(string username, string password, string customerId, byte[] points) => 0;
            public bool UploadCustomer(string username, string password, string customerId, string id, string name, string contactPersonName, string email, string address, string phone, int postalcode, string city, string country) => false;
            public bool UploadCustomer32(string username, string password, string customerId, string id, string name, string contactPersonName, string email, string address, string phone, int postalcode, string city, string country, string defaultDirectory) => false;
            public bool UploadFirmwareUpdate(string username, string password, string customerId, byte type, string version, string info, byte[] zippackage, string key) => false;
            public bool UploadSystem(string username, string password, string customerId, string constrolSystemId, string controlSystemName, byte[] schema, bool exportToController) => false;
            public bool UploadSystem32(string username, string password, string customerId, string constrolSystemId, string controlSystemName, byte[] schema, bool exportToController, byte[] schemaMf) => false;
            public bool UploadWebVisualization(string username, string password, string customerId, string constrolSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema, bool saveFile, bool exportToController) => false;
            public bool UploadWebVisualization32(string username, string password, string customerId, string constrolSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema, bool saveFile, bool exportToController, byte[] schemaMf, string templateID) => false;
            public bool UploadTemplateToSystem(string username, string password, string customerId, string controlSystemId, byte[] schema, byte[] visualizationSchema, byte[] schemaMf) => false;
            public bool UploadTemplate(string username, string password, string customerId, string constrolSystemId, string controlSystemName, bool exportToController, byte[] schema, byte[] visualizationSchema, byte[] schemaMf) => false;
            public bool UploadOverview(string username, string password, string customerId, string controlSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema) => false;
            public bool UploadStatisticConfig(string username, string password, string customerId, string constrolSystemId, byte[] visualizationSchema) => false;
            public bool UploadMessageConfig(string username, string password, string customerId, string constrolSystemId, List<UserToMessageData> messageConfigs) => false;
            public List<ControlSystem> GetSystems(string username, string password, string customerId) => null;
            public List<Template> GetTemplates(string username, string password, string customerId) => null;
            public List<ControlSystem> GetTemplateSystems(string username, string password, string customerId, Guid templateID) => null;
            public byte[] DownloadSystem(string username, string password, string customerId, Guid controlSystemid) => null;
            public byte[] DownloadTemplate(string username, string password, string customerId, Guid templateId, string templateName) => null;
            public byte[] DownloadSystemConfig(string username, string password, string customerId, Guid controlSystemid) => null;
            public byte[] DownloadOverview(string username, string password, string customerId, Guid overviewid) => null;
        }

        [Fact]
        public void UploadClientReachesTheCustomerServiceContract()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string url = "http://127.0.0.1:" + port + "/UploadService.svc";

            var service = new AliveService();
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(IUploadService), new BasicHttpBinding(), url);
            host.Open();
            try
            {
                var client = WebServices.GetInstance().GetNewUploadServiceClient(url);
                Assert.True(client.IsAlive());
                Assert.True(client.IsRecorded("user", "secret", "C-1"));
                Assert.Equal("C-1", service.LastCustomer);
                client.Close();
            }
            finally
            {
                host.Close();
            }
        }
    }
}
