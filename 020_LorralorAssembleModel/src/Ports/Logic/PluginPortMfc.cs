using System;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Port of a plugin function (FunctionName) of one plugin instance (InstanceGuid). Its
    /// connectors 32 and up carry the function's named values: outputs for GetValue, inputs and
    /// outputs for GetSetValue. Current shows whether a plugin serves the function; none is
    /// loaded into this runtime, so it shows NotAvailable.
    /// </summary>
    public class PluginPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum PluginPortTypes : byte
        {
            GetValue,
            GetSetValue
        }

        public const byte FirstConnector = 32;

        private const byte SERIALIZE_VERSION = 1;
        private readonly List<string> connectorNames = new List<string>();
        private readonly List<PortConnector> connectors = new List<PortConnector>();

        public PluginPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Plugin)
        {
            Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Boolean);
            Current.CanChangeLimits = false;
            ConnectorList.Add(Current);
            FunctionName = string.Empty;
            InstanceGuid = Guid.NewGuid();
        }

        public string FunctionName { get; set; }

        public Guid InstanceGuid { get; set; }

        /// <summary>
        /// Sets the names of the function's values and makes a connector for each.
        /// </summary>
        public void SetConnectorNames(IEnumerable<string> names)
        {
            foreach (PortConnector connector in connectors)
            {
                PortConnector c = connector;
                DisposeConnector(ref c);
            }
            connectors.Clear();
            connectorNames.Clear();
            connectorNames.AddRange(names);
            bool input = ConfigType == (byte)PluginPortTypes.GetSetValue;
            for (int i = 0; i < connectorNames.Count; i++)
            {
                var connector = new PortConnector(this, (byte)(FirstConnector + i), input, true, PortConnectorValueTypes.Number);
                connector.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean, PortConnectorValueTypes.String };
                connectors.Add(connector);
                ConnectorList.Add(connector);
            }
        }

        public byte? GetConIdMultiForName(string name)
        {
            int index = connectorNames.IndexOf(name);
            return index < 0 ? (byte?)null : (byte)(FirstConnector + index);
        }

        public string GetConnectorLabel(byte iConID)
        {
            int index = iConID - FirstConnector;
            return index >= 0 && index < connectorNames.Count ? connectorNames[index] : string.Empty;
        }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            Current.Value = NullReasons.NotAvailable;
        }

        public override void Dispose()
        {
            SetConnectorNames(new string[0]);
            base.Dispose();
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeString(FunctionName));
            stream.Write(serializer.SerializeString(InstanceGuid.ToString()));
            serializer.SerializeCount(stream, (uint)connectorNames.Count);
            foreach (string name in connectorNames)
                stream.Write(serializer.SerializeString(name));
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("PluginPortMfc: Version not supported: " + version.ToString());
            FunctionName = serializer.DeSerializeString(stream) ?? string.Empty;
            Guid guid;
            InstanceGuid = Guid.TryParse(serializer.DeSerializeString(stream), out guid) ? guid : Guid.Empty;
            var names = new string[serializer.DeSerializeCount(stream)];
            for (int i = 0; i < names.Length; i++)
                names[i] = serializer.DeSerializeString(stream) ?? string.Empty;
            SetConnectorNames(names);
            base.DeSerialize(serializer, stream);
        }
    }
}
