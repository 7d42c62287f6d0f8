/*
 * Handles upload and lookup calls of a WCF service against the system database. Most operations
 * open an Entities context, check the caller with Authenticate against the customer Guid, and then
 * read or write records for an overview, a control system, the caller's message settings,
 * templates or a custom design. UploadOverview stores the uploaded schema bytes on an Overview row
 * and rebuilds that overview's function block references through plain SQL in one transaction.
 * UploadStatisticConfig replaces a control system's statistic rows from an uploaded schema, and
 * UploadMessageConfig merges message settings into the user's list. Every exception is caught,
 * logged and turned into false or null.
 */
using System.Collections.Generic;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.Model.Operate;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Serializer;
using Lorralor.Assemble.ViewModel.Station;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Model.Connect.PebbConnection;

namespace Lorralor.Assemble.Connect
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(Namespace = "http://www.lorralor.example/Assemble/UploadService")]
    public partial class UploadService : IUploadService
    {
        #region Methods

        /// <summary>
        /// Saves both schema blobs of a control system on its Overview row and refreshes the list
        /// of objects the visualization schema references. Returns true only after the EF changes,
        /// the SQL reference rows and the action log entry are all written; a failed login, an
        /// empty controlSystemId or any exception gives false.
        /// </summary>
        public bool UploadOverview(string username, string password, string customerId, string controlSystemId, string controlSystemName, Byte[] schema, Byte[] visualizationSchema)
        {
            try
            {
                using (var db = new Entities(DataConnection.SystemEFConnection))
                {
                    // A customerId that is not a valid Guid throws here and ends in the catch
                    // block, so the call returns false instead of faulting.
                    var user = this.Authenticate(db, username, password, new Guid(customerId));
                    if (user == null)
                    {
                        Log.Fatal(string.Format("UploadStatistic: Benutzer ({0}) wurde nicht gefunden oder falsches Passwort!", username));
                        return false;
                    }


                    var fbDriver = new SerializeMfc(false);

                    Log.Info("UploadOverview: Analyze Schema for ControlSystemGuid: " + controlSystemId + " ...");

                    // The zipped schema is unpacked and parsed before the controlSystemId check,
                    // so a malformed upload fails with an exception even when the id would also
                    // have been rejected.
                    var tempSchema = new SchemaRss();
                    tempSchema.CreateFromArrayZipped(schema);
                    var schemaVisualization = tempSchema.ToVisualizationSchema();

                    Log.Info("UploadOverview: " + tempSchema.ControlSystemGuid + " is valid. " + tempSchema.CurrentVersion.ToString() + " entries.");

                    Overview loadedOverview = null;

                    // Without a control system id there is no key to look up or create an Overview
                    // row, so the upload is refused.
                    if (String.IsNullOrEmpty(controlSystemId))
                    {
                        Log.Fatal(string.Format("UploadOverview: Benutzer hat Debugmode aktiviert. Kann keine Plant Overview laden!"));
                        return false;
                    }
                    else
                    {
                        var ctrlSysId = new Guid(controlSystemId);
                        // The overview shares its key with the control system, so the control
                        // system Guid is used directly as the OverviewID.
                        loadedOverview = db.Overview.FirstOrDefault(o => o.OverviewID == ctrlSysId);

                        // An unknown id is not an error: a new Overview row is created and saved
                        // at once, then filled by the same assignments as an existing row.
                        if (loadedOverview == null)
                        {
                            if (String.IsNullOrEmpty(controlSystemName))
                            {
                                // A missing name becomes "Default Name" before it is used both for
                                // the new row and for the Name assignment below.
                                controlSystemName = "Default Name";
                            }
                            loadedOverview = Overview.CreateOverview(ctrlSysId, controlSystemName, true);
                            loadedOverview.SchemaVersion = schemaVisualization.Version;
                            db.AddToOverview(loadedOverview);
                            db.SaveChanges();
                            Log.Warn(String.Format("UploadOverview: Unbekanntes systemId ({0}), neue OverviewID ({1}) erstellt!", ctrlSysId, loadedOverview.OverviewID));
                        }

                        // Both the raw zipped schema and the separately uploaded visualization
                        // schema are stored; SchemaChanged uses local server time.
                        loadedOverview.SchemaRSS = schema;
                        loadedOverview.Name = controlSystemName;
                        loadedOverview.Schema = visualizationSchema;
                        loadedOverview.SchemaChanged = DateTime.Now;
                        loadedOverview.SchemaVersion = schemaVisualization.Version;
                        db.SaveChanges();
                    }

                    #region Store References of Translation Marking

                    Log.Info("UploadOverview: References of ControlSystemGuid: " + tempSchema.ControlSystemGuid + " wurden gesichert...");

                    // The assigned objects come from the visualization schema produced from the
                    // parsed upload, not from the visualizationSchema parameter.
                    var assignedObjects = schemaVisualization.GetAssignedObjects();

                    using (var connection = new SqlConnection(DataConnection.SystemSqlConnection))
                    {
                        connection.Open();
                        // All existing reference rows for this overview are removed first, on the
                        // open connection but before the transaction starts, so the inserts below
                        // replace the old set rather than adding to it.
                        SystemReader.DeleteOverviewConfigs(connection, loadedOverview);

                        using (var transaction = connection.BeginTransaction())
                        {
                            foreach (var assignedObject in assignedObjects)
                            {
                                // Objects without a control system Guid cannot be stored as a
                                // reference and are skipped.
                                if (String.IsNullOrEmpty(assignedObject.ControlSystemGuid))
                                    continue;

                                // An object bound to a control system but to no function block is
                                // stored with the empty Guid and address 0, so it still yields a
                                // row.
                                if (String.IsNullOrEmpty(assignedObject.FunctionBlockGuid))
                                {
                                    assignedObject.FunctionBlockGuid = Guid.Empty.ToString("");
                                    assignedObject.FBAddress = 0;
                                }

                                Guid controlSystemGuid;
                                bool controlSystemGuidValid = Guid.TryParse(assignedObject.ControlSystemGuid, out controlSystemGuid);
                                Guid functionBlockGuid;
                                bool functionBlockGuidValid = Guid.TryParse(assignedObject.FunctionBlockGuid, out functionBlockGuid);

                                // A row is inserted only when both Guids parse; with the
                                // non-short-circuit operator both TryParse calls have already run
                                // either way.
                                if (controlSystemGuidValid & functionBlockGuidValid)
                                {
                                    // FBAddress is narrowed to short for the SQL insert.
                                    SystemReader.InsertOverviewConfig(connection, transaction, loadedOverview.OverviewID, controlSystemGuid, functionBlockGuid, (short)assignedObject.FBAddress);
                                }
                                else
                                {
                                    Log.Warn(String.Format("", assignedObject.ControlSystemGuid, assignedObject.FunctionBlockGuid));
                                }
                            }
                            // Commit happens only after every object is processed; an exception
                            // inside the loop leaves the transaction uncommitted when it is
                            // disposed, so no inserts from this call remain.
                            transaction.Commit();
                        }
                    }

                    #endregion

                    db.SaveChanges();

                    this.CreateActionLog(db, user.UserID, ActionLogType.UploadOverview, loadedOverview.Name + ": überschreibe Datensatz mit ID: " + loadedOverview.OverviewID.ToString() + ".");

                    Log.Info("UploadOverview: ControlSystemGuid: " + tempSchema.ControlSystemGuid + " wurde erfolgreich gesichert!");

                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("UploadStatistic: Schwerwiegender Fehler ist aufgetreten!", ex);
                return false;
            }
        }

        /// <summary>
        /// Replaces all statistic configuration rows of one existing control system with those read
        /// from an uploaded zipped schema and stores the schema's statistic mode on the control
        /// system. Unlike UploadOverview, an unknown control system is not created: the call logs a
        /// warning and returns false.
        /// </summary>
        public bool UploadStatisticConfig(string username, string password, string customerId, string constrolSystemId, Byte[] visualizationSchema)
        {
            try
            {
                var fbDriver = new SerializeMfc(false);
                Log.Info("UploadStatisticConfig: Analyze Schema for ControlSystemGuid: " + constrolSystemId + " ...");

                ControlSystem controlSystem = null;

                using (var db = new Entities(DataConnection.SystemEFConnection))
                {
                    var user = this.Authenticate(db, username, password, new Guid(customerId));
                    if (user == null)
                    {
                        Log.Fatal(string.Format("UploadStatistic: Benutzer ({0}) wurde nicht gefunden oder falsches Passwort!", username));
                        return false;
                    }


                    // An empty id returns false without a log entry.
                    if (String.IsNullOrEmpty(constrolSystemId))
                        return false;

                    var controlSysId = new Guid(constrolSystemId);
                    controlSystem = db.ControlSystem.Include("Overview").FirstOrDefault(o => o.ControlSystemID == controlSysId);

                    if (controlSystem == null)
                    {
                        Log.Warn(String.Format("UploadStatistic: Unbekanntes systemId ({0}), kann keine Statistic-Config anlegen!", controlSysId));
                        return false;
                    }

                    // Existing rows are deleted and the deletion is saved here, before the
                    // uploaded schema is unzipped and read.
                    var tmpStatisticConfig = db.StatisticConfig.Where(s => s.ControlSystemID == controlSystem.ControlSystemID).ToList();
                    foreach (var statisticConfig in tmpStatisticConfig)
                    {
                        db.DeleteObject(statisticConfig);
                    }
                    db.SaveChanges();

                    var schemaVisualization = new Schema();
                    // The static flag changes how Schema deserializes, which is process-wide
                    // state; it is set just around DeSerialize and cleared again in the finally
                    // block so an exception in between cannot leave it set.
                    Schema.StatisticConfigSerializeOverload = true;

                    byte[] unzichedData = ZipManager.UnZip(visualizationSchema);

                    using (var memStream = new MemoryStream(unzichedData))
                    {
                        schemaVisualization.DeSerialize(fbDriver, memStream);
                    }
                    Schema.StatisticConfigSerializeOverload = false;

                    // StatisticMode is narrowed to a byte for the ControlSystem column, then
                    // AppendConfig adds rows for the schema's function blocks using the same mode.
                    controlSystem.StatisticMode = (byte)schemaVisualization.StatisticMode;
                    AppendConfig(db, schemaVisualization.StatisticMode, controlSystem, schemaVisualization.Functionblock);
                    db.SaveChanges();


                    this.CreateActionLog(db, user.UserID, ActionLogType.UploadStatisticConfig, controlSystem.Name + ": überschreibe Datensatz mit ID: " + controlSystem.ControlSystemID.ToString() + ".");
                }

                Log.Info("UploadStatisticConfig: constrolSystemId: " + constrolSystemId + " wurde erfolgreich geupdated!");
                return true;
            }
            catch (Exception ex)
            {
                Log.Fatal("UploadStatistic: Schwerwiegender Fehler ist aufgetreten!", ex);
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the flag is always
                // false after this method.
                Schema.StatisticConfigSerializeOverload = false;
            }
        }

        /// <summary>
        /// Merges a list of message settings into the authenticated user's UserToMessageData rows
        /// after checking that the given control system exists. A null or empty list skips the
        /// merge but still returns true.
        /// </summary>
        public bool UploadMessageConfig(string username,
                                        string password,
                                        string customerId,
                                        string controlSystemId,
                                        List<UserToMessageData> messageConfigs)
        {
            try
            {
                var fbDriver = new SerializeMfc(false);
                Log.Info("UploadMessageConfig: Analyze Schema for ControlSystemGuid: " + controlSystemId + " ...");

                using (var db = new Entities(DataConnection.SystemEFConnection))
                {
                    var user = this.Authenticate(db, username, password, new Guid(customerId));
                    if (user == null)
                    {
                        Log.Fatal(string.Format("UploadStatistic: Benutzer ({0}) wurde nicht gefunden oder falsches Passwort!", username));
                        return false;
                    }

                    if (String.IsNullOrEmpty(controlSystemId))
                        return false;

                    var controlSysId = new Guid(controlSystemId);
                    var controlSystem = db.ControlSystem.Include("Overview").FirstOrDefault(o => o.ControlSystemID == controlSysId);

                    if (controlSystem == null)
                    {
                        Log.Warn(String.Format("UploadStatistic: Unbekanntes systemId ({0}), kann keine Statistic-Config anlegen!", controlSysId));
                        return false;
                    }

                    if (messageConfigs != null && messageConfigs.Count > 0)
                    {
                        // The user's existing message rows are loaded once so each incoming item
                        // can be matched in memory.
                        user.UserToMessageData.Load();
                        foreach (var udc in messageConfigs)
                        {
                            // An item counts as already present when control system, result type,
                            // message, function block and address all match; the SendSms and
                            // SendEmail flags are not part of the key.
                            var tmp = user.UserToMessageData.FirstOrDefault(cfg => cfg.ControlSystemID == udc.ControlSystemID
                                                                                && cfg.ResultType == udc.ResultType
                                                                                && cfg.MessageID == udc.MessageID
                                                                                && cfg.FunctionBlockID == udc.FunctionBlockID
                                                                                && cfg.FBAddress == udc.FBAddress);
                            if (tmp == null)
                            {
                                // New items keep the SendSms and SendEmail values sent by the
                                // caller and are tied to the authenticated user, not to any user
                                // named in the item.
                                UserToMessageData userDataConfig = UserToMessageData.CreateUserToMessageData(user.UserID, udc.ControlSystemID, udc.ResultType, udc.MessageID, udc.FunctionBlockID, udc.FBAddress, udc.SendSms, udc.SendEmail);
                                db.AddToUserToMessageData(userDataConfig);
                            }
                            else
                            {
                                // For an item that already exists, only SendEmail is changed and
                                // it is set to true regardless of the incoming flags.
                                tmp.SendEmail = true;
                            }
                        }
                        // All additions and changes in the list are written in a single
                        // SaveChanges after the loop.
                        db.SaveChanges();
                    }

                    Log.Info("UploadMessageConfig: constrolSystemId " + controlSystemId + " wurde erfolgreich geupdated!");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("UploadMessageConfig: Schwerwiegender Fehler ist aufgetreten!", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the design for the given host only to an authenticated caller; a failed login or
        /// any exception gives null.
        /// </summary>
        public CustomDesign GetCustomDesign(string username,
                                            string password,
                                            string customerId,
                                            string host)
        {
            try
            {
                Log.Info("GetCustomDesign: Angefragt von: " + username + " ...");

                using (var db = new Entities(DataConnection.SystemEFConnection))
                {
                    var user = this.Authenticate(db, username, password, new Guid(customerId));
                    if (user != null)
                    {
                        return SystemReader.ReadCustomDesign(host, db, ed.Html5Images);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Error("GetCustomDesign: Unbekannte Fehler!", ex);
                return null;
            }
        }

        /// <summary>
        /// Same lookup as the overload above but without any credential check, so it answers for
        /// any caller.
        /// </summary>
        public CustomDesign GetCustomDesign(string host)
        {
            try
            {
                using (var db = new Entities(DataConnection.SystemEFConnection))
                {
                    return SystemReader.ReadCustomDesign(host, db, ed.Html5Images);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetCustomDesign: Unbekannte Fehler!", ex);
                return null;
            }

        }


        /// <summary>
        /// Returns the control systems visible to the caller: role 1 gets every control system,
        /// roles 2 and 3 only those whose User collection contains the caller. Any other role, a
        /// failed login or an exception gives null rather than an empty list.
        /// </summary>
        public List<ControlSystem> GetSystems(string username,
                                              string password,
                                              string customerId)
        {
            try
            {
                Log.Info("GetSystems: Angefragt von: " + username + " ...");

                using (var db = new Entities(DataConnection.SystemEFConnection))
                {
                    var user = this.Authenticate(db, username, password, new Guid(customerId));

                    if (user != null)
                    {
                        if (user.RoleID == 1)
                        {
                            var systems = db.ControlSystem.ToList();
                            return systems;
                        }
                        else if (user.RoleID == 2 || user.RoleID == 3)
                        {
                            var systems = new List<ControlSystem>();
                            // Every control system is read and filtered in memory by its linked
                            // users, so the cost grows with the total number of systems, not with
                            // the caller's share.
                            var tmpSystems = db.ControlSystem.Include("Overview").ToList();
                            foreach (var ctrlsys in tmpSystems)
                            {
                                var foundUser = ctrlsys.User.FirstOrDefault(u => u.UserID == user.UserID);
                                if (foundUser != null)
                                {
                                    systems.Add(ctrlsys);
                                }
                            }
                            return systems;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Error("GetSystems: Unbekannte Fehler!", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns all templates to role 1, and to roles 2 and 3 only when the user has AllowUpload
        /// set; everyone else, a failed login or an exception gets null.
        /// </summary>
        public List<Template> GetTemplates(string username,
                                           string password,
                                           string customerId)
        {
            try
            {
                Log.Info("GetTemplates: Angefragt von: " + username + " ...");

                using (var db = new Entities(DataConnection.SystemEFConnection))
                {
                    User user = this.Authenticate(db, username, password, new Guid(customerId));

                    if (user != null)
                    {
                        if ((user.RoleID == 1) ||
                            ((user.RoleID == 2 || user.RoleID == 3) && user.AllowUpload))
                        {
                            var tmplates = db.Template.ToList();
                            return tmplates;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Error("GetTemplates: Unbekannte Fehler!", ex);
                return null;
            }
        }

        #endregion
    }
}
