/*
 * Visualization block kinds stored as ushort, starting at 1 with no member for zero.
 */
namespace Lorralor.Assemble.ViewModel.Connect
{
    public enum VisualizationBlockTypes : ushort
    {
        HeatingCircuitBlock = 1
        , OverviewPlaceholderBlock = 2
    }
}
