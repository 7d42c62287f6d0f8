/*
 * Four server states whose numeric values are set explicitly, with None as 0.
 */
namespace Lorralor.Assemble.ViewModel.Common
{
    public enum ServerStatus
    {
        None = 0,
        Offline = 1,
        NotRegistered = 2,
        Online = 3
    }
}
