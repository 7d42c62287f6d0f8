using System;
using System.IO;
using System.Linq;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Network send port: Current is the value for the receive port named in Config on each host
    /// (other controllers). The hosts come from the designer or from the portal (LoadConfig).
    /// </summary>
    public class NetSndPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        private const byte serVersion = 1;

        public NetSndConfig Config = new NetSndConfig();

        public NetSndPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : this(fb, iFBAddress, PortTypes.NetSnd)
        {
        }

        protected NetSndPortMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            Current = new PortConnector(this, 1, true, false, PortConnectorValueTypes.Number);
            Current.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };
            ConnectorList.Add(Current);
        }

        /// <summary>
        /// Takes a serialized NetSndConfig (a config item from the portal).
        /// </summary>
        public void LoadConfig(byte[] config)
        {
            NetSndConfig newConfig = new NetSndConfig();
            FunctionBlock.Serializer.DeSerialize(config, newConfig);
            Config = newConfig;
        }

        /// <summary>
        /// The host names, separated by ';'.
        /// </summary>
        public string GetHosts()
        {
            return string.Join(";", Config.Hosts.Where(h => h != null).Select(h => h.Hostname).ToArray());
        }

        public string GetReceivePort()
        {
            return Config.Hosts.Length > 0 && Config.Hosts[0] != null ? Config.Hosts[0].NetRcvPort.Name : string.Empty;
        }

        public int GetPort()
        {
            return Config.Hosts.Length > 0 && Config.Hosts[0] != null ? Config.Hosts[0].Port : 50000;
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            serializer.Serialize(stream, Config);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException(PortType.ToString() + ": Version not supported: " + v.ToString());
            Config = new NetSndConfig();
            serializer.DeSerialize(stream, Config);
            base.DeSerialize(serializer, stream);
        }
    }
}
