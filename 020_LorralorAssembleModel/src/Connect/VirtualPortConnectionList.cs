using System;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Connect
{
    /// <summary>
    /// Liste für VPort Connection-Objekten
    /// </summary>
    public class VirtualPortConnectionList : ISerializableList, IDisposable
    {
        /// <summary>
        /// VPort Connection-Objekten
        /// </summary>
        public VirtualPortConnectionListItem[] Values;

        /// <summary>
        /// Instanziiert ein neues <see cref="VirtualPortConnectionList"/>
        /// </summary>
        public VirtualPortConnectionList()
        {
            // Starts empty, not null, so Count, Add and Array work before any Create or
            // deserialization.
            Values = new VirtualPortConnectionListItem[0];
        }

        /// <summary>
        /// Liefert das  <see cref="Array"/>
        /// </summary>
        /// <value>
        /// Das  <see cref="Array"/>
        /// </value>
        public Array Array
        {
            get
            {
                return Values;
            }
        }

        /// <summary>
        /// Liefert die Anzahl der gefundenen Elemente 
        /// </summary>
        /// <value>
        /// Die Anzahl der gefundenen Elemente .
        /// </value>
        public int Count
        {
            get { return Values.Length; }
        }

        /// <summary>
        /// Hinzufügen eines <see cref="VirtualPortConnectionListItem"/>
        /// </summary>
        /// <param name="item">
        /// Ein <see cref="VirtualPortConnectionListItem"/>
        /// </param>
        public void Add(VirtualPortConnectionListItem item)
        {
            // Growing by one keeps the old items and fills the new last slot with a fresh item,
            // which the next line overwrites with the given one.
            AdjustCountNew(Count + 1); // ConnectionConfigs neu erstellt mit der neuen Länge
            Values[Count - 1] = item; // das neue ConnectionConfig einsetzen
        }

        /// <summary>
        /// Passt die Länge des ConnectionConfigList
        /// </summary>
        /// <param name="iLengthNew">
        /// Die Ziellänge
        /// </param>
        public void AdjustCountNew(int iLengthNew)
        {
            // Same length means no reallocation and no copy. A negative length makes the array
            // allocation throw.
            if (iLengthNew != Values.Length) // Prüfung mit der neuen Länge, nicht ganz optimal da gleichzeitig die Elemente neu kopiert werden müssen
            {
                VirtualPortConnectionListItem[] XConfigsNew = new VirtualPortConnectionListItem[iLengthNew]; // Array mit neuer Länge erstellen

                // Shrinking drops the items past the new length. Growing fills every new slot with
                // a fresh item, so the array never holds nulls from this path.
                for (int i = 0; i < iLengthNew; i++) // kopieren ins neue Array 
                {
                    if (i < Values.Length)
                    {
                        XConfigsNew[i] = Values[i];
                    }
                    else
                    {
                        XConfigsNew[i] = new VirtualPortConnectionListItem(); // Es wird immer ein Element angelegt, es wären sonst die Assembly-Informationen usw. verloren gegangen, wird im Gerät gleich konfiguriert
                    }
                }
                Values = XConfigsNew; // Zum speichern in die Config
            }
        }

        /// <summary>
        /// Entfernt ein <see cref="VirtualPortConnectionListItem"/>
        /// </summary>
        /// <param name="iRemove">
        /// Der ListenIndex
        /// </param>
        public void RemoveAt(int iRemove)
        {
            // An out-of-range index is ignored silently, with no exception.
            if (iRemove >= Values.Length || iRemove < 0) return;

            // Example: removing index 1 of 4 items gives a new array of 3, holding old items 0, 2
            // and 3.
            VirtualPortConnectionListItem[] XConfigsNew = new VirtualPortConnectionListItem[Values.Length - 1]; // Array mit neuer Länge erstellen

            for (int i = 0; i < iRemove; i++) // bis zum löschenden eintrag 
            {
                XConfigsNew[i] = Values[i];
            }

            // ab dem löschenden Eintrag +1
            for (int i = iRemove, j = XConfigsNew.Length; i < j; i++)
            {
                XConfigsNew[i] = Values[i + 1]; // ein Element weiter bei kopieren
            }

            Values = XConfigsNew; // Zum speichern in die Config
        }

        /// <summary>
        /// Entfernt ein  <see cref="VirtualPortConnectionListItem"/>
        /// </summary>
        /// <param name="item">
        /// ein  <see cref="VirtualPortConnectionListItem"/>
        /// </param>
        public void Remove(VirtualPortConnectionListItem item)
        {
            for (int i = 0; i < Count; i++) // ganze Liste durchlaufen
            {
                // Matches by reference equality, and only the first occurrence is removed.
                if (Values[i] == item) // wenn das gesuchte Element
                {
                    RemoveAt(i); // an diese Stelle löschen
                    return;
                }
            }
        }

        /// <summary>
        /// Erstellt eine Liste
        /// </summary>
        /// <param name="iLength">
        /// Die Länge
        /// </param>
        public void Create(int iLength)
        {
            // Replaces the whole array, so earlier items are dropped. Every slot gets a fresh
            // item, with no null entries.
            Values = new VirtualPortConnectionListItem[iLength];

            for (int i = 0; i < iLength; i++)
            {
                Values[i] = new VirtualPortConnectionListItem();
            }
        }

        /// <summary>
        /// Dispose des Objektes
        /// </summary>
        public void Dispose()
        {
            // Calling Dispose twice is harmless. After it, Values is null, so Count, Add and
            // Remove throw.
            if (Values != null)
            {
                for (int i = 0; i < Values.Length; i++) // alle Referenzen auflösen
                {
                    Values[i] = null;
                }
                Values = null;
            }
        }
    }
}
