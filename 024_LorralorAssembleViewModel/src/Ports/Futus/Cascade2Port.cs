namespace Lorralor.Assemble.ViewModel.Ports.Futus {
	using System;
	using System.IO;
	using System.Windows.Controls;
	using Controls.Logic;
	using Connect;
	using Model.Ports.Logic;
	using Model.Serializer;

	/// <summary>
	/// View-model for a cascade logic port whose default connector is 32.
	/// </summary>
	public class Cascade2Port : LogicPortBase, ISerializeMfc {
		private const byte _ucVersion = 1;

		/// <summary>
		/// Skips Init, unlike the model-port constructor, so resource name and designer types stay
		/// unset.
		/// </summary>
		public Cascade2Port(FunctionBlockRss fb, ushort iFBAddress) : base(new Cascade2PortMfc(fb, iFBAddress)) { }

		public Cascade2Port(Cascade2PortMfc mfcPort) : base(mfcPort) {
			Init();
		}

		/// <summary>
		///   Initialisierung nach Konstruktion
		/// </summary>
		private void Init() {
			ResourceName = "FX_PORT_CASCADE2";
			HasTypeDependendDisplayImage = false;
			AddDesignerType((byte) CascadePortTypes.Input, CascadePortTypes.Input.ToString());
			AddDesignerType((byte) CascadePortTypes.Output, CascadePortTypes.Output.ToString());
		}

		/// <summary>
		///   Abfrage Typennamen
		/// </summary>
		/// <returns>
		///   <see cref="string" />
		/// </returns>
		public override string GetCurrentTypeName() {
			return ((CascadePortTypes) PortMfc.ConfigType).ToString();
		}

		/// <summary>
		///   Standard Connector
		/// </summary>
		/// <returns></returns>
		public override byte GetDefaultConnectorId() {
			// Connector 32 is used when no connector is chosen explicitly.
			return 32;
		}

		/// <summary>
		///   Abfrage de Anzeigecontrols für die Designer Toolbox
		/// </summary>
		/// <returns>
		///   <see cref="UserControl" />
		/// </returns>
		public override object GetPortControl() {
			return new Controls.Logic.Cascade2();
		}

		#region Serializer

		/// <summary>
		///   Object serialisieren
		/// </summary>
		public void Serialize(SerializeMfc serializer, Stream stream) {
			// Model-only mode writes nothing for this layer.
			if(serializer.MFCONLY) return;
			stream.WriteByte(_ucVersion);
			base.Serialize(serializer, stream);
		}

		/// <summary>
		///   Object deserialisieren
		/// </summary>
		public void DeSerialize(SerializeMfc serializer, Stream stream) {
			// ReadByte at the end of the stream gives 255, which is rejected as an unsupported
			// version.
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
