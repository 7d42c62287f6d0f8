/*
 * Bus-slave receive logic port view-model over a BusSlaveRcvPortMfc. It exposes the model's
 * register id, marks the port usable on visualizations and wraps the base serialization in a
 * version byte.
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
    public class BusSlaveRcvPort : LogicPortBase, ISerializeMfc
    {
        /// <summary>
        /// Chains to the model constructor so Init runs on this path too.
        /// </summary>
        public BusSlaveRcvPort(Connect.FunctionBlockRss fb, ushort iFBAddress)
            : this(new BusSlaveRcvPortMfc(fb, iFBAddress))
        {
        }

        #region MFC-Properties

        /// <summary>
        /// Writes straight to the model without raising PropertyChanged, so bound views don't
        /// refresh on their own; the cast requires a BusSlaveRcvPortMfc.
        /// </summary>
        public ushort RegisterID
        {
            get { return ((BusSlaveRcvPortMfc)PortMfc).RegisterID; }
            set { ((BusSlaveRcvPortMfc)PortMfc).RegisterID = value; }
        }

        #endregion MFC-Properties
        public BusSlaveRcvPort(BusSlaveRcvPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }
        private void Init()
        {
            CanUseOnVisualization = true;
            ResourceName = "BusSlaveRcv.Logic";
            // Registers designer type 0 with no name, the only type this port adds.
            AddDesignerType(0, string.Empty);
        }

        public override object GetPortControl()
        {
            return new BusSlaveRcv();
        }
        byte SerializationVersion = 1;

        public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
            {
                // No version byte is written in this mode, and DeSerialize does not check for the
                // flag.
                return;
            }

            stream.WriteByte(SerializationVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            // A -1 at end of stream becomes 255 and throws below.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("BusSlaveRcvPort don't support this version: " + version.ToString());
            }
        }
    }
}
