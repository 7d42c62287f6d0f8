/*
 * Links a view to its ViewModelBase through a settable ViewModel property.
 */
namespace Lorralor.Assemble.ViewModel
{
	public interface IView
	{
		ViewModelBase ViewModel { get; set; }
	}
}
