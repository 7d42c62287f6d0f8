/*
 * Wraps the OPC XML-DA operations GetStatus, Read, Write, Subscribe, SubscriptionPolledRefresh and
 * SubscriptionCancel, each through its own OpcWebServiceClient. A synchronous call writes its
 * arguments into numbered slots on that client, sets its Timeout and invokes it. It then
 * deserializes the returned XML with a serializer built once per instance, turns ArrayOfString
 * item values into strings and hands the parts back through out parameters. The two Async methods
 * start the same request and raise SubscribeCompleted or SubscriptionPolledRefreshCompleted from
 * their completion callbacks. Arguments stay on the client until the invoke, so filling and
 * invoking one client must not interleave with another call to it.
 */
namespace Lorralor.Assemble.Model.Communication.OpcXml
{
    #pragma warning disable 1591

    using System;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Xml;
    using global::Lorralor.Assemble.Model.Compatibility;
    using System.IO;
    
    
    
    /// <remarks/>
    public class Service : System.IDisposable {
        
        /// <summary>
        /// Holds the last value given to Trace. Every operation reads it before writing its
        /// Before/After debug lines.
        /// </summary>
        private bool trace;

        /// <remarks/>
        public int Timeout;
        
        /// <summary>
        /// Set once by the constructor through SetUrl and exposed read-only by Url. The clients
        /// receive the URL directly rather than through this field.
        /// </summary>
        private string urlField;

        /// <summary>
        /// Wrap the two completion methods and are created in the constructor. Dispose subtracts an
        /// equal delegate from each, which leaves the field null.
        /// </summary>
        private System.Threading.SendOrPostCallback opcListenerSubscribeOperationCompleted;
        /// <remarks/>
        private System.Threading.SendOrPostCallback opcListenerSubscriptionPolledRefreshOperationCompleted;
        
        /// <remarks/>
        private OpcWebServiceClient GetStatusClient;
        /// <remarks/>
        private OpcWebServiceClient WriteClient;
        
        /// <remarks/>
        private OpcWebServiceClient ReadClient;
        
        /// <remarks/>
        private OpcWebServiceClient SubscribeClient;
        
        /// <remarks/>
        private OpcWebServiceClient SubscriptionPolledRefreshClient;
        
        /// <remarks/>
        private OpcWebServiceClient SubscriptionCancelClient;
        /// <remarks/>
        private System.Xml.Serialization.XmlSerializer GetStatusSeriSys = new System.Xml.Serialization.XmlSerializer(typeof(GetStatusResponse),System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/"));

        /// <remarks/>
        private System.Xml.Serialization.XmlSerializer OptionsSeriSys = new System.Xml.Serialization.XmlSerializer(typeof(RequestOptions));
        
        /// <remarks/>
        private System.Xml.Serialization.XmlSerializer WriteItemListSeriSys = new System.Xml.Serialization.XmlSerializer(typeof(WriteRequestItemList));
        
        /// <remarks/>
        private System.Xml.Serialization.XmlSerializer WriteSeriSys = new System.Xml.Serialization.XmlSerializer(typeof(WriteResponse),System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/"));
        
        /// <remarks/>
        private System.Xml.Serialization.XmlSerializer ReadItemListSeriSys = new System.Xml.Serialization.XmlSerializer(typeof(ReadRequestItemList));
        
        /// <remarks/>
        private System.Xml.Serialization.XmlSerializer ReadSeriSys = new System.Xml.Serialization.XmlSerializer(typeof(ReadResponse),System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/"));

        /// <remarks/>
        private System.Xml.Serialization.XmlSerializer faultSeriSys = new System.Xml.Serialization.XmlSerializer(typeof(object[]),System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/"));

        /// <remarks/>
        private System.Xml.Serialization.XmlSerializer SubscribeItemListSeriSys = new System.Xml.Serialization.XmlSerializer(typeof(SubscribeRequestItemList));
        
        /// <remarks/>
        private System.Xml.Serialization.XmlSerializer SubscribeSeriSys = new System.Xml.Serialization.XmlSerializer(typeof(SubscribeResponse),System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/"));

        /// <remarks/>
        private System.Xml.Serialization.XmlSerializer SubscriptionPolledRefreshHoldTimeSeriSys = new System.Xml.Serialization.XmlSerializer(typeof(System.DateTime));
        /// <remarks/>
        private System.Xml.Serialization.XmlSerializer SubscriptionPolledRefreshSeriSys = new System.Xml.Serialization.XmlSerializer(typeof(SubscriptionPolledRefreshResponse),System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/"));

        /// <remarks/>
        private static OPCError[] ErrEmpty = new OPCError[0];
        /// <summary>
        /// Shared zero-length arrays that stand in for a null Errors or InvalidServerSubHandles.
        /// EmptyStrings is also passed as an empty URI list to clients that need none. Being
        /// static, one instance serves every Service and every call.
        /// </summary>
        private static string[] EmptyStrings = new string[0];
        /// <remarks/>
        public Service(string serviceUrl, System.Net.CredentialCache credentials, bool preAuthenticate) {
            // Only feeds the Url property; each client below receives serviceUrl itself.
            this.SetUrl(serviceUrl);
            // In the methods below, slots filled through StringParameter or the serializer-taking
            // SerializeParameter count within the first URI list given here. Slots filled through
            // the plain SerializeParameter or through SerializeAttribute count within the second
            // list, and every client's list lengths match those counts. GetStatus fills first-list
            // slots 0 and 1, and its second list is empty.
            this.GetStatusClient = new OpcWebServiceClient(serviceUrl, credentials, preAuthenticate, System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#SoapGetStatus"), new string[] {
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/GetStatus"),
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#Options")}, EmptyStrings);
            // Write fills first-list slots 0 and 1 with the options and item list, and the single
            // second-list slot with the ReturnValuesOnReply flag.
            this.WriteClient = new OpcWebServiceClient(serviceUrl, credentials, preAuthenticate, System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/"), new string[] {
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/Write&Options"),
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/Write")}, new string[] {
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#Write")});

            // Read passes only the options and item list, so its second list is empty.
            this.ReadClient = new OpcWebServiceClient(serviceUrl, credentials, preAuthenticate, System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#SoapRead"), new string[] {
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/Read&Options"),
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/Read")}, EmptyStrings);
            // The two second-list entries match Subscribe's flag at slot 0 and its ping rate at
            // slot 1.
            this.SubscribeClient = new OpcWebServiceClient(serviceUrl, credentials, preAuthenticate, System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#SoapSubscribe"), new string[] {
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/Subscribe&Options"),
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/Subscribe")}, new string[] {
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#Subscribe"),
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#SubscribeHandle")});
            // SubscriptionPolledRefresh fills first-list slots 0 (options) and 1 (handles array).
            // It fills second-list slots 0 to 3 with the hold time, hold-time flag, wait time and
            // return-all flag, matching the two and four entries here.
            this.SubscriptionPolledRefreshClient = new OpcWebServiceClient(serviceUrl, credentials, preAuthenticate, System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#SoapSubscriptionPolledRefresh"), new string[] {
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/SubscriptionPolledRefresh&Options"),
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/SubscriptionPolledRefresh")}, new string[] {
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#SubscribeHandle"),
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#HoldTime"),
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#WaitTime"),
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#ReturnAll")});
            // The first list is empty; the two second-list entries match the two strings that
            // SubscriptionCancel passes.
            this.SubscriptionCancelClient = new OpcWebServiceClient(serviceUrl, credentials, preAuthenticate, System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#SoapSubscriptionCancel"), EmptyStrings, new string[] {
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#SubscriptionHandle"),
                        System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/#ClientRequestHandle")});
            this.opcListenerSubscribeOperationCompleted = new System.Threading.SendOrPostCallback(this.SubscribeOperationCompleted);
            this.opcListenerSubscriptionPolledRefreshOperationCompleted = new System.Threading.SendOrPostCallback(this.SubscriptionPolledRefreshOperationCompleted);
            // A reused buffer for ReadChildValues. Because results are copied out with ToArray, an
            // array already returned does not change when a later call clears and refills the
            // list.
            this.childValues = new System.Collections.Generic.List<string>();
        }

        /// <remarks/>
        public bool Trace {
            get {
                return this.trace;
            }
            set {
                // Setting Trace switches logging on all six clients at once. Reading it returns
                // the cached value and does not query the clients.
                this.trace = value;
                this.GetStatusClient.Trace = value;
                this.WriteClient.Trace = value;
                this.ReadClient.Trace = value;
                this.SubscribeClient.Trace = value;
                this.SubscriptionPolledRefreshClient.Trace = value;
                this.SubscriptionCancelClient.Trace = value;
            }
        }
        
        /// <remarks/>
        public string Url {
            get {
                return this.urlField;
            }
        }
        /// <remarks/>
        private void SetUrl(string value) {
            this.urlField = value;
        }
        
        /// <remarks/>
        public void Dispose() {
            // Subtracting a new delegate for the same method and target removes the one stored in
            // the constructor, leaving each field null.
            this.opcListenerSubscribeOperationCompleted -= new System.Threading.SendOrPostCallback(this.SubscribeOperationCompleted);
            this.opcListenerSubscriptionPolledRefreshOperationCompleted -= new System.Threading.SendOrPostCallback(this.SubscriptionPolledRefreshOperationCompleted);
            this.GetStatusClient.Dispose();
            this.WriteClient.Dispose();
            this.ReadClient.Dispose();
            this.SubscribeClient.Dispose();
            this.SubscriptionPolledRefreshClient.Dispose();
            this.SubscriptionCancelClient.Dispose();
            this.GetStatusClient.Dispose();
            // After these assignments, Write, Read and the subscription methods throw
            // NullReferenceException on their first client access. Their catch blocks log it, and
            // Write, Read, Subscribe and SubscriptionPolledRefresh also rethrow it.
            this.WriteClient = null;
            this.ReadClient = null;
            this.SubscribeClient = null;
            this.SubscriptionPolledRefreshClient = null;
            this.SubscriptionCancelClient = null;
        }
        
        /// <remarks/>
        public event SubscribeCompletedEventHandler SubscribeCompleted;
        
        /// <remarks/>
        public event SubscriptionPolledRefreshCompletedEventHandler SubscriptionPolledRefreshCompleted;
        private System.Collections.Generic.List<string> childValues;
        /// <summary>
        /// Keeps child elements whose local name equals localName and whose namespace is the OPC
        /// XML-DA one, and skips all others. The foreach casts every child node to XmlElement, so a
        /// text or comment child raises InvalidCastException.
        /// </summary>
        private string[] ReadChildValues(System.Xml.XmlElement element,string localName)
        {
            this.childValues.Clear();
            foreach (System.Xml.XmlElement child in element.ChildNodes)
            {
                if (child.LocalName == localName&&child.NamespaceURI== System.String.Intern("http://opcfoundation.org/webservices/XMLDA/1.0/"))
                {
                    this.childValues.Add(child.Value);
                }
            }
            // Returns an empty array when no child matches.
            return this.childValues.ToArray();
        }
        /// <remarks/> 
        public ReplyBase GetStatus(string localeID, string clientRequestHandle, int timeout, out ServerStatus outStatus) {
            try
            {
                // Both strings go into GetStatusClient before the invoke; if InvokeService throws,
                // nothing is deserialized.
                this.GetStatusClient.StringParameter(localeID, 0);
                this.GetStatusClient.StringParameter(clientRequestHandle, 1);
                this.GetStatusClient.Timeout = timeout;
                if (this.Trace)
                {
                    LogMfc.Debug("Before GetStatus");
                }
                // InvokeService hands back the reply as an XML string, which the GetStatusResponse
                // serializer reads in the OPC XML-DA namespace.
                var rps = this.GetStatusClient.InvokeService();
                if (this.Trace)
                {
                    LogMfc.Debug("After GetStatus");
                }
                GetStatusResponse resust;
                using (var stream = new System.IO.StringReader(rps))
                {
                    resust = (GetStatusResponse)this.GetStatusSeriSys.Deserialize(stream);
                    stream.Close();
                }
                if (this.Trace)
                {
                    LogMfc.Debug("Before return GetStatus");
                }
                // outStatus is assigned only on success. Any exception leaves through the rethrow
                // below, so callers never receive a partly filled result.
                outStatus = resust.Status;
                return resust.Result;
            }
            catch (System.Exception ex)
            {
                // The log line includes the timeout value. The bare throw rethrows the same
                // exception with its original stack trace.
                LogMfc.DebugExc("GetStatus " + timeout.ToString() + "，Exception:" + ex.Message, ex);
                throw;
            }
        }
        
        /// <remarks/>
        public ReplyBase Write(RequestOptions Options, WriteRequestItemList ItemList, bool ReturnValuesOnReply, int timeout, out ReplyItemList RItemList, out OPCError[] Errors) {
            try
            {
                // Options and ItemList go through the serializers built once per instance. The
                // flag uses the plain overload, whose slot count is separate, hence index 0 again.
                this.WriteClient.SerializeParameter(Options, 0, this.OptionsSeriSys);
                this.WriteClient.SerializeParameter(ItemList, 1, this.WriteItemListSeriSys);
                this.WriteClient.SerializeParameter(ReturnValuesOnReply, 0);
                if (this.Trace)
                {
                    LogMfc.Debug("Before Write");
                }
                this.WriteClient.Timeout = timeout;
                var rps = this.WriteClient.InvokeService();
                if (this.Trace)
                {
                    LogMfc.Debug("After Write");
                }
                WriteResponse resust;
                using (var stream = new System.IO.StringReader(rps))
                {
                    resust = (WriteResponse)this.WriteSeriSys.Deserialize(stream);
                    // Item values that came back as raw XmlNode[] are rewritten in place to a
                    // string or string[] before the list is handed out. This line reads RItemList,
                    // so a reply without one raises NullReferenceException, which the catch logs
                    // and rethrows.
                    CheckReplyItemListForByteArray(resust.RItemList.Items);
                    stream.Close();
                }
                if (this.Trace)
                {
                    LogMfc.Debug("Before return Write");
                }
                RItemList = resust.RItemList;
                // A null Errors from the reply becomes the shared empty array, so callers can loop
                // over Errors without a null check.
                if ((resust.Errors == null))
                {
                    Errors = ErrEmpty;
                }
                else
                {
                    Errors = resust.Errors;
                }
                return resust.Result;
            }
            catch (System.Exception e)
            {
                LogMfc.DebugExc("Unknown error in Write", e);
                throw;
            }
        }
        
        /// <remarks/>
        public ReplyBase Read(RequestOptions Options, ReadRequestItemList ItemList, int timeout, out ReplyItemList RItemList, out OPCError[] Errors) {
            try
            {
                // Follows the same sequence as Write but without the reply flag: only first-list
                // slots 0 and 1 are filled.
                this.ReadClient.SerializeParameter(Options, 0, this.OptionsSeriSys);
                this.ReadClient.SerializeParameter(ItemList, 1, this.ReadItemListSeriSys);
                if (this.Trace)
                {
                    LogMfc.Debug("Before Read");
                }
                this.ReadClient.Timeout = timeout;
                var rps = this.ReadClient.InvokeService();
                if (this.Trace)
                {
                    LogMfc.Debug("After Read");
                }
                ReadResponse resust;
                using (var stream = new System.IO.StringReader(rps))
                {
                    resust = (ReadResponse)this.ReadSeriSys.Deserialize(stream);
                    CheckReplyItemListForByteArray(resust.RItemList.Items);
                    stream.Close();
                }
                if (this.Trace)
                {
                    LogMfc.Debug("Before return Read");
                }
                // By this point, ArrayOfString values in RItemList have already been converted by
                // the call above.
                RItemList = resust.RItemList;
                if ((resust.Errors == null))
                {
                    Errors = ErrEmpty;
                }
                else
                {
                    Errors = resust.Errors;
                }
                return resust.Result;
            }
            catch (System.Exception e)
            {
                LogMfc.DebugExc("Unknown error in Read", e);
                throw;
            }
        }

        /// <remarks/>
        public ReplyBase Subscribe(RequestOptions Options, SubscribeRequestItemList ItemList, bool ReturnValuesOnReply, int SubscriptionPingRate, out SubscribeReplyItemList RItemList, out OPCError[] Errors, out string ServerSubHandle) {
            try {
                this.SubscribeClient.SerializeParameter(Options, 0, this.OptionsSeriSys);
                this.SubscribeClient.SerializeParameter(ItemList, 1, this.SubscribeItemListSeriSys);
                this.SubscribeClient.SerializeParameter(ReturnValuesOnReply, 0);
                this.SubscribeClient.SerializeParameter(SubscriptionPingRate, 1);
                if ((this.Trace == true))
                {
                    LogMfc.Debug("Before Subscribe");
                }
                // The timeout is twice the ping rate, in the same unit; for example, a rate of
                // 10000 gives 20000. Because int arithmetic is unchecked by default, a rate above
                // int.MaxValue / 2 wraps to a negative value.
                this.SubscribeClient.Timeout = (SubscriptionPingRate * 2) ;

                string responseStream = this.SubscribeClient.InvokeService();
                if ((this.Trace == true))
                {
                    LogMfc.Debug("After Subscribe");
                }
                SubscribeResponse res;
                using (System.IO.StringReader resultStream = new System.IO.StringReader(responseStream))
                {
                    res = ((SubscribeResponse)(this.SubscribeSeriSys.Deserialize(resultStream)));
                    // Subscribe replies wrap each ItemValue in a SubscribeItemValue, so this uses
                    // the variant that reaches the inner ItemValue.
                    CheckSubscribeReplyItemListForByteArray(res.RItemList.Items);
                    resultStream.Close();
                }
                if ((this.Trace == true))
                {
                    LogMfc.Debug("Before return Subscribe");
                }
                RItemList = res.RItemList;
                if ((res.Errors == null))
                {
                    Errors =ErrEmpty;
                }
                else
                {
                    Errors = res.Errors;
                }
                // Copied from the reply as is; if the server sent no handle, XmlSerializer leaves
                // it null.
                ServerSubHandle = res.ServerSubHandle;
                return res.Result;
            }
            catch (System.Exception ex)
            {
                LogMfc.DebugExc("Unknown error in Subscribe", ex);
                throw;
            }
        }

        /// <remarks/>
        public void SubscribeAsync(RequestOptions Options, SubscribeRequestItemList ItemList, bool ReturnValuesOnReply, int SubscriptionPingRate) {
            // Exceptions while setting parameters or starting the call are logged and swallowed,
            // so the caller gets neither an event nor an exception for them.
            try
            {
                this.SubscribeClient.SerializeParameter(Options, 0, this.OptionsSeriSys);
                this.SubscribeClient.SerializeParameter(ItemList, 1, this.SubscribeItemListSeriSys);
                this.SubscribeClient.SerializeParameter(ReturnValuesOnReply, 0);
                this.SubscribeClient.SerializeParameter(SubscriptionPingRate, 1);
                if ((this.Trace == true))
                {
                    LogMfc.Debug("Before SubscribeAsync");
                }
                // BeginInvokeService returns at once. SubscribeOperationCompleted runs when the
                // request finishes and decides whether SubscribeCompleted fires.
                this.SubscribeClient.BeginInvokeService(new System.AsyncCallback(SubscribeOperationCompleted));
            }
            catch (System.Exception e)
            {
                LogMfc.DebugExc("Unknown error in SubscribeAsync", e);
            }
        }

        /// <remarks/>
        private void SubscribeOperationCompleted(object arg_state) {
            if (this.Trace)
            {
                LogMfc.Debug("Service:Begin SubscribeOperationCompleted");
            }
            // With no subscribers the reply is never read; it is only logged when tracing.
            if ((this.SubscribeCompleted != null))
            {
                // The state must be an IAsyncResult, and it is then cast to the remoting
                // AsyncResult to reach GetReplyMessage.
                if ((arg_state is System.IAsyncResult))
                {
                    System.Runtime.Remoting.Messaging.ReturnMessage message;
                    var result= ((System.Runtime.Remoting.Messaging.AsyncResult)arg_state);
                    if ((this.Trace == true))
                    {
                        LogMfc.Debug("Process any async request");
                    }
                    #region Process return message
                    try
                    {
                        // A missing message or a null return value ends without any event. An
                        // exception or a parsed XmlDocument raises the event once, and any other
                        // return type is ignored.
                        message = ((System.Runtime.Remoting.Messaging.ReturnMessage)(result.GetReplyMessage()));
                        if ((message == null))
                        {
                            if ((this.Trace == true))
                            {
                                LogMfc.Debug("Invoke ended with no response - discarding.");
                            }
                        }
                        else if ((message.Exception != null))
                        {
                            if ((this.Trace == true))
                            {
                                LogMfc.Debug("SubscribeAsync in Service threw in exception:");
                            }
                            this.SubscribeCompleted(this, new SubscribeCompletedEventArgs(null, message.Exception, false, null));
                        }
                        else if ((message.ReturnValue == null))
                        {
                            if ((this.Trace == true))
                            {
                                LogMfc.Debug("SubscribeAsync in Service returned a null message.");
                            }
                        }
                        else if (message.ReturnValue is System.Xml.XmlDocument)
                        {
                            System.Xml.XmlDocument doc = ((System.Xml.XmlDocument)(message.ReturnValue));
                            if(this.Trace)
                            {
                                LogMfc.Debug("SubscribeAsync in Service returned and XML Document.");
                            }
                            SubscribeResponse res;
                            // The document is turned back into text with OuterXml and read by the
                            // same serializer as the synchronous Subscribe.
                            using (var resultStream = new System.IO.StringReader(doc.OuterXml))
                            {
                                res = ((SubscribeResponse)(this.SubscribeSeriSys.Deserialize(resultStream)));
                                CheckSubscribeReplyItemListForByteArray(res.RItemList.Items);
                                resultStream.Close();
                            }
                            // The synchronous path fills an out parameter, but here the empty
                            // array is written into the response object itself before handlers see
                            // it.
                            if(res.Errors==null)
                            {
                                res.Errors = ErrEmpty;
                            }
                            if ((this.Trace == true))
                            {
                                LogMfc.Debug("Invoking Completed Delegate");
                            }
                            this.SubscribeCompleted(this, new SubscribeCompletedEventArgs(res, null, false, null));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        LogMfc.DebugExc("Exception in SubscribeOperationCompleted", ex);
                        // Any failure inside the try, including one thrown by a handler during the
                        // success raise, makes the event fire again with that exception.
                        this.SubscribeCompleted(this, new SubscribeCompletedEventArgs(null, ex, false, null));
                    }
                    #endregion
                }
                else
                {
                    if ((this.Trace == true))
                    {
                        // This runs only when tracing; a null state lands here, and ToString on it
                        // throws NullReferenceException.
                        LogMfc.Debug("Unknown state: " + arg_state.ToString());
                    }
                }
            }
            else
            {
                if ((this.Trace == true))
                {
                    LogMfc.Debug("No Event Handlers registered");
                }
            }
        }

        /// <remarks/>
        private static void CheckSubscribeReplyItemListForByteArray(SubscribeItemValue[] originalList) {
            // Converts the inner ItemValue only when XmlSerializer left its Value as XmlNode[],
            // the shape it produces for content it cannot map to a known type. Other values are
            // left untouched.
            foreach (SubscribeItemValue item in originalList)
            {
                if ((item.ItemValue.Value is System.Xml.XmlNode[]))
                {
                    CheckForBinary(item.ItemValue);
                }
            }
        }

        /// <remarks/>
        private static void CheckReplyItemListForByteArray(ItemValue[] originalList) {
            // Plays the same role for lists of bare ItemValue, as returned by Read, Write and
            // SubscriptionPolledRefresh.
            foreach (ItemValue item in originalList)
            {
                if ((item.Value is System.Xml.XmlNode[]))
                {
                    CheckForBinary(item);
                }
            }
        }

        /// <remarks/>
        private static void CheckForBinary(ItemValue item) {
            // Both callers check for XmlNode[] before calling, so this cast holds.
            System.Xml.XmlNode[] arrayNodes = ((System.Xml.XmlNode[])(item.Value));
            // Node 0 must be named ArrayOfString, and the nodes after it are the entries. For
            // example, [ArrayOfString, <string>a</string>, <string>b</string>] yields {"a","b"}.
            if ((arrayNodes[0].Name == System.String.Intern("ArrayOfString")))
            {
                // Has one slot per node after the first; a node that is neither XmlElement nor
                // XmlText leaves its slot null.
                string[] strs = new string[(arrayNodes.Length - 1)];
                for (int i = 1; (i < arrayNodes.Length); i++)
                {
                    if ((arrayNodes[i] is System.Xml.XmlElement))
                    {
                        strs[(i - 1)] = ((System.Xml.XmlElement)(arrayNodes[i])).InnerText;
                    }
                    else
                    {
                        if ((arrayNodes[i] is System.Xml.XmlText))
                        {
                            strs[(i - 1)] = ((System.Xml.XmlText)(arrayNodes[i])).Value;
                        }
                    }
                }
                // A single entry is unwrapped, so [ArrayOfString, <string>a</string>] becomes the
                // plain string "a". With only node 0 present, strs has length 0 and Value becomes
                // an empty string[].
                if ((strs.Length == 1))
                {
                    item.Value = strs[0];
                }
                else
                {
                    item.Value = strs;
                }
            }
            else
            {
                // Any other array shape stays in item.Value as XmlNode[], and only this debug line
                // records it.
                LogMfc.Debug("Unsupported array value type");
            }
        }

        /// <remarks/>
        public ReplyBase SubscriptionPolledRefresh(RequestOptions Options, string[] ServerSubHandles, System.DateTime HoldTime, bool HoldTimeSpecified, int WaitTime, int pingRate, bool ReturnAllItems, out string[] InvalidServerSubHandles, out SubscribePolledRefreshReplyItemList RItemList, out OPCError[] Errors, out bool DataBufferOverflow) {
            try
            {
                this.SubscriptionPolledRefreshClient.SerializeParameter(Options, 0, this.OptionsSeriSys);
                this.SubscriptionPolledRefreshClient.StringParameter(ServerSubHandles, 1);
                // HoldTime goes through SerializeAttribute with its own DateTime serializer and
                // takes second-list slot 0, ahead of the plain values in slots 1 to 3.
                // HoldTimeSpecified is sent as a separate value.
                this.SubscriptionPolledRefreshClient.SerializeAttribute(HoldTime, 0, this.SubscriptionPolledRefreshHoldTimeSeriSys);
                this.SubscriptionPolledRefreshClient.SerializeParameter(HoldTimeSpecified, 1);
                this.SubscriptionPolledRefreshClient.SerializeParameter(WaitTime, 2);
                this.SubscriptionPolledRefreshClient.SerializeParameter(ReturnAllItems, 3);
                if ((this.Trace == true))
                {
                    LogMfc.Debug("Before SubscriptionPolledRefresh");
                }
                // The send time is taken before the invoke and is used by the one-second check
                // further down.
                var sndTm = System.DateTime.Now;
                // The timeout is twice pingRate; for example, 3000 gives 6000. WaitTime is sent to
                // the server but plays no part in the local timeout.
                this.SubscriptionPolledRefreshClient.Timeout = (pingRate * 2);

                var rps = this.SubscriptionPolledRefreshClient.InvokeService();
                if (this.Trace)
                {
                    LogMfc.Debug("After SubscriptionPolledRefresh");
                }
                SubscriptionPolledRefreshResponse res;
                using (var resultStream = new System.IO.StringReader(rps))
                {
                    res = ((SubscriptionPolledRefreshResponse)(this.SubscriptionPolledRefreshSeriSys.Deserialize(resultStream)));
                    // A polled refresh may return no item list. In that case conversion is skipped
                    // and the caller receives a null RItemList.
                    if (res.RItemList != null)
                    {
                        CheckReplyItemListForByteArray(res.RItemList.Items);
                    }
                    resultStream.Close();
                }
                if(this.Trace)
                {
                    LogMfc.Debug("Before return SubscriptionPolledRefresh");
                }

                RItemList = res.RItemList;
                if ((res.Errors == null))
                {
                    Errors = ErrEmpty;
                }
                else
                {
                    Errors = res.Errors;
                }
                // Invalid handles get the same null-to-empty treatment, so the length test below
                // never sees null.
                if ((res.InvalidServerSubHandles == null))
                {
                    InvalidServerSubHandles = EmptyStrings;
                }
                else
                {
                    InvalidServerSubHandles = res.InvalidServerSubHandles;
                }
                // An empty reply (no invalid handles and no item list) that arrives within one
                // second of sending is held for a second and marked commFault. For example, sent
                // at t and back at t+0.3s with nothing, it sleeps 1s and returns commFault; back
                // at t+1.2s with nothing, it is returned unchanged.
                if (((InvalidServerSubHandles.Length < 1) 
                            && ((res.RItemList == null) 
                                && (System.DateTime.Now < sndTm.AddSeconds(1)))))
                {
                    LogMfc.Debug("彩色问题");
                    System.Threading.Thread.Sleep(1000);
                    // Result is changed in place, so the returned ReplyBase carries commFault.
                    res.Result.ServerState = serverState.commFault;
                }
                // Copied from the reply; it is false when the element is absent.
                DataBufferOverflow = res.DataBufferOverflow;
                return res.Result;
            }
            catch(System.Exception e)
            {
                LogMfc.DebugExc("Unknown error in SubscriptionPolledRefresh", e);
                throw;
            }
        }

        /// <remarks/>
        public void SubscriptionPolledRefreshAsync(RequestOptions Options, string[] ServerSubHandles, System.DateTime HoldTime, bool HoldTimeSpecified, int WaitTime, bool ReturnAllItems) {
            // There is no pingRate parameter and no Timeout assignment here. Errors while
            // preparing or starting the call are logged and swallowed.
            try
            {
                this.SubscriptionPolledRefreshClient.SerializeParameter(Options, 0, this.OptionsSeriSys);
                this.SubscriptionPolledRefreshClient.StringParameter(ServerSubHandles, 1);
                this.SubscriptionPolledRefreshClient.SerializeAttribute(HoldTime, 0, this.SubscriptionPolledRefreshHoldTimeSeriSys);
                this.SubscriptionPolledRefreshClient.SerializeParameter(HoldTimeSpecified, 1);
                this.SubscriptionPolledRefreshClient.SerializeParameter(WaitTime, 2);
                this.SubscriptionPolledRefreshClient.SerializeParameter(ReturnAllItems, 3);
                if ((this.Trace == true))
                {
                    LogMfc.Debug("Before SubscriptionPolledRefreshAsync");
                }
                // SubscriptionPolledRefreshOperationCompleted runs when the request finishes and
                // decides whether SubscriptionPolledRefreshCompleted fires.
                this.SubscriptionPolledRefreshClient.BeginInvokeService(new System.AsyncCallback(SubscriptionPolledRefreshOperationCompleted));
            }
            catch (System.Exception ex)
            {
                LogMfc.DebugExc("Unknown error in SubscriptionRefreshAsync", ex);
            }
        }
        
        /// <remarks/>
        private void SubscriptionPolledRefreshOperationCompleted(object arg_state) {
            if ((this.Trace == true))
            {
                LogMfc.Debug("Service:Begin SubscriptionPolledRefreshOperationCompleted");
            }
            if ((this.SubscriptionPolledRefreshCompleted != null))
            {
                // The state is tested directly for the remoting AsyncResult, so any other
                // IAsyncResult falls to the unknown-state branch.
                if ((arg_state is System.Runtime.Remoting.Messaging.AsyncResult))
                {
                    System.Runtime.Remoting.Messaging.ReturnMessage message;
                    var result = ((System.Runtime.Remoting.Messaging.AsyncResult)(arg_state));
                    if ((this.Trace == true))
                    {
                        LogMfc.Debug("Process any async request");
                    }
                    #region Process return message
                    try
                    {
                        message = ((System.Runtime.Remoting.Messaging.ReturnMessage)(result.GetReplyMessage()));
                        if ((message == null))
                        {
                            if ((this.Trace == true))
                            {
                                LogMfc.Debug("Invoke ended with no response - discarding.");
                            }
                        }
                        else if ((message.Exception != null))
                        {
                            // Remote exceptions are logged whether or not tracing is on, then
                            // passed to handlers.
                            LogMfc.DebugExc("SubscriptionPolledRefreshAsync in Service threw in exception:", message.Exception);
                            this.SubscriptionPolledRefreshCompleted(this, new SubscriptionPolledRefreshCompletedEventArgs(null, message.Exception, false, null));
                        }
                        else if ((message.ReturnValue == null))
                        {
                            if ((this.Trace == true))
                            {
                                LogMfc.Debug("SubscriptionPolledRefreshAsync returned a null message.");
                            }
                        }
                        else if (message.ReturnValue is System.Xml.XmlDocument)
                        {
                            System.Xml.XmlDocument doc = ((System.Xml.XmlDocument)(message.ReturnValue));
                            if ((this.Trace == true))
                            {
                                LogMfc.Debug("doc:");
                            }
                            SubscriptionPolledRefreshResponse res;
                            using (System.IO.StringReader resultStream = new System.IO.StringReader(doc.OuterXml))
                            {
                                res = ((SubscriptionPolledRefreshResponse)(this.SubscriptionPolledRefreshSeriSys.Deserialize(resultStream)));
                                if (res.RItemList != null)
                                {
                                    CheckReplyItemListForByteArray(res.RItemList.Items);
                                }
                                resultStream.Close();
                            }
                            // Deserialization read from a string copy of the XML, so clearing the
                            // document's nodes here does not affect res.
                            doc.RemoveAll();
                            if ((res.Errors == null))
                            {
                                res.Errors = ErrEmpty;
                            }
                            if ((res.InvalidServerSubHandles == null))
                            {
                                res.InvalidServerSubHandles = EmptyStrings;
                            }
                            // Applies the same empty-reply rule as the synchronous call but
                            // without the elapsed-time test. Every reply with no invalid handles
                            // and no item list sleeps one second on the callback's thread and is
                            // reported as commFault.
                            if (((res.InvalidServerSubHandles.Length < 1) 
                                        && (res.RItemList == null)))
                            {
                                LogMfc.Debug("!!!WRING !!! ");
                                System.Threading.Thread.Sleep(1000);
                                res.Result.ServerState = serverState.commFault;
                            }
                            if ((this.Trace == true))
                            {
                                LogMfc.Debug("Invoking  Completed methods");
                            }
                            // Handlers receive the response with Errors and
                            // InvalidServerSubHandles already made non-null.
                            this.SubscriptionPolledRefreshCompleted(this, new SubscriptionPolledRefreshCompletedEventArgs((res), null, false, null));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        LogMfc.DebugExc("Exception in SubscriptionPolledRefreshOperationCompleted", ex);
                        this.SubscriptionPolledRefreshCompleted(this, new SubscriptionPolledRefreshCompletedEventArgs(null, ex, false, null));
                    }
                    #endregion
                }
                else
                {
                    if ((this.Trace == true))
                    {
                        LogMfc.Debug("Unknown state" + arg_state.ToString());
                    }
                }
            }
            else
            {
                if ((this.Trace == true))
                {
                    LogMfc.Debug("No Event Handlers registered");
                }
            }
        }

        /// <remarks/>
        public void SubscriptionCancel(string ServerSubHandle, int timeout, ref string ClientRequestHandle) {
            // The reply string is discarded. ClientRequestHandle is passed by ref but never
            // reassigned, so the caller's value comes back unchanged.
            try
            {
                this.SubscriptionCancelClient.SerializeParameter(ServerSubHandle, 0);
                this.SubscriptionCancelClient.SerializeParameter(ClientRequestHandle, 1);
                if ((this.Trace == true))
                {
                    LogMfc.Debug("Before SubscriptionCancel");
                }
                this.SubscriptionCancelClient.Timeout = timeout;
                this.SubscriptionCancelClient.InvokeService();
                if ((this.Trace == true))
                {
                    LogMfc.Debug("After SubscriptionCancel");
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is logged and swallowed, so the caller cannot tell whether the
                // cancel reached the server.
                LogMfc.DebugExc("Unknown error in SubscriptionCancel", ex);
            }
        }
    }

    #pragma warning restore 1591
}
