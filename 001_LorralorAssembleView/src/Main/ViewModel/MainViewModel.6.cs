/*
 * Command handlers of the main view model, each acting on the schema held in Globals.CurrentSchema
 * and each wrapping its work in a try/catch that logs failures through VCCode.Error. Most handlers
 * only open a modal dialog for a connection type, or run a WorkerTasks job, on that schema. The
 * export handlers first refuse schemas that still have unassigned ports, and some also require
 * activation, before calling AcceptCurrentChanges and starting the export. The PDF documentation
 * export captures an image of every visualization block. To do that it temporarily hides grid
 * lines and switches DesignerGlobals.CurrentDesignerPanel, and it restores both in its finally
 * block.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.View.Classes;

using Lorralor.Core.Logging;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Common.Errors;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Modules.Assignment;

using Lorralor.Assemble.Model.ProtocolModel;
using Lorralor.Assemble.Model.Logicdesigner;
using Lorralor.Assemble.Model.Resources;

using Lorralor.Assemble.View.LogicDesigner.Designer;
using Lorralor.Assemble.View.VisualDesigner.Designer;
using Lorralor.Assemble.View.LogicDesigner.SystemFields;
using Lorralor.Assemble.Model.Visualize.Standard;
using Lorralor.Assemble.View.LogicDesigner.BlockTypes.Base;
using Lorralor.Assemble.View.LogicDesigner.BlockTypes.Base.SpecialBlocks;
using Lorralor.Assemble.View.LogicDesigner.BlockTypes.Base.SpecialBlocks.Visualization;

using VCCode = Lorralor.Core.Logging.Log;
using DesignerGlobals = Lorralor.Assemble.View.VisualDesigner.Designer.DesignerGlobals;
using Lorralor.Assemble.Model.Visualize.Helper;
using Lorralor.Assemble.ViewModel.Visualize;
using Lorralor.Assemble.ViewModel.Visualize.Web;
using Lorralor.Assemble.Model.Visualize.Web;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Visualize;
using Lorralor.Assemble.Model.SystemVariables;
using System.Windows.Documents;
using Lorralor.Assemble.Model.Connect;
using Microsoft.Win32;
using System.Diagnostics;
using Lorralor.Assemble.View.Controls.VisualDesigner;
using LorraLor.Framework.ModuleDesigner.View.Controls.VisualDesigner;
using LorraLor.Framework.ModuleDesigner.View.Controls.VisualDesigner.Wizards;
using Lorralor.Assemble.Model.Visualize.iWatch;
using LorraLor.Framework.ModuleDesigner.Model.Visualize.Web;
using Lorralor.Core;
using LorraLor.Framework.ModuleDesigner.Model.Visualize;
using Application = System.Windows.Application;
using LorraLor.Framework.ModuleDesigner.ViewModel.Visualize.Web;
using MessageBox = System.Windows.MessageBox;

namespace Lorralor.Assemble.View.Main.ViewModel {
    public partial class MainViewModel : Lorralor.Assemble.ViewModel.ViewModelBase, IInitialized {
        /// <summary>
        /// Builds the documentation PDF by capturing one screenshot per visualization block and
        /// handing the list to the schema. Shared designer state is changed during the loop and put
        /// back in finally, so a failure part way through still leaves the designer as it was.
        /// </summary>
        void ExportDocuPDF_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The wait window is created outside the try so that finally can always close it.
            WaitWindow ww = null;
            ww = new WaitWindow();
            ww.Show();
            // DoEvents lets pending UI work, such as drawing the wait window, run before the
            // capture loop keeps the UI thread busy.
            Application.Current.DoEvents();
            // Created before the try so that finally can clear the images even when the export
            // throws.
            List<VisualizationScreenshot> screenshots = new List<VisualizationScreenshot>();
            // The panel the user is looking at is saved here, because the loop replaces
            // CurrentDesignerPanel with each panel it captures.
            DesignerPanel backupPanel = DesignerGlobals.CurrentDesignerPanel;
            // Records whether this method hid the grid, so grid lines are shown again only if they
            // were visible to begin with.
            bool gridhid = false;
            try
            {
                SchemaRss schema = Globals.CurrentSchema;
                // Grid lines are hidden before capturing so that the screenshots show only the
                // canvas content.
                if (ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.IsGridVisible == true)
                {
                    ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.HideGridLines();
                    gridhid = true;
                }
                // Blocks are visited in ascending Position, so the screenshot list and the PDF
                // follow that order. OrderBy is stable, so blocks with equal Position keep their
                // order in the collection.
                foreach (VisualizationBlock block in schema.FunctionBlock.VisualizationBlocks.OrderBy(i => i.Position))
                {
                    // An existing panel whose canvas already shows this block (matched by ID) is
                    // reused. Only when none exists is a new one set up through SetPanel.
                    DesignerPanel panel = DesignerGlobals.DesignerPanels.FirstOrDefault((i => i.DesignerCanvas.VisualizationBlock.ID == block.ID));
                    if (panel == null)
                        panel = ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.SetPanel(block);
                    // If SetPanel also returns null, the block is skipped and has no screenshot in
                    // the PDF.
                    if (panel != null)
                    {
                        // The panel is made current while its canvas is rendered. The original
                        // panel is put back in finally.
                        DesignerGlobals.CurrentDesignerPanel = panel;
                        Image image = new Image();
                        // The canvas is rendered to an image source with the arguments 600 and 380
                        // and wrapped in a WPF Image control.
                        image.Source = panel.DesignerCanvas.GetImageFromUIElement(600, 380);
                        // Each screenshot pairs the captured image with the block taken from the
                        // panel's canvas, which is the one matched by ID above.
                        VisualizationScreenshot screenie = new VisualizationScreenshot()
                        {
                            Block = panel.DesignerCanvas.VisualizationBlock,
                            Screenshot = image
                        };
                        screenshots.Add(screenie);
                    }
                }
                if (gridhid)
                {
                    ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.ShowGridLines();
                }
                // Runs only after every block has been captured, and receives the screenshots in
                // Position order.
                schema.ExportDocumentationToPDF(screenshots);
            }
            catch (Exception err)
            {
                // Failures are only logged here and no message box is shown, unlike the clone and
                // save handlers.
                VCCode.Error("Error at ExportDocuPDF_Executed: ", err);
            }
            finally
            {
                // Clearing each Image's Source drops its reference to the rendered bitmap. This
                // runs for every captured screenshot, whether or not the export succeeded.
                foreach (VisualizationScreenshot screenie in screenshots)
                {
                    screenie.Screenshot.Source = null;
                }
                if (gridhid)
                {
                    ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.ShowGridLines();
                }
                // Puts back the panel that was current before the export, so the user returns to
                // the same view.
                DesignerGlobals.CurrentDesignerPanel = backupPanel;
                // The wait window is closed on every path, including after a logged exception.
                ww.Close();
                ww = null;
            }
        }

        /// <summary>
        /// Saves the current schema as a new system through the same worker path as SaveAsSystem,
        /// but applies a data point limit first when the activation check fails.
        /// </summary>
        void CloneSystem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Without activation, a schema with more than 32 data points is refused: 33 shows
                // the message and returns before saving, while 32 passes on to the save.
                if (!Globals.IsActivated(true))
                {
                    if (Globals.CurrentSchema.GetDataPoints() > 32)
                    {
                        MessageBox.Show(Application.Current.MainWindow, Globals.GetResourceValue("Abo.TooManyDataPointsInfo"), Globals.GetResourceValue("Abo.InvalidVersion"), MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                // Pending edits are accepted first so the saved copy includes them.
                AcceptCurrentChanges();
                SchemaRss schema = Globals.CurrentSchema;
                // OpenFile is set to false before each save-as run started from this file, because
                // RunSaveAsSystem reads shared WorkerTasks state rather than a parameter.
                WorkerTasks.OpenFile = false;
                WorkerTasks.RunSaveAsSystem(schema);
            }
            catch (Exception err)
            {
                // The stack trace is shown as the message body, with the exception message as the
                // caption, and the error is then logged.
                MessageBox.Show(err.StackTrace, err.Message, MessageBoxButton.OK, MessageBoxImage.Hand);
                VCCode.Error("Error at CloneSystem_Executed: ", err);
            }
        }

        /// <summary>
        /// Delegates the whole reset of port IDs to the schema; errors are shown to the user and
        /// logged.
        /// </summary>
        void ResetIds_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Globals.CurrentSchema.ResetPortIds();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.StackTrace, err.Message, MessageBoxButton.OK, MessageBoxImage.Hand);
                VCCode.Error("Error at ResetIds_Executed: ", err);
            }
        }

        /// <summary>
        /// Same sequence as CloneSystem_Executed, with no activation or data point check.
        /// </summary>
        void SaveAsSystem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                AcceptCurrentChanges();
                SchemaRss schema = Globals.CurrentSchema;
                WorkerTasks.OpenFile = false;
                WorkerTasks.RunSaveAsSystem(schema);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.StackTrace, err.Message, MessageBoxButton.OK, MessageBoxImage.Hand);
                VCCode.Error("Error at SaveAsSystem_Executed: ", err);
            }
        }
        /// <summary>
        /// The four LoadConfig handlers differ only in the connection type passed to
        /// LoadConfigWindow. The dialog does the loading against the current schema.
        /// </summary>
        void LoadConfigNetwork_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                LoadConfigWindow dlg = new LoadConfigWindow(ConnectionTypes.Network, (Globals.CurrentSchema));
                dlg.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at LoadConfigNetwork_Executed: ", err);
            }
        }
        void LoadConfigUSB_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                LoadConfigWindow dlg = new LoadConfigWindow(ConnectionTypes.USB, (Globals.CurrentSchema));
                dlg.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at LoadConfigUSB_Executed: ", err);
            }
        }
        void LoadConfigSD_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                LoadConfigWindow dlg = new LoadConfigWindow(ConnectionTypes.SD, (Globals.CurrentSchema));
                dlg.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at LoadConfigSD_Executed: ", err);
            }
        }
        /// <summary>
        /// The webserver variant alone requires activation, and returns silently when IsActivated
        /// reports false.
        /// </summary>
        void LoadConfigWebserver_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {

                if (!Globals.IsActivated())
                    return;
                LoadConfigWindow dlg = new LoadConfigWindow(ConnectionTypes.Webserver, (Globals.CurrentSchema));
                dlg.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at LoadConfigWebserver_Executed: ", err);
            }
        }
        #region Export Schema
        /// <summary>
        /// Exports over the network after two checks. Unassigned ports block the export outright.
        /// An online schema that has never been web-exported asks the user to confirm first.
        /// </summary>
        void ExportByNetwork_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Any unassigned port blocks the export. The user is told why and no dialog is
                // opened.
                if (Globals.CurrentSchema.GetUnAssignedPorts().Count > 0)
                {
                    MessageBox.Show(Globals.GetResourceValue("Message.HasUnassignedEA"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.InvalidAction"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                var export = true;
                // WebExportDate equal to DateTime.MinValue marks a schema that was never
                // web-exported. Only that case, together with IsOnline, asks for confirmation.
                if ((Globals.CurrentSchema as SchemaMfc).IsOnline == true && Globals.CurrentSchema.WebExportDate == DateTime.MinValue)
                {
                    MessageBoxResult dlgResult = MessageBox.Show(Globals.GetResourceValue("Message.OnlineButNotExported"), Globals.GetResourceValue("Lorralor.Assemble.View.Controls.ImportSystem.ImportSettings"), MessageBoxButton.YesNo, MessageBoxImage.Question);
                    // Answering No sets export to false, so the handler ends without accepting
                    // changes or opening the dialog.
                    export = (dlgResult == MessageBoxResult.Yes || dlgResult == MessageBoxResult.OK);
                }

                if (export == true)
                {
                    // AcceptCurrentChanges runs only once all checks have passed, just before the
                    // export dialog takes the schema.
                    AcceptCurrentChanges();
                    ExportSystemWindow dlg = new ExportSystemWindow(ConnectionTypes.Network, (Globals.CurrentSchema));
                    dlg.ShowDialog();
                }
            }
            catch (Exception err)
            {
                VCCode.Error("Error at ExportByNetwork_Executed: ", err);
            }
        }
        /// <summary>
        /// Same checks and flow as ExportByNetwork_Executed, with the USB connection type.
        /// </summary>
        void ExportByUSB_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (Globals.CurrentSchema.GetUnAssignedPorts().Count > 0)
                {
                    MessageBox.Show(Globals.GetResourceValue("Message.HasUnassignedEA"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.InvalidAction"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                var export = true;
                if ((Globals.CurrentSchema as SchemaMfc).IsOnline == true && Globals.CurrentSchema.WebExportDate == DateTime.MinValue)
                {
                    MessageBoxResult dlgResult = MessageBox.Show(Globals.GetResourceValue("Message.OnlineButNotExported"), Globals.GetResourceValue("Lorralor.Assemble.View.Controls.ImportSystem.ImportSettings"), MessageBoxButton.YesNo, MessageBoxImage.Question);
                    export = (dlgResult == MessageBoxResult.Yes || dlgResult == MessageBoxResult.OK);
                }

                if (export == true)
                {
                    AcceptCurrentChanges();
                    ExportSystemWindow dlg = new ExportSystemWindow(ConnectionTypes.USB, (Globals.CurrentSchema));
                    dlg.ShowDialog();
                }
            }
            catch (Exception err)
            {
                VCCode.Error("Error at ExportByUSB_Executed: ", err);
            }

        }
        /// <summary>
        /// Same checks and flow as ExportByNetwork_Executed, with the SD connection type.
        /// </summary>
        void ExportBySD_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (Globals.CurrentSchema.GetUnAssignedPorts().Count > 0)
                {
                    MessageBox.Show(Globals.GetResourceValue("Message.HasUnassignedEA"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.InvalidAction"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                var export = true;
                if ((Globals.CurrentSchema as SchemaMfc).IsOnline == true && Globals.CurrentSchema.WebExportDate == DateTime.MinValue)
                {
                    MessageBoxResult dlgResult = MessageBox.Show(Globals.GetResourceValue("Message.OnlineButNotExported"), Globals.GetResourceValue("Lorralor.Assemble.View.Controls.ImportSystem.ImportSettings"), MessageBoxButton.YesNo, MessageBoxImage.Question);
                    export = (dlgResult == MessageBoxResult.Yes || dlgResult == MessageBoxResult.OK);
                }

                if (export == true)
                {
                    AcceptCurrentChanges();
                    ExportSystemWindow dlg = new ExportSystemWindow(ConnectionTypes.SD, (Globals.CurrentSchema));
                    dlg.ShowDialog();
                }

            }
            catch (Exception err)
            {
                VCCode.Error("Error at ExportBySD_Executed: ", err);
            }
        }
        /// <summary>
        /// The webserver export requires activation and unassigned-port checking, but has no
        /// online/never-exported confirmation, unlike the network, USB and SD exports.
        /// </summary>
        void ExportByWebserver_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!Globals.IsActivated())
                    return;
                if (Globals.CurrentSchema.GetUnAssignedPorts().Count > 0)
                {
                    MessageBox.Show(Globals.GetResourceValue("Message.HasUnassignedEA"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.InvalidAction"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                AcceptCurrentChanges();
                ExportSystemWindow dlg = new ExportSystemWindow(ConnectionTypes.Webserver, (Globals.CurrentSchema));
                dlg.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at ExportByWebserver_Executed: ", err);
            }
        }

        /// <summary>
        /// Runs the export directly through WorkerTasks, with no dialog. Only ExportVisu is set, no
        /// connection type is given, and the main window serves as the export window and is not
        /// closed.
        /// </summary>
        void ExportVisuStandard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (Globals.CurrentSchema.GetUnAssignedPorts().Count > 0)
                {
                    MessageBox.Show(Globals.GetResourceValue("Message.HasUnassignedEA"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.InvalidAction"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                AcceptCurrentChanges();
                WorkerTasks.RunExportSystem(new ExportOptions() { Schema = Globals.CurrentSchema, ExportToServer = false, ExportVisu = true, ExportVisuByNetwork = false, ExportVisuByWeb = false, ExportWebvisu = false, ConnectionType = ConnectionTypes.Empty, ExportWindow = Application.Current.MainWindow, CloseWindow = false });
            }
            catch (Exception err)
            {
                VCCode.Error("Error at ExportByWebserver_Executed: ", err);
            }
        }
        /// <summary>
        /// Opens the export dialog with ConnectionTypes.Empty, leaving the transport choice to
        /// ExportSystemWindow.
        /// </summary>
        void ExportVisuStandardNetwork_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (Globals.CurrentSchema.GetUnAssignedPorts().Count > 0)
                {
                    MessageBox.Show(Globals.GetResourceValue("Message.HasUnassignedEA"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.InvalidAction"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                AcceptCurrentChanges();
                ExportSystemWindow dlg = new ExportSystemWindow(ConnectionTypes.Empty, (Globals.CurrentSchema));
                dlg.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at ExportByWebserver_Executed: ", err);
            }
        }
        /// <summary>
        /// Like ExportVisuStandard_Executed, but requires activation and sets only ExportVisuByWeb
        /// instead of ExportVisu.
        /// </summary>
        void ExportVisuStandardWebserver_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!Globals.IsActivated())
                    return;
                if (Globals.CurrentSchema.GetUnAssignedPorts().Count > 0)
                {
                    MessageBox.Show(Globals.GetResourceValue("Message.HasUnassignedEA"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.InvalidAction"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                AcceptCurrentChanges();
                WorkerTasks.RunExportSystem(new ExportOptions() { Schema = Globals.CurrentSchema, ExportToServer = false, ExportVisu = false, ExportVisuByNetwork = false, ExportVisuByWeb = true, ExportWebvisu = false, ConnectionType = ConnectionTypes.Empty, ExportWindow = Application.Current.MainWindow, CloseWindow = false });
            }
            catch (Exception err)
            {
                VCCode.Error("Error at ExportByWebserver_Executed: ", err);
            }
        }

        /// <summary>
        /// Web visualization export: requires activation, checks for unassigned ports, then runs
        /// the worker with ExportVisuByWeb and ExportWebvisu set.
        /// </summary>
        void ExportVisuWeb_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!Globals.IsActivated())
                    return;
                if (Globals.CurrentSchema.GetUnAssignedPorts().Count > 0)
                {
                    MessageBox.Show(Globals.GetResourceValue("Message.HasUnassignedEA"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.InvalidAction"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                AcceptCurrentChanges();
                var exportOptions = new ExportOptions() { Schema = Globals.CurrentSchema, ExportToServer = false, ExportVisu = false, ExportVisuByNetwork = false, ExportVisuByWeb = true, ExportWebvisu = true, ConnectionType = ConnectionTypes.Empty, ExportWindow = Application.Current.MainWindow, CloseWindow = false };
                // For a schema of type Visualization the options switch to ExportOverview and turn
                // ExportWebvisu off. Any other schema type keeps ExportWebvisu true and
                // ExportOverview unset.
                if (Globals.CurrentSchema.SchemaType == SchemaTypes.Visualization)
                {
                    exportOptions.ExportOverview = true;
                    exportOptions.ExportWebvisu = false;
                }
                WorkerTasks.RunExportSystem(exportOptions);
            }
            catch (Exception err)
            {
                VCCode.Error("Error at ExportByWebserver_Executed: ", err);
            }
        }
        #endregion
        #region Import Schema
        /// <summary>
        /// The import handlers differ only in the connection type given to ImportSystemWindow. None
        /// of them checks ports or accepts pending changes first.
        /// </summary>
        void ImportByNetwork_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ImportSystemWindow dlg = new ImportSystemWindow(ConnectionTypes.Network, (Globals.CurrentSchema));
                dlg.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at ImportByNetwork_Executed: ", err);
            }
        }
        void ImportByUSB_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ImportSystemWindow dlg = new ImportSystemWindow(ConnectionTypes.USB, (Globals.CurrentSchema));
                dlg.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at ImportByUSB_Executed: ", err);
            }
        }
        void ImportBySD_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ImportSystemWindow dlg = new ImportSystemWindow(ConnectionTypes.SD, (Globals.CurrentSchema));
                dlg.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at ImportBySD_Executed: ", err);
            }
        }
        /// <summary>
        /// As with the other webserver commands, import requires activation and returns silently
        /// without it.
        /// </summary>
        void ImportByWebserver_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!Globals.IsActivated())
                    return;
                ImportSystemWindow dlg = new ImportSystemWindow(ConnectionTypes.Webserver, (Globals.CurrentSchema));
                dlg.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at ImportByWebserver_Executed: ", err);
            }
        }
        #endregion
        #region Hardware Settings
        /// <summary>
        /// The schema's COM ports are disconnected before the module addressing dialog opens, and
        /// nothing reconnects them here.
        /// </summary>
        private void AddressModules_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                (Globals.CurrentSchema as SchemaMfc).DisconnectComPorts();
                AddressModulesWindow dlg = new AddressModulesWindow(Globals.CurrentSchema);
                dlg.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at AddressModules_Executed: ", err);
            }
        }
        #region Interface
        /// <summary>
        /// Inserting an interface is handled entirely by InsertInterfaceDialog on the current
        /// schema.
        /// </summary>
        private void AddInterface_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Controls.Hardware.InsertInterfaceDialog dlg = new Controls.Hardware.InsertInterfaceDialog(Globals.CurrentSchema);
                dlg.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at AddInterface_Executed: ", err);
            }
        }
        private void DeleteInterface_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }
        #endregion
        #region Module
        /// <summary>
        /// Inserting a device is handled entirely by InsertDeviceDialog on the current schema.
        /// </summary>
        private void AddModule_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Controls.Hardware.InsertDeviceDialog dlg = new Controls.Hardware.InsertDeviceDialog(Globals.CurrentSchema);
                dlg.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at AddModule_Executed: ", err);
            }
        }
        private void DeleteModule_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }
        #endregion
        /// <summary>
        /// Asks HWSeriesManager which devices the schema needs for its hardware series, then lets
        /// the user add them through the AddAutoModuls dialog.
        /// </summary>
        private void AutoAddModules_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                AssignablePortTypes systemType;
                // GetNeededDevices returns the needed devices as ModulDummy entries and also
                // reports a port type through the out parameter. Only the list is passed on.
                List<ModulDummy> dummies = HWSeriesManager.GetNeededDevices(Globals.CurrentSchema, Globals.CurrentSchema.HWSerie, out systemType);
                Controls.Hardware.AddAutoModuls Automodules = new Controls.Hardware.AddAutoModuls(Globals.CurrentSchema, dummies);
                Automodules.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at AutoAddModules_Executed: ", err);
            }
        }
        /// <summary>
        /// Module discovery over USB runs inside the FindModulesByUsb dialog for the current
        /// schema.
        /// </summary>
        private void FindModulesUsb_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Controls.Hardware.FindModulesByUsb FindModules = new Controls.Hardware.FindModulesByUsb(Globals.CurrentSchema);
                FindModules.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at FindModulesUsb_Executed: ", err);
            }
        }
        /// <summary>
        /// Module discovery through ADS runs inside the FindModulesByAds dialog; the log text names
        /// FindModulesByAds_Executed.
        /// </summary>
        private void FindModulesAds_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Controls.Hardware.FindModulesByAds FindModulesAds = new Controls.Hardware.FindModulesByAds(Globals.CurrentSchema);
                FindModulesAds.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at FindModulesByAds_Executed: ", err);
            }
        }

        /// <summary>
        /// Opens the CheckAdsModules dialog for the current schema.
        /// </summary>
        private void CheckModulesAds_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Controls.Hardware.CheckAdsModules CheckAdsModules = new Controls.Hardware.CheckAdsModules(Globals.CurrentSchema);
                CheckAdsModules.ShowDialog();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at CheckModulesAds_Executed: ", err);
            }
        }
        
        #endregion

        /// <summary>
        /// Auto-assigns ports through the assignment list of the logic designer.
        /// </summary>
        private void AutoAssignPorts_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // DesignerGlobals here is the logic designer's class, named in full, because the
                // short name is aliased to the visual designer's DesignerGlobals at the top of the
                // file.
                LogicDesigner.Designer.DesignerGlobals.AssignmentList.AutoAssignPorts();
            }
            catch (Exception err)
            {
                VCCode.Error("Error at AutoAssignPorts_Executed: ", err);
            }
        }

    }
}
