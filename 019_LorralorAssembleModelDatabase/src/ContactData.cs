/*
 * Adds two view-state properties to the partial ContactData entity. Their setters store the value
 * and raise OnPropertyChanged with the property name, but they skip ReportPropertyChanging and
 * ReportPropertyChanged, so setting them does not mark the entity modified the way the mapped
 * properties do.
 */
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;


namespace Lorralor.Assemble.Model.Database
{
    public partial class ContactData
    {
        #region Properties

        /// <summary>
        /// Wird beim Drücken des Eidt-Buttons gesetzt.
        /// </summary>
        [DataMember]
        public string EditAddressButtonText
        {
            get { return this._EditAddressButtonText; }
            set
            {
                this._EditAddressButtonText = value;
                // The string must equal the property name, or bound views listening for
                // EditAddressButtonText will not refresh.
                this.OnPropertyChanged("EditAddressButtonText");
            }
        }
        private string _EditAddressButtonText;

        /// <summary>
        /// Die Bedienelemente zum ändern der Adresse können readonly geschaltet werden
        /// </summary>
        [DataMember]
        public bool AddressReadonly
        {
            set 
            { 
                this._AddressReadonly = value;
                this.OnPropertyChanged("AddressReadonly");
            }
            get { return this._AddressReadonly; }
        }
        /// <summary>
        /// Starts true, so the address controls stay read-only until a caller sets this to false.
        /// </summary>
        bool _AddressReadonly = true;
        #endregion
    }
}
