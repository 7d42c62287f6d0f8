using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using LANRERO.Generator.Model.Classes;

[assembly: AssemblyVersion("5.2.0.0")]

namespace Ui
{
    public sealed class DecimalSettingEditor : UserControl, IOptionControl, IComponentConnector
    {
        internal DevComponents.WpfEditors.DoubleInput DecimalInput;
        public DecimalSettingEditor()
        {
            InitializeComponent();
        }

        public readonly static DependencyProperty SettingProperty = DependencyProperty.Register(StringDecoder.Resolve(-973175839), typeof(Setting), typeof(DecimalSettingEditor), new PropertyMetadata(new Setting(), new PropertyChangedCallback(OnSettingChanged)));

        public Setting Setting
        {
            get
            {
                return (Setting)GetValue(DecimalSettingEditor.SettingProperty);
            }

            set
            {
                SetValue(DecimalSettingEditor.SettingProperty, value);
            }
        }

        static void OnSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                Setting setting = e.NewValue as LANRERO.Generator.Model.Classes.Setting;
                switch (setting.DecimalPlaces)
                {
                    default:
                        return;
                    case 0:
                        setting.Increment = 1.0;
                        setting.DisplayFormat = StringDecoder.Resolve(-973175885);
                        return;
                    case 1:
                        setting.Increment = 0.1;
                        setting.DisplayFormat = StringDecoder.Resolve(-973175877);
                        return;
                    case 2:
                        setting.Increment = 0.01;
                        setting.DisplayFormat = StringDecoder.Resolve(-973175999);
                        return;
                    case 3:
                        setting.Increment = 0.001;
                        setting.DisplayFormat = StringDecoder.Resolve(-973175980);
                        return;
                    case 4:
                        setting.Increment = 0.0001;
                        setting.DisplayFormat = StringDecoder.Resolve(-973175976);
                        return;
                }
            }
        }

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringDecoder.Resolve(-973175955), System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target) {
            if ((connectionId == 1)) {
                this.DecimalInput = ((DevComponents.WpfEditors.DoubleInput)(target));
                return;
            }
            this._contentLoaded = true;
        }
    }
}
