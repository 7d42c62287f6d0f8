/*
 * Stores a name and a creation time, and can be cloned or written to and read from a stream.
 * Serialize writes a version byte, the name and the time converted to UTC. DeSerialize accepts
 * only version 1 and turns the time back into local time, so a value saved in one time zone is
 * shown in the reader's local time.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Serializer;
namespace Lorralor.Assemble.Model.Connect
{
    public class ModeInfo : ICloneable, ISerializeMfc
    {
        private string name;
        private DateTime created;
        private byte fileVersion = 1;
        public ModeInfo()
        {
            // A new instance is stamped with the current local time.
            Created = DateTime.Now;
        }

        public ModeInfo(ModeInfo old)
        {
            Name = old.Name;
            Created = old.Created;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public DateTime Created
        {
            get { return created; }
            set { created = value; }
        }

        /// <summary>
        /// Copies name and creation time into a new instance through the copy constructor.
        /// </summary>
        public object Clone()
        {
            return new ModeInfo(this);
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream
                 .WriteByte(fileVersion);

            stream.Write(
                 serializer
                 .SerializeString(name));
            stream.Write(
                 serializer
                 .SerializeDateTime(created.ToUniversalTime()));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte fileVerConfig = (byte)stream.ReadByte();
            if (fileVerConfig == 1)
            {
                this.name = serializer.DeSerializeString(stream);
                this.created = ((DateTime)serializer.DeSerialize(stream, typeof(DateTime))).ToLocalTime();
            }
            else
                throw new NotSupportedException("Blocktype Version not supported" + fileVerConfig.ToString());
        }
    }
}
