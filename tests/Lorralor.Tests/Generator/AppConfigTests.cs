using System;
using System.IO;
using LANRERO.Generator.Model.BusinessLogic;
using Xunit;

namespace Lorralor.Tests.Generator
{
    public class AppConfigTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "appconfig-" + Guid.NewGuid().ToString("N"));
        readonly string original = AppConfigBL.AppConfigFile;

        public AppConfigTests()
        {
            // As the program does at its start.
            Lorralor.Core.Logging.Log.Initialize("Generator");
        }

        public void Dispose()
        {
            AppConfigBL.AppConfigFile = original;
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        [Fact]
        public void FirstOpenWritesDefaultsAndSavedSettingsOpenAgain()
        {
            // A fresh machine: not even the settings folder exists.
            AppConfigBL.AppConfigFile = Path.Combine(root, "Lorralor", "Nisa", "AppConfig.xml");

            var config = AppConfigBL.OpenAppConfig();
            Assert.True(File.Exists(AppConfigBL.AppConfigFile));
            Assert.Equal(5, config.SystemToCostTypes.Count);

            config.FunctionblockDir = "/blocks";
            config.OwnAddress.Street = "Hauptstraße 1";
            config.WithSchema = true;
            config.PriceTable.IndustrialPrices.PricePerDataPoint = 75;
            AppConfigBL.SaveAppConfig(config);
            var reopened = AppConfigBL.OpenAppConfig();

            Assert.Equal("/blocks", reopened.FunctionblockDir);
            Assert.Equal("Hauptstraße 1", reopened.OwnAddress.Street);
            Assert.True(reopened.WithSchema);
            Assert.Equal(75, reopened.PriceTable.IndustrialPrices.PricePerDataPoint);
            Assert.Equal(5, reopened.SystemToCostTypes.Count);
            Assert.Equal(1, reopened.SystemToCostTypes[1].SystemCostType.Id);
        }

        [Fact]
        public void UnusableSettingsFileGivesDefaultsWithoutRetrying()
        {
            // The settings folder would lie under a file, so nothing can be written or read there.
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "blocker"), "");
            AppConfigBL.AppConfigFile = Path.Combine(root, "blocker", "AppConfig.xml");

            var config = AppConfigBL.OpenAppConfig();

            Assert.Equal(5, config.SystemToCostTypes.Count);
            Assert.True(config.WithCase);
        }
    }
}
