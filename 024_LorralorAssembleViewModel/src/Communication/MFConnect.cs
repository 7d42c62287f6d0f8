using Microsoft.NetMicroFramework.Tools.MFDeployTool.Engine;
using System;
using System.Linq;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Communication
{
    //has .Net MF deploy class name for wireless, ethernet, direct connect
    public class MFConnect
    {
        /// <summary>
        /// Both fields stay null until a Connect succeeds and are set back to null by Disconnect;
        /// every other method checks _device first.
        /// </summary>
        private MFDeploy _deploy;
        private MFDevice _device;

        /// <summary>
        /// Raised with the debug text line itself as sender, not this object, so handlers must cast
        /// sender to string.
        /// </summary>
        public event EventHandler OnTextReceived;

        public MFConnect()
        {
        }

        /// <summary>
        /// Connect to device with ip address and mac address
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="mac"></param>
        /// <returns></returns>
        public bool Connect(string ip, string mac)
        {
            try
            {
                MFTcpIpPort _port = new MFTcpIpPort(ip, mac);
                _deploy = new MFDeploy();
                // If Connect throws, _deploy is already replaced and _device keeps its old value,
                // so callers should Disconnect before retrying.
                _device = _deploy.Connect(_port);
                _device.OnDebugText += _device_OnDebugText;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// overloaded connect method to connect using USB, serial or TCP/IP connection
        /// </summary>
        /// <param name="device"></param>
        /// <param name="btype"></param>
        /// <returns></returns>
        public bool Connect(string device, byte btype)
        {
            try
            {
                MFPortDefinition _port = null;
                // An unknown transport value leaves _port null and it is still passed on to
                // Connect; any exception there is reported as false.
                switch ((TransportType)btype)
                {
                    case TransportType.Serial:
                        // The same string is passed for both serial port arguments.
                        _port = new MFSerialPort(device, device);
                        break;
                    case TransportType.TCPIP:
                        // Plain TCP/IP connects with an empty MAC address, unlike the two-argument
                        // overload.
                        _port = new MFTcpIpPort(device, string.Empty);
                        break;
                    case TransportType.USB:
                        _port = new MFUsbPort(device);
                        break;
                }
                _deploy = new MFDeploy();
                _device = _deploy.Connect(_port);
                _device.OnDebugText += _device_OnDebugText;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Disconnect from the device
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // The device is disposed before the deploy engine that created it.
                if (_device != null)
                    _device.Dispose();
                _device = null;
                if (_deploy != null)
                    _deploy.Dispose();
                _deploy = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// reboot the device. This will reload but with same firmware if no firmware is deployed
        /// </summary>
        public void Reboot()
        {
            try
            {
                // Does nothing when not connected, and any failure during reboot is swallowed.
                if (_device != null)
                    _device.Reboot(false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deploy firmware to the device
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool DeployFirmware(string filename)
        {
            try
            {
                // Receives the checksum from Deploy but is not used afterwards.
                uint crc = 0;
                if (_device != null)
                {
                    if (_device.Deploy(filename, string.Empty, ref crc) == false)
                        return false;
                    // The restart only runs after a successful deploy, so the device comes up on
                    // the new firmware.
                    _device.Reboot(false);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Debug("Deploy failed", ex); ;
                return false;
            }
        }

        private void _device_OnDebugText(object sender, DebugOutputEventArgs e)
        {
            NetFireDump(e.Text);
        }

        private void NetFireDump(string Line)
        {
            // Copies nothing; a handler removed on another thread between check and call could
            // leave this null.
            if (OnTextReceived != null)
                OnTextReceived(Line, new EventArgs());
        }
    }
}
