using System;

namespace Lorralor.Assemble.Model.Database {
    #region Entities

    #region Overview
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName = "Lorralor.Assemble.Model.Database", Name = "Overview")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    [global::System.Serializable()]
    public class Overview : global::System.Data.Objects.DataClasses.EntityObject {
        #region Factory Method
        
        /// <summary>
        /// Create a new Overview object.
        /// </summary>
        /// <param name="overviewID">Initial value of the OverviewID property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="isActive">Initial value of the IsActive property.</param>
        public static Overview CreateOverview(global::System.Guid overviewID, global::System.String name, global::System.Boolean isActive) {
            Overview overview = new Overview();
            overview.OverviewID = overviewID;
            overview.Name = name;
            overview.IsActive = isActive;
            return overview;
        }

        #endregion

        #region Scalar Properties
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid OverviewID {
            get {
                return _OverviewID;
            }
            set {
                if (_OverviewID != value) {
                    ReportPropertyChanging("OverviewID");
                    _OverviewID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("OverviewID");
                }
            }
        }
        private global::System.Guid _OverviewID;
    
        /// <summary>
        /// Name der Übersicht
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Name {
            get {
                return _Name;
            }
            set {
                ReportPropertyChanging("Name");
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    
        /// <summary>
        /// Gibt an, ob die Übersicht aktiviert ist oder nicht.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean IsActive {
            get {
                return _IsActive;
            }
            set {
                ReportPropertyChanging("IsActive");
                _IsActive = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IsActive");
            }
        }
        private global::System.Boolean _IsActive;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.DateTime> SchemaLoaded {
            get {
                return _SchemaLoaded;
            }
            set {
                ReportPropertyChanging("SchemaLoaded");
                _SchemaLoaded = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SchemaLoaded");
            }
        }
        private Nullable<global::System.DateTime> _SchemaLoaded;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> SchemaVersion {
            get {
                return _SchemaVersion;
            }
            set {
                ReportPropertyChanging("SchemaVersion");
                _SchemaVersion = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SchemaVersion");
            }
        }
        private Nullable<global::System.Int32> _SchemaVersion;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] SchemaRSS {
            get {
                return global::System.Data.Objects.DataClasses.StructuralObject.GetValidValue(_SchemaRSS);
            }
            set {
                ReportPropertyChanging("SchemaRSS");
                _SchemaRSS = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("SchemaRSS");
            }
        }
        private global::System.Byte[] _SchemaRSS;
    
        /// <summary>
        /// Schema der Serie.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] Schema {
            get {
                return global::System.Data.Objects.DataClasses.StructuralObject.GetValidValue(_Schema);
            }
            set {
                ReportPropertyChanging("Schema");
                _Schema = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Schema");
            }
        }
        private global::System.Byte[] _Schema;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.DateTime> SchemaChanged {
            get {
                return _SchemaChanged;
            }
            set {
                ReportPropertyChanging("SchemaChanged");
                _SchemaChanged = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SchemaChanged");
            }
        }
        private Nullable<global::System.DateTime> _SchemaChanged;

        #endregion

    
    }

    #endregion

    #region OverviewConfig
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName = "Lorralor.Assemble.Model.Database", Name = "OverviewConfig")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    [global::System.Serializable()]
    public class OverviewConfig : global::System.Data.Objects.DataClasses.EntityObject {
        #region Factory Method
        
        /// <summary>
        /// Create a new OverviewConfig object.
        /// </summary>
        /// <param name="overviewID">Initial value of the OverviewID property.</param>
        /// <param name="controlSystemID">Initial value of the ControlSystemID property.</param>
        /// <param name="functionBlockID">Initial value of the FunctionBlockID property.</param>
        /// <param name="fBAddress">Initial value of the FBAddress property.</param>
        /// <param name="active">Initial value of the Active property.</param>
        /// <param name="sendToMF">Initial value of the SendToMF property.</param>
        public static OverviewConfig CreateOverviewConfig(global::System.Guid overviewID, global::System.Guid controlSystemID, global::System.Guid functionBlockID, global::System.Int16 fBAddress, global::System.Boolean active, global::System.Boolean sendToMF) {
            OverviewConfig overviewConfig = new OverviewConfig();
            overviewConfig.OverviewID = overviewID;
            overviewConfig.ControlSystemID = controlSystemID;
            overviewConfig.FunctionBlockID = functionBlockID;
            overviewConfig.FBAddress = fBAddress;
            overviewConfig.Active = active;
            overviewConfig.SendToMF = sendToMF;
            return overviewConfig;
        }

        #endregion

        #region Scalar Properties
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid OverviewID {
            get {
                return _OverviewID;
            }
            set {
                if (_OverviewID != value) {
                    ReportPropertyChanging("OverviewID");
                    _OverviewID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("OverviewID");
                }
            }
        }
        private global::System.Guid _OverviewID;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ControlSystemID {
            get {
                return _ControlSystemID;
            }
            set {
                if (_ControlSystemID != value) {
                    ReportPropertyChanging("ControlSystemID");
                    _ControlSystemID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ControlSystemID");
                }
            }
        }
        private global::System.Guid _ControlSystemID;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid FunctionBlockID {
            get {
                return _FunctionBlockID;
            }
            set {
                if (_FunctionBlockID != value) {
                    ReportPropertyChanging("FunctionBlockID");
                    _FunctionBlockID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FunctionBlockID");
                }
            }
        }
        private global::System.Guid _FunctionBlockID;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int16 FBAddress {
            get {
                return _FBAddress;
            }
            set {
                if (_FBAddress != value) {
                    ReportPropertyChanging("FBAddress");
                    _FBAddress = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FBAddress");
                }
            }
        }
        private global::System.Int16 _FBAddress;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean Active {
            get {
                return _Active;
            }
            set {
                ReportPropertyChanging("Active");
                _Active = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Active");
            }
        }
        private global::System.Boolean _Active;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean SendToMF {
            get {
                return _SendToMF;
            }
            set {
                ReportPropertyChanging("SendToMF");
                _SendToMF = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SendToMF");
            }
        }
        private global::System.Boolean _SendToMF;

        #endregion

    
    }

    #endregion

    #region PortMessage
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName = "Lorralor.Assemble.Model.Database", Name = "PortMessage")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    [global::System.Serializable()]
    public class PortMessage : global::System.Data.Objects.DataClasses.EntityObject {
        #region Factory Method
        
        /// <summary>
        /// Create a new PortMessage object.
        /// </summary>
        /// <param name="controlSystemID">Initial value of the ControlSystemID property.</param>
        /// <param name="functionBlockID">Initial value of the FunctionBlockID property.</param>
        /// <param name="fBAddress">Initial value of the FBAddress property.</param>
        public static PortMessage CreatePortMessage(global::System.Guid controlSystemID, global::System.Guid functionBlockID, global::System.Int16 fBAddress) {
            PortMessage portMessage = new PortMessage();
            portMessage.ControlSystemID = controlSystemID;
            portMessage.FunctionBlockID = functionBlockID;
            portMessage.FBAddress = fBAddress;
            return portMessage;
        }

        #endregion

        #region Scalar Properties
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ControlSystemID {
            get {
                return _ControlSystemID;
            }
            set {
                if (_ControlSystemID != value) {
                    ReportPropertyChanging("ControlSystemID");
                    _ControlSystemID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ControlSystemID");
                }
            }
        }
        private global::System.Guid _ControlSystemID;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid FunctionBlockID {
            get {
                return _FunctionBlockID;
            }
            set {
                if (_FunctionBlockID != value) {
                    ReportPropertyChanging("FunctionBlockID");
                    _FunctionBlockID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FunctionBlockID");
                }
            }
        }
        private global::System.Guid _FunctionBlockID;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int16 FBAddress {
            get {
                return _FBAddress;
            }
            set {
                if (_FBAddress != value) {
                    ReportPropertyChanging("FBAddress");
                    _FBAddress = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FBAddress");
                }
            }
        }
        private global::System.Int16 _FBAddress;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String DefaultMessageText {
            get {
                return _DefaultMessageText;
            }
            set {
                ReportPropertyChanging("DefaultMessageText");
                _DefaultMessageText = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("DefaultMessageText");
            }
        }
        private global::System.String _DefaultMessageText;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Subject {
            get {
                return _Subject;
            }
            set {
                ReportPropertyChanging("Subject");
                _Subject = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Subject");
            }
        }
        private global::System.String _Subject;

        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_MessageData_FunctionBlock", "FunctionBlock")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public FunctionBlock FunctionBlock {
            get {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_MessageData_FunctionBlock", "FunctionBlock").Value;
            }
            set {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_MessageData_FunctionBlock", "FunctionBlock").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<FunctionBlock> FunctionBlockReference {
            get {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_MessageData_FunctionBlock", "FunctionBlock");
            }
            set {
                if ((value != null)) {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_MessageData_FunctionBlock", "FunctionBlock", value);
                }
            }
        }

        #endregion

    
    }

    #endregion

    #region RemoteDataConfig
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName = "Lorralor.Assemble.Model.Database", Name = "RemoteDataConfig")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    [global::System.Serializable()]
    public class RemoteDataConfig : global::System.Data.Objects.DataClasses.EntityObject {
        #region Factory Method
        
        /// <summary>
        /// Create a new RemoteDataConfig object.
        /// </summary>
        /// <param name="controlSystemID">Initial value of the ControlSystemID property.</param>
        /// <param name="functionBlockID">Initial value of the FunctionBlockID property.</param>
        /// <param name="fBAdress">Initial value of the FBAdress property.</param>
        /// <param name="parameterCount">Initial value of the ParameterCount property.</param>
        /// <param name="type">Initial value of the Type property.</param>
        public static RemoteDataConfig CreateRemoteDataConfig(global::System.Guid controlSystemID, global::System.Guid functionBlockID, global::System.Int16 fBAdress, global::System.Int16 parameterCount, global::System.Byte type) {
            RemoteDataConfig remoteDataConfig = new RemoteDataConfig();
            remoteDataConfig.ControlSystemID = controlSystemID;
            remoteDataConfig.FunctionBlockID = functionBlockID;
            remoteDataConfig.FBAdress = fBAdress;
            remoteDataConfig.ParameterCount = parameterCount;
            remoteDataConfig.Type = type;
            return remoteDataConfig;
        }

        #endregion

        #region Scalar Properties
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ControlSystemID {
            get {
                return _ControlSystemID;
            }
            set {
                if (_ControlSystemID != value) {
                    ReportPropertyChanging("ControlSystemID");
                    _ControlSystemID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ControlSystemID");
                }
            }
        }
        private global::System.Guid _ControlSystemID;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid FunctionBlockID {
            get {
                return _FunctionBlockID;
            }
            set {
                if (_FunctionBlockID != value) {
                    ReportPropertyChanging("FunctionBlockID");
                    _FunctionBlockID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FunctionBlockID");
                }
            }
        }
        private global::System.Guid _FunctionBlockID;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int16 FBAdress {
            get {
                return _FBAdress;
            }
            set {
                if (_FBAdress != value) {
                    ReportPropertyChanging("FBAdress");
                    _FBAdress = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FBAdress");
                }
            }
        }
        private global::System.Int16 _FBAdress;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ConnectionString {
            get {
                return _ConnectionString;
            }
            set {
                ReportPropertyChanging("ConnectionString");
                _ConnectionString = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("ConnectionString");
            }
        }
        private global::System.String _ConnectionString;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Script {
            get {
                return _Script;
            }
            set {
                ReportPropertyChanging("Script");
                _Script = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Script");
            }
        }
        private global::System.String _Script;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int16 ParameterCount {
            get {
                return _ParameterCount;
            }
            set {
                ReportPropertyChanging("ParameterCount");
                _ParameterCount = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ParameterCount");
            }
        }
        private global::System.Int16 _ParameterCount;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastExecution {
            get {
                return _LastExecution;
            }
            set {
                ReportPropertyChanging("LastExecution");
                _LastExecution = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastExecution");
            }
        }
        private Nullable<global::System.DateTime> _LastExecution;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte Type {
            get {
                return _Type;
            }
            set {
                ReportPropertyChanging("Type");
                _Type = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Type");
            }
        }
        private global::System.Byte _Type;

        #endregion

    
    }

    #endregion

    #region StatisticConfig
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName = "Lorralor.Assemble.Model.Database", Name = "StatisticConfig")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    [global::System.Serializable()]
    public class StatisticConfig : global::System.Data.Objects.DataClasses.EntityObject {
        #region Factory Method
        
        /// <summary>
        /// Create a new StatisticConfig object.
        /// </summary>
        /// <param name="controlSystemID">Initial value of the ControlSystemID property.</param>
        /// <param name="functionBlockID">Initial value of the FunctionBlockID property.</param>
        /// <param name="fBAddress">Initial value of the FBAddress property.</param>
        /// <param name="conId">Initial value of the ConId property.</param>
        /// <param name="sendToMf">Initial value of the SendToMf property.</param>
        public static StatisticConfig CreateStatisticConfig(global::System.Guid controlSystemID, global::System.Guid functionBlockID, global::System.Int16 fBAddress, global::System.Byte conId, global::System.Boolean sendToMf) {
            StatisticConfig statisticConfig = new StatisticConfig();
            statisticConfig.ControlSystemID = controlSystemID;
            statisticConfig.FunctionBlockID = functionBlockID;
            statisticConfig.FBAddress = fBAddress;
            statisticConfig.ConId = conId;
            statisticConfig.SendToMf = sendToMf;
            return statisticConfig;
        }

        #endregion

        #region Scalar Properties
        
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ControlSystemID {
            get {
                return _ControlSystemID;
            }
            set {
                if (_ControlSystemID != value) {
                    ReportPropertyChanging("ControlSystemID");
                    _ControlSystemID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ControlSystemID");
                }
            }
        }
        private global::System.Guid _ControlSystemID;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid FunctionBlockID {
            get {
                return _FunctionBlockID;
            }
            set {
                if (_FunctionBlockID != value) {
                    ReportPropertyChanging("FunctionBlockID");
                    _FunctionBlockID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FunctionBlockID");
                }
            }
        }
        private global::System.Guid _FunctionBlockID;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int16 FBAddress {
            get {
                return _FBAddress;
            }
            set {
                if (_FBAddress != value) {
                    ReportPropertyChanging("FBAddress");
                    _FBAddress = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FBAddress");
                }
            }
        }
        private global::System.Int16 _FBAddress;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte ConId {
            get {
                return _ConId;
            }
            set {
                if (_ConId != value) {
                    ReportPropertyChanging("ConId");
                    _ConId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ConId");
                }
            }
        }
        private global::System.Byte _ConId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> HistoryInterval {
            get {
                return _HistoryInterval;
            }
            set {
                ReportPropertyChanging("HistoryInterval");
                _HistoryInterval = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("HistoryInterval");
            }
        }
        private Nullable<global::System.Int32> _HistoryInterval;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> NewHistoryInterval {
            get {
                return _NewHistoryInterval;
            }
            set {
                ReportPropertyChanging("NewHistoryInterval");
                _NewHistoryInterval = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("NewHistoryInterval");
            }
        }
        private Nullable<global::System.Int32> _NewHistoryInterval;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastModified {
            get {
                return _LastModified;
            }
            set {
                ReportPropertyChanging("LastModified");
                _LastModified = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastModified");
            }
        }
        private Nullable<global::System.DateTime> _LastModified;
    
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean SendToMf {
            get {
                return _SendToMf;
            }
            set {
                ReportPropertyChanging("SendToMf");
                _SendToMf = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SendToMf");
            }
        }
        private global::System.Boolean _SendToMf;

        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_StatisticConfig_FunctionBlock", "FunctionBlock")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public FunctionBlock FunctionBlock {
            get {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_StatisticConfig_FunctionBlock", "FunctionBlock").Value;
            }
            set {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_StatisticConfig_FunctionBlock", "FunctionBlock").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<FunctionBlock> FunctionBlockReference {
            get {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_StatisticConfig_FunctionBlock", "FunctionBlock");
            }
            set {
                if ((value != null)) {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_StatisticConfig_FunctionBlock", "FunctionBlock", value);
                }
            }
        }

        #endregion

    
    }

    #endregion
    #endregion
    #region Complex Types
    #region SmartStoreAbo
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    public class SmartStoreAbo {
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public int Id {
            get;
            set;
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public int InitialOrderId {
            get;
            set;
        }
        
        public int CycleLength {
            get;
            set;
        }
        
        public int CyclePeriodId {
            get;
            set;
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public global::System.DateTime StartDateUtc {
            get;
            set;
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public int Payments {
            get;
            set;
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public string AttributeDescription {
            get;
            set;
        }

        #endregion

    
    }

    #endregion
    #endregion
}
