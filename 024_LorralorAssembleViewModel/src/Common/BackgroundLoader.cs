/*
 * Observable loading state for data binding. Percentage and IsLoading raise PropertyChanged with
 * their own name on every assignment, even when the value stays the same.
 */
namespace Lorralor.Assemble.ViewModel.Common
{
    using System.ComponentModel;

    public class BackgroundLoader : IBackgroundLoader, INotifyPropertyChanged
    {
        int _Percertage;
        bool _IsLoading;

        public BackgroundLoader()
        {
            
        }

        #region Properties...

        public int Percentage
        {
            get { return _Percertage; }
            set 
            { 
                _Percertage = value;
                this.OnPropertyChanged("Percentage");
            }
        }

        public bool IsLoading
        {
            get { return _IsLoading; }
            set 
            { 
                _IsLoading = value;
                this.OnPropertyChanged("IsLoading");
            }
        }
        #endregion
        #region Event...

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods...

        /// <summary>
        /// Does nothing without subscribers. The method is virtual, so subclasses can add work to
        /// every notification.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
