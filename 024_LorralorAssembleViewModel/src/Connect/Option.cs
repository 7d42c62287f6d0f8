using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Connect
{
    /// <summary>
    /// A selectable option of a generated project (the configurator's option, see
    /// LANRERO.Generator.Model.Classes.Option.ToAssembleOption): ports and visualization items
    /// carry the ids of the options they belong to as bit flags (id n is bit n-1).
    /// </summary>
    public class Option : ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public byte Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public bool IsSelected { get; set; }
        public bool IsMandatory { get; set; }
        public byte SelectedValue { get; set; }
        public string SelectedName { get; set; }
        public List<Option> OptionValues { get; set; } = new List<Option>();

        /// <summary>
        /// Added in the options window and not yet applied to the project.
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Removed in the options window; the project drops it when the window is applied.
        /// </summary>
        public bool ToDelete { get; set; }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.WriteByte(Id);
            stream.Write(serializer.SerializeString(Name));
            stream.Write(serializer.SerializeString(Description));
            stream.Write(serializer.SerializeString(Group));
            stream.WriteByte(serializer.SerializeBoolToByte(IsSelected));
            stream.WriteByte(serializer.SerializeBoolToByte(IsMandatory));
            stream.WriteByte(SelectedValue);
            stream.Write(serializer.SerializeString(SelectedName));
            serializer.SerializeCount(stream, (uint)OptionValues.Count);
            foreach (Option value in OptionValues)
                value.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new System.NotSupportedException("Option: version not supported: " + version);
            Id = (byte)stream.ReadByte();
            Name = serializer.DeSerializeString(stream);
            Description = serializer.DeSerializeString(stream);
            Group = serializer.DeSerializeString(stream);
            IsSelected = serializer.DeSerializeBool(stream);
            IsMandatory = serializer.DeSerializeBool(stream);
            SelectedValue = (byte)stream.ReadByte();
            SelectedName = serializer.DeSerializeString(stream);
            OptionValues.Clear();
            uint count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                Option value = new Option();
                value.DeSerialize(serializer, stream);
                OptionValues.Add(value);
            }
        }
    }
}
