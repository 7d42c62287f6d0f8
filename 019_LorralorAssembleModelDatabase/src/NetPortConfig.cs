/*
 * Entity Framework entity mapped to NetPortConfig, keyed by the combination of ControlSystemID,
 * FunctionBlockID and FBAdress. Mapped scalar setters report the change to the state manager
 * before and after storing the value through SetValidValue. ExtendSendPortName and ExtendFBName
 * are unmapped extras that raise only OnPropertyChanged. A navigation property and its
 * EntityReference link each row to one FunctionBlock through FK_NetPortConfig_FunctionBlock.
 */
namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.ComponentModel;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [Serializable()]
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "Lorralor.Assemble.Model.Database", Name = "NetPortConfig")]
    public class NetPortConfig : EntityObject
    {
        /// <summary>
        /// Unmapped extra value; it starts as an empty string and, because it raises only
        /// OnPropertyChanged, changing it does not mark the entity modified.
        /// </summary>
        private string _extendSendPortName = string.Empty;

        [DataMember()]
        public string ExtendSendPortName
        {
            get
            {
                return this._extendSendPortName;
            }
            set
            {
                this._extendSendPortName = value;
                OnPropertyChanged("ExtendSendPortName");
            }
        }

        /// <summary>
        /// Same pattern as ExtendSendPortName: in the data contract, but neither stored nor tracked
        /// as a change.
        /// </summary>
        private string _extendFBName = string.Empty;

        [DataMember()]
        public string ExtendFBName
        {
            get
            {
                return this._extendFBName;
            }
            set
            {
                this._extendFBName = value;
                OnPropertyChanged("ExtendFBName");
            }
        }

        /// <summary>
        /// Sets the three key parts and every required column. Name stays null. A null
        /// destinationIP or receivePortName fails inside SetValidValue, because those mappings pass
        /// false for nullable.
        /// </summary>
        public static NetPortConfig CreateNetPortConfig(global::System.Guid controlSystemID, global::System.Guid functionBlockID, short fBAdress, string destinationIP, string receivePortName, bool sendToMf, global::System.DateTime lastModified, int destinationPort)
        {
            NetPortConfig netPortConfig = new NetPortConfig();
            netPortConfig.ControlSystemID = controlSystemID;
            netPortConfig.FunctionBlockID = functionBlockID;
            netPortConfig.FBAdress = fBAdress;
            netPortConfig.DestinationIP = destinationIP;
            netPortConfig.ReceivePortName = receivePortName;
            netPortConfig.SendToMf = sendToMf;
            netPortConfig.LastModified = lastModified;
            netPortConfig.DestinationPort = destinationPort;
            return netPortConfig;
        }
        /// <summary>
        /// First of three key parts. Like the other key setters, it reports a change only when the
        /// value differs, and Entity Framework rejects changing it once the entity is attached.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public global::System.Guid ControlSystemID
        {
            get
            {
                return _ControlSystemID;
            }
            set
            {
                if (_ControlSystemID != value)
                {
                    this.ReportPropertyChanging("ControlSystemID");
                    this._ControlSystemID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("ControlSystemID");
                }
            }
        }
        private global::System.Guid _ControlSystemID;
        /// <summary>
        /// Second key part; it also appears in FunctionBlock's association, though the link itself
        /// is handled by the RelationshipManager below.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public global::System.Guid FunctionBlockID
        {
            get
            {
                return _FunctionBlockID;
            }
            set
            {
                if (_FunctionBlockID != value)
                {
                    this.ReportPropertyChanging("FunctionBlockID");
                    this._FunctionBlockID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("FunctionBlockID");
                }
            }
        }
        private global::System.Guid _FunctionBlockID;
        /// <summary>
        /// Third key part. A short address combined with the two Guids identifies one row, so two
        /// configs for the same block differ only by this value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public short FBAdress
        {
            get
            {
                return _FBAdress;
            }
            set
            {
                if (_FBAdress != value)
                {
                    this.ReportPropertyChanging("FBAdress");
                    this._FBAdress = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("FBAdress");
                }
            }
        }
        private short _FBAdress;
        /// <summary>
        /// Required string; SetValidValue(value, false) throws ConstraintException for null. An
        /// empty string passes, and its format is not checked here.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public string DestinationIP
        {
            get
            {
                return _DestinationIP;
            }
            set
            {
                this.ReportPropertyChanging("DestinationIP");
                this._DestinationIP = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("DestinationIP");
            }
        }
        private string _DestinationIP;
        /// <summary>
        /// Required string with the same null rule as DestinationIP.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public string ReceivePortName
        {
            get
            {
                return _ReceivePortName;
            }
            set
            {
                this.ReportPropertyChanging("ReceivePortName");
                this._ReceivePortName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("ReceivePortName");
            }
        }
        private string _ReceivePortName;
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public bool SendToMf
        {
            get
            {
                return _SendToMf;
            }
            set
            {
                this.ReportPropertyChanging("SendToMf");
                this._SendToMf = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SendToMf");
            }
        }
        private bool _SendToMf;
        /// <summary>
        /// Required timestamp. No DateTimeKind or range is enforced here, so any value set is
        /// stored as given.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.DateTime LastModified
        {
            get
            {
                return _LastModified;
            }
            set
            {
                this.ReportPropertyChanging("LastModified");
                this._LastModified = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("LastModified");
            }
        }
        private global::System.DateTime _LastModified;
        /// <summary>
        /// Any int is accepted here; no check against the valid port range is made.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public int DestinationPort
        {
            get
            {
                return _DestinationPort;
            }
            set
            {
                this.ReportPropertyChanging("DestinationPort");
                this._DestinationPort = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("DestinationPort");
            }
        }
        private int _DestinationPort;
        /// <summary>
        /// Only optional string on this entity; SetValidValue(value, true) accepts null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                this._Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Name");
            }
        }
        private string _Name;
        /// <summary>
        /// Gets or sets the related FunctionBlock through the association
        /// FK_NetPortConfig_FunctionBlock; the association and role strings must match the model
        /// exactly.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [EdmRelationshipNavigationPropertyAttribute("Lorralor.Assemble.Model.Database", "FK_NetPortConfig_FunctionBlock", "FunctionBlock")]
        [DataMember()]
        public FunctionBlock FunctionBlock
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_NetPortConfig_FunctionBlock", "FunctionBlock").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_NetPortConfig_FunctionBlock", "FunctionBlock").Value = value;
            }
        }
        /// <summary>
        /// Gives direct access to the EntityReference. Assigning null is silently ignored, and a
        /// non-null value is attached through InitializeRelatedReference.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<FunctionBlock> FunctionBlockReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_NetPortConfig_FunctionBlock", "FunctionBlock");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FunctionBlock>("Lorralor.Assemble.Model.Database.FK_NetPortConfig_FunctionBlock", "FunctionBlock", value);
                }
            }
        }

    }
}
