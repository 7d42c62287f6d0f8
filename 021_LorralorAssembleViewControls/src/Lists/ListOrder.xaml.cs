/*
 * A WPF user control shows the order list of a schema in a two-column grid and exports it as CSV,
 * print preview, RTF, PDF, or through a separate control export that receives the grid rows.
 * Assigning Schema hides MainGrid and calls ReLoad. ReLoad builds the rows from the whole schema
 * in the shared GroupingDataProvider and binds them directly or through a virtualizing wrapper, as
 * chosen in the constructor by OS version. All export handlers read from that provider, so Schema
 * must be set before they run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using AdvGridData;
using Lorralor.Assemble.View.Exceptions;
using Lorralor.Assemble.View.Managers;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Exceptions;
using Lorralor.Assemble.ViewModel.ExportImport;
using Lorralor.DataModel.Points;
using Application = System.Windows.Application;

namespace Lorralor.Assemble.View.Controls.Lists
{
    public partial class ListOrder : UserControl
    {
        #region Private Member Fields

        /// <summary>
        /// DataContext and row store; ReLoad refills it, and the exports read its export data or
        /// its Items.
        /// </summary>
        ViewModel.Common.GroupingDataProvider _groupingDataProvider = new ViewModel.Common.GroupingDataProvider();
        /// <summary>
        /// True when virtualization is off, so ReLoad binds Items directly.
        /// </summary>
        bool _avg;
        /// <summary>
        /// Two output columns: the first is centered and the second left-aligned, matching the two
        /// widths passed by each export.
        /// </summary>
        private System.Windows.TextAlignment[] _alignment = new System.Windows.TextAlignment[]{TextAlignment.Center,TextAlignment.Left};
        private Lorralor.Assemble.ViewModel.Connect.SchemaRss subSchema;
        #endregion // Private Member Fields

        #region Construktors

        public ListOrder()
        {
            InitializeComponent();
            Globals.AddResource(Resources, "DisplayNameResource");
            Globals.AddResource(Resources, "DisplayNameResourceExtension");
            DataContext = _groupingDataProvider;

            // The control export button starts collapsed and takes no layout space, yet its image
            // and header are still set below.
            BtnExportControl.Visibility = Visibility.Collapsed;

            // RALRETIX and CALVAVIO switch to the Medium grid style.
            switch (Globals.Layout)
            {
                case CorporateDesign.RALRETIX:
                case CorporateDesign.CALVAVIO:
                    AdvGrid1.VisualStyle = DevComponents.WPF.Controls.VisualStyle.Medium;
                    break;
            }

            // The image swap applies only to layouts other than LORRALOR. The header text of the
            // vendor button is set for every layout, as the resource value plus
            // Globals.ResourceExtension.
            if (Globals.Layout != CorporateDesign.LORRALOR)
            {
                ((Image)BtnPrintNow.Image).Source = ImageLoader.LoadImage(Project.VA, Globals.ImageUrl + "pa_print_now.png");
                ((Image)BtnRTFContext.Image).Source = ImageLoader.LoadImage(Project.VA, Globals.ImageUrl + "pa_export_rtf.png");
                ((Image)BtnPDF.Image).Source = ImageLoader.LoadImage(Project.VA, Globals.ImageUrl + "pa_export_pdf.png");
                ((Image)BtnExport.Image).Source = ImageLoader.LoadImage(Project.VA, Globals.ImageUrl + "pa_excel-loader-file.png");

                ((Image)BtnExportControl.Image).Source = ImageLoader.LoadImage(Project.VA, Globals.ImageUrl + "comdetup-ec-control-icon-20x20-300-ppi.png");
            }
            ((HeaderedItemsControl)BtnExportControl).Header = Globals.GetResourceValue("caControlWagoDesigner") + Globals.ResourceExtension;
            // The column header menu offers show/hide columns, grouping and both sort directions.
            AdvGrid1.ColumnDefinitions.ContextMenuOptions =
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.EnableShowHideColumnsOption |
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.EnableShowGroupsOption |
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.ShowSortAscendingOption |
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.ShowSortDescendingOption;

            // 6.1 and later, e.g. 10.0, use recycling virtualization with _avg false; 6.0 and
            // earlier disable it and set _avg true.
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
            Loaded += Load;
        }

        /// <summary>
        /// Load Method 
        /// </summary>
        #region private void Load(object sender, RoutedEventArgs e)
        void Load(object sender, RoutedEventArgs e)
        {
            
        }
        #endregion // Load

        #endregion // Construktors

        #region Internal Properties

        /// <summary>
        /// Every assignment rebuilds the list. Unlike the other lists, the whole schema is passed
        /// to the provider, not only its FunctionBlock.
        /// </summary>
        public Lorralor.Assemble.ViewModel.Connect.SchemaRss Schema
        {
            get { return subSchema; }
            set
            {
                subSchema = value;
                // Hidden keeps the grid's space in the layout.
                MainGrid.Visibility = Visibility.Hidden;
                ReLoad();
            }
        }

        #endregion // Internal Properties

        #region Private Methodes

        /// <summary>
        /// Fills the provider from the schema, then rebinds the grid in the mode picked in the
        /// constructor.
        /// </summary>
        private void ReLoad()
        {
            _groupingDataProvider.CreateDataOrderList(Schema);

            if (_avg)
            {
                // Clearing ItemsSource first forces a rebind even if the same collection instance
                // comes back.
                AdvGrid1.ItemsSource = null;
                AdvGrid1.ItemsSource = _groupingDataProvider.Items;
                return;
            }

            // With virtualization on, the grid binds to the wrapper's ItemsSource instead of to
            // Items.
            var dataProvider = new VirtualizingListDataProvider(new ListRowItemsProvider(_groupingDataProvider));
            AdvGrid1.ItemsSource = null;
            AdvGrid1.ItemsSource = dataProvider.ItemsSource;
        }

        #endregion // Private Methodes

        #region EventHandler
        private void ExportXMLEvent(object sender, RoutedEventArgs e)
        {
            var data = _groupingDataProvider.GetExportDataOrderList();

            // The CSV file name is the schema display name, an underscore and the localized order
            // list title.
            ViewModel.ExportImport.ExcelExport.ExportCSV(subSchema.DisplayName + "_" + Globals.GetResourceValue("ivioLstOD"), data);
        }

        private void ExportWAGOControlsEvent(object sender, RoutedEventArgs e)
        {
            // ToList hands over a new list holding the provider's current rows, not the live
            // collection.
            Schema.ExportListToWagoSmartDesigner(_groupingDataProvider.Items.ToList());
        }

        private void PrintNow(object sender, RoutedEventArgs e)
        {
            var data = _groupingDataProvider.GetExportDataOrderList();
            
            // The printed list has two columns of 80 and 660 pixels, 740 in total. ShowDialog
            // blocks until the preview closes.
            var dialog = new PrintPreview(Schema.GetPrintList(Globals.GetResourceValue("ivioLstOD"), data, new[] { new GridLength(80, GridUnitType.Pixel), new GridLength(660, GridUnitType.Pixel) }, _alignment));
            dialog.ShowDialog();
        }

        private void RTF_Export(object sender, RoutedEventArgs e)
        {
            var data = _groupingDataProvider.GetExportDataOrderList();

            // RTF narrows the second column to 550 pixels, 630 in total.
            Schema.ExportListToRTF(Globals.GetResourceValue("ivioLstOD"), data, new[] { new GridLength(80, GridUnitType.Pixel), new GridLength(550, GridUnitType.Pixel) }, _alignment);
        }

        private void PDF_Export(object sender, RoutedEventArgs e)
        {
            var data = _groupingDataProvider.GetExportDataOrderList();

            // PDF uses 80 and 580 pixels, 660 in total.
            Schema.ExportListToPDF(Globals.GetResourceValue("ivioLstOD"), data, new[] { new GridLength(80, GridUnitType.Pixel), new GridLength(580, GridUnitType.Pixel) }, _alignment);
        }

        #endregion // EventHandler
    }
}
