/*
 * Wraps a receive port model object for the designer with a single unnamed port type. It marks the
 * port usable on the visualization and supplies its control. The serialized form is one version
 * byte followed by the base data.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Ports.Logic;
using System.IO;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Common;
using System.Net.NetworkInformation;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// Empfängt Daten vom NetSndPort
    /// </summary>
    public class NetRcvPort : LogicPortBase, ISerializeMfc
    {

		#region Serialize Version
		/// <summary>
		/// Only this value is accepted on reading; any other byte throws.
		/// </summary>
		byte bSerializeVersion = 0x01;
		#endregion

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="iFBAddress"></param>
        public NetRcvPort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new NetRcvPortMfc(fb, iFBAddress))
        {
        }


        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="mfcPort"></param>
        public NetRcvPort(NetRcvPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }

        /// <summary>
        /// Initialisierung
        /// </summary>
        void Init()
        {
			// Marks the port as usable on the visualization through a flag held by the base class.
			CanUseOnVisualization = true;
			ResourceName = "ReceivePort";
            // A placeholder type 0 with an empty name is the only designer type this class adds.
            AddDesignerType(0, string.Empty);
        }


        /// <summary>
        /// Gibt das UserControl des Port zurück
        /// </summary>
        /// <returns></returns>
        public override object GetPortControl()
        {
            return new Lorralor.Assemble.ViewModel.Ports.Controls.Logic.NetRcv();
		}

		#region ISerializeMfc Member



		public void Serialize(SerializeMfc serializer, Stream stream)
		{
			// MFCONLY skips the port entirely, so not even the version byte is written.
			if (serializer.MFCONLY)
				return;

			stream.WriteByte(bSerializeVersion);
			base.Serialize(serializer, stream);
		}

		public void DeSerialize(SerializeMfc serializer, Stream stream)
		{
			// A -1 at end of stream becomes 255 and is rejected.
			byte bApplyVersion = (byte)stream.ReadByte();
			switch (bApplyVersion)
			{
				case 0x01:
					base.DeSerialize(serializer, stream);
					break;
				default:
					throw new NotSupportedException("DeSerialize :" + bApplyVersion.ToString());
			}
		}

		#endregion

       
    }
}
