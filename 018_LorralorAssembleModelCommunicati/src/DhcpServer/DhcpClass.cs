using System;
using System.IO;
using System.Security.Cryptography;
namespace Lorralor.Assemble.Model.Communication.DhcpServer
{
    public class DhcpClass
    {
        /// <summary>
        /// Fixed DHCP header fields in wire order; options start at byte 240, after the cookie.
        /// </summary>
        public struct DHCPstruct
        {
            public byte D_op;
            public byte D_htype;
            public byte D_hlen;
            public byte D_hops;
            public byte[] D_xid;                //transaction id, 4 bytes positon 4
            public byte[] D_secs;               //seconds, 2 bytes
            public byte[] D_flags;              //flags 2 bytes
            public byte[] D_ciaddr;             //client ip address, 4 bytes
            public byte[] D_yiaddr;             //your ip address, 4 bytes
            public byte[] D_siaddr;             //server ip address, 4 bytes
            public byte[] D_giaddr;             //gateway ip address, 4 bytes
            public byte[] D_chaddr;             //client hardware address, 16 bytes
            public byte[] D_sname;              //server host name, 64 bytes
            public byte[] D_file;               //boot file name, 128 bytes
            public byte[] M_Cookie;             //magic cookie, 4 bytes - 99 130 83 99
            public byte[] D_options;            //optional parameters 0 or more bytes
        }

        public struct DHCPData
        {
            public string IPAddr;//Client IPAddress (IP assigned to client - therefore subnet mask & default gatway for this IP also)
            public string SubMask;//Client SubnetMask
            public uint LeaseTime;//Client Lease Time
            public string ServerName;//This DHCP Server Name
            public string MyIP;//This Machine IPAddress
            public string RouterIP;//Gateway IPAddress
            public string DomainIP;//DNS Server IP Address
            public string LogServerIP;//Log Server IPAddress
        }
        public DHCPstruct dStruct;
        public DHCPData dData;

        /// <summary>
        /// 236 bytes of fixed header plus the 4-byte magic cookie.
        /// </summary>
        public const int OPTION_OFFSET = 240;

        /// <summary>
        /// Convert Raw DHCP Packet to DHCPClass Structure
        /// </summary>
        public DhcpClass(Byte[] Data)
        {
            try
            {
                MemoryStream ms = new MemoryStream(Data, 0, Data.Length);
                BinaryReader BR = new BinaryReader(ms);

                dStruct.D_op = BR.ReadByte();
                dStruct.D_htype = BR.ReadByte();
                dStruct.D_hlen = BR.ReadByte();
                dStruct.D_hops = BR.ReadByte();
                dStruct.D_xid = BR.ReadBytes(4);
                dStruct.D_secs = BR.ReadBytes(2);
                dStruct.D_flags = BR.ReadBytes(2);
                dStruct.D_ciaddr = BR.ReadBytes(4);
                dStruct.D_yiaddr = BR.ReadBytes(4);
                dStruct.D_siaddr = BR.ReadBytes(4);
                dStruct.D_giaddr = BR.ReadBytes(4);
                dStruct.D_chaddr = BR.ReadBytes(16);
                dStruct.D_sname = BR.ReadBytes(64);
                dStruct.D_file = BR.ReadBytes(128);
                dStruct.M_Cookie = BR.ReadBytes(4);
                // The options are everything after the cookie: a 300-byte packet gives 60 option
                // bytes.
                dStruct.D_options = BR.ReadBytes(Data.Length - OPTION_OFFSET);
                ms.Close();
                ms.Dispose();
                ms = null;
                BR = null;
            }
            catch { }
        }
    }
}
