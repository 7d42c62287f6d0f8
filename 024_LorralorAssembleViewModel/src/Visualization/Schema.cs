/*
 * Holds a whole schema as a view model: a root Functionblock tree, modules, communication
 * interfaces, image and vector-graphic lookups, and a SchemaConfiguration whose virtual connection
 * items become links between connectors. Most system settings come in pairs, where setting X also
 * copies the value into NewX, so NewX always starts from the last value applied. Tree lookups by
 * Guid feed the message builders, which turn system and port message items either into log entries
 * or into returned text ending in an FB/port/connector suffix. A versioned binary format is
 * written by Serialize and read by DeSerialize, with SetSerializeCompatiblity choosing the format
 * byte. Initialize sets back-references once, and Dispose releases the tree, modules and
 * interfaces.
 */
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Log = Lorralor.Core.Logging.Log;

namespace Lorralor.Assemble.ViewModel.Visualization
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.Windows.Media;
    using Lorralor.Assemble.Model.Common;
    using Lorralor.Assemble.Model.Connect;
    using Lorralor.Assemble.Model.Serializer;
    using Lorralor.Assemble.Model.Compatibility;
    using Lorralor.Assemble.Model.Ports;
    using Lorralor.Assemble.Model.Ports.Logic;
    using Lorralor.Assemble.ViewModel.Connect;
    using Lorralor.Assemble.ViewModel.Common;
    using Lorralor.Assemble.ViewModel.Serializer;
    using Lorralor.Core.Logging;

    #endregion

    [DataContract]
    public partial class Schema : ViewModelBase, IInitialized, ISerializeMfc, IDisposable
    {
        #region Private Variables

        /// <summary>
        /// Root of the function block tree; every Guid lookup, tree walk and reset starts here. The
        /// constructor creates an empty one, DeSerialize fills this same object, and Dispose sets
        /// it to null.
        /// </summary>
        private Functionblock          _functionblock;
        private DateTime               _created;
        private DateTime               _webExportDate;

        private String                 _description;
        private String                 _controlSystemId;

        /// <summary>
        /// Like the other field pairs below, the plain field holds the value last set through its
        /// property, and the New field holds a copy that this property's setter refreshes; the New
        /// value can then be edited on its own.
        /// </summary>
        private String                 _clientHostName;
        private String                 _newClientHostName;

        /// <summary>
        /// _tracePorts backs the property named Trace; each trace flag has a New twin that is
        /// filled by its setter.
        /// </summary>
        private Boolean                _traceComPort;
        private Boolean                _activateNtp;
        private Boolean                _newActivateNtp;
        private Boolean                _newTraceComPort;
        private Boolean                _traceQueues;
        private Boolean                _newTraceQueues;
        private Boolean                _traceNetwork;
        private Boolean                _newTraceNetwork;
        private Boolean                _tracePorts;
        private Boolean                _newTracePorts;
        //The timeintervall for requesting new values from the client [in seconds]
        private UInt32                 _clientRequestInterval;              
        /// <summary>
        /// Twin of _clientRequestInterval, copied from it whenever ClientRequestInterval is set;
        /// ResetChanges sets both to UInt32.MaxValue.
        /// </summary>
        private UInt32                 _newClientRequestInterval;
        
        /// <summary>
        /// Date and Time are held as separate DateTime values, each with a New copy; ResetChanges
        /// fills both from DateTime.Now.
        /// </summary>
        private DateTime               _time;
        private DateTime               _newTime;
        private DateTime               _date;
        private DateTime               _newDate;

        /// <summary>
        /// Written only by the StatisticMode setter, which maps Stage4, Stage5 and Stage6 down
        /// before storing.
        /// </summary>
        private StatisticModes         _statisticMode;
        /// <summary>
        /// Schema version, separate from the binary format byte: the constructor sets 16, and
        /// GetImageString treats sources as Images keys only from 16 upward.
        /// </summary>
        private Int32                  _version;

        // Neue Felder vor der Seriealisierung hinten anfügen Anzeige liste und neu / Changes Done
        private UInt64                 _busSlaveAdress;
        /// <summary>
        /// The bus slave settings are not DataMembers and Serialize does not write them; each one
        /// has a New copy refreshed by its setter.
        /// </summary>
        private UInt64                 _newBusSlaveAdress;
        private UInt32                 _busSlaveBaudRate;
        private UInt32                 _newBusSlaveBaudRate;
        private String                 _busSlaveComPort;
        private String                 _newBusSlaveComPort;

        /// <summary>
        /// Set only at the end of Initialize, so any later Initialize call returns at once.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Images maps a short key to its image string; GetImageString reads it, and the binary
        /// format carries it from format byte 2 upward. Both dictionaries are public fields, so any
        /// caller can change them.
        /// </summary>
        public Dictionary<String, String>        Images                              = new Dictionary<String, String>();
        /// <summary>
        /// Read by GetVectorGraphicString; the binary format carries it from format byte 4 upward.
        /// </summary>
        public Dictionary<String, String>        VectorGraphics                      = new Dictionary<String, String>();
        /// <summary>
        /// Starts as an empty SchemaConfiguration so Configuration is not null before
        /// UpdateSchemaConfiguration swaps in another one.
        /// </summary>
        private SchemaConfiguration    _configuration                      = new SchemaConfiguration();
        private ObservableCollection<Module>               _modules                    = new ObservableCollection<Module>();
        //Represents the communication interface systems
        private ObservableCollection<CommunicationInterface> _interfaces                 = new ObservableCollection<CommunicationInterface>();
        /// <summary>
        /// Not a DataMember and not written by Serialize, so a schema read by DeSerialize keeps the
        /// value it already had, which is 3 on a new schema; ResetChanges sets 3 again.
        /// </summary>
        private UInt16                 _errorLimit                         = 3;


        #endregion

        public static Boolean           StatisticConfigSerializeOverload    = false;

        /// <summary>
        /// Unit per axis key, used for compatibility. Its keys are a subset of the DefaultAxisUnits
        /// keys, and only three units differ from that table: WaterDischarge (GPM instead of m³),
        /// Volume (l instead of m³) and ReactiveEnergy (var instead of VA). Because the table is
        /// static and public, a change made here is seen by every schema.
        /// </summary>
        public static Dictionary<string, string> CompatibilityAxisUnits
                = new Dictionary<string, string>
                  {
                      { Axis.Temperature, "°C"},
                      { Axis.Resistance, "Ohm"},
                      { Axis.Voltage, "Volt" },
                      { Axis.Current, "A" },
                      { Axis.Power, "W" },
                      { Axis.Energy, "kWh" },
                      { Axis.Percent, "%" },
                      { Axis.FillLevel, "%"},
                      { Axis.WaterDischarge, "GPM" },
                      { Axis.VolumeFlow, "l/min" },
                      { Axis.Numbers, String.Empty },
                      { Axis.Volume, "l"},
                      { Axis.Pressure, "psi"},
                      { Axis.ActiveEnergy, "W" },
                      { Axis.ReactiveEnergy, "var" },
                      { Axis.Powerfactor, String.Empty },
                      { Axis.OperationTime, "s" },
                      { Axis.Flow, "l/min"},
                      { Axis.FillMeter, "l"},
                      { Axis.WattHour, "Wh"},
                      { Axis.GalonsPerMinute, "GPM" },
                      { Axis.PSI , "psi"},
                      { Axis.KiloVolt, "kV"},
                      { Axis.m3pSec, "m³/s" },
                      { Axis.KiloWatt, "kW"},
                      { Axis.MegaWatt, "MW"},
                      { Axis.MWh, "MWh"},
                      { Axis.MVArh, "MVArh" }
                  };

        /// <summary>
        /// Unit for each field of Axis, keyed by its resource key. Every key appears once; a
        /// duplicate in the collection initializer would throw from Dictionary.Add when the type is
        /// first initialized. Axis.Numbers and Axis.Powerfactor map to an empty string, so they
        /// have no unit text.
        /// </summary>
        public static Dictionary<String, String> DefaultAxisUnits
            = new Dictionary<String, String>
              {
                  { Axis.Temperature, "°C"},
                  { Axis.Resistance, "Ohm"},
                  { Axis.Voltage, "Volt" },
                  { Axis.Current, "A" },
                  { Axis.Power, "W" },
                  { Axis.Energy, "kWh" },
                  { Axis.Percent, "%" },
                  { Axis.FillLevel, "%" },
                  { Axis.WaterDischarge, "m³" },
                  { Axis.VolumeFlow, "l/min" },
                  { Axis.Numbers, String.Empty },
                  { Axis.Volume, "m³" },
                  { Axis.Pressure, "psi"},
                  { Axis.ActiveEnergy, "W" },
                  { Axis.ReactiveEnergy, "VA" },
                  { Axis.Powerfactor, String.Empty },
                  { Axis.OperationTime, "s" },
                  { Axis.Flow, "l/min" },
                  { Axis.Length, "cm" },
                  { Axis.Speed, "km/h" },
                  { Axis.Acceleration, "m/s²" },
                  { Axis.AmountOfSubstance, "mol" },
                  { Axis.Angle, "rad" },
                  { Axis.Area, "m²" },
                  { Axis.ArealDensity, "kg/m²" },
                  { Axis.CatalyticActivity, "kat" },
                  { Axis.DataTransferRate, "bit/s" },
                  { Axis.Density, "kg/m³" },
                  { Axis.PartsPerMillion, "ppm" },
                  { Axis.Decibel, "dB" },
                  { Axis.Capacitance, "F" },
                  { Axis.ElectricCharge, "C" },
                  { Axis.Conductance, "S" },
                  { Axis.Conductivity, "S/m" },
                  { Axis.ElectricInductance, "H" },
                  { Axis.Force, "N" },
                  { Axis.Frequency, "Hz" },
                  { Axis.Illuminance, "lx" },
                  { Axis.Intensity, "cd" },
                  { Axis.LuminousFlux, "lm" },
                  { Axis.LuminousIntensity, "cd" },
                  { Axis.MagneticFlux, "Wb" },
                  { Axis.MagneticFluxDensity, "T" },
                  { Axis.Radioactivity, "Bq" },
                  { Axis.RadiationDoseAbsorbed, "Gy" },
                  { Axis.RadiationDoseEffective, "Sv" },
                  { Axis.RadiationSpecificActivity, "kgBq" },
                  { Axis.SolidAngle, "sr" },
                  { Axis.FillMeter, "l" },
                  { Axis.WattHour, "Wh" },
                  { Axis.GalonsPerMinute, "GPM" },
                  { Axis.PSI, "psi" },
                  { Axis.KiloVolt, "kV" },
                  { Axis.m3pSec, "m³/s" },
                  { Axis.KiloWatt, "kW" },
                  { Axis.MegaWatt, "MW" },
                  { Axis.MWh, "MWh" },
                  { Axis.MVArh, "MVArh" }
              };

        // Made on first use and held as object, so the schema also loads where WPF is missing.
        private static object isFlashingBrush, isNotFlashingBrush, isChangedBrush;
        /// <summary>
        /// Each getter builds its brush on the first read and returns that same instance after
        /// that; the cast gives back the WPF type stored in the object-typed field.
        /// </summary>
        public static SolidColorBrush IsFlashingBrush => (SolidColorBrush)(isFlashingBrush ?? (isFlashingBrush = new SolidColorBrush(Colors.Green)));
        public static SolidColorBrush IsNotFlashingBrush => (SolidColorBrush)(isNotFlashingBrush ?? (isNotFlashingBrush = new SolidColorBrush(Colors.Black)));
        public static SolidColorBrush IsChangedBrush => (SolidColorBrush)(isChangedBrush ?? (isChangedBrush = new SolidColorBrush(Colors.Orange)));

        /// <summary>
        /// Starts with Version 16, an empty root Functionblock and one zeroed subscription counter
        /// for each LANREROSubscriptionTypes value; modules, interfaces, images and configuration
        /// come from the field initializers. Initialize is not called here.
        /// </summary>
        public Schema()
        {
            Console.WriteLine("Schema");
            //Set the default version to last version
            this.Version = 16;

            _functionblock           = new Functionblock();
            // Because the array is sized with Enum.GetValues, its length follows the enum: adding
            // a value adds a slot. Serialize and DeSerialize use this length, and DeSerialize caps
            // the stored count to it.
            LANREROSubscriptionCount     = new UInt16[Enum.GetValues(typeof (LANREROSubscriptionTypes)).Length];
        }

        public UInt16[] LANREROSubscriptionCount {get;set; }

        public static Boolean ColorThreadSafeMode { get; set; }  

        // Create the OnSchemaConfigurationChanged method to raise the event.
        public event EventHandler SchemaConfigurationChanged;

        /// <summary>
        /// Raised only from the Configuration setter. A swap through UpdateSchemaConfiguration
        /// therefore notifies listeners after the old virtual links are cleared and before the new
        /// links are built.
        /// </summary>
        private void OnSchemaConfigurationChanged()
        {
            if (SchemaConfigurationChanged != null)
            {
                SchemaConfigurationChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// The setter is private, so code outside the class changes the configuration through
        /// UpdateSchemaConfiguration, which keeps the connector links in step with it.
        /// </summary>
        public SchemaConfiguration Configuration
        {
            get { return _configuration; }
            private set
            {
                _configuration = value;
                OnSchemaConfigurationChanged();
            }
        }

        /// <summary>
        /// Puts newAddress on the given pin of the module settings found by interface id and module
        /// address, and swaps values: a different pin that already held newAddress gets this pin's
        /// previous address. Example: pin 3 holds A and pin 7 holds B; calling with pin 3 and B
        /// leaves B on pin 3 and A on pin 7. Nothing happens when there is no configuration or no
        /// settings for the module.
        /// </summary>
        public void UpdateSmiPinAddress(UInt16 interfaceID, UInt64 modulAddress, byte pin, string newAddress)
        {
            if (Configuration != null)
            {
                Dictionary<byte, Object> dict = Configuration.GetModulSettings(interfaceID, modulAddress);
                if (dict != null)
                {
                    var oldAddress = "FF-FF-FF-FF-FF-FF";
                    var pinNr = (byte)0xFF;
                    // Keys 1 to 16 are read directly by index, so a missing key throws
                    // KeyNotFoundException. The target pin is tested first, so it is never taken
                    // as the pin that already holds newAddress. When several other pins hold
                    // newAddress, the last one found is the one swapped.
                    for (byte i = 1; i < 17; i++)
                    {
                        Object obj = dict[i];
                        if (i == pin)
                        {
                            oldAddress = dict[i].ToString();
                            dict[i] = newAddress;
                        }
                        else if (obj.Equals(newAddress))
                        {
                            pinNr = i;
                        }
                    }
                    // 0xFF marks that no other pin held newAddress. If pin lies outside 1 to 16,
                    // no pin receives newAddress, but a pin that already held it is still set to
                    // the initial oldAddress text.
                    if (pinNr != 0xFF)
                    {
                        dict[pinNr] = oldAddress;
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the stored values of two pins in one module's settings. Both keys must exist or
        /// nothing changes, and passing the same pin twice leaves the values as they were.
        /// </summary>
        public void UpdateSmiPin(UInt16 interfaceID, UInt64 modulAddress, byte pin, byte newPin)
        {
            if (Configuration != null)
            {
                Dictionary<byte, Object> dict = Configuration.GetModulSettings(interfaceID, modulAddress);
                if (dict != null && dict.ContainsKey(pin) && dict.ContainsKey(newPin))
                {
                    var obj = dict[pin];
                    var obj2 = dict[newPin];

                    dict[pin] = obj2;
                    dict[newPin] = obj;
                }
            }
        }

        /// <summary>
        /// The order matters. The old links are cleared while Configuration still points at the old
        /// item list, because RemoveVirtualConnections finds the connectors through that list; the
        /// new links are built only after the swap. Reversing the first two steps would leave the
        /// old connectors linked.
        /// </summary>
        public void UpdateSchemaConfiguration(SchemaConfiguration config)
        {
			RemoveVirtualConnections();
            Configuration = config;
			CreateVirtualConnections();
        }

        /// <summary>
        /// Resolves each configured item from function block Guid to port address to connector id,
        /// then links the two connectors both ways: the sink goes into the source's
        /// VirtualSourceConnections and the source into the sink's VirtualSinkConnections. Items
        /// with an empty Guid are skipped, and unresolved items are logged at debug level. Existing
        /// links are not added twice, so running this again adds nothing.
        /// </summary>
        private void CreateVirtualConnections()
        {
            try
            {
                for (int i = 0; i < Configuration.VirtualConnections.Count; i++)
                {
                    VirtualPortConnectionListItem vic = Configuration.VirtualConnections.Values[i];
                    if (vic != null && !string.IsNullOrEmpty(vic.SourceFBGuid) && !string.IsNullOrEmpty(vic.SinkFBGuid))
                    {
                        Functionblock fbSource = FindFunctionblock(vic.SourceFBGuid);
                        Functionblock fbSink = FindFunctionblock(vic.SinkFBGuid);
                        if (fbSource != null && fbSink != null)
                        {
                            Port portSource = fbSource.FindPort(vic.SourceFBAddress);
                            Port portSink = fbSink.FindPort(vic.SinkFBAddress);
                            if (portSource != null && portSink != null)
                            {
                                var conSource = portSource.FindConnector(vic.SourceConId);
                                var conSink = portSink.FindConnector(vic.SinkConId);
                                if (conSource != null && conSink != null)
                                {
                                    // Each direction is checked on its own, so if only one side
                                    // already holds the link, only the other side is added.
                                    if (!conSource.VirtualSourceConnections.Contains(conSink))
                                    {
                                        conSource.VirtualSourceConnections.Add(conSink);
                                        Log.Debug($"Connection created. FBSource {vic.SourceFBGuid}, FBSink {vic.SinkFBGuid}, Port No. {vic.SourceFBAddress}, Port No. {vic.SinkFBAddress}, Connector No. {vic.SourceConId}, Connector No. {vic.SinkConId}");
                                    }
                                    else
                                    {
                                        Log.Debug($"Connection exists (virtual source). FBSource {vic.SourceFBGuid}, FBSink {vic.SinkFBGuid}, Port No. {vic.SourceFBAddress}, Port No. {vic.SinkFBAddress}, Connector No. {vic.SourceConId}, Connector No. {vic.SinkConId}");
                                    }

                                    if (!conSink.VirtualSinkConnections.Contains(conSource))
                                    {
                                        conSink.VirtualSinkConnections.Add(conSource);
                                        Log.Debug($"Connection created. FBSink {vic.SinkFBGuid}, FBSource {vic.SourceFBGuid}, Port No. {vic.SinkFBAddress}, Port No. {vic.SourceFBAddress}, Connector No. {vic.SinkConId}, Connector No. {vic.SourceConId}");
                                    }
                                    else
                                    {
                                        Log.Debug($"Connection exists (virtual sink). FBSink {vic.SinkFBGuid}, FBSource {vic.SourceFBGuid}, Port No. {vic.SinkFBAddress}, Port No. {vic.SourceFBAddress}, Connector No. {vic.SinkConId}, Connector No. {vic.SourceConId}");
                                    }
                                }
                                else
                                {
                                    Log.Debug(
                                        $"Connection NOT created. Connection can not be found. FBSource {vic.SourceFBGuid}, FBSink {vic.SinkFBGuid}, Port No. {vic.SourceFBAddress}, Port No. {vic.SinkFBAddress}, Connector No. {vic.SourceConId}, Connector No. {vic.SinkConId}");
                                }
                            }
                            else
                            {
                                Log.Debug($"Connection NOT created. Port can not be found. FBSource {vic.SourceFBGuid}, FBSink {vic.SinkFBGuid}, Port No. {vic.SourceFBAddress}, Port No. {vic.SinkFBAddress}, Connector No. {vic.SourceConId}, Connector No. {vic.SinkConId}");
                            }
                        }
                        else
                        {
                            Log.Debug($"Connection NOT created. FBSource or FBSink not found {vic.SourceFBGuid} or {vic.SinkFBGuid}");
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                // An exception anywhere in the loop ends it, so items after the failing one are
                // not linked; the error is logged and not rethrown.
                Log.Error($"Error in creating virtual connections.", ec);
            }
        }
        /// <summary>
        /// Walks the same items as CreateVirtualConnections. For each resolved pair it clears the
        /// whole VirtualSourceConnections list of the source connector and the whole
        /// VirtualSinkConnections list of the sink connector, so links to connectors outside the
        /// current item are removed as well. Unresolved items are logged and skipped, and an
        /// exception ends the loop and is logged.
        /// </summary>
        private void RemoveVirtualConnections()
        {
            try
            {
                for (int i = 0; i < Configuration.VirtualConnections.Count; i++)
                {
                    VirtualPortConnectionListItem vic = Configuration.VirtualConnections.Values[i];
                    if (vic != null && !string.IsNullOrEmpty(vic.SourceFBGuid) && !string.IsNullOrEmpty(vic.SinkFBGuid))
                    {
                        Functionblock fbSource = FindFunctionblock(vic.SourceFBGuid);
                        Functionblock fbSink = FindFunctionblock(vic.SinkFBGuid);
                        if (fbSource != null && fbSink != null)
                        {
                            Port portSource = fbSource.FindPort(vic.SourceFBAddress);
                            Port portSink = fbSink.FindPort(vic.SinkFBAddress);
                            if (portSource != null && portSink != null)
                            {
                                var conSource = portSource.FindConnector(vic.SourceConId);
                                var conSink = portSink.FindConnector(vic.SinkConId);
                                if (conSource != null && conSink != null)
                                {
                                    conSource.VirtualSourceConnections.Clear();
                                    conSink.VirtualSinkConnections.Clear();

                                }
                                else
                                {
                                    Log.Debug(
                                        $"Connection NOT deleted. Connection can not be found. FBSource {vic.SourceFBGuid}, FBSink {vic.SinkFBGuid}, Port No. {vic.SourceFBAddress}, Port No. {vic.SinkFBAddress}, Connector No. {vic.SourceConId}, Connector No. {vic.SinkConId}");
                                }
                            }
                            else
                            {
                                Log.Debug($"Connection NOT deleted. Port can not be found. FBSource {vic.SourceFBGuid}, FBSink {vic.SinkFBGuid}");
                            }
                        }
                        else
                        {
                            Log.Debug($"Connection NOT deleted. FBSource or FBSink not found {vic.SourceFBGuid} or {vic.SinkFBGuid}");
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                Log.Error($"Error in deleting virtual connections.", ec);
            }
        }

        /// <summary>
        /// Adds the item to the configuration list unless an entry with the same source and sink
        /// Guid, port address and connector id is already there; returns true only when the item
        /// was added. It does not link connectors: that happens when CreateVirtualConnections runs,
        /// for instance through UpdateSchemaConfiguration.
        /// </summary>
        public bool AddVirtualConnection(VirtualPortConnectionListItem newItem)
        {
            bool exists = false;
            foreach (var vc in Configuration.VirtualConnections.Values)
            {
                // Null entries are skipped. A match needs all six fields to be equal, so the same
                // two connectors with source and sink exchanged count as a different entry.
                if (vc != null && vc.SourceFBGuid.Equals(newItem.SourceFBGuid) 
                    && vc.SinkFBGuid.Equals(newItem.SinkFBGuid) 
                    && vc.SourceFBAddress == newItem.SourceFBAddress 
                    && vc.SinkFBAddress == newItem.SinkFBAddress
                    && vc.SourceConId == newItem.SourceConId
                    && vc.SinkConId == newItem.SinkConId)
                {
                    exists = true;
                    break;
                }
            }
            if (!exists)
            {
                Configuration.VirtualConnections.Add(newItem);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes only the first entry matching all six fields and returns whether one was found.
        /// Like AddVirtualConnection, it edits only the configuration list and leaves the connector
        /// links as they are.
        /// </summary>
        public bool RemoveVirtualConnection(string sourceFBGuid, UInt16 sourceFBAddress, byte sourceConId, string sinkFBGuid, UInt16 sinkFBAddress, byte sinkConId)
        {
            var removed = false;
            for (var i = 0; i < Configuration.VirtualConnections.Count; i++)
            {
                var vc = Configuration.VirtualConnections.Values[i];
                if (vc != null && vc.SourceFBGuid.Equals(sourceFBGuid)
                    && vc.SinkFBGuid.Equals(sinkFBGuid)
                    && vc.SourceFBAddress == sourceFBAddress
                    && vc.SinkFBAddress == sinkFBAddress
                    && vc.SourceConId == sourceConId
                    && vc.SinkConId == sinkConId)
                {
                    // The break right after RemoveAt stops the loop from reading an index that the
                    // removal has shifted.
                    Configuration.VirtualConnections.RemoveAt(i);
                    removed = true;
                    break;
                }
            }
            return removed;
        }

        /// <summary>
        /// Delegates to the root function block. Any exception is swallowed and the list built so
        /// far is returned, so callers get an empty list instead of an error when the lookup fails.
        /// </summary>
        public List<Connector> GetVirtualConnectorForGroup(string group, bool source)
        {
            var result = new List<Connector>();
            try
            {
                result.AddRange(Functionblock.GetVirtualConnectorForGroup(group, source));
            }
            catch (Exception ec)
            {

            }

            return result;
        }

        /// <summary>
        /// From schema Version 16 upward, a source shorter than 80 characters is read as a key into
        /// Images, and an unknown key gives an empty string; otherwise the source itself is
        /// returned. Example: with Version 16, "logo" gives Images["logo"] or an empty string; with
        /// Version 15, or with a source of 80 or more characters, the text comes back unchanged.
        /// </summary>
        public String GetImageString(String source)
        {
            if(this.Version >= 16 && source.Length < 80)
            {
                if(Images.ContainsKey(source))
                {
                    return Images[source];
                }
                else
                {
                    return String.Empty;
                }
            }
            else
            {
                return source;
            }
        }

        /// <summary>
        /// Unlike GetImageString, there is no version or length check: the source is always treated
        /// as a key, and an unknown key gives an empty string.
        /// </summary>
        public String GetVectorGraphicString(String source)
        {
            if (VectorGraphics.ContainsKey(source))
            {
                return VectorGraphics[source];
            }
            return String.Empty;
        }

        #region Properties

        public String                FileName                            { get; set; }  //Dont Save Property
        
        /// <summary>
        /// Name is not a DataMember, yet Serialize writes it and DeSerialize reads it in the binary
        /// format.
        /// </summary>
        public String                Name                                { get; set; }

        public bool InitializeVisibility                                 { get; set; }



        #region Propertie Version

        /// <summary>
        /// Set to 16 by the constructor and overwritten by DeSerialize; written as an Int32 right
        /// after the format byte.
        /// </summary>
        [DataMember]
        public Int32 Version
        {
            get { return _version; }
            set
            {
                _version = value;
                OnPropertyChanged("Version");
            }
        }
        #endregion



        #region PropertyErrorlimit
        /// <summary>
        /// Not written by Serialize; its default of 3 comes from the field initializer and from
        /// ResetChanges.
        /// </summary>
        public UInt16 ErrorLimit
        {
            get { return _errorLimit; }
            set
            {
                _errorLimit = value;
                OnPropertyChanged("ErrorLimit");
            }
        }
        #endregion


        #region PropertyStatisticMode

        /// <summary>
        /// DeSerialize also goes through this setter, so a stream holding Stage4, Stage5 or Stage6
        /// comes back as Stage2 or Stage3, and Serialize then writes the mapped value.
        /// </summary>
        [DataMember]
        public StatisticModes StatisticMode
        {
            get { return _statisticMode; }
            set
            {
                // Setze intern immer Statistk Mode 3, der Stage 5 und 6 entspricht
                if ((value == StatisticModes.Stage6) || (value == StatisticModes.Stage5))
                {
                    value = StatisticModes.Stage3;
                }

                // Stage4 is folded into Stage2 the same way; only the mapped value is stored and
                // announced.
                if (value == StatisticModes.Stage4)
                {
                    value = StatisticModes.Stage2; 
                }

                _statisticMode = value;
                OnPropertyChanged("StatisticMode");
            }
        }
        #endregion


        #region Property WebExportDate

        /// <summary>
        /// Read and written in the binary format right after StatisticMode.
        /// </summary>
        [DataMember]
        public DateTime WebExportDate
        {
            get { return _webExportDate; }
            set
            {
                _webExportDate = value;
                OnPropertyChanged("WebExportDate");
            }
        }
        #endregion


        #region PropertyDate

        /// <summary>
        /// Setting Date raises its own notification and then copies the value into NewDate, which
        /// raises a second one; setting NewDate leaves Date as it was.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                _date = value;
                OnPropertyChanged("Date");
                NewDate = Date;
            }
        }
        #endregion

        #region PropertyTime

        /// <summary>
        /// Holds the edited date. It is refreshed from Date on every Date set, including the
        /// DateTime.Now fill in ResetChanges.
        /// </summary>
        public DateTime NewDate
        {
            get { return _newDate; }
            set
            {
                _newDate = value;
                OnPropertyChanged("NewDate");
            }
        }

        /// <summary>
        /// Same pattern as Date: the value goes to _time first and is then copied into NewTime.
        /// </summary>
        public DateTime Time
        {
            get { return _time; }
            set
            {
                _time = value;
                OnPropertyChanged("Time");
                NewTime = Time;
            }
        }
        #endregion

        #region PropertyActivateNtp
        /// <summary>
        /// Edited time, kept apart from Time until Time is set again.
        /// </summary>
        public DateTime NewTime
        {
            get { return _newTime; }
            set
            {
                _newTime = value;
                OnPropertyChanged("NewTime");
            }
        }

        /// <summary>
        /// After this setter runs, ActivateNtp and NewActivateNtp are equal; ResetChanges sets both
        /// to false through it.
        /// </summary>
        public Boolean ActivateNtp
        {
            get { return _activateNtp; }
            set
            {
                _activateNtp = value;
                OnPropertyChanged("ActivateNtp");
                NewActivateNtp = ActivateNtp;
            }
        }
        #endregion

        #region PropertyActivateNtp
        public Boolean NewActivateNtp
        {
            get { return _newActivateNtp; }
            set
            {
                _newActivateNtp = value;
                OnPropertyChanged("NewActivateNtp");
            }
        }

        /// <summary>
        /// ResetChanges does not touch BusSlaveBaudRate, so it and its New copy keep their values
        /// across a reset.
        /// </summary>
        public UInt32 BusSlaveBaudRate
        {
            get
            {
                return _busSlaveBaudRate;
            }
            set
            {
                _busSlaveBaudRate = value;
                OnPropertyChanged("BusSlaveBaudRate");
                NewBusSlaveBaudRate = BusSlaveBaudRate;
            }
        }

        public UInt32 NewBusSlaveBaudRate
        {
            get
            {
                return _newBusSlaveBaudRate;
            }
            set
            {
                _newBusSlaveBaudRate = value;
                OnPropertyChanged("NewBusSlaveBaudRate");
            }
        }

        /// <summary>
        /// ResetChanges sets this to 0 through the setter, which also zeroes NewBusSlaveAddress.
        /// </summary>
        public UInt64 BusSlaveAddress
        {
            get
            {
                return _busSlaveAdress;
            }
            set
            {
                _busSlaveAdress = value;
                OnPropertyChanged("BusSlaveAddress");
                NewBusSlaveAddress = BusSlaveAddress;
            }
        }

        public UInt64 NewBusSlaveAddress
        {
            get
            {
                return _newBusSlaveAdress;
            }
            set
            {
                _newBusSlaveAdress = value;
                OnPropertyChanged("NewBusSlaveAddress");
            }
        }

        /// <summary>
        /// ResetChanges sets an empty string here, and the setter also copies it into
        /// NewBusSlaveComPort.
        /// </summary>
        public String BusSlaveComPort
        {
            get
            {
                return _busSlaveComPort;
            }
            set
            {
                _busSlaveComPort = value;
                OnPropertyChanged("BusSlaveComPort");
                NewBusSlaveComPort = BusSlaveComPort;
            }
        }

        public String NewBusSlaveComPort
        {
            get
            {
                return _newBusSlaveComPort;
            }
            set
            {
                _newBusSlaveComPort = value;
                OnPropertyChanged("NewBusSlaveComPort");
            }
        }


        #endregion

        #region PropertyExpertModePassword

        /// <summary>
        /// Both passwords are DataMembers, and Serialize also writes them as strings after Created,
        /// the normal mode password first and then the expert mode password.
        /// </summary>
        [DataMember]
        public String ExpertModePassword { get; set; }
        
        #endregion

        #region PropertyNormalModePassword

        [DataMember]
        public String NormalModePassword { get; set; }
        
        #endregion


        #region PropertyUploadInteveral

        /// <summary>
        /// The setter copies the interval into NewClientRequestInterval; ResetChanges sets
        /// UInt32.MaxValue here. Although it is a DataMember, Serialize does not write it.
        /// </summary>
        [DataMember]

        public UInt32 ClientRequestInterval
        {
            get { return _clientRequestInterval; }
            set
            {
                _clientRequestInterval = value;
                OnPropertyChanged("ClientRequestInterval");
                NewClientRequestInterval = ClientRequestInterval;
            }
        }
        public UInt32 NewClientRequestInterval
        {
            get { return _newClientRequestInterval; }
            set
            {
                _newClientRequestInterval = value;
                OnPropertyChanged("NewClientRequestInterval");
            }
        }
        #endregion

        #region PropertyTrace

        /// <summary>
        /// Each trace flag follows the X/NewX pattern. None of them is a DataMember or written by
        /// Serialize, and ResetChanges sets all four to false.
        /// </summary>
        public Boolean TraceComPort
        {
            get { return _traceComPort; }
            set
            {
                _traceComPort = value;
                OnPropertyChanged("TraceComPort");
                NewTraceComPort = TraceComPort;
            }
        }
        public Boolean NewTraceComPort
        {
            get { return _newTraceComPort; }
            set
            {
                _newTraceComPort = value;
                OnPropertyChanged("NewTraceComPort");
            }
        }

        public Boolean TraceQueues
        {
            get { return _traceQueues; }
            set
            {
                _traceQueues = value;
                OnPropertyChanged("TraceQueues");
                NewTraceQueues = TraceQueues;
            }
        }
        public Boolean NewTraceQueues
        {
            get { return _newTraceQueues; }
            set
            {
                _newTraceQueues = value;
                OnPropertyChanged("NewTraceQueues");
            }
        }

        public Boolean TraceNetwork
        {
            get { return _traceNetwork; }
            set
            {
                _traceNetwork = value;
                OnPropertyChanged("TraceNetwork");
                NewTraceNetwork = TraceNetwork;
            }
        }
        public Boolean NewTraceNetwork
        {
            get { return _newTraceNetwork; }
            set
            {
                _newTraceNetwork = value;
                OnPropertyChanged("NewTraceNetwork");
            }
        }


        /// <summary>
        /// Named Trace but backed by _tracePorts; ResetChanges sets it first among the flags.
        /// </summary>
        public Boolean Trace
        {
            get { return _tracePorts; }
            set
            {
                _tracePorts = value;
                OnPropertyChanged("Trace");
                NewTrace = Trace;
            }
        }
        public Boolean NewTrace
        {
            get { return _newTracePorts; }
            set
            {
                _newTracePorts = value;
                OnPropertyChanged("NewTrace");
            }
        }
        #endregion

        #region Property Functionblock

        /// <summary>
        /// The setters of Functionblock, Modules and Interfaces raise no change notification and
        /// set no Schema back-reference; Initialize sets the back-references, and only once per
        /// schema.
        /// </summary>
        [DataMember]
        public Functionblock Functionblock
        {
            get { return _functionblock; }
            set { _functionblock = value; }
        }
        #endregion

        #region Property Modules

        /// <summary>
        /// DeSerialize adds to this collection instead of replacing it, so modules already present
        /// stay in front of the loaded ones.
        /// </summary>
        [DataMember]
        public ObservableCollection<Module> Modules
        {
            get { return _modules; }
            set { _modules = value; }
        }
        #endregion

        #region Property Interfaces

        /// <summary>
        /// Carried by the binary format from format byte 3 upward; each interface gets its Schema
        /// reference in Initialize.
        /// </summary>
        [DataMember]
        public ObservableCollection<CommunicationInterface> Interfaces
        {
            get { return _interfaces; }
            set { _interfaces = value; }
        }
        #endregion

        #region PropertyDescription

        [DataMember]
        public String Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }
        #endregion

        #region PropertySystem

        /// <summary>
        /// The first string in the binary format, written right after Version.
        /// </summary>
        [DataMember]
        public String ControlSystemId
        {
            get { return _controlSystemId; }
            set
            {
                _controlSystemId = value;
                OnPropertyChanged("ControlSystemId");
            }
        }

        /// <summary>
        /// Not a DataMember and not serialized; ResetChanges sets an empty string, which also
        /// empties NewClientHostName.
        /// </summary>
        public String ClientHostName
        {
            get { return _clientHostName; }
            set
            {
                _clientHostName = value;
                OnPropertyChanged("ClientHostName");
                NewClientHostName = ClientHostName;
            }
        }

        public String NewClientHostName
        {
            get { return _newClientHostName; }
            set
            {
                _newClientHostName = value;
                OnPropertyChanged("NewClientHostName");
            }
        }
        #endregion

        #region PropertyCreated

        /// <summary>
        /// Written and read as a DateTime between Description and NormalModePassword.
        /// </summary>
        [DataMember]
        public DateTime Created
        {
            get { return _created; }
            set
            {
                _created = value;
                OnPropertyChanged("Created");
            }
        }
        #endregion


        #region PropertyUpdateAvailable
        public Boolean UpdateAvailable { get; set; } //Dont Save Property
        #endregion
        #endregion

        #region Public Functions

        //Sucht alle Zuordnungen ( Objektzuordnung) in der Schaltung heraus, Funktion
        //löst auch etwaige Laufzeitfehler im VisuManager
        public List<Objectidentification> GetAssignedObjects()
        {
            // Collects the assigned objects of the whole function block tree, keyed by control
            // system Guid, function block Guid and FB address joined with underscores, so an
            // object assigned in several visualizations is returned once. Example: Guids cs1 and
            // fb7 with address 3 give the key cs1_fb7_3.
            var objectIdentifications = new Dictionary<String, Objectidentification>();
            GetAssignedObjects(objectIdentifications, Functionblock);

            return objectIdentifications.Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Depth-first walk: first every visualization item of this block, then each nested block
        /// in turn. The first object seen under a key is kept, and later objects with the same key
        /// are dropped.
        /// </summary>
        private void GetAssignedObjects(Dictionary<String, Objectidentification> objects, Functionblock block)
        {
           
            foreach (var vb in block.Visualizations)
            {
                foreach (var vi in vb.VisualizationItems)
                {
                    
                    foreach (var ob in vi.AssignedObjects)
                    {
                        var key = ob.ControlSystemGuid + "_" + ob.FunctionBlockGuid + "_" + ob.FBAddress;
                        if (!objects.ContainsKey(key))
                        {
                            objects.Add(key, ob);
                        }
                    }
                }
            }

            foreach (var nestedFB in block.Functionblocks)
            {
                GetAssignedObjects(objects, nestedFB);
            }
        }

        /// <summary>
        /// Searches the whole tree from the root and returns null when no block carries the Guid.
        /// </summary>
        public Functionblock FindFunctionblock(string fbGuid)
        {
            return FindFunctionblock(fbGuid, this.Functionblock);
        }

       // Find the Functionblock in the hole schema
        public Functionblock FindFunctionblock(string fbGuid, Functionblock functionblock)
        {
            // Returns the given block itself when it matches. Otherwise it tests each child and
            // descends into that child before moving to the next one, so the first match in
            // depth-first order wins. The Guid comparison is ordinal string equality.
            if (functionblock.Guid == fbGuid)
            {
                return functionblock;
            }


            //Try the child functionblocks
            foreach (var childfbs in functionblock.Functionblocks)
            {
                if (childfbs.Guid == fbGuid)
                {
                    return childfbs;
                }
                else
                {
                    var fb2 = FindFunctionblock(fbGuid, childfbs);
                    if (fb2 != null)
                    {
                        return fb2;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the path from the matching block up to the root, with the match first and the
        /// root last, or an empty array when nothing matches. Example: for root R containing A
        /// containing B, searching for B's Guid gives [B, A, R].
        /// </summary>
        public Functionblock[] FindFunctionblocks(string fbGuid)
        {
            var ret = new List<Functionblock>();
            if (FindFunctionblocks(fbGuid, this.Functionblock, ret))
            {
                return ret.ToArray();
            }
            else
            {
                return new Functionblock[]{};
            }
        }

        /// <summary>
        /// Each level appends itself only after a child below it reported a match, which is why the
        /// list fills from the match upward; the first child that matches stops the search.
        /// </summary>
        private bool FindFunctionblocks(string fbGuid, Functionblock functionblock, IList<Functionblock> fbList)
        {
            if (functionblock.Guid == fbGuid)
            {
                fbList.Add(functionblock);
                return true;
            }


            //Try the child functionblocks
            foreach (var childfbs in functionblock.Functionblocks)
            {
                if (FindFunctionblocks(fbGuid, childfbs, fbList))
                {
                    fbList.Add(functionblock);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when the Guid is unknown; otherwise the block's own FindPort decides, and
        /// it may also return null.
        /// </summary>
        public Port FindPort(string fbGuid, UInt16 fbAddress)
        {
            var fb = FindFunctionblock(fbGuid, this.Functionblock);
            if (fb == null)
            {
                return null;
            }
            return fb.FindPort(fbAddress);
        }

        /// <summary>
        /// Linear search; returns the first module with both the given interface id and address, or
        /// null.
        /// </summary>
        public Module FindModul(UInt16 interfaceID, UInt64 address)
        {
            foreach (var modul in Modules)
            {
                if (modul.InterfaceID == interfaceID && modul.Address == address)
                {
                    return modul;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new list, empty when no module uses the interface; changing this list does not
        /// change Modules.
        /// </summary>
        public List<Module> FindModulsForInterface(UInt16 interfaceID)
        {
            var resultModuls = new List<Module>();
            foreach (var modul in Modules)
            {
                if (modul.InterfaceID == interfaceID)
                {
                    resultModuls.Add(modul);
                }
            }
            return resultModuls;
        }

        #region PropertyResetChanges

        /// <summary>
        /// True while ResetChanges is running, so handlers of the notifications it raises can read
        /// it to see that a reset is in progress.
        /// </summary>
        public bool IsResetChanges { get; set; }

        /// <summary>
        /// Restores defaults through the property setters, so every X/NewX pair ends up equal and
        /// every change raises its notifications; then it resets the function block tree. An
        /// exception is logged and not rethrown.
        /// </summary>
        public void ResetChanges()
        {
            try
            {
                IsResetChanges = true;

                Trace = false;

                TraceComPort = false;
                TraceNetwork = false;
                TraceQueues = false;
                ActivateNtp = false;
                ClientRequestInterval = UInt32.MaxValue;
                ClientHostName = String.Empty;
                BusSlaveAddress = 0;
                BusSlaveComPort = String.Empty;

                // Date and Time each take DateTime.Now, which is read twice, so each carries the
                // full current date and time.
                Date = System.DateTime.Now;
                Time = System.DateTime.Now;

                ErrorLimit = 3; // Default

                // The root block's own ResetChanges runs last, after the schema-level values are
                // set.
                this.Functionblock.ResetChanges();



                IsResetChanges = false;
            }
            catch (Exception ec)
            {
                Log.Error(ec);
            }
        }
        #endregion

        #region Funktionen für das LogNet


        /// <summary>
        /// Unpacks the message item into the detailed overload, then blocks the calling thread for
        /// 30 ms on every call, so logging many items in a row takes at least 30 ms per item.
        /// </summary>
        public void LogOutputMessages(MessageItem mi)
        {
            LogOutputMessages(
                mi.FBGuid,
                mi.FBAddress,
                mi.ConnectorID,
                mi.ConnectionID,
                mi.ResultType,
                mi.MessageID,
                mi.MessageText,
                mi.StackTrace);
            System.Threading.Thread.Sleep(30);
        }

        /// <summary>
        /// Builds the system message text and writes it to the log at a level chosen by resultType;
        /// port messages go to LogPortMessage instead. The text is the resource for the message id,
        /// formatted with messageText and followed by the FB/port/connector suffix from
        /// GetMessageEnd.
        /// </summary>
        public void LogOutputMessages(string fbGuid, UInt16 fbAddress, byte conId, UInt16 connectionId, ResultTypes resultType, SystemMessageId messageId, string[] messageText,
            string stackTrace)
        {
            var messageEnd = GetMessageEnd(fbGuid, fbAddress, conId, connectionId);

            // The resource key is built from the numeric value of messageId; for example, id 42
            // gives the key VIL_MESSAGE_SM_42.
            var message = Globals.GetResourceViewModelValue("VIL_MESSAGE_SM_" + ((int)messageId));
            // For message id 6001, the first text argument is replaced by the resource whose key
            // ends with that argument taken as is, without parsing. The array passed in is changed
            // in place, so the caller sees the new value.
            if ((int)messageId == 6001 && messageText.Length > 0)
            {
                //Change second parameter to name of the control system
                messageText[0] = Globals.GetResourceViewModelValue("VIL_MESSAGE_WITHSM_ID_" + messageText[0]);
            }



            // messageText is passed as the params array, so {0} takes messageText[0]. A template
            // with more placeholders than there are texts makes string.Format throw, and nothing
            // in this method catches it.
            message = string.Format(message, messageText);

            // Result types not listed here log nothing except the stack trace below; INFO is
            // logged with a DEBUG MESSAGE prefix.
            switch (resultType)
            {
                case ResultTypes.INFO:
                    Log.Info("DEBUG MESSAGE: " + message + messageEnd);
                    break;
                case ResultTypes.WARNING:
                    Log.Warn("WARNING MESSAGE: " + message + messageEnd, null);
                    break;
                case ResultTypes.ERROR:
                    Log.Error("ERROR MESSAGE: " + message + messageEnd, null);
                    break;
                case ResultTypes.ALARM:
                    Log.Fatal("FATAL MESSAGE: " + message + messageEnd, null);
                    break;
                case ResultTypes.PORTMESSAGE:
                    LogPortMessage(fbGuid, fbAddress, message, messageEnd, messageText);
                    break;
#pragma warning disable 612
                case ResultTypes.TRACE:
#pragma warning restore 612
                    Log.Info("SERVICE LOG: " + message + messageEnd);
                    break;
            }

            // For every result type, the stack trace is logged on its own at debug level after the
            // message.
            if (!string.IsNullOrEmpty(stackTrace))
            {
                Log.Debug($"{stackTrace}");
            }
        }


        /// <summary>
        /// Finds the port message entry with the given address in the block's Messages, fills its
        /// DefaultMessageText with the texts and logs it at the level set by the entry's
        /// ConfigType. SingleOrDefault throws InvalidOperationException when two entries share the
        /// address. A missing block or entry is logged as a warning with a resource text naming the
        /// Guid, or the Guid and address.
        /// </summary>
        private void LogPortMessage(string fbGuid, UInt16 fbAddress, string messageBegin, string messageEnd, string[] messageText)
        {
            var functionblock = FindFunctionblock(fbGuid);
            if (functionblock != null)
            {
                var message = functionblock.Messages.SingleOrDefault(x => x.Address == fbAddress);
                if (message != null)
                {
                    // A space is added after a non-empty system message so it does not run into
                    // the port text.
                    if (!string.IsNullOrEmpty(messageBegin))
                    {
                        messageBegin += " ";
                    }

                    
                    var msgText = message.DefaultMessageText;
                    try
                    {
                        // Texts that ConvertMfc.TryParseAnyDouble accepts are passed as doubles so
                        // numeric format items work; all other texts are passed as strings.
                        // Example: with the template "{0:F1} bar" and the text "2.36", the result
                        // is "2.4 bar", with the decimal separator of the current culture.
                        object[] varParam = new object[messageText.Length];
                        for (int i = 0; i < messageText.Length; i++)
                        {
                            double dValue;
                            if (ConvertMfc.TryParseAnyDouble(messageText[i], out dValue))
                            {
                                varParam[i] = dValue;
                            }
                            else
                            {
                                varParam[i] = messageText[i];
                            }
                        }
                        msgText = string.Format(msgText, varParam);

                    }
                    catch (Exception ec)
                    {
                        //Fallback
                        for (int i = 0; i < messageText.Length; i++)
                        {
                          // When formatting fails, each {i} is replaced as plain text, so items
                          // that carry a format, such as {0:F1}, stay in the output unreplaced.
                          msgText  = msgText.Replace("{" + i + "}", messageText[i]);
                        }
                    }

                    // The filled port text is placed in the VIL_TEXTS_PortMessageText resource
                    // template, with the system text before it and the FB suffix after it.
                    var output = messageBegin + string.Format(Globals.GetResourceValue("VIL_TEXTS_PortMessageText"), msgText) + messageEnd;

                    // EMPTY logs at info level like INFO; any other ConfigType value logs nothing.
                    switch ((MessagePortTypes) message.ConfigType)
                    {
                        case MessagePortTypes.INFO:
                            Log.Info("DEBUG MESSAGE: " + output);
                            break;
                        case MessagePortTypes.WARNING:
                            Log.Warn("WARNING MESSAGE: " + output);
                            break;

                        case MessagePortTypes.ERROR:
                            Log.Error("ERROR MESSAGE: " + output);
                            break;

                        case MessagePortTypes.ALARM:
                            Log.Fatal("FATAL MESSAGE: " + output, null);
                            break;


                        case MessagePortTypes.EMPTY:
                            Log.Info("DEBUG MESSAGE: " + output);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    Log.Warn(
                        string.Format(Globals.GetResourceValue("VIL_MESSAGE_WITHFBGUID_ID_23008"), fbGuid,
                            fbAddress));
                }
            }
            else
            {
                Log.Warn(string.Format(Globals.GetResourceValue("VIL_MESSAGE_WITHFBGUID_ID_23020"), fbGuid));
            }
        }

        /// <summary>
        /// Overload for callers without a resource dictionary; passes null on to the connector
        /// label lookup.
        /// </summary>
        private string GetMessageEnd(string fbGuid, UInt16 fbAddress, byte conId, UInt16 connectionId)
        {
            return GetMessageEnd(fbGuid, fbAddress, conId, connectionId, null);
        }

        /// <summary>
        /// Builds the FBName/PortName/ConName suffix for a message and returns an empty string for
        /// an empty Guid. A name without text falls back to an id: the Guid for the block, the
        /// address for the port and the connector id for the connector. An unknown Guid gives only
        /// the FB name, set to the Guid.
        /// </summary>
        private string GetMessageEnd(string fbGuid, UInt16 fbAddress, byte conId, UInt16 connectionId, ResourceDictionary resDict)
        {
            //FB
            var fbName = string.Empty;
            //Port
            var portName = string.Empty;
            //Connector
            var conName = string.Empty;

            if (string.IsNullOrEmpty(fbGuid))
            {
                return string.Empty;
            }

            //Suche FBName
            var functionblock = FindFunctionblock(fbGuid);

            if (functionblock != null)
            {
                if (string.IsNullOrEmpty(functionblock.Name))
                {
                    fbName = fbGuid; //FBName ist noch nicht vorhanden,komischerweise, dann einsetzen         
                }
                else
                {
                    fbName = functionblock.Name;
                }

                //Suche Portname
                var port = functionblock.FindPort(fbAddress);
                if (port != null)
                {
                    if (string.IsNullOrEmpty(port.Name))
                    {
                        portName = fbAddress.ToString(); //Hier auch die No einsetzen
                    }
                    else
                    {
                        portName = port.Name;
                    }

                    //Suche nach Connector in den Ports.
                    var connector = port.FindConnector(conId);
                    if (connector != null)
                    {
                        // Convert ports with connector ids above 13 take their label from a key
                        // built from the ConvertPortTypes name of the port's ConfigType plus the
                        // id; for a type named X and id 14 that is X14. All other connectors are
                        // looked up by id alone.
                        if (port.PortType == PortTypes.Convert && connector.ConId > 13)
                        {
                            string modifiedResName = ((ConvertPortTypes)port.ConfigType).ToString();
                            conName = Globals.GetConnectorLabel(connector.ResourceName, modifiedResName + connector.ConId, resDict);
                        }
                        else
                        {
                            conName = Globals.GetConnectorLabel(connector.ResourceName, connector.ConId, resDict);
                        }
                    }
                    else
                    {
                       // When the connector is missing and conId is 255, conName stays empty, so
                       // the suffix stops after the port name; any other id is shown as a number.
                       if(conId != 255)
                       {
                          conName = conId.ToString(); //Sollte ein Fehler im Consolcle.log auftreten, dann hier die No einsetzen
                       }
                    }
                }
                else if(fbAddress != 65535) //Additional message (without port number), e.g. 1. alternative of EN 16-bit
                {
                    // Without a port, an address other than 65535 is still shown as the port name;
                    // 65535 leaves the port name out.
                    portName = fbAddress.ToString();
                }
            }
            else
            {
                fbName = fbGuid; //Hier auch die GUID einsetzen
            }

            return GetItemName(fbName, portName, conName, connectionId);
        }

        /// <summary>
        /// Each part appears only if the part before it does: the port needs a name, the connector
        /// needs the port, and the connection id needs the connector and must not be 65535.
        /// Example: ("Pump", "In", "A", 2) gives "FBName: Pump, PortName: In, ConName: A, ConId:
        /// 2.", and ("Pump", "", "A", 2) gives "FBName: Pump.".
        /// </summary>
        public static string GetItemName(string fbName, string portName, string conName, UInt16 connectionId)
        {
            var ret = "FBName: " + fbName;
            if (!string.IsNullOrEmpty(portName))
            {
                ret += ", PortName: " + portName;
                if (!string.IsNullOrEmpty(conName))
                {
                    ret += ", ConName: " + conName;
                    if (connectionId != 65535)
                    {
                        ret += ", ConId: " + connectionId;
                    }
                }
            }
            ret += ".";
            return ret;
        }

        /// <summary>
        /// Same nesting as GetItemName, without labels or a closing period: ("Pump", "In", "A", 2)
        /// gives "Pump, In, A, 2", and a connection id of 65535 is left out.
        /// </summary>
        public static string GetItemNameStatistic(string fbName, string portName, string conName, UInt16 connectionId)
        {
            var ret = fbName;
            if (!string.IsNullOrEmpty(portName))
            {
                ret += ", " + portName;
                if (!string.IsNullOrEmpty(conName))
                {
                    ret += ", " + conName;
                    if (connectionId != 65535)
                    {
                        ret += ", " + connectionId;
                    }
                }
            }
            return ret;
        }

        /// <summary>Gibt den formatierten Text aller Messages im Widget Textausgabe wieder</summary>
        public string GetOutputMessages(MessageItem mi)
        {
            // Uses no resource dictionary and drops the FB name and subject outputs.
            return GetOutputMessages(mi.FBGuid, mi.FBAddress, mi.ConnectorID, mi.ConnectionID, mi.ResultType,
                mi.MessageID, mi.MessageText, mi.StackTrace);
        }

        

        /// <summary>Gibt den formatierten Text aller Messages im Widget Textausgabe wieder</summary>
        public string GetOutputMessages(MessageItem mi, ResourceDictionary resDict)
        {
            // Passes an empty IP, control system name and receive time, so DoReplacements clears
            // those placeholders in port messages; the FB name and subject outputs are dropped.
            string fbName;
            string subject;
            return GetOutputMessages(mi.FBGuid, mi.FBAddress, mi.ConnectorID, mi.ConnectionID, mi.ResultType,
                mi.MessageID, mi.MessageText, mi.StackTrace, resDict, string.Empty, string.Empty, string.Empty, out fbName, out subject);

        }

        /// <summary>Gibt den formatierten Text aller Messages im Widget Textausgabe wieder</summary>
        public string GetOutputMessages(string fbGuid, UInt16 fbAddress, byte conId, UInt16 connectionId, ResultTypes resultType, SystemMessageId messageId, string[] messageText,
            string stackTrace)
        {
            string fbName;
            string subject;
            // Same as the item overload, with the fields given one by one.
            return GetOutputMessages(fbGuid, fbAddress, conId, connectionId, resultType, messageId, messageText, stackTrace, null, String.Empty, String.Empty, String.Empty, out fbName, out subject);

        }

        /// <summary>Gibt den formatierten Text aller Messages im Widget Textausgabe wieder</summary>
        public string GetOutputMessages(string fbGuid, UInt16 fbAddress, byte conId, UInt16 connectionId, ResultTypes resultType, SystemMessageId messageId, string[] messageText,
            string stackTrace, ResourceDictionary resDict, string ip, string csname, string receivedateTime, out string fbName, out string subject)
        {
            // Returns the text instead of logging it. fbName and subject stay empty unless the
            // message is a port message, in which case GetPortMessage sets them.
            var ret = string.Empty;
            fbName = string.Empty;
            subject = string.Empty;

            ret = GetMessageEnd(fbGuid, fbAddress, conId, connectionId, resDict);

            var message = Globals.GetResourceViewModelValue("VIL_MESSAGE_SM_" + ((int)messageId), resDict);
            int intValue;
            // Unlike LogOutputMessages, the 6001 substitution here needs the first text to parse
            // as an int, and the key uses the parsed value: the text "007" gives the key
            // VIL_MESSAGE_WITHSM_ID_7. A non-numeric text is left as it is.
            if ((int)messageId == 6001 && messageText.Length > 0 && int.TryParse(messageText[0], out intValue))
            {
                //Change second parameter to name of the control system
                messageText[0] = Globals.GetResourceViewModelValue("VIL_MESSAGE_WITHSM_ID_" + intValue, resDict);
            }

            message = string.Format(message, messageText);

            // Result types without a case give an empty string, as does the default branch;
            // stackTrace is not part of the returned text.
            switch (resultType)
            {
                case ResultTypes.INFO:
                    return "DEBUG MESSAGE: " + message + ret;
                case ResultTypes.WARNING:
                    return "WARNING MESSAGE: " + message + ret;
                case ResultTypes.ERROR:
                    return "ERROR MESSAGE: " + message + ret;
                case ResultTypes.ALARM:
                    return "FATAL MESSAGE: " + message + ret;
                case ResultTypes.PORTMESSAGE:
                    return GetPortMessage(fbGuid, fbAddress, message, ret, messageText, resDict, ip, csname, receivedateTime, out fbName, out subject);
#pragma warning disable 612
                case ResultTypes.TRACE:
#pragma warning restore 612
                    return "SERVICE LOG: " + message + ret;
                default:
                    break;
            }

            return string.Empty;
            
        }

        /// <summary>
        /// Works like LogPortMessage but returns the text. It first replaces the #FB#, #CSNAME#,
        /// #TIMERECEIVE# and #IP# placeholders in the template, and reports the block name and the
        /// entry's DefaultMessageSubject through the out parameters. fbname is the block's Name
        /// even when the entry is missing, and empty when the block is missing; subject is set only
        /// when the entry is found.
        /// </summary>
        private string GetPortMessage(string fbGuid, UInt16 fbAddress, string messageBegin, string messageEnd, string[] messageText,  ResourceDictionary resDict, string ip, string csname, string receivedateTime, out string fbname, out string subject)
        {
            var functionblock = FindFunctionblock(fbGuid);
            subject = string.Empty;
            if (functionblock != null)
            {
                fbname = functionblock.Name;

                var message = functionblock.Messages.SingleOrDefault(x => x.Address == fbAddress);
                if (message != null)
                {
                    subject = message.DefaultMessageSubject;
                    if (!string.IsNullOrEmpty(messageBegin))
                    {
                        messageBegin += " ";
                    }


                    var msgText = message.DefaultMessageText;
                    // Placeholders are replaced before string.Format, so the inserted values also
                    // pass through the format step. A value containing a brace makes the format
                    // step throw, which sends the text to the fallback below.
                    msgText = DoReplacements(msgText, functionblock.Name, ip, csname, receivedateTime);
                        
                    try
                    {
                        object[] varParam = new object[messageText.Length];
                        for (int i = 0; i < messageText.Length; i++)
                        {
                            double dValue;
                            if (ConvertMfc.TryParseAnyDouble(messageText[i], out dValue))
                            {
                                varParam[i] = dValue;
                            }
                            else
                            {
                                varParam[i] = messageText[i];
                            }

                        }
                        msgText = string.Format(msgText, varParam);
                    }
                    catch (Exception ec)
                    {
                        //Fallback
                        for (int i = 0; i < messageText.Length; i++)
                        {
                            msgText = msgText.Replace("{" + i + "}", messageText[i]);
                        }
                    }
                    var output = messageBegin + string.Format(Globals.GetResourceValue("VIL_TEXTS_PortMessageText", resDict), msgText) + messageEnd;


                    // EMPTY returns the filled text alone, without the system text, wrapper
                    // template or suffix; unknown ConfigType values give an empty string.
                    switch ((MessagePortTypes) message.ConfigType)
                    {
                        case MessagePortTypes.INFO:
                            return "DEBUG MESSAGE: " + output;

                        case MessagePortTypes.WARNING:
                            return "WARNING MESSAGE: " + output;

                        case MessagePortTypes.ERROR:
                            return "ERROR MESSAGE: " + output;

                        case MessagePortTypes.ALARM:
                            return "FATAL MESSAGE: " + output;

                        case MessagePortTypes.EMPTY:
                            return msgText;
                        default:
                            return string.Empty;
                    }

                }
                else
                {
                    return string.Format(Globals.GetResourceValue("VIL_MESSAGE_WITHFBGUID_ID_23008", resDict), fbGuid,
                        fbAddress);
                }
            }
            else
            {
                fbname = string.Empty;

                return string.Format(Globals.GetResourceValue("VIL_MESSAGE_WITHFBGUID_ID_23020",resDict), fbGuid);
            }
        }


        /// <summary>
        /// Builds the suffix and the system text as GetOutputMessages does, but without the 6001
        /// substitution, and leaves the rest to GetPortMessageSimple, which assigns type, fbname
        /// and subject as out parameters.
        /// </summary>
        public string GetPortMessages(out MessagePortTypes type, string fbGuid, UInt16 fbAddress, byte conId, UInt16 connectionId, ResultTypes resultType, SystemMessageId messageId, string[] messageText,
            string stackTrace, ResourceDictionary resDict, string ip, string csname, string receivedateTime, out string fbname, out string subject)
        {
            var messageEnd = GetMessageEnd(fbGuid, fbAddress, conId, connectionId, resDict);

            var message = Globals.GetResourceViewModelValue("VIL_MESSAGE_SM_" + ((int)messageId), resDict);

            message = string.Format(message, messageText);

            return GetPortMessageSimple(out type, fbGuid, fbAddress, message, messageEnd, messageText, resDict, ip, csname, receivedateTime, out fbname, out subject);
        }

        

        /// <summary>
        /// Static and independent of any schema: replaces every occurrence of each placeholder, in
        /// the order FB, CSNAME, TIMERECEIVE, IP. Example: "#FB# on #CSNAME#" with fb "Pump" and
        /// csname "Plant" gives "Pump on Plant". Because of this order, a value inserted for #FB#
        /// that itself contains #IP# is replaced in the last step.
        /// </summary>
        public static string DoReplacements(string formattedMessage, string fb, string ip,  string csname, string receivedateTime)
        {
            if (formattedMessage.Contains("#FB#"))
            {
                formattedMessage = formattedMessage.Replace("#FB#", fb);
            }
            if (formattedMessage.Contains("#CSNAME#"))
            {
                formattedMessage = formattedMessage.Replace("#CSNAME#", csname);
            }
            if (formattedMessage.Contains("#TIMERECEIVE#"))
            {
                formattedMessage = formattedMessage.Replace("#TIMERECEIVE#", receivedateTime);
            }
            if(formattedMessage.Contains("#IP#"))
            {
                formattedMessage = formattedMessage.Replace("#IP#", ip);
            }
            return formattedMessage;
        }
        #endregion

        #endregion

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        /// <summary>
        /// Gives the root function block, each module and each interface a reference back to this
        /// schema and initializes them, in that order, then marks the schema as initialized. The
        /// flag is set last, so if an initializer throws, a later call starts over from the root.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
                return;

            this.Functionblock.Schema = this;
            this.Functionblock.Initialize();

            // Modules and Interfaces are checked for null because their setters accept null.
            if (this.Modules != null)
			{
                foreach (var mod in this.Modules)
				{
                    mod.Schema = this;
                    mod.Initialize();
                }
            }

            if (Interfaces != null)
            {
                foreach (var interfc in Interfaces)
                {
                    interfc.Schema = this;
                    interfc.Initialize();
                }
            }



            _isInitialized = true;
        }

        /// <summary>
        /// Converts the current schema in an visualization array (to send over the network)
        /// </summary>
        public byte[] ToVisualizationArrayZipped()
        {
            // Uses SerializeSilverlight, not the SerializeMfc format of Serialize, and then
            // compresses the bytes with ZipManager.
            return ZipManager.Zip(SerializeSilverlight.Serialize(this));
        }

        /// <summary> Creates a schema from an byte array sended over the network</summary>
        public void CreateFromArray(byte[] system)
        {
            // Reads the bytes into this object with the schema's own SerializeMfc instance, so the
            // loaded items are added to what the schema already holds.
            using (var memoryStream = new MemoryStream(system))
            {
                
                DeSerialize(_serializer, memoryStream);
            }
        }

        public void CreateFromArrayZipped(byte[] zippedsystem)
        {
            // Unzips with ZipManager and reads the result through CreateFromArray.
            var unzipSystem = ZipManager.UnZip(zippedsystem);

            CreateFromArray(unzipSystem);
        }

        #region ItemselectorData compatibility problem solving

        /// <summary>
        /// Serializer used by CreateFromArray; Serialize and DeSerialize otherwise receive their
        /// serializer as a parameter.
        /// </summary>
        private SerializeMfc _serializer = new SerializeMfc(false);


        /// <summary>
        /// Format byte that Serialize writes first; it decides which trailing sections follow. It
        /// defaults to 5, the newest format, which DeSerialize reads in full.
        /// </summary>
        private byte _versionNumber = 5;

        /// <summary>
        /// Maps a release to the format byte and passes the same release on to the root block,
        /// every module and every interface so their own output matches. Example: Norvorio2015 and
        /// Norvorio2016 both give 4, so Serialize writes vector graphics but no subscription
        /// counters; an unlisted release gives 5.
        /// </summary>
        public void SetSerializeCompatiblity(SerializeVersion version)
        {
            {
                switch (version)
                {
                    case SerializeVersion.DormeRel1003:
                        _versionNumber = 1;
                        break;

                    case SerializeVersion.DormeRel1007:
                    case SerializeVersion.DormeRel1008:
                        _versionNumber = 1;
                        break;

                    case SerializeVersion.DormeRel1010:
                        _versionNumber = 2;
                        break;

                    case SerializeVersion.Norvorio2009:
                    case SerializeVersion.Norvorio2010:
                    case SerializeVersion.Norvorio2011:
                    case SerializeVersion.Norvorio2012:
                    case SerializeVersion.Norvorio2013:
                        _versionNumber = 3;
                        break;

                    case SerializeVersion.Norvorio2015:
                        _versionNumber = 4;
                        break;

                    case SerializeVersion.Norvorio2016:
                        _versionNumber = 4;
                        break;

                    case SerializeVersion.Norvorio2017:
                        _versionNumber = 5;
                        break;

                    default:
                        _versionNumber = 5;
                        break;
                }
                // The root block is used without a null check, so this call throws after Dispose
                // has set it to null.
                Functionblock.SetSerializeCompatiblity(version);
                foreach (var module in Modules)
                {
                    module.SetSerializeCompatiblity(version);
                }

                foreach (var modul in Interfaces)
                {
                    modul.SetSerializeCompatiblity(version);
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes the format byte chosen by SetSerializeCompatiblity, the fixed header fields, the
        /// function block tree and the modules, then one more section for each format level above
        /// 1: images at 2, interfaces at 3, vector graphics at 4 and subscription counters at 5.
        /// Each counted section is its count followed by its items, and DeSerialize must read them
        /// in exactly this order.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            Console.WriteLine("serialize");


            //Version Number
            stream.WriteByte(_versionNumber);
            // Header order: Version, ControlSystemId, Name, Description, Created, the normal and
            // then the expert password, StatisticMode, WebExportDate.
            stream.Write(serializer.SerializeInt(this.Version));
            stream.Write(serializer.SerializeString(ControlSystemId));
            stream.Write(serializer.SerializeString(Name));
            stream.Write(serializer.SerializeString(Description));
            stream.Write(serializer.SerializeDateTime(Created));
            stream.Write(serializer.SerializeString(NormalModePassword));
            stream.Write(serializer.SerializeString(ExpertModePassword));
            // StatisticMode is written as a single byte, so its value must fit in a byte to read
            // back unchanged.
            stream.WriteByte((byte)StatisticMode);
            stream.Write(serializer.SerializeDateTime(WebExportDate));

            serializer.Serialize(stream, this.Functionblock);

            serializer.SerializeCount(stream, (UInt32)Modules.Count);
            foreach (var module in Modules)
            {
                serializer.Serialize(stream, module);
            }

            // The sections build on each other: format byte 3 writes images and interfaces, and
            // format byte 1 writes neither.
            if (_versionNumber > 1)
            {
                serializer.SerializeCount(stream, (UInt32)Images.Count);

                foreach (var kvp in Images)
                {
                    stream.Write(serializer.SerializeString(kvp.Key));
                    stream.Write(serializer.SerializeString(kvp.Value));
                }
            }

            if (_versionNumber > 2)
            {
                serializer.SerializeCount(stream, (UInt32)Interfaces.Count);
                foreach (var module in Interfaces)
                {
                    serializer.Serialize(stream, module);
                }
            }


            if (_versionNumber > 3)
            {
                serializer.SerializeCount(stream, (UInt32)VectorGraphics.Count);
                foreach (var kvp in VectorGraphics)
                {
                    stream.Write(serializer.SerializeString(kvp.Key));
                    stream.Write(serializer.SerializeString(kvp.Value));
                }
            }

            if (_versionNumber > 4)
            {
                // The counter section writes the array length and then each value as an unsigned
                // short.
                serializer.SerializeCount(stream, (UInt32)LANREROSubscriptionCount.Length);
                foreach (var onsToRequest in LANREROSubscriptionCount)
                {
                    stream.Write(serializer.SerializeUshort(onsToRequest));
                }
            }
        }

        /// <summary>
        /// Reads the format byte and then the sections that format holds. Bytes 1 to 5 are
        /// supported; any other value throws NotSupportedException after that one byte has been
        /// read. Loaded modules, images, interfaces and vector graphics are added to the existing
        /// collections, and the function block tree is read into the current root object.
        /// </summary>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            Console.WriteLine("deserialize");


            {
            int responseCount;
            // ReadByte returns -1 at the end of the stream; cast to byte this becomes 255, which
            // matches no branch and throws NotSupportedException.
            var versionNumber = (byte)stream.ReadByte();
            if (versionNumber == 5)
            {
                this.Version = serializer.DeSerializeInt(stream);
                ControlSystemId = serializer.DeSerializeString(stream);
                Name = serializer.DeSerializeString(stream);
                Description = serializer.DeSerializeString(stream);
                Created = serializer.DeSerializeDateTime(stream);
                NormalModePassword = serializer.DeSerializeString(stream);
                ExpertModePassword = serializer.DeSerializeString(stream);
                // Goes through the StatisticMode setter, so Stage4 to Stage6 arrive as Stage2 or
                // Stage3.
                StatisticMode = (StatisticModes) (byte) stream.ReadByte();
                WebExportDate = serializer.DeSerializeDateTime(stream);

                serializer.DeSerialize(stream, this.Functionblock);

                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var item = new Module();
                    serializer.DeSerialize(stream, item);
                    this.Modules.Add(item);
                }


                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var key = serializer.DeSerializeString(stream);
                    var value = serializer.DeSerializeString(stream);
                    // Dictionary.Add throws ArgumentException for a key already present, so
                    // loading into a schema that already holds the same image key fails.
                    Images.Add(key, value);
                }


                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var item = new CommunicationInterface();
                    serializer.DeSerialize(stream, item);
                    Interfaces.Add(item);
                }


                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var key = serializer.DeSerializeString(stream);
                    var value = serializer.DeSerializeString(stream);
                    VectorGraphics.Add(key, value);
                }


                responseCount = (int) serializer.DeSerializeCount(stream);
                // The stored count is capped at the local array length, so the array is never
                // overrun; when fewer values are stored, the remaining slots keep their current
                // values.
                var subscriptionCount = Math.Min(responseCount, LANREROSubscriptionCount.Length);
                for (var i = 0; i < subscriptionCount; i++)
                {
                    var ons = serializer.DeSerializeUshort(stream);
                    LANREROSubscriptionCount[i] = ons;
                }
                return;
            }
            // Format 4 holds everything except the subscription counters, which keep their current
            // values.
            if (versionNumber == 4)
            {
                this.Version = serializer.DeSerializeInt(stream);
                ControlSystemId = serializer.DeSerializeString(stream);
                Name = serializer.DeSerializeString(stream);
                Description = serializer.DeSerializeString(stream);
                Created = serializer.DeSerializeDateTime(stream);
                NormalModePassword = serializer.DeSerializeString(stream);
                ExpertModePassword = serializer.DeSerializeString(stream);
                StatisticMode = (StatisticModes) (byte) stream.ReadByte();
                WebExportDate = serializer.DeSerializeDateTime(stream);

                serializer.DeSerialize(stream, this.Functionblock);

                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var item = new Module();
                    serializer.DeSerialize(stream, item);
                    this.Modules.Add(item);
                }


                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var key = serializer.DeSerializeString(stream);
                    var value = serializer.DeSerializeString(stream);
                    Images.Add(key, value);
                }


                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var item = new CommunicationInterface();
                    serializer.DeSerialize(stream, item);
                    Interfaces.Add(item);
                }


                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var key = serializer.DeSerializeString(stream);
                    var value = serializer.DeSerializeString(stream);
                    VectorGraphics.Add(key, value);
                }
                return;
            }
            // Format 3 stops after the interfaces, so vector graphics stay as they are.
            if (versionNumber == 3)
            {
                this.Version = serializer.DeSerializeInt(stream);
                ControlSystemId = serializer.DeSerializeString(stream);
                Name = serializer.DeSerializeString(stream);
                Description = serializer.DeSerializeString(stream);
                Created = serializer.DeSerializeDateTime(stream);
                NormalModePassword = serializer.DeSerializeString(stream);
                ExpertModePassword = serializer.DeSerializeString(stream);
                StatisticMode = (StatisticModes) (byte) stream.ReadByte();
                WebExportDate = serializer.DeSerializeDateTime(stream);

                serializer.DeSerialize(stream, this.Functionblock);

                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var item = new Module();
                    serializer.DeSerialize(stream, item);
                    this.Modules.Add(item);
                }


                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var key = serializer.DeSerializeString(stream);
                    var value = serializer.DeSerializeString(stream);
                    Images.Add(key, value);
                }


                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var item = new CommunicationInterface();
                    serializer.DeSerialize(stream, item);
                    Interfaces.Add(item);
                }
                return;
            }
            // Format 2 stops after the images.
            if (versionNumber == 2)
            {
                this.Version = serializer.DeSerializeInt(stream);
                ControlSystemId = serializer.DeSerializeString(stream);
                Name = serializer.DeSerializeString(stream);
                Description = serializer.DeSerializeString(stream);
                Created = serializer.DeSerializeDateTime(stream);
                NormalModePassword = serializer.DeSerializeString(stream);
                ExpertModePassword = serializer.DeSerializeString(stream);
                StatisticMode = (StatisticModes) (byte) stream.ReadByte();
                WebExportDate = serializer.DeSerializeDateTime(stream);

                serializer.DeSerialize(stream, this.Functionblock);

                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var item = new Module();
                    serializer.DeSerialize(stream, item);
                    this.Modules.Add(item);
                }


                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var key = serializer.DeSerializeString(stream);
                    var value = serializer.DeSerializeString(stream);
                    Images.Add(key, value);
                }
                return;
            }
            // Format 1 holds only the header, the function block tree and the modules.
            if (versionNumber == 1)
            {
                this.Version = serializer.DeSerializeInt(stream);
                ControlSystemId = serializer.DeSerializeString(stream);
                Name = serializer.DeSerializeString(stream);
                Description = serializer.DeSerializeString(stream);
                Created = serializer.DeSerializeDateTime(stream);
                NormalModePassword = serializer.DeSerializeString(stream);
                ExpertModePassword = serializer.DeSerializeString(stream);
                StatisticMode = (StatisticModes) (byte) stream.ReadByte();
                WebExportDate = serializer.DeSerializeDateTime(stream);

                serializer.DeSerialize(stream, this.Functionblock);

                responseCount = (int) serializer.DeSerializeCount(stream);
                for (var i = 0; i < responseCount; i++)
                {
                    var item = new Module();
                    serializer.DeSerialize(stream, item);
                    this.Modules.Add(item);
                }
                return;
            }

            throw new NotSupportedException("Unsupported serializer version: " + versionNumber);
        }
        }

        /// <summary>
        /// Resource keys for statistic axis units, used as the keys of DefaultAxisUnits and
        /// CompatibilityAxisUnits. The fields are public and not readonly, so changing one later
        /// does not change the keys already stored in those tables.
        /// </summary>
        public static class Axis
        {
            public static string Temperature = "VIL_STATISTIC_UNIT_1";
            public static string Resistance = "VIL_STATISTIC_UNIT_11";
            public static string Voltage = "VIL_STATISTIC_UNIT_2";
            public static string Current = "VIL_STATISTIC_UNIT_3";
            public static string Power = "VIL_STATISTIC_UNIT_4";
            public static string Energy = "VIL_STATISTIC_UNIT_5";
            public static string Percent = "VIL_STATISTIC_UNIT_6";
            public static string FillLevel = "VIL_STATISTIC_UNIT_7";
            public static string WaterDischarge = "VIL_STATISTIC_UNIT_8";
            public static string VolumeFlow = "VIL_STATISTIC_UNIT_9";
            public static string Numbers = "VIL_STATISTIC_UNIT_10";
            public static string Volume = "VIL_STATISTIC_UNIT_12";
            public static string Pressure = "VIL_STATISTIC_UNIT_13";
            public static string ActiveEnergy = "VIL_STATISTIC_UNIT_14";
            public static string ReactiveEnergy = "VIL_STATISTIC_UNIT_15";
            public static string Powerfactor = "VIL_STATISTIC_UNIT_16";
            public static string OperationTime = "VIL_STATISTIC_UNIT_17";
            public static string Flow = "VIL_STATISTIC_UNIT_18";
            public static string Length = "VIL_STATISTIC_UNIT_19";
            public static string Speed = "VIL_STATISTIC_UNIT_20";
            public static string Acceleration = "VIL_STATISTIC_UNIT_21";
            public static string AmountOfSubstance = "VIL_STATISTIC_UNIT_22";
            public static string Angle = "VIL_STATISTIC_UNIT_23";
            public static string Area = "VIL_STATISTIC_UNIT_24";
            public static string ArealDensity = "VIL_STATISTIC_UNIT_25";
            public static string CatalyticActivity = "VIL_STATISTIC_UNIT_26";
            public static string DataTransferRate = "VIL_STATISTIC_UNIT_27";
            public static string Density = "VIL_STATISTIC_UNIT_28";
            public static string PartsPerMillion = "VIL_STATISTIC_UNIT_29";
            public static string Decibel = "VIL_STATISTIC_UNIT_30";
            public static string Capacitance = "VIL_STATISTIC_UNIT_31";
            public static string ElectricCharge = "VIL_STATISTIC_UNIT_32";
            public static string Conductance = "VIL_STATISTIC_UNIT_33";
            public static string Conductivity = "VIL_STATISTIC_UNIT_34";
            public static string ElectricInductance = "VIL_STATISTIC_UNIT_35";
            public static string Force = "VIL_STATISTIC_UNIT_36";
            public static string Frequency = "VIL_STATISTIC_UNIT_37";
            public static string Illuminance = "VIL_STATISTIC_UNIT_38";
            public static string Intensity = "VIL_STATISTIC_UNIT_39";
            public static string LuminousFlux = "VIL_STATISTIC_UNIT_40";
            public static string LuminousIntensity = "VIL_STATISTIC_UNIT_41";
            public static string MagneticFlux = "VIL_STATISTIC_UNIT_42";
            public static string MagneticFluxDensity = "VIL_STATISTIC_UNIT_43";
            public static string Radioactivity = "VIL_STATISTIC_UNIT_44";
            public static string RadiationDoseAbsorbed = "VIL_STATISTIC_UNIT_45";
            public static string RadiationDoseEffective = "VIL_STATISTIC_UNIT_46";
            public static string RadiationSpecificActivity = "VIL_STATISTIC_UNIT_47";
            public static string SolidAngle = "VIL_STATISTIC_UNIT_48";
            public static string FillMeter = "VIL_STATISTIC_UNIT_49";
            public static string WattHour = "VIL_STATISTIC_UNIT_50";
            public static string GalonsPerMinute = "VIL_STATISTIC_UNIT_51";
            public static string PSI = "VIL_STATISTIC_UNIT_52";
            public static string m3pSec = "VIL_STATISTIC_UNIT_53";
            public static string KiloVolt = "VIL_STATISTIC_UNIT_54";
            public static string KiloWatt = "VIL_STATISTIC_UNIT_55";
            public static string MegaWatt = "VIL_STATISTIC_UNIT_56";
            public static string MWh = "VIL_STATISTIC_UNIT_57";
            public static string MVArh = "VIL_STATISTIC_UNIT_58";
        }

        #region IDisposable Support

        /// <summary>
        /// Disposes the root block, every module and every interface, then drops the root and
        /// empties both collections; a second call finds nothing left to dispose. After this,
        /// methods that walk the tree from the root throw NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            if (this._functionblock != null)
            {
                this._functionblock.Dispose();
            }

            foreach (var module in this._modules)
            {
                module.Dispose();
            }

            foreach (var communicationInterface in this._interfaces)
            {
                communicationInterface.Dispose();
            }

            _functionblock = null; 
            _modules.Clear();
            _interfaces.Clear();
        }

        #endregion
    }
}
