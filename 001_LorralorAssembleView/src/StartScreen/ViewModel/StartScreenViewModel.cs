/*
 * Empty start screen view model that adds nothing to ViewModelBase.
 */
namespace Lorralor.Assemble.View.StartScreen.ViewModel
{
    using Lorralor.Assemble.ViewModel;

    /// <summary>
    /// ViewModel des StartScreens
    /// </summary>
    public class StartScreenViewModel : ViewModelBase
    {

        public StartScreenViewModel()
        {
        }

    }
}
