/*
 * Compares a packed device configuration with the schema that is open and collects the differences
 * so a user can choose which ones to apply. Load drains the pack and sends each entry through
 * GetItem, which sorts it by its address fields into schema-wide, block, port or connector
 * settings. Schema-wide and some port settings are applied at once; the rest become LoadConfigItem
 * entries holding the current and the incoming value as strings, kept only when they differ.
 * SaveToSchema then rebuilds the same pack from the entries marked LoadConfig and hands it to the
 * schema, so Load has to run before SaveToSchema.
 */
namespace Lorralor.Assemble.ViewModel.Common
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using Lorralor.Assemble.Model.Common;
    using Lorralor.Assemble.Model.Communication;
    using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
    using Lorralor.Assemble.Model.Compatibility;
    using Lorralor.Assemble.Model.Connect;
    using Lorralor.Assemble.Model.Modules;
    using Lorralor.Assemble.Model.Ports;
    using Lorralor.Assemble.Model.Ports.Extensions;
    using Lorralor.Assemble.Model.Ports.Logic;
    using Lorralor.Assemble.Model.Serializer;
    using Lorralor.Assemble.ViewModel.Connect;
    using Lorralor.Assemble.ViewModel.Modules;
    using Lorralor.Assemble.ViewModel.Modules.Extensions;
    using Lorralor.Assemble.ViewModel.Ports;
    using Lorralor.Assemble.ViewModel.Ports.Extensions;
    using Lorralor.Assemble.ViewModel.Ports.Logic;
    using Lorralor.Core.Logging;

    public class LoadConfigPack
    {
        Window _window;
        /// <summary>
        /// Held by Load for the whole rebuild of Items, so two loads on this instance cannot
        /// interleave their Clear and Add calls.
        /// </summary>
        private readonly TraceLockObject _traceLockObject = new TraceLockObject(j.eq(-1740058765));
        SerializeMfc _serializer;
        SchemaRss _schema;
        /// <summary>
        /// Stored by Load and reused by SaveToSchema, which clears it and refills it with the
        /// accepted entries; it stays null until Load has run.
        /// </summary>
        ConfigPack _configPack;
        /// <summary>
        /// Ordered list of differences built by Load; each entry carries a LoadConfig flag that
        /// SaveToSchema reads.
        /// </summary>
        List<LoadConfigItem> _items;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadConfigPack"/> class.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <param name="window">The window.</param>
        public LoadConfigPack(SchemaRss schema, Window window)
        {
            this._window = window;
            // The same serializer decodes incoming values in GetItem and encodes accepted values
            // in SaveToSchema, so both directions use one format.
            this._serializer = new SerializeMfc(true);
            this._schema = schema;
            // Created here so that Load can call Clear on it straight away; a caller who sets
            // Items to null through the setter makes Load throw.
            this.Items = new List<LoadConfigItem>();
        }

        /// <summary>
        /// Gets the serializer.
        /// </summary>
        /// <value>
        /// The serializer.
        /// </value>
        public SerializeMfc Serializer
        {
            get { return this._serializer; }
        }

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public List<LoadConfigItem> Items
        {
            get { return this._items; }
            set { this._items = value; }
        }

        /// <summary>
        /// Loads the specified pack.
        /// </summary>
        /// <param name="pack">The pack.</param>
        public void Load(ConfigPack pack)
        {
            MonitorExt.Enter(this._traceLockObject);

            try
            {
                this._configPack = pack;
                // Entries from any earlier load are dropped, so Items only ever holds the
                // differences from the latest pack.
                this.Items.Clear();
                List<LoadConfigItem> temp = new List<LoadConfigItem>();

                // Dequeues until the pack is empty, so after Load the caller's pack holds no
                // entries; SaveToSchema refills this same object later.
                while (pack.Count > 0)
                {
                    ConfigItem item = pack.Dequeue();
                    // Null means the entry was applied directly, matched nothing in the schema, or
                    // matched the current value, and it is left out of the list.
                    LoadConfigItem newItem = this.GetItem(item.FBGuid, item);

                    if (newItem != null)
                    {
                        temp.Add(newItem);
                    }
                }

                // Function block and port settings such as FreigabeExt, ExternConfig, Modus and Mode
                // come first. After them the order is block name, block ID, port address,
                // connector name and mode. A missing port sorts as address -1 and a missing
                // connector as an empty name, so block-level entries come before port entries.
                foreach (LoadConfigItem ci in temp.OrderByDescending((a) => { return a.IsSpecialType; }).ThenBy((a) => { return a.FB.Name; })
                    .ThenBy((a) => { return a.FB.Guid; })
                    .ThenBy((a) => { return a.Port == null ? -1 : a.Port.PortMfc.FBAddress; })
                    .ThenBy((a) => { return a.Port == null || a.Connector == null ? string.Empty : a.Connector.Name; })
                    .ThenBy((a) => { return a.Modus; }))
                {
                    this.Items.Add(ci);
                }
            }
            finally
            {
                // Released in finally so that an exception from GetItem or from sorting cannot
                // leave the lock held.
                MonitorExt.Exit(this._traceLockObject);
            }
        }

        /// <summary>
        /// Creates the load item for the specified config item.
        /// </summary>
        /// <param name="fbGuid">The fb unique identifier.</param>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        private LoadConfigItem GetItem(string fbGuid, ConfigItem item)
        {
            LoadConfigItem newitem = new LoadConfigItem();

            // Entries addressed to the control system set schema-wide properties directly; each
            // case catches and logs its own decoding failure, so one bad value does not stop the
            // rest of the pack.
            if (fbGuid == this._schema.ControlSystemGuid)
            {
                switch (item.Property)
                {
                    case ConfigProperties.SchemaConfiguration:
                        try
                        {
                            SchemaConfiguration schema = new SchemaConfiguration();
                            this._serializer.DeSerialize(item.Value, schema);
                            this._schema.Configuration = schema;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(j.eq(-1740058800), ex);
                        }

                        break;
                    case ConfigProperties.Name:
                        try
                        {
                            using (MemoryStream ms = new MemoryStream(item.Value))
                            {
                                string newName = this._serializer.DeSerializeString(ms);

                                // The incoming name is compared with DisplayName but written to
                                // FunctionBlock.Name, and only after the user answers Yes; with No
                                // or an equal name nothing changes.
                                if (!this._schema.DisplayName.Equals(newName))
                                {
                                    if (MessageBox.Show(string.Format(Globals.GetResourceValue(j.eq(-1740058878)),
                                        this._schema.DisplayName, newName), Globals.GetResourceValue(j.eq(-1740058901)) + j.eq(-1740058919), MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                                        MessageBoxResult.Yes)
                                    {
                                        this._schema.FunctionBlock.Name = newName;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(j.eq(-1740058800), ex);
                        }

                        break;
                    case ConfigProperties.Longitude:
                        try
                        {
                            using (MemoryStream ms = new MemoryStream(item.Value))
                            {
                                // Longitude and Latitude are read as doubles from the raw bytes
                                // and overwrite the schema values without asking.
                                this._schema.Longitude = this._serializer.DeSerializeDouble(ms);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(j.eq(-1740058800), ex);
                        }

                        break;
                    case ConfigProperties.Latitude:
                        try
                        {
                            using (MemoryStream ms = new MemoryStream(item.Value))
                            {
                                this._schema.Latitude = this._serializer.DeSerializeDouble(ms);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(j.eq(-1740058800), ex);
                        }

                        break;
                    case ConfigProperties.Country:
                        try
                        {
                            using (MemoryStream ms = new MemoryStream(item.Value))
                            {
                                this._schema.Country = this._serializer.DeSerializeString(ms);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(j.eq(-1740058800), ex);
                        }

                        break;
                    case ConfigProperties.City:
                        try
                        {
                            using (MemoryStream ms = new MemoryStream(item.Value))
                            {
                                this._schema.Ort = this._serializer.DeSerializeString(ms);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(j.eq(-1740058800), ex);
                        }

                        break;
                    case ConfigProperties.PostalCode:
                        try
                        {
                            using (MemoryStream ms = new MemoryStream(item.Value))
                            {
                                this._schema.Plz = this._serializer.DeSerializeString(ms);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(j.eq(-1740058800), ex);
                        }

                        break;
                    case ConfigProperties.Street:
                        try
                        {
                            using (MemoryStream ms = new MemoryStream(item.Value))
                            {
                                this._schema.Street = this._serializer.DeSerializeString(ms);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(j.eq(-1740058800), ex);
                        }

                        break;
                    case ConfigProperties.TimeZoneString:
                        try
                        {
                            using (MemoryStream ms = new MemoryStream(item.Value))
                            {
                                string timezone = this._serializer.DeSerializeString(ms);
                                // A string that FromSerializedString cannot parse throws, which is
                                // logged, and the schema time zone stays as it was.
                                this._schema.SchemaTimeZone = TimeZoneInfo.FromSerializedString(timezone);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(j.eq(-1740058800), ex);
                        }

                        break;
                    case ConfigProperties.TimeZoneBytes:
                        try
                        {
                            using (MemoryStream ms = new MemoryStream(item.Value))
                            {
                                // Binary form of the time zone; it is read by the serializer
                                // rather than by TimeZoneInfo parsing.
                                this._schema.SchemaTimeZone = this._serializer.DeserializeTimeZoneInfo(ms);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(j.eq(-1740058800), ex);
                        }

                        break;
                    default:
                        break;
                }

                // Schema-wide settings are never listed for review, because they have already been
                // applied above.
                return null;
            }

            // An entry whose block GUID is not in this schema, or whose block is not a
            // FunctionBlockRss, is skipped.
            FunctionBlockRss fb = this._schema.FunctionBlock.FindFBGuid(fbGuid) as FunctionBlockRss;

            if (fb == null)
            {
                return null;
            }

            newitem.FB = fb;
            newitem.Property = item.Property;
            newitem.Modus = item.Modus;

            // FBAddress equal to ushort.MaxValue marks a setting of the block itself rather than
            // of one of its ports; SaveToSchema writes the same marker back for entries without a
            // port.
            if (item.FBAddress == ushort.MaxValue)
            {
                switch (item.Property)
                {
                    case ConfigProperties.FreigabeExt:

                        // Both sides are turned into strings so that GetItem(LoadConfigItem) can
                        // compare them; a bool becomes "True" or "False", so an unchanged flag
                        // compares equal and is dropped.
                        newitem.NewValue = ((bool)this._serializer.DeSerialize(item.Value, typeof(bool))).ToString();
                        newitem.CurrentValue = (fb.FreigabeExt).ToString();
                        // IsSpecialType puts the entry at the front of the sorted list in Load and
                        // of the write order in SaveToSchema.
                        newitem.IsSpecialType = true;

                        return this.GetItem(newitem);
                    case ConfigProperties.Modus:
                        newitem.NewValue = ((byte)this._serializer.DeSerialize(item.Value, typeof(byte))).ToString();
                        newitem.CurrentValue = fb.Modus.ToString();
                        newitem.IsSpecialType = true;

                        return this.GetItem(newitem);
                    default:
                        return null;
                }
            }

            // A port address that the block does not have drops the entry.
            PortBase port = fb.FindPort(item.FBAddress);

            if (port == null)
            {
                return null;
            }

            newitem.Port = port;

            // Ports that implement ITimedGetValue are flagged as inputs for whoever shows the
            // list.
            if (port is ITimedGetValue)
            {
                newitem.IsInput = true;
            }

            // ConnectorID equal to byte.MaxValue marks a setting of the port itself; any other
            // value names a connector and is handled after this block.
            if (item.ConnectorID == byte.MaxValue)
            {
                switch (item.Property)
                {
                    case ConfigProperties.FreigabeExt:
                        newitem.NewValue = ((bool)this._serializer.DeSerialize(item.Value, typeof(bool))).ToString();
                        newitem.CurrentValue = port.FreigabeExt.ToString();
                        newitem.IsSpecialType = true;

                        return this.GetItem(newitem);
                    case ConfigProperties.ExternConfig:
                        newitem.NewValue = ((byte)this._serializer.DeSerialize(item.Value, typeof(byte))).ToString();
                        newitem.CurrentValue = port.PortMfc.ConfigType.ToString();
                        newitem.IsSpecialType = true;

                        return this.GetItem(newitem);
                    case ConfigProperties.Mode:
                        newitem.NewValue = ((byte)this._serializer.DeSerialize(item.Value, typeof(byte))).ToString();
                        newitem.CurrentValue = port.CurrentPortMode.ToString();
                        newitem.IsSpecialType = true;

                        return this.GetItem(newitem);
                    case ConfigProperties.GetValueInterval:
                        // GetValueInterval is compared like the others but is not marked special,
                        // so it sorts among the ordinary entries.
                        newitem.NewValue = ((uint)this._serializer.DeSerialize(item.Value, typeof(uint))).ToString();
                        newitem.CurrentValue = port.GetValueInterval.ToString();
                        return this.GetItem(newitem);
                    case ConfigProperties.ClientHostname:

                        // The host list of a NetSnd port is loaded into the port straight away and
                        // never offered for review; other port types ignore this property.
                        if (port.PortMfc.PortType == PortTypes.NetSnd)
                        {
                            ((NetSndPortMfc)port.PortMfc).LoadConfig(item.Value);
                            ((NetSndPort)port).RefreshHosts();
                            port.RaisePropertyChanged(j.eq(-1740058975));
                            return null;
                        }
                        return null;
                    case ConfigProperties.OfflineVisualMsg_SenderID:
                        // An EnOcean sender ID is likewise applied at once, only for ports on an
                        // EnoceanEVC module, and never listed.
                        if (port.PortMfc.PortType == PortTypes.Enocean)
                        {
                            EnoceanPort enoceanPort = (EnoceanPort)port;
                            ulong id = (ulong)this._serializer.DeSerialize(item.Value, typeof(ulong));

                            if (enoceanPort != null && enoceanPort.Modul.ModulType == ModulTypes.EnoceanEVC)
                            {
                                // The stored ID is divided by 100 with integer division before
                                // use; for example 4217 becomes 42 and 4299 also becomes 42.
                                uint portBaseId = (uint)(id / 100);

                                // The module is looked up in the schema by the port's module ID so
                                // that its pin address table can be updated to the new sender ID.
                                EnoceanEVCModul modul = (EnoceanEVCModul)port.FunctionBlock.Schema.ModulesRss[enoceanPort.Modul.ID];
                                ((EnoceanPortMfc)enoceanPort.PortMfc).SenderID = EnoceanId.FromUint(portBaseId);
                                // The pin for the port's MAddress is the key whose entry in
                                // AddressAssignment receives the sender ID as text.
                                var pin = modul.GetPinFromMAddress(enoceanPort.MAddress);
                                ((IDynamicPins)modul).AddressAssignment[pin] = ((EnoceanPortMfc)enoceanPort.PortMfc).SenderID.ToString();
                                // Ports are reset after the address change so they reflect the new
                                // sender ID.
                                Globals.ResetPorts(enoceanPort);
                            }

                            return null;
                        }

                        return null;
                    default:
                        return null;
                }
            }

            // An unknown connector ID drops the entry.
            PortConnector connector = port.FindConnector(item.ConnectorID);

            if (connector == null)
            {
                return null;
            }

            newitem.Connector = connector;

            // Only connector values, marked by ConnectionID equal to ushort.MaxValue, are handled;
            // any other connection ID and any other property return null.
            if (item.ConnectionID == ushort.MaxValue)
            {
                if (item.Property == ConfigProperties.Value)
                {
                    DoubleN value = (DoubleN)this._serializer.DeSerialize(item.Value, typeof(DoubleN));
                    // The invariant culture keeps the decimal point fixed, so the comparison below
                    // does not depend on the machine's number format.
                    newitem.NewValue = value.ToString(CultureInfo.InvariantCulture);

                    PortConnectorValues values = connector.GetModusValue(item.Modus);

                    // Modus 0, or a mode that is active, is compared with the value stored for
                    // that mode; an inactive mode is compared with the connector's main value
                    // instead.
                    if (values.IsModeActive || item.Modus == 0)
                    {
                        newitem.CurrentValue = values.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        newitem.CurrentValue = connector.Value.ToString(CultureInfo.InvariantCulture);
                    }

                    return this.GetItem(newitem);
                }

                return null;
            }

            // Entries that name a specific connection are not handled and are dropped.
            return null;
        }

        /// <summary>
        /// Returns the item if its value changed.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        private LoadConfigItem GetItem(LoadConfigItem item)
        {
            // Plain string inequality: "1.5" and "1.50" count as different, so any formatting
            // difference makes the entry show up as a change.
            if (item.CurrentValue != item.NewValue)
            {
                return item;
            }

            return null;
        }

        /// <summary>
        /// Saves to schema.
        /// </summary>
        /// <returns></returns>
        public bool SaveToSchema()
        {
            try
            {
                // The pack emptied by Load is refilled here, so the pack the caller passed to Load
                // ends up holding only the accepted changes.
                this._configPack.Clear();

                // OrderBy on the negated flag puts special entries first, because false sorts
                // before true, so block and port settings are queued before connector values.
                foreach (LoadConfigItem item in Items.OrderBy((i) => { return !i.IsSpecialType; }))
                {
                    // Entries the user did not mark are left out, and the schema keeps its current
                    // setting for them.
                    if (item.LoadConfig)
                    {
                        ConfigItem newitem = null;

                        // No port means a block-level entry, written with ushort.MaxValue as the
                        // port address to match the marker GetItem reads; any other property
                        // leaves newitem null.
                        if (item.Port == null)
                        {
                            switch (item.Property)
                            {
                                case ConfigProperties.FreigabeExt:
                                    // Modus 0 is passed for every entry that is not a connector
                                    // value; only connector values carry their own mode.
                                    newitem = new ConfigItem(0, ConfigProperties.FreigabeExt, this.Serializer.SerializeBool(Convert.ToBoolean(item.NewValue)), item.FB.Guid, ushort.MaxValue);
                                    break;
                                case ConfigProperties.Modus:
                                    newitem = new ConfigItem(0, ConfigProperties.Modus, this.Serializer.SerializeByte(Convert.ToByte(item.NewValue)), item.FB.Guid, ushort.MaxValue);
                                    break;
                            }
                        }
                        else
                        {
                            // A port without a connector is a port-level entry and is written with
                            // the port's FBAddress; properties other than the four below are not
                            // written.
                            if (item.Connector == null)
                            {
                                switch (item.Property)
                                {
                                    case ConfigProperties.FreigabeExt:
                                        newitem = new ConfigItem(0, ConfigProperties.FreigabeExt, this.Serializer.SerializeBool(Convert.ToBoolean(item.NewValue)), item.FB.Guid, item.Port.PortMfc.FBAddress);
                                        break;
                                    case ConfigProperties.ExternConfig:
                                        newitem = new ConfigItem(0, ConfigProperties.ExternConfig, this.Serializer.SerializeByte(Convert.ToByte(item.NewValue)), item.FB.Guid, item.Port.PortMfc.FBAddress);
                                        break;
                                    case ConfigProperties.Mode:
                                        newitem = new ConfigItem(0, ConfigProperties.Mode, this.Serializer.SerializeByte(Convert.ToByte(item.NewValue)), item.FB.Guid, item.Port.PortMfc.FBAddress);
                                        break;
                                    case ConfigProperties.GetValueInterval:
                                        newitem = new ConfigItem(0, ConfigProperties.GetValueInterval, this.Serializer.SerializeUint(Convert.ToUInt32(item.NewValue)), item.FB.Guid, item.Port.PortMfc.FBAddress);
                                        break;
                                }
                            }
                            else
                            {
                                // A value for an inactive mode is not written back, which mirrors
                                // the choice of comparison value in GetItem.
                                if (item.Modus == 0 || item.Connector.GetModusValue(item.Modus).IsModeActive)
                                {
                                    // Number connectors build the DoubleN with its string
                                    // constructor, while all other value types go through
                                    // DoubleN.Parse; both read the text formatted by GetItem.
                                    if (item.Connector.ValueType == PortConnectorValueTypes.Number)
                                    {
                                        newitem = new ConfigItem(item.Modus, ConfigProperties.Value, new DoubleN(item.NewValue).Serialize(this._serializer), item.FB.Guid, item.Port.PortMfc.FBAddress, item.Connector.ConID);
                                    }
                                    else
                                    {
                                        newitem = new ConfigItem(item.Modus, ConfigProperties.Value, DoubleN.Parse(item.NewValue).Serialize(this._serializer), item.FB.Guid, item.Port.PortMfc.FBAddress, item.Connector.ConID);
                                    }
                                }
                            }
                        }

                        // Entries whose property matched no case stay null and are not queued.
                        if (newitem != null)
                        {
                            this._configPack.EnqueueQuick(newitem);
                        }
                    }
                }

                // The rebuilt pack is applied to the schema only after every accepted entry is
                // queued; the false argument is passed as it stands.
                this._schema.LoadFlashConfigPack(this._configPack, false);
                return true;
            }
            catch (Exception)
            {
                // Any exception, including a null pack when Load has not run, ends the save with
                // false; only a resource message is logged, not the exception.
                Log.Error(Globals.GetResourceValue(j.eq(-1740058947)));
                return false;
            }
        }
    }
}
