/*
 * Describes one kind of address, with its name and image path taken from the AddressTypes enum
 * member for its id, and makes copies through Clone.
 */
using System;
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
    [Serializable]
    public class AddressType : ICloneable
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild instances.
        /// </summary>
        public AddressType()
        {
        }
        /// <summary>
        /// An id outside the enum turns into its digits, so id 99 gives the resource key
        /// AddressType99 and the image path AddressTypes/99.png.
        /// </summary>
        public AddressType(int id)
        {
            Id = id;
            Name = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("AddressType" + ((AddressTypes)(id)).ToString());
            ImagePath = "AddressTypes/" + ((AddressTypes)(id)).ToString().ToLower() + ".png";
        }
        [XmlAttribute()]
        public int Id { get; set; }
        [XmlAttribute()]
        public string Name { get; set; }
        [XmlAttribute()]
        public string ImagePath { get; set; }
        #region ICloneable Members

        public object Clone()
        {
            return new AddressType()
            {
                Id = this.Id,
                Name = this.Name,
                ImagePath = this.ImagePath,
            };
        }

        #endregion
    }
}
