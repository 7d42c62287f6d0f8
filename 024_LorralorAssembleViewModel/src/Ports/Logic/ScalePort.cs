/*
 * Wraps a scale port model (ScalePortMfc) for the designer, offering the LINE and VALUE types and
 * a Scale control. The type name shown is the ScalePortTypes name of the model's ConfigType.
 * Serialize writes a version byte before the base data unless MFCONLY is set. DeSerialize accepts
 * only version 1 and then hands the rest of the stream to LogicPortBase.
 */
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using System.IO;
using Lorralor.Assemble.Model.Serializer;
using System;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>The scale port</summary>
    public class ScalePort : LogicPortBase, ISerializeMfc
    {
        public ScalePort(FunctionBlockRss fb, ushort iFBAddress) : this(new ScalePortMfc(fb, iFBAddress)) { }

        private const byte SERIALIZE_VERSION = 1;

        #region Constructor
        /// <summary>Constructor</summary>
        public ScalePort(ScalePortMfc mfcPort) : base(mfcPort)
        {
            InitializeScalePort();
        }
        #endregion // constructor
        /// <summary>Initializes the scale port</summary>
        private void InitializeScalePort()
        {
            ResourceName = "Port.Logic.ScalePort";


            // Ids are the enum members' values; display names are ToString of enum values 0 and 1.
            AddDesignerType((byte)ScalePortTypes.LINE, ((ScalePortTypes)0x00).ToString());
            AddDesignerType((byte)ScalePortTypes.VALUE, ((ScalePortTypes)0x01).ToString());
        }
        public override string GetCurrentTypeName()
        {
            // Reads the type straight from the model, so the name follows any change to
            // ConfigType.
            return ((ScalePortTypes)PortMfc.ConfigType).ToString();
        }

        public override object GetPortControl()
        {
            return new Scale();
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY) return;
            // This byte comes before the LogicPortBase version byte that base.Serialize writes.
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // A missing byte reads as -1 and becomes 255, so an empty stream throws
            // NotSupportedException.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("Trying to read unknown SchedularPort version: " + version);
            }
        }
    }

}
