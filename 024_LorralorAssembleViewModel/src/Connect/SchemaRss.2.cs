/*
 * Writes the device section of a FlowDocument report for this schema. WriteDeviceTable visits the
 * Ethernet and RS232 interfaces in a fixed order and writes headings chosen by each interface's
 * type. For some types it also passes the selected modules on that interface to Add, which appends
 * one small titled table per module. The module list comes from HWSeriesManager.GetExistingModules
 * and is only read. The document passed in is appended to in place, so the order of the calls here
 * is the order of the output.
 */
namespace Lorralor.Assemble.ViewModel.Connect
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO.Compression;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using Lorralor.Assemble.Model.Serializer;
    using Lorralor.Assemble.Model.Connect;
    using Lorralor.Assemble.Model.Modules;
    using Lorralor.Assemble.Model.Communication.Interfaces;
    using Lorralor.Assemble.ViewModel.Ports;
    using Lorralor.Assemble.ViewModel.Common;
    using Lorralor.Assemble.ViewModel.Modules;
    using System.Windows.Documents;
    using System.Windows.Media;
    using Lorralor.Assemble.ViewModel.Modules.Assignment;
    using Lorralor.Core;
    using Lorralor.Assemble.ViewModel.Ports.Extensions;


    public partial class SchemaRss : SchemaMfc, ISerializeMfc, INotifyPropertyChanged,IDisposable
    {
        private void WriteDeviceTable(FlowDocument d)
        {
            // Fetched once, then reused for every interface's module count and table filter.
            List<ModulDummy> usedModules = HWSeriesManager.GetExistingModules(this);
            List<CommunicationInterface> interfaces;
            
            // Filled type by type, so the output always follows ETH1, ETH2, ETH3, ETH4, RS232,
            // whatever the order of Interfaces.Values. Several interfaces of one type keep their
            // enumeration order within that group.
            interfaces = new List<CommunicationInterface>();
            interfaces.AddRange(Interfaces.Values.Where(o => o.Type == CommunicationInterfaceTypes.ETH1));
            interfaces.AddRange(Interfaces.Values.Where(o => o.Type == CommunicationInterfaceTypes.ETH2));
            interfaces.AddRange(Interfaces.Values.Where(o => o.Type == CommunicationInterfaceTypes.ETH3));
            interfaces.AddRange(Interfaces.Values.Where(o => o.Type == CommunicationInterfaceTypes.ETH4));
            interfaces.AddRange(Interfaces.Values.Where(o => o.Type == CommunicationInterfaceTypes.RS232));
            
            int k;
            

            foreach (CommunicationInterface commInterface in interfaces)
            {
                // Counts every module attached to this interface, selected or not. For example,
                // three modules on ETH1 with one selected gives k = 3: GATEWAY1 is written three
                // times, but only one table follows.
                k = usedModules.Count(m => m.ConnectionObject != null && m.ConnectionObject.ComInterface == commInterface);
                switch (commInterface.Type)
                {
                    case CommunicationInterfaceTypes.ETH1:
                        AddTextHeadingToFlowDocument(d, "INTERFACE_GATEWAY0");

                        for (int i = 0; i < k; i++)
                        {
                            AddTextHeadingToFlowDocument(d, "INTERFACE_GATEWAY1");
                        }
                        if (interfaces.Count(m => m.Type == CommunicationInterfaceTypes.COM0) > 0)
                        {
                            AddTextHeadingToFlowDocument(d, "INTERFACE_GATEWAY2");
                            AddTextHeadingToFlowDocument(d, "INTERFACE_GATEWAY3");

                            // The SMS wording depends on whether any SmsPort exists anywhere under
                            // FunctionBlock, found by a recursive search, not only on ports tied
                            // to this interface.
                            if(FunctionBlock.FindPortsRecursive<SmsPort>().Count>0)
                                AddTextHeadingToFlowDocument(d, "INTERFACE_SMSSUPPORT");
                            else
                                AddTextHeadingToFlowDocument(d, "NO_SMSSUPPORT");
                            AddTextHeadingToFlowDocument(d, "INTERFACE_GATEWAY4");
                        }
                        else
                        {
                            // Without a COM0 interface in the list, the controller type picks the
                            // wording. A controller other than PFC100 or PFC200 adds nothing here
                            // and goes straight to the module tables.
                            switch (this.Controller)
                            {
                                case ControllerTypes.PFC100:
                                    AddTextHeadingToFlowDocument(d, "INTERFACE_CLIENTSERVER0");
                                    AddTextHeadingToFlowDocument(d, "INTERFACE_CLIENTSERVER1");
                                    break;
                                case ControllerTypes.PFC200:
                               
                                        // Same SMS check as above, followed by the same closing
                                        // GATEWAY4 heading.
                                        if (FunctionBlock.FindPortsRecursive<SmsPort>().Count > 0)
                                            AddTextHeadingToFlowDocument(d, "INTERFACE_SMSSUPPORT");
                                        else
                                            AddTextHeadingToFlowDocument(d, "NO_SMSSUPPORT");
                                        AddTextHeadingToFlowDocument(d, "INTERFACE_GATEWAY4");
                                    break;
                            }
                        }
                        // Only selected modules of this interface get a table, ordered by their
                        // address. With none selected, nothing is written for this step.
                        this.Add(d, usedModules.Where(m => m.Selected && m.ConnectionObject != null && m.ConnectionObject.ComInterface == commInterface).OrderBy(m => m.HAddress).ToList());
                        // Written after the module tables, followed by the literal closing marker
                        // of the device-option block; ETH2 ends with the same pair.
                        AddTextHeadingToFlowDocument(d, "MODULES_NAME_HEADER");
                        AddTextHeadingToFlowDocument(d, @"</Table_DeviceOption>");
                        break;
                    case CommunicationInterfaceTypes.ETH2:
                        AddTextHeadingToFlowDocument(d, "INTERFACE_GATEWAY0");
                        for (int i = 0; i < k; i++)
                        {
                            AddTextHeadingToFlowDocument(d, "INTERFACE_GATEWAY1");
                        }

                        // ETH2 takes the per-module GATEWAY1 lines like ETH1, but no controller or
                        // SMS headings.
                        AddTextHeadingToFlowDocument(d, "INTERFACE_CLIENT2");

                        this.Add(d, usedModules.Where(m => m.Selected && m.ConnectionObject != null && m.ConnectionObject.ComInterface == commInterface).OrderBy(m => m.HAddress).ToList());
                        AddTextHeadingToFlowDocument(d, "MODULES_NAME_HEADER");
                        AddTextHeadingToFlowDocument(d, @"</Table_DeviceOption>");
                        break;
                    // ETH3 writes headings only: its modules are counted but get neither
                    // per-module lines nor tables.
                    case CommunicationInterfaceTypes.ETH3:
                        AddTextHeadingToFlowDocument(d, "INTERFACE_GATEWAY0");
                        AddTextHeadingToFlowDocument(d, "INTERFACE_CLIENT3");
                        break;
                    case CommunicationInterfaceTypes.ETH4:
                        // No GATEWAY0 heading is written before these tables.
                        this.Add(d, usedModules.Where(m => m.Selected && m.ConnectionObject != null && m.ConnectionObject.ComInterface == commInterface).OrderBy(m => m.HAddress).ToList());
                        // Closes the block without the MODULES_NAME_HEADER heading that ETH1 and
                        // ETH2 write.
                        AddTextHeadingToFlowDocument(d, @"</Table_DeviceOption>");
                        break;
                    // RS232 writes one heading and no module tables.
                    case CommunicationInterfaceTypes.RS232:
                        AddTextHeadingToFlowDocument(d, "INTERFACE_MASTERSLAVE4");
                        break;
                    case CommunicationInterfaceTypes.RS485:
                        AddTextHeadingToFlowDocument(d, "INTERFACE_MASTERSLAVE5");
                        break;
                    case CommunicationInterfaceTypes.WAGO_ANALOG_IN:
                        AddTextHeadingToFlowDocument(d, "INTERFACE_WAGO_ANALOG_IN");
                        break;
                    case CommunicationInterfaceTypes.WAGO_ANALOG_OUT:
                        AddTextHeadingToFlowDocument(d, "INTERFACE_WAGO_ANALOG_OUT");
                        break;
                    case CommunicationInterfaceTypes.WAGO_DIGITAL_IN:
                        AddTextHeadingToFlowDocument(d, "INTERFACE_WAGO_DIGITAL_IN");
                        break;
                    case CommunicationInterfaceTypes.WAGO_DIGITAL_OUT:
                        break;

                }

            }
        }
        /// <summary>
        /// Appends one paragraph per module, in list order, each holding a figure with a
        /// three-column table made of a title row and a heading row. An empty list adds nothing to
        /// the document.
        /// </summary>
        private void Add(FlowDocument d, List<ModulDummy> modules)
        {
            Paragraph p;
            Table t;
            Figure f;
            TableRow r;
            string resName;
            foreach (ModulDummy module in modules)
            {
                // Zero margin and a tiny line height keep the paragraph from adding space around
                // its figure. KeepTogether asks pagination not to split it across pages.
                p = new Paragraph();
                p.Margin = new Thickness(0, 0, 0, 0);
                p.LineHeight = 0.1;
                p.KeepTogether = true;

                f = new Figure();
                // The bottom margin of 15 separates one module's table from the next.
                f.Margin = new Thickness(0, 0, 0, 15);
                

                // The first two columns get fixed widths of 20 and 30; the third is left as
                // CreateFlowDocumentTable made it.
                t = CreateFlowDocumentTable(3);
                t.BorderBrush = Brushes.Transparent;
                t.Columns[0].Width = new GridLength(20);
                t.Columns[1].Width = new GridLength(30);
               

                // The module's description becomes the table's title.
                resName = GetModulDesription(module);
                // The alignment array holds default values, which is TextAlignment.Left. The
                // single title cell is then widened to span all three columns.
                r= this.CreateTableRow(new string[] { resName }, new TextAlignment[3], true);
                r.Cells[0].ColumnSpan = 3;
               

                // The title row, then the column headings.
                t.RowGroups[0].Rows.Add(r);
                // The first column stays blank. The other two carry the localized headings for
                // module and comment.
                t.RowGroups[0].Rows.Add(CreateTableRow(new[] { string.Empty, Globals.GetResourceValue("MODULES_NAME_MODULE"), Globals.GetResourceValue("MODULES_NAME_COMMENT") }));
               
                // The table sits inside a figure, and the figure sits inside the paragraph, before
                // the paragraph is appended to the document.
                f.Blocks.Add(t);
                p.Inlines.Add(f);
                d.Blocks.Add(p);
            }
        }

    }
}
