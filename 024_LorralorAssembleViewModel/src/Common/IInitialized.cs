/*
 * Lets callers read IsInitialized and trigger Initialize on implementing objects.
 */
namespace Lorralor.Assemble.ViewModel.Common
{
    public interface IInitialized
    {
        bool IsInitialized { get; }
        void Initialize();
    }
}
