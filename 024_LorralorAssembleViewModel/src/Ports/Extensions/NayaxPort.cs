/*
 * Adapts a NayaxPortMfc model port, built for a module or a function block, to the designer with
 * one selectable type and the connector count shown. Its version hooks only switch the model's
 * serialize compatibility: to the new version before the change, and to CurrentGrp4Nayax after it.
 * Serialization puts a one-byte version in front of the base port data.
 */
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Extensions;
using Lorralor.Core.Common;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
    public class NayaxPort : BasicPortBase, ITimedGetValue, ISerializeMfc
    {
        private const byte VERSION = 1;

        #region Constructors
        public NayaxPort(ModulBase parent, ushort iMAddress)
            : this(new NayaxPortMfc(parent.ModulMfc, iMAddress))
        { base.InitModul(parent); }

        public NayaxPort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new NayaxPortMfc(fb, iFBAddress))
        { }

       
        /// <summary>
        /// Every constructor ends here; the module constructor also calls InitModul, after Init has
        /// run.
        /// </summary>
        public NayaxPort(NayaxPortMfc mfcPort)
            : base(mfcPort)
        { Init(); }
        #endregion

        private void Init()
        {
            HideConnectorCount = false;
            ResourceName = Resources.String("032E");
            base.AddDesignerType((byte)NayaxPortTypes.Onyx, NayaxPortTypes.Onyx.ToString());
        }

        public override byte GetDefaultConnectorId()
        {
            return 16;
        }

        public override object GetPortControl()
        {
            return new Nayax();
        }

        internal override void OnBeforeVersionCompatibilityChange(SerializeVersion oldV, SerializeVersion newV)
        {
            // Compatibility follows newV before the features flag is set and the base handler
            // runs.
            PortMfc.SetSerializeCompatiblity(newV);

            _featuresChanged = true;
            base.OnBeforeVersionCompatibilityChange(oldV, newV);
        }

        internal override void OnAfterVersionCompatibilityChange(SerializeVersion oldV)
        {
            // Pinned to CurrentGrp4Nayax whatever oldV was.
            PortMfc.SetSerializeCompatiblity(SerializeVersion.CurrentGrp4Nayax);

            _featuresChanged = true;
            base.OnAfterVersionCompatibilityChange(oldV);
        }

        #region ISerializeMfc Members

        /// <summary>
        /// Writes nothing when the serializer is MFCONLY; otherwise the version byte, then the base
        /// port data.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;

            stream.WriteByte(NayaxPort.VERSION);

            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // The version byte is read whatever the MFCONLY setting; at end of stream ReadByte
            // gives -1, which the cast turns into 255, so the default case throws.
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
