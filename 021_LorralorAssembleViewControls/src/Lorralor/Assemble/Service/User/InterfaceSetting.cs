/*
 * Holds one string-valued communication interface setting whose meaning comes from an
 * InterfaceSettingIndex, and turns that index plus a CommunicationInterfaceTypes value into a
 * localized label and a validity check. The index is stored by SetSettingIndex and read by both
 * UpdateName and IsValid, so it has to be assigned before either one runs. UpdateName picks a
 * resource key by index and, for some indexes, by interface type, then stores the looked-up text
 * in Name. IsValid parses the caller-supplied Value against a rule chosen the same way and returns
 * false for every index and type pairing it has no rule for.
 */
using System;

namespace Lorralor.Assemble.Service.User
{
	/// <summary>
	/// Name is written only by UpdateName through its private setter, while Value is set freely by
	/// callers. Both start as null, so a new instance has no label and no value until UpdateName
	/// runs and Value is assigned.
	/// </summary>
	internal sealed class InterfaceSetting
	{
		/// <summary>
		/// Backing field for Name. It stays null until UpdateName reaches a branch that assigns it,
		/// and some index and type pairings never do.
		/// </summary>
		private string _name;
		/// <summary>
		/// Raw text of the setting. It is never converted here; IsValid parses it on every call.
		/// </summary>
		private string _value;
		/// <summary>
		/// Selects which branch UpdateName and IsValid take. It holds the enum's default value
		/// until SetSettingIndex is called.
		/// </summary>
		private Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex _settingIndex;

		/// <summary>
		/// Leaves every field at its default, so SetSettingIndex and a Value assignment are needed
		/// before IsValid gives a meaningful answer.
		/// </summary>
		public InterfaceSetting()
		{
		}

		/// <summary>
		/// Localized label for the setting. It can only be changed through UpdateName.
		/// </summary>
		public string Name
		{
			get { return _name; }
			private set { _name = value; }
		}

		/// <summary>
		/// Text entered for the setting. Assigning it does not validate it; callers check it with
		/// IsValid.
		/// </summary>
		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

		/// <summary>
		/// Returns the index used to choose both the label and the validation rule.
		/// </summary>
		public Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex GetSettingIndex()
		{
			return _settingIndex;
		}

		/// <summary>
		/// Stores the index only. It does not refresh Name, so UpdateName has to be called again
		/// for the label to follow the new index.
		/// </summary>
		public void SetSettingIndex(Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex e)
		{
			_settingIndex = e;
		}

		/// <summary>
		/// Sets Name from a resource lookup. The index alone picks the key for most settings, but
		/// for IpAddress, Address, Timeout, RetryCount, PollInterval and the Sms-only settings the
		/// interface type e also matters. If no branch matches the pair, Name keeps its previous
		/// value, which is null on a fresh instance.
		/// </summary>
		public void UpdateName(Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes e)
		{
			// Reads the field directly, so the result depends on the last SetSettingIndex call.
			switch (_settingIndex)
			{
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.PortName:
					// Each lookup first resolves an encoded key through EncodedStrings.Get, then
					// passes that key to Globals.GetResourceValue for the displayed text.
					Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(-241538549));
					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.IpAddress:
					// Only Cloud gets a different IpAddress label; every other interface type
					// shares the second key.
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Cloud)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241538337));
					}
					else
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(
							-241538333));
					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.PortNumber:
					Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(-241538384));
					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.BaudRate:
					Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(-241538693));
					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.Parity:
					Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(-241538814));
					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.StartBits:
					Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(-241538613));
					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.DataBits:
					Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(-241538670));
					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.StopBits:
					Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(-241538983));
					break;

				// The Address label depends on the interface type. Several types pass the same
				// encoded key and so show the same text. A type not listed here, such as Simulator
				// or Knx, leaves Name unchanged.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.Address:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Ethernet)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241538975));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Lon)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241539032));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.ModbusRtu)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241538829));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Bacnet)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241538884));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Wireless)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543298));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Usb)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543419));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.WebService)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543218));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Mqtt)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543218));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Cloud)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543218));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Database)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543276));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Email)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543218));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543218));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Local)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543276));
					}

					// Reached for all Address cases, whether or not a label was assigned.
					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.LocalPort:
					Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(-241543597));
					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.ReceiveBufferSize:
					Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(-241543655));
					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.SendBufferSize:
					Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(-241543643));
					break;

				// Timeout labels vary by interface type, and pairs such as Dali, Lon and
				// ModbusTcp, or Rs232 and Rs485, share one key. A type missing from this chain,
				// for example Usb, leaves Name unchanged.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.Timeout:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Simulator)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543450));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Ethernet)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543507));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Bacnet)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543276));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Snmp)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543827));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.WebService)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543904));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Cloud)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543904));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Dali)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543699));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Lon)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543699));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.ModbusTcp)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543699));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Knx)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543792));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Opc)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543749));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.OpcUa)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543749));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Rs232)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543773));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Rs485)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543773));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Email)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543904));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543904));
					}

					break;

				// RetryCount is labeled only for the nine types tested below; any other type keeps
				// the current Name.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.RetryCount:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Simulator)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544119));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Ethernet)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544169));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Snmp)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241543978));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.WebService)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544040));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Cloud)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544040));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Knx)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544359));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.OpcUa)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544370));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Email)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544040));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544040));
					}

					break;

				// PollInterval has a label only for Ethernet, WebService, Cloud, Sms and Email.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.PollInterval:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Ethernet)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544435));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.WebService)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544401));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Cloud)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544214));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544264));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Email)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544276));
					}

					break;

				// IsEnabled is labeled the same way for every interface type.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.IsEnabled:
					Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(-241544624));
					break;

				// From here down to KeepAlive, a label is set only when the interface type is Sms.
				// For any other type these settings leave Name as it was.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.UserName:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544636));
					}

					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.UseSsl:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544607));
					}

					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.Authenticate:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(-241544276));
					}

					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.MaxConnections:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(EncodedStrings.Get(-241544692));
					}

					break;

				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.KeepAlive:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
							EncodedStrings.Get(-241544662));
					}

					break;

				// The reserved indexes never get a label, and an index not listed here is ignored
				// in the same way.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.Reserved1:
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.Reserved2:
					break;
			}
		}

		/// <summary>
		/// Returns whether Value is acceptable for the current index and the given interface type.
		/// Each branch either returns directly or breaks out to the final return false, so any
		/// pairing without a rule is rejected. The TryParse-based branches return false on a null
		/// Value, but branches that call IndexOf, LastIndexOf, StartsWith or Equals on Value throw
		/// NullReferenceException when it is null.
		/// </summary>
		internal bool IsValid(Lorralor.Assemble.Model.Communication.Interfaces.
			CommunicationInterfaceTypes e)
		{
			uint baudRate;
			int suffixIndex;
			byte dataBits;
			byte stopBits;
			// The field is copied once into a local and the switch runs on that local.
			Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex settingIndex = _settingIndex;
			System.Uri uri;
			uint mode;
			byte startBits;
			switch (settingIndex)
			{
				// A port name has to begin with a fixed encoded prefix and end with a number that
				// fits in a byte.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.PortName:
					// IndexOf must return exactly 0, so the prefix has to sit at the start and not
					// somewhere later in the text.
					if (Value.IndexOf(EncodedStrings.Get(-241544496)) != 0)
					{
						return false;
					}

					// Compares the first three characters with that same prefix. Substring throws
					// if Value is shorter than three characters, but the IndexOf test above has
					// already rejected most such inputs.
					if (!string.Equals(Value.Substring(0, 3), EncodedStrings.Get(-241544496)))
					{
						return false;
					}

					byte portNumber;
					// The rest of the text must parse as a byte. For example, the prefix followed
					// by "7" passes, while the prefix followed by "300" or by nothing fails.
					if (!byte.TryParse(Value.Substring(3), out portNumber))
					{
						return false;
					}

					return true;
				// For Cloud any IpAddress value passes; other types need text that
				// IPAddress.TryParse accepts as IPv4 or IPv6.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.IpAddress:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Cloud)
					{
						return true;
					}

					System.Net.IPAddress ipAddress;
					if (!System.Net.IPAddress.TryParse(Value, out ipAddress))
					{
						return false;
					}

					return true;
				// Accepts any whole number from 0 to 65535, so "65535" passes and "65536" fails.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.PortNumber:
					ushort port;
					if (!ushort.TryParse(Value, out port))
					{
						return false;
					}

					return true;
				// The value must parse as a uint and also be one of the eight standard rates
				// listed below.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.BaudRate:
					if (!uint.TryParse(Value, out baudRate))
					{
						return false;
					}

					// An exact match is required: "9600" passes, while "14400" parses but falls to
					// default and fails.
					switch (baudRate)
					{
						case 1200:
						case 2400:
						case 4800:
						case 9600:
						case 19200:
						case 38400:
						case 57600:
						case 115200:
						{
							return true;
						}

						default:
						{
							return false;
						}
					}
				// Enum.TryParse is case-sensitive here, so "None" or "Even" pass and "none" fails.
				// It also accepts numeric strings, including values that are not defined members.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.Parity:
					System.IO.Ports.Parity parity;
					if (!System.Enum.TryParse(Value, out parity))
					{
						return false;
					}

					return true;
				// Only a single start bit is accepted; "0" or "2" parse but are rejected.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.StartBits:
					if (!byte.TryParse(Value, out startBits))
					{
						return false;
					}

					if (startBits != 1)
					{
						return false;
					}

					return true;
				// Data bits must be between 4 and 8 inclusive: "7" passes, "3" and "9" fail.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.DataBits:
					if (!byte.TryParse(Value, out dataBits))
					{
						return false;
					}

					if (dataBits < 4 || dataBits > 8)
					{
						return false;
					}

					return true;
				// Only 1 or 2 stop bits pass; the byte parse rejects text such as "1.5" first.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.StopBits:
					if (!byte.TryParse(Value, out stopBits))
					{
						return false;
					}

					if (stopBits != 1 && stopBits != 2)
					{
						return false;
					}

					return true;
				// The Address rule depends entirely on the interface type. Types not handled in
				// this chain, such as Lon, ModbusRtu or Simulator, reach the break and return
				// false.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.Address:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Ethernet)
					{
						// For Ethernet the value is an IP address followed by a fixed encoded
						// suffix, and the last occurrence of that suffix marks the split.
						suffixIndex = Value.LastIndexOf(EncodedStrings.Get(-241544498));
						// An index below 1 means either that the suffix is missing (-1) or that
						// nothing comes before it (0); both are rejected.
						if (suffixIndex < 1)
						{
							return false;
						}

						// The text from the suffix to the end has to be exactly the suffix, so
						// nothing may follow it.
						if (!string.Equals(Value.Substring(suffixIndex), EncodedStrings.Get(-241544498)))
						{
							return false;
						}

						System.Net.IPAddress addressPart;
						// Only the part before the suffix is parsed as an IP address.
						if (!System.Net.IPAddress.TryParse(Value.Substring(0, suffixIndex), out addressPart))
						{
							return false;
						}

						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Bacnet)
					{
						// For Bacnet the address is a plain decimal number from 0 to 4294967295.
						uint numericAddress;
						if (!uint.TryParse(Value, out numericAddress))
						{
							return false;
						}

						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Wireless)
					{
						uint hexAddress;
						// HexNumber allows hex digits with surrounding whitespace but no "0x"
						// prefix, so "1A2B" passes and "0x1A2B" fails. Up to eight hex digits fit
						// in a uint.
						if (!uint.TryParse(Value, System.Globalization.NumberStyles.HexNumber,
							 null, out hexAddress))
						{
							return false;
						}

						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Usb)
					{
						// Usb and Bluetooth addresses are accepted without looking at Value.
						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Bluetooth)
					{
						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.WebService)
					{
						// WebService needs an absolute URI whose scheme is http or https; a
						// relative path or an ftp URI is rejected.
						return System.Uri.TryCreate(Value, System.UriKind.Absolute, out uri
							) && (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System
							.Uri.UriSchemeHttps);
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Database
						|| e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Mqtt
						|| e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Cloud)
					{
						// Database, Mqtt and Cloud accept any address without checking Value.
						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Email)
					{
						// Email addresses must start with one of two encoded prefixes; StartsWith
						// uses the current culture's comparison.
						return Value.StartsWith(EncodedStrings.Get(-241544453)) || Value.StartsWith(
							EncodedStrings.Get(-241544457));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						// Sms addresses must start with one of three encoded prefixes.
						return Value.StartsWith(EncodedStrings.Get(-241544478)) || Value.StartsWith(
							EncodedStrings.Get(-241544548)) || Value.StartsWith(EncodedStrings.Get(-241544563));
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Local)
					{
						// Local accepts only one exact encoded string.
						return Value.Equals(EncodedStrings.Get(-241544520));
					}
					// Leads to the final return false for every interface type not matched above.
					break;
				// Same range as PortNumber: 0 to 65535.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.LocalPort:
					ushort localPort;
					if (!ushort.TryParse(Value, out localPort))
					{
						return false;
					}

					return true;
				// Both buffer sizes share one rule: any uint, including 0.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.ReceiveBufferSize:
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.SendBufferSize:
					uint bufferSize;
					if (!uint.TryParse(Value, out bufferSize))
					{
						return false;
					}

					return true;
				// Timeout rules are grouped by interface type. First a numeric group, then Bacnet,
				// then the serial types, then Snmp, then types that always pass, and finally types
				// that need a boolean. Any type outside all of these groups returns false.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.Timeout:
					// Ethernet, Dali, ModbusTcp and Lon take any uint. A type not listed here
					// leaves this inner switch and goes on to the checks below.
					switch (e)
					{
						case Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Ethernet:
						case Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Dali:
						case Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.ModbusTcp:
						case Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Lon:
						{
							uint timeoutValue;
							if (!uint.TryParse(Value, out timeoutValue))
							{
								return false;
							}

							return true;
						}
					}

					uint numericTimeout;
					// Bacnet uses the same uint rule as the group above.
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Bacnet)
					{
						if (!uint.TryParse(Value, out numericTimeout))
						{
							return false;
						}

						return true;
					}

					ushort shortTimeout;
					// The serial types accept a smaller range, 0 to 65535, so "70000" fails for
					// Rs232 but would pass for Ethernet.
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Rs232
						|| e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Rs485)
					{
						if (!ushort.TryParse(Value, out shortTimeout))
						{
							return false;
						}

						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Snmp)
					{
						// For Snmp an empty or null value is accepted before any pattern check.
						if (string.IsNullOrEmpty(Value))
						{
							return true;
						}

						// Any non-empty value must match the encoded regular expression. A new
						// Regex is built on every call.
						System.Text.RegularExpressions.Regex pattern = new System.Text.
							RegularExpressions.Regex(EncodedStrings.Get(-241544535));
						if (!pattern.IsMatch(Value))
						{
							return false;
						}

						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.WebService
						|| e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Cloud)
					{
						// WebService, Cloud, Knx, Email and Sms accept any Timeout value.
						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Knx)
					{
						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Email)
					{
						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						return true;
					}
					else
					{
						// Opc, OpcUa and Simulator need text that bool.TryParse accepts, meaning
						// "true" or "false" in any letter case.
						switch (e)
						{
							case Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Opc:
							case Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.OpcUa:
							case Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Simulator:
							{
								bool timeoutFlag;
								if (!bool.TryParse(Value, out timeoutFlag))
								{
									return false;
								}

								return true;
							}
						}
					}

					// Reached by interface types with no Timeout rule, such as Usb, and leads to
					// return false.
					break;
				// RetryCount rules: Ethernet takes any uint, Knx takes only 1 or 2, OpcUa and
				// Simulator need a boolean, and five other types always pass. Any type not listed
				// returns false.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.RetryCount:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Ethernet)
					{
						uint retryValue;
						if (!uint.TryParse(Value, out retryValue))
						{
							return false;
						}

						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Knx)
					{
						// A Knx value must parse and be either 1 or 2; "3" parses but is rejected,
						// and "abc" fails to parse.
						if (!uint.TryParse(Value, out mode) || mode != 2 && mode != 1)
						{
							return false;
						}

						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Snmp)
					{
						// Snmp, WebService, Cloud, Email and Sms accept any RetryCount value.
						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.WebService
						|| e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Cloud)
					{
						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Email)
					{
						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.OpcUa
						|| e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Simulator)
					{
						// OpcUa and Simulator need a boolean here, as they do for Timeout.
						bool retryFlag;
						if (!bool.TryParse(Value, out retryFlag))
						{
							return false;
						}

						return true;
					}

					// Interface types without a RetryCount rule end here and return false.
					break;
				// PollInterval: Ethernet takes any uint, Email needs a boolean, WebService, Cloud
				// and Sms always pass, and every other type fails.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.PollInterval:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Ethernet)
					{
						uint pollValue;
						if (!uint.TryParse(Value, out pollValue))
						{
							return false;
						}

						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.WebService
						|| e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Cloud)
					{
						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Email)
					{
						// For Email this value is parsed as a boolean rather than as a number.
						bool pollFlag;
						if (!bool.TryParse(Value, out pollFlag))
						{
							return false;
						}

						return true;
					}
					else if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						return true;
					}

					// Interface types not handled above end here and return false.
					break;
				// IsEnabled is checked the same way for every interface type: it must be a boolean
				// string.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.IsEnabled:
				    {
				        bool enabledFlag;
				        if (!bool.TryParse(Value, out enabledFlag))
				        {
				            return false;
				        }

				        return true;
				    }
				// UserName, UseSsl, Authenticate, MaxConnections and KeepAlive have rules only for
				// Sms; for any other type each of them breaks out and fails. For Sms, UserName
				// accepts any value.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.UserName:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						return true;
					}

					break;
				// Both UseSsl and Authenticate need "true" or "false" for Sms.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.UseSsl:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						bool sslFlag;
						if (!bool.TryParse(Value, out sslFlag))
						{
							return false;
						}

						return true;
					}

					break;
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.Authenticate:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						bool authenticateFlag;
						if (!bool.TryParse(Value, out authenticateFlag))
						{
							return false;
						}

						return true;
					}

					break;
				// Both MaxConnections and KeepAlive take any uint for Sms, including 0.
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.MaxConnections:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						uint maxConnections;
						if (!uint.TryParse(Value, out maxConnections))
						{
							return false;
						}

						return true;
					}

					break;
				case Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.KeepAlive:
					if (e == Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Sms)
					{
						uint keepAlive;
						if (!uint.TryParse(Value, out keepAlive))
						{
							return false;
						}

						return true;
					}

					break;
			}

			// The shared result for every branch that breaks without a rule, and for indexes with
			// no case here, such as Reserved1 and Reserved2.
			return false;
		}
	}
}
