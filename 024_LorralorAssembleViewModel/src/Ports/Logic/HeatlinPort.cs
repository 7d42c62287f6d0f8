/*
 * Logic port over a HeatlinPortMfc with a single designer type (id 0, empty name) and a Heatlin
 * control. Converting to another schema version sets the model's serialize compatibility to the
 * target version, and adjusting back sets Version8. Both steps mark features as changed before the
 * base conversion runs. Serialization writes a version byte ahead of the base data and reads back
 * only version 1.
 */
using System;
using System.Linq;

using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Serializer;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using Lorralor.Assemble.Model.Ports.Logic;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    public class HeatlinPort : LogicPortBase, ISerializeMfc
    {
        public HeatlinPort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new Model.Ports.Logic.HeatlinPortMfc(fb, iFBAddress))
        {
        }

        byte _serializeVersion = 0x01;

        public HeatlinPort(Model.Ports.Logic.HeatlinPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }

        private void Init()
        {
            CanUseOnVisualization = true;

            ResourceName = "Heatlin";

            // The only designer type, so ConfigType has one choice.
            AddDesignerType(0, string.Empty);
        }

        public override object GetPortControl()
        {
            return new Heatlin();
        }

        internal override void ConvertTo(SerializeVersion from, SerializeVersion to)
        {
            // The model takes the target version's format before the base conversion.
            PortMfc.SetSerializeCompatiblity(to);

            _featuresChanged = true;

            base.ConvertTo(from, to);
        }

        internal override void AdjustToFrom(SerializeVersion from)
        {
            // Adjusting back always targets Version8, whatever version is given in from.
            PortMfc.SetSerializeCompatiblity(SerializeVersion.Version8);

            _featuresChanged = true;

            base.AdjustToFrom(from);
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
            {
                return;
            }

            // The version byte comes before the base data and is checked first in DeSerialize.
            stream.WriteByte(_serializeVersion);

            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // At end of stream ReadByte's -1 becomes 255 and is rejected.
            byte _deSerVersion = (byte)stream.ReadByte();

            if (_deSerVersion == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
            {
                throw new NotSupportedException(string.Format("Heatlin: SerializeVersion not supported: {0}", _deSerVersion));
            }
        }

    }
}
