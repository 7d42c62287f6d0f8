/*
 * Keeps an array of CodesysPortConfigItem entries: Create allocates and fills it, and Array
 * exposes it as a plain Array.
 */
using System;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    public class CodesysPortConfig : ISerializableList
    {
        /// <summary>
        /// Starts as an empty array, so Array never returns null before Create runs.
        /// </summary>
        public CodesysPortConfigItem[] Items = new CodesysPortConfigItem[0];
        public CodesysPortConfig()
        {

        }
        #region "ISerializableList"
        /// <summary>
        /// Discards earlier items; a negative count makes the allocation throw.
        /// </summary>
        public void Create(int iCount)
        {
            Items = new CodesysPortConfigItem[iCount];
            for (int i = 0; i < Items.Length; i++)
            {
                Items[i] = new CodesysPortConfigItem();
            }
        }

        public Array Array
        {
            get
            {
                return Items;
            }
        }

        #endregion
    }
}
