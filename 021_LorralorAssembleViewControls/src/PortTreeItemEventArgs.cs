/*
 * Carries a port together with the function block passed as its parent, as one payload. Both are
 * set in the constructor and can be reassigned later.
 */
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.View.Controls
{
	public class PortTreeItemEventArgs
	{
		public PortTreeItemEventArgs(PortBase item, FunctionBlockRss parent)
		{
			this.Item = item;
			this.Parent = parent;
		}

		private FunctionBlockRss parent;

		public FunctionBlockRss Parent
		{
			get { return parent; }
			set { parent = value; }
		}
	
		private PortBase item;

		public PortBase Item
		{
			get { return item; }
			set { item = value; }
		}
	}
}
