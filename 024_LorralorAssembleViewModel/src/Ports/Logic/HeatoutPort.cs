/*
 * Logic port over a HeatoutPortMfc that can be used on a visualization, offers a single designer
 * type with id 0 and an empty name, and shows a Heatout control. Converting to another schema
 * version sets the model's serialize compatibility to the target, and adjusting back sets it to
 * Version8. Both steps mark features as changed before the base conversion runs. Serialization
 * writes a one-byte version ahead of the base data and reads back only version 1.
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
    public class HeatoutPort : LogicPortBase, ISerializeMfc
    {
        /// <summary>
        /// Constructor met de port parameters
        /// </summary>
        public HeatoutPort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new Model.Ports.Logic.HeatoutPortMfc(fb, iFBAddress))
        {
        }

        byte _serializeVersion = 0x01;

        /// <summary>
        /// Constructor met de port parameters
        /// </summary>
        public HeatoutPort(Model.Ports.Logic.HeatoutPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }

        private void Init()
        {
            // Lets this port be placed on a visualization.
            CanUseOnVisualization = true;

            ResourceName = "Heatout";

            //Add types die op de port kunnen worden gemaakt als Designer Types.
            AddDesignerType(0, string.Empty);
        }

        public override object GetPortControl()
        {
            return new Heatout();
        }


        internal override void ConvertTo(SerializeVersion from, SerializeVersion to)
        {
            // The model takes the target version's format before the base conversion runs.
            PortMfc.SetSerializeCompatiblity(to);

            // Marks the port's features as changed after the compatibility switch.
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
            // At end of stream ReadByte's -1 becomes 255 and falls through to the exception.
            byte _deSerVersion = (byte)stream.ReadByte();

            if (_deSerVersion == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
            {
                throw new NotSupportedException(string.Format("Heatout: SerializeVersion not supported: {0}", _deSerVersion));
            }
        }

    }
}
