/*
 * Maps a contact person row for the Entity Framework object-services layer, and turns off the
 * missing-XML-comment warning for the public members. The person has a Guid key, a required name
 * and two single-valued links, one to a ContactData entity and one to a Customer entity. Scalar
 * setters bracket each store with change notifications so the context's change tracker sees the
 * edit. Both links keep no field of their own. Each is read and written through the
 * RelationshipManager, using the association and role names that must match the model.
 */
#pragma warning disable 1591

namespace Lorralor.Assemble.Model.Database
{
    /// <KeyProperties>
    /// ContactPersonID
    /// </KeyProperties>
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="ContactPerson")]
    public class ContactPerson : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ContactPerson object.
        /// </summary>
        /// <param name="contactPersonID">Initial value of the ContactPersonID property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static ContactPerson CreateContactPerson(global::System.Guid contactPersonID, global::System.String name)
        {
            // A new instance is detached; both values below go through the public setters, so
            // change notification and the non-null check on Name apply from the start.
            ContactPerson contactPerson = new ContactPerson();
            contactPerson.ContactPersonID = contactPersonID;
            contactPerson.Name = name;
            return contactPerson;
        }

        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ContactPersonID
        {
            get
            {
                return _ContactPersonID;
            }
            set
            {
                // Notification happens only on a real change, so assigning the same key again
                // leaves the entity's tracked state unchanged.
                if (_ContactPersonID != value)
                {
                    // Changing must be reported before the field is written and Changed after it,
                    // so the tracker can take the old value before the new one is stored.
                    this.ReportPropertyChanging("ContactPersonID");
                    // Guid is a value type, so this step only passes the value through; it keeps
                    // the same pattern as the other scalar setters.
                    _ContactPersonID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("ContactPersonID");
                }
            }
        }
        /// <summary>
        /// Backing store for the entity key; it starts as Guid.Empty until the factory or the
        /// setter assigns it.
        /// </summary>
        private global::System.Guid _ContactPersonID;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Unlike the key setter, there is no equality check, so assigning an identical
                // name still raises both notifications.
                this.ReportPropertyChanging("Name");
                // The false argument declares the column non-nullable, so a null name is rejected
                // here and the field keeps its old value.
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        #endregion
        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_ContactPerson_ContactData", "ContactData")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Lorralor.Assemble.Model.Database.ContactData ContactData
        {
            get
            {
                // Returns the entity currently attached at the ContactData end, or null when none
                // is related or loaded in this context.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.ContactData>("Lorralor.Assemble.Model.Database.FK_ContactPerson_ContactData", "ContactData").Value;
            }
            // Assigning a ContactData, or null, updates the relationship through the manager, so
            // the change is recorded for the association and not in a column on this class.
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.ContactData>("Lorralor.Assemble.Model.Database.FK_ContactPerson_ContactData", "ContactData").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<Lorralor.Assemble.Model.Database.ContactData> ContactDataReference
        {
            get
            {
                // Gives the EntityReference object itself, which callers need to load the related
                // row or to read the relationship's key without fetching the entity.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.ContactData>("Lorralor.Assemble.Model.Database.FK_ContactPerson_ContactData", "ContactData");
            }
            set
            {
                // A null reference is ignored; a non-null one is attached as this entity's
                // reference for the association, as happens during data-contract deserialization.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Lorralor.Assemble.Model.Database.ContactData>("Lorralor.Assemble.Model.Database.FK_ContactPerson_ContactData", "ContactData", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_ContactPerson_Customer", "Customer")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Lorralor.Assemble.Model.Database.Customer Customer
        {
            get
            {
                // Same pattern as ContactData: reads the Customer end of its association and
                // yields null when no customer is attached.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.Customer>("Lorralor.Assemble.Model.Database.FK_ContactPerson_Customer", "Customer").Value;
            }
            // Setting the Customer goes through the relationship manager, so the context records a
            // relationship change for the Customer association.
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.Customer>("Lorralor.Assemble.Model.Database.FK_ContactPerson_Customer", "Customer").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<Lorralor.Assemble.Model.Database.Customer> CustomerReference
        {
            get
            {
                // The association and role strings must match those in the navigation attribute
                // and the model, or the relationship manager cannot resolve the end.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.Customer>("Lorralor.Assemble.Model.Database.FK_ContactPerson_Customer", "Customer");
            }
            set
            {
                // As with ContactDataReference, null is skipped, so this setter cannot be used to
                // detach the customer link.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Lorralor.Assemble.Model.Database.Customer>("Lorralor.Assemble.Model.Database.FK_ContactPerson_Customer", "Customer", value);
                }
            }
        }

        #endregion
    }
}
