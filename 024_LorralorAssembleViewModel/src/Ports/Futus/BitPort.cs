/*
 * Bit port view model with INPUT and OUTPUT designer types, a fixed Bit toolbox control and a
 * one-byte version header in front of the base serialization.
 */
namespace Lorralor.Assemble.ViewModel.Ports.Futus {
	using System;
	using System.IO;
	using System.Windows.Controls;
	using Model.Ports.Logic;
	using Model.Serializer;

	public class BitPort : LogicPortBase, ISerializeMfc {
		private const byte _ucVersion = 1;

		public BitPort(Connect.FunctionBlockRss fb, ushort iFBAddress) : base(new BitPortMfc(fb, iFBAddress)) { }

		public BitPort(BitPortMfc mfcPort) : base(mfcPort) {
			Init();
		}

		/// <summary>
		/// Registers INPUT and OUTPUT as the designer types, in that order, by their BitPortTypes
		/// values.
		/// </summary>
		private void Init() {
			ResourceName = "FX_PORT_BIT";
			HasTypeDependendDisplayImage = false;
			RefreshAtConfigChange = true;
			AddDesignerType((byte) BitPortTypes.INPUT, BitPortTypes.INPUT.ToString());
			AddDesignerType((byte) BitPortTypes.OUTPUT, BitPortTypes.OUTPUT.ToString());
		}

		/// <summary>
		///   Abfrage Typennamen
		/// </summary>
		/// <returns>
		///   <see cref="string" />
		/// </returns>
		public override string GetCurrentTypeName() {
			// An undefined ConfigType prints as its number instead of a BitPortTypes name.
			return ((BitPortTypes) PortMfc.ConfigType).ToString();
		}

		/// <summary>
		///   Abfrage de Anzeigecontrols für die Designer Toolbox
		/// </summary>
		/// <returns>
		///   <see cref="UserControl" />
		/// </returns>
		public override object GetPortControl() {
			return new Controls.Logic.Bit();
		}

		#region Serializer

		/// <summary>
		///   Object serialisieren
		/// </summary>
		public void Serialize(SerializeMfc serializer, Stream stream) {
			if(serializer.MFCONLY) return;
			stream.WriteByte(_ucVersion);
			base.Serialize(serializer, stream);
		}

		/// <summary>
		///   Object deserialisieren
		/// </summary>
		public void DeSerialize(SerializeMfc serializer, Stream stream) {
			// Only version 1 is read. A byte of 255, which is what an exhausted stream yields,
			// throws NotSupportedException.
			var iVersion = (byte) stream.ReadByte();
			switch(iVersion) {
				case 1:
					base.DeSerialize(serializer, stream);
					break;
				default:
					throw new NotSupportedException("Port Version nicht unterstützt: " + iVersion);
			}
		}

		#endregion Serializer
	}
}
