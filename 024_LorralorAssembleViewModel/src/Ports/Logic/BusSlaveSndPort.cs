/*
 * Bus-slave send logic port view-model that exposes the register id and a network send setup read
 * from the model's NetSndConfig. ReceivePortName and Hostnames keep values in fields, while Port
 * follows the first host. The setters push each value into every host, and setting Hostnames
 * rebuilds the host list. Serialization wraps the base data in a version byte.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    public class BusSlaveSndPort : LogicPortBase, ISerializeMfc
    {
        #region IPortControl

        public BusSlaveSndPort(Connect.FunctionBlockRss fb, ushort iFBAddress)
            : this(new BusSlaveSndPortMfc(fb, iFBAddress))
        {
        }
        #endregion IPortControl

        #region MFC-Properties
        /// <summary>
        /// Plain write-through to the model, without change notification.
        /// </summary>
        public ushort RegisterID
        {
            get { return ((BusSlaveSndPortMfc)PortMfc).RegisterID; }
            set { ((BusSlaveSndPortMfc)PortMfc).RegisterID = value; }
        }

        #endregion MFC-Properties

        #region Konstruktoren

        public BusSlaveSndPort(BusSlaveSndPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }

        #endregion Konstruktoren

        #region Methoden
        /// <summary>
        /// Cached values behind the properties below; 50000 is the port reported while the config
        /// has no hosts.
        /// </summary>
        string receivePortName = string.Empty;
        ushort receivePort = 50000;
        string hostnames = string.Empty;
        private void Init()
        {
            CanUseOnVisualization = true;
            ResourceName = "BusSlaveSnd.Logic";
            AddDesignerType(0, string.Empty);
        }
        /// <summary>
        /// Casts the model to NetSndPortMfc, so the port's model object must be of that type for
        /// any network property to work.
        /// </summary>
        public NetSndConfig Config
        {
            get
            {
                return ((NetSndPortMfc)PortMfc).Config;
            }
        }

        public string ReceivePortName
        {
            get
            {
                // An empty cache falls back to the first host's receive port name and stores it;
                // with no hosts the result is empty and nothing is cached. Setting an empty string
                // turns this fallback on again.
                if (receivePortName == string.Empty)
                {
                    if (Config.Hosts.Length > 0)
                    {
                        receivePortName = Config.Hosts[0].NetRcvPort.Name;
                        return receivePortName;
                    }
                    return string.Empty;
                }
                return receivePortName;
            }
            set
            {
                // Null host entries are skipped; every other host must already have a NetRcvPort.
                receivePortName = value;
                foreach (NetSndHost host in this.Config.Hosts)
                {
                    if (!ReferenceEquals(host, null))
                    {
                        host.NetRcvPort.Name = value;
                    }
                }
            }
        }

        public ushort Port
        {
            get
            {
                // The first host's port always wins and refreshes the cache; the cached value,
                // 50000 at start, is returned only while there are no hosts.
                if (Config.Hosts.Length > 0)
                {
                    receivePort = Config.Hosts[0].Port;
                    return receivePort;
                }
                return receivePort;
            }
            set
            {
                receivePort = value;
                foreach (NetSndHost host in this.Config.Hosts)
                {
                    if (!ReferenceEquals(host, null))
                    {
                        host.Port = value;
                    }
                }
            }
        }

        public string Hostnames
        {
            get
            {
                // The computed list is not cached: non-empty hostnames are joined with ';' and the
                // trailing ';' is dropped, so hosts named "a", "" and "b" give "a;b".
                if (string.IsNullOrEmpty(hostnames))
                {
                    if (Config.Hosts.Length > 0)
                    {
                        string temp = string.Empty;
                        foreach (NetSndHost host in Config.Hosts)
                        {
                            if (!ReferenceEquals(host, null) && !string.IsNullOrEmpty(host.Hostname))
                            {
                                temp += host.Hostname + ";";
                            }
                        }
                        if (temp.EndsWith(";"))
                        {
                            return temp.Remove(temp.LastIndexOf(";"));
                        }
                        return temp;
                    }
                    return string.Empty;
                }
                return hostnames;
            }
            set
            {
                hostnames = value;
                // Split keeps empty entries, so "a;;b" makes three hosts, one of them unnamed, and
                // "" makes one; a null value throws here. Each host gets a new ReceivePort named
                // from ReceivePortName.
                var hostnamearray = value.Split(new char[] { ';' });
                Config.Create(hostnamearray.Length);
                for (int i = 0; i < hostnamearray.Length; i++)
                {
                    Config.Hosts[i].Hostname = hostnamearray[i];
                    Config.Hosts[i].NetRcvPort = new ReceivePort();
                    Config.Hosts[i].NetRcvPort.Name = ReceivePortName;
                }
            }
        }

        #region Visio-PropertyConnector

        public override object GetPortControl()
        {
            // Each call builds a new control.
            return new BusSlaveSnd();
        }
        #endregion
        byte SerializationVersion = 1;

        public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
            {
                return;
            }

            stream.WriteByte(SerializationVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            // End of stream reads as 255 and is rejected like any version other than 1.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("BusSlaveSndPort don't support this version: " + version.ToString());
            }
        }
        #endregion Methoden
    }
}
