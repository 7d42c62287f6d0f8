using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Stands for a child block (one of its block's FunctionBlockList, named by its GUID) in the
    /// parent's logic: the port's enable is the child's internal enable and the port's ConfigType
    /// is the child's mode.
    /// </summary>
    public class FunctionBlockPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;
        private string subFunctionBlockGuid = string.Empty;
        private FunctionBlockMfc subFunctionBlock;

        public event RssEventHandler SubFunctionBlockChanged;

        public FunctionBlockPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.FunctionBlock)
        {
            Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Boolean);
            Current.CanChangeLimits = false;
            ConnectorList.Add(Current);
            ConfigChanged += OnConfigChanged;
        }

        public string SubFunctionBlockGuid
        {
            get { return subFunctionBlockGuid; }
            set
            {
                subFunctionBlockGuid = value ?? string.Empty;
                subFunctionBlock = null;
                if (SubFunctionBlock != null && SubFunctionBlockChanged != null)
                    SubFunctionBlockChanged(this);
            }
        }

        /// <summary>
        /// The child block, found among the block's children when first asked for.
        /// </summary>
        public FunctionBlockMfc SubFunctionBlock
        {
            get
            {
                if (subFunctionBlock == null && subFunctionBlockGuid.Length > 0 && FunctionBlock != null)
                {
                    FunctionBlock.FunctionBlockList.TryGetValue(subFunctionBlockGuid, out subFunctionBlock);
                    if (subFunctionBlock != null)
                        ApplyToSubFunctionBlock();
                }
                return subFunctionBlock;
            }
        }

        private void ApplyToSubFunctionBlock()
        {
            subFunctionBlock.FreigabeInt = FreigabeEuI;
            subFunctionBlock.Modus = ConfigType;
            Current.Value = FreigabeEuI ? Current.Max : Current.Min;
        }

        private void OnConfigChanged(object sender)
        {
            if (SubFunctionBlock != null)
                subFunctionBlock.Modus = ConfigType;
        }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            if (SubFunctionBlock != null)
                ApplyToSubFunctionBlock();
        }

        public override void OnFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                base.OnFreigabeChanged();
                if (SubFunctionBlock != null)
                    ApplyToSubFunctionBlock();
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void Dispose()
        {
            ConfigChanged -= OnConfigChanged;
            subFunctionBlock = null;
            base.Dispose();
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeString(subFunctionBlockGuid));
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("FunctionBlockPortMfc: Version not supported: " + version.ToString());
            subFunctionBlockGuid = serializer.DeSerializeString(stream) ?? string.Empty;
            subFunctionBlock = null;
            base.DeSerialize(serializer, stream);
        }
    }
}
