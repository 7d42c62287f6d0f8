/*
 * Wraps an MQTT port model (MQTTIOPortMfc) for the designer. Its type is SenML, or, when the
 * schema is above v15, also ConImp or ConOut. Connectors from ID 32 up map to configuration items,
 * and one item may span several connectors. The configuration is read from and written to XML Item
 * elements, and on load the port's current type decides each item's input and output flags. The
 * schema refresh hooks rebuild the type list and set the model's serialize compatibility, and
 * binary serialization puts a one-byte format version before the base data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Linq;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Extensions;
using Lorralor.Assemble.ViewModel.Common;
using Velvodor.MQTTBase;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
	public class MQTTIOPort : BasicPortBase, ITimedGetValue, ISerializeMfc
	{
		private const byte MQTTIO_SER_VERS_00 = 1;

		public MQTTIOPort(ModulBase parent, ushort iMAddress)
			: this(new MQTTIOPortMfc(parent.ModulMfc, iMAddress))
		{
			InitModul(parent);
		}

		public MQTTIOPort(FunctionBlockRss fb, ushort iFBAddress)
			: this(new MQTTIOPortMfc(fb, iFBAddress))
		{
		}

		public MQTTIOPort(MQTTIOPortMfc mfcPort)
			: base(mfcPort)
		{
			initialize();
		}

		private void initialize()
		{
			HasTypeDependendDisplayImage = false;
			RefreshAtConfigChange = true;
			HideConnectorCount = true;
			ResourceName = "Port_19aecde4";
			addAvailableTypes();
		}

		private void addAvailableTypes()
		{
			// Clearing first means the schema refresh hooks can rerun this without adding
			// duplicate entries.
			DesignerTypes.Clear();
			AddDesignerType((byte)MQTTIOPortTypes.SenML, MQTTIOPortTypes.SenML.ToString());
			// The input-only and output-only types need a schema above v15; older schemas offer
			// only SenML.
			if (FunctionBlock.Schema.SerializeVersion > SerializeVersion.v15)
			{
				AddDesignerType((byte)MQTTIOPortTypes.ConImp, MQTTIOPortTypes.ConImp.ToString());
				AddDesignerType((byte)MQTTIOPortTypes.ConOut, MQTTIOPortTypes.ConOut.ToString());
			}
		}

		public override string GetCurrentTypeName()
		{
			// The stored byte is cast back to MQTTIOPortTypes, so a value outside the enum is
			// returned as its number.
			return ((MQTTIOPortTypes)((MQTTIOPortMfc)PortMfc).ConfigType).ToString();
		}

		public override string GetConnectorLabel(byte iConID)
		{
			if (iConID >= 32)
			{
				int subIndex;
				// GetItemByConIndex turns the flat connector offset into an item plus a sub index
				// within that item.
				MQTTIOPortConfigItem item = ((MQTTIOPortMfc)PortMfc).Config.GetItemByConIndex(iConID - 32, out subIndex);
				// Items that span several connectors get the sub index appended: an item named
				// Temp gives "Temp: 2" for sub index 2. Single items show just the name.
				if (item.ItemCount > 1)
				{
					return item.Name + ": " + subIndex.ToString();
				}
				return item.Name;
			}
			else
			{
				return base.GetConnectorLabel(iConID);
			}
		}

		public string[] GetConnectorLabelAsResourceParameter(byte iConID)
		{
			if (iConID >= 32)
			{
				int subIndex;
				MQTTIOPortConfigItem item = ((MQTTIOPortMfc)PortMfc).Config.GetItemByConIndex(iConID - 32, out subIndex);
				// Returns the same text GetConnectorLabel would build, as a one-element array. IDs
				// below 32 give null.
				return new string[] { (item.ItemCount > 1) ? item.Name + ": " + subIndex.ToString() : item.Name };
			}
			else
			{
				return null;
			}
		}

		public override object GetPortControl()
		{
			return new MQTT();
		}

		public bool LoadMQTTIOConfig(XElement config)
		{
			try
			{
				if (config != null)
				{
					// CustomName changes before the items are parsed. A later item failure
					// therefore keeps the new name but leaves the model's configuration unchanged.
					CustomName = config.Attribute("CustomName").Value;
					List<XElement> xConfigItems = config.Elements("Item").ToList();
					MQTTIOPortConfig portConfig = new MQTTIOPortConfig();
					portConfig.Create(xConfigItems.Count);
					for (int i = 0; i < portConfig.Array.Length; i++)
					{
						MQTTIOPortConfigItem portConfigItem = new MQTTIOPortConfigItem();
						// ItemType is parsed ignoring case. Min and Max use the invariant culture,
						// matching the culture-independent text XAttribute writes for doubles, so
						// 1.5 round-trips as 1.5 under any locale.
						portConfigItem.ItemType = (MQTTIODataTypes)Enum.Parse(typeof(MQTTIODataTypes), xConfigItems[i].Attribute("ItemType").Value, true);
						portConfigItem.Name = xConfigItems[i].Attribute("CustomName").Value;
						portConfigItem.Min = Convert.ToDouble(xConfigItems[i].Attribute("Min").Value, CultureInfo.InvariantCulture);
						portConfigItem.Max = Convert.ToDouble(xConfigItems[i].Attribute("Max").Value, CultureInfo.InvariantCulture);
						portConfigItem.DecimalPlaces = Convert.ToByte(xConfigItems[i].Attribute("Decimals").Value);
						portConfigItem.Divisor = Convert.ToUInt32(xConfigItems[i].Attribute("Divisor").Value);
						// The port's current type decides direction. Only SenML reads the
						// Input and Output flags from the file; the single-direction types force
						// them.
						if (PortMfc.ConfigType == (byte)MQTTIOPortTypes.SenML)
						{
							portConfigItem.IsInput = Convert.ToBoolean(xConfigItems[i].Attribute("Input").Value);
							portConfigItem.IsOutput = Convert.ToBoolean(xConfigItems[i].Attribute("Output").Value);
						}
						else if (PortMfc.ConfigType == (byte)MQTTIOPortTypes.ConImp)
						{
							portConfigItem.IsInput = true;
							portConfigItem.IsOutput = false;
						}
						else if (PortMfc.ConfigType == (byte)MQTTIOPortTypes.ConOut)
						{
							portConfigItem.IsInput = false;
							portConfigItem.IsOutput = true;
						}
						// If the port's type is none of the three, IsInput and IsOutput keep the
						// defaults of a new item.
						portConfigItem.ItemCount = Convert.ToUInt16(xConfigItems[i].Attribute("ItemCount").Value);
						portConfigItem.ItemName = xConfigItems[i].Attribute("ItemName").Value;
						portConfig.Items[i] = portConfigItem;
					}
					((MQTTIOPortMfc)PortMfc).LoadMQTTIOConfig(portConfig);
					return true;
				}
			}
			catch (Exception ex)
			{
				// Any missing attribute or bad value lands here: the error is logged and false
				// returned. A null config returns false without logging.
				Log.Error(Globals.GetResourceValue("E_mqttioporlconf"));
				Log.Debug("mqttioporlconf.loadMQTTIOConfig() Exception: ", ex);
			}
			return false;
		}

		public void SaveConfig(XElement root, MQTTIOPortConfig config)
		{
			try
			{
				if (root != null)
				{
					//name
					XAttribute portName = new XAttribute("CustomName", string.IsNullOrEmpty(CustomName) ? string.Empty : CustomName);
					root.Add(portName);
					// Null entries are skipped. Input and Output are written as stored even for
					// single-direction types, whose load sets them from the port type instead.
					for (int i = 0; i < config.Array.Length; i++)
					{
						MQTTIOPortConfigItem item = config.Items[i];
						if (item != null)
						{
							XElement configItem = new XElement("Item");
							configItem.Add(new XAttribute("ItemType", item.ItemType));
							configItem.Add(new XAttribute("CustomName", item.Name));
							configItem.Add(new XAttribute("Min", item.Min));
							configItem.Add(new XAttribute("Max", item.Max));
							configItem.Add(new XAttribute("Decimals", item.DecimalPlaces));
							configItem.Add(new XAttribute("Divisor", item.Divisor));
							configItem.Add(new XAttribute("Input", item.IsInput));
							configItem.Add(new XAttribute("Output", item.IsOutput));
							configItem.Add(new XAttribute("ItemCount", item.ItemCount));
							configItem.Add(new XAttribute("ItemName", item.ItemName));
							root.Add(configItem);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and not rethrown, and whatever was already added to root
				// remains.
				Log.Error(Globals.GetResourceValue("E_mqttioporlconf"));
				Log.Debug("mqttioporlconf.SaveConfig() Exception: ", ex);
			}
		}

		internal override void onSchemaRefreshPreExecuted_Out(SerializeVersion oldVersion, SerializeVersion newVersion)
		{
			// Rebuilding the list repeats the schema check, so ConImp and ConOut appear if the
			// schema is now above v15.
			addAvailableTypes();
			((MQTTIOPortMfc)PortMfc).SetSerializeCompatiblity(newVersion);
			_featuresChanged = true;
			base.onSchemaRefreshPreExecuted_Out(oldVersion, newVersion);
		}

		/// <summary>
		/// Below v16 only SenML exists, so a port set to another type is switched back before
		/// the type list is rebuilt for v15.
		/// </summary>
		internal override void onSchemaRefreshPostExecuted_Out(SerializeVersion oldVersion)
		{
			if (PortMfc.ConfigType != (byte)MQTTIOPortTypes.SenML)
			{
				((MQTTIOPortMfc)PortMfc).ConfigType = (byte)MQTTIOPortTypes.SenML;
			}
			addAvailableTypes();
			((MQTTIOPortMfc)PortMfc).SetSerializeCompatiblity(SerializeVersion.v15);
			_featuresChanged = true;
			base.onSchemaRefreshPostExecuted_Out(oldVersion);
		}

		public void Serialize(SerializeMfc serializer, Stream stream)
		{
			if (serializer.MFCONLY)
			{
				// nicht bei MFCONLY ausgeben
				return;
			}
			// The version byte goes before the base data. DeSerialize accepts only this value and
			// throws NotSupportedException for any other.
			stream.WriteByte(MQTTIO_SER_VERS_00);
			base.Serialize(serializer, stream);
		}

		public void DeSerialize(SerializeMfc serializer, Stream stream)
		{
			byte ver = (byte)stream.ReadByte();
			switch (ver)
			{
				case MQTTIO_SER_VERS_00:
					base.DeSerialize(serializer, stream);
					break;

				default:
					throw new NotSupportedException("Port_66278fd0" + ver.ToString());
			}
		}
	}
}
