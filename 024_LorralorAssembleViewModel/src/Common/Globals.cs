using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Lorralor.Assemble.Licensing.AnlagenGenerator;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.ViewModel.Common
{
    public delegate List<object> SaveConnectionsHandler(object sender);

    /// <summary>
    /// The designer's application-wide state: the open schema, the edit mode and layout, the texts
    /// of the loaded resource dictionaries, file dialogs, and the events through which view models
    /// ask the main view to act. WPF values are kept as object, so the class also loads where WPF
    /// is missing (the texts then come back as their keys).
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Resource dictionaries of this assembly, as AddResource and the windows name them.
        /// </summary>
        public const string Default = "ViewModelResourceGlobal.xaml";
        public const string Common = "ViewItemDefaultCommonStyles.xaml";

        /// <summary>
        /// Separates the ids in a list held in one string (designer settings).
        /// </summary>
        public const string Separator = ";";

        private static SchemaRss currentSchema;
        private static object resources;
        private static object layoutColor;
        private static object applicationEventConnector;
        private static readonly BackgroundLoader backgroundLoader = new BackgroundLoader();

        public static AssembleMode Mode;
        public static CorporateDesign Layout = CorporateDesign.Torvonix;
        public static string Language = string.Empty;
        public static string ResourceName = "Resources";
        public static string ResourceExtension = string.Empty;
        public static string ImageUrl = "/Resources;component/Images/";
        public static string OpenSaveFilter = Const.SchemaFileFilter;
        public static bool IsDesignMode;
        public static bool HasConfigLoadBeforeExport;
        public static bool CanHaveChanges;
        public static bool SyncDesigner;
        public static bool SaveExport;
        public static bool Cache;
        public static bool RefreshImages;
        public static bool BlockVisualizationRefresh;
        public static ServerStatus ActualServerStatus;

        /// <summary>
        /// A schema that is not (yet) the open one, e.g. while a file is read.
        /// </summary>
        public static object TempSchemaInstance;

        /// <summary>
        /// The ribbon's "new" commands, registered by the main view.
        /// </summary>
        public static ICommand NewControlSystem;
        public static ICommand NewOverview;
        public static ICommand NewControlSystemFromTemplate;
        public static ICommand NewTemplate;
        public static ICommand NewFunctionblock;

        public static event RssEventHandler AcceptChanges;
        public static event RssEventHandler CloseVisualizationViews;
        public static event RssEventHandler DeletePort;
        public static event RssEventHandler DeleteVisualizationBlock;
        public static event RssEventHandler FocusDesigner;
        public static event RssEventHandler FreeAssignments;
        public static event RssEventHandler OpenSchema;
        public static event RssEventHandler RefreshModulPin;
        public static event RssEventHandler RefreshVisualization;
        public static event RssEventHandler ReLoadConnectionsForPort;
        public static event SaveConnectionsHandler SaveConnectionsForPort;
        public static event RssEventHandler SelectPort;
        public static event RssEventHandler SchemaVersionChanged;
        public static event RssEventHandler LicenseRefresh;

        public static SchemaRss CurrentSchema
        {
            get { return currentSchema; }
            set { currentSchema = value; }
        }

        public static BackgroundLoader BackgroundLoader
        {
            get { return backgroundLoader; }
        }

        public static ApplicationEventConnector ApplicationEventConnector
        {
            get
            {
                if (applicationEventConnector == null)
                    applicationEventConnector = new ApplicationEventConnector();
                return (ApplicationEventConnector)applicationEventConnector;
            }
        }

        /// <summary>
        /// The colour of the corporate layout (reports, ribbon, docking).
        /// </summary>
        public static Color LayoutColor
        {
            get
            {
                if (layoutColor == null)
                {
                    switch (Layout)
                    {
                        case CorporateDesign.Oblerio:
                            layoutColor = Color.FromRgb(0x00, 0x8C, 0x3C);
                            break;
                        case CorporateDesign.Mec:
                            layoutColor = Color.FromRgb(0x00, 0x5A, 0x9C);
                            break;
                        default:
                            layoutColor = Color.FromRgb(0xD2, 0x2D, 0x1E);
                            break;
                    }
                }
                return (Color)layoutColor;
            }
            set { layoutColor = value; }
        }

        public static string ReleaseVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// The release stamped into the projects this program saves: version "_" build date.
        /// </summary>
        public static string ReleaseVersionTS
        {
            get { return ReleaseVersion + "_" + File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToString("yyyyMMdd"); }
        }

        #region Resources

        /// <summary>
        /// Merges the resource dictionary fileName of this assembly into target; the first target
        /// given becomes the one texts are looked up in.
        /// </summary>
        public static void AddResource(ResourceDictionary target, string fileName)
        {
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri("/Lorralor.Assemble.ViewModel;component/" + fileName, UriKind.Relative);
            target.MergedDictionaries.Add(dictionary);
            if (resources == null)
                resources = target;
        }

        /// <summary>
        /// The text stored under key, or the key itself when no dictionary holds it.
        /// </summary>
        public static string GetResourceValue(string key)
        {
            return FindResourceValue(key, null);
        }

        /// <summary>
        /// The text under key in dictionary (a language's resources), else as GetResourceValue.
        /// </summary>
        public static string GetResourceValue(string key, ResourceDictionary dictionary)
        {
            return FindResourceValue(key, dictionary);
        }

        private static string FindResourceValue(string key, object dictionary)
        {
            if (string.IsNullOrEmpty(key))
                return string.Empty;
            string value = null;
            if (dictionary != null)
                value = FindText(dictionary, key);
            if (value == null && resources != null)
                value = FindText(resources, key);
            return value ?? key;
        }

        private static string FindText(object dictionary, string key)
        {
            ResourceDictionary resourceDictionary = (ResourceDictionary)dictionary;
            return resourceDictionary.Contains(key) ? resourceDictionary[key] as string : null;
        }

        public static string GetResourceViewModelValue(string key)
        {
            return GetResourceValue(key);
        }

        public static string GetResourceViewModelValue(string key, ResourceDictionary dictionary)
        {
            return FindResourceValue(key, dictionary);
        }

        /// <summary>
        /// The text under key, else the text under fallbackKey.
        /// </summary>
        public static string GetResourceViewModelValue(string key, string fallbackKey)
        {
            string value = GetResourceValue(key);
            return value == key ? GetResourceValue(fallbackKey) : value;
        }

        /// <summary>
        /// The resource name of a function block port type (its texts are "Logic.name.*").
        /// </summary>
        public static string GetResourceFB(string name)
        {
            return name;
        }

        public static string GetPropertyLabel(string propertyName)
        {
            return GetResourceValue("Property." + propertyName);
        }

        /// <summary>
        /// The label of a connector: the text "Logic.resourceName.ID.conId" of dictionary (a
        /// language's resources) or of the loaded resources.
        /// </summary>
        public static string GetConnectorLabel(string resourceName, byte conId)
        {
            return FindResourceValue("Logic." + resourceName + ".ID." + conId, null);
        }

        public static string GetConnectorLabel(string resourceName, byte conId, ResourceDictionary dictionary)
        {
            return FindResourceValue("Logic." + resourceName + ".ID." + conId, dictionary);
        }

        public static string GetConnectorLabel(string resourceName, string conKey, ResourceDictionary dictionary)
        {
            return FindResourceValue("Logic." + resourceName + ".ID." + conKey, dictionary);
        }

        /// <summary>
        /// The manual, per language.
        /// </summary>
        public static string GetHelpFileName()
        {
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string file = Path.Combine(folder, "Help", "Manual_" + (string.IsNullOrEmpty(Language) ? "Deutsch" : Language) + ".pdf");
            return File.Exists(file) ? file : Path.Combine(folder, "Help", "Manual.pdf");
        }

        /// <summary>
        /// The page of the manual that describes a port.
        /// </summary>
        public static int GetPortPage(int contentType)
        {
            int page;
            return int.TryParse(GetResourceValue("Help.Page.Visualization." + contentType), out page) ? page : 0;
        }

        public static int GetPortPage(Lorralor.Assemble.Model.Ports.PortTypes portType, byte configType)
        {
            int page;
            if (int.TryParse(GetResourceValue("Help.Page." + portType + "." + configType), out page))
                return page;
            return int.TryParse(GetResourceValue("Help.Page." + portType), out page) ? page : 0;
        }

        #endregion

        #region Licence, server and version

        /// <summary>
        /// Whether this designer's licence is activated (Validator); without it projects are
        /// limited to 32 data points. logRefusal logs when it is not.
        /// </summary>
        public static bool IsActivated(bool logRefusal = false)
        {
            Validator validator = Validator.GetInstance();
            bool activated = !validator.NoLicense && validator.SharedLicense != null && validator.SharedLicense.IsActivated;
            if (!activated && logRefusal)
                Lorralor.Core.Logging.Log.Info("The designer licence is not activated.");
            return activated;
        }

        public static void OnLicenseRefresh()
        {
            Raise(LicenseRefresh, null);
        }

        /// <summary>
        /// Whether the customer service of the open schema is configured; remembered in
        /// ActualServerStatus.
        /// </summary>
        public static ServerStatus GetServerStatus()
        {
            ServerStatus status;
            if (currentSchema == null || string.IsNullOrEmpty(currentSchema.ActiveCustomerServiceUrl))
                status = ServerStatus.Offline;
            else if (string.IsNullOrEmpty(currentSchema.ActiveCustomerServiceUser))
                status = ServerStatus.NotRegistered;
            else
                status = ServerStatus.Online;
            ActualServerStatus = status;
            return status;
        }

        public static void OnSchemaVersionChanged()
        {
            Raise(SchemaVersionChanged, currentSchema);
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// The file the user chose to save to, or null.
        /// </summary>
        public static string SaveFileDialog(string filter, string initialDirectory)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog { Filter = filter, InitialDirectory = initialDirectory };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// The file the user chose to open, or null; filter is a resource key or a filter.
        /// </summary>
        public static string OpenFileDialog(string filter, string initialDirectory)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = GetResourceValue(filter), InitialDirectory = initialDirectory };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        #endregion

        #region Requests to the main view

        private static void Raise(RssEventHandler handler, object sender)
        {
            if (handler != null)
                handler(sender);
        }

        public static void OnAcceptChanges()
        {
            Raise(AcceptChanges, null);
        }

        public static void OnCloseVisualizationViews()
        {
            Raise(CloseVisualizationViews, null);
        }

        public static void OnDeletePort(object port)
        {
            Raise(DeletePort, port);
        }

        public static void OnDeleteVisualizationBlock(object block)
        {
            Raise(DeleteVisualizationBlock, block);
        }

        public static void OnFocusDesigner()
        {
            Raise(FocusDesigner, null);
        }

        public static void OnFreeAssignments()
        {
            Raise(FreeAssignments, null);
        }

        public static void OnRefreshModulPin(object port)
        {
            Raise(RefreshModulPin, port);
        }

        /// <summary>
        /// Asks the main view to open schema (it opens the schema's file).
        /// </summary>
        public static void OpenSchemaRss(SchemaRss schema)
        {
            Raise(OpenSchema, schema);
        }

        public static void DoRefreshVisualization(bool complete)
        {
            Raise(RefreshVisualization, complete);
        }

        public static void SelectPortInLD(object port)
        {
            Raise(SelectPort, port);
        }

        /// <summary>
        /// The connections of the logic designer items of port, before the port changes.
        /// </summary>
        public static List<object> SaveConnectionsForPortInLD(object port)
        {
            SaveConnectionsHandler handler = SaveConnectionsForPort;
            return handler != null ? handler(port) : null;
        }

        /// <summary>
        /// parameter carries the port and what SaveConnectionsForPortInLD returned.
        /// </summary>
        public static void ReLoadConnectionsForPortInLD(object parameter)
        {
            Raise(ReLoadConnectionsForPort, parameter);
        }

        /// <summary>
        /// Sets a port back after its configuration was read again (the port's values).
        /// </summary>
        public static void ResetPorts(Lorralor.Assemble.ViewModel.Ports.PortBase port)
        {
            port.PortMfc.ResetValues(true);
            Raise(SelectPort, port);
        }

        #endregion
    }
}
