using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Connect
{
    /// <summary>
    /// The hardware side of a schema: its interfaces, the modules on them with their ports, the
    /// COM port (driver) of each interface and the Modbus bus slave. A port on a module is
    /// registered with its interface's polling lists: inputs are read, outputs (ports whose
    /// Current is an input of the logic) written.
    /// </summary>
    public partial class SchemaMfc
    {
        public CommunicationInterfaceList Interfaces;
        public AnyModulMfcList ModulesMfc;
        public List<IComPortMfc> ComPorts;
        private ModbusSlaveBase modbusSlave;

        partial void InitializeInterfaces()
        {
            Interfaces = new CommunicationInterfaceList();
            ModulesMfc = new AnyModulMfcList(this);
            ComPorts = new List<IComPortMfc>();
        }

        public AnyModulMfc FindModul(ulong id)
        {
            return ModulesMfc.FindAddress(id);
        }

        public bool AddModul(AnyModulMfc modul)
        {
            return ModulesMfc.Add(modul);
        }

        public void RemoveModul(AnyModulMfc modul)
        {
            for (int i = 0; i < modul.PortListMfc.Count; i++)
                RemovePort(modul.PortListMfc.Values[i]);
            ModulesMfc.Remove(modul);
        }

        /// <summary>
        /// A module's settings (and with them its ID) changed on the bus: it is listed again
        /// under its new ID and the flash configuration is saved.
        /// </summary>
        public void schSetzeModulID(AnyModulMfc modul)
        {
            ModulesMfc.Remove(modul);
            ModulesMfc.Add(modul);
            SaveFlashConfigPack = true;
        }

        public void AddPort(PortBaseMfc port)
        {
            BasicPortBaseMfc basicPort = port as BasicPortBaseMfc;
            if (basicPort == null || basicPort.Modul == null || basicPort.Modul.ConnectionObject == null)
                return;
            CommunicationInterface communicationInterface = basicPort.Modul.ConnectionObject;
            if (port.IsFastPort)
                communicationInterface.FastInputPorts.AddM(port);
            else if (port.Current != null && port.Current.IsInput)
                communicationInterface.OutputPorts.AddM(port);
            else
                communicationInterface.InputPorts.AddM(port);
        }

        public void RemovePort(PortBaseMfc port)
        {
            foreach (CommunicationInterface communicationInterface in Interfaces.Values)
            {
                communicationInterface.FastInputPorts.Remove(port);
                communicationInterface.InputPorts.Remove(port);
                communicationInterface.OutputPorts.Remove(port);
            }
            BasicPortBaseMfc basicPort = port as BasicPortBaseMfc;
            if (basicPort != null && basicPort.Modul != null && basicPort.Modul.ConnectionObject != null)
            {
                basicPort.Modul.ConnectionObject.FastInputPorts.Remove(port);
                basicPort.Modul.ConnectionObject.InputPorts.Remove(port);
                basicPort.Modul.ConnectionObject.OutputPorts.Remove(port);
            }
        }

        partial void OnReorderInputPorts()
        {
            foreach (CommunicationInterface communicationInterface in Interfaces.Values)
                communicationInterface.InputPorts.Values = communicationInterface.InputPorts.Values.OrderBy(p => p.GetValueInterval).ToArray();
        }

        /// <summary>
        /// Builds the COM port of every active interface; with SimulateInterfaces every interface
        /// gets a simulated one. An interface whose device cannot be opened gets a NoComPort,
        /// which the runtime replaces once the device is there.
        /// </summary>
        public void InitializeAndSimulateComPorts()
        {
            DisconnectComPorts();
            foreach (CommunicationInterface communicationInterface in Interfaces.Values)
            {
                if (!communicationInterface.IsActive)
                    continue;
                IComPortMfc comPort = communicationInterface.ToComPort(SimulateInterfaces);
                ResultInfo result = comPort != null ? comPort.Connect(communicationInterface) : new ResultInfo(SystemMessageId.ComPortMissing, communicationInterface.DetailName);
                if (!result.CanContinue)
                {
                    MsgMfc.SendResult(this, result);
                    comPort = new NoComPort(communicationInterface);
                }
                comPort.Trace = Trace;
                comPort.Initialize(this);
                ComPorts.Add(comPort);
            }
        }

        public void DisconnectComPorts()
        {
            foreach (IComPortMfc comPort in ComPorts.ToArray())
            {
                try
                {
                    comPort.Disconnect();
                }
                catch (Exception ex)
                {
                    MsgMfc.SendExceptionMessage(this, "DisconnectComPorts", ex);
                }
            }
            ComPorts.Clear();
        }

        /// <summary>
        /// Starts the Modbus bus slave on the configured COM port (RTU) or, without one, on TCP
        /// port 502.
        /// </summary>
        public void StartModbusSlave()
        {
            if (modbusSlave != null)
                modbusSlave.Stop();
            if (string.IsNullOrEmpty(BusSlaveComPort))
                modbusSlave = new ModbusSlaveTCP(ModbusSlaveAddress, 502);
            else
                modbusSlave = new ModbusSlaveRTU(ModbusSlaveAddress, BusSlaveComPort, BusSlaveBaudRate, 8, Parity.None, StopBits.One, 0);
            modbusSlave.Trace = Trace;
            modbusSlave.Start(this);
        }

        partial void OnSendBusSlaveValue(int registerId, PortConnector connector)
        {
            if (modbusSlave != null)
                modbusSlave.SendValue(registerId, connector);
        }

        /// <summary>
        /// The modules get their COM port before the ports are initialized, so a port's first
        /// configuration and value go to the device.
        /// </summary>
        partial void InitializeModules()
        {
            foreach (AnyModulMfc modul in ModulesMfc.Values)
            {
                if (ComPorts.Exists(c => c.ConnectInfo != null && modul.ConnectionObject != null && c.ConnectInfo.ID == modul.ConnectionObject.ID))
                    modul.Initialize();
            }
        }

        partial void StartInterfaces()
        {
            foreach (CommunicationInterface communicationInterface in Interfaces.Values)
            {
                if (communicationInterface.IsActive)
                    communicationInterface.Start();
            }
        }

        partial void StopInterfaces()
        {
            foreach (CommunicationInterface communicationInterface in Interfaces.Values)
                communicationInterface.Stop();
            if (modbusSlave != null)
            {
                modbusSlave.Stop();
                modbusSlave = null;
            }
        }

        partial void DisposeInterfaces()
        {
            DisconnectComPorts();
            foreach (CommunicationInterface communicationInterface in Interfaces.Values)
                communicationInterface.Dispose();
            Interfaces.Clear();
            ModulesMfc.Dispose();
        }

        partial void SetInterfacesSerializeCompatiblity(SerializeVersion version)
        {
            foreach (CommunicationInterface communicationInterface in Interfaces.Values)
                communicationInterface.SetSerializeCompatiblity(version);
            ModulesMfc.SetSerializeCompatiblity(version);
        }

        /// <summary>
        /// The interfaces, then the modules (which refer to their interface by ID).
        /// </summary>
        partial void SerializeInterfaces(SerializeMfc serializer, Stream stream)
        {
            serializer.SerializeCount(stream, (uint)Interfaces.Count);
            foreach (CommunicationInterface communicationInterface in Interfaces.Values)
                serializer.Serialize(stream, communicationInterface);
            serializer.Serialize(stream, ModulesMfc);
        }

        partial void DeSerializeInterfaces(SerializeMfc serializer, Stream stream)
        {
            uint count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                CommunicationInterface communicationInterface = new CommunicationInterface(this);
                serializer.DeSerialize(stream, communicationInterface);
                Interfaces.Add(communicationInterface);
            }
            OnInterfacesLoaded();
            serializer.DeSerialize(stream, ModulesMfc);
        }
    }
}
