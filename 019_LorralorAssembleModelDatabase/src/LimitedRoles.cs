/*
 * Subset of Roles reusing their integer values, so casting between both enums keeps the role.
 */
namespace Lorralor.Assemble.Model.Database
{
    public enum LimitedRoles
    {
        Viewer = Roles.Viewer,
        ExpertViewer = Roles.ExpertViewer,
        Guest = Roles.Guest,
        VisualizationViewer = Roles.VisualizationViewer
    }
}
