namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.ComponentModel;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [Serializable, DataContract(IsReference=true), EdmEntityType(NamespaceName="Lorralor.Assemble.Model.Database", Name="Customer")]
    public class Customer : EntityObject
    {
        private System.Guid _CustomerID;
        private string _DefaultDirectory;
        private string _Name;
        private byte _Type;
        private string _Information;

        public Customer()
        {
        }

        public static Customer CreateCustomer(System.Guid customerID, string name, byte type)
        {
            return new Customer { CustomerID = customerID, Name = name, Type = type};
        }

        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false), DataMember]
        public System.Guid CustomerID
        {
            get
            {
                return this._CustomerID;
            }
            set
            {
                if (this._CustomerID != value)
                {
                    this.ReportPropertyChanging("CustomerID");
                    this._CustomerID = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("CustomerID");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true), DataMember]
        public string DefaultDirectory
        {
            get
            {
                return this._DefaultDirectory;
            }
            set
            {
                this.ReportPropertyChanging("DefaultDirectory");
                this._DefaultDirectory = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("DefaultDirectory");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                this._Name = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Name");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public byte Type
        {
            get
            {
                return this._Type;
            }
            set
            {
                this.ReportPropertyChanging("Type");
                this._Type = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Type");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true), DataMember]
        public string Information
        {
            get
            {
                return this._Information;
            }
            set
            {
                this.ReportPropertyChanging("Information");
                this._Information = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Information");
            }
        }

        [SoapIgnore, DataMember, XmlIgnore, EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_Customer_Customer", "ContactData")]
        public ContactData ContactData
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ContactData>("Lorralor.Assemble.Model.Database.FK_Customer_Customer", "ContactData").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ContactData>("Lorralor.Assemble.Model.Database.FK_Customer_Customer", "ContactData").Value = value;
            }
        }

        [Browsable(false), DataMember]
        public EntityReference<ContactData> ContactDataReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ContactData>("Lorralor.Assemble.Model.Database.FK_Customer_Customer", "ContactData");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ContactData>("Lorralor.Assemble.Model.Database.FK_Customer_Customer", "ContactData", value);
                }
            }
        }

        [DataMember, SoapIgnore, XmlIgnore, EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_ContactPerson_Customer", "ContactPerson")]
        public EntityCollection<ContactPerson> ContactPerson
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ContactPerson>("Lorralor.Assemble.Model.Database.FK_ContactPerson_Customer", "ContactPerson");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ContactPerson>("Lorralor.Assemble.Model.Database.FK_ContactPerson_Customer", "ContactPerson", value);
                }
            }
        }

        [XmlIgnore, SoapIgnore, DataMember, EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_ControlSystem_Customer", "ControlSystem")]
        public EntityCollection<ControlSystem> ControlSystem
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ControlSystem>("Lorralor.Assemble.Model.Database.FK_ControlSystem_Customer", "ControlSystem");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ControlSystem>("Lorralor.Assemble.Model.Database.FK_ControlSystem_Customer", "ControlSystem", value);
                }
            }
        }

        [DataMember, XmlIgnore, EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_User_Customer", "User"), SoapIgnore]
        public EntityCollection<User> User
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<User>("Lorralor.Assemble.Model.Database.FK_User_Customer", "User");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<User>("Lorralor.Assemble.Model.Database.FK_User_Customer", "User", value);
                }
            }
        }
    }
}
