namespace Lorralor.Assemble.ViewModel.ActivationService
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// The messages of the licence activation service (SOAP document/literal, wrapped in an
    /// element named as the operation). The designer sends only ActivateRuntimeByAssemble2 with
    /// data; the other operations' messages carry none.
    /// </summary>
    [MessageContract(WrapperName = "ActivateRuntimeByAssemble2", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class ActivateRuntimeByAssemble2Request
    {
        [MessageBodyMember(Namespace = ActivationServiceMessages.Ns, Order = 0)]
        public string encryptedNumber;

        [MessageBodyMember(Namespace = ActivationServiceMessages.Ns, Order = 1)]
        public string systemName;

        public ActivateRuntimeByAssemble2Request()
        {
        }

        public ActivateRuntimeByAssemble2Request(string encryptedNumber, string systemName)
        {
            this.encryptedNumber = encryptedNumber;
            this.systemName = systemName;
        }
    }

    [MessageContract(WrapperName = "ActivateRuntimeByAssemble2Response", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class ActivateRuntimeByAssemble2Response
    {
        /// <summary>
        /// The runtime licence file; one byte or none when the service refuses.
        /// </summary>
        [MessageBodyMember(Namespace = ActivationServiceMessages.Ns, Order = 0)]
        public byte[] ActivateRuntimeByAssemble2Result;
    }

    [MessageContract(WrapperName = "ActivateCustomer", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class ActivateCustomerRequest
    {
    }

    [MessageContract(WrapperName = "ActivateCustomerResponse", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class ActivateCustomerResponse
    {
    }

    [MessageContract(WrapperName = "Test", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class TestRequest
    {
    }

    [MessageContract(WrapperName = "TestResponse", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class TestResponse
    {
    }

    [MessageContract(WrapperName = "SendInfos", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class SendInfosRequest
    {
    }

    [MessageContract(WrapperName = "SendInfosResponse", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class SendInfosResponse
    {
    }

    [MessageContract(WrapperName = "GetAvailablePoints", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class GetAvailablePointsRequest
    {
    }

    [MessageContract(WrapperName = "GetAvailablePointsResponse", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class GetAvailablePointsResponse
    {
    }

    [MessageContract(WrapperName = "TakePoints", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class TakePointsRequest
    {
    }

    [MessageContract(WrapperName = "TakePointsResponse", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class TakePointsResponse
    {
    }

    [MessageContract(WrapperName = "ActivateRuntimeByAssemble", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class ActivateRuntimeByAssembleRequest
    {
    }

    [MessageContract(WrapperName = "ActivateRuntimeByAssembleResponse", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class ActivateRuntimeByAssembleResponse
    {
    }

    [MessageContract(WrapperName = "ActivateOnline", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class ActivateOnlineRequest
    {
    }

    [MessageContract(WrapperName = "ActivateOnlineResponse", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class ActivateOnlineResponse
    {
    }

    [MessageContract(WrapperName = "ActivateMultiserverOnline", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class ActivateMultiserverOnlineRequest
    {
    }

    [MessageContract(WrapperName = "ActivateMultiserverOnlineResponse", WrapperNamespace = ActivationServiceMessages.Ns, IsWrapped = true)]
    public class ActivateMultiserverOnlineResponse
    {
    }

    /// <summary>
    /// The client of the activation service (ActivationServiceSoap) at the endpoint it was made
    /// with.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ActivationServiceSoapClient : ClientBase<ActivationServiceSoap>
    {
        public ActivationServiceSoapClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public bool IsAlive()
        {
            return base.Channel.IsAlive();
        }

        public byte[] ActivateRuntimeByAssemble2(string encryptedNumber, string systemName)
        {
            return base.Channel.ActivateRuntimeByAssemble2(new ActivateRuntimeByAssemble2Request(encryptedNumber, systemName)).ActivateRuntimeByAssemble2Result;
        }
    }

    internal static class ActivationServiceMessages
    {
        public const string Ns = "http://services.example/Assemble/ActivationService";
    }
}
