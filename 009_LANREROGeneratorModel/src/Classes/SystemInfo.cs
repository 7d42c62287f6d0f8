using System;
using System.Xml.Serialization;
using Lorralor.Assemble.Licensing.Server;

namespace LANRERO.Generator.Model.Classes
{
    /// <summary>
    /// Represents information about a system including address, project details, and various configuration options.
    /// </summary>
    [Serializable]
    public class SystemInfo : System.ComponentModel.INotifyPropertyChanged, System.ICloneable
    {

        /// <summary>
        /// Gets or sets the address associated with the system.
        /// </summary>
        [XmlElement]
        public Address Address { get; set; } = new Address();

        /// <summary>
        /// Gets or sets the project ID.
        /// </summary>
        [XmlAttribute]
        public string ProjectID { get; set; }

        /// <summary>
        /// Gets or sets the selected system type.
        /// </summary>
        [XmlIgnore]
        private SystemType _selectedSystemType = new SystemType(0);
        [XmlElement]
        public SystemType SelectedSystemType { get => _selectedSystemType; set { _selectedSystemType = value; OnPropertyChanged("SelectedSystemType"); } }

        /// <summary>
        /// Gets or sets the prices.
        /// </summary>
        [XmlIgnore]
        private GeneralPrices _prices = new GeneralPrices();
        /// <summary>
        /// Prices are not written to XML, so after loading they stay a fresh GeneralPrices until
        /// set.
        /// </summary>
        [XmlIgnore]
        public GeneralPrices Prices { get => _prices; set { _prices = value; OnPropertyChanged("Prices"); } }

        /// <summary>
        /// Gets or sets the selected producer.
        /// </summary>
        [XmlIgnore]
        private string _selectedProducer = null;
        /// <summary>
        /// Not written to XML; after loading, SelectedProducer stays null until set.
        /// </summary>
        [XmlIgnore]
        public string SelectedProducer { get => _selectedProducer; set { _selectedProducer = value; OnPropertyChanged("SelectedProducer"); } }

        /// <summary>
        /// Gets or sets the wishes.
        /// </summary>
        [XmlIgnore]
        private string _wishes = null;
        [XmlAttribute]
        public string Wishes { get => _wishes; set { _wishes = value; OnPropertyChanged("Wishes"); } }
        /// <summary>
        /// Gets or sets the internal order number.
        /// </summary>
        [XmlAttribute]
        public string InternalOrderNumber { get; set; }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        private string _note = null;
        [XmlAttribute]
        public string Note { get => _note; set { _note = value; OnPropertyChanged("Note"); } }

        /// <summary>
        /// Gets or sets whether the schema is included.
        /// </summary>
        [XmlIgnore]
        private bool _withSchema = false;
        /// <summary>
        /// Changing WithSchema also raises a change for Wishes, so anything bound to Wishes is
        /// refreshed along with the flag.
        /// </summary>
        [XmlAttribute]
        public bool WithSchema { get => _withSchema; set { _withSchema = value; OnPropertyChanged("WithSchema"); OnPropertyChanged("Wishes"); } }

        /// <summary>
        /// Gets or sets whether CD is included.
        /// </summary>
        [XmlIgnore]
        private bool _withCD = false;
        [XmlAttribute]
        public bool WithCD { get => _withCD; set { _withCD = value; OnPropertyChanged("WithCD"); } }

        /// <summary>
        /// Gets or sets whether case is included.
        /// </summary>
        [XmlIgnore]
        private bool _withCase = true;
        [XmlAttribute]
        public bool WithCase { get => _withCase; set { _withCase = value; OnPropertyChanged("WithCase"); } }

        /// <summary>
        /// Gets or sets whether power is included.
        /// </summary>
        [XmlIgnore]
        private bool _withPower = true;
        /// <summary>
        /// WithPower and WithBus are not written to XML, so a loaded object keeps their defaults:
        /// true and false.
        /// </summary>
        [XmlIgnore]
        public bool WithPower { get => _withPower; set { _withPower = value; OnPropertyChanged("WithPower"); } }


        /// <summary>
        /// Gets or sets whether WithBus is included.
        /// </summary>
        [XmlIgnore]
        private bool _withBus = false;
        [XmlIgnore]
        public bool WithBus { get => _withBus; set { _withBus = value; OnPropertyChanged("WithBus"); } }

        /// <summary>
        /// Gets or sets whether the display should be included.
        /// </summary>
        [XmlIgnore]
        private bool _withDisplay;
        [XmlAttribute]
        public bool WithDisplay { get => _withDisplay; set { _withDisplay = value; OnPropertyChanged("WithDisplay"); } }

        /// <summary>
        /// Returns a new SystemInfo with no PropertyChanged subscribers; listeners must subscribe
        /// to the copy themselves.
        /// </summary>
        public object Clone()
        {
            // Address, SelectedSystemType and Prices are copied through their own Clone, so they
            // must not be null here or this throws NullReferenceException. Strings are shared,
            // which is harmless because they are immutable.
            return new SystemInfo()
            {
                ProjectID = ProjectID,
                Address = (Address)Address.Clone(),
                InternalOrderNumber = InternalOrderNumber,
                SelectedSystemType = (SystemType)SelectedSystemType.Clone(),
                Prices = (GeneralPrices)Prices.Clone(),
                SelectedProducer = SelectedProducer,
                Wishes = Wishes,
                Note = Note,
                WithSchema = WithSchema,
                WithCD = WithCD,
                WithCase = WithCase,
                WithPower = WithPower,
                WithBus = WithBus,
                WithDisplay = WithDisplay
            };
        }

        /// <summary>
        /// Keeps the subscriber list out of binary serialization, so bound listeners are not
        /// serialized with the data.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // No subscribers means no event is raised. Setters raise it even when the new value
            // equals the old one.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
