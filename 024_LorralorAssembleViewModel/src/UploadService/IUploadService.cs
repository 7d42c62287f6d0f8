namespace Lorralor.Assemble.ViewModel.UploadService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.lorralor.at/Assemble/UploadService", ConfigurationName="UploadService.IUploadService")]
    public interface IUploadService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/IsAlive", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/IsAliveResponse")]
        bool IsAlive();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/IsAlive", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/IsAliveResponse")]
        System.IAsyncResult BeginIsAlive(System.AsyncCallback callback, object asyncState);
        
        bool EndIsAlive(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/IsRecorded", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/IsRecordedResponse")]
        bool IsRecorded(string username, string password, string customerId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/IsRecorded", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/IsRecordedResponse")]
        System.IAsyncResult BeginIsRecorded(string username, string password, string customerId, System.AsyncCallback callback, object asyncState);
        
        bool EndIsRecorded(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/IsSystemRecorded", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/IsSystemRecordedResponse")]
        bool IsSystemRecorded(string username, string password, string customerId, string controlsystemid);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/IsSystemRecorded", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/IsSystemRecordedResponse")]
        System.IAsyncResult BeginIsSystemRecorded(string username, string password, string customerId, string controlsystemid, System.AsyncCallback callback, object asyncState);
        
        bool EndIsSystemRecorded(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetID", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetIDResponse")]
        string GetID(string username, string password, string customerId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetID", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetIDResponse")]
        System.IAsyncResult BeginGetID(string username, string password, string customerId, System.AsyncCallback callback, object asyncState);
        
        string EndGetID(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetPointCountOfSystem", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetPointCountOfSystemResponse")]
        Lorralor.Assemble.Model.Points.PointsInformation GetPointCountOfSystem(string username, string password, string customerId, System.Guid controlSystemid);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetPointCountOfSystem", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetPointCountOfSystemResponse")]
        System.IAsyncResult BeginGetPointCountOfSystem(string username, string password, string customerId, System.Guid controlSystemid, System.AsyncCallback callback, object asyncState);
        
        Lorralor.Assemble.Model.Points.PointsInformation EndGetPointCountOfSystem(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetCustomDesign", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetCustomDesignResponse")]
        CustomDesign GetCustomDesign(string username, string password, string customerId, string host);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetCustomDesign", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetCustomDesignResponse")]
        System.IAsyncResult BeginGetCustomDesign(string username, string password, string customerId, string host, System.AsyncCallback callback, object asyncState);
        
        CustomDesign EndGetCustomDesign(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetPointCount", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetPointCountResponse")]
        int GetPointCount(string username, string password, string customerId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetPointCount", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetPointCountResponse")]
        System.IAsyncResult BeginGetPointCount(string username, string password, string customerId, System.AsyncCallback callback, object asyncState);
        
        int EndGetPointCount(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetPoints", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetPointsResponse")]
        byte[] GetPoints(string username, string password, string customerId, string id, int count);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetPoints", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetPointsResponse")]
        System.IAsyncResult BeginGetPoints(string username, string password, string customerId, string id, int count, System.AsyncCallback callback, object asyncState);
        
        byte[] EndGetPoints(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/AddPoints", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/AddPointsResponse")]
        int AddPoints(string username, string password, string customerId, byte[] points);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/AddPoints", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/AddPointsResponse")]
        System.IAsyncResult BeginAddPoints(string username, string password, string customerId, byte[] points, System.AsyncCallback callback, object asyncState);
        
        int EndAddPoints(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Name="UploadCustomer32", Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadCustomer32", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadCustomer32Response")]
        bool UploadCustomer(string username, string password, string customerId, string id, string name, string contactPersonName, string email, string address, string phone, int postalcode, string city, string country, string defaultdirectory);
        
        [System.ServiceModel.OperationContractAttribute(Name="UploadCustomer32", AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadCustomer32", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadCustomer32Response")]
        System.IAsyncResult BeginUploadCustomer(string username, string password, string customerId, string id, string name, string contactPersonName, string email, string address, string phone, int postalcode, string city, string country, string defaultdirectory, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadCustomer(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Name="UploadWebVisualization32", Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadWebVisualization32", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadWebVisualization32Response")]
        bool UploadWebVisualization(string username, string password, string customerId, string constrolSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema, bool saveFile, bool exportToController, byte[] schemaMf, string templateID);
        
        [System.ServiceModel.OperationContractAttribute(Name="UploadWebVisualization32", AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadWebVisualization32", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadWebVisualization32Response")]
        System.IAsyncResult BeginUploadWebVisualization(string username, string password, string customerId, string constrolSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema, bool saveFile, bool exportToController, byte[] schemaMf, string templateID, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadWebVisualization(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadTemplateToSystem", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadTemplateToSystemResponse")]
        bool UploadTemplateToSystem(string username, string password, string customerId, string controlSystemId, byte[] schema, byte[] visualizationSchema, byte[] schemaMf);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadTemplateToSystem", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadTemplateToSystemResponse")]
        System.IAsyncResult BeginUploadTemplateToSystem(string username, string password, string customerId, string controlSystemId, byte[] schema, byte[] visualizationSchema, byte[] schemaMf, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadTemplateToSystem(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadTemplate", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadTemplateResponse")]
        bool UploadTemplate(string username, string password, string customerId, string constrolSystemId, string controlSystemName, bool exportToController, byte[] schema, byte[] visualizationSchema, byte[] schemaMf);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadTemplate", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadTemplateResponse")]
        System.IAsyncResult BeginUploadTemplate(string username, string password, string customerId, string constrolSystemId, string controlSystemName, bool exportToController, byte[] schema, byte[] visualizationSchema, byte[] schemaMf, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadTemplate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadOverview", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadOverviewResponse")]
        bool UploadOverview(string username, string password, string customerId, string controlSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadOverview", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadOverviewResponse")]
        System.IAsyncResult BeginUploadOverview(string username, string password, string customerId, string controlSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadOverview(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadStatisticConfig", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadStatisticConfigResponse")]
        bool UploadStatisticConfig(string username, string password, string customerId, string constrolSystemId, byte[] visualizationSchema);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadStatisticConfig", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadStatisticConfigResponse")]
        System.IAsyncResult BeginUploadStatisticConfig(string username, string password, string customerId, string constrolSystemId, byte[] visualizationSchema, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadStatisticConfig(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadMessageConfig", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadMessageConfigResponse")]
        bool UploadMessageConfig(string username, string password, string customerId, string constrolSystemId, System.Collections.Generic.List<UserToMessageData> messageConfigs);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadMessageConfig", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/UploadMessageConfigResponse")]
        System.IAsyncResult BeginUploadMessageConfig(string username, string password, string customerId, string constrolSystemId, System.Collections.Generic.List<UserToMessageData> messageConfigs, System.AsyncCallback callback, object asyncState);
        
        bool EndUploadMessageConfig(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetSystems", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetSystemsResponse")]
        System.Collections.Generic.List<ControlSystemInfos> GetSystems(string username, string password, string customerId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetSystems", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetSystemsResponse")]
        System.IAsyncResult BeginGetSystems(string username, string password, string customerId, System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<ControlSystemInfos> EndGetSystems(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetTemplates", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetTemplatesResponse")]
        System.Collections.Generic.List<Template> GetTemplates(string username, string password, string customerId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetTemplates", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetTemplatesResponse")]
        System.IAsyncResult BeginGetTemplates(string username, string password, string customerId, System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<Template> EndGetTemplates(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetTemplateSystems", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetTemplateSystemsResponse")]
        System.Collections.Generic.List<ControlSystemInfos> GetTemplateSystems(string username, string password, string customerId, System.Guid templateID);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetTemplateSystems", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/GetTemplateSystemsResponse")]
        System.IAsyncResult BeginGetTemplateSystems(string username, string password, string customerId, System.Guid templateID, System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<ControlSystemInfos> EndGetTemplateSystems(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadSystem", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadSystemResponse")]
        byte[] DownloadSystem(string username, string password, string customerId, System.Guid controlSystemid);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadSystem", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadSystemResponse")]
        System.IAsyncResult BeginDownloadSystem(string username, string password, string customerId, System.Guid controlSystemid, System.AsyncCallback callback, object asyncState);
        
        byte[] EndDownloadSystem(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadTemplate", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadTemplateResponse")]
        byte[] DownloadTemplate(string username, string password, string customerId, System.Guid templateId, string templateName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadTemplate", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadTemplateResponse")]
        System.IAsyncResult BeginDownloadTemplate(string username, string password, string customerId, System.Guid templateId, string templateName, System.AsyncCallback callback, object asyncState);
        
        byte[] EndDownloadTemplate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadSystemConfig", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadSystemConfigResponse")]
        byte[] DownloadSystemConfig(string username, string password, string customerId, System.Guid controlSystemid);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadSystemConfig", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadSystemConfigResponse")]
        System.IAsyncResult BeginDownloadSystemConfig(string username, string password, string customerId, System.Guid controlSystemid, System.AsyncCallback callback, object asyncState);
        
        byte[] EndDownloadSystemConfig(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadLiveData", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadLiveDataResponse")]
        byte[] DownloadLiveData(string username, string password, string customerId, System.Guid controlSystemid, System.DateTime timestamp);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadLiveData", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadLiveDataResponse")]
        System.IAsyncResult BeginDownloadLiveData(string username, string password, string customerId, System.Guid controlSystemid, System.DateTime timestamp, System.AsyncCallback callback, object asyncState);
        
        byte[] EndDownloadLiveData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadOverview", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadOverviewResponse")]
        byte[] DownloadOverview(string username, string password, string customerId, System.Guid overviewid);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadOverview", ReplyAction="http://www.lorralor.at/Assemble/UploadService/IUploadService/DownloadOverviewResponse")]
        System.IAsyncResult BeginDownloadOverview(string username, string password, string customerId, System.Guid overviewid, System.AsyncCallback callback, object asyncState);
        
        byte[] EndDownloadOverview(System.IAsyncResult result);
    }
}
