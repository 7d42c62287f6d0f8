/*
 * Adapts a ModbusPortMfc model port, built for either a module or a function block, to the
 * designer, and maps its configured register items onto connectors numbered from 32 up.
 * LoadModbusConfig and SaveConfig move that item list between XML and the model: SaveConfig writes
 * one Item element per entry, using the attribute names LoadModbusConfig reads back, and both log
 * and swallow any exception. The version hooks switch the model's serialize compatibility and
 * scale GetValueInterval by 1000 when the schema crosses CurrentGrp4. Serialization puts a
 * one-byte version in front of the base port data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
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
    public class ModbusPort : BasicPortBase, ITimedGetValue, ISerializeMfc
    {
        /// <summary>
        /// Format version written in front of the base data; DeSerialize rejects any other value.
        /// </summary>
        private const byte VERSION = 1;

        //Creating Instance for Modul
        #region Constructors

        public ModbusPort(ModulBase parent, ushort iMAddress)
            : this(new ModbusPortMfc(parent.ModulMfc, iMAddress))
        { base.InitModul(parent); }

        //Creating Instance for Function block
        public ModbusPort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new ModbusPortMfc(fb, iFBAddress))
        { }

       
        /// <summary>
        /// Every constructor passes through here; the module constructor also calls InitModul,
        /// after Init has run.
        /// </summary>
        public ModbusPort(ModbusPortMfc mfcPort)
            : base(mfcPort)
        { Init(); }
        #endregion

        private void Init()
        {
            HideConnectorCount = true;
            ResourceName = Resources.String("030B");

            // Only one designer type is offered, value 0 with an empty name.
            AddDesignerType(0, string.Empty);
        }

        public override string GetConnectorLabel(byte iConID)
        {
            ModbusPortMfc mfc = (ModbusPortMfc)PortMfc;
            // Connector IDs below 32 get the base label. From 32 up, the ID minus 32 indexes the
            // config items, e.g. ID 34 reads Items[2] when at least three items exist. A higher ID
            // falls back to the base label.
            if (iConID >= 32 && mfc.ModbusConfig.Items.Length > iConID - 32)
                return mfc.ModbusConfig.Items[iConID - 32].Name;

            return base.GetConnectorLabel(iConID);
        }

        /// <summary>
        /// Uses the same mapping as GetConnectorLabel, but returns the item name in a one-element
        /// array, and null for any ID that maps to no item.
        /// </summary>
        public string[] GetConnectorLabelAsResourceParameter(byte iConID)
        {
            ModbusPortMfc mfc = (ModbusPortMfc)PortMfc;
            if (iConID >= 32 && mfc.ModbusConfig.Items.Length > iConID - 32)
            {
                ModbusPortConfigItem item = mfc.ModbusConfig.Items[iConID - 32];
                return new string[] { item.Name };
            }
            return null;
        }

        public override object GetPortControl()
        {
            return new Modbus();
        }

        /// <summary>
        /// Returns true only when config is non-null and every item parsed. A null config returns
        /// false without logging. A missing required attribute or an unparsable value lands in the
        /// catch, which logs and returns false.
        /// </summary>
        public bool LoadModbusConfig(XElement config)
        {
            try
            {
                if (config != null)
                {
                    // The root element must carry a Name attribute. The name is taken before the
                    // items are read, so it is already set even if a later item fails.
                    this.CustomName = config.Attribute("Name").Value;
                    List<XElement> xItems = config.Elements("Item").ToList();
                    ModbusPortConfig cfg = new ModbusPortConfig();
                    cfg.Create(xItems.Count);

                    for (int i = 0; i < cfg.Array.Length; i++)
                    {
                        ModbusPortConfigItem item = new ModbusPortConfigItem();
                        item.RegisterID = Convert.ToUInt16(xItems[i].Attribute("RegisterID").Value);
                        // Enum.Parse accepts a member name or the numeric text that SaveConfig
                        // writes from (byte)DataType.
                        item.DataType = (DataTypes)Enum.Parse(typeof(DataTypes), xItems[i].Attribute("DataType").Value);
                        item.ByteOrder = (ByteOrders)Convert.ToByte(xItems[i].Attribute("ByteOrder").Value);
                        item.Signed = Convert.ToBoolean(xItems[i].Attribute("Signed").Value);
                        // Quantity is optional; when it is absent the item keeps whatever value a
                        // new ModbusPortConfigItem starts with.
                        if (xItems[i].Attribute("Quantity") != null)
                            item.Quantity = Convert.ToUInt16(xItems[i].Attribute("Quantity").Value);
                        item.Name = xItems[i].Attribute("Name").Value;
                        item.FunctionRead = (ReadFunctions)Convert.ToByte(xItems[i].Attribute("FunctionRead").Value);
                        item.FunctionWrite = (WriteFunctions)Convert.ToByte(xItems[i].Attribute("FunctionWrite").Value);
                        item.Min = Convert.ToDouble(xItems[i].Attribute("Min").Value);
                        item.Max = Convert.ToDouble(xItems[i].Attribute("Max").Value);
                        item.Divisor = Convert.ToUInt32(xItems[i].Attribute("Divisor").Value);
                        item.DecimalPlaces = Convert.ToByte(xItems[i].Attribute("DecimalPlaces").Value);
                        // A missing ReadIntervalFactor becomes 1; every other attribute read
                        // without a null check is required.
                        if (xItems[i].Attribute("ReadIntervalFactor") != null)
                            item.ReadIntervalFactor = Convert.ToByte(xItems[i].Attribute("ReadIntervalFactor").Value);
                        else
                            item.ReadIntervalFactor = 1;
                        item.MultiReadBegin = Convert.ToBoolean(xItems[i].Attribute("MultiReadBegin").Value);
                        item.MultiReadEnd = Convert.ToBoolean(xItems[i].Attribute("MultiReadEnd").Value);

                        cfg.Items[i] = item;
                    }
                    ((ModbusPortMfc)PortMfc).LoadModbusConfig(cfg, false);
                    return true;

                }
            }
            catch (Exception ex)
            {
                Log.Error(Globals.GetResourceValue("030B.28"));
                Log.Debug("Imbalance ModbusConfigFile. Error: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Appends to root a Name attribute (empty when CustomName is null or empty) and one Item
        /// element per non-null entry, skipping null entries. A null root writes nothing.
        /// </summary>
        public void SaveConfig(XElement root, ModbusPortConfig config)
        {
            try
            {
                if (root != null)
                {
                    XAttribute xDeviceName = new XAttribute("Name", string.IsNullOrEmpty(this.CustomName) ? string.Empty : this.CustomName);
                    root.Add(xDeviceName);
                    // An exception part way through is logged and swallowed, and the Item elements
                    // already added stay in root.
                    for (int i = 0; i < config.Array.Length; i++)
                    {
                        ModbusPortConfigItem item = config.Items[i];
                        if (item != null)
                        {
                            XElement xItem = new XElement("Item");
                            XAttribute xRegisterID = new XAttribute("RegisterID", item.RegisterID);
                            // Enum fields are written as their byte values, which the Convert and
                            // Enum.Parse calls in LoadModbusConfig read back.
                            XAttribute xDataType = new XAttribute("DataType", (byte)item.DataType);
                            XAttribute xByteOrder = new XAttribute("ByteOrder", (byte)item.ByteOrder);
                            XAttribute xSigned = new XAttribute("Signed", item.Signed);
                            XAttribute xQuantity = new XAttribute("Quantity", item.Quantity);
                            XAttribute xName = new XAttribute("Name", item.Name);
                            XAttribute xFunctionRead = new XAttribute("FunctionRead", (byte)item.FunctionRead);
                            XAttribute xFunctionWrite = new XAttribute("FunctionWrite", (byte)item.FunctionWrite);
                            XAttribute xMin = new XAttribute("Min", item.Min);
                            XAttribute xMax = new XAttribute("Max", item.Max);
                            XAttribute xDivisor = new XAttribute("Divisor", item.Divisor);
                            XAttribute xDecimalPlaced = new XAttribute("DecimalPlaces", item.DecimalPlaces);
                            XAttribute xReadIntervalFactor = new XAttribute("ReadIntervalFactor", item.ReadIntervalFactor);
                            XAttribute xMultiReadBegin = new XAttribute("MultiReadBegin", item.MultiReadBegin);
                            XAttribute xMultiReadEnd = new XAttribute("MultiReadEnd", item.MultiReadEnd);

                            xItem.Add(xRegisterID);
                            xItem.Add(xDataType);
                            xItem.Add(xByteOrder);
                            xItem.Add(xSigned);
                            xItem.Add(xQuantity);
                            xItem.Add(xName);
                            xItem.Add(xFunctionRead);
                            xItem.Add(xFunctionWrite);
                            xItem.Add(xMin);
                            xItem.Add(xMax);
                            xItem.Add(xDivisor);
                            xItem.Add(xDecimalPlaced);
                            xItem.Add(xReadIntervalFactor);
                            xItem.Add(xMultiReadBegin);
                            xItem.Add(xMultiReadEnd);

                            root.Add(xItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(Globals.GetResourceValue("030B.28"));
                Log.Debug("Imbalance ModbusConfigFile. Error: ", ex);
            }
        }

        internal override void OnBeforeVersionCompatibilityChange(SerializeVersion oldV, SerializeVersion newV)
        {
            // Compatibility follows newV before the interval is rescaled and the base handler
            // runs.
            PortMfc.SetSerializeCompatiblity(newV);

            // When the schema moves above CurrentGrp4 from an older version, GetValueInterval is
            // multiplied by 1000, for example 5 becomes 5000. The Oblerio layout is left out.
            if (Globals.Layout != CorporateDesign.Oblerio && FunctionBlock.Schema.SerializeVersion > SerializeVersion.CurrentGrp4 && oldV <= SerializeVersion.CurrentGrp4)
                GetValueInterval = GetValueInterval * 1000;

            _featuresChanged = true;
            base.OnBeforeVersionCompatibilityChange(oldV, newV);
        }

        internal override void OnAfterVersionCompatibilityChange(SerializeVersion oldV)
        {
            // Compatibility is pinned to CurrentGrp4 whatever oldV was.
            PortMfc.SetSerializeCompatiblity(SerializeVersion.CurrentGrp4);

            // Reverses the scaling done in OnBeforeVersionCompatibilityChange: moving to
            // CurrentGrp4 or below from a newer oldV divides by 1000, e.g. 5000 becomes 5.
            if (Globals.Layout != CorporateDesign.Oblerio && FunctionBlock.Schema.SerializeVersion <= SerializeVersion.CurrentGrp4 && oldV > SerializeVersion.CurrentGrp4)
                GetValueInterval = GetValueInterval / 1000;

            _featuresChanged = true;
            base.OnAfterVersionCompatibilityChange(oldV);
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

            stream.WriteByte(ModbusPort.VERSION);

            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // At end of stream ReadByte gives -1, which the cast turns into 255, so it falls into
            // the default case and throws.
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

        #region ITimedGetValue Members
        #endregion
    }
}
