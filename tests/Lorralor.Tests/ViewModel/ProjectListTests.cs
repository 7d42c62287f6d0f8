using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports;
using Xunit;

namespace Lorralor.Tests.ViewModel
{
    /// <summary>
    /// What the designer makes of a project besides the project file: the project trimmed to the
    /// options a customer chose, the order list and the documentation.
    /// </summary>
    public class ProjectListTests
    {
        /// <summary>
        /// A fact that needs WPF's documents (FlowDocument), which Mono lacks.
        /// </summary>
        private sealed class WpfFactAttribute : FactAttribute
        {
            public WpfFactAttribute()
            {
                if (Type.GetType("System.Windows.Documents.FlowDocument, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                    Skip = "WPF is missing here";
            }
        }

        [Fact]
        public void DeleteOptionalItemsRemovesWhatUnselectedOptionsBring()
        {
            var schema = new SchemaRss();
            FunctionBlockRss fb = schema.FunctionBlock;
            PortBase solar = PortFactory.CreatePort(PortTypes.Compute, fb, 1);
            PortBase heatPump = PortFactory.CreatePort(PortTypes.Compute, fb, 2);
            PortBase always = PortFactory.CreatePort(PortTypes.UpDownCounter, fb, 3);
            solar.OptionFlag = 1;
            heatPump.OptionFlag = 2;
            fb.ConnItems.Add(new ConnItem { SourceFBGuid = fb.Guid, SourceAddress = 2, SinkFBGuid = fb.Guid, SinkAddress = 3 });
            fb.PortItems.Add("link", new PortItem { FBGuid = fb.Guid, FBAddress = 2 });
            var page = new HeatingCircuitBlock(fb) { Name = "Overview" };
            page.VisualizationItems.Add(new VisualizationItem { OptionFlag = 2 });
            page.VisualizationItems.Add(new VisualizationItem { OptionFlag = 1 });
            fb.VisualizationBlocks.Add(page);

            schema.DeleteOptionalItems(new List<Option> { new Option { Id = 1, IsSelected = true }, new Option { Id = 2, IsSelected = false } });

            Assert.Equal(new ushort[] { 1, 3 }, fb.PortListRss.Keys.ToArray());
            Assert.Equal(0u, solar.OptionFlag);
            Assert.Empty(fb.ConnItems);
            Assert.Empty(fb.PortItems);
            Assert.Equal(0u, page.VisualizationItems.Single().OptionFlag);
        }

        [Fact]
        public void OrderListHasTheControllerAndTheProjectsModules()
        {
            var schema = new SchemaRss { Controller = ControllerTypes.Bert };
            Globals.CurrentSchema = schema;
            CommunicationInterfaceRSS bus = schema.AddInterface(CommunicationInterfaceTypes.ComPort);
            ModulBase modul = ModulFactory.CreateModul(schema, 3, "455-001", 65535, "0");
            modul.ConnectionObject = bus.ComInterface;
            schema.AddModul(modul);

            var provider = new GroupingDataProvider();
            provider.CreateDataOrderList(schema);

            Assert.Contains(provider.Items, i => i.OrderNumber == "\tAssemble.Texts.7");
            ListDisplayItem line = provider.Items.Single(i => i.Position == "3");
            Assert.Contains(modul.DisplayName, line.Name);
            Assert.Equal("; 750-455", line.OrderNumber);
        }

        [WpfFact]
        public void DocumentationInRtfHoldsTheBlockNames()
        {
            var schema = new SchemaRss();
            Globals.CurrentSchema = schema;
            schema.FunctionBlock.AddFunctionBlock(new FunctionBlockRss(schema) { Name = "Boiler room" });
            schema.FunctionBlock.AddFunctionBlock(new FunctionBlockRss(schema) { Name = "Circuit 1" });
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".rtf");
            try
            {
                schema.ExportDocumentationToRTF(new List<VisualizationScreenshot>(), file);

                string rtf = File.ReadAllText(file);
                Assert.StartsWith(@"{\rtf", rtf);
                Assert.Contains("Boiler room", rtf);
                Assert.Contains("Circuit 1", rtf);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
