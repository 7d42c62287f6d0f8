/*
 * Supplies a VirtualizingCollection whose items are read on demand from the static list box
 * LoadConfigWindow.UISelectionListBox through the nested LoadConfigDataProvider. The outer class
 * creates one provider in its constructor and wraps it in ItemsSource. The collection gets Count
 * and pages of items from the provider, and Refresh forwards to it.
 */
using DevComponents.WPF.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Lorralor.Assemble.View.Controls
{
   /// <summary>
   /// http://www.codeproject.com/Articles/27593/A-WPF-Virtualizing-Databound-Listbox
   /// </summary>
   public partial class VirtualizingDataProvider : INotifyPropertyChanged
   {
      private sealed partial class LoadConfigDataProvider : IItemsProvider, INotifyPropertyChanged
      {
         /// <summary>
         /// HasItems and Count report false and 0 while the list box is not set, so the collection
         /// sees an empty source instead of failing.
         /// </summary>
         public bool HasItems
         {
            get
            {
               if (LoadConfigWindow.UISelectionListBox != null)
               {
                  return LoadConfigWindow.UISelectionListBox.Items.Count > 0;
               }
               return false;
            }
         }

         public int Count
         {
            get
            {
               if (LoadConfigWindow.UISelectionListBox != null)
               {
                  return LoadConfigWindow.UISelectionListBox.Items.Count;
               }

               return 0;
            }
         }

         /// <summary>
         /// Always returns an array of exactly count slots, and slots past the list box's end stay
         /// null. Example: with 5 items, index 3 and count 4, the array holds items 3 and 4,
         /// followed by two nulls. With no list box, every slot is null.
         /// </summary>
         public IList GetRange(int index, int count)
         {
            object[] arr = new object[count];

            if (LoadConfigWindow.UISelectionListBox != null)
            {
               for (int i = 0; i < count; i++)
               {
                  if (i + index >= LoadConfigWindow.UISelectionListBox.Items.Count)
                  {
                     // if we go past the end of the range, just ignore it
                     break;
                  }

                  // throw it into the array
                  arr[i] = LoadConfigWindow.UISelectionListBox.Items[i + index];
               }
            }
            return arr;
         }

         public event PropertyChangedEventHandler PropertyChanged;

      }

      /**
       * Private fields
       */
      private LoadConfigDataProvider provider;

      public event PropertyChangedEventHandler PropertyChanged;
      public VirtualizingCollection ItemsSource
      {
         get
         {
            return _ItemsSource;
         }
      }

      private readonly VirtualizingCollection _ItemsSource;

      /**
       * Constructor 
       */
      public VirtualizingDataProvider()
      {
         provider = new LoadConfigDataProvider();
         // The field is readonly, so the collection and its provider last as long as this object;
         // Refresh reloads through the provider without replacing them.
         _ItemsSource = new VirtualizingCollection(provider, false, 100, 10000);
      }

      /**
       * Private methods
       */
      private void OnPropertyChanged(string name)
      {
         var handler = PropertyChanged;

         if (handler != null)
         {
            handler(this, new PropertyChangedEventArgs(name));
         }
      }

      /**
       * Public methods
       */
      /// <summary>
      /// Call this method to completely refresh the provider and make it fetch at changed data
      /// </summary>
      public void Refresh()
      {
         provider.Refresh();
      }
   }


}
