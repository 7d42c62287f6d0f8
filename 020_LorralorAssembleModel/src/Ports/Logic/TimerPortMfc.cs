/*
 * Wraps a TimerBaseMfc around a boolean Current output and a boolean Input. The port owns the two
 * connectors and does no timing itself: start, stop, value changes, enable changes, computation,
 * resets and serialize compatibility are forwarded to the timer, most of them after the base class
 * has handled them. Enable checks (FreigabeEuI, FreigabeExt, FreigabeInt) gate computation and
 * connector triggering. Serialization writes a version byte and then the base data.
 */
#region Using directives


using System;
using System.IO;

using vmchl = Lorralor.Assemble.Model;
using vmch = Lorralor.Assemble.Model.Communication;
using vmcc = Lorralor.Assemble.Model.Common;
using vmcv = Lorralor.Assemble.Model.Connect;
using vmse = Lorralor.Assemble.Model.Serializer;

using Connector = Lorralor.Assemble.Model.Connect.PortConnector;
using ConnectorValueTypes = Lorralor.Assemble.Model.Connect.PortConnectorValueTypes;
using DoubleN = Lorralor.Assemble.Model.Common.DoubleN;
using FunctionBlock = Lorralor.Assemble.Model.Connect.FunctionBlockMfc;
#endregion //Using directives



namespace Lorralor.Assemble.Model.Ports.Logic
{
    public class TimerPortMfc : LogicPortBaseMfc, ITimedGetValue, vmse::ISerializeMfc
    {
        /// <summary>
        /// Holds the timing logic and receives Current and Input at construction; Dispose sets it
        /// to null.
        /// </summary>
        Lorralor.Assemble.Model.Ports.TimerBaseMfc timer;
        public vmcv::PortConnector Input;
        private const byte vmts_VERSION = 0x01;
      
        #region enum connectors
        /// <summary>
        /// Connector IDs. Only Current and Input are created in this class, and ResetValues
        /// compares against Laufzeit.
        /// </summary>
        public enum Connectors : byte
        {
            Current = 0x01,
            Freigabe = 0x02,

            Input = 0x0B,
            OnTimeMax = 0x0C,
            OnTimeMin = 0x0D,
            OffTimeMax = 0x0E,
            OffTimeMin = 0x0F,
            Nachlaufzeit = 0x10,
            Verzoegerung = 0x11,
            Laufzeit = 0x12,
            Reset = 0x13
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the Timer Port class.
        /// </summary>
        public TimerPortMfc(FunctionBlock fb, UInt16 iFBAddress)
            : base(fb, iFBAddress, PortTypes.Timer)
        {
            Current = new Connector(this, (byte)Connectors.Current, false, true, ConnectorValueTypes.Boolean);
            Current.AlternateValueTypes = new Connect.PortConnectorValueTypes[] { ConnectorValueTypes.Boolean, ConnectorValueTypes.Number };
            Current.CanChangeLimits = false;
            Current.CanChangeValueType = false;

            Input = new Connector(this, (byte)Connectors.Input, true, false, ConnectorValueTypes.Boolean);
            // Input starts at its minimum value.
            Input.Value = (DoubleN)Input.Min;
            Input.AlternateValueTypes = new Connect.PortConnectorValueTypes[] { ConnectorValueTypes.Boolean, ConnectorValueTypes.Number };
            Input.CanChangeLimits = false;
            Input.CanChangeValueType = false;
            
            // Created after both connectors exist, since it is given them.
            timer = new TimerBaseMfc(Current, Input);
            
        }

        #region StartStopEvents
        /// <summary>
        /// Schema started
        /// </summary>
        public override void SchemaStarted()
        {
            base.SchemaStarted();
            timer.SchemaStarted();

        }

        /// <summary>
        /// Schema stopping
        /// </summary>
        public override void SchemaStopping()
        {
            base.SchemaStopping();
            timer.SchemaStopping();
        }
        #endregion StartStopEvents

        #region dispose
        public override void Dispose()
        {
            timer.Dispose();
            timer = null;

            DisposeConnector(ref Input);
            base.Dispose();
        }
        #endregion

        #region ports
        /// <summary>
        /// connectors value will be triggered
        /// </summary>
        /// 
        public override void TriggerConnectorChanged()
        {
            // Connectors are re-triggered only while both enable flags are set and the timer is
            // not in its delayed start.
            if (FreigabeExt && FreigabeInt && !timer.IsDelayedStart)
            {
                for (int i = 0; i < this.ConnectorList.Count; i++)
                {
                    this.ConnectorList.Get(i).Connector.TriggerConnectorChanged();
                }
            }
        }

        /// <summary>
        /// The connection list for a source connector has changed
        /// </summary>
        /// <param name="connector">The source connector</param>
        /// 
        public override void SourceConnectionListChanged(vmcv::PortConnector connector)
        {
            base.SourceConnectionListChanged(connector);

        }


        /// <summary>
        /// The connection list for a sink connector has changed
        /// </summary>
        /// <param name="connector">The source connector</param>
        /// 
        public override void SinkConnectionListChanged(vmcv::PortConnector connector)
        {
            base.SourceConnectionListChanged(connector);
        }

        #endregion ports


        #region mehtodes
        /// <summary>
        /// Loads the port properties
        /// </summary>
        /// 
        public override void ResetValues(bool complete)
        {
            // A complete reset goes to the base class. A partial one, while FreigabeExt is set,
            // sets every dynamic connector to MinNeg except Laufzeit, which keeps its value. The
            // timer is reset in both cases.
            if (complete)
            {
                base.ResetValues(complete);
            }
            else
            {
                if (base.Trace)
                {
                    vmch::MsgMfc.SendMessage(this, vmcc.SystemMessageId.ResetOutput);
                }
                if (base.FreigabeExt)
                {
                    for (int i = 0; i < base.ConnectorList.Count; i++)
                    {
                        vmcv::PortConnectorEntry entry = base.ConnectorList.Get(i);
                        if (entry.Connector.IsDynamicValue && entry.Connector.ConID != (byte)Connectors.Laufzeit)
                        {
                            entry.Connector.Value = (DoubleN)vmcc.NullReasons.MinNeg;
                        }
                    }
                }
            }
            this.timer.ResetValues(complete);        
        }

        /// <summary>
        /// The connectors value will be get     
        /// </summary>
        public override bool GetPortValue()
        {
            // When the port is not enabled, no value is fetched and false is returned; otherwise
            // the timer updates Laufzeit.
            if (!this.FreigabeEuI)
            {
                return false;
            }
            timer.GetLaufzeit();

            return true;

        }
        /// <summary>
        /// This method is called when a conmnector has changed
        /// </summary>
        /// <param name="connector">The conector</param>
        /// 
        public override void ConnectorValueChanged(Connector connector)
        {
            this.PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                // Base processing runs first, then the timer sees the change; exceptions are
                // reported for the connector.
                this.timer.ConnectorValueChanged(connector);
            }
            catch (Exception exception)
            {
                vmch::MsgMfc.SendCVCException(connector, exception);
            }
            finally
            {
                this.PortMonitorExit();
            }
        }

        public override void OnFreigabeChanged()
        {
            this.PortMonitorEnter();
            try
            {
                base.OnFreigabeChanged();
                // The timer reacts to enable changes under the same port monitor as value changes.
                timer.OnFreigabeChanged();
            }
            finally
            {
                this.PortMonitorExit();
            }
        
        }

        /// <summary>
        /// Computes the result after freigabe
        /// </summary>
        public override void ComputeResult()
        {
            // No computation takes place while the port is not enabled.
            if (!FreigabeEuI)
            {
                return;
            }
            timer.ComputeResult();
        }
        #endregion mehtodes


        #region serialize versioning
        public override void SetSerializeCompatiblity(vmcv::SerializeVersion version)
        {
            // The timer is adjusted before the base class.
            this.timer.SetSerializeCompatiblity(version);
            base.SetSerializeCompatiblity(version);
        }

        #endregion

        #region serialize
        public void Serialize(vmse::SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(vmts_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(vmse::SerializeMfc serializer, Stream stream)
        {
            byte version;
            version = (byte)stream.ReadByte();
            // Only version 0x01 is accepted. Any other byte, including 0xFF from ReadByte at the
            // end of the stream, throws NotSupportedException.
            if (version == vmts_VERSION)
            {
                base.DeSerialize(serializer, stream);
            }
            else
            {
                throw new NotSupportedException("TimerPortMfc::DeSerialize: Versionsnummer=0x" + version.ToString());
            }
        }
        #endregion
    }
}
