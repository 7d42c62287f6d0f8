using System;
using System.IO;

namespace Lorralor.Assemble.Model.Compatibility
{
    /// <summary>
    /// The folders of the controller's flash. The runtime builds file names by appending to the
    /// directory names (SchemaDirectoryName + "user_crc.vccs"), so each directory name is kept with
    /// a trailing separator; both '\' and '/' in a given name mean the platform's separator, so the
    /// names the settings give in Windows form are valid on Linux too.
    /// </summary>
    public static class FlashMfc
    {
        private static string _volumeName;
        private static string _backupVolumeName;
        private static string _schemaDirectoryName;
        private static string _visualizationDirectoryName;
        private static string _configDirectoryName;
        private static string _backupDirectoryName;
        private static string _firmwareDirectoryName;
        private static string _statDirectoryName;
        private static string _msgDirectoryName;
        private static string _certificateDirectoryName;
        private static string _firmwareUpdateFileName;
        private static string _firmwareUpdateReadyFileName;

        static FlashMfc()
        {
            VolumeName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lorralor", "Flash");
            BackupVolumeName = VolumeName;
            SchemaDirectoryName = Path.Combine(VolumeName, "Schema");
            VisualizationDirectoryName = Path.Combine(VolumeName, "Visualization");
            ConfigDirectoryName = Path.Combine(VolumeName, "Config");
            BackupDirectoryName = Path.Combine(BackupVolumeName, "Backup");
            FirmwareDirectoryName = Path.Combine(VolumeName, "Firmware");
            StatDirectoryName = Path.Combine(VolumeName, "Statistic");
            MsgDirectoryName = Path.Combine(VolumeName, "Messages");
            CertificateDirectoryName = Path.Combine(VolumeName, "Certificates");
            FirmwareUpdateFileName = Path.Combine(VolumeName, "Update", "update.zip");
            FirmwareUpdateReadyFileName = Path.Combine(VolumeName, "Update", "Ready");
        }

        public static string VolumeName { get => _volumeName; set => _volumeName = ToPath(value).TrimEnd(Path.DirectorySeparatorChar); }

        public static string BackupVolumeName { get => _backupVolumeName; set => _backupVolumeName = ToPath(value).TrimEnd(Path.DirectorySeparatorChar); }

        public static string SchemaDirectoryName { get => _schemaDirectoryName; set => _schemaDirectoryName = ToDirectory(value); }

        public static string VisualizationDirectoryName { get => _visualizationDirectoryName; set => _visualizationDirectoryName = ToDirectory(value); }

        public static string ConfigDirectoryName { get => _configDirectoryName; set => _configDirectoryName = ToDirectory(value); }

        public static string BackupDirectoryName { get => _backupDirectoryName; set => _backupDirectoryName = ToDirectory(value); }

        public static string FirmwareDirectoryName { get => _firmwareDirectoryName; set => _firmwareDirectoryName = ToDirectory(value); }

        public static string StatDirectoryName { get => _statDirectoryName; set => _statDirectoryName = ToDirectory(value); }

        public static string MsgDirectoryName { get => _msgDirectoryName; set => _msgDirectoryName = ToDirectory(value); }

        public static string CertificateDirectoryName { get => _certificateDirectoryName; set => _certificateDirectoryName = ToDirectory(value); }

        public static string FirmwareUpdateFileName { get => _firmwareUpdateFileName; set => _firmwareUpdateFileName = ToPath(value); }

        public static string FirmwareUpdateReadyFileName { get => _firmwareUpdateReadyFileName; set => _firmwareUpdateReadyFileName = ToPath(value); }

        /// <summary>
        /// Creates the flash folders that do not exist yet.
        /// </summary>
        public static void InitializeFlash()
        {
            foreach (string directory in new[] { SchemaDirectoryName, VisualizationDirectoryName, ConfigDirectoryName, BackupDirectoryName, FirmwareDirectoryName, StatDirectoryName, MsgDirectoryName, CertificateDirectoryName })
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Deletes the stored schema, configuration and visualization files; backups, statistics,
        /// messages and firmware stay.
        /// </summary>
        public static void ResetFlash()
        {
            foreach (string directory in new[] { SchemaDirectoryName, ConfigDirectoryName, VisualizationDirectoryName })
            {
                if (Directory.Exists(directory))
                {
                    foreach (string file in Directory.GetFiles(directory))
                    {
                        File.Delete(file);
                    }
                }
            }
            InitializeFlash();
        }

        private static string ToPath(string name)
        {
            return name.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        private static string ToDirectory(string name)
        {
            return ToPath(name).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }
    }
}
