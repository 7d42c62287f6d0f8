/*
 * Receives one upload of a control system's zipped RSS schema, visualization schema and MF schema.
 * It checks the caller against the customer and unpacks the schema. It then creates or updates the
 * ControlSystem row with its schema data, contact data, visualization blocks, user assignments,
 * net and PLC port configuration, controller task and template link, all through one Entities
 * context. SaveChanges runs several times along the way, and some deletes go through separate
 * SqlConnections. If an exception stops the run, work saved before it stays in the database. The
 * method returns true only when every step has run; an early check failure or any caught exception
 * gives false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.View.Common;
using Lorralor.Assembles.Contracts;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Ports;
using System.Data.SqlClient;
using System.ServiceModel.Activation;
using Lorralor.Assemble.Model.Database.Enum;
using System.Data;
using Lorralor.Assemble.ViewModel.Visualization.Controls.Elements;
using Lorralor.Assemble.Model.Connect.Statistic;

namespace Lorralor.Assemble.Connect
{
    /// <summary>
    /// Service für das hochladen von Regelkreisen
    /// </summary>
    public partial class UploadService : IUploadService
    {
        public bool UploadWebVisualization32(string username, string password, string customerId, string controlSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema, bool saveFile, bool exportToController, byte[] schemaMf, string templateID)
        {
            bool result = false;
            #region Initialize
            try
            {
                // Prepare DataModel
                using (Entities dataModel = new Entities(DataConnection.SystemEFConnection))
                {
                    #region Loading and Create User, ControlSystem

                    // An empty or badly formed customerId throws here, before the user is checked;
                    // the outer catch then logs it and returns false.
                    Guid customerGuid = new Guid(customerId);

                    // Benutzer laden
                    User user = LoadUserAndValidate(dataModel, username, password, customerGuid);
                    // A null user ends the upload at once; the using block still disposes the
                    // context on this early return.
                    if (user == null)
                    {
                        Log.Fatal(String.Format("User '{0}' could not be load", username));
                        result = false;
                        return result;
                    }

                    new SerializeMfc(false);

                    #region Schema Rss

                    bool controlSystemChanged = false;
                    Log.Info("Web Visualisierung 3.2: " + controlSystemId + " upload getriggert ...");

                    // Schema laden
                    SchemaRss schemaRss = new SchemaRss();
                    schemaRss.CreateFromArrayZipped(schema);
                    Schema visuSchema = schemaRss.ToVisualizationSchema();
                    Log.Info("Web Visualisierung 3.2: " + schemaRss.ControlSystemGuid + " done" + " -> Schema Version:" + schemaRss.CurrentVersion + " extrahiert");

                    ExportStatus controlSystemTarget = ExportStatus.WebVisualization;
                    // The schema version picks the target UI: version 15 or higher gives
                    // WebVisualizationMfcVisu, and 14 or lower keeps WebVisualization. The chosen
                    // value drives the new-row ExportStatus, the switch of existing rows and the
                    // controller task near the end.
                    if (schemaRss.CurrentVersion > 14)
                    {
                        controlSystemTarget = ExportStatus.WebVisualizationMfcVisu;
                    }

                    ControlSystem controlSystem = null;

                    #endregion

                    #region ControlSystem

                    // Prüfung auf ID
                    if (String.IsNullOrEmpty(controlSystemId))
                    {
                        // This check runs only after the schema has been unpacked, so a bad schema
                        // fails before a missing ID is reported.
                        Log.Fatal(String.Format("No ControlSystemID given on WebVisualization upload"));
                        result = false;
                        return result;
                    }

                    // This flag is set whenever a new ControlSystemData row is created, for a new
                    // or an existing control system. It later triggers the deletion of old live
                    // data and statistic configuration.
                    bool controlSystemDataCreated = false;
                    Guid csIDCopy = new Guid(controlSystemId);

                    // Control system laden
                    controlSystem = dataModel.ControlSystem.Include("Tooltip").FirstOrDefault(cs => cs.ControlSystemID == csIDCopy);
                    // Tooltip is eager-loaded with the control system; the User and ContactData
                    // navigation are loaded on demand further down.
                    if (controlSystem == null)
                    {
                        // Fall 1 FirstUpload
                        if (String.IsNullOrEmpty(controlSystemName))
                        {
                            // The fallback name applies only on first upload. For an existing
                            // system, an empty name is written as given by the Name assignment
                            // below.
                            controlSystemName = "No Name";
                        }

                        // The new row takes the parsed schema time zone and the chosen export
                        // target as a byte. Its message, statistic and timeout limits are copied
                        // from ed on the following lines.
                        controlSystem = ControlSystem.CreateControlSystem(csIDCopy, controlSystemName, ed.AutoActivateControlSystems, (byte)LicenceType.FREE, schemaRss.SchemaTimeZone.ToSerializedString(), (byte)controlSystemTarget, false, false, 0, 0, false);

                        controlSystem.MaxMessageCount = ed.MaxMessageCount;
                        controlSystem.MaxMessageMonth = ed.MaxMessageMonth;
                        controlSystem.MaxMessageTraceCount = ed.MaxMessageTraceCount;
                        controlSystem.MaxStatisticMonth = ed.MaxStatisticMonth;
                        controlSystem.MinMessageHour = ed.MinMessageHour;
                        controlSystem.VisualizationTimeout = ed.VisualizationTimeout;
                        controlSystem.AssembleID = customerGuid;
                        controlSystem.ExpireDate = DateTime.MaxValue;
                        controlSystem.SchemaVersion = visuSchema.Version;
                        controlSystem.DataPoints = schemaRss.GetDataPoints();
                        controlSystem.User.Add(user);
                        // The user with this fixed ID and RoleID 1 is added as a second user only
                        // when found and when it isn't already the uploader, so the same user is
                        // never added twice.
                        User localUser = dataModel.User.FirstOrDefault(u => u.UserID == new Guid("77777777-7777-7777-7777-777777777777") && u.RoleID == 1);
                        if (localUser != null && user.UserID != localUser.UserID) controlSystem.User.Add(localUser);
                        controlSystemChanged = true;

                        dataModel.AddToControlSystem(controlSystem);

                        // ControlSystem mit SchemaData verbinden
                        controlSystem.ControlSystemData = ControlSystemData.CreateControlSystemData(controlSystem.ControlSystemID, schema, visualizationSchema, schemaMf);

                        // ControlSystemData dem Context hinzufügen
                        dataModel.AddToControlSystemData(controlSystem.ControlSystemData);
                        controlSystemDataCreated = true;

                        // The save happens right away, so the new control system and its data rows
                        // exist in the database before the direct-SQL and SystemReader steps that
                        // use the ID.
                        dataModel.SaveChanges();
                        Log.Warn(String.Format("ControlSystem ID '{0}' on system not found, created new with ID '{1}'", csIDCopy, controlSystem.ControlSystemID));
                    }
                    // Fall 2 normaler Upload
                    else
                    {
                        // Falls ControlSystemData nicht bekannt ist, anlegen
                        if (controlSystem.ControlSystemData == null)
                        {
                            // An existing control system without schema data gets a new data row,
                            // which also marks its live data and statistics for clearing below.
                            controlSystem.ControlSystemData = ControlSystemData.CreateControlSystemData(controlSystem.ControlSystemID, schema, visualizationSchema, schemaMf);
                            dataModel.AddToControlSystemData(controlSystem.ControlSystemData);
                            controlSystemDataCreated = true;
                        }

                        if (!controlSystem.AssembleID.HasValue)
                        {
                            // An AssembleID that is already set is kept; only a missing one is
                            // filled with the caller's customer ID.
                            controlSystem.AssembleID = customerGuid;
                        }

                        // Falls CS bereits vorhanden ist ...
                        // ... prüfen ob der Client zugeordnet ist
                        if (!controlSystem.User.IsLoaded) controlSystem.User.Load();
                        // The uploader is assigned only if not yet linked. Only then is
                        // controlSystemChanged set, which later triggers the user mapping and
                        // see-all update.
                        if (controlSystem.User.Count(u => u.UserID == user.UserID) == 0)
                        {
                            // zuordnen
                            controlSystem.User.Add(user);
                            controlSystemChanged = true;
                        }

                        // ControlSystem wurde mfc, das UI wird gewechselt
                        if (controlSystemTarget == ExportStatus.WebVisualizationMfcVisu)
                        {
                            // Existing systems are only switched up to the MFC UI here; an upload
                            // with version 14 or lower leaves the stored ExportStatus unchanged.
                            controlSystem.ExportStatus = (byte)controlSystemTarget;
                        }
                    }
                    #endregion

                    // Werte immer updaten
                    controlSystem.ControlSystemData.SchemaRss = schema;
                    controlSystem.Name = controlSystemName;
                    controlSystem.ControlSystemData.Schema = visualizationSchema;
                    controlSystem.ControlSystemData.SchemaMf = schemaMf;
                    controlSystem.SchemaChanged = DateTime.Now;
                    controlSystem.TimeZone = schemaRss.SchemaTimeZone.ToSerializedString();
                    controlSystem.SchemaVersion = visuSchema.Version;
                    controlSystem.DataPoints = schemaRss.GetDataPoints();

                    if (!string.IsNullOrEmpty(schemaRss.CustomerId))
                    {
                        // When the schema names a customer that isn't found, FirstOrDefault gives
                        // null, so the link is cleared the same way as when no customer ID is
                        // present.
                        Customer customer = dataModel.Customer.FirstOrDefault(c => c.CustomerID == new Guid(schemaRss.CustomerId));

                        controlSystem.Customer = customer;
                    }
                    else
                    {
                        controlSystem.Customer = null;
                    }

                    if (!controlSystem.ContactDataReference.IsLoaded)
                    {
                        controlSystem.ContactDataReference.Load();
                    }

                    if (controlSystem.ContactData == null)
                    {
                        // Contact data is created with a fresh ID only when none is linked;
                        // otherwise the existing record is updated in place.
                        controlSystem.ContactData = ContactData.CreateContactData(Guid.NewGuid());
                        dataModel.AddToContactData(controlSystem.ContactData);
                    }

                    controlSystem.ContactData.City = schemaRss.Ort;
                    controlSystem.ContactData.Country = schemaRss.Country;

                    // City, country and street are always overwritten, even with empty values, but
                    // a stored postal code is kept when the schema has none.
                    if (!String.IsNullOrEmpty(schemaRss.Plz))
                    {
                        controlSystem.ContactData.PostalCode = schemaRss.Plz;
                    }

                    controlSystem.ContactData.Street = schemaRss.Street;

                    // Coordinates count as set when either one is nonzero. For example, latitude 0
                    // and longitude 8 are stored as given, but 0 and 0 trigger the address
                    // geocoding.
                    if (schemaRss.Longitude != 0 || schemaRss.Latitude != 0)
                    {
                        controlSystem.ContactData.Latitude = schemaRss.Latitude;
                        controlSystem.ContactData.Longitude = schemaRss.Longitude;
                    }
                    else
                    {
                        // Falls keine Koordinaten in MFC gesetzt wurden, versuche Koordinaten zu laden
                        GeoPoint geoPoint = ConvertMfc.GetGeoCodeForAddress(schemaRss.Street, schemaRss.Plz, schemaRss.Ort, schemaRss.Country);
                        // If geocoding gives no point, the previous coordinates stay in place.
                        if (geoPoint != null)
                        {
                            controlSystem.ContactData.Latitude = geoPoint.Latitude;
                            controlSystem.ContactData.Longitude = geoPoint.Longitude;
                        }
                    }

                    // This save writes the configuration before the direct SQL deletes, so those
                    // deletes and the technology processing see the current control system state.
                    dataModel.SaveChanges();
                    Log.Info("Web Visualisierung 3.2 RCS konfiguration: " + schemaRss.ControlSystemGuid + " fertig!");

                    #endregion
                    #region Live Daten & Statistik bereinigen

                    // Wurden die Schema Daten neu angelegt, sind Statistik und LiveData zu löschen
                    if (controlSystemDataCreated)
                    {
                        // These deletes use their own SqlConnection outside the EF context and run
                        // only when schema data was newly created in this call.
                        using (SqlConnection conn = new SqlConnection(DataConnection.SystemSqlConnection))
                        {
                            conn.Open();
                            SystemReader.DeleteLiveData(conn, controlSystem);
                            SystemReader.DeleteStatisticConfig(conn, controlSystem);
                        }
                    }

                    #endregion

                    #region Control System Technologies
                    Log.Info("Web Visualisierung 3.2 technology bereinigung: " + schemaRss.ControlSystemGuid);

                    // Both technology steps take only the control system ID and run after the save
                    // above. The custom step also gets the visualization function block and the
                    // flag true.
                    ProcessPredefinedControlSystemTechnology(controlSystem.ControlSystemID);
                    
                    ProcessCustomControlSystemTechnologies(controlSystem.ControlSystemID, visuSchema.Functionblock, true);

                    #endregion                    

                    // Statistic mode comes from the parsed visualization schema and is saved
                    // together with the technology changes.
                    controlSystem.StatisticMode = (byte)visuSchema.StatisticMode;

                    dataModel.SaveChanges();

                    #region Datenmodell aktualisieren

                    // Vorhandene Visu Datenblöcke löschen
                    using (SqlConnection conn = new SqlConnection(DataConnection.SystemSqlConnection))
                    {
                        conn.Open();
                        // All visualization blocks of the control system are removed through
                        // direct SQL before the ones from the current schema are added again.
                        // After this call the stored set matches the upload.
                        SystemReader.DeleteVisualizationBlocks(conn, controlSystem);
                    }

                    // Änderungen Speichern
                    dataModel.SaveChanges();

                    // usedBlocks collects the block IDs joined with " OR ", for example blocks A
                    // and B give "A OR B". It is passed to the user mapping below and stays empty
                    // when there are no blocks.
                    string usedBlocks = String.Empty;

                    // Neue hinzufügen
                    foreach (Visualizationblock visuFunctionBlock in visuSchema.Functionblock.Visualizations)
                    {
                        // Null entries in the block list are skipped and add nothing to
                        // usedBlocks.
                        if (visuFunctionBlock != null)
                        {
                            if (!String.IsNullOrEmpty(usedBlocks))
                            {
                                usedBlocks += " OR ";
                            }
                            usedBlocks += visuFunctionBlock.ID;

                            // Build
                            VisualizationBlocks newVisaulizationblock = VisualizationBlocks.CreateVisualizationBlocks(controlSystem.ControlSystemID, new Guid(visuFunctionBlock.ID), visuFunctionBlock.Name);

                            // The new blocks are only added to the context here; they are written
                            // by a later SaveChanges on the same context.
                            dataModel.VisualizationBlocks.AddObject(newVisaulizationblock);
                        }
                    }
                    #endregion
                    #region Benutzer Hinzufügung

                    // User mapping runs only for a new control system or a newly assigned
                    // uploader. A re-upload by an already linked user leaves the mapping and its
                    // block list as they were.
                    if (controlSystemChanged)
                    {
                        // Zuordnen
                        SystemReader.UpdateControlSystemToUser(controlSystem.ControlSystemID, user.UserID, usedBlocks);

                        // Freigeben für alle Visu-Elemente
                        SystemReader.UpdateControlSystemToUserSeeAll(controlSystem.ControlSystemID, user.UserID, true);
                    }

                    Log.Info("Web Visualisierung 3.2 user hinzufügung: " + schemaRss.ControlSystemGuid);

                    #endregion

                    // Datensätze für den Traffic erstellen
                    SystemReader.InsertTrafficRows(dataModel, controlSystem);
                    // InsertTrafficRows takes the EF context itself rather than an SQL connection.
                    Log.Info("Web Visualisierung 3.2 Traffic Rows hinzugefügt: " + schemaRss.ControlSystemGuid);

                    #region Controller Port importieren

                    #region NetPortConfig

                    List<NetPortConfig> existsIn = new List<NetPortConfig>();

                    // Net, MFC net and custom net ports are imported with the trailing flag true.
                    // Each returned NetPortConfig is kept for the deletion check that follows.
                    foreach (PortBase port in schemaRss.GetPorts(PortTypes.NetPort | PortTypes.NetPortMfc | PortTypes.CustomNet))
                    {
                        existsIn.Add(ImportPort(dataModel, controlSystem, port, true));
                    }

                    // Stored net port configs of this control system whose NetPortID was not
                    // returned by the import are deleted, so ports dropped from the schema
                    // disappear.
                    foreach (var deletePort in dataModel.NetPortConfig.Where(ncp => ncp.ControlSystemID == controlSystem.ControlSystemID))
                    {
                        if (existsIn.FirstOrDefault(ncp => ncp.NetPortID == deletePort.NetPortID) == null)
                        {
                            dataModel.DeleteObject(deletePort);
                        }
                    }

                    dataModel.SaveChanges();

                    Log.Info("Web Visualisierung 3.2 NetPortConfig" + schemaRss.ControlSystemGuid);

                    #endregion

                    #region RemoteDataConfig

                    List<RemoteDataConfig> existsInPLC = new List<RemoteDataConfig>();

                    // Only PLC ports marked as generic block transfer are imported. Every PLC port
                    // is cast to PortPLC for that check.
                    foreach (PortBase port in schemaRss.GetPorts(PortTypes.PLC).Where(p => ((PortPLC)p).IsGenericBlockTransfer))
                    {
                        existsInPLC.Add(ImportPort(dataModel, controlSystem, port));
                    }

                    // The same rule as for net ports applies: stored RemoteDataConfig rows not
                    // matched by ID in the imported list are deleted.
                    foreach (var deletePort in dataModel.RemoteDataConfig.Where(ncp => ncp.ControlSystemID == controlSystem.ControlSystemID))
                    {
                        if (existsInPLC.FirstOrDefault(ncp => ncp.RemoteDataConfigID == deletePort.RemoteDataConfigID) == null)
                        {
                            dataModel.DeleteObject(deletePort);
                        }
                    }

                    dataModel.SaveChanges();

                    #endregion

                    #endregion

                    #region Verbindung zum Controller herstellen

                    // Aktualisieren evtl in DB anfordern
                    if (controlSystemTarget == ExportStatus.WebVisualizationMfcVisu)
                    {
                        // A controller task is queued only for the MFC target. exportToController
                        // chooses an immediate Export task, and otherwise a Distribute task is
                        // stored.
                        if (exportToController)
                        {
                            // Sofort Exportieren
                            SystemReader.InsertOrReplaceControlSystemTask(controlSystem.ControlSystemID, ControlSystemTaskType.Export, null);
                        }
                        else
                        {
                            // Dauerhaft vom Server exportieren
                            SystemReader.InsertOrReplaceControlSystemTask(controlSystem.ControlSystemID, ControlSystemTaskType.Distribute, null);
                        }
                    }

                    #endregion

                    #region Vorlagen hinzufügen

                    // The template step runs only when a template ID is given. A badly formed ID
                    // throws and ends the upload with false, after all earlier saves have already
                    // been written.
                    if (!String.IsNullOrEmpty(templateID))
                    {
                        Log.Info("Web Visualisierung 3.2 Templates hinzufügen" + schemaRss.ControlSystemGuid);

                        Guid templateIDGuid = new Guid(templateID);
                        // A control system has one template link looked up by its ID. It is
                        // created when missing, and in both cases its TemplateID is set to the
                        // given template.
                        ControlSystemToTemplate controlSystemToTemplate = dataModel.ControlSystemToTemplate.FirstOrDefault(cst => cst.ControlSystemID == controlSystem.ControlSystemID);

                        if (controlSystemToTemplate == null)
                        {
                            controlSystemToTemplate = ControlSystemToTemplate.CreateControlSystemToTemplate(controlSystem.ControlSystemID, templateIDGuid);

                            dataModel.AddToControlSystemToTemplate(controlSystemToTemplate);
                        }

                        controlSystemToTemplate.TemplateID = templateIDGuid;

                        dataModel.SaveChanges();
                    }

                    #endregion

                    #region Actionlog
                    // The action log entry is written as CreateControlSystem for every successful
                    // upload, for new and existing systems alike.
                    ActionLogAdd(dataModel, user.UserID, ActionLogType.CreateControlSystem, String.Concat(controlSystem.Name, " (", controlSystem.ControlSystemID.ToString(), ") uploaded."));
                    #endregion
                    Log.Info("Web Visualisierung 3.2 upload finished " + schemaRss.ControlSystemGuid);
                // True is set only after all steps inside the using block have run without an
                // exception.
                result = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from parsing, GUID conversion, the database or a helper ends up
                // here. Changes saved before the failure are not rolled back.
                Log.Fatal("Error on uploading webvisu.", ex);
                result = false;
            }
            #endregion

            return result;
        }
    }
}
