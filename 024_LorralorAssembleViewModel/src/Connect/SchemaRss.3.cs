/*
 * Builds the printable body of a schema as WPF FlowDocument content and exports an order list as
 * an XML file. AddFlowDocumentBodyToFlowDocument works in one of two modes. The ordering sheet is
 * a run of heading tables: product, controller and interfaces, then one title per module, then "-"
 * filler headings. The assignment sheet is one table per module listing its pins. Both modes build
 * module titles with GetModulDesription and write single headings through
 * AddTextHeadingToFlowDocument. Which headings appear depends on Globals.Layout, Controller and
 * the order of Interfaces.Values, with two local flags recording which interface kinds were
 * already met.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.ViewModel.Common;
using System.IO;
using System.Xml.Linq;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Modules.Assignment;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Lorralor.Assemble.ViewModel.Ports.Extensions;

namespace Lorralor.Assemble.ViewModel.Connect
{
	public partial class SchemaRss : Model.Connect.SchemaMfc
	{
        #region Methods

        /// <summary>
        /// Creates the schema printing data for the given windows flowdocument
        /// </summary>
        /// <param name="e">The flowdocument to add the data to</param>
        private void AddFlowDocumentBodyToFlowDocument(FlowDocument e,bool PrintOrderingTable)
        {

            // Counts the Ethernet, EthernetUDP, CAN and Serial interfaces seen in the Torvonix
            // heading pass; after the module tables, one "-" filler row is written per counted
            // interface. The Mec pass never increments it, so Mec ordering sheets get no filler
            // rows.
            int uCommunications = 0;
            // In ordering mode this block writes only headings; the module loop below then adds
            // one title table per module and no pin rows.
            if (PrintOrderingTable) {
                // Both flags live only for this call. In most cases they cause the first interface
                // of a group to be passed over without a heading, while later ones get one.
                bool TCPAdded = false;
                bool SerialEthernet = false;

                //Add Headings
                switch (Globals.Layout)
                {
                    case CorporateDesign.Torvonix:
                        // Every layout with a heading pass starts with the same "Produkt" heading
                        // before any controller or interface heading.
                        AddTextHeadingToFlowDocument(e, "Produkt");

                        // Controller types that are not listed fall to default and get no
                        // controller heading, but their interfaces are still processed.
                        switch (Controller)
                        {
                            case ControllerTypes.Nereus:
                                AddTextHeadingToFlowDocument(e, "Anlagencontroller");
                                break;
                            case ControllerTypes.Dione:
                                AddTextHeadingToFlowDocument(e, "Maschinencontroller");
                                AddTextHeadingToFlowDocument(e, "Hauptinnenring");
                                AddTextHeadingToFlowDocument(e, "Sekundärinnenring");
                                break;
                            case ControllerTypes.Rhea:
                                AddTextHeadingToFlowDocument(e, "IO Panel");
                                break;
                            case ControllerTypes.Bert:
                                AddTextHeadingToFlowDocument(e, "IO Panel Valve Control Unit");
                                break;
                            case ControllerTypes.BertMini:
                                AddTextHeadingToFlowDocument(e, "Mini IO Panel Valve Control Unit");
                                break;
                            case ControllerTypes.ControllerIO:
                                AddTextHeadingToFlowDocument(e, "IO Panel Slave Control Unit");
                                break;
                            case ControllerTypes.TorvonixController:
                                AddTextHeadingToFlowDocument(e, "Controller");
                                break;
                            default:
                                break;
                        }
                        
                        // Schnittstellen ausgeben
                        foreach (CommunicationInterface MyInterface in Interfaces.Values)
                        {

                            // Headings follow the enumeration order of Interfaces.Values, so a
                            // different order in that collection changes which interface is passed
                            // over and where each heading lands.
                            switch (MyInterface.Type)
                            {
                                case CommunicationInterfaceTypes.Firmware:
                                    // Firmware and File interfaces get no heading on Torvonix
                                    // ordering sheets. `continue` moves on to the next interface
                                    // and skips nothing else.
                                    continue;
                                case CommunicationInterfaceTypes.File:
                                    continue;
                                case CommunicationInterfaceTypes.VBOX:
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                    break;
                                case CommunicationInterfaceTypes.Ethernet:
                                case CommunicationInterfaceTypes.EthernetUDP:
                                    // For a Rhea with two Ethernet interfaces, the first one only
                                    // sets SerialEthernet and writes nothing. The second enters
                                    // this branch and gets a DBO heading, because Rhea is not
                                    // TorvonixController. Both are counted.
                                    if (SerialEthernet || Controller == ControllerTypes.Dione || Controller == ControllerTypes.Nereus)
                                    {
                                        // TCPAdded is also set by CAN, Serial and TCP. Only a
                                        // TorvonixController whose flag is still clear swallows
                                        // this Ethernet heading, and only once.
                                        if (TCPAdded == false && Controller == ControllerTypes.TorvonixController)
                                        {
                                            TCPAdded = true;
                                        }
                                        else
                                        {
                                            AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                        }
                                        
                                    }
                                    else
                                    {
                                        // The first Ethernet or EthernetUDP interface on a
                                        // controller other than Dione or Nereus only sets the flag
                                        // and produces no heading.
                                        SerialEthernet = true;
                                    }
                                    // The count rises even when the heading was held back, so the
                                    // filler count follows the number of such interfaces, not the
                                    // number of headings written.
                                    uCommunications++;
                                    break;
                                case CommunicationInterfaceTypes.SPI:
                                    // For SPI, Dione gets DBO then Anlagencontroller. Rhea, Bert
                                    // and BertMini get IO-Panel then Anlagencontroller. Nereus
                                    // gets only Display, and any other controller gets only
                                    // Anlagencontroller.
                                    if (Controller == ControllerTypes.Dione)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                    }
                                    if (Controller == ControllerTypes.Rhea || Controller == ControllerTypes.Bert || Controller == ControllerTypes.BertMini)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / IO-Panel]");
                                    }
                                    if (Controller == ControllerTypes.Nereus)
                                    { AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / Display]"); }
                                    else { AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / Anlagencontroller]"); }
                                    break;
                                case CommunicationInterfaceTypes.HiddenFirmwareDate:
                                    AddTextHeadingToFlowDocument(e, "Hardwarekonfiguration");
                                    break;
                                case CommunicationInterfaceTypes.CAN:
                                    // The first CAN interface on a controller other than Dione or
                                    // Nereus writes nothing, unless an earlier CAN, Serial or TCP
                                    // interface or a swallowed Ethernet already set TCPAdded.
                                    if (TCPAdded || Controller == ControllerTypes.Dione || Controller == ControllerTypes.Nereus)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                    }
                                    else
                                    {
                                        TCPAdded = true;
                                    }
                                    uCommunications++;
                                    break;
                                case CommunicationInterfaceTypes.Serial:
                                    // Serial has no controller exception: it depends on TCPAdded
                                    // alone, which CAN, TCP and Ethernet may already have set.
                                    if (TCPAdded)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                    }
                                    else
                                    {
                                        TCPAdded = true;
                                    }
                                    uCommunications++;
                                    break;
                                // TCP shares TCPAdded but is not counted for fillers. It always
                                // adds the Controller heading, so the first TCP gives one heading
                                // and each later one gives two.
                                case CommunicationInterfaceTypes.TCP:
                                    if (TCPAdded)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                    }
                                    else
                                    {
                                        TCPAdded = true;
                                    }
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / Controller]");
                                    break;
                                case CommunicationInterfaceTypes.SPITerminal:
                                    // SPITerminal applies the same Dione and IO-Panel rules as
                                    // SPI, then always ends with the Terminal heading, whatever
                                    // the controller.
                                    if (Controller == ControllerTypes.Dione)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                    }
                                    if (Controller == ControllerTypes.Rhea || Controller == ControllerTypes.Bert || Controller == ControllerTypes.BertMini)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / IO-Panel]");
                                    }
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / Terminal]");
                                    break;
                                case CommunicationInterfaceTypes.MQTT:
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [MQTT]");
                                    break;
                                case CommunicationInterfaceTypes.Internal:
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [Intern]");
                                    break;
                            }
                        }
                        break;
                    // The Oblerio pass uses no flags and counts nothing: each listed interface
                    // type gives exactly one heading. Ethernet, CAN, Serial, File, Internal and
                    // any other unlisted type give none, while Firmware gets a heading here,
                    // unlike the other passes.
                    case CorporateDesign.Oblerio:
                        AddTextHeadingToFlowDocument(e, "Produkt");

                        switch (Controller)
                        {
                            // PFC100 writes "Controller" before its fixed order heading; PFC200
                            // writes its order heading before "IO Controller".
                            case ControllerTypes.PFC100:
                                AddTextHeadingToFlowDocument(e, "Controller");
                                AddTextHeadingToFlowDocument(e, "Ordering: 750-8304");
                                break;
                            case ControllerTypes.PFC200:
                                // This chooses between the two PFC200 order headings by whether
                                // the recursive search over FunctionBlock returns at least one
                                // SmsPort.
                                if (FunctionBlock.FindPortsRecursive<SmsPort>().Count > 0)
                                {
                                    AddTextHeadingToFlowDocument(e, "Ordering: 750-867");
                                }
                                else {
                                    AddTextHeadingToFlowDocument(e, "Ordering: 750-8303");
                                }
                                AddTextHeadingToFlowDocument(e, "IO Controller");
                                break;
                            case ControllerTypes.SRC:
                                AddTextHeadingToFlowDocument(e, "Slave Control Unit");
                                break;
                            default:
                                break;
                        }

                        // Schnittstellen ausgeben
                        foreach (CommunicationInterface MyInterface in Interfaces.Values)
                        {

                            switch (MyInterface.Type)
                            {
                                case CommunicationInterfaceTypes.Firmware:
                                    AddTextHeadingToFlowDocument(e, "Firmware [VBOX / IO-Panel]");
                                    break;
                                case CommunicationInterfaceTypes.VBOX:
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / IO-Panel]");
                                    break;
                                case CommunicationInterfaceTypes.TCP:
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / Controller]");
                                    break;
                                case CommunicationInterfaceTypes.SPITerminal:
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / Terminal]");
                                    break;
                                case CommunicationInterfaceTypes.HiddenFirmwareDate:
                                    AddTextHeadingToFlowDocument(e, "Hardwarekonfiguration");
                                    break;
                                case CommunicationInterfaceTypes.MQTT:
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [MQTT]");
                                    break;
                            }
                        }
                        break;
                    // Mirrors the Torvonix pass, with three differences: no TorvonixController or
                    // ControllerIO heading, Ethernet has no TorvonixController exception, and
                    // Serial rather than TCP adds the "Controller" heading. uCommunications is
                    // never incremented here.
                    case CorporateDesign.Mec:
                        AddTextHeadingToFlowDocument(e, "Produkt");

                        switch (Controller)
                        {
                            case ControllerTypes.Nereus:
                                AddTextHeadingToFlowDocument(e, "Anlagencontroller");
                                break;
                            case ControllerTypes.Dione:
                                AddTextHeadingToFlowDocument(e, "Maschinencontroller");
                                AddTextHeadingToFlowDocument(e, "Hauptinnenring");
                                AddTextHeadingToFlowDocument(e, "Sekundärinnenring");
                                break;
                            case ControllerTypes.Rhea:
                                AddTextHeadingToFlowDocument(e, "IO Panel");
                                break;
                            case ControllerTypes.Bert:
                                AddTextHeadingToFlowDocument(e, "IO Panel Valve Control Unit");
                                break;
                            case ControllerTypes.BertMini:
                                AddTextHeadingToFlowDocument(e, "Mini IO Panel Valve Control Unit");
                                break;
                            default:
                                break;
                        }

                        // Schnittstellen ausgeben
                        foreach (CommunicationInterface MyInterface in Interfaces.Values)
                        {

                            switch (MyInterface.Type)
                            {
                                case CommunicationInterfaceTypes.Firmware:
                                    continue;
                                case CommunicationInterfaceTypes.File:
                                    continue;
                                case CommunicationInterfaceTypes.VBOX:
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                    break;
                                case CommunicationInterfaceTypes.Ethernet:
                                case CommunicationInterfaceTypes.EthernetUDP:
                                    // The first Ethernet interface on a controller other than
                                    // Dione or Nereus is still passed over here. In this pass
                                    // TCPAdded plays no part in Ethernet.
                                    if (SerialEthernet||Controller==ControllerTypes.Dione||Controller==ControllerTypes.Nereus)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                    }
                                    else
                                    {
                                        SerialEthernet = true;
                                    }
                                    break;
                                case CommunicationInterfaceTypes.SPI:
                                    if (Controller == ControllerTypes.Dione)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                    }
                                    if (Controller == ControllerTypes.Rhea||Controller==ControllerTypes.Bert || Controller == ControllerTypes.BertMini)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / IO-Panel]");
                                    }
                                    if (Controller == ControllerTypes.Nereus)
                                    { AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / Display]"); }
                                    else { AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / Anlagencontroller]"); }
                                    break;
                                case CommunicationInterfaceTypes.HiddenFirmwareDate:
                                    AddTextHeadingToFlowDocument(e, "Hardwarekonfiguration");
                                    break;
                                case CommunicationInterfaceTypes.CAN:
                                    // CAN uses the same rule as in the Torvonix pass but is not
                                    // counted, so no filler follows it.
                                    if (TCPAdded || Controller == ControllerTypes.Dione || Controller == ControllerTypes.Nereus)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                    }
                                    else
                                    {
                                        TCPAdded = true;
                                    }
                                    break;
                                // Serial adds the "Controller" heading here, where the Torvonix
                                // pass does it under TCP.
                                case CommunicationInterfaceTypes.Serial:
                                    if (TCPAdded)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                    }
                                    else
                                    {
                                        TCPAdded = true;
                                    }
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / Controller]");
                                    break;
                                // In this pass TCP gives a DBO heading only when TCPAdded was
                                // already set, and never a Controller heading.
                                case CommunicationInterfaceTypes.TCP:
                                    if (TCPAdded)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                    }
                                    else
                                    {
                                        TCPAdded = true;
                                    }
                                    break;
                                case CommunicationInterfaceTypes.SPITerminal:
                                    if (Controller == ControllerTypes.Dione)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / DBO]");
                                    }
                                    if (Controller == ControllerTypes.Rhea || Controller == ControllerTypes.Bert || Controller == ControllerTypes.BertMini)
                                    {
                                        AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / IO-Panel]");
                                    }
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [VBOX / Terminal]");
                                    break;
                                case CommunicationInterfaceTypes.MQTT:
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [MQTT]");
                                    break;
                                case CommunicationInterfaceTypes.Internal:
                                    AddTextHeadingToFlowDocument(e, "Schnittstelle [Intern]");
                                    break;
                            }
                        }
                        break;
                    // Any other layout writes no headings at all, so its ordering sheet holds only
                    // module titles.
                    default:
                        break;
                }
            }
            

            // Each module gets its own paragraph, in the order GetExistingModules returns them;
            // these follow the headings already written.
            foreach (ModulDummy Modul in HWSeriesManager.GetExistingModules(this))
            {
                // Virtual series modules and virtual input or output modules are left off the
                // ordering sheet but still appear on the assignment sheet.
                if (PrintOrderingTable && (Modul.HWSerie == HWSeries.Virtual || Modul.Type == ModulTypes.VirtualInput || Modul.Type == ModulTypes.VirtualOutput))
                {
                    continue;
                }

                // The looked-up module is read only for MA4AI and MA4AO address lookups further
                // down.
                ModulBase ModulReference = FindModul(Modul.ID);




                // Modulinformationen
                Paragraph Paragraph = new Paragraph();
                // The paragraph has no margin and a tiny line height, so only the figure's 15-unit
                // bottom margin spaces the module tables apart.
                Paragraph.Margin = new Thickness(0, 0, 0, 0);
                Paragraph.LineHeight = 0.1;
                // KeepTogether asks the paginator to keep the paragraph, and with it the whole
                // module table, from splitting across a page break.
                Paragraph.KeepTogether = true;
               
               
                    Figure MyFigure = new Figure();
                

                    MyFigure.Margin = new Thickness(0, 0, 0, 15);
                    // Create Table         
                    System.Windows.Documents.Table MyTable = CreateFlowDocumentTable(3);
                    MyTable.BorderBrush = Brushes.Transparent;
                    // The first two columns get fixed widths of 20 and 30; the width of the third
                    // column is left to CreateFlowDocumentTable.
                    MyTable.Columns[0].Width = new GridLength(20);
                    MyTable.Columns[1].Width = new GridLength(30);
                    string ModulID = GetModulDesription(Modul);
                    // Only the first cell is filled and it spans all three columns. new
                    // TextAlignment[3] holds three default values, which is TextAlignment.Left.
                    var HeaderRow = CreateTableRow(new string[] { ModulID }, new TextAlignment[3], true);
                    HeaderRow.Cells[0].ColumnSpan = 3;
                    // This row is built in both modes but added only for the assignment sheet,
                    // where it heads the address and name columns with two resource strings.
                    var footerRow = CreateTableRowLightGray(new string[] { string.Empty, Globals.GetResourceValue("SoltaraStr_1"), Globals.GetResourceValue("SoltaraStr_2") });
                    MyTable.RowGroups[0].Rows.Add(HeaderRow);

                        
                    // The assignment sheet holds the title row, then the column heading row, then
                    // one row per pin in Modul.Pins order.
                    if (PrintOrderingTable == false)
                        {
                            MyTable.RowGroups[0].Rows.Add(footerRow);
                            for (int i = 0; i < Modul.Pins.Count;i++)
                            {
                                PinDummy Pin = Modul.Pins[i];
                                // A pin without a port shows the NoPort resource text instead of a
                                // port name.
                                string PName = Globals.GetResourceValue("NoPort");
                                if(Pin.Port != null)
                                {
                                   PName  = Pin.Port.DisplayCustomPortNameFB;
                                    // The pin's appendix is added straight after the port name
                                    // with no separator, so port "Pump" with appendix ".1" shows
                                    // as "Pump.1".
                                    PName = PName + Pin.TextAppendix;
                                }
                                string AssignedAdress = Pin.MAddress.ToString();

                                // For MA4AI and MA4AO, the address comes from AddressAssignment at
                                // the same index i as the pin, not from MAddress. The module found
                                // by ID must implement IDynamicPins for the cast to work. The
                                // column widens to 60, and setting it again on later pins changes
                                // nothing.
                                if (Modul.Type==ModulTypes.MA4AI||Modul.Type==ModulTypes.MA4AO)
                                {
                                    MyTable.Columns[1].Width = new GridLength(60);
                                    AssignedAdress = ((IDynamicPins)ModulReference).AddressAssignment[i].ToString();
                                }

                                // Each pin row leaves the first cell blank, then shows the address
                                // and the port name.
                                var FooterRow2 = CreateTableRow(new string[] { string.Empty, AssignedAdress, PName }, (new TextAlignment[3]));
                            MyTable.RowGroups[0].Rows.Add(FooterRow2);
                        }
                        }
                        
                
                // Add Table to Figure
                MyFigure.Blocks.Add(MyTable);
                // Add Figure to Paragraph
                Paragraph.Inlines.Add(MyFigure);
                
                    e.Blocks.Add(Paragraph);
            }
            
            // Filler rows follow the module tables on the ordering sheet. Torvonix and Mec write
            // one per counted interface; Wago always writes exactly one.
            if (PrintOrderingTable)
            {
                switch (Globals.Layout)
                {
                    case CorporateDesign.Torvonix:
                        //Add Fillings
                        for(int i=0; i < uCommunications;i++)
                        {
                            // For example, a Torvonix sheet with one Ethernet, one CAN and two
                            // Serial interfaces has uCommunications = 4 and ends with four "-"
                            // headings.
                            AddTextHeadingToFlowDocument(e, "-");
                        }
                        break;
                    case CorporateDesign.Oblerio:
                        AddTextHeadingToFlowDocument(e, "-");                   
                        break;
                    // Since the Mec pass never counts, uCommunications is 0 here and the loop
                    // writes nothing.
                    case CorporateDesign.Mec:
                        //Add Fillings
                        for (int i = 0; i < uCommunications; i++)
                        {
                            AddTextHeadingToFlowDocument(e, "-");
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes a single heading as a borderless three-column table holding one spanning row. It
        /// uses the same paragraph and figure frame and the same column widths as the module
        /// titles, so headings and titles line up on the ordering sheet.
        /// </summary>
        void AddTextHeadingToFlowDocument(FlowDocument e, string DescriptionText)
        {
            Paragraph Paragraph = new Paragraph();
            Paragraph.Margin = new Thickness(0, 0, 0, 0);
            Paragraph.LineHeight = 0.1;
            Paragraph.KeepTogether = true;
            // Erstelle tabelle
            System.Windows.Documents.Table table;
            Figure MyFigure = new Figure();

            MyFigure.Margin = new Thickness(0, 0, 0, 15);

            // Add table header
            table = CreateFlowDocumentTable(3);
            table.BorderBrush = Brushes.Transparent;
            table.Columns[0].Width = new GridLength(20);
            table.Columns[1].Width = new GridLength(30);
           
            var HeaderRow = CreateTableRow(new string[] { DescriptionText }, new TextAlignment[3], true);
            HeaderRow.Cells[0].ColumnSpan = 3;
            table.RowGroups[0].Rows.Add(HeaderRow);

            MyFigure.Blocks.Add(table);
            Paragraph.Inlines.Add(MyFigure);

            e.Blocks.Add(Paragraph);
        }

        /// <summary>
        /// Writes a pin table for each existing module in the same frame as the assignment sheet,
        /// with some differences. Column three is fixed at 550, the table border is left at its
        /// default, and the column heading and pin rows use the transparent and plain row helpers.
        /// Virtual modules are not skipped, TextAppendix is not added, and MA4 modules get no
        /// address override.
        /// </summary>
        void AddDBOHeadingToFlowDocument(FlowDocument e)
        {

            foreach (ModulDummy Modul in HWSeriesManager.GetExistingModules(this))
            {

                // Modulinformationen
                Paragraph Paragraph = new Paragraph();
                Paragraph.Margin = new Thickness(0, 0, 0, 0);
                Paragraph.LineHeight = 0.1;
                Paragraph.KeepTogether = true;

              
                Figure MyFigure = new Figure();


                    MyFigure.Margin = new Thickness(0, 0, 0, 15);
                    // Create Table         
                    System.Windows.Documents.Table MyTable = CreateFlowDocumentTable(3);
                    MyTable.Columns[0].Width = new GridLength(20);
                    MyTable.Columns[1].Width = new GridLength(30);
                    MyTable.Columns[2].Width = new GridLength(550);
                    string ModulID = GetModulDesription(Modul);
                    var HeaderRow = CreateTableRow(new string[] { ModulID });
                    HeaderRow.Cells[0].ColumnSpan = 3;
                    
                        var footerRow = CreateTableRowTransparent(new string[] { string.Empty, Globals.GetResourceValue("SoltaraStr_1"), Globals.GetResourceValue("SoltaraStr_2") });

                        MyTable.RowGroups[0].Rows.Add(HeaderRow);
                        MyTable.RowGroups[0].Rows.Add(footerRow);
                        foreach (PinDummy Pin in Modul.Pins)
                        {
                            // As on the assignment sheet, pins without a port show the NoPort
                            // resource text.
                            string PName = Globals.GetResourceValue("NoPort");
                            if (Pin.Port != null)
                            {
                                PName = Pin.Port.DisplayCustomPortNameFB;
                            }
                            string AssignedAdress = Pin.MAddress.ToString();

                        

                            var FooterRow2 = CreateTableRowPlain(new string[] { string.Empty, AssignedAdress, PName });
                            MyTable.RowGroups[0].Rows.Add(FooterRow2);
                        }
                    
                    // Add Table to Figure
                    MyFigure.Blocks.Add(MyTable);
                    // Add Figure to Paragraph
                    Paragraph.Inlines.Add(MyFigure);
           
                e.Blocks.Add(Paragraph);
            }
           
        }

       

        /// <summary>
        /// Builds a module title. Without an order number it reads "Adresse ... an ...
        /// Schnittstelle Id(...)". With one, it starts with resource SoltaraStr_0 followed by
        /// address, quoted name, [order] and interface. Example: order "123" gives "[Best-Nr:
        /// 123]".
        /// </summary>
        private static string GetModulDesription(ModulDummy Modul)
        {
            string strDescription;
            // OrderNumber may be null or empty; both cases lead to the short format unless the
            // Festo override below applies.
            string strOrdering = Modul.OrderNumber;
            if (!String.IsNullOrEmpty(strOrdering))
            {
                strOrdering = "Best-Nr: " + strOrdering;
            }
            // Festo modules get fixed order codes whatever their OrderNumber holds, so they always
            // use the long format. A FestoSerial module without an order number shows
            // "[EB11-PDG]".
            if (Modul.Type == ModulTypes.FestoSerial)
                { strOrdering = "EB11-PDG"; }
            else { 
            if (Modul.Type == ModulTypes.FestoEthernet)
                    { strOrdering = "EB11-P"; }
            }
            // strOrdering is empty here only when the module has no order number and is neither
            // FestoSerial nor FestoEthernet.
            if (String.IsNullOrEmpty(strOrdering))
            {
                // Placeholder {3} receives the ModuleTypeNotFound resource text, not an id value
                // from the module.
                strDescription = String.Format(("Adresse {0} - {1} an {2} Schnittstelle Id({3})"),
                    Modul.DisplayAddress,
                    Modul.DisplayName,
                     Modul.ConnectionObject.ComInterface.DetailName,
                    Globals.GetResourceValue("ModuleTypeNotFound")
                    );



            }
            else
            {
                    // All three branches below format the same six values in the same order, so
                    // the long title depends only on those strings and not on layout or module
                    // type. {5} again receives ModuleTypeNotFound.
                    if (Globals.Layout == CorporateDesign.Oblerio)
                {
                    //We have to print the order number
                    if (Modul.Type == ModulTypes.MUXAO || Modul.Type == ModulTypes.MA4AO || Modul.Type == ModulTypes.MUXAN || Modul.Type == ModulTypes.MUXIN)
                    {
                        strDescription = String.Format(("{0} {1} - \"{2}\" [{3}] - {4} | {5}"),
                            Globals.GetResourceValue("SoltaraStr_0"),
                            Modul.DisplayAddress,
                       Modul.DisplayName,
                       strOrdering,
                        Modul.ConnectionObject.ComInterface.DetailName,
                        Globals.GetResourceValue("ModuleTypeNotFound")
                        );
                    }
                    else
                    {
                        strDescription = String.Format(("{0} {1} - \"{2}\" [{3}] - {4} | {5}"),
                            Globals.GetResourceValue("SoltaraStr_0"),
                             Modul.DisplayAddress,
                        Modul.DisplayName,
                        strOrdering,
                         Modul.ConnectionObject.ComInterface.DetailName,
                        Globals.GetResourceValue("ModuleTypeNotFound")
                        );
                    }

                }
                else
                {
                    
                        strDescription = String.Format(("{0} {1} - \"{2}\" [{3}] - {4} | {5}"),
                            Globals.GetResourceValue("SoltaraStr_0"),
                            Modul.DisplayAddress,
                    Modul.DisplayName,
                    strOrdering,
                     Modul.ConnectionObject.ComInterface.DetailName,
                    Globals.GetResourceValue("ModuleTypeNotFound")
                    );
                }
                
            }
                return strDescription;
        }

        /// <summary>
        /// Creates a printable flowdocument from given lists
        /// </summary>
        /// <param name="title">The title of the flowdocument</param>
        /// <param name="data">The data rows to add</param>
        /// <param name="columWidths">The colum widths to align</param>
        /// <param name="alignments">The text alignments for the columns</param>
        /// <returns>The flowdocument</returns>
        public FlowDocument GetPrintList(string title, List<List<string>> data, GridLength[] columWidths, TextAlignment[] alignments)
        {
            // All four arguments are passed unchanged to TransformToBlock, which builds and
            // returns the document; nothing is checked here.
            return TransformToBlock(title, data, columWidths, alignments);
        }

        public void ExportListToWagoSmartDesigner(List<ListDisplayItem> items)
        {
            // The dialog opens at the MyComputer special folder. A null or empty result, for
            // example after cancelling, means no file is written.
            string saveFile = Globals.SaveFileDialog(Properties.Resources.Settings_SaveConfigurationFile, Environment.GetFolderPath(Environment.SpecialFolder.MyComputer));
            if (String.IsNullOrEmpty(saveFile) == false)
            {
                XDocument doc = new XDocument();
                // The root element always carries the same two fixed attributes, SchemaVersion and
                // PartType.
                XElement Root = new XElement("InfografikaSDPart");
                Root.Add(new XAttribute("SchemaVersion", "SDPreference3.0"));
                Root.Add(new XAttribute("PartType", "Infographik"));
                XElement ControlSys = new XElement("ControllerSchema");
                ControlSys.Add(new XAttribute("Guid", new System.Guid(ControlSystemGuid)));
                ControlSys.Add(new XAttribute("Name", DisplayName));

                XElement Section = new XElement("Section");
                // Sections and section items get fresh random GUIDs on each run, so two exports of
                // an unchanged schema still differ in these attributes.
                Section.Add(new XAttribute("Guid", System.Guid.NewGuid()));
                Section.Add(new XAttribute("Name", "Schema"));
                XElement SectionItem = new XElement("SectionItem");
                SectionItem.Add(new XAttribute("Guid", System.Guid.NewGuid()));
                SectionItem.Add(new XAttribute("Type", "Section"));
                // The element named Description receives "Bestellliste" and the element named Name
                // receives the section name. Filler sections repeat this pattern with "Filler"
                // plus their number.
                XElement SecItemName = new XElement("Description");
                SecItemName.Value = "Bestellliste";
                SectionItem.Add(SecItemName);
                XElement SecItemDescription = new XElement("Name");
                SecItemDescription.Value = "Schema";
                SectionItem.Add(SecItemDescription);
                XElement AssemblyInformation = new XElement("AssemblyInformation");
                SectionItem.Add(AssemblyInformation);

                Section.Add(SectionItem);
                ControlSys.Add(Section);
                // i numbers the filler sections from 1. CommunicationInterfaceAdded records that
                // the next ordered item must open a new section.
                int i = 1;
                bool CommunicationInterfaceAdded = false;
                for (int pos = 0; pos < items.Count; pos++)
                {
                    ListDisplayItem MyItem = (items[pos]);

                    // Items whose OrderNumber equals String.Empty are skipped, but pos still
                    // advances, which affects Count below.
                    if (MyItem.OrderNumber != String.Empty)
                    {                                           
                            // A new section opens only when an ordered item follows the marker, so
                            // a marker in last place opens none. For items A, marker, B, the
                            // Schema section holds A and the marker, and Filler1 holds B.
                            if (CommunicationInterfaceAdded == true)
                            {
                                //Add Title
                                Section = new XElement("Section");
                                Section.Add(new XAttribute("Guid", System.Guid.NewGuid()));
                                Section.Add(new XAttribute("Name", "Filler" + i.ToString()));
                                SectionItem = new XElement("SectionItem");
                                SectionItem.Add(new XAttribute("Guid", System.Guid.NewGuid()));
                                SectionItem.Add(new XAttribute("Type", "Section"));
                                SecItemName = new XElement("Description");
                                SecItemName.Value = "Bestellliste";
                                SectionItem.Add(SecItemName);
                                SecItemDescription = new XElement("Name");
                                SecItemDescription.Value = "Filler" + i.ToString();
                                i++;
                                SectionItem.Add(SecItemDescription);
                                // Assigning a new AssemblyInformation sends every later
                                // Information element into this section until the next filler
                                // section opens.
                                AssemblyInformation = new XElement("AssemblyInformation");
                                SectionItem.Add(AssemblyInformation);

                                Section.Add(SectionItem);
                                ControlSys.Add(Section);
                                CommunicationInterfaceAdded = false;
                            }
                        
                        XElement Information = new XElement("Information");
                        Information.Add(new XAttribute("Guid", System.Guid.NewGuid()));
                        XElement Description = new XElement("Description");
                        Description.Value = MyItem.OrderNumber;
                        Information.Add(Description);
                        XElement Count = new XElement("Count");
                        // Count is the item's index in the full list plus one, not a running tally
                        // of written entries. If index 0 has an empty OrderNumber and index 1 has
                        // one, that entry's Count is "2".
                        Count.Value = (pos + 1).ToString();
                        Information.Add(Count);
                        XElement Values = new XElement("Values");
                        XElement Value = new XElement("Value");
                        Value.Value = "Produkthinweis";
                        Values.Add(Value);
                        XElement Articles = new XElement("Articles");
                        Values.Add(Articles);
                        Information.Add(Values);
                        AssemblyInformation.Add(Information);
                        // Add Filling Element
                        if (MyItem.OrderNumber.Equals("BAU EIGENER UND ZUVERLÄSSIGER KREATIVITÄT"))
                        {
                            CommunicationInterfaceAdded = true;

                        }

                    }
                }

                // ControllerSchema is attached only after all sections are built, and Root itself
                // is what gets saved.
                Root.Add(ControlSys);

                // FileMode.Create overwrites an existing file of the same name. The using block
                // closes the stream after saving, even if saving throws.
                using (var stream = new System.IO.FileStream(saveFile, System.IO.FileMode.Create))
                {
                    Root.Save(stream);
                }

            }
        }
        #endregion
    }
}
