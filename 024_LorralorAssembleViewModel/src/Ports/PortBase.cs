using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.ViewModel.Ports
{
    /// <summary>
    /// The designer's view of a model port (PortMfc): its name and types as the designer shows
    /// them, the designer data saved after the model (option flags, Zallavo settings), and the
    /// hooks through which a port adds or strips the features of a release when its project is
    /// converted to another version (AddFeatures/RemoveFeatures, called by FunctionBlockRss).
    /// A port registers itself with its block's PortListRss.
    /// </summary>
    public abstract class PortBase : INotifyPropertyChanged, IDisposable, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        private PortBaseMfc portMfc;
        private string resourceName = string.Empty;
        private uint optionFlag;
        private uint optionFlagMandatory;
        private string zallavoConnectorsSettings = string.Empty;

        /// <summary>
        /// Set by a version hook that changed the port's types or connectors; FeaturesChanged is
        /// raised once the step is done.
        /// </summary>
        protected bool _featuresChanged;

        public Dictionary<byte, string> DesignerTypes = new Dictionary<byte, string>();
        public Dictionary<byte, string> PortModes = new Dictionary<byte, string>();

        /// <summary>
        /// The types the port offers in a running schema; a port may offer fewer than in the designer.
        /// </summary>
        public Dictionary<byte, string> SchemaPortTypes = new Dictionary<byte, string>();

        /// <summary>
        /// Properties the property grid leaves out for the port's current type.
        /// </summary>
        public List<string> ExcludedProperties = new List<string>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event RssEventHandler CustomNameChanged;
        public event RssEventHandler CurrentTypeChanged;
        public event RssEventHandler FeaturesChanged;
        public event RssEventHandler OptionsFlagChanged;

        protected PortBase(PortBaseMfc mfcPort)
        {
            PortMfc = mfcPort;
            FunctionBlockRss fb = FunctionBlock;
            if (fb != null)
                fb.AddPortRss(this);
        }

        public PortBaseMfc PortMfc
        {
            get { return portMfc; }
            set
            {
                if (portMfc != null)
                    portMfc.ConfigChanged -= PortMfc_ConfigChanged;
                portMfc = value;
                if (portMfc != null)
                    portMfc.ConfigChanged += PortMfc_ConfigChanged;
            }
        }

        private void PortMfc_ConfigChanged(object sender)
        {
            if (CurrentTypeChanged != null)
                CurrentTypeChanged(this);
            OnPropertyChanged("DisplayPortNameFB");
        }

        /// <summary>
        /// The designer block the port belongs to (null for a port on a module only).
        /// </summary>
        public FunctionBlockRss FunctionBlock
        {
            get { return portMfc != null ? portMfc.FunctionBlock as FunctionBlockRss : null; }
        }

        /// <summary>
        /// The key of the port's texts: "Logic.ResourceName.*".
        /// </summary>
        public string ResourceName
        {
            get { return resourceName; }
            set { resourceName = value ?? string.Empty; }
        }

        public bool CanUseOnVisualization { get; set; }
        public bool HideConnectorCount { get; set; }
        public bool RefreshAtConfigChange { get; set; }
        public bool HasTypeDependendDisplayImage { get; set; } = true;

        /// <summary>
        /// The name the user gave the port (kept in the model port).
        /// </summary>
        public string CustomName
        {
            get { return portMfc.Name; }
            set
            {
                if (portMfc.Name == value)
                    return;
                portMfc.Name = value;
                if (CustomNameChanged != null)
                    CustomNameChanged(this);
                OnPropertyChanged("CustomName");
                OnPropertyChanged("DisplayCustomPortNameFB");
            }
        }

        public PortConnector Current
        {
            get { return portMfc.Current; }
        }

        public byte CurrentPortMode
        {
            get { return portMfc.GetCurrentPortMode(); }
            set
            {
                portMfc.SetCurrentPortMode(value);
                OnPropertyChanged("CurrentPortMode");
            }
        }

        public bool FreigabeExt
        {
            get { return portMfc.FreigabeExt; }
            set
            {
                portMfc.FreigabeExt = value;
                OnPropertyChanged("FreigabeExt");
            }
        }

        public ushort ConnectorCount
        {
            get { return portMfc.ConnectorCount; }
            set
            {
                portMfc.ConnectorCount = value;
                OnPropertyChanged("ConnectorCount");
            }
        }

        public uint GetValueInterval
        {
            get { return portMfc.GetValueInterval; }
            set
            {
                portMfc.GetValueInterval = value;
                OnPropertyChanged("GetValueInterval");
            }
        }

        public double GetValueIntervalHours
        {
            get { return GetValueInterval / 3600d; }
        }

        public bool IsUsedOnVisualization
        {
            get { return portMfc.IsUsedOnVisualization; }
            set
            {
                portMfc.IsUsedOnVisualization = value;
                OnPropertyChanged("IsUsedOnVisualization");
            }
        }

        /// <summary>
        /// Whether the port's value may be changed from outside (visualization, online server).
        /// </summary>
        public bool IsExternChangeable
        {
            get { return Current != null && Current.IsExternChangeable; }
            set
            {
                if (Current != null)
                    Current.IsExternChangeable = value;
                OnPropertyChanged("IsExternChangeable");
            }
        }

        /// <summary>
        /// The options (bit n-1 for option id n) the port belongs to, and those it needs.
        /// </summary>
        public uint OptionFlag
        {
            get { return optionFlag; }
            set
            {
                optionFlag = value;
                if (OptionsFlagChanged != null)
                    OptionsFlagChanged(this);
            }
        }

        public uint OptionFlagMandatory
        {
            get { return optionFlagMandatory; }
            set
            {
                optionFlagMandatory = value;
                if (OptionsFlagChanged != null)
                    OptionsFlagChanged(this);
            }
        }

        /// <summary>
        /// The ids of the connectors the configurator may change, joined by Globals.Separator.
        /// </summary>
        public string ZallavoConnectorsSettings
        {
            get { return zallavoConnectorsSettings; }
            set { zallavoConnectorsSettings = value ?? string.Empty; }
        }

        #region Names and labels

        protected string GetResourcePortsValue(string key)
        {
            return Globals.GetResourceValue(key);
        }

        /// <summary>
        /// "Port type [current type] {0}", the place holder taking the port's address.
        /// </summary>
        protected string GetPortNameFormat(string strPortTypeName)
        {
            string name = Globals.GetResourceValue("Logic." + ResourceName + ".Name");
            if (!string.IsNullOrEmpty(strPortTypeName))
                name += " " + strPortTypeName;
            return name + " {0}";
        }

        public virtual string DisplayPortNameFB
        {
            get { return string.Format(GetPortNameFormat(GetCurrentTypeName()), portMfc.FBAddress); }
        }

        public string DisplayCustomPortNameFB
        {
            get { return string.IsNullOrEmpty(CustomName) ? DisplayPortNameFB : CustomName; }
        }

        public string ValueString
        {
            get { return Current != null ? Current.Value.ToString() : string.Empty; }
        }

        public string PinValueString
        {
            get { return Current != null ? Current.PinValue.ToString() : string.Empty; }
        }

        public virtual string DisplayNameValueFB
        {
            get { return Current == null ? DisplayCustomPortNameFB : DisplayCustomPortNameFB + " -> " + ValueString; }
        }

        /// <summary>
        /// The name of the port's current type (its entry in DesignerTypes).
        /// </summary>
        public virtual string GetCurrentTypeName()
        {
            string name;
            return DesignerTypes.TryGetValue(portMfc.ConfigType, out name) ? name : string.Empty;
        }

        public virtual string GetConnectorLabel(byte iConID)
        {
            return Globals.GetConnectorLabel(ResourceName, iConID);
        }

        /// <summary>
        /// The connector a visualization item shows when it is given the port.
        /// </summary>
        public virtual byte GetDefaultConnectorId()
        {
            return Current != null ? Current.ConID : (byte)0;
        }

        public virtual string GetDefaultConnectorFormat()
        {
            return "{0}";
        }

        /// <summary>
        /// The port's editor panel (a PortControl), as object, so the port also loads where WPF is
        /// missing.
        /// </summary>
        public virtual object GetPortControl()
        {
            return new PortControl(this);
        }

        public void RefreshName()
        {
            OnPropertyChanged("DisplayPortNameFB");
            OnPropertyChanged("DisplayCustomPortNameFB");
        }

        #endregion

        protected void AddDesignerType(byte id, string name)
        {
            DesignerTypes[id] = name;
        }

        protected void AddSchemaType(byte id, string name)
        {
            SchemaPortTypes[id] = name;
        }

        public PortConnector FindConnector(ushort conId)
        {
            return portMfc.FindConnector(conId);
        }

        public bool TimedGetValue()
        {
            return portMfc.TimedGetValue();
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        #region Version hooks

        // Each pair adds (from, to) or strips (from) the features one release gave the port;
        // AddFeatures/RemoveFeatures call the pairs of a release (SerializeVersion names the
        // release of each).
        internal virtual void DowngradeToInitialVersion(SerializeVersion from, SerializeVersion to) { }
        internal virtual void DowngradeToInitialVersion(SerializeVersion from) { }
        internal virtual void Downgrade(SerializeVersion from, SerializeVersion to) { }
        internal virtual void Downgrade(SerializeVersion from) { }
        internal virtual void __n1627180e598ee80cee44b2e9(SerializeVersion from, SerializeVersion to) { }
        internal virtual void __n1627180e598ee80cee44b2e9(SerializeVersion from) { }
        internal virtual void DowngradeToWeekendCalendar(SerializeVersion from, SerializeVersion to) { }
        internal virtual void DowngradeToWeekendCalendar(SerializeVersion from) { }
        internal virtual void SetPortCompatibility(SerializeVersion from, SerializeVersion to) { }
        internal virtual void SetPortCompatibility(SerializeVersion from) { }
        internal virtual void DowngradeToPortComfortImprovement(SerializeVersion from, SerializeVersion to) { }
        internal virtual void DowngradeToPortComfortImprovement(SerializeVersion from) { }
        internal virtual void onSchemaRefreshPreExecuted(SerializeVersion from, SerializeVersion to) { }
        internal virtual void onSchemaRefreshPostExecuted(SerializeVersion from) { }
        internal virtual void DowngradeParameterRequest(SerializeVersion from, SerializeVersion to) { }
        internal virtual void DowngradeParameterRequest(SerializeVersion from) { }
        internal virtual void onSchemaRefreshPreExecuted_8And16(SerializeVersion from, SerializeVersion to) { }
        internal virtual void onSchemaRefreshPostExecuted_8And16(SerializeVersion from) { }
        internal virtual void UpdateSerializeFrom2To3(SerializeVersion from, SerializeVersion to) { }
        internal virtual void DowngradeSerializeTo3(SerializeVersion from) { }
        internal virtual void DowngradeShrt501(SerializeVersion from, SerializeVersion to) { }
        internal virtual void DowngradeShrt501(SerializeVersion from) { }
        internal virtual void ConvertTo(SerializeVersion from, SerializeVersion to) { }
        internal virtual void AdjustToFrom(SerializeVersion from) { }
        internal virtual void DowngradeOwmAutoReset(SerializeVersion from, SerializeVersion to) { }
        internal virtual void DowngradeOwmAutoReset(SerializeVersion from) { }
        internal virtual void DowngradeToEncyptedSidplestatusSupport(SerializeVersion from, SerializeVersion to) { }
        internal virtual void DowngradeToEncyptedSidplestatusSupport(SerializeVersion from) { }
        internal virtual void UpdateSerializeFrom3To4(SerializeVersion from, SerializeVersion to) { }
        internal virtual void DowngradeSerializeTo4(SerializeVersion from) { }
        internal virtual void Update_64_CL(SerializeVersion from, SerializeVersion to) { }
        internal virtual void Update_64_CL(SerializeVersion from) { }
        internal virtual void __nae6b0396b85568d2831d8dcc(SerializeVersion from, SerializeVersion to) { }
        internal virtual void __nae6b0396b85568d2831d8dcc(SerializeVersion from) { }
        internal virtual void AfterMFCSmallAddress(SerializeVersion from, SerializeVersion to) { }
        internal virtual void AfterMFCCreated(SerializeVersion from) { }
        internal virtual void UpdateSerializationVersion(SerializeVersion from, SerializeVersion to) { }
        internal virtual void UpdateSerializationVersion(SerializeVersion from) { }
        internal virtual void UpdateSerializeFrom4To5(SerializeVersion from, SerializeVersion to) { }
        internal virtual void DowngradeSerializeTo5(SerializeVersion from) { }
        internal virtual void UpdateCognosCompatiblity(SerializeVersion from, SerializeVersion to) { }
        internal virtual void UpdateCognosCompatiblity(SerializeVersion from) { }
        internal virtual void SetSerializeCompatiblity(SerializeVersion from, SerializeVersion to) { }
        internal virtual void SetSerializeCompatiblity(SerializeVersion from) { }
        internal virtual void onSchemaRefreshPreExecuted_Out(SerializeVersion from, SerializeVersion to) { }
        internal virtual void onSchemaRefreshPostExecuted_Out(SerializeVersion from) { }
        internal virtual void UpdateSerializeFrom5To6(SerializeVersion from, SerializeVersion to) { }
        internal virtual void DowngradeSerializeTo6(SerializeVersion from) { }
        internal virtual void OnBeforeVersionCompatibilityChange(SerializeVersion from, SerializeVersion to) { }
        internal virtual void OnAfterVersionCompatibilityChange(SerializeVersion from) { }
        internal virtual void CompatibilityReset(SerializeVersion from, SerializeVersion to) { }
        internal virtual void CompatibilityReset(SerializeVersion from) { }
        internal virtual void DowngradingFbVersion(SerializeVersion from, SerializeVersion to) { }
        internal virtual void DowngradingFbVersion(SerializeVersion from) { }
        internal virtual void UpgradingFbVersion(SerializeVersion from, SerializeVersion to) { }
        internal virtual void UpgradingFbVersion(SerializeVersion from) { }

        /// <summary>
        /// Gives the port the features of release when its project goes from one version to
        /// another that has them.
        /// </summary>
        internal void AddFeatures(SerializeVersion release, SerializeVersion from, SerializeVersion to)
        {
            if (release == SerializeVersion.InitialVersion) DowngradeToInitialVersion(from, to);
            if (release == SerializeVersion.ChooseTypeWithRightClick) { Downgrade(from, to); __n1627180e598ee80cee44b2e9(from, to); }
            if (release == SerializeVersion.WeekendCalendar) { DowngradeToWeekendCalendar(from, to); SetPortCompatibility(from, to); }
            if (release == SerializeVersion.PortComfortImprovement) { DowngradeToPortComfortImprovement(from, to); onSchemaRefreshPreExecuted(from, to); }
            if (release == SerializeVersion.ParameterRequestNeedsVisualization) { DowngradeParameterRequest(from, to); onSchemaRefreshPreExecuted_8And16(from, to); UpdateSerializeFrom2To3(from, to); }
            if (release == SerializeVersion.Shrt501) { DowngradeShrt501(from, to); ConvertTo(from, to); }
            if (release == SerializeVersion.OwmNeedsWhenAutoResetAfterPowerOn) DowngradeOwmAutoReset(from, to);
            if (release == SerializeVersion.EncyptedSidplestatusSupport) { DowngradeToEncyptedSidplestatusSupport(from, to); UpdateSerializeFrom3To4(from, to); }
            if (release == SerializeVersion.TestDrive) { Update_64_CL(from, to); __nae6b0396b85568d2831d8dcc(from, to); AfterMFCSmallAddress(from, to); }
            if (release == SerializeVersion.Version_VL_10) { UpdateSerializationVersion(from, to); UpdateSerializeFrom4To5(from, to); }
            if (release == SerializeVersion.CognosLvl1) UpdateCognosCompatiblity(from, to);
            if (release == SerializeVersion.ApacheLvl1) { SetSerializeCompatiblity(from, to); onSchemaRefreshPreExecuted_Out(from, to); UpdateSerializeFrom5To6(from, to); }
            if (release == SerializeVersion.CurrentGrp4) OnBeforeVersionCompatibilityChange(from, to);
            if (release == SerializeVersion.VIONIC_SCCP) { CompatibilityReset(from, to); DowngradingFbVersion(from, to); }
            if (release == SerializeVersion.CurrentVersion) UpgradingFbVersion(from, to);
            SignalFeaturesChanged();
        }

        /// <summary>
        /// Strips the features of release when the project goes back to a version before it.
        /// </summary>
        internal void RemoveFeatures(SerializeVersion release, SerializeVersion from)
        {
            if (release == SerializeVersion.InitialVersion) DowngradeToInitialVersion(from);
            if (release == SerializeVersion.ChooseTypeWithRightClick) { Downgrade(from); __n1627180e598ee80cee44b2e9(from); }
            if (release == SerializeVersion.WeekendCalendar) { DowngradeToWeekendCalendar(from); SetPortCompatibility(from); }
            if (release == SerializeVersion.PortComfortImprovement) { DowngradeToPortComfortImprovement(from); onSchemaRefreshPostExecuted(from); }
            if (release == SerializeVersion.ParameterRequestNeedsVisualization) { DowngradeParameterRequest(from); onSchemaRefreshPostExecuted_8And16(from); DowngradeSerializeTo3(from); }
            if (release == SerializeVersion.Shrt501) { DowngradeShrt501(from); AdjustToFrom(from); }
            if (release == SerializeVersion.OwmNeedsWhenAutoResetAfterPowerOn) DowngradeOwmAutoReset(from);
            if (release == SerializeVersion.EncyptedSidplestatusSupport) { DowngradeToEncyptedSidplestatusSupport(from); DowngradeSerializeTo4(from); }
            if (release == SerializeVersion.TestDrive) { Update_64_CL(from); __nae6b0396b85568d2831d8dcc(from); AfterMFCCreated(from); }
            if (release == SerializeVersion.Version_VL_10) { UpdateSerializationVersion(from); DowngradeSerializeTo5(from); }
            if (release == SerializeVersion.CognosLvl1) UpdateCognosCompatiblity(from);
            if (release == SerializeVersion.ApacheLvl1) { SetSerializeCompatiblity(from); onSchemaRefreshPostExecuted_Out(from); DowngradeSerializeTo6(from); }
            if (release == SerializeVersion.CurrentGrp4) OnAfterVersionCompatibilityChange(from);
            if (release == SerializeVersion.VIONIC_SCCP) { CompatibilityReset(from); DowngradingFbVersion(from); }
            if (release == SerializeVersion.CurrentVersion) UpgradingFbVersion(from);
            SignalFeaturesChanged();
        }

        private void SignalFeaturesChanged()
        {
            if (!_featuresChanged)
                return;
            _featuresChanged = false;
            if (FeaturesChanged != null)
                FeaturesChanged(this);
        }

        #endregion

        #region ISerializeMfc

        /// <summary>
        /// The designer data; the model port is saved with its block (FunctionBlockMfc).
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeUint(optionFlag));
            stream.Write(serializer.SerializeUint(optionFlagMandatory));
            stream.Write(serializer.SerializeString(zallavoConnectorsSettings));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("PortBase: version not supported: " + version);
            optionFlag = serializer.DeSerializeUint(stream);
            optionFlagMandatory = serializer.DeSerializeUint(stream);
            ZallavoConnectorsSettings = serializer.DeSerializeString(stream);
        }

        #endregion

        /// <summary>
        /// Leaves the block and disposes the model port.
        /// </summary>
        public virtual void Dispose()
        {
            FunctionBlockRss fb = FunctionBlock;
            if (fb != null)
                fb.RemovePortRss(this);
            if (portMfc != null)
            {
                portMfc.ConfigChanged -= PortMfc_ConfigChanged;
                portMfc.Dispose();
            }
            PropertyChanged = null;
            CustomNameChanged = null;
            CurrentTypeChanged = null;
            FeaturesChanged = null;
            OptionsFlagChanged = null;
        }
    }
}
