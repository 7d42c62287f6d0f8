/*
 * Bundles what ImportSystemWindow's OK handler passes to WorkerTasks.RunImportSystem: the schema,
 * the connection type, and that window as ExportWindow whatever the type. That handler leaves
 * ImportedSchema unset.
 */
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using System.Windows;

namespace Lorralor.Assemble.View.Connect
{
    public class ImportOptions
    {
        private SchemaRss _schema;
        private SchemaRss _importedSchema;
        private Window _exportWindow;
        private ConnectionTypes _connectionType;

        public ImportOptions()
        {
        }

        public SchemaRss Schema { get => _schema; set => _schema = value; }
        public SchemaRss ImportedSchema { get => _importedSchema; set => _importedSchema = value; }
        public Window ExportWindow { get => _exportWindow; set => _exportWindow = value; }
        public ConnectionTypes ConnectionType { get => _connectionType; set => _connectionType = value; }
    }
}
