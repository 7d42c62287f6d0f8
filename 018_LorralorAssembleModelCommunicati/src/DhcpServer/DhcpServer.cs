/*
 * Acts as a minimal DHCP server on one network card. Received UDP datagrams are parsed into
 * DhcpClass, classified by their message-type option and passed to the Announced and Request
 * events, whose built-in handlers fill in a fixed address plan and send back an offer or an
 * acknowledgement. Start must run before any reply can go out, because it creates the Udp object
 * that both receives datagrams and sends replies. Each reply is built by rewriting the received
 * packet in place: its options are replaced with server-chosen ones and its fields are joined back
 * into bytes.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Linq;
using Lorralor.Core.Logging;



namespace Lorralor.Assemble.Model.Communication.DhcpServer
{
    /// <summary>
    /// Holds the Udp connection, the active flag and a cached host MAC. Most methods catch their
    /// own exceptions and write the message to the console instead of throwing.
    /// </summary>
    public class DhcpServer
    {
        #region Defined Const

        /// <summary>
        /// Same address GetIPAdd hands to the host's own MAC, and the one the handlers announce as
        /// server identifier, router, log server and DNS.
        /// </summary>
        public const string LocalIp = "10.1.1.1";
        public const string RemoteIp = "10.1.1.2";

        #endregion

        #region Defined Public Event

        /// <summary>Event for Announced</summary>
        public event AnnouncedEventHandler Announced;
        /// <summary>Event Delegate for Announced</summary>
        /// <param name="d_DHCP">dhcp class which is return.</param> 
        /// <param name="MacId">Mac ID which is return.</param>
        public delegate void AnnouncedEventHandler(DhcpClass d_DHCP, string MacId);



        /// <summary>Event for Request</summary>
        public event RequestEventHandler Request;
        /// <summary>Event Delegate for Request</summary>
        /// <param name="d_DHCP">dhcp class which is return.</param> 
        /// <param name="MacId">Mac ID which is return.</param>
        public delegate void RequestEventHandler(DhcpClass d_DHCP, string MacId);

        #endregion

        #region Public Delegates

        /// <summary>Event Delegate for AssignedEventHandler</summary>
        /// <param name="IPAdd">IPv4 Address.</param> 
        /// <param name="MacID">Mac Address.</param> 
        public delegate void AssignedEventHandler(string IPAdd, string MacID);

        /// <summary>Event Delegate for ReleasedEventHandler</summary>
        public delegate void ReleasedEventHandler();

        #endregion

        #region private varibles

        private string m_sStartIp;
        private bool m_bActive = false;
        private Udp m_UDP = null;
        private readonly string m_netCard1;
        /// <summary>
        /// Cache for HandleDhcp, which stays empty until a network card in the Up state is found.
        /// </summary>
        private string _hostMacId = string.Empty;

        #endregion


        #region constructor

        public DhcpServer(string NetCard1)
        {
            this.StartIp = "192.168.0.2";
            this.m_netCard1 = NetCard1;
            // Because the built-in handlers are subscribed here, each discover or request gets a
            // reply even with no outside subscriber, and both events are non-null when
            // Udp_DataRcvd raises them.
            Announced += HandleAnnoucned;
            Request += HandleRequest;
        }

        #endregion

        #region public properties

        public string StartIp
        {
            get { return this.m_sStartIp; }
            set { this.m_sStartIp = value; }
        }

        public bool IsActive
        {
            get { return this.m_bActive; }
            set { this.m_bActive = value; }
        }

        #endregion


        #region public Methods

        /// <summary>
        /// Stop The UDP Server.
        /// </summary>
        public void Stop()
        {
            // Calling Stop before Start, or twice, only clears fields, since the null check skips
            // StopListener when there is no Udp object.
            if (this.m_UDP != null)
            {
                this.m_UDP.StopListener();
            }

            this.m_UDP = null;
            this.IsActive = false;
        }

        ~DhcpServer()
        {
            this.m_UDP = null;
            Announced -= HandleAnnoucned;
            Request -= HandleRequest;
        }

        /// <summary>
        /// Start the udp server at port number 67 and 68
        /// </summary>
        public void Start()
        {
            try
            {
                // Ports 67 and 68 are the standard DHCP server and client ports. If the Udp
                // constructor throws, the message goes to the console, m_UDP stays null and
                // IsActive stays false.
                this.m_UDP = new Udp(67, 68, this.m_netCard1);
                this.m_UDP.DataRcvd += this.Udp_DataRcvd;
                this.IsActive = true;
            }
            catch (Exception e1)
            {
                Console.WriteLine(e1.Message);

            }

        }

        /// <summary>
        /// Get DHCP option
        /// </summary>
        /// <param name="msgOption"></param>
        /// <param name="dhcp"></param>
        /// <returns></returns>
        private byte[] GetDHCPoption(DHCPOptionEnum msgOption, DhcpClass dhcp)
        {
            int CurOpt = 0;
            byte DhcpLen = 0;

            byte[] DataByte = null;

            try
            {
                CurOpt = (int)msgOption;
                // Options are walked as code, length, data. Example: when searching
                // {53,1,3,55,2,1,3} for code 55, i=0 holds 53, the skip adds 1+1, and the loop
                // increment lands on i=3, where 55 matches and the two bytes at i+2 give {1,3}.
                for (int i = 0; i < dhcp.dStruct.D_options.Length; i++)
                {
                    if (dhcp.dStruct.D_options[i] == CurOpt)
                    {
                        DhcpLen = dhcp.dStruct.D_options[i + 1];
                        DataByte = new byte[DhcpLen];
                        Array.Copy(dhcp.dStruct.D_options, i + 2, DataByte, 0, DhcpLen);
                        return DataByte;
                    }
                    else
                    {
                        // Together with the loop's own increment, this advances i by two plus the
                        // data length, which lands on the next option code.
                        DhcpLen = dhcp.dStruct.D_options[i + 1];
                        i += (1 + DhcpLen);
                    }
                }
            }
            catch (Exception e1)
            {

                Console.WriteLine(e1.Message);
            }
            finally
            {
                // Clearing the local here does not affect an array that has already been returned.
                // A code that is not found, or a walk that runs past the end, gives null.
                DataByte = null;
            }
            return null;
        }

        /// <summary>
        /// Convert the byte to string
        /// </summary>
        /// <param name="dByte"></param>
        /// <param name="hLength"></param>
        /// <returns></returns>
        public string ByteToString(byte[] dByte, byte hLength)
        {
            string sReturn = string.Empty;

            try
            {
                sReturn = string.Empty;

                if (dByte != null)
                {
                    // hLength comes from the packet's hardware-length field. If it exceeds the
                    // array, the exception is caught and an empty string is returned, and a null
                    // array also gives an empty string. Example: hLength 6 gives a 12-character
                    // MAC string.
                    for (int i = 0; i < hLength; i++)
                    {
                        // Each byte is written as two uppercase hex digits without separators,
                        // as PhysicalAddress writes it. Example: {0x00,0x1A} gives "001A".
                        sReturn += dByte[i].ToString("X2");
                    }

                }

                return sReturn;
            }
            catch (Exception e)
            {

                Console.WriteLine(e.Message);
                return string.Empty;
            }
            finally
            {
                sReturn = null;
            }

        }

        /// <summary>
        /// Get the DHCP Message Type.
        /// </summary>
        /// <param name="cdDHCPs"></param>
        /// <returns></returns>
        public DHCPMsgType GetMsgType(DhcpClass cdDHCPs)
        {
            DHCPMsgType dhcpMType = DHCPMsgType.ZERO;
            try
            {
                byte[] dhcpOption = GetDHCPoption(DHCPOptionEnum.DHCPMessageTYPE, cdDHCPs);
                if (dhcpOption != null)
                {
                    // Only the first byte of the option is read. If the option is missing or the
                    // lookup fails, the result stays DHCPMsgType.ZERO.
                    dhcpMType = (DHCPMsgType)dhcpOption[0];
                }
            }
            catch (Exception e)
            {

                Console.WriteLine(e.Message);
            }
            return dhcpMType;
        }

        /// <summary>
        /// UDP Data Received from the socket.
        /// </summary>
        /// <param name="DData"></param>
        /// <param name="RIpEndPoint"></param>
        public void Udp_DataRcvd(byte[] DData, IPEndPoint RIpEndPoint)
        {
            try
            {
                DhcpClass dhcpObj = new DhcpClass(DData);
                DHCPMsgType MsgType = GetMsgType(dhcpObj);
                // The MAC is formatted with ByteToString so it has the same form as the host MAC
                // that GetIPAdd compares it with.
                string macId = ByteToString(dhcpObj.dStruct.D_chaddr, dhcpObj.dStruct.D_hlen);

                // Message types other than discover and request get no reply. The handlers run
                // inside this call, so the offer or acknowledgement is sent before it returns.
                switch (MsgType)
                {
                    case DHCPMsgType.DHCPDISCOVER:
                        this.Announced(dhcpObj, macId);
                        break;
                    case DHCPMsgType.DHCPREQUEST:
                        this.Request(dhcpObj, macId);
                        break;

                }
            }
            catch (Exception e1)
            {

                Console.WriteLine(e1.Message);

            }



        }

        /// <summary>
        /// Create the DHCP Offer Message.
        /// </summary>
        /// <param name="DhcpMsg"></param>
        /// <param name="msgOption"></param>
        private void CreateDhcpOffer(ref DhcpClass DhcpMsg, DHCPMsgType msgOption)
        {
            byte[] DataByte, DataByte1;
            DHCPOptionEnum tmpEnum;
            byte[] ReqoptList;
            try
            {
                // The request list must be read before the next line clears the options, because
                // the reply is built into the same D_options array.
                ReqoptList = GetDHCPoption(DHCPOptionEnum.ParameterRequestList, DhcpMsg);

                DhcpMsg.dStruct.D_options = null;
                // The reply's options start with the message type, followed by the server
                // identifier built from dData.MyIP.
                AddOption(DHCPOptionEnum.DHCPMessageTYPE, new byte[] { (byte)msgOption }, ref DhcpMsg.dStruct.D_options);
                byte[] b = IPAddress.Parse(DhcpMsg.dData.MyIP).GetAddressBytes();
                AddOption(DHCPOptionEnum.ServerIdentifier, b, ref DhcpMsg.dStruct.D_options);
                // A requested code is answered only when a value is known for it; NetBIOS and
                // unlisted codes leave DataByte null and are skipped. Addresses go out as four
                // bytes and names as ASCII text.
                foreach (byte opt in ReqoptList)
                {
                    DataByte = null;
                    tmpEnum = (DHCPOptionEnum)opt;
                    switch (tmpEnum)
                    {
                        case DHCPOptionEnum.SubnetMask:

                            DataByte = IPAddress.Parse(DhcpMsg.dData.SubMask).GetAddressBytes();
                            break;
                        case DHCPOptionEnum.Router:

                            DataByte = IPAddress.Parse(DhcpMsg.dData.RouterIP).GetAddressBytes();
                            break;
                        case DHCPOptionEnum.DomainNameServer:

                            DataByte = IPAddress.Parse(DhcpMsg.dData.DomainIP).GetAddressBytes();
                            break;
                        case DHCPOptionEnum.DomainName:

                            DataByte = Encoding.ASCII.GetBytes(DhcpMsg.dData.ServerName);
                            break;
                        case DHCPOptionEnum.ServerIdentifier:

                            DataByte = IPAddress.Parse(DhcpMsg.dData.MyIP).GetAddressBytes();
                            break;
                        case DHCPOptionEnum.LogServer:

                            DataByte = Encoding.ASCII.GetBytes(DhcpMsg.dData.LogServerIP);
                            break;
                        case DHCPOptionEnum.NetBIOSoverTCPIPNameServer:

                            break;

                    }

                    if (DataByte != null)
                    {
                        AddOption((DHCPOptionEnum)opt, DataByte, ref DhcpMsg.dStruct.D_options);
                    }

                }


                // The lease time is written big-endian. Example: 2000 is 0x000007D0, which gives
                // {0x00,0x00,0x07,0xD0}.
                DataByte1 = new byte[4];
                DataByte1[3] = (byte)DhcpMsg.dData.LeaseTime;
                DataByte1[2] = (byte)(DhcpMsg.dData.LeaseTime >> 8);
                DataByte1[1] = (byte)(DhcpMsg.dData.LeaseTime >> 16);
                DataByte1[0] = (byte)(DhcpMsg.dData.LeaseTime >> 24);

                AddOption(DHCPOptionEnum.IPAddressLeaseTime, DataByte1, ref DhcpMsg.dStruct.D_options);
                // The same four bytes are reused for the renewal and rebinding times, so all three
                // timers carry the lease length.
                AddOption(DHCPOptionEnum.RenewalTimeValue_T1, DataByte1, ref DhcpMsg.dStruct.D_options);
                AddOption(DHCPOptionEnum.RebindingTimeValue_T2, DataByte1, ref DhcpMsg.dStruct.D_options);

                Array.Resize(ref DhcpMsg.dStruct.D_options, DhcpMsg.dStruct.D_options.Length + 1);
                Array.Copy(new byte[] { 0xff }, 0, DhcpMsg.dStruct.D_options, DhcpMsg.dStruct.D_options.Length - 1, 1);

            }
            catch (Exception e1)
            {

                Console.WriteLine(e1.Message);
            }
            finally
            {
                DataByte1 = null;
                ReqoptList = null;
                DataByte = null;

            }
        }

        /// <summary>
        /// Send Message from the DHCP Server.
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="ddHcpS"></param>
        public void SendDhcpMessage(DHCPMsgType msgType, DhcpClass ddHcpS)
        {
            byte[] buf;

            try
            {
                // Op code 2 marks the packet as a reply, and yiaddr carries the address being
                // given to the client.
                ddHcpS.dStruct.D_op = 2;
                byte[] sMask = IPAddress.Parse(ddHcpS.dData.SubMask).GetAddressBytes();
                ddHcpS.dStruct.D_yiaddr = IPAddress.Parse(ddHcpS.dData.IPAddr).GetAddressBytes();
                byte[] serverName = Encoding.ASCII.GetBytes(ddHcpS.dData.ServerName);

                // The received packet is reused as the reply, so fields not set here, such as the
                // transaction id and client hardware address, go back as the client sent them.
                CreateDhcpOffer(ref ddHcpS, msgType);
                buf = HandleDhcpStruct(ddHcpS.dStruct);
                // This needs Start to have created m_UDP; otherwise the null reference is caught
                // and only written to the console.
                this.m_UDP.SendData(buf);


            }
            catch (Exception e1)
            {

                Console.WriteLine(e1.Message);
            }
            finally
            {
                buf = null;

            }
        }


        /// <summary>
        /// Joins the header fields in DHCP wire order, op through file, then the magic cookie and
        /// the options built by CreateDhcpOffer. Single-value fields are cast to one byte each, and
        /// array fields are copied at whatever length the parsed packet held.
        /// </summary>
        private byte[] HandleDhcpStruct(DhcpClass.DHCPstruct dhcpStruct)
        {
            byte[] retData;
            try
            {
                retData = new byte[] { };

                AddByteArray(new byte[] { (byte)dhcpStruct.D_op }, ref retData);
                AddByteArray(new byte[] { (byte)dhcpStruct.D_htype }, ref retData);
                AddByteArray(new byte[] { (byte)dhcpStruct.D_hlen }, ref retData);
                AddByteArray(new byte[] { (byte)dhcpStruct.D_hops }, ref retData);
                AddByteArray(dhcpStruct.D_xid, ref retData);
                AddByteArray(dhcpStruct.D_secs, ref retData);
                AddByteArray(dhcpStruct.D_flags, ref retData);
                AddByteArray(dhcpStruct.D_ciaddr, ref retData);
                AddByteArray(dhcpStruct.D_yiaddr, ref retData);
                AddByteArray(dhcpStruct.D_siaddr, ref retData);
                AddByteArray(dhcpStruct.D_giaddr, ref retData);
                AddByteArray(dhcpStruct.D_chaddr, ref retData);
                AddByteArray(dhcpStruct.D_sname, ref retData);
                AddByteArray(dhcpStruct.D_file, ref retData);
                AddByteArray(dhcpStruct.M_Cookie, ref retData);
                AddByteArray(dhcpStruct.D_options, ref retData);

                return retData;

            }
            catch (Exception e1)
            {

                Console.WriteLine(e1.Message);
                return null;
            }
            finally
            {
                retData = null;
            }
        }

        /// <summary>
        /// Grows dByteData by the source length and copies the source into the new tail; a null
        /// destination becomes a copy of the source. A null source throws before the resize, so the
        /// exception is logged and that field is left out of the output.
        /// </summary>
        private void AddByteArray(byte[] sByteData, ref byte[] dByteData)
        {
            try
            {
                if (dByteData != null)
                {
                    Array.Resize(ref dByteData, dByteData.Length + sByteData.Length);

                }
                else
                {
                    Array.Resize(ref dByteData, sByteData.Length);
                }
                Array.Copy(sByteData, 0, dByteData, dByteData.Length - sByteData.Length, sByteData.Length);
            }
            catch (Exception e1)
            {

                Console.WriteLine(e1.Message);

            }



        }

        /// <summary>
        /// Appends one option as code, length, data. Example: a four-byte address becomes six
        /// bytes, namely the option code, 4, and the address bytes.
        /// </summary>
        private void AddOption(DHCPOptionEnum e, byte[] sByteData, ref byte[] dByteData)
        {
            try
            {
                byte[] OptionByte = new byte[sByteData.Length + 2];
                OptionByte[0] = (byte)e;
                OptionByte[1] = (byte)sByteData.Length;
                Array.Copy(sByteData, 0, OptionByte, 2, sByteData.Length);
                if (dByteData == null)
                {
                    Array.Resize(ref dByteData, OptionByte.Length);
                }
                else
                {
                    Array.Resize(ref dByteData, dByteData.Length + OptionByte.Length);
                }
                Array.Copy(OptionByte, 0, dByteData, dByteData.Length - OptionByte.Length, OptionByte.Length);
            }
            catch (Exception e1)
            {

                Console.WriteLine(e1.Message);


            }


        }

        /// <summary>
        /// Finds and caches the MAC of the first network card whose status is Up. If none is up,
        /// FirstOrDefault gives null, nothing is cached, and the next call searches again.
        /// </summary>
        private string HandleDhcp()
        {
            if (string.IsNullOrEmpty(this._hostMacId))
            {
                // PhysicalAddress.ToString writes uppercase hex pairs without separators, the same
                // form ByteToString produces, so the two strings can be compared directly.
                this._hostMacId = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();
            }

            return this._hostMacId;
        }

        public string GetIPAdd(string mac)
        {
            if (mac.Equals(this.HandleDhcp()))
            {
                return "10.1.1.1";
            }
            else
            {
                return "10.1.1.2";
            }
        }


        /// <summary>
        /// Pings the address with a 200 millisecond timeout and returns true only on a Success
        /// reply. Other statuses are written to the console, and an unparsable address or a ping
        /// exception also gives false; the Ping object is disposed in every case.
        /// </summary>
        public static bool CheckAlive(string IpAdd)
        {
            Ping objPingRegister = new Ping();
            IPAddress objIPAddress;
            PingReply objPingResult;
            try
            {

                objIPAddress = IPAddress.Parse(IpAdd);
                objPingResult = objPingRegister.Send(objIPAddress, 200);
                if (objPingResult.Status == IPStatus.Success) return true;
                else
                {
                    Console.WriteLine(objPingResult.Status);
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (objPingRegister != null)
                {
                    objPingRegister.Dispose();
                }

                objPingRegister = null;
                objIPAddress = null;
                objPingResult = null;
            }

        }

        /// <summary>
        /// Event When Request is come to server.
        /// </summary>
        /// <param name="dd_DHCP">DHCP Class</param>
        /// <param name="MacId">Mac Id</param>
        private void HandleRequest(DhcpClass dd_DHCP, string MacId)
        {
            try
            {
                // SendDhcpMessage and CreateDhcpOffer read these values later. The subnet, lease
                // and addresses match those in HandleAnnoucned, so the acknowledgement confirms
                // what was offered.
                dd_DHCP.dData.IPAddr = this.GetIPAdd(MacId);
                dd_DHCP.dData.SubMask = "255.255.255.0";
                dd_DHCP.dData.LeaseTime = 2000;

                // ASSIGN the default network configuration
                dd_DHCP.dData.ServerName = "VLPC0004";
                dd_DHCP.dData.MyIP = "10.1.1.1";
                dd_DHCP.dData.RouterIP = "10.1.1.1";
                dd_DHCP.dData.LogServerIP = "10.1.1.1";
                dd_DHCP.dData.DomainIP = "10.1.1.1";

                // SendDhcpMessage catches its own exceptions, so this catch sees only failures
                // from the assignments or GetIPAdd, such as a null MacId.
                SendDhcpMessage(DHCPMsgType.DHCPACK, dd_DHCP);

                Log.Info("Sucessfully Assigned: " + dd_DHCP.dData.IPAddr + " to MacId: " + MacId);
            }
            catch (Exception e1)
            {
                Log.Error("Error assigning ip", e1);
            }

        }

        /// <summary>
        /// Answers a discover with an offer built from the same fixed address plan as
        /// HandleRequest.
        /// </summary>
        private void HandleAnnoucned(DhcpClass dd_DHCP, string MacId)
        {
            try
            {
                dd_DHCP.dData.IPAddr = GetIPAdd(MacId);
                dd_DHCP.dData.SubMask = "255.255.255.0";
                dd_DHCP.dData.LeaseTime = 2000;
                dd_DHCP.dData.ServerName = "VLPC0004";

                // ASSIGN the default network configuration
                dd_DHCP.dData.MyIP = "10.1.1.1";
                dd_DHCP.dData.RouterIP = "10.1.1.1";
                dd_DHCP.dData.LogServerIP = "10.1.1.1";
                dd_DHCP.dData.DomainIP = "10.1.1.1";

                SendDhcpMessage(DHCPMsgType.DHCPOFFER, dd_DHCP);

            }
            catch (Exception e1)
            {

                Log.Error("Error offering ip", e1);

            }


        }






        #endregion

    }
}
