using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LANRERO.Generator.Model.BusinessLogic;
using LANRERO.Generator.Model.Classes;
using LANRERO.Generator.Model.Entities;
using Lorralor.Assemble.Licensing.AnlagenGenerator;
using Lorralor.Assemble.ViewModel.Connect;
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

        // A catalogue of two categories; functions without a block file keep the test to the model.
        static Configuration Catalogue()
        {
            Function Leaf(string id, string name) => new Function() { ID = id, Name = name, FunctionsBlock = string.Empty };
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
        public void SavedConfigurationOpensWithItsSelections()
        {
            Configuration configuration = SelectedConfiguration();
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
