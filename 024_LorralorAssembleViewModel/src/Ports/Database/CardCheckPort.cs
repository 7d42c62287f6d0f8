/*
 * Wraps a CardCheckPortMfc model object as a database port. It sets the resource name and refresh
 * flag, returns a CardCheck control and saves and loads itself behind a version byte of its own.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Xaml;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Database;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Database;

namespace Lorralor.Assemble.ViewModel.Ports.Database
{
    public class CardCheckPort : DatabasePortBase, ISerializeMfc
    {
        /// <summary>
        /// Creates the model object from the function block and address, then chains to the
        /// constructor below, so initClass runs on both paths.
        /// </summary>
        public CardCheckPort(FunctionBlockRss fb, ushort iFBAddress) : this(new CardCheckPortMfc(fb, iFBAddress))
        {
        }

        private byte mbyVersion = 1;
        public CardCheckPort(CardCheckPortMfc mfcPort)
            : base(mfcPort)
        {
            this.initClass();
        }
        private void initClass()
        {
            this.RefreshAtConfigChange = true;
            this.ResourceName = "_CPORT_CARDCHECK";
        }
        public override object GetPortControl()
        {
            return new CardCheck();
        }
        /// <summary>
        /// Because the class lists ISerializeMfc itself, interface calls reach this method. The
        /// stream then holds this class's version byte, then DatabasePortBase's version byte, then
        /// the PortBase data: 1, 1, then base data.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;
            stream.WriteByte(mbyVersion);
            base.Serialize(serializer, stream);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
                throw new NotSupportedException("DataTransferPort: Version not Supported: " + version.ToString());
        }
    }
}
