/*
 * Four visibility choices for a device, ranging from Web to NotWeb.
 */
namespace Lorralor.Assemble.ViewModel.Connect
{
    public enum DeviceVisibility
    {
        Web = 0,
        Mobile = 1,
        WebAndMobile = 2,
        NotWeb = 3
    }
}
