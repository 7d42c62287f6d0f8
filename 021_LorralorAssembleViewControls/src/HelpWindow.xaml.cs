/*
 * Shows the help PDF in a window and opens it at a requested page. The constructor loads the file
 * and defers navigation to the viewer's Loaded event. Load and navigation errors are logged, not
 * rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Syncfusion.Windows.PdfViewer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// HelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HelpWindow : AdvWindow
    {
        private int _page;
        public HelpWindow(int page)
        {
            _page = page;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The icon is copied from the application's main window, so a main window must exist
            // when this runs.
            Icon = Application.Current.MainWindow.Icon;
            InitializeComponent();
            this.DataContext = this;
            try
            {
                var f = Globals.GetHelpFileName();
                pdfViewerControl1.ZoomMode = ZoomMode.FitPage;
                // The handler is attached before Load, so the page jump runs once the viewer is
                // loaded.
                pdfViewerControl1.Loaded += goto_Page;
                pdfViewerControl1.Load(f);
            }
            catch (System.Exception e)
            {
                Log.Error("Help file could not be loaded.", e);
            }
        }

        private void goto_Page(object sender, RoutedEventArgs e)
        {
            try
            {
                var p = _page;
                // For DRAVEVIO the page is shifted down. For page 110: -3, then -4 gives -7, so p
                // is 103. Above 124 the shift becomes -5 rather than adding to it, so page 130
                // becomes 125.
                switch (Globals.Layout)
                {
                    case CorporateDesign.DRAVEVIO:
                        int sub = 0;
                        if (_page > 43) sub = -3;
                        if (_page > 100) sub -= 4;
                        if (_page > 112) sub -= 1;
                        if (_page > 124) sub = -5;
                        p += sub;
                        break;
                    case CorporateDesign.VALREVIA:
                        break;
                    case CorporateDesign.Zallavo:
                        break;
                }
                // Page 0 is passed through unchanged. Any other page is pushed past 8 index pages,
                // so 103 becomes 111.
                if(p!=0)
                    p += 8; //amount of pages of the index
                pdfViewerControl1.GoToPageAtIndex(p);
            }
            catch (System.Exception ex)
            {
                Log.Error("Help page could not be opened.", ex);
            }
        }

        private void BaggageCarousel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
