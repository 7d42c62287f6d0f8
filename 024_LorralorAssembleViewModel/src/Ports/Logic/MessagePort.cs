/*
 * Wraps a message port model object and keeps two extra strings beside it, a default message text
 * and a default subject. Init picks the subject from the global layout, sets a fixed text,
 * registers five port types and builds the mode table, whose labels come from resources. The
 * downgrade methods record a compatibility level on the model. Serialization writes a version
 * byte, both strings and then the base data. Deserialization still reads the older layouts of
 * versions 1 and 2.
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
    /// Textbasierende Meldung mit Bestätigung
    /// </summary>
    public class MessagePort : LogicPortBase, ISerializeMfc
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="iFBAddress"></param>
        public MessagePort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new MessagePortMfc(fb, iFBAddress))
        {
        }

        /// <summary>
        /// Both defaults start empty and are overwritten by Init and later by DeSerialize. Being
        /// public fields, they are serialized with whatever value was last assigned.
        /// </summary>
        public string DefaultMessageText = string.Empty;
        public string DefaultMessageSubject = string.Empty;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="mfcPort"></param>
        public MessagePort(MessagePortMfc mfcPort)
         : base(mfcPort)
        {
            Init();
        }

        /// <summary>
        /// Initialisierung
        /// </summary>
        void Init()
        {
            // Layouts not listed here keep an empty subject.
            switch (Lorralor.Assemble.ViewModel.Common.Globals.Layout)
            {
                case CorporateDesign.Torvonix:
                    DefaultMessageSubject = "Messung negativ";
                    break;
                case CorporateDesign.Oblerio:
                    DefaultMessageSubject = "Meldung";
                    break;
                case CorporateDesign.Mec:
                    DefaultMessageSubject = "Control MEC";
                    break;
            }
            // The text is the same for every layout.
            DefaultMessageText = "Es wurde noch nichts gemessen! Prüfen Sie die Sensoren!";
			
			ResourceName = "Message";

            AddDesignerType((byte)MessagePortTypes.SimpleOut, ((MessagePortTypes)MessagePortTypes.SimpleOut).ToString());
            AddDesignerType((byte)MessagePortTypes.AckOut, ((MessagePortTypes)MessagePortTypes.AckOut).ToString());
            AddDesignerType((byte)MessagePortTypes.AckIn, ((MessagePortTypes)MessagePortTypes.AckIn).ToString());
            AddDesignerType((byte)MessagePortTypes.SimpleIn, ((MessagePortTypes)MessagePortTypes.SimpleIn).ToString());
            AddDesignerType((byte)MessagePortTypes.UploadOut, ((MessagePortTypes)MessagePortTypes.UploadOut).ToString());

            // Capacity 3 matches the three modes added below; each key is the mode byte and each
            // value a label looked up by resource name.
            PortModes = new System.Collections.Generic.Dictionary<byte, string>(3);
            PortModes.Add((byte)MessagePortModes.Active, GetResourcePortsValue("MessageModeConf"));
			PortModes.Add((byte)MessagePortModes.Inactive, GetResourcePortsValue("MessageModeMining"));
            PortModes.Add((byte)MessagePortModes.Both, GetResourcePortsValue("MessageModeBoth"));
		}

		/// <summary>
		/// Gibt die aktuelle Bezeichnung des Types zurück
		/// </summary>
		/// <returns></returns>
		public override string GetCurrentTypeName()
		{
            // As with the other ports, a ConfigType byte with no enum member shows as its number.
            return ((MessagePortTypes)this.PortMfc.ConfigType).ToString();
        }

        /// <summary>
        /// Gibt das UserControl des Port zurück
        /// </summary>
        /// <returns></returns>
        public override object GetPortControl()
        {
            return new Lorralor.Assemble.ViewModel.Ports.Controls.Logic.Message();
        }


        internal override void Downgrade(SerializeVersion currVersion, SerializeVersion newVersion)
        {
            switch (newVersion)
            {
                default:
					// Stores the requested target version on the model and flags changed features
					// before the base runs.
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
					// Without a target the model is set to the fixed level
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
		/// Current format 3: version byte, text, subject, then the base data.
		/// </summary>
		byte bSerializeVersion = 0x03;
		#endregion

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
			// MFCONLY suppresses all output of this port, the strings included.
			if (serializer.MFCONLY)
				return;

            stream.WriteByte(bSerializeVersion);
            // Text must precede subject, because DeSerialize reads them in that order.
            stream.Write(serializer.SerializeString(DefaultMessageText));
            stream.Write(serializer.SerializeString(DefaultMessageSubject));
            base.Serialize(serializer, stream);
        }

		public void DeSerialize(SerializeMfc serializer, Stream stream)
        {

			// A missing byte reads as -1, becomes 255 and lands in the default branch.
			byte bApplyVersion = (byte)stream.ReadByte();
            switch (bApplyVersion)
            {
                case 0x03:
                    DefaultMessageText = serializer.DeSerializeString(stream);
                    DefaultMessageSubject = serializer.DeSerializeString(stream);
                    base.DeSerialize(serializer, stream);
                    break;
                // Version 2 carries no subject, so DefaultMessageSubject keeps the layout value
                // Init set in the constructor.
                case 0x02:
                    DefaultMessageText = serializer.DeSerializeString(stream);
                    base.DeSerialize(serializer, stream);
                    break;
				case 0x01:
					// Version 1 stores two flags before the text; they are read only to move the
					// stream past them and are not kept.
					bool useControl = serializer.DeSerializeBool(stream);
					bool useConfigTool=serializer.DeSerializeBool(stream);
					DefaultMessageText = serializer.DeSerializeString(stream);
					base.DeSerialize(serializer, stream);
					break;
                default:
                    throw new NotSupportedException("DeSerialize :" + bApplyVersion.ToString());
            }
		}

        #endregion
    }
}
