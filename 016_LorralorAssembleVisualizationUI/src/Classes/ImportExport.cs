/*
 * Holds one shared binary importer and one shared binary exporter, created once when the class is
 * first used and handed out through read-only properties, so every caller of Loader or Saver gets
 * the same instance.
 */
using Lorralor.Assemble.ViewModel;

namespace Lorralor.Assemble.Visualization.UI.Classes
{
    public static class ImportExport
    {
        #region Properties

        public static IImport Loader
        {
            get { return _import; }
        }

        public static IExport Saver
        {
            get { return _export; }
        }
        #endregion

        #region Members

        private static IImport _import = new Lorralor.Assemble.ViewModel.ExportImport.BinaryImport();

        private static IExport _export = new Lorralor.Assemble.ViewModel.ExportImport.BinaryExport();

        #endregion
    }
}
