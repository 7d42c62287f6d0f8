using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LANRERO.Generator.Model.Classes
{
    /// <summary>
    /// A housing (case 0 is the main one) with the selected functions placed in it and the sum of
    /// their data points.
    /// </summary>
    public class Case : INotifyPropertyChanged
    {
        private int _sumInOut;

        public Case(int id)
        {
            Id = id;
        }
        public int Id { get; set; }
        public ObservableCollection<Function> Functions { get; } = new ObservableCollection<Function>();
        public int SumInOut
        {
            get { return _sumInOut; }
            set
            {
                _sumInOut = value;
                OnPropertyChanged("SumInOut");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
