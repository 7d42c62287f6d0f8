/*
 * Bindable record of an assembly's name, version and size. Version and Size raise PropertyChanged
 * on every set, even when the value is unchanged. Name does not, so a bound view misses later
 * changes to it.
 */
using System;
using System.ComponentModel;

namespace Lorralor.Assemble.View.Connect
{
    public class KeyedAssembly : INotifyPropertyChanged
    {
        private long size;
        private string version;
        private string name;

        public KeyedAssembly()
        {
            
        }

        public string Name { get => name; set => name = value; }
        public string Version { get => version; set {version = value; OnPropertyChanged("Version"); } }
        public long Size { get => size; set { size = value; OnPropertyChanged("Size"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Does nothing when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
