using System;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Modules
{
    /// <summary>
    /// Objektname von jedem Gerät an der Schnittstelle, wie FutusModulMfc; RailogMfc u.s.w.
    /// </summary>
    public class AnyModulMfc : IDisposable,ISerializeMfc
    {
        /// <summary>
        /// Parameter für DIO's notwendig
        /// </summary>
        public object Parameter;

        private bool isActive = true;
        private Dictionary<CustomSettingsType, object> settings = new Dictionary<CustomSettingsType, object>();
        private Dictionary<byte, object> extraList = new Dictionary<byte, object>();

        /// <summary>
        /// Hardwaretyp
        /// </summary>
        private HWSeries hwSerie;
        /// <summary>
        /// Erweiterte Moduleigenschaften
        /// </summary>
        private ModulSettings options;

        /// <summary>
        /// Anzahl der Kanäle
        /// </summary>
        private int pinCount;
        /// <summary>
        /// Die Seriennummer von angeschlossenen Modul
        /// </summary>
        private ulong modulID;
        /// <summary>
        /// Standard-Eigenschaften von angeschlossenen Modul
        /// </summary>
        public ushort ModulType;

        /// <summary>
        /// Liste von bekanten Firmwares für die Bedarfgerechte unterstützung
        /// </summary>
        public ushort FirmwareID;

        /// <summary>
        /// Ursprung: selectedCOM, aber wird nicht im Regeln verwendet
        /// Die Schnittstellenummer von einer Schnittstellen-Bank
        /// </summary>
        public int CommID;

        /// <summary>
        /// Alle Informationen über die Kommunikationsart
        /// Jedes Gerät kommuniziert über eine zugewiesene Methode
        /// der Methods sind in CommuncationInterfaceTypes definiert 
        /// </summary>
        private CommunicationInterface connection;

        /// <summary>
        /// Schnittstelencluster von dem Gerät
        /// </summary>
        private IComPortMfc comPort;

        /// <summary>
        /// Das Mutterobjekt von alle Projektobjekten
        /// </summary>
        private SchemaMfc schema;


        /// <summary>
        /// Alle abgefragten Port von dem Gerät
        /// </summary>
        public PortBaseMfcList PortListMfc = new PortBaseMfcList();

        /// <summary>
        /// Nicht mehr für neue Settings verwenden! Nur mehr aus Kompatibilitätsgründen vorhanden!
        /// </summary>
        [Obsolete("Nicht mehr für neue Settings verwenden! Nur mehr aus Kompatibilitätsgründen vorhanden!")]
        public string Custom1 = string.Empty;
        /// <summary>
        /// Nicht mehr für neue Settings verwenden! Nur mehr aus Kompatibilitätsgründen vorhanden!
        /// </summary>
        [Obsolete("Nicht mehr für neue Settings verwenden! Nur mehr aus Kompatibilitätsgründen vorhanden!")]
        public string Custom2 = string.Empty;

        /// <summary>
        /// Für DeSerialisierung, es kann nur diese Version Deserialized werden, standardisierung: 3.3X
        /// </summary>
        private byte serializeVersion = 6;
        /// <summary>
        /// Die DeSerialisierte Version
        /// </summary>
        private byte deserializedVersion;

        /// <summary>
        /// Instanziiert ein neues <see cref="AnyModulMfc"/>
        /// </summary>
        public AnyModulMfc(SchemaMfc schema)
        {
            this.schema = schema;
            this.connection = new CommunicationInterface(this.schema);
        }

        /// <summary>
        /// Liefert oder setzt die IsActive
        /// </summary>
        /// <remarks>
        /// Wenn Modul aktiv ist, also an System angebunden ist.
        /// </remarks>
        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
            }
        }

        /// <summary>
        /// Liste für Erweiterungseigenschaften 
        /// </summary>
        public Dictionary<CustomSettingsType, object> Settings
        {
            get
            {
                return settings;
            }
        }

        /// <summary>
        /// Liste für Erweiterungseigenschaften 
        /// </summary>
        public Dictionary<byte, object> ExtraList
        {
            get
            {
                return extraList;
            }
        }


        #region Hardwareeigenschaften

        /// <summary>
        /// Liefert oder setzt die HardwareSerie
        /// </summary>
        public HWSeries HWSerie
        {
            get
            {
                return hwSerie;
            }
            set
            {
                hwSerie = value;
            }
        }

        /// <summary>
        /// Liefert oder setzt die Options
        /// </summary>
        public ModulSettings Options
        {
            get
            {
                return options;
            }
            set
            {
                options = value;
            }
        }

        /// <summary>
        /// Liefert oder setzt die PinCount
        /// </summary>
        public int PinCount
        {
            get
            {
                return pinCount;
            }
            set
            {
                pinCount = value;
            }
        }

        #endregion

        /// <summary>
        /// The module group of the module's series (series number times ten, e.g. 600 for series
        /// 60).
        /// </summary>
        public ushort ModuleGroup
        {
            get { return (ushort)((ushort)HWSerie * 10); }
        }

        /// <summary>
        /// Liefert die ID
        /// </summary>
        public ulong ID
        {
            get
            {
                if (ModulType == 1) // objektvariable
                {
                    // Fixed id for module type 1, the system-variable object. It does not depend
                    // on Address or the interface.
                    return 6553565535;
                }

                // SME-Modul
                if (ModulType == 98)
                {
                    // Default UDP port, used when neither Settings nor Custom1 gives one.
                    ushort sp = 47808; //default=47808

                    // Reading ID has a side effect: the first call for type 98 adds the UDP port
                    // to Settings, taken from Custom1 if it is set. Later saves then include it.
                    if (!Settings.ContainsKey(CustomSettingsType.UDPServerPort))
                    {
                        if (string.IsNullOrEmpty(Custom1))
                        {
                            Settings.Add(CustomSettingsType.UDPServerPort, (ushort)47808);
                        }
                        else
                        {
                            Settings.Add(CustomSettingsType.UDPServerPort, Custom1);
                        }
                    }
                    // Convert.ToUInt16 throws if Custom1 holds text that is not a number from 0 to
                    // 65535.
                    sp = Convert.ToUInt16(Settings[CustomSettingsType.UDPServerPort]);

                    // Concatenates decimal digits: Address, then port, then the interface id
                    // padded to two digits. Example: Address 12, port 47808, interface 3 gives
                    // 124780803. A long result can overflow ulong, and Convert then throws.
                    return Convert.ToUInt64(string.Format("{0}{1}{2:00}", Address, sp, ConnectionObject.ID)); // ip + udp-port + id
                }
                else if (HWSerie == HWSeries.Wago750 && !string.IsNullOrEmpty(Custom1))
                {
                    // Wertebereichserweiterung für Wago um eine Dezimalstelle auf 7 setzen damit bis Adress-255/1023 für Wago gibt. Die Bits verschieben sich.
                    // so gibt es auch keine Dublikate mit IFS-Moduladressen, in der Gruppenansicht wird Wago mit 7 Stellen und IFS mit 8 Stellen dargestellt.
                    // Beispiel: Wago  (13.373.080 ID: 1337308 Port P0)  251334083
                    // Beispiel: IFS   (21.082.198 ID: 2108219 Port P2)  210821982
                    return Convert.ToUInt64(string.Format("{0}{1}{2:00}", Address, Custom1, ConnectionObject.ID)); // ip + port + id
                }
                else
                {
                    // Example: Address 42 with interface id 3 gives 4200003. Interface ids of
                    // 100000 or more would run into the address digits.
                    return Address * 100000 + ConnectionObject.ID; // ip + id
                }
            }
        }

        /// <summary>
        /// Liefert oder setzt die Adresse des Gerätes
        /// </summary>
        public ulong Address
        {
            get
            {
                return modulID;
            }
            set
            {
                modulID = value;
            }
        }

        /// <summary>
        /// Liefert oder setzt die ConnectionObject
        /// Endgerät-Schnittstelle des ausgewählten Gerätes
        /// </summary>
        public CommunicationInterface ConnectionObject
        {
            get
            {
                return connection;
            }
            set
            {
                // The ports are taken out of the schema under the old interface, and put back only
                // after the new one is set. This order re-registers them under the new interface.
                // A null Schema throws here, for example after Dispose.
                IterateSchemaPorts(false);
                connection = value;
                IterateSchemaPorts(true);

            }
        }

        void IterateSchemaPorts(bool add)
        {
            if (add)
            {
                for (int i = 0; i < PortListMfc.Count; i++)
                {
                    PortBaseMfc Port = PortListMfc.Values[i];
                    if (Port != null) // Zur Sicherheit ?
                    {
                        Schema.AddPort(Port);
                    }
                }
            }
            else
            {
                for (int i = 0; i < PortListMfc.Count; i++)
                {
                    PortBaseMfc Port = PortListMfc.Values[i];
                    if (Port != null) // Zur Sicherheit ?
                    {
                        Schema.RemovePort(Port);
                    }
                }
            }
        }

        /// <summary>
        /// Liefert oder setzt die ComPort
        /// </summary>
        public IComPortMfc ComPort
        {
            get
            {
                return comPort;
            }
            set
            {
                comPort = value;
            }
        }

        /// <summary>
        /// Liefert die Schema
        /// </summary>
        public Connect.SchemaMfc Schema
        {
            get
            {
                return schema;
            }
        }

        /// <summary>
        /// Fügt des angebundene Port der Gerätekomunikation zu 
        /// </summary>
        /// <param name="port">
        /// Name des Ports
        /// </param>
        public void AddPort(PortBaseMfc port)
        {
            // 65535 marks a port with no index on this module yet, so it gets the next free index.
            if (port.MAddress == 65535) // 65535 ist Defaultwert, Portindex am Modul
            {
                port.MAddress = GetNextMAddress();
            }

            this.PortListMfc.AddM(port);
        }

        /// <summary>
        /// Entfenrt der angebundene Port der Gerätekomunikation zu 
        /// </summary>
        /// <param name="port">
        /// Name des Ports
        /// </param>
        public void RemovePort(PortBaseMfc port)
        {
            // The port leaves the schema first. The Schema check allows removal after Dispose has
            // cleared the schema.
            if (this.Schema != null)
            {
                this.Schema.RemovePort(port);
            }
            this.PortListMfc.Remove(port);
        }

        /// <summary>
        /// Sucht der angebundene Port der Gerätekomunikation
        /// </summary>
        /// <param name="iMAddress">
        /// Die Nummer des Ports
        /// </param>
        public PortBaseMfc FindMAddress(int iMAddress)
        {
            return PortListMfc.FindMAddress(iMAddress);
        }

        /// <summary>
        /// Prüft ob der Port schon zugewiesen ist
        /// </summary>
        /// <param name="port">
        /// Die zuprüfende Port
        /// </param>
        /// <returns>
        /// True = Port schon vorhanden
        /// False = Port noch nicht vorhanden
        /// </returns>
        public bool HasPortAssigned(PortBaseMfc port)
        {
            for (int i = 0; i < PortListMfc.Count; i++)
            {
                if (PortListMfc.Values[i] == port)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Entfernt alle Kommunikationsanknüpfungen 
        /// </summary>
        public virtual void Clear()
        {
            this.PortListMfc.Clear();
        }

        /// <summary>
        /// Liefert der nächsten Port der Gerätekomunikation
        /// </summary>
        /// <returns>
        /// Die nächsche Portnummer
        /// </returns>
        public ushort GetNextMAddress()
        {
            return PortListMfc.GetNextMAddress();
        }

        /// <summary>
        /// Stellt die Verbindung mit allen Schnittstellen, die bei der Initialize des Gerätes vorhanden ist 
        /// </summary>
        public void Initialize()
        {
            // A com port whose name contains "OPCEnguerra" is kept as it is. Every other module
            // looks up its com port by interface id. If none matches, ComPort becomes null and the
            // next line throws.
            if (ComPort == null || ComPort.ConnectInfo == null || !this.ComPort.ConnectInfo.Name.Contains("OPCEnguerra"))
            {
                this.ComPort = Schema.ComPorts.Find(FindComPortID);
            }

            this.ComPort.InitializeModul(this);
        }

        /// <summary>
        /// Entfernen alle vertagsbedingungen verwendete Schnittstelle eines Gerätes, wie Port-Anzahl u.s.w...
        /// </summary>
        public void UnInitialize()
        {
            if (ComPort == null || ComPort.ConnectInfo == null || !this.ComPort.ConnectInfo.Name.Contains("OPCEnguerra"))
            {
                this.ComPort = Schema.ComPorts.Find(FindComPortUnID);
            }
            this.ComPort.UnInitializeModul(this);
        }
        /// <summary>
        /// Vor Endgültige Löschen die Datei, oder bevor Vertragsbedingungen-Schnittstelle gestartet wird
        /// </summary>
        public virtual void Dispose()
        {
            this.PortListMfc.Dispose();
            this.schema = null;
            this.comPort = null;
        }

        /// <summary>
        /// Serialisiert das Modul mit dem Serializer des Schemas
        /// </summary>
        /// <param name="stream">
        /// Speicherobjekt
        /// </param>
        public void Serialize(Stream stream)
        {
            // Needs a schema, so this throws after Dispose.
            Serialize(schema.Serializer, stream);
        }

        /// <summary>
        /// DeSerialisiert das Modul mit dem Serializer des Schemas
        /// </summary>
        /// <param name="stream">
        /// Speicherobjekt
        /// </param>
        public void DeSerialize(Stream stream)
        {
            DeSerialize(schema.Serializer, stream);
        }

        /// <summary>
        /// Stellt die Complatiblitätversion von Serialisierungsmethode
        /// Auf alte Versionen kann bei DeSerialisierung eingesetzt werden
        /// Auf neue Versionen kann bei Serialisierung eingesetzt werden.
        /// </summary>
        /// <param name="version">
        /// Gerätetyp
        /// </param>
        public void SetSerializeCompatiblity(SerializeVersion version)
        {
            // Maps a target program version to the record version written by Serialize. Several
            // program versions share one record version.
            switch (version)
            {
                case SerializeVersion.V312:
                    serializeVersion = 2;
                    break;
                case SerializeVersion.V32x:
                    serializeVersion = 3;
                    break;
                case SerializeVersion.V33x:
                    serializeVersion = 4;
                    break;
                case SerializeVersion.V400:
                    serializeVersion = 4; // OPC-V4 initial compatible
                    break;
                case SerializeVersion.V410:
                case SerializeVersion.V420:
                    serializeVersion = 5;
                    break;
                case SerializeVersion.V500:
                case SerializeVersion.V501:
                case SerializeVersion.V502:
                    serializeVersion = 5;
                    break;
                case SerializeVersion.V510:
                    serializeVersion = 6; // IsActiveFlag
                    break;
                default:
                    serializeVersion = 6; // aktuell
                    break;
            }
        }

        /// <summary>
        /// Serialisiert der bei der Initialize vorhanden Schnittstellen-Methode
        /// </summary>
        /// <param name="stream">
        /// Speicherobjekt
        /// </param>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serializeVersion);

            // Versions below 3 store the address as a ushort, so addresses above 65535 lose their
            // upper bits.
            if (serializeVersion < 3) // alte Modul-Version
            {
                ushort iOldModulAddress = (ushort)Address; // Umwandeln auf ushort
                serializer.SerializeCount(stream, iOldModulAddress);
            }
            else
            {
                stream.Write(serializer.SerializeUlong(Address));
            }

            serializer.SerializeCount(stream, ModulType);
            serializer.SerializeCount(stream, FirmwareID);

            // Version 2 stores a firmware-class string instead of Custom1, Custom2 and the
            // interface id. DeSerialize case 2 uses it to find or create the interface again.
            if (serializeVersion == 2) // nur für VersionKompatibilität
            {
                string firmwareClass = string.Empty;
                // Any exception while reading the interface writes an empty string. On reading
                // back, an empty string is treated as the Futus interface.
                try // noch nicht ganz optimal 
                {
                    switch (this.ConnectionObject.Type)
                    {
                        case CommunicationInterfaceTypes.Futus:
                            firmwareClass = "Futus"; // keine Bedeutung mehr für Futus-Firmware, ist ein IFS für alle IFS - Objekte
                            break;
                        case CommunicationInterfaceTypes.MBus:
                            firmwareClass = "M-Bus"; // keine Bedeutung mehr für M-Bus, wird war als Hard-Firmware angezeigt.
                            break;
                        case CommunicationInterfaceTypes.KNXIP:
                            firmwareClass = this.ConnectionObject.GetStringSetting(InterfaceSettingIndex.IP);
                            break;
                    }
                }
                catch (Exception)
                {
                }
                stream.Write(serializer.SerializeString(firmwareClass));
            }
            else if (serializeVersion > 2)
            {
                stream.Write(serializer.SerializeString(Custom1));
                stream.Write(serializer.SerializeString(Custom2));
                serializer.SerializeCount(stream, (uint)ConnectionObject.ID); // Schnittstellennummer
            }
            // Each version writes all the fields of the lower versions, then its own. DeSerialize
            // reads them in the same order.
            if (serializeVersion > 3)
            {
                // V4
                stream.Write(serializer.SerializeCount((ushort)ExtraList.Count));
                foreach(KeyValuePair<byte,object> kvp in ExtraList)
                {
                    stream.Write(serializer.SerializeByte(kvp.Key));
                    // Values are written with ToString, so after a load every entry is a string
                    // whatever its type was before. A null value comes back as an empty string.
                    stream.Write(serializer.SerializeString(kvp.Value == null ? string.Empty : kvp.Value.ToString()));
                }
            }

            if (serializeVersion > 4)
            {
                stream.Write(serializer.SerializeBool(IsActive));
            }

            if (serializeVersion > 5)
            {
                stream.Write(serializer.SerializeInt(PinCount));
                // HWSerie is cast to ushort and Options to ulong. Enum values outside those ranges
                // would be cut off.
                stream.Write(serializer.SerializeUshort((ushort)HWSerie));
                stream.Write(serializer.SerializeUlong((ulong)Options));
                // V6
                stream.Write(serializer.SerializeCount((ushort)Settings.Count));
                foreach (KeyValuePair<CustomSettingsType, object> kvp in Settings)
                {
                    stream.Write(serializer.SerializeByte((byte)kvp.Key));
                    stream.Write(serializer.SerializeString(kvp.Value == null ? string.Empty : kvp.Value.ToString()));
                }
            }

        }

        /// <summary>
        /// DeSerialisiert der bei der Initialize vorhanden Schnittstellen-Methode
        /// </summary>
        /// <param name="stream">
        /// Speicherobjekt
        /// </param>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // Kept in a field so SetCompatibilitySettings can tell afterwards whether the record
            // had the version 6 fields.
            deserializedVersion = (byte)stream.ReadByte(); // DeSerialisierung von Modul nach dieser Version 

            switch (deserializedVersion)
            {
                case 1:
                    {
                        Address = (ushort)serializer.DeSerializeCount(stream);
                        ModulType = (ushort)serializer.DeSerializeCount(stream);
                        FirmwareID = (ushort)serializer.DeSerializeCount(stream);

                        if (ModulType == 1) // SDS-Modul
                        {
                            // Assigning through the property calls Schema.AddPort/RemovePort for
                            // the ports in PortListMfc.
                            ConnectionObject = new CommunicationInterface(schema); // keine Schnittstelle
                            ConnectionObject.ID = 65535; // eingetragen für System-Variable
                            return;
                        }

                        // Futus-Objekt von 3.2 und 3.3
                        CommunicationInterface ifConnection = this.Schema.Interfaces.FindType(CommunicationInterfaceTypes.Futus);
                        if (ifConnection == null) // gibts noch nicht
                        {
                            ifConnection = new CommunicationInterface(schema);
                            ifConnection.Type = CommunicationInterfaceTypes.Futus;
                            ifConnection.AddOrUpdateSetting(InterfaceSettingIndex.COM, "FB2");
                            this.Schema.Interfaces.Add(ifConnection);
                        }
                        ConnectionObject = ifConnection;
                    }
                    break;

                case 2:
                    {
                        Address = (ushort)serializer.DeSerializeCount(stream);
                        ModulType = (ushort)serializer.DeSerializeCount(stream);
                        FirmwareID = (ushort)serializer.DeSerializeCount(stream);
                        string firmwareClass = serializer.DeSerializeString(stream);

                        if (ModulType == 1) // SDS-Modul
                        {
                            ConnectionObject = new CommunicationInterface(schema); // keine Schnittstelle
                            ConnectionObject.ID = 65535; // eingetragen für System-Variable
                            return;
                        }

                        // An empty, "Futus" or "M-Bus" class comes from the two fixed values
                        // Serialize writes for version 2. Module type 91 picks M-Bus, and every
                        // other type picks Futus.
                        if (string.IsNullOrEmpty(firmwareClass) || firmwareClass == "Futus" || firmwareClass == "M-Bus") // aus alten Futusversionen
                        {
                            if (this.ModulType == 91) // M-Bus Standard Slave
                            {
                                // M-Bus Objekt von 3.2 und 3.3
                                CommunicationInterface ifConnection = this.Schema.Interfaces.FindType(CommunicationInterfaceTypes.MBus);
                                if (ifConnection == null) // gibts noch nicht
                                {
                                    ifConnection = new CommunicationInterface(schema);
                                    ifConnection.Type = CommunicationInterfaceTypes.MBus;
                                    ifConnection.AddOrUpdateSetting(InterfaceSettingIndex.COM, "MBus0");
                                    this.Schema.Interfaces.Add(ifConnection);
                                }
                                ConnectionObject = ifConnection;
                                return;
                            }
                            else
                            {
                                // Futus-Objekt von 3.2 und 3.3
                                CommunicationInterface ifConnection = this.Schema.Interfaces.FindType(CommunicationInterfaceTypes.Futus);
                                if (ifConnection == null) // gibts noch nicht
                                {
                                    ifConnection = new CommunicationInterface(schema);
                                    ifConnection.Type = CommunicationInterfaceTypes.Futus;
                                    ifConnection.AddOrUpdateSetting(InterfaceSettingIndex.COM, "FB2");
                                    this.Schema.Interfaces.Add(ifConnection);
                                }
                                ConnectionObject = ifConnection;
                                return;
                            }
                        }
                        else if (firmwareClass.Contains("ModbusMaster"))
                        {
                            // ModbusRTU-Objekt von 3.2
                            CommunicationInterface ifConnection = this.Schema.Interfaces.FindType(CommunicationInterfaceTypes.ModbusRTU);
                            if (ifConnection == null) // gibts noch nicht
                            {
                                ifConnection = new CommunicationInterface(schema);
                                ifConnection.Type = CommunicationInterfaceTypes.ModbusRTU;
                                // The COM value is the text before "ModbusMaster". The baud rate
                                // starts one character after where the match begins, not after its
                                // end.
                                int index = firmwareClass.IndexOf("ModbusMaster");
                                ifConnection.AddOrUpdateSetting(InterfaceSettingIndex.COM, firmwareClass.Substring(0, index)); // COM
                                ifConnection.AddOrUpdateSetting(InterfaceSettingIndex.BaudRate, firmwareClass.Substring(index + 1)); // BaudRate
                                this.Schema.Interfaces.Add(ifConnection);
                            }
                            ConnectionObject = ifConnection;
                            return;
                        }
                        else if (firmwareClass.Contains("EnceanESP3"))
                        {
                            // EnceanESP3-Objekt von 3.2
                            CommunicationInterface ifConnection = this.Schema.Interfaces.FindType(CommunicationInterfaceTypes.EnoceanESP3);
                            if (ifConnection == null) // gibts noch nicht
                            {
                                ifConnection = new CommunicationInterface(schema);
                                ifConnection.Type = CommunicationInterfaceTypes.EnoceanESP3;
                                ifConnection.AddOrUpdateSetting(InterfaceSettingIndex.COM, firmwareClass); //COM
                                this.Schema.Interfaces.Add(ifConnection);
                            }
                            ConnectionObject = ifConnection;
                            return;
                        }
                        else if (firmwareClass.Contains("KNX")) // noch nicht ganz optimal!!!
                        {
                            // KNX-IP-Objekt von 3.0
                            CommunicationInterface ifConnection = this.Schema.Interfaces.FindType(CommunicationInterfaceTypes.KNXIP);
                            if (ifConnection == null) // gibts noch nicht
                            {
                                ifConnection = new CommunicationInterface(schema);
                                ifConnection.Type = CommunicationInterfaceTypes.KNXIP;
                                ifConnection.AddOrUpdateSetting(InterfaceSettingIndex.IP, firmwareClass);
                                this.Schema.Interfaces.Add(ifConnection);
                            }
                            ConnectionObject = ifConnection;
                            return;
                        }
                        // A firmware class matching none of the known forms leaves the interface
                        // unchanged.
                        break;


                    }
                case 3:
                    SetSerialize(serializer, stream);
                    break;

                case 4: // Wechsel auf dynamische Interface-Nummer
                    SetSerialize(serializer, stream);

                    ushort extraCount = (ushort)serializer.DeSerializeCount(stream);
                    // The list is replaced rather than merged. A duplicate tag in the stream keeps
                    // the last value.
                    this.extraList = new Dictionary<byte, object>();
                    for (int ei = 0; ei < extraCount; ei++)
                    {
                        byte tag = (byte)stream.ReadByte();
                        string value = serializer.DeSerializeString(stream); // immer String wegen besserer Erweiterbarkeit der ExtraTypes
                        // V4
                        if (!this.ExtraList.ContainsKey(tag))
                        {
                            this.ExtraList.Add(tag, value);
                        }
                        else
                        {
                            this.ExtraList[tag] = value;
                        }
                    }
                    break;

                case 5:
                    SetSerialize(serializer, stream);

                    extraCount = (ushort)serializer.DeSerializeCount(stream);
                    this.extraList = new Dictionary<byte, object>();
                    for (int ei = 0; ei < extraCount; ei++)
                    {
                        byte tag = (byte)stream.ReadByte();
                        string value = serializer.DeSerializeString(stream); // immer String wegen besserer Erweiterbarkeit der ExtraTypes
                        if (!this.ExtraList.ContainsKey(tag))
                        {
                            this.ExtraList.Add(tag, value);
                        }
                        else
                        {
                            this.ExtraList[tag] = value;
                        }
                    }
                    IsActive = serializer.DeSerializeBool(stream);
                    break;

                case 6:
                    SetSerialize(serializer, stream);

                    extraCount = (ushort)serializer.DeSerializeCount(stream);
                    this.extraList = new Dictionary<byte, object>();
                    for (int ei = 0; ei < extraCount; ei++)
                    {
                        byte tag = (byte)stream.ReadByte();
                        string value = serializer.DeSerializeString(stream); // immer String wegen besserer Erweiterbarkeit der ExtraTypes
                        if (!this.ExtraList.ContainsKey(tag))
                        {
                            this.ExtraList.Add(tag, value);
                        }
                        else
                        {
                            this.ExtraList[tag] = value;
                        }
                    }
                    IsActive = serializer.DeSerializeBool(stream);

                    // V6
                    PinCount = serializer.DeSerializeInt(stream);
                    HWSerie = (HWSeries)serializer.DeSerializeUshort(stream);
                    Options = (Modules.ModulSettings)serializer.DeSerializeULong(stream);

                    // The count goes through ushort first, so the loop runs 0 to 65535 times.
                    int settingshelper = (ushort)serializer.DeSerializeCount(stream);
                    this.settings = new Dictionary<CustomSettingsType, object>();
                    for (int ei = 0; ei < settingshelper; ei++)
                    {
                        // The tag byte is cast straight to the enum without checking it. At the
                        // end of the stream it becomes 255.
                        CustomSettingsType tagc = (CustomSettingsType)(byte)stream.ReadByte();
                        string valueSett = serializer.DeSerializeString(stream); // immer String wegen besserer Erweiterbarkeit der ExtraTypes
                        if (!Settings.ContainsKey(tagc))
                        {
                            this.Settings.Add(tagc, valueSett);
                        }
                        else
                        {
                            this.Settings[tagc] = valueSett;
                        }
                    }
                    break;

                default:
                    throw new NotSupportedException("AnyModulMfc: Die DeSerialize-Version ist nicht bekannt: " + deserializedVersion);
            }
        }

        /// <summary>
        /// SetCompatibilitySettings
        /// </summary>
        /// <param name="modul">Modul</param>
        public void SetCompatibilitySettings(AnyModulMfc modul)
        {
            // Only older records, which have no pin count, series, options or settings, take them
            // from the given module. Settings.Add throws if a key is already present, for example
            // one added by reading ID.
            if (deserializedVersion < 6)
            {
                PinCount = modul.PinCount;
                HWSerie = modul.HWSerie;
                Options = modul.Options;
                foreach (KeyValuePair<CustomSettingsType, object> settKV in modul.Settings)
                {
                    this.Settings.Add(settKV.Key, settKV.Value);
                }
            }
        }

        private void SetSerialize(SerializeMfc serializer, Stream stream)
        {
            Address = serializer.DeSerializeULong(stream); // Modul-Adresse

            ModulType = (ushort)serializer.DeSerializeCount(stream);
            FirmwareID = (ushort)serializer.DeSerializeCount(stream);

            Custom1 = serializer.DeSerializeString(stream);
            Custom2 = serializer.DeSerializeString(stream);

            // From version 3 on, the module refers to its interface by id and no longer by type.
            // If no interface has that id, the result of FindID is assigned as it is.
            ushort cu = (ushort)serializer.DeSerializeCount(stream); // Schnittstellennummer 0, 1, 2...

            if (ModulType == 1)
            {
                    // Module type 1 gets its own interface with no connection and the fixed id
                    // 65535, and the stored interface id is ignored.
                    ConnectionObject = new CommunicationInterface(schema); // keine Schnittstelle
                    ConnectionObject.ID = 65535;
                    return;
            }
            else
            {
                ConnectionObject = Schema.Interfaces.FindID(cu);
            }
        }

        /// <summary>
        /// Prüft, ob die Schnittstellennummer des COM-Ports der des Moduls entspricht
        /// </summary>
        /// <param name="b">
        /// Ein COM-Port
        /// </param>
        /// <returns>
        /// True = vorhanden;
        /// False = nicht vorhanden,
        /// </returns>
        bool FindComPortID(IComPortMfc b)
        {
            return b.ConnectInfo.ID == this.ConnectionObject.ID;
        }

        /// <summary>
        /// Prüft, ob die Schnittstellennummer des COM-Ports der des Moduls entspricht
        /// </summary>
        /// <param name="b">
        /// Ein COM-Port
        /// </param>
        /// <returns>
        /// True = vorhanden;
        /// False = nicht vorhanden,
        /// </returns>
        bool FindComPortUnID(IComPortMfc b)
        {
            return b.ConnectInfo.ID == this.ConnectionObject.ID;
        }

    }
}
