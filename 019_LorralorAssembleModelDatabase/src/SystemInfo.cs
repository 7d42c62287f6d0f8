/*
 * Entity Framework entity with three nullable text columns and a nullable byte payload, whose only
 * entity key is the integer UseCount. The factory sets only UseCount, so LicenseKey, LimitID,
 * ExtensionCode and Points start as null. Every setter notifies the change tracker before and
 * after writing. Only the key setter skips assignments that leave the value unchanged.
 */
namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    [EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="SystemInfo")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class SystemInfo : EntityObject
    {
        /// <summary>
        /// Only the key is required; every other column is nullable and left unset.
        /// </summary>
        public static SystemInfo CreateSystemInfo(global::System.Int32 useCount)
        {
            return new SystemInfo {
                UseCount = useCount
            };
        }
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String LicenseKey
        {
            get
            {
                return _LicenseKey;
            }
            set
            {
                ReportPropertyChanging("LicenseKey");
                // The true flag permits null. Like LimitID and ExtensionCode, the value is stored
                // as given, with no format check in this class.
                _LicenseKey = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("LicenseKey");
            }
        }
        private global::System.String _LicenseKey;
        /// <summary>
        /// UseCount is the entity key, so its value identifies the row rather than being an
        /// ordinary counter column as far as Entity Framework is concerned.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 UseCount
        {
            get
            {
                return _UseCount;
            }
            set
            {
                // Assigning the current count is a no-op. A different count would change the key,
                // which Entity Framework does not allow on an entity already tracked by a context.
                if (_UseCount != value)
                {
                    ReportPropertyChanging("UseCount");
                    _UseCount = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("UseCount");
                }
            }
        }
        private global::System.Int32 _UseCount;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String LimitID
        {
            get
            {
                return _LimitID;
            }
            set
            {
                ReportPropertyChanging("LimitID");
                _LimitID = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("LimitID");
            }
        }
        private global::System.String _LimitID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String ExtensionCode
        {
            get
            {
                return _ExtensionCode;
            }
            set
            {
                ReportPropertyChanging("ExtensionCode");
                _ExtensionCode = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("ExtensionCode");
            }
        }
        private global::System.String _ExtensionCode;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] Points
        {
            get
            {
                // Returns the payload through GetValidValue; a null field comes back as null.
                return StructuralObject.GetValidValue(_Points);
            }
            set
            {
                ReportPropertyChanging("Points");
                // Nullable, so null clears the payload; the bytes are not interpreted anywhere in
                // this class.
                _Points = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Points");
            }
        }
        private global::System.Byte[] _Points;
    }
}
