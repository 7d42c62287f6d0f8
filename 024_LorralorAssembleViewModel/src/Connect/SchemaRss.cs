using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Xml.Linq;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Core;
using System.Windows.Media;
using Lorralor.Assemble.Model;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.ViewModel.Communication;
using FontFamily = System.Windows.Media.FontFamily;
using Paragraph = System.Windows.Documents.Paragraph;

#if RELEASEEABASIC
using Lorralor.Assemble.Designer.Series10;
using Lorralor.Assemble.ViewModel.Visualization;
#endif

namespace Lorralor.Assemble.ViewModel.Connect
{
    public partial class SchemaRss: SchemaMfc, ISerializeMfc, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
#region Serialization  --Visual Studio LiveCode Zusammenfassung
        /// <summary>
        /// Writes the controlsystem to an XElement 
        /// </summary>
        private void WriteCs(XElement e, FunctionBlockRss i)
        {
            XElement cs = new XElement("FunctionBlock");
            cs.Add(new XAttribute("Guid", i.Guid));
            cs.Add(new XAttribute("Name", i.Name));
            cs.Add(new XAttribute("PortListCount", i.PortListRss.Count));
            cs.Add(new XAttribute("PortItems", i.PortItems.Count));
            cs.Add(new XAttribute("PortConnList", i.PortConnectionList.Connections.Count));
            cs.Add(new XAttribute("PortSourceConnList", i.PortConnectionList.SourceAndSinkConnections.Count));
            cs.Add(new XAttribute("ConnItems", i.ConnItems.Count));

            foreach (var item in i.PortListRss.Values)
            {
                var p = new XElement("Port");
                p.Add(new XAttribute("Id", item.PortMfc.FBAddress));
                p.Add(new XAttribute("Name", item.DisplayCustomPortNameFB));
                p.Add(new XAttribute("ConnectorCount", item.ConnectorCount));
                cs.Add(p);
            }

            //für Sichtbarkeit
            foreach (var item in i.PortItems.Values)
            {
                var p = new XElement("PortItem");
                p.Add(new XAttribute("FBGuid", item.FBGuid));
                p.Add(new XAttribute("Id", item.FBAddress));
                cs.Add(p);
            }

            foreach (var commentItem in i.CommentItems)
            {
                var c = new XElement("Comment");
                c.Add(new XAttribute("Text", commentItem.Comment));
                cs.Add(c);
            }

            for (int n = 0; n < i.PortConnectionList.Connections.Count; n++)
            {
                var pc = i.PortConnectionList.Connections.Value(n);
                var pcc = new XElement("PortConnection");
                pcc.Add(new XAttribute("Fb2_Guid", pc.SinkFBGuid));
                pcc.Add(new XAttribute("Fb2_Address", pc.SinkFBAddress));
                pcc.Add(new XAttribute("SinkPort_ID", pc.SinkPortConID));
                pcc.Add(new XAttribute("Fb1_Guid", pc.SourceFBGuid));
                pcc.Add(new XAttribute("Fb1_Address", pc.SourceFBAddress));
                pcc.Add(new XAttribute("SourcePort_ID", pc.SourcePortConID));
                cs.Add(pcc);
            }

            foreach (SchemaConnectionListItem item in i.PortConnectionList.SourceAndSinkConnections)
            {
                var connItem = new XElement("PortSourceConnItem");
                connItem.Add(new XAttribute("FBGuid", item.FBGuid));
                connItem.Add(new XAttribute("Id", item.FBAddress));
                connItem.Add(new XAttribute("ConId", item.ConId));
                connItem.Add(new XAttribute("SourceConnectionList", item.SourceConnectionList.Count));
                connItem.Add(new XAttribute("SinkConnectionList", item.SinkConnectionList.Count));
                for (int n = 0; n < item.SourceConnectionList.Count; n ++ )
                {
                    var companion = item.SourceConnectionList.Value(n);
                    var pcc = new XElement("SourceConRelation");
                    pcc.Add(new XAttribute("Fb2_Guid", companion.SinkFBGuid));
                    pcc.Add(new XAttribute("Fb2_Address", companion.SinkFBAddress));
                    pcc.Add(new XAttribute("SinkPort_ID", companion.SinkPortConID));
                    pcc.Add(new XAttribute("Fb1_Guid", companion.SourceFBGuid));
                    pcc.Add(new XAttribute("Fb1_Address", companion.SourceFBAddress));
                    pcc.Add(new XAttribute("SourcePort_ID", companion.SourcePortConID));
                    connItem.Add(pcc);
                }

                for (int n = 0; n < item.SinkConnectionList.Count; n++)
                {
                    var companion = item.SinkConnectionList.Value(n);
                    var pcc = new XElement("SinkConRelation");
                    pcc.Add(new XAttribute("Fb2_Guid", companion.SinkFBGuid));
                    pcc.Add(new XAttribute("Fb2_Address", companion.SinkFBAddress));
                    pcc.Add(new XAttribute("SinkPort_ID", companion.SinkPortConID));
                    pcc.Add(new XAttribute("Fb1_Guid", companion.SourceFBGuid));
                    pcc.Add(new XAttribute("Fb1_Address", companion.SourceFBAddress));
                    pcc.Add(new XAttribute("SourcePort_ID", companion.SourcePortConID));
                    connItem.Add(pcc);
                }

                cs.Add(connItem);
            }

            foreach (ConnItem item in i.ConnItems)
            {
                var pcc = new XElement("ConnItem");
                pcc.Add(new XAttribute("Fb2_Guid", item.SinkFBGuid));
                pcc.Add(new XAttribute("Fb2_Address", item.SinkAddress));
                pcc.Add(new XAttribute("SinkPort_ID", item.SinkPortConID));
                pcc.Add(new XAttribute("Fb1_Guid", item.SourceFBGuid));
                pcc.Add(new XAttribute("Fb1_Address", item.SourceAddress));
                pcc.Add(new XAttribute("SourcePort_ID", item.SourcePortConID));
                cs.Add(pcc);
            }
            
            foreach (var pair in i.FunctionBlockList)
            {
                WriteCs(cs, (FunctionBlockRss)pair.Value);
            }

            e.Add(cs);
        }



        /// <summary>
        /// Get the count of all connections within the controlsystem and subsystems
        /// </summary>
        /// <returns></returns>
        public int GetConnectionCount()
        {
        	int result = FunctionBlock.PortConnectionList.Connections.Count;
            foreach (var pair in FunctionBlock.FunctionBlockList)
            {
                result += GetConnectionCount(pair.Value);
            }            
            return result;
        }

        /// <summary>
        /// Get the count of all connections within the controlsystem and subsystems
        /// </summary>
        /// <returns></returns>
        private int GetConnectionCount(FunctionBlockMfc cs)
        {
            var result = cs.PortConnectionList.Connections.Count;
            foreach (var pair in cs.FunctionBlockList)
            {
                result += GetConnectionCount(pair.Value);
            }
            return result;
        }

        /// <summary>
        /// Get the count of all functionblocks or functionblocktypes within the controlsystem
        /// </summary>
        /// <returns></returns>
        public int GetStatisticCount(StatisticModes statisticModes)
        {
            return FunctionBlock.GetStatisticCount(statisticModes);
        }

        /// <summary>
        /// Get the count of functionblocks with the same originalguid, but a different guid
        /// </summary>
        public int GetFunctionblockCount(string fbGuid, string originalGuid)
        {
            var result = 0;
            foreach (FunctionBlockRss fb in FunctionBlock.FunctionBlockList.Values)
            {
                result += GetFunctionblockCount(fb, fbGuid, originalGuid);
            }
            return result;
        }

        private int GetFunctionblockCount(FunctionBlockRss fb, string fbGuid, string originalGuid)
        {
            var result = 0;
            if (fb.OriginalGuid.Equals(originalGuid) && !fb.Guid.Equals(fbGuid))
            {
                result++;
            }

            foreach (FunctionBlockRss item in fb.FunctionBlockList.Values)
            {
                result += GetFunctionblockCount(item, fbGuid, originalGuid);
            }
            return result;
        }
#endregion
        /// <summary>
        /// Has functionblock links
        /// </summary>
        /// <param name="port">the port</param>
        /// <returns>array of FBGuid, links(Portid)</returns>
        public Dictionary<string, int> GetLinks(PortBase port)
        {
            return GetLinks(port, FunctionBlock);
        }

        public Dictionary<string, int> GetLinks(PortBase port, FunctionBlockRss fb)
        {
            var links = new Dictionary<string, int>();

            Dictionary<string, int> result = new Dictionary<string, int>();
            Dictionary<string, string> names = new Dictionary<string, string>();

            result = new Dictionary<string, int>();
            //zuerst alle linkeinträge sammeln
            foreach (var portLink in fb.PortItems)
            {
                if (portLink.Value.FBAddress == port.PortMfc.FBAddress &&
                   portLink.Value.FBGuid == port.FunctionBlock.Guid)
                {
                    if (links.ContainsKey(fb.Guid))
                    {
                        links[fb.Guid] += 1;
                    }
                    else
                    {
                        links.Add(fb.Guid, 1);
                        names.Add(fb.Guid, fb.Name);
                    }
                }
            }
            //dann in das Resultarray eintragen
            foreach (var link in links)
            {
                result.Add(names[link.Key], link.Value);
            }

            //dann für alle tiefer liegden subfb
            foreach (var fbPair in fb.FunctionBlockList)
            {
                foreach (var link in GetLinks(port, (FunctionBlockRss)fbPair.Value))
                {
                    result.Add(link.Key, link.Value);
                }
            }

            return result;
        }

        public List<PortBase> GetPortsWithoutFreigabe(FunctionBlockRss fb)
        {
            var result = new List<PortBase>();

            foreach (var port in fb.PortListRss.Values)
            {
                if(port != null && !port.FreigabeExt)
                    result.Add(port);
            }

            foreach (var fbtmp in fb.FunctionBlockList.Values)
            {
                if (fbtmp != null)
                    result.AddRange(GetPortsWithoutFreigabe((FunctionBlockRss) fbtmp));
            }

            return result;
        }


        public List<PortBase> GetPorts(PortTypes portType)
        {
            return GetPorts(portType, FunctionBlock);
        }

        private List<PortBase> GetPorts(PortTypes portType, FunctionBlockRss fb)
        {
            var result = new List<PortBase>();
            foreach (var port in fb.PortListRss.Values)
            {
                if (port.PortMfc.PortType == portType)
                    result.Add(port);
            }

            foreach (FunctionBlockRss fbtmp in fb.FunctionBlockList.Values)
            {
                result.AddRange(GetPorts(portType, fbtmp));
            }
            return result;
        }

        public List<PortBase> GetPorts(PortTypes portType, byte configType)
        {
            return GetPorts(portType, configType, FunctionBlock);
        }

        private List<PortBase> GetPorts(PortTypes portType, byte configType, FunctionBlockRss fb)
        {
            var result = new List<PortBase>();
            foreach (var port in fb.PortListRss.Values)
            {
                if (port.PortMfc.PortType == portType &&
                    port.PortMfc.ConfigType == configType)
                    result.Add(port);
            }

            foreach (FunctionBlockRss fbtmp in fb.FunctionBlockList.Values)
            {
                result.AddRange(GetPorts(portType, configType, fbtmp));
            }
            return result;
        }

        public List<ObjectIdentification> GetAssignedObjects()
        {
            var result = new Dictionary<string, ObjectIdentification>();
            GetFbList(result, FunctionBlock);
            return result.Select(pair => pair.Value).ToList();
        }

// ReSharper disable once RedundantArgumentName
        private void GetFbList(Dictionary<string, ObjectIdentification> dict, FunctionBlockRss fb)
        {
            foreach (var visblock in fb.VisualizationBlocks)
            {
                foreach (var visi in visblock.VisualizationItems)
                {
                    foreach (var assigned in visi.AssignedObjects)
                    {
                        var guid = assigned.ControlSystemGuid + "_" + assigned.FunctionBlockGuid + "_" + assigned.FBAddress;
                        if (!dict.ContainsKey(guid))
                            dict.Add(guid, assigned);
                    }
                }
            }
            foreach (FunctionBlockRss portSub in fb.FunctionBlockList.Values)
            {
                GetFbList(dict, portSub);
            }            
        }

        public List<BasicPortBase> GetUnAssignedPorts()
        {
            var result = new List<BasicPortBase>();

            foreach (var port in NoModule.PortListRss.Values)
            {
                if(port != null)
                    result.Add(port);
            }

            return result;
        }

        public List<BasicPortBase> GetUnAssignedPorts(PortTypes portType)
        {
            var result = new List<BasicPortBase>();
            foreach (var port in NoModule.PortListRss.Values)
            {
                if (port != null && ((PortBaseMfc)port.PortMfc).PortType == portType)
                    result.Add(port);
            }

            return result;
        }

        public List<BasicPortBase> GetUnAssignedPorts(PortTypes portType, params byte[] configTypes)
        {
            List<BasicPortBase> result = new List<BasicPortBase>();
            foreach (var port in NoModule.PortListRss.Values)
            {
                if (port != null)
                {
                    for (int i = 0; i < configTypes.Length; i++)
                    {
                        if (((PortBaseMfc)port.PortMfc).PortType == portType && ((PortBaseMfc)port.PortMfc).ConfigType == configTypes[i])
                            result.Add(port);
                    }

                }
            }
            return result;
        }

        internal CommunicationInterfaceRSS GetInterfacesForModule(ModulBase module)
        {
            return InterfacesRss.First(c => c.InterfaceIdComputed == module.InterfaceId);
        }

        public List<CommunicationInterfaceRSS> GetInterfacesForType(
            CommunicationInterfaceTypeFlags possibleInterfaces)
        {
            var result = new List<CommunicationInterfaceRSS>();
            
            foreach (CommunicationInterfaceRSS com in InterfacesRss)
            {
                CommunicationInterfaceTypeFlags v;

                if (com.ComInterface.Type == CommunicationInterfaceTypes.NotDefined)
                    v = CommunicationInterfaceTypeFlags.NotDefined;
                else
                    v = (CommunicationInterfaceTypeFlags) ((long) 1 << (int) com.ComInterface.Type);

                if ((possibleInterfaces & v) == v)
                    result.Add(com);
            }
            return result;
        }

        public SchemaRss SaveAsNewControlSystem()
        {
            var newSystem = Clone();
            newSystem.ControlSystemGuid = Guid.NewGuid().ToString("D");
            newSystem.SchemaType = SchemaTypes.ControlSystem;
            newSystem.FileName = String.Empty;  
            return newSystem;
        }

        public SchemaRss SaveAsExistingControlSystem(SchemaRss existingControlSystem)
        {
            var newSystem = Clone();
            newSystem.ControlSystemGuid = existingControlSystem.ControlSystemGuid;
            newSystem.SchemaType = existingControlSystem.SchemaType;
            newSystem.FileName = existingControlSystem.FileName;

            newSystem.Controller = existingControlSystem.Controller;
            newSystem.Country = existingControlSystem.Country;
            newSystem.Created = existingControlSystem.Created;
            newSystem.FunctionBlock.Name = existingControlSystem.FunctionBlock.Name;
            newSystem.Latitude = existingControlSystem.Latitude;
            newSystem.Longitude = existingControlSystem.Longitude;
            newSystem.ModbusSlaveAddress = existingControlSystem.ModbusSlaveAddress;
            newSystem.Ort = existingControlSystem.Ort;
            newSystem.Plz = existingControlSystem.Plz;
            newSystem.SchemaTimeZone = existingControlSystem.SchemaTimeZone;
            newSystem.Street = existingControlSystem.Street;

            return newSystem;
        }

        public bool HasEAModules
        {
            get
            {
                lock(aef)
                {
                    foreach (var pair in ModulesRss)
                    {
                        if (pair.Value == null)
                            continue;
                        if (pair.Value.HWSerie == HWSeries.In7000 || pair.Value.HWSerie == HWSeries.Ea130)
                            return true;
                    }
                }
                return false;
            }
        }

        public bool HasDevice(ModulTypes type)
        {
            lock (aef)
            {
                foreach (var pair in ModulesRss)
                {
                    if (pair.Value == null) 
                        continue;
                    if (pair.Value.ModulType == type)
                        return true;
                }
            }
            return false;
        }

        public bool HasBert
        {
            get
            {
                lock (aef)
                {
                    foreach (var pair in ModulesRss)
                    {
                        if (pair.Value == null) 
                            continue;
                        if (pair.Value.ModulType == ModulTypes.BERT ||
                            pair.Value.ModulType == ModulTypes.BERTblack)
                            return true;
                    }
                }
                return false;
            }
        }

        public bool HasSRC
        {
            get
            {
                lock (aef)
                {
                    foreach (var pair in ModulesRss)
                    {
                        if (pair.Value == null) 
                            continue;
                        if (pair.Value.ModulType == ModulTypes.SRC)
                            return true;
                    }
                }
                return false;
            }
        }

        private ushort GetNextKbAddress()
        {
            ushort address = 10;
            while (ModulesRss.Values.Count(ch => ch.Address == address) > 0 && address < 255)
            {
                address++;
            }
            return address;
        }

        private ulong GetNextKbAddress(ulong address, List<ulong> usedAddressList)
        {
            while (usedAddressList.Contains(address) && address < 255)
            {
                address++;
            }
            return address;
        }

        private List<ulong> GetUsedKbAddressList()
        {
            List<ulong> result = new List<ulong>();


            foreach (var item in ModulesRss.Values)
            {
                if(item.ModulType != ModulTypes.NotDefined)
                    result.Add(item.Address);
            }

            return result;
        }
        
        public List<ModulBase> GetModulesForInterface(ushort interfaceId)
        {
            return ModulesRss.Values.Where(m => m.ComInterface != null && m.ComInterface.Id == interfaceId).ToList();
        }

        /// <summary>
        /// Prints the assignment for Modules
        /// </summary>
        /// <returns></returns>
        public FlowDocument PrintModulAssignment()
        {
            FlowDocument doc = new FlowDocument();
            doc.FontFamily = new FontFamily("Arial");

            doc.Blocks.Add(CreateParagraph(Globals.GetResourceValue("STR_ModuleAssignment")));

            AddFlowDocumentBodyToFlowDocument(doc, false);

            return doc;
        }

        /// <summary>
        /// Prints the Modul-Order-List for manufacture
        /// </summary>
        /// <returns></returns>
        public FlowDocument PrintModulOrder()
        {
            FlowDocument doc = new FlowDocument();
            doc.FontFamily = new FontFamily("Arial");

            Paragraph para = (Paragraph)CreateParagraph(Globals.GetResourceValue("STR_ModuleOrderHeader"));
            para.Margin = new Thickness(0);
            Paragraph subpara = (Paragraph)CreateParagraphDate();
            subpara.Margin = new Thickness(0, 0, 0, 10);
            
            doc.Blocks.Add(para);
            doc.Blocks.Add(subpara);

            switch (Globals.Layout)
            {
                case CorporateDesign.Torvonix:
                    AddFlowDocumentBodyToFlowDocument(doc, true);
                    break;
                case CorporateDesign.Oblerio:
                    AddDBOHeadingToFlowDocument(doc);
                    break;
                case CorporateDesign.Mec:
                    AddFlowDocumentBodyToFlowDocument(doc, true);
                    break;
            }
            
            return doc;
        }
    }
}
