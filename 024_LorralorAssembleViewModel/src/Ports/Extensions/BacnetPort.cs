/*
 * Wraps a BacnetPortMfc model object, labels channel connectors with the names of the configured
 * channels, and moves the channel configuration between XML and the model. LoadBacnetConfig parses
 * "Channel" elements into a BacnetPortConfig and hands it to the model only after every channel
 * has parsed. SaveConfig writes a given config back as the same attributes. Both catch any
 * exception and log it; the port itself is saved behind a version byte ahead of BasicPortBase's
 * data.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xaml;
using System.Xml.Linq;
using Lorralor.Assemble.Model.Communication.Bacnet;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Extensions;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
    public class BacnetPort : BasicPortBase, ITimedGetValue, ISerializeMfc
    {
        /// <summary>
        /// Initialisierung eines BACnet Ports
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="iMAddress"></param>
        public BacnetPort(ModulBase parent, ushort iMAddress) : this(new BacnetPortMfc(parent.ModulMfc, iMAddress))
        {
            // Runs after the chained constructor, so initClass has already set up the port before
            // the parent module is attached.
            this.InitModul(parent);
        }
        /// <summary>
        /// Initialisierung eines BACnet Ports
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="iFBAddress"></param>
        public BacnetPort(FunctionBlockRss fb, ushort iFBAddress) : this(new BacnetPortMfc(fb, iFBAddress))
        {
        }

        private byte mbyVersion = 1;
        public BacnetPort(BacnetPortMfc mfcPort) : base(mfcPort)
        {
            this.initClass();
        }
        private void initClass()
        {
            this.HideConnectorCount = true;
            this.ResourceName = "_PORT_BACNET";
            this.AddDesignerType(0, string.Empty);
        }
        /// <summary>
        /// Gibt das Label einer einzelnen Verbindung der Station zurück
        /// </summary>
        public override string GetConnectorLabel(byte iConID)
        {
            // Ids 32 and above are channel connectors: the item is found at iConID minus
            // BacnetConnectors.Channel0, so the id must fall on an existing item; lower ids keep
            // the base label.
            if (iConID >= 32)
            {
                /*Waehle Kanal*/
                BacnetPortConfigItem cfg = ((BacnetPortMfc)PortMfc).Config.Items[iConID - (byte)BacnetConnectors.Channel0];
                return cfg.Name;
            }
            else
                return base.GetConnectorLabel(iConID);
        }
        public string[] GetConnectorLabelAsResourceParameter(byte iConID)
        {
            // Same channel lookup as GetConnectorLabel, but the name comes back as a one-element
            // array; ids below 32 give null rather than an empty array.
            if (iConID >= 32)
            {
                /*Waehle Kanal*/
                BacnetPortConfigItem cfg = ((BacnetPortMfc)PortMfc).Config.Items[iConID - (byte)BacnetConnectors.Channel0];
                return new string[] { cfg.Name };
            }
            return null;
        }
        public override object GetPortControl()
        {
            return new Bacnet();
        }
        /// <summary>
        /// Lädt die Bacnet-Konfiguration aus XML
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool LoadBacnetConfig(XElement config)
        {
            try
            {
                if (config != null)
                {
                    // A missing Name attribute makes Value throw, which the catch turns into a
                    // logged false. CustomName is set before the channels are parsed, so a later
                    // parse error leaves it changed while the model keeps its old config.
                    this.CustomName = config.Attribute("Name").Value;

                    //Kanaele
                    var items = config.Elements("Channel").ToList();
                    BacnetPortConfig cfg = new BacnetPortConfig();
                    cfg.Create(items.Count);

                    // The loop runs to cfg.Array.Length and reads items[i], so the array must not
                    // be longer than the list of Channel elements.
                    for (int i = 0; i < cfg.Array.Length; i++)
                    {
                        BacnetPortConfigItem item = new BacnetPortConfigItem();
                        item.ObjectID = Convert.ToUInt16(items[i].Attribute("ObjectID").Value);
                        // Type is matched by enum name ignoring case; SaveConfig writes that name,
                        // since XAttribute turns an enum value into text with ToString.
                        item.ObjectType = (BacnetObjectType)Enum.Parse(typeof(BacnetObjectType), items[i].Attribute("Type").Value, true);
                        item.Name = items[i].Attribute("Name").Value;
                        item.Min = Convert.ToDouble(items[i].Attribute("Min").Value);
                        item.Max = Convert.ToDouble(items[i].Attribute("Max").Value);
                        // SaveConfig writes Priority as a byte number; Enum.Parse accepts a
                        // numeric string as well as a name, so both forms load.
                        item.Priority = (BacnetPriority)Enum.Parse(typeof(BacnetPriority), items[i].Attribute("Priority").Value, true);
                        item.DecimalPlaces = Convert.ToByte(items[i].Attribute("DecimalPlaces").Value);
                        cfg.Items[i] = item;
                    }
                    ((BacnetPortMfc)this.PortMfc).LoadBacnetConfig(cfg);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(Globals.GetResourceValue("_PORT_ERRORCONFIG"));
                Log.Debug("BacnetPort.LoadBacnetConfig", ex);
            }
            // A null element returns false without logging, unlike a parse failure.
            return false;
        }

        /// <summary>
        /// Speichert die Bacnet-Konfiguration in XML
        /// </summary>
        /// <param name="root"></param>
        /// <param name="config"></param>
        public void SaveConfig(XElement root, BacnetPortConfig config)
        {
            try
            {
                if (root != null)
                {
                    // XAttribute rejects a null value, so a missing CustomName is written as an
                    // empty string.
                    XAttribute setName = new XAttribute("Name", string.IsNullOrEmpty(this.CustomName) ? string.Empty : this.CustomName);
                    // If root already carries a Name attribute, Add throws and the catch logs it,
                    // leaving no channels written.
                    root.Add(setName);
                    for (int i = 0; i < config.Array.Length; i++)
                    {
                        BacnetPortConfigItem item = config.Items[i];
                        // Null slots are skipped, so the XML can hold fewer Channel elements than
                        // the config has items.
                        if (item != null)
                        {
                            XElement chn = new XElement("Channel");
                            XAttribute objectId = new XAttribute("ObjectID", item.ObjectID);
                            XAttribute objectType = new XAttribute("Type", item.ObjectType);
                            XAttribute channelName = new XAttribute("Name", item.Name);
                            XAttribute min = new XAttribute("Min", item.Min);
                            XAttribute max = new XAttribute("Max", item.Max);
                            // Priority is stored as its number, not its name, unlike Type.
                            XAttribute priority = new XAttribute("Priority", (byte)item.Priority);
                            XAttribute decimals = new XAttribute("DecimalPlaces", item.DecimalPlaces);

                            chn.Add(objectId, objectType, channelName, min, max, priority, decimals);
                            root.Add(chn);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(Globals.GetResourceValue("_PORT_ERRORCONFIG"));
                Log.Debug("BacnetPort.SaveConfig(): ", ex);
            }
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;

            // BacnetPort derives from BasicPortBase, so this byte directly precedes
            // BasicPortBase's data.
            stream.WriteByte(mbyVersion);
            base.Serialize(serializer, stream);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
                throw new NotSupportedException("BacnetPort: Version not Supported: " + version.ToString());
        }
    }
}
