namespace Lorralor.Assemble.ViewModel.UploadService
{
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Base of the service's entities: their id, the data a newer service sends that this client
    /// does not know (kept and sent back), and the change notification the entities raise.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Serializable]
    [DataContract(Name = "BaseEntity", Namespace = "http://schemas.datacontract.org/2004/07/Multiserver.Core")]
    public class BaseEntity : IExtensibleDataObject, INotifyPropertyChanged
    {
        [System.NonSerialized]
        private ExtensionDataObject extensionDataField;

        [OptionalField]
        private int IdField;

        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }

        [DataMember]
        public int Id
        {
            get { return this.IdField; }
            set
            {
                if (this.IdField.Equals(value) != true)
                {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }

        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The entities the invoices refer to; the designer reads none of their data.
    /// </summary>
    [System.Serializable]
    [DataContract(Name = "Customer", Namespace = "http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Customers")]
    public class Customer : BaseEntity
    {
    }

    [System.Serializable]
    [DataContract(Name = "Address", Namespace = "http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Common")]
    public class Address : BaseEntity
    {
    }

    [System.Serializable]
    [DataContract(Name = "InvoiceItem", Namespace = "http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Futus")]
    public class InvoiceItem : BaseEntity
    {
    }

    [System.Serializable]
    [DataContract(Name = "NetPortConfig", Namespace = "http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Futus")]
    public class NetPortConfig : BaseEntity
    {
    }

    [DataContract(Name = "ProductVariantAttributeValueType", Namespace = "http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Catalog")]
    public enum ProductVariantAttributeValueType : int
    {
        [EnumMember]
        Simple = 0,
    }
}
