#pragma warning disable 1591

namespace Zallavo.OrderService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="OrderService.IOrderService")]
    public interface IOrderService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/GetPrices", ReplyAction="http://tempuri.org/IOrderService/GetPricesResponse")]
        Lorralor.Assemble.Licensing.Server.PriceTable GetPrices();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/GetPrices", ReplyAction="http://tempuri.org/IOrderService/GetPricesResponse")]
        System.Threading.Tasks.Task<Lorralor.Assemble.Licensing.Server.PriceTable> GetPricesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/OrderSystem", ReplyAction="http://tempuri.org/IOrderService/OrderSystemResponse")]
        bool OrderSystem(string base64Order);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/OrderSystem", ReplyAction="http://tempuri.org/IOrderService/OrderSystemResponse")]
        System.Threading.Tasks.Task<bool> OrderSystemAsync(string base64Order);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/GetAddress", ReplyAction="http://tempuri.org/IOrderService/GetAddressResponse")]
        LANRERO.Generator.Model.Classes.Address GetAddress(string input);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/GetAddress", ReplyAction="http://tempuri.org/IOrderService/GetAddressResponse")]
        System.Threading.Tasks.Task<LANRERO.Generator.Model.Classes.Address> GetAddressAsync(string input);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/GetProject", ReplyAction="http://tempuri.org/IOrderService/GetProjectResponse")]
        byte[] GetProject(string identifier);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/GetProject", ReplyAction="http://tempuri.org/IOrderService/GetProjectResponse")]
        System.Threading.Tasks.Task<byte[]> GetProjectAsync(string identifier);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/GetSchema", ReplyAction="http://tempuri.org/IOrderService/GetSchemaResponse")]
        byte[] GetSchema(string identifier);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/GetSchema", ReplyAction="http://tempuri.org/IOrderService/GetSchemaResponse")]
        System.Threading.Tasks.Task<byte[]> GetSchemaAsync(string identifier);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/LogError", ReplyAction="http://tempuri.org/IOrderService/LogErrorResponse")]
        void LogError(string errMessage, string errStackTrace);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/LogError", ReplyAction="http://tempuri.org/IOrderService/LogErrorResponse")]
        System.Threading.Tasks.Task LogErrorAsync(string errMessage, string errStackTrace);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/GetDeliveryData", ReplyAction="http://tempuri.org/IOrderService/GetDeliveryDataResponse")]
        LANRERO.Generator.Model.Entities.DeliveryData GetDeliveryData();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOrderService/GetDeliveryData", ReplyAction="http://tempuri.org/IOrderService/GetDeliveryDataResponse")]
        System.Threading.Tasks.Task<LANRERO.Generator.Model.Entities.DeliveryData> GetDeliveryDataAsync();
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class OrderServiceClient : System.ServiceModel.ClientBase<Zallavo.OrderService.IOrderService>, Zallavo.OrderService.IOrderService {
        
        public OrderServiceClient() {
        }
        
        public OrderServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public OrderServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OrderServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OrderServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Lorralor.Assemble.Licensing.Server.PriceTable GetPrices() {
            return base.Channel.GetPrices();
        }
        
        public System.Threading.Tasks.Task<Lorralor.Assemble.Licensing.Server.PriceTable> GetPricesAsync() {
            return base.Channel.GetPricesAsync();
        }
        
        public bool OrderSystem(string base64Order) {
            return base.Channel.OrderSystem(base64Order);
        }
        
        public System.Threading.Tasks.Task<bool> OrderSystemAsync(string base64Order) {
            return base.Channel.OrderSystemAsync(base64Order);
        }
        
        public LANRERO.Generator.Model.Classes.Address GetAddress(string input) {
            return base.Channel.GetAddress(input);
        }
        
        public System.Threading.Tasks.Task<LANRERO.Generator.Model.Classes.Address> GetAddressAsync(string input) {
            return base.Channel.GetAddressAsync(input);
        }
        
        public byte[] GetProject(string identifier) {
            return base.Channel.GetProject(identifier);
        }
        
        public System.Threading.Tasks.Task<byte[]> GetProjectAsync(string identifier) {
            return base.Channel.GetProjectAsync(identifier);
        }
        
        public byte[] GetSchema(string identifier) {
            return base.Channel.GetSchema(identifier);
        }
        
        public System.Threading.Tasks.Task<byte[]> GetSchemaAsync(string identifier) {
            return base.Channel.GetSchemaAsync(identifier);
        }
        
        public void LogError(string errMessage, string errStackTrace) {
            base.Channel.LogError(errMessage, errStackTrace);
        }
        
        public System.Threading.Tasks.Task LogErrorAsync(string errMessage, string errStackTrace) {
            return base.Channel.LogErrorAsync(errMessage, errStackTrace);
        }
        
        public LANRERO.Generator.Model.Entities.DeliveryData GetDeliveryData() {
            return base.Channel.GetDeliveryData();
        }
        
        public System.Threading.Tasks.Task<LANRERO.Generator.Model.Entities.DeliveryData> GetDeliveryDataAsync() {
            return base.Channel.GetDeliveryDataAsync();
        }
    }
}
#pragma warning restore 1591
