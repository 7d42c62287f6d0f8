/*
 * Adapts an OpcXmlPortMfc model port, built for a module or a function block, to the designer, and
 * labels connectors from 32 up by the items in its config, where one item can cover several
 * connectors. LoadOpcXmlConfig and SaveConfig move the item list between XML and the model using
 * the same attribute names, and both log and swallow any exception. Serialization puts a one-byte
 * version in front of the base port data. This port has no version-compatibility hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Extensions;
using Lorralor.Core.Common;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
    public class OpcXmlPort : BasicPortBase, ITimedGetValue, ISerializeMfc
    {
        /// <summary>
        /// Format version written in front of the base data; DeSerialize rejects any other value.
        /// </summary>
        private const byte VERSION = 1;

        //Creating Instance for Modul
        #region Constructors

        public OpcXmlPort(ModulBase parent, ushort iMAddress)
            : this(new OpcXmlPortMfc(parent.ModulMfc, iMAddress))
        { base.InitModul(parent); }

        //Creating Instance for Function block
        public OpcXmlPort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new OpcXmlPortMfc(fb, iFBAddress))
        { }

       
        /// <summary>
        /// Every constructor passes through here; the module constructor also calls InitModul,
        /// after Init has run.
        /// </summary>
        public OpcXmlPort(OpcXmlPortMfc mfcPort)
            : base(mfcPort)
        { Init(); }

        #endregion
        
        private void Init()
        {
            HideConnectorCount = true;
            ResourceName = Resources.String("0288");

            // Only one designer type is offered, value 0 with an empty name.
            AddDesignerType(0, string.Empty);
        }
        
        public override string GetConnectorLabel(byte iConID)
        {
            // From 32 up, the ID minus 32 goes to GetItemByConIndex, which returns the item for
            // that connector along with an index. An item with ItemCount above 1 gets the index
            // appended after " #", while a single item shows its bare name.
            if (iConID >= 32)
            {
                int index;
                OpcXmlPortConfigItem item = ((OpcXmlPortMfc)PortMfc).Config.GetItemByConIndex(iConID - 32, out index);
                if (item.ItemCount > 1)
                    return item.Name + @" #" + index.ToString();
                else
                    return item.Name;
            }

            return base.GetConnectorLabel(iConID);
        }

        /// <summary>
        /// Gives the same labels as GetConnectorLabel, wrapped in a one-element array; IDs below 32
        /// return null.
        /// </summary>
        public string[] GetConnectorLabelAsResourceParameter(byte iConID)
        {
            if (iConID >= 32)
            {
                int index;
                OpcXmlPortConfigItem item = ((OpcXmlPortMfc)PortMfc).Config.GetItemByConIndex(iConID - 32, out index);
                if (item.ItemCount > 1)
                    return new string[] { item.Name + @" #" + index.ToString() };
                else
                    return new string[] { item.Name };
            }
            return null;
        }
        
        public override object GetPortControl()
        {
            return new OpcXml();
        }
        
        /// <summary>
        /// Returns true only for a non-null config whose items all parsed. A null config returns
        /// false without logging. Any missing attribute or unparsable value is logged and returns
        /// false.
        /// </summary>
        public bool LoadOpcXmlConfig(XElement config)
        {
            try
            {
                if (config != null)
                {
                    // The Name attribute is required and is taken before the items are read, so it
                    // is already set even if a later item fails.
                    this.CustomName = config.Attribute("Name").Value;
                    List<XElement> xItems = config.Elements("Item").ToList();
                    OpcXmlPortConfig cfg = new OpcXmlPortConfig();
                    cfg.Create(xItems.Count);

                    for (int i = 0; i < cfg.Array.Length; i++)
                    {
                        OpcXmlPortConfigItem item = new OpcXmlPortConfigItem();
                        // With ignoreCase true, the type parse accepts a member name in any letter
                        // case, or numeric text.
                        item.ItemType = (OpcXmlDataTypes)Enum.Parse(typeof(OpcXmlDataTypes), xItems[i].Attribute("ItemType").Value, true);
                        item.Name = xItems[i].Attribute("Name").Value;
                        item.Min = Convert.ToDouble(xItems[i].Attribute("Min").Value);
                        item.Max = Convert.ToDouble(xItems[i].Attribute("Max").Value);
                        item.DecimalPlaces = Convert.ToByte(xItems[i].Attribute("DecimalPlaces").Value);
                        item.Divisor = Convert.ToUInt32(xItems[i].Attribute("Divisor").Value);
                        item.IsInput = Convert.ToBoolean(xItems[i].Attribute("IsInput").Value);
                        item.IsOutput = Convert.ToBoolean(xItems[i].Attribute("IsOutput").Value);
                        // Every attribute here is required; unlike the Modbus loader, none has a
                        // fallback value.
                        item.ItemCount = Convert.ToUInt16(xItems[i].Attribute("ItemCount").Value);
                        item.ItemPath = xItems[i].Attribute("ItemPath").Value;
                        item.ItemName = xItems[i].Attribute("ItemName").Value;

                        cfg.Items[i] = item;
                    }
                    ((OpcXmlPortMfc)PortMfc).LoadOpcXmlConfig(cfg);
                    return true;

                }
            }
            catch (Exception ex)
            {
                Log.Error(Globals.GetResourceValue("0288.29"));
                Log.Debug("Imbalance OpcXmlConfigFile. Error: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Appends to root a Name attribute (empty when CustomName is null or empty) and one Item
        /// element per non-null entry. A null root writes nothing, and an exception is logged,
        /// leaving any Item elements already added in root.
        /// </summary>
        public void SaveConfig(XElement root, OpcXmlPortConfig config)
        {
            try
            {
                if (root != null)
                {
                    XAttribute xDeviceName = new XAttribute("Name", string.IsNullOrEmpty(this.CustomName) ? string.Empty : this.CustomName);
                    root.Add(xDeviceName);
                    for (int i = 0; i < config.Array.Length; i++)
                    {
                        OpcXmlPortConfigItem item = config.Items[i];
                        if (item != null)
                        {
                            XElement xItem = new XElement("Item");
                            // ItemType is passed as the enum object, and LoadOpcXmlConfig parses
                            // it back case-insensitively.
                            xItem.Add(new XAttribute("ItemType", item.ItemType));
                            xItem.Add(new XAttribute("Name", item.Name));
                            xItem.Add(new XAttribute("Min", item.Min));
                            xItem.Add(new XAttribute("Max", item.Max));
                            xItem.Add(new XAttribute("DecimalPlaces", item.DecimalPlaces));
                            xItem.Add(new XAttribute("Divisor", item.Divisor));
                            xItem.Add(new XAttribute("IsInput", item.IsInput));
                            xItem.Add(new XAttribute("IsOutput", item.IsOutput));
                            xItem.Add(new XAttribute("ItemCount", item.ItemCount));
                            xItem.Add(new XAttribute("ItemPath", item.ItemPath));
                            xItem.Add(new XAttribute("ItemName", item.ItemName));

                            root.Add(xItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(Globals.GetResourceValue("0288.29"));
                Log.Debug("Imbalance OpcXmlConfigFile. Error: ", ex);
            }
        }
        #region ISerializeMfc Members

        /// <summary>
        /// Writes nothing when the serializer is MFCONLY; otherwise the version byte, then the base
        /// port data.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;

            stream.WriteByte(OpcXmlPort.VERSION);

            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // The version byte is read whatever the MFCONLY setting; at end of stream ReadByte
            // gives -1, which the cast turns into 255, so the default case throws.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new System.NotSupportedException("Version is not implemented: " + version.ToString());
            }
        }
        #endregion
    }
}
