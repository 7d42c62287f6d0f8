using System;
using System.IO;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.ExportImport;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.Visualization;
using Xunit;

namespace Lorralor.Tests.ViewModel
{
    /// <summary>
    /// The designer's project files (.vcss, .vls) and the visualization made from a project.
    /// </summary>
    public class ProjectFileTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "projects-" + Guid.NewGuid().ToString("N"));

        public ProjectFileTests()
        {
            Lorralor.Core.Logging.Log.Initialize("ViewModel");
            Directory.CreateDirectory(root);
            Config.BackupPath = Path.Combine(root, "Sicherungen");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A control system as the designer's "new" makes it, with two logic ports connected, a
        /// block inside, a mode, a page and the project's data.
        /// </summary>
        private SchemaRss NewProject()
        {
            var schema = new SchemaRss();
            schema.FunctionBlock.Name = "Heating";
            schema.FunctionBlock.CanChangeType = true;
            schema.SchemaType = SchemaTypes.ControlSystem;
            schema.Street = "Main street 1";
            schema.Tags = "boiler";
            schema.Images.Add("logo", "aW1hZ2U=");
            schema.VectorGraphics.Add("pump", "<svg/>");
            schema.Options.Add(new Option { Id = 2, Name = "Solar", IsSelected = true });
            schema.ProtectionPassword = "secret";
            schema.FunctionBlock.AddMode("Night");

            PortBase compute = PortFactory.CreatePort(PortTypes.Compute, schema.FunctionBlock, 1);
            PortBase counter = PortFactory.CreatePort(PortTypes.UpDownCounter, schema.FunctionBlock, 2);
            compute.CustomName = "Outside";
            compute.PortMfc.ConfigType = 2;
            compute.OptionFlag = 4;
            ((ComputePortMfc)compute.PortMfc).Value2.Value = 7d;
            new PortConnectionMfc(schema.FunctionBlock, compute.Current, ((UpDownCounterPortMfc)counter.PortMfc).CountValue, new PortConnectionValues());

            var circuit = new FunctionBlockRss(schema) { Name = "Circuit 1", Description = "first floor" };
            schema.FunctionBlock.AddFunctionBlock(circuit);

            var page = new HeatingCircuitBlock(schema.FunctionBlock) { Name = "Overview", Position = 1, ResolutionWidth = 1024, ResolutionHeight = 600 };
            var item = new VisualizationItem { Left = 10, Top = 20, ContentType = 3 };
            item.AssignedObjects.Add(new ObjectIdentification { FunctionBlockGuid = circuit.Guid, FBAddress = 4, DisplayName = "Flow" });
            item.AssignedConnectors.Add(1);
            page.VisualizationItems.Add(item);
            schema.FunctionBlock.VisualizationBlocks.Add(page);
            return schema;
        }

        private string Save(SchemaRss schema, string name)
        {
            schema.FileName = Path.Combine(root, name + ".vcss");
            new BinaryExport().Save(schema, false, true);
            return schema.FileName;
        }

        [Fact]
        public void SavedProjectLoadsWithItsBlocksPagesAndDataAndIsBackedUp()
        {
            SchemaRss schema = NewProject();
            string circuitGuid = schema.FunctionBlock.FunctionBlockList.Values[0].Guid;
            string file = Save(schema, "plant");

            SchemaRss loaded = new BinaryImport().OpenSchema(file);
            Assert.NotNull(loaded);
            Assert.Equal("Heating", loaded.FunctionBlock.Name);
            Assert.Equal(SchemaTypes.ControlSystem, loaded.SchemaType);
            Assert.Equal("Main street 1", loaded.Street);
            Assert.Equal("aW1hZ2U=", loaded.Images["logo"]);
            Assert.Equal("<svg/>", loaded.VectorGraphics["pump"]);
            Assert.Equal("Solar", loaded.Options.Single().Name);
            Assert.Equal(new[] { "Standard", "Night" }, loaded.FunctionBlock.ModusNames.ToArray());
            Assert.Equal(2, loaded.FunctionBlock.Modes);

            PortBase compute = loaded.FunctionBlock.FindPort(1);
            Assert.Equal("Outside", compute.CustomName);
            Assert.Equal(2, compute.PortMfc.ConfigType);
            Assert.Equal(4u, compute.OptionFlag);
            Assert.Equal(7d, ((ComputePortMfc)compute.PortMfc).Value2.Value.Value);
            Assert.IsType<UpDownCounterPortMfc>(loaded.FunctionBlock.FindPort(2).PortMfc);
            PortConnectionMfc connection = loaded.FunctionBlock.PortConnectionList.Connections.Value(0);
            Assert.Same(compute.Current, connection.Source);
            Assert.Equal(2, connection.SinkFBAddress);

            var circuit = (FunctionBlockRss)loaded.FunctionBlock.FindFBGuid(circuitGuid);
            Assert.Equal("Circuit 1", circuit.Name);
            Assert.Equal("first floor", circuit.Description);

            VisualizationBlock page = loaded.FunctionBlock.VisualizationBlocks.Single();
            Assert.IsType<HeatingCircuitBlock>(page);
            Assert.Equal(1024, page.ResolutionWidth);
            VisualizationItem item = page.VisualizationItems.Single();
            Assert.Equal(20d, item.Top);
            Assert.Equal(4, item.AssignedObjects.Single().FBAddress);
            Assert.Equal(circuitGuid, item.AssignedObjects.Single().FunctionBlockGuid);
            Assert.NotNull(loaded.NoModule);

            BinaryExport.BackupSchemaTimed(file);
            string backup = Directory.GetFiles(Config.BackupPath, "plant_*.vcss").Single();
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(backup));
        }

        [Fact]
        public void DowngradeToAnOlderVersionAndBackKeepsWhatBothHold()
        {
            SchemaRss schema = NewProject();
            Globals.CurrentSchema = schema;
            schema.AddInterface(CommunicationInterfaceTypes.ETHERNET_EXT);
            schema.AddInterface(CommunicationInterfaceTypes.TUNNELING);

            schema.UpdateSchema(21);
            Assert.Equal(SerializeVersion.VERSION_31, schema.SerializeVersion);
            Assert.Equal(CommunicationInterfaceTypes.ETHERNET_EXT, schema.InterfacesRss.Single().ComInterface.Type);
            SchemaRss older = new BinaryImport().OpenSchema(Save(schema, "older"));
            Assert.Equal(21, older.CurrentVersion);
            Assert.Equal("Main street 1", older.Street);
            Assert.Empty(older.Options);
            Assert.Empty(older.VectorGraphics);

            Globals.CurrentSchema = older;
            older.UpdateSchema(36);
            older.VectorGraphics.Add("pump", "<svg/>");
            SchemaRss newer = new BinaryImport().OpenSchema(Save(older, "newer"));
            Assert.Equal(36, newer.CurrentVersion);
            Assert.Equal(CommunicationInterfaceTypes.ETHERNET_EXT, newer.InterfacesRss.Single().ComInterface.Type);
            Assert.Equal("<svg/>", newer.VectorGraphics["pump"]);
            Assert.Equal("Outside", newer.FunctionBlock.FindPort(1).CustomName);
            Assert.Equal(1, newer.FunctionBlock.PortConnectionList.Connections.Count);
            Assert.Equal("Circuit 1", ((FunctionBlockRss)newer.FunctionBlock.FunctionBlockList.Values[0]).Name);
        }

        [Fact]
        public void VisualizationOfAProjectZipsToBytesAndBack()
        {
            Schema visualization = NewProject().ToVisualizationSchema();
            var port = new Port { FBAddress = 3, Name = "Outside", PortType = PortTypes.Compute, ConfigType = 2, MAddress = 5, ModulInterfaceID = 1, ModulAddress = 12 };
            port.Connectors.Add(new Connector { ConId = 1, ValueType = ValueTypes.Int, MaxValue = 100, Value = (DoubleN)21.5d });
            visualization.Functionblock.Functionblocks[0].Ports.Add(port);
            visualization.Modules.Add(new Module { InterfaceID = 1, Address = 12 });

            var loaded = new Schema();
            loaded.CreateFromArrayZipped(visualization.ToVisualizationArrayZipped());
            loaded.Initialize();

            Assert.Equal("Heating", loaded.Functionblock.Name);
            Visualizationitem item = loaded.Functionblock.Visualizations.Single().VisualizationItems.Single();
            Assert.Equal(4, item.AssignedObjects.Single().FBAddress);
            Port loadedPort = loaded.FindPort(loaded.Functionblock.Functionblocks[0].Guid, 3);
            Assert.Equal(21.5d, loadedPort.FindConnector(1).Value.Value);
            Assert.Equal(2, loadedPort.NewConfigType);
            Assert.Same(loaded.FindModul(1, 12), loadedPort.Modul);
            Assert.Equal("12.4", loadedPort.ModulAssignment);
        }
    }
}
