/*
 * Exposes a WCF upload service through which clients query control systems, move points between
 * the database pool and SD-card pools, and upload control-system schemas. The constructor resolves
 * the connection string and default limits and initializes the shared DataConnection; each
 * operation then opens its own short-lived Entities context on it. Apart from IsAlive, every
 * operation authenticates through FindUser, directly or via UploadSystem32, and answers with a
 * sentinel (false, null, -1 or an empty string) when that returns null. Most operations also catch
 * exceptions, log them and return the same sentinel, and successful point and upload operations
 * write an action log entry.
 */
using System;
using System.Data.Objects;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web.Configuration;
using DataConnection = Lorralor.Assemble.Model.Database.DataConnection;
using Entities = Lorralor.Assemble.Model.Database.Entities;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.Model.Points;

namespace Lorralor.Assemble.Connect
{
    [ServiceBehavior(Namespace = "http://www.lorralor.example/Assemble/UploadService")]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class UploadService : IUploadService
    {

        /// <summary>
        /// Per-instance limits copied onto newly created control systems in UploadSystem32;
        /// existing systems keep their stored limits.
        /// </summary>
        private readonly Lorralor.Assemble.Model.Database.UploadServiceSettings settings = new Lorralor.Assemble.Model.Database.UploadServiceSettings();
        /// <summary>
        /// Starts from the compiled application setting and is replaced by the web.config
        /// "SystemConnection" entry when that can be read.
        /// </summary>
        private string connectionString;
        private readonly Lorralor.Assemble.Model.Serializer.SerializeMfc HelperSerializer = new Lorralor.Assemble.Model.Serializer.SerializeMfc(true);

        /// <summary>
        /// Runs in three phases whose order matters: resolve the connection string, initialize the
        /// database connection with it, then fill the limit settings. Only the database step is
        /// fatal; the other phases log failures and continue with whatever values they already
        /// have.
        /// </summary>
        public UploadService()
        {
            connectionString = CustomerService.Properties.Settings.Default.SystemConnection;
            
            // Opening the web configuration also stores it in the shared Config object, which
            // GetApplicationConfig reads later in this constructor.
            try
            { 
                Lorralor.Assemble.ViewModel.Common.Config.Configuration =
                    WebConfigurationManager.OpenWebConfiguration(System.Web.HttpRuntime.AppDomainAppVirtualPath);
                connectionString = Lorralor.Assemble.ViewModel.Common.Config.Configuration.ConnectionStrings.ConnectionStrings["SystemConnection"].ConnectionString;
            }
            catch (Exception ex)
            {
                // On failure the compiled default connection string stays in place.
                Lorralor.Core.Logging.Log.Error("error loading connection string", ex);
            }

            // Must run before any Entities context is built, because every operation uses
            // DataConnection.SystemEFConnection.
            try
            {
                DataConnection.Initialize(connectionString, string.Empty);
            }
            catch (Exception ex)
            {
                Lorralor.Core.Logging.Log.Error("Database connection not initialized:", ex);               
                    // Rethrown so construction fails instead of yielding a service whose
                    // operations cannot reach the database.
                    throw;                
            }

            var srv = new Lorralor.Assemble.Model.Database.UploadServiceSettings();

            // Compiled defaults first; the next block overrides them from the application
            // configuration.
            try
            {

                settings.AutoActivateControlSystems = CustomerService.Properties.Settings.Default.AutoActivateControlSystems;
                settings.VisualizationTimeout = CustomerService.Properties.Settings.Default.VisualizationTimeout;
                settings.MaxMessageCount = CustomerService.Properties.Settings.Default.MaxMessageCount;
                settings.MaxMessageMonth = CustomerService.Properties.Settings.Default.MaxMessageMonth;
                settings.MaxMessageTraceCount = CustomerService.Properties.Settings.Default.MaxMessageTraceCount;
                settings.MaxStatisticMonth = CustomerService.Properties.Settings.Default.MaxStatisticMonth;
                settings.MinMessageHour = CustomerService.Properties.Settings.Default.MinMessageHour;
                settings.ExpireDateMonths = CustomerService.Properties.Settings.Default.ExpireDateMonths;
            }
            catch (Exception ex)
            {
                Lorralor.Core.Logging.Log.Error("error loading default settings from appconfig", ex);
            }

            // Each assignment overwrites the matching default. If a conversion throws partway,
            // fields assigned before it keep the configured value and the rest keep the defaults;
            // for example, a bad MaxMessageMonth leaves MaxMessageCount configured and all later
            // fields at their defaults.
            try
            {
                settings.AutoActivateControlSystems = Convert.ToBoolean(Lorralor.Assemble.ViewModel.Common.Config.GetApplicationConfig("AutoActivateControlSystems"));
                settings.VisualizationTimeout = Convert.ToInt16(Lorralor.Assemble.ViewModel.Common.Config.GetApplicationConfig("VisualizationTimeout"));
                settings.MaxMessageCount = Convert.ToInt32(Lorralor.Assemble.ViewModel.Common.Config.GetApplicationConfig("MaxMessageCount"));
                settings.MaxMessageMonth = Convert.ToInt32(Lorralor.Assemble.ViewModel.Common.Config.GetApplicationConfig("MaxMessageMonth"));
                settings.MaxMessageTraceCount = Convert.ToInt32(Lorralor.Assemble.ViewModel.Common.Config.GetApplicationConfig("MaxMessageTraceCount"));
                settings.MaxStatisticMonth = Convert.ToInt32(Lorralor.Assemble.ViewModel.Common.Config.GetApplicationConfig("MaxStatisticMonth"));
                settings.MinMessageHour = Convert.ToInt32(Lorralor.Assemble.ViewModel.Common.Config.GetApplicationConfig("MinMessageHour"));
                settings.ExpireDateMonths = Convert.ToInt32(Lorralor.Assemble.ViewModel.Common.Config.GetApplicationConfig("ExpireDateMonths"));
            }
            catch (Exception ex)
            {
                Lorralor.Core.Logging.Log.Error("error loading settings from webconfig - appconfig", ex);
            }
            Model.Database.SystemReader.LoadSettings(srv);
        }

        /// <summary>
        /// Returns true once an Entities context can be constructed; any exception from
        /// construction reaches the caller, because there is no catch here.
        /// </summary>
        public bool IsAlive()
        {
            using (var entities = new Entities(DataConnection.SystemEFConnection))
            {
                return true;
            }
        }

        /// <summary>
        /// Reports whether the credentials pass FindUser. There is no catch, so an exception, such
        /// as one from the Guid constructor, reaches the caller.
        /// </summary>
        public bool IsRecorded(string username, string password, string customerId)
        {
            using (var entities = new Entities(DataConnection.SystemEFConnection))
            {
                // new Guid throws FormatException for a string that is not a valid GUID.
                var guid = new Guid(customerId);
                if (FindUser(entities, username, password, guid) == null)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Requires valid credentials and then checks only that a control system with the given ID
        /// exists in the database.
        /// </summary>
        public bool IsSystemRecorded(string username, string password, string customerId, string controlsystemid)
        {
            using (var entities = new Entities(DataConnection.SystemEFConnection))
            {
                var guid = new Guid(customerId);
                if (FindUser(entities, username, password, guid) == null)
                    return false;

                var sguid = new Guid(controlsystemid);
                // Matches by ID alone, with no check that the system is linked to the user or the
                // customer.
                return entities.ControlSystem.FirstOrDefault(c => c.ControlSystemID == sguid) != null;
            }
        }

        /// <summary>
        /// Shared by the point and upload operations. Exceptions are logged and swallowed, so a
        /// failed log entry never changes the caller's result.
        /// </summary>
        private void CreateActionLog(Entities entities, Guid userid, Lorralor.Assemble.View.Common.ActionLogType action, string data)
        {
            try
            {
                // Timestamps use local server time, and the enum value is stored as a short.
                var log = ActionLog.CreateActionLog(0, DateTime.Now, (short)action, data, userid);

                entities.AddToActionLog(log);
                // SaveChanges commits every pending change in the context passed in, not only this
                // log row.
                entities.SaveChanges();
            }
            catch (Exception)
            {
                Lorralor.Core.Logging.Log.Error("Error writing actionlog to database");
            }
        }

        /// <summary>
        /// Returns the database point pool's hash as a Base64 string, for later use as the id
        /// argument of GetPoints; the empty string means an authorization failure or an error.
        /// </summary>
        public string GetID(string username, string password, string customerId)
        {
            try
            {
                using (var entities = new Entities(DataConnection.SystemEFConnection))
                {
                    var guid = new Guid(customerId);
                    if (FindUser(entities, username, password, guid) == null)
                    {
                        Lorralor.Core.Logging.Log.Fatal("could not authorize user: " + username);
                        return string.Empty;
                    }

                    var pool = new Pool();
                    // Base64 keeps the raw hash bytes transportable as a string in the service
                    // contract.
                    var id = pool.GetHash();

                    return Convert.ToBase64String(id);
                }
            }
            catch (Exception ex)
            { 
                Lorralor.Core.Logging.Log.Fatal("GetID: error", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the point data and controller ID of one control system, or null when
        /// authorization fails, the system is missing or an error occurs.
        /// </summary>
        public PointsInformation GetPointCountOfSystem(string username, string password, string customerId, Guid controlSystemid)
        {
            try
            {
                ControlSystem system = null;
                using (var entities = new Entities(DataConnection.SystemEFConnection))
                {
                    var guid = new Guid(customerId);
                    if (FindUser(entities, username, password, guid) == null)
                    {
                        Lorralor.Core.Logging.Log.Fatal("could not authorize user: " + username);
                        return null;
                    }
                    // Include("Points") loads the related points in the same query, so pi.Points
                    // is already filled when the object leaves the using block and its context is
                    // disposed.
                    system = entities.ControlSystem.Include("Points").FirstOrDefault(c => c.ControlSystemID == controlSystemid);

                    if (system == null)
                    {
                        Lorralor.Core.Logging.Log.Warn("Controlsystem with id: " + controlSystemid + " not found in Database");
                        return null;
                    }

                    var pi = new PointsInformation();

                    pi.Points = system.Points;
                    pi.ID = system.ControllerID;
                    return pi;
                }
            }
            catch (Exception ex)
            {
                Lorralor.Core.Logging.Log.Fatal("GetPointCountOfSystem: error", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the number of points in the database pool, or -1 on an authorization failure or
        /// an error, so callers must treat negative values as failure.
        /// </summary>
        public int GetPointCount(string username, string password, string customerId)
        {
            try
            {
                using (var entities = new Entities(DataConnection.SystemEFConnection))
                {
                    var guid = new Guid(customerId);
                    if (FindUser(entities, username, password, guid) == null)
                    {
                        Lorralor.Core.Logging.Log.Fatal("could not authorize user: " + username);
                        return -1;
                    }

                    var pool = new Pool();                    
                    return pool.GetPoints();
                }
            }
            catch (Exception ex)
            {
                Lorralor.Core.Logging.Log.Fatal("GetPointCount: error", ex);
                return -1;
            }
        }

        /// <summary>
        /// Moves count points from the database pool into the SD-card pool described by the Base64
        /// id, returning the pool bytes to write back to the card. It returns null when
        /// authorization fails, the pool is too small or an error occurs.
        /// </summary>
        public byte[] GetPoints(string username, string password, string customerId, string id, int count)
        {
            try
            {
                using (var entities = new Entities(DataConnection.SystemEFConnection))
                {
                    var guid = new Guid(customerId);
                    var user = FindUser(entities, username, password, guid);
                    if (user == null)
                    {
                        Lorralor.Core.Logging.Log.Fatal("could not authorize user: " + username);
                        return null;
                    }

                    var pool = new Pool();
                    // The >= test lets a request for exactly the whole pool succeed: with 30
                    // points, count 30 passes and count 31 returns null.
                    if (pool.GetPoints() >= count)
                    {
                        // The id string is the Base64 form produced by GetID-style encoding;
                        // invalid Base64 throws here and ends in the catch below.
                        var spool = new Lorralor.Assemble.Model.Points.SdCardPool(Convert.FromBase64String(id));
                        var poolBytes = spool.SetDbPoints(count);
                        // Runs only after SetDbPoints has produced the bytes; with a pool of 100
                        // and count 30 this leaves 70, labelled with the SD pool's name.
                        pool.AddPoints(-count, spool.Name);

                        CreateActionLog(entities, user.UserID, Lorralor.Assemble.View.Common.ActionLogType.PointsToSdPool, count.ToString());
                        return poolBytes;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Lorralor.Core.Logging.Log.Fatal("GetPoints: error", ex);
                return null;
            }
        }

        /// <summary>
        /// Merges points from an uploaded SD-card pool into the database pool and returns the new
        /// pool total, or -1 on an authorization failure or an error.
        /// </summary>
        public int AddPoints(string username, string password, string customerId, byte[] points)
        {
            try
            {
                using (var entities = new Entities(DataConnection.SystemEFConnection))
                {
                    var guid = new Guid(customerId);
                    var user = FindUser(entities, username, password, guid);
                    if (user == null)
                    {
                        Lorralor.Core.Logging.Log.Fatal("could not authorize user: " + username);
                        return -1;
                    }

                    // Read before the merge so the action log can record the net change.
                    var poolPointsBefore = new Pool().GetPoints();
                    var poolPointsAfter = Pools.MergeSdPool(points, new TimeSpan(24, 0, 0));
                    
                    // Logs the difference: before 70 and after 100 records "30"; a merge that adds
                    // nothing records "0".
                    CreateActionLog(entities, user.UserID, Lorralor.Assemble.View.Common.ActionLogType.PointsFromSdPool, (poolPointsAfter - poolPointsBefore).ToString());
                    return poolPointsAfter;
                }
            }
            catch (Exception ex)
            {
                Lorralor.Core.Logging.Log.Fatal("AddPoints: error", ex);
                return -1;
            }
        }

        /// <summary>
        /// Checks run in order: username match, active flag, upload permission, RoleID of 3 or
        /// below, then password. The first failing check logs at Info and returns null. The
        /// customerId argument is not consulted here.
        /// </summary>
        private User FindUser(Entities entities, string username, string password, Guid customerId)
        {
            // FirstOrDefault takes the first user with this exact username if several share it.
            var dbUser = entities.User.FirstOrDefault(u => u.Username == username);
            if (dbUser == null)
            {
                Lorralor.Core.Logging.Log.Info("User not found in Database: " + username + ". please check VisionPortal");
                return null;
            }

            // Inactive users get the same log text as missing ones, so the log alone does not tell
            // the two apart.
            if (!dbUser.IsActive)
            {
                Lorralor.Core.Logging.Log.Info("User not found in Database: " + username + ". please check VisionPortal");
                return null;
            }

            if (!dbUser.AllowUpload)
            {
                Lorralor.Core.Logging.Log.Info("User not allowed to upload systems: " + username + ". please check VisionPortal");
                return null;
            }

            // RoleID 4 and above are rejected; 1, 2 and 3 pass.
            if (dbUser.RoleID > 3)
            {
                Lorralor.Core.Logging.Log.Info("User role ID not allowed to upload systems: " + username + ". please check Role. Admin role ok");
                return null;
            }                

            // The incoming password is TripleDES-decrypted with the library's own key and compared
            // by string equality with the stored password.
            return (Lorralor.Core.Encryption.Encrypt.DecryptTripleDes(password) == dbUser.Password) ? dbUser : null;
        }

        /// <summary>
        /// Entry point for clients that send only the zipped RSS schema: it derives the MF byte
        /// array on the server and delegates to UploadSystem32. Exceptions raised while parsing or
        /// converting here are not caught and reach the caller.
        /// </summary>
        public bool UploadSystem(string username, string password, string customerId, string controlSystemId, string controlSystemName, byte[] schema, bool exportToController)
        {
            Lorralor.Core.Logging.Log.Info("upload32: controlsystemid: " + controlSystemId + ", schemaRSS is Array");
            var schemaRss = new Lorralor.Assemble.ViewModel.Connect.SchemaRss();
            // Unzips and parses the schema; UploadSystem32 parses the same bytes again from the
            // original array.
            schemaRss.CreateFromArrayZipped(schema);
            schemaRss.SetSerializeCompatiblity(Model.Connect.SerializeVersion.Unkown);

            // Conversion depends on the compatibility level set on the previous line, so the two
            // calls must keep this order.
            var schemaMf = schemaRss.ToMFSystemArray();
            return UploadSystem32(username, password, customerId, controlSystemId, controlSystemName, schema, exportToController, schemaMf);            
        }

        /// <summary>
        /// Inserts or updates the control system, its user links and its stored schema blobs in one
        /// context, commits once, and then writes the action log. It returns false on an
        /// authorization failure, an empty system ID or any exception.
        /// </summary>
        public bool UploadSystem32(string username, string password, string customerId, string controlSystemId, string controlSystemName, byte[] schema, bool exportToController, byte[] schemaMf)
        {
            try
            {
                using (var entities = new Entities(DataConnection.SystemEFConnection))
                {
                    var guid = new Guid(customerId);
                    var user = FindUser(entities, username, password, guid);

                    if (user == null)
                    {
                        Lorralor.Core.Logging.Log.Fatal("could not authorize user: " + username);
                        return false;
                    }
                    var singleSerializer = new Lorralor.Assemble.Model.Serializer.SerializeMfc(false);

                    Lorralor.Core.Logging.Log.Info("upload32: uploading system: " + controlSystemId + " (1)");
                    var schemaRss = new Lorralor.Assemble.ViewModel.Connect.SchemaRss();
                    schemaRss.CreateFromArrayZipped(schema);
                    // Only schema versions above 14 can request export: version 15 with
                    // exportToController gives UploadingSchema, while version 14 stays Old
                    // whatever the flag says.
                    ExportStatus exportstatus = ExportStatus.Old;
                    if (schemaRss.CurrentVersion > 14)
                    {
                        if (exportToController)
                        {
                            exportstatus = ExportStatus.UploadingSchema;
                        }
                    }

                    Lorralor.Core.Logging.Log.Info("upload32: uploading system: " + schemaRss.ControlSystemGuid + ", schema version: " + schemaRss.CurrentVersion + " (2)");
                    ControlSystem controlSystem = null;

                    // The check uses the controlSystemId argument, not the GUID read from the
                    // schema.
                    if (String.IsNullOrEmpty(controlSystemId))
                    {
                        Lorralor.Core.Logging.Log.Fatal("SystemGuid is empty, please check version of Schema File", null);
                        return false;
                    }

                    var systemid = new Guid(controlSystemId);
                    // Points are eager-loaded together with the lookup; a null result selects the
                    // insert branch.
                    controlSystem = entities.ControlSystem.Include("Points").FirstOrDefault(c => c.ControlSystemID == systemid);
                    if (controlSystem == null)
                    {
                        // A missing name is replaced so the new row always has one.
                        if (String.IsNullOrEmpty(controlSystemName))
                        {
                            controlSystemName = "Unkown";
                        }
                        // The export status computed above becomes the initial value for new
                        // systems; the other positional flags and counters start at false or 0.
                        controlSystem = ControlSystem.CreateControlSystem(
                            systemid, controlSystemName, false, 0, schemaRss.SchemaTimeZone.ToSerializedString(),
                            (byte)exportstatus, false, false, 0, 0, false);
                        controlSystem.AssembleID = guid;
                        controlSystem.MaxMessageCount = settings.MaxMessageCount;
                        controlSystem.MaxMessageMonth = settings.MaxMessageMonth;
                        controlSystem.MaxMessageTraceCount = settings.MaxMessageTraceCount;
                        controlSystem.MaxStatisticMonth = settings.MaxStatisticMonth;
                        controlSystem.MinMessageHour = settings.MinMessageHour;
                        controlSystem.VisualizationTimeout = settings.VisualizationTimeout;
                        // A new system starts with no expiry, and its message and visualization
                        // limits come from the settings resolved in the constructor.
                        controlSystem.ExpireDate = DateTime.MaxValue;
                        controlSystem.SchemaChanged = DateTime.Now;
                        controlSystem.User.Add(user);

                        // Besides the uploader, the fixed-ID user with RoleID 1 is also linked
                        // when it exists, and it is skipped when it is the uploader, so no user is
                        // added twice.
                        var adminUser = entities.User.FirstOrDefault(u => u.UserID == new Guid("00000000-0000-0000-0000-000000000000") && u.RoleID == 1);
                        if (adminUser != null && user.UserID != adminUser.UserID)
                        {
                            controlSystem.User.Add(adminUser);
                        }

                        // The schema version is stored as an int from the parsed schema.
                        controlSystem.SchemaVersion = (int)schemaRss.CurrentVersion;
                        controlSystem.DataPoints = schemaRss.GetDataPoints();
                        entities.AddToControlSystem(controlSystem);

                        // The data row stores the zipped RSS schema, an empty middle blob and the
                        // MF array, keyed by the system ID.
                        controlSystem.ControlSystemData = ControlSystemData.CreateControlSystemData(
                            controlSystem.ControlSystemID, schema, new byte[] { }, schemaMf);
                        entities.AddToControlSystemData(controlSystem.ControlSystemData);
                        Lorralor.Core.Logging.Log.Warn("upload32: insert system: " + systemid + ", " + controlSystem.ControlSystemID);
                    }
                    else
                    {
                        // An existing owner is never replaced; the customer ID is written only
                        // when none is set yet.
                        if (!controlSystem.AssembleID.HasValue)
                        {
                            controlSystem.AssembleID = guid;
                        }


                        // The link collection is loaded first so the membership test below sees
                        // every linked user, not only those already in memory.
                        if (!controlSystem.User.IsLoaded)
                            controlSystem.User.Load();

                        // This keeps re-uploads by the same user from adding a duplicate link.
                        if (controlSystem.User.Count(u => u.UserID == user.UserID) == 0)
                            controlSystem.User.Add(user);

                        controlSystem.SchemaVersion = (int)schemaRss.CurrentVersion;
                        controlSystem.DataPoints = schemaRss.GetDataPoints();

                        // Older systems may lack a data row; one is created, otherwise only the
                        // two schema blobs are overwritten.
                        if (controlSystem.ControlSystemData == null)
                        {
                            controlSystem.ControlSystemData = ControlSystemData.CreateControlSystemData(
                                controlSystem.ControlSystemID, schema, new byte[] { }, schemaMf);
                            entities.AddToControlSystemData(controlSystem.ControlSystemData);
                        }
                        else
                        {
                            controlSystem.ControlSystemData.SchemaRss = schema;
                            controlSystem.ControlSystemData.SchemaMf = schemaMf;
                        }

                        // nicht exportieren außer es geht von NoExport auf Exportieren anstatt in die andere Richtung zu gehen
                        if (exportstatus == ExportStatus.UploadingSchema)
                            controlSystem.ExportStatus = (byte)exportstatus;
                    }

                    // One SaveChanges commits the insert or update, user links and data row
                    // together; a failure here reaches the catch, and no action log is written.
                    entities.SaveChanges();
                    // The log entry carries the system name and ID and uses its own SaveChanges
                    // after the main commit.
                    CreateActionLog(entities, user.UserID, Lorralor.Assemble.View.Common.ActionLogType.UploadSchema,
                        controlSystem.Name + " ((" + controlSystem.ControlSystemID.ToString() + ")) uploaded");

                    Lorralor.Core.Logging.Log.Info("upload32: uploading system: " + schemaRss.ControlSystemGuid +
                                                      " done (32)");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Lorralor.Core.Logging.Log.Fatal("UploadSystem32: error", ex);
                return false;
            }
        }


    }
}
