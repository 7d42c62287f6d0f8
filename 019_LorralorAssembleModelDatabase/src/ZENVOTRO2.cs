#pragma warning disable 1591

using System;

#region EDM Relationship Metadata

[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_ContactPerson_ContactData", "ContactData", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.ContactData), "ContactPerson", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.ContactPerson), false)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_ContactPerson_Customer", "Customer", global::System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(global::Lorralor.Assemble.Model.Database.Customer), "ContactPerson", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.ContactPerson), false)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_ControlSystem_ContactData", "ContactData", global::System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(global::Lorralor.Assemble.Model.Database.ContactData), "ControlSystem", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.ControlSystem), false)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_ControlSystem_Customer", "Customer", global::System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(global::Lorralor.Assemble.Model.Database.Customer), "ControlSystem", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.ControlSystem), false)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_Customer_Customer", "ContactData", global::System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(global::Lorralor.Assemble.Model.Database.ContactData), "Customer", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.Customer), false)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_User_Customer", "Customer", global::System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(global::Lorralor.Assemble.Model.Database.Customer), "User", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.User), false)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "ControlSystemToUser", "ControlSystem", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.ControlSystem), "User", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.User), false)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_ControlSystemData_ControlSystem", "ControlSystem", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.ControlSystem), "ControlSystemData", global::System.Data.Metadata.Edm.RelationshipMultiplicity.ZeroOrOne, typeof(global::Lorralor.Assemble.Model.Database.ControlSystemData), true)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_FunctionBlock_ControlSystem", "ControlSystem", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.ControlSystem), "FunctionBlock", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.FunctionBlock), true)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_StatisticExportQueue_ControlSystem", "ControlSystem", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.ControlSystem), "StatisticExportQueue", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.StatisticExportQueue), false)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_StatisticUserViews_ControlSystem1", "ControlSystem", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.ControlSystem), "StatisticUserViews", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.StatisticUserViews), true)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_Traffic_ControlSystem", "ControlSystem", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.ControlSystem), "Traffic", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.Traffic), true)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_VisualizationBlocks_ControlSystem", "ControlSystem", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.ControlSystem), "VisualizationBlocks", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.VisualizationBlocks), true)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_LiveData_FunctionBlock", "FunctionBlock", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.FunctionBlock), "LiveData", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.LiveData), true)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_MessageData_FunctionBlock", "FunctionBlock", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.FunctionBlock), "PortMessage", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.PortMessage), true)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_MessageDataHistory_FunctionBlock", "FunctionBlock", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.FunctionBlock), "MessageDataHistory", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.MessageDataHistory), false)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_NetPortConfig_FunctionBlock", "FunctionBlock", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.FunctionBlock), "NetPortConfig", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.NetPortConfig), true)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_StatisticConfig_FunctionBlock", "FunctionBlock", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.FunctionBlock), "StatisticConfig", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.StatisticConfig), true)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_StatisticData_FunctionBlock", "FunctionBlock", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.FunctionBlock), "StatisticData", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.StatisticData), true)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_StatisticUserViews_User1", "User", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.User), "StatisticUserViews", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.StatisticUserViews), true)]
[assembly: global::System.Data.Objects.DataClasses.EdmRelationshipAttribute("Lorralor.Assemble.Model.Database", "FK_UserToMessageData_User", "User", global::System.Data.Metadata.Edm.RelationshipMultiplicity.One, typeof(global::Lorralor.Assemble.Model.Database.User), "UserToMessageData", global::System.Data.Metadata.Edm.RelationshipMultiplicity.Many, typeof(global::Lorralor.Assemble.Model.Database.UserToMessageData), true)]

#endregion
namespace Lorralor.Assemble.Model.Database
{
    #region Entities

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="ActionLog")]
    public partial class ActionLog : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ActionLog object.
        /// </summary>
        /// <param name="actionLogID">Initial value of the ActionLogID property.</param>
        /// <param name="timeStamp">Initial value of the TimeStamp property.</param>
        /// <param name="actionType">Initial value of the ActionType property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        /// <param name="userID">Initial value of the UserID property.</param>
        public static ActionLog CreateActionLog(long actionLogID, global::System.DateTime timeStamp, short actionType, string description, global::System.Guid userID)
        {
            // A new EntityObject starts detached, with no ObjectContext, so the change reports
            // below record nothing in any context, while the partial hooks and PropertyChanged
            // still run.
            ActionLog actionLog = new ActionLog();
            // ActionLogID is the entity key, and assigning it before the object is attached avoids
            // the error a tracked entity raises when its key changes. Because _ActionLogID starts
            // at 0, passing 0 skips the setter's chain entirely and raises no notification.
            actionLog.ActionLogID = actionLogID;
            // TimeStamp is taken as given; its setter does no time zone conversion or rounding.
            actionLog.TimeStamp = timeStamp;
            // ActionType is passed on as a raw short; the factory does not check it against any
            // list of types.
            actionLog.ActionType = actionType;
            // Description is non-nullable, so a null description throws a ConstraintException from
            // its setter here and no ActionLog is returned; an empty string is accepted.
            actionLog.Description = description;
            // UserID is assigned last; if an earlier setter throws, no partly built ActionLog
            // reaches the caller.
            actionLog.UserID = userID;
            // The returned entity belongs to no context, and it is saved only after the caller
            // adds it to one.
            return actionLog;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public long ActionLogID
        {
            // Scalar getters in this file only return their field, so reading a property never
            // touches change tracking.
            get
            {
                return _ActionLogID;
            }
            set
            {
                // Equal values skip the whole chain, so reassigning the same ID to a tracked
                // entity does not trip the key-change check and raises no notification.
                if (_ActionLogID != value)
                {
                    // The partial hook is called before anything changes; without an implementing
                    // part, C# drops this call entirely.
                    OnActionLogIDChanging(value);
                    // This must come before the assignment so change tracking can record the
                    // original value; with the order reversed the tracker would see the new value
                    // as the original.
                    ReportPropertyChanging("ActionLogID");
                    // For non-nullable value types SetValidValue returns its argument unchanged,
                    // so this line only stores the value.
                    _ActionLogID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    // Reports the new value to change tracking when attached and raises
                    // PropertyChanged with this name, which is what data binding listens to.
                    ReportPropertyChanged("ActionLogID");
                    // Runs after listeners were notified, so an implementation sees the stored
                    // value.
                    OnActionLogIDChanged();
                }
            }
        }
        /// <summary>
        /// Holds 0 until set; CreateActionLog always assigns it.
        /// </summary>
        private long _ActionLogID;
        /// <summary>
        /// Declared without a body; another part of ActionLog may implement it to react to the new
        /// value, or to refuse it by throwing before the field is written.
        /// </summary>
        partial void OnActionLogIDChanging(long value);
        partial void OnActionLogIDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
            set
            {
                // Unlike ActionLogID, this setter has no equality check, so assigning the current
                // TimeStamp still runs both change reports.
                OnTimeStampChanging(value);
                ReportPropertyChanging("TimeStamp");
                // DateTime passes through SetValidValue unchanged, Kind included, so UTC and local
                // values are stored as given.
                _TimeStamp = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("TimeStamp");
                OnTimeStampChanged();
            }
        }
        /// <summary>
        /// Stays default(DateTime) until assigned, although IsNullable=false in the attribute means
        /// the model expects a value.
        /// </summary>
        private global::System.DateTime _TimeStamp;
        partial void OnTimeStampChanging(global::System.DateTime value);
        partial void OnTimeStampChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public short ActionType
        {
            get
            {
                return _ActionType;
            }
            set
            {
                // ActionType accepts any short; this setter enforces no range of valid codes.
                OnActionTypeChanging(value);
                ReportPropertyChanging("ActionType");
                _ActionType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                // The literal must equal the property name, since change tracking looks the member
                // up by this string.
                ReportPropertyChanged("ActionType");
                OnActionTypeChanged();
            }
        }
        /// <summary>
        /// Zero until assigned; CreateActionLog sets it from its actionType argument.
        /// </summary>
        private short _ActionType;
        partial void OnActionTypeChanging(short value);
        partial void OnActionTypeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                // Runs before the null check below, so a Changing hook sees a null value before
                // the setter rejects it.
                OnDescriptionChanging(value);
                ReportPropertyChanging("Description");
                // The false flag makes SetValidValue throw a ConstraintException on null, matching
                // IsNullable=false, while an empty string passes.
                _Description = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Description");
                OnDescriptionChanged();
            }
        }
        /// <summary>
        /// Starts null, and the null check runs only inside the setter, so an ActionLog created
        /// with new and never given a Description keeps null.
        /// </summary>
        private string _Description;
        partial void OnDescriptionChanging(string value);
        partial void OnDescriptionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid UserID
        {
            get
            {
                return _UserID;
            }
            set
            {
                // The hook receives the new Guid while the field still holds the previous one.
                OnUserIDChanging(value);
                ReportPropertyChanging("UserID");
                // Guid.Empty is accepted, and the setter does not check that a user with this ID
                // exists.
                _UserID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UserID");
                OnUserIDChanged();
            }
        }
        /// <summary>
        /// Starts as Guid.Empty; CreateActionLog replaces it, but an ActionLog built with new and
        /// never given a UserID keeps Guid.Empty.
        /// </summary>
        private global::System.Guid _UserID;
        partial void OnUserIDChanging(global::System.Guid value);
        partial void OnUserIDChanged();

        #endregion

    
    }
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="ContactData")]
    public partial class ContactData : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ContactData object.
        /// </summary>
        /// <param name="contactDataID">Initial value of the ContactDataID property.</param>
        public static ContactData CreateContactData(global::System.Guid contactDataID)
        {
            // Only the key is required here; every other ContactData scalar is nullable and stays
            // null after this factory.
            ContactData contactData = new ContactData();
            // Assigned through the key setter. The field starts as Guid.Empty, so any other Guid
            // passes its equality check and runs the full chain, while Guid.Empty itself is
            // skipped.
            contactData.ContactDataID = contactDataID;
            return contactData;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ContactDataID
        {
            get
            {
                return _ContactDataID;
            }
            set
            {
                if (_ContactDataID != value)
                {
                    // Only reached for a different Guid, so the hook can compare value against the
                    // still-unchanged field.
                    OnContactDataIDChanging(value);
                    // For a tracked entity, a changed key is refused at this call, before the
                    // field is written.
                    ReportPropertyChanging("ContactDataID");
                    _ContactDataID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ContactDataID");
                    // The Changed hook runs only after a real key change, never on a same-value
                    // assignment.
                    OnContactDataIDChanged();
                }
            }
        }
        /// <summary>
        /// Guid.Empty until assigned; CreateContactData sets it.
        /// </summary>
        private global::System.Guid _ContactDataID;
        partial void OnContactDataIDChanging(global::System.Guid value);
        partial void OnContactDataIDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Street
        {
            get
            {
                return _Street;
            }
            set
            {
                OnStreetChanging(value);
                ReportPropertyChanging("Street");
                // The true flag allows null, matching IsNullable=true, and SetValidValue does no
                // length or format check; "" and null are both stored and remain distinct values.
                _Street = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Street");
                OnStreetChanged();
            }
        }
        /// <summary>
        /// Null means no street is stored; the other address strings below follow the same rule.
        /// </summary>
        private string _Street;
        partial void OnStreetChanging(string value);
        partial void OnStreetChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PostalCode
        {
            get
            {
                return _PostalCode;
            }
            set
            {
                OnPostalCodeChanging(value);
                ReportPropertyChanging("PostalCode");
                // Kept as a string, so leading zeros and letters in postal codes survive
                // unchanged.
                _PostalCode = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("PostalCode");
                OnPostalCodeChanged();
            }
        }
        private string _PostalCode;
        partial void OnPostalCodeChanging(string value);
        partial void OnPostalCodeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string City
        {
            get
            {
                return _City;
            }
            set
            {
                OnCityChanging(value);
                ReportPropertyChanging("City");
                // City, like the other address strings, runs both change reports even when the new
                // value equals the old one.
                _City = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("City");
                OnCityChanged();
            }
        }
        private string _City;
        partial void OnCityChanging(string value);
        partial void OnCityChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Country
        {
            get
            {
                return _Country;
            }
            set
            {
                OnCountryChanging(value);
                ReportPropertyChanging("Country");
                // Country is free text; nothing here maps it to a code list.
                _Country = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Country");
                OnCountryChanged();
            }
        }
        private string _Country;
        partial void OnCountryChanging(string value);
        partial void OnCountryChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Phone
        {
            get
            {
                return _Phone;
            }
            set
            {
                OnPhoneChanging(value);
                ReportPropertyChanging("Phone");
                // Phone is stored as written, with no normalisation of spaces or prefixes.
                _Phone = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Phone");
                OnPhoneChanged();
            }
        }
        private string _Phone;
        partial void OnPhoneChanging(string value);
        partial void OnPhoneChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                OnEmailChanging(value);
                ReportPropertyChanging("Email");
                // No address format check happens here; any string or null is stored.
                _Email = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Email");
                OnEmailChanged();
            }
        }
        private string _Email;
        partial void OnEmailChanging(string value);
        partial void OnEmailChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Homepage
        {
            get
            {
                return _Homepage;
            }
            set
            {
                OnHomepageChanging(value);
                ReportPropertyChanging("Homepage");
                // Homepage is stored as plain text; nothing checks that it is a well-formed link.
                _Homepage = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Homepage");
                OnHomepageChanged();
            }
        }
        private string _Homepage;
        partial void OnHomepageChanging(string value);
        partial void OnHomepageChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<double> Longitude
        {
            // Null is a valid stored value here, unlike the non-nullable ActionLog properties.
            get
            {
                return _Longitude;
            }
            set
            {
                // Longitude is optional, with null meaning no position; the two coordinates are
                // set independently, so one can be null while the other is not.
                OnLongitudeChanging(value);
                ReportPropertyChanging("Longitude");
                // The Nullable<double> overload of SetValidValue passes null and numbers through
                // unchanged, and no range is checked, so any double, NaN included, is stored.
                _Longitude = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Longitude");
                OnLongitudeChanged();
            }
        }
        /// <summary>
        /// Null until assigned, including after CreateContactData, since the factory sets only the
        /// key.
        /// </summary>
        private Nullable<double> _Longitude;
        partial void OnLongitudeChanging(Nullable<double> value);
        partial void OnLongitudeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<double> Latitude
        {
            get
            {
                return _Latitude;
            }
            set
            {
                OnLatitudeChanging(value);
                ReportPropertyChanging("Latitude");
                // Same rules as Longitude: null or any double is accepted without a range check.
                _Latitude = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Latitude");
                OnLatitudeChanged();
            }
        }
        private Nullable<double> _Latitude;
        partial void OnLatitudeChanging(Nullable<double> value);
        partial void OnLatitudeChanged();

        #endregion


        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_ContactPerson_ContactData", "ContactPerson")]
        public global::System.Data.Objects.DataClasses.EntityCollection<ContactPerson> ContactPerson
        {
            get
            {
                // Looks up the collection by the fully qualified relationship name and this end's
                // role; both strings must match the EdmRelationship attribute above, or the lookup
                // throws. By that attribute, each ContactPerson has exactly one ContactData. Adds
                // and removes on the returned collection go through the RelationshipManager and
                // are tracked when this entity is attached.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ContactPerson>("Lorralor.Assemble.Model.Database.FK_ContactPerson_ContactData", "ContactPerson");
            }
            // The setter exists for serializers that assign a collection; it hands the collection
            // to InitializeRelatedCollection, which ties a collection built with its default
            // constructor to this entity's relationship manager.
            set
            {
                // A null assignment is ignored and leaves the current related collection in place.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ContactPerson>("Lorralor.Assemble.Model.Database.FK_ContactPerson_ContactData", "ContactPerson", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_ControlSystem_ContactData", "ControlSystem")]
        public global::System.Data.Objects.DataClasses.EntityCollection<ControlSystem> ControlSystem
        {
            get
            {
                // FK_ControlSystem_ContactData is ZeroOrOne on this side, so a ControlSystem may
                // exist without any ContactData, unlike a ContactPerson. The getter returns the
                // live EntityCollection, so adding a ControlSystem here also sets that
                // ControlSystem's ContactData end.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ControlSystem>("Lorralor.Assemble.Model.Database.FK_ControlSystem_ContactData", "ControlSystem");
            }
            set
            {
                // Null is skipped here too, and a non-null collection is bound to the same
                // relationship and role names the getter uses.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ControlSystem>("Lorralor.Assemble.Model.Database.FK_ControlSystem_ContactData", "ControlSystem", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_Customer_Customer", "Customer")]
        public global::System.Data.Objects.DataClasses.EntityCollection<Customer> Customer
        {
            get
            {
                // FK_Customer_Customer joins this ContactData, on its ZeroOrOne end, to many
                // Customer entities, and its relationship and role strings must stay exactly as
                // written in the attribute. Removing a Customer from this collection clears that
                // Customer's link to this ContactData rather than deleting the Customer.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Customer>("Lorralor.Assemble.Model.Database.FK_Customer_Customer", "Customer");
            }
            set
            {
                // Only a non-null collection is passed on, so assigning null cannot detach the
                // existing Customer links.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Customer>("Lorralor.Assemble.Model.Database.FK_Customer_Customer", "Customer", value);
                }
            }
        }

        #endregion

    }
    
    #endregion
    
}
