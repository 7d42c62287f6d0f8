/*
 * Designer view-model for an EmselPortMfc model port with a single unnamed designer type of id 0
 * and an Emsel control. Its Update_64_CL overloads set the model port's serialize compatibility to
 * the given previous version, or to TestDrive when none is given. They then raise _featuresChanged
 * before passing on to the base update. Designer data is a version byte followed by the base data.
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
    public class EmselPort : LogicPortBase, ISerializeMfc
    {
        /// <summary>
        /// The block must be a FunctionBlockMfc or the cast throws.
        /// </summary>
        public EmselPort(FunctionBlockRss fb, ushort iFBAddress) : this(new EmselPortMfc((FunctionBlockMfc)fb, iFBAddress))
        { }

        public EmselPort(EmselPortMfc mfcPort) : base(mfcPort)
        { Initialise(); }
        void Initialise()
        {
            ResourceName = "emselCellPort";
            this.AddDesignerType(0, String.Empty);
        }

        public override object GetPortControl() { return new Emsel(); }

        #region Compatiblity
        internal override void Update_64_CL(SerializeVersion _CompatiblityVersion, SerializeVersion _PreviousVersion)
        {
            // The previous version goes to the model port first, then _featuresChanged marks the
            // port as altered.
            PortMfc.SetSerializeCompatiblity(_PreviousVersion);
            _featuresChanged = true;
            base.Update_64_CL(_CompatiblityVersion, _PreviousVersion);
        }
        internal override void Update_64_CL(SerializeVersion _CompatiblityVersion)
        {
            // Without a previous version the model port falls back to TestDrive compatibility.
            PortMfc.SetSerializeCompatiblity(SerializeVersion.TestDrive);
            _featuresChanged = true;
            base.Update_64_CL(_CompatiblityVersion);
        }
        #endregion

        byte _ver = 1;
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // MFCONLY skips all designer data, the version byte included.
            if (serializer.MFCONLY) return;
            stream.WriteByte(_ver);
            base.Serialize(serializer, stream);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // End of stream reads as 255 after the cast and so throws like any version other than
            // 1.
            byte ver = (byte)stream.ReadByte();
            if (ver == 1) { base.DeSerialize(serializer, stream); }
            else throw new NotSupportedException("invalid data type : " + ver.ToString());
        }
    }
}
