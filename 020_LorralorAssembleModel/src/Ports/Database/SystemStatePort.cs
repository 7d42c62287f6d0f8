/*
 * Reduces seven status inputs to one status code for a database port. SystemStatePortData holds
 * that code as an int and serializes it after a version byte. SystemStatePortMfc zeroes all inputs
 * on initialization. On each input change it picks the highest-priority active input, stores its
 * code in data and mirrors it to Current, whose range 0 to 7 matches the eight possible codes.
 * Every change, including a change of Current, then goes to the base handler, but a change of
 * Current skips the recalculation.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Database
{
    public class SystemStatePortData : ISerializeMfc
    {


        int customStatus;

        public int CustomStatus
        {
            get
            {
                return customStatus;
            }
            set
            {
                customStatus = value;
            }
        }

        byte version = 1;

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // The stream layout is the version byte followed by the SerializeInt bytes of
            // CustomStatus.
            stream.WriteByte(version);
            stream.Write(serializer.SerializeInt(CustomStatus));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // At end of stream ReadByte gives -1, which casts to 255, so a truncated stream also
            // lands in the exception branch.
            byte ver = (byte)stream.ReadByte();
            if (ver == 1)
            {
                CustomStatus = serializer.DeSerializeInt(stream);
            }
            else
                throw new NotSupportedException(ck.yj(-1314687883) + ver.ToString());
        }
    }

    public class SystemStatePortMfc : DatabasePortBaseMfc, ISerializeMfc
    {
        byte version = 1;

        public SystemStatePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.SystemState)
        {
            // Current's limits of 0 to 7 cover exactly the codes ConnectorValueChanged can
            // produce.
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Long, 0, 0, 7));
            maintenanceConnector = new PortConnector(this, (byte)Connectors.Maintenance, true, false, PortConnectorValueTypes.Output);
            warningConnector = new PortConnector(this, (byte)Connectors.Warning, true, false, PortConnectorValueTypes.Output);
            errorConnector = new PortConnector(this, (byte)Connectors.Error, true, false, PortConnectorValueTypes.Output);
            user1Connector = new PortConnector(this, (byte)Connectors.User1, true, false, PortConnectorValueTypes.Output);
            user2Connector = new PortConnector(this, (byte)Connectors.User2, true, false, PortConnectorValueTypes.Output);
            user3Connector = new PortConnector(this, (byte)Connectors.User3, true, false, PortConnectorValueTypes.Output);
            user4Connector = new PortConnector(this, (byte)Connectors.User4, true, false, PortConnectorValueTypes.Output);
            ConnectorList.Add(maintenanceConnector);
            ConnectorList.Add(warningConnector);
            ConnectorList.Add(errorConnector);
            ConnectorList.Add(user1Connector);
            ConnectorList.Add(user2Connector);
            ConnectorList.Add(user3Connector);
            ConnectorList.Add(user4Connector);
        }

        SystemStatePortData data = new SystemStatePortData();
        protected override ISerializeMfc DataObject
        {
            get
            {
                return data;
            }
        }

        protected override Communication.ConfigProperties ConfigProperty
        {
            get
            {
                return Communication.ConfigProperties.SystemStateData;
            }
        }

        PortConnector maintenanceConnector;
        PortConnector warningConnector;
        PortConnector errorConnector;
        PortConnector user1Connector;
        PortConnector user2Connector;
        PortConnector user3Connector;
        PortConnector user4Connector;

        public enum Connectors : byte
        {
            Current = 1,
            Maintenance = 13,
            Warning = 14,
            Error = 15,
            User1 = 16,
            User2 = 17,
            User3 = 18,
            User4 = 19
        }

        public override void OnInitializePort()
        {
            base.OnInitializePort();

            // All seven inputs are set to 0 after base initialization, so the first evaluation
            // yields status 0.
            maintenanceConnector.Value = 0d;
            warningConnector.Value = 0d;
            errorConnector.Value = 0d;
            user1Connector.Value = 0d;
            user2Connector.Value = 0d;
            user3Connector.Value = 0d;
            user4Connector.Value = 0d;
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                // Inputs are checked from User4 down to Maintenance, and the first one whose
                // HasValueGT0 is true wins, so the user inputs (codes 4 to 7) outrank Error. For
                // example, Warning and User1 both active give 4, not 2. Maintenance alone gives 1,
                // and no active input gives 0.
                if (connector != Current)
                {
                    //0 = Kein Fehler, 1 = Wartung, 2 = Störung, 3 = Fehler
                    if (user4Connector.Value.HasValueGT0)
                        data.CustomStatus = 7;
                    else if (user3Connector.Value.HasValueGT0)
                        data.CustomStatus = 6;
                    else if (user2Connector.Value.HasValueGT0)
                        data.CustomStatus = 5;
                    else if (user1Connector.Value.HasValueGT0)
                        data.CustomStatus = 4;
                    else if (errorConnector.Value.HasValueGT0)
                        data.CustomStatus = 3;
                    else if (warningConnector.Value.HasValueGT0)
                        data.CustomStatus = 2;
                    else if (maintenanceConnector.Value.HasValueGT0)
                        data.CustomStatus = 1;
                    else
                    {
                        data.CustomStatus = 0;
                    }
                    if (Trace)
                    {
                        LogMfc.Debug(ck.yj(-1314687952) + data.CustomStatus.ToString());
                    }

                    // Current is set only after data is updated, so the trace, the record and
                    // Current all carry the same code.
                    Current.Value = (double)data.CustomStatus;
                }
                // Unlike the energy port, this calls the base handler on every change, including
                // changes of Current.
                base.ConnectorValueChanged(connector);
            }
            catch (Exception ex)
            {
                // An exception is reported against the triggering connector and not rethrown. The
                // monitor is released in the finally block either way.
                MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void Dispose()
        {
            // Releases the seven inputs created in the constructor before the base class is
            // disposed.
            DisposeConnector(ref maintenanceConnector);
            DisposeConnector(ref warningConnector);
            DisposeConnector(ref errorConnector);
            DisposeConnector(ref user1Connector);
            DisposeConnector(ref user2Connector);
            DisposeConnector(ref user3Connector);
            DisposeConnector(ref user4Connector);
            base.Dispose();
        }

        /// <summary>
        /// Writes an outer version byte ahead of the base class output. DeSerialize consumes it
        /// before delegating.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(version);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte ver = (byte)stream.ReadByte();
            if (ver == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
                throw new NotSupportedException(ck.yj(-1314687528) + ver.ToString());
        }
    }
}
