/*
 * Describes one module by ID, address, type and active flag, plus a byte-keyed settings table, and
 * moves it to and from a stream through SerializeMfc. Serialize writes the version and the fields
 * through the serializer's typed Serialize calls in the order ID, Address, ModulType, IsActive,
 * then a counted list of settings. DeSerialize reads the same order with the matching helpers and
 * throws NotSupportedException for any version other than 1. InterfaceConfiguration writes and
 * reads these objects as its module list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Serializer;
namespace Lorralor.Assemble.Model.Connect
{
    public class ModulConfiguration : ISerializeMfc
    {
        private ulong id;
        private bool isActive;
        private ushort modulType;
        private ulong address;
        private Dictionary<byte, object> settings = new Dictionary<byte, object>();
        private byte fileVersion = 1;
        public ulong ID
        {
            get { return id; }
            set { id = value; }
        }
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }
        public ushort ModulType
        {
            get { return modulType; }
            set { modulType = value; }
        }
        public ulong Address
        {
            get { return address; }
            set { address = value; }
        }
        public Dictionary<byte, object> Settings
        {
            get { return settings; }
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            serializer.Serialize(stream, this.fileVersion);

            // The field order here is the order DeSerialize expects; adding or moving a field
            // means changing both methods and the version byte.
            serializer.Serialize(stream, this.ID, typeof(ulong));
            serializer.Serialize(stream, this.Address, typeof(ulong));
            serializer.Serialize(stream, this.ModulType, typeof(ushort));
            serializer.Serialize(stream, this.IsActive, typeof(bool));

            int tmpCount = Settings.Count;
            serializer.SerializeCount(stream, (uint)tmpCount);
            foreach (KeyValuePair<byte, object> item in Settings)
            {
                serializer.Serialize(stream, item.Key, typeof(byte));
                serializer.Serialize(stream, item.Value, typeof(string));
            }
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte fileVerConfig = (byte)stream.ReadByte();
            if (fileVerConfig == this.fileVersion)
            {
                this.ID = serializer.DeSerializeULong(stream);
                this.Address = serializer.DeSerializeULong(stream);
                this.ModulType = serializer.DeSerializeUshort(stream);
                this.IsActive = serializer.DeSerializeBool(stream);

                // Settings are added to any that already exist; a key already present keeps its
                // earlier value, and the read value is dropped though still consumed from the
                // stream.
                uint tmpCount = serializer.DeSerializeCount(stream);
                for (int i = 0; i < tmpCount; ++i)
                {
                    byte tmpsA = (byte)stream.ReadByte();
                    string val = serializer.DeSerializeString(stream);
                    if (!Settings.ContainsKey(tmpsA))
                        Settings.Add(tmpsA, val);
                }
            }
            else
                throw new NotSupportedException("Blocktype Version not supported" + fileVerConfig.ToString());
        }
    }
}
