/*
 * Wraps a LichtPortMfc model in a logic port view model. It gives the port a resource name, an
 * empty designer type list, a fixed default connector id and a Licht control. Saved data is one
 * version byte followed by the base class data, and loading accepts only that version. The two
 * __nae6b0396b85568d2831d8dcc overrides set the model's serialize compatibility and mark features
 * as changed before handing on to the base class.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    public class LichtPort : LogicPortBase, ISerializeMfc
    {
        /// <summary>
        /// This is the only version written, and DeSerialize accepts only 1. Raising this value
        /// without accepting it there makes the port's own saved data unreadable.
        /// </summary>
        private byte serializeVersion = 1;

        public LichtPort(FunctionBlockRss fb, ushort iFBAddress)
          : base(new LichtPortMfc((FunctionBlockMfc) fb, iFBAddress))
        {
        }

        public LichtPort(LichtPortMfc mfcPort)
          : base(mfcPort)
        {
          this.InitializePort();
        }

        private void InitializePort()
        {
            this.ResourceName = j.eq(-1740084194);
            this.HasTypeDependendDisplayImage = false;
            // Clear leaves the designer type list empty, and no AddDesignerType call follows it.
            this.DesignerTypes.Clear();
        }

        public override byte GetDefaultConnectorId()
        {
            return 15;
        }

        public override object GetPortControl()
        {
            return (UserControl) new Lorralor.Assemble.ViewModel.Ports.Controls.Logic.Licht();
        }

        internal override void __nae6b0396b85568d2831d8dcc(
          SerializeVersion FromVersion,
          SerializeVersion ToVersion)
        {
            // The caller's target version goes to the model before the base override runs.
            this.PortMfc.SetSerializeCompatiblity(ToVersion);
            this._featuresChanged = true;
            base.__nae6b0396b85568d2831d8dcc(FromVersion, ToVersion);
        }

        internal override void __nae6b0396b85568d2831d8dcc(SerializeVersion FromVersion)
        {
            // Without a target version, compatibility is pinned to Version5119 whatever
            // FromVersion is.
            this.PortMfc.SetSerializeCompatiblity(SerializeVersion.Version5119);
            this._featuresChanged = true;
            base.__nae6b0396b85568d2831d8dcc(FromVersion);
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // In MFC-only mode the method returns before the version byte, so this port writes
            // nothing at all.
            if (serializer.MFCONLY)
                return;
            stream.WriteByte(this.serializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at end of stream, and the cast turns that into 255. An empty
            // stream therefore ends in NotSupportedException instead of a base read.
            byte num = (byte) stream.ReadByte();
            if (num == (byte) 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
            {
                throw new NotSupportedException(j.eq(-1740082188) + num.ToString());
            }
        }
    }
}
