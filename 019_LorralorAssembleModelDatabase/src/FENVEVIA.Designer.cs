using System;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Lorralor.Assemble.Model.Database
{
    public class Entities : ObjectContext
    {
        public Entities() : base("name=Entities", "Entities")
        {
        }

        public Entities(string connectionString) : base(connectionString, "Entities")
        {
        }

        public Entities(EntityConnection connection) : base(connection, "Entities")
        {
        }

        public ObjectSet<ControlSystem> ControlSystem
        {
            get
            {
                if ((_ControlSystem == null))
                {
                    _ControlSystem = base.CreateObjectSet<ControlSystem>("ControlSystem");
                }
                return _ControlSystem;
            }
        }
        private ObjectSet<ControlSystem> _ControlSystem;

        public ObjectSet<FunctionBlock> FunctionBlock
        {
            get
            {
                if ((_FunctionBlock == null))
                {
                    _FunctionBlock = base.CreateObjectSet<FunctionBlock>("FunctionBlock");
                }
                return _FunctionBlock;
            }
        }
        private ObjectSet<FunctionBlock> _FunctionBlock;

        public ObjectSet<LiveData> LiveData
        {
            get
            {
                if ((_LiveData == null))
                {
                    _LiveData = base.CreateObjectSet<LiveData>("LiveData");
                }
                return _LiveData;
            }
        }
        private ObjectSet<LiveData> _LiveData;

        public ObjectSet<MessageDataHistory> MessageDataHistory
        {
            get
            {
                if ((_MessageDataHistory == null))
                {
                    _MessageDataHistory = base.CreateObjectSet<MessageDataHistory>("MessageDataHistory");
                }
                return _MessageDataHistory;
            }
        }
        private ObjectSet<MessageDataHistory> _MessageDataHistory;

        public ObjectSet<PortMessage> PortMessage
        {
            get
            {
                if ((_PortMessage == null))
                {
                    _PortMessage = base.CreateObjectSet<PortMessage>("PortMessage");
                }
                return _PortMessage;
            }
        }
        private ObjectSet<PortMessage> _PortMessage;

        public ObjectSet<StatisticConfig> StatisticConfig
        {
            get
            {
                if ((_StatisticConfig == null))
                {
                    _StatisticConfig = base.CreateObjectSet<StatisticConfig>("StatisticConfig");
                }
                return _StatisticConfig;
            }
        }
        private ObjectSet<StatisticConfig> _StatisticConfig;

        public ObjectSet<StatisticData> StatisticData
        {
            get
            {
                if ((_StatisticData == null))
                {
                    _StatisticData = base.CreateObjectSet<StatisticData>("StatisticData");
                }
                return _StatisticData;
            }
        }
        private ObjectSet<StatisticData> _StatisticData;

        public ObjectSet<StatisticUserViews> StatisticUserViews
        {
            get
            {
                if ((_StatisticUserViews == null))
                {
                    _StatisticUserViews = base.CreateObjectSet<StatisticUserViews>("StatisticUserViews");
                }
                return _StatisticUserViews;
            }
        }
        private ObjectSet<StatisticUserViews> _StatisticUserViews;

        public ObjectSet<User> User
        {
            get
            {
                if ((_User == null))
                {
                    _User = base.CreateObjectSet<User>("User");
                }
                return _User;
            }
        }
        private ObjectSet<User> _User;

        public ObjectSet<ControlSystemData> ControlSystemData
        {
            get
            {
                if ((_ControlSystemData == null))
                {
                    _ControlSystemData = base.CreateObjectSet<ControlSystemData>("ControlSystemData");
                }
                return _ControlSystemData;
            }
        }
        private ObjectSet<ControlSystemData> _ControlSystemData;

        public ObjectSet<Traffic> Traffic
        {
            get
            {
                if ((_Traffic == null))
                {
                    _Traffic = base.CreateObjectSet<Traffic>("Traffic");
                }
                return _Traffic;
            }
        }
        private ObjectSet<Traffic> _Traffic;

        public ObjectSet<ActionLog> ActionLog
        {
            get
            {
                if ((_ActionLog == null))
                {
                    _ActionLog = base.CreateObjectSet<ActionLog>("ActionLog");
                }
                return _ActionLog;
            }
        }
        private ObjectSet<ActionLog> _ActionLog;

        public ObjectSet<UserToMessageData> UserToMessageData
        {
            get
            {
                if ((_UserToMessageData == null))
                {
                    _UserToMessageData = base.CreateObjectSet<UserToMessageData>("UserToMessageData");
                }
                return _UserToMessageData;
            }
        }
        private ObjectSet<UserToMessageData> _UserToMessageData;

        public ObjectSet<StatisticExportQueue> StatisticExportQueue
        {
            get
            {
                if ((_StatisticExportQueue == null))
                {
                    _StatisticExportQueue = base.CreateObjectSet<StatisticExportQueue>("StatisticExportQueue");
                }
                return _StatisticExportQueue;
            }
        }
        private ObjectSet<StatisticExportQueue> _StatisticExportQueue;

        public ObjectSet<FileStorage> FileStorage
        {
            get
            {
                if ((_FileStorage == null))
                {
                    _FileStorage = base.CreateObjectSet<FileStorage>("FileStorage");
                }
                return _FileStorage;
            }
        }
        private ObjectSet<FileStorage> _FileStorage;

        public ObjectSet<NetPortConfig> NetPortConfig
        {
            get
            {
                if ((_NetPortConfig == null))
                {
                    _NetPortConfig = base.CreateObjectSet<NetPortConfig>("NetPortConfig");
                }
                return _NetPortConfig;
            }
        }
        private ObjectSet<NetPortConfig> _NetPortConfig;

        public ObjectSet<ContactData> ContactData
        {
            get
            {
                if ((_ContactData == null))
                {
                    _ContactData = base.CreateObjectSet<ContactData>("ContactData");
                }
                return _ContactData;
            }
        }
        private ObjectSet<ContactData> _ContactData;

        public ObjectSet<ContactPerson> ContactPerson
        {
            get
            {
                if ((_ContactPerson == null))
                {
                    _ContactPerson = base.CreateObjectSet<ContactPerson>("ContactPerson");
                }
                return _ContactPerson;
            }
        }
        private ObjectSet<ContactPerson> _ContactPerson;

        public ObjectSet<Customer> Customer
        {
            get
            {
                if ((_Customer == null))
                {
                    _Customer = base.CreateObjectSet<Customer>("Customer");
                }
                return _Customer;
            }
        }
        private ObjectSet<Customer> _Customer;

        public ObjectSet<RemoteDataConfig> RemoteDataConfig
        {
            get
            {
                if ((_RemoteDataConfig == null))
                {
                    _RemoteDataConfig = base.CreateObjectSet<RemoteDataConfig>("RemoteDataConfig");
                }
                return _RemoteDataConfig;
            }
        }
        private ObjectSet<RemoteDataConfig> _RemoteDataConfig;

        public ObjectSet<ControlSystemTask> ControlSystemTask
        {
            get
            {
                if ((_ControlSystemTask == null))
                {
                    _ControlSystemTask = base.CreateObjectSet<ControlSystemTask>("ControlSystemTask");
                }
                return _ControlSystemTask;
            }
        }
        private ObjectSet<ControlSystemTask> _ControlSystemTask;

        public ObjectSet<StatusMessage> StatusMessage
        {
            get
            {
                if ((_StatusMessage == null))
                {
                    _StatusMessage = base.CreateObjectSet<StatusMessage>("StatusMessage");
                }
                return _StatusMessage;
            }
        }
        private ObjectSet<StatusMessage> _StatusMessage;

        public ObjectSet<VisualizationBlocks> VisualizationBlocks
        {
            get
            {
                if ((_VisualizationBlocks == null))
                {
                    _VisualizationBlocks = base.CreateObjectSet<VisualizationBlocks>("VisualizationBlocks");
                }
                return _VisualizationBlocks;
            }
        }
        private ObjectSet<VisualizationBlocks> _VisualizationBlocks;

        public ObjectSet<Overview> Overview
        {
            get
            {
                if ((_Overview == null))
                {
                    _Overview = base.CreateObjectSet<Overview>("Overview");
                }
                return _Overview;
            }
        }
        private ObjectSet<Overview> _Overview;

        public ObjectSet<OverviewConfig> OverviewConfig
        {
            get
            {
                if ((_OverviewConfig == null))
                {
                    _OverviewConfig = base.CreateObjectSet<OverviewConfig>("OverviewConfig");
                }
                return _OverviewConfig;
            }
        }
        private ObjectSet<OverviewConfig> _OverviewConfig;

        public ObjectSet<UnknownSystem> UnknownSystem
        {
            get
            {
                if ((_UnknownSystem == null))
                {
                    _UnknownSystem = base.CreateObjectSet<UnknownSystem>("UnknownSystem");
                }
                return _UnknownSystem;
            }
        }
        private ObjectSet<UnknownSystem> _UnknownSystem;

        public ObjectSet<SystemInfo> SystemInfo
        {
            get
            {
                if ((_SystemInfo == null))
                {
                    _SystemInfo = base.CreateObjectSet<SystemInfo>("SystemInfo");
                }
                return _SystemInfo;
            }
        }
        private ObjectSet<SystemInfo> _SystemInfo;

        public ObjectSet<FirmwareUpdate> FirmwareUpdate
        {
            get
            {
                if ((_FirmwareUpdate == null))
                {
                    _FirmwareUpdate = base.CreateObjectSet<FirmwareUpdate>("FirmwareUpdate");
                }
                return _FirmwareUpdate;
            }
        }
        private ObjectSet<FirmwareUpdate> _FirmwareUpdate;

        public ObjectSet<Function> Function
        {
            get
            {
                if ((_Function == null))
                {
                    _Function = base.CreateObjectSet<Function>("Function");
                }
                return _Function;
            }
        }
        private ObjectSet<Function> _Function;

        public ObjectSet<Hardware> Hardware
        {
            get
            {
                if ((_Hardware == null))
                {
                    _Hardware = base.CreateObjectSet<Hardware>("Hardware");
                }
                return _Hardware;
            }
        }
        private ObjectSet<Hardware> _Hardware;

        public ObjectSet<Offer> Offer
        {
            get
            {
                if ((_Offer == null))
                {
                    _Offer = base.CreateObjectSet<Offer>("Offer");
                }
                return _Offer;
            }
        }
        private ObjectSet<Offer> _Offer;

        public ObjectSet<Template> Template
        {
            get
            {
                if ((_Template == null))
                {
                    _Template = base.CreateObjectSet<Template>("Template");
                }
                return _Template;
            }
        }
        private ObjectSet<Template> _Template;

        public ObjectSet<TemplateFile> TemplateFile
        {
            get
            {
                if ((_TemplateFile == null))
                {
                    _TemplateFile = base.CreateObjectSet<TemplateFile>("TemplateFile");
                }
                return _TemplateFile;
            }
        }
        private ObjectSet<TemplateFile> _TemplateFile;

        public ObjectSet<TemplateFunction> TemplateFunction
        {
            get
            {
                if ((_TemplateFunction == null))
                {
                    _TemplateFunction = base.CreateObjectSet<TemplateFunction>("TemplateFunction");
                }
                return _TemplateFunction;
            }
        }
        private ObjectSet<TemplateFunction> _TemplateFunction;

        public ObjectSet<TemplateHardware> TemplateHardware
        {
            get
            {
                if ((_TemplateHardware == null))
                {
                    _TemplateHardware = base.CreateObjectSet<TemplateHardware>("TemplateHardware");
                }
                return _TemplateHardware;
            }
        }
        private ObjectSet<TemplateHardware> _TemplateHardware;

        public ObjectSet<ControlSystemToTemplate> ControlSystemToTemplate
        {
            get
            {
                if ((_ControlSystemToTemplate == null))
                {
                    _ControlSystemToTemplate = base.CreateObjectSet<ControlSystemToTemplate>("ControlSystemToTemplate");
                }
                return _ControlSystemToTemplate;
            }
        }
        private ObjectSet<ControlSystemToTemplate> _ControlSystemToTemplate;

        public ObjectSet<CustomDesign> CustomDesign
        {
            get
            {
                if ((_CustomDesign == null))
                {
                    _CustomDesign = base.CreateObjectSet<CustomDesign>("CustomDesign");
                }
                return _CustomDesign;
            }
        }
        private ObjectSet<CustomDesign> _CustomDesign;

        public ObjectSet<XNetPortConfigs> XNetPortConfigs
        {
            get
            {
                if ((_XNetPortConfigs == null))
                {
                    _XNetPortConfigs = base.CreateObjectSet<XNetPortConfigs>("XNetPortConfigs");
                }
                return _XNetPortConfigs;
            }
        }
        private ObjectSet<XNetPortConfigs> _XNetPortConfigs;

        public void AddToControlSystem(ControlSystem controlSystem)
        {
            base.AddObject("ControlSystem", controlSystem);
        }

        public void AddToFunctionBlock(FunctionBlock functionBlock)
        {
            base.AddObject("FunctionBlock", functionBlock);
        }

        public void AddToLiveData(LiveData liveData)
        {
            base.AddObject("LiveData", liveData);
        }

        public void AddToMessageDataHistory(MessageDataHistory messageDataHistory)
        {
            base.AddObject("MessageDataHistory", messageDataHistory);
        }

        public void AddToPortMessage(PortMessage portMessage)
        {
            base.AddObject("PortMessage", portMessage);
        }

        public void AddToStatisticConfig(StatisticConfig statisticConfig)
        {
            base.AddObject("StatisticConfig", statisticConfig);
        }

        public void AddToStatisticData(StatisticData statisticData)
        {
            base.AddObject("StatisticData", statisticData);
        }

        public void AddToStatisticUserViews(StatisticUserViews statisticUserViews)
        {
            base.AddObject("StatisticUserViews", statisticUserViews);
        }

        public void AddToUser(User user)
        {
            base.AddObject("User", user);
        }

        public void AddToControlSystemData(ControlSystemData controlSystemData)
        {
            base.AddObject("ControlSystemData", controlSystemData);
        }

        public void AddToTraffic(Traffic traffic)
        {
            base.AddObject("Traffic", traffic);
        }

        public void AddToActionLog(ActionLog actionLog)
        {
            base.AddObject("ActionLog", actionLog);
        }

        public void AddToUserToMessageData(UserToMessageData userToMessageData)
        {
            base.AddObject("UserToMessageData", userToMessageData);
        }

        public void AddToStatisticExportQueue(StatisticExportQueue statisticExportQueue)
        {
            base.AddObject("StatisticExportQueue", statisticExportQueue);
        }

        public void AddToFileStorage(FileStorage fileStorage)
        {
            base.AddObject("FileStorage", fileStorage);
        }

        public void AddToNetPortConfig(NetPortConfig netPortConfig)
        {
            base.AddObject("NetPortConfig", netPortConfig);
        }

        public void AddToContactData(ContactData contactData)
        {
            base.AddObject("ContactData", contactData);
        }

        public void AddToContactPerson(ContactPerson contactPerson)
        {
            base.AddObject("ContactPerson", contactPerson);
        }

        public void AddToCustomer(Customer customer)
        {
            base.AddObject("Customer", customer);
        }

        public void AddToRemoteDataConfig(RemoteDataConfig remoteDataConfig)
        {
            base.AddObject("RemoteDataConfig", remoteDataConfig);
        }

        public void AddToControlSystemTask(ControlSystemTask controlSystemTask)
        {
            base.AddObject("ControlSystemTask", controlSystemTask);
        }

        public void AddToStatusMessage(StatusMessage statusMessage)
        {
            base.AddObject("StatusMessage", statusMessage);
        }

        public void AddToVisualizationBlocks(VisualizationBlocks visualizationBlocks)
        {
            base.AddObject("VisualizationBlocks", visualizationBlocks);
        }

        public void AddToOverview(Overview overview)
        {
            base.AddObject("Overview", overview);
        }

        public void AddToOverviewConfig(OverviewConfig overviewConfig)
        {
            base.AddObject("OverviewConfig", overviewConfig);
        }

        public void AddToUnknownSystem(UnknownSystem unknownSystem)
        {
            base.AddObject("UnknownSystem", unknownSystem);
        }

        public void AddToSystemInfo(SystemInfo systemInfo)
        {
            base.AddObject("SystemInfo", systemInfo);
        }

        public void AddToFirmwareUpdate(FirmwareUpdate firmwareUpdate)
        {
            base.AddObject("FirmwareUpdate", firmwareUpdate);
        }

        public void AddToFunction(Function function)
        {
            base.AddObject("Function", function);
        }

        public void AddToHardware(Hardware hardware)
        {
            base.AddObject("Hardware", hardware);
        }

        public void AddToOffer(Offer offer)
        {
            base.AddObject("Offer", offer);
        }

        public void AddToTemplate(Template template)
        {
            base.AddObject("Template", template);
        }

        public void AddToTemplateFile(TemplateFile templateFile)
        {
            base.AddObject("TemplateFile", templateFile);
        }

        public void AddToTemplateFunction(TemplateFunction templateFunction)
        {
            base.AddObject("TemplateFunction", templateFunction);
        }

        public void AddToTemplateHardware(TemplateHardware templateHardware)
        {
            base.AddObject("TemplateHardware", templateHardware);
        }

        public void AddToControlSystemToTemplate(ControlSystemToTemplate controlSystemToTemplate)
        {
            base.AddObject("ControlSystemToTemplate", controlSystemToTemplate);
        }

        public void AddToCustomDesign(CustomDesign customDesign)
        {
            base.AddObject("CustomDesign", customDesign);
        }

        public void AddToXNetPortConfigs(XNetPortConfigs xNetPortConfigs)
        {
            base.AddObject("XNetPortConfigs", xNetPortConfigs);
        }

        public ObjectResult<ControlSystem> UpdateOnlineDate(Nullable<System.DateTime> currentDate, Nullable<Guid> controlSystemId)
        {
            ObjectParameter currentDateParameter;
            if ((currentDate.HasValue == true))
            {
                currentDateParameter = new ObjectParameter("CurrentDate", currentDate);
            }
            else
            {
                currentDateParameter = new ObjectParameter("CurrentDate", typeof(System.DateTime));
            }
            ObjectParameter controlSystemIdParameter;
            if ((controlSystemId.HasValue == true))
            {
                controlSystemIdParameter = new ObjectParameter("ControlSystemId", controlSystemId);
            }
            else
            {
                controlSystemIdParameter = new ObjectParameter("ControlSystemId", typeof(Guid));
            }
            return base.ExecuteFunction<ControlSystem>("UpdateOnlineDate", currentDateParameter, controlSystemIdParameter);
        }

        public ObjectResult<ControlSystem> UpdateOnlineDate(Nullable<System.DateTime> currentDate, Nullable<Guid> controlSystemId, MergeOption mergeOption)
        {
            ObjectParameter currentDateParameter;
            if ((currentDate.HasValue == true))
            {
                currentDateParameter = new ObjectParameter("CurrentDate", currentDate);
            }
            else
            {
                currentDateParameter = new ObjectParameter("CurrentDate", typeof(System.DateTime));
            }
            ObjectParameter controlSystemIdParameter;
            if ((controlSystemId.HasValue == true))
            {
                controlSystemIdParameter = new ObjectParameter("ControlSystemId", controlSystemId);
            }
            else
            {
                controlSystemIdParameter = new ObjectParameter("ControlSystemId", typeof(Guid));
            }
            return base.ExecuteFunction<ControlSystem>("UpdateOnlineDate", mergeOption, currentDateParameter, controlSystemIdParameter);
        }
    }
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="Lorralor.Assemble.Model.Database", Name="FileStorage")]
    public class FileStorage : EntityObject
    {
        public static FileStorage CreateFileStorage(Guid fileStorageID, string name, string type, byte[] data, System.DateTime creationDate)
        {
            return new FileStorage() {FileStorageID=fileStorageID, Name=name, Type=type, Data=data, CreationDate=creationDate};
        }

        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public Guid FileStorageID
        {
            get
            {
                return _FileStorageID;
            }
            set
            {
                if ((_FileStorageID != value))
                {
                    ReportPropertyChanging("FileStorageID");
                    _FileStorageID = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FileStorageID");
                }
            }
        }
        private Guid _FileStorageID;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
            }
        }
        private string _Name;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Type
        {
            get
            {
                return _Type;
            }
            set
            {
                ReportPropertyChanging("Type");
                _Type = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Type");
            }
        }
        private string _Type;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public byte[] Data
        {
            get
            {
                return StructuralObject.GetValidValue(_Data);
            }
            set
            {
                ReportPropertyChanging("Data");
                _Data = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Data");
            }
        }
        private byte[] _Data;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public System.DateTime CreationDate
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
        private System.DateTime _CreationDate;
    }
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="Lorralor.Assemble.Model.Database", Name="FirmwareUpdate")]
    public class FirmwareUpdate : EntityObject
    {
        public static FirmwareUpdate CreateFirmwareUpdate(Guid firmwareUpdateID, byte type, string version, bool available)
        {
            return new FirmwareUpdate() {FirmwareUpdateID=firmwareUpdateID, Type=type, Version=version, Available=available};
        }

        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public Guid FirmwareUpdateID
        {
            get
            {
                return _FirmwareUpdateID;
            }
            set
            {
                if ((_FirmwareUpdateID != value))
                {
                    ReportPropertyChanging("FirmwareUpdateID");
                    _FirmwareUpdateID = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FirmwareUpdateID");
                }
            }
        }
        private Guid _FirmwareUpdateID;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public byte Type
        {
            get
            {
                return _Type;
            }
            set
            {
                ReportPropertyChanging("Type");
                _Type = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Type");
            }
        }
        private byte _Type;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Version
        {
            get
            {
                return _Version;
            }
            set
            {
                ReportPropertyChanging("Version");
                _Version = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Version");
            }
        }
        private string _Version;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string Info
        {
            get
            {
                return _Info;
            }
            set
            {
                ReportPropertyChanging("Info");
                _Info = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Info");
            }
        }
        private string _Info;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool Available
        {
            get
            {
                return _Available;
            }
            set
            {
                ReportPropertyChanging("Available");
                _Available = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Available");
            }
        }
        private bool _Available;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public byte[] Data
        {
            get
            {
                return StructuralObject.GetValidValue(_Data);
            }
            set
            {
                ReportPropertyChanging("Data");
                _Data = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Data");
            }
        }
        private byte[] _Data;
    }
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="Lorralor.Assemble.Model.Database", Name="Function")]
    public class Function : EntityObject
    {
        public static Function CreateFunction(Guid functionID, string name)
        {
            return new Function() {FunctionID=functionID, Name=name};
        }

        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public Guid FunctionID
        {
            get
            {
                return _FunctionID;
            }
            set
            {
                if ((_FunctionID != value))
                {
                    ReportPropertyChanging("FunctionID");
                    _FunctionID = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FunctionID");
                }
            }
        }
        private Guid _FunctionID;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<Guid> ParentID
        {
            get
            {
                return _ParentID;
            }
            set
            {
                ReportPropertyChanging("ParentID");
                _ParentID = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ParentID");
            }
        }
        private Nullable<Guid> _ParentID;

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
            }
        }
        private string _Name;
    }
}
