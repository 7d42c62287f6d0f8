/*
 * BACnet/IP transport over UDP. The constructor registers SendMessage as the native stack's send
 * callback, so requests built by the stack, and those built in Subscribe and WriteValue, leave
 * through the same UdpClient. Outgoing requests are encoded into an unmanaged buffer and addressed
 * with a 6-byte block of IPv4 bytes followed by the port. Open starts an asynchronous receive
 * loop; ReceiveCallback passes each datagram through the native stack and hands any XML result to
 * ProcessXML in the base class. Open must run before SendMessage is used, because SendMessage
 * dereferences _udpClient directly.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.Bacnet
{
    public class ConnectBacnetIP : ConnectBacnetBase
    {
        #region Private Fields

        /// <summary>
        /// Null until Open and again after Close; ReceiveCallback and IsOpen rely on that.
        /// </summary>
        private UdpClient _udpClient;

        private int _port;

        /// <summary>
        /// Default send timeout in milliseconds, kept when the constructor receives int.MinValue.
        /// </summary>
        private int _sendTimeout = 3000;

        private int _receiveTimeout = 3000;

        private IPEndPoint _receivedEP;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// int.MinValue serves as the sentinel for "keep the 3000 ms default" for both timeouts.
        /// </summary>
        public unsafe ConnectBacnetIP(CommunicationInterface ci, ushort network, uint myDeviceInstance, int udpPort, int sendTimeout, int receiveTimeout) : base(ci, network, myDeviceInstance)
        {
            _port = udpPort;
            if (sendTimeout != int.MinValue)
            {
                _sendTimeout = sendTimeout;
            }

            if (receiveTimeout != int.MinValue)
            {
                _receiveTimeout = receiveTimeout;
            }

            // The delegate instance passed here is not kept in a field of this class.
            if (ASDSSampleAPI.SetTransportLayer(new ASDSSampleAPI.MessageSend(SendMessage)) != 1)
            {
                LogMfc.Debug("Set up transport layer failed");
            }
        }

        #endregion Public Constructors

        #region Internal Methods

        internal override void Open()
        {
            _receivedEP = new IPEndPoint(IPAddress.Any, _port);
            // Binds to _port on all local addresses; the same socket is used for both sending and
            // receiving.
            _udpClient = new UdpClient(_port);
            _udpClient.Client.ReceiveTimeout = _receiveTimeout;
            _udpClient.Client.SendTimeout = _sendTimeout;

            // Starts the receive loop, which ReceiveCallback re-arms after each datagram.
            _udpClient.BeginReceive(ReceiveCallback, null);
        }

        internal override void Close()
        {
            if (_udpClient != null)
            {
                _udpClient.Close();
                _udpClient = null;
            }
            // Removes every registration as well, so ports must be subscribed again after the
            // transport is reopened.
            ReceivePorts.Clear();
        }

        internal override bool IsOpen()
        {
            if (_udpClient == null)
            {
                // Opens the transport lazily; an exception from binding the port propagates to the
                // caller.
                Open();
            }
            return _udpClient.Client.Connected || _udpClient.Client.IsBound;
        }

        /// <summary>
        /// Registers the port under its module ID, keeping the first registration if that ID is
        /// already present, then encodes a native bind request into a 1528-byte unmanaged buffer
        /// and sends it to deviceIP:udpPort.
        /// </summary>
        internal override unsafe bool Subscribe(BacnetPortMfc port, string deviceIP, int udpPort, uint myPort, uint deviceID, bool enableTrace)
        {
            var modulID = port.Modul.ID;
            if (!ReceivePorts.ContainsKey(modulID))
            {
                ReceivePorts.Add(modulID, port);
            }

            var ptrTemp = System.Runtime.InteropServices.Marshal.AllocHGlobal(MAXIMUM_BACNET_MESSAGE);
            ushort requestLength = ASDSSampleAPI.BindMe((ushort)_network, null, 0, ptrTemp, MAXIMUM_BACNET_MESSAGE, (uint)deviceID, (uint)myPort, 0x0055);
            // The length is a ushort, so this test only catches a zero return from the encoder.
            if (requestLength <= 0)
            {
                LogMfc.Debug(StringCipher.Decrypt("hmFDXVdCL9UxDG48IHMtD8eoRpQYl9lTiuNQtbXHh/XVtNB7xZmBrGwMBd4zeLYS", CipherKey.Phrase));
                return false;
            }

            // Allocates a separate 6-byte unmanaged address that is freed on both send paths
            // below.
            var destEP = setSrcAddress(deviceIP, (ushort)udpPort);

            if (enableTrace)
            {
                LogMfc.Debug(string.Format(StringCipher.Decrypt("YZKRWhLTnDdMwlrEDLtjjOyuztDPryCoOFdUfJ1ohtSpDhVXyLmKAt+AXV5HqwFljoevzAFQ/s6Qn6IBQ6SfAz/zhdZZ9vscwHx3MSNC26BivmvtfOx++zC9jpYkwQB8", CipherKey.Phrase), deviceIP.ToString(), udpPort, myPort, deviceID.ToString()));
            }

            if (!SendMessage(IntPtr.Zero, (byte*)destEP.ToPointer(), 6, (byte*)ptrTemp.ToPointer(), requestLength, false))
            {
                LogMfc.Debug("sub to server failed!");
                System.Runtime.InteropServices.Marshal.FreeHGlobal(destEP);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrTemp);
                return false;
            }
            System.Runtime.InteropServices.Marshal.FreeHGlobal(destEP);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrTemp);
            return true;
        }

        /// <summary>
        /// Selects the native encoder from the numeric objectType: 4 or 5, 14 or 19, 45, or
        /// anything else. Each branch passes the float converted to what that encoder takes, and
        /// the result is sent to deviceIP:udpPort like a subscription.
        /// </summary>
        internal override unsafe bool WriteValue(string deviceIP, int udpPort, uint deviceID, uint objectType, byte tag, float value, bool trace)
        {
            var ptrTemp = System.Runtime.InteropServices.Marshal.AllocHGlobal(MAXIMUM_BACNET_MESSAGE);
            ushort requestLength = 0;

            var isAnalog = objectType == 4 || objectType == 5;
            var isBoolean = (objectType == 45);
            var isBinary = objectType == 14 || objectType == 19;
            if (isAnalog)
            {
                requestLength = ASDSSampleAPI.Analog_Value_Write((ushort)_network, null, 0, ptrTemp, MAXIMUM_BACNET_MESSAGE, objectType, deviceID, 0x0055, tag, value > 0 ? 1U : 0);
            }
            else if (isBinary)
            {
                requestLength = ASDSSampleAPI.Binary_Value_Write((ushort)_network, null, 0, ptrTemp, MAXIMUM_BACNET_MESSAGE, objectType, deviceID, 0x0055, tag, (uint)value);
            }
            else if (isBoolean)
            {
                requestLength = ASDSSampleAPI.Int_Value_Write((ushort)_network, null, 0, ptrTemp, MAXIMUM_BACNET_MESSAGE, objectType, deviceID, 0x0055, tag, (int)value);
            }
            else{
                requestLength = ASDSSampleAPI.Real_Value_Write((ushort)_network, null, 0, ptrTemp, MAXIMUM_BACNET_MESSAGE, objectType, deviceID, 0x0055, tag, (float)value);
            }
            if (requestLength <= 0)
            {
                LogMfc.Debug(StringCipher.Decrypt("P5FEWSe6RTsc/gJiJBamvV7C/e+zPeE0JouOhf00A2pu5RUAeu/5hGpx3oTRmxYyhhWOJZK0dOVbeM14MpabUQ==", CipherKey.Phrase));
                return false;
            }

            var destEP = setSrcAddress(deviceIP, (ushort)udpPort);

            if (trace)
            {
                LogMfc.Debug(string.Format(StringCipher.Decrypt("eaMFF2/Dop/7qih9fR+bvgl3NozQwEi/dt85K4McU/rJ7TYwXlA6vEc9tnpUfrumOW2G13UXsYPy4naqYFLnYg==", CipherKey.Phrase), deviceIP.ToString(), udpPort, deviceID, objectType.ToString()));
            }

            if (!SendMessage(IntPtr.Zero, (byte*)destEP.ToPointer(), 6, (byte*)ptrTemp.ToPointer(), requestLength, false))
            {
                LogMfc.Debug("send message failed!");
                System.Runtime.InteropServices.Marshal.FreeHGlobal(destEP);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrTemp);
                return false;
            }
            System.Runtime.InteropServices.Marshal.FreeHGlobal(destEP);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrTemp);
            return true;
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Send callback for both the native stack and this class: it reads the first four address
        /// bytes as IPv4 octets and bytes 4 and 5 as the port, low byte first. For example C0 BA
        /// gives 0xBAC0 = 47808. It returns true only when the whole payload was sent.
        /// </summary>
        [ObfuscationAttribute(Feature = "encryptmethod", Exclude = false)]
        private unsafe bool SendMessage(IntPtr socketInformation, byte* hostAddress, byte remoteAddrLen, byte* pcsData, ushort dataLen, bool aMulticast)
        {
            var ipString = string.Format("{0}.{1}.{2}.{3}", (int)hostAddress[0], (int)hostAddress[1], (int)hostAddress[2], (int)hostAddress[3]);
            IPAddress ipAddress;
            // The TryParse result is not checked; four octets formatted this way always parse.
            IPAddress.TryParse(ipString,out ipAddress);
            var ipPort = (ushort)((hostAddress[5] << 8) + hostAddress[4]);
            var destIPEndPoint = new IPEndPoint(ipAddress, ipPort);
            var data = new byte[dataLen];
            System.Runtime.InteropServices.Marshal.Copy((IntPtr)pcsData, data, 0, dataLen);

            if (_udpClient.Send(data, data.Length, destIPEndPoint) == dataLen)
            {
                return true;
            }
            return false;
        }

            /// <summary>
            /// Source speichern...
            /// </summary>
        [ObfuscationAttribute(Feature = "encryptmethod", Exclude = false)]
        private unsafe IntPtr setSrcAddress(string ipAddress, ushort port)
        {
            var ip = IPAddress.Parse(ipAddress);
            return setSrcAddress(ip,port);
        }

        [ObfuscationAttribute(Feature = "encryptmethod", Exclude = false)]
        private unsafe IntPtr setSrcAddress(IPAddress ip, ushort port)
        {
            // Allocates 6 unmanaged bytes holding the address; the caller owns the pointer and
            // must free it with FreeHGlobal.
            var destArray = getSrcAddress(ip, port);
            var ptrTemp = System.Runtime.InteropServices.Marshal.AllocHGlobal(6);
            System.Runtime.InteropServices.Marshal.Copy(destArray, 0, ptrTemp, 6);
            return ptrTemp;
        }

        /// <summary>
        /// Packs 4 IPv4 bytes followed by the 2 port bytes in BitConverter order, which on a
        /// little-endian machine is low byte first and matches SendMessage. A 16-byte IPv6 address
        /// does not fit into the 6-byte array and makes BlockCopy throw.
        /// </summary>
        [ObfuscationAttribute(Feature = "encryptmethod", Exclude = false)]
        private unsafe byte[] getSrcAddress(IPAddress ip, ushort port)
        {
            var ipBytes = ip.GetAddressBytes();
            var portBytes = BitConverter.GetBytes(port);
            var srcAddr = new byte[6];
            Buffer.BlockCopy(ipBytes, 0, srcAddr, 0, ipBytes.Length);
            Buffer.BlockCopy(portBytes, 0, srcAddr, ipBytes.Length, portBytes.Length);
            return srcAddr;
        }

        [ObfuscationAttribute(Feature = "encryptmethod", Exclude = false)]
        private unsafe void ReceiveCallback(IAsyncResult res)
        {
            // The whole callback runs under the interface lock, and ProcessXML takes the same lock
            // again on this thread.
            MonitorExt.Enter(_comInterface.LockObject);
            try
            {
                IPEndPoint receivedEp = new IPEndPoint(IPAddress.Any, _port);
                var data = new byte[0];
                try
                {
                    data = _udpClient.EndReceive(res, ref receivedEp);
                    if (_udpClient != null)
                    {
                        // Re-arms the receive before processing, so the next datagram can be
                        // accepted as soon as the lock is free.
                        _udpClient.BeginReceive(ReceiveCallback, null);
                    }
                }
                catch (NullReferenceException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                // After Close, EndReceive fails with one of the two swallowed exceptions, data
                // stays empty, and the loop ends without re-arming.
                if (data.Length > 0)
                {
                    var srcAddress = getSrcAddress(receivedEp.Address, (ushort)receivedEp.Port);
                    ASDSSampleAPI.UDP_Input(data, (ushort)data.Length, srcAddress, 6);
                    var npdu = new byte[2048];
                    // The native handler writes its output into the 2048-byte npdu buffer and
                    // returns its length; zero means there is nothing to pass to ProcessXML.
                    uint npduLength = ASDSSampleAPI.NPDU_Handler(data, (ushort)data.Length, npdu, (ushort)npdu.Length);
                    if (npduLength > 0)
                    {
                        // The whole buffer is decoded, then cut to npduLength characters.
                        var xmlContent = Encoding.UTF8.GetString(npdu).ToCharArray(0, (int)npduLength);
                        var res2 = new string(xmlContent);
                        ProcessXML(receivedEp, receivedEp.Port, res2);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMfc.Debug("Error while receiving data: " + ex.Message);
            }
            finally
            {
                MonitorExt.Exit(_comInterface.LockObject);
            }
        }

        #endregion Private Methods
    }
}
