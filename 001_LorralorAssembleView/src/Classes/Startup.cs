using System.ComponentModel;
using System.Windows;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.View.SchemaManager.View;
using Lorralor.Assemble.View.LogicDesigner.View;
using Lorralor.Assemble.View.VisualDesigner.View;
using Lorralor.Assemble.ViewModel.ExportImport;
using Lorralor.Assemble.ViewModel;
using System.Diagnostics;

namespace Lorralor.Assemble.View.Classes
{
   public class Startup
    {
        /// <summary>
        /// The splash screen is created when the Startup type is first used.
        /// </summary>
        public static SplashScreen SplashStart = new SplashScreen("SplashScreen.gif");
      
        

        /// <summary>
        /// The File which is opend when the Program starts (Especially via Commandline)
        /// </summary>
        public static string StartFileName { get; set; }            

    }


    /// <summary>
    /// Container for all content workflow modules
    /// </summary>
    class ContentModules : IInitialized
    {
        #region Members

        /// <summary>
        /// Lazily created singleton. Dispose resets it so the next GetInstance returns a new,
        /// uninitialized container.
        /// </summary>
        private static ContentModules _instance;
        private static object _syncLock = new object();
        private bool _isInitialized;

        #endregion //members
        #region Properties

        /// <summary>
        /// Gets or sets instance of Schema Manager.
        /// </summary>
        internal SchemaManagerView SchemaManager { get; private set; }

        /// <summary>
        /// Gets or sets instance of Logic Designer.
        /// </summary>
        internal LogicDesignerView LogicDesigner { get; private set; }

        /// <summary>
        /// Gets or sets instance of Visual Designer.
        /// </summary>
        internal VisualDesignerView VisualDesigner { get; private set; }
        #endregion //properties
        /// <summary>
        /// Gets instance of object of type ContentModules.
        /// </summary>
        /// <returns></returns>
        internal static ContentModules GetInstance()
        {
            // Double-checked locking, as in RibbonCommands.GetInstance.
            if (_instance == null)
            {
                lock (_syncLock)
                {
                    if (_instance == null)
                    {
                        _instance = new ContentModules();
                    }
                }
            }
            return _instance;
        }      

        #region Shared specific document types

        /// <summary>
        /// Gets Saver instance.
        /// </summary>
        public IExport Saver { get; private set; }

        /// <summary>
        /// Gets Loader instance.
        /// </summary>
        public IImport Loader { get; private set; }

        #endregion

        #region IInitialized Members

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        /// <summary>
        /// Initializes all modules.
        /// </summary>
        public void Initialize()
        {
            // Runs only once. Modules are created a single time and share one Saver and one
            // Loader.
            if (!IsInitialized)
            {
                // Initialize central functionality
                Saver = new BinaryExport();
                Loader = new BinaryImport();

                // Create all modules
                Globals.Mode = AssembleMode.OverView;
                // Globals.Mode is set to the matching mode around each module's construction. Keep
                // this order when adding modules.
                SchemaManager = new SchemaManagerView(Loader, Saver);

                Globals.Mode = AssembleMode.LogicDesigner;
                LogicDesigner = new LogicDesignerView(Loader, Saver);


                Globals.Mode = AssembleMode.VisualDesigner;
                VisualDesigner = new VisualDesignerView(Loader, Saver);
                
                // Mode is left at OverView once all modules exist.
                Globals.Mode = AssembleMode.OverView;
            
                _isInitialized = true;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a logging view instance to be covered by the view model.
        /// </summary>
        /// <param name="logView"></param>
        /// <returns></returns>
        public static void InitializeLogging(ILogView logView)
        {
            // Only a TextBox log control is handled. Any other control, or a null view, is left
            // untouched.
            if (logView != null && logView.LogControl is System.Windows.Controls.TextBox)
            {
                System.Windows.Controls.TextBox logBox = logView.LogControl as System.Windows.Controls.TextBox;
                // make sure log box does not become unnecessarily large
                logBox.TextChanged += (sender, args) =>
                {
                    // Keeps only the last 50000 characters. For example, 50120 characters drop the
                    // first 120. Setting Text raises TextChanged again, but at exactly 50000 the
                    // substring keeps everything, so it stops there.
                    if (logBox.Text.Length >= 50000)
                    {
                        logBox.Text = logBox.Text.Substring(logBox.Text.Length - 50000);
                    }
                };

                logBox.IsReadOnly = true;
                logBox.VerticalAlignment = VerticalAlignment.Stretch;
                logBox.VerticalContentAlignment = VerticalAlignment.Stretch;
                logBox.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
                logBox.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
                // Removes every existing trace listener, including the default one, so trace
                // output goes only to the log box.
                Trace.Listeners.Clear();

                // add log-text listener as trace listener
                Trace.Listeners.Add(new Lorralor.Core.Controls.Wpf.TextBoxTraceListener(logBox));

            }
        }

        /// <summary>
        /// Hide All Content Controls
        /// </summary>
        public void HideContentControls()
        {
            
            // Requires Initialize to have run first; otherwise the module properties are null.
            SchemaManager.Visibility = Visibility.Hidden;
            LogicDesigner.Visibility = Visibility.Hidden;
            VisualDesigner.Visibility = Visibility.Hidden;
            
        }
        
        internal static void Dispose()
        {
            // If no instance exists, GetInstance creates one before the fields are cleared.
            GetInstance().LogicDesigner = null;
            GetInstance().SchemaManager = null;
            GetInstance().VisualDesigner = null;
            GetInstance().Loader = null;
            GetInstance().Saver = null;
            _instance = null;
        }
    }
}
