/*
 * Entity Framework entity mapped to the model type MessageDataHistory and keyed by
 * MessageDataHistoryID. Each mapped scalar setter reports the change before and after storing the
 * value, so the object state manager can record the original value and mark the entity modified.
 * FBID and FBName are plain extra properties with no Edm mapping, so they are not stored with the
 * entity. The entity is linked to one FunctionBlock through the association
 * FK_MessageDataHistory_FunctionBlock, and both the entity and its EntityReference are reached
 * through the RelationshipManager.
 */
namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    /// <summary>
    /// IsReference=true makes the DataContractSerializer keep object identity, so shared or
    /// circular references through FunctionBlock serialize as references and not as copies.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="MessageDataHistory")]
    public class MessageDataHistory : EntityObject
    {
        /// <summary>
        /// Not marked as an Edm scalar property, so it is not mapped to a column; it starts as an
        /// empty string instead of null.
        /// </summary>
        private string _FBID = string.Empty;

        [DataMember()]
        public string FBID
        {
            get
            {
                return this._FBID;
            }
            set
            {
                // Raises only OnPropertyChanged and skips ReportPropertyChanging, so changing FBID
                // does not mark the entity modified in the state manager.
                this._FBID = value;
                OnPropertyChanged("FBID");
            }
        }

        /// <summary>
        /// Also unmapped and initialized to an empty string; it is kept in the data contract
        /// through DataMember only.
        /// </summary>
        private string _FBName = string.Empty;

        [DataMember()]
        public string FBName
        {
            get
            {
                return this._FBName;
            }
            set
            {
                this._FBName = value;
                OnPropertyChanged("FBName");
            }
        }

        /// <summary>
        /// Sets only the non-nullable mapped properties. StackTrace, ResultType, MessageText, Count
        /// and LastReceiveDateTime stay null, and FBID and FBName stay empty strings.
        /// </summary>
        public static MessageDataHistory CreateMessageDataHistory(int messageID, global::System.DateTime receiveDateTime, global::System.Guid messageDataHistoryID, short fBAddress, byte conId, short connectionId, bool accepted, global::System.DateTime lastModified, bool isMultiMessage)
        {
            MessageDataHistory messageDataHistory = new MessageDataHistory();
            messageDataHistory.MessageID = messageID;
            messageDataHistory.ReceiveDateTime = receiveDateTime;
            messageDataHistory.MessageDataHistoryID = messageDataHistoryID;
            messageDataHistory.FBAddress = fBAddress;
            messageDataHistory.ConId = conId;
            messageDataHistory.ConnectionId = connectionId;
            messageDataHistory.Accepted = accepted;
            messageDataHistory.LastModified = lastModified;
            messageDataHistory.IsMultiMessage = isMultiMessage;
            return messageDataHistory;
        }
        /// <summary>
        /// Each mapped setter follows the same order: ReportPropertyChanging so the tracker can
        /// capture the old value, then SetValidValue to store the new one, then
        /// ReportPropertyChanged so the entity is marked modified. Reordering these steps breaks
        /// change tracking.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int MessageID
        {
            get
            {
                return _MessageID;
            }
            set
            {
                this.ReportPropertyChanging("MessageID");
                this._MessageID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("MessageID");
            }
        }
        private int _MessageID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.DateTime ReceiveDateTime
        {
            get
            {
                return _ReceiveDateTime;
            }
            set
            {
                this.ReportPropertyChanging("ReceiveDateTime");
                this._ReceiveDateTime = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ReceiveDateTime");
            }
        }
        private global::System.DateTime _ReceiveDateTime;
        /// <summary>
        /// Entity key. The equality guard means that assigning the current value raises no
        /// notifications. Entity Framework rejects a real change of the key on an attached entity,
        /// so the key is set before the entity is attached.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid MessageDataHistoryID
        {
            get
            {
                return _MessageDataHistoryID;
            }
            set
            {
                if (_MessageDataHistoryID != value)
                {
                    this.ReportPropertyChanging("MessageDataHistoryID");
                    this._MessageDataHistoryID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("MessageDataHistoryID");
                }
            }
        }
        private global::System.Guid _MessageDataHistoryID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public short FBAddress
        {
            get
            {
                return _FBAddress;
            }
            set
            {
                this.ReportPropertyChanging("FBAddress");
                this._FBAddress = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FBAddress");
            }
        }
        private short _FBAddress;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public byte ConId
        {
            get
            {
                return _ConId;
            }
            set
            {
                this.ReportPropertyChanging("ConId");
                this._ConId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ConId");
            }
        }
        private byte _ConId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public short ConnectionId
        {
            get
            {
                return _ConnectionId;
            }
            set
            {
                this.ReportPropertyChanging("ConnectionId");
                this._ConnectionId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ConnectionId");
            }
        }
        private short _ConnectionId;
        /// <summary>
        /// The true argument lets SetValidValue accept null; a non-nullable string mapping would
        /// pass false and get a ConstraintException on null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string StackTrace
        {
            get
            {
                return _StackTrace;
            }
            set
            {
                this.ReportPropertyChanging("StackTrace");
                this._StackTrace = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("StackTrace");
            }
        }
        private string _StackTrace;
        /// <summary>
        /// Optional byte; null means no result type has been stored.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<byte> ResultType
        {
            get
            {
                return _ResultType;
            }
            set
            {
                this.ReportPropertyChanging("ResultType");
                this._ResultType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ResultType");
            }
        }
        private Nullable<byte> _ResultType;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string MessageText
        {
            get
            {
                return _MessageText;
            }
            set
            {
                this.ReportPropertyChanging("MessageText");
                this._MessageText = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("MessageText");
            }
        }
        private string _MessageText;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool Accepted
        {
            get
            {
                return _Accepted;
            }
            set
            {
                this.ReportPropertyChanging("Accepted");
                this._Accepted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Accepted");
            }
        }
        private bool _Accepted;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.DateTime LastModified
        {
            get
            {
                return _LastModified;
            }
            set
            {
                this.ReportPropertyChanging("LastModified");
                this._LastModified = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("LastModified");
            }
        }
        private global::System.DateTime _LastModified;
        /// <summary>
        /// Required bool, set by the factory; the factory leaves the optional Count and
        /// LastReceiveDateTime null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool IsMultiMessage
        {
            get
            {
                return _IsMultiMessage;
            }
            set
            {
                this.ReportPropertyChanging("IsMultiMessage");
                this._IsMultiMessage = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("IsMultiMessage");
            }
        }
        private bool _IsMultiMessage;
        /// <summary>
        /// Optional count; null is kept distinct from zero.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> Count
        {
            get
            {
                return _Count;
            }
            set
            {
                this.ReportPropertyChanging("Count");
                this._Count = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Count");
            }
        }
        private Nullable<int> _Count;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.DateTime> LastReceiveDateTime
        {
            get
            {
                return _LastReceiveDateTime;
            }
            set
            {
                this.ReportPropertyChanging("LastReceiveDateTime");
                this._LastReceiveDateTime = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("LastReceiveDateTime");
            }
        }
        private Nullable<global::System.DateTime> _LastReceiveDateTime;
        /// <summary>
        /// Reads or replaces the related FunctionBlock through the RelationshipManager, using the
        /// full association name and the role name. Both strings must match the model, or the
        /// lookup fails at run time. XmlIgnore and SoapIgnore keep the property out of XML and SOAP
        /// output, while DataMember keeps it in the data contract.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_MessageDataHistory_FunctionBlock", "FunctionBlock")]
        [DataMember()]
        public FunctionBlock FunctionBlock
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_MessageDataHistory_FunctionBlock", "FunctionBlock").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_MessageDataHistory_FunctionBlock", "FunctionBlock").Value = value;
            }
        }

        /// <summary>
        /// Exposes the EntityReference itself, for example to load the related FunctionBlock or set
        /// its key. The setter ignores null and uses InitializeRelatedReference, which takes over a
        /// reference that was built outside the context, such as one produced during
        /// deserialization.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<FunctionBlock> FunctionBlockReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_MessageDataHistory_FunctionBlock", "FunctionBlock");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_MessageDataHistory_FunctionBlock", "FunctionBlock", value);
                }
            }
        }

    }
}
