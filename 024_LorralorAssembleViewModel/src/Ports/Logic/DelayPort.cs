/*
 * Designer view-model for a DelayPortMfc model port whose designer types depend on the schema's
 * serialize version. At TestDrive or older it has one unnamed Delay type, and newer schemas get
 * named Delay and Damp types. The two Update_64_CL overloads switch an existing port between these
 * sets, rewriting its designer types and the model port's compatibility before calling the base
 * update. It shows a Delay control and frames its designer data with a version byte.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    public class DelayPort : LogicPortBase, ISerializeMfc, ITimedGetValue
    {
        /// <summary>
        /// Throws InvalidCastException if the block is not a FunctionBlockMfc.
        /// </summary>
        public DelayPort(FunctionBlockRss fb, ushort iFBAddress) : this(new DelayPortMfc((FunctionBlockMfc)fb, iFBAddress))
        { }

        public DelayPort(DelayPortMfc mfcPort) : base(mfcPort)
        { Initialise(); }
        void Initialise()
        {
            ResourceName = "delayCellPort";
            // Relies on SerializeVersion ordering, so TestDrive and every earlier value get the
            // single entry with an empty name.
            if (FunctionBlock.Schema.SerializeVersion <= SerializeVersion.TestDrive)
            {
                this.AddDesignerType((int)DelayPortTypes.Delay, string.Empty);
            }
            else
            {
                this.AddDesignerType((int)DelayPortTypes.Delay, DelayPortTypes.Delay.ToString());
                this.AddDesignerType((int)DelayPortTypes.Damp, DelayPortTypes.Damp.ToString());
            }
        }
        internal override void Update_64_CL(SerializeVersion _CompatiblityVersion, SerializeVersion _PreviousVersion)
        {
            // Clearing first makes Delay and Damp replace whatever Initialise registered instead
            // of being added beside it.
            DesignerTypes.Clear();
            this.AddDesignerType((int)DelayPortTypes.Delay, DelayPortTypes.Delay.ToString());
            this.AddDesignerType((int)DelayPortTypes.Damp, DelayPortTypes.Damp.ToString());

            // The model port is moved to the given previous version, and _featuresChanged is
            // raised before the base update runs.
            PortMfc.SetSerializeCompatiblity(_PreviousVersion);
            _featuresChanged = true;
            base.Update_64_CL(_CompatiblityVersion, _PreviousVersion);
        }
        internal override void Update_64_CL(SerializeVersion _CompatiblityVersion)
        {
            // A stored ConfigType of 1 is remapped to Delay before the designer types are cut back
            // to one entry with id 0; every other ConfigType value is kept unchanged.
            if (PortMfc.ConfigType == 1) PortMfc.ConfigType = (byte)DelayPortTypes.Delay;
            DesignerTypes.Clear();
            this.AddDesignerType(0, String.Empty);

            // The model port is fixed at TestDrive compatibility, matching the single-type set
            // that Initialise uses for TestDrive schemas.
            PortMfc.SetSerializeCompatiblity(SerializeVersion.TestDrive);
            _featuresChanged = true;
            base.Update_64_CL(_CompatiblityVersion);
        }
        public override object GetPortControl() { return new Delay(); }
        byte _ver = 1;
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // Nothing is written under MFCONLY.
            if (serializer.MFCONLY) return;
            stream.WriteByte(_ver);
            base.Serialize(serializer, stream);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // An exhausted stream gives -1, which becomes 255 and is rejected as an unsupported
            // version.
            byte ver = (byte)stream.ReadByte();
            if (ver == 1) { base.DeSerialize(serializer, stream); }
            else throw new NotSupportedException("invalid data type : " + ver.ToString());
        }
    }
}
