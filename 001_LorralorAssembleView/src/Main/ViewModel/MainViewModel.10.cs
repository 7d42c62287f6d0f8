/*
 * Connects the main window's commands to this view model. Each routed command is paired with an
 * Executed handler and, in most cases, a CanExecute predicate defined in other parts of this
 * partial class. The commands are either built-in ApplicationCommands or custom commands exposed
 * by RssDesignerCanvas. The bindings sit on Application.Current.MainWindow, so a command raised
 * from any element in that window bubbles up to them unless an inner element handles it first.
 * Many commands share one predicate, which makes them turn on and off together. Keeping that
 * grouping consistent matters most when a command is added or moved.
 */
#region

using System.Windows;
using System.Windows.Input;
using Lorralor.Assemble.View.LogicDesigner.Designer;
using Lorralor.Assemble.ViewModel;
using Lorralor.Assemble.ViewModel.Common;

#endregion

namespace Lorralor.Assemble.View.Main.ViewModel {
    public partial class MainViewModel : ViewModelBase, IInitialized {
            /// <summary>
            /// Every line reads Application.Current.MainWindow, so the main window must already be
            /// assigned when this runs; a null window fails on the first Add. Each Add appends to
            /// CommandBindings, so a second call would register every command again instead of
            /// replacing the earlier bindings.
            /// </summary>
            private void SetApplicationCommandBindings() {
            
            //Default
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ApplicationCommands.New, New_Executed, New_Enabled));
            // Open gets its own predicate, separate from New. Each can be enabled or disabled
            // without affecting the other.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, Open_Executed, Open_Enabled));
            // WPF's CommandManager polls the CanExecute predicates again and again, usually after
            // focus or input changes. Predicates such as Save_Enabled therefore need to stay cheap
            // and free of side effects.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, Save_Executed, Save_Enabled));
            // SaveAs reuses Save_Enabled rather than a predicate of its own. Save and SaveAs are
            // always enabled or disabled together, and changing Save_Enabled changes both.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, SaveAs_Executed, Save_Enabled));
            // Print has its own predicate. It does not depend on the module-related print commands
            // bound further down.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, Print_Executed, Print_Enabled));

            //Logic Designer
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.StartSimulation, StartSimulation_Executed, StartSimulation_Enabled));
            // Start and stop simulation have separate predicates. This lets the UI offer only the
            // transition that fits the current state, rather than both at once.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.StopSimulation, StopSimulation_Executed, StopSimulation_Enabled));

            // Live debug follows the same start/stop pattern as simulation, with two independent
            // predicates.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.StartLiveDebug, StartLiveDebug_Executed, StartLiveDebug_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.StopLiveDebug, StopLiveDebug_Executed, StopLiveDebug_Enabled));

            // The most-recently-used command is bound next to the designer commands, but its
            // predicate is separate from the designer state checks.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.MostRecentlyUsed, MostRecentlyUsedCommand_Executed, MostRecentlyUsedCommand_Enabled));

            // Undo and Redo reuse the standard ApplicationCommands. Their usual keyboard gestures
            // therefore reach these handlers without any extra input bindings.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, Undo_Executed, Undo_Enabled));
            // Redo has a predicate separate from Undo, so each follows its own availability.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, Redo_Executed, Redo_Enabled));

            // No CanExecute handler is given here. When a binding has an Executed handler but no
            // CanExecute handler, WPF reports the command as executable whenever it reaches this
            // binding, so help is never disabled by state.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowHelp, ShowHelp_Executed));
            // ShowPort also has no predicate, so it is executable whenever it is routed here, like
            // ShowHelp.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowPort, ShowPort_Executed));
            // ShowLinks, DeletePort and DeleteFunctionblock share LogicDesigner_Enabled and switch
            // together.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowLinks, ShowLinks_Executed, LogicDesigner_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.DeletePort, DeletePort_Executed, LogicDesigner_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.DeleteFunctionblock, DeleteFunctionblock_Executed, LogicDesigner_Enabled));
            // ShowModul shares PortHasModul_Enabled with RemoveAssignmentPort further down.
            // Changing that predicate affects both commands.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowModul, ShowModul_Executed, PortHasModul_Enabled));
            // All ShowList commands from here through ShowListSaveToFlash share List_Enabled, and
            // ShowPointsWindow below does as well.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListChangeableByVisu, ShowListChangeableByVisu_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListChangeableModus, ShowListChangeableModus_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListConstantValues, ShowListConstantValues_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListTimeValues, ShowListTimeValues_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListOutputValues, ShowListOutputValues_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListInputValues, ShowListInputValues_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListMissingFreigaben, ShowListMissingFreigaben_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListMessageValues, ShowListMessageValues_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListStatisticIntervals, ShowListStatisticIntervals_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListNetworkValues, ShowListNetworkValues_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListBusSlaveValues, ShowListBusSlaveValues_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListBacnetObjects, ShowListBacnetObjects_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListSummaryValues, ShowListSummaryValues_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListHardwareAssignment, ShowListHardwareAssignment_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListOrder, ShowListOrder_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListUsedOnVisu, ShowListUsedOnVisu_Executed, List_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowListSaveToFlash, ShowListSaveToFlash_Executed, List_Enabled));
            // ShowConnectionSettings sits among the list commands but uses
            // RegelungSavedAsSystem_Enabled instead of List_Enabled. Its availability follows that
            // predicate, not the list group.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowConnectionSettings, ShowConnectionSettings_Executed, RegelungSavedAsSystem_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ShowPointsWindow, ShowPointsWindow_Executed, List_Enabled));
            // OpenSchemaDir and SendMailWithSchema share RegelungSaved_Enabled and switch
            // together.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.OpenSchemaDir, OpenSchemaDir_Executed, RegelungSaved_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.SendMailWithSchema, SendMailWithSchema_Executed, RegelungSaved_Enabled));
            // AssignCustomer uses the broader Regelung_Enabled, with no saved-state condition.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.AssignCustomer, AssignCustomer_Executed, Regelung_Enabled));
            // SaveOnServer and SaveAsSystem share RegelungSavedAsTemplate_Enabled. CloneSystem,
            // between them, uses the system variant instead.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.SaveOnServer, SaveOnServer_Executed, RegelungSavedAsTemplate_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.CloneSystem, CloneSystem_Executed, RegelungSavedAsSystem_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.SaveAsSystem, SaveAsSystem_Executed, RegelungSavedAsTemplate_Enabled));
            // Both documentation exports share NoExport_Enabled.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ExportDocuRTF, ExportDocuRTF_Executed, NoExport_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ExportDocuPDF, ExportDocuPDF_Executed, NoExport_Enabled));
            // ResetIds is gated by RegelungIsTemplateOrFB_Enabled.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ResetIds, ResetIds_Executed, RegelungIsTemplateOrFB_Enabled));
            // The network, USB and SD config loads share RegelungSavedAsSystem_Enabled. The
            // webserver load below uses a stricter predicate that also carries Online and OnServer
            // conditions.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.LoadConfigNetwork, LoadConfigNetwork_Executed, RegelungSavedAsSystem_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.LoadConfigUSB, LoadConfigUSB_Executed, RegelungSavedAsSystem_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.LoadConfigSD, LoadConfigSD_Executed, RegelungSavedAsSystem_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.LoadConfigWebserver, LoadConfigWebserver_Executed, RegelungSavedAsSystemAndOnlineAndOnServer_Enabled));
            // The network, USB and SD exports share
            // RegelungNoUnassignedPortsAndCompatibleVersion_Enabled. The webserver export adds
            // Online and OnServer conditions to the same name.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ExportByNetwork, ExportByNetwork_Executed, RegelungNoUnassignedPortsAndCompatibleVersion_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ExportByUSB, ExportByUSB_Executed, RegelungNoUnassignedPortsAndCompatibleVersion_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ExportBySD, ExportBySD_Executed, RegelungNoUnassignedPortsAndCompatibleVersion_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ExportByWebserver, ExportByWebserver_Executed, RegelungNoUnassignedPortsAndCompatibleVersionAndOnlineAndOnServer_Enabled));
            // The plain Visu standard export checks only RegelungNoUnassignedPorts_Enabled,
            // without the compatible-version part used by its network and webserver variants.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ExportVisuStandard, ExportVisuStandard_Executed, RegelungNoUnassignedPorts_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ExportVisuStandardNetwork, ExportVisuStandardNetwork_Executed, RegelungNoUnassignedPortsAndCompatibleVersion_Enabled));
            // The Visu standard webserver export adds only the Online condition. It omits the
            // OnServer part used by ExportByWebserver.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ExportVisuStandardWebserver, ExportVisuStandardWebserver_Executed, RegelungNoUnassignedPortsAndCompatibleVersionAndOnline_Enabled));
            // The Visu web export uses a predicate whose name begins with RegelungOrOverview. It
            // is the only export bound here with that predicate.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ExportVisuWeb, ExportVisuWeb_Executed, RegelungOrOverviewNoUnassignedPortsAndCompatibleVersion_Enabled));
            // The network, USB and SD imports share LogicDesignerAndNotRunningAndSystem_Enabled.
            // The webserver import uses RegelungAndOverviewSavedAsSystem_Enabled instead.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ImportByNetwork, ImportByNetwork_Executed, LogicDesignerAndNotRunningAndSystem_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ImportByUSB, ImportByUSB_Executed, LogicDesignerAndNotRunningAndSystem_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ImportBySD, ImportBySD_Executed, LogicDesignerAndNotRunningAndSystem_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ImportByWebserver, ImportByWebserver_Executed, RegelungAndOverviewSavedAsSystem_Enabled));
            // AddressModules is gated by RegelungHasEAModules_Enabled. ConfigStatistic reuses
            // RegelungSavedAsSystem_Enabled.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.AddressModules, AddressModules_Executed, RegelungHasEAModules_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ConfigStatistic, ConfigStatistic_Executed, RegelungSavedAsSystem_Enabled));
            // Interface and module editing follows a chain of predicates. AddInterface needs
            // NoOverview_Enabled. DeleteInterface, AddModule and AutoAddModules need
            // HasInterfaces_Enabled. Module deletion and port assignment need HasModules_Enabled.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.AddInterface, AddInterface_Executed, NoOverview_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.DeleteInterface, DeleteInterface_Executed, HasInterfaces_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.AddModule, AddModule_Executed, HasInterfaces_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.DeleteModule, DeleteModule_Executed, HasModules_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.AutoAddModules, AutoAddModules_Executed, HasInterfaces_Enabled));
            // USB module search needs RegelungHasFutusInterfaces_Enabled. Both ADS commands share
            // RegelungHasBeckhoffInterfaces_Enabled.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.FindModulesUsb, FindModulesUsb_Executed, RegelungHasFutusInterfaces_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.FindModulesAds, FindModulesAds_Executed, RegelungHasBeckhoffInterfaces_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.CheckModulesAds, CheckModulesAds_Executed, RegelungHasBeckhoffInterfaces_Enabled));
            // Auto assignment, manual assignment and assignment removal share HasModules_Enabled,
            // the same predicate as DeleteModule.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.AutoAssignPorts, AutoAssignPorts_Executed, HasModules_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ManualAssignPorts, ManualAssignPorts_Executed, HasModules_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.RemoveAssignment, RemoveAssignment_Executed, HasModules_Enabled));
            // Removing a single port's assignment reuses PortHasModul_Enabled, which also gates
            // ShowModul.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.RemoveAssignmentPort, RemoveAssignmentPort_Executed, PortHasModul_Enabled));
            // Both module configuration commands share RegelungNotStarted_Enabled.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ConfigModules, ConfigModules_Executed, RegelungNotStarted_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ConfigModulesModbus, ConfigModulesModbus_Executed, RegelungNotStarted_Enabled));
            // The module print outputs require modules in the Regelung. The plan print uses a
            // stricter rule that requires the Zallavo module kind.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.PrintModulAssignment, PrintModulAssignment_Executed, RegelungHasModules_Enabled));
            // The label and order prints use the same predicate as the assignment print above.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.PrintModulLabel, PrintModulLabel_Executed, RegelungHasModules_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.PrintModulOrder, PrintModulOrder_Executed, RegelungHasModules_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.PrintZallavoPlan, PrintZallavoPlan_Executed, RegelungHasModulesZallavo_Enabled));
            // DALI config import and every device search below share
            // LogicDesignerAndNotRunning_Enabled.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.ImportConfigDali, ImportConfigDali_Executed, LogicDesignerAndNotRunning_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.FindDevicesBacnet, FindDevicesBacnet_Executed, LogicDesignerAndNotRunning_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.FindDevicesEnocean, FindDevicesEnocean_Executed, LogicDesignerAndNotRunning_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.FindDevicesKNX, FindDevicesKNX_Executed, LogicDesignerAndNotRunning_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.FindDevicesMBus, FindDevicesMBus_Executed, LogicDesignerAndNotRunning_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.FindDevicesModbus, FindDevicesModbus_Executed, LogicDesignerAndNotRunning_Enabled));
            // AddRemovePlugins depends on Version51_Enabled. UsePlugin depends on
            // PluginDllExists_Enabled, so the two plugin commands are gated by different
            // predicates.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.AddRemovePlugins, AddRemovePlugins_Executed, Version51_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.UsePlugin, UsePlugin_Executed, PluginDllExists_Enabled));
            // Adding and deleting comments share Version53_Enabled and switch together.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.AddComment, AddComment_Executed, Version53_Enabled));
            // DeleteComment is the last binding. A new command needs its own line here to be
            // handled by the main window.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(RssDesignerCanvas.DeleteComment, DeleteComment_Executed, Version53_Enabled));
         
        }
    }
}
