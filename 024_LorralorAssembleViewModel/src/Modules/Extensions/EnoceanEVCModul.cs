using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.ViewModel.Modules.Extensions
{
    /// <summary>
    /// The EnOcean gateway (EVC): each of its pins is an EnOcean device, known by the sender ID
    /// assigned to the pin (AddressAssignment); pins are added and removed as devices are.
    /// </summary>
    public class EnoceanEVCModul : ModulBase, IDynamicPins, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        private readonly Dictionary<int, string> addressAssignment = new Dictionary<int, string>();

        public EnoceanEVCModul(SchemaRss schema, string sFirmware, ushort iFirmware)
            : base(schema)
        {
            InitializeFirmware(sFirmware, iFirmware);
            ModulType = ModulTypes.EnoceanEVC;
            HWSerie = HWSeries.Bussysteme;
            ConnectionObject.Type = CommunicationInterfaceTypes.EnoceanEVC;
            ModulPortsFactory.CreateValidPortTypes(this);
        }

        /// <summary>
        /// Pin (0 based) to the sender ID of its device (hexadecimal).
        /// </summary>
        public Dictionary<int, string> AddressAssignment
        {
            get { return addressAssignment; }
        }

        public bool CanAddAndRemovePins
        {
            get { return true; }
        }

        public Type DynamicPinType
        {
            get { return typeof(Ports.Extensions.EnoceanPort); }
        }

        public string AddressLabel
        {
            get { return Globals.GetResourceValue("EnoceanEVC_SenderID"); }
        }

        public string InvalidAddressLabel
        {
            get { return Globals.GetResourceValue("EnoceanEVC_InvalidSenderID"); }
        }

        public int GetDynamicPinStart()
        {
            return 0;
        }

        /// <summary>
        /// Module address 1 is the first pin.
        /// </summary>
        public override ushort GetPinFromMAddress(ushort mAddress)
        {
            return (ushort)(mAddress - 1);
        }

        /// <summary>
        /// The pin a device with the sender ID textAddress gets (the next one), or ushort.MaxValue
        /// when the ID is invalid or taken.
        /// </summary>
        public ushort ValidatePinAddress(List<string> existingAddresses, string textAddress)
        {
            uint id;
            if (!ValidateAddress(textAddress, out id) || existingAddresses.Exists(a => a.Equals(textAddress, StringComparison.OrdinalIgnoreCase)))
                return ushort.MaxValue;
            return (ushort)addressAssignment.Count;
        }

        /// <summary>
        /// Whether text is an EnOcean sender ID (up to eight hexadecimal digits, neither 0 nor the
        /// broadcast FFFFFFFF); id is its value.
        /// </summary>
        public static bool ValidateAddress(string text, out uint id)
        {
            id = 0;
            return !string.IsNullOrEmpty(text) && text.Length <= 8
                && uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out id)
                && id != 0 && id != uint.MaxValue;
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeCount((uint)addressAssignment.Count));
            foreach (KeyValuePair<int, string> pin in addressAssignment)
            {
                stream.Write(serializer.SerializeInt(pin.Key));
                stream.Write(serializer.SerializeString(pin.Value));
            }
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException(Properties.Resources.TheFileVersionIsNotSupportedErrorMessage + version);
            addressAssignment.Clear();
            uint count = serializer.DeSerializeCount(stream);
            for (uint i = 0; i < count; i++)
            {
                int pin = serializer.DeSerializeInt(stream);
                addressAssignment[pin] = serializer.DeSerializeString(stream);
            }
            base.DeSerialize(serializer, stream);
        }
    }
}
