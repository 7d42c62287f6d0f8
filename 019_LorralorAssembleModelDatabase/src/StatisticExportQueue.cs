/*
 * Entity Framework entity for a queued statistic export job. It is keyed by the 64-bit
 * StatisticExportQueueID and linked to one ControlSystem through
 * FK_StatisticExportQueue_ControlSystem. It carries a state byte, a date range, schedule fields,
 * recipient and subject text, and optional identifiers for a stored file and a saved
 * configuration. The factory sets every non-nullable column; the nullable ones start as null and
 * are assigned afterwards. Every setter notifies the change tracker before and after its write,
 * and the two navigation properties share one EntityReference resolved by the RelationshipManager.
 */
namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    [EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="StatisticExportQueue")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class StatisticExportQueue : EntityObject
    {
        /// <summary>
        /// Nine arguments map one-to-one onto same-named properties. CreationDate, FileStorageID,
        /// ConfigUserID, ConfigCSID and ConfigName are not parameters, so they stay null until set,
        /// and the ControlSystem link is not made here either.
        /// </summary>
        public static StatisticExportQueue CreateStatisticExportQueue(global::System.Int64 statisticExportQueueID, global::System.Byte state, global::System.DateTime fromDate, global::System.DateTime toDate, global::System.Int16 scheduleType, global::System.Int16 sendDays, global::System.DateTime sendTime, global::System.String receiverMails, global::System.String emailSubject)
        {
            return new StatisticExportQueue {
                StatisticExportQueueID = statisticExportQueueID,
                State = state,
                FromDate = fromDate,
                ToDate = toDate,
                ScheduleType = scheduleType,
                SendDays = sendDays,
                SendTime = sendTime,
                ReceiverMails = receiverMails,
                EmailSubject = emailSubject
            };
        }
        /// <summary>
        /// The single key column; no other property takes part in the entity's identity.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 StatisticExportQueueID
        {
            get
            {
                return _StatisticExportQueueID;
            }
            set
            {
                // Only the key setter compares before notifying, so assigning the current ID is a
                // no-op. Entity Framework does not allow the key of an entity already tracked by a
                // context to change.
                if (_StatisticExportQueueID != value)
                {
                    ReportPropertyChanging("StatisticExportQueueID");
                    _StatisticExportQueueID = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("StatisticExportQueueID");
                }
            }
        }
        private global::System.Int64 _StatisticExportQueueID;
        /// <summary>
        /// A raw byte with range 0 to 255; this class gives it no meaning and performs no range
        /// check.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte State
        {
            get
            {
                return _State;
            }
            set
            {
                // Unguarded setters, like this one, report a change on every assignment, so
                // writing the same state again still flags the column as modified.
                ReportPropertyChanging("State");
                _State = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("State");
            }
        }
        private global::System.Byte _State;
        /// <summary>
        /// FromDate and ToDate are stored independently; nothing here enforces FromDate being
        /// earlier than or equal to ToDate.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime FromDate
        {
            get
            {
                return _FromDate;
            }
            set
            {
                ReportPropertyChanging("FromDate");
                _FromDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("FromDate");
            }
        }
        private global::System.DateTime _FromDate;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime ToDate
        {
            get
            {
                return _ToDate;
            }
            set
            {
                ReportPropertyChanging("ToDate");
                _ToDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ToDate");
            }
        }
        private global::System.DateTime _ToDate;
        /// <summary>
        /// Nullable column. The Nullable overload of SetValidValue lets null through, and the
        /// factory never assigns this column.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> CreationDate
        {
            get
            {
                return _CreationDate;
            }
            set
            {
                ReportPropertyChanging("CreationDate");
                _CreationDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("CreationDate");
            }
        }
        private Nullable<global::System.DateTime> _CreationDate;
        /// <summary>
        /// Optional Guid, left null by the factory; no navigation property is declared for it in
        /// this class.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> FileStorageID
        {
            get
            {
                return _FileStorageID;
            }
            set
            {
                ReportPropertyChanging("FileStorageID");
                _FileStorageID = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("FileStorageID");
            }
        }
        private Nullable<global::System.Guid> _FileStorageID;
        /// <summary>
        /// ConfigUserID, ConfigCSID and ConfigName are all nullable and absent from the factory, so
        /// a job can be queued without any of them.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> ConfigUserID
        {
            get
            {
                return _ConfigUserID;
            }
            set
            {
                ReportPropertyChanging("ConfigUserID");
                _ConfigUserID = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ConfigUserID");
            }
        }
        private Nullable<global::System.Guid> _ConfigUserID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> ConfigCSID
        {
            get
            {
                return _ConfigCSID;
            }
            set
            {
                ReportPropertyChanging("ConfigCSID");
                _ConfigCSID = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ConfigCSID");
            }
        }
        private Nullable<global::System.Guid> _ConfigCSID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String ConfigName
        {
            get
            {
                return _ConfigName;
            }
            set
            {
                ReportPropertyChanging("ConfigName");
                // The true argument permits null, in contrast to ReceiverMails and EmailSubject,
                // which pass false.
                _ConfigName = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("ConfigName");
            }
        }
        private global::System.String _ConfigName;
        /// <summary>
        /// ScheduleType and SendDays are signed 16-bit values stored as given, with no validation
        /// in this class.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int16 ScheduleType
        {
            get
            {
                return _ScheduleType;
            }
            set
            {
                ReportPropertyChanging("ScheduleType");
                _ScheduleType = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ScheduleType");
            }
        }
        private global::System.Int16 _ScheduleType;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int16 SendDays
        {
            get
            {
                return _SendDays;
            }
            set
            {
                ReportPropertyChanging("SendDays");
                _SendDays = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SendDays");
            }
        }
        private global::System.Int16 _SendDays;
        /// <summary>
        /// A full DateTime, although only its time of day may matter to consumers; this class
        /// stores the whole value unchanged.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime SendTime
        {
            get
            {
                return _SendTime;
            }
            set
            {
                ReportPropertyChanging("SendTime");
                _SendTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SendTime");
            }
        }
        private global::System.DateTime _SendTime;
        /// <summary>
        /// A single string column for recipients; any splitting of several addresses happens
        /// outside this entity.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ReceiverMails
        {
            get
            {
                return _ReceiverMails;
            }
            set
            {
                ReportPropertyChanging("ReceiverMails");
                // The false flag rejects null, but an empty string passes, because only null is
                // checked.
                _ReceiverMails = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ReceiverMails");
            }
        }
        private global::System.String _ReceiverMails;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String EmailSubject
        {
            get
            {
                return _EmailSubject;
            }
            set
            {
                ReportPropertyChanging("EmailSubject");
                // Same rule as ReceiverMails: null is rejected and an empty subject is accepted.
                _EmailSubject = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("EmailSubject");
            }
        }
        private global::System.String _EmailSubject;
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_StatisticExportQueue_ControlSystem", "ControlSystem")]
        public Lorralor.Assemble.Model.Database.ControlSystem ControlSystem
        {
            get
            {
                // Returns the Value of the reference that ControlSystemReference exposes, which is
                // null when no control system is present in it.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.ControlSystem>("Lorralor.Assemble.Model.Database.FK_StatisticExportQueue_ControlSystem", "ControlSystem").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.ControlSystem>("Lorralor.Assemble.Model.Database.FK_StatisticExportQueue_ControlSystem", "ControlSystem").Value = value;
            }
        }
        /// <summary>
        /// The underlying EntityReference for FK_StatisticExportQueue_ControlSystem; the
        /// ControlSystem property reads and writes its Value.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Lorralor.Assemble.Model.Database.ControlSystem> ControlSystemReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.ControlSystem>("Lorralor.Assemble.Model.Database.FK_StatisticExportQueue_ControlSystem", "ControlSystem");
            }
            set
            {
                // A null assignment is ignored and leaves the current reference unchanged. A
                // non-null one is attached through InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Lorralor.Assemble.Model.Database.ControlSystem>("Lorralor.Assemble.Model.Database.FK_StatisticExportQueue_ControlSystem", "ControlSystem", value);
                }
            }
        }
    }
}
