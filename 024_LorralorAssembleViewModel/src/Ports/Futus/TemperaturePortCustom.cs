using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Futus;
using System;
using System.Windows.Controls;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    /// <summary>
    /// Temperature input port that exposes a single designer type and hands out its own run-time
    /// control; all three constructors end in the one taking the MFC port, so Init always runs.
    /// </summary>
    public class TemperaturePortCustom : TemperaturePort
    {
        /// <summary>
        /// Erstellt einen benutzerdefinierten Temperatur-Port an einem Modul.
        /// </summary>
        public TemperaturePortCustom(ModulBase parent, UInt16 iMAddress)
            : this(new TemperaturePortCustomMfc(parent.ModulMfc, iMAddress))
        {

        }
        /// <summary>
        /// Erstellt einen benutzerdefinierten Temperatur-Port an einem Funktionsblock.
        /// </summary>
        /// <param name="fb">Ressource auf der sich der IO befindet (z.B. Scada Modul)</param>
        /// <param name="iFBAddress">Die Adresse welche am Scada-Modul vergeben wurde.</param>
        public TemperaturePortCustom(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new TemperaturePortCustomMfc(fb, iFBAddress))
        {

        }

        /// <summary>
        /// Erstellt einen benutzerdefinierten Temperatur-Port.
        /// </summary>
        /// <param name="mfcPort">Der zugehörige Port vom MFC</param>
        public TemperaturePortCustom(TemperaturePortCustomMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }
        private void Init()
        {
            ResourceName = "Ausloeser";
            // The display image then depends on the selected designer type.
            HasTypeDependendDisplayImage = true;
            // The list is cleared before adding, so this port offers only the temperature input
            // type, whatever the base class put there.
            DesignerTypes.Clear();
            AddDesignerType((byte)TemperaturePortType.Custom, TemperaturePortType.Custom.ToString());

        }

        /// <summary>
        /// Jeder Port hat ein Kontroll-Element welches der Port zurückgibt
        /// Das Kontroll-Element wird zur Programmier-Zeit für die Kommunikation bereits eingebaut
        /// </summary>
        public override object GetPortControl()
        {
            // A new control is created on every call; callers get no shared instance.
            return new TemperatureCustom();
        }
    }
}
