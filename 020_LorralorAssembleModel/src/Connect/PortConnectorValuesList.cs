/*
 * Keeps PortConnectorValues in a plain array and resizes it by copying into a new array of the
 * requested length. Through ISerializableList, a serializer can call Create with a count and then
 * fill the items through Array. Dispose clears the slots but keeps the array's length.
 */
namespace Lorralor.Assemble.Model.Connect
{
    using System;
    using Lorralor.Assemble.Model.Serializer;

    public class PortConnectorValuesList : ISerializableList, IDisposable
    {
        public PortConnectorValues[] Values;
        public PortConnectorValuesList()
        {
            Values = new PortConnectorValues[0];
        }
		#region ISerializableList
		public Array Array
		{
			get{return Values;}
		}
		public void Create( int iCount )
		{
			AdjustCountNew( iCount );
		}
		#endregion ISerializableList

		#region additional Methods
		// Anzahl gibt die neue Length an
		public void AdjustCountNew( int iLengthNew )
		{
			// Keeps existing items up to the new length and drops the tail when shrinking; growing
			// from 2 to 4 adds two default Number entries.
			if( iLengthNew == Values.Length )
				return;

			PortConnectorValues[] pcvsNew = new PortConnectorValues[iLengthNew];

			for( int i = 0; i < iLengthNew; i++ )
			{
				if( i < Values.Length )
					pcvsNew[i] = Values[i];
				else
				{
					pcvsNew[i] = new PortConnectorValues();
				}
			}
			Values = pcvsNew;
		}

		/// <summary>
		/// The new slot whose index equals iCurrent gets `pcv` itself and other new slots get
		/// clones of it; an iCurrent inside the old length has no effect.
		/// </summary>
		public void AdjustCountClone( int iLengthNew, PortConnectorValues pcv, int iCurrent )
		{
			if( iLengthNew == Values.Length )
				return;

			PortConnectorValues[] pcvsNew = new PortConnectorValues[iLengthNew];

			for( int i = 0; i < iLengthNew; i++ )
			{
				if( i < Values.Length )
					pcvsNew[i] = Values[i];
				else if( i == iCurrent )
					pcvsNew[i] = pcv;
				else
				{
					pcvsNew[i] = (PortConnectorValues)pcv.Clone();
				}
			}
			Values = pcvsNew;
		}

        public void RemoveAt(int iRemove)
        {
            // An out-of-range index is ignored without an error; otherwise the array shrinks by
            // one and later items shift down.
            if (iRemove >= Values.Length || iRemove < 0)
                return;
            PortConnectorValues[] pcvsNew = new PortConnectorValues[Values.Length - 1];
            int i;
            for (i = 0; i < iRemove; i++)
            {
                pcvsNew[i] = Values[i];
            }
            for (i = iRemove; i < pcvsNew.Length; i++)
            {
                pcvsNew[i] = Values[i + 1];
            }
            Values = pcvsNew;
        }
		#endregion additional Methods
		#region IDisposable Members
        public void Dispose()
        {
			// Sets every slot to null but keeps Values at its old length.
			for( int i = 0; i < Values.Length; i++ )
			{
				Values[i] = null;
            }
        }
        #endregion
    }
}
