/*
 * View-model ports for the ROOMI, SMI, SMS and SNMP extension devices. Each class wraps a model
 * port object, built either from a parent module's model or from a function block address, and a
 * private Init sets the resource name and the designer types the toolbox offers. Serialize and
 * DeSerialize put one version byte in front of the base class data, and the two must keep that
 * order. SnmpPort also builds an SnmpPortConfig from an XML element for its model port, writes
 * such a config back as Item elements, and maps connector IDs from 32 upward onto those items.
 */
namespace Lorralor.Assemble.ViewModel.Ports.Extensions {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Windows.Controls;
	using System.Xml.Linq;
	using Controls.Extensions;
	using global::Lorralor.Assemble.ViewModel.Common;
	using Model.Ports;
	using Model.Ports.Extensions;

	public class RoomiPort : LogicPortBase, ITimedGetValue, Model.Serializer.ISerializeMfc {
		/// <summary>
		/// Written ahead of the base data. DeSerialize accepts only version 1.
		/// </summary>
		private byte _ucVersion = (byte) 1;

		/// <summary>
		/// Chains to the model-port constructor, so Init runs here as well.
		/// </summary>
		public RoomiPort(Connect.FunctionBlockRss fb, ushort iFBAddress) : this(new RoomiPortMfc(fb, iFBAddress)) {
		}

		/// <summary>
		///   Konstruktor
		/// </summary>
		public RoomiPort(RoomiPortMfc mfcPort) : base(mfcPort) {
			Init();
		}

		/// <summary>
		///   Initialisierung nach Konstruktion
		/// </summary>
		private void Init() {
			ResourceName = "ROOMI";
			// Clearing first leaves exactly one designer type, id 0 with an empty name, whatever
			// the base constructor may have registered.
			DesignerTypes.Clear();
			AddDesignerType(0, string.Empty);
		}

		/// <summary>
		///   Abfrage de Anzeigecontrols für die Designer Toolbox
		/// </summary>
		/// <returns>
		///   <see cref="UserControl" />
		/// </returns>
		public override object GetPortControl() {
			return new Roomi();
		}

		#region Serializer

		/// <summary>
		///   Object serialisieren
		/// </summary>
		public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream) {
			// When MFCONLY is set nothing is written, not even the version byte, so a reader must
			// not expect this port's block in such a stream.
			if(serializer.MFCONLY) return;
			stream.WriteByte(_ucVersion);
			// Basics
			base.Serialize(serializer, stream);
		}

		/// <summary>
		///   Object deserialisieren
		/// </summary>
		public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream) {
			// ReadByte returns -1 at the end of the stream. The cast turns that into 255, which
			// the default branch rejects with NotSupportedException.
			var iVersion = (byte) stream.ReadByte();
			switch(iVersion) {
				case 1:
					// Basics
					base.DeSerialize(serializer, stream);
					break;
				default:
					throw new NotSupportedException("Port version not supported: " + iVersion);
			}
		}

		#endregion Serializer
	}

	public class SmiPort : BasicPortBase, ITimedGetValue, Model.Serializer.ISerializeMfc {
		private byte _ucVersion = (byte) 1;

		/// <summary>
		/// Init runs first through the chained constructor, and only then is InitModul called with
		/// the parent module.
		/// </summary>
		public SmiPort(Modules.ModulBase parent, ushort iMAddress) : this(new SmiPortMfc(parent.ModulMfc, iMAddress)) {
			InitModul(parent);
		}

		public SmiPort(Connect.FunctionBlockRss fb, ushort iFBAddress) : this(new SmiPortMfc(fb, iFBAddress)) {
		}

		public SmiPort(SmiPortMfc mfcPort) : base(mfcPort) {
			Init();
		}

		/// <summary>
		///   Initialisierung nach Konstruktion
		/// </summary>
		private void Init() {
			RefreshAtConfigChange = true;
			HideConnectorCount = true;
			ResourceName = "SMI";
		}

		public override string GetConnectorLabel(byte iConID) {
			return base.GetConnectorLabel(iConID);
		}

		/// <summary>
		///   Abfrage de Anzeigecontrols für die Designer Toolbox
		/// </summary>
		/// <returns>
		///   <see cref="UserControl" />
		/// </returns>
		public override object GetPortControl() {
			return new Controls.Extensions.Smi();
		}

		#region Serializer

		/// <summary>
		///   Object serialisieren
		/// </summary>
		public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream) {
			// Same framing as the other ports: the version byte, then the base data, or nothing at
			// all under MFCONLY.
			if(serializer.MFCONLY) return;
			stream.WriteByte(_ucVersion);
			// Basics
			base.Serialize(serializer, stream);
		}

		/// <summary>
		///   Object deserialisieren
		/// </summary>
		public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream) {
			// Only version 1 is read. Any other byte, including 255 from an exhausted stream,
			// throws.
			var iVersion = (byte) stream.ReadByte();
			switch(iVersion) {
				case 1:
					// Basics
					base.DeSerialize(serializer, stream);
					break;
				default:
					throw new NotSupportedException("Port version not supported: " + iVersion);
			}
		}

		#endregion Serializer
	}

	public class SmsPort : BasicPortBase, ITimedGetValue, Model.Serializer.ISerializeMfc {
		/// <summary>
		/// Typed reference to the same object as PortMfc, set in Init. It backs Message.
		/// </summary>
		private SmsPortMfc _portMfc;
		private byte _ucVersion = (byte) 1;

		public SmsPort(Modules.ModulBase parent, ushort iMAddress) : this(new SmsPortMfc(parent.ModulMfc, iMAddress)) {
			InitModul(parent);
		}

		public SmsPort(Connect.FunctionBlockRss fb, ushort iFBAddress) : this(new SmsPortMfc(fb, iFBAddress)) {
		}

		public SmsPort(SmsPortMfc mfcPort) : base(mfcPort) {
			Init();
		}

		/// <summary>
		///   Initialisierung nach Konstruktion
		/// </summary>
		private void Init() {
			RefreshAtConfigChange = true;
			HideConnectorCount = false;
			ResourceName = "SMS";
			// Both designer type ids come straight from the SmsPortTypes values, and
			// GetCurrentTypeName maps ConfigType back through the same enum.
			AddDesignerType((byte) SmsPortTypes.Send, SmsPortTypes.Send.ToString());
			AddDesignerType((byte) SmsPortTypes.Read, SmsPortTypes.Read.ToString());
			_portMfc = (SmsPortMfc) PortMfc;
			// Modes 0, 1 and 2 map to localized texts from the port resources.
			PortModes = new Dictionary<byte, string>(3);
			PortModes.Add(0, GetResourcePortsValue("SMS_CONFIG_TYPE_MODE0"));
			PortModes.Add(1, GetResourcePortsValue("SMS_CONFIG_TYPE_MODE1"));
			PortModes.Add(2, GetResourcePortsValue("SMS_CONFIG_TYPE_MODE2"));
			// Ensures at least one connector. For example, a count of 0 is raised to 1, while 3 is
			// left unchanged.
			if(ConnectorCount < 1) ConnectorCount = 1;
		}

		/// <summary>
		/// Reads and writes the model port's text directly. No property-change notification is
		/// raised here.
		/// </summary>
		public string Message {
			get { return _portMfc.Message; }
			set { _portMfc.Message = value; }
		}

		public override string GetCurrentTypeName() {
			// Enum.ToString gives the member name, or the bare number if ConfigType is not a
			// defined SmsPortTypes value.
			return ((SmsPortTypes) ((PortBaseMfc) PortMfc).ConfigType).ToString();
		}

		/// <summary>
		///   Abfrage de Anzeigecontrols für die Designer Toolbox
		/// </summary>
		/// <returns>
		///   <see cref="UserControl" />
		/// </returns>
		public override object GetPortControl() {
			return new Controls.Extensions.Sms();
		}

		#region Serializer

		/// <summary>
		///   Object serialisieren
		/// </summary>
		public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream) {
			if(serializer.MFCONLY) return;
			stream.WriteByte(_ucVersion);
			// Basics
			base.Serialize(serializer, stream);
		}

		/// <summary>
		///   Object deserialisieren
		/// </summary>
		public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream) {
			// Accepts only version 1. The base data follows the version byte exactly as Serialize
			// wrote it.
			var iVersion = (byte) stream.ReadByte();
			switch(iVersion) {
				case 1:
					// Basics
					base.DeSerialize(serializer, stream);
					break;
				default:
					throw new NotSupportedException("Port version not supported: " + iVersion);
			}
		}

		#endregion Serializer
	}

	public class SnmpPort : BasicPortBase, ITimedGetValue, Model.Serializer.ISerializeMfc {
		private byte _ucVersion = (byte) 1;

		public SnmpPort(Modules.ModulBase parent, ushort iMAddress) : this(new SnmpPortMfc(parent.ModulMfc, iMAddress)) {
			InitModul(parent);
		}

		public SnmpPort(Connect.FunctionBlockRss fb, ushort iFBAddress) : this(new SnmpPortMfc(fb, iFBAddress)) {
		}

		public SnmpPort(SnmpPortMfc mfcPort) : base(mfcPort) {
			Init();
		}

		/// <summary>
		///   Initialisierung nach Konstruktion
		/// </summary>
		private void Init() {
			HideConnectorCount = true;
			ResourceName = "SNMP";
			AddDesignerType(0, string.Empty);
		}

		public override string GetConnectorLabel(byte iConID) {

			// IDs of 32 and above index the SNMP config items. For example, ID 34 returns the name
			// of Items[2]. Lower IDs get the base label.
			if(iConID >= 32) {
				return ((SnmpPortMfc) PortMfc).Config.Items[iConID - 32].Name;
			}
			return base.GetConnectorLabel(iConID);
		}

		public string[] GetConnectorLabelAsResourceParameter(byte iConID) {

			// Returns the item name as a one-element array for IDs of 32 and above, and null for
			// any lower ID.
			if(iConID >= 32) {
				var item = ((SnmpPortMfc) PortMfc).Config.Items[iConID - 32];
				return new[] {item.Name};
			}
			return null;
		}


		/// <summary>
		///   Abfrage de Anzeigecontrols für die Designer Toolbox
		/// </summary>
		/// <returns>
		///   <see cref="UserControl" />
		/// </returns>
		public override object GetPortControl() {
			return new Controls.Extensions.Snmp();
		}

		/// <summary>
		///   Lädt die SNMP Konfiguration
		/// </summary>
		/// <param name="config">
		///   <see cref="XElement" />
		/// </param>
		/// <returns></returns>
		public bool LoadSnmpConfig(XElement config) {
			// Any missing attribute makes .Value throw, and so does an unparsable enum or number.
			// All such errors land in the catch, which logs them and returns false.
			try {
				if(config != null) {
					// Name lesen
					CustomName = config.Attribute("Name").Value;
					List<XElement> items = config.Elements("Item").ToList();

					var portConfigSnmp = new SnmpPortConfig();
					portConfigSnmp.Create(items.Count);
					for(int k = 0; k < portConfigSnmp.Array.Length; k++) {
						var item = new SnmpPortConfigItem();
						// The Type attribute is matched against the SnmpDataTypes names ignoring
						// case. SaveConfig writes it as the enum name.
						item.ItemType = (SnmpDataTypes) Enum.Parse(typeof(SnmpDataTypes), items[k].Attribute("Type").Value, true);
						item.Name = items[k].Attribute("Name").Value;
						item.Min = Convert.ToDouble(items[k].Attribute("Min").Value);
						item.Max = Convert.ToDouble(items[k].Attribute("Max").Value);
						item.DecimalPlaces = Convert.ToByte(items[k].Attribute("DecimalPlaces").Value);
						item.Divisor = Convert.ToUInt32(items[k].Attribute("Divisor").Value);
						item.IsInput = Convert.ToBoolean(items[k].Attribute("IsInput").Value);
						item.IsOutput = Convert.ToBoolean(items[k].Attribute("IsOutput").Value);
						item.ItemPath = items[k].Attribute("Path").Value;
						portConfigSnmp.Items[k] = item;
					}
					((SnmpPortMfc) PortMfc).LoadSnmpConfig(portConfigSnmp);
					return true;
				}
			}
			catch(Exception ex) {
				Core.Logging.Log.Error(Globals.GetResourceValue("CANT_READ_CONFIG"));
				Core.Logging.Log.Debug("Fehler beim Aufbau der S.N.M.P. Konfiguration", ex);
			}
			// Reached for a null config without any log entry, and after a caught error.
			return false;
		}


		/// <summary>
		///   Speichern der SNMP Konfiguration
		/// </summary>
		/// <param name="root">
		///   <see cref="XElement" />
		/// </param>
		/// <param name="config">
		///   <see cref="Model.Ports.Extensions.SnmpPortConfig" />
		/// </param>
		public void SaveConfig(XElement root, SnmpPortConfig config) {
			try {
				if(root != null) {
					// Name in Config
					var attrType = new XAttribute("Name", string.IsNullOrEmpty(CustomName) ? string.Empty : CustomName);
					// XElement.Add throws if root already has a Name attribute. That case, like a
					// null item name or a null config, is caught and logged below.
					root.Add(attrType);
					for(int i = 0; i < config.Array.Length; i++) {
						SnmpPortConfigItem item = config.Items[i];
						// Null slots are skipped, so fewer Item elements than Array.Length can be
						// written, and a later load then sizes its config by the elements actually
						// present.
						if(item != null) {
							var itemXml = new XElement("Item");
							// The attribute names here match those LoadSnmpConfig reads, so a
							// saved config round-trips through the two methods.
							itemXml.Add(new XAttribute("Type", item.ItemType));
							itemXml.Add(new XAttribute("Name", item.Name));
							itemXml.Add(new XAttribute("Min", item.Min));
							itemXml.Add(new XAttribute("Max", item.Max));
							itemXml.Add(new XAttribute("DecimalPlaces", item.DecimalPlaces));
							itemXml.Add(new XAttribute("Divisor", item.Divisor));
							itemXml.Add(new XAttribute("IsInput", item.IsInput));
							itemXml.Add(new XAttribute("IsOutput", item.IsOutput));
							itemXml.Add(new XAttribute("Path", item.ItemPath));
							root.Add(itemXml);
						}
					}
				}
			}
			catch(Exception e) {
				Core.Logging.Log.Error(Globals.GetResourceValue("CANT_READ_CONFIG"));
				Core.Logging.Log.Debug("Fehler beim Aufbau der S.N.M.P. Konfiguration", e);
			}
		}

		#region Serializer

		/// <summary>
		///   Object serialisieren
		/// </summary>
		public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream) {
			if(serializer.MFCONLY) return;
			stream.WriteByte(_ucVersion);
			// Basics
			base.Serialize(serializer, stream);
		}

		/// <summary>
		///   Object deserialisieren
		/// </summary>
		public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream) {
			var iVersion = (byte) stream.ReadByte();
			switch(iVersion) {
				case 1:
					// Basics
					base.DeSerialize(serializer, stream);
					break;
				default:
					throw new NotSupportedException("Port version not supported: " + iVersion);
			}
		}

		#endregion Serializer
	}
}
