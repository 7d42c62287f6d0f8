namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Alle Rollen
    /// Achtung!!! die Reihenfolge und den Int-Wert nicht ändern!!!
    /// </summary>
    public enum Roles
    {
        /// <summary>
        /// The numbers match the RoleDbid values given in each comment, so renumbering would break
        /// that mapping; 0 is not a role.
        /// </summary>
        SystemAdministrator = 1,// Systemadministrator RoleDbid = 1

        Administrator = 2,// Gruppenadministrator RoleDbid = 2
        ExpertViewer = 3, // Experte RoleDbid = 3
        Viewer = 4,// User RoleDbid = 4
        Guest = 5,// Guest RoleDbid = 5
        /// <summary>
        /// The gap after 5 is intended, because the value has to equal RoleDbid 10.
        /// </summary>
        VisualizationViewer = 10 // RoleDbid = 10
    };
}
