using System;

namespace Lorralor.Assemble.ViewModel.UploadService
{
    [System.Serializable]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DownloadTag", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Media")]
    public class DownloadTag : BaseEntity
    {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;

        public DownloadTag()
        {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get
            {
                return this.NameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.NameField, value) != true))
                {
                    this.NameField = value;
                    this.RaisePropertyChanged(j.eq(-1740058632));
                }
            }
        }
    }
}
