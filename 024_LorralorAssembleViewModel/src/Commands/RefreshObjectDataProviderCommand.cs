/*
 * Command that makes a bound ObjectDataProvider run its query again. Provider is a dependency
 * property, so XAML can set it by binding.
 */
namespace Lorralor.Assemble.ViewModel.Commands
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;

    public class RefreshObjectDataProviderCommand : DependencyObject, ICommand
    {
        public static readonly DependencyProperty ProviderProperty =
            DependencyProperty.Register("Provider", typeof(ObjectDataProvider),
            typeof(RefreshObjectDataProviderCommand), new UIPropertyMetadata(null));

        private bool _canExecute = true;

        /// <summary>
        /// _canExecute is never changed and CanExecuteChanged is never raised, so the command is
        /// always enabled.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        public event EventHandler CanExecuteChanged;


        public ObjectDataProvider Provider
        {
            get { return (ObjectDataProvider)GetValue(ProviderProperty); }
            set { SetValue(ProviderProperty, value); }
        }

        public void Execute(object parameter)
        {
            // Without a provider, Execute does nothing.
            if (Provider != null)
            {
                Provider.Refresh();
            }
        }
    }
}
