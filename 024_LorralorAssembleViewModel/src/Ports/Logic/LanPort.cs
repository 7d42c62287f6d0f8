using System;
using System.IO;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// LAN port view-model: Message, Hostnames (the model's Host) and Port are the model's send
    /// settings (LanPortTypes: TCP, UDP, HTTP or wake-on-LAN).
    /// </summary>
    public class LanPort : LogicPortBase, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public LanPort(LanPortMfc mfcPort) : base(mfcPort)
        {
            ResourceName = "Port.Logic.LanPort";
            foreach (LanPortTypes type in Enum.GetValues(typeof(LanPortTypes)))
                AddDesignerType((byte)type, type.ToString());
        }

        public string Message
        {
            get { return ((LanPortMfc)PortMfc).Message; }
            set { ((LanPortMfc)PortMfc).Message = value; OnPropertyChanged("Message"); }
        }

        public string Hostnames
        {
            get { return ((LanPortMfc)PortMfc).Host; }
            set { ((LanPortMfc)PortMfc).Host = value; OnPropertyChanged("Hostnames"); }
        }

        public ushort Port
        {
            get { return ((LanPortMfc)PortMfc).Port; }
            set { ((LanPortMfc)PortMfc).Port = value; OnPropertyChanged("Port"); }
        }

        public override object GetPortControl()
        {
            return new Controls.Logic.Lan();
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY) return;
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("LanPort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
