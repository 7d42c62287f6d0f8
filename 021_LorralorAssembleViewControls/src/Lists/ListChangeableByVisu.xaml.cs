/*
 * Shows the connectors that GroupingDataProvider.CreateDataChangeableByVisu collects for a
 * schema's function block, and offers print preview, RTF, PDF and CSV export of the same list.
 * Assigning Schema hides innerGrid and rebuilds the rows, binding them directly or through a
 * virtualizing wrapper depending on the OS version checked in the constructor. Each export handler
 * asks the provider again for fresh rows as lists of strings and hands them, with three column
 * widths and _alignmentList, to the schema or to ExcelExport. The widths are 210, 250 and 130 for
 * each output, differing only in unit type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using System.Printing;
using Lorralor.Assemble.ViewModel.ExportImport;
using DevComponents.WPF.Controls;

namespace Lorralor.Assemble.View.Controls.Lists
{
    /// <summary>
    /// Interaction logic for ListChangeableByVisu.xaml
    /// </summary>
    public partial class ListChangeableByVisu : UserControl
    {
        bool _doNotVirtualizate = false;

        private GroupingDataProvider _dataProvider = new GroupingDataProvider();
        /// <summary>
        /// Three entries, one per exported column, not assigned anywhere in this class, so each
        /// holds TextAlignment.Left, the enum's default.
        /// </summary>
        private TextAlignment[] _alignmentList = new TextAlignment[3];
        public ListChangeableByVisu()
        {
            InitializeComponent();
            Globals.AddResource(this.Resources, "Assemble");
            Globals.AddResource(this.Resources, "CommonResources_Data");

            this.DataContext = _dataProvider;
            // Only the VA and VE layouts switch the grid to the Windows7 style.
            switch (Globals.Layout)
            {
                case CorporateDesign.VA:
                case CorporateDesign.VE:
                    expandAdvGrid.VisualStyle = VisualStyle.Windows7;
                    break;
                default:
                    break;
            }
            // Every layout except VL replaces the four button images with white icons; VL keeps
            // whatever images the buttons already have.
            if (Globals.Layout != CorporateDesign.VL)
            {
                buttonDropDown.Image.Source = ImageLoader.LoadImage(Project.Assemble, Globals.ImageUrl + "Ribbon/Print/printwhite32x32.png");
                buttonDropDown1.Image.Source = ImageLoader.LoadImage(Project.Assemble, Globals.ImageUrl + "Ribbon/Print/exporttortfwhite32x32.png");
                buttonDropDown2.Image.Source = ImageLoader.LoadImage(Project.Assemble, Globals.ImageUrl + "Ribbon/Print/exporttopdfwhite32x32.png");
                buttonDropDown3.Image.Source = ImageLoader.LoadImage(Project.Assemble, Globals.ImageUrl + "Ribbon/Print/exporttoexcelwhite32x32.png");
            }
            
            // Remove Column from Columnheader-Grid
            this.expandAdvGrid.ColumnDefinitions.ContextMenuOptions = ColumnHeaderContextMenuOptions.AlignLeft | ColumnHeaderContextMenuOptions.AllowToGroup | ColumnHeaderContextMenuOptions.AllowToSort;

            // Below 6.1 virtualization is off: 6.0 is off, while 6.1 and later take the else
            // branch.
            if ((Environment.OSVersion.Version.Major < 6) || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor < 1))
            {
                this.expandAdvGrid.VirtualizingMode = VirtualizingMode.Off;
                _doNotVirtualizate = true;
            }
            else
            {
                this.expandAdvGrid.VirtualizingMode = VirtualizingMode.WpfImplementation;
                _doNotVirtualizate = false;
            }


            // The attached Loaded handler has an empty body, so loading triggers no extra work.
            this.Loaded += new RoutedEventHandler(ListChangeableByVisu_Loaded);


        }

        void ListChangeableByVisu_Loaded(object sender, RoutedEventArgs e)
        {
        }


        SchemaRss schema;
        public SchemaRss Schema
        {
            // Setting this rebuilds the list at once, so a null schema fails when InitializeData
            // reads FunctionBlock.
            set
            {
                schema = value;
                innerGrid.Visibility = Visibility.Hidden;
                InitializeData();
            }
            get { return schema; }
        }

        /// <summary>
        /// Fills the provider, then clears ItemsSource before assigning the items or the
        /// virtualizing wrapper, so the grid drops its old source first.
        /// </summary>
        private void InitializeData()
        {
            _dataProvider.CreateDataChangeableByVisu(schema.FunctionBlock);

            if(_doNotVirtualizate)
            {
                this.expandAdvGrid.ItemsSource = null;
                this.expandAdvGrid.ItemsSource = _dataProvider.Items;
            }
            else
            {
                VirtualizingListDataProvider dataProvider = new VirtualizingListDataProvider(new ListRowItemsProvider(_dataProvider));
                this.expandAdvGrid.ItemsSource = null;
                this.expandAdvGrid.ItemsSource = dataProvider.ItemsSource;
            }
            
        }

        /// <summary>
        /// The CSV file name is the schema's DisplayName, an underscore, and the localized list
        /// title.
        /// </summary>
        private void buttonDropDown3_Click(object sender, RoutedEventArgs e)
        {
            List<List<string>> _exportData = _dataProvider.GetExportDataChangeableByVisu();

            ExcelExport.ExportCSV(schema.DisplayName + "_" + Globals.GetResourceValue("Supplements_Connectors"), _exportData);
        }

        /// <summary>
        /// In the preview the first two columns are Auto instead of the 210 and 250 pixel widths
        /// the RTF and PDF exports use; only the third stays at 130 pixels.
        /// </summary>
        private void buttonDropDown_Click(object sender, RoutedEventArgs e)
        {
            List<List<string>> _exportData = _dataProvider.GetExportDataChangeableByVisu();

            PrintPreview _printPreview = new PrintPreview(Schema.GetPrintList(
                Globals.GetResourceValue("Supplements_Connectors"), _exportData, new GridLength[] { new GridLength(210.0, GridUnitType.Auto), new GridLength(250.0, GridUnitType.Auto), new GridLength(130.0, GridUnitType.Pixel) }, _alignmentList));

            // Modal: the handler returns only after the preview window closes.
            _printPreview.ShowDialog();

        }

        /// <summary>
        /// Uses pixel widths 210, 250 and 130 with the same title and alignments as the PDF export.
        /// </summary>
        private void buttonDropDown1_Click(object sender, RoutedEventArgs e)
        {
            List<List<string>> _exportData = _dataProvider.GetExportDataChangeableByVisu();

            schema.ExportListToRTF(Globals.GetResourceValue("Supplements_Connectors"), _exportData, new GridLength[] { new GridLength(210.0, GridUnitType.Pixel), new GridLength(250.0, GridUnitType.Pixel), new GridLength(130.0, GridUnitType.Pixel) }, _alignmentList);
        }

        /// <summary>
        /// Identical to the RTF export except that the schema writes PDF.
        /// </summary>
        private void buttonDropDown2_Click(object sender, RoutedEventArgs e)
        {
            List<List<string>> _exportData = _dataProvider.GetExportDataChangeableByVisu();

            schema.ExportListToPDF(Globals.GetResourceValue("Supplements_Connectors"), _exportData, new GridLength[] { new GridLength(210.0, GridUnitType.Pixel), new GridLength(250.0, GridUnitType.Pixel), new GridLength(130.0, GridUnitType.Pixel) }, _alignmentList);
        }


    }
}
