/*
 * Both public methods are service operations on the partial UploadService. Each one checks the
 * caller with ValidateUserAndCustomer on a fresh Entities context and logs any exception instead
 * of throwing it. GetTemplateSystems lists the control systems linked to a template, filtered by
 * the caller's role. UploadTemplateToSystem takes a zipped schema for an existing control system
 * and stores the schema blobs. It then rebuilds the system's derived data in a fixed order: live
 * and statistic data, active data, visualization blocks, user assignment, traffic rows, port
 * configs, remote data configs and a sync task. It mixes Entity Framework saves with direct
 * SqlConnection deletes along the way.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lorralor.Assemble.Connect
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Activation;

    using Assemble.Model;
    using Model.Database;
    using Model.Plugins;
    using Model.Points;
    using Model.Ports;
    using Model.Serializer;
    using Model.Statistic;
    using Model.Translation;
    using Model.View.Common;
    using View.Common;
    using View.ViewModel.View.System;
    using View.ViewModel.View.Common;
    using ViewModel.Alarming;
    using ViewModel.Connect;
    using ViewModel.Points;
    using ViewModel.Ports;
    using ViewModel.Statistic;
    using Lorralor.Core.Logging;
    using ViewModel.Visualization;
    using ViewModel.Translation;
    
    public partial class UploadService : IUploadService
    {
        /// <summary>
        /// Returns null when the user or customer check fails, when the role is not 1, 2 or 3, or
        /// when any exception occurs, including a FormatException from a customerId that is not a
        /// valid Guid.
        /// </summary>
        public List<ControlSystem> GetTemplateSystems(string username, string password, string customerId, Guid templateID)
        {
            try
            {
                Log.Info("RequestTemplateSystemsEntity - Received Message from " + username);

                using (var context = new Entities(Lorralor.Assemble.Model.Database.DataConnection.SystemEFConnection))
                {
                    var user = this.ValidateUserAndCustomer(context, username, password, new Guid(customerId));
                    if (user != null)
                    {
                        // The IDs are materialized into a list so the later Contains filter runs
                        // against an in-memory set of Guids.
                        var assignedCustomerSystems = context.ControlSystemToTemplate.Where(x => x.TemplateID == templateID).Select(t => t.ControlSystemID).ToList();
                        // Role 1 gets every system linked to the template, with no check on
                        // whether the user is assigned to it.
                        if (user.RoleID == 1)
                        {
                            return context.ControlSystem.Where(x => assignedCustomerSystems.Contains(x.ControlSystemID)).ToList();
                        }
                        if (user.RoleID == 2 || user.RoleID == 3)
                        {
                            var customerSystems = new List<ControlSystem>();
                            // For roles 2 and 3, the linked systems are loaded first and then
                            // filtered in memory. For example, if a template links systems A, B
                            // and C and the user is only in A's User collection, the result is
                            // just A.
                            var controlSystems = context.ControlSystem.Include("Customer").Where(x => assignedCustomerSystems.Contains(x.ControlSystemID)).ToList();
                            foreach (var system in controlSystems)
                            {
                                if (system.User.FirstOrDefault(u => u.UserID == user.UserID) != null)
                                {
                                    customerSystems.Add(system);
                                }
                            }
                            return customerSystems;
                        }
                    }
                    // Reached when validation returned null or the role matched neither branch.
                    return null;
                }
            }
            catch (Exception e)
            {
                Log.Error("RequestTemplateSystemsEntity", e);
                return null;
            }
        }
        
        /// <summary>
        /// Returns true only after every step has finished. A false result can come from
        /// validation, an empty controlSystemId, an unknown system or any exception. Each
        /// SaveChanges commits on its own, so changes saved before a later failure stay in the
        /// database.
        /// </summary>
        public bool UploadTemplateToSystem(string username, string password, string customerId, string controlSystemId, byte[] schema, byte[] visualizationSchema, byte[] schemaMf)
        {
                    try
                    {
                        using (var context = new Entities(Lorralor.Assemble.Model.Database.DataConnection.SystemEFConnection))
                        {
                            var user = this.ValidateUserAndCustomer(context, username, password, new Guid(customerId));

                            if (user == null)
                            {
                                Log.Fatal(string.Format("Can't find User {0}.", username), null);
                                return false;
                            }

                            new SerializeMfc(false);
                            var isNewUser = false;

                            Log.Info("(SyncControlSystem) - Received Message from " + controlSystemId);

                            // The schema bytes are unzipped and parsed before the controlSystemId
                            // checks run, so a corrupt schema throws and ends in the catch block
                            // even when the ID is empty.
                            var rss = new SchemaRss();
                            rss.CreateFromArrayZipped(schema);

                            var vis = rss.ToVisualizationSchema();
                            Log.Info("(SyncControlSystem) - RSS Guid " + rss.ControlSystemGuid + ", RSS Version " + rss.CurrentVersion.ToString());

                            // The block below always sets exportStatus to Export, so the checks
                            // further down that compare it with Export take their Export branch.
                            var exportStatus = ExportStatus.None;
                            {
                                exportStatus = ExportStatus.Export;
                            }
                            ControlSystem cs = null;

                            if (string.IsNullOrEmpty(controlSystemId))
                            {
                                Log.Fatal(string.Format("CS could not be found."), null);
                                return false;
                            }

                            // The Guid constructor throws a FormatException for a malformed ID,
                            // and that leads to a false return through the catch block.
                            var id = new Guid(controlSystemId);
                            cs = context.ControlSystem.Include("User").FirstOrDefault(x => x.ControlSystemID == id);

                            if (cs == null)
                            {
                                 Log.Warn(string.Format("Can't find ControlSystem with Guid {0} please create new CS via WebApp.", id));
                                 return false;
                            }
                            else
                            {
                               // Attach classobject rssdata
                               if (cs.ControlSystemData == null)
                               {
                                    // A system without a data row gets one built from the three
                                    // uploaded blobs. The blobs are then assigned again
                                    // unconditionally below, so both paths end with the same
                                    // content.
                                    cs.ControlSystemData = ControlSystemData.CreateControlSystemData(cs.ControlSystemID, schema, visualizationSchema, schemaMf);
                                    context.AddToControlSystemData(cs.ControlSystemData);
                               }
                               //assign user
                               if (!cs.User.IsLoaded)
                               {
                                       cs.User.Load();
                               }
                               // isNewUser records that this upload added the link between user
                               // and system, and it later decides whether the user's visualization
                               // access rows are written.
                               if (cs.User.Count(x => x.UserID == user.UserID) == 0)
                               {
                                       cs.User.Add(user);
                                       isNewUser = true;
                               }
                               
                                if (exportStatus == ExportStatus.Export)
                                {
                                    cs.ExportStatus = (byte)exportStatus;
                                }
                            }
                            // These three fields are overwritten on every upload, whether the
                            // ControlSystemData row was just created or already existed.
                            cs.ControlSystemData.SchemaRss = schema;
                            cs.ControlSystemData.Schema = visualizationSchema;
                            cs.ControlSystemData.SchemaMf = schemaMf;
                            cs.SchemaChanged = DateTime.Now;
                            cs.SchemaVersion = vis.Version;
                            cs.DataPoints = rss.GetDataPoints();
                            // This save must come before the SQL deletes below so that the new
                            // schema version and data points are stored before the dependent data
                            // is cleared.
                            context.SaveChanges();
                           

                            using (var connection = new System.Data.SqlClient.SqlConnection(DataConnection.SystemSqlConnection))
                            {
                              connection.Open();
                              // Live data and statistic configuration are removed through a direct
                              // SQL connection outside the EF context, so the context does not
                              // track these deletes.
                              SystemReader.DeleteLiveData(connection, cs);
                              SystemReader.DeleteStatisticConfig(connection, cs);
                            }


                            
                            Log.Info("(SyncControlSystem) - MF Guid " + rss.ControlSystemGuid);

                            Log.Info("(SyncControlSystem) - Creating Active Data " + rss.ControlSystemGuid);

                            // Active data is deleted and then recreated from the visualization
                            // schema's function block, so no rows are left over from the previous
                            // schema.
                            this.DeleteActiveData(cs.ControlSystemID);
                            this.CreateActiveData(cs.ControlSystemID, vis.Functionblock, true);
                            context.SaveChanges();

                            using (var connection = new System.Data.SqlClient.SqlConnection(DataConnection.SystemSqlConnection))
                            {
                                connection.Open();
                                // The old visualization blocks are cleared through SQL before the
                                // loop below adds the new ones to the context, so the old and new
                                // rows do not coexist.
                                SystemReader.DeleteVisualizationBlocks(connection, cs);
                            }
                            context.SaveChanges();

                            // This builds a semicolon-separated list of block IDs. For example,
                            // blocks with IDs a, b and c give "a;b;c", because the separator is
                            // added only when the string is already non-empty. Null entries are
                            // skipped.
                            var functionsBlockIdToDescription = string.Empty;
                            foreach (var visBlock in vis.Functionblock.Visualizations)
                            {
                                if (visBlock != null)
                                {
                                    if (!string.IsNullOrEmpty(functionsBlockIdToDescription))
                                    {
                                        functionsBlockIdToDescription += ";";
                                    }
                                    functionsBlockIdToDescription += visBlock.ID;

                                    // Each block ID must parse as a Guid, or the method fails
                                    // through the catch block. The new rows are committed by the
                                    // next SaveChanges.
                                    var visualizationBlock = VisualizationBlocks.CreateVisualizationBlocks(cs.ControlSystemID, new Guid(visBlock.ID), visBlock.Name);
                                    context.VisualizationBlocks.AddObject(visualizationBlock);
                                }
                            }

                            // Only a user who was newly linked in this call gets the list of block
                            // IDs and the see-all flag, so existing per-user settings are left
                            // alone on re-upload.
                            if (isNewUser)
                            {
                                SystemReader.UpdateControlSystemToUser(cs.ControlSystemID, user.UserID, functionsBlockIdToDescription);
                                SystemReader.UpdateControlSystemToUserSeeAll(cs.ControlSystemID, user.UserID, true);
                            }
                            #region SystemUpdater

                            Log.Info("(SyncControlSystem) - Creating Monitoring Traffic Structure for system " + rss.ControlSystemGuid);

                            SystemReader.InsertTrafficRows(context, cs);

                            // remote connections
                            Log.Info("(SyncControlSystem) - Creating Control Systems Remote Connections for system " + rss.ControlSystemGuid);

                            {
                                var portConfigs = new List<NetPortConfig>();
                                // Each ExternalAccessServer port is inserted or replaced, and the
                                // resulting configs are collected so stale rows can be found next.
                                foreach (var rssPort in rss.GetPorts(PortTypes.ExternalAccessServer))
                                {
                                    portConfigs.Add(this.InsertOrReplacePortConfig(context, cs, rssPort, false));
                                }
                                // Any stored NetPortConfig for this system whose DeviceID did not
                                // appear among the uploaded ports is deleted, so the table ends up
                                // matching the schema's port list.
                                foreach (var portConfig in context.NetPortConfig.Where(data => data.ControlSystemID == cs.ControlSystemID))
                                {
                                    if (portConfigs.FirstOrDefault(data => data.DeviceID == portConfig.DeviceID) == null)
                                    {
                                        context.DeleteObject(portConfig);
                                    }
                                }
                                context.SaveChanges();
                            }

                            // remote data connections
                            Log.Info("(SyncControlSystem) - Creating Control Systems Remote Data Connections for system " + rss.ControlSystemGuid);

                            {
                                var portConfigs = new List<RemoteDataConfig>();
                                // Serial and Unknown connectors are excluded, so stored
                                // RemoteDataConfig rows for such ports fall out in the stale-row
                                // pass below.
                                foreach (var rssPort in rss.GetPorts(PortTypes.RemoteData).Where(port => port.ConnectorType != EConnectorType.Serial && port.ConnectorType != EConnectorType.Unknown))
                                {
                                    portConfigs.Add(this.InsertOrReplaceRemoteDataConfig(context, cs, rssPort));
                                }
                                foreach (var portConfig in context.RemoteDataConfig.Where(data => data.ControlSystemID == cs.ControlSystemID))
                                {
                                    if (portConfigs.FirstOrDefault(data => data.DeviceID == portConfig.DeviceID) == null)
                                    {
                                        context.DeleteObject(portConfig);
                                    }
                                }
                                context.SaveChanges();
                            }

                            if (exportStatus == ExportStatus.Export)
                            {
                                // A Sync task is queued for the system under a fixed Guid, using
                                // insert-or-replace so that repeated uploads keep a single task
                                // row.
                                SystemReader.InsertOrReplaceControlSystemTask(
                                    cs.ControlSystemID, ControlSystemTaskType.Sync, new Guid("5d5fce70-a1b1-4a8c-9a59-fc4459f43c15"));
                            }

                            #endregion
                            // The action log records the upload under the validated user's ID with
                            // the system name and Guid.
                            this.InsertLog(context, user.UserID, ActionLogType.SystemUploaded, string.Format("{0} Id({1}) wurde aktualisiert!", cs.Name, cs.ControlSystemID.ToString()));
                            Log.Info("(SyncControlSystem) - End creating Systemtemplate for " + rss.ControlSystemGuid);
                            return true;
                        }

                    }

                    catch (Exception e)
                    {
                        // The error is logged as Fatal and reported as false instead of being
                        // thrown to the service caller.
                        Log.Fatal("(UploadTemplateToSystem) - Exception.", e);
                        return false;
                    }
        }
    }
}
