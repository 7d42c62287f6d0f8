/*
 * Hosts the visual designer. The constructor creates a VisualDesignerViewModel, passes it together
 * with the property panel, function block tree, property grid and view list to the static
 * DesignerGlobals, and swaps the shown designer panel whenever DesignerGlobals reports a panel
 * change. Which properties appear in the property grid depends on the schema version: chained
 * enable and disable methods, each calling its neighbouring version first, overwrite
 * BrowsableAttribute instances through reflection. The view list handlers sort, delete, open and
 * rescale views; rescaling divides item sizes, positions and text sizes by the ratio of old to new
 * resolution.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.View.VisualDesigner.Designer;
using Lorralor.Assemble.View.VisualDesigner.ViewModel;
using Lorralor.Assemble.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.UndoRedo;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Core.Logging;
using Lorralor.Core.PropertyGrid;
using System.Windows.Controls.Primitives;
using Grafics = Lorralor.Assemble.View.Visualization.Grafics;


namespace Lorralor.Assemble.View.VisualDesigner.View
{
    public partial class VisualDesignerView : UserControl, IView, ILogView
    {
        /// <summary>
        /// Static, so every instance of this view shares these two hint controls, and each
        /// construction replaces them with new ones.
        /// </summary>
        internal static InfoControl GridInfo;
        internal static InfoControl StatusInfo;

        /// <summary>
        /// One-shot debounce timer for the toolbox search box. It is created on the first keystroke
        /// and rearmed on each later one.
        /// </summary>
        private Timer updateTimer;
        /// <summary>
        /// Set by a mouse press on the property window and cleared by a press on one of the other
        /// panes. The multi-selection header and the ChangeAll flag therefore change only on the
        /// first such press, not on every click.
        /// </summary>
        private bool isSelected;
        /// <summary>
        /// Backing store for ViewModel. ConvertedViewModel casts it, so it must hold a
        /// VisualDesignerViewModel.
        /// </summary>
        private ViewModelBase viewModel;
        /// <summary>
        /// Header and direction of the last sort. A repeated click on the same column uses them to
        /// flip between ascending and descending.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked;
        private ListSortDirection _lastDirection;

        /// <summary>
        /// Construction runs in a fixed order: resource dictionaries first, then the view model,
        /// then DesignerGlobals.Initialize, which reads the current panel and the panel list from
        /// that view model, and only then ConvertedViewModel.Initialize. Creating the view model
        /// later would pass DesignerGlobals a null reference through ConvertedViewModel.
        /// </summary>
        public VisualDesignerView(Lorralor.Assemble.ViewModel.IImport loader, Lorralor.Assemble.ViewModel.IExport saver)
        {
            InitializeComponent();    

            // The same list of shared dictionaries is added to the view and then separately to
            // every dock window's own resource dictionary.
            AddResourceDictionaries(this.Resources);
     
            AddResourceDictionaries(propertyWindow.Resources);
           
            AddResourceDictionaries(loggingWindow.Resources);          
            
            AddResourceDictionaries(toolboxWindow.Resources);
           
            AddResourceDictionaries(viewWindow.Resources);         

            AddResourceDictionaries(functionBlockWindow.Resources);

            // The function block window is the only one that also receives the image management
            // import resources.
            Globals.AddResource(functionBlockWindow.Resources, "Resources/ImageManagementImport.xaml");

            // The view passes itself to the view model, and the view model then becomes the
            // DataContext for every binding in the XAML.
            viewModel = new VisualDesignerViewModel(loader, saver, this);

            DataContext = viewModel;

            DesignerGlobals.Initialize(propertyPanel, functionBlockTreeview, propertyGrid, ConvertedViewModel.GetCurrentPanel(), ConvertedViewModel.DesignerPanels, ConvertedViewModel, visualizationList);
            // Every panel switch raised through DesignerGlobals clears the undo history and
            // replaces the shown panel. Dispose removes this handler again.
            DesignerGlobals.CurrentPanelChanged += DesignerGlobals_CurrentPanelChanged;

            // The image and SVG managers raise these events when they need their window. The
            // handlers create it and store it in the managers' static Window property.
            ImageManagement.CreateNewWindow += Image_CreateNewWindow;
            SvgManagement.CreateNewWindow += Svg_CreateNewWindow;

            ConvertedViewModel.Initialize();

            // The function block tree raises these events with a port as sender. Matching designer
            // items on the current panel get a blue glow until ClearHighlight fires.
            functionBlockTreeview.HighlightConnectedItems += HighlightConnectedFunctionBlocks;
            functionBlockTreeview.ClearHighlight += UnhighlightConnectedFunctionBlocks;

            AppDock.ChangeColorScheme(DevComponents.WpfDock.eDockVisualStyle.VS2010, Globals.LayoutColor);
            // The dock windows get custom icons for every layout except the LorraLor corporate
            // design.
            if (Globals.Layout != CorporateDesign.LorraLor)
            {
                loggingWindow.ImageSource = ImageLoader.LoadImage(Project.VisualDesigner, Globals.ImageUrl + "icon-nav-logger.png");
                toolboxWindow.ImageSource = ImageLoader.LoadImage(Project.VisualDesigner, Globals.ImageUrl + "icon-tabitem-designer-bright.png");
                propertyWindow.ImageSource = ImageLoader.LoadImage(Project.VisualDesigner,Globals.ImageUrl + "icon-nav-property.png");
                functionBlockWindow.ImageSource = ImageLoader.LoadImage(Project.VisualDesigner,Globals.ImageUrl +  "icon-nav-functionblock.png");
                viewWindow.ImageSource = ImageLoader.LoadImage(Project.VisualDesigner,  Globals.ImageUrl +  "icon-nav-property.png");
            }

            // The property window gets the handler that starts multi-selection editing. The other
            // panes and the dock's root split panel get the handler that ends it.
            propertyWindow.PreviewMouseDown += DesignerCanvasControl_PreviewMouseDown;
            loggingWindow.PreviewMouseDown += ControlBindingsList_PreviewMouseDown;
            viewWindow.PreviewMouseDown += ControlBindingsList_PreviewMouseDown;
            functionBlockWindow.PreviewMouseDown += ControlBindingsList_PreviewMouseDown;
            toolboxWindow.PreviewMouseDown += ControlBindingsList_PreviewMouseDown;

            // The cast requires the dock content to be a SplitPanel; any other content throws
            // here.
            var rootPanel = (DevComponents.WpfDock.SplitPanel)AppDock.Content;
            rootPanel.PreviewMouseDown += ControlBindingsList_PreviewMouseDown;
            DesignerGlobals.PropertyGrid.PropertyValueChanged += PropertyGrid_PropertyValueChanged;

            // The logging window is hidden when not in full mode.
            if (Config.FullModus == false)
            {
                loggingWindow.Visibility = Visibility.Collapsed;
            }
            this.Loaded += VisualDesignerView_Loaded;
            // The grid hint text depends on whether grid lines are fixed in the configuration.
            var readme = Globals.GetResourceValue("VD_Info_GridViewLine");
            if (Config.GridLineFixedVD == true)
            {
                readme = Globals.GetResourceValue("VD_Info_FixedGridViewLine");
            }
            GridInfo = new Lorralor.Assemble.View.Controls.InfoControl(readme);
            GridInfo.VerticalAlignment = global::System.Windows.VerticalAlignment.Top;
            StatusInfo = new Lorralor.Assemble.View.Controls.InfoControl(Globals.GetResourceValue("SDV2_Info_CustomPorts"));
            StatusInfo.VerticalAlignment = global::System.Windows.VerticalAlignment.Top;

            // The parent must be set before LoadCustomSymbols runs. DoSelection later walks its
            // Expander children to filter the custom symbol toolboxes.
            ConvertedViewModel.CustomSymbolsParent = customSymbolsPanel;
            ConvertedViewModel.LoadCustomSymbols();
        }

        /// <summary>
        /// One shared effect instance is assigned to every highlighted item. It is a blue glow with
        /// zero shadow depth, so it surrounds the item evenly instead of falling to one side.
        /// </summary>
        private DropShadowEffect defaultDropShadowEffect = new DropShadowEffect { Color = Colors.Blue, BlurRadius = 15, ShadowDepth = 0 };
    

        /// <summary>
        /// If creating the window fails, the error is logged and swallowed, and
        /// ImageManagement.Window keeps its previous value.
        /// </summary>
        void Image_CreateNewWindow(object obj)
        {
            try
            {
                ImageManagement.Window = new ImageManagementWindow();
            }
            catch (Exception e2)
            {
                Log.Error("Image_CreateNewWindow exception", e2);
            }
        }
         /// <summary>
         /// Same pattern as the image handler, applied to SvgManagement.
         /// </summary>
         void Svg_CreateNewWindow(object obj)
        {
            try
            {
                SvgManagement.Window = new SvgManagementWindow();
            }
            catch (Exception e2)
            {
                Log.Error("Svg_CreateNewWindow exception", e2);
            }
        }

        /// <summary>
        /// Adds the shared designer dictionaries through Globals.AddResource, in the same order, to
        /// whichever dictionary is passed in.
        /// </summary>
        void AddResourceDictionaries(ResourceDictionary resources)
        {
            Globals.AddResource(resources, "Presentation/VisualDesigner/Designer/RssDesignerItems.xaml");
            Globals.AddResource(resources, "Resources/ToolTipStyle.xaml");
            Globals.AddResource(resources, "Resources/BasicStyles.xaml");
            Globals.AddResource(resources, "Presentation/VisualDesigner/Designer/RssToolbox.xaml");
            Globals.AddResource(resources, "Presentation/Visualization/Grafics/GraficsTextBox.xaml");
            Globals.AddResource(resources, "Resources/ListViewItemStyleProvider.xaml");
            Globals.AddResource(resources, "Presentation/Connect/LayoutStyles.xaml");
            Globals.AddResource(resources, "RESOURCE_DICTIONARY_PLACEHOLDER");
            Globals.AddResource(resources, "Presentation/VisualDesigner/View/VisualDesignerView.xaml");
        }
        /// <summary>
        /// The grid line spacing is applied only once the control has loaded. Any failure is
        /// silently ignored, and the previous spacing stays in effect.
        /// </summary>
        void VisualDesignerView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ConvertedViewModel.SetGridLineDistance(Config.GridPixel);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Applies the current search text to the three fixed toolboxes and to every custom symbol
        /// toolbox. It normally runs on the UI thread after the debounce timer fires.
        /// </summary>
        public void DoSelection()
        {
            string speed = searchTextBox.Text;
            SelectmentFilter((RssToolbox)mainToolboxExpander.Content, speed);
            SelectmentFilter((RssToolbox)basicToolboxExpander.Content, speed);
            SelectmentFilter((RssToolbox)extendedToolboxExpander.Content, speed);
            foreach (Expander item in ConvertedViewModel.CustomSymbolsParent.Children.OfType<Expander>())
            {
                // Each custom symbol Expander must hold an RssToolbox; any other content throws
                // InvalidCastException.
                var toolbox = (RssToolbox)item.Content;
                SelectmentFilter(toolbox, speed);
            }
        }

        /// <summary>
        /// Shows toolbox items whose title or description contains the text, ignoring case, and
        /// collapses the rest. For example, the text "but" keeps an item titled "ValueButton" and
        /// hides one titled "Line" unless its description contains "but". An empty or null text
        /// resets only items whose IsFiltered flag is set, so items collapsed for other reasons
        /// stay as they are.
        /// </summary>
        private void SelectmentFilter(RssToolbox box, string speed)
        {
            foreach (RssToolboxItem item in box.Items.OfType<RssToolboxItem>())
            {
                //Generic Filter
                if (string.IsNullOrEmpty(speed))
                {
                    if (item.IsFiltered == true)
                    {
                        item.IsFiltered = false;
                        item.Visibility = Visibility.Visible;
                    }
                    continue;
                }

                // Title and Description must not be null, because ToLower on a null value throws.
                if (item.Title.ToLower().Contains(speed.ToLower()) == false && item.Description.ToLower().Contains(speed.ToLower()) == false)
                {
                    item.IsFiltered = true;
                    item.Visibility = Visibility.Collapsed;
                }
                else
                {
                    item.IsFiltered = false;
                    item.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Debounces typing. The first change creates a one-shot timer, and each later change moves
        /// its due time to one second from now, so filtering runs once, one second after the last
        /// keystroke.
        /// </summary>
        private void Textbox_Element_Filter(object sender, TextChangedEventArgs e)
        {
            if (updateTimer == null)
            {
                updateTimer = new Timer(UpdateCallback, null, Timeout.Infinite, Timeout.Infinite);
            }
            updateTimer.Change(1000, Timeout.Infinite);
        }               

        /// <summary>
        /// The threading timer fires on a pool thread, so the filter is marshalled to the UI thread
        /// with a blocking Dispatcher.Invoke before it touches any toolbox item.
        /// </summary>
        private void UpdateCallback(object state)
        {
            Dispatcher.Invoke(new Action(DoUpdate));
        }

        private void DoUpdate()
        {
            DoSelection();
        }

        /// <summary>
        /// Schemas whose CurrentVersion is below 36 go through DisableFeatures, which enables
        /// features up to the schema's serialize version and hides the later ones. All other
        /// schemas run only the enabling chain.
        /// </summary>
        public void EnableFeatures()
        {
            if (Globals.CurrentSchema.CurrentVersion < 36)
            {
                DisableFeatures();
                return;
            }

            EnableVersionFeatures();
        }

        /// <summary>
        /// Picks the enable chain that matches the serialize version. Each EnableFeature_To method
        /// first calls the one for the previous version, so a single call switches on every feature
        /// up to that level. V01 and V02 share the V03 level, V06 to V08 share the V09 level, and
        /// any version after V14 gets the full V15 set. Failures, such as an unknown property name
        /// or a missing toolbox item, are logged by message only.
        /// </summary>
        private void EnableVersionFeatures()
        {
            try
            {
                switch (Globals.CurrentSchema.SerializeVersion)
                {
                    case SerializeVersion.V01:
                    case SerializeVersion.V02:
                        EnableFeature_To_V03();
                        break;
                    case SerializeVersion.V03:
                        EnableFeature_To_V04();
                        break;
                    case SerializeVersion.V04:
                        EnableFeature_To_V05();
                        break;
                    case SerializeVersion.V05:
                        EnableFeature_To_V06();
                        break;
                    case SerializeVersion.V06:
                    case SerializeVersion.V07:
                    case SerializeVersion.V08:
                        EnableFeature_To_V09();
                        break;
                    case SerializeVersion.V09:
                        EnableFeature_To_V10();
                        break;
                    case SerializeVersion.V10:
                        EnableFeature_To_V11();
                        break;
                    case SerializeVersion.V11:
                        EnableFeature_To_V12();
                        break;
                    case SerializeVersion.V12:
                        EnableFeature_To_V13();
                        break;
                    case SerializeVersion.V13:
                        EnableFeature_To_V14();
                        break;
                    case SerializeVersion.V14:
                        EnableFeature_To_V15();
                        break;
                    default:
                        EnableFeature_To_V15();
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        /// <summary>
        /// Lowest level of the chain. It makes BackgroundColorAuto browsable on four dynamic
        /// controls and TextSizeAbsolut browsable on LinkButton.
        /// </summary>
        private void EnableFeature_To_V03()
        {
            SetTypeBrowsability(true);
            EnableFeatures_LinkButton(true);
        }

        /// <summary>
        /// Adds SensorValueBoxV3.TextAlignment, LinkButton's TextSize and TextSizeAbsolut, and
        /// DynamicControl's ShowVisibleWaveEffect and TextAlignment on top of the V03 set.
        /// </summary>
        private void EnableFeature_To_V04()
        {
            EnableFeature_To_V03();
            EnableFeatures_SensorValueBox(true);
            EnableFeatures_ValueDisplay(true);
            SetDynamicControlBrowsable(true);
        }

        /// <summary>
        /// Adds ComfortCondition on VisualizationBlock and the MinDimValue and MaxDimValue range on
        /// ValueButton.
        /// </summary>
        private void EnableFeature_To_V05()
        {
            EnableFeature_To_V04();
            SetPropertyBrowsable<VisualizationBlock>(true, "ComfortCondition");
            SetPropertyBrowsable<Grafics.Dynamic.ValueButton>(true, "MinDimValue");
            SetPropertyBrowsable<Grafics.Dynamic.ValueButton>(true, "MaxDimValue");
        }

        /// <summary>
        /// Adds DirectSwitch's DMDB set and get values, and Bool_TargetState on ValueArea and
        /// ValuePolygon.
        /// </summary>
        private void EnableFeature_To_V06()
        {
            EnableFeature_To_V05();
            SetPropertyBrowsable<Grafics.Dynamic.DirectSwitch>(true, "DMDB_SetValue");
            SetPropertyBrowsable<Grafics.Dynamic.DirectSwitch>(true, "DMDB_GetValue");
            SetPropertyBrowsable<Grafics.Dynamic.ValueArea>(true, "Bool_TargetState");
            SetPropertyBrowsable<Grafics.Dynamic.ValuePolygon>(true, "Bool_TargetState");
        }

        /// <summary>
        /// Levels V09, V11, V13, V14 and V15 add nothing of their own; they only forward to the
        /// previous level so the chain stays complete.
        /// </summary>
        private void EnableFeature_To_V09()
        {
            EnableFeature_To_V06();
        }

        private void EnableFeature_To_V10()
        {
            EnableFeature_To_V09();
            // Besides switching properties, this level swaps entries in the basic toolbox: the two
            // overview link items become visible, and Button and ButtonWindow are collapsed. First
            // throws if any of those four items is absent, which stops this level and every higher
            // one; the caller logs the error.
            SetPropertyBrowsable<Grafics.Dynamic.SensorValueBoxV3>(true, "TextAlignment");
            SetPropertyBrowsable<Grafics.Dynamic.ValueButton>(true, "UnitDescription");
            SetPropertyBrowsable<Grafics.Dynamic.ValueButton>(true, "TextSizeAbsolut");
            SetPropertyBrowsable<Grafics.Dynamic.ValueButton>(true, "TextSize");
            SetPropertyBrowsable<Grafics.Static.TextControl>(true, "TextSizeAbsolut");
            SetPropertyBrowsable<Grafics.Static.TextControl>(true, "UnitDescription");
            SetPropertyBrowsable<Grafics.Static.LinkButton>(true, "UnitDescription");
            ((RssToolbox)basicToolboxExpander.Content).Items.OfType<RssToolboxItem>().First(item => item.ItemType == Grafics.GraficsContentTypes.OverviewSelectionLink).Visibility = Visibility.Visible;
            ((RssToolbox)basicToolboxExpander.Content).Items.OfType<RssToolboxItem>().First(item => item.ItemType == Grafics.GraficsContentTypes.OverviewSmartphoneLink).Visibility = Visibility.Visible;
            ((RssToolbox)basicToolboxExpander.Content).Items.OfType<RssToolboxItem>().First(item => item.ItemType == Grafics.GraficsContentTypes.Button).Visibility = Visibility.Collapsed;
            ((RssToolbox)basicToolboxExpander.Content).Items.OfType<RssToolboxItem>().First(item => item.ItemType == Grafics.GraficsContentTypes.ButtonWindow).Visibility = Visibility.Collapsed;
        }

        private void EnableFeature_To_V11()
        {
            EnableFeature_To_V10();
        }

        /// <summary>
        /// Shows LinkTo and ForBlockId on OverviewPlaceholderBlock. Remove520Features hides the
        /// same pair.
        /// </summary>
        private void EnableFeature_To_V12()
        {
            EnableFeature_To_V11();
            SetPropertyBrowsable<OverviewPlaceholderBlock>(true, "LinkTo");
            SetPropertyBrowsable<OverviewPlaceholderBlock>(true, "ForBlockId");
        }

        private void EnableFeature_To_V13()
        {
            EnableFeature_To_V12();
        }

        private void EnableFeature_To_V14()
        {
            EnableFeature_To_V13();
        }

        private void EnableFeature_To_V15()
        {
            EnableFeature_To_V14();
        }

        /// <summary>
        /// Used for older schemas. For each version it enables everything up to that version's
        /// level and then hides everything from the next level upward, so the grid shows exactly
        /// that version's properties. For example, with V05, EnableFeature_To_V06 turns on the V03
        /// to V06 sets, then DisableFeatures_From_V09 hides the V10 properties and restores Button
        /// and ButtonWindow. V10 to V13 only call the matching Remove method, V14 changes nothing,
        /// and later versions have no case.
        /// </summary>
        private void DisableFeatures()
        {
            try
            {
                switch (Globals.CurrentSchema.SerializeVersion)
                {
                    // Nothing is enabled for V01; every feature from V03 upward is hidden.
                    case SerializeVersion.V01:
                        DisableFeatures_From_V03();
                        break;
                    case SerializeVersion.V02:
                        EnableFeature_To_V03();
                        DisableFeatures_From_V04();
                        break;
                    case SerializeVersion.V03:
                        EnableFeature_To_V04();
                        DisableFeatures_From_V05();
                        break;
                    case SerializeVersion.V04:
                        EnableFeature_To_V05();
                        DisableFeatures_From_V06();
                        break;
                    case SerializeVersion.V05:
                        EnableFeature_To_V06();
                        DisableFeatures_From_V09();
                        break;
                    case SerializeVersion.V06:
                    case SerializeVersion.V07:
                    case SerializeVersion.V08:
                        EnableFeature_To_V09();
                        DisableFeatures_From_V10();
                        break;
                    case SerializeVersion.V09:
                        EnableFeature_To_V10();
                        DisableFeatures_From_V11();
                        break;
                    case SerializeVersion.V10:
                        Remove520Features();
                        break;
                    case SerializeVersion.V11:
                        Remove521Features();
                        break;
                    case SerializeVersion.V12:
                        Remove530Features();
                        break;
                    case SerializeVersion.V13:
                        Remove531Features();
                        break;
                    case SerializeVersion.V14:
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        /// <summary>
        /// The disable chain runs the other way. Each method first calls the one for the next
        /// higher version, so a single call hides every feature from that level upward. Each method
        /// hides the same properties that its EnableFeature counterpart shows.
        /// </summary>
        private void DisableFeatures_From_V03()
        {
            DisableFeatures_From_V04();
            SetTypeBrowsability(false);
            EnableFeatures_LinkButton(false);
        }

        /// <summary>
        /// Hides the V04 additions after every higher level has been hidden.
        /// </summary>
        private void DisableFeatures_From_V04()
        {
            DisableFeatures_From_V05();
            EnableFeatures_SensorValueBox(false);
            EnableFeatures_ValueDisplay(false);
            SetDynamicControlBrowsable(false);
        }

        private void DisableFeatures_From_V05()
        {
            DisableFeatures_From_V06();
            SetPropertyBrowsable<VisualizationBlock>(false, "ComfortCondition");
            SetPropertyBrowsable<Grafics.Dynamic.ValueButton>(false, "MinDimValue");
            SetPropertyBrowsable<Grafics.Dynamic.ValueButton>(false, "MaxDimValue");
        }

        /// <summary>
        /// Hides the DirectSwitch, ValueArea and ValuePolygon properties added at V06.
        /// </summary>
        private void DisableFeatures_From_V06()
        {
            DisableFeatures_From_V09();
            SetPropertyBrowsable<Grafics.Dynamic.DirectSwitch>(false, "DMDB_SetValue");
            SetPropertyBrowsable<Grafics.Dynamic.DirectSwitch>(false, "DMDB_GetValue");
            SetPropertyBrowsable<Grafics.Dynamic.ValueArea>(false, "Bool_TargetState");
            SetPropertyBrowsable<Grafics.Dynamic.ValuePolygon>(false, "Bool_TargetState");
        }

        private void DisableFeatures_From_V09()
        {
            DisableFeatures_From_V10();
        }

        /// <summary>
        /// Besides hiding the V10 properties, this reverses the V10 toolbox swap: the overview
        /// links are collapsed, and Button and ButtonWindow are shown again.
        /// </summary>
        private void DisableFeatures_From_V10()
        {
            DisableFeatures_From_V11();
            SetPropertyBrowsable<Grafics.Dynamic.SensorValueBoxV3>(false, "TextAlignment");
            SetPropertyBrowsable<Grafics.Dynamic.ValueButton>(false, "UnitDescription");
            SetPropertyBrowsable<Grafics.Dynamic.ValueButton>(false, "TextSizeAbsolut");
            SetPropertyBrowsable<Grafics.Dynamic.ValueButton>(false, "TextSize");
            SetPropertyBrowsable<Grafics.Static.TextControl>(false, "TextSizeAbsolut");
            SetPropertyBrowsable<Grafics.Static.TextControl>(false, "UnitDescription");
            SetPropertyBrowsable<Grafics.Static.LinkButton>(false, "UnitDescription");
            ((RssToolbox)basicToolboxExpander.Content).Items.OfType<RssToolboxItem>().First(item => item.ItemType == Grafics.GraficsContentTypes.OverviewSelectionLink).Visibility = Visibility.Collapsed;
            ((RssToolbox)basicToolboxExpander.Content).Items.OfType<RssToolboxItem>().First(item => item.ItemType == Grafics.GraficsContentTypes.OverviewSmartphoneLink).Visibility = Visibility.Collapsed;
            ((RssToolbox)basicToolboxExpander.Content).Items.OfType<RssToolboxItem>().First(item => item.ItemType == Grafics.GraficsContentTypes.Button).Visibility = Visibility.Visible;
            ((RssToolbox)basicToolboxExpander.Content).Items.OfType<RssToolboxItem>().First(item => item.ItemType == Grafics.GraficsContentTypes.ButtonWindow).Visibility = Visibility.Visible;
        }

        private void DisableFeatures_From_V11()
        {
        }

        public void Remove520Features()
        {
            SetPropertyBrowsable<OverviewPlaceholderBlock>(false, "LinkTo");
            SetPropertyBrowsable<OverviewPlaceholderBlock>(false, "ForBlockId");
        }

        public void Remove521Features()
        {
        }

        public void Remove530Features()
        {
        }

        public void Remove531Features()
        {
        }

        /// <summary>
        /// Toggles BackgroundColorAuto on four dynamic control types. TypeDescriptor returns the
        /// BrowsableAttribute attached to the property, and reflection overwrites its private
        /// browsable field, so the change applies to the type as read through TypeDescriptor, not
        /// to a single object. If a type has no BackgroundColorAuto property, the indexer returns
        /// null and the next access throws.
        /// </summary>
        private static void SetTypeBrowsability(bool browsable)
        {
            var typelist = new List<Type>();
            typelist.Add(typeof(Lorralor.Assemble.View.Visualization.Grafics.Dynamic.SensorValueBoxV3));
            typelist.Add(typeof(Lorralor.Assemble.View.Visualization.Grafics.Dynamic.DigitalSensor));
            typelist.Add(typeof(Lorralor.Assemble.View.Visualization.Grafics.Dynamic.ValueArea));
            typelist.Add(typeof(Lorralor.Assemble.View.Visualization.Grafics.Dynamic.ValuePolygon));

            foreach (var item in typelist)
            {
                var attrib = (BrowsableAttribute)TypeDescriptor.GetProperties(item)["BackgroundColorAuto"].Attributes[typeof(BrowsableAttribute)];
                attrib.GetType().GetField("browsable", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(attrib, browsable);
            }
        }

        /// <summary>
        /// Same reflection technique, applied to LinkButton.TextSizeAbsolut.
        /// </summary>
        private static void EnableFeatures_LinkButton(bool browsable)
        {
            var attrib = (BrowsableAttribute)TypeDescriptor.GetProperties(typeof(Grafics.Static.LinkButton))["TextSizeAbsolut"].Attributes[typeof(BrowsableAttribute)];
            attrib.GetType().GetField("browsable", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(attrib, browsable);
        }

        /// <summary>
        /// Same technique, applied to SensorValueBoxV3.TextAlignment.
        /// </summary>
        private static void EnableFeatures_SensorValueBox(bool browsable)
        {
            var attrib = (BrowsableAttribute)TypeDescriptor.GetProperties(typeof(Grafics.Dynamic.SensorValueBoxV3))["TextAlignment"].Attributes[typeof(BrowsableAttribute)];
            attrib.GetType().GetField("browsable", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(attrib, browsable);
        }

        /// <summary>
        /// DynamicControl Textalignment and ShowVisibleWaveEffect
        /// </summary>
        internal static void SetDynamicControlBrowsable(bool browsable)
        {
            // ShowVisibleWaveEffect 
            var attrib1 = (BrowsableAttribute)TypeDescriptor.GetProperties(typeof(Grafics.DynamicControl))["ShowVisibleWaveEffect"].Attributes[typeof(BrowsableAttribute)];
            attrib1.GetType().GetField("browsable", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(attrib1, browsable);

            // TextAlignment
            var attrib2 = (BrowsableAttribute)TypeDescriptor.GetProperties(typeof(Grafics.DynamicControl))["TextAlignment"].Attributes[typeof(BrowsableAttribute)];
            attrib2.GetType().GetField("browsable", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(attrib2, browsable);
        }

        /// <summary>
        /// Generic form of the same technique. T is the control type, and propertyname must match
        /// one of its property names exactly, case included, because the
        /// PropertyDescriptorCollection indexer returns null for an unknown name and the next
        /// access throws.
        /// </summary>
        internal static void SetPropertyBrowsable<T>(bool browsable, string propertyname)
        {
            var attrib1 = (BrowsableAttribute)TypeDescriptor.GetProperties(typeof(T))[propertyname].Attributes[typeof(BrowsableAttribute)];
            attrib1.GetType().GetField("browsable", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(attrib1, browsable);
        }

        /// <summary>
        /// Toggles TextSizeAbsolut and TextSize on LinkButton. The FieldInfo taken from the first
        /// attribute is also used to set the second one, since both are BrowsableAttribute.
        /// </summary>
        private static void EnableFeatures_ValueDisplay(bool browsable)
        {
            var attrib = (BrowsableAttribute)TypeDescriptor.GetProperties(typeof(Grafics.Static.LinkButton))["TextSizeAbsolut"].Attributes[typeof(BrowsableAttribute)];
            var field1 = attrib.GetType().GetField("browsable", BindingFlags.NonPublic | BindingFlags.Instance);
            field1.SetValue(attrib, browsable);
            var attrib2 = (BrowsableAttribute)TypeDescriptor.GetProperties(typeof(Grafics.Static.LinkButton))["TextSize"].Attributes[typeof(BrowsableAttribute)];
            attrib2.GetType().GetField("browsable", BindingFlags.NonPublic | BindingFlags.Instance);
            field1.SetValue(attrib2, browsable);
        }

        /// <summary>
        /// Returns null when the object's type has no public property with that name.
        /// </summary>
        private PropertyInfo GetPropertyInfo(object obj, string propertyName)
        {
            return obj.GetType().GetProperty(propertyName);
        }

        public void ResetDesigner()
        {

        }

        /// <summary>
        /// The undo history is cleared on every panel switch, so changes made on the previously
        /// shown panel can no longer be undone afterwards.
        /// </summary>
        private void DesignerGlobals_CurrentPanelChanged(object parameter)
        {
            UndoRedoManager.Instance().Clear();
            SetCurrentDesignerPanel(ConvertedViewModel.GetCurrentPanel());
        }

        /// <summary>
        /// The split panel shows at most one designer panel, and a null panel leaves it empty.
        /// InvalidateMeasure followed by UpdateLayout makes the new panel measure and arrange
        /// immediately.
        /// </summary>
        private void SetCurrentDesignerPanel(DesignerPanel panel)
        {
            designerSplitPanel.Children.Clear();
            if (panel != null)
            {
                designerSplitPanel.Children.Add(panel);
                panel.InvalidateMeasure();
                panel.UpdateLayout();
            }
        }

        private void Stackpanel_Inbox_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Setting this to anything other than a VisualDesignerViewModel makes ConvertedViewModel
        /// throw InvalidCastException.
        /// </summary>
        public ViewModelBase ViewModel
        {
            get { return viewModel; }
            set { viewModel = value; }
        }

        public VisualDesignerViewModel ConvertedViewModel
        {
            get { return (VisualDesignerViewModel)viewModel; }
        }

        /// <summary>
        /// Provides the log text box as the ILogView target.
        /// </summary>
        public DependencyObject LogControl
        {
            get { return logTextBox; }
        }

        /// <summary>
        /// Acts only when exactly one view is selected. It reuses the panel already built for that
        /// view or has the view model create one, makes that panel current, applies the current
        /// view type's visibility, and shows the view's block in the property grid.
        /// </summary>
        private void DesignerItemClicked(object sender, SelectionChangedEventArgs e)
        {
            if (visualizationList.SelectedItem != null && visualizationList.SelectedItems.Count == 1)
            {
                var vb = visualizationList.SelectedItem as VisualizationBlock;
                if (vb != null)
                {
                    var panel = ConvertedViewModel.DesignerPanels.FirstOrDefault(p => p.DesignerCanvas.VisualizationBlock == vb);
                    if (panel==null)
                    {
                        panel=ConvertedViewModel.SetPanel(vb);
                    }
                    // SetPanel may return null, in which case the current panel and the property
                    // grid stay unchanged.
                    if (panel != null)
                    {                       
                        ConvertedViewModel.SetCurrentPanel(panel);
                        ConvertedViewModel.GetCurrentPanel().DesignerCanvas.SetVisibility(DesignerGlobals.CurrentViewType);
                        DesignerGlobals.PropertyGrid.SelectedObject = panel.DesignerCanvas.VisualizationBlock;
                    }
                }
            }
        }

        /// <summary>
        /// Releasing the Delete key in the view list starts the same confirmed delete as the delete
        /// button.
        /// </summary>
        private void Controlbindings_List_Up(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                DeleteItems();
            }
        }

        /// <summary>
        /// Clicking a new column sorts ascending, and clicking the same column again flips the
        /// direction. Padding headers, the empty filler after the last column, are ignored. The
        /// previous header's template is reset when a different column takes over the sort.
        /// </summary>
        private void ListView_ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                // The header text is used as the sort property path. The Name column sorts by the
                // Position property instead, and a non-string header gives a null path.
                var columnBinding = headerClicked.Column.Header as string;
                if (columnBinding == "Name")
                {
                    columnBinding = "Position";
                }
                Sort(columnBinding, direction);

                if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                {
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }

        /// <summary>
        /// Replaces any earlier sort with a single key on the list's default collection view, then
        /// refreshes the view so the new order appears at once.
        /// </summary>
        private void Sort(string columnBinding, ListSortDirection direction)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(visualizationList.ItemsSource);
            view.SortDescriptions.Clear();
            SortDescription column = new SortDescription(columnBinding, direction);
            view.SortDescriptions.Add(column);
            view.Refresh();
        }

        /// <summary>
        /// Marking the request as handled keeps an enclosing ScrollViewer from jumping to an item
        /// when that item gets focus.
        /// </summary>
        private void controlBindings_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        private void btnShowAllRegion_Click(object sender, RoutedEventArgs e)
        {
            if (functionBlockTreeview != null)
            {
                functionBlockTreeview.ShowAll();
            }
        }

        private void btnShowEARegion_Click(object sender, RoutedEventArgs e)
        {
            if (functionBlockTreeview != null)
            {
                functionBlockTreeview.ShowEA();
            }
        }

        /// <summary>
        /// The static DesignerGlobals event is detached first, so the static event no longer holds
        /// a reference to this view once the globals are reset.
        /// </summary>
        public void Dispose()
        {
            DesignerGlobals.CurrentPanelChanged -= DesignerGlobals_CurrentPanelChanged;

            DesignerGlobals.ResetGlobals();

            ConvertedViewModel.Dispose();
        }

        private void DeleteItems_Click(object sender, RoutedEventArgs e)
        {
            DeleteItems();
        }

        /// <summary>
        /// Asks for confirmation with Yes, No and Cancel, and deletes only on Yes. The selection is
        /// first copied into a list so that deletions made through the view model do not change the
        /// collection being walked. OfType drops any entry that is not a VisualizationBlock.
        /// </summary>
        private void DeleteItems()
        {
            if (visualizationList.SelectedItems.Count > 0)
            {
                if (MessageBox.Show(Globals.GetResourceValue("VD_Item_Delete_Message"), Globals.GetResourceValue("VD_Item_Delete_MessageBox_Caption"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    var toremove = visualizationList.SelectedItems.OfType<VisualizationBlock>().ToList();
                    for (int i = 0; i < toremove.Count; i++)
                    {
                        var item = toremove[i];
                        if (item != null)
                        {
                            ConvertedViewModel.DeleteVisualizationBlock(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a copy of the selected view on a new panel instead of changing the view in place.
        /// If the dialog keeps the resolution, the copy gets the same size. Otherwise the copy is
        /// created at the old resolution, or at 1024 by 600 when none is stored, and rescaled to
        /// the chosen size after the items are pasted. Any failure is logged with a generic
        /// conversion message.
        /// </summary>
        private void ContextMenu_ChangeResolution(object sender, RoutedEventArgs e)
        {
            try
            {
                if (visualizationList.SelectedItem != null)
                {
                    var visualization = visualizationList.SelectedItem as VisualizationBlock;
                    if (visualization != null)
                    {
                        // Reuses the panel already built for this view, or has the view model
                        // build one; the items to copy are read from it.
                        var viewpanel = ConvertedViewModel.DesignerPanels.FirstOrDefault(d => d.DesignerCanvas.VisualizationBlock == visualization);
                        if (viewpanel == null)
                        {
                            viewpanel = ConvertedViewModel.SetPanel(visualization);
                        }
                        if (viewpanel == null)
                            return;

                        // The dialog takes height before width, the reverse of
                        // AddVisualizationPanel, and it opens with KeepResolution checked.
                        var dlg = new Lorralor.Assemble.View.Controls.ViewResolutionWindow(visualization.ResolutionHeight, visualization.ResolutionWidth);
                        dlg.KeepResolution = true;
                        if (dlg.ShowDialog() == true)
                        {
                            DesignerPanel newPanel;
                            if (dlg.KeepResolution)
                            {
                                newPanel = ConvertedViewModel.AddVisualizationPanel(visualization.ResolutionWidth, visualization.ResolutionHeight, true);
                            }
                            else
                            {
                                if (visualization.ResolutionHeight != null && visualization.ResolutionWidth != null)
                                    newPanel = ConvertedViewModel.AddVisualizationPanel(visualization.ResolutionWidth, visualization.ResolutionHeight, true);
                                else
                                    newPanel = ConvertedViewModel.AddVisualizationPanel(1024, 600, true);
                            }

                            // The new panel's block receives the old view's password settings,
                            // position, visibility flags, background and name. The items are
                            // copied by serializing every designer item of the source panel and
                            // pasting that XML into the new panel.
                            VisualizationBlock cvb = newPanel.DesignerCanvas.VisualizationBlock;
                            cvb.Password = visualization.Password;
                            cvb.PasswordProtected = visualization.PasswordProtected;
                            cvb.Position = visualization.Position;
                            cvb.VisibleMobil = visualization.VisibleMobil;
                            cvb.VisiblePC = visualization.VisiblePC;
                            cvb.VisibleWeb = visualization.VisibleWeb;
                            cvb.VisibleTouch = visualization.VisibleTouch;
                            cvb.BackgroundColor = visualization.BackgroundColor;
                            cvb.Name = visualization.Name;

                            var xmlContent = VisualDesignerViewModel.SerializeSelection(ConvertedViewModel.Serializer, viewpanel.DesignerCanvas.Children.OfType<RssDesignerItem>()); 
                            ConvertedViewModel.PasteItemsIntoPanel(xmlContent, newPanel);

                            // Rescaling runs after pasting, so the copied items are resized
                            // together with the canvas.
                            if (dlg.KeepResolution == false)
                            {
                                ChangeResolution(newPanel, dlg.SelectedWidth, dlg.SelectedHeight, dlg.ResizeItems);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("VD_Convert_Exception_xRPC"));
            }
        }

        /// <summary>
        /// Unlike the copy command above, this changes the resolution of the existing panel in
        /// place, with the dialog opening with KeepResolution cleared.
        /// </summary>
        private void definitely_changeresolution(object sender, RoutedEventArgs e)
        {
            try
            {
                if (visualizationList.SelectedItem != null)
                {
                    var visualization = visualizationList.SelectedItem as VisualizationBlock;
                    if (visualization != null)
                    {
                        var viewpanel = ConvertedViewModel.DesignerPanels.FirstOrDefault(d => d.DesignerCanvas.VisualizationBlock == visualization);
                        if (viewpanel == null)
                        {
                            viewpanel = ConvertedViewModel.SetPanel(visualization);
                        }

                        if (viewpanel == null)
                            return;

                        var dlg = new Lorralor.Assemble.View.Controls.ViewResolutionWindow(visualization.ResolutionHeight, visualization.ResolutionWidth);
                        dlg.KeepResolution = false;
                        if (dlg.ShowDialog() == true)
                        {
                            ChangeResolution(viewpanel, dlg.SelectedWidth, dlg.SelectedHeight, dlg.ResizeItems);
                        }
                    }
                }
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("VD_Convert_Exception_xRPC"));
            }
        }

        /// <summary>
        /// Changes the View Resolution and the View Items
        /// </summary>
        private void ChangeResolution(DesignerPanel panel, int selectedWidth, int selectedHeight, bool resizeitem)
        {
            // The block's stored resolution is the source size. If either stored dimension is
            // missing, the canvas's current Width and Height are used instead.
            double sourceHeight, sourceWidth;
            if (panel.DesignerCanvas.VisualizationBlock.ResolutionHeight != null && panel.DesignerCanvas.VisualizationBlock.ResolutionWidth != null)
            {
                sourceHeight = (double)panel.DesignerCanvas.VisualizationBlock.ResolutionHeight;
                sourceWidth = (double)panel.DesignerCanvas.VisualizationBlock.ResolutionWidth;
            }
            else
            {
                sourceHeight = panel.DesignerCanvas.Height;
                sourceWidth = panel.DesignerCanvas.Width;
            }

            // Each scale factor is the old size divided by the new size, and every length is
            // divided by it. Example: 1024 by 600 to 800 by 480 gives scaleWidth 1.28 and
            // scaleHeight 1.25, so an item 128 wide at left 256 becomes 100 wide at left 200, and
            // a text size of 20 becomes 16.
            double scaleWidth = sourceWidth / selectedWidth;
            double scaleHeight = sourceHeight / selectedHeight;

            // The canvas size, its maximum size and the block's stored resolution are all set to
            // the new values, and the block's resolution string is then refreshed to match.
            panel.DesignerCanvas.Height = selectedHeight;
            panel.DesignerCanvas.Width = selectedWidth;
            panel.DesignerCanvas.MaxHeight = selectedHeight;
            panel.DesignerCanvas.MaxWidth = selectedWidth;
            panel.DesignerCanvas.VisualizationBlock.ResolutionHeight = selectedHeight;
            panel.DesignerCanvas.VisualizationBlock.ResolutionWidth = selectedWidth;
            panel.DesignerCanvas.VisualizationBlock.UpdateResolutionString();

            // Items are scaled only when the dialog asks for it. Otherwise they keep their size
            // and position, and only the canvas changes.
            if (resizeitem)
            {
                // Every child is treated as an RssDesignerItem; a child of another type makes the
                // foreach cast throw.
                foreach (RssDesignerItem item in panel.DesignerCanvas.Children)
                {
                    if (item == null)
                        continue;
                    //Textsizing
                    switch (item.ContentType)
                    {
                        // Lines and rounded corners are skipped entirely, so neither their size
                        // nor their position changes.
                        case Grafics.GraficsContentTypes.Line:
                        case Grafics.GraficsContentTypes.RoundCorners:
                            continue;
                        // For controls that carry text, the text or font size is divided by the
                        // height factor only, and then the item is resized like any other. Each
                        // case casts Content to the control type this switch pairs with that
                        // content type.
                        case Grafics.GraficsContentTypes.ValueInput:
                            (item.Content as Grafics.Dynamic.Modus).TextSize = (item.Content as Grafics.Dynamic.Modus).TextSize / scaleHeight;
                            Resize_Items(item, scaleHeight, scaleWidth);
                            continue;
                        case Grafics.GraficsContentTypes.SensorValueBox2:
                            (item.Content as Grafics.Dynamic.SensorValueBoxV2).FontSize = (item.Content as Grafics.Dynamic.SensorValueBoxV2).FontSize / scaleHeight;
                            Resize_Items(item, scaleHeight, scaleWidth);
                            continue;
                        case Grafics.GraficsContentTypes.SensorValueBoxV3:
                            (item.Content as Grafics.Dynamic.SensorValueBoxV3).TextSize = (item.Content as Grafics.Dynamic.SensorValueBoxV3).TextSize / scaleHeight;
                            Resize_Items(item, scaleHeight, scaleWidth);
                            continue;
                        case Grafics.GraficsContentTypes.ValueDisplay:
                            (item.Content as Grafics.Dynamic.ValueDisplay).TextSize = (item.Content as Grafics.Dynamic.ValueDisplay).TextSize / scaleHeight;
                            Resize_Items(item, scaleHeight, scaleWidth);
                            continue;
                        case Grafics.GraficsContentTypes.SensorValueBoxV2:
                            (item.Content as Grafics.Dynamic.SensorValueBox).FontSize = (item.Content as Grafics.Dynamic.SensorValueBox).FontSize / scaleHeight;
                            Resize_Items(item, scaleHeight, scaleWidth);
                            continue;
                        case Grafics.GraficsContentTypes.Text:
                            (item.Content as Grafics.Static.TextControl).TextSize = (item.Content as Grafics.Static.TextControl).TextSize / scaleHeight;
                            Resize_Items(item, scaleHeight, scaleWidth);
                            continue;
                        case Grafics.GraficsContentTypes.LinkButton:
                            (item.Content as Grafics.Static.LinkButton).TextSize = (item.Content as Grafics.Static.LinkButton).TextSize / scaleHeight;
                            Resize_Items(item, scaleHeight, scaleWidth);
                            continue;
                        case Grafics.GraficsContentTypes.Button:
                            (item.Content as Grafics.Dynamic.ValueButton).TextSize = (item.Content as Grafics.Dynamic.ValueButton).TextSize / scaleHeight;
                            Resize_Items(item, scaleHeight, scaleWidth);
                            continue;
                        // All other content types are resized and moved without touching any text
                        // size.
                        default:
                            Resize_Items(item, scaleHeight, scaleWidth);
                            continue;
                    }
                }
            }

            // The resolution guides are redrawn on every call, whether or not items were scaled.
            panel.ApplyResolutionGuides();
        }

        /// <summary>
        /// Divides width and height, left and top by the matching factor and writes the results to
        /// both the designer item container and its VisualizationItem, keeping the two in step.
        /// Then, if the content is a VisualizationControl, that control updates its size and
        /// position.
        /// </summary>
        private void Resize_Items(RssDesignerItem item, double scaleHeight, double scaleWidth)
        {
            // Changing Item Properties
            var width = item.Width / scaleWidth;
            var height = item.Height / scaleHeight;
            item.Width = width;
            item.Height = height;
            item.VisualizationItem.Width = width;
            item.VisualizationItem.Height = height;

            // Changing Position Of Item Containers
            var actLeft = Canvas.GetLeft(item) / scaleWidth;
            var actTop = Canvas.GetTop(item) / scaleHeight;
            Canvas.SetLeft(item, actLeft);
            Canvas.SetTop(item, actTop);
            item.VisualizationItem.Left = actLeft;
            item.VisualizationItem.Top = actTop;

            // Changing Visuals Size and Position       
            var visual = item.Content as Grafics.VisualizationControl;
            if (visual != null)
            {
                visual.UpdateSize();
                visual.UpdatePosition();
            }
        }

        /// <summary>
        /// ControlBindingsList_PreviewMouseDown
        /// </summary>
        private void ControlBindingsList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Ends multi-item editing when the user presses a pane other than the property window:
            // ChangeAll is cleared and the property window header loses its count. Because of the
            // isSelected check, repeated clicks do nothing.
            if (isSelected)
            {
                isSelected = false;
                VisualDesignerViewModel.ChangeAll = false;
                propertyWindow.Header = Globals.GetResourceValue("VD_PropertyGrid_Info_Header");
            }
        }

        /// <summary>
        /// DesignerCanvasControl_PreviewMouseDown
        /// </summary>
        private void DesignerCanvasControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // On the first press in the property window, if more than one element is selected on
            // the current panel, ChangeAll is set and the header shows a count. With one element
            // or none selected, only isSelected is set.
            if (isSelected == false)
            { 
                var _ismultiselected = DesignerGlobals.VisualDesignerViewModel.GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.Count;
                if (_ismultiselected > 1)
                {
                    VisualDesignerViewModel.ChangeAll = true;

                    // The header count includes only RssDesignerItems, so it can be lower than the
                    // selection count checked above. Example: three selected entries, two of them
                    // designer items, show "Elements Changed => 2".
                    var itemsData = DesignerGlobals.VisualDesignerViewModel.GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.Where(d => d is RssDesignerItem).Count();
                    var messageAddition = "Elements Changed => " + itemsData.ToString() + string.Empty;
                    propertyWindow.Header = Globals.GetResourceValue("VD_PropertyGrid_Info_Header") + messageAddition;

                }
                
                isSelected = true;
            }
        }

        /// <summary>
        /// Collects the ports at the other end of each link. Out ports yield link destinations, in
        /// ports yield link sources, and in-out ports yield whichever end is not the port itself.
        /// The checks run in this order, so a port implementing more than one of these interfaces
        /// is handled by the first match. A port without links gives an empty list.
        /// </summary>
        private static List<ILinkedPort> GetAllLinkedPorts(PortBase _item)
        {
            List<ILinkedPort> _linkedPorts = new List<ILinkedPort>();
            if (_item is IMacroOutPort)
            {
                foreach (PortLink link in (_item as IMacroOutPort).AttachedInterfaces)
                {
                    _linkedPorts.Add(link.Destination);
                }
            }
            else if (_item is IMacroInPort)
            {
                foreach (PortLink link in (_item as IMacroInPort).AttachedInterfaces)
                {
                    _linkedPorts.Add(link.Source);
                }
            }
            else if (_item is IMacroInOutPort)
            {
                foreach (PortLink link in (_item as IMacroInOutPort).AttachedInterfaces)
                {
                    if (link.Destination != _item)
                    {
                        _linkedPorts.Add(link.Destination);
                    }
                    else if (link.Source != _item)
                    {
                        _linkedPorts.Add(link.Source);
                    }
                }
            }
            return _linkedPorts;
        }

        #region Select Functioblock And Connected Items

        /// <summary>
        /// The sender must be a PortBase, or the cast throws. An item is highlighted when the
        /// DataContext of its UserControl content is the port itself or one of its linked ports.
        /// GetAllLinkedPorts is recomputed for every item, so the cost grows with the number of
        /// items times the number of links.
        /// </summary>
        private void HighlightConnectedFunctionBlocks(object sender, EventArgs e)
        {
            PortBase _item = (PortBase)sender;
            ConvertedViewModel.GetCurrentPanel().DesignerCanvas.Children.OfType<RssDesignerItem>().Where(i => (i.Content as UserControl).DataContext == _item || GetAllLinkedPorts(_item).Contains((i.Content as UserControl).DataContext as ILinkedPort)).ToList().ForEach(HighlightItem);
        }

        /// <summary>
        /// Every highlighted item shares the single defaultDropShadowEffect instance.
        /// </summary>
        private void HighlightItem(RssDesignerItem item)
        {
            (item.Content as UserControl).Effect = defaultDropShadowEffect;
        }

        /// <summary>
        /// Only items whose content is an Objectidentification are reset, and each one restores its
        /// state through its own UpdateHighlighting.
        /// </summary>
        private void UnhighlightConnectedFunctionBlocks(object sender, EventArgs e)
        {
            foreach (var item in ConvertedViewModel.GetCurrentPanel().DesignerCanvas.Children.OfType<RssDesignerItem>().Where(i => (i.Content is Lorralor.Assemble.View.Visualization.Grafics.Dynamic.Objectidentification)).ToList())
            {
                item.UpdateHighlighting();
            }
        }
        #endregion
    }
}
