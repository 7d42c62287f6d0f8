/*
 * Defines data records for a control-system management application. Six of the types are Entity
 * Framework EntityObject entities: templates with their files, functions and hardware, monthly
 * traffic figures per control system, and unknown systems. SystemToUser and UploadServiceSettings
 * are plain property holders with no tracking. Each entity's mapped scalar setter announces the
 * change to the EF change tracker with ReportPropertyChanging before the store and
 * ReportPropertyChanged after it. A static Create method sets an entity's required values through
 * those same setters, so their checks apply at construction. A few unmapped properties raise only
 * PropertyChanged, so the UI can bind to them without the context treating them as data.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Plain class with auto-properties, so it has no change tracking and no EF mapping. A new
    /// instance holds Guid.Empty for both IDs, null for Tabs and false for SeeAll until a caller
    /// sets them.
    /// </summary>
    public class SystemToUser
    {
        public SystemToUser()
        {
        }

        /// <summary>
        /// Links one user to one control system. The values are stored as given, with no validation
        /// or change notification.
        /// </summary>
        public Guid UserID { get; set; }
        public Guid ControlSystemID { get; set; }
        public string Tabs { get; set; }
        public bool SeeAll { get; set; }
    }

    /// <summary>
    /// EF entity whose key, by its attributes, is the pair TemplateID and Name. IsReference = true
    /// makes DataContractSerializer write each instance once and point back to it, so cyclic or
    /// shared references survive a round trip.
    /// </summary>
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "Lorralor.Assemble.Model.Database", Name = "Template")]
    [Serializable()]
    public class Template : EntityObject
    {
        /// <summary>
        /// Backing field for a UI-only property. It carries no EdmScalarProperty attribute, so EF
        /// does not load or save it.
        /// </summary>
        private ImageSource _ImageSource;
        public Template()
        {
        }

        /// <summary>
        /// Setting it raises PropertyChanged so bound views refresh. Because ReportPropertyChanging
        /// is not called, the ObjectContext never marks the entity modified on its account.
        /// </summary>
        [DataMember()]
        public ImageSource ImageSource
        {
            get
            {
                return _ImageSource;
            }
            set
            {
                _ImageSource = value;
                // OnPropertyChanged only notifies listeners, unlike ReportPropertyChanged, which
                // also feeds the change tracker. Switching to the Report pair would make EF expect
                // a mapped member and fail.
                OnPropertyChanged("ImageSource");
            }
        }

        /// <summary>
        /// Starts Collapsed, so a new or materialized Template shows no loading indicator until
        /// code sets it to Visible.
        /// </summary>
        private Visibility _LoadingVisibility = Visibility.Collapsed;

        [DataMember()]
        public Visibility LoadingVisibility
        {
            get
            {
                return _LoadingVisibility;
            }
            set
            {
                _LoadingVisibility = value;
                OnPropertyChanged("LoadingVisibility");
            }
        }

        #region Factory Method

        /// <summary>
        /// Create a new Template object.
        /// </summary>
        /// <param name="templateID">Initial value of the TemplateID property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="lastChange">Initial value of the LastChange property.</param>
        /// <param name="lastChangeUser">Initial value of the LastChangeUser property.</param>
        public static Template CreateTemplate(global::System.Guid templateID, global::System.String name, global::System.DateTime lastChange, global::System.Guid lastChangeUser)
        {
            // Each assignment goes through the property setter, so a null name throws here,
            // because SetValidValue rejects null for a non-nullable string. The optional
            // Description and DescriptionImage stay null.
            Template template = new Template();
            template.TemplateID = templateID;
            template.Name = name;
            template.LastChange = lastChange;
            template.LastChangeUser = lastChangeUser;
            return template;
        }

        #endregion

        #region Primitive Properties

        /// <summary>
        /// Key property: the setter only reports and stores when the value differs. Reassigning the
        /// current key on an attached entity is therefore a no-op, not an error.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid TemplateID
        {
            get
            {
                return _TemplateID;
            }
            set
            {
                // EF throws if a tracked entity's key property reports a change. This equality
                // check lets code reassign the same Guid freely, while a real change on an
                // attached entity still fails.
                if (_TemplateID != value)
                {
                    ReportPropertyChanging("TemplateID");
                    // For a Guid, SetValidValue returns the value unchanged. It is there to keep
                    // the same pattern as the other scalar setters.
                    _TemplateID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("TemplateID");
                }
            }
        }
        private global::System.Guid _TemplateID;

        /// <summary>
        /// Marked as part of the key, so it gets the same guarded setter as TemplateID, and
        /// changing it on an attached Template is refused by EF.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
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
                    // The false argument makes SetValidValue throw a ConstraintException for null,
                    // so Name can never hold null once assigned. An empty string is accepted.
                    _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("Name");
                }
            }
        }
        private global::System.String _Name;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastChange
        {
            get
            {
                return _LastChange;
            }
            set
            {
                // Non-key setters have no equality check. Assigning the same timestamp still
                // raises both change events, and EF may then include LastChange in the next
                // update.
                ReportPropertyChanging("LastChange");
                _LastChange = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastChange");
            }
        }
        private global::System.DateTime _LastChange;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid LastChangeUser
        {
            get
            {
                return _LastChangeUser;
            }
            set
            {
                ReportPropertyChanging("LastChangeUser");
                _LastChangeUser = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastChangeUser");
            }
        }
        private global::System.Guid _LastChangeUser;

        /// <summary>
        /// Optional text column. Passing true lets SetValidValue accept null, so clearing the
        /// description is allowed.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                ReportPropertyChanging("Description");
                _Description = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Description");
            }
        }
        private global::System.String _Description;

        /// <summary>
        /// Nullable string column. Its content format is not interpreted anywhere in this class, so
        /// null and any string are stored as given.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.String DescriptionImage
        {
            get
            {
                return _DescriptionImage;
            }
            set
            {
                ReportPropertyChanging("DescriptionImage");
                _DescriptionImage = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("DescriptionImage");
            }
        }
        private global::System.String _DescriptionImage;

        #endregion

    }

    /// <summary>
    /// EF entity keyed only by TemplateFileID. TemplateID is a plain column here, so a file can be
    /// moved to another template without touching its key.
    /// </summary>
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "Lorralor.Assemble.Model.Database", Name = "TemplateFile")]
    [Serializable()]
    public class TemplateFile : EntityObject
    {
        public TemplateFile()
        {
        }

        #region Factory Method

        /// <summary>
        /// Create a new TemplateFile object.
        /// </summary>
        /// <param name="templateFileID">Initial value of the TemplateFileID property.</param>
        /// <param name="templateID">Initial value of the TemplateID property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="type">Initial value of the Type property.</param>
        /// <param name="data">Initial value of the Data property.</param>
        public static TemplateFile CreateTemplateFile(global::System.Guid templateFileID, global::System.Guid templateID, global::System.String name, global::System.Byte type, global::System.Byte[] data)
        {
            // Every parameter is required. A null name or a null data array makes the matching
            // setter throw before the object is returned.
            TemplateFile templateFile = new TemplateFile();
            templateFile.TemplateFileID = templateFileID;
            templateFile.TemplateID = templateID;
            templateFile.Name = name;
            templateFile.Type = type;
            templateFile.Data = data;
            return templateFile;
        }

        #endregion
        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid TemplateFileID
        {
            get
            {
                return _TemplateFileID;
            }
            set
            {
                if (_TemplateFileID != value)
                {
                    ReportPropertyChanging("TemplateFileID");
                    _TemplateFileID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("TemplateFileID");
                }
            }
        }
        private global::System.Guid _TemplateFileID;

        /// <summary>
        /// Not a key in this entity, so the setter has no equality check and always raises both
        /// change events, even for an unchanged Guid.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid TemplateID
        {
            get
            {
                return _TemplateID;
            }
            set
            {
                ReportPropertyChanging("TemplateID");
                _TemplateID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("TemplateID");
            }
        }
        private global::System.Guid _TemplateID;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        /// <summary>
        /// Stored as a byte, so it holds 0 to 255. Its meaning is decided by code outside this
        /// class, not here.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Byte Type
        {
            get
            {
                return _Type;
            }
            set
            {
                ReportPropertyChanging("Type");
                _Type = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Type");
            }
        }
        private global::System.Byte _Type;

        /// <summary>
        /// Binary column that is never null once set. The getter reads through
        /// StructuralObject.GetValidValue instead of returning the field directly, which keeps it
        /// in the EF binary-property pattern.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Byte[] Data
        {
            get
            {
                return StructuralObject.GetValidValue(_Data);
            }
            set
            {
                ReportPropertyChanging("Data");
                // With false, a null array is rejected with an exception. An empty array of length
                // 0 is allowed and stored as an empty column value.
                _Data = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Data");
            }
        }
        private global::System.Byte[] _Data;

        #endregion

    }

    /// <summary>
    /// EF entity keyed by the pair TemplateID and CategoryID, so one template can hold at most one
    /// row per category, with its quantity in Count.
    /// </summary>
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "Lorralor.Assemble.Model.Database", Name = "TemplateFunction")]
    [Serializable()]
    public class TemplateFunction : EntityObject
    {
        public TemplateFunction()
        {
        }

        #region Factory Method

        /// <summary>
        /// Create a new TemplateFunction object.
        /// </summary>
        /// <param name="templateID">Initial value of the TemplateID property.</param>
        /// <param name="categoryID">Initial value of the CategoryID property.</param>
        /// <param name="count">Initial value of the Count property.</param>
        public static TemplateFunction CreateTemplateFunction(global::System.Guid templateID, global::System.Guid categoryID, global::System.Byte count)
        {
            // Both key values pass through the guarded key setters, which on a new, detached
            // instance simply store them and report the change.
            TemplateFunction templateFunction = new TemplateFunction();
            templateFunction.TemplateID = templateID;
            templateFunction.CategoryID = categoryID;
            templateFunction.Count = count;
            return templateFunction;
        }

        #endregion
        #region Primitive Properties

        /// <summary>
        /// First half of the composite key. The equality guard works as in Template: the same value
        /// is a no-op, a new value on an attached row makes EF throw.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid TemplateID
        {
            get
            {
                return _TemplateID;
            }
            set
            {
                if (_TemplateID != value)
                {
                    ReportPropertyChanging("TemplateID");
                    _TemplateID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("TemplateID");
                }
            }
        }
        private global::System.Guid _TemplateID;

        /// <summary>
        /// Second half of the key. Together with TemplateID, it must be unique in the context, or
        /// attaching a second entity with the same pair fails.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid CategoryID
        {
            get
            {
                return _CategoryID;
            }
            set
            {
                if (_CategoryID != value)
                {
                    ReportPropertyChanging("CategoryID");
                    _CategoryID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("CategoryID");
                }
            }
        }
        private global::System.Guid _CategoryID;

        /// <summary>
        /// A byte, so 0 to 255. Callers converting from int must range-check: an unchecked cast of
        /// 300 to byte yields 44 without error.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Byte Count
        {
            get
            {
                return _Count;
            }
            set
            {
                ReportPropertyChanging("Count");
                _Count = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Count");
            }
        }
        private global::System.Byte _Count;

        #endregion

    }

    /// <summary>
    /// EF entity keyed by TemplateID and HardwareID. It follows the same shape as TemplateFunction,
    /// with a hardware Guid in place of the category.
    /// </summary>
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "Lorralor.Assemble.Model.Database", Name = "TemplateHardware")]
    [Serializable()]
    public class TemplateHardware : EntityObject
    {
        public TemplateHardware()
        {
        }

        #region Factory Method

        /// <summary>
        /// Create a new TemplateHardware object.
        /// </summary>
        /// <param name="templateID">Initial value of the TemplateID property.</param>
        /// <param name="hardwareID">Initial value of the HardwareID property.</param>
        /// <param name="count">Initial value of the Count property.</param>
        public static TemplateHardware CreateTemplateHardware(global::System.Guid templateID, global::System.Guid hardwareID, global::System.Byte count)
        {
            // Sets both key parts and the count. There is no check that the IDs refer to existing
            // Template or hardware rows, so that is left to the database.
            TemplateHardware templateHardware = new TemplateHardware();
            templateHardware.TemplateID = templateID;
            templateHardware.HardwareID = hardwareID;
            templateHardware.Count = count;
            return templateHardware;
        }

        #endregion
        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid TemplateID
        {
            get
            {
                return _TemplateID;
            }
            set
            {
                if (_TemplateID != value)
                {
                    ReportPropertyChanging("TemplateID");
                    _TemplateID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("TemplateID");
                }
            }
        }
        private global::System.Guid _TemplateID;

        /// <summary>
        /// Key property with the same unchanged-value guard as TemplateID. Both halves must be
        /// final before the entity is attached.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid HardwareID
        {
            get
            {
                return _HardwareID;
            }
            set
            {
                if (_HardwareID != value)
                {
                    ReportPropertyChanging("HardwareID");
                    _HardwareID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("HardwareID");
                }
            }
        }
        private global::System.Guid _HardwareID;

        /// <summary>
        /// Byte quantity with the same 0 to 255 limit as TemplateFunction.Count. A count of zero is
        /// accepted.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Byte Count
        {
            get
            {
                return _Count;
            }
            set
            {
                ReportPropertyChanging("Count");
                _Count = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Count");
            }
        }
        private global::System.Byte _Count;

        #endregion

    }

    /// <summary>
    /// EF entity holding one row of traffic figures per control system and Month, the two key
    /// columns. It also has an unmapped display name and a navigation property to the owning
    /// ControlSystem.
    /// </summary>
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "Lorralor.Assemble.Model.Database", Name = "Traffic")]
    [Serializable()]
    public class Traffic : EntityObject
    {
        /// <summary>
        /// Starts as an empty string, not null, so bindings show blank text for rows whose name has
        /// never been filled in.
        /// </summary>
        private string _extendControlSystemName = string.Empty;
        public Traffic()
        {
        }

        /// <summary>
        /// Not an EDM property, so EF neither loads nor saves it. Code must copy the name in, for
        /// example from ControlSystem. The setter accepts null and raises only PropertyChanged.
        /// </summary>
        [DataMember()]
        public string ExtendControlSystemName
        {
            get
            {
                return _extendControlSystemName;
            }
            set
            {
                _extendControlSystemName = value;
                OnPropertyChanged("ExtendControlSystemName");
            }
        }

        #region Factory Method

        /// <summary>
        /// Create a new Traffic object.
        /// </summary>
        /// <param name="controlSystemID">Initial value of the ControlSystemID property.</param>
        /// <param name="month">Initial value of the Month property.</param>
        /// <param name="statisticIn">Initial value of the StatisticIn property.</param>
        /// <param name="statisticOut">Initial value of the StatisticOut property.</param>
        /// <param name="configIn">Initial value of the ConfigIn property.</param>
        /// <param name="configOut">Initial value of the ConfigOut property.</param>
        /// <param name="visualizationIn">Initial value of the VisualizationIn property.</param>
        /// <param name="visualizationOut">Initial value of the VisualizationOut property.</param>
        /// <param name="messageIn">Initial value of the MessageIn property.</param>
        /// <param name="messageOut">Initial value of the MessageOut property.</param>
        /// <param name="otherIn">Initial value of the OtherIn property.</param>
        /// <param name="otherOut">Initial value of the OtherOut property.</param>
        public static Traffic CreateTraffic(global::System.Guid controlSystemID, global::System.Byte month, global::System.Double statisticIn, global::System.Double statisticOut, global::System.Double configIn, global::System.Double configOut, global::System.Double visualizationIn, global::System.Double visualizationOut, global::System.Double messageIn, global::System.Double messageOut, global::System.Double otherIn, global::System.Double otherOut)
        {
            // All twelve values are required. The ten doubles are the inbound and outbound figures
            // for statistics, configuration, visualization, messages and other traffic.
            Traffic traffic = new Traffic();
            traffic.ControlSystemID = controlSystemID;
            traffic.Month = month;
            traffic.StatisticIn = statisticIn;
            traffic.StatisticOut = statisticOut;
            traffic.ConfigIn = configIn;
            traffic.ConfigOut = configOut;
            traffic.VisualizationIn = visualizationIn;
            traffic.VisualizationOut = visualizationOut;
            traffic.MessageIn = messageIn;
            traffic.MessageOut = messageOut;
            traffic.OtherIn = otherIn;
            traffic.OtherOut = otherOut;
            return traffic;
        }

        #endregion
        #region Primitive Properties

        /// <summary>
        /// Key part, and it also matches the ControlSystem relationship. Changing it on an attached
        /// row is refused by EF once the guard sees a different value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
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
                    ReportPropertyChanging("ControlSystemID");
                    _ControlSystemID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ControlSystemID");
                }
            }
        }
        private global::System.Guid _ControlSystemID;

        /// <summary>
        /// Second key part, stored as a byte. This class applies no range check, so any value from
        /// 0 to 255 is accepted.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Byte Month
        {
            get
            {
                return _Month;
            }
            set
            {
                if (_Month != value)
                {
                    ReportPropertyChanging("Month");
                    _Month = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("Month");
                }
            }
        }
        private global::System.Byte _Month;

        /// <summary>
        /// Each traffic figure is a non-nullable double that accepts any value, including negatives
        /// and NaN. The setter always reports a change, even when the value is the same.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double StatisticIn
        {
            get
            {
                return _StatisticIn;
            }
            set
            {
                ReportPropertyChanging("StatisticIn");
                _StatisticIn = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("StatisticIn");
            }
        }
        private global::System.Double _StatisticIn;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double StatisticOut
        {
            get
            {
                return _StatisticOut;
            }
            set
            {
                ReportPropertyChanging("StatisticOut");
                _StatisticOut = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("StatisticOut");
            }
        }
        private global::System.Double _StatisticOut;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double ConfigIn
        {
            get
            {
                return _ConfigIn;
            }
            set
            {
                ReportPropertyChanging("ConfigIn");
                _ConfigIn = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ConfigIn");
            }
        }
        private global::System.Double _ConfigIn;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double ConfigOut
        {
            get
            {
                return _ConfigOut;
            }
            set
            {
                ReportPropertyChanging("ConfigOut");
                _ConfigOut = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ConfigOut");
            }
        }
        private global::System.Double _ConfigOut;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double VisualizationIn
        {
            get
            {
                return _VisualizationIn;
            }
            set
            {
                ReportPropertyChanging("VisualizationIn");
                _VisualizationIn = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("VisualizationIn");
            }
        }
        private global::System.Double _VisualizationIn;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double VisualizationOut
        {
            get
            {
                return _VisualizationOut;
            }
            set
            {
                ReportPropertyChanging("VisualizationOut");
                _VisualizationOut = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("VisualizationOut");
            }
        }
        private global::System.Double _VisualizationOut;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double MessageIn
        {
            get
            {
                return _MessageIn;
            }
            set
            {
                ReportPropertyChanging("MessageIn");
                _MessageIn = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MessageIn");
            }
        }
        private global::System.Double _MessageIn;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double MessageOut
        {
            get
            {
                return _MessageOut;
            }
            set
            {
                ReportPropertyChanging("MessageOut");
                _MessageOut = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MessageOut");
            }
        }
        private global::System.Double _MessageOut;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double OtherIn
        {
            get
            {
                return _OtherIn;
            }
            set
            {
                ReportPropertyChanging("OtherIn");
                _OtherIn = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("OtherIn");
            }
        }
        private global::System.Double _OtherIn;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double OtherOut
        {
            get
            {
                return _OtherOut;
            }
            set
            {
                ReportPropertyChanging("OtherOut");
                _OtherOut = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("OtherOut");
            }
        }
        private global::System.Double _OtherOut;

        #endregion
        #region Navigation Properties

        /// <summary>
        /// Navigation to the owning ControlSystem through the FK_Traffic_ControlSystem
        /// relationship. XmlIgnore and SoapIgnore keep those serializers from following the related
        /// object, while DataContract serialization still includes it.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_Traffic_ControlSystem", "ControlSystem")]
        public ControlSystem ControlSystem
        {
            get
            {
                // Returns the related entity held by the reference. It is null when the reference
                // has not been loaded, for example after a query that did not include it and with
                // no lazy load.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_Traffic_ControlSystem", "ControlSystem").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_Traffic_ControlSystem", "ControlSystem").Value = value;
            }
        }

        /// <summary>
        /// Exposes the EntityReference itself, so callers can Load it or read its EntityKey.
        /// Browsable(false) hides it from property grids.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [DataMemberAttribute()]
        public EntityReference<ControlSystem> ControlSystemReference
        {
            get
            {
                // It uses the same relationship and role names as ControlSystem, so both
                // properties act on one reference object. A mismatch in either string would throw
                // at runtime.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_Traffic_ControlSystem", "ControlSystem");
            }
            set
            {
                // A null assignment is ignored, so the existing reference stays in place. A
                // non-null reference is handed to InitializeRelatedReference, which EF uses to
                // attach a reference built outside the entity, such as during deserialization.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_Traffic_ControlSystem", "ControlSystem", value);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// EF entity keyed by ControlSystemID alone, so it holds at most one row per control system,
    /// with a required IP, an optional Name and a TakeOffline flag.
    /// </summary>
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "Lorralor.Assemble.Model.Database", Name = "UnknownSystem")]
    [Serializable()]
    public class UnknownSystem : EntityObject
    {
        public UnknownSystem()
        {
        }

        #region Factory Method

        /// <summary>
        /// Create a new UnknownSystem object.
        /// </summary>
        /// <param name="controlSystemID">Initial value of the ControlSystemID property.</param>
        /// <param name="iP">Initial value of the IP property.</param>
        /// <param name="takeOffline">Initial value of the TakeOffline property.</param>
        public static UnknownSystem CreateUnknownSystem(global::System.Guid controlSystemID, global::System.String iP, global::System.Boolean takeOffline)
        {
            // IP goes through a non-nullable string setter, so a null IP throws here. Name is not
            // a parameter and stays null.
            UnknownSystem unknownSystem = new UnknownSystem();
            unknownSystem.ControlSystemID = controlSystemID;
            unknownSystem.IP = iP;
            unknownSystem.TakeOffline = takeOffline;
            return unknownSystem;
        }

        #endregion
        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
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
                    ReportPropertyChanging("ControlSystemID");
                    _ControlSystemID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ControlSystemID");
                }
            }
        }
        private global::System.Guid _ControlSystemID;

        /// <summary>
        /// Required string: null is rejected with an exception. The text is not parsed or checked
        /// for address format, so any non-null string is stored.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String IP
        {
            get
            {
                return _IP;
            }
            set
            {
                ReportPropertyChanging("IP");
                _IP = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("IP");
            }
        }
        private global::System.String _IP;

        /// <summary>
        /// Nullable column, so null is accepted and stored as is.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        /// <summary>
        /// Required boolean. Like the other non-key setters it reports a change on every
        /// assignment, even an unchanged one.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Boolean TakeOffline
        {
            get
            {
                return _TakeOffline;
            }
            set
            {
                ReportPropertyChanging("TakeOffline");
                _TakeOffline = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("TakeOffline");
            }
        }
        private global::System.Boolean _TakeOffline;

        #endregion

    }
    /// <summary>
    /// Plain settings holder with no EF mapping or change notification. A new instance has false,
    /// zero and null everywhere until a caller fills it.
    /// </summary>
    public class UploadServiceSettings
    {
        public UploadServiceSettings()
        {
        }
        /// <summary>
        /// The units and meaning of these limits are decided by the code that reads them, not here.
        /// Zero is the default for every numeric field.
        /// </summary>
        public bool AutoActivateControlSystems { get; set; }
        public short VisualizationTimeout { get; set; }
        public int MaxMessageCount { get; set; }
        public int MaxMessageMonth { get; set; }
        public int MaxMessageTraceCount { get; set; }
        public int MaxStatisticMonth { get; set; }
        public int MinMessageHour { get; set; }
        public int ExpireDateMonths { get; set; }
        public String Html5Images { get; set; }
    }
}
