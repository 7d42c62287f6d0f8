/*
 * Wraps a ComputePortMfc model port for the designer. Both constructors end in the model-port one,
 * and that constructor registers the four ComputePortTypes members as designer types. The current
 * type name is read back by casting the model port's ConfigType to that enum. The Compute control
 * is what the port shows in the designer.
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
    /// <summary>
    /// Logic port that adds, subtracts, multiplies or divides its two values (ComputePortTypes,
    /// as its model port computes them), whose designer data is a one-byte version followed by
    /// the base port data.
    /// </summary>
    public class ComputePort : LogicPortBase, ISerializeMfc
    {
        /// <summary>
        /// Casts the function block to FunctionBlockMfc, which throws InvalidCastException for any
        /// other block type, then chains to the model-port constructor so Initialise runs exactly
        /// once.
        /// </summary>
        public ComputePort(FunctionBlockRss fb, ushort iFBAddress) : this(new ComputePortMfc((FunctionBlockMfc)fb, iFBAddress))
        { }

        public ComputePort(ComputePortMfc mfcPort) : base(mfcPort)
        { Initialise(); }
        void Initialise()
        {
            ResourceName = "computeCellPort";
            // Each designer id is the enum's integer value, matching the ConfigType that
            // GetCurrentTypeName casts back; registering MUL pairs its value with the text "MUL".
            this.AddDesignerType((int)ComputePortTypes.ADD     ,   ComputePortTypes.ADD.ToString());
            this.AddDesignerType((int)ComputePortTypes.SUB     ,   ComputePortTypes.SUB.ToString());
            this.AddDesignerType((int)ComputePortTypes.MUL     ,   ComputePortTypes.MUL.ToString());
            this.AddDesignerType((int)ComputePortTypes.DIV     ,   ComputePortTypes.DIV.ToString());
        }
        public override string GetCurrentTypeName()
        { return ((ComputePortTypes)PortMfc.ConfigType).ToString(); }
        public override object GetPortControl() { return new Compute(); }

        byte _ver = 1;
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // With MFCONLY set nothing is written, not even the version byte.
            if (serializer.MFCONLY) return;
            stream.WriteByte(_ver);
            base.Serialize(serializer, stream);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at end of stream, which this cast turns into 255, so an
            // exhausted stream ends in the NotSupportedException.
            byte ver = (byte)stream.ReadByte();
            if (ver == 1) { base.DeSerialize(serializer, stream); }
            else throw new NotSupportedException("invalid data type : " + ver.ToString());
        }
    }
}
