using System;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// Connector IDs of the SMI motor port; each command connector is one motor action.
    /// </summary>
    public static class VLConnectorId_SmiPort
    {
        public const byte ActBw = 11, ActFw = 12, Steps2Move = 13, Movefrom = 14, Moveto = 15, MoveToTeach = 16, MoveToSoll = 17,
            RotationTeachLeft = 18, Cycle = 19, RotationTo = 20, RotationTeachRight = 21,
            OutPosition = 22, OutRotation = 23, OutZyklus = 24, OutStatus = 25, IOPosition1 = 26, IOPosition2 = 27;
    }

    /// <summary>
    /// An SMI motor (address MAddress on an SMI module): a change of a command connector is sent
    /// to the motor as its action at once; the driver reports position, rotation, cycle and
    /// status, and Current is on while the motor runs. IOPosition1/2 keep the taught positions.
    /// </summary>
    public class SmiPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        private const byte serVersion = 1;
        private readonly PortConnector[] _commands;

        public PortConnector PSteps2Move, OutPosition, OutRotation, OutZyklus, OutStatus, IOPosition1, IOPosition2;

        public SmiPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.Smi)
        {
            _commands = InitSmiPortMfc();
        }

        public SmiPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Smi)
        {
            _commands = InitSmiPortMfc();
        }

        private PortConnector[] InitSmiPortMfc()
        {
            GetValueInterval = 1000;
            Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Boolean);
            ConnectorList.Add(Current);
            PortConnector[] commands = new PortConnector[11];
            for (int i = 0; i < commands.Length; i++)
            {
                commands[i] = new PortConnector(this, (byte)(VLConnectorId_SmiPort.ActBw + i), true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, int.MinValue, int.MaxValue));
                ConnectorList.Add(commands[i]);
            }
            PSteps2Move = commands[VLConnectorId_SmiPort.Steps2Move - VLConnectorId_SmiPort.ActBw];
            PSteps2Move.Send2Flash = true;
            OutPosition = Output(VLConnectorId_SmiPort.OutPosition);
            OutRotation = Output(VLConnectorId_SmiPort.OutRotation);
            OutZyklus = Output(VLConnectorId_SmiPort.OutZyklus);
            OutStatus = Output(VLConnectorId_SmiPort.OutStatus);
            IOPosition1 = Output(VLConnectorId_SmiPort.IOPosition1);
            IOPosition1.Send2Flash = true;
            IOPosition2 = Output(VLConnectorId_SmiPort.IOPosition2);
            IOPosition2.Send2Flash = true;
            return commands;
        }

        private PortConnector Output(byte conId)
        {
            PortConnector connector = new PortConnector(this, conId, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, int.MinValue, int.MaxValue));
            ConnectorList.Add(connector);
            return connector;
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector.IsInput && connector != PSteps2Move && FreigabeEuI)
                    SetPortValue(connector);
            }
            catch (Exception ex)
            {
                MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void Dispose()
        {
            DisposeConnectors(_commands);
            DisposeConnectors(new[] { OutPosition, OutRotation, OutZyklus, OutStatus, IOPosition1, IOPosition2 });
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("SmiPortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
