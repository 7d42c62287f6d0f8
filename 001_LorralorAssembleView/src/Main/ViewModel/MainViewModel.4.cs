/*
 * Handles the main window's routed commands: the Executed handlers open dialogs, jump to or delete
 * ports and function blocks, open the schema folder, mail or upload the schema file, and the
 * Enabled handlers decide through CanExecute whether those commands are offered. Every handler
 * reads shared state from Globals, mainly Mode and CurrentSchema, and port and function-block
 * edits are passed on to the Logic Designer view model obtained from ContentModules.GetInstance().
 * The command parameter, or for function blocks the original source, must be of the expected type;
 * otherwise the handler does nothing. Each Executed handler and the three port helpers wrap their
 * work in try/catch, so a failure never reaches WPF command routing; the schema-file, mail,
 * customer and upload handlers write it to Log, the rest drop it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Forms;
using Lorralor.Core.Logging;
using Lorralor.DAL.Security;
using Lorralor.Assemble.ViewModel.ViewModel;
using Lorralor.Assemble.View.View;
using Lorralor.Assemble.ViewModel.Common;
using ZENVOTRO3 = Lorralor.Assemble.Model;
using System.ComponentModel;
using System.IO;
using VLCON = Lorralor.Assemble.Model.Connect;
using VLPO = Lorralor.Assemble.ViewModel.Ports;
using VM = Lorralor.Assemble.ViewModel;
using VLD1 = Lorralor.Assemble.View.LogicDesigner.Designer;
using VLCC = Lorralor.Assemble.View.CustomerManager;
using VLCC1 = Lorralor.Assemble.View.CustomerManager.GlobalMethods;
using VLV1 = Lorralor.Assemble.View.Controls;
using VLV2 = Lorralor.Assemble.View.Controls.DlgBoxes;
using VLVC = Lorralor.Assemble.View.Classes;
using VLMAIL = Lorralor.Assemble.View.Common.Mail;
using System.Windows.Shapes;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.View.Main.View;
using MainViewModel = Lorralor.Assemble.View.Main.ViewModel.MainViewModel;
using VLV1LDC = Lorralor.Assemble.View.LogicDesigner.Controls;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;
using MessageBoxImage = System.Windows.MessageBoxImage;
using VLC1 = Lorralor.Assemble.Model.Communication.Interfaces;
using WpfViewModel = Lorralor.DAL.ViewModel;
using VLV1MAIN = Lorralor.Assemble.View.Controls.DlgBoxes.PropertyWindow;
using Lorralor.Assemble.View.Common.Classes;
using VLV2R = Lorralor.Assemble.View.Controls.DlgBoxes.ResultControls;
using VLV1UC = Lorralor.Assemble.View.Controls.DlgBoxes.UpdateComponents;
using VLCC2 = Lorralor.Assemble.View.CustomerManager.TabCustomer;
using VLP1 = Lorralor.Assemble.Model.Ports;
using VLPM1 = Lorralor.Assemble.Model.Modules;

namespace Lorralor.Assemble.View.Main.ViewModel
{
    public partial class MainViewModel : VM.ViewModelBase, IInitialized
    {
        /// <summary>
        /// Shows the points list for the current schema in a modal window; the schema is assigned
        /// before the window opens, so the list is bound when it first renders.
        /// </summary>
        private void ShowPointsWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                VLV1.PointsWindow wndPointsWindow = new VLV1.PointsWindow();
                wndPointsWindow.Schema = Globals.CurrentSchema;

                Window window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Points"));
                // The width is fixed at 600 while the height follows the content, so a longer
                // points list makes a taller window rather than a wider one.
                window.SizeToContent = SizeToContent.Height;
                window.Width = 600;
                window.Content = wndPointsWindow;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }

        private void List_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // List commands are available in LogicDesigner or Zallavo mode, and only while the
            // current schema is neither running nor starting. Any other mode, or no schema at all,
            // disables them.
            if ((Globals.Mode == AssembleMode.LogicDesigner ||
            Globals.Mode == AssembleMode.Zallavo))
                if (Globals.CurrentSchema != null && !Globals.CurrentSchema.IsRunning && !Globals.CurrentSchema.IsStarting)
                {
                    e.CanExecute = true; return;
                }
            e.CanExecute = false;
        }

        /// <summary>
        /// Lists every link of the port passed as the command parameter, in a modal window; a
        /// parameter that is not a PortBase, including null, shows nothing.
        /// </summary>
        private void ShowLinks_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                VLPO.PortBase port = e.Parameter as VLPO.PortBase;
                if (port != null)
                {
                    ////Save changes
                    VLD1.DesignerGlobals.LogicDesignerViewModel.SaveAllDesignerItems();
                    // The dictionary maps a string key to an int per link and is handed to the
                    // list control unchanged, so its content and order are whatever GetLinks
                    // returns.
                    Dictionary<string, int> links = Globals.CurrentSchema.GetLinks(port);
                    VLV1.Lists.ListLinks listLinks = new VLV1.Lists.ListLinks();
                    listLinks.Items = links;

                    // The window title is a resource format string filled with the port's display
                    // name, so the resource must contain a {0} placeholder.
                    Window window = Helper.GetApplicationWindow(string.Format(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.Links"),
                        port.DisplayCustomPortNameFB));
                    window.ResizeMode = ResizeMode.CanResizeWithGrip;
                    // Manual sizing with equal minimum and start sizes opens the window at 300 by
                    // 350 and lets the grip enlarge it but never shrink it below that.
                    window.SizeToContent = SizeToContent.Manual;
                    window.MinHeight = 350;
                    window.MinWidth = 300;
                    window.Height = 350;
                    window.Width = 300;
                    window.Content = listLinks;
                    window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Moves focus in the assignment list to the port given as parameter; it accepts the wider
        /// BasicPortBase type, not only PortBase.
        /// </summary>
        private void ShowModul_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                VLPO.BasicPortBase port = e.Parameter as VLPO.BasicPortBase;
                if (port != null)
                {
                    VLD1.DesignerGlobals.AssignmentList.FocusPort(port);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Brings the Logic Designer to the front when another mode is active, then selects the
        /// port there. The mode switch must come first, because SelectPort acts on the designer
        /// view model, which only reflects the port once that designer is the active content.
        /// </summary>
        private void SelectPort(VLPO.PortBase port)
        {
            try
            {
                // If the main window is not a MainView, the cast throws and the catch below ends
                // the call without selecting anything.
                if (Globals.Mode != AssembleMode.LogicDesigner)
                {
                    ((MainView)System.Windows.Application.Current.MainWindow).NavPaneLD.IsSelected = true;
                    ((MainView)System.Windows.Application.Current.MainWindow).SetMode(AssembleMode.LogicDesigner, VLVC.ContentModules.GetInstance().LogicDesigner);
                }
                VLVC.ContentModules.GetInstance().LogicDesigner.ConvertedViewModel.SelectPort(port);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Removes the port through the Logic Designer view model without asking;
        /// DeletePort_Executed asks for confirmation before it calls this.
        /// </summary>
        private void DeletePort(VLPO.PortBase port)
        {
            try
            {
                VLVC.ContentModules.GetInstance().LogicDesigner.ConvertedViewModel.DeletePort(port);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns the designer items that show the port, or null if the lookup throws, so callers
        /// must expect null as well as an empty list.
        /// </summary>
        private List<VLD1.RssDesignerItem> GetDesignerItemsForPort(VLPO.PortBase port)
        {
            try
            {
                return VLVC.ContentModules.GetInstance().LogicDesigner.ConvertedViewModel.GetDesignerItemsForPort(port);
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Command entry point for jumping to a port: a PortBase parameter goes to SelectPort,
        /// anything else is ignored.
        /// </summary>
        private void ShowPort_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                VLPO.PortBase port = e.Parameter as VLPO.PortBase;
                if (port != null)
                {
                    SelectPort(port);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Deletes the port passed as parameter after a Yes/No/Cancel prompt that names the port.
        /// </summary>
        private void DeletePort_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                VLPO.PortBase port = e.Parameter as VLPO.PortBase;
                if (port != null)
                {
                    // Only Yes deletes; No, Cancel and closing the box all leave the port in
                    // place.
                    if (System.Windows.MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.DeleteSelection") + " (" + port.DisplayCustomPortNameFB + ")",
                        Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.Delete"), System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                    {
                        DeletePort(port);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Deletes the function block of the tree item that raised the command, taken from
        /// OriginalSource rather than from the command parameter.
        /// </summary>
        private void DeleteFunctionblock_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                VLV1.FunctionblockTreeviewItem fbItem = e.OriginalSource as VLV1.FunctionblockTreeviewItem;
                if (fbItem != null)
                {
                    VM.Connect.FunctionBlockRss fb = fbItem.Functionblock;
                    if (fb != null)
                    {
                        if (System.Windows.MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.DeleteSelection") + " (" + fb.Name + ")",
                            Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.Delete"), System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                        {
                            // A root function block is never deleted; the prompt is still shown
                            // and a Yes to it then does nothing.
                            if (!fb.IsRoot)
                            {
                                VLVC.ContentModules.GetInstance().LogicDesigner.ConvertedViewModel.DeleteFunctionBlock(fb);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the help page for a port; the page is looked up from the port's PortType and
        /// ConfigType, so two ports that share both values get the same page.
        /// </summary>
        private void ShowHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                VLPO.PortBase port = e.Parameter as VLPO.PortBase;
                if (port != null)
                {
                    VLV1.HelpWindow wndHelp = new VLV1.HelpWindow(Globals.GetPortPage(port.PortMfc.PortType,port.PortMfc.ConfigType));
                    // Show is modeless, unlike the other windows in this part, so the help stays
                    // open while the user keeps working.
                    wndHelp.Show();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Enables a command only in Logic Designer mode with a schema loaded; unlike the handlers
        /// below, it allows a running or starting schema.
        /// </summary>
        private void LogicDesigner_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner && Globals.CurrentSchema != null)
            {
                e.CanExecute = true; return;
            }
            e.CanExecute = false;
        }

        /// <summary>
        /// Enables a command when the parameter is a BasicPortBase whose Modul differs from the
        /// schema's NoModule placeholder. The mode is not checked, and a null parameter or no
        /// schema disables it.
        /// </summary>
        private void PortHasModul_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            VLPO.BasicPortBase port = e.Parameter as VLPO.BasicPortBase;
            if (port != null && Globals.CurrentSchema != null && port.Modul != Globals.CurrentSchema.NoModule)
            {
                e.CanExecute = true; return;
            }
            e.CanExecute = false;
        }

        /// <summary>
        /// Opens the folder that contains the current schema file. Nothing happens if the schema
        /// has no file name yet or the folder no longer exists.
        /// </summary>
        private void OpenSchemaDir_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // With no current schema this throws, and the catch logs the error.
                if (!String.IsNullOrEmpty(Globals.CurrentSchema.FileName))
                {
                    string path = System.IO.Path.GetDirectoryName(Globals.CurrentSchema.FileName);
                    if (Directory.Exists(path))
                    {
                        // Passing a directory to Process.Start opens it through the shell,
                        // normally in a file manager window.
                        System.Diagnostics.Process.Start(path);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error at OpenSchemaDir_Executed: ", ex);
            }
        }

        /// <summary>
        /// Opens a mail dialog with the saved schema file attached; nothing happens until the
        /// schema has a file name and the file exists on disk.
        /// </summary>
        private void SendMailWithSchema_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!String.IsNullOrEmpty(Globals.CurrentSchema.FileName) && File.Exists(Globals.CurrentSchema.FileName))
                {
                    string strDisplayName = "";
                    // The subject prefix depends on the schema type; for a type not listed here it
                    // stays empty, so the subject is just the display name. Example: a Template
                    // named "A" gives "Template: A".
                    switch (Globals.CurrentSchema.SchemaType)
                    {
                        case VM.Connect.SchemaTypes.Regelung:
                            strDisplayName = "Regelung: ";
                            break;
                        case VM.Connect.SchemaTypes.Template:
                            strDisplayName = "Template: ";
                            break;
                        case VM.Connect.SchemaTypes.Funktionsblock:
                            strDisplayName = "Funktionsblock: ";
                            break;
                        case VM.Connect.SchemaTypes.Webübersicht:
                            strDisplayName = "Webübersicht: ";
                            break;
                    }
                    VLMAIL.MapiMailMessage message = new VLMAIL.MapiMailMessage(strDisplayName + Globals.CurrentSchema.DisplayName);
                    message.Files.Add(Globals.CurrentSchema.FileName);
                    message.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error at SendMailWithSchema_Executed: ", ex);
            }
        }

        /// <summary>
        /// Passes the current schema to the customer manager's AssignCustomer; a failure there is
        /// logged and the command ends.
        /// </summary>
        private void AssignCustomer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                VLCC1.AssignCustomer(Globals.CurrentSchema);
            }
            catch (Exception ex)
            {
                Log.Error("Error at AssignCustomer_Executed: ", ex);
            }
        }

        /// <summary>
        /// Uploads the current schema to the server. It stops at once if Globals.IsActivated() is
        /// false and only continues after a Yes in the confirmation box.
        /// </summary>
        private void SaveOnServer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!Globals.IsActivated())
                    return;

                if(System.Windows.MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.UploadSystem"),
                    Globals.GetResourceValue("Lorralor.Assemble.MessageBox.ProcessContinue"), MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Runs before the task list and worker are created, so the pending changes are
                    // accepted before the upload begins.
                    AcceptCurrentChanges();
                    // NewTaskList comes first because the Closed subscription and all following
                    // setup act on whatever TaskList refers to after this call.
                    VLV1.WorkerTasks.NewTaskList();
                    VLV1.WorkerTasks.TaskList.Closed += _taskList_Closed;
                    // The list is cleared and then given exactly one item, the current schema,
                    // matching the one-element list handed to the worker.
                    VLV1.WorkerTasks.TaskList.TaskItems.Clear();
                    VLV1.WorkerTasks.TaskList.Title = Globals.GetResourceValue("Lorralor.Assemble.TaskList.Uploading");
                    VLV1.WorkerTasks.TaskList.Show();

                    List<object> lstSchemas = new List<object>();
                    lstSchemas.Add(Globals.CurrentSchema);

                    VLV1.TaskListItem item = new VLV1.TaskListItem { IsProcessing = false, Object = Globals.CurrentSchema.DisplayName };
                    item.SetOperation(VLV1.TaskOperations.Upload);
                    VLV1.WorkerTasks.TaskList.TaskItems.Add(item);

                    // OpenFile is set before RunUploadWorker so the worker reads the false value
                    // when it starts.
                    VLV1.WorkerTasks.OpenFile = false;
                    VLV1.WorkerTasks.RunUploadWorker(lstSchemas);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error at SaveOnServer_Executed: ", ex);
            }
        }
        /// <summary>
        /// Detaches itself when the task list closes, so each upload leaves no Closed subscription
        /// behind on the list it used.
        /// </summary>
        private void _taskList_Closed(object sender, EventArgs e)
        {
            VLV1.WorkerTasks.TaskList.Closed -= _taskList_Closed;
        }

        /// <summary>
        /// Logic Designer mode only, with a schema that is not a Funktionsblock and is neither
        /// running nor starting.
        /// </summary>
        private void LogicDesignerAndNotRunning_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.LogicDesigner) &&
                Globals.CurrentSchema != null && Globals.CurrentSchema.SchemaType != VM.Connect.SchemaTypes.Funktionsblock &&
                !Globals.CurrentSchema.IsRunning && !Globals.CurrentSchema.IsStarting)
            {
                e.CanExecute = true; return;
            }
            e.CanExecute = false;
        }

        /// <summary>
        /// Stricter than LogicDesignerAndNotRunning_Enabled: Template and Webübersicht schemas are
        /// also excluded, leaving Regelung and any other type not named here.
        /// </summary>
        private void LogicDesignerAndNotRunningAndSystem_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.LogicDesigner) &&
                Globals.CurrentSchema != null && Globals.CurrentSchema.SchemaType != VM.Connect.SchemaTypes.Funktionsblock && Globals.CurrentSchema.SchemaType != VM.Connect.SchemaTypes.Template && Globals.CurrentSchema.SchemaType != VM.Connect.SchemaTypes.Webübersicht &&
                !Globals.CurrentSchema.IsRunning && !Globals.CurrentSchema.IsStarting)
            {
                e.CanExecute = true; return;
            }
            e.CanExecute = false;
        }

        /// <summary>
        /// Needs LogicDesigner or Zallavo mode, a schema that is not a Funktionsblock and is idle,
        /// and at least one entry in Interfaces.
        /// </summary>
        private void RegelungHasInterfaces_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner || Globals.Mode == AssembleMode.Zallavo)
                if (Globals.CurrentSchema != null && Globals.CurrentSchema.SchemaType != VM.Connect.SchemaTypes.Funktionsblock && !Globals.CurrentSchema.IsRunning && !Globals.CurrentSchema.IsStarting &&
                    Globals.CurrentSchema.Interfaces.Values.Count() > 0)
                {
                    e.CanExecute = true; return;
                }
            e.CanExecute = false;
        }
        /// <summary>
        /// Same as RegelungHasInterfaces_Enabled but without the schema-type check, so a
        /// Funktionsblock schema with interfaces also enables the command.
        /// </summary>
        private void HasInterfaces_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner || Globals.Mode == AssembleMode.Zallavo)
                if (Globals.CurrentSchema != null && !Globals.CurrentSchema.IsRunning && !Globals.CurrentSchema.IsStarting &&
                    Globals.CurrentSchema.Interfaces.Values.Count() > 0)
                {
                    e.CanExecute = true; return;
                }
            e.CanExecute = false;
        }

        /// <summary>
        /// Enabled only if the idle, non-Funktionsblock schema has at least one Futus interface, as
        /// reported by HasInterface.
        /// </summary>
        private void RegelungHasFutusInterfaces_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner || Globals.Mode == AssembleMode.Zallavo)
                if (Globals.CurrentSchema != null && Globals.CurrentSchema.SchemaType != VM.Connect.SchemaTypes.Funktionsblock && !Globals.CurrentSchema.IsRunning && !Globals.CurrentSchema.IsStarting &&
                    Globals.CurrentSchema.HasInterface(VLC1.CommunicationInterfaceTypes.Futus))
                {
                    e.CanExecute = true; return;
                }
            e.CanExecute = false;
        }

        /// <summary>
        /// Same test as the Futus handler, but for the BeckhoffADeviceRss interface type.
        /// </summary>
        private void RegelungHasBeckhoffInterfaces_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner || Globals.Mode == AssembleMode.Zallavo)
                if (Globals.CurrentSchema != null && Globals.CurrentSchema.SchemaType != VM.Connect.SchemaTypes.Funktionsblock && !Globals.CurrentSchema.IsRunning && !Globals.CurrentSchema.IsStarting &&
                    Globals.CurrentSchema.HasInterface(VLC1.CommunicationInterfaceTypes.BeckhoffADeviceRss))
                {
                    e.CanExecute = true; return;
                }
            e.CanExecute = false;
        }

        /// <summary>
        /// The schema must contain at least one module whose type is not Logic; a schema with only
        /// Logic modules, or none, disables the command.
        /// </summary>
        private void RegelungHasModules_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner || Globals.Mode == AssembleMode.Zallavo)
                if (Globals.CurrentSchema != null && Globals.CurrentSchema.SchemaType != VM.Connect.SchemaTypes.Funktionsblock && !Globals.CurrentSchema.IsRunning && !Globals.CurrentSchema.IsStarting)
                {
                    // Example: two Logic modules and one other module give a count of 1, which
                    // enables the command; two Logic modules alone give 0.
                    if (Globals.CurrentSchema.ModulesRss.Values.Where(i => i.ModulType != VLPM1.ModulTypes.Logic).Count() > 0)
                    {
                        e.CanExecute = true; return;
                    }
                }
            e.CanExecute = false;
        }

        /// <summary>
        /// The module test of RegelungHasModules_Enabled without the schema-type check, so
        /// Funktionsblock schemas are included.
        /// </summary>
        private void HasModules_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner || Globals.Mode == AssembleMode.Zallavo)
                if (Globals.CurrentSchema != null && !Globals.CurrentSchema.IsRunning && !Globals.CurrentSchema.IsStarting)
                {
                    if (Globals.CurrentSchema.ModulesRss.Values.Where(i => i.ModulType != VLPM1.ModulTypes.Logic).Count() > 0)
                    {
                        e.CanExecute = true; return;
                    }
                }
            e.CanExecute = false;
        }

        /// <summary>
        /// Applies exactly the same conditions as RegelungHasModules_Enabled.
        /// </summary>
        private void RegelungHasModulesZallavo_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner || Globals.Mode == AssembleMode.Zallavo)
                if (Globals.CurrentSchema != null && Globals.CurrentSchema.SchemaType != VM.Connect.SchemaTypes.Funktionsblock && !Globals.CurrentSchema.IsRunning && !Globals.CurrentSchema.IsStarting)
                {
                    if (Globals.CurrentSchema.ModulesRss.Values.Where(i => i.ModulType != VLPM1.ModulTypes.Logic).Count() > 0)
                    {
                        e.CanExecute = true; return;
                    }
                }
            e.CanExecute = false;
        }

        /// <summary>
        /// Relies on the schema's HasEAModules flag instead of counting modules itself.
        /// </summary>
        private void RegelungHasEAModules_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner || Globals.Mode == AssembleMode.Zallavo)
                if (Globals.CurrentSchema != null && Globals.CurrentSchema.SchemaType != VM.Connect.SchemaTypes.Funktionsblock && !Globals.CurrentSchema.IsRunning && !Globals.CurrentSchema.IsStarting &&
                    Globals.CurrentSchema.HasEAModules)
                {
                    e.CanExecute = true; return;
                }
            e.CanExecute = false;
        }

        /// <summary>
        /// Requires LogicDesigner or Zallavo mode and a saved Regelung or Webübersicht schema that
        /// is idle and has CurrentVersion of at least 16. Example: a saved Regelung at version 15
        /// disables the command, at version 16 enables it.
        /// </summary>
        private void RegelungOrOverviewNoUnassignedPortsAndCompatibleVersion_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner || Globals.Mode == AssembleMode.Zallavo)
                if (Globals.CurrentSchema != null && !string.IsNullOrEmpty(Globals.CurrentSchema.FileName) &&
                    ((Globals.CurrentSchema.SchemaType == VM.Connect.SchemaTypes.Regelung) ||
                    (Globals.CurrentSchema.SchemaType == VM.Connect.SchemaTypes.Webübersicht)) &&
                    !Globals.CurrentSchema.IsRunning && !Globals.CurrentSchema.IsStarting && Globals.CurrentSchema.CurrentVersion >= 16)
                {
                    e.CanExecute = true; return;
                }
            e.CanExecute = false;
        }
    }
}
