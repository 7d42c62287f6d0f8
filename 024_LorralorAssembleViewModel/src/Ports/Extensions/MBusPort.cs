/*
 * Wraps an M-Bus port model (MBusPortMfc) for the designer, with a single empty designer type.
 * Connectors from ID 32 up stand for entries of the model's M-Bus configuration and get labels
 * built from those entries. The configuration is read from and written to XML Item elements. The
 * model receives a new configuration only after every item has parsed. Binary serialization writes
 * format version 2, and version 1 streams are still read by skipping their extra leading fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Communication.MBus;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Extensions;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
	public class MBusPort : BasicPortBase, ITimedGetValue, ISerializeMfc
	{
		private const byte MBUS_SER_VERS_00 = 1;
		private const byte MBUS_SER_VERS_01 = 2;

		public MBusPort(ModulBase parent, ushort iMAddress)
			: this(new MBusPortMfc(parent.ModulMfc, iMAddress))
		{
			InitModul(parent);
		}

		public MBusPort(FunctionBlockRss fb, ushort iFBAddress)
			: this(new MBusPortMfc(fb, iFBAddress))
		{
		}

		public MBusPort(MBusPortMfc mfcPort)
			: base(mfcPort)
		{
			initialize();
		}

		private void initialize()
		{
			HideConnectorCount = true;
			ResourceName = "Port_c149d2ba";
			AddDesignerType((byte)0, string.Empty);
		}

		public override string GetConnectorLabel(byte iConID)
		{
			// Connector IDs from 32 up index the config items: ID 35, for example, reads Items[3].
			// Lower IDs keep the base label.
			if (iConID >= 32)
			{
				MBusPortConfigItem item = ((MBusPortMfc)PortMfc).Config.Items[iConID - 32];
				// The energy type and function field are looked up by enum name and the unit by
				// its numeric value. The parts are joined as Id - energy - function - unit.
				return item.Id.ToString() + " - " + Globals.GetResourceValue("MBusUnits_" + item.EnergyType.ToString()) + " - " + Globals.GetResourceValue("MBusFunctionFields_" + item.FunctionField.ToString()) + " - " + Globals.GetResourceValue("MBus_Unit_" + ((int)(item.Unit)).ToString());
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
				MBusPortConfigItem item = ((MBusPortMfc)PortMfc).Config.Items[iConID - 32];
				// Returns the same four parts, raw and unlocalized, in the label's order. IDs
				// below 32 give null.
				return new string[] { item.Id.ToString(), item.EnergyType.ToString(), item.FunctionField.ToString(), ((int)(item.Unit)).ToString() };
			}
			else
			{
				return null;
			}
		}

		public override object GetPortControl()
		{
			return new Controls.Extensions.MBus();
		}

		public bool LoadMBusConfig(XElement config)
		{
			try
			{
				if (config != null)
				{
					// CustomName is set before any item is parsed. A failure later in the loop
					// therefore still leaves the new name on the port, while the model's
					// configuration stays as it was.
					CustomName = config.Attribute("CustomName").Value;
					List<XElement> xConfigItems = config.Elements("Item").ToList();
					MBusPortConfig portConfig = new MBusPortConfig();
					portConfig.Create(xConfigItems.Count);
					for (int i = 0; i < portConfig.Array.Length; i++)
					{
						MBusPortConfigItem portConfigItem = new MBusPortConfigItem();
						portConfigItem.Id = Convert.ToInt32(xConfigItems[i].Attribute("Addr").Value);
						// Type holds the unit as a number, because SaveConfig writes it as a byte.
						// Enum.Parse accepts numeric strings, so "5" parses back to the unit whose
						// value is 5.
						portConfigItem.Unit = (Units)Enum.Parse(typeof(Units), xConfigItems[i].Attribute("Type").Value);
						portConfigItem.EnergyType = (EnergyTypes)Enum.Parse(typeof(EnergyTypes), xConfigItems[i].Attribute("EnergyType").Value);
						portConfigItem.FunctionField = (FunctionFields)Enum.Parse(typeof(FunctionFields), xConfigItems[i].Attribute("FunctionField").Value);
						// CField is optional. Without it the item keeps the CField of a newly
						// created item.
						if (xConfigItems[i].Attribute("CField") != null)
						{
							portConfigItem.CField = (CFields)Enum.Parse(typeof(CFields), xConfigItems[i].Attribute("CField").Value);
						}
						portConfig.Items[i] = portConfigItem;
					}
					((MBusPortMfc)PortMfc).LoadMBusConfig(portConfig);
					return true;
				}
			}
			catch (Exception ex)
			{
				// A missing attribute or an unparsable value ends up here: the error is logged and
				// false returned. A null config returns false without logging.
				Log.Error(Globals.GetResourceValue("E_mbpoerlblo"));
				Log.Debug("mbpoerlblo.loadMBusConfig() Exception: ", ex);
			}
			return false;
		}

		public void SaveConfig(XElement root, MBusPortConfig config)
		{
			try
			{
				if (root != null)
				{
					//name
					XAttribute portName = new XAttribute("CustomName", string.IsNullOrEmpty(CustomName) ? string.Empty : CustomName);
					root.Add(portName);
					// Null entries are skipped, so the XML can hold fewer items than the array.
					// EnergyType and FunctionField are written by enum name, Unit as a number.
					for (int i = 0; i < config.Array.Length; i++)
					{
						MBusPortConfigItem item = config.Items[i];
						if (item != null)
						{
							XElement configItem = new XElement("Item");
							XAttribute itemId = new XAttribute("Addr", item.Id);
							XAttribute itemUnit = new XAttribute("Type", (byte)item.Unit);
							XAttribute itemType = new XAttribute("EnergyType", item.EnergyType);
							XAttribute itemField = new XAttribute("FunctionField", item.FunctionField);
							XAttribute cField = new XAttribute("CField", item.CField);
							configItem.Add(itemId);
							configItem.Add(itemUnit);
							configItem.Add(itemType);
							configItem.Add(itemField);
							configItem.Add(cField);
							root.Add(configItem);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and not rethrown. Anything already added to root stays
				// there.
				Log.Error(Globals.GetResourceValue("E_mbpoerlblo"));
				Log.Debug("mbpoerlblo.SaveConfig() Exception: ", ex);
			}
		}

		public void Serialize(SerializeMfc serializer, Stream stream)
		{
			if (serializer.MFCONLY)
			{
				// nicht bei MFCONLY ausgeben
				return;
			}
			// New data is always written as version 2, which carries only the base data.
			stream.WriteByte(MBUS_SER_VERS_01);
			base.Serialize(serializer, stream);
		}

		public void DeSerialize(SerializeMfc serializer, Stream stream)
		{
			byte ver = (byte)stream.ReadByte();
			switch (ver)
			{
				// Version 1 streams carry three strings and one byte before the base data. These
				// are read and discarded to reach it.
				case MBUS_SER_VERS_00:
					serializer.DeSerializeString(stream);
					serializer.DeSerializeString(stream);
					serializer.DeSerializeString(stream);
					stream.ReadByte();
					base.DeSerialize(serializer, stream);
					break;

				case MBUS_SER_VERS_01:
					base.DeSerialize(serializer, stream);
					break;

				default:
					throw new NotSupportedException("Port_d68a7743" + ver.ToString());
			}
		}
	}
}
