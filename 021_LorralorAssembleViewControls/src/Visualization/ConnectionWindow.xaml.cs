/*
 * A dock window that lists source and sink Connection objects and reports the one double-clicked.
 * The constructor copies both lists into the window's observable collections and binds the window
 * to itself. HandleDoubleClick raises DisplayConnection with that Connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Lorralor.Assemble.ViewModel.Visualization;
using DevComponents.WpfDock;

namespace Lorralor.Assemble.View.Controls.Visualization
{   
    /// <summary>
    /// Interaction logic for ConnectionWindow.xaml
    /// </summary>
    public partial class ConnectionWindow : DockWindow
    {
        public event EventHandler DisplayConnection;

        /// <summary>
        /// Both lists must be non-null. Their items are copied, so later changes to the passed
        /// lists do not reach the window.
        /// </summary>
        public ConnectionWindow(List<Connection> sourceConnections, List<Connection> sinkConnections)
        {
            InitializeComponent();

            foreach (Connection connection in sourceConnections)
            {
                this.SourceConnections.Add(connection);
            }
            foreach (Connection connection in sinkConnections)
            {
                this.SinkConnections.Add(connection);
            }

            this.DataContext = this;
        }

        // the items will containing the avaliable line for the schema
        private ObservableCollection<Connection> sourceConnections = new ObservableCollection<Connection>();
        public ObservableCollection<Connection> SourceConnections
        {
            get
            {
                return this.sourceConnections;
            }
        }

        // all avaliable 
        private ObservableCollection<Connection> sinkConnections = new ObservableCollection<Connection>();
        public ObservableCollection<Connection> SinkConnections
        {
            get
            {
                return this.sinkConnections;
            }

        }

        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender must be a ListViewItem, or the cast throws. If its Content is not a
            // Connection, null is raised. The Connection itself is passed as the event sender, not
            // the window.
            Connection item = ((ListViewItem)sender).Content as Connection;
            if (DisplayConnection != null)
            {
                DisplayConnection(item, new EventArgs());
            }
        }

        private void HandleClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
