/*
 * Defines three Entity Framework entity types (FunctionBlock, Hardware and LiveData) as
 * EntityObject subclasses whose mapped properties send each write through the change tracker. Each
 * mapped setter runs a partial Changing hook and then ReportPropertyChanging. It stores the value
 * through StructuralObject.SetValidValue, then runs ReportPropertyChanged and a partial Changed
 * hook, so the object context sees every edit. Key setters skip all of this when the new value
 * equals the old one. FunctionBlock links to a ControlSystem and to six related collections
 * through the relationship manager, and LiveData points back to its FunctionBlock over one of
 * those associations. Static Create methods build detached instances with their non-nullable
 * properties filled in.
 */
using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Database
{
    #region Entities

    #region FunctionBlock
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="FunctionBlock")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class FunctionBlock : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new FunctionBlock object.
        /// </summary>
        /// <param name="controlSystemID">Initial value of the ControlSystemID property.</param>
        /// <param name="functionBlockID">Initial value of the FunctionBlockID property.</param>
        public static FunctionBlock CreateFunctionBlock(global::System.Guid controlSystemID, global::System.Guid functionBlockID)
        {
            // Builds a detached FunctionBlock with only its two key values set; Name and
            // LastFullHistoryTimestamp stay null. The instance has no context until the caller
            // attaches or adds it, so nothing here reaches the database.
            FunctionBlock functionBlock = new FunctionBlock();
            functionBlock.ControlSystemID = controlSystemID;
            functionBlock.FunctionBlockID = functionBlockID;
            return functionBlock;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ControlSystemID
        {
            get
            {
                return _ControlSystemID;
            }
            set
            {
                // Only key properties carry this equality guard. Reassigning the same key, for
                // example setting a block's ControlSystemID to the Guid it already holds, does
                // nothing: no hooks and no tracker notification.
                if (_ControlSystemID != value)
                {
                    // The hook runs before the tracker is told anything and before the field
                    // changes. An implementation that throws here therefore vetoes the write and
                    // leaves both the field and the tracker untouched.
                    OnControlSystemIDChanging(value);
                    // Must come before the assignment so the change tracker and PropertyChanging
                    // listeners observe the property while it still holds its old value.
                    ReportPropertyChanging("ControlSystemID");
                    // For a non-nullable Guid there is no null to reject, so the incoming value is
                    // what gets stored.
                    _ControlSystemID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    // Tells the tracker the property changed and raises PropertyChanged, in that
                    // order relative to the assignment above; swapping these two calls with the
                    // assignment would report stale state.
                    ReportPropertyChanged("ControlSystemID");
                    // Runs last, after the field and tracker agree, so an implementation can read
                    // the new value from the property.
                    OnControlSystemIDChanged();
                }
            }
        }
        /// <summary>
        /// Holds Guid.Empty until the factory, a setter or materialization assigns it; half of the
        /// composite key.
        /// </summary>
        private global::System.Guid _ControlSystemID;
        /// <summary>
        /// Partial hook with no body in this part. If no other part of the class implements it, the
        /// call in the setter is dropped together with the evaluation of its argument.
        /// </summary>
        partial void OnControlSystemIDChanging(global::System.Guid value);
        partial void OnControlSystemIDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid FunctionBlockID
        {
            get
            {
                return _FunctionBlockID;
            }
            set
            {
                // Same unchanged-key short circuit as ControlSystemID; a repeated assignment of
                // the current Guid is silent.
                if (_FunctionBlockID != value)
                {
                    OnFunctionBlockIDChanging(value);
                    ReportPropertyChanging("FunctionBlockID");
                    _FunctionBlockID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FunctionBlockID");
                    OnFunctionBlockIDChanged();
                }
            }
        }
        /// <summary>
        /// Together with _ControlSystemID this forms the entity key, so two blocks may share a
        /// FunctionBlockID when their ControlSystemID differs. Identity is the pair, not either
        /// Guid alone.
        /// </summary>
        private global::System.Guid _FunctionBlockID;
        partial void OnFunctionBlockIDChanging(global::System.Guid value);
        partial void OnFunctionBlockIDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastFullHistoryTimestamp
        {
            get
            {
                return _LastFullHistoryTimestamp;
            }
            set
            {
                // Non-key setters have no equality guard: assigning the timestamp a block already
                // holds still runs both hooks and both tracker reports.
                OnLastFullHistoryTimestampChanging(value);
                ReportPropertyChanging("LastFullHistoryTimestamp");
                // The Nullable overload passes null through, matching IsNullable=true on the
                // mapping; null means no timestamp is stored.
                _LastFullHistoryTimestamp = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastFullHistoryTimestamp");
                OnLastFullHistoryTimestampChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastFullHistoryTimestamp;
        partial void OnLastFullHistoryTimestampChanging(Nullable<global::System.DateTime> value);
        partial void OnLastFullHistoryTimestampChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private string _Name;
        partial void OnNameChanging(string value);
        partial void OnNameChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_FunctionBlock_ControlSystem", "ControlSystem")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public ControlSystem ControlSystem
        {
            get
            {
                // Reads the EntityReference for the FK_FunctionBlock_ControlSystem association and
                // returns its Value, which is null whenever no ControlSystem is related through
                // it.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_FunctionBlock_ControlSystem", "ControlSystem").Value;
            }
            // Writes EntityReference.Value: assigning an entity relates it, and assigning null
            // removes the relationship.
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_FunctionBlock_ControlSystem", "ControlSystem").Value = value;
            }
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()] 
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<ControlSystem> ControlSystemReference
        {
            get
            {
                // Exposes the same EntityReference that the ControlSystem property reads, giving
                // callers Load, IsLoaded and EntityKey for this association.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_FunctionBlock_ControlSystem", "ControlSystem");
            }
            set
            {
                // A null assignment is silently ignored rather than clearing anything. Only a
                // non-null reference is handed to InitializeRelatedReference, which is the path
                // DataContract deserialization takes for this DataMember.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_FunctionBlock_ControlSystem", "ControlSystem", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_LiveData_FunctionBlock", "LiveData")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<LiveData> LiveData
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<LiveData>("Lorralor.Assemble.Model.Database.FK_LiveData_FunctionBlock", "LiveData");
            }
            set
            {
                // As with the reference setter, null is ignored; only a non-null collection is
                // wired in through InitializeRelatedCollection.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<LiveData>("Lorralor.Assemble.Model.Database.FK_LiveData_FunctionBlock", "LiveData", value);
                }
            }
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_MessageData_FunctionBlock", "PortMessage")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<PortMessage> PortMessage
        {
            get
            {
                // The relationship name here is FK_MessageData_FunctionBlock, not one built from
                // the property name. Lookups go purely by these strings, so they must match the
                // model exactly or the relationship manager cannot resolve the end.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PortMessage>("Lorralor.Assemble.Model.Database.FK_MessageData_FunctionBlock", "PortMessage");
            }
            set
            {
                // Null is ignored; a non-null collection is handed to InitializeRelatedCollection
                // under the same relationship name as the getter.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PortMessage>("Lorralor.Assemble.Model.Database.FK_MessageData_FunctionBlock", "PortMessage", value);
                }
            }
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_StatisticData_FunctionBlock", "StatisticData")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<StatisticData> StatisticData
        {
            get
            {
                // Collection end of FK_StatisticData_FunctionBlock; its XmlIgnore and SoapIgnore
                // attributes keep it out of XML and SOAP output while DataMember keeps it in
                // DataContract output.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<StatisticData>("Lorralor.Assemble.Model.Database.FK_StatisticData_FunctionBlock", "StatisticData");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<StatisticData>("Lorralor.Assemble.Model.Database.FK_StatisticData_FunctionBlock", "StatisticData", value);
                }
            }
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_StatisticConfig_FunctionBlock", "StatisticConfig")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<StatisticConfig> StatisticConfig
        {
            get
            {
                // Collection end of FK_StatisticConfig_FunctionBlock, resolved by relationship
                // name and role name exactly as the other collections are.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<StatisticConfig>("Lorralor.Assemble.Model.Database.FK_StatisticConfig_FunctionBlock", "StatisticConfig");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<StatisticConfig>("Lorralor.Assemble.Model.Database.FK_StatisticConfig_FunctionBlock", "StatisticConfig", value);
                }
            }
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_MessageDataHistory_FunctionBlock", "MessageDataHistory")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<MessageDataHistory> MessageDataHistory
        {
            get
            {
                // Collection end of FK_MessageDataHistory_FunctionBlock; IsReference=true on the
                // class's DataContract lets cycles between a block and its related rows serialize
                // as references instead of recursing.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MessageDataHistory>("Lorralor.Assemble.Model.Database.FK_MessageDataHistory_FunctionBlock", "MessageDataHistory");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MessageDataHistory>("Lorralor.Assemble.Model.Database.FK_MessageDataHistory_FunctionBlock", "MessageDataHistory", value);
                }
            }
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_NetPortConfig_FunctionBlock", "NetPortConfig")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<NetPortConfig> NetPortConfig
        {
            get
            {
                // Collection end of FK_NetPortConfig_FunctionBlock; the setter below follows the
                // same null-ignoring rule as the other five collections.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<NetPortConfig>("Lorralor.Assemble.Model.Database.FK_NetPortConfig_FunctionBlock", "NetPortConfig");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<NetPortConfig>("Lorralor.Assemble.Model.Database.FK_NetPortConfig_FunctionBlock", "NetPortConfig", value);
                }
            }
        }

        #endregion
    }

    #endregion


    #region Hardware
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="Hardware")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class Hardware : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Hardware object.
        /// </summary>
        /// <param name="hardwareID">Initial value of the HardwareID property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static Hardware CreateHardware(global::System.Guid hardwareID, string name)
        {
            Hardware hardware = new Hardware();
            hardware.HardwareID = hardwareID;
            hardware.Name = name;
            return hardware;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid HardwareID
        {
            get
            {
                return _HardwareID;
            }
            set
            {
                // HardwareID is the only key here; reassigning the current Guid skips every hook
                // and notification.
                if (_HardwareID != value)
                {
                    OnHardwareIDChanging(value);
                    ReportPropertyChanging("HardwareID");
                    _HardwareID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("HardwareID");
                    OnHardwareIDChanged();
                }
            }
        }
        /// <summary>
        /// Sole entity key of Hardware; this class has no navigation properties, so no association
        /// reaches it through code here.
        /// </summary>
        private global::System.Guid _HardwareID;
        partial void OnHardwareIDChanging(global::System.Guid value);
        partial void OnHardwareIDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // The false argument rejects null: SetValidValue throws a ConstraintException, and
                // because ReportPropertyChanging has already run, no ReportPropertyChanged follows
                // for that attempt.
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private string _Name;
        partial void OnNameChanging(string value);
        partial void OnNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<double> Price
        {
            get
            {
                return _Price;
            }
            set
            {
                OnPriceChanging(value);
                ReportPropertyChanging("Price");
                // Nullable double passes through unchanged, so an unpriced item keeps null rather
                // than 0.
                _Price = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Price");
                OnPriceChanged();
            }
        }
        private Nullable<double> _Price;
        partial void OnPriceChanging(Nullable<double> value);
        partial void OnPriceChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string DataSheetLink
        {
            get
            {
                return _DataSheetLink;
            }
            set
            {
                OnDataSheetLinkChanging(value);
                ReportPropertyChanging("DataSheetLink");
                // The true argument lets this string be null, matching IsNullable=true on its
                // mapping.
                _DataSheetLink = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("DataSheetLink");
                OnDataSheetLinkChanged();
            }
        }
        private string _DataSheetLink;
        partial void OnDataSheetLinkChanging(string value);
        partial void OnDataSheetLinkChanged();

        #endregion

    }

    #endregion

    #region LiveData
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="LiveData")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class LiveData : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Plain field with no EdmScalarProperty or DataMember attribute, so the change tracker
        /// never sees it, it is not stored, and DataContract serialization leaves it out. Each new
        /// instance starts at false.
        /// </summary>
        private bool _isString = false;

        public bool IsString
        {
            // Reads the in-memory flag only; its value never comes from the database.
            get { return _isString; }
            set
            {
                // No equality check, so every assignment, even false to false, raises the event
                // below.
                _isString = value;
                OnPropertyChanged("IsString");
            }
        }
        #region Factory Method
    
        /// <summary>
        /// Create a new LiveData object.
        /// </summary>
        /// <param name="controlSystemID">Initial value of the ControlSystemID property.</param>
        /// <param name="functionBlockID">Initial value of the FunctionBlockID property.</param>
        /// <param name="property">Initial value of the Property property.</param>
        /// <param name="conId">Initial value of the ConId property.</param>
        /// <param name="connectionId">Initial value of the ConnectionId property.</param>
        /// <param name="fBAddress">Initial value of the FBAddress property.</param>
        /// <param name="lastModified">Initial value of the LastModified property.</param>
        /// <param name="sendToMF">Initial value of the SendToMF property.</param>
        /// <param name="modus">Initial value of the Modus property.</param>
        public static LiveData CreateLiveData(global::System.Guid controlSystemID, global::System.Guid functionBlockID, short property, byte conId, short connectionId, short fBAddress, global::System.DateTime lastModified, bool sendToMF, short modus)
        {
            // Sets all seven key properties plus the two non-nullable non-keys, LastModified and
            // SendToMF. For example, CreateLiveData(cs, fb, 3, 1, 10, 20, now, false, 0) yields
            // the key (cs, fb, 3, 1, 10, 20, 0), with Value, NullReason, NewValue, ValueString and
            // NewValueString left null.
            LiveData liveData = new LiveData();
            // The two Guid keys have the same types and names as FunctionBlock's key pair.
            liveData.ControlSystemID = controlSystemID;
            liveData.FunctionBlockID = functionBlockID;
            liveData.Property = property;
            liveData.ConId = conId;
            liveData.ConnectionId = connectionId;
            liveData.FBAddress = fBAddress;
            liveData.LastModified = lastModified;
            // SendToMF has no guard, so false still reports a change even though the field already
            // holds false.
            liveData.SendToMF = sendToMF;
            liveData.Modus = modus;
            return liveData;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ControlSystemID
        {
            get
            {
                return _ControlSystemID;
            }
            set
            {
                if (_ControlSystemID != value)
                {
                    OnControlSystemIDChanging(value);
                    ReportPropertyChanging("ControlSystemID");
                    _ControlSystemID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ControlSystemID");
                    OnControlSystemIDChanged();
                }
            }
        }
        private global::System.Guid _ControlSystemID;
        partial void OnControlSystemIDChanging(global::System.Guid value);
        partial void OnControlSystemIDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid FunctionBlockID
        {
            get
            {
                return _FunctionBlockID;
            }
            set
            {
                if (_FunctionBlockID != value)
                {
                    OnFunctionBlockIDChanging(value);
                    ReportPropertyChanging("FunctionBlockID");
                    _FunctionBlockID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FunctionBlockID");
                    OnFunctionBlockIDChanged();
                }
            }
        }
        private global::System.Guid _FunctionBlockID;
        partial void OnFunctionBlockIDChanging(global::System.Guid value);
        partial void OnFunctionBlockIDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public short Property
        {
            get
            {
                return _Property;
            }
            set
            {
                // Key guard: an equal short leaves the object untouched.
                if (_Property != value)
                {
                    // Partial hook for the key member named Property, taking a short. Overload
                    // resolution keeps it apart from the base OnPropertyChanging that takes a
                    // property name.
                    OnPropertyChanging(value);
                    ReportPropertyChanging("Property");
                    _Property = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Property");
                    OnPropertyChanged();
                }
            }
        }
        private short _Property;
        partial void OnPropertyChanging(short value);
        partial void OnPropertyChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public byte ConId
        {
            get
            {
                return _ConId;
            }
            set
            {
                // ConId is a byte key, so it ranges from 0 to 255 and starts at 0.
                if (_ConId != value)
                {
                    OnConIdChanging(value);
                    ReportPropertyChanging("ConId");
                    _ConId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ConId");
                    OnConIdChanged();
                }
            }
        }
        private byte _ConId;
        partial void OnConIdChanging(byte value);
        partial void OnConIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public short ConnectionId
        {
            get
            {
                return _ConnectionId;
            }
            set
            {
                // Key guard for ConnectionId; like the other short keys it starts at 0.
                if (_ConnectionId != value)
                {
                    OnConnectionIdChanging(value);
                    ReportPropertyChanging("ConnectionId");
                    _ConnectionId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ConnectionId");
                    OnConnectionIdChanged();
                }
            }
        }
        private short _ConnectionId;
        partial void OnConnectionIdChanging(short value);
        partial void OnConnectionIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public short FBAddress
        {
            get
            {
                return _FBAddress;
            }
            set
            {
                // Key guard for FBAddress, the fifth of the seven key members.
                if (_FBAddress != value)
                {
                    OnFBAddressChanging(value);
                    ReportPropertyChanging("FBAddress");
                    _FBAddress = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FBAddress");
                    OnFBAddressChanged();
                }
            }
        }
        private short _FBAddress;
        partial void OnFBAddressChanging(short value);
        partial void OnFBAddressChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<double> Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Value has no guard, so repeated equal writes still notify. Nothing in this class
                // ties IsString to which of Value or ValueString is filled.
                OnValueChanging(value);
                ReportPropertyChanging("Value");
                _Value = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Value");
                OnValueChanged();
            }
        }
        private Nullable<double> _Value;
        partial void OnValueChanging(Nullable<double> value);
        partial void OnValueChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<byte> NullReason
        {
            get
            {
                return _NullReason;
            }
            set
            {
                // Nullable byte: null and every value from 0 to 255 are all stored as given.
                OnNullReasonChanging(value);
                ReportPropertyChanging("NullReason");
                _NullReason = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("NullReason");
                OnNullReasonChanged();
            }
        }
        private Nullable<byte> _NullReason;
        partial void OnNullReasonChanging(Nullable<byte> value);
        partial void OnNullReasonChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime LastModified
        {
            get
            {
                return _LastModified;
            }
            set
            {
                // LastModified is non-nullable but unguarded; a LiveData never given one holds
                // DateTime.MinValue, the default for the field.
                OnLastModifiedChanging(value);
                ReportPropertyChanging("LastModified");
                _LastModified = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastModified");
                OnLastModifiedChanged();
            }
        }
        private global::System.DateTime _LastModified;
        partial void OnLastModifiedChanging(global::System.DateTime value);
        partial void OnLastModifiedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<double> NewValue
        {
            get
            {
                return _NewValue;
            }
            set
            {
                // NewValue is independent of Value; setting one leaves the other unchanged.
                OnNewValueChanging(value);
                ReportPropertyChanging("NewValue");
                _NewValue = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("NewValue");
                OnNewValueChanged();
            }
        }
        private Nullable<double> _NewValue;
        partial void OnNewValueChanging(Nullable<double> value);
        partial void OnNewValueChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool SendToMF
        {
            get
            {
                return _SendToMF;
            }
            set
            {
                OnSendToMFChanging(value);
                ReportPropertyChanging("SendToMF");
                // The stored flag is whatever the caller passes; this class never sets it by
                // itself.
                _SendToMF = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SendToMF");
                OnSendToMFChanged();
            }
        }
        private bool _SendToMF;
        partial void OnSendToMFChanging(bool value);
        partial void OnSendToMFChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ValueString
        {
            get
            {
                return _ValueString;
            }
            set
            {
                OnValueStringChanging(value);
                ReportPropertyChanging("ValueString");
                // The true argument permits null for ValueString.
                _ValueString = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("ValueString");
                OnValueStringChanged();
            }
        }
        private string _ValueString;
        partial void OnValueStringChanging(string value);
        partial void OnValueStringChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string NewValueString
        {
            get
            {
                return _NewValueString;
            }
            set
            {
                OnNewValueStringChanging(value);
                ReportPropertyChanging("NewValueString");
                // The true argument permits null for NewValueString, matching its nullable
                // mapping.
                _NewValueString = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("NewValueString");
                OnNewValueStringChanged();
            }
        }
        private string _NewValueString;
        partial void OnNewValueStringChanging(string value);
        partial void OnNewValueStringChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public short Modus
        {
            get
            {
                return _Modus;
            }
            set
            {
                // Modus is the last of the seven key members; an unchanged value is skipped like
                // the other keys.
                if (_Modus != value)
                {
                    OnModusChanging(value);
                    ReportPropertyChanging("Modus");
                    _Modus = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Modus");
                    OnModusChanged();
                }
            }
        }
        private short _Modus;
        partial void OnModusChanging(short value);
        partial void OnModusChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_LiveData_FunctionBlock", "FunctionBlock")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public FunctionBlock FunctionBlock
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_LiveData_FunctionBlock", "FunctionBlock").Value;
            }
            // Assigning a block relates this row to it through EntityReference.Value; assigning
            // null removes the relationship.
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_LiveData_FunctionBlock", "FunctionBlock").Value = value;
            }
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()] 
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<FunctionBlock> FunctionBlockReference
        {
            get
            {
                // Exposes the underlying EntityReference for this association, the same one the
                // FunctionBlock property reads.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_LiveData_FunctionBlock", "FunctionBlock");
            }
            set
            {
                // Null is ignored; only a non-null reference, such as one restored by DataContract
                // deserialization, is passed to InitializeRelatedReference.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_LiveData_FunctionBlock", "FunctionBlock", value);
                }
            }
        }

        #endregion
    }

    #endregion
    #endregion
}
