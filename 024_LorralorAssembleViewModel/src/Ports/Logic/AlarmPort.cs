/*
 * Alarm logic port view-model over an AlarmPortMfc: it sets its resource key, hands out an Alarm
 * control and wraps the base serialization in a one-byte version header.
 */
using System.Windows.Controls;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;
using System.IO;
using System;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    public class AlarmPort : LogicPortBase, ISerializeMfc
    {
        #region Konstruktoren

        public AlarmPort(Connect.FunctionBlockRss fb, ushort iFBAddress)
            : base(new AlarmPortMfc(fb, iFBAddress))
        {
        }

        public AlarmPort(AlarmPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }

        #endregion Konstruktoren

        #region Methoden
        private void Init()
        {
            // Key prefix under which this port type's resource strings are looked up.
            ResourceName = "Alarm.Logic";
        }
        #region Visio-PropertyConnector

        public override object GetPortControl()
        {
            // A fresh control is created on every call.
            return new Alarm();
        }
        #endregion
        byte SerializationVersion = 1;

        public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            // DeSerialize does not check MFCONLY, so it must only read streams that were written
            // without that flag.
            if (serializer.MFCONLY)
            {
                return;
            }

            stream.WriteByte(SerializationVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            // End of stream yields -1, which the cast makes 255; that lands in the default case
            // and throws.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("Alarm don't support this version: " + version.ToString());
            }
        }
        #endregion Methoden
    }
}
