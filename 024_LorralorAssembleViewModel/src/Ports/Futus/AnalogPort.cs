/*
 * Analog I/O port view model: the configured AnalogPortType picks the toolbox control, whether
 * IdentifierName is hidden from the property grid, and whether the PortConnectorAttribute on
 * IdentifierName shows IsFBIn. Init registers the selectable types, fewer of them when the owning
 * module's type is 11, and subscribes to the model's ConfigChanged so that SetAttrbitues reruns on
 * each configuration change. Dispose removes that handler. The simulation settings held here are
 * serialized ahead of the base data in format version 2, while version 1 streams carry only base
 * data.
 */
namespace Lorralor.Assemble.ViewModel.Ports.Futus {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Windows.Controls;
	using Connect;
	using global::Lorralor.Assemble.View.Common.PropertyGridControls;
	using global::Lorralor.Assemble.View.Common.PropertyGridControls.Attributes;
	using Model.Common;
	using Model.Connect;
	using Model.Ports;
	using Model.Ports.Futus;
	using Model.Serializer;
	using Core.PropertyGrid;
	using global::Lorralor.Assemble.ViewModel.Ports.Controls.Futus;

	public class AnalogPort : BasicPortBase, ITimedGetValue, IOutputPort, IPropertyGridFilter, IDynamicAttributes, ISerializeMfc, ISimulate {
		/// <summary>
		/// Simulation settings. Only the raise/fall pair is kept mutually exclusive, by their
		/// setters.
		/// </summary>
		private bool _simulate;
		private bool _simulateRaise;
		private DoubleN               _simulateMax;
		private DoubleN               _simulateMin;
		private DoubleN               _simulateRaiseValue;
		private bool                  _simulateFall;
		private DoubleN               _simulateFallValue;
		
		/// <summary>
		/// Version 2 is always written. DeSerialize still reads version 1 streams.
		/// </summary>
		private const byte _ucVersion = 2;

		public AnalogPort(Modules.ModulBase parent, ushort iMAddress) : this(new AnalogPortMfc(parent.ModulMfc, iMAddress)) {
			InitModul(parent);
		}

		public AnalogPort(FunctionBlockRss fb, ushort iFBAddress) : this(new AnalogPortMfc(fb, iFBAddress)) {
		}


		/// <summary>
		///   Anzeige Text für Total Wert
		/// </summary>
		public string DisplayTotalValue {
			// Formats the model's Total value with its default ToString, so the text follows the
			// current culture.
			get { return ((AnalogPortMfc) PortMfc).Total.Value.ToString(); }
		}

		/// <summary>
		/// Names of properties to hide in the property grid. SetAttrbitues rebuilds the list, and
		/// it starts out empty.
		/// </summary>
		private List<string> _excludedProperties = new List<string>();

		/// <summary>
		///   Konstruktor
		/// </summary>
		public AnalogPort(AnalogPortMfc mfcPort) : base(mfcPort) {
			Init();
		}

		/// <summary>
		///   Initialisierung nach Konstruktion
		/// </summary>
		private void Init() {
			ResourceName = "FX_PORT_ANALOG";
			HasTypeDependendDisplayImage = true;
			AddDesignerType((byte)AnalogPortType.None, AnalogPortType.None.ToString());
			// For module type 11 the input types and the 4–20 mA and PWM outputs are skipped,
			// which leaves only None and Ausgang_010V.
			if(PortMfc == null || PortMfc.Modul == null || PortMfc.Modul.ModulType != 11) AddDesignerType((byte)AnalogPortType.Eingang_010V, AnalogPortType.Eingang_010V.ToString());
			AddDesignerType((byte)AnalogPortType.Ausgang_010V, AnalogPortType.Ausgang_010V.ToString());
			if(PortMfc == null || PortMfc.Modul == null || PortMfc.Modul.ModulType != 11) {
				AddDesignerType((byte)AnalogPortType.Eingang_420MA, AnalogPortType.Eingang_420MA.ToString());
				AddDesignerType((byte)AnalogPortType.Ausgang_420MA, AnalogPortType.Ausgang_420MA.ToString());
				AddDesignerType((byte)AnalogPortType.Eingang_PWM, AnalogPortType.Eingang_PWM.ToString());
				AddDesignerType((byte)AnalogPortType.Ausgang_PWM, AnalogPortType.Ausgang_PWM.ToString());
			}
			// Unsubscribed in Dispose. Without that, the model port would keep calling this view
			// model after disposal.
			PortMfc.ConfigChanged += OnConfigChanged;
		}

		/// <summary>
		///   Freigabe
		/// </summary>
		public override void Dispose() {
			PortMfc.ConfigChanged -= OnConfigChanged;
			base.Dispose();
		}

		/// <summary>
		///   mit Einführung der Inputs
		/// </summary>
		public void AddInputTypes() {
			// Init never adds these two types. GetPortControl has no case for them, so they get
			// the generic PortControl.
			AddDesignerType((byte) AnalogPortType.Eingang_Stroemung, AnalogPortType.Eingang_Stroemung.ToString());
			AddDesignerType((byte) AnalogPortType.Eingang_Impuls, AnalogPortType.Eingang_Impuls.ToString());
		}

		/// <summary>
		///   Konfiguration geändert
		/// </summary>
		/// <param name="portBase"></param>
		private void OnConfigChanged(object portBase) {
			SetAttrbitues();
		}

		/// <summary>
		///   Port Attribute anpassen
		/// </summary>
		private void SetAttrbitues() {
			var analogPortType = (AnalogPortType) PortMfc.ConfigType;
			// Clearing first lets IdentifierName show again when the type changes from an output
			// to an input.
			ExcludedProperties.Clear();
			// The PortConnectorAttribute instance that TypeDescriptor returns for IdentifierName
			// is changed in place by each case below.
			var at = (PortConnectorAttribute) TypeDescriptor.GetProperties(this)[nameof(IdentifierName)].Attributes[typeof(PortConnectorAttribute)];
			// The three output types (Ausgang_010V, Ausgang_PWM and Ausgang_420MA) hide
			// IdentifierName and set ShowIsFBIn to true. Every other type, including unlisted
			// ones, sets it to false.
			switch(analogPortType) {
				case AnalogPortType.None:
					at.ShowIsFBIn = false;
					break;
				case AnalogPortType.Eingang_010V:
					at.ShowIsFBIn = false;
					break;
				case AnalogPortType.Ausgang_010V:
					ExcludedProperties.Add(nameof(IdentifierName));
					at.ShowIsFBIn = true;
					break;
				case AnalogPortType.Eingang_420MA:
					at.ShowIsFBIn = false;
					break;
				case AnalogPortType.Eingang_PWM:
					at.ShowIsFBIn = false;
					break;
				case AnalogPortType.Ausgang_PWM:
					ExcludedProperties.Add(nameof(IdentifierName));
					at.ShowIsFBIn = true;
					break;
				case AnalogPortType.Ausgang_420MA:
					ExcludedProperties.Add(nameof(IdentifierName));
					at.ShowIsFBIn = true;
					break;
				default:
			
					at.ShowIsFBIn = false;
					break;
			}
		}

		/// <summary>
		///   Abfrage Typennamen
		/// </summary>
		/// <returns>
		///   <see cref="string" />
		/// </returns>
		public override string GetCurrentTypeName() {
			// Cast of ConfigType to AnalogPortType. An undefined value prints as its number.
			return ((AnalogPortType) PortMfc.ConfigType).ToString();
		}

		/// <summary>
		///   Prüfung ob die von Externen nach extern änderbar-Property angezeigt werden soll
		/// </summary>
		/// <returns></returns>
		public static bool ShowExternChangeable() {
			// Returns true unconditionally.
			return true;
		}



		/// <summary>
		///   Abfrage de Anzeigecontrols für die Designer Toolbox
		/// </summary>
		/// <returns>
		///   <see cref="UserControl" />
		/// </returns>
		public override object GetPortControl() {
			switch((AnalogPortType) PortMfc.ConfigType) {
				// Spannungseingang
				case AnalogPortType.Eingang_010V:
					return new Analog_Eingang_010V();
				// Stromeingang
				case AnalogPortType.Eingang_420MA:
					return new Analog_Eingang_420MA();
				// Stromausgang
				case AnalogPortType.Ausgang_420MA:
					return new Analog_Ausgang_420MA();
				//Spannungsausgang
				case AnalogPortType.Ausgang_010V:
					return new Analog_Ausgang_010V();
				// PWM Spannungseingang
				case AnalogPortType.Eingang_PWM:
					return new Analog_Eingang_PWM();
				// PWM Stromausgang 
				case AnalogPortType.Ausgang_PWM:
					return new Analog_Ausgang_PWM();
				default:
					// None and any unlisted type fall back to the generic port control.
					return new PortControl();
			}
		}

		#region Properties für den PropertyEditor

		/// <summary>
		///   Wert des Ports
		/// </summary>
		[Category("Eingänge")]
		[Browsable(true)]
		[Editor(typeof(PortConnectorDoubleEditor), typeof(ExtendedPorpertyValueEditor))]
		[PropertyOrder(1)]
		[PortConnector(false, true, false)]
		public PortConnectorEntry PGI_Current {
			get {
				// Looks up, in the model's connector list, the entry whose ConID equals that of
				// the model's Current connector.
				return ((PortBaseMfc) PortMfc).ConnectorList.FindConnectorEntryByConID(PortMfc.Current.ConID);
			}
		}

		/// <summary>
		///   Name, unter dem der Port angesprochen wird (der Name des Ports)
		/// </summary>
		[Category("Eingänge")]
		[Browsable(true)]
		[PropertyOrder(2)]
		[PortConnector(true, false, false)]
		public string IdentifierName {
			get { return CustomName; }
			set { CustomName = value; }
		}

		public List<string> ExcludedProperties {
			get => _excludedProperties;
			set => _excludedProperties = value;
		}

		/// <summary>
		/// Public entry point to SetAttrbitues. Init does not call it, so the exclusions and the
		/// IsFBIn flag are applied only here or on a ConfigChanged event.
		/// </summary>
		public void SetAttributes() {
			SetAttrbitues();
		}
		#endregion Properties für den PropertyEditor

		#region Simulater
		
				public bool Simulate
				{
					get { return _simulate; }
					set { _simulate = value; OnPropertyChanged("Simulate"); }
				}

				public bool SimulateRaise
				{
        	            get { return _simulateRaise; }
        	            // Setting true clears SimulateFall. Setting false leaves it unchanged.
        	            // Trace: SimulateRaise = true sets SimulateFall = false, whose setter does
        	            // nothing further because its value is false, so there is no loop.
        	            set { _simulateRaise = value;	if (value) SimulateFall = false; OnPropertyChanged("SimulateRaise"); }
				}

				public DoubleN SimulateMax
				{
					get { return _simulateMax; }
					set { _simulateMax = value;  OnPropertyChanged("SimulateMax"); }
				}

				public DoubleN SimulateMin
				{
					get { return _simulateMin; }
					set { _simulateMin = value;  OnPropertyChanged("SimulateMin"); }
				}

				public DoubleN SimulateRaiseValue
				{
					get { return _simulateRaiseValue; }
					set { _simulateRaiseValue = value; OnPropertyChanged("SimulateRaiseValue"); }
				}


				public bool SimulateFall
				{
					get { return _simulateFall; }
					// Mirror of SimulateRaise: setting true clears SimulateRaise, and setting
					// false leaves SimulateRaise unchanged.
					set { _simulateFall = value; if (value) SimulateRaise = false; OnPropertyChanged("SimulateFall"); }
				}

				public DoubleN SimulateFallValue
				{
					get { return _simulateFallValue; }
					set { _simulateFallValue = value;  OnPropertyChanged("SimulateFallValue"); }
				}

			

		#endregion Simulater
		
		
		#region Serializer

		/// <summary>
		/// Applies the hint version to the model port's serialize compatibility and flags
		/// _featuresChanged before the base handling runs.
		/// </summary>
		internal override void SetPortCompatibility(SerializeVersion version, SerializeVersion versionhint)
		{
			((PortBaseMfc)PortMfc).SetSerializeCompatiblity(versionhint);
			_featuresChanged = true;
			base.SetPortCompatibility(version, versionhint);
		}

		/// <summary>
		/// Without a hint, manual mode is turned off and compatibility is fixed at v5, ahead of the
		/// base handling.
		/// </summary>
		internal override void SetPortCompatibility(SerializeVersion version)
		{
			// Manual deaktivieren(Defaultwerte):
			((IManualModeMfc)PortMfc).ManualModeIsActive = false;
			((PortBaseMfc)PortMfc).SetSerializeCompatiblity(SerializeVersion.v5);
			_featuresChanged = true;
			base.SetPortCompatibility(version);
		}

		

		/// <summary>
		///   Object serialisieren
		/// </summary>
		public void Serialize(SerializeMfc serializer, Stream stream) {
			// Under MFCONLY nothing is written. Otherwise the stream holds the version byte, then
			// the simulation settings, then the base data.
			if (serializer.MFCONLY) return;
			stream.WriteByte(_ucVersion);
			
			// Simulate
			SimulateSerialzer.SerializeSimulate(this, serializer, stream);
			// Basics
			base.Serialize(serializer, stream);
		}

		/// <summary>
		///   Object deserialisieren
		/// </summary>
		public void DeSerialize(SerializeMfc serializer, Stream stream) {
			// Version 1 reads only the base data, so the simulation fields keep their defaults.
			// Version 2 reads the simulation settings first, in the order Serialize wrote them. An
			// exhausted stream yields 255 and throws.
			var iVersion = (byte) stream.ReadByte();
			switch(iVersion) {
				case 1:
					base.DeSerialize(serializer, stream);
					break;
				case 2:
					SimulateSerialzer.DeserializeSimulate(this, serializer, stream);
					base.DeSerialize(serializer, stream);
					break;
				default:
					throw new NotSupportedException("Port Version nicht unterstützt: " + iVersion);
			}
		}

		#endregion Serializer
	}
}
