/*
 * Wraps a port model object of this type with a single unnamed designer type, a default connector
 * and its control. The serialized form is one version byte plus the base data.
 * DowngradeOwmAutoReset records a compatibility level on the model and flags changed features
 * before handing over to the base class.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// Verbraucherwechselmesser
    /// </summary>
    public class OwmPort : LogicPortBase, ITimedGetValue, ISerializeMfc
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
        public OwmPort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new OwmPortMfc(fb, iFBAddress))
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="mfcPort"></param>
        public OwmPort(OwmPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }

        /// <summary>
        /// Initialisierung
        /// </summary>
        void Init()
        {
			ResourceName = "Owm";

            // Clearing first removes any types registered earlier, leaving exactly the placeholder
            // type 0 with an empty name.
            DesignerTypes.Clear();
            AddDesignerType(0, string.Empty);
        }

		/// <summary>
		/// Gibt das UserControl des Port zurück
		/// </summary>
		/// <returns></returns>
		public override object GetPortControl()
		{
			return new Lorralor.Assemble.ViewModel.Ports.Controls.Logic.Owm();
		}

        public override byte GetDefaultConnectorId()
        {
            // Connector 0x10 (16) is shown by default.
            return (byte)(0x10);
        }

        #region ISerializeMfc Member


        public void Serialize(SerializeMfc serializer, Stream stream)
        {
			// MFCONLY suppresses all output of this port.
			if (serializer.MFCONLY)
				return;

			stream.WriteByte(bSerializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
			// A -1 at end of stream becomes 255 and lands in the default branch.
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

		internal override void DowngradeOwmAutoReset(SerializeVersion currVersion, SerializeVersion newVersion)
		{
			switch (newVersion)
			{
				default:
					// Stores the requested target version and flags changed features before the
					// base method runs.
					PortMfc.SetSerializeCompatiblity(newVersion);
					_featuresChanged = true;
					break;
			}

			base.DowngradeOwmAutoReset(currVersion, newVersion);
		}
		internal override void DowngradeOwmAutoReset(SerializeVersion currVersion)
		{
			//Naendern wenn sich die Serialisierung aendert
			switch (currVersion)
			{
				default:
					// Without a target the model is set to the fixed level
					// OwmNeedsWhenAutoResetAfterPowerOn.
					PortMfc.SetSerializeCompatiblity(SerializeVersion.OwmNeedsWhenAutoResetAfterPowerOn);
					_featuresChanged = true;
					break;
			}
			base.DowngradeOwmAutoReset(currVersion);
		}

	}
}
