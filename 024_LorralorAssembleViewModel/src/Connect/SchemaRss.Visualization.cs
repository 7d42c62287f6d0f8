using System.Linq;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.Visualization;

namespace Lorralor.Assemble.ViewModel.Connect
{
    public partial class SchemaRss
    {
        /// <summary>
        /// The project as the visualization shows it (uploaded to the portal, saved as .vvs):
        /// its blocks with their ports, connectors and pages, its modules and interfaces.
        /// </summary>
        public Schema ToVisualizationSchema()
        {
            Schema schema = new Schema
            {
                Name = DisplayName,
                ControlSystemId = ControlSystemGuid,
                Description = FunctionBlock.Description,
                Created = Created,
                WebExportDate = WebExportDate,
                NormalModePassword = NormalPassword,
                ExpertModePassword = ExpertPassword,
                StatisticMode = StatisticMode,
                Version = CurrentVersion,
                ErrorLimit = ErrorLimit,
                ClientHostName = ClientHostname,
                Functionblock = ToVisualization(FunctionBlock)
            };
            foreach (var image in Images)
                schema.Images[image.Key] = image.Value;
            foreach (var graphic in VectorGraphics)
                schema.VectorGraphics[graphic.Key] = graphic.Value;
            foreach (ModulBase modul in ModulesRss.Values.Where(m => m != NoModule))
            {
                schema.Modules.Add(new Module
                {
                    Address = modul.Address,
                    InterfaceID = modul.InterfaceId,
                    ModulType = modul.ModulType,
                    TypeId = modul.ModulMfc.FirmwareID
                });
            }
            foreach (CommunicationInterfaceRSS comInterface in InterfacesRss)
            {
                schema.Interfaces.Add(new Visualization.CommunicationInterface
                {
                    ID = comInterface.ComInterface.ID,
                    Type = comInterface.ComInterface.Type,
                    Name = comInterface.ComInterface.Name
                });
            }
            schema.Initialize();
            return schema;
        }

        private static Functionblock ToVisualization(FunctionBlockRss fb)
        {
            Functionblock block = new Functionblock
            {
                Guid = fb.Guid,
                Name = fb.Name,
                FreigabeExt = fb.FreigabeExt,
                Trace = fb.Trace,
                ModeKey = fb.Modus,
                ModeNames = fb.ModusNames.ToList()
            };
            foreach (PortBase port in fb.PortListRss.Values)
                block.Ports.Add(ToVisualization(port));
            foreach (VisualizationBlock page in fb.VisualizationBlocks)
                block.Visualizations.Add(ToVisualization(page));
            foreach (FunctionBlockRss child in fb.FunctionBlockList.Values)
                block.Functionblocks.Add(ToVisualization(child));
            return block;
        }

        private static Port ToVisualization(PortBase portRss)
        {
            Port port = new Port
            {
                FBAddress = portRss.PortMfc.FBAddress,
                Name = portRss.DisplayCustomPortNameFB,
                PortType = portRss.PortMfc.PortType,
                BaseType = portRss is BasicPortBase ? PortBaseType.Basic : PortBaseType.Logic,
                ConfigType = portRss.PortMfc.ConfigType,
                ConfigMode = portRss.CurrentPortMode,
                FreigabeExt = portRss.FreigabeExt,
                GetValueInterval = portRss.GetValueInterval,
                DesignerTypes = portRss.DesignerTypes.ToDictionary(t => t.Key, t => t.Value),
                PortModes = portRss.PortModes.ToDictionary(t => t.Key, t => t.Value)
            };
            BasicPortBase basicPort = portRss as BasicPortBase;
            if (basicPort != null)
            {
                port.MAddress = basicPort.MAddress;
                if (basicPort.Modul != null && !(basicPort.Modul is UnassignedModul))
                {
                    port.ModulInterfaceID = basicPort.Modul.InterfaceId;
                    port.ModulAddress = basicPort.Modul.Address;
                }
            }
            PortConnectorEntry[] entries = portRss.PortMfc.ConnectorList.Values;
            for (int i = 0; i < portRss.PortMfc.ConnectorList.Count; i++)
            {
                PortConnector connector = entries[i] != null ? entries[i].Connector : null;
                if (connector == null || connector.Port != portRss.PortMfc)
                    continue;
                port.Connectors.Add(new Connector
                {
                    Port = port,
                    ConId = connector.ConID,
                    ResourceName = portRss.ResourceName,
                    Name = portRss.GetConnectorLabel(connector.ConID),
                    ValueType = (ValueTypes)connector.ValueType,
                    IsInput = connector.IsInput,
                    IsOutput = connector.IsOutput,
                    IsExternChangeable = connector.IsExternChangeable,
                    DecimalPlaces = connector.DecimalPlaces,
                    MinValue = connector.Min,
                    MaxValue = connector.Max,
                    Value = connector.Value
                });
            }
            return port;
        }

        private static Visualizationblock ToVisualization(VisualizationBlock page)
        {
            Visualizationblock block = new Visualizationblock
            {
                ID = page.ID,
                Name = page.Name,
                Position = page.Position,
                ResolutionWidth = page.ResolutionWidth,
                ResolutionHeight = page.ResolutionHeight,
                VisiblePC = page.VisiblePC,
                VisibleWeb = page.VisibleWeb,
                VisibleTouch = page.VisibleTouch,
                VisibleMobil = page.VisibleMobil,
                PasswordProtected = page.PasswordProtected,
                Password = page.Password,
                BackgroundColor = page.BackgroundColor
            };
            foreach (VisualizationItem itemRss in page.VisualizationItems)
            {
                Visualizationitem item = new Visualizationitem
                {
                    Visualizationblock = block,
                    ID = itemRss.ID,
                    HoverItemID = itemRss.HoverItemID,
                    RssParentID = itemRss.RssParentID,
                    IsGroup = itemRss.IsGroup,
                    Left = itemRss.Left,
                    Top = itemRss.Top,
                    ZIndex = itemRss.ZIndex,
                    Width = itemRss.Width,
                    Height = itemRss.Height,
                    Rotation = itemRss.Rotation,
                    ContentType = itemRss.ContentType,
                    VisibleMobil = itemRss.VisibleMobil,
                    VisiblePC = itemRss.VisiblePC,
                    VisibleTouch = itemRss.VisibleTouch,
                    VisibleWeb = itemRss.VisibleWeb,
                    VisibleExpert = itemRss.VisibleExpert,
                    ZallavoPlaceholderText = itemRss.ZallavoPlaceholderText,
                    MobileCategory = itemRss.MobileCategory,
                    MobilePosition = itemRss.MobilePosition,
                    ModusIndex = itemRss.ModusIndex,
                    ModusIndexierung = itemRss.ModusIndexierung,
                    ImageData = itemRss.ImageData,
                    CustomObjectsBytes = itemRss.CustomObjectsBytes
                };
                foreach (ObjectIdentification assigned in itemRss.AssignedObjects)
                {
                    Objectidentification target = new Objectidentification();
                    ConvertObjectIdentification(target, assigned);
                    item.AssignedObjects.Add(target);
                }
                item.AssignedConnectors.AddRange(itemRss.AssignedConnectors);
                block.VisualizationItems.Add(item);
            }
            return block;
        }
    }
}
