/*
 * A WPF user control shows the hardware assignment of a schema in a grid and offers CSV export, a
 * print preview, and RTF and PDF export of the same rows. Setting Schema stores it, hides MainGrid
 * and calls ReLoad. ReLoad has the shared GroupingDataProvider build rows from the schema's
 * FunctionBlock, then binds the grid in one of two ways, chosen in the constructor from the OS
 * version. Every export handler reads its data back from that provider, so it outputs whatever the
 * last ReLoad built. Schema must therefore be set before any export or print button is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using AdvGridData;
using Lorralor.Assemble.View.Debugging;
using Lorralor.Assemble.View.Exceptions;
using Lorralor.Assemble.View.Windows;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.ControllerConfiguration.Common;
using Lorralor.Assemble.ViewModel.Exceptions;
using Lorralor.Assemble.ViewModel.Windows;
using Lorralor.DataModel.Points;
using Application = System.Windows.Application;

namespace Lorralor.Assemble.View.Controls.Lists
{
    public partial class ListHardwareAssignment : UserControl
    {
        #region Private Member Fields

        /// <summary>
        /// Holds the rows for the grid and is also the DataContext; ReLoad refills it, and the
        /// export handlers read from it.
        /// </summary>
        ViewModel.Common.GroupingDataProvider _groupingDataProvider = new ViewModel.Common.GroupingDataProvider();
        /// <summary>
        /// True when grid virtualization is off; ReLoad then binds the provider's Items directly
        /// instead of going through the virtualizing wrapper.
        /// </summary>
        bool _avg;
        /// <summary>
        /// One alignment per output column, with the third column centered; the five entries pair
        /// with the five widths passed in PrintNow, RTF_Export and PDF_Export.
        /// </summary>
        private System.Windows.TextAlignment[] _alignment = new System.Windows.TextAlignment[]{TextAlignment.Left,TextAlignment.Left,TextAlignment.Center,TextAlignment.Left,TextAlignment.Left};
        /// <summary>
        /// Backing field of Schema; ExportXMLEvent reads it directly for the file name.
        /// </summary>
        private Lorralor.Assemble.ViewModel.Connect.SchemaRss subSchema;

        #endregion // Private Member Fields

        #region Public Constructors

        public ListHardwareAssignment()
        {
            InitializeComponent();
            Globals.AddResource(Resources, "DisplayNameResource");
            Globals.AddResource(Resources, "DisplayNameResourceExtension");

            // Markup bindings resolve against the provider, not against the control itself.
            DataContext = _groupingDataProvider;

            // Only RALRETIX and CALVAVIO switch the grid to the Medium visual style; every other
            // layout keeps the style from the markup.
            switch (Globals.Layout)
            {
                case CorporateDesign.RALRETIX:
                case CorporateDesign.CALVAVIO:
                    AdvGrid1.VisualStyle = DevComponents.WPF.Controls.VisualStyle.Medium;
                    break;
            }

            // The button images are set here only for layouts other than LORRALOR; under LORRALOR
            // the images declared in the markup stay in use.
            if (Globals.Layout != CorporateDesign.LORRALOR)
            {
                ((Image)BtnPrintNow.Image).Source = ImageLoader.LoadImage(Project.VA, Globals.ImageUrl + "pa_print_now.png");
                ((Image)BtnRTFContext.Image).Source = ImageLoader.LoadImage(Project.VA, Globals.ImageUrl + "pa_export_rtf.png");
                ((Image)BtnPDF.Image).Source = ImageLoader.LoadImage(Project.VA, Globals.ImageUrl + "pa_export_pdf.png");
                ((Image)BtnExport.Image).Source = ImageLoader.LoadImage(Project.VA, Globals.ImageUrl + "pa_excel-loader-file.png");
            }

            // The column header menu offers show/hide columns, grouping and both sort directions.
            AdvGrid1.ColumnDefinitions.ContextMenuOptions =
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.EnableShowHideColumnsOption |
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.EnableShowGroupsOption |
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.ShowSortAscendingOption |
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.ShowSortDescendingOption;
            // Versions 6.1 and up (e.g. 6.1 or 10.0) use recycling virtualization with _avg false;
            // 6.0 (major 6, minor 0) and anything below 6 turn virtualization off and set _avg
            // true.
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

        #endregion // Public Constructors

        /// <summary>
        /// Load Method 
        /// </summary>
        #region private void Load(object sender, RoutedEventArgs e)
        void Load(object sender, RoutedEventArgs e)
        {
            
        }
        #endregion // Load

        #region Internal Properties

        /// <summary>
        /// Every assignment, even of the same object, rebuilds the rows. The value must not be
        /// null, because ReLoad reads its FunctionBlock.
        /// </summary>
        public Lorralor.Assemble.ViewModel.Connect.SchemaRss Schema
        {
            get { return subSchema; }
            set
            {
                subSchema = value;
                // Hidden keeps the grid's layout space reserved, unlike Collapsed.
                MainGrid.Visibility = Visibility.Hidden;
                ReLoad();
            }
        }

        #endregion // Internal Properties

        #region Private Methodes

        /// <summary>
        /// Rebuilds the provider's rows for the current schema and rebinds the grid, using the
        /// binding path that matches the virtualization mode picked in the constructor.
        /// </summary>
        private void ReLoad()
        {
            _groupingDataProvider.CreateDataHardwareAssignment(Schema.FunctionBlock);

            if (_avg)
            {
                // Clearing ItemsSource first makes the grid drop its old binding; assigning the
                // same collection instance again would not count as a change.
                AdvGrid1.ItemsSource = null;
                AdvGrid1.ItemsSource = _groupingDataProvider.Items;
                return;
            }

            // With virtualization on, the provider is wrapped twice, and the grid binds to the
            // wrapper's ItemsSource instead of to Items.
            var dataProvider = new VirtualizingListDataProvider(new ListRowItemsProvider(_groupingDataProvider));
            AdvGrid1.ItemsSource = null;
            AdvGrid1.ItemsSource = dataProvider.ItemsSource;
        }

        #endregion // Private Methodes

        #region EventHandler

        #region private void ExportXMLEvent(object sender, RoutedEventArgs e)
        private void ExportXMLEvent(object sender, RoutedEventArgs e)
        {
            var data = _groupingDataProvider.GetExportDataHardwareAssignment();

            // The file name is the schema's display name, an underscore and the localized list
            // title.
            ViewModel.ExportImport.ExcelExport.ExportCSV(subSchema.DisplayName + "_" + Globals.GetResourceValue("ivioLstHardwAssign"),data);
        }
        #endregion

        #region private void PrintNow(object sender, RoutedEventArgs e)
        private void PrintNow(object sender, RoutedEventArgs e)
        {
            var data = _groupingDataProvider.GetExportDataHardwareAssignment();

            // The first three print columns are fixed at 120, 180 and 45 pixels, and the last two
            // are Auto and size to their content. ShowDialog blocks until the preview closes.
            var dialog = new PrintPreview(Schema.GetPrintList(Globals.GetResourceValue("ivioLstHardwAssign"),data, new GridLength[] { new GridLength(120, GridUnitType.Pixel), new GridLength(180, GridUnitType.Pixel), new GridLength(45, GridUnitType.Pixel), new GridLength(210, GridUnitType.Auto), new GridLength(250, GridUnitType.Auto) }, _alignment));
            dialog.ShowDialog();
        }
        #endregion

        private void RTF_Export(object sender, RoutedEventArgs e)
        {
            var data = _groupingDataProvider.GetExportDataHardwareAssignment();
            
            // RTF uses five fixed pixel widths totalling 725 (160+260+35+120+150).
            Schema.ExportListToRTF(Globals.GetResourceValue("ivioLstHardwAssign"),data, new GridLength[] { new GridLength(160, GridUnitType.Pixel), new GridLength(260, GridUnitType.Pixel), new GridLength(35, GridUnitType.Pixel), new GridLength(120, GridUnitType.Pixel), new GridLength(150, GridUnitType.Pixel) }, _alignment);
        }

        private void PDF_Export(object sender, RoutedEventArgs e)
        {
            var data = _groupingDataProvider.GetExportDataHardwareAssignment();
            
            // PDF uses the same five widths as the RTF export.
            Schema.ExportListToPDF(Globals.GetResourceValue("ivioLstHardwAssign"), data, new GridLength[] { new GridLength(160, GridUnitType.Pixel), new GridLength(260, GridUnitType.Pixel), new GridLength(35, GridUnitType.Pixel), new GridLength(120, GridUnitType.Pixel), new GridLength(150, GridUnitType.Pixel) }, _alignment);
        }

        #endregion // EventHandler
    }
}
