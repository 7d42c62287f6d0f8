/*
 * Reports background loading progress as a percentage and an is-loading flag.
 */
using System.Windows;

namespace Lorralor.Assemble.ViewModel
{
	public interface IBackgroundLoader
	{
		int Percentage { get; }

		bool IsLoading { get; }
	}
}
