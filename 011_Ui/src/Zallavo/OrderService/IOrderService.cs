using LANRERO.Generator.Model.Entities;
using Zallavo;
using Zallavo.OrderService;
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Zallavo.OrderService
{
    /// <summary>
    /// Die interface IOrderService.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "OrderService.IOrderService")]
    public interface IOrderService
    {
        [OperationContract(Action = "http://tempuri.org/IOrderService/GetPrices", ReplyAction = "http://tempuri.org/IOrderService/GetPricesResponse")]
        Lorralor.Assemble.Licensing.Server.PriceTable GetPrices();

        [OperationContract(Action = "http://tempuri.org/IOrderService/GetPrices", ReplyAction = "http://tempuri.org/IOrderService/GetPricesResponse")]
        Task<Lorralor.Assemble.Licensing.Server.PriceTable> GetPricesAsync();

        [OperationContract(Action = "http://tempuri.org/IOrderService/OrderSystem", ReplyAction = "http://tempuri.org/IOrderService/OrderSystemResponse")]
        bool OrderSystem(string base64Order);

        [OperationContract(Action = "http://tempuri.org/IOrderService/OrderSystem", ReplyAction = "http://tempuri.org/IOrderService/OrderSystemResponse")]
        Task<bool> OrderSystemAsync(string base64Order);

        [OperationContract(Action = "http://tempuri.org/IOrderService/GetAddress", ReplyAction = "http://tempuri.org/IOrderService/GetAddressResponse")]
        LANRERO.Generator.Model.Classes.Address GetAddress(string input);

        [OperationContract(Action = "http://tempuri.org/IOrderService/GetAddress", ReplyAction = "http://tempuri.org/IOrderService/GetAddressResponse")]
        Task<LANRERO.Generator.Model.Classes.Address> GetAddressAsync(string input);

        [OperationContract(Action = "http://tempuri.org/IOrderService/GetProject", ReplyAction = "http://tempuri.org/IOrderService/GetProjectResponse")]
        byte[] GetProject(string identifier);

        [OperationContract(Action = "http://tempuri.org/IOrderService/GetProject", ReplyAction = "http://tempuri.org/IOrderService/GetProjectResponse")]
        Task<byte[]> GetProjectAsync(string identifier);

        [OperationContract(Action = "http://tempuri.org/IOrderService/GetSchema", ReplyAction = "http://tempuri.org/IOrderService/GetSchemaResponse")]
        byte[] GetSchema(string identifier);

        [OperationContract(Action = "http://tempuri.org/IOrderService/GetSchema", ReplyAction = "http://tempuri.org/IOrderService/GetSchemaResponse")]
        Task<byte[]> GetSchemaAsync(string identifier);

        [OperationContract(Action = "http://tempuri.org/IOrderService/LogError", ReplyAction = "http://tempuri.org/IOrderService/LogErrorResponse")]
        void LogError(string errMessage, string errStackTrace);

        [OperationContract(Action = "http://tempuri.org/IOrderService/LogError", ReplyAction = "http://tempuri.org/IOrderService/LogErrorResponse")]
        Task LogErrorAsync(string errMessage, string errStackTrace);

        [OperationContract(Action = "http://tempuri.org/IOrderService/GetDeliveryData", ReplyAction = "http://tempuri.org/IOrderService/GetDeliveryDataResponse")]
        DeliveryData GetDeliveryData();

        [OperationContract(Action = "http://tempuri.org/IOrderService/GetDeliveryData", ReplyAction = "http://tempuri.org/IOrderService/GetDeliveryDataResponse")]
        Task<DeliveryData> GetDeliveryDataAsync();
    }
}
