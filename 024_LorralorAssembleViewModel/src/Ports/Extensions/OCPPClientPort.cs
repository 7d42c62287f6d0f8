/*
 * Adapts an OCPPClientPortMfc model port of a function block to the designer. It offers three
 * fixed types and names the current type from the model's ConfigType. Connector labels come from
 * resource keys built from ResourceName and the connector ID. It overrides no
 * version-compatibility hook. Serialization puts a one-byte version in front of the base data, and
 * DeSerialize requires that byte to be 1.
 */
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Extensions;
using Lorralor.Core.Common;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
    public class OCPPClientPort : BasicPortBase, ISerializeMfc
    {
        private const byte VERSION = 1;

        //Creating Instance for Function block
        #region Constructors

        public OCPPClientPort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new OCPPClientPortMfc(fb, iFBAddress))
        { }

       
        /// <summary>
        /// The function block constructor chains here, so Init runs once, after the base has taken
        /// the model port.
        /// </summary>
        public OCPPClientPort(OCPPClientPortMfc mfcPort)
            : base(mfcPort)
        { Init(); }

        #endregion

        private void Init()
        {
            ResourceName = Resources.String("0329");
            HasTypeDependendDisplayImage = false;
            RefreshAtConfigChange = true;

            AddDesignerType((byte)OCPPClientPortTypes.OhnePhasen, OCPPClientPortTypes.OhnePhasen.ToString());
            AddDesignerType((byte)OCPPClientPortTypes.Mit3Phasen, OCPPClientPortTypes.Mit3Phasen.ToString());
            AddDesignerType((byte)OCPPClientPortTypes.MeterValues, OCPPClientPortTypes.MeterValues.ToString());
        }

        public override string GetCurrentTypeName()
        {
            // A ConfigType with no enum member is returned as its number in text form.
            return ((OCPPClientPortTypes)((OCPPClientPortMfc)PortMfc).ConfigType).ToString();
        }

        public override string GetConnectorLabel(byte iConID)
        {
            // For example, ID 2 looks up "FB.Port." + ResourceName + ".2".
            return Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(@"FB.Port." + ResourceName + "." + iConID.ToString());
        }

        public override object GetPortControl()
        {
            return new OCPPClient();
        }

        public override byte GetDefaultConnectorId()
        {
            return 13;
        }

        #region ISerializeMfc Members

        /// <summary>
        /// Writes nothing under MFCONLY; otherwise the version byte, then the base port data.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;

            stream.WriteByte(OCPPClientPort.VERSION);

            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // At end of stream ReadByte gives -1, which the cast turns into 255, so the default
            // case throws.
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
