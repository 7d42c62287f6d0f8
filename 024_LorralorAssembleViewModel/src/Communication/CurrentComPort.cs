using System.IO.Ports;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Communication.Torvonix;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication.Futus;

namespace Lorralor.Assemble.ViewModel.Communication
{
    /// <summary>
    /// The port the designer talks to its bus through: the offline simulator ("Simulate") or the
    /// Futus bus on a serial port. A temporary one serves a task that must not change the
    /// designer's port (a bus scan on another port).
    /// </summary>
    public class CurrentComPort
    {
        public const string Simulate = "Simulate";

        private static readonly object lockThis = new object();
        private static CurrentComPort instance;
        private static CurrentComPort tempInstance;

        private readonly bool temporary;
        private string connection = string.Empty;

        private CurrentComPort(bool temporary)
        {
            this.temporary = temporary;
        }

        public event RssEventHandler ConnectionChanged;

        public static CurrentComPort GetInstance()
        {
            lock (lockThis)
            {
                if (instance == null)
                    instance = new CurrentComPort(false);
                return instance;
            }
        }

        public static CurrentComPort GetTempInstance()
        {
            lock (lockThis)
            {
                if (tempInstance == null)
                    tempInstance = new CurrentComPort(true);
                return tempInstance;
            }
        }

        /// <summary>
        /// The serial ports of this machine.
        /// </summary>
        public static string[] GetPhysicalPorts()
        {
            return SerialPort.GetPortNames();
        }

        public IComPortMfc ComPort { get; private set; }

        /// <summary>
        /// "Simulate" or the name of the serial port.
        /// </summary>
        public string Connection
        {
            get { return connection; }
            set { AttachPort(value); }
        }

        public bool IsConnected
        {
            get { return ComPort != null && ComPort.IsConnected; }
        }

        /// <summary>
        /// Leaves the port in use and takes the one connectInfo names.
        /// </summary>
        public void AttachPort(string connectInfo)
        {
            if (ComPort != null && ComPort.IsConnected)
                ComPort.Disconnect();
            connection = connectInfo;
            if (string.IsNullOrEmpty(connectInfo) || connectInfo == Simulate)
            {
                ComPort = temporary ? FutusSimulatorComPort.GetTempInstance : FutusSimulatorComPort.GetInstance;
            }
            else
            {
                CommunicationInterface info = new CommunicationInterface(Globals.CurrentSchema);
                info.Type = CommunicationInterfaceTypes.Futus;
                info.AddOrUpdateSetting(InterfaceSettingIndex.COM, connectInfo);
                ComPort = new FutusRS485ComPort(new ConnectRS485()) { ConnectInfo = info };
            }
            if (ConnectionChanged != null)
                ConnectionChanged(this);
        }
    }
}
