/*
 * Bundles a port and an arbitrary parameter object into one value, fixed in the constructor, so
 * both travel as a single argument.
 */
using System.Windows.Controls;

namespace Lorralor.Assemble.View.Controls
{
	public class PortParameter
	{
		public PortParameter(Lorralor.Assemble.ViewModel.Ports.PortBase port, object parameter)
		{
			this.Port = port;
			this.Parameter = parameter;
		}
		public Lorralor.Assemble.ViewModel.Ports.PortBase Port { get; private set; }
		public object Parameter { get; private set; }
	}
}
