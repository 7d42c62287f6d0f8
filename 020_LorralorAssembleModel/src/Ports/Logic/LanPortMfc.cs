using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Sends to the LAN when Current (the trigger) goes on: Message as text over TCP or UDP to
    /// Host:Port, an HTTP GET of the URL in Host, or a wake-on-LAN packet for the MAC address in
    /// Message (LanPortTypes). Result tells whether the last send worked.
    /// </summary>
    public class LanPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        private const byte serVersion = 1;

        public string Host = string.Empty;
        public ushort Port = 80;
        public string Message = string.Empty;
        public PortConnector Result;

        public LanPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Lan)
        {
            Current = new PortConnector(this, 1, true, false, PortConnectorValueTypes.Boolean);
            Result = new PortConnector(this, 11, false, true, PortConnectorValueTypes.Boolean);
            ConnectorList.Add(Current);
            ConnectorList.Add(Result);
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Current && FreigabeEuI && Current.Value.HasValueGT0)
                    ThreadPool.QueueUserWorkItem(state => Result.Value = Send() ? Result.Max : Result.Min);
            }
            catch (Exception ex)
            {
                MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        private bool Send()
        {
            try
            {
                switch ((LanPortTypes)ConfigType)
                {
                    case LanPortTypes.TCP:
                        using (TcpClient client = new TcpClient(Host, Port))
                        {
                            byte[] data = Encoding.UTF8.GetBytes(Message);
                            client.GetStream().Write(data, 0, data.Length);
                        }
                        return true;
                    case LanPortTypes.UDP:
                        using (UdpClient client = new UdpClient())
                        {
                            byte[] data = Encoding.UTF8.GetBytes(Message);
                            client.Send(data, data.Length, Host, Port);
                        }
                        return true;
                    case LanPortTypes.HTTP:
                        using (WebClient client = new WebClient())
                            client.DownloadString(Host);
                        return true;
                    default:
                        byte[] mac = PhysicalMac(Message);
                        byte[] packet = new byte[6 + 16 * 6];
                        for (int i = 0; i < 6; i++)
                            packet[i] = 0xFF;
                        for (int i = 6; i < packet.Length; i++)
                            packet[i] = mac[(i - 6) % 6];
                        using (UdpClient client = new UdpClient())
                        {
                            client.EnableBroadcast = true;
                            client.Send(packet, packet.Length, new IPEndPoint(string.IsNullOrEmpty(Host) ? IPAddress.Broadcast : IPAddress.Parse(Host), 9));
                        }
                        return true;
                }
            }
            catch (Exception ex)
            {
                if (Trace)
                    SendAndLogException("LanPortMfc.Send", ex);
                return false;
            }
        }

        private static byte[] PhysicalMac(string mac)
        {
            string hex = mac.Replace(":", string.Empty).Replace("-", string.Empty);
            byte[] bytes = new byte[6];
            for (int i = 0; i < 6; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        public override void Dispose()
        {
            DisposeConnector(ref Result);
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            stream.Write(serializer.SerializeString(Host));
            stream.Write(serializer.SerializeUshort(Port));
            stream.Write(serializer.SerializeString(Message));
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("LanPortMfc: Version not supported: " + v.ToString());
            Host = serializer.DeSerializeString(stream);
            Port = serializer.DeSerializeUshort(stream);
            Message = serializer.DeSerializeString(stream);
            base.DeSerialize(serializer, stream);
        }
    }
}
