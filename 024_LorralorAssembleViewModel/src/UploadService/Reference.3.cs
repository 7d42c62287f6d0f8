namespace Lorralor.Assemble.ViewModel.UploadService {
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="InvoiceStatus", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Futus")]
    public enum InvoiceStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pending = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Processing = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Complete = 30,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cancelled = 40,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LowStockActivity", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public enum LowStockActivity : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Nothing = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DisableBuyButton = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unpublish = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ManageInventoryMethod", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public enum ManageInventoryMethod : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DontManageStock = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ManageStock = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ManageStockByAttributes = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RecurringProductCyclePeriod", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public enum RecurringProductCyclePeriod : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Days = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Weeks = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Months = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Years = 30,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ShippingStatus", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Shipping")]
    public enum ShippingStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ShippingNotRequired = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotYetShipped = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PartiallyShipped = 25,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Shipped = 30,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Delivered = 40,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TierPriceCalculationMethod", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public enum TierPriceCalculationMethod : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Fixed = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Percental = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Adjustment = 10,
    }
}
