/*
 * Holds one selectable function of an XML-serialized catalogue, together with its settings,
 * options, communication interfaces and an optional array of child functions, and raises
 * PropertyChanged so bound views refresh. Assigning SubFunctions hooks each child's
 * PropertyChanged into ChildChanged, so a change in a child's SelectedCount surfaces on the parent
 * as TotalCount. Clone copies one level and leaves the case and child data at defaults, while
 * CloneWithSubFunctions copies the whole tree. Each clone call builds one dictionary of cloned
 * settings keyed by setting ID and passes it to the Options, so an option that refers to a
 * function setting gets the same cloned instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
	[Serializable]
	public class Function : INotifyPropertyChanged, ICloneable
	{
		[XmlIgnore]
		private Guid _uid;
		private string _name;
		private string _prefix;
		private string _description;
		private string _extras;
		private string _note;
		private int _case;
		private Function[] _subFunctions;
		private int _selectedCount;



		public List<Setting> Settings { get; set; } = new List<Setting>();
		public ObservableCollection<Option> Options { get; set; } = new ObservableCollection<Option>();
		[XmlArray]
		public ObservableCollection<Interface> Interfaces { get; set; } = new ObservableCollection<Interface>();

		[XmlIgnore]
		private Lorralor.Assemble.ViewModel.Ports.AssignablePortCounts _inOut = new Lorralor.Assemble.ViewModel.Ports.AssignablePortCounts();
		private bool _visible = true;

		public Function()
		{
		}

		[XmlAttribute]
		public string ID { get; set; }
		[XmlIgnore]
		public Guid UID
		{
			get { return _uid; }
			set
			{
				_uid = value;
				OnPropertyChanged("UID");
			}
		}
		[XmlAttribute]
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				OnPropertyChanged("Name");
			}
		}
		[XmlAttribute]
		public string Prefix
		{
			get { return _prefix; }
			set
			{
				_prefix = value;
				OnPropertyChanged("Prefix");
			}
		}
		[XmlAttribute]
		public string Description
		{
			get { return _description; }
			set
			{
				_description = value;
				OnPropertyChanged("Description");
			}
		}
		[XmlAttribute]
		public string Extras
		{
			get { return _extras; }
			set
			{
				_extras = value;
				OnPropertyChanged("Extras");
			}
		}
		[XmlAttribute]
		public string Note
		{
			get { return _note; }
			set
			{
				_note = value;
				OnPropertyChanged("Note");
			}
		}
		[XmlAttribute]
		public string Image { get; set; }
		[XmlAttribute]
		public string FunctionsBlock { get; set; }
		[XmlAttribute]
		public int Case
		{
			get { return _case; }
			set
			{
				_case = value;
				OnPropertyChanged("Case");
			}
		}
		[XmlAttribute]
		public string Path { get; set; }
		[XmlAttribute]
		public bool Obsolete { get; set; }
		[XmlAttribute]
		public bool CoomingSoon { get; set; }
		[XmlAttribute]
		public int Left { get; set; }
		/// <summary>
		/// The setter attaches a new ChildChanged handler to every child in the assigned array and
		/// records it in childChangedHandlers, so any property change of a child reaches this
		/// parent.
		/// </summary>
		public Function[] SubFunctions
		{
			get
			{
				return _subFunctions;
			}
			set
			{
				_subFunctions = value;
				for (int i = 0; i < _subFunctions.Length; i++)
				{
					PropertyChangedEventHandler phi = new PropertyChangedEventHandler(ChildChanged);
					_subFunctions[i].PropertyChanged += phi;
					childChangedHandlers.Add(phi);
				}
			}
		}
		/// <summary>
		/// Also raises TotalCount, because a function without children reports its own
		/// SelectedCount as its total.
		/// </summary>
		[XmlAttribute]
		public int SelectedCount
		{
			get { return _selectedCount; }
			set
			{
				_selectedCount = value;
				OnPropertyChanged("SelectedCount");
				OnPropertyChanged("TotalCount");
			}
		}

		public List<Function> SelectedFunctions { get; set; }
		#region RuntimeProperties



		/// <summary>
		/// Also raises InOutList and TotalInOut, since both are computed from this object's Counts.
		/// </summary>
		[XmlIgnore]
		public Lorralor.Assemble.ViewModel.Ports.AssignablePortCounts InOut
		{
			get
			{
				return _inOut;
			}
			set
			{
				_inOut = value;
				OnPropertyChanged("InOut");
				OnPropertyChanged("InOutList");
				OnPropertyChanged("TotalInOut");
			}
		}
		[XmlIgnore]
		public Lorralor.Assemble.ViewModel.Connect.FunctionBlockRss FunctionBlockRss { get; set; }
		[XmlIgnore]
		public List<Peripherie> PeripherieList { get; set; }

		/// <summary>
		/// Builds a fresh list of the current port counts on every read, so a binding gets a
		/// snapshot.
		/// </summary>
		[XmlIgnore]
		public List<KeyValuePair<Lorralor.Assemble.Model.Ports.AssignablePortTypes, int>> InOutList
		{
			get
			{
				return _inOut.Counts.ToList();
			}
		}
		/// <summary>
		/// When SubFunctions is set, sums the children's SelectedCount, so children with 2, 0 and 3
		/// give 5. An empty array gives 0, and the function's own SelectedCount is used only when
		/// SubFunctions is null.
		/// </summary>
		[XmlIgnore]
		public int TotalCount
		{
			get
			{
				if (SubFunctions == null)
					return SelectedCount;

				return SubFunctions.Sum(f => f.SelectedCount);
			}
		}
		[XmlIgnore]
		public int TotalInOut
		{
			get
			{
				return _inOut.Counts.Sum(p => p.Value);
			}
		}
		/// <summary>
		/// A function counts as a category only when it has at least one child.
		/// </summary>
		[XmlIgnore]
		public bool IsCategory
		{
			get
			{
				return SubFunctions != null && SubFunctions.Length > 0;
			}
		}
		[XmlIgnore]
		public bool Visible
		{
			get { return _visible; }
			set
			{
				_visible = value;
				OnPropertyChanged("Visible");
			}
		}
		#endregion
		/// <summary>
		/// Copies a single level. Case is reset to 0; SubFunctions, SelectedCount and
		/// SelectedFunctions keep their defaults; InOut and FunctionBlockRss are shared by
		/// reference with the source.
		/// </summary>
		public object Clone()
		{
			Dictionary<Guid, Setting> clonedSettings = new Dictionary<Guid, Setting>();

			Function c = new Function();
			c.ID = this.ID;
			c.UID = this.UID;
			c.Name = this.Name;
			c.Prefix = this.Prefix;
			c.Description = this.Description;
			c.Extras = this.Extras;
			c.Note = this.Note;
			c.Image = this.Image;
			c.FunctionsBlock = this.FunctionsBlock;
			c.Case = 0;
			c.Path = this.Path;
			c.CoomingSoon = this.CoomingSoon;
			c.Obsolete = this.Obsolete;
			c.Left = this.Left;
			// A setting ID that appears twice in Settings is cloned once, so both entries in the
			// copy point to the same Setting.
			if (this.Settings != null)
				foreach (Setting setting in this.Settings)
				{
					if (!clonedSettings.ContainsKey(setting.ID))
						clonedSettings.Add(setting.ID, setting.Clone() as Setting);
					c.Settings.Add(clonedSettings[setting.ID]);
				}
			if (this.Options != null)
				foreach (Option option in this.Options)
				{
					// The option reads this dictionary during its Clone and sets it to null
					// afterwards, so it is assigned again right before each option's Clone.
					// Settings cloned above are reused by ID.
					option.ClonedSettings = clonedSettings;
					c.Options.Add(option.Clone() as Option);
				}
			if (this.Interfaces != null)
				foreach (Interface cn in this.Interfaces)
				{
					c.Interfaces.Add(cn.Clone() as Interface);
				}
			// A null InOut becomes an empty counts object so the copy's InOutList and TotalInOut
			// can read Counts.
			c.InOut = this.InOut == null ? new Lorralor.Assemble.ViewModel.Ports.AssignablePortCounts() : this.InOut;

			c.FunctionBlockRss = this.FunctionBlockRss;
			c.Visible = this.Visible;
			return c;
		}
		/// <summary>
		/// Recursive copy of this function and all its descendants. Unlike Clone, it keeps Case but
		/// leaves Description and Note unset, and it resets SelectedCount to 0 and
		/// SelectedFunctions to an empty list.
		/// </summary>
		public Function CloneWithSubFunctions()
		{
			Dictionary<Guid, Setting> clonedSettings = new Dictionary<Guid, Setting>();

			Function c = new Function();
			c.ID = this.ID;
			c.UID = this.UID;
			c.Name = this.Name;
			c.Prefix = this.Prefix;
			c.Extras = this.Extras;
			c.Image = this.Image;
			c.FunctionsBlock = this.FunctionsBlock;
			c.Case = this.Case;
			c.Path = this.Path;
			c.CoomingSoon = this.CoomingSoon;
			c.Obsolete = this.Obsolete;
			c.Left = this.Left;
			if (this.Settings != null)
				foreach (Setting setting in this.Settings)
				{
					if (!clonedSettings.ContainsKey(setting.ID))
						clonedSettings.Add(setting.ID, setting.Clone() as Setting);
					c.Settings.Add(clonedSettings[setting.ID]);
				}
			if (this.Options != null)
				foreach (Option option in this.Options)
				{
					option.ClonedSettings = clonedSettings;
					c.Options.Add(option.Clone() as Option);
				}
			if (this.Interfaces != null)
				foreach (Interface cn in this.Interfaces)
				{
					c.Interfaces.Add(cn.Clone() as Interface);
				}
			// Children are cloned depth-first, and assigning the array through SubFunctions wires
			// each cloned child to the cloned parent. Each level builds its own settings
			// dictionary, so settings are shared only within one function.
			if (this.SubFunctions != null && this.SubFunctions.Length > 0)
			{
				List<Function> subs = new List<Function>();
				for (int i = 0; i < this.SubFunctions.Length; i++)
				{
					subs.Add(this.SubFunctions[i].CloneWithSubFunctions());
				}
				c.SubFunctions = subs.ToArray();
			}
			c.SelectedCount = 0;
			c.SelectedFunctions = new List<Function>();

			c.InOut = this.InOut == null ? new Lorralor.Assemble.ViewModel.Ports.AssignablePortCounts() : this.InOut;
			c.FunctionBlockRss = this.FunctionBlockRss;
			c.Visible = this.Visible;
			return c;
		}
		[XmlIgnore]
		List<PropertyChangedEventHandler> childChangedHandlers = new List<PropertyChangedEventHandler>();

		/// <summary>
		/// Relays any property change of a current child as TotalCount on this function. Events
		/// from a function that is not in SubFunctions are ignored.
		/// </summary>
		public void ChildChanged(object sender, PropertyChangedEventArgs e)
		{
			Function function = sender as Function;
			if (SubFunctions.Contains(function))
				OnPropertyChanged("TotalCount");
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
