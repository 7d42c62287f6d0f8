/*
 * Logic port over a KwhPortMfc that also implements ITimedGetValue. Its designer types depend on
 * the schema: Kwh and Pwm from Version10, otherwise a single type with id 0 and an empty name.
 * Each new sink connection on the model's Impulse gets its ModeProp.EmptyValue set to null.
 * Converting rebuilds the types and sets the model's serialize compatibility to the target.
 * Adjusting back maps Pwm to Kwh, rebuilds the types and sets Version9 compatibility. Dispose
 * unsubscribes from Impulse before the base cleanup, and serialization wraps the base data with a
 * one-byte version.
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
    public class KwhPort : LogicPortBase, Model.Ports.ITimedGetValue, ISerializeMfc
    {
        public KwhPort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new Model.Ports.Logic.KwhPortMfc(fb, iFBAddress))
        {
        }

        byte _serializeVersion = 0x01;

        public KwhPort(Model.Ports.Logic.KwhPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }

        private void Init()
        {
            CanUseOnVisualization = true;

            ResourceName = "Kwh";

            addDesignerTypes();


            ((KwhPortMfc)PortMfc).Impulse.SinkConnectionAdded += Impulse_SinkConnectionAdded;
        }

        private void addDesignerTypes()
        {
            // Read at call time, so ConvertTo and AdjustToFrom clear and refill the list when the
            // version changes.
            if ((byte)FunctionBlock.Schema.SerializeVersion >= (byte)SerializeVersion.Version10)
            {
                AddDesignerType((byte)KwhPortMfc.KwhPortTypes.Kwh, KwhPortMfc.KwhPortTypes.Kwh.ToString());
                AddDesignerType((byte)KwhPortMfc.KwhPortTypes.Pwm, KwhPortMfc.KwhPortTypes.Pwm.ToString());
            }
            else
            {
                AddDesignerType(0, string.Empty);
            }
        }

        public override void Dispose()
        {
            ((KwhPortMfc)PortMfc).Impulse.SinkConnectionAdded -= Impulse_SinkConnectionAdded;

            base.Dispose();
        }

        /// <summary>
        /// Zorgt er voor dat de Connection Mode Props geen eigen waarde hebben
        /// </summary>
        void Impulse_SinkConnectionAdded(object sender)
        {
            ((PortConnectionMfc)sender).ModeProp.EmptyValue = null;
        }

        public override byte GetDefaultConnectorId()
        {
            return 14;
        }

        public override object GetPortControl()
        {
             return new Kwh();
        }

        internal override void ConvertTo(SerializeVersion from, SerializeVersion to)
        {
            // Rebuilt before the base conversion, so the type list matches the current schema
            // version.
            DesignerTypes.Clear();
            addDesignerTypes();

            PortMfc.SetSerializeCompatiblity(to);

            _featuresChanged = true;

            base.ConvertTo(from, to);
        }

        internal override void AdjustToFrom(SerializeVersion from)
        {
            // Pwm is only offered from Version10, so an older layout gets Kwh.
            if (PortMfc.ConfigType == (byte)KwhPortMfc.KwhPortTypes.Pwm)
            {
                PortMfc.ConfigType = (byte)KwhPortMfc.KwhPortTypes.Kwh;
            }

            DesignerTypes.Clear();
            addDesignerTypes();

            // Adjusting back always targets Version9, whatever version is given in from.
            PortMfc.SetSerializeCompatiblity(SerializeVersion.Version9);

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
                throw new NotSupportedException(string.Format("KWh: SerializeVersion not supported: {0}" , _deSerVersion));
            }
        }
    }
}
