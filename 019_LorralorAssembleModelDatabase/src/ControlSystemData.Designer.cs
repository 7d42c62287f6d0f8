namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.ComponentModel;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [Serializable, DataContract(IsReference=true), EdmEntityType(NamespaceName="Lorralor.Assemble.Model.Database", Name="ControlSystemData")]
    public class ControlSystemData : EntityObject
    {
        private System.Guid _ControlSystemID;
        private byte[] _SchemaRss;
        private byte[] _Schema;
        private byte[] _SchemaMf;

        public ControlSystemData()
        {
        }

        public static ControlSystemData CreateControlSystemData(System.Guid controlSystemID, byte[] schemaRss, byte[] schema, byte[] schemaMf)
        {
            return new ControlSystemData { ControlSystemID = controlSystemID, SchemaRss = schemaRss, Schema = schema, SchemaMf = schemaMf};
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
        public byte[] SchemaRss
        {
            get
            {
                return StructuralObject.GetValidValue(this._SchemaRss);
            }
            set
            {
                this.ReportPropertyChanging("SchemaRss");
                this._SchemaRss = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("SchemaRss");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember]
        public byte[] Schema
        {
            get
            {
                return StructuralObject.GetValidValue(this._Schema);
            }
            set
            {
                this.ReportPropertyChanging("Schema");
                this._Schema = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Schema");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public byte[] SchemaMf
        {
            get
            {
                return StructuralObject.GetValidValue(this._SchemaMf);
            }
            set
            {
                this.ReportPropertyChanging("SchemaMf");
                this._SchemaMf = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("SchemaMf");
            }
        }

        [XmlIgnore, SoapIgnore, DataMember, EdmRelationshipNavigationProperty("Lorralor.Assemble.Model.Database", "FK_ControlSystemData_ControlSystem", "ControlSystem")]
        public ControlSystem ControlSystem
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_ControlSystemData_ControlSystem", "ControlSystem").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_ControlSystemData_ControlSystem", "ControlSystem").Value = value;
            }
        }

        [Browsable(false), DataMember]
        public EntityReference<ControlSystem> ControlSystemReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_ControlSystemData_ControlSystem", "ControlSystem");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ControlSystem>("Lorralor.Assemble.Model.Database.FK_ControlSystemData_ControlSystem", "ControlSystem", value);
                }
            }
        }
    }
}
