namespace Lorralor.Assemble.ViewModel.ActivationService {
    using System;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.example/Assemble/ActivationService", ConfigurationName="ActivationService.ActivationServiceSoap")]
    public interface ActivationServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="*", Action="http://services.example/Assemble/ActivationService/IsAlive")]
        bool IsAlive();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, ReplyAction="*", Action="http://services.example/Assemble/ActivationService/IsAlive")]
        System.IAsyncResult BeginIsAlive(System.AsyncCallback callback, object asyncState);
        
        bool EndIsAlive(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="*", Action="http://services.example/Assemble/ActivationService/ActivateCustomer")]
        Lorralor.Assemble.ViewModel.ActivationService.ActivateCustomerResponse ActivateCustomer(Lorralor.Assemble.ViewModel.ActivationService.ActivateCustomerRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, ReplyAction="*", Action="http://services.example/Assemble/ActivationService/ActivateCustomer")]
        System.IAsyncResult BeginActivateCustomer(Lorralor.Assemble.ViewModel.ActivationService.ActivateCustomerRequest request, System.AsyncCallback callback, object asyncState);
        
        Lorralor.Assemble.ViewModel.ActivationService.ActivateCustomerResponse EndActivateCustomer(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="*", Action="http://services.example/Assemble/ActivationService/Test")]
        Lorralor.Assemble.ViewModel.ActivationService.TestResponse Test(Lorralor.Assemble.ViewModel.ActivationService.TestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, ReplyAction="*", Action="http://services.example/Assemble/ActivationService/Test")]
        System.IAsyncResult BeginTest(Lorralor.Assemble.ViewModel.ActivationService.TestRequest request, System.AsyncCallback callback, object asyncState);
        
        Lorralor.Assemble.ViewModel.ActivationService.TestResponse EndTest(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="*", Action="http://services.example/Assemble/ActivationService/SendInfos")]
        Lorralor.Assemble.ViewModel.ActivationService.SendInfosResponse SendInfos(Lorralor.Assemble.ViewModel.ActivationService.SendInfosRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, ReplyAction="*", Action="http://services.example/Assemble/ActivationService/SendInfos")]
        System.IAsyncResult BeginSendInfos(Lorralor.Assemble.ViewModel.ActivationService.SendInfosRequest request, System.AsyncCallback callback, object asyncState);
        
        Lorralor.Assemble.ViewModel.ActivationService.SendInfosResponse EndSendInfos(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="*", Action="http://services.example/Assemble/ActivationService/GetAvailablePoints")]
        Lorralor.Assemble.ViewModel.ActivationService.GetAvailablePointsResponse GetAvailablePoints(Lorralor.Assemble.ViewModel.ActivationService.GetAvailablePointsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, ReplyAction="*", Action="http://services.example/Assemble/ActivationService/GetAvailablePoints")]
        System.IAsyncResult BeginGetAvailablePoints(Lorralor.Assemble.ViewModel.ActivationService.GetAvailablePointsRequest request, System.AsyncCallback callback, object asyncState);
        
        Lorralor.Assemble.ViewModel.ActivationService.GetAvailablePointsResponse EndGetAvailablePoints(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="*", Action="http://services.example/Assemble/ActivationService/TakePoints")]
        Lorralor.Assemble.ViewModel.ActivationService.TakePointsResponse TakePoints(Lorralor.Assemble.ViewModel.ActivationService.TakePointsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, ReplyAction="*", Action="http://services.example/Assemble/ActivationService/TakePoints")]
        System.IAsyncResult BeginTakePoints(Lorralor.Assemble.ViewModel.ActivationService.TakePointsRequest request, System.AsyncCallback callback, object asyncState);
        
        Lorralor.Assemble.ViewModel.ActivationService.TakePointsResponse EndTakePoints(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="*", Action="http://services.example/Assemble/ActivationService/ActivateRuntimeByAssemble")]
        Lorralor.Assemble.ViewModel.ActivationService.ActivateRuntimeByAssembleResponse ActivateRuntimeByAssemble(Lorralor.Assemble.ViewModel.ActivationService.ActivateRuntimeByAssembleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, ReplyAction="*", Action="http://services.example/Assemble/ActivationService/ActivateRuntimeByAssemble")]
        System.IAsyncResult BeginActivateRuntimeByAssemble(Lorralor.Assemble.ViewModel.ActivationService.ActivateRuntimeByAssembleRequest request, System.AsyncCallback callback, object asyncState);
        
        Lorralor.Assemble.ViewModel.ActivationService.ActivateRuntimeByAssembleResponse EndActivateRuntimeByAssemble(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="*", Action="http://services.example/Assemble/ActivationService/ActivateRuntimeByAssemble2")]
        Lorralor.Assemble.ViewModel.ActivationService.ActivateRuntimeByAssemble2Response ActivateRuntimeByAssemble2(Lorralor.Assemble.ViewModel.ActivationService.ActivateRuntimeByAssemble2Request request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, ReplyAction="*", Action="http://services.example/Assemble/ActivationService/ActivateRuntimeByAssemble2")]
        System.IAsyncResult BeginActivateRuntimeByAssemble2(Lorralor.Assemble.ViewModel.ActivationService.ActivateRuntimeByAssemble2Request request, System.AsyncCallback callback, object asyncState);
        
        Lorralor.Assemble.ViewModel.ActivationService.ActivateRuntimeByAssemble2Response EndActivateRuntimeByAssemble2(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="*", Action="http://services.example/Assemble/ActivationService/ActivateOnline")]
        Lorralor.Assemble.ViewModel.ActivationService.ActivateOnlineResponse ActivateOnline(Lorralor.Assemble.ViewModel.ActivationService.ActivateOnlineRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, ReplyAction="*", Action="http://services.example/Assemble/ActivationService/ActivateOnline")]
        System.IAsyncResult BeginActivateOnline(Lorralor.Assemble.ViewModel.ActivationService.ActivateOnlineRequest request, System.AsyncCallback callback, object asyncState);
        
        Lorralor.Assemble.ViewModel.ActivationService.ActivateOnlineResponse EndActivateOnline(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="*", Action="http://services.example/Assemble/ActivationService/ActivateMultiserverOnline")]
        Lorralor.Assemble.ViewModel.ActivationService.ActivateMultiserverOnlineResponse ActivateMultiserverOnline(Lorralor.Assemble.ViewModel.ActivationService.ActivateMultiserverOnlineRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, ReplyAction="*", Action="http://services.example/Assemble/ActivationService/ActivateMultiserverOnline")]
        System.IAsyncResult BeginActivateMultiserverOnline(Lorralor.Assemble.ViewModel.ActivationService.ActivateMultiserverOnlineRequest request, System.AsyncCallback callback, object asyncState);
        
        Lorralor.Assemble.ViewModel.ActivationService.ActivateMultiserverOnlineResponse EndActivateMultiserverOnline(System.IAsyncResult result);
    }
}
