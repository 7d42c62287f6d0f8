/*
 * Builds the WPF flow-document content for a printed description of the schema. It produces one
 * section per function block and summary tables of counts, and it also supplies the controller and
 * network tables and the titles and page headers. Transform walks a function block, loads its RTF
 * description, and then fills a single GroupingDataProvider once per category. For every category
 * that has rows, it turns the exported rows into a table through TransformToBlock. Both
 * TransformToBlock overloads treat the first row of the data as the header and empty the list they
 * are given. GetProjectSummaryBlocks counts ports by their runtime type through GetPortSummary and
 * adds totals taken from the base class and from the statistic helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Security.Policy;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Connect;
using System.Windows.Resources;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.ComponentModel.Design.Serialization;
using Lorralor.Assemble.Model.Serializer;
using System.Windows.Media;
using Lorralor.Assemble.Model;
using System.Windows.Documents;
using Lorralor.Assemble.ViewModel.Common;
using System.ServiceModel.Syndication;
using System.IO;

namespace Lorralor.Assemble.ViewModel.Connect
{
    public partial class SchemaRss : SchemaMfc, ISerializeMfc, INotifyPropertyChanged, IDisposable
    {
        #region private methds

        /// <summary>
        /// Transforme a FB
        /// </summary>
        private List<Block> Transform(FunctionBlockRss fb, bool showName, bool transformDescription)
        {
            List<Block> result;

            // One provider serves every section below. Each section calls Reset before it fills
            // the provider, so the Items count tested afterwards refers only to the category just
            // created.
            GroupingDataProvider gdp = new GroupingDataProvider();
            gdp.ExcludeFB = true;

            result = new List<Block>();

            // With showName set, the block list starts with a page header holding the block name,
            // followed by a thin spacer paragraph. CreatePageHeader sets BreakPageBefore, so each
            // named block begins on a new page.
            if (showName)
            {
                result.Add(this.CreatePageHeader(fb.Name));
                result.Add(new Paragraph() { LineHeight = 2 });
            }

            // The formatted description is RTF text. It is encoded as UTF-8 bytes and loaded
            // through a TextRange into a temporary FlowDocument, whose blocks are then copied into
            // the result. A null or empty description adds nothing, not even the spacer.
            if (!string.IsNullOrEmpty(fb.DescriptionFormatted))
            {
                FlowDocument fd = new FlowDocument();
                TextRange range = new TextRange(fd.ContentStart, fd.ContentEnd);
                using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(fb.DescriptionFormatted)))
                {
                    range.Load(ms, DataFormats.Rtf);
                }
                result.AddRange(fd.Blocks);
                result.Add(new Paragraph() { LineHeight = 2 });
            }

            // Every section follows the same pattern: reset, fill one category, and skip the
            // section when no items were produced. Otherwise it adds a caption from the resources,
            // a spacer, a table with fixed pixel widths and another spacer.
            gdp.Reset();
            gdp.CreateDataConstantValues(ConstantTypes.Constant, fb, transformDescription);

            if (gdp.Items.Count > 0)
            {
                result.Add(this.CreateParagraph(Globals.GetResourceValue("Text_Constants")));
                result.Add(new Paragraph() { LineHeight = 2 });
                // The width array sets the column count of the table, four here, for a total of
                // 210+80+80+80 = 450 px.
                result.Add(this.TransformToBlock(gdp.GetExportDataConstantValues(ConstantTypes.Constant), new GridLength[] { new GridLength(210, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) }));
                result.Add(new Paragraph() { LineHeight = 2 });
            }

            gdp.Reset();
            gdp.CreateDataConstantValues(ConstantTypes.Time, fb, transformDescription);

            if (gdp.Items.Count > 0)
            {
                result.Add(this.CreateParagraph(Globals.GetResourceValue("Text_TimeConstants")));
                result.Add(new Paragraph() { LineHeight = 2 });
                // Time constants use four columns with a wide third column: 210+100+230+80 = 620
                // px.
                result.Add(this.TransformToBlock(gdp.GetExportDataConstantValues(ConstantTypes.Time), new GridLength[] { new GridLength(210, GridUnitType.Pixel), new GridLength(100, GridUnitType.Pixel), new GridLength(230, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) }));
                result.Add(new Paragraph() { LineHeight = 2 });
            }

            gdp.Reset();
            gdp.CreateDataConstantValues(ConstantTypes.Input, fb, transformDescription);

            if (gdp.Items.Count > 0)
            {
                result.Add(this.CreateParagraph(Globals.GetResourceValue("Text_Inputs")));
                result.Add(new Paragraph() { LineHeight = 2 });
                // Inputs have the most columns, seven, totalling 210+150+60+80+58+48+48 = 654 px.
                result.Add(this.TransformToBlock(gdp.GetExportDataConstantValues(ConstantTypes.Input), new GridLength[] { new GridLength(210, GridUnitType.Pixel), new GridLength(150, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(58, GridUnitType.Pixel), new GridLength(48, GridUnitType.Pixel), new GridLength(48, GridUnitType.Pixel) }));
                result.Add(new Paragraph() { LineHeight = 2 });
            }

            gdp.Reset();
            gdp.CreateDataConstantValues(ConstantTypes.Output, fb, transformDescription);

            if (gdp.Items.Count > 0)
            {
                result.Add(this.CreateParagraph(Globals.GetResourceValue("Text_Outputs")));
                result.Add(new Paragraph() { LineHeight = 2 });
                // Outputs use five columns, totalling 210+130+80+100+100 = 620 px.
                result.Add(this.TransformToBlock(gdp.GetExportDataConstantValues(ConstantTypes.Output), new GridLength[] { new GridLength(210, GridUnitType.Pixel), new GridLength(130, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(100, GridUnitType.Pixel), new GridLength(100, GridUnitType.Pixel) }));
                result.Add(new Paragraph() { LineHeight = 2 });
            }

            gdp.Reset();
            gdp.CreateDataConstantValues(ConstantTypes.Message, fb, transformDescription);

            if (gdp.Items.Count > 0)
            {
                result.Add(this.CreateParagraph(Globals.GetResourceValue("Text_Messages")));
                result.Add(new Paragraph() { LineHeight = 2 });
                // Messages use four columns, and the last one is the widest at 220 px.
                result.Add(this.TransformToBlock(gdp.GetExportDataConstantValues(ConstantTypes.Message), new GridLength[] { new GridLength(210, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(220, GridUnitType.Pixel) }));
                result.Add(new Paragraph() { LineHeight = 2 });
            }

            gdp.Reset();
            gdp.CreateDataConstantValues(ConstantTypes.Network, fb, transformDescription);

            if (gdp.Items.Count > 0)
            {
                result.Add(this.CreateParagraph(Globals.GetResourceValue("Text_Network")));
                result.Add(new Paragraph() { LineHeight = 2 });
                // Network entries use six columns, totalling 180+60+60+110+50+170 = 630 px.
                result.Add(this.TransformToBlock(gdp.GetExportDataConstantValues(ConstantTypes.Network), new GridLength[] { new GridLength(180, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel), new GridLength(110, GridUnitType.Pixel), new GridLength(50, GridUnitType.Pixel), new GridLength(170, GridUnitType.Pixel) }));
                result.Add(new Paragraph() { LineHeight = 2 });
            }

            gdp.Reset();
            gdp.CreateDataConstantValues(ConstantTypes.BusSlaves, fb, transformDescription);

            if (gdp.Items.Count > 0)
            {
                result.Add(this.CreateParagraph(Globals.GetResourceValue("Text_BusSlaves")));
                result.Add(new Paragraph() { LineHeight = 2 });
                // Bus slaves and BACnet objects below share the same four widths, 180, 60, 60 and
                // 110 px.
                result.Add(this.TransformToBlock(gdp.GetExportDataConstantValues(ConstantTypes.BusSlaves), new GridLength[] { new GridLength(180, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel), new GridLength(110, GridUnitType.Pixel) }));
                result.Add(new Paragraph() { LineHeight = 2 });
            }

            gdp.Reset();
            gdp.CreateDataConstantValues(ConstantTypes.BacnetObjects, fb, transformDescription);

            if (gdp.Items.Count > 0)
            {
                result.Add(this.CreateParagraph(Globals.GetResourceValue("Text_BacnetObjects")));
                result.Add(new Paragraph() { LineHeight = 2 });
                result.Add(this.TransformToBlock(gdp.GetExportDataConstantValues(ConstantTypes.BacnetObjects), new GridLength[] { new GridLength(180, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel), new GridLength(110, GridUnitType.Pixel) }));
                result.Add(new Paragraph() { LineHeight = 2 });
            }


            gdp.Reset();
            // The remaining three sections do not use a ConstantTypes value. Each uses its own
            // pair of Create and GetExport methods on the provider.
            gdp.CreateDataChangeableByVisu(fb, transformDescription);

            if (gdp.Items.Count > 0)
            {
                result.Add(this.CreateParagraph(Globals.GetResourceValue("Text_ModusChangeable")));
                result.Add(new Paragraph() { LineHeight = 2 });
                // Two columns, 250 and 130 px.
                result.Add(this.TransformToBlock(gdp.GetExportDataChangeableByVisu(), new GridLength[] { new GridLength(250, GridUnitType.Pixel), new GridLength(130, GridUnitType.Pixel) }));
                result.Add(new Paragraph() { LineHeight = 2 });
            }

            gdp.Reset();
            gdp.CreateDataModusChangeable(fb, transformDescription);

            if (gdp.Items.Count > 0)
            {
                result.Add(this.CreateParagraph(Globals.GetResourceValue("Text_VisuAvailableModes")));
                result.Add(new Paragraph() { LineHeight = 2 });
                // Four columns, totalling 210+90+105+60 = 465 px.
                result.Add(this.TransformToBlock(gdp.GetExportDataModusChangeable(), new GridLength[] { new GridLength(210, GridUnitType.Pixel), new GridLength(90, GridUnitType.Pixel), new GridLength(105, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel) }));
                result.Add(new Paragraph() { LineHeight = 2 });
            }

            gdp.Reset();
            gdp.CreateDataUsedOnVisuForDocu(fb, transformDescription);

            if (gdp.Items.Count > 0)
            {
                result.Add(this.CreateParagraph(Globals.GetResourceValue("Text_UsedOnVisu")));
                result.Add(new Paragraph() { LineHeight = 2 });
                // Three columns, totalling 250+270+60 = 580 px.
                result.Add(this.TransformToBlock(gdp.GetExportDataUsedOnVisu(), new GridLength[] { new GridLength(250, GridUnitType.Pixel), new GridLength(270, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel) }));
                result.Add(new Paragraph() { LineHeight = 2 });
            }

            // An extra spacer closes the sections of this block, before any child blocks follow.
            result.Add(new Paragraph() { LineHeight = 2 });

            // Child blocks are visited only when showName is set. Each child is appended after all
            // of its parent's sections and recursively brings its own children, so the order is
            // depth-first. With showName false, only this block's own sections are produced.
            if (showName)
            {
                foreach (var v in fb.FunctionBlockList.Values)
                {
                    // Null entries in FunctionBlockList are skipped. The cast expects every other
                    // entry to be a FunctionBlockRss and throws InvalidCastException for any other
                    // type.
                    if (v != null)
                    {
                        result.AddRange(this.Transform((FunctionBlockRss)v, showName, transformDescription));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Turns rows of strings into a bordered table. The first inner list becomes the header row
        /// and all following lists become data rows. The list passed in is emptied, and First
        /// throws InvalidOperationException if it has no rows at all.
        /// </summary>
        private Block TransformToBlock(List<List<string>> data, GridLength[] lengths)
        {
            Table table = null;
            int i;
            List<string> temp = data.First();
            data.RemoveAt(0);

            table = null;

            // The column count comes from the number of widths, and each column takes the width at
            // the same index.
            table = CreateFlowDocumentTable(lengths.Length);
            for (i = 0; i < lengths.Length; i++)
            {
                table.Columns[i].Width = lengths[i];
            }

            TableRow tr = this.CreateTableRow(temp.ToArray());
            table.RowGroups[0].Rows.Add(tr);

            // Rows are read from the front and removed until none remain, so every data row is
            // added once, in its original order.
            while (data.Count > 0)
            {
                List<string> entry = data.First();

                // Data rows use CreateTableRowPlain while the header uses CreateTableRow, so the two rows
                // get different styling.
                TableRow tableRow = this.CreateTableRowPlain(entry.ToArray());

                // Only the first cell of each data row gets a 5-unit left padding. The header row
                // keeps the padding given by CreateTableRow.
                tableRow.Cells[0].Padding = new Thickness(5, 0, 0, 0);

                table.RowGroups[0].Rows.Add(tableRow);

                data.RemoveAt(0);
            }

            return table;
        }

        /// <summary>
        /// Builds a standalone Arial FlowDocument holding a title followed by one table. As in the
        /// overload above, the first row of data is the header and the list is consumed. The same
        /// alignment array is applied to the header row and to every data row.
        /// </summary>
        private FlowDocument TransformToBlock(string header, List<List<string>> data, GridLength[] lengths, TextAlignment[] textAlignments)
        {
            int i, j;

            FlowDocument result = new FlowDocument();
            result.FontFamily = new System.Windows.Media.FontFamily("Arial");


            TableRow tr;

            Table table = null;

            List<string> temp = data.First();
            data.RemoveAt(0);

            table = null;

            // The title is added to the document before the table, so it prints above the table.
            result.Blocks.Add(this.CreateTitle(header));

            table = CreateFlowDocumentTable(lengths.Length);

            result.Blocks.Add(table);

            for (i = 0; i < lengths.Length; i++)
            {
                table.Columns[i].Width = lengths[i];
            }

            TableRow tablerow = this.CreateTableRow(temp.ToArray(), textAlignments);
            table.RowGroups[0].Rows.Add(tablerow);

            // j counts data rows from 0, and rows with an odd j get a light grey background. For
            // example, with data rows 0, 1, 2 and 3, only rows 1 and 3 are shaded, which gives
            // alternating stripes starting with the second data row.
            j = 0;
            while (data.Count > 0)
            {
                List<string> entry = data.First();

                tr = this.CreateTableRowSystemFont(entry.ToArray(), textAlignments);

                tr.Cells[0].Padding = new Thickness(5, 0, 0, 0);

                if (j % 2 > 0)
                {
                    tr.Background = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
                }

                table.RowGroups[0].Rows.Add(tr);

                data.RemoveAt(0);
                j++;
            }
            return result;
        }

        /// <summary>
        /// Returns three captioned tables: totals for the design, counts per function statistic,
        /// and port counts. Each caption is a bold paragraph, and each table is followed by a
        /// spacer.
        /// </summary>
        private List<Block> GetProjectSummaryBlocks()
        {
            List<Block> result = new List<Block>();
            int countAO, countDO, countBI, countBO, countInputAnalogOutput, countMixing, countOutputAnalogInput, countMBus, countKNXIn, countKNXOut;

            // The dictionary only has keys for port types that occur at least once. For that
            // reason, every lookup below first checks ContainsKey, and the counter stays 0 for a
            // type that is absent.
            Dictionary<Type, int> ports = GetPortSummary();

            countAO = 0;
            countDO = 0;
            countBI = 0;
            countBO = 0;
            countInputAnalogOutput = 0;
            countMixing = 0;
            countOutputAnalogInput = 0;
            countMBus = 0;
            countKNXIn = 0;
            countKNXOut = 0;

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Futus.AnalogPort)))
            {
                countAO = ports[typeof(Lorralor.Assemble.ViewModel.Ports.Futus.AnalogPort)];
            }

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Futus.ImpulsPort)))
            {
                countDO = ports[typeof(Lorralor.Assemble.ViewModel.Ports.Futus.ImpulsPort)];
            }

            // Some counters combine two port types. For example, 3 ImpulsPort and 2 WmzPort
            // entries give countDO = 5.
            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Futus.WmzPort)))
            {
                countDO = countDO + ports[typeof(Lorralor.Assemble.ViewModel.Ports.Futus.WmzPort)];
            }

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Futus.TemperaturePort)))
            {
                countBI = ports[typeof(Lorralor.Assemble.ViewModel.Ports.Futus.TemperaturePort)];
            }

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Futus.RaumTAPort)))
            {
                countBI = countBI + ports[typeof(Lorralor.Assemble.ViewModel.Ports.Futus.RaumTAPort)];
            }
            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Futus.RelaisPort)))
            {
                countBO = ports[typeof(Lorralor.Assemble.ViewModel.Ports.Futus.RelaisPort)];
            }

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Futus.TimeRelaisPort)))
            {
                countBO = countBO + ports[typeof(Lorralor.Assemble.ViewModel.Ports.Futus.TimeRelaisPort)];
            }

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Futus.PhasePort)))
            {
                countInputAnalogOutput = ports[typeof(Lorralor.Assemble.ViewModel.Ports.Futus.PhasePort)];
            }

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Futus.TimePhasePort)))
            {
                countInputAnalogOutput = countInputAnalogOutput + ports[typeof(Lorralor.Assemble.ViewModel.Ports.Futus.TimePhasePort)];
            }

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Futus.MixingPort)))
            {
                countMixing = ports[typeof(Lorralor.Assemble.ViewModel.Ports.Futus.MixingPort)];
            }

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Futus.CpuPIDPort)))
            {
                countOutputAnalogInput = ports[typeof(Lorralor.Assemble.ViewModel.Ports.Futus.CpuPIDPort)];
            }

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Futus.CpuPID010VPort)))
            {
                countOutputAnalogInput = countOutputAnalogInput + ports[typeof(Lorralor.Assemble.ViewModel.Ports.Futus.CpuPID010VPort)];
            }

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Futus.ThermoPort)))
            {
                int x = ports[typeof(Lorralor.Assemble.ViewModel.Ports.Futus.ThermoPort)];
            }

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Extensions.MBusPort)))
            {
                countMBus = ports[typeof(Lorralor.Assemble.ViewModel.Ports.Extensions.MBusPort)];
            }

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Extensions.KNXInPort)))
            {
                countKNXIn = ports[typeof(Lorralor.Assemble.ViewModel.Ports.Extensions.KNXInPort)];
            }

            if (ports.ContainsKey(typeof(Lorralor.Assemble.ViewModel.Ports.Extensions.KNXOutPort)))
            {
                countKNXOut = ports[typeof(Lorralor.Assemble.ViewModel.Ports.Extensions.KNXOutPort)];
            }

            // The port total sums every entry in the dictionary, including port types that none of
            // the named counters read.
            int countPorts = ports.Sum(p => p.Value);
            // The base count is cast to int before it is formatted in the table.
            int countFunctionblocks = (int)base.GetFunctionblockCount();
            int countLinks = this.GetConnectionCount();
            int countConnections = base.GetConnectorCount();
            int countStage2 = this.GetStatisticCount(StatisticModes.Stage2);
            int countSmartMacros = this.GetStatisticCount(StatisticModes.Stage3);
            int countEA = this.GetStatisticCount(StatisticModes.EA);
            int countCustom = this.GetStatisticCount(StatisticModes.Custom);

            // t1 and t2 are label/value tables with 150 and 200 px columns. t3 repeats that pair
            // twice across four columns.
            Table t1 = CreateFlowDocumentTableNoBorder(2);

            t1.Columns[0].Width = new System.Windows.GridLength(150);
            t1.Columns[1].Width = new System.Windows.GridLength(200);

            Table t2 = CreateFlowDocumentTableNoBorder(2);

            t2.Columns[0].Width = new System.Windows.GridLength(150);
            t2.Columns[1].Width = new System.Windows.GridLength(200);

            Table t3 = CreateFlowDocumentTableNoBorder(4);

            t3.Columns[0].Width = new System.Windows.GridLength(150);
            t3.Columns[1].Width = new System.Windows.GridLength(200);
            t3.Columns[2].Width = new System.Windows.GridLength(150);
            t3.Columns[3].Width = new System.Windows.GridLength(200);

            // The three-argument CreateTableRow builds a two-cell label/value row. Every value is
            // turned into text with ToString before it is added.
            TableRow row11 = this.CreateTableRow(Globals.GetResourceValue("Text_FunctionBlocks"), countFunctionblocks.ToString(), false);
            TableRow row12 = this.CreateTableRow(Globals.GetResourceValue("Text_Ports"), countPorts.ToString(), false);
            TableRow row13 = this.CreateTableRow(Globals.GetResourceValue("Text_Links"), countLinks.ToString(), false);
            TableRow row14 = this.CreateTableRow(Globals.GetResourceValue("Text_Connections"), countConnections.ToString(), false);

            TableRow row21 = this.CreateTableRow(Globals.GetResourceValue("Text_SingleFunctions"), countStage2.ToString(), false);
            TableRow row24 = this.CreateTableRow(Globals.GetResourceValue("Text_SmartMacros"), countSmartMacros.ToString(), false);
            TableRow row25 = this.CreateTableRow(Globals.GetResourceValue("Text_EAs"), countEA.ToString(), false);
            TableRow row26 = this.CreateTableRow(Globals.GetResourceValue("Text_Customs"), countCustom.ToString(), false);

            // These four-string rows each fill the four columns of t3 with two label/value pairs.
            TableRow row31 = this.CreateTableRow(Globals.GetResourceValue("Text_DO"), countAO.ToString(), Globals.GetResourceValue("Text_AI"), countBO.ToString());
            TableRow row32 = this.CreateTableRow(Globals.GetResourceValue("Text_AO"), countOutputAnalogInput.ToString(), Globals.GetResourceValue("Text_BO"), countInputAnalogOutput.ToString());
            TableRow row33 = this.CreateTableRow(Globals.GetResourceValue("Text_MBus"), countBI.ToString(), Globals.GetResourceValue("Text_MBusGx"), countMBus.ToString());
            TableRow row34 = this.CreateTableRow(Globals.GetResourceValue("Text_KNXGa"), countDO.ToString(), Globals.GetResourceValue("Text_KNXGaOut"), countKNXIn.ToString());
            TableRow row35 = this.CreateTableRow(Globals.GetResourceValue("Text_KNXGaIn"), countMixing.ToString(), Globals.GetResourceValue("Text_KNXGaOut"), countKNXOut.ToString());

            t1.RowGroups[0].Rows.Add(row11);
            t1.RowGroups[0].Rows.Add(row12);
            t1.RowGroups[0].Rows.Add(row13);
            t1.RowGroups[0].Rows.Add(row14);

            t2.RowGroups[0].Rows.Add(row21);
            t2.RowGroups[0].Rows.Add(row24);
            t2.RowGroups[0].Rows.Add(row25);
            t2.RowGroups[0].Rows.Add(row26);

            t3.RowGroups[0].Rows.Add(row31);
            t3.RowGroups[0].Rows.Add(row32);
            t3.RowGroups[0].Rows.Add(row33);
            t3.RowGroups[0].Rows.Add(row34);
            t3.RowGroups[0].Rows.Add(row35);

            // The section titles are set to bold after creation, on top of whatever
            // CreateTextParagraph applies.
            Paragraph header = this.CreateTextParagraph(Globals.GetResourceValue("Text_Designsummary"));
            header.FontWeight = System.Windows.FontWeights.Bold;
            result.Add(header);
            result.Add(t1);
            // Order of the result: caption, table, spacer, repeated for the three tables.
            result.Add(new Paragraph() { LineHeight = 2 });

            Paragraph header2 = this.CreateTextParagraph(Globals.GetResourceValue("Text_Functions"));
            header2.FontWeight = System.Windows.FontWeights.Bold;
            result.Add(header2);
            result.Add(t2);
            result.Add(new Paragraph() { LineHeight = 2 });

            Paragraph header3 = this.CreateTextParagraph(Globals.GetResourceValue("Text_Ports"));
            header3.FontWeight = System.Windows.FontWeights.Bold;
            result.Add(header3);
            result.Add(t3);
            result.Add(new Paragraph() { LineHeight = 2 });

            return result;
        }

        /// <summary>
        /// Two rows: the controller and the version that last modified the project. Column widths
        /// are left at the defaults of CreateFlowDocumentTableNoBorder.
        /// </summary>
        private Block GetControllerInformationBlock()
        {
            Table t = CreateFlowDocumentTableNoBorder(2);

            // The controller value is shown through its ToString, and the version string is added
            // as it is.
            TableRow row1 = this.CreateTableRow(Globals.GetResourceValue("Text_Controller"), Controller.ToString(), false);
            TableRow row2 = this.CreateTableRow(Globals.GetResourceValue("Text_LastModifiedVersion"), LastModifiedVersion, false);

            t.RowGroups[0].Rows.Add(row1);
            t.RowGroups[0].Rows.Add(row2);

            return t;
        }

        /// <summary>
        /// A borderless two-column table, 120 and 200 px wide, with one row for each network
        /// property of the schema. The values are passed to the rows exactly as stored.
        /// </summary>
        private Block GetNetworkSettingsBlock()
        {
            Table t = CreateFlowDocumentTableNoBorder(2);

            t.Columns[0].Width = new System.Windows.GridLength(120);
            t.Columns[1].Width = new System.Windows.GridLength(200);

            TableRow trLanIP = this.CreateTableRow(Globals.GetResourceValue("Text_LanIp"), this.LanIP, false);
            TableRow trSubnet = this.CreateTableRow(Globals.GetResourceValue("Text_Subnet"), Subnet, false);
            TableRow trGateway = this.CreateTableRow(Globals.GetResourceValue("Text_Gateway"), this.Gateway, false);
            TableRow trMac = this.CreateTableRow(Globals.GetResourceValue("Text_MacAddress"), MacAddress, false);
            TableRow trWanIp = this.CreateTableRow(Globals.GetResourceValue("Text_WanIP"), this.WanIP, false);
            TableRow trForwarding = this.CreateTableRow(Globals.GetResourceValue("Text_PortForwarding"), this.PortForwarding, false);

            t.RowGroups[0].Rows.Add(trLanIP);
            t.RowGroups[0].Rows.Add(trSubnet);
            t.RowGroups[0].Rows.Add(trGateway);
            t.RowGroups[0].Rows.Add(trMac);
            t.RowGroups[0].Rows.Add(trWanIp);
            t.RowGroups[0].Rows.Add(trForwarding);

            return t;
        }

        /// <summary>
        /// The number of ports of each port view model type in the project.
        /// </summary>
        private Dictionary<Type, int> GetPortSummary()
        {
            // Ports are collected recursively from FunctionBlock and grouped by their exact
            // runtime type, so a subclass gets its own key rather than being counted under a base
            // type. For example, 3 RelaisPort and 1 TimeRelaisPort give two entries, with counts 3
            // and 1.
            return FunctionBlock.FindPortsRecursive<Ports.PortBase>().GroupBy(p => p.GetType()).ToDictionary(g => g.Key, g => g.Count());
        }

        private Block CreateTitle(string title)
        {
            // The title takes the layout colour at 30 pt bold. The text is the resource
            // "Text_0_of_1_" with the title and DisplayName filled in.
            var result = new Paragraph() { Foreground = new SolidColorBrush(Globals.LayoutColor), FontWeight = System.Windows.FontWeights.Bold, FontSize = 30, Inlines = { string.Format(Globals.GetResourceValue("Text_0_of_1_"), title, this.DisplayName) } };
            return result;
        }

        private Block CreatePageHeader(string header)
        {
            // The page header is a white 22 pt paragraph on the layout colour. BreakPageBefore
            // makes it start a new page when the document is paginated.
            Paragraph par = new Paragraph() { BreakPageBefore = true, Background = new SolidColorBrush(Globals.LayoutColor), Foreground = new SolidColorBrush(System.Windows.Media.Colors.White), FontSize = 22 };

            // A null name is replaced by an empty string, so a block without a name still gets the
            // coloured header bar with no text in it.
            if (string.IsNullOrEmpty(header))
            {
                header = string.Empty;
            }

            par.Inlines.Add(header);

            return par;
        }



        #endregion
    }
}
