/*
 * Wraps a memory port model object for the designer. Both constructors end in Init, which sets the
 * resource name and registers four selectable port types, each listed under its enum name.
 * Connector IDs from 32 upward get numbered labels. The downgrade methods record a compatibility
 * level on the model and flag changed features. Serialization puts a one-byte version in front of
 * the base data.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// Bereitstellung eines Speichers mit bis zu 2KB
    /// </summary>
    public class MemoryPort : LogicPortBase, ISerializeMfc
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="iFBAddress"></param>
        public MemoryPort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new MemoryPortMfc(fb, iFBAddress))
        {
        }

      
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="mfcPort"></param>
        public MemoryPort(MemoryPortMfc mfcPort)
         : base(mfcPort)
        {
            // Init runs after the base constructor has taken the model object, so ResourceName and
            // the designer types are set on top of what the base prepared.
            Init();
        }

        /// <summary>
        /// Initialisierung
        /// </summary>
        void Init()
        {
			ResourceName = "Memory";

            // Each type is registered with its byte value as key and its enum name as display
            // text, in the order of these calls.
            AddDesignerType((byte)MemoryPortTypes.ReadWrite, ((MemoryPortTypes)MemoryPortTypes.ReadWrite).ToString());
            AddDesignerType((byte)MemoryPortTypes.Write, ((MemoryPortTypes)MemoryPortTypes.Write).ToString());
			AddDesignerType((byte)MemoryPortTypes.Sequential, ((MemoryPortTypes)MemoryPortTypes.Sequential).ToString());
			AddDesignerType((byte)MemoryPortTypes.Read, ((MemoryPortTypes)MemoryPortTypes.Read).ToString());
		}

		/// <summary>
		/// Gibt die aktuelle Bezeichnung des Types zurück
		/// </summary>
		/// <returns></returns>
		public override string GetCurrentTypeName()
		{
			// The model's stored ConfigType byte is cast back to the enum; a byte with no matching
			// member prints as its number, as Enum.ToString does for undefined values.
			return ((MemoryPortTypes)this.PortMfc.ConfigType).ToString();
		}

		/// <summary>
		/// Gibt die Id des Connector zurück, welcher Standardmäßig angezeigt wird
		/// </summary>
		/// <returns></returns>
		public override byte GetDefaultConnectorId()
		{
			// Connector 32 is the first of the numbered connectors that GetConnectorLabel labels
			// specially.
			return 32;
		}

        /// <summary>
        /// Gibt das UserControl des Port zurück
        /// </summary>
        /// <returns></returns>
        public override object GetPortControl()
        {
			return new Lorralor.Assemble.ViewModel.Ports.Controls.Logic.Memory();
        }

		/// <summary>
		/// Gibt die Beschriftung eines Connectors nach Id zurück
		/// </summary>
		/// <param name="iConID"></param>
		/// <returns></returns>
		public override string GetConnectorLabel(byte iConID)
		{
			// IDs 32 and above share the resource label for ID 32 with a 1-based suffix: ID 32
			// gives "<label>-1", ID 35 gives "<label>-4".
			if (iConID>=32)
			{
				return Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Logic" + "." + this.ResourceName + "." + "ID" + "." + ((byte)32).ToString()) + "-" + (iConID - 32 + 1).ToString();
			}
			else
			{
				// Lower IDs keep the base class labeling.
				return base.GetConnectorLabel(iConID);
			}
		}


		internal override void Downgrade(SerializeVersion currVersion, SerializeVersion newVersion)
		{
			switch (newVersion)
			{
				default:
					// The requested target version is stored on the model and _featuresChanged is
					// set before the base implementation runs.
					PortMfc.SetSerializeCompatiblity(newVersion);
					_featuresChanged = true;
					break;
			}

			base.Downgrade(currVersion, newVersion);
		}
		internal override void Downgrade(SerializeVersion currVersion)
		{
			switch (currVersion)
			{
				default:
					// Without a target version the model is set to the fixed level
					// ChooseTypeWithRightClick.
					PortMfc.SetSerializeCompatiblity(SerializeVersion.ChooseTypeWithRightClick);
					_featuresChanged = true;
					break;
			}
			base.Downgrade(currVersion);
		}



        #region ISerializeMfc Member

		#region Serialize Version
		/// <summary>
		/// Version byte written ahead of the base data; DeSerialize accepts only this value.
		/// </summary>
		byte bSerializeVersion = 0x01;
		#endregion


        public void Serialize(SerializeMfc serializer, Stream stream)
        {
			// With MFCONLY set nothing is written for this port, not even the version byte.
			if (serializer.MFCONLY)
				return;


            stream.WriteByte(bSerializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // Stream.ReadByte returns -1 at end of stream, which the cast turns into 255, so an
            // exhausted stream ends in the NotSupportedException below.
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
