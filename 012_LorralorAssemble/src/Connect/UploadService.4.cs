/*
 * Serves authenticated downloads of stored byte payloads (connect template files, control-system
 * schemas, serialized control-system configurations and overviews) for the HTTP part of the upload
 * service. Each public method logs the request, opens its own Entities context, resolves the
 * caller through GetUser with the customer ID parsed as a Guid, checks access and returns the
 * bytes or null. Denials, missing records and caught exceptions all come back as null, so a caller
 * cannot tell them apart. CreateConfigPack gathers a control system's live data, network port
 * settings and descriptive properties into one ConfigPack, and a recursive helper fills empty
 * connector resource names across a schema's function block tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorralor.Assemble.Model.Database;
using Lorralor.Core.Logging;
using System.Data.Objects.DataClasses;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Serializer;
using System.ServiceModel.Activation;
using System.ServiceModel;

namespace Lorralor.Assemble.Connect
{
    public partial class UploadService : IUploadService
    {
        #region http
        /// <summary>
        /// Returns the connect-type file data of a template, or null when the user, template or
        /// file is missing, access is denied or any exception occurs.
        /// </summary>
        public byte[] DownloadTemplate(string username, string password, string customerId, Guid templateId, string templateName)
        {
            try
            {
                //Logmessage

                Log.Info("Download Template: Request of Template-ID: " + templateId.ToString()
                    + " by User: \"" + username + "\". ");

                // The context is disposed when the using block ends, so every lookup and the
                // action log entry happen inside it.
                using (Entities entities = new Entities(DataConnection.SystemEFConnection))
                {
                    // new Guid throws on a null or malformed customerId; the catch below turns
                    // that into a null result.
                    User u = this.GetUser(entities, username, password, new Guid(customerId));
                    if (u != null)
                    {
                        // Both ID and name must match, so a correct ID with another name yields
                        // null.
                        Template t = entities.Template.FirstOrDefault(a => a.TemplateID == templateId && a.Name.Equals(templateName));
                        if (t != null)
                        {
                            // Role 1 passes unconditionally; roles 2 and 3 pass only when
                            // AllowUpload is set; any other role falls through to null.
                            if (u.RoleID == 1 || ((u.RoleID == 2 || u.RoleID == 3) && u.AllowUpload)) //User admin has access to all template files
                            {
                                // The file is looked up again by the same ID and name, restricted
                                // to TemplateFileType.Connect, so templates with only other file
                                // types return null.
                                TemplateFile tpf = entities.TemplateFile.FirstOrDefault(a => a.TemplateID == templateId && a.Name.Equals(templateName) && a.Type == (int)TemplateFileType.Connect);
                                // No action log is written on this path; the log entry below is
                                // created only when data is actually returned.
                                if (tpf == null || tpf.Data == null)
                                    return null;

                                //erzeuge Logeintrag
                                this.AddActionLog(entities, u.UserID, ActionLogType.DownloadConnectTemplate, t.Name + " (" + t.TemplateID.ToString() + ") ");
                                return tpf.Data;    //erfolgreicher Zugriff                               
                            }
                        }
                    }

                    // Reached when the user or template was not found or the role check failed.
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller only ever sees null.
                Log.Error("Download Template: Exception", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the SchemaRss bytes of a control system for role 1 users, or for role 2 or 3
        /// users who are linked to that system.
        /// </summary>
        public byte[] DownloadSystem(string username, string password, string customerId, Guid constrolSystemId)
        {
            try
            {
                Log.Info("Download System-Template: Request of Systemtemplate-ID " + constrolSystemId.ToString()
                    + " by User: \"" + username + "\". ");

                using (Entities entities = new Entities(DataConnection.SystemEFConnection))
                {
                    User u = this.GetUser(entities, username, password, new Guid(customerId));
                    if (u != null)
                    {
                        // The system is matched by ID alone; null here, or a user with any other
                        // role, falls through to null.
                        ControlSystem t = entities.ControlSystem.Include("ControlSystemData").FirstOrDefault(a => a.ControlSystemID == constrolSystemId);
                        if (t != null)
                        {
                            if (u.RoleID == 1)  //user has admin rights
                            {
                                t.ControlSystemDataReference.Load();
                                return t.ControlSystemData.SchemaRss;
                            }
                            else
                                if (u.RoleID == 2 || u.RoleID == 3) //user has editor rights
                            {
                                // Access for roles 2 and 3 depends on membership in the system's
                                // User collection; an unlinked user gets null.
                                if (t.User.FirstOrDefault(a => a.UserID == u.UserID) != null)
                                {
                                    t.ControlSystemDataReference.Load();
                                    return t.ControlSystemData.SchemaRss;
                                }
                            }
                        }
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Download System-Template: Exception", ex);
                return null;
            }
        }

        /// <summary>
        /// Applies the same access rules as DownloadSystem, but instead of the schema returns a
        /// ConfigPack built from the system's database records and serialized to bytes.
        /// </summary>
        public byte[] DownloadSystemConfig(string username, string password, string customerId, Guid constrolSystemId)
        {
            try
            {
                Log.Info("Download System-Configuration: Request of Systemtemplate-ID from " + constrolSystemId.ToString() + " by User: \"" + username + "\". ");

                using (Entities entities = new Entities(DataConnection.SystemEFConnection))
                {
                    User u = this.GetUser(entities, username, password, new Guid(customerId));
                    if (u != null)
                    {
                        ControlSystem t = entities.ControlSystem.Include("ControlSystemData").FirstOrDefault(a => a.ControlSystemID == constrolSystemId);
                        if (t != null)
                        {
                            if (u.RoleID == 1)  //user has admin rights
                            {
                                // Building and serializing happen while the context is still open,
                                // because CreateConfigPack loads related data through it.
                                ConfigPack pack = this.CreateConfigPack(entities, t);
                                return this.SerializeConfigPack(pack);
                            }
                            else
                                if (u.RoleID == 2 || u.RoleID == 3) //user has editor rights
                            {
                                if (t.User.FirstOrDefault(a => a.UserID == u.UserID) != null)
                                {
                                    ConfigPack pack = this.CreateConfigPack(entities, t);
                                    return this.SerializeConfigPack(pack);
                                }
                                else
                                    return null;
                            }
                            else
                                return null;
                        }
                        else
                            return null;
                    }
                    else
                        return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Download System-Template: Exception", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the stored SchemaRSS bytes of an overview or null.
        /// </summary>
        public byte[] DownloadOverview(string username, string password, string customerId, Guid overviewId)
        {
            try
            {
                Log.Info("Download Overview: Request of Overview-ID from " + overviewId.ToString() + " by User: \"" + username + "\". ");

                using (Entities entities = new Entities(DataConnection.SystemEFConnection))
                {
                    User u = this.GetUser(entities, username, password, new Guid(customerId));
                    if (u != null)
                    {
                        // The overview is looked up by ID alone and returned to any user that
                        // GetUser resolves; no role is checked.
                        Overview t = entities.Overview.FirstOrDefault(a => a.OverviewID == overviewId);
                        if (t != null)
                        {
                            return t.SchemaRSS;
                        }
                        else
                            return null;
                    }
                    else
                        return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Download Overview: Exception", ex);
                return null;
            }
        }
        #endregion

        #region private Functions

        /// <summary>
        /// Entry point of a recursive walk that starts at the schema's root function block.
        /// </summary>
        private void SetDefaultResourceNames(Schema a)
        {
            this.SetDefaultResourceNames(a.Functionblock);
        }

        private void SetDefaultResourceNames(Functionblock a)
        {
            foreach (Port p in a.Ports)
            {
                this.SetDefaultResourceNames(p);
            }
            foreach (Functionblock p in a.Functionblocks)
            {
                this.SetDefaultResourceNames(p);
            }
        }

        /// <summary>
        /// Gives each connector of the port that has a null or empty ResourceName a generated name;
        /// connectors that already have one are left unchanged.
        /// </summary>
        private void SetDefaultResourceNames(Port b)
        {
            foreach (Connector c in b.Connectors)
            {
                if (string.IsNullOrEmpty(c.ResourceName))
                {
                    string cName = string.Empty;
                    // Example: an input port whose PortType prints as X yields "IN.X.1", an output
                    // port yields "OUT.X.1", and any other base type gets no prefix, giving "X.1".
                    if (b.BaseType == PortBaseType.Input)
                    {
                        cName = cName + "IN.";
                    }
                    else
                        if (b.BaseType == PortBaseType.Output)
                    {
                        cName = cName + "OUT.";
                    }
                    // Every generated name ends in ".1", so several empty connectors on one port
                    // receive the same name.
                    cName = cName + b.PortType.ToString() + ".1";
                    c.ResourceName = cName;
                }
            }            
        }
        #endregion


        /// <summary>
        /// Builds a ConfigPack for one control system in a fixed order: live data items, network
        /// port items, then configuration, name, contact fields and time zone.
        /// </summary>
        private ConfigPack CreateConfigPack(Entities entities, ControlSystem constrolSystem)
        {
            // "N" formats the Guid as 32 hex digits without hyphens; the same string tags every
            // item added below.
            ConfigPack pack = new ConfigPack(null, constrolSystem.ControlSystemID.ToString("N"));

            //LiveData
            List<LiveData> lives = entities.LiveData.Where(a => a.ControlSystemID == constrolSystem.ControlSystemID).ToList();
            // A system with no live data rows simply adds no items here; the same holds for
            // network ports below.
            if (lives != null && lives.Count > 0)
            {
                foreach (LiveData l in lives)
                {
                    ConfigItem live = this.CreateConfigItem(ee, l);
                    pack.EnqueueQuick(live);
                }
            }

            //NetPortConfig
            List<NetPortConfig> ports = entities.NetPortConfig.Where(a => a.ControlSystemID == constrolSystem.ControlSystemID).ToList();
            if (ports != null && ports.Count > 0)
            {
                foreach (NetPortConfig p in ports)
                {
                    ConfigItem netP = this.CreateConfigItem(ee, p);
                    pack.EnqueueQuick(netP);
                }
            }


            // Each of these optional properties is enqueued only when it has a value, so a missing
            // configuration, name, contact field or time zone leaves that entry out of the pack.
            if (constrolSystem.Configuration != null)
                pack.EnqueueQuick(new ConfigItem(0, ConfigProperties.SystemConfiguration, constrolSystem.Configuration, constrolSystem.ControlSystemID.ToString("N")));
            if (!string.IsNullOrEmpty(constrolSystem.Name))
                pack.EnqueueQuick(new ConfigItem(0, ConfigProperties.ObjectName, ee.SerializeString(constrolSystem.Name), constrolSystem.ControlSystemID.ToString("N")));

            // Contact data is a reference that may not be loaded yet; loading it here lets the
            // null check below tell a truly absent contact record from an unloaded one.
            if (!constrolSystem.ContactDataReference.IsLoaded)
                constrolSystem.ContactDataReference.Load();

            // Longitude and latitude are nullable and are cast to double only after HasValue
            // confirms a value.
            if (constrolSystem.ContactData != null)
            {
                if (constrolSystem.ContactData.Longitude.HasValue)
                    pack.EnqueueQuick(new ConfigItem(0, ConfigProperties.ContactLongitude, ee.SerializeDouble((double)constrolSystem.ContactData.Longitude), constrolSystem.ControlSystemID.ToString("N")));
                if (constrolSystem.ContactData.Latitude.HasValue)
                    pack.EnqueueQuick(new ConfigItem(0, ConfigProperties.ContactLatitude, ee.SerializeDouble((double)constrolSystem.ContactData.Latitude), constrolSystem.ControlSystemID.ToString("N")));
                if (!string.IsNullOrEmpty(constrolSystem.ContactData.City))
                    pack.EnqueueQuick(new ConfigItem(0, ConfigProperties.ContactCity, ee.SerializeString(constrolSystem.ContactData.City), constrolSystem.ControlSystemID.ToString("N")));
                if (!string.IsNullOrEmpty(constrolSystem.ContactData.Country))
                    pack.EnqueueQuick(new ConfigItem(0, ConfigProperties.ContactCountry, ee.SerializeString(constrolSystem.ContactData.Country), constrolSystem.ControlSystemID.ToString("N")));
                if (!string.IsNullOrEmpty(constrolSystem.ContactData.PostalCode))
                    pack.EnqueueQuick(new ConfigItem(0, ConfigProperties.ContactPostcode, ee.SerializeString(constrolSystem.ContactData.PostalCode), constrolSystem.ControlSystemID.ToString("N")));
                if (!string.IsNullOrEmpty(constrolSystem.ContactData.Street))
                    pack.EnqueueQuick(new ConfigItem(0, ConfigProperties.ContactStreet, ee.SerializeString(constrolSystem.ContactData.Street), constrolSystem.ControlSystemID.ToString("N")));
            }
            // The time zone is added last, after all contact fields.
            if (!string.IsNullOrEmpty(constrolSystem.TimeZone))
                pack.EnqueueQuick(new ConfigItem(0, ConfigProperties.TimeZoneLocal, ee.SerializeString(constrolSystem.TimeZone), constrolSystem.ControlSystemID.ToString("N")));

            // The returned pack is serialized by the caller; this method writes nothing to the
            // database.
            return pack;
        }
    }
}
