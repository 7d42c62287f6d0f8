using System;

namespace Lorralor.Assemble.ViewModel.UploadService
{
    [System.Serializable]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Invoice", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Futus")]
    public class Invoice : BaseEntity
    {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int AffiliateIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Address BillingAddressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int BillingAddressIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime CreatedOnUtcField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal CurrencyRateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Customer CustomerField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CustomerCurrencyCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int CustomerIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CustomerIpField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int CustomerLanguageIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int CustomerTaxDisplayTypeIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime InvoiceDateUtcField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid InvoiceGuidField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<InvoiceItem> InvoiceItemsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InvoiceNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private InvoiceStatus InvoiceStatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int InvoiceStatusIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal InvoiceSubtotalExclTaxField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal InvoiceSubtotalInclTaxField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal InvoiceTaxField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal InvoiceTotalField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal InvoiceTotalRoundingField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int StoreIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TaxRatesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime UpdatedOnUtcField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string VatNumberField;

        public Invoice()
        {
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AffiliateId
        {
            get
            {
                return this.AffiliateIdField;
            }
            set
            {
                if ((this.AffiliateIdField.Equals(value) != true))
                {
                    this.AffiliateIdField = value;
                    this.RaisePropertyChanged(j.eq(-1740008585));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Address BillingAddress
        {
            get
            {
                return this.BillingAddressField;
            }
            set
            {
                if ((object.ReferenceEquals(this.BillingAddressField, value) != true))
                {
                    this.BillingAddressField = value;
                    this.RaisePropertyChanged(j.eq(-1740008631));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int BillingAddressId
        {
            get
            {
                return this.BillingAddressIdField;
            }
            set
            {
                if ((this.BillingAddressIdField.Equals(value) != true))
                {
                    this.BillingAddressIdField = value;
                    this.RaisePropertyChanged(j.eq(-1740007871));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime CreatedOnUtc
        {
            get
            {
                return this.CreatedOnUtcField;
            }
            set
            {
                if ((this.CreatedOnUtcField.Equals(value) != true))
                {
                    this.CreatedOnUtcField = value;
                    this.RaisePropertyChanged(j.eq(-1740009633));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal CurrencyRate
        {
            get
            {
                return this.CurrencyRateField;
            }
            set
            {
                if ((this.CurrencyRateField.Equals(value) != true))
                {
                    this.CurrencyRateField = value;
                    this.RaisePropertyChanged(j.eq(-1740007848));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Customer Customer
        {
            get
            {
                return this.CustomerField;
            }
            set
            {
                if ((object.ReferenceEquals(this.CustomerField, value) != true))
                {
                    this.CustomerField = value;
                    this.RaisePropertyChanged(j.eq(-1740007893));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CustomerCurrencyCode
        {
            get
            {
                return this.CustomerCurrencyCodeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.CustomerCurrencyCodeField, value) != true))
                {
                    this.CustomerCurrencyCodeField = value;
                    this.RaisePropertyChanged(j.eq(-1740007878));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CustomerId
        {
            get
            {
                return this.CustomerIdField;
            }
            set
            {
                if ((this.CustomerIdField.Equals(value) != true))
                {
                    this.CustomerIdField = value;
                    this.RaisePropertyChanged(j.eq(-1740055932));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CustomerIp
        {
            get
            {
                return this.CustomerIpField;
            }
            set
            {
                if ((object.ReferenceEquals(this.CustomerIpField, value) != true))
                {
                    this.CustomerIpField = value;
                    this.RaisePropertyChanged(j.eq(-1740007915));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CustomerLanguageId
        {
            get
            {
                return this.CustomerLanguageIdField;
            }
            set
            {
                if ((this.CustomerLanguageIdField.Equals(value) != true))
                {
                    this.CustomerLanguageIdField = value;
                    this.RaisePropertyChanged(j.eq(-1740007962));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CustomerTaxDisplayTypeId
        {
            get
            {
                return this.CustomerTaxDisplayTypeIdField;
            }
            set
            {
                if ((this.CustomerTaxDisplayTypeIdField.Equals(value) != true))
                {
                    this.CustomerTaxDisplayTypeIdField = value;
                    this.RaisePropertyChanged(j.eq(-1740007937));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime InvoiceDateUtc
        {
            get
            {
                return this.InvoiceDateUtcField;
            }
            set
            {
                if ((this.InvoiceDateUtcField.Equals(value) != true))
                {
                    this.InvoiceDateUtcField = value;
                    this.RaisePropertyChanged(j.eq(-1740007970));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid InvoiceGuid
        {
            get
            {
                return this.InvoiceGuidField;
            }
            set
            {
                if ((this.InvoiceGuidField.Equals(value) != true))
                {
                    this.InvoiceGuidField = value;
                    this.RaisePropertyChanged(j.eq(-1740008013));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<InvoiceItem> InvoiceItems
        {
            get
            {
                return this.InvoiceItemsField;
            }
            set
            {
                if ((object.ReferenceEquals(this.InvoiceItemsField, value) != true))
                {
                    this.InvoiceItemsField = value;
                    this.RaisePropertyChanged(j.eq(-1740008059));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InvoiceNumber
        {
            get
            {
                return this.InvoiceNumberField;
            }
            set
            {
                if ((object.ReferenceEquals(this.InvoiceNumberField, value) != true))
                {
                    this.InvoiceNumberField = value;
                    this.RaisePropertyChanged(j.eq(-1740008040));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public InvoiceStatus InvoiceStatus
        {
            get
            {
                return this.InvoiceStatusField;
            }
            set
            {
                if ((this.InvoiceStatusField.Equals(value) != true))
                {
                    this.InvoiceStatusField = value;
                    this.RaisePropertyChanged(j.eq(-1740008084));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int InvoiceStatusId
        {
            get
            {
                return this.InvoiceStatusIdField;
            }
            set
            {
                if ((this.InvoiceStatusIdField.Equals(value) != true))
                {
                    this.InvoiceStatusIdField = value;
                    this.RaisePropertyChanged(j.eq(-1740008128));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal InvoiceSubtotalExclTax
        {
            get
            {
                return this.InvoiceSubtotalExclTaxField;
            }
            set
            {
                if ((this.InvoiceSubtotalExclTaxField.Equals(value) != true))
                {
                    this.InvoiceSubtotalExclTaxField = value;
                    this.RaisePropertyChanged(j.eq(-1740008106));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal InvoiceSubtotalInclTax
        {
            get
            {
                return this.InvoiceSubtotalInclTaxField;
            }
            set
            {
                if ((this.InvoiceSubtotalInclTaxField.Equals(value) != true))
                {
                    this.InvoiceSubtotalInclTaxField = value;
                    this.RaisePropertyChanged(j.eq(-1740008141));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal InvoiceTax
        {
            get
            {
                return this.InvoiceTaxField;
            }
            set
            {
                if ((this.InvoiceTaxField.Equals(value) != true))
                {
                    this.InvoiceTaxField = value;
                    this.RaisePropertyChanged(j.eq(-1740008176));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal InvoiceTotal
        {
            get
            {
                return this.InvoiceTotalField;
            }
            set
            {
                if ((this.InvoiceTotalField.Equals(value) != true))
                {
                    this.InvoiceTotalField = value;
                    this.RaisePropertyChanged(j.eq(-1740008223));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal InvoiceTotalRounding
        {
            get
            {
                return this.InvoiceTotalRoundingField;
            }
            set
            {
                if ((this.InvoiceTotalRoundingField.Equals(value) != true))
                {
                    this.InvoiceTotalRoundingField = value;
                    this.RaisePropertyChanged(j.eq(-1740008204));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int StoreId
        {
            get
            {
                return this.StoreIdField;
            }
            set
            {
                if ((this.StoreIdField.Equals(value) != true))
                {
                    this.StoreIdField = value;
                    this.RaisePropertyChanged(j.eq(-1740008241));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TaxRates
        {
            get
            {
                return this.TaxRatesField;
            }
            set
            {
                if ((object.ReferenceEquals(this.TaxRatesField, value) != true))
                {
                    this.TaxRatesField = value;
                    this.RaisePropertyChanged(j.eq(-1740008227));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime UpdatedOnUtc
        {
            get
            {
                return this.UpdatedOnUtcField;
            }
            set
            {
                if ((this.UpdatedOnUtcField.Equals(value) != true))
                {
                    this.UpdatedOnUtcField = value;
                    this.RaisePropertyChanged(j.eq(-1740010365));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string VatNumber
        {
            get
            {
                return this.VatNumberField;
            }
            set
            {
                if ((object.ReferenceEquals(this.VatNumberField, value) != true))
                {
                    this.VatNumberField = value;
                    this.RaisePropertyChanged(j.eq(-1740008276));
                }
            }
        }
    }
}
