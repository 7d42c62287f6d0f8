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
    /// Saves projects, visualizations and multi visualizations as files: a project file is the
    /// zipped project (SchemaRss.ToSystemArrayZipped), its extension tells its kind (.vcss control
    /// system, .vls template, .vlfb function block, .vwos overview). BackupSchemaTimed and
    /// BackupSchemaNamed copy a project file into the backup folder (Config.BackupPath).
    /// </summary>
    public class BinaryExport : IExport
    {
        public event EventHandler SchemaSaving;
        public event EventHandler SchemaSaved;

        /// <summary>
        /// Writes schema to its file, asking for one with askPath or when it has none; a silent
        /// save (ignoreOnSaveing) raises no events. The project is stamped with this release.
        /// </summary>
        public void Save(SchemaRss schema, bool askPath, bool ignoreOnSaveing)
        {
            string fileName = schema.FileName;
            if (askPath || string.IsNullOrEmpty(fileName))
            {
                fileName = Globals.SaveFileDialog(GetFilter(schema.SchemaType), GetFolder(schema.SchemaType));
                if (string.IsNullOrEmpty(fileName))
                    return;
            }
            if (!ignoreOnSaveing && SchemaSaving != null)
                SchemaSaving(this, EventArgs.Empty);
            schema.RefreshVersions();
            File.WriteAllBytes(fileName, schema.ToSystemArrayZipped());
            schema.FileName = fileName;
            if (!ignoreOnSaveing && SchemaSaved != null)
                SchemaSaved(this, EventArgs.Empty);
        }

        public void Save(SchemaRss schema, bool askPath = false)
        {
            Save(schema, askPath, false);
        }

        /// <summary>
        /// Writes a saved project (e.g. downloaded) to schemaName, in the project folder unless
        /// the name has one.
        /// </summary>
        public void Save(byte[] schema, string schemaName)
        {
            File.WriteAllBytes(Path.IsPathRooted(schemaName) ? schemaName : Path.Combine(Config.SchemaPath, schemaName), schema);
        }

        /// <summary>
        /// Writes a saved project of file version version; a version this designer cannot read
        /// is not written.
        /// </summary>
        public void Save(byte[] schemaFiles, string fileName, int version)
        {
            if (version > new SchemaRss().CurrentVersion)
                throw new NotSupportedException("Project version " + version + " is newer than this designer reads.");
            Save(schemaFiles, fileName);
        }

        public void SaveToClipboard(XElement obj)
        {
            try
            {
                Clipboard.SetText(obj.ToString());
            }
            catch (Exception ex)
            {
                Log.Debug("SaveToClipboard: " + ex.Message);
            }
        }

        public void SaveVisualization(SchemaRss schema)
        {
            SaveVisualization(schema.ToVisualizationSchema());
        }

        public void SaveVisualizationParts(SchemaRss schema, Visualization.Schema visSchema)
        {
            if (string.IsNullOrEmpty(visSchema.Name))
                visSchema.Name = schema.DisplayName;
            SaveVisualization(visSchema);
        }

        public void SaveVisualization(Visualization.Schema schema)
        {
            string fileName = Globals.SaveFileDialog(Const.VisualizationFileFilter, Config.VisualizationPath);
            if (!string.IsNullOrEmpty(fileName))
                File.WriteAllBytes(fileName, schema.ToVisualizationArrayZipped());
        }

        public void SaveMultiVisualization(Visualization.MultiVisualizationConfig config)
        {
            string fileName = Globals.SaveFileDialog(Const.VisualizationMultiFileFilter, Config.VisualizationPath);
            if (!string.IsNullOrEmpty(fileName))
                File.WriteAllBytes(fileName, SerializeSilverlight.Serialize(config));
        }

        public void SaveControlSystem(SchemaRss schema)
        {
            SaveAs(schema, SchemaTypes.ControlSystem);
        }

        public void SaveSchema(SchemaRss schema)
        {
            SaveAs(schema, SchemaTypes.Template);
        }

        public void SaveFunctionblock(SchemaRss schema)
        {
            SaveAs(schema, SchemaTypes.FunctionBlock);
        }

        /// <summary>
        /// Saves schema as a project of the given kind, under its name in that kind's folder.
        /// </summary>
        private void SaveAs(SchemaRss schema, SchemaTypes type)
        {
            schema.SchemaType = type;
            schema.FileName = Path.Combine(GetFolder(type), schema.DisplayName + GetExtension(type));
            Save(schema, false, false);
        }

        /// <summary>
        /// Copies a project file into the backup folder as name_yyyyMMdd_HHmmss.ext (Ctrl+B).
        /// </summary>
        public static void BackupSchemaTimed(string fileName)
        {
            BackupSchemaNamed(fileName, DateTime.Now.ToString("yyyyMMdd_HHmmss"));
        }

        /// <summary>
        /// Copies a project file into the backup folder as name_backupName.ext; a file that does
        /// not exist (yet) has nothing to back up.
        /// </summary>
        public static void BackupSchemaNamed(string fileName, string backupName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return;
            string folder = string.IsNullOrEmpty(Config.BackupPath) ? Path.Combine(Path.GetDirectoryName(fileName), "Sicherungen") : Config.BackupPath;
            Directory.CreateDirectory(folder);
            string backup = Path.GetFileNameWithoutExtension(fileName) + "_" + backupName + Path.GetExtension(fileName);
            File.Copy(fileName, Path.Combine(folder, backup), true);
        }

        internal static string GetExtension(SchemaTypes type)
        {
            switch (type)
            {
                case SchemaTypes.ControlSystem: return Const.ControlSystemFileExtension;
                case SchemaTypes.FunctionBlock: return Const.FunctionblockFileExtension;
                case SchemaTypes.Overview: return Const.OverviewFileExtension;
                default: return Const.SchemaFileExtension;
            }
        }

        internal static string GetFilter(SchemaTypes type)
        {
            switch (type)
            {
                case SchemaTypes.ControlSystem: return Const.ControlSystemFileFilter;
                case SchemaTypes.FunctionBlock: return Const.FunctionblockFileFilter;
                case SchemaTypes.Overview: return Const.OverviewFileFilter;
                default: return Const.SchemaFileFilter;
            }
        }

        internal static string GetFolder(SchemaTypes type)
        {
            switch (type)
            {
                case SchemaTypes.ControlSystem: return Config.ControlSystemPath;
                case SchemaTypes.FunctionBlock: return Config.FunctionblockPath;
                default: return Config.SchemaPath;
            }
        }
    }
}
