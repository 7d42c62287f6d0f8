/*
 * Models an option that may hold child option values, one of which is chosen by SelectedValue.
 * When the chosen ID matches no child, both the setter and the Description getter fall back to the
 * child with the lowest ID. Clone copies the tree and reuses settings through a ClonedSettings
 * dictionary that the caller assigns before each call. ToAssembleOption converts the tree into the
 * assemble view-model option.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LANRERO.Generator.Model.Classes
{
	[Serializable]
	public class Option : ICloneable, INotifyPropertyChanged
	{
		[System.Xml.Serialization.XmlIgnore]
		private uint _selectedValue;
		public Option()
		{

		}
		[System.Xml.Serialization.XmlAttribute]
		public uint ID { get; set; }
		[System.Xml.Serialization.XmlAttribute]
		public string Name { get; set; }
		[System.Xml.Serialization.XmlIgnore]
		private string _description = string.Empty;
		/// <summary>
		/// When there are children, returns the selected child's description, so the stored text is
		/// used only for an option without children.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string Description
		{
			get
			{
				if (OptionValues.Count > 0)
				{
					if (OptionValues.Where(f => f.ID == _selectedValue).Count() == 0)
					{
						return OptionValues.Where(r => r.ID == OptionValues.Min<Option, uint>(o => o.ID)).First().Description;
					}
					return OptionValues.First(r => r.ID == _selectedValue).Description;
				}
				return _description;
			}

			set
			{
				_description = value;
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public bool IsOptionGroup
		{
			get
			{
				return OptionValues.Count > 1;
			}
		}
		/// <summary>
		/// If there are children and none has the given ID, the lowest child ID is stored instead:
		/// with children 2, 5 and 7, setting 4 stores 2. While OptionValues is empty, the value is
		/// stored unchanged.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public uint SelectedValue
		{
			get { return _selectedValue; }
			set
			{
				_selectedValue = value;
				if (OptionValues.Count > 0 && OptionValues.Where(f => f.ID == _selectedValue).Count() == 0)
				{
					_selectedValue = OptionValues.Where(r => r.ID == OptionValues.Min<Option, uint>(o => o.ID)).First().ID;
				}
				OnPropertyChanged("Description");
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public string SelectedName
		{
			get
			{
				if (OptionValues.Count > 0 && OptionValues.Where(f => f.ID == _selectedValue).Count() > 0)
				{
					return OptionValues.First(r => r.ID == _selectedValue).Name;
				}
				return string.Empty;
			}
		}

		[System.Xml.Serialization.XmlAttribute]
		public bool IsSelected { get; set; }
		public List<Option> OptionValues { get; set; } = new List<Option>();
		public List<Setting> Settings { get; set; } = new List<Setting>();
		/// <summary>
		/// ClonedSettings must be assigned before calling Clone when Settings is non-empty. The
		/// same dictionary is handed to each child, and this instance's reference is set to null at
		/// the end.
		/// </summary>
		public object Clone()
		{
			Option o = new Option();
			o.ID = this.ID;
			o.Name = this.Name;
			o.Description = this.Description;
			if (this.OptionValues.Count > 0)
			{
				o.OptionValues = new List<Option>();
				foreach (Option option in this.OptionValues)
				{
					option.ClonedSettings = this.ClonedSettings;
					o.OptionValues.Add(option.Clone() as Option);
				}
			}
			// Assigned after the children are copied so that the lowest-ID fallback checks the
			// cloned children.
			o.SelectedValue = this.SelectedValue;
			o.IsSelected = this.IsSelected;
			if (this.Settings.Count > 0)
			{
				o.Settings = new List<Setting>();
				foreach (Setting s in this.Settings)
				{
					if (!this.ClonedSettings.ContainsKey(s.ID))
						this.ClonedSettings.Add(s.ID, s.Clone() as Setting);
					o.Settings.Add(this.ClonedSettings[s.ID]);
				}
			}
			this.ClonedSettings = null;
			return o;
		}
		[System.Xml.Serialization.XmlIgnore]
		public Dictionary<Guid, Setting> ClonedSettings;

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		/// <summary>
		/// ID and SelectedValue are narrowed to byte, so they are expected to fit in 0 to 255.
		/// Children are converted recursively.
		/// </summary>
		public Lorralor.Assemble.ViewModel.Connect.Option ToAssembleOption()
		{
			Lorralor.Assemble.ViewModel.Connect.Option option = new Lorralor.Assemble.ViewModel.Connect.Option();
			option.Description = this.Description;
			option.Id = (byte)this.ID;
			option.IsSelected = this.IsSelected;
			option.Name = this.Name;
			option.SelectedValue = (byte)this.SelectedValue;
			option.SelectedName = this.SelectedName;
			foreach (Option child in OptionValues)
			{
				option.OptionValues.Add(child.ToAssembleOption());
			}

			return option;
		}
	}
}
