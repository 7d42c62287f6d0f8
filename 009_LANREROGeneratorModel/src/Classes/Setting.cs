/*
 * Stores one configurable setting, identified by a Guid, with its value, numeric range and
 * formatting data, allowed values and an optional weekly time schedule. Type goes to XML as an
 * integer string through TypeValue, while InputType is written by member name through
 * InputTypeString, and both setters parse back with Enum.Parse. Only Value and Selected raise
 * PropertyChanged. Clone produces the copy that Function, Option and Interface use when they clone
 * their own settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LANRERO.Generator.Model.Classes
{
	[Serializable]
	public class Setting : ICloneable, INotifyPropertyChanged
	{
		private double _selected;
		[System.Xml.Serialization.XmlIgnore]
		public Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex Type;
		[System.Xml.Serialization.XmlIgnore]
		private string _value;


		public Setting()
		{

		}
		/// <summary>
		/// Function and Option clones use this ID as the key for reusing one cloned Setting, so
		/// entries with equal IDs become a single instance in a copy.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public Guid ID { get; set; }
		[System.Xml.Serialization.XmlAttribute]
		public string Name { get; set; }
		public List<SettingValue> Values { get; set; } = new List<SettingValue>();

		/// <summary>
		/// FBAddress, FBGuid and ConID carry no XmlAttribute, so XmlSerializer writes them as child
		/// elements.
		/// </summary>
		public ushort FBAddress { get; set; }
		public string FBGuid { get; set; }
		public byte ConID { get; set; }
		#region RunTimeProperties
		[System.Xml.Serialization.XmlAttribute("Type")]
		public string TypeValue
		{
			get
			{
				return ((int)this.Type).ToString();
			}
			set
			{
				Type = (Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex)Enum.Parse(typeof(Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex), value);
			}

		}
		/// <summary>
		/// Display text is looked up under InterfaceSetting_ plus the enum name. A value that is
		/// not a named member puts its number in the key.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public string TypeString
		{
			get
			{
				return Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("InterfaceSetting_" + Type.ToString());
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public InputTypes InputType { get; set; }
		/// <summary>
		/// Stored by name, unlike TypeValue, which is stored as a number. Enum.Parse here also
		/// accepts a numeric string.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("InputType")]
		public string InputTypeString
		{
			get
			{
				return InputType.ToString();
			}
			set
			{
				InputType = (InputTypes)Enum.Parse(typeof(InputTypes), value);
			}
		}
		/// <summary>
		/// Numeric current value kept separately from the string Value. MinValue and MaxValue are
		/// not applied by this setter.
		/// </summary>
		public double Selected
		{
			get { return _selected; }
			set
			{
				_selected = value;
				OnPropertyChanged("Selected");
			}
		}
		public int DecimalPlaces { get; set; }
		public double Increment { get; set; }
		public string DisplayFormat { get; set; }
		public string SelectedString { get; set; }
		public double MinValue { get; set; }
		public double MaxValue { get; set; }
		/// <summary>
		/// Written as the XML attribute Value. Assigning it raises PropertyChanged for Value only,
		/// not for Selected or SelectedString.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("Value")]
		public string Value
		{
			get { return _value; }
			set
			{
				_value = value;
				OnPropertyChanged("Value");
			}
		}
		#endregion
		public Lorralor.Assemble.View.Common.TimeRangeRss Times { get; set; }
		/// <summary>
		/// The Values list is new, but the SettingValue items in it are the same objects as in the
		/// source.
		/// </summary>
		public object Clone()
		{
			Setting s = new Setting();
			s.ID = this.ID;
			s.Name = this.Name;
			s.FBGuid = this.FBGuid;
			s.FBAddress = this.FBAddress;
			s.ConID = this.ConID;
			foreach (SettingValue value in this.Values)
			{
				s.Values.Add(value);
			}
			s.Type = this.Type;
			s.TypeValue = this.TypeValue;
			s.InputType = this.InputType;
			s.InputTypeString = this.InputTypeString;
			s.Selected = this.Selected;
			s.DecimalPlaces = this.DecimalPlaces;
			s.Increment = this.Increment;
			s.DisplayFormat = this.DisplayFormat;
			s.SelectedString = this.SelectedString;
			s.MinValue = this.MinValue;
			s.MaxValue = this.MaxValue;
			s.Value = this.Value;
			// A null schedule stays null in the copy. Otherwise, a new TimeRangeRss receives all
			// 28 time slots and their 28 active flags, four per weekday.
			if (this.Times != null)
			{
				s.Times = new Lorralor.Assemble.View.Common.TimeRangeRss();
				s.Times.Monday1 = this.Times.Monday1;
				s.Times.Monday2 = this.Times.Monday2;
				s.Times.Monday3 = this.Times.Monday3;
				s.Times.Monday4 = this.Times.Monday4;
				s.Times.IsActivMonday1 = this.Times.IsActivMonday1;
				s.Times.IsActivMonday2 = this.Times.IsActivMonday2;
				s.Times.IsActivMonday3 = this.Times.IsActivMonday3;
				s.Times.IsActivMonday4 = this.Times.IsActivMonday4;
				s.Times.Tuesday1 = this.Times.Tuesday1;
				s.Times.Tuesday2 = this.Times.Tuesday2;
				s.Times.Tuesday3 = this.Times.Tuesday3;
				s.Times.Tuesday4 = this.Times.Tuesday4;
				s.Times.IsActivTuesday1 = this.Times.IsActivTuesday1;
				s.Times.IsActivTuesday2 = this.Times.IsActivTuesday2;
				s.Times.IsActivTuesday3 = this.Times.IsActivTuesday3;
				s.Times.IsActivTuesday4 = this.Times.IsActivTuesday4;
				s.Times.Wednesday1 = this.Times.Wednesday1;
				s.Times.Wednesday2 = this.Times.Wednesday2;
				s.Times.Wednesday3 = this.Times.Wednesday3;
				s.Times.Wednesday4 = this.Times.Wednesday4;
				s.Times.IsActivWednesday1 = this.Times.IsActivWednesday1;
				s.Times.IsActivWednesday2 = this.Times.IsActivWednesday2;
				s.Times.IsActivWednesday3 = this.Times.IsActivWednesday3;
				s.Times.IsActivWednesday4 = this.Times.IsActivWednesday4;
				s.Times.Thursday1 = this.Times.Thursday1;
				s.Times.Thursday2 = this.Times.Thursday2;
				s.Times.Thursday3 = this.Times.Thursday3;
				s.Times.Thursday4 = this.Times.Thursday4;
				s.Times.IsActivThursday1 = this.Times.IsActivThursday1;
				s.Times.IsActivThursday2 = this.Times.IsActivThursday2;
				s.Times.IsActivThursday3 = this.Times.IsActivThursday3;
				s.Times.IsActivThursday4 = this.Times.IsActivThursday4;
				s.Times.Friday1 = this.Times.Friday1;
				s.Times.Friday2 = this.Times.Friday2;
				s.Times.Friday3 = this.Times.Friday3;
				s.Times.Friday4 = this.Times.Friday4;
				s.Times.IsActivFriday1 = this.Times.IsActivFriday1;
				s.Times.IsActivFriday2 = this.Times.IsActivFriday2;
				s.Times.IsActivFriday3 = this.Times.IsActivFriday3;
				s.Times.IsActivFriday4 = this.Times.IsActivFriday4;
				s.Times.Saturday1 = this.Times.Saturday1;
				s.Times.Saturday2 = this.Times.Saturday2;
				s.Times.Saturday3 = this.Times.Saturday3;
				s.Times.Saturday4 = this.Times.Saturday4;
				s.Times.IsActivSaturday1 = this.Times.IsActivSaturday1;
				s.Times.IsActivSaturday2 = this.Times.IsActivSaturday2;
				s.Times.IsActivSaturday3 = this.Times.IsActivSaturday3;
				s.Times.IsActivSaturday4 = this.Times.IsActivSaturday4;
				s.Times.Sunday1 = this.Times.Sunday1;
				s.Times.Sunday2 = this.Times.Sunday2;
				s.Times.Sunday3 = this.Times.Sunday3;
				s.Times.Sunday4 = this.Times.Sunday4;
				s.Times.IsActivSunday1 = this.Times.IsActivSunday1;
				s.Times.IsActivSunday2 = this.Times.IsActivSunday2;
				s.Times.IsActivSunday3 = this.Times.IsActivSunday3;
				s.Times.IsActivSunday4 = this.Times.IsActivSunday4;
			}
			return s;
		}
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
	}
}
