/*
 * Watches the system database for control systems whose VisualizationOnline stamp has moved and
 * reports them through VisualizationOnlineChanged. Start enables SqlDependency notifications for
 * the connection string and runs Refresh. Refresh queries the changed rows and registers a
 * one-time dependency on that same query. When the dependency fires, Dependency_OnChange
 * unsubscribes and calls Refresh, which registers the next one. Stop ends the notification
 * listener.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Lorralor.Assemble.Model.Database;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Model.Communication
{
    public static class SqlChangeTracker
    {
        /// <summary>
        /// Lower time bound for the query; it is set to the UTC time of the first Refresh and moves
        /// forward only when a query returns rows.
        /// </summary>
        private static DateTime trackMinutesOnlineTime = DateTime.MinValue;

        public static void Start()
        {
            SqlDependency.Start(DataConnection.SystemSqlConnection);

            Log.Info("SqlChangeTracker started");

            Refresh();
        }

        public static void Stop()
        {
            SqlDependency.Stop(DataConnection.SystemSqlConnection);
            Log.Info("SqlChangeTracker stopped!");
        }
         
        private static void Refresh()
        {
            if (trackMinutesOnlineTime == DateTime.MinValue)
                trackMinutesOnlineTime = DateTime.Now.ToUniversalTime();

            var result = new List<ControlSystem>();

            using (var conn = new SqlConnection(DataConnection.SystemSqlConnection))
            {
                try
                {
                    conn.Open();

                    const string command = "SELECT ControlSystemID, VisualizationOnline FROM [System].dbo.ControlSystem " +
                                           "WHERE VisualizationOnline <> TrackMinutesOnline AND TrackMinutesOnline IS NOT NULL AND VisualizationOnline >= @fromTime";
                    using (var cmd = new SqlCommand(command, conn))
                    {
                        cmd.Parameters.AddWithValue("@fromTime", trackMinutesOnlineTime);

                        // The dependency is attached before ExecuteReader, as SqlDependency
                        // requires, so the notification covers this exact query.
                        var sqlDependency = new SqlDependency(cmd);
                        sqlDependency.OnChange += Dependency_OnChange;
                        SqlDataReader reader = cmd.ExecuteReader();
                        using(reader)
                        {
                        while (reader.Read())
                            {
                                ControlSystem csystem = new ControlSystem();
                                csystem.ControlSystemID = reader.GetGuid(0);
                                csystem.VisualizationOnline = reader.GetDateTime(1);
                                result.Add(csystem);
                            }
                        }

                        if (result.Count > 0)
                            trackMinutesOnlineTime = DateTime.Now.ToUniversalTime();

                        // Raised even when no rows came back; handlers receive the list of changed
                        // systems as the sender, not as event arguments.
                        TriggerVisualizationOnlineChanged(result);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("SqlChangeTracker.Refresh fail!", ex);
                }
            }
        }

        /// <summary>
        /// A registration fires at most once, so removing the handler and calling Refresh is what
        /// keeps the watch going.
        /// </summary>
        private static void Dependency_OnChange(object sender, SqlNotificationEventArgs e)
        {
            //Remove subscription (OneTime)
            (sender as SqlDependency).OnChange -= new OnChangeEventHandler(Dependency_OnChange);

            Refresh();
        }

        public static event EventHandler VisualizationOnlineChanged;

        private static void TriggerVisualizationOnlineChanged(List<ControlSystem> changedCS)
        {
            if (VisualizationOnlineChanged != null)
                VisualizationOnlineChanged.Invoke(changedCS, new System.EventArgs());
        }
    }
}
