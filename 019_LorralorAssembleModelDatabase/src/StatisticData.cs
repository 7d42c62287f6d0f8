/*
 * Entity Framework entity for one statistic record. It is keyed by the composite of control
 * system, function block and timestamp, and carries a raw byte payload, a change date, a data key
 * and a navigation to its FunctionBlock. The static factory fills every non-nullable scalar in one
 * call. Each scalar setter brackets the field write with ReportPropertyChanging and
 * ReportPropertyChanged, so the object context's change tracker records the edit. The two
 * navigation properties hold no state of their own: both resolve the same EntityReference through
 * the RelationshipManager, using the FK_StatisticData_FunctionBlock relationship and the
 * FunctionBlock role.
 */
namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    [EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="StatisticData")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class StatisticData : EntityObject
    {
        /// <summary>
        /// Covers all six non-nullable columns, so the returned instance needs no further scalar
        /// assignments before it is added. The FunctionBlock navigation is not set here.
        /// </summary>
        public static StatisticData CreateStatisticData(global::System.Guid controlSystemID, global::System.Guid functionBlockID, global::System.DateTime timestamp, global::System.Byte[] data, global::System.DateTime lastChangeDate, global::System.Guid dataKey)
        {
            return new StatisticData {
                ControlSystemID = controlSystemID,
                FunctionBlockID = functionBlockID,
                Timestamp = timestamp,
                Data = data,
                LastChangeDate = lastChangeDate,
                DataKey = dataKey
            };
        }
        /// <summary>
        /// First of three key columns. ControlSystemID, FunctionBlockID and Timestamp together
        /// identify a row, so two records for the same control system and block must differ in
        /// Timestamp.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ControlSystemID
        {
            get
            {
                return _ControlSystemID;
            }
            set
            {
                // Key setters report nothing when the new value equals the current one. For
                // example, if the factory passes Guid.Empty, the field already holds that default,
                // so no change is reported.
                if (_ControlSystemID != value)
                {
                    ReportPropertyChanging("ControlSystemID");
                    _ControlSystemID = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ControlSystemID");
                }
            }
        }
        private global::System.Guid _ControlSystemID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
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
                    ReportPropertyChanging("FunctionBlockID");
                    _FunctionBlockID = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FunctionBlockID");
                }
            }
        }
        private global::System.Guid _FunctionBlockID;
        /// <summary>
        /// Completes the composite key. DateTime equality in the guard compares ticks only, so two
        /// values that differ only in Kind count as equal and raise no notification.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime Timestamp
        {
            get
            {
                return _Timestamp;
            }
            set
            {
                if (_Timestamp != value)
                {
                    ReportPropertyChanging("Timestamp");
                    _Timestamp = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Timestamp");
                }
            }
        }
        private global::System.DateTime _Timestamp;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte[] Data
        {
            get
            {
                // Reads go through StructuralObject.GetValidValue rather than returning the field
                // directly, matching how the setter stores it.
                return StructuralObject.GetValidValue(_Data);
            }
            set
            {
                // Non-key setters report a change on every assignment, even when the value is
                // unchanged, so the property is flagged as modified anyway.
                ReportPropertyChanging("Data");
                // The false argument declares the column non-nullable, matching IsNullable=false,
                // so a null array is rejected at assignment rather than at save time.
                _Data = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Data");
            }
        }
        private global::System.Byte[] _Data;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastChangeDate
        {
            get
            {
                return _LastChangeDate;
            }
            set
            {
                // Nothing in this class refreshes LastChangeDate when Data or other properties
                // change; callers must set it themselves.
                ReportPropertyChanging("LastChangeDate");
                _LastChangeDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastChangeDate");
            }
        }
        private global::System.DateTime _LastChangeDate;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid DataKey
        {
            get
            {
                return _DataKey;
            }
            set
            {
                ReportPropertyChanging("DataKey");
                _DataKey = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("DataKey");
            }
        }
        private global::System.Guid _DataKey;
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_StatisticData_FunctionBlock", "FunctionBlock")]
        public Lorralor.Assemble.Model.Database.FunctionBlock FunctionBlock
        {
            get
            {
                // Returns the Value of the same reference that FunctionBlockReference exposes,
                // which is null when no related block is present.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.FunctionBlock>("Lorralor.Assemble.Model.Database.FK_StatisticData_FunctionBlock", "FunctionBlock").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.FunctionBlock>("Lorralor.Assemble.Model.Database.FK_StatisticData_FunctionBlock", "FunctionBlock").Value = value;
            }
        }
        /// <summary>
        /// Exposes the underlying EntityReference for the FK_StatisticData_FunctionBlock
        /// relationship; the FunctionBlock property above reads and writes its Value.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Lorralor.Assemble.Model.Database.FunctionBlock> FunctionBlockReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.FunctionBlock>("Lorralor.Assemble.Model.Database.FK_StatisticData_FunctionBlock", "FunctionBlock");
            }
            set
            {
                // A null assignment is ignored and the existing reference stays in place. A
                // non-null reference is attached through InitializeRelatedReference, which lets
                // data-contract deserialization restore the link.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Lorralor.Assemble.Model.Database.FunctionBlock>("Lorralor.Assemble.Model.Database.FK_StatisticData_FunctionBlock", "FunctionBlock", value);
                }
            }
        }
    }
}
