/*
 * Logic port over a HistoryPortMfc whose designer types depend on the schema version:
 * ValueTrigger, TimeTrigger and TimeTriggerOnChange are always offered, and ServiceCounter only
 * from Version9. A HistoryWarning from the model is logged as a translated warning. Converting up
 * from before Version9 turns connector 11's value from minutes into seconds. Adjusting back from
 * Version9 or later turns it into minutes again and maps ServiceCounter to ValueTrigger. Both
 * directions rebuild the designer type list. Serialization wraps the base data with a one-byte
 * version.
 */
using System;
using System.Linq;

using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Serializer;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Common;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    public class HistoryPort : LogicPortBase, ISerializeMfc
    {

        public HistoryPort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new Model.Ports.Logic.HistoryPortMfc(fb, iFBAddress))
        {
        }

        byte _serializeVersion = 0x01;

        public HistoryPort(Model.Ports.Logic.HistoryPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }

        private void Init()
        {

            // Asks the base to refresh when the config type changes.
            RefreshAtConfigChange = true;

            ResourceName = "History";

            addPortTypes();

            ((HistoryPortMfc)PortMfc).HistoryWarning += HistoryPort_HistoryWarning;
        }

        private void addPortTypes()
        {
            //Add types die op de port kunnen worden gemaakt als Designer Types.
            AddDesignerType((byte)HistoryPortTypes.ValueTrigger, HistoryPortTypes.ValueTrigger.ToString());

            // Reads the schema version at call time, so the list must be rebuilt after a version
            // change, as ConvertTo and AdjustToFrom do.
            if ((byte)FunctionBlock.Schema.SerializeVersion >= (byte)SerializeVersion.Version9)
            {
                AddDesignerType((byte)HistoryPortTypes.ServiceCounter, HistoryPortTypes.ServiceCounter.ToString());
            }

            AddDesignerType((byte)HistoryPortTypes.TimeTrigger, HistoryPortTypes.TimeTrigger.ToString());

            AddDesignerType((byte)HistoryPortTypes.TimeTriggerOnChange, HistoryPortTypes.TimeTriggerOnChange.ToString());
        }

        public override string GetCurrentTypeName()
        {
            // A ConfigType with no named HistoryPortTypes value formats as its number.
            return ((HistoryPortTypes)PortMfc.ConfigType).ToString();
        }

        private void HistoryPort_HistoryWarning(object sender)
        {
            Lorralor.Core.Logging.Log.Warn(Globals.GetResourceValue("Histroy.Translation.Compatibility"));
        }

        public override object GetPortControl()
        {
            return new History();
        }

        internal override void ConvertTo(SerializeVersion from, SerializeVersion to)
        {
            // Only a conversion from before Version9 rescales the time base and rebuilds the
            // types.
            if (from < SerializeVersion.Version9)
            {
                PortConnector pcTimeBase = PortMfc.FindConnector((ushort)11); // minutes are converted to seconds

                if (pcTimeBase != null && pcTimeBase.Value.HasValue)
                {
                    // MaxValue and 0 are left as they are; any other value is scaled, e.g. 5
                    // becomes 300.
                    if (pcTimeBase.Value.Value != UInt32.MaxValue && pcTimeBase.Value.Value != 0)
                    {
                        pcTimeBase.Value = pcTimeBase.Value.Value * 60; //seconds
                    }
                }

                // Rebuilt so ServiceCounter appears if the schema now allows it.
                DesignerTypes.Clear();
                addPortTypes();
            }

            base.ConvertTo(from, to);
        }

        internal override void AdjustToFrom(SerializeVersion from)
        {
            // Only values stored in the Version9 seconds format are scaled back.
            if (from >= SerializeVersion.Version9)
            {
                PortConnector pcTimeBase = PortMfc.FindConnector((ushort)11); // seconden worden terug omgezet naar minuten

                if (pcTimeBase != null && pcTimeBase.Value.HasValue)
                {
                    if (pcTimeBase.Value.Value != UInt32.MaxValue && pcTimeBase.Value.Value != 0)
                    {
                        // Example: 300 becomes 5.
                        pcTimeBase.Value = pcTimeBase.Value.Value / 60; //minuten
                    }
                }
            }

            // ServiceCounter is only offered from Version9, so it falls back to ValueTrigger
            // whatever from is.
            if (PortMfc.ConfigType == (byte)HistoryPortTypes.ServiceCounter)
            {
                PortMfc.ConfigType = (byte)HistoryPortTypes.ValueTrigger;
            }

            DesignerTypes.Clear();
            addPortTypes();

            base.AdjustToFrom(from);
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
            {
                return;
            }

            // The version byte comes before the base data.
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
                throw new NotSupportedException(string.Format("History: SerializeVersion not supported: {0}",_deSerVersion));
            }
        }

    }
}
