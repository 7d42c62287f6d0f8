// Stands for the .NET Micro Framework MFDeploy engine (MFDeploy, MFDevice, the port definitions): no USB, serial or
// TCP/IP device is reached. Each port name stands for a device of this process that keeps the firmware image deployed
// to it (its bytes and CRC-32) and reports a reboot on its debug output.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.NetMicroFramework.Tools.MFDeployTool.Engine
{
    public enum TransportType
    {
        Serial = 0,
        USB = 1,
        TCPIP = 2
    }

    public abstract class MFPortDefinition
    {
        protected MFPortDefinition(string name, TransportType transport)
        {
            Name = name;
            Transport = transport;
        }

        public string Name { get; private set; }

        public TransportType Transport { get; private set; }
    }

    public class MFSerialPort : MFPortDefinition
    {
        public MFSerialPort(string name, string port)
            : base(name, TransportType.Serial)
        {
            Port = port;
        }

        public string Port { get; private set; }
    }

    public class MFUsbPort : MFPortDefinition
    {
        public MFUsbPort(string name)
            : base(name, TransportType.USB)
        {
        }
    }

    public class MFTcpIpPort : MFPortDefinition
    {
        public MFTcpIpPort(string address, string macAddress)
            : base(address, TransportType.TCPIP)
        {
            MacAddress = macAddress;
        }

        public string MacAddress { get; private set; }
    }

    public class DebugOutputEventArgs : EventArgs
    {
        public DebugOutputEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public class MFDeploy : IDisposable
    {
        private static readonly Dictionary<string, MFDevice> devices = new Dictionary<string, MFDevice>();

        /// <summary>
        /// The device on port (the same one for every connection to its name).
        /// </summary>
        public MFDevice Connect(MFPortDefinition port)
        {
            if (port == null)
                throw new ArgumentNullException("port");
            lock (devices)
            {
                MFDevice device;
                if (!devices.TryGetValue(port.Name, out device))
                    devices[port.Name] = device = new MFDevice(port);
                return device;
            }
        }

        public void Dispose()
        {
        }
    }

    public class MFDevice : IDisposable
    {
        internal MFDevice(MFPortDefinition port)
        {
            Port = port;
        }

        public event EventHandler<DebugOutputEventArgs> OnDebugText;

        public MFPortDefinition Port { get; private set; }

        /// <summary>
        /// The firmware image deployed last.
        /// </summary>
        public byte[] Firmware { get; private set; }

        /// <summary>
        /// Takes the image in file; crc is its CRC-32.
        /// </summary>
        public bool Deploy(string file, string signatureFile, ref uint crc)
        {
            if (!File.Exists(file))
                return false;
            Firmware = File.ReadAllBytes(file);
            crc = Crc32(Firmware);
            Output("Deployed " + Firmware.Length + " bytes, CRC 0x" + crc.ToString("X8"));
            return true;
        }

        public void Reboot(bool bootClrOnly)
        {
            Output(bootClrOnly ? "Rebooting CLR" : "Rebooting");
        }

        public void Dispose()
        {
        }

        private void Output(string text)
        {
            EventHandler<DebugOutputEventArgs> handler = OnDebugText;
            if (handler != null)
                handler(this, new DebugOutputEventArgs(text));
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
