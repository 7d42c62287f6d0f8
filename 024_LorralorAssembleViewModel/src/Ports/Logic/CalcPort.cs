/*
 * Calculator logic port view-model over a CalcPortMfc that exposes its formula text and wraps the
 * base serialization in a version byte.
 */
using System.Windows.Controls;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Serializer;
using System.IO;
using System;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    public class CalcPort : LogicPortBase, ISerializeMfc
    {
        /// <summary>
        /// Chains to the model constructor so Init runs on both construction paths.
        /// </summary>
        public CalcPort(Connect.FunctionBlockRss fb, ushort iFBAddress)
            : this(new CalcPortMfc(fb, iFBAddress))
        {
        }
        #region MFC-Properties
        /// <summary>
        /// Maps to the model's Function; the setter raises no PropertyChanged and does not validate
        /// the text.
        /// </summary>
        public string Formular
        {
            get { return ((CalcPortMfc)PortMfc).Function; }
            set { ((CalcPortMfc)PortMfc).Function = value; }
        }
        #endregion
        public CalcPort(CalcPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }
        private void Init()
        {
            ResourceName = "Calculator.Logic";
            // Type 0 is the only designer type this port adds.
            AddDesignerType(0, string.Empty);
        }
        #region Visio-PropertyConnector

        public override object GetPortControl()
        {
            // Returns a new Calc control on each call, constructed without a reference to this
            // port.
            return new Calc();
        }
        byte SerializationVersion = 1;

        public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
            {
                // Nothing goes out in MFCONLY mode, not even the version byte.
                return;
            }

            stream.WriteByte(SerializationVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            // Any version other than 1 throws NotSupportedException, including the 255 produced by
            // a -1 end-of-stream read.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("CalcPort don't support this version: " + version.ToString());
            }
        }
        #endregion
    }
}
