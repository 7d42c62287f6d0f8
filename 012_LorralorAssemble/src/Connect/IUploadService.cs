/*
 * Defines the WCF contract of the upload service: each member marked OperationContract becomes a
 * remote operation that clients call through the service binding. Every operation except IsAlive
 * takes username, password and customerId first, so each call carries its own credentials and
 * customer. Schemas, visualization data, firmware packages and points are passed as byte arrays,
 * while control systems, templates and message settings are passed as typed lists. Several
 * operations come in pairs, where the 32 variant repeats the base signature and adds parameters at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.Model.Points;

namespace Lorralor.Assemble.Connect
{
    /// <summary> Service contract for uploading and downloading customer data. </summary>
    [ServiceContract(Namespace = "http://www.lorralor.at/Assemble/UploadService")]
    public interface IUploadService
    {
        /// <summary>
        /// Takes no credentials, so it is the only operation a caller can invoke without a
        /// username, password or customer.
        /// </summary>
        [OperationContract]
        bool IsAlive();

        [OperationContract]
        bool IsRecorded(string username, string password, string customerId);

        [OperationContract]
        bool IsSystemRecorded(string username, string password, string customerId, string controlsystemid);

        /// <summary>
        /// Returns the identifier as a string, while GetPointCountOfSystem and the download
        /// operations take Guid identifiers.
        /// </summary>
        [OperationContract]
        string GetID(string username, string password, string customerId);

        [OperationContract]
        PointsInformation GetPointCountOfSystem(string username, string password, string customerId, Guid controlSystemid);

        [OperationContract]
        int GetPointCount(string username, string password, string customerId);

        /// <summary>
        /// The id and count select the points to return as a raw byte array, the same parameter
        /// type that AddPoints accepts.
        /// </summary>
        [OperationContract]
        byte[] GetPoints(string username, string password, string customerId, string id, int count);

        [OperationContract]
        CustomDesign GetCustomDesign(string username, string password, string customerId, string host);

        [OperationContract]
        int AddPoints(string username, string password, string customerId, byte[] points);

        [OperationContract]
        bool UploadCustomer(string username, string password, string customerId, string id, string name, string contactPersonName, string email, string address, string phone, int postalcode, string city, string country);

        /// <summary>
        /// Matches UploadCustomer with defaultDirectory appended.
        /// </summary>
        [OperationContract]
        bool UploadCustomer32(string username, string password, string customerId, string id, string name, string contactPersonName, string email, string address, string phone, int postalcode, string city, string country, string defaultDirectory);

        [OperationContract]
        bool UploadFirmwareUpdate(string username, string password, string customerId, byte type, string version, string info, byte[] zippackage, string key);

        /// <summary>
        /// Identifies the control system by a string id, while DownloadSystem takes a Guid.
        /// </summary>
        [OperationContract]
        bool UploadSystem(string username, string password, string customerId, string constrolSystemId, string controlSystemName, byte[] schema, bool exportToController);

        /// <summary>
        /// Same as UploadSystem plus a schemaMf byte array.
        /// </summary>
        [OperationContract]
        bool UploadSystem32(string username, string password, string customerId, string constrolSystemId, string controlSystemName, byte[] schema, bool exportToController, byte[] schemaMf);

        [OperationContract]
        bool UploadWebVisualization(string username, string password, string customerId, string constrolSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema, bool saveFile, bool exportToController);

        /// <summary>
        /// Extends UploadWebVisualization with schemaMf and a templateID string.
        /// </summary>
        [OperationContract]
        bool UploadWebVisualization32(string username, string password, string customerId, string constrolSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema, bool saveFile, bool exportToController, byte[] schemaMf, string templateID);

        /// <summary>
        /// Takes no control system name, unlike UploadTemplate and UploadOverview.
        /// </summary>
        [OperationContract]
        bool UploadTemplateToSystem(string username, string password, string customerId, string controlSystemId, byte[] schema, byte[] visualizationSchema, byte[] schemaMf);

        [OperationContract]
        bool UploadTemplate(string username, string password, string customerId, string constrolSystemId, string controlSystemName, bool exportToController, byte[] schema, byte[] visualizationSchema, byte[] schemaMf);

        [OperationContract]
        bool UploadOverview(string username, string password, string customerId, string controlSystemId, string controlSystemName, byte[] schema, byte[] visualizationSchema);

        [OperationContract]
        bool UploadStatisticConfig(string username, string password, string customerId, string constrolSystemId, byte[] visualizationSchema);

        /// <summary>
        /// Message settings are sent as a list of UserToMessageData rather than as a byte array.
        /// </summary>
        [OperationContract]
        bool UploadMessageConfig(string username, string password, string customerId, string constrolSystemId, List<UserToMessageData> messageConfigs);

        [OperationContract]
        List<ControlSystem> GetSystems(string username, string password, string customerId);

        [OperationContract]
        List<Template> GetTemplates(string username, string password, string customerId);

        /// <summary>
        /// Takes templateID as a Guid, while UploadWebVisualization32 passes templateID as a
        /// string.
        /// </summary>
        [OperationContract]
        List<ControlSystem> GetTemplateSystems(string username, string password, string customerId, Guid templateID);

        [OperationContract]
        byte[] DownloadSystem(string username, string password, string customerId, Guid controlSystemid);

        /// <summary>
        /// Needs both the template Guid and its name.
        /// </summary>
        [OperationContract]
        byte[] DownloadTemplate(string username, string password, string customerId, Guid templateId, string templateName);

        [OperationContract]
        byte[] DownloadSystemConfig(string username, string password, string customerId, Guid controlSystemid);

        [OperationContract]
        byte[] DownloadOverview(string username, string password, string customerId, Guid overviewid);
    }
}
