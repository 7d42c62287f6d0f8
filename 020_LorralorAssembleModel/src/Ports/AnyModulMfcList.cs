/*
 * Holds the modules of one schema in an array that is replaced on every add or remove. Modules are
 * identified by ID; FindAddress searches by ID. Create(n) fills a fresh array with n modules whose
 * Address equals their index.
 */
using System;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Ports
{
    public class AnyModulMfcList : ISerializableList
    {
        public AnyModulMfc[] Values;
        SchemaMfc schemaMfc;
        public AnyModulMfcList(SchemaMfc schema)
        {
            schemaMfc = schema;
            Values = new AnyModulMfc[0];
        }
        #region ISerializableList Members
        public Array Array { get { return Values; } }
        public int Count { get { return Values.Length; } }
        #endregion

        public void SetSerializeCompatiblity(SerializeVersion version)
        {
            for (int i = 0; i < Count; i++)
            {
                AnyModulMfc module = Values[i];
                if (module != null) module.SetSerializeCompatiblity(version);
            }
        }

        /// <summary>
        /// Copies from the end while scanning for the same ID; a match drops the new array and
        /// returns false. Otherwise the scan ends at index 0, so the module is prepended: [A,B]
        /// plus C gives [C,A,B].
        /// </summary>
        public bool Add(AnyModulMfc modul)
        {
            AnyModulMfc[] newValues = new AnyModulMfc[Values.Length + 1];
            int src = Values.Length - 1;
            int dst = newValues.Length - 1;
            while ((src >= 0) && Values[src].ID != modul.ID)
            {
                newValues[dst] = Values[src];
                src--;
                dst--;
            }
            if (src >= 0)
            {
                newValues = null;
                return false;
            }
            newValues[dst] = modul;
            dst--;
            while (src >= 0)
            {
                newValues[dst] = Values[src];
                src--;
                dst--;
            }
            Values = newValues;
            return true;
        }

        /// <summary>
        /// Scans from the end and removes the first match; false on an empty list or when no ID
        /// matches. [A,B,C] minus B copies C, skips B, then copies A, giving [A,C].
        /// </summary>
        public bool Remove(AnyModulMfc modul)
        {
            if (Values.Length < 1) return false;
            AnyModulMfc[] newValues = new AnyModulMfc[Values.Length - 1];
            int src = Values.Length - 1;
            int dst = newValues.Length - 1;
            while ((src > 0) && Values[src].ID != modul.ID)
            {
                newValues[dst] = Values[src];
                src--;
                dst--;
            }
            if (Values[src].ID == modul.ID)
            {
                src--;
            }
            else return false;
            while (src >= 0)
            {
                newValues[dst] = Values[src];
                src--;
                dst--;
            }
            Values = newValues;
            return true;
        }

        public AnyModulMfc FindAddress(ulong id)
        {
            // Linear search; null when no ID matches.
            int iCount = Values.Length;
            for (int i = 0; i < iCount; i++)
                if (Values[i].ID == id)
                    return Values[i];
            return null;
        }
        public void Dispose()
        {
            // Disposes each module, while Clear calls Clear on each; both end with an empty array.
            if (Values.Length != 0)
            {
                int iCount = Values.Length;
                for (int i = 0; i < iCount; i++)
                {
                    if (Values[i] != null)
                        Values[i].Dispose();
                    Values[i] = null;
                }
                Create();
            }
        }
        public void Clear()
        {
            if (Values != null)
            {
                int iCount = Values.Length;
                for (int i = 0; i < iCount; i++)
                {
                    if (Values[i] != null)
                    {
                        Values[i].Clear();
                        Values[i] = null;
                    }
                }
                Create();
            }
        }

        public void Create()
        {
            Values = new AnyModulMfc[0];
        }
        public void Create(int iCount)
        {
            Values = new AnyModulMfc[iCount];
            for (int i = 0; i < iCount; i++)
            {
                Values[i] = new AnyModulMfc(schemaMfc);
                // Addresses are the array indices cast to ushort.
                Values[i].Address = (ushort)i;
            }
        }

        /// <summary>
        /// sucht eine unbenutze ADresse
        /// </summary>
        /// <returns>ID einer unbenutzen ADresse</returns>
        public ulong GetNextAddress()
        {
            // Values[result] is evaluated before the increment, so index i is compared with i + 1.
            // An empty list yields 1.
            ulong result = 0;
            while (result < (ulong)Values.Length)
            {
                if (Values[result].Address != ++result)
                {
                    return result;
                }
            }
            return (ulong)(Values.Length + 1);
        }
    }
}
