// Stands for Opc.Ua.Core of the OPC Foundation UA .NET Standard stack 1.4: node ids, values, status codes, attribute
// constants, request/response collections, application and security configuration, as the OPC UA client calls them.
// This stand-in has no transport: a call that would go to a server fails with BadNotConnected.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Opc.Ua
{
    public enum BuiltInType
    {
        Null, Boolean, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Float, Double, String, DateTime, Guid,
        ByteString, XmlElement, NodeId, ExpandedNodeId, StatusCode, QualifiedName, LocalizedText, ExtensionObject,
        DataValue, Variant, DiagnosticInfo, Number, Integer, UInteger, Enumeration
    }

    public enum NodeClass
    {
        Unspecified = 0, Object = 1, Variable = 2, Method = 4, ObjectType = 8, VariableType = 16, ReferenceType = 32, DataType = 64, View = 128
    }

    [Flags]
    public enum AttributeWriteMask : uint
    {
        None = 0, AccessLevel = 1, ArrayDimensions = 2, BrowseName = 4, ContainsNoLoops = 8, DataType = 16, Description = 32,
        DisplayName = 64, EventNotifier = 128, Executable = 256, Historizing = 512, InverseName = 1024, IsAbstract = 2048,
        MinimumSamplingInterval = 4096, NodeClass = 8192, NodeId = 16384, Symmetric = 32768, UserAccessLevel = 65536,
        UserExecutable = 131072, UserWriteMask = 262144, ValueRank = 524288, WriteMask = 1048576
    }

    public enum TimestampsToReturn { Source, Server, Both, Neither }

    public enum DiagnosticsMasks { None = 0, All = 1023 }

    public enum ApplicationType { Server, Client, ClientAndServer, DiscoveryServer }

    public static class AccessLevels
    {
        public const byte CurrentRead = 1, CurrentWrite = 2, HistoryRead = 4, HistoryWrite = 8;
    }

    public static class EventNotifiers
    {
        public const byte SubscribeToEvents = 1, HistoryRead = 4, HistoryWrite = 8;
    }

    public static class Attributes
    {
        public const uint NodeId = 1, NodeClass = 2, BrowseName = 3, DisplayName = 4, Description = 5, WriteMask = 6,
            UserWriteMask = 7, IsAbstract = 8, Symmetric = 9, InverseName = 10, ContainsNoLoops = 11, EventNotifier = 12,
            Value = 13, DataType = 14, ValueRank = 15, ArrayDimensions = 16, AccessLevel = 17, UserAccessLevel = 18,
            MinimumSamplingInterval = 19, Historizing = 20, Executable = 21, UserExecutable = 22;

        private static readonly string[] Names =
        {
            null, "NodeId", "NodeClass", "BrowseName", "DisplayName", "Description", "WriteMask", "UserWriteMask", "IsAbstract",
            "Symmetric", "InverseName", "ContainsNoLoops", "EventNotifier", "Value", "DataType", "ValueRank", "ArrayDimensions",
            "AccessLevel", "UserAccessLevel", "MinimumSamplingInterval", "Historizing", "Executable", "UserExecutable"
        };

        public static string GetBrowseName(uint attributeId)
        {
            return attributeId < Names.Length ? Names[attributeId] : string.Empty;
        }
    }

    public static class StatusCodes
    {
        public const uint Good = 0, BadNodeIdUnknown = 0x80340000, BadAttributeIdInvalid = 0x80350000,
            BadCertificateUntrusted = 0x801A0000, BadSessionClosed = 0x80260000, BadNotConnected = 0x808A0000;
    }

    public struct StatusCode
    {
        public StatusCode(uint code) { Code = code; }
        public uint Code { get; }
        public static bool IsBad(StatusCode code) => (code.Code & 0x80000000) != 0;
        public static bool IsNotGood(StatusCode code) => (code.Code & 0xC0000000) != 0;
        public static string LookupSymbolicId(uint code)
        {
            foreach (var field in typeof(StatusCodes).GetFields())
                if ((uint)field.GetValue(null) == code)
                    return field.Name;
            return code.ToString("X8", CultureInfo.InvariantCulture);
        }
        public static implicit operator StatusCode(uint code) => new StatusCode(code);
        public static bool operator ==(StatusCode a, StatusCode b) => a.Code == b.Code;
        public static bool operator !=(StatusCode a, StatusCode b) => a.Code != b.Code;
        public override bool Equals(object obj) => obj is StatusCode other && other.Code == Code;
        public override int GetHashCode() => Code.GetHashCode();
        public override string ToString() => LookupSymbolicId(Code);
    }

    public class ServiceResult
    {
        public ServiceResult(StatusCode code) { StatusCode = code; }
        public StatusCode StatusCode { get; }
        public static bool IsNotGood(ServiceResult result) => result != null && StatusCode.IsNotGood(result.StatusCode);
    }

    public class ServiceResultException : Exception
    {
        public ServiceResultException(uint code, string message) : base(message) { StatusCode = code; }
        public uint StatusCode { get; }
        internal static ServiceResultException NotConnected() =>
            new ServiceResultException(StatusCodes.BadNotConnected, "No OPC UA transport in this runtime: no server can be reached.");
    }

    public class NodeId
    {
        public NodeId(uint value, ushort namespaceIndex) : this((object)value, namespaceIndex) { }
        private NodeId(object identifier, ushort namespaceIndex) { Identifier = identifier; NamespaceIndex = namespaceIndex; }
        public ushort NamespaceIndex { get; }
        public object Identifier { get; }

        /// <summary>The text form "ns=2;s=Name" (or i=, g=); without "ns=" the namespace is 0.</summary>
        public static NodeId Parse(string text)
        {
            ushort ns = 0;
            string rest = text ?? string.Empty;
            if (rest.StartsWith("ns=", StringComparison.Ordinal))
            {
                int semicolon = rest.IndexOf(';');
                ns = ushort.Parse(rest.Substring(3, semicolon - 3), CultureInfo.InvariantCulture);
                rest = rest.Substring(semicolon + 1);
            }
            if (rest.StartsWith("i=", StringComparison.Ordinal))
                return new NodeId(uint.Parse(rest.Substring(2), CultureInfo.InvariantCulture), ns);
            if (rest.StartsWith("g=", StringComparison.Ordinal))
                return new NodeId(Guid.Parse(rest.Substring(2)), ns);
            return new NodeId(rest.StartsWith("s=", StringComparison.Ordinal) ? rest.Substring(2) : rest, ns);
        }

        public override string ToString()
        {
            string kind = Identifier is uint ? "i=" : Identifier is Guid ? "g=" : "s=";
            return (NamespaceIndex != 0 ? "ns=" + NamespaceIndex + ";" : string.Empty) + kind + Identifier;
        }

        public override bool Equals(object obj) => obj is NodeId other && other.NamespaceIndex == NamespaceIndex && Equals(other.Identifier, Identifier);
        public override int GetHashCode() => NamespaceIndex ^ (Identifier?.GetHashCode() ?? 0);
        public static bool operator ==(NodeId a, NodeId b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        public static bool operator !=(NodeId a, NodeId b) => !(a == b);
    }

    public class NamespaceTable
    {
    }

    public class ExpandedNodeId
    {
        public ExpandedNodeId(NodeId nodeId, string namespaceUri = null) { InnerNodeId = nodeId; NamespaceUri = namespaceUri; }
        private NodeId InnerNodeId { get; }
        public string NamespaceUri { get; }
        public bool IsAbsolute => NamespaceUri != null;
        public ushort NamespaceIndex => InnerNodeId.NamespaceIndex;
        public object Identifier => InnerNodeId.Identifier;
        public static NodeId ToNodeId(ExpandedNodeId nodeId, NamespaceTable namespaceTable) => nodeId?.IsAbsolute == false ? nodeId.InnerNodeId : null;
        public static explicit operator NodeId(ExpandedNodeId nodeId) => ToNodeId(nodeId, null);
        public override string ToString() => InnerNodeId.ToString();
    }

    public static class Objects
    {
        public const uint RootFolder = 84;
    }

    public static class ObjectTypes
    {
        public static readonly NodeId FolderType = new NodeId(61, 0);
    }

    public static class ReferenceTypeIds
    {
        public static readonly NodeId HierarchicalReferences = new NodeId(33, 0);
    }

    public class QualifiedName
    {
        public QualifiedName(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class LocalizedText
    {
        public LocalizedText(string text) { Text = text; }
        public string Text { get; }
        public override string ToString() => Text;
    }

    public class ExtensionObject
    {
    }

    public class DiagnosticInfo
    {
    }

    public class RequestHeader
    {
    }

    public class ResponseHeader
    {
    }

    public struct Variant
    {
        public Variant(object value) { Value = value; }
        public object Value { get; }
    }

    public class TypeInfo
    {
        private TypeInfo(BuiltInType type) { BuiltInType = type; }
        public BuiltInType BuiltInType { get; }

        public static TypeInfo Construct(object value)
        {
            switch (Type.GetTypeCode(value?.GetType()))
            {
                case TypeCode.Boolean: return new TypeInfo(BuiltInType.Boolean);
                case TypeCode.SByte: return new TypeInfo(BuiltInType.SByte);
                case TypeCode.Byte: return new TypeInfo(BuiltInType.Byte);
                case TypeCode.Int16: return new TypeInfo(BuiltInType.Int16);
                case TypeCode.UInt16: return new TypeInfo(BuiltInType.UInt16);
                case TypeCode.Int32: return new TypeInfo(BuiltInType.Int32);
                case TypeCode.UInt32: return new TypeInfo(BuiltInType.UInt32);
                case TypeCode.Int64: return new TypeInfo(BuiltInType.Int64);
                case TypeCode.UInt64: return new TypeInfo(BuiltInType.UInt64);
                case TypeCode.Single: return new TypeInfo(BuiltInType.Float);
                case TypeCode.Double: return new TypeInfo(BuiltInType.Double);
                case TypeCode.String: return new TypeInfo(BuiltInType.String);
                case TypeCode.DateTime: return new TypeInfo(BuiltInType.DateTime);
                case TypeCode.Empty: return new TypeInfo(BuiltInType.Null);
                default: return new TypeInfo(BuiltInType.Variant);
            }
        }
    }

    public class DataValue
    {
        public DataValue() { }
        public DataValue(Variant value) { Value = value.Value; }
        public object Value { get; set; }
        public StatusCode StatusCode { get; set; }
        public DateTime SourceTimestamp { get; set; }
        public DateTime ServerTimestamp { get; set; }
    }

    public class ReadValueId
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
        public object Handle { get; set; }
    }

    public class WriteValue
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
        public object Handle { get; set; }
        public DataValue Value { get; set; }
    }

    public class ReferenceDescription
    {
        public ExpandedNodeId NodeId { get; set; }
        public QualifiedName BrowseName { get; set; }
        public ExpandedNodeId TypeDefinition { get; set; }
        public override string ToString() => BrowseName?.Name ?? string.Empty;
    }

    public class ApplicationDescription
    {
        public LocalizedText ApplicationName { get; set; }
        public List<string> DiscoveryUrls { get; } = new List<string>();
    }

    public class EndpointDescription
    {
        public string EndpointUrl { get; set; }
        public string SecurityPolicyUri { get; set; }
    }

    public class MonitoredItemNotification
    {
        public uint ClientHandle { get; set; }
        public DataValue Value { get; set; }
    }

    public class NotificationMessage
    {
        public List<object> NotificationData { get; } = new List<object>();

        public IList<MonitoredItemNotification> GetDataChanges(bool reverse)
        {
            var changes = new List<MonitoredItemNotification>();
            foreach (object data in NotificationData)
                if (data is MonitoredItemNotification notification)
                    changes.Add(notification);
            if (reverse)
                changes.Reverse();
            return changes;
        }
    }

    public class DataValueCollection : List<DataValue> { }
    public class NodeIdCollection : List<NodeId> { }
    public class ReadValueIdCollection : List<ReadValueId> { }
    public class WriteValueCollection : List<WriteValue> { }
    public class StatusCodeCollection : List<StatusCode> { }
    public class DiagnosticInfoCollection : List<DiagnosticInfo> { }
    public class ReferenceDescriptionCollection : List<ReferenceDescription> { }
    public class ApplicationDescriptionCollection : List<ApplicationDescription> { }
    public class EndpointDescriptionCollection : List<EndpointDescription> { }

    public static class ClientBase
    {
        /// <summary>A response must answer every request.</summary>
        public static void ValidateResponse(System.Collections.IList response, System.Collections.IList request)
        {
            if (response == null || response.Count != request.Count)
                throw new ServiceResultException(0x80070000, "The response does not answer the request.");
        }

        public static void ValidateDiagnosticInfos(DiagnosticInfoCollection response, System.Collections.IList request)
        {
            if (response != null && response.Count != 0 && response.Count != request.Count)
                throw new ServiceResultException(0x80070000, "The diagnostics do not answer the request.");
        }
    }

    public static class Utils
    {
        public static string Format(string text, params object[] args) => string.Format(CultureInfo.InvariantCulture, text, args);

        /// <summary>The URI in the certificate's subject alternative name, or null without one.</summary>
        public static string GetApplicationUriFromCertificate(X509Certificate2 certificate)
        {
            if (certificate == null)
                return null;
            foreach (X509Extension extension in certificate.Extensions)
            {
                string text = extension.Format(false);
                int uri = text.IndexOf("URL=", StringComparison.Ordinal);
                if (extension.Oid.Value == "2.5.29.17" && uri >= 0)
                    return text.Substring(uri + 4).Split(',')[0].Trim();
            }
            return null;
        }
    }

    public class UserIdentityToken { }

    public class AnonymousIdentityToken : UserIdentityToken { }

    public class UserIdentity
    {
        public UserIdentity(AnonymousIdentityToken token) { Token = token; }
        public UserIdentity(string userName, string password) { UserName = userName; Password = password; }
        public UserIdentityToken Token { get; }
        public string UserName { get; }
        public string Password { get; }
    }

    public class TraceConfiguration
    {
        public int TraceMasks { get; set; }
    }

    public interface ICertificateStore : IDisposable
    {
        Task Add(X509Certificate2 certificate);
    }

    /// <summary>The trusted peer certificates, kept in the current user's store of that name.</summary>
    public class CertificateTrustList
    {
        public string StoreName { get; set; } = "UA Trusted Peers";

        public ICertificateStore OpenStore() => new X509CertificateStore(StoreName);

        private class X509CertificateStore : ICertificateStore
        {
            private readonly X509Store _store;

            public X509CertificateStore(string name)
            {
                _store = new X509Store(name, StoreLocation.CurrentUser);
                _store.Open(OpenFlags.ReadWrite);
            }

            public Task Add(X509Certificate2 certificate)
            {
                _store.Add(certificate);
                return Task.FromResult(0);
            }

            public void Dispose() => _store.Close();
        }
    }

    public class CertificateIdentifier
    {
        public X509Certificate2 Certificate { get; set; }
    }

    public class SecurityConfiguration
    {
        public CertificateIdentifier ApplicationCertificate { get; } = new CertificateIdentifier();
        public bool AutoAcceptUntrustedCertificates { get; set; }
        public CertificateTrustList TrustedPeerCertificates { get; } = new CertificateTrustList();
    }

    public class CertificateValidationEventArgs : EventArgs
    {
        public CertificateValidationEventArgs(ServiceResult error, X509Certificate2 certificate) { Error = error; Certificate = certificate; }
        public ServiceResult Error { get; }
        public X509Certificate2 Certificate { get; }
        public bool Accept { get; set; }
    }

    public delegate void CertificateValidationEventHandler(CertificateValidator validator, CertificateValidationEventArgs e);

    public class CertificateValidator
    {
        public event CertificateValidationEventHandler CertificateValidation;

        /// <summary>A server certificate outside the trust list is accepted only if a handler accepts it.</summary>
        public bool Validate(X509Certificate2 certificate)
        {
            var e = new CertificateValidationEventArgs(new ServiceResult(StatusCodes.BadCertificateUntrusted), certificate);
            CertificateValidation?.Invoke(this, e);
            return e.Accept;
        }
    }

    public class ApplicationConfiguration
    {
        public string ApplicationName { get; set; }
        public string ApplicationUri { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public TraceConfiguration TraceConfiguration { get; set; }
        public SecurityConfiguration SecurityConfiguration { get; } = new SecurityConfiguration();
        public CertificateValidator CertificateValidator { get; } = new CertificateValidator();
    }

    public class EndpointConfiguration
    {
        public int OperationTimeout { get; set; } = 120000;

        public static EndpointConfiguration Create(ApplicationConfiguration configuration) => new EndpointConfiguration();
    }

    public class ConfiguredEndpoint
    {
        public ConfiguredEndpoint(object collection, EndpointDescription description, EndpointConfiguration configuration)
        {
            Description = description;
            Configuration = configuration;
        }

        public EndpointDescription Description { get; }
        public EndpointConfiguration Configuration { get; }
    }

    public interface INode
    {
        NodeId NodeId { get; }
    }

    /// <summary>The discovery service of a server; with no transport it cannot be reached.</summary>
    public class DiscoveryClient : IDisposable
    {
        private DiscoveryClient() { }

        public static DiscoveryClient Create(Uri discoveryUrl) => throw ServiceResultException.NotConnected();

        public ApplicationDescriptionCollection FindServers(object filter) => throw ServiceResultException.NotConnected();

        public EndpointDescriptionCollection GetEndpoints(object profileUris) => throw ServiceResultException.NotConnected();

        public void Dispose() { }
    }
}
