using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Articles;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Serializer;
using Lorralor.Core.Encryption;

namespace Lorralor.Assemble.ViewModel.Connect
{
    /// <summary>
    /// The designer's project: the running schema (SchemaMfc) with the designer's block tree
    /// (FunctionBlockRss), the view models of its modules and interfaces, and the project data the
    /// designer keeps (site, network, customer service, statistics, images, options). The other
    /// parts of this class save it (Schema.Serialize.cs), convert it between file versions
    /// (SchemaRss.6/.7) and report on it.
    /// </summary>
    public partial class SchemaRss
    {
        /// <summary>
        /// The module an unassigned port belongs to (ModulTypes.Unassigned has this fixed ID).
        /// </summary>
        public const ulong NoModuleId = 6553565535;

        private readonly object aef = new object();
        private readonly object lockModules = new object();
        private byte aeg = 36;
        private string aeh = string.Empty;

        /// <summary>
        /// Set while the blocks keep the compatibility their version steps gave them
        /// (SetSerializeCompatiblity then leaves the function block as it is).
        /// </summary>
        private bool aei;

        private string fileName = string.Empty;
        private SchemaTypes schemaType = SchemaTypes.ControlSystem;
        private byte[] mainColor = { 0xFF, 0xFF, 0xFF };

        public Dictionary<ulong, ModulBase> ModulesRss = new Dictionary<ulong, ModulBase>();
        public List<CommunicationInterfaceRSS> InterfacesRss = new List<CommunicationInterfaceRSS>();
        public List<ModulBase> TempCompatibilityAddModulesListForDynamicPins = new List<ModulBase>();
        public List<ModulBase> TempCompatibilityRemoveModulesListForDynamicPins = new List<ModulBase>();
        public Dictionary<string, string> Images = new Dictionary<string, string>();
        public Dictionary<string, string> VectorGraphics = new Dictionary<string, string>();
        public Dictionary<string, Peripherie> Peripherie = new Dictionary<string, Peripherie>();
        public List<StatisticUserView> StatisticViews = new List<StatisticUserView>();
        public List<Option> Options = new List<Option>();

        public event RssEventHandler ModulAdded;
        public event RssEventHandler ModulRemoved;

        /// <summary>
        /// A new, empty project as the designer's "new" makes it: one root block and the module
        /// that takes the ports no module has.
        /// </summary>
        public SchemaRss()
            : base(new PortFactoryMfc())
        {
            base.FunctionBlock.Dispose();
            base.FunctionBlock = new FunctionBlockRss(this);
            Created = DateTime.Now;
            NoModule = new UnassignedModul(this);
            AddModul(NoModule);
        }

        public new FunctionBlockRss FunctionBlock
        {
            get { return (FunctionBlockRss)base.FunctionBlock; }
            set { base.FunctionBlock = value; }
        }

        public UnassignedModul NoModule { get; set; }

        public bool IsDisposing { get; private set; }

        #region Project data

        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value ?? string.Empty;
                OnPropertyChanged("FileName");
                OnPropertyChanged("DisplayName");
            }
        }

        public SchemaTypes SchemaType
        {
            get { return schemaType; }
            set
            {
                schemaType = value;
                OnPropertyChanged("SchemaType");
            }
        }

        /// <summary>
        /// The block name, or the file name for a project whose block has none.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (FunctionBlock != null && !string.IsNullOrEmpty(FunctionBlock.Name))
                    return FunctionBlock.Name;
                return Path.GetFileNameWithoutExtension(fileName);
            }
        }

        public string Description
        {
            get { return FunctionBlock.Description; }
            set { FunctionBlock.Description = value; }
        }

        public ControllerTypes Controller { get; set; } = ControllerTypes.TorvonixController;
        public HWSeries HWSerie { get; set; }
        public DateTime Created { get; set; }
        public DateTime ControlSystemExportDate { get; set; }
        public DateTime WebExportDate { get; set; }
        public string CustomerId { get; set; }
        public string MacAddress { get; set; }
        public string ExpertPassword { get; set; }
        public string NormalPassword { get; set; }
        public string ProtectionPassword { get; set; }
        public string Street { get; set; }
        public string Plz { get; set; }
        public string Ort { get; set; }
        public string Country { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public string Group { get; set; }
        public string Tags { get; set; }
        public string DescriptionImage { get; set; }
        public double PriceInEuro { get; set; }
        public StatisticModes StatisticMode { get; set; }

        /// <summary>
        /// Minutes between two statistic records.
        /// </summary>
        public uint StatisticInterval { get; set; } = 10;

        /// <summary>
        /// The colour of the project's visualization, held as its red, green and blue bytes
        /// (MainColorRgb), so a project also loads and saves where WPF is missing.
        /// </summary>
        public Color MainColor
        {
            get { return Color.FromRgb(mainColor[0], mainColor[1], mainColor[2]); }
            set { mainColor = new[] { value.R, value.G, value.B }; }
        }

        public byte[] MainColorRgb
        {
            get { return mainColor; }
            set { mainColor = value; }
        }

        #endregion

        #region Network and customer service

        /// <summary>
        /// The controller on the test network (ControlSystemIP) or, with UseLiveNetwork, on the
        /// network it is installed in (LanIP).
        /// </summary>
        public string ControlSystemIP { get; set; }
        public int ControlSystemPort { get; set; } = 50000;
        public string LanIP { get; set; }
        public string WanIP { get; set; }
        public string Gateway { get; set; }
        public string Subnet { get; set; }
        public string Dyndns { get; set; }
        public string PortForwarding { get; set; }
        public bool UseLiveNetwork { get; set; }
        public bool UseTestNetwork { get; set; } = true;

        /// <summary>
        /// The customer service the project is uploaded to: the default one (CustomerServiceUrl,
        /// the customer's ID) or, with UseCustomWebserver, the project's own server and account
        /// (the password kept encrypted).
        /// </summary>
        public string CustomerServiceUrl { get; set; }
        public string CustomServerHostname { get; set; }
        public string CustomUserName { get; set; }
        public string CustomUserPassword { get; set; }
        public bool UseCustomWebserver { get; set; }
        public bool UseDefaultWebserver { get; set; } = true;
        public string ServerId { get; set; }

        public string ActiveIP
        {
            get { return UseLiveNetwork ? LanIP : ControlSystemIP; }
        }

        public string ActiveCustomerServiceUrl
        {
            get
            {
                if (UseCustomWebserver)
                    return CustomServerHostname;
                return string.IsNullOrEmpty(CustomerServiceUrl) ? Const.VelvodorServiceUrl : CustomerServiceUrl;
            }
        }

        public string ActiveCustomerServiceUser
        {
            get { return UseCustomWebserver ? CustomUserName : CustomerId; }
        }

        public string ActiveCustomerServicePassword
        {
            get { return UseCustomWebserver && !string.IsNullOrEmpty(CustomUserPassword) ? Encrypt.DecryptTripleDes(CustomUserPassword) : string.Empty; }
        }

        public string ActiveServerHostname
        {
            get
            {
                Uri uri;
                return Uri.TryCreate(ActiveCustomerServiceUrl, UriKind.Absolute, out uri) ? uri.Host : ActiveCustomerServiceUrl;
            }
        }

        public string ActiveConnection
        {
            get { return ActiveCustomerServiceUrl; }
        }

        #endregion

        #region Modules and interfaces

        /// <summary>
        /// The module view model with the given ID, or null.
        /// </summary>
        public new ModulBase FindModul(ulong id)
        {
            ModulBase modul;
            lock (aef)
                return ModulesRss.TryGetValue(id, out modul) ? modul : null;
        }

        /// <summary>
        /// Adds a module (and its model module) to the project. ModulesRss keeps the order of
        /// the model's modules, so their designer data is read back in the order it is written.
        /// </summary>
        public bool AddModul(ModulBase modul)
        {
            lock (aef)
            {
                if (ModulesRss.ContainsKey(modul.ID))
                    return false;
                base.AddModul(modul.ModulMfc);
                Dictionary<ulong, ModulBase> byId = new Dictionary<ulong, ModulBase>(ModulesRss);
                byId[modul.ID] = modul;
                ModulesRss.Clear();
                foreach (AnyModulMfc modulMfc in ModulesMfc.Values)
                {
                    ModulBase modulRss;
                    if (byId.TryGetValue(modulMfc.ID, out modulRss))
                        ModulesRss.Add(modulMfc.ID, modulRss);
                }
            }
            if (ModulAdded != null)
                ModulAdded(modul);
            return true;
        }

        /// <summary>
        /// Removes a module; its ports go to the unassigned module.
        /// </summary>
        public void RemoveModul(ModulBase modul)
        {
            if (modul == null)
                return;
            foreach (Ports.BasicPortBase port in modul.PortListRss.Values.ToArray())
            {
                if (NoModule != null && modul != NoModule)
                    port.SetModul(NoModule, NoModule.ModulMfc.GetNextMAddress());
                else
                    modul.RemovePort(port);
            }
            lock (aef)
                ModulesRss.Remove(modul.ID);
            base.RemoveModul(modul.ModulMfc);
            if (ModulRemoved != null)
                ModulRemoved(modul);
        }

        public bool HasInterface(CommunicationInterfaceTypes type)
        {
            return InterfacesRss.Any(i => i.ComInterface.Type == type);
        }

        /// <summary>
        /// Adds an interface of the given type (with the next free ID) to the project.
        /// </summary>
        public CommunicationInterfaceRSS AddInterface(CommunicationInterfaceTypes type)
        {
            CommunicationInterface comInterface = new CommunicationInterface(this);
            comInterface.Type = type;
            NextInterfaceId = (ushort)(comInterface.ID + 1);
            Interfaces.Add(comInterface);
            CommunicationInterfaceRSS interfaceRss = new CommunicationInterfaceRSS(comInterface);
            InterfacesRss.Add(interfaceRss);
            return interfaceRss;
        }

        /// <summary>
        /// Removes an interface with the modules on it.
        /// </summary>
        public void RemoveInterface(CommunicationInterfaceRSS interfaceRss)
        {
            foreach (ModulBase modul in GetModulesForInterface(interfaceRss.ComInterface.ID))
                RemoveModul(modul);
            InterfacesRss.Remove(interfaceRss);
            Interfaces.Remove(interfaceRss.ComInterface.ID);
            ComPorts.RemoveAll(c => c.ConnectInfo == interfaceRss.ComInterface);
            interfaceRss.ComInterface.Dispose();
        }

        /// <summary>
        /// Puts the driver of an interface into ComPorts, in place of the one it had.
        /// </summary>
        private void AddOrUpdateComPort(CommunicationInterfaceRSS interfaceRss)
        {
            ComPorts.RemoveAll(c => c.ConnectInfo == interfaceRss.ComInterface);
            IComPortMfc comPort = interfaceRss.ComInterface.ToComPort(SimulateInterfaces);
            if (comPort != null)
                ComPorts.Add(comPort);
        }

        /// <summary>
        /// Interfaces saved without a name get the name of their type (layout Oblerio).
        /// </summary>
        private void SetDefaultNaming()
        {
            foreach (CommunicationInterfaceRSS interfaceRss in InterfacesRss)
            {
                if (string.IsNullOrEmpty(interfaceRss.ComInterface.Name))
                    interfaceRss.ComInterface.Name = Globals.GetResourceValue("CommIF_" + interfaceRss.ComInterface.Type);
            }
        }

        /// <summary>
        /// Gives every interface a simulated driver, so the designer can show its modules
        /// before a controller is connected (layout Mec).
        /// </summary>
        private void CreateTempCommunicationPorts()
        {
            foreach (CommunicationInterfaceRSS interfaceRss in InterfacesRss)
            {
                ComPorts.RemoveAll(c => c.ConnectInfo == interfaceRss.ComInterface);
                IComPortMfc comPort = interfaceRss.ComInterface.ToComPort(true);
                if (comPort != null)
                    ComPorts.Add(comPort);
            }
        }

        #endregion

        #region Whole project

        /// <summary>
        /// The data points of the project: the ports of its modules (the licence limits them).
        /// </summary>
        public int GetDataPoints()
        {
            lock (aef)
                return ModulesRss.Values.Sum(m => m.PortListRss.Count);
        }

        /// <summary>
        /// Whether country is the one the project names (old files named it in another form).
        /// </summary>
        private bool IsCorrectTimeForCountry(RegionInfo country)
        {
            return !string.IsNullOrEmpty(Country) && (string.Equals(country.EnglishName, Country, StringComparison.OrdinalIgnoreCase)
                || string.Equals(country.TwoLetterISORegionName, Country, StringComparison.OrdinalIgnoreCase)
                || string.Equals(country.NativeName, Country, StringComparison.OrdinalIgnoreCase)
                || string.Equals(country.DisplayName, Country, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The project as the designer saves it.
        /// </summary>
        public byte[] ToSystemArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Serialize(new SerializeMfc(false), stream);
                return stream.ToArray();
            }
        }

        public byte[] ToSystemArrayZipped()
        {
            return ZipManager.Zip(ToSystemArray());
        }

        /// <summary>
        /// Loads a project saved by ToSystemArray into this (new) project.
        /// </summary>
        public void CreateFromArray(byte[] system)
        {
            using (MemoryStream stream = new MemoryStream(system))
                DeSerialize(new SerializeMfc(false), stream);
        }

        public void CreateFromArrayZipped(byte[] zippedSystem)
        {
            CreateFromArray(ZipManager.UnZip(zippedSystem));
        }

        /// <summary>
        /// The schema as a controller runs it (no designer data).
        /// </summary>
        public byte[] ToMFSystemArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Serialize(new SerializeMfc(true), stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A copy of the project (through its saved form).
        /// </summary>
        public SchemaRss Clone()
        {
            SchemaRss clone = new SchemaRss();
            clone.CreateFromArray(ToSystemArray());
            clone.FileName = FileName;
            return clone;
        }

        /// <summary>
        /// Copies a visualization item's port reference to the visualization's form and back.
        /// </summary>
        public static void ConvertObjectIdentification(ObjectIdentification target, Visualization.Objectidentification source)
        {
            target.ControlSystemGuid = source.ControlSystemGuid;
            target.FunctionBlockGuid = source.FunctionBlockGuid;
            target.FBAddress = source.FBAddress;
            target.DisplayName = source.DisplayName;
        }

        public static void ConvertObjectIdentification(Visualization.Objectidentification target, ObjectIdentification source)
        {
            target.ControlSystemGuid = source.ControlSystemGuid;
            target.FunctionBlockGuid = source.FunctionBlockGuid;
            target.FBAddress = source.FBAddress;
            target.DisplayName = source.DisplayName;
        }

        /// <summary>
        /// Releases the project: its modules and interfaces, then the schema.
        /// </summary>
        public new void Dispose()
        {
            IsDisposing = true;
            lock (aef)
            {
                foreach (ModulBase modul in ModulesRss.Values.ToArray())
                    modul.Dispose();
                ModulesRss.Clear();
            }
            InterfacesRss.Clear();
            base.Dispose();
        }

        #endregion
    }
}
