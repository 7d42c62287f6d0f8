using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using LANRERO.Runtime.Simulator;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Torvonix;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Xunit;

namespace Lorralor.Tests.Simulator
{
    /// <summary>
    /// What the simulator does once its licence check has passed, and what that check keeps from running. The
    /// framework's TCP server and online client are made as Framework.Start makes them, but not started (Start
    /// waits for a schema and listens on port 50000); the schemas name no online server.
    /// </summary>
    [Collection("Simulator flash")]
    public class SimulatorTests : IDisposable
    {
        public SimulatorTests()
        {
            Setup.InitializeFlash();
            Framework.PDC = new ProcessDataOnline(Framework.Version);
            Framework.Server = new CommServerMFTCP(null);
            Framework.Client = new CommClientMfc(Framework.PDC, null);
        }

        public void Dispose()
        {
            SchemaMgr.Stop();
            if (GlobalsMfc.Schema != null)
            {
                GlobalsMfc.Schema.Dispose();
                GlobalsMfc.Schema = null;
            }
        }

        [Fact]
        public void LoadedSchemaStartsWithSimulatedInterfacesAndRunsItsLogic()
        {
            Assert.True(SchemaMgr.LoadSchema(Setup.DesignerSchema(), new ConfigPack()).CanContinue);
            Assert.Same(GlobalsMfc.Schema, Framework.Server.Schema);
            Assert.IsType<SimulatorComPort>(GlobalsMfc.Schema.ComPorts.Single());

            SchemaMgr.Start();
            Assert.True(GlobalsMfc.Schema.IsRunning);
            Assert.False(GlobalsMfc.Schema.RuntimeActivated);
            var compute = (ComputePortMfc)GlobalsMfc.Schema.FunctionBlock.FindFBAddress(1);
            var compare = (ComparePortMfc)GlobalsMfc.Schema.FunctionBlock.FindFBAddress(2);
            compute.Value1.Value = 3d;
            var watch = Stopwatch.StartNew();
            while (compare.Current.Value != (DoubleN)5d && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(10);
            Assert.Equal(15d, compute.Current.Value.Value);
            Assert.Equal(5d, compare.Current.Value.Value);
            Assert.Equal(compare.IsGT.Max, compare.IsGT.Value.Value);
        }

        [Fact]
        public void WithoutLicenceTheFlashSchemaIsNotLoadedAndAReceivedOneIsRefused()
        {
            Assert.True(ModulIO.SaveSchema(Setup.DesignerSchema()).CanContinue);
            Assert.False(SchemaMgr.LoadSchemaFromFlash());
            Assert.Null(GlobalsMfc.Schema);

            SchemaMgr.NewSchema = Setup.DesignerSchema();
            SchemaMgr.LoadNewSchemaAsync();
            var watch = Stopwatch.StartNew();
            while (SchemaMgr.IsLoadingNewSchema && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(10);
            Assert.False(SchemaMgr.IsLoadingNewSchema);
            Assert.Null(SchemaMgr.NewSchema);
            Assert.Null(GlobalsMfc.Schema);
        }
    }
}
