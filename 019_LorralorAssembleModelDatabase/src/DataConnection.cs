namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Builds Entity Framework and plain SQL connection strings from values held in static fields,
    /// so every caller in the process shares one setting.
    /// </summary>
    public class DataConnection
    {
        private static string _systemConnection;
        private static string _licensingConnection;

        /// <summary>
        /// Initializes the specified system connection.
        /// </summary>
        /// <param name="systemConnection">The system connection.</param>
        /// <param name="licensingConnection">The licensing connection.</param>
        public static void Initialize(string systemConnection, string licensingConnection)
        {
            // Initialize must run before any getter below; until then both fields are null and the
            // formatted strings carry an empty provider connection string.
            _systemConnection = systemConnection;
            _licensingConnection = licensingConnection;
        }

        /// <summary>
        /// Gets the system entities connection.
        /// </summary>
        /// <value>The system connection.</value>
        public static string SystemEFConnection
        {
            // The connection string is wrapped in single quotes, so a value that itself contains a
            // single quote breaks the format; MultipleActiveResultSets is appended after it, so
            // the passed value must not end in a semicolon.
            get { return string.Format("metadata=res://*/Database.DatabaseModel.csdl|res://*/Database.DatabaseModel.ssdl|res://*/Database.DatabaseModel.msl;provider=System.Data.SqlClient;provider connection string='{0};MultipleActiveResultSets=True'", _systemConnection); }
        }

        /// <summary>
        /// Gets the licensing entities connection.
        /// </summary>
        /// <value>The licensing connection.</value>
        public static string LicensingEFConnection
        {
            // Same layout as the system string but points at the licensing model's metadata
            // resources; the resource names must match the embedded model files.
            get { return string.Format("metadata=res://*/Database.LicensingDatabaseModel.csdl|res://*/Database.LicensingDatabaseModel.ssdl|res://*/Database.LicensingDatabaseModel.msl;provider=System.Data.SqlClient;provider connection string='{0};MultipleActiveResultSets=True'", _licensingConnection); }
        }

        /// <summary>
        /// Gets the system SQL connection.
        /// </summary>
        /// <value>The system SQL connection.</value>
        public static string SystemSqlConnection
        {
            // Returns the raw value given to Initialize, without the Entity Framework wrapper, for
            // direct SqlClient use.
            get { return _systemConnection; }
        }

        /// <summary>
        /// The software SQL connection
        /// </summary>
        public static string Connection
        {
            // These getters return fixed text and ignore the values given to Initialize.
            get { return "<APPLICATION_CONNECTION>"; }
        }

        /// <summary>
        /// The software SQL connection
        /// </summary>
        public static string SqlConnection
        {
            get { return "<SQL_CONNECTION>"; }
        }

        /// <summary>
        /// The licensing SQL connection
        /// </summary>
        public static string LicensingConnection
        {
            get { return "<LICENSING_CONNECTION>"; }
        }

    }
}
