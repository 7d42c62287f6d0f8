using System;
using Lorralor.Assemble.Model.Communication.MBus;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions {
   /// <summary>
   /// Class <see cref="MBusPortConfig"/>
   /// </summary>
   /// <seealso cref="ISerializableList" />
   public class MBusPortConfig : ISerializableList {
      /// <summary>
      /// The items
      /// </summary>
      public MBusPortConfigItem[] Items = new MBusPortConfigItem[0];

      /// <summary>
      /// sets the serialize compatiblity.
      /// </summary>
      /// <param name="version">The version.</param>
      public void SetSerializeCompatiblity( SerializeVersion version ) {
         for ( int iCount = 0; iCount < Items.Length; iCount++ ) {
            MBusPortConfigItem mBusPortConfigItem = Items[iCount];
            // Items may be null, for example after deserialization or direct assignment to the
            // public field, so they are skipped rather than dereferenced.
            if ( mBusPortConfigItem == null ) {
               continue;
            }
            mBusPortConfigItem.SetSerializeCompatiblity( version );
         }
      }

      /// <summary>
      /// creates the specified i count.
      /// </summary>
      /// <param name="iCount">The i count.</param>
      public void Create( int iCount ) {
         // Replaces all existing items with defaults. Zero gives an empty array, and a negative
         // count throws OverflowException.
         Items = new MBusPortConfigItem[iCount];
         for ( int iCounter = 0; iCounter < Items.Length; iCounter++ ) {
            Items[iCounter] = new MBusPortConfigItem();
         }
      }

      /// <summary>
      /// Gets the items as an array.
      /// </summary>
      /// <value>The items.</value>
      public Array Array => this.Items;

      /// <summary>
      /// gets the c fields.
      /// </summary>
      /// <returns></returns>
      public CFields[] GetCFields() {
         // Each type has a fixed slot, so the result is always five long and keeps this order.
         // Slots with no matching item keep the default value of CFields. Several items with the
         // same type fill one slot.
         CFields[] arrCFields = new CFields[5];
         for ( int iCount = 0; iCount < Items.Length; iCount++ ) {
            MBusPortConfigItem mBusPortConfigItem = Items[iCount];
            if ( mBusPortConfigItem == null ) {
               continue;
            }
            // Values other than these five are ignored and leave no trace in the result.
            switch ( mBusPortConfigItem.CField ) {
            case CFields.CFMU:
               arrCFields[0] = CFields.CFMU;
               break;
            case CFields.CF4B:
               arrCFields[1] = CFields.CF4B;
               break;
            case CFields.CF5B:
               arrCFields[2] = CFields.CF5B;
               break;
            case CFields.CF6B:
               arrCFields[3] = CFields.CF6B;
               break;
            case CFields.CF7B:
               arrCFields[4] = CFields.CF7B;
               break;
            }
         }
         return arrCFields;
      }
   }
}
