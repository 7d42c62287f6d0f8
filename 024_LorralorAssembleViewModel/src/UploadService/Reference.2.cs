#pragma warning disable 1591

namespace Lorralor.Assemble.ViewModel.UploadService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BackorderMode", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog" +
        "")]
    public enum BackorderMode : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoBackorders = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllowQtyBelow0 = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllowQtyBelow0AndNotifyCustomer = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BillingInterval", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Torvonix")]
    public enum BillingInterval : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undefined = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Immediately = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Daily = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Weekly = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Monthly = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Quaterly = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        HalfYear = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Year = 7,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BillingType", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Torvonix")]
    public enum BillingType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undefined = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvoiceMail = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Export = 20,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DiscountLimitationType", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Discounts" +
        "")]
    public enum DiscountLimitationType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unlimited = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NTimesOnly = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NTimesPerCustomer = 25,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DownloadActivationType", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public enum DownloadActivationType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WhenOrderIsPaid = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Manually = 10,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="FacetTemplateHint", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Search.Facets" +
        "")]
    public enum FacetTemplateHint : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Checkboxes = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Custom = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NumericRange = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GiftCardType", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public enum GiftCardType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Virtual = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Physical = 1,
    }
}

#pragma warning restore 1591
