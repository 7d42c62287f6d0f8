/*
 * Wraps a PriorityPortMfc model in a logic port view model with an empty designer type list, a
 * fixed default connector id and a Priority control. Its stream format is one version byte,
 * currently 1, followed by the base class data; in MFC-only mode this port writes nothing.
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
    public class PriorityPort : LogicPortBase, ISerializeMfc
    {
        private byte serializeVersion = 1;

        public PriorityPort(FunctionBlockRss fb, ushort iFBAddress)
          : base(new PriorityPortMfc((FunctionBlockMfc) fb, iFBAddress))
        {
        }

        public PriorityPort(PriorityPortMfc mfcPort)
          : base(mfcPort)
        {
          this.InitializePort();
        }

        private void InitializePort()
        {
            this.ResourceName = j.eq(-1740082684);
            this.HasTypeDependendDisplayImage = false;
            // No designer type is added back after the clear, so the list stays empty.
            this.DesignerTypes.Clear();
        }

        public override byte GetDefaultConnectorId()
        {
            return 48;
        }

        public override object GetPortControl()
        {
            // A new control instance is built on every call.
            return (UserControl) new Lorralor.Assemble.ViewModel.Ports.Controls.Logic.Priority();
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // Returning here skips the version byte as well as the base data.
            if (serializer.MFCONLY)
                return;
            stream.WriteByte(this.serializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte num = (byte) stream.ReadByte();
            // Any byte other than 1 raises NotSupportedException with that value appended,
            // including 255, which comes from an end-of-stream -1.
            if (num == (byte) 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
            {
                throw new NotSupportedException(j.eq(-1740082659) + num.ToString());
            }
        }
    }
}
