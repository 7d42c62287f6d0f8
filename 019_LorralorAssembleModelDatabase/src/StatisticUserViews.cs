/*
 * Entity Framework entity for a user's saved statistic view. It is identified by the composite key
 * of UserID, ControlSystemID and Name, so one user can keep several views per control system as
 * long as their names differ. It holds a chart number, a date range and an optional byte payload
 * of connectors. It links to both the owning User and the ControlSystem through separate
 * relationships. Key setters notify the change tracker only on real changes, other setters on
 * every assignment, and each navigation pair wraps a single EntityReference obtained from the
 * RelationshipManager.
 */
namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    [EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="StatisticUserViews")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class StatisticUserViews : EntityObject
    {
        /// <summary>
        /// Sets every column except Connectors, which stays null, and links neither navigation. The
        /// name argument must not be null, because Name's setter passes false as its nullability
        /// flag.
        /// </summary>
        public static StatisticUserViews CreateStatisticUserViews(global::System.Guid userID, global::System.Guid controlSystemID, global::System.Int16 chartID, global::System.DateTime fromDate, global::System.DateTime toDate, global::System.String name)
        {
            return new StatisticUserViews {
                UserID = userID,
                ControlSystemID = controlSystemID,
                ChartID = chartID,
                FromDate = fromDate,
                ToDate = toDate,
                Name = name
            };
        }
        /// <summary>
        /// One of three key columns. Its guard makes re-assigning the same Guid raise no change
        /// notification.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserID
        {
            get
            {
                return _UserID;
            }
            set
            {
                if (_UserID != value)
                {
                    ReportPropertyChanging("UserID");
                    _UserID = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("UserID");
                }
            }
        }
        private global::System.Guid _UserID;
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
                // Same guard as UserID. Because both Guid keys and Name together form the
                // identity, changing any one of them yields a different key.
                if (_ControlSystemID != value)
                {
                    ReportPropertyChanging("ControlSystemID");
                    _ControlSystemID = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ControlSystemID");
                }
            }
        }
        private global::System.Guid _ControlSystemID;
        /// <summary>
        /// A signed 16-bit chart number stored as given, with no range check.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int16 ChartID
        {
            get
            {
                return _ChartID;
            }
            set
            {
                ReportPropertyChanging("ChartID");
                _ChartID = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ChartID");
            }
        }
        private global::System.Int16 _ChartID;
        /// <summary>
        /// FromDate and ToDate are independent; their order is not checked here.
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] Connectors
        {
            get
            {
                // Returns the payload through GetValidValue; a null field, which the factory
                // leaves in place, comes back as null.
                return StructuralObject.GetValidValue(_Connectors);
            }
            set
            {
                ReportPropertyChanging("Connectors");
                // The true flag accepts null, matching IsNullable=true on this column.
                _Connectors = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Connectors");
            }
        }
        private global::System.Byte[] _Connectors;
        /// <summary>
        /// A string key column. The guard uses C#'s ordinal, case-sensitive string comparison, so
        /// renaming "Daily" to "daily" counts as a change and is reported.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name != value)
                {
                    ReportPropertyChanging("Name");
                    // False rejects null, so a view cannot exist without a name; an empty string
                    // is still accepted.
                    _Name = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("Name");
                }
            }
        }
        private global::System.String _Name;
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_StatisticUserViews_ControlSystem1", "ControlSystem")]
        public Lorralor.Assemble.Model.Database.ControlSystem ControlSystem
        {
            get
            {
                // Reads the ControlSystem side of FK_StatisticUserViews_ControlSystem1 and returns
                // null when no entity is present in the reference.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.ControlSystem>("Lorralor.Assemble.Model.Database.FK_StatisticUserViews_ControlSystem1", "ControlSystem").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.ControlSystem>("Lorralor.Assemble.Model.Database.FK_StatisticUserViews_ControlSystem1", "ControlSystem").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Lorralor.Assemble.Model.Database.ControlSystem> ControlSystemReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.ControlSystem>("Lorralor.Assemble.Model.Database.FK_StatisticUserViews_ControlSystem1", "ControlSystem");
            }
            set
            {
                // Null is ignored; a non-null reference replaces the tracked one through
                // InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Lorralor.Assemble.Model.Database.ControlSystem>("Lorralor.Assemble.Model.Database.FK_StatisticUserViews_ControlSystem1", "ControlSystem", value);
                }
            }
        }
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_StatisticUserViews_User1", "User")]
        public Lorralor.Assemble.Model.Database.User User
        {
            get
            {
                // Reads the User side of FK_StatisticUserViews_User1; it is a separate
                // relationship from the control system link above.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.User>("Lorralor.Assemble.Model.Database.FK_StatisticUserViews_User1", "User").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.User>("Lorralor.Assemble.Model.Database.FK_StatisticUserViews_User1", "User").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Lorralor.Assemble.Model.Database.User> UserReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Lorralor.Assemble.Model.Database.User>("Lorralor.Assemble.Model.Database.FK_StatisticUserViews_User1", "User");
            }
            set
            {
                // As with ControlSystemReference, a null assignment is skipped and the current
                // reference stays.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Lorralor.Assemble.Model.Database.User>("Lorralor.Assemble.Model.Database.FK_StatisticUserViews_User1", "User", value);
                }
            }
        }
    }
}
