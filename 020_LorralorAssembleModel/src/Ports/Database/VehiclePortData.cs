/*
 * Holds a single integer ID and writes it as a version byte followed by the SerializeInt bytes of
 * the ID. Reading accepts only version 1 and throws NotSupportedException for any other value.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Database
{
    public class VehiclePortData : ISerializeMfc
    {
        int id;
        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }


        byte version = 1;

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(version);
            stream.Write(serializer.SerializeInt(ID));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // End of stream reads as -1 and casts to 255, so it also falls into the exception
            // branch.
            byte ver = (byte)stream.ReadByte();
            if (ver == 1)
            {
                ID = serializer.DeSerializeInt(stream);
            }
            else
                throw new NotSupportedException(ck.yj(-1314687518) + ver.ToString());
        }
    }
}
