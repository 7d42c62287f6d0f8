using System;
using System.IO;
using System.Windows;
using System.Xml.Linq;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Serializer;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.ExportImport
{
    /// <summary>
    /// Opens the files BinaryExport writes. A file that cannot be read gives null (logged).
    /// </summary>
    public class BinaryImport : IImport
    {
        public event EventHandler SchemaOpened;

        public SchemaRss OpenSchema()
        {
            return OpenSchema(Globals.OpenFileDialog(Const.ControlSystemFileFilter, Config.ControlSystemPath));
        }

        /// <summary>
        /// The project saved in fileName, or null.
        /// </summary>
        public SchemaRss OpenSchema(string fileName)
        {
            SchemaRss schema = Open(fileName, false);
            if (schema != null && SchemaOpened != null)
                SchemaOpened(this, EventArgs.Empty);
            return schema;
        }

        /// <summary>
        /// The project's header data only (name, kind, site, versions), for lists of projects.
        /// </summary>
        public SchemaRss OpenSchemaHeader(string fileName)
        {
            return Open(fileName, true);
        }

        public SchemaRss OpenTemplate()
        {
            return OpenSchema(Globals.OpenFileDialog(Const.SchemaFileFilter, Config.SchemaPath));
        }

        public SchemaRss OpenFunctionblock()
        {
            return OpenFunctionblock(Globals.OpenFileDialog(Const.FunctionblockFileFilter, Config.FunctionblockPath));
        }

        public SchemaRss OpenFunctionblock(string fileName)
        {
            return Open(fileName, false);
        }

        public object OpenVisualization()
        {
            return OpenVisualization(OpenVisualizationDialog());
        }

        public object OpenMultiVisualization()
        {
            return OpenVisualization(Globals.OpenFileDialog(Const.VisualizationMultiFileFilter, Config.VisualizationPath));
        }

        /// <summary>
        /// A visualization (Visualization.Schema) or, for a .vmvc file, a multi visualization.
        /// </summary>
        public object OpenVisualization(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            try
            {
                byte[] data = File.ReadAllBytes(fileName);
                if (string.Equals(Path.GetExtension(fileName), Const.MultiVisualizationConfigFileExtension, StringComparison.OrdinalIgnoreCase))
                    return SerializeSilverlight.Deserialize(false, typeof(Visualization.MultiVisualizationConfig), data);
                Visualization.Schema schema = new Visualization.Schema();
                schema.CreateFromArrayZipped(data);
                schema.FileName = fileName;
                return schema;
            }
            catch (Exception ex)
            {
                Log.Error("OpenVisualization " + fileName, ex);
                return null;
            }
        }

        public string OpenVisualizationDialog()
        {
            return Globals.OpenFileDialog(Const.VisualizationFileFilter, Config.VisualizationPath);
        }

        public XElement OpenFromClipboard()
        {
            try
            {
                return Clipboard.ContainsText() ? XElement.Parse(Clipboard.GetText()) : null;
            }
            catch (Exception ex)
            {
                Log.Debug("OpenFromClipboard: " + ex.Message);
                return null;
            }
        }

        private static SchemaRss Open(string fileName, bool headerOnly)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            SchemaRss schema = new SchemaRss();
            try
            {
                schema.IsHeaderOnly = headerOnly;
                schema.CreateFromArrayZipped(File.ReadAllBytes(fileName));
                schema.FileName = fileName;
                return schema;
            }
            catch (Exception ex)
            {
                Log.Error("Open " + fileName, ex);
                schema.Dispose();
                return null;
            }
        }
    }
}
