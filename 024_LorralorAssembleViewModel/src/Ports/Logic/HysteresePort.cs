/*
 * Logic port over a HysteresePortMfc that sets its resource name, returns a Hysterese control and
 * wraps base serialization in a one-byte version header. It adds no designer types and keeps the
 * base schema conversion.
 */
using System;

using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Serializer;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    public class HysteresePort : LogicPortBase, ISerializeMfc
    {
        public HysteresePort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new Model.Ports.Logic.HysteresePortMfc(fb,iFBAddress))
        {
        }

        byte _serializeVersion = 0x01;

        public HysteresePort(Model.Ports.Logic.HysteresePortMfc mfcPort)
            : base(mfcPort)
        {
            // Init only sets the resource name.
            Init();
        }


        private void Init()
        {
            ResourceName = "Hysterese";
        }


        public override object GetPortControl()
        {
            // Each call returns a new control instance.
            return new Hysterese();
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
            {
                // In MFC-only mode nothing is written, not even the version byte.
                return;
            }

            // Version byte first, then the base data.
            stream.WriteByte(_serializeVersion);

            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // At end of stream ReadByte's -1 becomes 255, which hits the exception.
            byte _deSerVersion = (byte)stream.ReadByte();

            if (_deSerVersion == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
            {
                throw new NotSupportedException(string.Format("Hysteresis: SerializeVersion not supported: {0}",_deSerVersion));
            }
        }
    }
}
