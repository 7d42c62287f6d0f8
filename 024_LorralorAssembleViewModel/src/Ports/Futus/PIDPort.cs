/*
 * Wraps a PIDPortMfc model in a logic port view model with one unnamed designer type, a fixed
 * default connector id and a PID control. Saving writes a version byte ahead of the base data
 * unless the serializer is MFC-only, and loading accepts only version 1.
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
    public class PIDPort : LogicPortBase, ISerializeMfc
    {
        private byte serializeVersion = 1;

        public PIDPort(FunctionBlockRss fb, ushort iFBAddress)
          : base(new PIDPortMfc((FunctionBlockMfc) fb, iFBAddress))
        {
        }

        public PIDPort(PIDPortMfc mfcPort)
          : base(mfcPort)
        {
          this.InitializePort();
        }

        private void InitializePort()
        {
            this.ResourceName = j.eq(-1740082440);
            this.HasTypeDependendDisplayImage = false;
            this.DesignerTypes.Clear();
            // Clearing and then adding leaves exactly one designer type: id 0 with an empty name.
            this.AddDesignerType((byte) 0, string.Empty);
        }

        public override object GetPortControl()
        {
            return (UserControl) new PID();
        }

        public override byte GetDefaultConnectorId()
        {
            return 15;
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // In MFC-only mode nothing is written, not even the version byte.
            if (serializer.MFCONLY)
                return;
            // This byte must match the value DeSerialize accepts; both are 1.
            stream.WriteByte(this.serializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // End of stream yields -1, which is read as 255 and throws NotSupportedException.
            byte num = (byte) stream.ReadByte();
            if (num == (byte) 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
            {
                throw new NotSupportedException(j.eq(-1740082482) + num.ToString());
            }
        }
    }
}
