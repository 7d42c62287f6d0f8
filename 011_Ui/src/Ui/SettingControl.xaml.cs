/*
 * A user control that exposes a Setting dependency property for XAML binding and implements
 * IOptionControl and INotifyPropertyChanged, with no logic beyond InitializeComponent.
 */
using LANRERO.Generator.Model.Classes;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.ViewModel.Common;

namespace Ui
{
	public sealed partial class SettingControl : UserControl, IOptionControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		
		public SettingControl()
		{
			InitializeComponent();
		}
		
        /// <summary>
        /// The metadata default is a single Setting instance, which WPF shares among all controls
        /// that never set their own value.
        /// </summary>
        public static readonly DependencyProperty SettingProperty = DependencyProperty.Register("Setting", typeof(LANRERO.Generator.Model.Classes.Setting), typeof(SettingControl), new PropertyMetadata(new LANRERO.Generator.Model.Classes.Setting()));
		public Setting Setting
		{
			get
			{
				return (Setting)GetValue(SettingProperty);
			}
			set
			{
				SetValue(SettingProperty, value);
			}
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
