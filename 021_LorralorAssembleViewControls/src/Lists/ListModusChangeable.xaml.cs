/*
 * A WPF user control lists the changeable modes of a schema's function block in a grid and can
 * export that list as CSV, print preview, RTF or PDF. Assigning Schema hides MainGrid and calls
 * ReLoad, which fills the shared GroupingDataProvider from Schema.FunctionBlock. ReLoad then binds
 * the grid directly or through a virtualizing wrapper, depending on the _avg flag set in the
 * constructor. The export handlers pull their data from the same provider, so Schema has to be set
 * first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AdvGridData;
using Lorralor.Assemble.View.Exceptions;
using Lorralor.Assemble.View.Managers;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Exceptions;
using Application = System.Windows.Application;

namespace Lorralor.Assemble.View.Controls.Lists
{
    public partial class ListModusChangeable : UserControl
    {
        #region Private member fields

        /// <summary>
        /// Serves as DataContext and holds the rows; ReLoad refills it and every export reads from
        /// it.
        /// </summary>
        ViewModel.Common.GroupingDataProvider _groupingDataProvider = new ViewModel.Common.GroupingDataProvider();
        /// <summary>
        /// True when virtualization is off, which makes ReLoad bind Items directly.
        /// </summary>
        private bool _avg;
        /// <summary>
        /// Alignments for the five output columns; only the last one is centered.
        /// </summary>
        private System.Windows.TextAlignment[] _alignment = new System.Windows.TextAlignment[]{TextAlignment.Left,TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center};
        private Lorralor.Assemble.ViewModel.Connect.SchemaRss subSchema;
        #endregion // Private member fields

        #region Construktor

        public ListModusChangeable()
        {
            InitializeComponent();
            Globals.AddResource(Resources, "DisplayNameResource");
            Globals.AddResource(Resources, "DisplayNameResourceExtension");
            // Markup bindings resolve against the provider.
            DataContext = _groupingDataProvider;

            // Only RALRETIX and CALVAVIO use the Medium grid style.
            switch (Globals.Layout)
            {
                case CorporateDesign.RALRETIX:
                case CorporateDesign.CALVAVIO:
                    AdvGrid1.VisualStyle = DevComponents.WPF.Controls.VisualStyle.Medium;
                    break;
            }

            // The button images are replaced only for layouts other than LORRALOR.
            if (Globals.Layout != CorporateDesign.LORRALOR)
            {
                ((Image)BtnPrintNow.Image).Source = ImageLoader.LoadImage(Project.VA, Globals.ImageUrl + "pa_print_now.png");
                ((Image)BtnRTFContext.Image).Source = ImageLoader.LoadImage(Project.VA, Globals.ImageUrl + "pa_export_rtf.png");
                ((Image)BtnPDF.Image).Source = ImageLoader.LoadImage(Project.VA, Globals.ImageUrl + "pa_export_pdf.png");
                ((Image)BtnExport.Image).Source = ImageLoader.LoadImage(Project.VA, Globals.ImageUrl + "pa_excel-loader-file.png");
            }
            AdvGrid1.ColumnDefinitions.ContextMenuOptions =
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.EnableShowHideColumnsOption |
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.EnableShowGroupsOption |
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.ShowSortAscendingOption |
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.ShowSortDescendingOption;
            // 6.1 or later, e.g. 10.0, gets recycling virtualization and _avg false; 6.0 and below
            // get no virtualization and _avg true.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                if (Environment.OSVersion.Version.Major > 6 || Environment.OSVersion.Version.Minor >= 1)
                {
                    AdvGrid1.VirtualizingMode = DevComponents.WPF.Controls.VirtualizingMode.Recycling;
                    _avg = false;
                }
                else
                {
                    AdvGrid1.VirtualizingMode = DevComponents.WPF.Controls.VirtualizingMode.None;
                    _avg = true;
                }
            }
            else
            {
                AdvGrid1.VirtualizingMode = DevComponents.WPF.Controls.VirtualizingMode.None;
                _avg = true;
            }
        }
        #endregion //Construktor

        #region Internal Propeties
        /// <summary>
        /// Any assignment rebuilds the rows. The value must not be null, since ReLoad reads its
        /// FunctionBlock.
        /// </summary>
        public Lorralor.Assemble.ViewModel.Connect.SchemaRss Schema
        {
            get { return subSchema; }
            set
            {
                subSchema = value;
                // Hidden keeps the layout space reserved, unlike Collapsed.
                MainGrid.Visibility = Visibility.Hidden;
                ReLoad();
            }
        }
        #endregion // Internal Propeties

        #region private methodes

        /// <summary>
        /// Fills the provider for the current schema, then rebinds the grid along the path that
        /// matches the virtualization mode.
        /// </summary>
        private void ReLoad()
        {
            _groupingDataProvider.CreateDataModusChangeable(Schema.FunctionBlock);

            if (_avg)
            {
                // Setting ItemsSource to null first makes the grid rebind even when the same
                // collection instance is assigned.
                AdvGrid1.ItemsSource = null;
                AdvGrid1.ItemsSource = _groupingDataProvider.Items;
                return;
            }

            // With virtualization on, the grid binds to the wrapper's ItemsSource rather than to
            // Items.
            var dataProvider = new VirtualizingListDataProvider(new ListRowItemsProvider(_groupingDataProvider));
            AdvGrid1.ItemsSource = null;
            AdvGrid1.ItemsSource = dataProvider.ItemsSource;
        }
        #endregion

        #region EventHandler
        private void ExportXMLEvent(object sender, RoutedEventArgs e)
        {
            var data = _groupingDataProvider.GetExportDataModusChangeable();

            // The CSV name is the schema display name, an underscore and the localized list title.
            ViewModel.ExportImport.ExcelExport.ExportCSV(subSchema.DisplayName + "_" + Globals.GetResourceValue("ivioLstModusChangeable"), data);
        }

        private void PrintNow(object sender, RoutedEventArgs e)
        {
            var data = _groupingDataProvider.GetExportDataModusChangeable();

            // In the print preview the first two columns are Auto and fit their content, and the
            // last three are 100, 110 and 80 pixels.
            var dialog = new PrintPreview(Schema.GetPrintList(Globals.GetResourceValue("ivioLstModusChangeable"), data, new GridLength[] { new GridLength(170, GridUnitType.Auto), new GridLength(250, GridUnitType.Auto), new GridLength(100, GridUnitType.Pixel), new GridLength(110, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) },_alignment));
            dialog.ShowDialog();
        }

        private void RTF_Export(object sender, RoutedEventArgs e)
        {
            var data = _groupingDataProvider.GetExportDataModusChangeable();

            // RTF uses five fixed pixel widths totalling 635 (170+210+90+105+60).
            Schema.ExportListToRTF(Globals.GetResourceValue("ivioLstModusChangeable"), data, new GridLength[] { new GridLength(170, GridUnitType.Pixel), new GridLength(210, GridUnitType.Pixel), new GridLength(90, GridUnitType.Pixel), new GridLength(105, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel) }, _alignment);
        }

        private void PDF_Export(object sender, RoutedEventArgs e)
        {
            var data = _groupingDataProvider.GetExportDataModusChangeable();
           
            // PDF uses the same widths as the RTF export.
            Schema.ExportListToPDF(Globals.GetResourceValue("ivioLstModusChangeable"), data, new GridLength[] { new GridLength(170, GridUnitType.Pixel), new GridLength(210, GridUnitType.Pixel), new GridLength(90, GridUnitType.Pixel), new GridLength(105, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel) }, _alignment);
        }

        #endregion
    }
}
