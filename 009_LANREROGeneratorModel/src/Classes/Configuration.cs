using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
    /// <summary>
    /// One plant configuration: the function catalogue, the functions selected from it, their
    /// housings, the costs, the addresses and the order attachments. Written to XML by
    /// XmlSerializer; the selections are written inside the catalogue (ConfigurationBL.SaveConfig).
    /// </summary>
    [Serializable]
    public class Configuration : ICloneable
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public DateTime Changed { get; set; }
        public Function[] Functions { get; set; } = new Function[0];
        /// <summary>
        /// Copies of catalogue functions with IDs "catalogue ID_n", in the order they were added.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<Function> SelectedFunctions { get; set; } = new ObservableCollection<Function>();
        /// <summary>
        /// Rebuilt from the selected functions' Case; case 0 is the main housing.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<Case> CasesFunction { get; set; } = new ObservableCollection<Case>() { new Case(0) };
        public Costs Costs { get; set; } = new Costs();
        public SystemInfo SystemInfo { get; set; } = new SystemInfo();
        public Address Address { get; set; } = new Address();
        public Address DeliveryAddress { get; set; } = new Address();
        public AddressType SelectedAdress { get; set; } = new AddressType();
        public ObservableCollection<Attachment> Attachments { get; set; } = new ObservableCollection<Attachment>();

        /// <summary>
        /// A visualization schema is drawn from the plant schema, so ordering one needs that file
        /// attached.
        /// </summary>
        [XmlIgnore]
        public bool HasSchemaFileIfNeeded
        {
            get { return !SystemInfo.WithSchema || Attachments.Any(a => a.AttachmentType == AttachmentType.Schema.ToString()); }
        }
        [XmlIgnore]
        public bool HasWishes
        {
            get { return !string.IsNullOrWhiteSpace(SystemInfo.Wishes); }
        }
        [XmlIgnore]
        public bool HasMoreThan45DataPointsPerCase
        {
            get { return CasesFunction.Any(c => c.SumInOut > 45); }
        }

        /// <summary>
        /// Shows the catalogue functions whose name holds the text (any case), the categories
        /// leading to them and all functions under a matching category; an empty text shows all.
        /// </summary>
        public void FilterAvailableFunctions(string filter)
        {
            foreach (Function function in Functions)
            {
                Filter(function, filter);
            }
        }
        private static bool Filter(Function function, string filter)
        {
            bool match = string.IsNullOrEmpty(filter) || (function.Name ?? string.Empty).IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
            bool visible = match;
            if (function.SubFunctions != null)
            {
                foreach (Function subFunction in function.SubFunctions)
                {
                    visible |= Filter(subFunction, match ? null : filter);
                }
            }
            function.Visible = visible;
            return visible;
        }

        /// <summary>
        /// The catalogue is copied with its sub-functions and without selections, so changes to
        /// the copy (SaveConfig thins it out) leave this configuration as it is.
        /// </summary>
        public object Clone()
        {
            return new Configuration()
            {
                Name = Name,
                Changed = Changed,
                Functions = Functions?.Select(f => f.CloneWithSubFunctions()).ToArray(),
                Costs = Costs,
                SystemInfo = (SystemInfo)SystemInfo.Clone(),
                Address = (Address)Address.Clone(),
                DeliveryAddress = (Address)DeliveryAddress.Clone(),
                SelectedAdress = (AddressType)SelectedAdress.Clone(),
                Attachments = new ObservableCollection<Attachment>(Attachments)
            };
        }
    }
}
