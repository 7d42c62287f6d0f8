/*
 * Provides an alarm port with a single input connector, Current, which feeds an AlarmBaseMfc that
 * does the alarm handling. Schema start and stop switch that object's monitoring on and off, and
 * Freigabe and connector value changes are passed on to it inside the port monitor after the base
 * class has handled them. Serialization adds only a version byte to the base data.
 */
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;
using System.IO;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Alarm logic is delegated to _alarmBase, which is built from the Current connector and
    /// released in Dispose.
    /// </summary>
    public class AlarmPortMfc : LogicPortBaseMfc,IAlarmBaseMfc, ISerializeMfc, IDisposable
    {
        #region Data

        protected AlarmBaseMfc _alarmBase;

        public enum Connectors : byte
        {
            Current = 1,
            Freigabe = 2,
        }

        #endregion

        public AlarmPortMfc(Connect.FunctionBlockMfc fb, ushort iFBAddress)
            :
            base(fb, iFBAddress, PortTypes.Alarm)
        {
            Construct();
        }

        public object GetAlarmBase()
        {
            return _alarmBase;
        }

        private void Construct()
        {
            // Connector id 1 matches Connectors.Current; no Freigabe connector is created here.
            Current = new PortConnector((PortBaseMfc)this, (byte)1, true, false, new PortConnectorValues((PortConnectorValueTypes)Common.InputOutputTyp.Port));
            Current.CanChangeLimits = false;
            Current.SignalUnchangedValues = false;
            CanChangeConfig = false;
            ConnectorList.Add(Current);
            // Built last, once Current has its final settings and is in the connector list.
            _alarmBase = new AlarmBaseMfc(Current);
        }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            _alarmBase.StartMonitoring();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            _alarmBase.StopMonitoring();
        }

        #region IDisposable Members

        public override void Dispose()
        {
            _alarmBase.Dispose();
            // Cleared after disposing so ConnectorValueChanged, which checks for null, skips it
            // afterwards.
            _alarmBase = null;
            base.Dispose();
        }

        #endregion

        public override void OnFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                base.OnFreigabeChanged();
                _alarmBase.OnFreigabeChanged();
            }
            finally
            {
                PortMonitorExit();
            }
        }

        ///<summary>
        /// Diese Methode wird aufgerufen, wenn sich der Eingangswert an einem der Ports der FB und an Connectoren der PB ändert
        ///</summary>
        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);                
                if (_alarmBase != null)
                    _alarmBase.ConnectorValueChanged(connector);
            }
            catch (Exception E)
            {
                // Exceptions from the base or alarm handling are reported as messages for this
                // connector and not passed on to the caller.
                MsgMfc.SendCVCException(connector, E);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        #region Serializer

        private byte ser = 1;

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // Version byte 1; DeSerialize rejects any other value with NotSupportedException
            // before reading base data.
            stream.WriteByte(ser);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte bver = (byte)stream.ReadByte();
            if (bver == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
                throw new NotSupportedException("NO VERSION ERROR---------> " + bver.ToString());
        }
        #endregion
    }
}
