/*
 * Covers the main view model's one-time startup and template opening. Initialize is guarded by
 * _isInitialized, and in design mode it only sets that flag. Otherwise it takes the Saver and
 * Loader from the ContentModules instance, hands the Loader to SchemaFileSynchronization and
 * subscribes to the save events. It then creates a new Rss schema and binds the application and
 * ribbon commands. OpenTemplate delegates to that Loader.
 */
using Lorralor.Assemble.View.LogicDesigner.Designer;
using Lorralor.Assemble.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.View.Classes;

namespace Lorralor.Assemble.View.Main.ViewModel
{
    public partial class MainViewModel : ViewModelBase, IInitialized
    {
        #region Public Properties
        #region IsInitialized

        public bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
        }

        #endregion
        #endregion
        #region Initialization

        private void SetRibbonCommandBindings()
        {
            // Each ribbon entry pairs a simulation command from RssDesignerCanvas with a localized
            // label and an image resource path.
            Globals.ApplicationEventConnector.AddRibbonCommand(RssDesignerCanvas.StartSimulation, Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Simulation.Start"), "/Resources;component/Images/play_clock_32.png");
            Globals.ApplicationEventConnector.AddRibbonCommand(RssDesignerCanvas.StopSimulation, Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Simulation.Stop"), "/Resources;component/Images/stop_clock_32.png");
        }

        public void Initialize()
        {
            // Repeated calls do nothing, so the Saver events are not subscribed twice, which would
            // run each handler twice per save.
            if (IsInitialized == false)
            {
                if(Globals.IsDesignMode == false)
                {
                    Saver = ContentModules.GetInstance().Saver;
                    Loader = ContentModules.GetInstance().Loader;
                    SchemaFileSynchronization.Loader = Loader;

                    Saver.SchemaSaved += Saver_SchemaSaved;
                    Saver.SchemaSaving += Saver_SchemaSaving;

                    SetNewSchema(SchemaTypes.Rss, null, false);
                    
                    SetApplicationCommandBindings();
                    SetRibbonCommandBindings();
                }
                // The flag is set in design mode too, so a later call never performs the skipped
                // setup.
                _isInitialized = true;
            }
        }

        #endregion
        #region Command Handling

        #region OpenTemplate
        /// <summary>
        /// Diese Methode kann verwendet werden, wenn nicht der Loader verwendet werden soll oder kann, 
        /// um einen Vorlage zu laden. Sie entspricht et.what dem Befehl 'Neu' im Officeumfleld für die
        /// Erstellung eines Dokumentes anhand einer Vorlage
        /// </summary>
        internal SchemaRss OpenTemplate()
        {
            // Relies on Loader having been set, which Initialize does only outside design mode.
            return Loader.OpenTemplate();
        }
        #endregion
        #endregion
    }
}
