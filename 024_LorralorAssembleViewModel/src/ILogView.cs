/*
 * Hands out the log control as a WPF DependencyObject.
 */
using System.Windows;

namespace Lorralor.Assemble.ViewModel
{
	public interface ILogView
	{
		DependencyObject LogControl { get; }
	}
}
