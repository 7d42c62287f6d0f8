using System.ComponentModel;
using DevComponents.WPF.Controls;

namespace Lorralor.Assemble.View.Controls.Lists
{
    /// <summary>
    /// This class is to provide the value of the properties, bindable in our testdatagrid
    /// </summary>
    public class VirtualizingListDataProvider : INotifyPropertyChanged
    {
        private ListRowItemsProvider _rowProvider;

        /// <summary>
        /// Initialize our Collection with our ListRowItemsProvider
        /// </summary>
        /// <param name="rowProvider"> This class is used to envelop our itemsSource
        /// to virtualize the ItemSource</param>
        public VirtualizingListDataProvider(ListRowItemsProvider rowProvider)
        {
            // The row provider is kept so Refresh can raise its count notifications.
            this._rowProvider = rowProvider;
            //changes for mass data
            this._itemsSource = new VirtualizingCollection(
                (IItemsProvider)this._rowProvider, false, 100, 10000);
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
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged Members

        #region Data Fields

        /// <summary>
        /// Readonly and created once in the constructor, so a new data set needs a new instance of
        /// this class, as ListUsedOnVisu.Init does.
        /// </summary>
        private readonly VirtualizingCollection _itemsSource;

        /// <summary>
        /// virtualized itemsource
        /// </summary>
        public VirtualizingCollection ItemsSource
        {
            get
            {
                return this._itemsSource;
            }
        }

        #endregion Data Fields

        /// <summary>
        /// refresh virtualized source
        /// </summary>
        public void Refresh()
        {
            // This only forwards the HasItems and Count notifications; it does not rebuild the
            // collection.
            this._rowProvider.Refresh();
        }
    }
}
