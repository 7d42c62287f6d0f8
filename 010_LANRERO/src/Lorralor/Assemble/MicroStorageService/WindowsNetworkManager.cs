/*
 * Reads the IPv4 settings of the local network adapters into a NetworkConfiguration. ReadConfig
 * asks GetLocalIPv4 for the first running Ethernet adapter and the first running wireless adapter,
 * and copies each one's IPv4 address and gateway. It then splits the Ethernet address into its
 * last two octets. Any exception is logged and the partly filled configuration is returned.
 */
namespace Lorralor.Assemble.MicroStorageService
{
    using System.Net;
    using System.Net.Sockets;
    using System;
    using System.Net.NetworkInformation;


    internal class WindowsNetworkManager : Lorralor.Assemble.Model.Communication.INetworkManager
    {
        /// <summary>
        /// Returns the first interface of the given type whose status is Up, in the order the
        /// system lists them, or null. It does not look at the addresses itself.
        /// </summary>
        public NetworkInterface GetLocalIPv4(NetworkInterfaceType _type)
        {
            foreach (NetworkInterface _item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (_item.NetworkInterfaceType == _type && _item.OperationalStatus == OperationalStatus.Up)
                {
                    return _item;
                }
            }
            return null;
        }

        public Lorralor.Assemble.Model.Common.NetworkConfiguration ReadConfig()
        {
            Lorralor.Assemble.Model.Common.NetworkConfiguration config = new Lorralor.Assemble.Model.Common.NetworkConfiguration();

            try
            {
                var nif = this.GetLocalIPv4(NetworkInterfaceType.Ethernet);
                if (nif != null)
                {

                    // When an adapter has several IPv4 addresses or gateways, each loop overwrites
                    // the field, so the last one listed is the one kept.
                    foreach (UnicastIPAddressInformation _ip in nif.GetIPProperties().UnicastAddresses)
                    {
                        if (_ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            config.IPAddress = _ip.Address.ToString();
                        }
                    }

                    foreach (GatewayIPAddressInformation _ip in nif.GetIPProperties().GatewayAddresses)
                    {
                        if (_ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            config.StandardGateway = _ip.Address.ToString();
                        }
                    }
                }

                var wlan = this.GetLocalIPv4(NetworkInterfaceType.Wireless80211);
                if (wlan != null)
                {
                    foreach (UnicastIPAddressInformation _ip in wlan.GetIPProperties().UnicastAddresses)
                    {
                        if (_ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            config.IPAddressWlan = _ip.Address.ToString();
                        }
                    }

                    foreach (GatewayIPAddressInformation _ip in wlan.GetIPProperties().GatewayAddresses)
                    {
                        if (_ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            config.StandardGatewayWlan = _ip.Address.ToString();
                        }
                    }
                }

            
                if (!string.IsNullOrEmpty(config.IPAddress))
                {
                    int posD = config.IPAddress.LastIndexOf(".");
                    // Convert.ToByte throws on text that is not a number from 0 to 255. The catch
                    // below then returns the config, with any part not yet assigned left
                    // unchanged.
                    config.IpDPart = Convert.ToByte(config.IPAddress.Substring(posD + 1));
                    string IpAddress = config.IPAddress.Substring(0, posD);
                    int posC = IpAddress.LastIndexOf(".");
                    config.IpCPart = Convert.ToByte(IpAddress.Substring(posC + 1));
                }
				
			}
            catch (Exception ex)
            {
                Lorralor.Assemble.Model.Compatibility.LogMfc.DebugExc("Error read networkconfig", ex);
            }

            return config;
        }

        public void WriteConfig(Lorralor.Assemble.Model.Common.NetworkConfiguration config)
        {
           // not implemented
        }
    }
}
