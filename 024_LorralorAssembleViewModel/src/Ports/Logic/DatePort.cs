/*
 * Designer view-model for a DatePortMfc model port that offers DAYS, MONTH, WEEK and YEAR as
 * designer types and shows a Date control. Its default connector id is 25, and its default
 * connector format is empty. Its two SetSerializeCompatiblity overloads do three things in order:
 * they set the model port's serialize compatibility, raise _featuresChanged, and then defer to the
 * base. Designer data is written as a one-byte version ahead of the base port data.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    public class DatePort : LogicPortBase, ISerializeMfc
    {
        /// <summary>
        /// The cast requires the block to be a FunctionBlockMfc, otherwise InvalidCastException is
        /// thrown before any port exists.
        /// </summary>
        public DatePort(FunctionBlockRss fb, ushort iFBAddress) : this(new DatePortMfc((FunctionBlockMfc)fb, iFBAddress))
        { }

        public DatePort(DatePortMfc mfcPort) : base(mfcPort)
        { Initialise(); }
        void Initialise()
        {
            ResourceName = "dateCellPort";
            // Designer ids are the enum's integer values, so whatever the user picks maps straight
            // onto ConfigType and back through GetCurrentTypeName.
            this.AddDesignerType((int)DatePortTypes.DAYS    , DatePortTypes.DAYS.ToString());
            this.AddDesignerType((int)DatePortTypes.MONTH , DatePortTypes.MONTH.ToString());     
            this.AddDesignerType((int)DatePortTypes.WEEK      , DatePortTypes.WEEK.ToString());                          
            this.AddDesignerType((int)DatePortTypes.YEAR   , DatePortTypes.YEAR.ToString());
        }

        public override string GetCurrentTypeName()
        { return ((DatePortTypes)PortMfc.ConfigType).ToString(); }
        public override byte GetDefaultConnectorId() { return 25; }
        public override string GetDefaultConnectorFormat() { return String.Empty; }
        public override object GetPortControl() { return new Date(); }

        #region Compatiblity
        internal override void SetSerializeCompatiblity(SerializeVersion _CompatiblityVersion, SerializeVersion _PreviousVersion)
        {
            // The model port gets the caller's previous version before the base override runs, and
            // _featuresChanged records that the port was altered.
            PortMfc.SetSerializeCompatiblity(_PreviousVersion);
            _featuresChanged = true;
            base.SetSerializeCompatiblity(_CompatiblityVersion, _PreviousVersion);
        }
        internal override void SetSerializeCompatiblity(SerializeVersion _CompatiblityVersion)
        {
            // With no previous version given, ApacheLvl1 is the fixed compatibility target for the
            // model port.
            PortMfc.SetSerializeCompatiblity(SerializeVersion.ApacheLvl1);
            _featuresChanged = true;
            base.SetSerializeCompatiblity(_CompatiblityVersion);
        }
        #endregion

        byte _ver = 1;
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // MFCONLY suppresses all designer data for this port, including the version byte.
            if (serializer.MFCONLY) return;
            stream.WriteByte(_ver);
            base.Serialize(serializer, stream);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // Only version 1 is accepted; end of stream reads as 255 after the cast and is
            // rejected like any unknown version.
            byte ver = (byte)stream.ReadByte();
            if (ver == 1) { base.DeSerialize(serializer, stream); }
            else throw new NotSupportedException("invalid data type : " + ver.ToString());
        }
    }
}
