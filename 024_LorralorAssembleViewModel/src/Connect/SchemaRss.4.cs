/*
 * Exports the schema's tables and full documentation to RTF or PDF, and prunes optional ports and
 * visualization items from the function block tree according to chosen options. Each export builds
 * a WPF FlowDocument, either from table rows via TransformToBlock or section by section in
 * ExportDocumentation, and saves its whole content range as RTF. The PDF paths first write that
 * RTF to a temporary file whose path is the chosen one with the PDF extension text replaced by the
 * RTF one. They then open it in a hidden Word instance, set a Letter page layout, save it as PDF
 * and delete the temporary file. DeleteOptionalItems reduces the caller's option list to the
 * effective selection and hands it to DeleteOptionalItemsPerBlock, which walks FunctionBlock and
 * every nested block recursively, mutating their port, connection and visualization collections
 * and clearing the option flags it examined.
 */
using System;
using System.Xml.Serialization;
using Lorralor.Assemble.Model.Serializer;
using MSToolkit = Microsoft.Win32;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Lorralor.Assemble.ViewModel.Common;
using System.Windows.Documents;
using System.IO;
using Microsoft.Office.Interop.Word;
using System.Diagnostics;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Connect;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Lorralor.Assemble.ViewModel.Ports.Logic;
using Lorralor.Assemble.Model.Common;
using System.Collections.Generic;
using Lorralor.Assemble.ViewModel.Ports;
using Microsoft.Win32;
using System.Linq;
using Paragraph = System.Windows.Documents.Paragraph;

namespace Lorralor.Assemble.ViewModel.Connect
{
    /// <summary>
    /// this schema consists of  description of schema and the various block attributes
    /// </summary>
    public partial class SchemaRss : Lorralor.Assemble.Model.Connect.SchemaMfc
    {
        /// <summary>
        /// Saves a table as RTF: the rows, column widths and alignments go to TransformToBlock, and
        /// the resulting document is written in full to the chosen file. Unlike the documentation
        /// export, the file is not opened afterwards.
        /// </summary>
        public void ExportListToRTF(string title, List<List<string>> data, GridLength[] columWidths, TextAlignment[] alignments)
        {
            // The dialog starts in the MyComputer special folder; a null or empty result means it
            // was cancelled, and the method returns without writing anything.
            var filePath = Globals.SaveFileDialog(Properties.Messages.General_Rtf_File_Filter, Environment.GetFolderPath(Environment.SpecialFolder.MyComputer));
            if (!string.IsNullOrEmpty(filePath))
            {
                var document = TransformToBlock(title, data, columWidths, alignments);
                var range = new TextRange(document.ContentStart, document.ContentEnd);
                // FileMode.Create overwrites an existing file, and the using block closes the
                // stream even if Save throws.
                using (FileStream fStream = new FileStream(filePath, FileMode.Create))
                {
                    // When the range cannot be saved as RTF, the stream has still been created, so
                    // the target ends up as an empty file.
                    if (range.CanSave(DataFormats.Rtf))
                    {
                        range.Save(fStream, DataFormats.Rtf);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the same table document as ExportListToRTF but converts it to PDF through Word
        /// automation; the PDF is not opened afterwards.
        /// </summary>
        public void ExportListToPDF(string title, List<List<string>> data, GridLength[] columWidths, TextAlignment[] alignments)
        {
            var filePath = Globals.SaveFileDialog(Properties.Messages.General_Pdf_File_Filter, Environment.GetFolderPath(Environment.SpecialFolder.MyComputer));
            if (!string.IsNullOrEmpty(filePath))
            {
                var document = TransformToBlock(title, data, columWidths, alignments);
                var range = new TextRange(document.ContentStart, document.ContentEnd);
                // The temporary RTF path is the chosen path with every occurrence of the PDF
                // extension resource text replaced by the RTF one; that file is overwritten here
                // and deleted at the end.
                string fileTmpDir = filePath.Replace(Properties.Messages.Documentation_Pdf_Extension, Properties.Messages.Documentation_Rtf_Extension);

                // write to tmp Dir first
                using (FileStream fStream = new FileStream(fileTmpDir, FileMode.Create))
                {
                    if (range.CanSave(DataFormats.Rtf))
                    {
                        range.Save(fStream, DataFormats.Rtf);
                    }
                }

                // Word is started hidden and must read the RTF written above, so the stream has to
                // be closed before this point, which the using block ensures.
                Microsoft.Office.Interop.Word.Application app = new Microsoft.Office.Interop.Word.Application
                {
                    Visible = false
                };

                Microsoft.Office.Interop.Word.Documents docs = app.Documents;
                object fileName = fileTmpDir;
                // Type.Missing makes the interop call use Word's default for each optional ref
                // parameter; readOnly and isVisible are separate variables but hold the same
                // value.
                object missing = System.Type.Missing;
                object readOnly = System.Type.Missing;
                object isVisible = System.Type.Missing;

                // Opens the temporary RTF: the first argument is the file name and the last one is
                // the visibility slot, all passed as ref objects as the interop signature
                // requires.
                Document doc = (Document)docs.Open(
                        ref fileName,
                        ref missing, ref readOnly, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref isVisible);

                doc.Activate();
                // InchesToPoints converts at 72 points per inch, so the margins become 72 points
                // at top and bottom and 54 points at left and right.
                doc.PageSetup.TopMargin = app.InchesToPoints(1.0f);
                doc.PageSetup.BottomMargin = app.InchesToPoints(1.0f);
                doc.PageSetup.RightMargin = app.InchesToPoints(0.75f);
                doc.PageSetup.LeftMargin = app.InchesToPoints(0.75f);

                // 8.5 by 11 inches gives a 612 by 792 point US Letter page in portrait
                // orientation.
                doc.PageSetup.PageWidth = app.InchesToPoints(8.5f);
                doc.PageSetup.PageHeight = app.InchesToPoints(11.0f);
                doc.PageSetup.Orientation = WdOrientation.wdOrientPortrait;

                object format = WdSaveFormat.wdFormatPDF;

                // now save as pdf
                fileName = filePath;
                // fileName now points at the user's chosen path, and wdFormatPDF makes SaveAs
                // write a PDF there; the document opened in Word is still the RTF.
                doc.SaveAs(ref fileName, ref format, ref missing, ref missing, ref missing,
                            ref missing, ref missing, ref missing, ref missing, ref missing,
                            ref missing, ref missing, ref missing, ref missing, ref missing,
                            ref missing);

                // close word file
                object saveOption = WdSaveOptions.wdDoNotSaveChanges;
                // wdDoNotSaveChanges closes the document without writing the page setup changes
                // back into the temporary RTF.
                doc.Close(ref saveOption, ref missing, ref missing);

                // Quit ends the hidden Word instance; without it, the process would keep running
                // after the export.
                app.Quit(ref missing, ref missing, ref missing);

                // delete temp rtf
                File.Delete(fileTmpDir);
            }
        }

        /// <summary>
        /// Interactive entry point: it asks for a path, delegates the writing to the overload below
        /// and then opens the result.
        /// </summary>
        public void ExportDocumentationToRTF(List<Common.VisualizationScreenshot> visualizations)
        {
            var filePath = Globals.SaveFileDialog(Properties.Messages.General_Rtf_File_Filter, Environment.GetFolderPath(Environment.SpecialFolder.MyComputer));
            if (!string.IsNullOrEmpty(filePath))
            {
                ExportDocumentationToRTF(visualizations, filePath);
                // Process.Start with a file path opens the file in the application associated with
                // its extension.
                Process.Start(filePath);
            }
        }

        /// <summary>
        /// Writes the full documentation as RTF to filePath.
        /// </summary>
        public void ExportDocumentationToRTF(List<Common.VisualizationScreenshot> visualizations, string filePath)
        {
            // The content comes from ExportDocumentation, so the same sections appear as in the
            // PDF export.
            var document = ExportDocumentation(visualizations);
            var range = new TextRange(document.ContentStart, document.ContentEnd);
            using (FileStream fStream = new FileStream(filePath, FileMode.Create))
            {
                if (range.CanSave(DataFormats.Rtf))
                {
                    range.Save(fStream, DataFormats.Rtf);
                }
            }
        }

        /// <summary>
        /// Turns the caller's list into the effective selection in place and then prunes the whole
        /// block tree. An option with values is replaced by its values whose Id is positive and
        /// equals SelectedValue; an option without values stays only when IsSelected is true.
        /// Example: [A with values 1 and 2 and SelectedValue 2, B selected, C not selected] becomes
        /// [B, value 2].
        /// </summary>
        public void DeleteOptionalItems(List<Option> selectedOptions)
        {

            List<Option> overallOptions = new List<Option>();
            List<Option> overallSelectedOptions = new List<Option>();

            foreach (var item in selectedOptions)
            {
                // An option with values is always removed itself; if none of its values matches
                // SelectedValue, for example when SelectedValue is 0, nothing takes its place.
                if (item.OptionValues.Count > 0)
                {
                    overallOptions.Add(item);
                    foreach (var value in item.OptionValues)
                    {
                        if (value.Id > 0 && value.Id == item.SelectedValue)
                        {
                            overallSelectedOptions.Add(value);
                        }
                    }
                }
                else
                {
                    if (!item.IsSelected)
                    {
                        overallOptions.Add(item);
                    }
                }
            }

            // Removal happens after the first loop because changing the list while enumerating it
            // would throw.
            foreach (var item in overallOptions)
            {
                selectedOptions.Remove(item);
            }

            selectedOptions.AddRange(overallSelectedOptions);
            // Pruning starts at this schema's root FunctionBlock and recurses into nested blocks
            // from there.
            DeleteOptionalItemsPerBlock(selectedOptions, FunctionBlock);
        }

        /// <summary>
        /// Decides for each port and visualization item from two bit masks, where option Id n
        /// stands for the bit 1 &lt;&lt; (n - 1), because the subtraction binds before the shift.
        /// An item with both masks zero is left alone. Here isSelected being true means the item is
        /// queued for deletion.
        /// </summary>
        private void DeleteOptionalItemsPerBlock(List<Option> selectedOptions, FunctionBlockRss functionBlock)
        {
            // delete not selected options ports from the port lists and all options flags are resetted

            List<PortBase> entriesToDelete = new List<PortBase>();
            foreach (var item in functionBlock.PortListRss.Values)
            {
                // Only flagged items are judged, and every judged item has both masks reset to 0
                // afterwards, whatever the decision.
                if (item.OptionFlag > 0 || item.OptionFlagMandatory > 0)
                {
                    bool isSelected = true;
                    bool allMandatorySelected = false;
                    if (item.OptionFlagMandatory > 0)
                    {
                        // Subtracts the bit of each selected option found in the mandatory mask,
                        // so a nonzero rest means some required option is missing. Example: mask 6
                        // (Ids 2 and 3) with only Id 2 selected leaves 4, so the port is deleted
                        // without OptionFlag being checked.
                        uint mandatoryValue = item.OptionFlagMandatory;
                        foreach (var optionItem in selectedOptions)
                        {
                            if ((item.OptionFlagMandatory & (1 << optionItem.Id - 1 )) > 0)
                            {
                                mandatoryValue -= (uint)(1 << optionItem.Id - 1);
                            }
                        }
                        if (mandatoryValue > 0)
                        {
                            allMandatorySelected = true;
                        }
                    }

                    // This branch is reached when all mandatory bits were covered or there were
                    // none. OptionFlag 0 keeps the port; otherwise it stays only if a selected
                    // option's bit is in OptionFlag. Example: OptionFlag 5 (Ids 1 and 3) with Id 3
                    // selected gives 5 & 4 = 4, so it stays; with only Id 2 selected, 5 & 2 = 0
                    // and it is deleted.
                    if (!allMandatorySelected)
                    {
                        if (item.OptionFlag == 0)
                        {
                            isSelected = false;
                        }
                        else
                        {
                            foreach (var optionItem in selectedOptions)
                            {
                                if ((item.OptionFlag & (1 << optionItem.Id - 1)) > 0)
                                {
                                    isSelected = false;
                                    break;
                                }
                            }
                        }
                    }
                    // Deletion waits for the next loop because the port list is being enumerated
                    // here.
                    if (isSelected)
                    {
                        entriesToDelete.Add(item);
                    }
                    item.OptionFlag = 0;
                    item.OptionFlagMandatory = 0;
                }
            }

            // delete port items
            foreach (var item in entriesToDelete)
            {
                // A port's connections are collected first and removed afterwards, so ConnItems is
                // not changed while it is being enumerated.
                List<ConnItem> connItemsToDelete = new List<ConnItem>();

                // delete connitems for the port
                foreach (var connItem in functionBlock.ConnItems)
                {
                    // For a FunctionBlockPort, every connection whose source or sink is the port's
                    // SubFunctionBlockGuid goes; for other ports, only connections that touch this
                    // block at the port's FBAddress go.
                    if (item is FunctionBlockPort)
                    {
                        FunctionBlockPort _port = item as FunctionBlockPort;
                        if (connItem.SourceFBGuid.Equals(_port.PortMfc.SubFunctionBlockGuid) ||
                            connItem.SinkFBGuid.Equals(_port.PortMfc.SubFunctionBlockGuid))
                        {
                            connItemsToDelete.Add(connItem);
                        }
                    }
                    else
                    {
                        if ((connItem.SourceFBGuid.Equals(functionBlock.Guid) && connItem.SourceAddress == item.PortMfc.FBAddress) ||
                        (connItem.SinkFBGuid.Equals(functionBlock.Guid) && connItem.SinkAddress == item.PortMfc.FBAddress))
                        {
                            connItemsToDelete.Add(connItem);
                        }
                    }
                }

                foreach (var deleteItem in connItemsToDelete)
                {
                    functionBlock.ConnItems.Remove(deleteItem);
                }

                // delete portItems for the port
                List<string> portItemsToDelete = new List<string>();
                // PortItems is keyed by string; entries belonging to this block at the port's
                // address are collected by key and removed afterwards.
                foreach (var port in functionBlock.PortItems)
                {
                    if (port.Value.FBGuid.Equals(functionBlock.Guid) && port.Value.FBAddress == item.PortMfc.FBAddress)
                    {
                        portItemsToDelete.Add(port.Key);
                    }
                }

                foreach (var deleteItem in portItemsToDelete)
                {
                    functionBlock.PortItems.Remove(deleteItem);
                }

                // The port is disposed only after its connections and port items have been
                // removed.
                item.Dispose();
            }
            
            #region VisualizationBlocks

            // Visualization items follow the same mask rule as the ports above, evaluated
            // separately for each visualization block.
            List<VisualizationItem> visItemsToDelete = new List<VisualizationItem>();
            foreach (var visualizationblock in functionBlock.VisualizationBlocks)
            {
                foreach (var item in visualizationblock.VisualizationItems)
                {
                    if (item.OptionFlag > 0 || item.OptionFlagMandatory > 0)
                    {
                        bool isSelected = true;
                        bool allMandatorySelected = false;
                        if (item.OptionFlagMandatory > 0)
                        {
                            uint mandatoryValue = item.OptionFlagMandatory;
                            foreach (var optionItem in selectedOptions)
                            {
                                if ((item.OptionFlagMandatory & (1 << optionItem.Id - 1)) > 0)
                                {
                                    mandatoryValue -= (uint)(1 << optionItem.Id - 1);
                                }
                            }
                            if (mandatoryValue > 0)
                            {
                                allMandatorySelected = true;
                            }
                        }

                        if (!allMandatorySelected)
                        {
                            if (item.OptionFlag == 0)
                            {
                                isSelected = false;
                            }
                            else
                            {
                                foreach (var optionItem in selectedOptions)
                                {
                                    if ((item.OptionFlag & (1 << optionItem.Id - 1)) > 0)
                                    {
                                        isSelected = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (isSelected)
                        {
                            visItemsToDelete.Add(item);
                        }
                        item.OptionFlag = 0;
                        item.OptionFlagMandatory = 0;
                    }
                }

                // Removal runs after each block's scan, and the list is then cleared so the next
                // block starts with an empty list.
                foreach (var item in visItemsToDelete)
                {
                    visualizationblock.VisualizationItems.Remove(item);
                }
                visItemsToDelete.Clear();
            }
            #endregion

            // Each nested block gets the same effective selection. The explicit FunctionBlockRss
            // type in the foreach casts each value, and the recursion goes as deep as the nesting.
            foreach (FunctionBlockRss item in functionBlock.FunctionBlockList.Values)
            {
                DeleteOptionalItemsPerBlock(selectedOptions, item);
            }
        }

        /// <summary>
        /// Builds the same documentation as the RTF export, converts it to PDF with the same Word
        /// steps as ExportListToPDF and opens the resulting PDF.
        /// </summary>
        public void ExportDocumentationToPDF(List<Common.VisualizationScreenshot> visualizations)
        {
            var filePath = Globals.SaveFileDialog(Properties.Messages.General_Pdf_File_Filter, Environment.GetFolderPath(Environment.SpecialFolder.MyComputer));
            if (!string.IsNullOrEmpty(filePath))
            {
                var document = ExportDocumentation(visualizations);
                var range = new TextRange(document.ContentStart, document.ContentEnd);
                // The temporary RTF path is derived as in ExportListToPDF and is deleted once the
                // PDF has been written.
                string fileTmpDir = filePath.Replace(Properties.Messages.Documentation_Pdf_Extension, Properties.Messages.Documentation_Rtf_Extension);
                
                using (FileStream fStream = new FileStream(fileTmpDir, FileMode.Create))
                {
                    if (range.CanSave(DataFormats.Rtf))
                    {
                        range.Save(fStream, DataFormats.Rtf);
                    }
                }

                Microsoft.Office.Interop.Word.Application app = new Microsoft.Office.Interop.Word.Application
                {
                    Visible = false
                };

                Microsoft.Office.Interop.Word.Documents docs = app.Documents;
                object fileName = fileTmpDir;
                object missing = System.Type.Missing;
                object readOnly = System.Type.Missing;
                object isVisible = System.Type.Missing;

                Document doc = (Document)docs.Open(
                        ref fileName,
                        ref missing, ref readOnly, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref isVisible);

                // The page setup matches the table export: 1 inch at top and bottom, 0.75 inch at
                // the sides, Letter size in portrait.
                doc.Activate();
                doc.PageSetup.TopMargin = app.InchesToPoints(1.0f);
                doc.PageSetup.BottomMargin = app.InchesToPoints(1.0f);
                doc.PageSetup.RightMargin = app.InchesToPoints(0.75f);
                doc.PageSetup.LeftMargin = app.InchesToPoints(0.75f);
                
                doc.PageSetup.PageWidth = app.InchesToPoints(8.5f);
                doc.PageSetup.PageHeight = app.InchesToPoints(11.0f);
                doc.PageSetup.Orientation = WdOrientation.wdOrientPortrait;

                object format = WdSaveFormat.wdFormatPDF;

                // now save as pdf
                fileName = filePath;
                doc.SaveAs(ref fileName, ref format, ref missing, ref missing, ref missing,
                            ref missing, ref missing, ref missing, ref missing, ref missing,
                            ref missing, ref missing, ref missing, ref missing, ref missing,
                            ref missing);

                // close word file
                object saveOption = WdSaveOptions.wdDoNotSaveChanges;
                doc.Close(ref saveOption, ref missing, ref missing);
                
                app.Quit(ref missing, ref missing, ref missing);

                // delete temp rtf
                File.Delete(fileTmpDir);


                // The PDF is opened only after Word has quit and the temporary RTF has been
                // deleted.
                Process.Start(filePath);
            }
        }

        /// <summary>
        /// Assembles the documentation in a fixed section order: title, contents heading, the root
        /// block, an optional description image, the ports of each nested block, screenshots,
        /// operation notes with controller, device and network information, and parameters. Empty
        /// paragraphs with LineHeight 2 serve as spacers between the parts.
        /// </summary>
        private FlowDocument ExportDocumentation(List<Common.VisualizationScreenshot> visualizations)
        {
            FlowDocument document = new FlowDocument();
            // The font set on the document is inherited by every block that does not set its own.
            document.FontFamily = new System.Windows.Media.FontFamily("Segoe UI"); ;

            document.Blocks.Add(CreateTitle(Globals.GetResourceValue(Properties.Messages.Common_Documentation)));
            document.Blocks.Add(CreateParagraph(Globals.GetResourceValue(Properties.Messages.Common_Toc)));
            document.Blocks.Add(new Paragraph() { LineHeight = 2 });
            // The root block is transformed with false as its second argument, while the nested
            // blocks below use true.
            document.Blocks.AddRange(Transform(FunctionBlock, false, false));
            // The image section, including its heading, is added only when DescriptionImage is
            // non-empty, and the image is scaled to 600 units wide.
            if (!string.IsNullOrEmpty(DescriptionImage))
            {
                document.Blocks.Add(CreateParagraph(Globals.GetResourceValue(Properties.Messages.FBData_FB_Details_Image)));
                System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                img.Source = LocalAppFolderUtility.GetImageSource(DescriptionImage);
                img.Width = 600;
                document.Blocks.Add(new BlockUIContainer(img));
            }
            document.Blocks.Add(CreateParagraph(Globals.GetResourceValue(Properties.Messages.Common_Ports)));
            document.Blocks.Add(new Paragraph() { LineHeight = 2 });
         
            foreach (FunctionBlockRss block in FunctionBlock.FunctionBlockList.Values)
            {
                // Null entries in FunctionBlockList are skipped.
                if(block != null)
                    document.Blocks.AddRange(Transform(block, true, false));
            }

            document.Blocks.Add(CreateParagraph(Globals.GetResourceValue(Properties.Messages.Common_Screenshots)));
            document.Blocks.Add(new Paragraph() { LineHeight = 2 });

            foreach (Common.VisualizationScreenshot visualization in visualizations)
            {
                // Each screenshot sits in a Figure inside its own paragraph. KeepTogether asks
                // pagination not to split that paragraph, and the tiny LineHeight and zero margins
                // keep the host paragraph from adding space of its own.
                Paragraph para = new Paragraph();
                para.Margin = new Thickness(0, 0, 0, 0);
                para.LineHeight = 0.1;
                para.KeepTogether = true;

                Figure figure = new Figure();
                figure.Margin = new Thickness(0, 0, 0, 0);
                figure.Blocks.Add(CreateTextParagraph(visualization.Block.Name));
                figure.Blocks.Add(new Paragraph() { LineHeight = 2 });
                figure.Blocks.Add(new BlockUIContainer(visualization.Screenshot));
                para.Inlines.Add(figure);
                document.Blocks.Add(para);
            }
            document.Blocks.Add(CreateParagraph(Globals.GetResourceValue(Properties.Messages.Functionblock_Docu_Operation_heading)));
            document.Blocks.Add(new Paragraph() { LineHeight = 2 });
            document.Blocks.Add(CreateTextParagraph(Globals.GetResourceValue(Properties.Messages.Functionblock_Docu_CmdCollection)));
            document.Blocks.Add(new Paragraph() { LineHeight = 2 });
            document.Blocks.Add(GetControllerInformationBlock());
            document.Blocks.Add(new Paragraph() { LineHeight = 2 });
            document.Blocks.Add(CreateTextParagraph(Globals.GetResourceValue(Properties.Messages.Functionblock_Docu_CmdHandler)));
            // Unlike the neighbouring sections, the device table is produced by handing over the
            // document itself rather than by adding a returned block.
            WriteDeviceTable(document);
            document.Blocks.Add(new Paragraph() { LineHeight = 2 });
            document.Blocks.Add(CreateTextParagraph(Globals.GetResourceValue(Properties.Messages.Functionblock_Docu_RefCmds)));
            document.Blocks.Add(new Paragraph() { LineHeight = 2 });
            document.Blocks.Add(GetNetworkSettingsBlock());
            document.Blocks.Add(new Paragraph() { LineHeight = 2 });
            document.Blocks.Add(new Paragraph() { LineHeight = 2 });
            document.Blocks.Add(CreateParagraph(Globals.GetResourceValue(Properties.Messages.Functionblock_Docu_Params_heading)));
            document.Blocks.Add(new Paragraph() { LineHeight = 2 });
            // The project summary contributes several blocks, added in the order they are
            // returned.
            document.Blocks.AddRange(GetProjectSummaryBlocks());
            document.Blocks.Add(new Paragraph() { LineHeight = 2 });

            return document;
        }
    }
}
