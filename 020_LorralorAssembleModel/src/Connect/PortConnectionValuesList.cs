namespace Lorralor.Assemble.Model.Connect
{
    using System;
    using Lorralor.Assemble.Model.Serializer;

    /// <summary>
    /// Fixed-length array of connection values, resized by copying into a new array (as
    /// PortConnectorValuesList does for connector values).
    /// </summary>
    public class PortConnectionValuesList : ISerializableList, IDisposable
    {
        public PortConnectionValues[] Values;
        public PortConnectionValuesList()
        {
            Values = new PortConnectionValues[0];
        }

        public Array Array
        {
            get { return Values; }
        }

        public void Create(int iCount)
        {
            AdjustCountNew(iCount);
        }

        /// <summary>
        /// Keeps the first entries and fills new slots with default values, never null.
        /// </summary>
        public void AdjustCountNew(int iLengthNew)
        {
            if (iLengthNew == Values.Length)
                return;

            PortConnectionValues[] pcvsNew = new PortConnectionValues[iLengthNew];
            for (int i = 0; i < iLengthNew; i++)
            {
                if (i < Values.Length && Values[i] != null)
                    pcvsNew[i] = Values[i];
                else
                    pcvsNew[i] = new PortConnectionValues();
            }
            Values = pcvsNew;
        }

        public void Dispose()
        {
            for (int i = 0; i < Values.Length; i++)
            {
                Values[i] = null;
            }
        }
    }
}
