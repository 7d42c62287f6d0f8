using System;

namespace Lorralor.Assemble.ViewModel.UploadService
{
    [System.Serializable]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="FunctionBlock", Namespace="http://schemas.datacontract.org/2004/07/Multiserver.Core.Domain.Futus")]
    public class FunctionBlock : BaseEntity
    {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid ControlSystemIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid FunctionBlockIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.DateTime> LastFullHistoryTimestampField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<NetPortConfig> NetPortConfigsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<StatisticConfig> StatisticConfigsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<StatisticData> StatisticDatasField;

        public FunctionBlock()
        {
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid ControlSystemID
        {
            get
            {
                return this.ControlSystemIDField;
            }
            set
            {
                if ((this.ControlSystemIDField.Equals(value) != true))
                {
                    this.ControlSystemIDField = value;
                    this.RaisePropertyChanged(j.eq(-1740010346));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid FunctionBlockID
        {
            get
            {
                return this.FunctionBlockIDField;
            }
            set
            {
                if ((this.FunctionBlockIDField.Equals(value) != true))
                {
                    this.FunctionBlockIDField = value;
                    this.RaisePropertyChanged(j.eq(-1740007733));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> LastFullHistoryTimestamp
        {
            get
            {
                return this.LastFullHistoryTimestampField;
            }
            set
            {
                if ((this.LastFullHistoryTimestampField.Equals(value) != true))
                {
                    this.LastFullHistoryTimestampField = value;
                    this.RaisePropertyChanged(j.eq(-1740007775));
                }
            }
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
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<NetPortConfig> NetPortConfigs
        {
            get
            {
                return this.NetPortConfigsField;
            }
            set
            {
                if ((object.ReferenceEquals(this.NetPortConfigsField, value) != true))
                {
                    this.NetPortConfigsField = value;
                    this.RaisePropertyChanged(j.eq(-1740007808));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<StatisticConfig> StatisticConfigs
        {
            get
            {
                return this.StatisticConfigsField;
            }
            set
            {
                if ((object.ReferenceEquals(this.StatisticConfigsField, value) != true))
                {
                    this.StatisticConfigsField = value;
                    this.RaisePropertyChanged(j.eq(-1740007787));
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<StatisticData> StatisticDatas
        {
            get
            {
                return this.StatisticDatasField;
            }
            set
            {
                if ((object.ReferenceEquals(this.StatisticDatasField, value) != true))
                {
                    this.StatisticDatasField = value;
                    this.RaisePropertyChanged(j.eq(-1740007828));
                }
            }
        }
    }
}
