/*
 * Defines a tracked Entity Framework (ObjectContext) entity for one control system row, plus its
 * links to related entities. Each mapped scalar property keeps its value in a private field. Its
 * setter wraps the assignment in ReportPropertyChanging and ReportPropertyChanged so the change
 * tracker sees the edit. Each navigation property holds no state of its own: it asks the
 * RelationshipManager for the collection or reference registered under a relationship name that
 * must match the model. Three trailing properties are not mapped to the model and only raise
 * PropertyChanged. CreateControlSystem builds an instance with every non-nullable mapped property
 * set through those same setters.
 */
namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// Serializable and DataContract allow binary and WCF-style serialization. IsReference = true
    /// makes the data contract serializer write shared objects once and refer back to them, so
    /// cycles between this entity and its related entities do not recurse endlessly. EdmEntityType
    /// binds the class to the conceptual model's ControlSystem type.
    /// </summary>
    [Serializable]
    [EdmEntityType(NamespaceName = "Lorralor.Assemble.Model.Database", Name = "ControlSystem")]
    [DataContract(IsReference = true)]
    public class ControlSystem : EntityObject
    {
        /// <summary>
        /// Backing fields for the unmapped properties at the end of the class; no EdmScalarProperty
        /// points at them, so the model never loads or saves them.
        /// </summary>
        private bool _extendSeeAll;
        private Nullable<System.Guid> _ContactDataIDServer;
        /// <summary>
        /// Backing field for the entity key; its setter is the only one that compares before
        /// reporting a change.
        /// </summary>
        private System.Guid _ControlSystemID;
        private string _Name;
        private bool _IsActive;
        private Nullable<System.DateTime> _SchemaChanged;
        private Nullable<System.DateTime> _SchemaLoaded;
        private Nullable<System.DateTime> _VisualizationOnline;
        private Nullable<short> _VisualizationTimeout;
        private Nullable<System.Guid> _AssembleID;
        private Nullable<int> _MaxMessageCount;
        private Nullable<int> _MaxMessageMonth;
        private Nullable<int> _MaxStatisticMonth;
        private Nullable<int> _MinMessageHour;
        private Nullable<int> _MaxMessageTraceCount;
        private string _LastConnectedIP;
        private byte _StatisticMode;
        private string _LastConnectedMFVersion;
        private string _TimeZone;
        private Nullable<System.DateTime> _ExpireDate;
        private Nullable<int> _SchemaVersion;
        private byte _ExportStatus;
        private string _MacAddress;
        private string _LanIP;
        private string _Subnet;
        private string _Gateway;
        private bool _IsOnline;
        private string _ConnectedMacAddress;
        private bool _UseLower28Communication;
        private int _Points;
        private string _ControllerID;
        private int _CustomStatus;
        /// <summary>
        /// Raw bytes with no length limit enforced here; read and written only through the
        /// StructuralObject helpers in Configuration.
        /// </summary>
        private byte[] _Configuration;
        private bool _ExportStatistic;
        private Nullable<int> _DataPoints;
        /// <summary>
        /// The initializer gives every constructed instance, including those built by
        /// CreateControlSystem, a value of 100. The data contract serializer creates objects
        /// without running constructors or field initializers, so a deserialized instance holds 100
        /// only if the payload carries it; otherwise the field stays 0.
        /// </summary>
        private int _fullStatus = 100;

        /// <summary>
        /// Entity Framework materializes query results through a parameterless constructor, so this
        /// must stay public and argument-free.
        /// </summary>
        public ControlSystem()
        {
        }

        /// <summary>
        /// Takes exactly the mapped properties marked IsNullable = false and leaves every nullable
        /// one at null. The result is a detached entity ready to be added to a context.
        /// </summary>
        public static ControlSystem CreateControlSystem(System.Guid controlSystemID, string name, bool isActive, byte statisticMode, string timeZone, byte exportStatus, bool isOnline, bool useLower28Communication, int points, int customStatus, bool exportStatistic)
        {
            // The object initializer runs each property setter in turn rather than writing fields
            // directly, so the non-null checks apply here too. For example, a null timeZone makes
            // the TimeZone setter throw a ConstraintException, and no instance is returned. The
            // change reports fire as well, but nothing is tracking a new, unattached object yet.
            return new ControlSystem
            {
                ControlSystemID = controlSystemID,
                Name = name,
                IsActive = isActive,
                StatisticMode = statisticMode,
                TimeZone = timeZone,
                ExportStatus = exportStatus,
                IsOnline = isOnline,
                UseLower28Communication = useLower28Communication,
                Points = points,
                CustomStatus = customStatus,
                ExportStatistic = exportStatistic
            };
        }

        /// <summary>
        /// EntityKeyProperty = true marks this as the key the ObjectContext uses to identify the
        /// entity, and therefore which row it maps to.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public System.Guid ControlSystemID
        {
            get { return _ControlSystemID; }
            set
            {
                // Assigning the value it already holds skips both reports, so re-setting an
                // unchanged key on an attached entity does not disturb the tracker.
                if (_ControlSystemID != value)
                {
                    // ReportPropertyChanging must come before the field write so the tracker can
                    // record the old value, and ReportPropertyChanged must follow it. Swapping or
                    // dropping either call leaves the tracker out of step with the field.
                    this.ReportPropertyChanging(nameof(ControlSystemID));
                    // For a Guid, SetValidValue applies no check and simply returns the value
                    // passed in.
                    _ControlSystemID = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged(nameof(ControlSystemID));
                }
            }
        }

        /// <summary>
        /// IsNullable = false here is enforced at run time by the false flag passed to
        /// SetValidValue in the setter.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set
            {
                // Unlike the key, this setter does not compare first, so assigning an equal string
                // still reports a change to the tracker.
                this.ReportPropertyChanging(nameof(Name));
                // The false argument forbids null: SetValidValue throws a ConstraintException for
                // a null name. An empty string is still accepted.
                _Name = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged(nameof(Name));
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                this.ReportPropertyChanging(nameof(IsActive));
                _IsActive = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// Nullable DateTime values pass through SetValidValue unchanged, so assigning null clears
        /// the stored time.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<System.DateTime> SchemaChanged
        {
            get { return _SchemaChanged; }
            set
            {
                this.ReportPropertyChanging(nameof(SchemaChanged));
                _SchemaChanged = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(SchemaChanged));
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<System.DateTime> SchemaLoaded
        {
            get { return _SchemaLoaded; }
            set
            {
                this.ReportPropertyChanging(nameof(SchemaLoaded));
                _SchemaLoaded = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(SchemaLoaded));
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<System.DateTime> VisualizationOnline
        {
            get { return _VisualizationOnline; }
            set
            {
                this.ReportPropertyChanging(nameof(VisualizationOnline));
                _VisualizationOnline = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(VisualizationOnline));
            }
        }

        /// <summary>
        /// A nullable short, so any value from -32768 to 32767 or null is stored as given; no
        /// further range check is made here.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<short> VisualizationTimeout
        {
            get { return _VisualizationTimeout; }
            set
            {
                this.ReportPropertyChanging(nameof(VisualizationTimeout));
                _VisualizationTimeout = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(VisualizationTimeout));
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<System.Guid> AssembleID
        {
            get { return _AssembleID; }
            set
            {
                this.ReportPropertyChanging(nameof(AssembleID));
                _AssembleID = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(AssembleID));
            }
        }

        /// <summary>
        /// The nullable int limits that follow all share one pattern: null is allowed, no sign or
        /// range check is made, and every assignment is reported even when unchanged.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<int> MaxMessageCount
        {
            get { return _MaxMessageCount; }
            set
            {
                this.ReportPropertyChanging(nameof(MaxMessageCount));
                _MaxMessageCount = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(MaxMessageCount));
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<int> MaxMessageMonth
        {
            get { return _MaxMessageMonth; }
            set
            {
                this.ReportPropertyChanging(nameof(MaxMessageMonth));
                _MaxMessageMonth = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(MaxMessageMonth));
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<int> MaxStatisticMonth
        {
            get { return _MaxStatisticMonth; }
            set
            {
                this.ReportPropertyChanging(nameof(MaxStatisticMonth));
                _MaxStatisticMonth = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(MaxStatisticMonth));
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<int> MinMessageHour
        {
            get { return _MinMessageHour; }
            set
            {
                this.ReportPropertyChanging(nameof(MinMessageHour));
                _MinMessageHour = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(MinMessageHour));
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<int> MaxMessageTraceCount
        {
            get { return _MaxMessageTraceCount; }
            set
            {
                this.ReportPropertyChanging(nameof(MaxMessageTraceCount));
                _MaxMessageTraceCount = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(MaxMessageTraceCount));
            }
        }

        /// <summary>
        /// The true flag lets SetValidValue accept null; this applies to every nullable string
        /// property in the class.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string LastConnectedIP
        {
            get { return _LastConnectedIP; }
            set
            {
                this.ReportPropertyChanging(nameof(LastConnectedIP));
                _LastConnectedIP = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged(nameof(LastConnectedIP));
            }
        }

        /// <summary>
        /// A non-nullable byte, so it always holds 0 to 255 and defaults to 0 until set.
        /// CreateControlSystem sets it.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public byte StatisticMode
        {
            get { return _StatisticMode; }
            set
            {
                this.ReportPropertyChanging(nameof(StatisticMode));
                _StatisticMode = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(StatisticMode));
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string LastConnectedMFVersion
        {
            get { return _LastConnectedMFVersion; }
            set
            {
                this.ReportPropertyChanging(nameof(LastConnectedMFVersion));
                _LastConnectedMFVersion = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged(nameof(LastConnectedMFVersion));
            }
        }

        /// <summary>
        /// Required like Name: SetValidValue with false throws a ConstraintException on null, which
        /// makes timeZone a mandatory argument of CreateControlSystem.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string TimeZone
        {
            get { return _TimeZone; }
            set
            {
                this.ReportPropertyChanging(nameof(TimeZone));
                _TimeZone = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged(nameof(TimeZone));
            }
        }

        /// <summary>
        /// A nullable date; null is a valid stored state and the setter adds no check of its own.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<System.DateTime> ExpireDate
        {
            get { return _ExpireDate; }
            set
            {
                this.ReportPropertyChanging(nameof(ExpireDate));
                _ExpireDate = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(ExpireDate));
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<int> SchemaVersion
        {
            get { return _SchemaVersion; }
            set
            {
                this.ReportPropertyChanging(nameof(SchemaVersion));
                _SchemaVersion = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(SchemaVersion));
            }
        }

        /// <summary>
        /// Another required byte. It is distinct from the ExportStatistic flag, and each is passed
        /// separately to CreateControlSystem.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public byte ExportStatus
        {
            get { return _ExportStatus; }
            set
            {
                this.ReportPropertyChanging(nameof(ExportStatus));
                _ExportStatus = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(ExportStatus));
            }
        }

        /// <summary>
        /// The MacAddress, LanIP, Subnet and Gateway strings below are stored as given; no format
        /// check is made here, only the null permission from the true flag.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string MacAddress
        {
            get { return _MacAddress; }
            set
            {
                this.ReportPropertyChanging(nameof(MacAddress));
                _MacAddress = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged(nameof(MacAddress));
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string LanIP
        {
            get { return _LanIP; }
            set
            {
                this.ReportPropertyChanging(nameof(LanIP));
                _LanIP = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged(nameof(LanIP));
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Subnet
        {
            get { return _Subnet; }
            set
            {
                this.ReportPropertyChanging(nameof(Subnet));
                _Subnet = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged(nameof(Subnet));
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Gateway
        {
            get { return _Gateway; }
            set
            {
                this.ReportPropertyChanging(nameof(Gateway));
                _Gateway = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged(nameof(Gateway));
            }
        }

        /// <summary>
        /// A required flag, so it is always true or false and is given by the factory.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool IsOnline
        {
            get { return _IsOnline; }
            set
            {
                this.ReportPropertyChanging(nameof(IsOnline));
                _IsOnline = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(IsOnline));
            }
        }

        /// <summary>
        /// Stored independently of MacAddress; nothing in this class keeps the two in step.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string ConnectedMacAddress
        {
            get { return _ConnectedMacAddress; }
            set
            {
                this.ReportPropertyChanging(nameof(ConnectedMacAddress));
                _ConnectedMacAddress = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged(nameof(ConnectedMacAddress));
            }
        }

        /// <summary>
        /// A required bool set through CreateControlSystem; no other code in this class reads it.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool UseLower28Communication
        {
            get { return _UseLower28Communication; }
            set
            {
                this.ReportPropertyChanging(nameof(UseLower28Communication));
                _UseLower28Communication = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(UseLower28Communication));
            }
        }

        /// <summary>
        /// A required int with no range check, so negative values are stored as given.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int Points
        {
            get { return _Points; }
            set
            {
                this.ReportPropertyChanging(nameof(Points));
                _Points = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(Points));
            }
        }

        /// <summary>
        /// Despite the ID in its name, this is an ordinary nullable string, not a key; only
        /// ControlSystemID is the entity key.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string ControllerID
        {
            get { return _ControllerID; }
            set
            {
                this.ReportPropertyChanging(nameof(ControllerID));
                _ControllerID = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged(nameof(ControllerID));
            }
        }

        /// <summary>
        /// A required int; like Points, any int value is accepted.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int CustomStatus
        {
            get { return _CustomStatus; }
            set
            {
                this.ReportPropertyChanging(nameof(CustomStatus));
                _CustomStatus = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(CustomStatus));
            }
        }

        /// <summary>
        /// The only mapped property whose getter does not return its field directly.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public byte[] Configuration
        {
            // The getter passes the stored array through StructuralObject.GetValidValue instead of
            // returning the field itself, so callers go through the same helper on both read and
            // write.
            get { return StructuralObject.GetValidValue(_Configuration); }
            set
            {
                this.ReportPropertyChanging(nameof(Configuration));
                // The true flag permits null, matching IsNullable = true on the attribute, so a
                // control system may have no configuration bytes.
                _Configuration = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged(nameof(Configuration));
            }
        }

        /// <summary>
        /// Required flag, set by the factory alongside ExportStatus.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool ExportStatistic
        {
            get { return _ExportStatistic; }
            set
            {
                this.ReportPropertyChanging(nameof(ExportStatistic));
                _ExportStatistic = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(ExportStatistic));
            }
        }

        /// <summary>
        /// Nullable int with the same unchecked pattern as the message limits above.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<int> DataPoints
        {
            get { return _DataPoints; }
            set
            {
                this.ReportPropertyChanging(nameof(DataPoints));
                _DataPoints = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged(nameof(DataPoints));
            }
        }

        /// <summary>
        /// Many-side navigation. XmlIgnore and SoapIgnore keep XML and SOAP serializers from
        /// following the link. DataMember still includes it for the data contract serializer, where
        /// IsReference handles the back references.
        /// </summary>
        [EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_FunctionBlock_ControlSystem", "FunctionBlock")]
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        public EntityCollection<FunctionBlock> FunctionBlock
        {
            get
            {
                // The RelationshipManager returns the collection for this relationship name and
                // target role. The string must match the model exactly, or the lookup fails at run
                // time.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_FunctionBlock_ControlSystem", "FunctionBlock");
            }
            set
            {
                // A null assignment is ignored and the existing collection stays. A non-null one
                // is handed to InitializeRelatedCollection, which is how a deserialized collection
                // gets attached to this entity.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_FunctionBlock_ControlSystem", "FunctionBlock", value);
                }
            }
        }

        /// <summary>
        /// Same collection pattern as FunctionBlock, under the ControlSystemToUser relationship
        /// name and User role.
        /// </summary>
        [EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "ControlSystemToUser", "User")]
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        public EntityCollection<User> User
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<User>("Lorralor.Assemble.Model.Database.ControlSystemToUser", "User");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<User>("Lorralor.Assemble.Model.Database.ControlSystemToUser", "User", value);
                }
            }
        }

        /// <summary>
        /// Single-valued navigation. Both this property and ControlSystemDataReference read the
        /// same EntityReference, so they always show the same related object.
        /// </summary>
        [EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_ControlSystemData_ControlSystem", "ControlSystemData")]
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        public ControlSystemData ControlSystemData
        {
            get
            {
                // Returns whatever the reference currently holds, which can be null when no
                // related entity is set or none has been loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystemData>("Lorralor.Assemble.Model.Database.FK_ControlSystemData_ControlSystem", "ControlSystemData").Value;
            }
            // No null guard here, unlike the Reference property. Assigning null sets the
            // reference's Value to null and so removes the relationship rather than being ignored.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystemData>("Lorralor.Assemble.Model.Database.FK_ControlSystemData_ControlSystem", "ControlSystemData").Value = value;
            }
        }

        /// <summary>
        /// Browsable(false) hides the raw reference object from designer property grids. Code still
        /// uses it to load or inspect the link without going through Value.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public EntityReference<ControlSystemData> ControlSystemDataReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystemData>("Lorralor.Assemble.Model.Database.FK_ControlSystemData_ControlSystem", "ControlSystemData");
            }
            set
            {
                // A null assignment is ignored. A non-null reference is attached through
                // InitializeRelatedReference, which is how a deserialized reference is reconnected
                // to this entity.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ControlSystemData>("Lorralor.Assemble.Model.Database.FK_ControlSystemData_ControlSystem", "ControlSystemData", value);
                }
            }
        }

        /// <summary>
        /// The relationship name ends in 1 and must be used exactly as written; dropping the suffix
        /// would make the lookup miss.
        /// </summary>
        [EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_StatisticUserViews_ControlSystem1", "StatisticUserViews")]
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        public EntityCollection<StatisticUserViews> StatisticUserViews
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<StatisticUserViews>("Lorralor.Assemble.Model.Database.FK_StatisticUserViews_ControlSystem1", "StatisticUserViews");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<StatisticUserViews>("Lorralor.Assemble.Model.Database.FK_StatisticUserViews_ControlSystem1", "StatisticUserViews", value);
                }
            }
        }

        /// <summary>
        /// Collection navigation in the same pattern, keyed by FK_Traffic_ControlSystem.
        /// </summary>
        [EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_Traffic_ControlSystem", "Traffic")]
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        public EntityCollection<Traffic> Traffic
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Traffic>("Lorralor.Assemble.Model.Database.FK_Traffic_ControlSystem", "Traffic");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Traffic>("Lorralor.Assemble.Model.Database.FK_Traffic_ControlSystem", "Traffic", value);
                }
            }
        }

        /// <summary>
        /// Collection navigation in the same pattern, keyed by
        /// FK_StatisticExportQueue_ControlSystem.
        /// </summary>
        [EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_StatisticExportQueue_ControlSystem", "StatisticExportQueue")]
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        public EntityCollection<StatisticExportQueue> StatisticExportQueue
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<StatisticExportQueue>("Lorralor.Assemble.Model.Database.FK_StatisticExportQueue_ControlSystem", "StatisticExportQueue");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<StatisticExportQueue>("Lorralor.Assemble.Model.Database.FK_StatisticExportQueue_ControlSystem", "StatisticExportQueue", value);
                }
            }
        }

        /// <summary>
        /// The related ContactData entity reached through the relationship manager. It is separate
        /// from ContactDataIDServer further down, which is a plain field this class never links to
        /// this reference.
        /// </summary>
        [EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_ControlSystem_ContactData", "ContactData")]
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        public ContactData ContactData
        {
            get
            {
                // As with ControlSystemData, this can be null when nothing is related or nothing
                // is loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ContactData>("Lorralor.Assemble.Model.Database.FK_ControlSystem_ContactData", "ContactData").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ContactData>("Lorralor.Assemble.Model.Database.FK_ControlSystem_ContactData", "ContactData").Value = value;
            }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<ContactData> ContactDataReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ContactData>("Lorralor.Assemble.Model.Database.FK_ControlSystem_ContactData", "ContactData");
            }
            set
            {
                // Same null-ignoring initialisation as ControlSystemDataReference, under the
                // ContactData relationship name.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ContactData>("Lorralor.Assemble.Model.Database.FK_ControlSystem_ContactData", "ContactData", value);
                }
            }
        }

        /// <summary>
        /// Single reference to the owning Customer; setting it to null removes the relationship in
        /// the same way as ContactData.
        /// </summary>
        [EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_ControlSystem_Customer", "Customer")]
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        public Customer Customer
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("Lorralor.Assemble.Model.Database.FK_ControlSystem_Customer", "Customer").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("Lorralor.Assemble.Model.Database.FK_ControlSystem_Customer", "Customer").Value = value;
            }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<Customer> CustomerReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("Lorralor.Assemble.Model.Database.FK_ControlSystem_Customer", "Customer");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Customer>("Lorralor.Assemble.Model.Database.FK_ControlSystem_Customer", "Customer", value);
                }
            }
        }

        /// <summary>
        /// Last collection navigation, keyed by FK_VisualizationBlocks_ControlSystem with the same
        /// null-ignoring setter.
        /// </summary>
        [EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_VisualizationBlocks_ControlSystem", "VisualizationBlocks")]
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        public EntityCollection<VisualizationBlocks> VisualizationBlocks
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<VisualizationBlocks>("Lorralor.Assemble.Model.Database.FK_VisualizationBlocks_ControlSystem", "VisualizationBlocks");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<VisualizationBlocks>("Lorralor.Assemble.Model.Database.FK_VisualizationBlocks_ControlSystem", "VisualizationBlocks", value);
                }
            }
        }

        /// <summary>
        /// Has no EdmScalarProperty, so Entity Framework neither loads nor saves it. It travels
        /// only through data contract serialization and in-memory use.
        /// </summary>
        [DataMember]
        public bool ExtendSeeAll
        {
            get { return _extendSeeAll; }
            set
            {
                // Unlike the mapped setters, this calls OnPropertyChanged, which only raises the
                // PropertyChanged event. The change tracker is never told, so changing this alone
                // never marks the entity modified.
                _extendSeeAll = value;
                this.OnPropertyChanged(nameof(ExtendSeeAll));
            }
        }

        [DataMember]
        public int ExtendFullStatus
        {
            // Returns the field that starts at 100 on construction; see the note on that field
            // about deserialized instances.
            get { return _fullStatus; }
            set
            {
                // Any int is accepted, and as with ExtendSeeAll, the change reaches
                // PropertyChanged listeners only and not the tracker.
                _fullStatus = value;
                this.OnPropertyChanged(nameof(ExtendFullStatus));
            }
        }

        /// <summary>
        /// An unmapped nullable Guid kept beside the ContactData relationship. Nothing in this
        /// class derives it from, or copies it into, ContactDataReference.
        /// </summary>
        [DataMember]
        public Nullable<System.Guid> ContactDataIDServer
        {
            get { return _ContactDataIDServer; }
            set
            {
                // Assigned directly with no SetValidValue call, so null and any Guid are stored as
                // given. Only a PropertyChanged event follows.
                _ContactDataIDServer = value;
                this.OnPropertyChanged(nameof(ContactDataIDServer));
            }
        }
    }
}
