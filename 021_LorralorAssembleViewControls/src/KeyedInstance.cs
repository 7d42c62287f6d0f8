/*
 * Holds a name paired with a Guid and implements INotifyPropertyChanged through a protected
 * OnPropertyChanged helper that derived classes can call.
 */
using System;
using System.ComponentModel;

namespace Lorralor.Assemble.View.Controls
{
    public class KeyedInstance : INotifyPropertyChanged
    {
        public KeyedInstance()
        {
        }

        private string _Name;

        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
            }
        }

        private Guid _Id;

        public Guid Id
        {
            get { return _Id; }
            set 
            {
                _Id = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name only when at least one handler is attached;
        /// with no subscribers nothing happens.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
