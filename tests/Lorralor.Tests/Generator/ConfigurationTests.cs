using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LANRERO.Generator.Model.BusinessLogic;
using LANRERO.Generator.Model.Classes;
using LANRERO.Generator.Model.Entities;
using Lorralor.Assemble.Licensing.AnlagenGenerator;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports;
using Xunit;

namespace Lorralor.Tests.Generator
{
    public class ConfigurationTests : IDisposable
    {
        // OpenSavedConfiguraion merges into the catalogue the program keeps here.
        readonly string catalogue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "FunctionPool", "Data.xml");
        readonly string root = Path.Combine(Path.GetTempPath(), "generator-" + Guid.NewGuid().ToString("N"));
        readonly AppConfig appConfig;
        readonly bool poolExisted;

        public ConfigurationTests()
        {
            Lorralor.Core.Logging.Log.Initialize("Generator");
            Directory.CreateDirectory(root);
            appConfig = new AppConfig() { FunctionblockDir = root };
            WriteBlockFile(Path.Combine(root, "circuit.vfb"));
            poolExisted = Directory.Exists(Path.GetDirectoryName(catalogue));
            Directory.CreateDirectory(Path.GetDirectoryName(catalogue));
            if (File.Exists(catalogue))
                File.Move(catalogue, Path.Combine(root, "Data.xml.kept"));
            using (var stream = File.Create(catalogue))
                new System.Xml.Serialization.XmlSerializer(typeof(Configuration)).Serialize(stream, Catalogue());
        }

        public void Dispose()
        {
            File.Delete(catalogue);
            if (!poolExisted)
                Directory.Delete(Path.GetDirectoryName(catalogue));
            if (File.Exists(Path.Combine(root, "Data.xml.kept")))
                File.Move(Path.Combine(root, "Data.xml.kept"), catalogue);
            Directory.Delete(root, true);
        }

        // A block file as the designer saves it: an option, a parameter the configurator may set, and
        // a sub block, reached through a port linked to the option, with a parameter of its own.
        static void WriteBlockFile(string file)
        {
            var schema = new SchemaRss();
            schema.Options.Add(new Lorralor.Assemble.ViewModel.Connect.Option { Id = 1, Name = "Solar" });
            PortBase flow = PortFactory.CreatePort(PortTypes.Parameter, schema.FunctionBlock, 1);
            flow.CustomName = "Flow";
            flow.PortMfc.Current.Value = 55d;
            flow.ZallavoConnectorsSettings = Globals.Separator + flow.PortMfc.Current.ConID;

            var solar = new FunctionBlockRss(schema) { Name = "Solar" };
            schema.FunctionBlock.AddFunctionBlock(solar);
            PortBase solarPort = PortFactory.CreatePort(PortTypes.FunctionBlock, schema.FunctionBlock, 2);
            ((FunctionBlockPortMfc)solarPort.PortMfc).SubFunctionBlockGuid = solar.Guid;
            solarPort.OptionFlag = 1;
            PortBase collector = PortFactory.CreatePort(PortTypes.Parameter, solar, 1);
            collector.CustomName = "Collector";
            collector.ZallavoConnectorsSettings = Globals.Separator + collector.PortMfc.Current.ConID;
            File.WriteAllBytes(file, schema.ToSystemArrayZipped());
        }

        // A catalogue of two categories; only the heating circuit has a block file.
        static Configuration Catalogue()
        {
            Function Leaf(string id, string name) => new Function() { ID = id, Name = name, FunctionsBlock = id == "F1.1" ? "circuit.vfb" : string.Empty };
            return new Configuration()
            {
                Name = "Catalogue",
                Functions = new[]
                {
                    new Function() { ID = "F1", Name = "Heating", SubFunctions = new[] { Leaf("F1.1", "Heating circuit"), Leaf("F1.2", "Boiler") } },
                    new Function() { ID = "F2", Name = "Ventilation", SubFunctions = new[] { Leaf("F2.1", "Fan") } }
                }
            };
        }

        // What the configurator's "add" does: a copy of the catalogue function, numbered per function.
        static void Select(Configuration configuration, string id, int number, int selectedCase)
        {
            Function function = ConfigurationBL.GetFunctionByID(configuration, id);
            function.ID = id + "_" + number;
            function.Case = selectedCase;
            configuration.SelectedFunctions.Add(function);
            configuration.Functions.SelectMany(f => f.SubFunctions).First(f => f.ID == id).SelectedCount++;
        }

        Configuration SelectedConfiguration()
        {
            Configuration configuration = ConfigurationBL.OpenConfiguration(catalogue, appConfig);
            configuration.Name = "Plant";
            Select(configuration, "F1.1", 1, 0);
            Select(configuration, "F1.1", 2, 1);
            Select(configuration, "F2.1", 1, 0);
            return configuration;
        }

        [Fact]
        public void CatalogueTakesOptionsAndSettingsFromBlockFiles()
        {
            Configuration configuration = ConfigurationBL.OpenConfiguration(catalogue, appConfig);

            Function circuit = configuration.Functions[0].SubFunctions[0];
            Setting flow = circuit.Settings.Single();
            Assert.StartsWith("Flow->", flow.Name);
            Assert.Equal(InputTypes.Number, flow.InputType);
            Assert.Equal(55d, flow.Selected);
            // The sub block's parameter belongs to the option its port is linked to.
            LANRERO.Generator.Model.Classes.Option solar = circuit.Options.Single();
            Assert.Equal("Solar", solar.Name);
            Assert.StartsWith("Collector->", solar.Settings.Single().Name);
        }

        [Fact]
        public void SavedConfigurationOpensWithItsSelections()
        {
            Configuration configuration = SelectedConfiguration();
            configuration.SelectedFunctions[1].Settings.Single().Selected = 60;
            // SaveConfig stages the archive in a temp folder named after the file.
            string file = Path.Combine(root, "plant-" + Guid.NewGuid().ToString("N") + ".Acfg");

            Assert.True(ConfigurationBL.SaveConfig(configuration, configuration.SelectedFunctions.ToList(), file, appConfig));
            using (var zip = ZipFile.Read(file))
                Assert.All(zip.Entries.Where(e => !e.IsDirectory), e => Assert.True(e.UsesEncryption));
            // Saving leaves the catalogue in use as it was.
            Assert.Equal(2, configuration.Functions[0].SubFunctions.Length);
            Assert.Equal(2, configuration.Functions[0].SubFunctions[0].SelectedCount);

            Configuration opened = ConfigurationBL.OpenSavedConfiguraion(file, new System.Collections.Generic.Dictionary<string, string>(), appConfig);

            Assert.Equal("Plant", opened.Name);
            Assert.Equal(new[] { "F1.1_1", "F1.1_2", "F2.1_1" }, opened.SelectedFunctions.Select(f => f.ID));
            Assert.Equal(new[] { 0, 1, 0 }, opened.SelectedFunctions.Select(f => f.Case));
            Assert.Equal(new[] { 55d, 60d }, opened.SelectedFunctions.Take(2).Select(f => f.Settings.Single().Selected));
            Assert.Equal(2, opened.Functions[0].SubFunctions[0].SelectedCount);
            Assert.Equal(3, opened.Functions.SelectMany(f => f.SubFunctions).Count());
        }

        [Fact]
        public void EncryptedOrderDecryptsWholeWithoutCustomerOfALockedLicence()
        {
            Configuration configuration = SelectedConfiguration();
            DateTime created = new DateTime(2024, 5, 6, 7, 8, 9);
            Assert.False(Validator.GetInstance().SharedLicense.IsUnlocked);

            string encrypted = OrderBL.EncryptOrder(configuration, new SchemaRss(), true, created, appConfig);
            Order order = OrderBL.DecryptOrder(encrypted);

            Assert.NotNull(order);
            Assert.True(order.IsOrder);
            Assert.False(order.IsOffer);
            Assert.Equal(created, order.Created);
            Assert.Equal((byte)'P', order.Project[0]);
            Assert.NotEmpty(order.Schema);
            // Without an unlocked licence the order names no customer and no serial number.
            Assert.Null(order.CusName);
            Assert.Null(order.SerialNumber);
        }
    }
}
