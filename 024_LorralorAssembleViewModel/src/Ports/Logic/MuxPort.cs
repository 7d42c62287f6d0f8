/*
 * Wraps a port model object whose selectable types depend on the schema version of its function
 * block. Init offers Mux, Demux and MuxFast, only Mux and Demux, or a single unnamed placeholder.
 * Two pairs of downgrade methods rebuild this type list for an older format. They map a configured
 * type the older list lacks back to Mux and record the compatibility level on the model. Connector
 * IDs from 32 get numbered labels, and serialization puts a version byte in front of the base
 * data.
 */
using System;
using System.IO;
using System.IO.Ports;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Serializer;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// Bereitstellung eines Multiplexers / Demultiplexers
    /// </summary>
    public class MuxPort : LogicPortBase, ISerializeMfc
	{
		#region Serialize Version
		/// <summary>
		/// Written ahead of the base data; only 0x01 is read back.
		/// </summary>
		byte bSerializeVersion = 0x01;
		#endregion

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="iFBAddress"></param>
        public MuxPort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new MuxPortMfc(fb, iFBAddress))
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="mfcPort"></param>
        public MuxPort(MuxPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
		}

		/// <summary>
		/// Initialisierung
		/// </summary>
		void Init()
		{
			// The resource name is itself looked up, so the label keys built in GetConnectorLabel
			// use the looked-up value rather than the literal "Mux".
			ResourceName = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceFB("Mux");

            #region Get Designer Portes Types
            // Schema version 4 or higher gives three types, 3 gives two, and 2 or lower gives only
            // placeholder type 0 with an empty name.
            if ((byte)FunctionBlock.Schema.SerializeVersion > 3)
            {
                AddDesignerType((byte)MuxPortTypes.Mux, ((MuxPortTypes)MuxPortTypes.Mux).ToString());
                AddDesignerType((byte)MuxPortTypes.Demux, ((MuxPortTypes)MuxPortTypes.Demux).ToString());
                AddDesignerType((byte)MuxPortTypes.MuxFast, ((MuxPortTypes)MuxPortTypes.MuxFast).ToString());
            }
            else if ((byte)FunctionBlock.Schema.SerializeVersion > 2)
            {
            AddDesignerType((byte)MuxPortTypes.Mux, ((MuxPortTypes)MuxPortTypes.Mux).ToString());
                AddDesignerType((byte)MuxPortTypes.Demux, ((MuxPortTypes)MuxPortTypes.Demux).ToString());
            }
            else
                AddDesignerType(0, string.Empty);
            #endregion
        }

        /// <summary>
        /// Gibt die Id des Connector zurück, welcher Standardmäßig angezeigt wird
        /// </summary>
        /// <returns></returns>
        public override byte GetDefaultConnectorId()
        {
            // Connector 0x0B (11) is shown by default; being below 32, it is labeled by the base
            // class.
            return (byte)(0x0B);
        }

		/// <summary>
		/// Gibt das UserControl des Port zurück
		/// </summary>
		/// <returns></returns>
		public override object GetPortControl()
		{
			return new Lorralor.Assemble.ViewModel.Ports.Controls.Logic.Mux();
		}

		public override string GetConnectorLabel(byte iConID)
		{
			// IDs 32 and up are numbered from 1 under the label for ID 32; for example, ID 33
			// gives "<label>-2".
			if (iConID>=32)
			{
                return Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Logic" + "." + this.ResourceName + "." + "ID" + "." + ((byte)32).ToString()) + "-" + (iConID - 32 + 1).ToString();
			}
			else
			{
				return base.GetConnectorLabel(iConID);
			}
		}


		internal override void Downgrade(SerializeVersion currVersion, SerializeVersion newVersion)
		{
			// The list is cleared first, so afterwards exactly Mux and Demux are offered, whatever
			// was there before.
			DesignerTypes.Clear();
			AddDesignerType((byte)MuxPortTypes.Mux, ((MuxPortTypes)MuxPortTypes.Mux).ToString());
			AddDesignerType((byte)MuxPortTypes.Demux, ((MuxPortTypes)MuxPortTypes.Demux).ToString());

			PortMfc.SetSerializeCompatiblity(newVersion);
			_featuresChanged = true;

			base.Downgrade(currVersion, newVersion);
		}

		internal override void Downgrade(SerializeVersion currVersion)
		{
			// A port set to Demux is switched to Mux, since the list rebuilt next holds only the
			// placeholder.
			if (PortMfc.ConfigType == (byte)MuxPortTypes.Demux)
				PortMfc.ConfigType = (byte)MuxPortTypes.Mux;
			DesignerTypes.Clear();
			AddDesignerType(0, string.Empty);
			// The model is set to the fixed level ChooseTypeWithRightClick before the base runs.
			PortMfc.SetSerializeCompatiblity(SerializeVersion.ChooseTypeWithRightClick);
			_featuresChanged = true;
			base.Downgrade(currVersion);
		}

		internal override void DowngradeShrt501(SerializeVersion currVersion, SerializeVersion newVersion)
		{
			// Restores all three types, MuxFast included, and then stores the requested target
			// version.
			DesignerTypes.Clear();
			AddDesignerType((byte)MuxPortTypes.Mux, ((MuxPortTypes)MuxPortTypes.Mux).ToString());
			AddDesignerType((byte)MuxPortTypes.Demux, ((MuxPortTypes)MuxPortTypes.Demux).ToString());
			AddDesignerType((byte)MuxPortTypes.MuxFast, ((MuxPortTypes)MuxPortTypes.MuxFast).ToString());

			PortMfc.SetSerializeCompatiblity(newVersion);
			_featuresChanged = true;

			base.DowngradeShrt501(currVersion, newVersion);
		}

		internal override void DowngradeShrt501(SerializeVersion currVersion)
		{
			// MuxFast is mapped to Mux, since the list built next holds only Mux and Demux.
			if (PortMfc.ConfigType == (byte)MuxPortTypes.MuxFast)
				PortMfc.ConfigType = (byte)MuxPortTypes.Mux;
			DesignerTypes.Clear();
			AddDesignerType((byte)MuxPortTypes.Mux, ((MuxPortTypes)MuxPortTypes.Mux).ToString());
			AddDesignerType((byte)MuxPortTypes.Demux, ((MuxPortTypes)MuxPortTypes.Demux).ToString());
			// The fixed level for this path is Shrt501.
			PortMfc.SetSerializeCompatiblity(SerializeVersion.Shrt501);
			_featuresChanged = true;
			base.DowngradeShrt501(currVersion);
		}

        #region ISerializeMfc Member

		

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
			// With MFCONLY set the port writes nothing.
			if (serializer.MFCONLY)
				return;

			stream.WriteByte(bSerializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
			// An end-of-stream -1 becomes 255 and triggers the exception.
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
