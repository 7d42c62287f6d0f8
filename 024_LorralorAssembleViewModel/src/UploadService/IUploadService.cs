namespace Lorralor.Assemble.ViewModel.UploadService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="UploadService.IUploadService")]
    public interface IUploadService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/IsAlive", ReplyAction="http://tempuri.org/IUploadService/IsAliveResponse")]
        bool IsAlive();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/IsAlive", ReplyAction="http://tempuri.org/IUploadService/IsAliveResponse")]
        System.IAsyncResult BeginIsAlive(System.AsyncCallback callback, object asyncState);
        
        bool EndIsAlive(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/IsRecorded", ReplyAction="http://tempuri.org/IUploadService/IsRecordedResponse")]
        bool IsRecorded(string username, string password, string customerId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/IsRecorded", ReplyAction="http://tempuri.org/IUploadService/IsRecordedResponse")]
        System.IAsyncResult BeginIsRecorded(string username, string password, string customerId, System.AsyncCallback callback, object asyncState);
        
        bool EndIsRecorded(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/IsSystemRecorded", ReplyAction="http://tempuri.org/IUploadService/IsSystemRecordedResponse")]
        bool IsSystemRecorded(string username, string password, string customerId, string controlsystemid);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/IsSystemRecorded", ReplyAction="http://tempuri.org/IUploadService/IsSystemRecordedResponse")]
        System.IAsyncResult BeginIsSystemRecorded(string username, string password, string customerId, string controlsystemid, System.AsyncCallback callback, object asyncState);
        
        bool EndIsSystemRecorded(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/GetID", ReplyAction="http://tempuri.org/IUploadService/GetIDResponse")]
        string GetID(string username, string password, string customerId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/GetID", ReplyAction="http://tempuri.org/IUploadService/GetIDResponse")]
        System.IAsyncResult BeginGetID(string username, string password, string customerId, System.AsyncCallback callback, object asyncState);
        
        string EndGetID(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/GetPointCountOfSystem", ReplyAction="http://tempuri.org/IUploadService/GetPointCountOfSystemResponse")]
        Lorralor.Assemble.Model.Points.PointsInformation GetPointCountOfSystem(string username, string password, string customerId, System.Guid controlSystemid);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/GetPointCountOfSystem", ReplyAction="http://tempuri.org/IUploadService/GetPointCountOfSystemResponse")]
        System.IAsyncResult BeginGetPointCountOfSystem(string username, string password, string customerId, System.Guid controlSystemid, System.AsyncCallback callback, object asyncState);
        
        Lorralor.Assemble.Model.Points.PointsInformation EndGetPointCountOfSystem(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/GetCustomDesign", ReplyAction="http://tempuri.org/IUploadService/GetCustomDesignResponse")]
        CustomDesign GetCustomDesign(string username, string password, string customerId, string host);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/GetCustomDesign", ReplyAction="http://tempuri.org/IUploadService/GetCustomDesignResponse")]
        System.IAsyncResult BeginGetCustomDesign(string username, string password, string customerId, string host, System.AsyncCallback callback, object asyncState);
        
        CustomDesign EndGetCustomDesign(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/GetPointCount", ReplyAction="http://tempuri.org/IUploadService/GetPointCountResponse")]
        int GetPointCount(string username, string password, string customerId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/GetPointCount", ReplyAction="http://tempuri.org/IUploadService/GetPointCountResponse")]
        System.IAsyncResult BeginGetPointCount(string username, string password, string customerId, System.AsyncCallback callback, object asyncState);
        
        int EndGetPointCount(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/GetPoints", ReplyAction="http://tempuri.org/IUploadService/GetPointsResponse")]
        byte[] GetPoints(string username, string password, string customerId, string id, int count);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/GetPoints", ReplyAction="http://tempuri.org/IUploadService/GetPointsResponse")]
        System.IAsyncResult BeginGetPoints(string username, string password, string customerId, string id, int count, System.AsyncCallback callback, object asyncState);
        
        byte[] EndGetPoints(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/AddPoints", ReplyAction="http://tempuri.org/IUploadService/AddPointsResponse")]
        int AddPoints(string username, string password, string customerId, byte[] points);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/AddPoints", ReplyAction="http://tempuri.org/IUploadService/AddPointsResponse")]
        System.IAsyncResult BeginAddPoints(string username, string password, string customerId, byte[] points, System.AsyncCallback callback, object asyncState);
        
        int EndAddPoints(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/UploadCustomer", ReplyAction="http://tempuri.org/IUploadService/UploadCustomerResponse")]
        bool UploadCustomer(string username, string password, string customerId, string id, string name, string contactPersonName, string email, string address, string phone, string postalcode, string city, string country, string defaultdirectory);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/UploadCustomer", ReplyAction="http://tempuri.org/IUploadService/UploadCustomerResponse")]
        System.IAsyncResult BeginUploadCustomer(string username, string password, string customerId, string id, string name, string contactPersonName, string email, string address, string phone, string postalcode, string city, string country, string defaultdirectory, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadCustomer(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/UploadWebVisualization", ReplyAction="http://tempuri.org/IUploadService/UploadWebVisualizationResponse")]
        bool UploadWebVisualization(string username, string password, string customerId, string constrolSystemId, string controlSystemName, string timeZone, int dataPoints, string address, string city, string postalCode, string countryEnglishName, double longitude, double latitude, byte[] schema, byte[] visualizationSchema, bool saveFile, bool exportToController, byte[] schemaMf, string templateID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/UploadWebVisualization", ReplyAction="http://tempuri.org/IUploadService/UploadWebVisualizationResponse")]
        System.IAsyncResult BeginUploadWebVisualization(string username, string password, string customerId, string constrolSystemId, string controlSystemName, string timeZone, int dataPoints, string address, string city, string postalCode, string countryEnglishName, double longitude, double latitude, byte[] schema, byte[] visualizationSchema, bool saveFile, bool exportToController, byte[] schemaMf, string templateID, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadWebVisualization(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/UploadTemplateToSystem", ReplyAction="http://tempuri.org/IUploadService/UploadTemplateToSystemResponse")]
        bool UploadTemplateToSystem(string username, string password, string customerId, string controlSystemId, string controlSystemName, string timeZone, int dataPoints, string address, string city, string postalCode, string countryEnglishName, double longitude, double latitude, byte[] schema, byte[] visualizationSchema, byte[] schemaMf);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/UploadTemplateToSystem", ReplyAction="http://tempuri.org/IUploadService/UploadTemplateToSystemResponse")]
        System.IAsyncResult BeginUploadTemplateToSystem(string username, string password, string customerId, string controlSystemId, string controlSystemName, string timeZone, int dataPoints, string address, string city, string postalCode, string countryEnglishName, double longitude, double latitude, byte[] schema, byte[] visualizationSchema, byte[] schemaMf, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadTemplateToSystem(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/UploadTemplate", ReplyAction="http://tempuri.org/IUploadService/UploadTemplateResponse")]
        bool UploadTemplate(string username, string password, string customerId, string constrolSystemId, string controlSystemName, string descriptionFormatted, string descriptionImage, bool exportToController, byte[] schema, byte[] visualizationSchema, byte[] schemaMf);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/UploadTemplate", ReplyAction="http://tempuri.org/IUploadService/UploadTemplateResponse")]
        System.IAsyncResult BeginUploadTemplate(string username, string password, string customerId, string constrolSystemId, string controlSystemName, string descriptionFormatted, string descriptionImage, bool exportToController, byte[] schema, byte[] visualizationSchema, byte[] schemaMf, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadTemplate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/UploadOverview", ReplyAction="http://tempuri.org/IUploadService/UploadOverviewResponse")]
        bool UploadOverview(string username, string password, string customerId, string controlSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/UploadOverview", ReplyAction="http://tempuri.org/IUploadService/UploadOverviewResponse")]
        System.IAsyncResult BeginUploadOverview(string username, string password, string customerId, string controlSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadOverview(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/UploadStatisticConfig", ReplyAction="http://tempuri.org/IUploadService/UploadStatisticConfigResponse")]
        bool UploadStatisticConfig(string username, string password, string customerId, string constrolSystemId, byte[] visualizationSchema);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/UploadStatisticConfig", ReplyAction="http://tempuri.org/IUploadService/UploadStatisticConfigResponse")]
        System.IAsyncResult BeginUploadStatisticConfig(string username, string password, string customerId, string constrolSystemId, byte[] visualizationSchema, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadStatisticConfig(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/UploadMessageConfig", ReplyAction="http://tempuri.org/IUploadService/UploadMessageConfigResponse")]
        bool UploadMessageConfig(string username, string password, string customerId, string constrolSystemId, System.Collections.Generic.List<UserToMessageData> messageConfigs);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/UploadMessageConfig", ReplyAction="http://tempuri.org/IUploadService/UploadMessageConfigResponse")]
        System.IAsyncResult BeginUploadMessageConfig(string username, string password, string customerId, string constrolSystemId, System.Collections.Generic.List<UserToMessageData> messageConfigs, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadMessageConfig(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/GetSystems", ReplyAction="http://tempuri.org/IUploadService/GetSystemsResponse")]
        System.Collections.Generic.List<ControlSystemInfos> GetSystems(string username, string password, string customerId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/GetSystems", ReplyAction="http://tempuri.org/IUploadService/GetSystemsResponse")]
        System.IAsyncResult BeginGetSystems(string username, string password, string customerId, System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<ControlSystemInfos> EndGetSystems(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/GetTemplates", ReplyAction="http://tempuri.org/IUploadService/GetTemplatesResponse")]
        System.Collections.Generic.List<Template> GetTemplates(string username, string password, string customerId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/GetTemplates", ReplyAction="http://tempuri.org/IUploadService/GetTemplatesResponse")]
        System.IAsyncResult BeginGetTemplates(string username, string password, string customerId, System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<Template> EndGetTemplates(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/GetTemplateSystems", ReplyAction="http://tempuri.org/IUploadService/GetTemplateSystemsResponse")]
        System.Collections.Generic.List<ControlSystemInfos> GetTemplateSystems(string username, string password, string customerId, System.Guid templateID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/GetTemplateSystems", ReplyAction="http://tempuri.org/IUploadService/GetTemplateSystemsResponse")]
        System.IAsyncResult BeginGetTemplateSystems(string username, string password, string customerId, System.Guid templateID, System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<ControlSystemInfos> EndGetTemplateSystems(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/DownloadSystem", ReplyAction="http://tempuri.org/IUploadService/DownloadSystemResponse")]
        byte[] DownloadSystem(string username, string password, string customerId, System.Guid controlSystemid);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/DownloadSystem", ReplyAction="http://tempuri.org/IUploadService/DownloadSystemResponse")]
        System.IAsyncResult BeginDownloadSystem(string username, string password, string customerId, System.Guid controlSystemid, System.AsyncCallback callback, object asyncState);
        
        byte[] EndDownloadSystem(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/DownloadTemplate", ReplyAction="http://tempuri.org/IUploadService/DownloadTemplateResponse")]
        byte[] DownloadTemplate(string username, string password, string customerId, System.Guid templateId, string templateName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/DownloadTemplate", ReplyAction="http://tempuri.org/IUploadService/DownloadTemplateResponse")]
        System.IAsyncResult BeginDownloadTemplate(string username, string password, string customerId, System.Guid templateId, string templateName, System.AsyncCallback callback, object asyncState);
        
        byte[] EndDownloadTemplate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/DownloadSystemConfig", ReplyAction="http://tempuri.org/IUploadService/DownloadSystemConfigResponse")]
        byte[] DownloadSystemConfig(string username, string password, string customerId, System.Guid controlSystemid);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/DownloadSystemConfig", ReplyAction="http://tempuri.org/IUploadService/DownloadSystemConfigResponse")]
        System.IAsyncResult BeginDownloadSystemConfig(string username, string password, string customerId, System.Guid controlSystemid, System.AsyncCallback callback, object asyncState);
        
        byte[] EndDownloadSystemConfig(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/DownloadLiveData", ReplyAction="http://tempuri.org/IUploadService/DownloadLiveDataResponse")]
        byte[] DownloadLiveData(string username, string password, string customerId, System.Guid controlSystemid, System.DateTime timestamp);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/DownloadLiveData", ReplyAction="http://tempuri.org/IUploadService/DownloadLiveDataResponse")]
        System.IAsyncResult BeginDownloadLiveData(string username, string password, string customerId, System.Guid controlSystemid, System.DateTime timestamp, System.AsyncCallback callback, object asyncState);
        
        byte[] EndDownloadLiveData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploadService/DownloadOverview", ReplyAction="http://tempuri.org/IUploadService/DownloadOverviewResponse")]
        byte[] DownloadOverview(string username, string password, string customerId, System.Guid overviewid);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IUploadService/DownloadOverview", ReplyAction="http://tempuri.org/IUploadService/DownloadOverviewResponse")]
        System.IAsyncResult BeginDownloadOverview(string username, string password, string customerId, System.Guid overviewid, System.AsyncCallback callback, object asyncState);
        
        byte[] EndDownloadOverview(System.IAsyncResult result);
    }
}
