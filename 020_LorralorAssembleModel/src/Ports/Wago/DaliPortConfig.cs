/*
 * Holds an array of DaliPortConfigItem entries for the ISerializableList contract, allocated
 * through Create and exposed through Array.
 */
using System;

using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Ports.Wago
{
    // <summary>
    // Ein serialisierbares Paket von vielen einzelnen DaliPortConfigItem.
    // </summary>
    public class DaliPortConfig : ISerializableList
    {
        //###########################################################################################
        #region ISerializableList Members
        public DaliPortConfigItem[] Items = new DaliPortConfigItem[0];

        /// <summary>
        /// Replaces Items with iCount new default items; zero gives an empty array.
        /// </summary>
        public void Create(Int32 iCount)
        {
            Items = new DaliPortConfigItem[iCount];
            for (Int32 iItmNr = 0; iItmNr < Items.Length; iItmNr++)
            {
                Items[iItmNr] = new DaliPortConfigItem();
            }
        }

        /// <summary>
        /// Returns the Items array itself rather than a copy.
        /// </summary>
        public Array Array
        {
            get { return Items; }
        }
        #endregion
    }
}
