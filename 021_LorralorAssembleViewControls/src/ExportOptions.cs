/*
 * Carries the settings for one export run from the export window to whatever performs the export.
 * It holds the target drive, the template and schema data, the connection type, a points summary,
 * and a group of flags that choose which parts are exported. There is no logic here.
 */
using System.IO;
using System.Windows;
using Lorralor.Assemble.Model.Points;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.View.Controls
{
    public class ExportOptions
    {
        /// <summary>
        /// Every property starts at its type default: flags false, counts zero, references null.
        /// </summary>
        public ExportOptions()
        {
        }

        public DriveInfo Drive { get; set; }

        public bool TemplateUpload { get; set; }

        public string TemplateID { get; set; }

        public int NeededPoints { get; set; }

        public SchemaRss Schema { get; set; }

        public bool ExportToServer { get; set; }

        public bool ExportWebvisu { get; set; }

        public bool ExportVisu { get; set; }

        public bool ExportVisuWithLogic { get; set; }

        public bool ExportVisuByNetwork { get; set; }

        public bool ExportOverview { get; set; }
        
        public bool ExportMessageConfigs { get; set; }

        public bool ResetValues { get; set; }

        public bool ExportVisuByWeb { get; set; }
        public bool CloseWindow { get; set; }

        /// <summary>
        /// Holds a reference to a window, so whoever keeps these options also keeps that window
        /// alive.
        /// </summary>
        public Window ExportWindow { get; set; }

        public ConnectionTypes ConnectionType { get; set; }

        public PointsSummary PointsSummary { get; set; }

        public int NextIndex { get; set; }

        public string FirmwareVersion { get; set; }
    }
}
