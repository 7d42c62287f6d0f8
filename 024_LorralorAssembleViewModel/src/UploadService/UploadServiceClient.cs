namespace Lorralor.Assemble.ViewModel.UploadService
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// The client of the customer/upload service (IUploadService): each call goes to the service
    /// at the endpoint it was made with.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class UploadServiceClient : ClientBase<IUploadService>
    {
        public UploadServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public bool IsAlive()
        {
            return base.Channel.IsAlive();
        }

        public bool IsRecorded(string username, string password, string customerId)
        {
            return base.Channel.IsRecorded(username, password, customerId);
        }

        public bool IsSystemRecorded(string username, string password, string customerId, string controlsystemid)
        {
            return base.Channel.IsSystemRecorded(username, password, customerId, controlsystemid);
        }

        public string GetID(string username, string password, string customerId)
        {
            return base.Channel.GetID(username, password, customerId);
        }

        public Lorralor.Assemble.Model.Points.PointsInformation GetPointCountOfSystem(string username, string password, string customerId, System.Guid controlSystemid)
        {
            return base.Channel.GetPointCountOfSystem(username, password, customerId, controlSystemid);
        }

        public CustomDesign GetCustomDesign(string username, string password, string customerId, string host)
        {
            return base.Channel.GetCustomDesign(username, password, customerId, host);
        }

        public int GetPointCount(string username, string password, string customerId)
        {
            return base.Channel.GetPointCount(username, password, customerId);
        }

        public byte[] GetPoints(string username, string password, string customerId, string id, int count)
        {
            return base.Channel.GetPoints(username, password, customerId, id, count);
        }

        public int AddPoints(string username, string password, string customerId, byte[] points)
        {
            return base.Channel.AddPoints(username, password, customerId, points);
        }

        public bool UploadCustomer(string username, string password, string customerId, string id, string name, string contactPersonName, string email, string address, string phone, int postalcode, string city, string country, string defaultdirectory)
        {
            return base.Channel.UploadCustomer(username, password, customerId, id, name, contactPersonName, email, address, phone, postalcode, city, country, defaultdirectory);
        }

        public bool UploadWebVisualization(string username, string password, string customerId, string constrolSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema, bool saveFile, bool exportToController, byte[] schemaMf, string templateID)
        {
            return base.Channel.UploadWebVisualization(username, password, customerId, constrolSystemId, controlSystemName, schema, visualizationSchema, saveFile, exportToController, schemaMf, templateID);
        }

        public bool UploadTemplateToSystem(string username, string password, string customerId, string controlSystemId, byte[] schema, byte[] visualizationSchema, byte[] schemaMf)
        {
            return base.Channel.UploadTemplateToSystem(username, password, customerId, controlSystemId, schema, visualizationSchema, schemaMf);
        }

        public bool UploadTemplate(string username, string password, string customerId, string constrolSystemId, string controlSystemName, bool exportToController, byte[] schema, byte[] visualizationSchema, byte[] schemaMf)
        {
            return base.Channel.UploadTemplate(username, password, customerId, constrolSystemId, controlSystemName, exportToController, schema, visualizationSchema, schemaMf);
        }

        public bool UploadOverview(string username, string password, string customerId, string controlSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema)
        {
            return base.Channel.UploadOverview(username, password, customerId, controlSystemId, controlSystemName, schema, visualizationSchema);
        }

        public bool UploadStatisticConfig(string username, string password, string customerId, string constrolSystemId, byte[] visualizationSchema)
        {
            return base.Channel.UploadStatisticConfig(username, password, customerId, constrolSystemId, visualizationSchema);
        }

        public bool UploadMessageConfig(string username, string password, string customerId, string constrolSystemId, System.Collections.Generic.List<UserToMessageData> messageConfigs)
        {
            return base.Channel.UploadMessageConfig(username, password, customerId, constrolSystemId, messageConfigs);
        }

        public System.Collections.Generic.List<ControlSystemInfos> GetSystems(string username, string password, string customerId)
        {
            return base.Channel.GetSystems(username, password, customerId);
        }

        public System.Collections.Generic.List<Template> GetTemplates(string username, string password, string customerId)
        {
            return base.Channel.GetTemplates(username, password, customerId);
        }

        public System.Collections.Generic.List<ControlSystemInfos> GetTemplateSystems(string username, string password, string customerId, System.Guid templateID)
        {
            return base.Channel.GetTemplateSystems(username, password, customerId, templateID);
        }

        public byte[] DownloadSystem(string username, string password, string customerId, System.Guid controlSystemid)
        {
            return base.Channel.DownloadSystem(username, password, customerId, controlSystemid);
        }

        public byte[] DownloadTemplate(string username, string password, string customerId, System.Guid templateId, string templateName)
        {
            return base.Channel.DownloadTemplate(username, password, customerId, templateId, templateName);
        }

        public byte[] DownloadSystemConfig(string username, string password, string customerId, System.Guid controlSystemid)
        {
            return base.Channel.DownloadSystemConfig(username, password, customerId, controlSystemid);
        }

        public byte[] DownloadLiveData(string username, string password, string customerId, System.Guid controlSystemid, System.DateTime timestamp)
        {
            return base.Channel.DownloadLiveData(username, password, customerId, controlSystemid, timestamp);
        }

        public byte[] DownloadOverview(string username, string password, string customerId, System.Guid overviewid)
        {
            return base.Channel.DownloadOverview(username, password, customerId, overviewid);
        }
    }
}
