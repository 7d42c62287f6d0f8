/*
 * Carries the per-request options sent with each Service call, written by XmlSerializer as an
 * Options element with no namespace and every value as an attribute. The constructor sets the five
 * flags to the same values their DefaultValue attributes declare. XmlSerializer leaves out an
 * attribute whose value equals its declared default, so a fresh instance yields a bare Options
 * element apart from any deadline, handle or locale that has been set. RequestDeadline is written
 * only when RequestDeadlineSpecified is true.
 */
namespace Lorralor.Assemble.Model.Communication.OpcXml
{
    #pragma warning disable 1591

    using System.Xml.Serialization;


    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute("Options", Namespace="", IsNullable=false)]
    public class RequestOptions {
        
        private bool returnErrorTextField;
        
        private bool returnDiagnosticInfoField;
        
        private bool returnItemTimeField;
        
        private bool returnItemPathField;
        
        private bool returnItemNameField;
        
        private System.DateTime requestDeadlineField;
        
        /// <summary>
        /// Follows XmlSerializer's Specified convention: RequestDeadline is emitted only while this
        /// is true, because a DateTime cannot be null. Setting RequestDeadline alone does not set
        /// this flag.
        /// </summary>
        private bool requestDeadlineFieldSpecified;
        
        private string clientRequestHandleField;
        
        private string localeIDField;
        
        /// <summary>
        /// Error text starts on and the other four flags start off. If a default here changes
        /// without the matching DefaultValue attribute, the serializer emits or omits the wrong
        /// attributes.
        /// </summary>
        public RequestOptions() {
            this.returnErrorTextField = true;
            this.returnDiagnosticInfoField = false;
            this.returnItemTimeField = false;
            this.returnItemPathField = false;
            this.returnItemNameField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ReturnErrorText {
            get {
                return this.returnErrorTextField;
            }
            set {
                this.returnErrorTextField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ReturnDiagnosticInfo {
            get {
                return this.returnDiagnosticInfoField;
            }
            set {
                this.returnDiagnosticInfoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ReturnItemTime {
            get {
                return this.returnItemTimeField;
            }
            set {
                this.returnItemTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ReturnItemPath {
            get {
                return this.returnItemPathField;
            }
            set {
                this.returnItemPathField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ReturnItemName {
            get {
                return this.returnItemNameField;
            }
            set {
                this.returnItemNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime RequestDeadline {
            // Holds DateTime.MinValue until set, and is ignored by the serializer unless
            // RequestDeadlineSpecified is true.
            get {
                return this.requestDeadlineField;
            }
            set {
                this.requestDeadlineField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RequestDeadlineSpecified {
            get {
                return this.requestDeadlineFieldSpecified;
            }
            set {
                this.requestDeadlineFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ClientRequestHandle {
            // A null handle or locale is left out of the XML, since XmlSerializer writes no
            // attribute for a null string.
            get {
                return this.clientRequestHandleField;
            }
            set {
                this.clientRequestHandleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocaleID {
            // Sent exactly as given, with no check against any list of supported locales.
            get {
                return this.localeIDField;
            }
            set {
                this.localeIDField = value;
            }
        }
    }

    #pragma warning restore 1591
}
