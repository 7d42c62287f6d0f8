/*
 * Wraps a send port model object and exposes its host configuration to the designer as three
 * editable values: a receive port name, a TCP port number and a semicolon-separated host list.
 * Each value keeps a private cache. Reads fall back to the model's host array, and writes push the
 * value into every host. CheckHostname validates a host list before it is assigned, and
 * RefreshHosts empties the caches so the next read comes from the model again. Serialization
 * writes only a version byte and the base data.
 */
using System;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Ports.Logic;
using System.IO;
using Lorralor.Assemble.ViewModel.Connect;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// Sendet mittles tcp Daten an einen oder mehrere NetRcvPorts
    /// </summary>
    public class NetSndPort : LogicPortBase, ISerializeMfc
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="iFBAddress"></param>
        public NetSndPort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new NetSndPortMfc(fb, iFBAddress))
        {
        }


        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="mfcPort"></param>
        public NetSndPort(NetSndPortMfc mfcPort)
            : base(mfcPort)
        {
            // Init runs once the base holds the model object, which Config relies on.
            Init();
        }

        /// <summary>
        /// Initialisierung
        /// </summary>
        void Init()
        {
			// Allows this port on the visualization and adds a single placeholder type 0 with an
			// empty name.
			CanUseOnVisualization = true;
			ResourceName = "TransmitPort";
            AddDesignerType(0, string.Empty);
        }
		#region Serialize Version
		/// <summary>
		/// Only 0x01 is accepted by DeSerialize.
		/// </summary>
		byte bSerializeVersion = 0x01;
		#endregion
        #region Properties
        /// <summary>
        /// Empty means "not cached"; the getter then reads the name from the first host.
        /// </summary>
        private string _strReceivePortName = string.Empty;
        /// <summary>
        /// Returned only while the model has no hosts; any read with hosts overwrites it from the
        /// first host.
        /// </summary>
        private UInt16 _u16Port = 50000;
        /// <summary>
        /// Empty means "not set"; the getter then builds the list from the hosts instead.
        /// </summary>
        private string _hostnames = string.Empty;

        /// <summary>
        /// Zugriff auf die Konfiguration
        /// </summary>
        public NetSndConfig Config
        {
            get
            {
                // Casts the shared PortMfc to the send port model, which both constructors supply.
                return ((NetSndPortMfc)PortMfc).Config;
            }
        }

        public string ReceivePortName
        {
            get
            {
                // Reads the first host's receive port name and caches it. If that name is empty,
                // the next read looks again.
                if (_strReceivePortName == string.Empty)
                {
                    if (Config.Hosts.Length > 0)
                    {
                        _strReceivePortName = Config.Hosts[0].NetRcvPort.Name;
                        return _strReceivePortName;
                    }
                    else
                        return string.Empty;
                }
                return _strReceivePortName;

            }
            set
            {
                _strReceivePortName = value;
                // Null entries in the host array are skipped.
                foreach (NetSndHost host in Config.Hosts)
                {
                    if (host != null)
                    {
                        host.NetRcvPort.Name = value;
                    }
                }
            }
        }

        public UInt16 Port
        {
            get
            {
                // The first host's port always wins over the cached value, so a set value is only
                // seen while no host exists or after it reaches the hosts.
                if (Config.Hosts.Length > 0)
                {
                    _u16Port = Config.Hosts[0].Port;
                    return _u16Port;
                }
                else
                    return _u16Port;
            }

            set
            {
                // Each non-null host gets the same port number.
                _u16Port = value;
                foreach (NetSndHost host in Config.Hosts)
                {
                    if (host != null)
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
                // When nothing is cached, the list is rebuilt on each read. Null hosts and empty
                // host names are skipped, and names are joined by ";".
                if (string.IsNullOrEmpty(_hostnames))
                {
                    if (Config.Hosts.Length > 0)
                    {
                        string strHosts = string.Empty;
                        foreach (NetSndHost host in Config.Hosts)
                        {
                            if (host != null && string.IsNullOrEmpty(host.Hostname) == false)
                            {
                                strHosts = strHosts + host.Hostname + ";";
                            }
                        }
                        if (strHosts.EndsWith(";"))
                        {
                            return strHosts.Remove(strHosts.LastIndexOf(";"));
                        }
                        else
                        {
                            return strHosts;
                        }
                    }
                    else
                        return string.Empty;

                }
                return _hostnames;
            }
            set
            {

                _hostnames = value;
                // Split always yields at least one entry: "a;b" gives two hosts, while an empty
                // string gives one host with an empty name.
                string[] hostnames = value.Split(';');
                // Config.Create is given the entry count and the loop below fills Config.Hosts[0]
                // to [count-1].
                Config.Create(hostnames.Length);

                for (int i = 0; i < hostnames.Length; i++)
                {
                    Config.Hosts[i].Hostname = hostnames[i];
                    // Each host gets a new receive port named from ReceivePortName. A cached name
                    // carries over; with an empty cache the name is read from the first host,
                    // which was just replaced.
                    Config.Hosts[i].NetRcvPort = new ReceivePort();
                    Config.Hosts[i].NetRcvPort.Name = ReceivePortName;
                }
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Prüft die formale gültigkeit einer Liste von IP-Adressen
        /// </summary>
        /// <param name="hostnames"></param>
        public bool CheckHostname(string hostnames)
        {
            // An empty or null list counts as valid.
            if (string.IsNullOrEmpty(hostnames))
            {
                return true;
            }
            string[] strIps = hostnames.Split(';');
            foreach (string strIp in strIps)
            {
                string strIpTmp = strIp.Trim();

                if (!string.IsNullOrEmpty(strIpTmp))
                {
                    if (strIpTmp.Contains("localhost"))
                    {
                        strIpTmp = strIpTmp.Replace("localhost", "127.0.0.1");
                    }
                    if (strIpTmp.Contains("Localhost"))
                    {
                        strIpTmp = strIpTmp.Replace("Localhost", "127.0.0.1");
                    }
                    IPAddress addr;
                    // The first entry that IPAddress.TryParse rejects makes the whole list
                    // invalid.
                    if (!IPAddress.TryParse(strIpTmp, out addr))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public void RefreshHosts()
        {
            // Clears both caches, so the next reads of Hostnames and ReceivePortName come from the
            // model's hosts.
            _hostnames = string.Empty;
            _strReceivePortName = string.Empty;

        }
        #endregion


        /// <summary>
        /// Gibt das UserControl des Port zurück
        /// </summary>
        /// <returns></returns>
        public override object GetPortControl()
        {
            return new Lorralor.Assemble.ViewModel.Ports.Controls.Logic.NetSnd();
		}

		#region ISerializeMfc Member



		public void Serialize(SerializeMfc serializer, Stream stream)
		{
			// With MFCONLY set nothing is written for this port.
			if (serializer.MFCONLY)
				return;

			stream.WriteByte(bSerializeVersion);
			base.Serialize(serializer, stream);
		}

		public void DeSerialize(SerializeMfc serializer, Stream stream)
		{
			// A -1 at end of stream becomes 255 and is rejected.
			byte bApplyVersion = (byte)stream.ReadByte();
			switch (bApplyVersion)
			{
				case 0x01:
					base.DeSerialize(serializer, stream);
					break;
				default:
					throw new NotSupportedException("DeSerialize :" + bApplyVersion.ToString());
			}
		}

		#endregion
	}




}
