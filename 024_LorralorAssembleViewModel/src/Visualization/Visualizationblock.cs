using System;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Visualization
{
    /// <summary>
    /// A port a visualization item shows (control system, function block, address).
    /// </summary>
    public class Objectidentification
    {
        public string ControlSystemGuid { get; set; }
        public string FunctionBlockGuid { get; set; }
        public ushort FBAddress { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A visualization page as the visualization shows it (from the designer's
    /// VisualizationBlock).
    /// </summary>
    public class Visualizationblock : ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public Schema Schema { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
        public int? Position { get; set; }
        public int? ResolutionWidth { get; set; }
        public int? ResolutionHeight { get; set; }
        public bool VisiblePC { get; set; }
        public bool VisibleWeb { get; set; }
        public bool VisibleTouch { get; set; }
        public bool VisibleMobil { get; set; }
        public bool PasswordProtected { get; set; }
        public string Password { get; set; }
        public string BackgroundColor { get; set; }
        public List<Visualizationitem> VisualizationItems { get; } = new List<Visualizationitem>();

        /// <summary>
        /// Not saved: the user gave the page's password in this session.
        /// </summary>
        public bool PasswordAccepted { get; set; }

        public bool IsVisible
        {
            get { return VisiblePC; }
        }

        public void Initialize(Schema schema)
        {
            Schema = schema;
            foreach (Visualizationitem item in VisualizationItems)
                item.Visualizationblock = this;
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeString(ID));
            stream.Write(serializer.SerializeString(Name));
            stream.Write(serializer.SerializeInt(Position ?? -1));
            stream.Write(serializer.SerializeInt(ResolutionWidth ?? -1));
            stream.Write(serializer.SerializeInt(ResolutionHeight ?? -1));
            stream.WriteByte(serializer.SerializeBoolToByte(VisiblePC));
            stream.WriteByte(serializer.SerializeBoolToByte(VisibleWeb));
            stream.WriteByte(serializer.SerializeBoolToByte(VisibleTouch));
            stream.WriteByte(serializer.SerializeBoolToByte(VisibleMobil));
            stream.WriteByte(serializer.SerializeBoolToByte(PasswordProtected));
            stream.Write(serializer.SerializeString(Password));
            stream.Write(serializer.SerializeString(BackgroundColor));
            serializer.SerializeCount(stream, (uint)VisualizationItems.Count);
            foreach (Visualizationitem item in VisualizationItems)
                item.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("Visualizationblock: version not supported: " + version);
            ID = serializer.DeSerializeString(stream);
            Name = serializer.DeSerializeString(stream);
            Position = ReadOptional(serializer, stream);
            ResolutionWidth = ReadOptional(serializer, stream);
            ResolutionHeight = ReadOptional(serializer, stream);
            VisiblePC = serializer.DeSerializeBool(stream);
            VisibleWeb = serializer.DeSerializeBool(stream);
            VisibleTouch = serializer.DeSerializeBool(stream);
            VisibleMobil = serializer.DeSerializeBool(stream);
            PasswordProtected = serializer.DeSerializeBool(stream);
            Password = serializer.DeSerializeString(stream);
            BackgroundColor = serializer.DeSerializeString(stream);
            VisualizationItems.Clear();
            uint count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                Visualizationitem item = new Visualizationitem { Visualizationblock = this };
                item.DeSerialize(serializer, stream);
                VisualizationItems.Add(item);
            }
        }

        private static int? ReadOptional(SerializeMfc serializer, Stream stream)
        {
            int value = serializer.DeSerializeInt(stream);
            return value < 0 ? (int?)null : value;
        }
    }

    /// <summary>
    /// An element of a visualization page as the visualization shows it (from the designer's
    /// VisualizationItem).
    /// </summary>
    public class Visualizationitem : ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public Visualizationblock Visualizationblock { get; set; }
        public Guid ID { get; set; }
        public Guid HoverItemID { get; set; }
        public string RssParentID { get; set; }
        public bool IsGroup { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public int ZIndex { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public ushort ContentType { get; set; }
        public bool VisibleMobil { get; set; }
        public bool VisiblePC { get; set; }
        public bool VisibleTouch { get; set; }
        public bool VisibleWeb { get; set; }
        public bool VisibleExpert { get; set; }
        public string ZallavoPlaceholderText { get; set; }
        public string MobileCategory { get; set; }
        public int MobilePosition { get; set; }
        public int ModusIndex { get; set; }
        public bool ModusIndexierung { get; set; }
        public string ImageData { get; set; }
        public byte[] CustomObjectsBytes { get; set; } = new byte[0];
        public List<Objectidentification> AssignedObjects { get; } = new List<Objectidentification>();
        public List<byte> AssignedConnectors { get; } = new List<byte>();

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeString(ID.ToString()));
            stream.Write(serializer.SerializeString(HoverItemID.ToString()));
            stream.Write(serializer.SerializeString(RssParentID));
            stream.WriteByte(serializer.SerializeBoolToByte(IsGroup));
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
            serializer.SerializeCount(stream, (uint)AssignedObjects.Count);
            foreach (Objectidentification assigned in AssignedObjects)
            {
                stream.Write(serializer.SerializeString(assigned.ControlSystemGuid));
                stream.Write(serializer.SerializeString(assigned.FunctionBlockGuid));
                stream.Write(serializer.SerializeUshort(assigned.FBAddress));
                stream.Write(serializer.SerializeString(assigned.DisplayName));
            }
            stream.Write(serializer.SerializeByteArray(AssignedConnectors.ToArray()));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("Visualizationitem: version not supported: " + version);
            ID = new Guid(serializer.DeSerializeString(stream));
            HoverItemID = new Guid(serializer.DeSerializeString(stream));
            RssParentID = serializer.DeSerializeString(stream);
            IsGroup = serializer.DeSerializeBool(stream);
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
            AssignedObjects.Clear();
            uint count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                AssignedObjects.Add(new Objectidentification
                {
                    ControlSystemGuid = serializer.DeSerializeString(stream),
                    FunctionBlockGuid = serializer.DeSerializeString(stream),
                    FBAddress = serializer.DeSerializeUshort(stream),
                    DisplayName = serializer.DeSerializeString(stream)
                });
            }
            AssignedConnectors.Clear();
            AssignedConnectors.AddRange(serializer.DeSerializeByteArray(stream) ?? new byte[0]);
        }
    }
}
