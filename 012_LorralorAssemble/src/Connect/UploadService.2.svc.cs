/*
 * Partial class UploadService takes uploaded data, checks the caller's credentials against a
 * customer GUID, and writes the data through an Entity Framework context: templates with their
 * three files, firmware update packages, and customer records with contact data and a contact
 * person. The methods that use the database each open their own Entities context and call
 * AuthenticateUser first. They return false on a null user, and on any exception they log it and
 * return false instead of throwing. The customer overloads chain down to UploadCustomer40, and
 * UploadWebVisualization converts the schema before handing off to UploadWebVisualization32.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Data;
using System.Linq;
using System.Transactions;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Model.Connect;
using System.Data.Objects;
using Lorralor.Core;
using System.Data.SqlClient;
using Lorralor.Assemble.Model.ModelService;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.View.Common;
using System.Data.Sql;


namespace Lorralor.Assemble.Connect
{
    public partial class UploadService : IUploadService
    {
        /// <summary>
        /// Creates or updates the Template row keyed by controlSystemId and name, then creates or
        /// updates one TemplateFile per file type (Assemble, Visualization, MFTemplate) holding the
        /// raw byte arrays passed in. It returns true only after both SaveChanges calls succeed.
        /// </summary>
        public bool UploadTemplate(string username, string password, string customerId, string controlSystemId, string controlSystemName,  bool exportToController, byte[] schema, byte[] visualizationSchema, byte[] schemaMf)
        {
            try
            {
                using (Entities context = new Entities(Model.Database.DataConnection.SystemEFConnection))
                {
                    // A null or malformed customerId throws here, and the outer catch turns that
                    // into a false result.
                    var cid = new Guid(customerId);

                    // A null result means the credentials were rejected, so nothing below runs and
                    // the schema is never unpacked.
                    var userData = AuthenticateUser(context, username, password, cid);
                    if (userData == null)
                    {
                        Log.Fatal(string.Format("UploadTemplate: User '{0}' login failed", username));
                        return false;
                    }

                    var optimizeBits = false;
                    var serializer = new SerializeMfc(optimizeBits);


                    Log.Info("UploadTemplate for Customer " + controlSystemId + "...");
                    // The zipped schema is unpacked before controlSystemId is checked, so a
                    // corrupt archive fails through the catch even when the id is empty. The
                    // unpacked object supplies the template description and image and the values
                    // written to the log.
                    var schemaRss = new SchemaRss();
                    schemaRss.CreateFromArrayZipped(schema);

                        Log.Info("Unpacking Customer " + schemaRss.ControlSystemGuid + " Version " + schemaRss.CurrentVersion.ToString() + " finished.");

                      
                        string csName = controlSystemName;
                        Template dbTemplate = null;
                        // Only a null or empty id is rejected here. A non-empty but malformed id
                        // throws in the Guid constructor on the next line and ends in the catch.
                        if (string.IsNullOrEmpty(controlSystemId))
                        {
                            Log.Fatal(string.Format("UploadTemplate: Invalid Controlsystem."), null);
                            return false;
                        }
                        var templateId = new Guid(controlSystemId);
                        // The match needs both the TemplateID and the exact name.
                        dbTemplate = context.Template.FirstOrDefault(t => t.TemplateID == templateId && t.Name.Equals(csName));
                        if (dbTemplate == null)
                        {
                            // The "Controller" default applies only when a new template is
                            // created. For example, an empty name with no matching row creates a
                            // template named "Controller".
                            if (string.IsNullOrEmpty(csName))
                            {
                                csName = "Controller";
                            }
                            dbTemplate = Template.CreateTemplate(templateId, csName, DateTime.Now, userData.UserID);
                            context.AddToTemplate(dbTemplate);
                            Log.Info(string.Format("Creation template {0} for customer {1}", templateId, dbTemplate.TemplateID));
                        }
                        else
                        {
                            // An existing template gets only new change stamps here; its
                            // description and image are overwritten just below in both branches.
                            dbTemplate.LastChange = DateTime.Now;
                            dbTemplate.LastChangeUser = userData.UserID;
                        }

                        dbTemplate.Description = schemaRss.FunctionBlock.DescriptionFormatted;
                        dbTemplate.DescriptionImage = schemaRss.DescriptionImage;

                        // This SaveChanges commits the template on its own, so a failure later in
                        // the file step still leaves the template change stored.
                        context.SaveChanges();

                    // The default is repeated because the one above runs only on the create path.
                    // If an existing template matched an empty name, csName is still empty here
                    // and the files are stored under "Controller".
                    if (string.IsNullOrEmpty(csName))
                    {
                        csName = "Controller";
                    }


                    // All files for this template and name are loaded once; each file type is then
                    // picked from this in-memory list.
                    var files = context.TemplateFile.Where(t => t.TemplateID == templateId && t.Name.Equals(csName)).ToList();

                    TemplateFile schemaFile = null;
                    // When no file of this type exists, a new row with a fresh GUID is added.
                    // Otherwise the existing row's name and data are replaced.
                    schemaFile = files.FirstOrDefault(r => r.FileType == (byte)FileType.Assemble);
                    if (schemaFile == null)
                    {
                        schemaFile = Model.Database.TemplateFile.CreateTemplateFile(Guid.NewGuid(), dbTemplate.TemplateID, csName, (byte)FileType.Assemble, schema);
                        context.AddToTemplateFile(schemaFile);
                        Log.Info(string.Format("Creation Templatefile {0} for Template {1}", templateId, schemaFile.TemplateFileID));
                    }
                    else
                    {
                        schemaFile.Name = csName;
                        schemaFile.Data = schema;
                    }

                    TemplateFile vizFile = null;
                    vizFile = files.FirstOrDefault(r => r.FileType == (byte)FileType.Visualization);
                    if (vizFile == null)
                    {
                        // create file - FileType 1
                        vizFile = TemplateFile.CreateTemplateFile(Guid.NewGuid(), dbTemplate.TemplateID, csName, (byte)FileType.Visualization, visualizationSchema);
                        context.AddToTemplateFile(vizFile);
                        Log.Info(string.Format("Creation Templatefile {0} for Template {1}", templateId, vizFile.TemplateFileID));
                    }
                    else
                    {
                        vizFile.Name = csName;
                        vizFile.Data = visualizationSchema;
                    }

                    // The MFTemplate file follows the same pattern, with the schemaMf bytes.
                    TemplateFile mfFile = null;
                    mfFile = files.FirstOrDefault(r => r.FileType == (byte)FileType.MFTemplate);
                    if (mfFile == null)
                    {
                        // create file - FileType 0
                        mfFile = TemplateFile.CreateTemplateFile(Guid.NewGuid(), dbTemplate.TemplateID, csName, (byte)FileType.MFTemplate, schemaMf);
                        context.AddToTemplateFile(mfFile);
                        Log.Info(string.Format("Creation Templatefile {0} for Template {1}", templateId, mfFile.TemplateFileID));
                    }
                    else
                    {
                        mfFile.Name = csName;
                        mfFile.Data = schemaMf;
                    }

                    // One SaveChanges writes all three file changes together.
                    context.SaveChanges();

                    // The action is logged only after the files were saved, so a failed save
                    // leaves no action entry.
                    this.LogAction(context, userData.UserID, ActionLogType.UploadTemplate, dbTemplate.Name + " : " + dbTemplate.TemplateID.ToString() + " erzeugt");

                    Log.Info(string.Format("UploadTemplate for Customer {0} finished.", schemaRss.ControlSystemGuid));
                    return true;
                }                    
            }
            catch (Exception ex)
            {
                // Any exception from unpacking, GUID parsing or saving ends here with false.
                Log.Fatal("UploadTemplate", ex);
                return false;
            }
        }        
        
        /// <summary>
        /// Stores a zipped firmware package as a new FirmwareUpdate row after a key comparison and
        /// user authentication. It returns false on a key mismatch, failed login or any exception.
        /// </summary>
        public bool UploadFirmwareUpdate(string username, string password, string customerId, byte type, string version, string info, byte[] zippackage, string key)
        {
            try
            {
                // Check key
                if (!string.Equals(key, "FIRMWARE_UPLOAD_KEY_PLACEHOLDER"))
                {
                    // A key mismatch returns before any database access and writes nothing to the
                    // log.
                    return false;
                }

                using (Entities context = new Entities(Model.Database.DataConnection.SystemEFConnection))
                {
                    // A malformed customerId throws here and is caught below, returning false.
                    var cid = new Guid(customerId);

                    var userData = AuthenticateUser(context, username, password, cid);
                    if (userData == null)
                    {
                        Log.Fatal(string.Format("UploadFirmwareUpdate: User '{0}' login failed", username));
                        return false;
                    }

                    Log.Info("UploadFirmwareUpdate...");
                    
                    // create new Update
                    Guid updateId = Guid.NewGuid();
                    // Every call inserts a new row with a fresh GUID, so uploading the same
                    // version twice yields two rows.
                    FirmwareUpdate fu = FirmwareUpdate.CreateFirmwareUpdate(updateId, type, version, true);
                    fu.Data = zippackage;
                    fu.Info = info;

                    context.AddToFirmwareUpdate(fu);
                    context.SaveChanges();

                    // The action entry is written only after the firmware row was saved.
                    LogAction(context, userData.UserID, ActionLogType.UploadFirmwareUpdate, fu.Info + " : " + fu.Version.ToString() + " erzeugt");

                    Log.Info("UploadFirmwareUpdate "+updateId.ToString()+" finished.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and mapped to false, as in the other upload methods.
                Log.Fatal("UploadFirmwareUpdate", ex);
                return false;
            }
        }
        /// <summary>
        /// Uses an empty default directory. Because UploadCustomer40 always assigns that value,
        /// calling this overload for an existing customer overwrites its DefaultDirectory with an
        /// empty string.
        /// </summary>
        public bool UploadCustomer(string username, string password, string customerId, string id, string name, string contactPersonName, string email, string address, string phone, int postalcode, string city, string country)
        {
            return UploadCustomer32(username,  password,  customerId,  id,  name,  contactPersonName,  email,  address,  phone,  postalcode,  city,  country,string.Empty);
        }

        public bool UploadCustomer32(string username, string password, string customerId, string id, string name, string contactPersonName, string email, string address, string phone, int postalcode, string city, string country,string defaultdirectory)
        {
            // The integer postal code is converted to its decimal text, so 1234 becomes "1234" and
            // any leading zero cannot be carried.
            return UploadCustomer40(username, password, customerId, id, name, contactPersonName, email, address, phone, postalcode.ToString(), city, country, defaultdirectory);
        }
        /// <summary>
        /// Creates or updates the customer whose GUID is in id, along with its contact data and a
        /// contact person matched by name, and saves everything in one SaveChanges call.
        /// </summary>
        public bool UploadCustomer40(string username, string password, string customerId, string id, string name, string contactPersonName, string email, string address, string phone, string postalcode, string city,string country, string defaultdirectory)
        {
            try
            {
                using (Entities context = new Entities(Model.Database.DataConnection.SystemEFConnection))
                {
                    // This GUID only scopes the authentication; the customer written is the one
                    // given by id.
                    var cid = new Guid(customerId);

                    var userData = AuthenticateUser(context, username, password, cid);
                    if (userData == null)
                    {
                        Log.Fatal(string.Format("UploadCustomer: User '{0}' login failed", username));
                        return false;
                    }

                    Log.Info("UploadCustomer " + id + "...");

                    // An empty id skips all writes, yet the method still returns true after a
                    // successful login.
                    if (!string.IsNullOrEmpty(id))
                    {
                        Customer customer;
                        // A malformed id makes the Guid constructor throw, which leads to the
                        // catch and false.
                        customer = context.Customer.Include("Addresses").FirstOrDefault(e => e.CustomerID == new Guid(id));

                        if (customer == null)
                        {
                            // A new customer uses the caller's GUID. It gets its own ContactData
                            // and one contact person, and that person gets a separate, empty
                            // ContactData.
                            customer = Customer.CreateCustomer(new Guid(id), name, (byte)Lorralor.Assemble.View.Common.CustomerType.Customer);
                            customer.DefaultDirectory = defaultdirectory;
                            context.AddToCustomer(customer);
                            customer.ContactData = ContactData.CreateContactData(Guid.NewGuid());

                            customer.ContactData.City = city;
                            customer.ContactData.Country = country;
                            customer.ContactData.Email = email;
                            customer.ContactData.Phone = phone;
                            customer.ContactData.PostalCode = postalcode;
                            customer.ContactData.Street = address;

                            // Each new ContactData and ContactPerson is added to the context
                            // explicitly, alongside the customer.
                            context.AddToContactData(customer.ContactData);

                            var contactPerson = ContactPerson.CreateContactPerson(Guid.NewGuid(), contactPersonName);
                            contactPerson.Customer = customer;
                            contactPerson.ContactData = ContactData.CreateContactData(Guid.NewGuid());

                            context.AddToContactData(contactPerson.ContactData);
                            context.AddToContactPerson(contactPerson);
                        }
                        else
                        {
                            // Every contact field is overwritten with the values passed, including
                            // null or empty ones.
                            customer.DefaultDirectory = defaultdirectory;

                            customer.ContactData.City = city;
                            customer.ContactData.Country = country;
                            customer.ContactData.Email = email;
                            customer.ContactData.Phone = phone;
                            customer.ContactData.PostalCode = postalcode;
                            customer.ContactData.Street = address;

                            // The person is matched with string.Equals, which compares
                            // case-sensitively, so a name that differs only in case adds a second
                            // contact person.
                            var person = customer.ContactPerson.FirstOrDefault(p => p.Name.Equals(contactPersonName));
                            if (person == null)
                            {
                                person = ContactPerson.CreateContactPerson(Guid.NewGuid(), contactPersonName);
                                person.Customer = customer;
                                person.ContactData = ContactData.CreateContactData(Guid.NewGuid());

                                context.AddToContactData(person.ContactData);
                                context.AddToContactPerson(person);
                            }
                            else
                            {
                                person.Name = contactPersonName;
                            }
                        }

                        // All customer, contact data and person changes are committed together
                        // here.
                        context.SaveChanges();
                    }

                    // Reached both after saving and when id was empty.
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("error in UploadCustomer", ex);
                return false;
            }
        }

        /// <summary>
        /// Does no authentication or exception handling itself. It unpacks the zipped schema,
        /// converts it to an MF system array and passes that array, along with the original bytes,
        /// to UploadWebVisualization32. An unpacking failure here propagates to the caller instead
        /// of becoming false.
        /// </summary>
        public bool UploadWebVisualization(string username, string password, string customerId, string controlSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema, bool saveFile, bool exportToController)
        {
            Log.Info("UploadWebVisualization for Customer " + controlSystemId + "...");
            var schemaRss = new SchemaRss();
            schemaRss.CreateFromArrayZipped(schema);
            // The compatibility level is set before the conversion, which is the order the calls
            // take here.
            schemaRss.SetSerializeCompatiblity(SerializeVersion.Default);
            var templateSchema = schemaRss.ToMFSystemArray();

            // The final argument is passed as string.Empty.
            return UploadWebVisualization32(username, password, customerId, controlSystemId, controlSystemName, schema, visualizationSchema , saveFile, exportToController, templateSchema, string.Empty);
        }

    }
}
