/*
 * A view-model port for a fast digital input that wraps a FastDIPortMfc and offers one designer
 * type and a FastDI control. Both address-based constructors chain to the mfc constructor, so Init
 * runs for every instance. The two After hooks set the mfc's serialize compatibility and flag
 * features as changed before calling the base hook. Serialization uses a one-byte marker in front
 * of the base data.
 */
using System;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Futus;
using System.IO;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Core.PropertyGrid;
using System.Windows.Controls;

namespace Lorralor.Assemble.ViewModel.Ports.Futus {
	public class FastDIPort : BasicPortBase, ITimedGetValue, ISerializeMfc {
		private const byte FastDIPortMarker = 0x01;

		public FastDIPort(ModulBase parent, ushort iMAddress)
			: this( new FastDIPortMfc( parent.ModulMfc, iMAddress ) ) {
			InitModul( parent );
		}

		public FastDIPort(FunctionBlockRss fb, ushort iFBAddress)
			: this( new FastDIPortMfc( fb, iFBAddress ) ) {
		}

		public FastDIPort(FastDIPortMfc mfcPort)
			: base( mfcPort ) {
			Init();
		}

		private void Init() {
			ResourceName = "VL_Assemble_FastDIPort";
			AddDesignerType( (byte)PortMfcTypes.Futus, PortMfcTypes.Futus.ToString() );
		}

		public override object GetPortControl() {
			return new FastDI();
		}

		/// <summary>
		/// Compatibility follows newVersion after a small-address change.
		/// </summary>
		internal override void AfterMFCSmallAddress(SerializeVersion oldVersion, SerializeVersion newVersion) {
			((PortBaseMfc)PortMfc).SetSerializeCompatiblity( newVersion );
			this._featuresChanged = true;
			base.AfterMFCSmallAddress( oldVersion, newVersion );
		}

		/// <summary>
		/// On creation, compatibility is fixed at v5 whatever newVersion is.
		/// </summary>
		internal override void AfterMFCCreated(SerializeVersion newVersion) {
			((PortBaseMfc)PortMfc).SetSerializeCompatiblity( SerializeVersion.v5 );
			this._featuresChanged = true;
			base.AfterMFCCreated( newVersion );
		}

		public void Serialize(SerializeMfc serializer, Stream stream) {
			if ( serializer.MFCONLY ) {
				return;
			}

			stream.WriteByte( FastDIPortMarker );

			base.Serialize( serializer, stream );
		}

		public void DeSerialize(SerializeMfc serializer, Stream stream) {
			// At the end of the stream, -1 becomes 255 and the exception is thrown.
			byte type = (byte)stream.ReadByte();
			if ( type == FastDIPortMarker ) {
				base.DeSerialize( serializer, stream );
			} else {
				throw new NotSupportedException( "Failed to deserializer Digital input port. Expected: 1 but found " + type.ToString() );
			}
		}
	}
}
