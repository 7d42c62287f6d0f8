using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.Resources;
using System.IO;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.OpcXml
{
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://opcfoundation.org/webservices/XMLDA/1.0/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class OPCQuality
    {


        private byte vendorFieldField;

        private qualityBits qualityFieldField;

        private limitBits limitFieldField;

        /// <remarks/>
        public OPCQuality()
        {
            this.qualityFieldField = qualityBits.good;
            this.limitFieldField = limitBits.none;
            this.vendorFieldField = ((byte)(0));
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(qualityBits.good)]
        public qualityBits QualityField
        {
            get
            {
                return this.qualityFieldField;
            }
            set
            {
                this.qualityFieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(limitBits.none)]
        public limitBits LimitField
        {
            get
            {
                return this.limitFieldField;
            }
            set
            {
                this.limitFieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(byte), "0")]
        public byte VendorField
        {
            get
            {
                return this.vendorFieldField;
            }
            set
            {
                this.vendorFieldField = value;
            }
        }
    }


    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://opcfoundation.org/webservices/XMLDA/1.0/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class OPCError
    {

        private string textField;

        private System.Xml.XmlQualifiedName idField;

        public OPCError()
        {
        }

        /// <remarks/>
        public string Text
        {
            get
            {
                return this.textField;
            }
            set
            {
                this.textField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.Xml.XmlQualifiedName ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
    }

    /// <summary>
    /// Response of the GetStatus web method
    /// </summary>
    [System.Xml.Serialization.XmlType(Namespace = "http://opcfoundation.org/webservices/XMLDA/1.0/")]
    [Serializable]
    [System.Diagnostics.DebuggerStepThrough()]
    public class GetStatusResponse
    {
        [System.Xml.Serialization.XmlElement("GetStatusResult")]
        public ReplyBase Result;

        public ServerStatus Status;
    }

    /// <summary>
    /// Value of a single item
    /// </summary>
    [System.Serializable]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    public class ItemValue
    {
        private string diagnosticInfoField;

        private object valueField;

        private OPCQuality qualityField;

        private System.Xml.XmlQualifiedName valueTypeQualifierField;

        private string itemPathField;

        private string itemNameField;

        private string clientItemHandleField;

        private System.DateTime timestampField;

        private bool timestampFieldSpecified;

        private System.Xml.XmlQualifiedName resultIDField;

        public ItemValue()
        {
        }

        /// <remarks/>
        public string DiagnosticInfo
        {
            get
            {
                return this.diagnosticInfoField;
            }
            set
            {
                this.diagnosticInfoField = value;
            }
        }

        /// <remarks/>
        public object Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        /// <remarks/>
        public OPCQuality Quality
        {
            get
            {
                return this.qualityField;
            }
            set
            {
                this.qualityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.Xml.XmlQualifiedName ValueTypeQualifier
        {
            get
            {
                return this.valueTypeQualifierField;
            }
            set
            {
                this.valueTypeQualifierField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ItemPath
        {
            get
            {
                return this.itemPathField;
            }
            set
            {
                this.itemPathField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ItemName
        {
            get
            {
                return this.itemNameField;
            }
            set
            {
                this.itemNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ClientItemHandle
        {
            get
            {
                return this.clientItemHandleField;
            }
            set
            {
                this.clientItemHandleField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime Timestamp
        {
            get
            {
                return this.timestampField;
            }
            set
            {
                this.timestampField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimestampSpecified
        {
            get
            {
                return this.timestampFieldSpecified;
            }
            set
            {
                this.timestampFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.Xml.XmlQualifiedName ResultID
        {
            get
            {
                return this.resultIDField;
            }
            set
            {
                this.resultIDField = value;
            }
        }
    }





    /// <summary>
    /// OpcWebServiceClient
    /// </summary>
    public class OpcWebServiceClient : IDisposable
    {
        private Lorralor.Assemble.Model.Compatibility.TraceLockObject threadLock = new Lorralor.Assemble.Model.Compatibility.TraceLockObject("InvokeService");
        public delegate String DelegateInvokeService();

        bool _trace = false;
        string _url;

        public int Timeout;

        string _webMethod;
        //input and response as xmldocument
        XmlDocument _resDoc = new XmlDocument();
        XmlDocument _recDoc = new XmlDocument { XmlResolver = null };

        StringBuilder _request = new StringBuilder();

        public const String OpcNamespace =
            "http://opcfoundation.org/webservices/XMLDA/1.0/";

        public class Parameter
        {
            String _name;
            String _value;

            /// <summary>
            /// 
            /// </summary>
            public Parameter()
            {
            }

            /// <summary>
            /// 
            /// </summary>
            public String Name
            {
                get { return _name; }
                set { _name = value; }
            }

            /// <summary>
            /// 
            /// </summary>
            public String Value
            {
                get { return _value; }
                set { _value = value; }
            }

        }

        private String _requestBegin;

        private String _requestEnd;

        private String _methodSignature;
        private static XmlSerializerNamespaces _ns =
            new XmlSerializerNamespaces(new XmlQualifiedName[]{
			            new XmlQualifiedName("")});

        private static Char[] _splitChars = new Char[] { '>', '<' };


        private System.Net.CredentialCache _opcRequestCredentials;
        private bool _preAuthenticate;


        private List<Parameter> _webMethodParameters;
        private List<Parameter> _webMethodAttributes;


        static OpcWebServiceClient()
        {
            _ns = new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty });
            _ns.Add("soap", "http://schemas.xmlsoap.org/soap/envelope/");
            _ns.Add("web", OpcNamespace);
        }

        /// <summary>
        /// OpcWebServiceClient Constructor
        /// </summary>
        /// <param name="url"></param>
        /// <param name="credentials"></param>
        /// <param name="preAuthenticate"></param>
        /// <param name="webMethod"></param>
        /// <param name="parameters"></param>
        /// <param name="attributes"></param>
        public OpcWebServiceClient(String url, System.Net.CredentialCache credentials,
            bool preAuthenticate, String webMethod, String[] parameters, String[] attributes)
        {
            Url = url;
            _opcRequestCredentials = credentials;
            _preAuthenticate = preAuthenticate;
            WebMethod = webMethod;

            _request = new StringBuilder("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>");
            _request.Append('<');
            _request.Append(WebMethod);
            _request.Append(' ');
            _requestBegin = _request.ToString();
            _request.Clear();
            _request.Append("</");
            _request.Append(WebMethod);
            _request.Append(">");
            _request.Append("</soap:Body></soap:Envelope>");
            _requestEnd = _request.ToString();
            _request.Clear();

            _request.Append('"');
            _request.Append(OpcNamespace);
            _request.Append(WebMethod);
            _request.Append('"');
            _methodSignature = _request.ToString();
            _request.Clear();

            _webMethodParameters = new List<Parameter>(parameters.Length);
            for (int i = 0; i < parameters.Length; i++)
                _webMethodParameters.Add(new Parameter() { Name = parameters[i] });

            _webMethodAttributes = new List<Parameter>(attributes.Length);
            for (int i = 0; i < attributes.Length; i++)
                _webMethodAttributes.Add(new Parameter() { Name = attributes[i] });
        }

        /// <summary>
        /// Trace
        /// </summary>
        public bool Trace
        {
            get { return _trace; }
            set { _trace = value; }
        }

        /// <summary>
        /// Url of Opc Server 
        /// http://127.0.0.1/OPCSample/OPCXML/XMLDA.asmx
        /// </summary>
        public string Url
        {
            get { return _url; }
            private set { _url = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public string WebMethod
        {
            get { return _webMethod; }
            private set { _webMethod = value; }
        }

        #region cleanup
        /// <summary>
        /// Disposable destructor ...
        /// </summary>
        public void Dispose()
        {
            if (_recDoc != null)
            {
                _recDoc.RemoveAll();
                _resDoc.RemoveAll();
                _recDoc = null;
                _resDoc = null;
            }
        }
        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private String GetInputDocument()
        {
            _request.Clear();
            _request.Append(_requestBegin);
            foreach (Parameter p in _webMethodAttributes)
            {
                _request.Append(p.Name);
                _request.Append("=\"");
                _request.Append(p.Value);
                _request.Append("\" ");
            }

            _request.Append('>');
            foreach (Parameter p in _webMethodParameters)
            {
                _request.Append(p.Value);
            }
            _request.Append(_requestEnd);

            return _request.ToString();
        }

        public void StringParameter(String value, int id)
        {

            StringBuilder _tmp = new StringBuilder();
            Parameter p = _webMethodParameters[id];

            AddStringParameterString(value, _tmp, p);
            p.Value = _tmp.ToString();
            _tmp.Clear();
        }

        public void StringParameter(String[] values, int id)
        {

            StringBuilder _tmp = new StringBuilder();
            Parameter p = _webMethodParameters[id];

            foreach (String value in values)
            {
                AddStringParameterString(value, _tmp, p);
            }
            p.Value = _tmp.ToString();
            _tmp.Clear();
        }

        private static void AddStringParameterString(String value, StringBuilder _tmp, Parameter p)
        {
            _tmp.Append('<');
            _tmp.Append(p.Name);
            _tmp.Append('>');
            _tmp.Append(value);
            _tmp.Append("</");
            _tmp.Append(p.Name);
            _tmp.Append('>');
        }


        /// <summary>
        /// Sets attribute id of the web method (the attribute names given to the constructor) to
        /// the value in its XML form.
        /// </summary>
        public void SerializeParameter(Object value, int id)
        {
            _webMethodAttributes[id].Value = value is bool b ? XmlConvert.ToString(b) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public void SerializeParameter(Object element, int id, XmlSerializer xs)
        {
            StringBuilder _tmp = new StringBuilder();
            StringWriter _stringWriter = new StringWriter(_tmp);

            try
            {
                xs.Serialize(_stringWriter, element, _ns);

                _webMethodParameters[id].Value = CutteOffHeadAndFoot(_tmp);
            }
            finally
            {
                _stringWriter.Close();
            }
            _tmp.Clear();

        }

        private String CutteOffHeadAndFoot(StringBuilder _tmp)
        {
            String rc = _tmp.ToString().Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", String.Empty);
            int i = rc.IndexOf("xsi:type") + 2;
            if (i > 2)
            {
                rc = rc.Substring(i);
                i = rc.IndexOf("=");
                if (i > 0)
                {
                    rc = rc.Substring(i);
                }
            }
            return rc;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="element"></param>
        /// <param name="id"></param>
        /// <param name="xs"></param>
        public void SerializeAttribute(Object element, int id, XmlSerializer xs)
        {
            StringBuilder _tmp = new StringBuilder();
            StringWriter _stringWriter = new StringWriter(_tmp);

            try
            {
                xs.Serialize(_stringWriter, element, _ns);

                String[] _valueString = CutteOffHeadAndFoot(_tmp).Split(_splitChars);

                _webMethodAttributes[id].Value =
                    _valueString[2]; //Part with Index 0 and 1 are "<"  ....">"  
            }
            finally
            {
                _stringWriter.Close();
            }
            _tmp.Clear();
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="InvokeCompleted"></param>
        public void BeginInvokeService(AsyncCallback InvokeCompleted)
        {
            var caller = new DelegateInvokeService(InvokeService);
            caller.BeginInvoke(InvokeCompleted, null);
        }



        /// <summary>
        /// 
        /// </summary>
        public String InvokeService()
        {
            Compatibility.MonitorExt.Enter(threadLock);
            try
            {
                _recDoc.RemoveAll();
                HttpWebRequest _request = (HttpWebRequest)WebRequest.Create(Url);
                _request.Headers.Add("SOAPAction", _methodSignature);
                _request.Headers.Add("Source", Url);
                _request.ContentType = @"text/xml; charset=utf-8";
                _request.Accept = "text/xml";
                _request.Method = "POST";
                if (_opcRequestCredentials != null)
                    _request.Credentials = _opcRequestCredentials;
                _request.PreAuthenticate = _preAuthenticate;
                _request.KeepAlive = false;
                _request.Timeout = Timeout;
                _request.ReadWriteTimeout = 1000;   // 1s need for response

                string inputDocString = GetInputDocument();

                if (Trace) LogMfc.Debug("Opc_ws out: " + inputDocString);
                using (StreamWriter swReqStream = new StreamWriter(_request.GetRequestStream()))
                {
                    swReqStream.Write(inputDocString);
                    swReqStream.Flush();
                    swReqStream.Close();
                }

                if (Trace) LogMfc.Debug("Opc_ws Result");

                using (WebResponse _res = _request.GetResponse())
                {
                    using (Stream _receiveStream = _res.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(_receiveStream))
                        {
                            if (Trace) LogMfc.Debug("Opc_ws Load");
                            _recDoc.Load(sr);
                            sr.Close();
                        }
                        _receiveStream.Close();
                    }
                    _res.Close();
                }

                #region Cleanup
                int _step = 1;
                try
                {
                    _request.Abort();
                    _step++;
                    _request.Headers.Clear();
                    _step++;
                    _request.ClientCertificates.Clear();
                    _step++;
                    _request.Credentials = null;
                }
                catch (Exception ex)
                {
                    LogMfc.Debug("Opc_ws cleanup err " + _step.ToString() + ":" + ex.Message);
                }
                finally
                {
                    _request = null;
                }
                #endregion


                if (Trace) LogMfc.Debug("Strip");
                // remove prefix and Namespace from Xmlnodes and Attributes,
                // because default in is XmlSchema, not from Opc namespace
                // definition of All Items would be necessary
                XmlNodeList l = _recDoc.GetElementsByTagName("ItemValue",
                    "http://opcfoundation.org/webservices/XMLDA/1.0/");


                if (l.Count > 1)
                {
                    if (l.Count > 1)
                        LogMfc.Debug("Opc_ws More than one Itemvalue !!!-Strip clean up error" + l.Count.ToString());
                }
                else
                    if (l.Count < 1) throw new MissingMemberException("Opc_ws Strip clean up error, no content");

                XmlNode x = l.Item(0).FirstChild;

                for (int i = 0; i < _recDoc.DocumentElement.Attributes.Count; i++)
                {
                    XmlAttribute a = _recDoc.DocumentElement.Attributes[i];
                    if (a.Name.StartsWith("xmlns:"))
                    {
                        String s = a.Value;
                        if (s != "http://opcfoundation.org/webservices/XMLDA/1.0/" &&
                            s != "http://schemas.xmlsoap.org/soap/envelope/")
                        {
                            x.Attributes.Append((XmlAttribute)a.Clone());
                        }
                    }
                }

                _resDoc.RemoveAll();
                _resDoc.AppendChild(_resDoc.ImportNode(x, true));
                _recDoc.RemoveAll();

                if (Trace) LogMfc.Debug("Opc_ws stripped Result");
                return _resDoc.OuterXml;

            }
            catch (Exception e)
            {
                LogMfc.DebugExc("Opc_ws InvokeService Exception", e);
                throw;
            }
            finally
            {
                Compatibility.MonitorExt.Exit(threadLock);
            }
        }

        private void StripXmlPrefix(XmlNode element, String _prefix)
        {
            if (element.Prefix == _prefix)
            {
                element.Prefix = String.Empty;
            }
            if (element.Attributes != null && element.Attributes.Count > 0)
            {
                String sFullNamespace = _prefix + ":";
                foreach (XmlAttribute attr in element.Attributes)
                {
                    if (attr.Prefix == _prefix)
                    {
                        attr.Prefix = String.Empty;
                    }
                    else if (attr.Name == "xsi:type" && attr.Value.StartsWith(sFullNamespace))
                    {
                        attr.Value = attr.Value.Substring(sFullNamespace.Length);
                    }
                }
            }

            if (element.ChildNodes != null && element.ChildNodes.Count > 0)
            {
                foreach (XmlNode n in element.ChildNodes)
                {
                    StripXmlPrefix(n, _prefix);
                }
            }
        }


        /// <summary>
        /// Add String with Value of bool value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="id"></param>
        internal void SerializeBoolAttribute(bool value, int id)
        {
            _webMethodAttributes[id].Value = value.ToString().ToLower();
        }

        /// <summary>
        /// Add String with Value of int value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="id"></param>
        internal void SerializeIntAttribute(int value, int id)
        {
            _webMethodAttributes[id].Value = value.ToString();
        }

        /// <summary>
        /// Add String Attribute 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="id"></param>
        internal void StringAttribute(string value, int id)
        {
            _webMethodAttributes[id].Value = value;
        }
    }


}
