/*
 * Wraps a SystemStatePortMfc model object as a database port that sets its refresh flag and
 * resource name, returns a SystemState control and adds its own version byte to the saved data.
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
    public class SystemStatePort : DatabasePortBase, ISerializeMfc
    {
        public SystemStatePort(FunctionBlockRss fb, ushort iFBAddress) : this(new SystemStatePortMfc(fb, iFBAddress))
        {
        }

        private byte mbyVersion = 1;
        /// <summary>
        /// Runs base(mfcPort) first, which sets CanUseOnVisualization in DatabasePortBase, then
        /// initClass.
        /// </summary>
        public SystemStatePort(SystemStatePortMfc mfcPort) : base(mfcPort)
        {
            this.initClass();
        }

        private void initClass()
        {
            this.RefreshAtConfigChange = true;
            this.ResourceName = "_CPORT_SYSTEMSTATE";
        }

        public override object GetPortControl()
        {
            return new SystemState();
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;

            stream.WriteByte(mbyVersion);
            base.Serialize(serializer, stream);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // Any byte other than 1 throws before the base reads, so the stream is left just past
            // the version byte.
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
