/*
 * Wraps an MQTTPortMfc model port of a function block for the designer. Init sets the resource
 * name and display flags, then builds the list of selectable types, and that list depends on the
 * schema's serialize version. When the schema version changes, the two version hooks rebuild the
 * type list and switch the model's serialize compatibility, resetting a plug type that the older
 * format cannot hold. Serialization puts a one-byte version in front of the base port data and
 * reads the data back only when that byte is 1.
 */
using System.IO;
using System.Windows.Controls;
using System.Xml.Linq;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Extensions;
using Lorralor.Core.Common;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
    public class MQTTPort : BasicPortBase, ISerializeMfc
    {
        /// <summary>
        /// Format version written in front of the base data; DeSerialize accepts this value and no
        /// other.
        /// </summary>
        private const byte VERSION = 1;

        //Creating Instance for Function block
        #region Constructors

        public MQTTPort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new MQTTPortMfc(fb, iFBAddress))
        { }

       
        /// <summary>
        /// The function block constructor chains here, so Init runs once, after the base has taken
        /// the model port.
        /// </summary>
        public MQTTPort(MQTTPortMfc mfcPort)
            : base(mfcPort)
        { Init(); }

        #endregion

        private void Init()
        {
            ResourceName = Resources.String("032A");
            HasTypeDependendDisplayImage = false;
            RefreshAtConfigChange = true;

            this.InitDesignerTypes();
        }

        /// <summary>
        /// Clears the list first, so each rerun after a schema change yields one entry per type
        /// instead of adding duplicates. Reads FunctionBlock.Schema, so the port must already
        /// belong to a function block.
        /// </summary>
        private void InitDesignerTypes()
        {
            DesignerTypes.Clear();
            AddDesignerType((byte)MQTTPortTypes.ShellyPro3EM, MQTTPortTypes.ShellyPro3EM.ToString());

            // The two plug types are offered only when the schema is newer than CurrentGrp4MQTT;
            // older schemas list only the other types.
            if (FunctionBlock.Schema.SerializeVersion > SerializeVersion.CurrentGrp4MQTT)  //Since version 5
            {
                AddDesignerType((byte)MQTTPortTypes.ShellyPlusPlug, MQTTPortTypes.ShellyPlusPlug.ToString());
                AddDesignerType((byte)MQTTPortTypes.ShellyPlug, MQTTPortTypes.ShellyPlug.ToString());
            }

            AddDesignerType((byte)MQTTPortTypes.EnergyRadar, MQTTPortTypes.EnergyRadar.ToString());
            AddDesignerType((byte)MQTTPortTypes.SmartMeter, MQTTPortTypes.SmartMeter.ToString());

            AddDesignerType((byte)MQTTPortTypes.Timetable, MQTTPortTypes.Timetable.ToString());
        }

        /// <summary>
        /// Casts the model's ConfigType to the enum and returns its name; a number with no enum
        /// member comes back as its digits, e.g. 42 gives "42".
        /// </summary>
        public override string GetCurrentTypeName()
        {
            MQTTPortMfc mfc = (MQTTPortMfc)PortMfc;
            return ((MQTTPortTypes)mfc.ConfigType).ToString();
        }

        /// <summary>
        /// Builds a resource key from ResourceName and the connector ID and returns its looked-up
        /// value, e.g. ID 3 looks up "FB.Port." + ResourceName + ".3".
        /// </summary>
        public override string GetConnectorLabel(byte iConID)
        {
            return Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(@"FB.Port." + ResourceName + "." + iConID.ToString());
        }

        public override object GetPortControl()
        {
            return new MQTT();
        }

        public override byte GetDefaultConnectorId()
        {
            return 1;
        }

        internal override void OnBeforeVersionCompatibilityChange(SerializeVersion oldV, SerializeVersion newV)
        {
            // Rebuilds the type list before compatibility and the base handler move on, so the
            // selectable types follow the schema version that is now set.
            this.InitDesignerTypes();
            PortMfc.SetSerializeCompatiblity(newV);
            _featuresChanged = true;
            base.OnBeforeVersionCompatibilityChange(oldV, newV);
        }

        internal override void OnAfterVersionCompatibilityChange(SerializeVersion oldV)
        {
            // A ShellyPlug or ShellyPlusPlug setting has no meaning in the older format, so it is reset
            // to type 0 before the type list is rebuilt without the plug entries.
            if ((MQTTPortTypes)((MQTTPortMfc)PortMfc).ConfigType == MQTTPortTypes.ShellyPlug
                || (MQTTPortTypes)((MQTTPortMfc)PortMfc).ConfigType == MQTTPortTypes.ShellyPlusPlug)
            {
                ((MQTTPortMfc)PortMfc).ConfigType = 0;   //If in version < 5 a plug is configured it falls back to type 0
            }
            // Runs after the reset above, so the rebuilt list and the stored type agree;
            // compatibility is then pinned to CurrentGrp4MQTT whatever oldV was.
            this.InitDesignerTypes();
            PortMfc.SetSerializeCompatiblity(SerializeVersion.CurrentGrp4MQTT);
            _featuresChanged = true;
            base.OnAfterVersionCompatibilityChange(oldV);
        }

        #region ISerializeMfc Members

        /// <summary>
        /// Writes nothing at all when the serializer is MFCONLY; otherwise one version byte and
        /// then the base port data, the order DeSerialize expects.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;

            stream.WriteByte(MQTTPort.VERSION);

            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // The version byte is read whatever the MFCONLY setting; at end of stream ReadByte
            // gives -1, which the cast turns into 255, so the default case rejects it.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new System.NotSupportedException("Version is not implemented: " + version.ToString());
            }
        }
        #endregion
    }
}
