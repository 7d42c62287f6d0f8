/*
 * Fills a grid with usage rows that GroupingDataProvider builds from the schema's function block,
 * and offers CSV, print, RTF and PDF output of the same rows. Setting Schema calls Init, which
 * rebuilds the provider's data and rebinds the grid. On OS version 6.1 and later the grid is bound
 * through VirtualizingListDataProvider wrapping ListRowItemsProvider; older systems bind the
 * provider's Items directly. Each export handler asks the provider for fresh export rows and reads
 * schema, so all of them rely on Schema having been set first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WPF.Controls;

using Lorralor.Assemble.ViewModel.Common;

using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.ExportImport;

namespace Lorralor.Assemble.View.Controls.Lists
{
    /// <summary>
    /// class to display associations of FBs to Visus and vice versa
    /// </summary>
    public partial class ListUsedOnVisu : UserControl
    {
        /// <summary>
        /// True when the OS version is below 6.1; Init then binds Items directly instead of through
        /// the virtualizing wrapper.
        /// </summary>
        private bool isPreWinXP;
        private GroupingDataProvider provider = new GroupingDataProvider();
        private SchemaRss schema;

        /// <summary>
        /// One alignment per output column, matching the four widths passed by print, RTF and PDF
        /// export; the last column is centered.
        /// </summary>
        private TextAlignment[] aligns = new TextAlignment[]{
            TextAlignment.Left,
            TextAlignment.Left,
            TextAlignment.Left,
            TextAlignment.Center
        };

        /// <summary>
        /// constructor + catch OSVersion for application of virtualization
        /// </summary>
        public ListUsedOnVisu()
        {
            this.InitializeComponent();
            Globals.AddResource(this.Resources, "WindowBackground");
            Globals.AddResource(this.Resources, "GridBackground");

            // With the provider as DataContext, bindings in the control's markup resolve against
            // it.
            this.DataContext = this.provider;
            CorporateDesign _layout = Globals.Layout;

            if (_layout == CorporateDesign.LorralorCorporate || _layout == CorporateDesign.Concept)
                this.gridUsedOnVisu.VisualStyle = VisualStyle.LorralorControlTheme;

            if (Globals.Layout != CorporateDesign.Windows7)
            {
                ((Image)this.Print.Image).Source = ImageLoader.LoadImage(Project.LorralorCorp, Globals.ImageUrl + @"\Print.ico");
                ((Image)this.ExportCsv.Image).Source = ImageLoader.LoadImage(Project.LorralorCorp, Globals.ImageUrl + @"\2.ico");
                ((Image)this.ExportPdf.Image).Source = ImageLoader.LoadImage(Project.LorralorCorp, Globals.ImageUrl + @"\PDF24.ico");
                ((Image)this.ExportRtf.Image).Source = ImageLoader.LoadImage(Project.LorralorCorp, Globals.ImageUrl + @"\Print_RTF.ico");
            }

            this.gridUsedOnVisu.ColumnDefinitions.ContextMenuOptions = ColumnHeaderContextMenuOptions.All;

            // For example, 6.0 has major 6 and minor 0, below 1, so virtualization is off; 6.1 and
            // 10.0 both take the Full branch.
            if (Environment.OSVersion.Version.Major < 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor < 1))
            {
                this.gridUsedOnVisu.VirtualizingMode = VirtualizingMode.None;
                this.isPreWinXP = true;
            }
            else
            {
                this.gridUsedOnVisu.VirtualizingMode = VirtualizingMode.Full;
                this.isPreWinXP = false;
            }
        }

        /// <summary>
        /// get/set schema to work with
        /// sets grid holder visibility to Hidden
        /// initializes grid data
        /// </summary>
        public SchemaRss Schema
        {
            get { return this.schema; }
            set
            {
                this.schema = value;
                this.gridHolder.Visibility = Visibility.Hidden;
                this.Init();
            }
        }

        private void Init()
        {
            // Schema must be non-null here, because FunctionBlock is read without a check.
            this.provider.CreateDataUsedOnVisu(this.Schema.FunctionBlock);

            if (this.isPreWinXP)
            {
                // Clearing first makes the grid drop its old source, even when the same Items
                // instance is assigned again.
                this.gridUsedOnVisu.ItemsSource = null;
                this.gridUsedOnVisu.ItemsSource = this.provider.Items;
            }
            else
            {
                // A new wrapper is built on every Init, and ListRowItemsProvider reads
                // provider.Items only when the grid requests a range.
                VirtualizingListDataProvider dataProvider = new VirtualizingListDataProvider(new ListRowItemsProvider(this.provider));

                this.gridUsedOnVisu.ItemsSource = null;
                this.gridUsedOnVisu.ItemsSource = dataProvider.ItemsSource;
            }
        }

        private void ExportCsv_Click(object sender, RoutedEventArgs e)
        {
            List<List<string>> exportData = provider.GetExportDataUsedOnVisu();
            ExcelExport.ExportCSV(schema.DisplayName + Localization.Usage, exportData);
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            List<List<string>> exportData = provider.GetExportDataUsedOnVisu();
            // Printing sizes the first three columns automatically, while RTF and PDF use fixed
            // widths of 150, 180 and 250; the fourth column is 60 pixels in all three.
            PrintPreview preview = new PrintPreview(schema.GetPrintList(Localization.Usage, exportData, new GridLength[] { new GridLength(150, GridUnitType.Auto), new GridLength(210, GridUnitType.Auto), new GridLength(250, GridUnitType.Auto), new GridLength(60, GridUnitType.Pixel) }, aligns));
            preview.ShowDialog();
        }

        private void ExportRtf_Click(object sender, RoutedEventArgs e)
        {
            List<List<string>> exportData = provider.GetExportDataUsedOnVisu();
            schema.ExportListToRTF(Localization.Usage, exportData, new GridLength[] { new GridLength(150), new GridLength(180), new GridLength(250), new GridLength(60, GridUnitType.Pixel) }, aligns);
        }

        private void ExportPdf_Click(object sender, RoutedEventArgs e)
        {
            List<List<string>> exportData = provider.GetExportDataUsedOnVisu();
            schema.ExportListToPDF(Localization.Usage, exportData, new GridLength[] { new GridLength(150), new GridLength(180), new GridLength(250), new GridLength(60, GridUnitType.Pixel) }, aligns);
        }
    }
}
