/*
 * A dialog that lists the connectors of one port in a single-level tree and lets the user pick one
 * or more of them. The constructor first decides the preselection: it copies the given connectors,
 * or, when none are given, takes every eligible connector of the port, falling back to
 * port.Current. Only then is the XAML built, in InitializeData. Building the tree picks the node
 * to select, and when the tree control loads, that node's ancestors are expanded. OK or a
 * double-click replaces SelectedConnectors with the tags of the selected tree nodes. CanContinue
 * follows whether anything is selected and raises a change notification itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DevComponents.WPF.Controls;
using DevComponents.WpfRibbon;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// ConnectorMultiSelectionWindow
    /// </summary>
    public partial class ConnectorMultiSelectionWindow : AdvWindow, INotifyPropertyChanged
    {
        #region Fields

        List<PortConnector> selectedConnectors;
        PortBase currentPort;
        bool canContinue;
        bool numericOnly;
        /// <summary>
        /// The node that will be shown selected. It is set while the tree is built and is also
        /// updated by childNode_Selected.
        /// </summary>
        AdvTreeNode selectedNode;

        #endregion

        #region Constructors
        /// <summary>
        /// The selectedConnectors argument must not be null, since its Count is read. Its items are
        /// copied into a new list, so later Clear calls never touch the caller's list.
        /// </summary>
        public ConnectorMultiSelectionWindow(PortBase port, List<PortConnector> selectedConnectors, bool numericOnly = false)
        {
            this.NumericOnly = numericOnly;
            this.CurrentPort = port;
            this.SelectedConnectors = new List<PortConnector>();
           
            if (selectedConnectors.Count > 0)
            {
                foreach (PortConnector con in selectedConnectors)
                {
                    this.SelectedConnectors.Add(con);   
                }
            }
            else
            {
                foreach (PortConnector con in GetNodeConnectors(port))
                {
                    // GetNodeConnectors already applies this numeric filter, so the check here
                    // repeats the same rule.
                    if ((!NumericOnly) || (con.ValueType == PortConnectorValueTypes.Numeric || con.ValueType == PortConnectorValueTypes.NumericAnalog))
                    {
                        this.SelectedConnectors.Add(con);
                    }
                }

                if (this.SelectedConnectors.Count == 0)
                {
                    // Applied only when no eligible connector exists, for example when NumericOnly
                    // is set and the port has no Numeric or NumericAnalog connectors.
                    this.SelectedConnectors.Add(port.Current);
                } 
            }

            InitializeData(); 
        }

        #endregion

        #region Properties

        public List<PortConnector> SelectedConnectors
        {
            get { return this.selectedConnectors; }
            set { this.selectedConnectors = value; }
        }

        public PortBase CurrentPort
        {
            get
            {
                return this.currentPort;
            }

            set
            {
                this.currentPort = value;
            }
        }

        public bool CanContinue
        {
            get
            {
                return this.canContinue;
            }

            set
            {
                this.canContinue = value;
            }
        }

        public bool NumericOnly
        {
            get
            {
                return this.numericOnly;
            }

            set
            {
                this.numericOnly = value;
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// The properties are already set when this runs, so BuildPortControlsRoot can read
        /// NumericOnly and SelectedConnectors while creating the nodes.
        /// </summary>
        private void InitializeData()
        {
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;
            this.InitializeComponent();
            Globals.AddResource(this.Resources, "BaseStyle");
            Globals.AddResource(this.Resources, "GlobalPropertyGridStyle");
            this.DataContext = this;
            // The Loaded handler is attached before the tree is built, so it runs once the control
            // is shown and selectedNode has been chosen.
            this.BottomControl.Loaded += new RoutedEventHandler(InitController_Loaded);
            this.RebuildTree();
            this.UpdateBinding();
        }

        /// <summary>
        /// When NumericOnly is false, every connector of the port is returned in ConnectorList
        /// order; otherwise only Numeric and NumericAnalog connectors are returned.
        /// </summary>
        private List<PortConnector> GetNodeConnectors(PortBase port)
        {
            return port.PortMfc.ConnectorList.Values.Where(x => (!NumericOnly) || (x.Connector.ValueType == PortConnectorValueTypes.NumericAnalog || x.Connector.ValueType == PortConnectorValueTypes.Numeric))
   .Select(x => x.Connector).ToList();
        }

        /// <summary>
        /// Ancestors are collected from the nearest up to the top and then expanded from the top
        /// down. If selectedNode is null, the exception is caught and nothing is expanded.
        /// </summary>
        private void InitController_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AdvTreeNode parent = this.selectedNode.Parent as AdvTreeNode;
                List<AdvTreeNode> parents = new List<AdvTreeNode>();
                
                while (parent != null)
                {
                    parents.Insert(0, parent);
                    parent = parent.Parent as AdvTreeNode;
                }

                foreach (AdvTreeNode p in parents)
                {
                    p.IsExpanded = true; 
                }
            }
            catch (Exception)
            { 
            }
        }
 

        #endregion

        #region Event Handling

        public event PropertyChangedEventHandler PropertyChanged;

        // NOTE: Used to notify UI for changes
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                 this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// With nothing selected the click does nothing and the dialog stays open. Every selected
        /// node is assumed to carry a PortConnector in its Tag; the root cannot be selected, so
        /// only connector nodes qualify.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (this.BottomControl.SelectedItems.Count < 1)
            {
                return;
            }

            this.SelectedConnectors.Clear();

            foreach (AdvTreeNode myNode in this.BottomControl.SelectedItems.OfType<AdvTreeNode>())
            {
                PortConnector pc = (PortConnector)myNode.Tag;
                this.SelectedConnectors.Add(pc);
            }
            
            this.DialogResult = true;
            this.Close();            
        }

        /// <summary>
        /// Uses the same path as OK: the current tree selection, not only the double-clicked node,
        /// becomes the result.
        /// </summary>
        private void myNode_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.BottomControl.SelectedItems.Count < 1)
            {
                return;
            }
            this.SelectedConnectors.Clear();

            foreach (AdvTreeNode myNode in this.BottomControl.SelectedItems.OfType<AdvTreeNode>())
            {
                PortConnector pc = (PortConnector)myNode.Tag;
                this.SelectedConnectors.Add(pc);
            }

            this.DialogResult = true;
            this.Close();

        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close(); 
        }

        private void BottomControl_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdateBinding();
        } 

        #endregion

        #region Tree

        #region Controls

        private void RebuildTree()
        {
            BuildTreeView();
        } 

        /// <summary>
        /// The filterText argument is passed through, but BuildPortControlsRoot does not read it.
        /// </summary>
        private void BuildTreeView(string filterText = "")
        {
            this.BottomControl.Items.Clear();
            AdvTreeNode root = BuildPortControlsRoot(CurrentPort, filterText);

            if (root != null)
            {
                root.IsExpanded = true;
                this.BottomControl.ShowRootLines = true;
                this.BottomControl.Items.Add(root);

                //Selecting selected node
                this.BottomControl.SelectedItem = selectedNode;
                // The node is selected both as the single item and in the multi-selection, so
                // SelectedItems.Count is at least 1 and UpdateBinding sets CanContinue to true.
                this.BottomControl.SelectedItems.Add(this.selectedNode);
                this.selectedNode.IsSelected = true;
            }
        }

        /// <summary>
        /// The root is tagged with the port and cannot be selected. The children are the connectors
        /// that pass the filters, in ConnectorList order. Null entries are skipped. An exception
        /// while reading connectors is logged, and the nodes added so far are kept.
        /// </summary>
        private AdvTreeNode BuildPortControlsRoot(PortBase port, string filter)
        {
             

            AdvTreeNode myNode = new AdvTreeNode();
            myNode.FontWeight = System.Windows.FontWeights.Normal;
            myNode.Header = port.DisplayCustomPortNameFB;
            myNode.IsSelectable = false;
            myNode.Tag = port;

        
            try
            {
                AdvTreeNode childNode;
                foreach (PortConnectorEntry connLut in port.PortMfc.ConnectorList.Values)
                {
                    if (connLut != null)
                    {
                        // On a diagnostics panel, connector IDs of 11 and of 32 or above get no
                        // node; for example, IDs 10 and 31 appear, while 11 and 40 do not.
                        if (port.PortMfc.PortType == Model.Ports.PortTypes.DiagPanel && (connLut.Connector.ConID == 11 || (connLut.Connector.ConID >= 32)))
                        {
                            //Do nothing
                        }
                        else
                        {
                            if ((!NumericOnly) || (connLut.Connector.ValueType == PortConnectorValueTypes.NumericAnalog || connLut.Connector.ValueType == PortConnectorValueTypes.Numeric))
                            {
                                childNode = new AdvTreeNode();

                                childNode.Header = port.GetConnectorLabel(connLut.Connector.ConID);
                                childNode.Tag = connLut.Connector;

                                childNode.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(myNode_MouseDoubleClick);
                                childNode.Selected += new RoutedEventHandler(childNode_Selected);

                                myNode.Items.Add(childNode);
                                // The first added child becomes the default selection, and any
                                // later child whose connector is in SelectedConnectors overrides
                                // it, so when several match, the last one in list order wins.
                                if (this.selectedNode == null)
                                {
                                    this.selectedNode = childNode;
                                }

                                if (SelectedConnectors.Contains(connLut.Connector))
                                {
                                    this.selectedNode = childNode;
                                }

                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            { 
            //just in case there are existing rings that have issues
                Log.Error("ring were problem just keep calising tree", ex);}

            return myNode;
        }

        

        /// <summary>
        /// Only nodes that carry a PortConnector in their Tag update selectedNode and CanContinue.
        /// </summary>
        private void childNode_Selected(object sender, RoutedEventArgs e)
        {
            if (sender is AdvTreeNode)
            {
                 if ((sender as AdvTreeNode).Tag is PortConnector)
                 {
                     this.selectedNode = (sender as AdvTreeNode);
                     UpdateBinding();
                 }
            }
        }

        /// <summary>
        /// The CanContinue setter does not notify, so the change is raised here for bindings to
        /// refresh.
        /// </summary>
        private void UpdateBinding()
        {
            if (this.BottomControl.SelectedItems.Count > 0)
            {
                this.CanContinue = true;
            }
            else
            {
                this.CanContinue = false;
            }

            this.OnPropertyChanged("CanContinue");
        }

        private void ExpandNodes_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #endregion

    }


}
