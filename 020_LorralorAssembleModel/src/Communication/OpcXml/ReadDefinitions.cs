namespace Lorralor.Assemble.Model.Communication.OpcXml
{
    #pragma warning disable 1591

    using System.Xml.Serialization;

    /// <summary>
    /// Reply header of every XML-DA call (OPC XML-DA 1.0 schema).
    /// </summary>
    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [XmlType(Namespace = "http://opcfoundation.org/webservices/XMLDA/1.0/")]
    public class ReplyBase {

        [XmlAttribute()]
        public System.DateTime RcvTime;

        [XmlAttribute()]
        public System.DateTime ReplyTime;

        [XmlAttribute()]
        public string ClientRequestHandle;

        [XmlAttribute()]
        public string RevisedLocaleID;

        [XmlAttribute()]
        public serverState ServerState;
    }

    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ReadRequestItem {

        [XmlAttribute()]
        public string ItemPath;

        [XmlAttribute()]
        public System.Xml.XmlQualifiedName ReqType;

        [XmlAttribute()]
        public string ItemName;

        [XmlAttribute()]
        public string ClientItemHandle;

        [XmlAttribute()]
        public int MaxAge;

        [XmlIgnore()]
        public bool MaxAgeSpecified;
    }

    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [XmlRoot("ItemList")]
    public class ReadRequestItemList {

        [XmlElement("Items")]
        public ReadRequestItem[] Items;

        [XmlAttribute()]
        public string ItemPath;

        [XmlAttribute()]
        public System.Xml.XmlQualifiedName ReqType;

        [XmlAttribute()]
        public int MaxAge;

        [XmlIgnore()]
        public bool MaxAgeSpecified;
    }

    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [XmlType(Namespace = "http://opcfoundation.org/webservices/XMLDA/1.0/")]
    public class ReadResponse {

        [XmlElement("ReadResult")]
        public ReplyBase Result;

        public ReplyItemList RItemList;

        public OPCError[] Errors;
    }

    #pragma warning restore 1591
}
