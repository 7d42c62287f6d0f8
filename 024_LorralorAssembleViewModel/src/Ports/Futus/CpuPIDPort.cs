/*
 * A view-model port for a CPU PID channel that wraps a CpuPIDPortMfc. Init runs through the
 * constructors that chain to the mfc constructor and registers five designer types, four schema
 * types and four localized mode labels. CurrentPortMode reads and writes the mode held on the mfc
 * object and raises a change notification. Serialization writes one marker byte ahead of the base
 * data, and deserialization requires that byte to come first.
 */
using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Serializer;
using System.IO;
using System.Windows.Controls;
using Lorralor.Core.PropertyGrid;
using System.ComponentModel;
using Lorralor.Assemble.ViewModel.Ports.Controls.Futus;

namespace Lorralor.Assemble.ViewModel.Ports.Futus {
	public class CpuPIDPort : BasicPortBase, ITimedGetValue, IOutputPort, ISerializeMfc {
		/// <summary>
		/// Written before the base data; DeSerialize rejects any other first byte.
		/// </summary>
		private const byte PIDPortMarker = 0x01;

		/// <summary>
		/// Chains through the mfc constructor, so Init runs before InitModul attaches the parent
		/// module.
		/// </summary>
		public CpuPIDPort(ModulBase parent, ushort iMAddress)
			: this( new CpuPIDPortMfc( parent.ModulMfc, iMAddress ) ) {
			InitModul( parent );
		}

		public CpuPIDPort(FunctionBlockRss fb, ushort iFBAddress)
			: base( new CpuPIDPortMfc( fb, iFBAddress ) ) {
		}

		public CpuPIDPort(CpuPIDPortMfc mfcPort)
			: base( mfcPort ) {
			Init();
		}

		/// <summary>
		/// Gets or sets the current port mode
		/// </summary>
		[Category( "Allgemein" )]
		[PropertyOrderAttribute( 4 )]
		[DisplayName( "Modus" )]
		[Browsable( true )]
		[ DefaultValue( CpuPIDPortModes.NotUsed ) ]
		public CpuPIDPortModes CurrentPortMode {
			// The mode lives on the mfc object; this property only views it.
			get {
				return ((CpuPIDPortMfc)PortMfc).CurrentPortMode;
			}
			set {
				((CpuPIDPortMfc)PortMfc).CurrentPortMode = value;
				OnPropertyChanged( "CurrentPortMode" );
			}
		}

		private void Init() {
			this.CanUseOnVisualization = true;

			ResourceName = "VL_Assemble_CpuPIDPort";
			AddDesignerType( (byte)CpuPIDPortType.PID_AO_AV, CpuPIDPortType.PID_AO_AV.ToString() );
			AddDesignerType( (byte)CpuPIDPortType.PID_AO_AV_NO, CpuPIDPortType.PID_AO_AV_NO.ToString() );
			AddDesignerType( (byte)CpuPIDPortType.PID_AO_SO, CpuPIDPortType.PID_AO_SO.ToString() );
			AddDesignerType( (byte)CpuPIDPortType.CONT_SC, CpuPIDPortType.CONT_SC.ToString() );
			AddDesignerType( (byte)CpuPIDPortType.PID_POT, CpuPIDPortType.PID_POT.ToString() );

			// The schema list is the designer list without PID_AO_AV.
			AddSchemaType( (byte)CpuPIDPortType.PID_AO_AV_NO, CpuPIDPortType.PID_AO_AV_NO.ToString() );
			AddSchemaType( (byte)CpuPIDPortType.PID_AO_SO, CpuPIDPortType.PID_AO_SO.ToString() );
			AddSchemaType( (byte)CpuPIDPortType.CONT_SC, CpuPIDPortType.CONT_SC.ToString() );
			AddSchemaType( (byte)CpuPIDPortType.PID_POT, CpuPIDPortType.PID_POT.ToString() );

			// Keys are the mode values as bytes, and values are localized labels; the capacity of
			// 4 matches the four entries.
			PortModes = new Dictionary<byte, string>( 4 );
			PortModes.Add( (byte)CpuPIDPortModes.NotUsed, GetResourcePortsValue( "VL_NotUsed" ) );
			PortModes.Add( (byte)CpuPIDPortModes.Automatic, GetResourcePortsValue( "VL_Assemble_CpuPID_AUTOMATIC" ) );
			PortModes.Add( (byte)CpuPIDPortModes.Manual, GetResourcePortsValue( "VL_Assemble_CpuPID_MANUELL" ) );
			PortModes.Add( (byte)CpuPIDPortModes.Override, GetResourcePortsValue( "VL_overwritten" ) );
		}

		public override string GetCurrentTypeName() {
			// A ConfigType byte with no named enum member prints as its number.
			return ((CpuPIDPortType)PortMfc.ConfigType).ToString();
		}

		public override object GetPortControl() {
			return new CpuPID();
		}

		/// <summary>
		/// Example: MAddress 6 or 1 gives "3a", and 7 or 3 gives "3b". Any other address gives the
		/// raw address when there is no module, or the module's pin for the address plus one, so
		/// pin 4 becomes "5".
		/// </summary>
		public static string PinAddress(CpuPIDPort port) {
			if ( port.MAddress == 6 || port.MAddress == 1 ) {
				return "3a";
			} else if ( port.MAddress == 7 || port.MAddress == 3 ) {
				return "3b";
			} else {
				if ( port.Modul == null ) {
					return port.MAddress.ToString();
				} else {
					return ( port.Modul.GetPinFromMAddress( port.MAddress ) + 1 ).ToString();
				}
			}
		}

		#region ISerializeMfc Members

		public void Serialize(SerializeMfc serializer, Stream stream) {
			// With MFCONLY set, nothing is written, not even the marker.
			if ( serializer.MFCONLY ) {
				return;
			}

			stream.WriteByte( PIDPortMarker );

			base.Serialize( serializer, stream );
		}

		public void DeSerialize(SerializeMfc serializer, Stream stream) {
			// ReadByte returns -1 at the end of the stream; cast to byte that becomes 255, which
			// fails the marker check and throws.
			byte type = (byte)stream.ReadByte();
			if ( type == PIDPortMarker ) {
				base.DeSerialize( serializer, stream );
			} else {
				throw new NotSupportedException( "Failed to deserializer Digital input port. Expected: 1 but found " + type.ToString() );
			}
		}
		#endregion
	}
}
