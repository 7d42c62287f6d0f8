/*
 * Watches four directory trees for visualization, schema, function-block and control-system files
 * and turns file creations, changes, deletions and renames into static events for the rest of the
 * view model. The static constructor wires each watcher to the same four handlers, so all the
 * watchers feed one shared timestamp map. Created and changed files are first waited on until they
 * can be opened, then filtered by last-write time so repeated notifications for one save are
 * dropped. After that, their header is loaded through Loader and passed as the event sender. Paths
 * inside the backup folder are ignored, and handler exceptions are logged rather than rethrown.
 */
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Core.Logging;

#region

using System;

#endregion

namespace Lorralor.Assemble.ViewModel.Common
{
    public static class SchemaFileSynchronization
    {
        /// <summary>
        /// Must be assigned before any create or change notification arrives; otherwise the header
        /// load throws, and the exception is only logged.
        /// </summary>
        public static IImport Loader;

        /// <summary>
        /// The first and fourth watchers share a root but are separated by their extension filters.
        /// </summary>
        private static readonly FileSystemWatcher watcher1 = new FileSystemWatcher(Config.ControlSystemPath);
        private static readonly FileSystemWatcher watcher2 = new FileSystemWatcher(Config.SchemaPath);
        private static readonly FileSystemWatcher watcher3 = new FileSystemWatcher(Config.FunctionblockPath);
        private static readonly FileSystemWatcher watcher4 = new FileSystemWatcher(Config.ControlSystemPath);

        /// <summary>
        /// Last write time seen per full path, shared by OnCreated and OnChanged. A notification
        /// whose time equals the stored one is treated as a duplicate.
        /// </summary>
        private static Dictionary<string, DateTime> timestamps = new Dictionary<string, DateTime>();

        /// <summary>
        ///     Occurs when [schema manager refresh].
        /// </summary>
        public static event FileSystemEventHandler SchemaManagerRefresh;

        /// <summary>
        ///     Occurs when [designer refresh].
        /// </summary>
        public static event FileSystemEventHandler DesignerRefresh;

        /// <summary>
        ///     Occurs when [schema renamed].
        /// </summary>
        public static event RenamedEventHandler SchemaRenamed;

        /// <summary>
        /// Runs on first use of the class, so the watchers start raising events as soon as any
        /// member is touched.
        /// </summary>
        static SchemaFileSynchronization()
        {
            Setup(watcher1, Const.VisualizationFileExtension);
            Setup(watcher2, Const.SchemaFileExtension);
            Setup(watcher3, Const.FunctionblockFileExtension);
            Setup(watcher4, Const.ControlSystemFileExtension);
        }

        private static void Setup(FileSystemWatcher w, string extension)
        {
            w.EnableRaisingEvents = true;
            w.IncludeSubdirectories = true;
            // For example, an extension of ".xyz" gives the filter "*.xyz".
            w.Filter = @"*" + extension;
            w.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            w.Changed += OnChanged;
            w.Created += OnCreated;
            w.Deleted += OnDeleted;
            w.Renamed += OnRenamed;
        }

        private static void OnRenamed(object sender, RenamedEventArgs e1)
        {
            if (SchemaRenamed != null)
            {
                // Renames inside the backup folder are not reported.
                if (e1.FullPath.Contains(Config.BackupPath)) return;
                SchemaRenamed?.Invoke(sender, e1);
            }
        }

        private static void OnCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Without a subscriber, the file is neither waited on nor recorded in the
                // timestamp map.
                if (SchemaManagerRefresh != null)
                {
                    if (e.FullPath.Contains(Config.BackupPath))
                        return;

                    // Polls up to five times at 100 ms, giving up after about half a second. The
                    // code then proceeds even if the file is still locked.
                    int counter = 0;
                    while (!IsFileReady(e.FullPath) && counter < 5)
                    {
                        System.Threading.Thread.Sleep(100);
                        counter++;
                    }

                    // Example: two Created or Changed events for one save both read 10:00:05. The
                    // first stores the time and raises the event, and the second matches it and
                    // returns.
                    DateTime dt = File.GetLastWriteTime(e.FullPath);
                    if (timestamps.ContainsKey(e.FullPath))
                    {
                        if (dt.Equals(timestamps[e.FullPath]))
                            return;
                        timestamps[e.FullPath] = dt;
                    }
                    else
                    {
                        timestamps.Add(e.FullPath, dt);
                    }

                    // Subscribers receive the loaded header as sender, not the watcher. A null
                    // header raises nothing.
                    SchemaRss schemaRss = Loader.OpenSchemaHeader(e.FullPath);
                    if (schemaRss != null)
                        SchemaManagerRefresh(schemaRss, e);
                }
            }
            catch (Exception exception)
            {
                Log.Debug("SchemaFileSynchronization OnCreated exception", exception);
            }
        }

        /// <summary>
        /// Opening with FileMode.Open requests read and write access. Any exception, including a
        /// missing file, counts as not ready.
        /// </summary>
        private static bool IsFileReady(String sFilename)
        {
            // If the file can be opened for writing it means that the file
            // is no longer locked by another process.
            try
            {
                using (var inputStream = new FileStream(sFilename, FileMode.Open))
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void OnDeleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                // If the path exists again by the time the handler runs, the delete is not
                // reported.
                if (File.Exists(e.FullPath) || SchemaManagerRefresh == null)
                    return;

                if (e.FullPath.Contains(Config.BackupPath))
                    return;
                if (SchemaManagerRefresh != null)
                    SchemaManagerRefresh(sender, e);
            }
            catch (Exception exception)
            {
                Log.Debug("SchemaFileSynchronization OnDeleted exception", exception);
            }
        }

        private static void OnChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                // Unlike OnCreated, this runs the wait and dedupe even when no handler is
                // subscribed.
                if (e.FullPath.Contains(Config.BackupPath)) return;

                int counter = 0;
                while (!IsFileReady(e.FullPath) && counter < 5)
                {
                    System.Threading.Thread.Sleep(100);
                    counter++;
                }

                DateTime dt = File.GetLastWriteTime(e.FullPath);
                if (timestamps.ContainsKey(e.FullPath))
                {
                    if (dt.Equals(timestamps[e.FullPath]))
                        return;
                    timestamps[e.FullPath] = dt;
                }
                else
                {
                    timestamps.Add(e.FullPath, dt);
                }

                // The same header object goes to both refresh events in turn, and it is disposed
                // in place of any handler that is missing.
                SchemaRss schemaRss = Loader.OpenSchemaHeader(e.FullPath);

                if (schemaRss == null) return;
                if (SchemaManagerRefresh != null)
                    SchemaManagerRefresh(schemaRss, e);
                else
                    schemaRss.Dispose();

                if (DesignerRefresh != null)
                    DesignerRefresh(schemaRss, e);
                else
                    schemaRss.Dispose();
            }
            catch (Exception exception)
            {
                Log.Debug("SchemaFileSynchronization OnChanged Exception", exception);
            }
        }
    }
}
