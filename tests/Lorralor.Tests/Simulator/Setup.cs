using System;
using System.IO;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Tests.Simulator
{
    internal static class Setup
    {
        /// <summary>
        /// The flash folders of these tests, set as the simulator's start-up sets them (before ModulIO takes
        /// its file names from them).
        /// </summary>
        internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "Lorralor.Tests.Flash." + Guid.NewGuid().ToString("N"));

        static Setup()
        {
            FlashMfc.VolumeName = Folder;
            FlashMfc.BackupVolumeName = Folder;
            FlashMfc.SchemaDirectoryName = Folder + @"\Schema";
            FlashMfc.ConfigDirectoryName = Folder + @"\Config";
            FlashMfc.BackupDirectoryName = Folder + @"\Backup";
            FlashMfc.VisualizationDirectoryName = Folder + @"\Visualization";
            FlashMfc.FirmwareDirectoryName = Folder + @"\Firmware";
            FlashMfc.StatDirectoryName = Folder + @"\Statistic";
            FlashMfc.MsgDirectoryName = Folder + @"\Messages";
            FlashMfc.CertificateDirectoryName = Folder + @"\Certificates";
            FlashMfc.InitializeFlash();
        }

        /// <summary>
        /// The static constructor has set the folders, once for all tests.
        /// </summary>
        internal static void InitializeFlash()
        {
        }

        /// <summary>
        /// A schema as the designer saves it: an interface, and a compute block (4 * 5) wired to a compare block
        /// (against 10).
        /// </summary>
        internal static byte[] DesignerSchema()
        {
            var schema = new SchemaMfc(new PortFactoryMfc());
            schema.FunctionBlock = new FunctionBlockMfc(schema);
            schema.Interfaces.Add(new CommunicationInterface(schema) { Type = CommunicationInterfaceTypes.ModbusIP, IsActive = true });
            FunctionBlockMfc fb = schema.FunctionBlock;
            var compute = (ComputePortMfc)schema.PortFactory.CreatePort(PortTypes.Compute, fb, 1);
            var compare = (ComparePortMfc)schema.PortFactory.CreatePort(PortTypes.Compare, fb, 2);
            compute.ConfigType = 2;
            compute.Value1.Value = 4d;
            compute.Value2.Value = 5d;
            compare.Value2.Value = 10d;
            new PortConnectionMfc(fb, compute.Current, compare.Value1, new PortConnectionValues());
            return new SerializeMfc(true).Serialize(schema);
        }
    }
}
