/*
 * Entity Framework entity mapped to Offer and keyed by OfferID, with no navigation properties.
 * Every mapped setter reports the change to the state manager before and after storing the value
 * through SetValidValue. The factory fills the required columns and leaves AdditionalInfo and
 * EditorUserID null.
 */
namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="Lorralor.Assemble.Model.Database", Name="Offer")]
    public class Offer : EntityObject
    {
        /// <summary>
        /// Builds an Offer with all non-nullable values set. A null controlSystemName throws in
        /// SetValidValue, because that mapping is not nullable.
        /// </summary>
        public static Offer CreateOffer(global::System.Guid offerID, global::System.DateTime date, global::System.Guid userID, global::System.Guid templateID, string controlSystemName, byte state)
        {
            Offer offer = new Offer();
            offer.OfferID = offerID;
            offer.Date = date;
            offer.UserID = userID;
            offer.TemplateID = templateID;
            offer.ControlSystemName = controlSystemName;
            offer.State = state;
            return offer;
        }
        /// <summary>
        /// Key property; the equality guard skips notifications when the same Guid is assigned
        /// again.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public global::System.Guid OfferID
        {
            get
            {
                return _OfferID;
            }
            set
            {
                if (_OfferID != value)
                {
                    this.ReportPropertyChanging("OfferID");
                    this._OfferID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("OfferID");
                }
            }
        }
        private global::System.Guid _OfferID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.DateTime Date
        {
            get
            {
                return _Date;
            }
            set
            {
                this.ReportPropertyChanging("Date");
                this._Date = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Date");
            }
        }
        private global::System.DateTime _Date;
        /// <summary>
        /// Required Guid. Guid.Empty is accepted, because SetValidValue does not check the value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid UserID
        {
            get
            {
                return _UserID;
            }
            set
            {
                this.ReportPropertyChanging("UserID");
                this._UserID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("UserID");
            }
        }
        private global::System.Guid _UserID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public global::System.Guid TemplateID
        {
            get
            {
                return _TemplateID;
            }
            set
            {
                this.ReportPropertyChanging("TemplateID");
                this._TemplateID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("TemplateID");
            }
        }
        private global::System.Guid _TemplateID;
        /// <summary>
        /// Required string; passing false to SetValidValue turns a null into a ConstraintException
        /// instead of storing it.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string ControlSystemName
        {
            get
            {
                return _ControlSystemName;
            }
            set
            {
                this.ReportPropertyChanging("ControlSystemName");
                this._ControlSystemName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("ControlSystemName");
            }
        }
        private string _ControlSystemName;
        /// <summary>
        /// Optional text; null is allowed and is what the factory leaves.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string AdditionalInfo
        {
            get
            {
                return _AdditionalInfo;
            }
            set
            {
                this.ReportPropertyChanging("AdditionalInfo");
                this._AdditionalInfo = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("AdditionalInfo");
            }
        }
        private string _AdditionalInfo;
        /// <summary>
        /// Stored as a single byte, 0 to 255, with no check of which values are meaningful.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public byte State
        {
            get
            {
                return _State;
            }
            set
            {
                this.ReportPropertyChanging("State");
                this._State = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("State");
            }
        }
        private byte _State;
        /// <summary>
        /// Optional Guid, separate from the required UserID; it stays null until it is set
        /// explicitly.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<global::System.Guid> EditorUserID
        {
            get
            {
                return _EditorUserID;
            }
            set
            {
                this.ReportPropertyChanging("EditorUserID");
                this._EditorUserID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("EditorUserID");
            }
        }
        private Nullable<global::System.Guid> _EditorUserID;
    }
}
