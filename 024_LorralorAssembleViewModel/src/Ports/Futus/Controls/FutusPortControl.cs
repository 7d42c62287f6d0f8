/*
 * Base class for Futus port controls: the parameterless constructor binds a DummyPort, and
 * CurrentPort recasts the base port to BasicPortBase.
 */
using System.Windows;
using System.Windows.Controls;
namespace Lorralor.Assemble.ViewModel.Ports.Futus.Controls {
	public class FutusPortControl : PortControl {
		public FutusPortControl() : base( new DummyPort( null, 0 ) ) {
		}
		public FutusPortControl(BasicPortBase currentPort)
			: base( currentPort ) {
		}
		public BasicPortBase CurrentPort {
			get {
				return (BasicPortBase)base.CurrentPort;
			}
		}
	}
}
