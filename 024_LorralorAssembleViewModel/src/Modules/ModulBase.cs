using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports;

namespace Lorralor.Assemble.ViewModel.Modules
{
    /// <summary>
    /// Keys of a module's or interface's settings that the designer adds to the model's.
    /// </summary>
    public enum DeviceProperty : byte
    {
        /// <summary>
        /// A presence sensor that is also a KNX/IP sensor (bool).
        /// </summary>
        IS_COMBINED_KNX_IP_SENSOR = 200
    }

    /// <summary>
    /// The designer's view of a model module (ModulMfc): the ports assigned to it by their module
    /// address (PortListRss) and the designer data saved after the model (SchemaRss writes the
    /// module view models after the schema).
    /// </summary>
    public abstract class ModulBase : ISerializeMfc, IDisposable
    {
        private const byte SERIALIZE_VERSION = 1;

        public SortedList<ushort, BasicPortBase> PortListRss = new SortedList<ushort, BasicPortBase>();

        protected ModulBase(SchemaRss schema)
            : this(schema, new AnyModulMfc(schema))
        {
        }

        protected ModulBase(SchemaRss schema, AnyModulMfc modulMfc)
        {
            Schema = schema;
            ModulMfc = modulMfc;
        }

        public SchemaRss Schema { get; private set; }
        public AnyModulMfc ModulMfc { get; private set; }

        public ulong ID
        {
            get { return ModulMfc.ID; }
        }

        public ulong Address
        {
            get { return ModulMfc.Address; }
            set { ModulMfc.Address = value; }
        }

        public ModulTypes ModulType
        {
            get { return (ModulTypes)ModulMfc.ModulType; }
            set { ModulMfc.ModulType = (ushort)value; }
        }

        public HWSeries HWSerie
        {
            get { return ModulMfc.HWSerie; }
        }

        public ushort FirmwareID
        {
            get { return ModulMfc.FirmwareID; }
            set { ModulMfc.FirmwareID = value; }
        }

        public CommunicationInterface ConnectionObject
        {
            get { return ModulMfc.ConnectionObject; }
            set { ModulMfc.ConnectionObject = value; }
        }

        public ushort InterfaceId
        {
            get { return ConnectionObject.ID; }
        }

        /// <summary>
        /// The view model of the interface the module is on.
        /// </summary>
        public CommunicationInterfaceRSS ComInterface
        {
            get
            {
                if (ConnectionObject == null)
                    return null;
                // A module on an interface the schema doesn't list (the "no module" one) still answers with its interface.
                return Schema.InterfacesRss.FirstOrDefault(i => i.ComInterface == ConnectionObject)
                    ?? new CommunicationInterfaceRSS(ConnectionObject);
            }
        }

        public void AddPort(BasicPortBase port)
        {
            PortListRss[port.MAddress] = port;
        }

        public void RemovePort(BasicPortBase port)
        {
            int index = PortListRss.IndexOfValue(port);
            if (index >= 0)
                PortListRss.RemoveAt(index);
        }

        /// <summary>
        /// The pin a module address stands for (one pin per address unless a module says else).
        /// </summary>
        public virtual ushort GetPinFromMAddress(ushort mAddress)
        {
            return mAddress;
        }

        public virtual string GetTextAddress()
        {
            return Address.ToString();
        }

        public virtual void SetSerializeCompatiblity(SerializeVersion version)
        {
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;
            stream.WriteByte(SERIALIZE_VERSION);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("ModulBase: version not supported: " + version);
        }

        public virtual void Dispose()
        {
            PortListRss.Clear();
        }
    }

    /// <summary>
    /// The module that holds the hardware ports not yet assigned to a module (Schema.NoModule).
    /// It belongs to the default series (a module of series 0 is an old one that a project
    /// converts when it is loaded).
    /// </summary>
    public class UnassignedModul : ModulBase, ISerializeMfc
    {
        public UnassignedModul(SchemaRss schema)
            : base(schema)
        {
            ModulType = ModulTypes.Unassigned;
            ModulMfc.HWSerie = HWSeries.Default;
        }

        public UnassignedModul(SchemaRss schema, AnyModulMfc modulMfc)
            : base(schema, modulMfc)
        {
        }
    }

    /// <summary>
    /// Makes the view model of a model module.
    /// </summary>
    public static class ModulFactory
    {
        /// <summary>
        /// A module this designer has no view model for cannot be loaded: the caller leaves it
        /// out (OperationCanceledException).
        /// </summary>
        public static ModulBase CreateModul(AnyModulMfc modul)
        {
            switch ((ModulTypes)modul.ModulType)
            {
                case ModulTypes.Unassigned:
                    return new UnassignedModul((SchemaRss)modul.Schema, modul);
                default:
                    throw new OperationCanceledException("No view model for module type " + modul.ModulType);
            }
        }
    }
}
