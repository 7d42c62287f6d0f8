using System;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Connect
{
    /// <summary>
    /// A visualization page of a function block (its items and how it shows on PC, web, touch
    /// and mobile). The block's kind is written first, so a page loads as the class it was saved
    /// from (Create).
    /// </summary>
    public abstract class VisualizationBlock : ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        protected VisualizationBlock(FunctionBlockRss functionBlock, VisualizationBlockTypes blockType)
        {
            FunctionBlock = functionBlock;
            BlockType = blockType;
        }

        public FunctionBlockRss FunctionBlock { get; private set; }
        public VisualizationBlockTypes BlockType { get; private set; }
        public string ID { get; set; } = Guid.NewGuid().ToString();
        public string OriginalID { get; set; }
        public string OriginalFBID { get; set; }
        public string Name { get; set; }
        public string ViewName { get; set; }
        public int? Position { get; set; }
        public int? ResolutionWidth { get; set; }
        public int? ResolutionHeight { get; set; }
        public bool VisiblePC { get; set; }
        public bool VisibleWeb { get; set; }
        public bool VisibleTouch { get; set; }
        public bool VisibleMobil { get; set; }
        public bool PasswordProtected { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The page colour as "#AARRGGBB".
        /// </summary>
        public string BackgroundColor { get; set; }

        public List<VisualizationItem> VisualizationItems { get; } = new List<VisualizationItem>();

        /// <summary>
        /// Not saved: a page pasted from another project, and the project version it came with.
        /// </summary>
        public bool IsNew { get; set; }
        public byte LoadVersion { get; set; }

        /// <summary>
        /// An empty page of the kind written at the start of a saved block.
        /// </summary>
        public static VisualizationBlock Create(FunctionBlockRss functionBlock, VisualizationBlockTypes blockType)
        {
            if (blockType == VisualizationBlockTypes.OverviewPlaceholderBlock)
                return new OverviewPlaceholderBlock(functionBlock);
            return new HeatingCircuitBlock(functionBlock);
        }

        public virtual void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeString(ID));
            stream.Write(serializer.SerializeString(OriginalID));
            stream.Write(serializer.SerializeString(OriginalFBID));
            stream.Write(serializer.SerializeString(Name));
            stream.Write(serializer.SerializeString(ViewName));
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
            foreach (VisualizationItem item in VisualizationItems)
                item.Serialize(serializer, stream);
        }

        public virtual void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("VisualizationBlock: version not supported: " + version);
            ID = serializer.DeSerializeString(stream);
            OriginalID = serializer.DeSerializeString(stream);
            OriginalFBID = serializer.DeSerializeString(stream);
            Name = serializer.DeSerializeString(stream);
            ViewName = serializer.DeSerializeString(stream);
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
                VisualizationItem item = new VisualizationItem();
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
    /// A page of its own (the usual visualization page).
    /// </summary>
    public class HeatingCircuitBlock : VisualizationBlock
    {
        public HeatingCircuitBlock(FunctionBlockRss functionBlock)
            : base(functionBlock, VisualizationBlockTypes.HeatingCircuitBlock)
        {
        }
    }

    /// <summary>
    /// A place on an overview page that shows another block's page (ForBlockId) and links to it.
    /// </summary>
    public class OverviewPlaceholderBlock : VisualizationBlock
    {
        public OverviewPlaceholderBlock(FunctionBlockRss functionBlock)
            : base(functionBlock, VisualizationBlockTypes.OverviewPlaceholderBlock)
        {
        }

        public string LinkTo { get; set; }
        public string ForBlockId { get; set; }

        public override void Serialize(SerializeMfc serializer, Stream stream)
        {
            base.Serialize(serializer, stream);
            stream.Write(serializer.SerializeString(LinkTo));
            stream.Write(serializer.SerializeString(ForBlockId));
        }

        public override void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            base.DeSerialize(serializer, stream);
            LinkTo = serializer.DeSerializeString(stream);
            ForBlockId = serializer.DeSerializeString(stream);
        }
    }
}
