/*
 * Hosts the view for one RssConnection. The constructor keeps the connection and reads the source
 * and sink ports from the designer items at its two ends. The Loaded handler later puts an editor
 * for the source connector's value into controlPanel. The editor is chosen by the source
 * connector's value type: Bool and Range each get their own child control, and any other type
 * leaves the panel empty.
 */
#region

using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Core.Designer;

#endregion

namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    /// <summary>
    /// Interaction logic for ConnectionControl.xaml
    /// </summary>
    public partial class ConnectionControl : UserControl
    {
        private PortBase _sourcePort;
        private PortBase _sinkPort;
        private RssConnection _parentConnection;

        public ConnectionControl(RssConnection parentConnection)
        {
            // InitializeComponent runs first so that controlPanel exists before the Loaded handler
            // adds to it.
            InitializeComponent();
            ParentConnection = parentConnection;
            // Source, Sink and each of their ParentDesignerItem values must be non-null here, or
            // construction throws a NullReferenceException.
            SourcePort = ParentConnection.Source.ParentDesignerItem.Port;
            SinkPort = ParentConnection.Sink.ParentDesignerItem.Port;
        }

        public PortBase SourcePort
        {
            get => _sourcePort;
            set => _sourcePort = value;
        }

        public PortBase SinkPort
        {
            get => _sinkPort;
            set => _sinkPort = value;
        }

        public RssConnection ParentConnection
        {
            get => _parentConnection;
            set => _parentConnection = value;
        }

        private void ConnectionControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            switch (ParentConnection.Source.PortConnector.ValueType)
            {
                case PortConnectorValueTypes.Bool:
                    var boolControl=new ConnectionSourceBoolControl(ParentConnection);
                    controlPanel.Children.Add(boolControl);
                    break;
                case PortConnectorValueTypes.Range:
                    var sourceRangeNumberControl=new ConnectionSourceRangeNumberControl(ParentConnection);
                    controlPanel.Children.Add(sourceRangeNumberControl);
                    break;
                default:
                    break;
            }
        }
    }
}
