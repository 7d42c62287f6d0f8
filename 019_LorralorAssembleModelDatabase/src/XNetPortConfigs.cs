/*
 * Maps one record of the XNetPortConfigs entity set for the Entity Framework ObjectContext model,
 * keyed on eight scalar properties together, with three nullable name strings and two unmapped
 * display strings. Mapped setters wrap SetValidValue between ReportPropertyChanging and
 * ReportPropertyChanged, so the change tracker sees each change, and the non-nullable key strings
 * reject null there. The display setters only raise PropertyChanged. CreateXNetPortConfigs fills
 * the key through these same setters, so its arguments pass the same guards and checks.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Eine Klasse, die das Objekt "XNetPortConfigs" in der Datenbank darstellt
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="XNetPortConfigs")]
    [DataContractAttribute(IsReference=true)]
    public class XNetPortConfigs : EntityObject
    {
        #region Eigenschaften

        #region DisplaySendPortName

        /// <summary>
        /// Starts as an empty string rather than null and has no EdmScalarProperty attribute, so it
        /// is outside the entity mapping but still serialized through DataMember.
        /// </summary>
        private String _DisplaySendPortName = string.Empty;
        [DataMemberAttribute()]
        public String DisplaySendPortName
        {
            get
            {
                return _DisplaySendPortName;
            }
            set
            {
                // There is no equality guard here, so every assignment raises the event.
                _DisplaySendPortName = value;
                // Raises only PropertyChanged, so bindings refresh while the change tracker is not
                // told and the entity state does not change.
                OnPropertyChanged("DisplaySendPortName");
            }
        }
        #endregion
        #region DisplayFBName

        /// <summary>
        /// Same pattern as DisplaySendPortName: empty default, unmapped, and notified by event
        /// only.
        /// </summary>
        private String _DisplayFBName = string.Empty;
        [DataMemberAttribute()]
        public String DisplayFBName
        {
            get
            {
                return _DisplayFBName;
            }
            set
            {
                _DisplayFBName = value;
                OnPropertyChanged("DisplayFBName");
            }
        }
        #endregion
        #region Factory-Methode
        /// <summary>
        /// Erstelle ein neues XNetPortConfigs-Objekt.
        /// </summary>
        /// <param name="controlSystemID">Initialer Wert der ControlSystemID-Eigenschaft.</param>
        /// <param name="functionBlockID">Initialer Wert der FunctionBlockID-Eigenschaft.</param>
        /// <param name="fBAdress">Initialer Wert der FBAdress-Eigenschaft.</param>
        /// <param name="destinationIP">Initialer Wert der DestinationIP-Eigenschaft.</param>
        /// <param name="receivePortName">Initialer Wert der ReceivePortName-Eigenschaft.</param>
        /// <param name="sendToMf">Initialer Wert der SendToMf-Eigenschaft.</param>
        /// <param name="lastModified">Initialer Wert der LastModified-Eigenschaft.</param>
        /// <param name="destinationPort">Initialer Wert der DestinationPort-Eigenschaft.</param>
        public static XNetPortConfigs CreateXNetPortConfigs(global::System.Guid controlSystemID, global::System.Guid functionBlockID, global::System.Int16 fBAdress, global::System.String destinationIP, global::System.String receivePortName, global::System.Boolean sendToMf, global::System.DateTime lastModified, global::System.Int32 destinationPort)
        {
            // Each initializer assignment runs the property setter, so the equality guards apply.
            // A null destinationIP or receivePortName equals the field's initial null, the setter
            // body is skipped and the null check in SetValidValue never runs. Likewise false or 0
            // skips the change reports. Name, FunctionBlockName and ControlSystemName stay null.
            XNetPortConfigs xNetPortConfigs = 
                new XNetPortConfigs()
                {
                    ControlSystemID = controlSystemID,
                    FunctionBlockID = functionBlockID,
                    FBAdress = fBAdress,
                    DestinationIP = destinationIP,
                    ReceivePortName = receivePortName,
                    SendToMf = sendToMf,
                    LastModified = lastModified,
                    DestinationPort = destinationPort,
                };
            return xNetPortConfigs;
        }
        #endregion
        #region ControlSystemID
    
        /// <summary>
        /// One of eight key properties. On an entity the context tracks as unchanged or modified,
        /// changing a key through ReportPropertyChanging throws InvalidOperationException, so keys
        /// belong on new or detached entities.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ControlSystemID
        {
            get
            {
                return _ControlSystemID;
            }
            set
            {
                // The guard keeps a same-value assignment from reporting any change, which also
                // keeps that assignment legal on a tracked entity.
                if (_ControlSystemID != value)
                {
                    // Changing must be reported before the field is overwritten so the tracker can
                    // still read the original value.
                    ReportPropertyChanging("ControlSystemID");
                    _ControlSystemID = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ControlSystemID");
                }
            }
        }
        private global::System.Guid _ControlSystemID;
        #endregion
        #region FunctionBlockID
    
        /// <summary>
        /// Second key part, with the same guarded setter as ControlSystemID.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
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
                    ReportPropertyChanging("FunctionBlockID");
                    _FunctionBlockID = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FunctionBlockID");
                }
            }
        }
        private global::System.Guid _FunctionBlockID;
        #endregion
        #region FBAdress
    
        /// <summary>
        /// Key part stored as Int16, so a value outside -32768 to 32767 needs an explicit cast by
        /// the caller.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int16 FBAdress
        {
            get
            {
                return _FBAdress;
            }
            set
            {
                if (_FBAdress != value)
                {
                    ReportPropertyChanging("FBAdress");
                    _FBAdress = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FBAdress");
                }
            }
        }
        private global::System.Int16 _FBAdress;
        #endregion
        #region DestinationIP
    
        /// <summary>
        /// String key part declared non-nullable in the model.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String DestinationIP
        {
            get
            {
                return _DestinationIP;
            }
            set
            {
                // The comparison is ordinal, so a value differing only in letter case counts as a
                // change.
                if (_DestinationIP != value)
                {
                    ReportPropertyChanging("DestinationIP");
                    // With isNullable false, null throws ConstraintException after
                    // ReportPropertyChanging has already run. Because of the guard, null reaches
                    // this check only once the field holds a non-null string.
                    _DestinationIP = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("DestinationIP");
                }
            }
        }
        private global::System.String _DestinationIP;
        #endregion
        #region ReceivePortName
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ReceivePortName
        {
            get
            {
                return _ReceivePortName;
            }
            set
            {
                if (_ReceivePortName != value)
                {
                    ReportPropertyChanging("ReceivePortName");
                    // Same null rejection as DestinationIP.
                    _ReceivePortName = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("ReceivePortName");
                }
            }
        }
        private global::System.String _ReceivePortName;
        #endregion
        #region SendToMf
    
        /// <summary>
        /// The Boolean here and the timestamp below also belong to the key, so changing either on a
        /// tracked entity is a key change.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean SendToMf
        {
            get
            {
                return _SendToMf;
            }
            set
            {
                if (_SendToMf != value)
                {
                    ReportPropertyChanging("SendToMf");
                    _SendToMf = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("SendToMf");
                }
            }
        }
        private global::System.Boolean _SendToMf;
        #endregion
        #region LastModified
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastModified
        {
            get
            {
                return _LastModified;
            }
            set
            {
                // DateTime inequality compares ticks only, so two values differing only in Kind
                // count as equal and are not reported.
                if (_LastModified != value)
                {
                    ReportPropertyChanging("LastModified");
                    _LastModified = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("LastModified");
                }
            }
        }
        private global::System.DateTime _LastModified;
        #endregion
        #region DestinationPort
    
        /// <summary>
        /// Last key part, an Int32 with no range check in this setter.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 DestinationPort
        {
            get
            {
                return _DestinationPort;
            }
            set
            {
                if (_DestinationPort != value)
                {
                    ReportPropertyChanging("DestinationPort");
                    _DestinationPort = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("DestinationPort");
                }
            }
        }
        private global::System.Int32 _DestinationPort;
        #endregion
        #region Name
    
        /// <summary>
        /// Non-key and nullable, with the same EdmScalarProperty mapping as the key properties.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // There is no equality guard, so every assignment reports a change to the tracker,
                // even when the value is unchanged.
                ReportPropertyChanging("Name");
                // isNullable true lets null through without an exception.
                _Name = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
        #endregion
        #region FunctionBlockName
    
        /// <summary>
        /// Same unguarded, nullable pattern as Name.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String FunctionBlockName
        {
            get
            {
                return _FunctionBlockName;
            }
            set
            {
                ReportPropertyChanging("FunctionBlockName");
                _FunctionBlockName = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FunctionBlockName");
            }
        }
        private global::System.String _FunctionBlockName;
        #endregion
        #region ControlSystemName
    
        /// <summary>
        /// Same unguarded, nullable pattern as Name; the last mapped property of the entity.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String ControlSystemName
        {
            get
            {
                return _ControlSystemName;
            }
            set
            {
                ReportPropertyChanging("ControlSystemName");
                _ControlSystemName = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("ControlSystemName");
            }
        }
        private global::System.String _ControlSystemName;
        #endregion
        #endregion
    }
}
