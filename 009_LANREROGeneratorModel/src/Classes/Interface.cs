/*
 * Describes one communication interface by its type and the settings it carries. The type enum
 * goes to XML as its integer value through TypeValue and is read back with Enum.Parse.
 */
using System;
using System.ComponentModel;

namespace LANRERO.Generator.Model.Classes
{
	[Serializable]
	public class Interface : INotifyPropertyChanged, ICloneable
	{
		[System.Xml.Serialization.XmlIgnore]
		public Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes Type;
		public Interface()
		{
		}
		[System.Xml.Serialization.XmlAttribute("Type")]
		public string TypeValue
		{
			get
			{
				return ((int)Type).ToString();
			}
			set
			{
				Type = (Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes)Enum.Parse(typeof(Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes), value);
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public string TypeString
		{
			get
			{
				// Looks up display text under the key CommIF_ plus the enum member name.
				return Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("CommIF_" + Type.ToString());
			}
		}

		public Setting[] Settings { get; set; }


		/// <summary>
		/// Each setting is cloned, so the copy's settings can be edited without touching the
		/// source's.
		/// </summary>
		public object Clone()
		{
			Interface c = new Interface();
			c.Type = Type;
			c.TypeValue = TypeValue;
			c.Settings = new Setting[Settings.Length];
			for (int i = 0; i < Settings.Length; i++)
			{
				c.Settings[i] = (Setting)Settings[i].Clone();
			}
			return c;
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
