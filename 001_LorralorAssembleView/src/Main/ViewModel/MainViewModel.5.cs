/*
 * Decides, for the main window's routed commands, whether each one can run, and exports the
 * current schema's project documentation to RTF. Each *_Enabled handler reads the shared state in
 * Globals.Mode, Globals.CurrentSchema and IsLiveDebug through a chain of nested ifs. It sets
 * e.CanExecute to true and returns as soon as the innermost test passes, and otherwise falls
 * through to a final false. The handlers differ only in which tests they chain: schema type, saved
 * file name, web export date, CurrentVersion or SerializeVersion thresholds, unassigned ports,
 * statistic mode or plugin DLLs. The export handler renders every visualization block's designer
 * panel to an image, hands the list to the schema, and then restores the designer state it
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorralor.Assemble.ViewModel;
using System.Windows.Input;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.View.VisualDesigner.DynamicIO;
using Lorralor.Assemble.View.VisualDesigner.Simulation;
using Lorralor.Core.Logging;
using Ookii.Dialogs.Wpf;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.View.Classes;
using Lorralor.Core;
using Lorralor.Assemble.View.Main.View;
using System.Windows.Controls;
using Lorralor.Assemble.ViewModel.FunctionblockEditor;
using Lorralor.Assemble.View.VisualDesigner.Designer;
using Lorralor.Assemble.View.Properties;
using Lorralor.Communication;
using System.Windows.Threading;
using RestServer;
using Lorralor.Assemble.ViewModel.Globals;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using Lorralor.Assemble.View.Controls;

namespace Lorralor.Assemble.View.Main.ViewModel
{
    public partial class MainViewModel : ViewModelBase, IInitialized
    {
        #region LiveDebug

        /// <summary>
        /// Passes only in Plc or PlcUnofficial mode, for a saved Mfc schema that is neither running
        /// nor starting, whose CurrentVersion is at least 16 and whose WebExportDate differs from
        /// DateTime.MinValue; IsLiveDebug is not consulted. Example: a saved, stopped Mfc schema at
        /// version 15 fails the version test and ends at CanExecute = false.
        /// </summary>
        private void RegelungNoUnassignedPortsAndCompatibleVersionAndOnlineAndOnServer_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // The mode test comes first, so in any other mode the schema is never read.
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if ((Globals.CurrentSchema != null) && (!string.IsNullOrEmpty(Globals.CurrentSchema.FileName)) && ((Globals.CurrentSchema.SchemaType == SchemaTypes.Mfc)))
                    if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                        if ((Globals.CurrentSchema.CurrentVersion >= 16))
                            if ((Globals.CurrentSchema.WebExportDate != DateTime.MinValue)) { e.CanExecute = true; return; }
            // Reached whenever any nested test fails, since every passing branch returns early.
            e.CanExecute = false;
        }

        /// <summary>
        /// Same chain as the handler above without the WebExportDate test, so a schema that was
        /// never exported still passes; IsLiveDebug is again not checked.
        /// </summary>
        private void RegelungNoUnassignedPortsAndCompatibleVersionAndOnline_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if ((Globals.CurrentSchema != null) && (!string.IsNullOrEmpty(Globals.CurrentSchema.FileName)) && ((Globals.CurrentSchema.SchemaType == SchemaTypes.Mfc)))
                    if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                        if ((Globals.CurrentSchema.CurrentVersion >= 16)) { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Adds the IsLiveDebug guard to the version check: the command is blocked during live
        /// debugging even when the schema is saved, stopped, of type Mfc and at CurrentVersion 16
        /// or later.
        /// </summary>
        private void RegelungNoUnassignedPortsAndCompatibleVersion_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (!string.IsNullOrEmpty(Globals.CurrentSchema.FileName)) && ((Globals.CurrentSchema.SchemaType == SchemaTypes.Mfc)))
                        if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                            if ((Globals.CurrentSchema.CurrentVersion >= 16)) { e.CanExecute = true; return; }
            e.CanExecute = false;
        }
        /// <summary>
        /// Has no version test and checks no port assignment; it passes for any saved, stopped Mfc
        /// schema outside live debug in Plc or PlcUnofficial mode.
        /// </summary>
        private void RegelungNoUnassignedPorts_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (!string.IsNullOrEmpty(Globals.CurrentSchema.FileName)) && ((Globals.CurrentSchema.SchemaType == SchemaTypes.Mfc)))
                        if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                        { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Applies exactly the same chain of conditions as RegelungNoUnassignedPorts_Enabled.
        /// </summary>
        private void NoExport_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (!string.IsNullOrEmpty(Globals.CurrentSchema.FileName)) && ((Globals.CurrentSchema.SchemaType == SchemaTypes.Mfc)))
                        if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                        { e.CanExecute = true; return; }
            e.CanExecute = false;
        }


        /// <summary>
        /// The only handler here that inspects ports: it accepts Mfc or Fb schemas and disables the
        /// command when GetUnAssignedPorts returns any entry. The else binds to the innermost if,
        /// so zero unassigned ports yields true and one or more yields false.
        /// </summary>
        private void RegelungSavedAsSystemOrTemplate_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (!string.IsNullOrEmpty(Globals.CurrentSchema.FileName)))
                        if ((Globals.CurrentSchema.SchemaType == SchemaTypes.Mfc) || (Globals.CurrentSchema.SchemaType == SchemaTypes.Fb))
                            if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                                if (Globals.CurrentSchema.GetUnAssignedPorts().Count > 0) { e.CanExecute = false; return; }
                                else { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Requires a saved, stopped Mfc schema outside live debug; no version or export date is
        /// needed.
        /// </summary>
        private void RegelungSavedAsSystem_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (!string.IsNullOrEmpty(Globals.CurrentSchema.FileName)))
                        if ((Globals.CurrentSchema.SchemaType == SchemaTypes.Mfc))
                            if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                            { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Adds the WebExportDate test to RegelungSavedAsSystem_Enabled but, unlike the first
        /// handler, has no CurrentVersion threshold.
        /// </summary>
        private void RegelungSavedAsSystemAndOnlineAndOnServer_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (!string.IsNullOrEmpty(Globals.CurrentSchema.FileName)) && ((Globals.CurrentSchema.SchemaType == SchemaTypes.Mfc)))
                        if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                            if ((Globals.CurrentSchema.WebExportDate != DateTime.MinValue)) { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Widens the accepted schema types to Mfc or Screen, then requires a stopped schema whose
        /// WebExportDate is not DateTime.MinValue.
        /// </summary>
        private void RegelungAndOverviewSavedAsSystem_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (!string.IsNullOrEmpty(Globals.CurrentSchema.FileName)))
                        if (Globals.CurrentSchema.SchemaType == SchemaTypes.Mfc || Globals.CurrentSchema.SchemaType == SchemaTypes.Screen)
                            if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                                if ((Globals.CurrentSchema.WebExportDate != DateTime.MinValue))
                                { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Despite its indentation, the running/starting if governs the block below it. The command
        /// is enabled only when StatisticMode is not None and the schema is a saved, stopped Mfc
        /// schema.
        /// </summary>
        private void RegelungSavedAsSystemAndStatistic_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (!string.IsNullOrEmpty(Globals.CurrentSchema.FileName)))
                        if ((Globals.CurrentSchema.StatisticMode != StatisticModes.None) && Globals.CurrentSchema.SchemaType == SchemaTypes.Mfc)
                                if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                        { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Mirrors RegelungSavedAsSystem_Enabled, but for Fb schemas instead of Mfc.
        /// </summary>
        private void RegelungSavedAsTemplate_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (!string.IsNullOrEmpty(Globals.CurrentSchema.FileName)))
                        if ((Globals.CurrentSchema.SchemaType == SchemaTypes.Fb))
                            if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                            { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Accepts only AssembleMode.Plc, not PlcUnofficial. The file-name test is inverted
        /// compared with the other handlers: an unsaved schema of any type passes, and a saved one
        /// passes only when it is a Script or Fb schema.
        /// </summary>
        private void RegelungIsTemplateOrFB_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {

            if (Globals.Mode == AssembleMode.Plc)
                if (!IsLiveDebug)
                    if (Globals.CurrentSchema != null)
                        if ((string.IsNullOrEmpty(Globals.CurrentSchema.FileName)) || (Globals.CurrentSchema.SchemaType == SchemaTypes.Script) || (Globals.CurrentSchema.SchemaType == SchemaTypes.Fb))
                            if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                            { e.CanExecute = true; return; }
            e.CanExecute = false;
        }
        /// <summary>
        /// Ignores the schema type: any saved schema that is neither running nor starting passes.
        /// </summary>
        private void RegelungSaved_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (!string.IsNullOrEmpty(Globals.CurrentSchema.FileName)))
                        if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                        { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Does not require a file name, so an unsaved Mfc schema is enough.
        /// </summary>
        private void Regelung_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && ((Globals.CurrentSchema.SchemaType == SchemaTypes.Mfc)))
                        if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                        { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Gates on SerializeVersion rather than CurrentVersion, and 7 is the lowest value that
        /// passes. Example: a stopped Mfc schema at SerializeVersion 6 is rejected.
        /// </summary>
        private void Regelung51_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (Globals.CurrentSchema.SerializeVersion >= 7))
                        if ((Globals.CurrentSchema.SchemaType == SchemaTypes.Mfc))
                            if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                            { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Same SerializeVersion &gt;= 7 rule as Regelung51_Enabled, without restricting the schema
        /// type.
        /// </summary>
        private void Version51_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (Globals.CurrentSchema.SerializeVersion >= 7))
                        if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                        {
                            e.CanExecute = true; return;
                        }
            e.CanExecute = false;
        }
        /// <summary>
        /// The loosest handler: it needs only Plc mode and a schema with SerializeVersion strictly
        /// above 12, so 12 fails and 13 passes. Live debug and running state are not checked.
        /// </summary>
        private void Version53_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) && (Globals.CurrentSchema != null))
                if (Globals.CurrentSchema.SerializeVersion > 12)
                {
                    e.CanExecute = true; return;
                }
            e.CanExecute = false;
        }


        /// <summary>
        /// Enabled when the stopped schema's PluginDllDict holds at least one entry. The null check
        /// comes first in the same &amp;&amp; chain, so short-circuiting stops a null schema from
        /// being dereferenced by the casts.
        /// </summary>
        private void PluginDllExists_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                        if (((SchemaMfc)Globals.CurrentSchema).PluginDllDict.Count > 0)
                        { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Only requires a schema that is neither running nor starting; type and saved state are
        /// ignored.
        /// </summary>
        private void RegelungNotStarted_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                    { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Excludes Script and Screen schemas; any other schema type passes if it is stopped.
        /// </summary>
        private void NoFunctionblock_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (Globals.CurrentSchema.SchemaType != SchemaTypes.Script) && (Globals.CurrentSchema.SchemaType != SchemaTypes.Screen))
                        if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                        { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        /// <summary>
        /// Excludes only Screen schemas.
        /// </summary>
        private void NoOverview_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.Plc) || (Globals.Mode == AssembleMode.PlcUnofficial))
                if (!IsLiveDebug)
                    if ((Globals.CurrentSchema != null) && (Globals.CurrentSchema.SchemaType != SchemaTypes.Screen))
                        if ((!((SchemaMfc)Globals.CurrentSchema).IsRunning) && (!((SchemaMfc)Globals.CurrentSchema).IsStarting))
                        { e.CanExecute = true; return; }
            e.CanExecute = false;
        }

        #region Create Project Dokumentation

        /// <summary>
        /// Builds the RTF project documentation by rendering each visualization block's designer
        /// canvas to an image and passing the collected screenshots to ExportDocumentationToRTF.
        /// The designer state changed for the captures, namely grid visibility and the current
        /// panel, is recorded before the try and put back in finally, so it is restored whether the
        /// export succeeds or throws.
        /// </summary>
        private void ExportDocuRTF_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var wait = new WaitWindow();
            wait.Show();
            // Processes pending UI work right after Show, before the capture loop keeps the UI
            // thread busy.
            System.Windows.Application.Current.DoEvents();
            List<VisualizationScreenshot> screenshots = new List<VisualizationScreenshot>();
            // Saved so the finally block can reinstate the panel the user had open, since the loop
            // switches CurrentDesignerPanel to each captured panel.
            DesignerPanel oldVisualizationsDesignerPanel = DesignerGlobals.CurrentDesignerPanel;
            // Records whether this method hid the grid lines, so finally shows them again only
            // when they were visible at the start.
            bool GridLinesVisible = false;
            try
            {
                // Grid lines are hidden before any capture so they are left out of the
                // screenshots.
                if (ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.IsGridVisible)
                {
                    ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.HideGridLines();
                    GridLinesVisible = true;
                }

                // Blocks are visited in ascending Position, which fixes the order of the
                // screenshots handed to the export.
                foreach (VisualizationBlock block in Globals.CurrentSchema.FunctionBlock.VisualizationBlocks.OrderBy(i=>i.Position))
                {
                    // Reuses an open panel whose canvas shows this block's ID, and creates a new
                    // one through SetPanel only when none exists. A block for which SetPanel
                    // returns null gets no screenshot and is skipped.
                    var designerPanel = DesignerGlobals.DesignerPanels.FirstOrDefault(i => i.DesignerCanvas.VisualizationBlock.ID == block.ID);
                    if (designerPanel == null)
                        designerPanel = ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.SetPanel(block);
                    if (designerPanel != null)
                    {
                        Image image = new Image();
                        // Makes the panel current before rendering it; the previous panel is
                        // restored in finally.
                        DesignerGlobals.CurrentDesignerPanel = designerPanel;
                        // Renders the canvas at a fixed 600 by 380 size, so every screenshot
                        // passed to the export has the same dimensions.
                        image.Source = (ImageSource)designerPanel.DesignerCanvas.GetImageFromUIElement(600, 380);
                        VisualizationScreenshot screen = new VisualizationScreenshot() { Block = designerPanel.DesignerCanvas.VisualizationBlock, Screenshot = image };
                        screenshots.Add(screen);
                    }

                }
                // Runs only after all blocks are captured, so if any capture throws, no export
                // happens.
                Globals.CurrentSchema.ExportDocumentationToRTF(screenshots);

            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the command ends quietly while the
                // finally block still runs.
                Log.Error("Error at ExportDocuRTF_Executed: ", ex);
            }
            finally
            {
                // Clears each Image's Source once the export is done, so these Image objects no
                // longer reference the rendered bitmaps.
                foreach (VisualizationScreenshot screen in screenshots)
                {
                    screen.Screenshot.Source = null;
                }
                // Grid lines are shown again only if the try block hid them.
                if (GridLinesVisible)
                {
                    ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.ShowGridLines();
                }
                DesignerGlobals.CurrentDesignerPanel = oldVisualizationsDesignerPanel;
                // The wait window is closed last, after all designer state has been restored.
                wait.Close();
                wait = null;
            }
        }

        #endregion

        #endregion
    }
}
