namespace Lorralor.Assemble.Model.Communication.OpcXml
{
    #pragma warning disable 1591

    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://opcfoundation.org/webservices/XMLDA/1.0/")]
    public class ReplyItemList {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Items")]
        public ItemValue[] Items {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Reserved {
            get;
            set;
        }
    }

    #pragma warning restore 1591
}
