/*
 * Wraps a parameter port model object that can be used on the visualization and has one unnamed
 * designer type. DowngradeParameterRequest records a compatibility level on the model and flags
 * changed features before the base class continues. Serialization puts a version byte in front of
 * the base data.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// Versand von Befehlen an den Arbeitsanwender
    /// </summary>
    public class ParameterPort : LogicPortBase, ISerializeMfc
    {
		#region Serialize Version
		/// <summary>
		/// Only 0x01 is accepted when reading.
		/// </summary>
		byte bSerializeVersion = 0x01;
		#endregion

		/// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="iFBAddress"></param>
        public ParameterPort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new ParameterPortMfc(fb, iFBAddress))
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="mfcPort"></param>
        public ParameterPort(ParameterPortMfc mfcPort)
         : base(mfcPort)
        {
            Init();
        }

        /// <summary>
        /// Initialisierung
        /// </summary>
        void Init()
        {
			// Allows the port on the visualization through the flag held by the base class.
			CanUseOnVisualization = true;
			ResourceName = "Parameter";

            // A placeholder type 0 with an empty name is the only designer type added here.
            AddDesignerType(0, string.Empty);
        }

		/// <summary>
		/// Gibt das UserControl des Port zurück
		/// </summary>
		/// <returns></returns>
		public override object GetPortControl()
		{
			return new Lorralor.Assemble.ViewModel.Ports.Controls.Logic.Parameter();
		}

		internal override void DowngradeParameterRequest(SerializeVersion currVersion, SerializeVersion newVersion)
		{
			switch (newVersion)
			{
				default:
					// Stores the requested target version and sets _featuresChanged before the
					// base method runs.
					PortMfc.SetSerializeCompatiblity(newVersion);
					_featuresChanged = true;
					break;
			}

			base.DowngradeParameterRequest(currVersion, newVersion);
		}
		internal override void DowngradeParameterRequest(SerializeVersion currVersion)
		{
			//Naendern wenn sich die Serialisierung aendert
			switch (currVersion)
			{
				default:
					// Without a target the model is set to the fixed level
					// ParameterRequestNeedsVisualization.
					PortMfc.SetSerializeCompatiblity(SerializeVersion.ParameterRequestNeedsVisualization);
					_featuresChanged = true;
					break;
			}
			base.DowngradeParameterRequest(currVersion);
		}

		#region ISerializeMfc Member



		public void Serialize(SerializeMfc serializer, Stream stream)
		{
			// With MFCONLY set the port writes nothing, not even the version byte.
			if (serializer.MFCONLY)
				return;

			stream.WriteByte(bSerializeVersion);
			base.Serialize(serializer, stream);
		}

		public void DeSerialize(SerializeMfc serializer, Stream stream)
		{
			// A -1 at end of stream becomes 255 and triggers NotSupportedException.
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
