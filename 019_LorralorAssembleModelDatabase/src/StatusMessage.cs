/*
 * Entity Framework entity for a status message. Its only key is ControlSystemID, so at most one
 * row can exist per control system. It records a user, a time stamp and an optional message text.
 * The factory fills the three required columns and leaves Message null. Setters wrap each write in
 * change-tracker notifications, and only the key setter skips values equal to the current one.
 */
namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    [EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="StatusMessage")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class StatusMessage : EntityObject
    {
        /// <summary>
        /// Message is not a parameter, so a message created here has no text until Message is
        /// assigned.
        /// </summary>
        public static StatusMessage CreateStatusMessage(global::System.Guid controlSystemID, global::System.Guid userID, global::System.DateTime timeStamp)
        {
            return new StatusMessage {
                ControlSystemID = controlSystemID,
                UserID = userID,
                TimeStamp = timeStamp
            };
        }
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
                // The equality guard means setting the same control system again raises no
                // notification, whereas changing it alters the entity's identity.
                if (_ControlSystemID != value)
                {
                    ReportPropertyChanging("ControlSystemID");
                    _ControlSystemID = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("ControlSystemID");
                }
            }
        }
        private global::System.Guid _ControlSystemID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserID
        {
            get
            {
                return _UserID;
            }
            set
            {
                // UserID is a plain column here, with no navigation property to a User entity.
                ReportPropertyChanging("UserID");
                _UserID = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UserID");
            }
        }
        private global::System.Guid _UserID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
            set
            {
                // TimeStamp is stored as given; nothing in this class sets it to the current time.
                ReportPropertyChanging("TimeStamp");
                _TimeStamp = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("TimeStamp");
            }
        }
        private global::System.DateTime _TimeStamp;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Message
        {
            get
            {
                return _Message;
            }
            set
            {
                ReportPropertyChanging("Message");
                // The true flag lets Message be null, matching IsNullable=true on this column.
                _Message = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Message");
            }
        }
        private global::System.String _Message;
    }
}
