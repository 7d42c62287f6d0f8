/*
 * Awattar logic port view-model over an AwattarPortMfc with one unnamed designer type. It labels
 * connectors from 32 upward with a repeating index and reports 11 as the default connector. On a
 * serialization upgrade it sets the model's compatibility and flags changed features before the
 * base upgrade runs. Serialization wraps the base data in a version byte.
 */
using System.Windows.Controls;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Ports;
using System.IO;
using System;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    public class AwattarPort : LogicPortBase, ITimedGetValue, ISerializeMfc
    {
        #region IPortControl

        /// <summary>
        /// Chains to the model constructor so Init also runs for newly created ports.
        /// </summary>
        public AwattarPort(Connect.FunctionBlockRss fb, ushort iFBAddress)
            : this(new AwattarPortMfc(fb, iFBAddress))
        {
        }
        #endregion IPortControl
        #region MFC-Properties
        byte SerializationVersion = 1;
        #endregion MFC-Properties

        #region Konstruktoren

        public AwattarPort(AwattarPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }

        #endregion Konstruktoren

        #region Methoden

        private void Init()
        {
            ResourceName = "Awattar.Logic";
            // Cleared first so that type 0 is the only designer type, whatever the base
            // registered.
            DesignerTypes.Clear();
            AddDesignerType(0, string.Empty);
        }
        #region Visio-PropertyConnector

        public override object GetPortControl()
        {
            return new Awattar();
        }
        #endregion
        public override string GetConnectorLabel(byte iConID)
        {
            // Every id from 32 up shares the label of connector 32 and adds "L:" with a two-digit
            // index of (id - 32) mod 24; id 32 gives L:00 and id 57 gives L:01.
            if (iConID >= 32)
            {
                var baseString = Globals.GetResourceValue("connector.label." + ResourceName + ".ph" + ((byte)32).ToString().ToString());
                var today = (iConID - 32) % 24;
                var dayString = today.ToString("D2");
                return baseString + "L:" + dayString;
            }
            return base.GetConnectorLabel(iConID);
        }
        public override byte GetDefaultConnectorId()
        {
            return 11;
        }
        internal override void UpdateSerializationVersion(SerializeVersion oldVersion, SerializeVersion newVersion)
        {
            // The model's compatibility follows the target version, and _featuresChanged is set
            // before the base upgrade runs.
            PortMfc.SetSerializeCompatiblity(newVersion);
            _featuresChanged = true;
            base.UpdateSerializationVersion(oldVersion, newVersion);
        }

        internal override void UpdateSerializationVersion(SerializeVersion oldVersion)
        {
            // Without a target version the model is set to Version_VL_10.
            PortMfc.SetSerializeCompatiblity(SerializeVersion.Version_VL_10);
            _featuresChanged = true;
            base.UpdateSerializationVersion(oldVersion);
        }

        #endregion Methoden

        public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
            {
                return;
            }

            stream.WriteByte(SerializationVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            // A missing byte reads as 255 and is rejected like any version other than 1.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("AwattarPort don't support this version: " + version.ToString());
            }
        }
    }
}
