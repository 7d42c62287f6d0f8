/*
 * Wraps a MixingPort2Mfc model in a logic port view model with one unnamed designer type, a fixed
 * default connector id and a Mixing2 control. Saved data is one version byte followed by the base
 * class data, and loading throws unless that byte is 1. The __n1627180e598ee80cee44b2e9 overrides
 * push a serialize compatibility version into the model and set _featuresChanged before calling
 * the base.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    public class MixingPort2 : LogicPortBase, ISerializeMfc
    {
        /// <summary>
        /// This must stay equal to the value DeSerialize checks, which is 1. Otherwise data written
        /// by Serialize cannot be read back.
        /// </summary>
        private byte serializeVersion = 1;

        public MixingPort2(FunctionBlockRss fb, ushort iFBAddress)
          : base(new MixingPort2Mfc((FunctionBlockMfc) fb, iFBAddress))
        {
        }

        public MixingPort2(MixingPort2Mfc mfcPort)
          : base(mfcPort)
        {
          this.InitializePort();
        }

        private void InitializePort()
        {
            this.ResourceName = j.eq(-1740082267);
            this.HasTypeDependendDisplayImage = false;
            this.DesignerTypes.Clear();
            // After the clear, exactly one designer type remains: id 0 with an empty name.
            this.AddDesignerType((byte) 0, string.Empty);
        }

        public override byte GetDefaultConnectorId()
        {
            return 21;
        }

        public override object GetPortControl()
        {
            return (UserControl) new Mixing2();
        }

        internal override void __n1627180e598ee80cee44b2e9(
          SerializeVersion FromVersion,
          SerializeVersion ToVersion)
        {
            // The target version is stored in the model first, so it is already set when the base
            // override runs.
            this.PortMfc.SetSerializeCompatiblity(ToVersion);
            this._featuresChanged = true;
            base.__n1627180e598ee80cee44b2e9(FromVersion, ToVersion);
        }

        internal override void __n1627180e598ee80cee44b2e9(SerializeVersion FromVersion)
        {
            // The single-argument form always pins compatibility to Version2, whatever FromVersion
            // is.
            this.PortMfc.SetSerializeCompatiblity(SerializeVersion.Version2);
            this._featuresChanged = true;
            base.__n1627180e598ee80cee44b2e9(FromVersion);
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // In MFC-only mode the stream gets nothing from this port, not even the version byte.
            if (serializer.MFCONLY)
                return;
            stream.WriteByte(this.serializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // An end-of-stream -1 becomes 255 after the cast and falls into the throw, with 255
            // appended to the message.
            byte num = (byte) stream.ReadByte();
            if (num == (byte) 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
            {
                throw new NotSupportedException(j.eq(-1740082322) + num.ToString());
            }
        }
    }
}
