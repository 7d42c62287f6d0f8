/*
 * Builds the connector that the base class uses for every custom-protocol read and write over
 * Ethernet, choosing UDP or TCP from one boolean setting. The constructor reads the UDP flag
 * first, then derives the timeouts through TimeoutByZero, whose result depends on that flag.
 */
using System.Net;
using Lorralor.Assemble.Model.Communication.Interfaces;

namespace Lorralor.Assemble.Model.Communication.CustomProtocol
{
    public class ConnectCustomEthernet : ConnectCustomBase
    {
        bool udp;

        public ConnectCustomEthernet(CommunicationInterface connectInfo)
        {
            // This has to be set before the TimeoutByZero calls below; if it were set later, no
            // timeout would be converted.
            udp = connectInfo.GetBoolSetting(InterfaceSettingIndex.Custom2);   
            WaitAfterWriteTimeout = connectInfo.GetIntSetting(InterfaceSettingIndex.SleepTime, int.MinValue);

            // The prefix wait is taken from the sleep-time value, not from a setting of its own.
            WaitForPrefixTimeout = TimeoutByZero(WaitAfterWriteTimeout);
            WriteTimeout = TimeoutByZero(connectInfo.GetIntSetting(InterfaceSettingIndex.SendTimeout, int.MinValue));
            ReadTimeout = TimeoutByZero(connectInfo.GetIntSetting(InterfaceSettingIndex.ReceiveTimeout, int.MinValue));
            string ip = connectInfo.GetStringSetting(InterfaceSettingIndex.IP);
            int port = connectInfo.GetIntSetting(InterfaceSettingIndex.Port,int.MinValue);
            
            if (udp)
            {
                IPAddress ipa = IPAddress.Parse(ip);

                _connector = new UdpProtocolConnector(ipa, port);
                
            }
            else
            {
                _connector = new TcpIpProtocolConnector(ip, port);
            }
        }

        /// <summary>
        /// In UDP mode a zero becomes -1; for example, ReceiveTimeout 0 gives -1 and 500 stays 500.
        /// In TCP mode the value is returned unchanged.
        /// </summary>
        private int TimeoutByZero(int v)
        {
            if (udp)
            {
                if (v != 0)
                    return v;
                else
                    return -1;
            }
            return v;
        }
    }
}
