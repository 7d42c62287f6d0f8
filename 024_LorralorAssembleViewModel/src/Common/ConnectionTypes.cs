/*
 * Names five connection kinds, numbered 0 to 4 by their declaration order.
 */
namespace Lorralor.Assemble.ViewModel.Common
{
    public enum ConnectionTypes
    {
        Network,

        USB,

        SD,

        Webserver,

        Visualization
    }
}
