/*
 * Comment logic port view-model over a CommentPortMfc that holds free text and can be placed on
 * visualizations. Its control receives the port itself, and Text raises PropertyChanged so that
 * control and other bindings update.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    public class CommentPort : LogicPortBase, ISerializeMfc
    {
        #region MFC-Properties

        #endregion
        /// <summary>
        /// Chains to the model constructor so Init runs on both construction paths.
        /// </summary>
        public CommentPort(Connect.FunctionBlockRss fb, ushort iFBAddress)
            : this(new CommentPortMfc(fb, iFBAddress))
        {
        }
        public CommentPort(CommentPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }

        private void Init()
        {
            CanUseOnVisualization = true;
            ResourceName = "Comment.Logic";
            AddDesignerType(0, string.Empty);
        }
        public string Text
        {
            get { return ((CommentPortMfc)PortMfc).Text; }
            // Stored in the model; PropertyChanged follows each set, even when the text is
            // unchanged.
            set { ((CommentPortMfc)PortMfc).Text = value; OnPropertyChanged("Text"); }
        }

        #region Visio-PropertyConnector
        public override object GetPortControl()
        {
            // Hands this port to the new control, unlike the ports whose controls take no
            // arguments.
            return new Comment(this);
        }
        #endregion
        byte SerializationVersion = 1;

        public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
            {
                // No bytes at all are written in MFCONLY mode.
                return;
            }

            stream.WriteByte(SerializationVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            // End of stream reads as 255 and is rejected along with the other unknown versions.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("CommentSerialization don't support this version: " + version.ToString());
            }
        }
    }
}
