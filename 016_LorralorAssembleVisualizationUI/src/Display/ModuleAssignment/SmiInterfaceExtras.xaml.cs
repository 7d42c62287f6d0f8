/*
 * Panel with extra actions for an SMI communication interface. It binds to itself and keeps the
 * interface and its parent window. The auto-address button asks the main window to send the SMI
 * auto-addressing only while the view model reports a connection.
 */
using Lorralor.Assemble.ViewModel.Visualization;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.Visualization.UI.View;
using Lorralor.Assemble.Administration.UI;
using Lorralor.Assemble.ViewModel.LicenceManagement;
using Lorralor.Assemble.ViewModel.Administration;
using Lorralor.Assemble.Visualization.Core;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Common;

using Lorralor.Assemble.Visualization.Core.Communication.SmiNew;

using Lorralor.Core.Logging;


namespace Lorralor.Assemble.Visualization.UI.Display.ModuleAssignment
{
    /// <summary>
    /// Interaction logic for SmiInterfaceExtras.xaml
    /// </summary>
    public partial class SmiInterfaceExtras : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Stored by the constructor and not read anywhere else in this class.
        /// </summary>
        Window _parentWindow;
        #region

        /// <summary>
        /// The SMI interface this panel belongs to, available to XAML bindings through DataContext
        /// = this.
        /// </summary>
        public CommunicationInterface Schnittstelle { get; set; }

        public SmiInterfaceExtras(CommunicationInterface schnittstelle, Window parentWindow)
        {
            this.Schnittstelle = schnittstelle;
            this.InitializeComponent();
            this.DataContext = this;
            _parentWindow = parentWindow;
        }

        #region INotifi...

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        #endregion

        #region Member... Event...

        /// <summary>
        /// Requires Application.Current.MainWindow to be a VisualizationView. When not connected, a
        /// click does nothing.
        /// </summary>
        private void buttonAutoAdress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (((VisualizationView)Application.Current.MainWindow).ConvertedViewModel.IsConnected)
                {
                    ((VisualizationView)Application.Current.MainWindow).SendChangesSmiAutoAddress();
                }
            }
            catch (Exception)
            {

            }
        }

        private void buttonReadAdress_Click(object sender, RoutedEventArgs e)
        {

        }


        #endregion
    }
}
