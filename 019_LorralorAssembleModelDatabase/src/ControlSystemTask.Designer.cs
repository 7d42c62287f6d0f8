namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;

    [Serializable, EdmEntityType(NamespaceName="Lorralor.Assemble.Model.Database", Name="ControlSystemTask"), DataContract(IsReference=true)]
    public class ControlSystemTask : EntityObject
    {
        private System.Guid _ControlSystemID;
        private byte _Task;
        private System.Guid? _FileID;

        public ControlSystemTask()
        {
        }

        public static ControlSystemTask CreateControlSystemTask(System.Guid controlSystemID, byte task)
        {
            return new ControlSystemTask { ControlSystemID = controlSystemID, Task = task};
        }

        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false), DataMember]
        public System.Guid ControlSystemID
        {
            get
            {
                return this._ControlSystemID;
            }
            set
            {
                if (this._ControlSystemID != value)
                {
                    this.ReportPropertyChanging("ControlSystemID");
                    this._ControlSystemID = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("ControlSystemID");
                }
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public byte Task
        {
            get
            {
                return this._Task;
            }
            set
            {
                this.ReportPropertyChanging("Task");
                this._Task = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Task");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        public System.Guid? FileID
        {
            get
            {
                return this._FileID;
            }
            set
            {
                this.ReportPropertyChanging("FileID");
                this._FileID = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FileID");
            }
        }
    }
}
