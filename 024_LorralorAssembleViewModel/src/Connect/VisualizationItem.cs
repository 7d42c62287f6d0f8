using System;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Connect
{
    /// <summary>
    /// One element of a visualization page as the visual designer places it: position, size,
    /// content type, the ports (AssignedObjects) and connectors it shows, and the data of its
    /// content (image, custom objects).
    /// </summary>
    public class VisualizationItem : ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public Guid ID { get; set; } = Guid.NewGuid();
        public Guid HoverItemID { get; set; }
        public string RssParentID { get; set; }
        public bool IsGroup { get; set; }
        public bool IsLocked { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public int ZIndex { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public ushort ContentType { get; set; }
        public bool VisibleMobil { get; set; } = true;
        public bool VisiblePC { get; set; } = true;
        public bool VisibleTouch { get; set; } = true;
        public bool VisibleWeb { get; set; } = true;
        public bool VisibleExpert { get; set; }
        public string ZallavoPlaceholderText { get; set; }
        public string MobileCategory { get; set; }
        public int MobilePosition { get; set; }
        public int ModusIndex { get; set; }
        public bool ModusIndexierung { get; set; }
        public string ImageData { get; set; }
        public byte[] CustomObjectsBytes { get; set; } = new byte[0];
        public List<ObjectIdentification> AssignedObjects { get; } = new List<ObjectIdentification>();
        public List<byte> AssignedConnectors { get; } = new List<byte>();

        /// <summary>
        /// The options (bit n-1 for option id n) this item belongs to, and those it needs.
        /// </summary>
        public uint OptionFlag { get; set; }
        public uint OptionFlagMandatory { get; set; }

        /// <summary>
        /// Not saved: state of the item while the designer pastes or deletes it.
        /// </summary>
        public bool IsNew { get; set; }
        public bool BlockChangeConfiguration { get; set; }
        public bool KeepVisualizationAssignmentAtDelete { get; set; }
        public string TempPlaceholderText { get; set; }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeString(ID.ToString()));
            stream.Write(serializer.SerializeString(HoverItemID.ToString()));
            stream.Write(serializer.SerializeString(RssParentID));
            stream.WriteByte(serializer.SerializeBoolToByte(IsGroup));
            stream.WriteByte(serializer.SerializeBoolToByte(IsLocked));
            stream.Write(serializer.SerializeDouble(Left));
            stream.Write(serializer.SerializeDouble(Top));
            stream.Write(serializer.SerializeInt(ZIndex));
            stream.Write(serializer.SerializeDouble(Width));
            stream.Write(serializer.SerializeDouble(Height));
            stream.Write(serializer.SerializeDouble(Rotation));
            stream.Write(serializer.SerializeUshort(ContentType));
            stream.WriteByte(serializer.SerializeBoolToByte(VisibleMobil));
            stream.WriteByte(serializer.SerializeBoolToByte(VisiblePC));
            stream.WriteByte(serializer.SerializeBoolToByte(VisibleTouch));
            stream.WriteByte(serializer.SerializeBoolToByte(VisibleWeb));
            stream.WriteByte(serializer.SerializeBoolToByte(VisibleExpert));
            stream.Write(serializer.SerializeString(ZallavoPlaceholderText));
            stream.Write(serializer.SerializeString(MobileCategory));
            stream.Write(serializer.SerializeInt(MobilePosition));
            stream.Write(serializer.SerializeInt(ModusIndex));
            stream.WriteByte(serializer.SerializeBoolToByte(ModusIndexierung));
            stream.Write(serializer.SerializeString(ImageData));
            stream.Write(serializer.SerializeByteArray(CustomObjectsBytes));
            stream.Write(serializer.SerializeUint(OptionFlag));
            stream.Write(serializer.SerializeUint(OptionFlagMandatory));
            serializer.SerializeCount(stream, (uint)AssignedObjects.Count);
            foreach (ObjectIdentification assigned in AssignedObjects)
                assigned.Serialize(serializer, stream);
            stream.Write(serializer.SerializeByteArray(AssignedConnectors.ToArray()));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("VisualizationItem: version not supported: " + version);
            ID = new Guid(serializer.DeSerializeString(stream));
            HoverItemID = new Guid(serializer.DeSerializeString(stream));
            RssParentID = serializer.DeSerializeString(stream);
            IsGroup = serializer.DeSerializeBool(stream);
            IsLocked = serializer.DeSerializeBool(stream);
            Left = serializer.DeSerializeDouble(stream);
            Top = serializer.DeSerializeDouble(stream);
            ZIndex = serializer.DeSerializeInt(stream);
            Width = serializer.DeSerializeDouble(stream);
            Height = serializer.DeSerializeDouble(stream);
            Rotation = serializer.DeSerializeDouble(stream);
            ContentType = serializer.DeSerializeUshort(stream);
            VisibleMobil = serializer.DeSerializeBool(stream);
            VisiblePC = serializer.DeSerializeBool(stream);
            VisibleTouch = serializer.DeSerializeBool(stream);
            VisibleWeb = serializer.DeSerializeBool(stream);
            VisibleExpert = serializer.DeSerializeBool(stream);
            ZallavoPlaceholderText = serializer.DeSerializeString(stream);
            MobileCategory = serializer.DeSerializeString(stream);
            MobilePosition = serializer.DeSerializeInt(stream);
            ModusIndex = serializer.DeSerializeInt(stream);
            ModusIndexierung = serializer.DeSerializeBool(stream);
            ImageData = serializer.DeSerializeString(stream);
            CustomObjectsBytes = serializer.DeSerializeByteArray(stream) ?? new byte[0];
            OptionFlag = serializer.DeSerializeUint(stream);
            OptionFlagMandatory = serializer.DeSerializeUint(stream);
            AssignedObjects.Clear();
            uint count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                ObjectIdentification assigned = new ObjectIdentification();
                assigned.DeSerialize(serializer, stream);
                AssignedObjects.Add(assigned);
            }
            AssignedConnectors.Clear();
            AssignedConnectors.AddRange(serializer.DeSerializeByteArray(stream) ?? new byte[0]);
        }
    }
}
