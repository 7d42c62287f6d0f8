/*
 * A user control that exposes one Setting through a dependency property, so bindings can supply
 * and read it.
 */
namespace Ui
{
    using DevComponents.WPF.Controls;
    using DevComponents.WpfEditors;
    using LANRERO.Generator.Model.BusinessLogic;
    using LANRERO.Generator.Model.Classes;
    using System.Windows;
    using System.Windows.Controls;

    public sealed partial class SettingOptionControl : UserControl, IOptionControl
    {

        /// <summary>
        /// The default is a single Setting created at registration and shared by every control not
        /// given its own.
        /// </summary>
        public static readonly DependencyProperty SettingProperty = DependencyProperty.Register(StringDecoder.Resolve(-973175839), typeof(Setting), typeof(SettingOptionControl), new PropertyMetadata(new Setting()));
        public Setting Setting
        {
            get { return (Setting)GetValue(SettingProperty); }
            set { SetValue(SettingProperty, value); }
        }
        
        public SettingOptionControl()
        {
            this.InitializeComponent();
        }
    }
}
