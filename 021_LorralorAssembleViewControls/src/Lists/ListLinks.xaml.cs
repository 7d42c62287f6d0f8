/*
 * A WPF user control holds a dictionary of string-to-integer entries for a grid. Setting Items
 * stores it, hides MainGrid and calls ReLoad. DataContext is the control itself, so markup
 * bindings resolve against its own properties such as Items.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AdvGridData;
using Lorralor.Assemble.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.ExportImport;
using Application = System.Windows.Application;

namespace Lorralor.Assemble.View.Controls.Lists
{
    public partial class ListLinks : UserControl
    {
        #region Private Member Fields

        /// <summary>
        /// Backing field of Items.
        /// </summary>
        Dictionary<String, Int32> _items;
        ViewModel.Common.GroupingDataProvider _groupingDataProvider = new ViewModel.Common.GroupingDataProvider();

        #endregion // Private Member Fields

        #region Public Constructors

        public ListLinks()
        {
            InitializeComponent();
            Globals.AddResource(Resources, "DisplayNameResource");
            Globals.AddResource(Resources, "DisplayNameResourceExtension");
            // Bindings target the control, so the markup can bind to Items.
            DataContext = this;
            // RALRETIX and CALVAVIO get the Medium grid style; other layouts keep the markup
            // default.
            switch (Globals.Layout)
            {
                case CorporateDesign.RALRETIX:
                case CorporateDesign.CALVAVIO:
                    AdvGrid1.VisualStyle = DevComponents.WPF.Controls.VisualStyle.Medium;
                    break;
            }
            // The column header menu allows show/hide columns, grouping and both sort orders.
            AdvGrid1.ColumnDefinitions.ContextMenuOptions =
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.EnableShowHideColumnsOption |
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.EnableShowGroupsOption |
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.ShowSortAscendingOption |
                DevComponents.WPF.Controls.ColumnHeaderContextMenuOptions.ShowSortDescendingOption;


        }

        #endregion // Public Constructors

        #region Internal Properties

        /// <summary>
        /// Every assignment hides MainGrid and calls ReLoad, whether or not the dictionary changed.
        /// </summary>
        public Dictionary<String, Int32> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                MainGrid.Visibility = Visibility.Hidden;
                ReLoad();
            }
        }

        #endregion // Internal Properties

        #region Private Methodes


        private void ReLoad()
        {
        }


        #endregion // Private Methodes

    }
}
