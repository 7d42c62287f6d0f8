/*
 * Logic port over a HeatingPortMfc that offers the single designer type KURVE, names its current
 * type from ConfigType as a HeatingPortTypes value, and shows a Heating control. Converting to
 * another schema version sets the model's serialize compatibility to the target, and adjusting
 * back sets it to Version8. Both steps mark features as changed before the base conversion runs.
 * Serialization writes a version byte ahead of the base data and reads back only version 1.
 */
using System;
using System.Linq;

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
    public class HeatingPort : LogicPortBase, ISerializeMfc
    {

        public HeatingPort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new Model.Ports.Logic.HeatingPortMfc(fb, iFBAddress))
        {
        }

        byte _serializeVersion = 0x01;

        public HeatingPort(Model.Ports.Logic.HeatingPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }

        private void Init()
        {
            CanUseOnVisualization = true;

            ResourceName = "Heating";

            AddDesignerType((byte)HeatingPortTypes.KURVE, HeatingPortTypes.KURVE.ToString());
        }

        public override string GetCurrentTypeName()
        {
            // A ConfigType with no named HeatingPortTypes value formats as its number.
            return ((HeatingPortTypes)PortMfc.ConfigType).ToString();
        }

        public override object GetPortControl()
        {
            return new Heating();
        }


        internal override void ConvertTo(SerializeVersion from, SerializeVersion to)
        {
            // The model is switched to the target version's format before the base conversion
            // runs.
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

            // Version byte first; DeSerialize reads it back before the base data.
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
                throw new NotSupportedException(string.Format("Heating: SerializeVersion not supported: {0}", _deSerVersion));
            }
        }
  
    }
}
