namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;

    [Serializable, EdmEntityType(NamespaceName="Lorralor.Assemble.Model.Database", Name="ControlSystemToTemplate"), DataContract(IsReference=true)]
    public class ControlSystemToTemplate : EntityObject
    {
        private System.Guid _ControlSystemID;
        private System.Guid _TemplateID;

        public ControlSystemToTemplate()
        {
        }

        public static ControlSystemToTemplate CreateControlSystemToTemplate(System.Guid controlSystemID, System.Guid templateID)
        {
            return new ControlSystemToTemplate { ControlSystemID = controlSystemID, TemplateID = templateID};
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

        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false), DataMember]
        public System.Guid TemplateID
        {
            get
            {
                return this._TemplateID;
            }
            set
            {
                if (this._TemplateID != value)
                {
                    this.ReportPropertyChanging("TemplateID");
                    this._TemplateID = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("TemplateID");
                }
            }
        }
    }
}
