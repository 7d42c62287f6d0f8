/*
 * Holds one interface's settings and its module list, and writes them to or reads them from a
 * stream through SerializeMfc. Serialize writes a version byte, then the ID, name and active flag.
 * It follows with a counted list of key/value settings and a counted list of ModulConfiguration
 * entries, each written by the serializer. DeSerialize reads the same order back and rejects any
 * version byte other than 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Serializer;
namespace Lorralor.Assemble.Model.Connect
{
    public class InterfaceConfiguration : ISerializeMfc
    {
        private ushort id;
        private bool isActive;
        private string name;
        /// <summary>
        /// Keys are single bytes; values are written as strings and always come back as strings
        /// after DeSerialize.
        /// </summary>
        private Dictionary<byte, object> settings = new Dictionary<byte, object>();
        private List<ModulConfiguration> modules = new List<ModulConfiguration>();
        private byte fileVersion = 1;
        public ushort ID
        {
            get { return id; }
            set { id = value; }
        }
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public Dictionary<byte, object> Settings
        {
            get { return settings; }
        }
        public List<ModulConfiguration> Modules
        {
            get { return modules; }
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // The version byte must come first: DeSerialize reads it before anything else and
            // throws NotSupportedException when it differs.
            stream.WriteByte(this.fileVersion);
            stream.Write(serializer.SerializeUshort(this.ID));
            stream.Write(serializer.SerializeString(this.Name));
            stream.WriteByte(serializer.SerializeBoolToByte(this.IsActive));

            int tmpCount = Settings.Count;
            serializer.SerializeCount(stream, (uint)tmpCount);
            foreach (var item in Settings)
            {
                stream.WriteByte(item.Key);
                serializer.Serialize(stream, item.Value, typeof(string));
            }

            tmpCount = Modules.Count;
            serializer.SerializeCount(stream, (uint)tmpCount);
            foreach (var item in Modules)
            {
                serializer.Serialize(stream, item);
            }
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte fileVerConfig = (byte)stream.ReadByte();
            if (fileVerConfig == this.fileVersion)
            {
                this.ID = serializer.DeSerializeUshort(stream);
                this.Name = serializer.DeSerializeString(stream);
                this.IsActive = serializer.DeSerializeBool(stream);

                // Entries are added to what Settings already holds; when a key repeats or is
                // already present, the first value kept wins and later ones are still read from
                // the stream and dropped.
                uint tmpCount = serializer.DeSerializeCount(stream);
                for (int i = 0; i < tmpCount; ++i)
                {
                    byte tmpsA = (byte)stream.ReadByte();
                    string val = serializer.DeSerializeString(stream);
                    if (!Settings.ContainsKey(tmpsA))
                        Settings.Add(tmpsA, val);
                }

                // Each module is read into a fresh ModulConfiguration and appended, so
                // deserializing into an object that already has modules keeps the old ones in
                // front.
                tmpCount = serializer.DeSerializeCount(stream);
                for (int i = 0; i < tmpCount; ++i)
                {
                    ModulConfiguration fbMod = new ModulConfiguration();
                    serializer.DeSerialize(stream, fbMod);
                    this.Modules.Add(fbMod);
                }
            }
            else
                throw new NotSupportedException("Blocktype Version not supported" + fileVerConfig.ToString());
        }
    }
}
