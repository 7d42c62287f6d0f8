/*
 * Holds an array of BacnetPortConfigItem entries through the ISerializableList members. Create
 * allocates and fills the array, Array exposes it, and SetSerializeCompatiblity passes a version
 * down to each item.
 */
using System;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    public class BacnetPortConfig : ISerializableList
    {
        /// <summary>
        /// Starts as an empty array rather than null, so the loop and Array work before Create
        /// runs.
        /// </summary>
        public BacnetPortConfigItem[] Items = new BacnetPortConfigItem[0];
        public BacnetPortConfig()
        {

        }
        #region "ISerializableList"
        /// <summary>
        /// Skips null entries, which can occur if Items is assigned directly instead of filled by
        /// Create.
        /// </summary>
        public void SetSerializeCompatiblity(SerializeVersion version)
        {

            for (int i = 0; i < Items.Length; i++)
            {
                BacnetPortConfigItem item = Items[i];
                if (item != null)
                {
                    item.SetSerializeCompatiblity(version);
                }
            }
        }

        /// <summary>
        /// Replaces any earlier items; zero yields an empty array, and a negative count makes the
        /// allocation throw.
        /// </summary>
        public void Create(int iCount)
        {
            Items = new BacnetPortConfigItem[iCount];
            for (int i = 0; i < Items.Length; i++)
            {
                Items[i] = new BacnetPortConfigItem();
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
