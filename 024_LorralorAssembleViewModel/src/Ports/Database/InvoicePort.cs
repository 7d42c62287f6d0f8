/*
 * Wraps an InvoicePortMfc model object as a database port with the "_CPORT_INVOICE" resource name
 * and an Invoice control, saved and loaded behind its own version byte.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Xaml;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Database;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Database;

namespace Lorralor.Assemble.ViewModel.Ports.Database
{
    public class InvoicePort : DatabasePortBase, ISerializeMfc
    {
        public InvoicePort(FunctionBlockRss fb, ushort iFBAddress) : this(new InvoicePortMfc(fb, iFBAddress))
        {
        }

        /// <summary>
        /// Serialize writes this value and DeSerialize accepts only 1, so changing it makes saved
        /// ports unreadable unless DeSerialize gains a matching branch.
        /// </summary>
        private byte mbyVersion = 1;
        public InvoicePort(InvoicePortMfc mfcPort) : base(mfcPort)
        {
            this.initClass();
        }

        private void initClass()
        {
            this.RefreshAtConfigChange = true;
            this.ResourceName = "_CPORT_INVOICE";
        }
        public override object GetPortControl()
        {
            return new Invoice();
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;

            // Two version bytes precede the PortBase data: this one, then the one
            // DatabasePortBase.Serialize writes.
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
