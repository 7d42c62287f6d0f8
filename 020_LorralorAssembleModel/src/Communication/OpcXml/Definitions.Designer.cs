namespace Lorralor.Assemble.Model.Communication.OpcXml {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    using System.Xml.Schema;
    using System.Resources;
    using System.CodeDom.Compiler;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SubscribeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private SubscribeResponse response;
        
        internal SubscribeCompletedEventArgs(SubscribeResponse result, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            response = result;
        }
        
        public ReplyBase Result {
            get {
                RaiseExceptionIfNecessary();
                return response.Result;
            }
        }
        
        public SubscribeReplyItemList RItemList {
            get {
                RaiseExceptionIfNecessary();
                return response.RItemList;
            }
        }
        
        public OPCError[] Errors {
            get {
                RaiseExceptionIfNecessary();
                return response.Errors;
            }
        }
        
        public string ServerSubHandle {
            get {
                RaiseExceptionIfNecessary();
                return response.ServerSubHandle;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://opcfoundation.org/webservices/XMLDA/1.0/")]
    [System.Serializable()]
    public class SubscribeItemValue {
        
        private ItemValue itemValueField;
        
        private int revisedSamplingRateField;
        
        private bool revisedSamplingRateFieldSpecified;
        
        public ItemValue ItemValue {
            get {
                return this.itemValueField;
            }
            set {
                this.itemValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RevisedSamplingRate {
            get {
                return this.revisedSamplingRateField;
            }
            set {
                this.revisedSamplingRateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RevisedSamplingRateSpecified {
            get {
                return this.revisedSamplingRateFieldSpecified;
            }
            set {
                this.revisedSamplingRateFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://opcfoundation.org/webservices/XMLDA/1.0/")]
    [System.Serializable()]
    public class SubscribePolledRefreshReplyItemList {
        
        private ItemValue[] itemsField;
        
        private string subscriptionHandleField;
        
        [System.Xml.Serialization.XmlElementAttribute("Items")]
        public ItemValue[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SubscriptionHandle {
            get {
                return this.subscriptionHandleField;
            }
            set {
                this.subscriptionHandleField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://opcfoundation.org/webservices/XMLDA/1.0/")]
    [System.Serializable()]
    public class SubscribeReplyItemList {
        
        private SubscribeItemValue[] itemsField;
        
        private int revisedSamplingRateField;
        
        private bool revisedSamplingRateFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("Items")]
        public SubscribeItemValue[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RevisedSamplingRate {
            get {
                return this.revisedSamplingRateField;
            }
            set {
                this.revisedSamplingRateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RevisedSamplingRateSpecified {
            get {
                return this.revisedSamplingRateFieldSpecified;
            }
            set {
                this.revisedSamplingRateFieldSpecified = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Serializable()]
    public class SubscribeRequestItem {
        
        private string itemPathField;
        
        private System.Xml.XmlQualifiedName reqTypeField;
        
        private string itemNameField;
        
        private string clientItemHandleField;
        
        private float deadbandField;
        
        private bool deadbandFieldSpecified;
        
        private int requestedSamplingRateField;
        
        private bool requestedSamplingRateFieldSpecified;
        
        private bool enableBufferingField;
        
        private bool enableBufferingFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ItemPath {
            get {
                return this.itemPathField;
            }
            set {
                this.itemPathField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.Xml.XmlQualifiedName ReqType {
            get {
                return this.reqTypeField;
            }
            set {
                this.reqTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ItemName {
            get {
                return this.itemNameField;
            }
            set {
                this.itemNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ClientItemHandle {
            get {
                return this.clientItemHandleField;
            }
            set {
                this.clientItemHandleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Deadband {
            get {
                return this.deadbandField;
            }
            set {
                this.deadbandField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DeadbandSpecified {
            get {
                return this.deadbandFieldSpecified;
            }
            set {
                this.deadbandFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RequestedSamplingRate {
            get {
                return this.requestedSamplingRateField;
            }
            set {
                this.requestedSamplingRateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RequestedSamplingRateSpecified {
            get {
                return this.requestedSamplingRateFieldSpecified;
            }
            set {
                this.requestedSamplingRateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnableBuffering {
            get {
                return this.enableBufferingField;
            }
            set {
                this.enableBufferingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableBufferingSpecified {
            get {
                return this.enableBufferingFieldSpecified;
            }
            set {
                this.enableBufferingFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute("ItemList")]
    [System.Serializable()]
    public class SubscribeRequestItemList {
        
        private SubscribeRequestItem[] itemsField;
        
        private string itemPathField;
        
        private System.Xml.XmlQualifiedName reqTypeField;
        
        private float deadbandField;
        
        private bool deadbandFieldSpecified;
        
        private int requestedSamplingRateField;
        
        private bool requestedSamplingRateFieldSpecified;
        
        private bool enableBufferingField;
        
        private bool enableBufferingFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("Items")]
        public SubscribeRequestItem[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ItemPath {
            get {
                return this.itemPathField;
            }
            set {
                this.itemPathField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.Xml.XmlQualifiedName ReqType {
            get {
                return this.reqTypeField;
            }
            set {
                this.reqTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Deadband {
            get {
                return this.deadbandField;
            }
            set {
                this.deadbandField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DeadbandSpecified {
            get {
                return this.deadbandFieldSpecified;
            }
            set {
                this.deadbandFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RequestedSamplingRate {
            get {
                return this.requestedSamplingRateField;
            }
            set {
                this.requestedSamplingRateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RequestedSamplingRateSpecified {
            get {
                return this.requestedSamplingRateFieldSpecified;
            }
            set {
                this.requestedSamplingRateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnableBuffering {
            get {
                return this.enableBufferingField;
            }
            set {
                this.enableBufferingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableBufferingSpecified {
            get {
                return this.enableBufferingFieldSpecified;
            }
            set {
                this.enableBufferingFieldSpecified = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://opcfoundation.org/webservices/XMLDA/1.0/")]
    [System.Serializable()]
    public class SubscribeResponse {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ServerSubHandle;
        
        [System.Xml.Serialization.XmlElementAttribute("SubscribeResult")]
        public ReplyBase Result;
        
        public SubscribeReplyItemList RItemList;
        
        [System.Xml.Serialization.XmlElementAttribute("Errors")]
        public OPCError[] Errors;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SubscriptionCancelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SubscriptionCancelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string ClientRequestHandle {
            get {
                RaiseExceptionIfNecessary();
                return ((string)(results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SubscriptionPolledRefreshCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private SubscriptionPolledRefreshResponse response;
        
        internal SubscriptionPolledRefreshCompletedEventArgs(SubscriptionPolledRefreshResponse result, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            response = result;
        }

        private static string[] emptyHandles = new string[0];
        
        public ReplyBase Result {
            get {
                RaiseExceptionIfNecessary();
                return response.Result;
            }
        }
        
        public string[] InvalidServerSubHandles {
            get {
                RaiseExceptionIfNecessary();
                if (response.InvalidServerSubHandles == null) return emptyHandles;
                return response.InvalidServerSubHandles;
            }
        }
        
        public SubscribePolledRefreshReplyItemList RItemList {
            get {
                RaiseExceptionIfNecessary();
                return response.RItemList;
            }
        }
        
        public OPCError[] Errors {
            get {
                RaiseExceptionIfNecessary();
                return response.Errors;
            }
        }
        
        public bool DataBufferOverflow {
            get {
                RaiseExceptionIfNecessary();
                return response.DataBufferOverflow;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://opcfoundation.org/webservices/XMLDA/1.0/")]
    [System.Serializable()]
    public class SubscriptionPolledRefreshResponse {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DataBufferOverflow;
        
        [System.Xml.Serialization.XmlElementAttribute("SubscriptionPolledRefreshResult")]
        public ReplyBase Result;
        
        [System.Xml.Serialization.XmlElementAttribute("InvalidServerSubHandles", IsNullable=true)]
        public string[] InvalidServerSubHandles;
        
        public SubscribePolledRefreshReplyItemList RItemList;
        
        public OPCError[] Errors;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute("ItemList")]
    [System.Serializable()]
    public class WriteRequestItemList {
        
        private ItemValue[] itemsField;
        
        private string itemPathField;
        
        [System.Xml.Serialization.XmlElementAttribute("Items")]
        public ItemValue[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ItemPath {
            get {
                return this.itemPathField;
            }
            set {
                this.itemPathField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://opcfoundation.org/webservices/XMLDA/1.0/")]
    [System.Serializable()]
    public class WriteResponse {
        
        [System.Xml.Serialization.XmlElementAttribute("WriteResult")]
        public ReplyBase Result;
        
        public ServerStatus Status;
        
        public ReplyItemList RItemList;
        
        public OPCError[] Errors;
    }
}
