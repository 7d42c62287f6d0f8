using System;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Points
{
    /// <summary>
    /// What a controller tells about its points: how many it has, its pool id (the base64 hash
    /// of its pool), the customer id, whether it is activated and its firmware.
    /// </summary>
    public class PointsInformation : ISerializeMfc
    {
        public int Points;
        public string ID = string.Empty;
        public string CID = string.Empty;
        public bool IsActivated;
        public string FirmwareVersion = string.Empty;
        private byte version = 2;

        public PointsInformation()
        {
        }

        /// <summary>
        /// With local set, the points and id are read from this machine's pool.
        /// </summary>
        public PointsInformation(bool local)
        {
            if (local)
            {
                Pool pool = new Pool();
                Points = pool.GetPoints();
                ID = Convert.ToBase64String(pool.GetHash());
                FirmwareVersion = GlobalsMfc.ControllerVersion ?? string.Empty;
            }
        }

        /// <summary>
        /// Version 1 has no customer id, activation and firmware.
        /// </summary>
        public void SetVersion(byte serializeVersion)
        {
            version = serializeVersion;
        }

        /// <summary>
        /// Reports the points of this controller as a message of the running schema.
        /// </summary>
        public void SendInformation()
        {
            MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.SendDataOfType, "Points", Points.ToString(), ID);
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(version);
            stream.Write(serializer.SerializeInt(Points));
            stream.Write(serializer.SerializeString(ID));
            if (version > 1)
            {
                stream.Write(serializer.SerializeString(CID));
                stream.WriteByte(serializer.SerializeBoolToByte(IsActivated));
                stream.Write(serializer.SerializeString(FirmwareVersion));
            }
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            version = (byte)stream.ReadByte();
            if (version < 1 || version > 2)
                throw new NotSupportedException("PointsInformation version not supported " + version.ToString());
            Points = serializer.DeSerializeInt(stream);
            ID = serializer.DeSerializeString(stream) ?? string.Empty;
            if (version > 1)
            {
                CID = serializer.DeSerializeString(stream) ?? string.Empty;
                IsActivated = serializer.DeSerializeBool(stream);
                FirmwareVersion = serializer.DeSerializeString(stream) ?? string.Empty;
            }
        }
    }
}
