using DevComponents.WPF.Controls;
using System;
using System.Collections;
using System.ComponentModel;

using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Controls.Lists
{
    /// <summary>
    /// This class is uset to provide items with your own item Source path to virtualization.
    /// The backend is not used -> no databases.
    /// </summary>
    public class ListRowItemsProvider : IItemsProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Only Items is read from this provider, and it is read live, so counts and rows follow
        /// whatever the provider holds at the time of each call.
        /// </summary>
        private GroupingDataProvider dataProvider;

        /// <summary>
        /// envelop the itemsource to allow virtualization
        /// </summary>
        /// <param name="provider"></param>
        public ListRowItemsProvider(Lorralor.Assemble.ViewModel.Common.GroupingDataProvider provider)
        {
            dataProvider = provider;
        }

        /// <summary>
        /// re-trigger PropertyChanged
        /// </summary>
        public void Refresh()
        {
            // Listeners re-read HasItems and Count after these notifications; call this after the
            // provider's Items change so the virtualized view picks up the new size.
            OnPropertyChanged("HasItems");
            OnPropertyChanged("Count");
        }

        /// <summary>
        /// if no dataProvider is set, then "false" is returned
        /// </summary>
        public bool HasItems
        {
            get
            {
                if (this.dataProvider == null) return false;
                return this.dataProvider.Items.Count > 0;
            }
        }

        /// <summary>
        /// if no dataProvider is set, then "0" is returned
        /// </summary>
        public int Count
        {
            get
            {
                if (this.dataProvider == null) return 0;
                return this.dataProvider.Items.Count;
            }
        }

        /// <summary>
        /// You should provide the Item List
        /// </summary>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public IList GetRange(int start, int count)
        {
            // The array always has exactly count slots, even past the end of Items or with no
            // provider, so the caller gets the block length it asked for.
            object[] objDummy = new object[count];

            // With no provider the loop never runs and an array of nulls is returned.
            for (int i = 0; this.dataProvider != null && i < count; i++)
            {
                // Slots beyond the last item stay null instead of throwing, e.g. start 9950, count
                // 100 over 10000 items fills 50 slots and leaves 50 null.
                if (i + start >= this.dataProvider.Items.Count) break;
                objDummy[i] = this.dataProvider.Items[i + start];
            }
            return objDummy;
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// member from <see cref="INotifyPropertyChanged"/>
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Override to handle property name to be sent to our handler
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(string propertyName)
        {
            // A null check guards the case where no one has subscribed yet.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged Members
    }
}
