/*
 * Builds the pieces of WPF flow-document reports (styled paragraphs, bordered or borderless
 * tables, rows and cells) and converts the open project from one serialization version to another.
 * UpdateSchema checks a data-point limit, records the old version, assigns the new one and then
 * takes one of two paths. UpdateFrom20 only adds features. UpdateFromVer21_5 can first add
 * features through the same chain and then strip what the target lacks. The two-argument
 * UpdateFromNN methods chain downward so FunctionBlock's AddNNFeatures calls run oldest first,
 * while the one-argument ones remove modules and interfaces by type, from the newest step to the
 * oldest. The report helpers share Globals.LayoutColor and 14-point body text, and callers fill
 * the tables through their single row group.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using Lorralor.Assemble.Model.Communication.Bacnet;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Core;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Connect

{
    public partial class SchemaRss : SchemaMfc
    {
        #region Helper funcs

        //Reports
        private Block CreateParagraph(string content)
        {
            // Section heading: bold, 21-point text in the shared layout colour, returned as a
            // Block so it can go straight into a block collection.
            Paragraph paragraph = new Paragraph
            {
                Foreground = new SolidColorBrush(Globals.LayoutColor),
                FontWeight = FontWeights.Bold,
                FontSize = 21
            };
            // Null and empty content both become an empty string, so Inlines.Add never receives
            // null and an empty heading paragraph is still produced.
            if (string.IsNullOrEmpty(content))
            {
                content = string.Empty;
            }
            paragraph.Inlines.Add(content);
            return paragraph;
        }

        /// <summary>
        /// Plain 14-point body text with no colour or weight of its own, so those come from the
        /// enclosing document.
        /// </summary>
        private Paragraph CreateTextParagraph(string content)
        {
            Paragraph paragraph = new Paragraph
            {
                FontSize = 14
            };
            // Same null guard as the heading: a null text still yields an empty paragraph.
            if (string.IsNullOrEmpty(content))
            {
                content = string.Empty;
            }
            paragraph.Inlines.Add(content);

            return paragraph;
        }

        /// <summary>
        /// Two-column label/value row; both texts are normalised to empty, so a null value still
        /// produces two cells and the row keeps its column count.
        /// </summary>
        private TableRow CreateTableRow(string text, string value, bool bold)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = string.Empty;
            }
            if (string.IsNullOrEmpty(text))
            {
                text = string.Empty;
            }

            TableRow row = new TableRow();
            TableCell cell1 = new TableCell();
            Paragraph para1 = new Paragraph();

            TableCell cell2 = new TableCell();
            Paragraph para2 = new Paragraph();

            para1.FontSize = 14;
            // Bold applies only to the label cell; the value cell is always normal weight.
            if (bold)
            {
                para1.FontWeight = FontWeights.Bold;
            }

            para2.FontSize = 14;
            para1.Inlines.Add(text);
            para2.Inlines.Add(value);
            cell1.Blocks.Add(para1);
            cell2.Blocks.Add(para2);
            row.Cells.Add(cell1);
            row.Cells.Add(cell2);

            return row;
        }
        /// <summary>
        /// Defaults to a bold label, so ("Name", "A1") gives a bold "Name" cell beside a plain "A1"
        /// cell.
        /// </summary>
        private TableRow CreateTableRow(string text, string value)
        {
            return CreateTableRow(text, value, true);
        }

        /// <summary>
        /// Four-column row, all cells 14 points and normal weight; the four null checks are
        /// independent of each other.
        /// </summary>
        private TableRow CreateTableRow(string txt1, string txt2, string txt3, string txt4)
        {
            if (string.IsNullOrEmpty(txt2))
            {
                txt2 = string.Empty;
            }
            if (string.IsNullOrEmpty(txt1))
            {
                txt1 = string.Empty;
            }
            if (string.IsNullOrEmpty(txt4))
            {
                txt4 = string.Empty;
            }
            if (string.IsNullOrEmpty(txt3))
            {
                txt3 = string.Empty;
            }

            TableRow row = new TableRow();
            TableCell cell1 = new TableCell();
            Paragraph para1 = new Paragraph();

            TableCell cell2 = new TableCell();
            Paragraph para2 = new Paragraph();

            TableCell cell3 = new TableCell();
            Paragraph para3 = new Paragraph();

            TableCell cell4 = new TableCell();
            Paragraph para4 = new Paragraph();

            para1.FontSize = 14;
            para2.FontSize = 14;
            para3.FontSize = 14;
            para4.FontSize = 14;

            para1.Inlines.Add(txt1);
            para2.Inlines.Add(txt2);
            para3.Inlines.Add(txt3);
            para4.Inlines.Add(txt4);
            cell1.Blocks.Add(para1);
            cell2.Blocks.Add(para2);
            cell3.Blocks.Add(para3);
            cell4.Blocks.Add(para4);
            row.Cells.Add(cell1);
            row.Cells.Add(cell2);
            row.Cells.Add(cell3);
            row.Cells.Add(cell4);

            return row;
        }

        /// <summary>
        /// Header-style row with a light gray background and bold cells, one cell per array
        /// element, so the caller must supply as many texts as the table has columns; an empty
        /// array yields a row without cells.
        /// </summary>
        private TableRow CreateTableRow(string[] txt)
        {
            TableRow row = new TableRow();
            row.Background = new SolidColorBrush(Colors.LightGray);
            foreach (string t in txt)
            {
                TableCell cell = CreateTableCell(t);
                // The weight set on the cell is inherited by its paragraph, which sets only its
                // font size.
                cell.FontWeight = FontWeights.Bold;
                row.Cells.Add(cell);
            }

            return row;
        }
        /// <summary>
        /// Paler band than the header row, RGB 230 on every channel, with 3-unit cell padding and
        /// normal weight.
        /// </summary>
        private TableRow CreateTableRowLightGray(string[] txt)
        {
            TableRow row = new TableRow();
            row.Background = new SolidColorBrush(Color.FromRgb(230, 230, 230));
            foreach (string t in txt)
            {
                TableCell cell = CreateTableCell(t);
                cell.Padding = new Thickness(3);
                row.Cells.Add(cell);
            }

            return row;
        }

        /// <summary>
        /// No background of its own, so the table's or document's background shows through.
        /// </summary>
        private TableRow CreateTableRowPlain(string[] txt)
        {
            TableRow row = new TableRow();

            foreach (string t in txt)
            {
                TableCell cell = CreateTableCell(t);
                row.Cells.Add(cell);
            }

            return row;
        }

        /// <summary>
        /// Shared cell builder for the row helpers above: one 14-point paragraph, with null turned
        /// into an empty string.
        /// </summary>
        private TableCell CreateTableCell(string value)
        {
            TableCell cell = new TableCell();
            Paragraph para = new Paragraph();
            para.FontSize = 14;
            if (string.IsNullOrEmpty(value))
            {
                value = string.Empty;
            }
            para.Inlines.Add(value);
            cell.Blocks.Add(para);

            return cell;
        }


        /// <summary>
        /// Page title at 24 points: the "page_header_template" resource is formatted with content
        /// as argument 0 and DisplayName as argument 1, so a template that refers to an argument
        /// beyond 1 makes string.Format throw FormatException.
        /// </summary>
        Block CreateParagraphPageHeader(string content)
        {
            return new Paragraph
            {
                Foreground = new SolidColorBrush(Globals.LayoutColor),
                FontSize = 24,
                Inlines = { string.Format(Globals.GetResourceValue("page_header_template"), content, DisplayName) }
            };
        }

        /// <summary>
        /// Uses DateTime.Now at the moment the block is built, written in the current culture's
        /// long date format.
        /// </summary>
        Block CreateParagraphDate()
        {
            return new Paragraph
            {
                Foreground = new SolidColorBrush(Globals.LayoutColor),
                FontSize = 18,
                Inlines = { DateTime.Now.ToLongDateString() }
            };
        }

        /// <summary>
        /// Column page title: the template gets content, DisplayName, the column label resource and
        /// index as arguments 0 to 3, and the template alone decides which of them appear and
        /// where.
        /// </summary>
        Block CreateParagraphPageHeader(string content, int index)
        {
            Paragraph paragraph = new Paragraph
            {
                Foreground = new SolidColorBrush(Globals.LayoutColor),
                FontSize = 24
            };
            paragraph.Inlines.Add(string.Format(Globals.GetResourceValue("bacnet_server_page_title_col"),
                content, DisplayName, Globals.GetResourceValue("bacnet_server_page_column_colon_title"), index));
            return paragraph;
        }

        /// <summary>
        /// Bordered table with colSpan empty columns and exactly one empty TableRowGroup, into
        /// which callers add rows through RowGroups[0]; a colSpan of zero or less gives no columns.
        /// </summary>
        static Table CreateFlowDocumentTable(int colSpan)
        {
            Table table = new Table();
            table.BorderThickness = new Thickness(1);
            table.BorderBrush = Brushes.LightGray;

            TableRowGroup rowGroup = new TableRowGroup();
            table.RowGroups.Add(rowGroup);

            for (int i = 0; i < colSpan; i++)
            {
                TableColumn col = new TableColumn();
                table.Columns.Add(col);
            }

            return table;
        }

        /// <summary>
        /// Same layout as CreateFlowDocumentTable, but with a zero-width transparent border.
        /// </summary>
        private static Table CreateFlowDocumentTableNoBorder(int colSpan)
        {
            Table table = new Table();
            table.BorderThickness = new Thickness(0);
            table.BorderBrush = Brushes.Transparent;

            TableRowGroup rowGroup = new TableRowGroup();
            table.RowGroups.Add(rowGroup);

            for (int i = 0; i < colSpan; i++)
            {
                TableColumn col = new TableColumn();
                table.Columns.Add(col);
            }

            return table;
        }


        /// <summary>
        /// Passes header as false, which selects the layout-colour variant below.
        /// </summary>
        private TableRow CreateTableRow(string[] text, TextAlignment[] ta)
        {
            return CreateTableRow(text, ta, false);
        }
        /// <summary>
        /// The flag only picks the colours: true gives a near-white 244 band with dark gray 99
        /// text, false gives the layout colour with white text. ta is indexed alongside txt, so it
        /// needs at least txt.Length entries or an IndexOutOfRangeException follows; any extra
        /// entries are ignored.
        /// </summary>
        private TableRow CreateTableRow(string[] txt, TextAlignment[] ta, bool header)
        {
            TableRow row = new TableRow();
            if (header)
            {
                row.Background = new SolidColorBrush(Color.FromRgb(244, 244, 244));
                row.Foreground = new SolidColorBrush(Color.FromRgb(99, 99, 99));
            }
            else
            {
                row.Background = new SolidColorBrush(Globals.LayoutColor);
                row.Foreground = new SolidColorBrush(Colors.White);
            }
            for (int i = 0; i < txt.Length; i++)
            {
                // The row's foreground brush is handed to the cell's paragraph so the text colour
                // matches the chosen background.
                TableCell cell = CreateTableCell(txt[i], row.Foreground);
                cell.Padding = new Thickness(6);
                cell.FontWeight = FontWeights.Bold;
                // The cell builder sets no font size, so this 14-point value reaches the paragraph
                // by inheritance.
                cell.FontSize = 14;
                cell.TextAlignment = ta[i];
                row.Cells.Add(cell);
            }
            return row;
        }
        /// <summary>
        /// Tints the row with the layout colour at alpha 66 of 255, about 26 percent opacity, so
        /// the hue looks paler than in the full-colour row; cells are 12 points with 3-unit
        /// padding.
        /// </summary>
        private TableRow CreateTableRowTransparent(string[] txt)
        {
            TableRow row = new TableRow();

            row.Background =
                new SolidColorBrush(Color.FromArgb(66, Globals.LayoutColor.R, Globals.LayoutColor.G,
                    Globals.LayoutColor.B));
            foreach (string t in txt)
            {
                TableCell cell = CreateTableCellSystemFont(t);

                cell.Padding = new Thickness(3);
                cell.FontSize = 12;
                row.Cells.Add(cell);
            }

            return row;
        }

        /// <summary>
        /// Dense data row at 11 points with per-column alignment and no background; ta again needs
        /// at least as many entries as txt.
        /// </summary>
        private TableRow CreateTableRowSystemFont(string[] txt, TextAlignment[] ta)
        {
            TableRow row = new TableRow();
            for (int i = 0; i < txt.Length; i++)
            {

                TableCell cell = CreateTableCellSystemFont(txt[i]);


                cell.TextAlignment = ta[i];
                cell.FontSize = 11;
                row.Cells.Add(cell);
            }

            return row;
        }

        /// <summary>
        /// The paragraph gets an explicit foreground brush but no font size or weight; the caller
        /// sets those on the cell.
        /// </summary>
        private TableCell CreateTableCell(string value, Brush foreground)
        {
            TableCell cell = new TableCell();
            Paragraph para = new Paragraph();
            para.Foreground = foreground;
            if (string.IsNullOrEmpty(value))
            {
                value = string.Empty;
            }

            para.Inlines.Add(value);
            cell.Blocks.Add(para);
            return cell;
        }

        /// <summary>
        /// Sets no font or colour at all, so size, weight and colour come from the cell, row or
        /// document that holds it.
        /// </summary>
        private TableCell CreateTableCellSystemFont(string value)
        {
            TableCell cell = new TableCell();
            Paragraph para = new Paragraph();
            if (string.IsNullOrEmpty(value))
            {
                value = string.Empty;
            }
            para.Inlines.Add(value);
            cell.Blocks.Add(para);
            return cell;
        }


        #endregion


        /// <summary>
        /// The steps run in a fixed order: limit check, capture of the old version, assignment of
        /// the new one, conversion, compatibility settings, BACnet rebuild where needed, then the
        /// change notification.
        /// </summary>
        public void UpdateSchema(byte newVersion)
        {
            // When Globals.IsActivated(true) is false, a project with more than 32 data points is
            // refused with a message and left unchanged; with exactly 32 the change goes ahead.
            if (!Globals.IsActivated(true) && Globals.CurrentSchema.GetDataPoints() > 32)
            {
                ShowVersionChangeRefused();
                return;
            }
            // Captured before CurrentVersion is assigned. Every conversion step receives this old
            // value, while their switches read SerializeVersion after the assignment.
            SerializeVersion currentVersion = SerializeVersion;
            RefreshVersions();
            CurrentVersion = newVersion;
            // The byte value alone picks the path: 35 goes to the removal path UpdateFromVer21_5,
            // while 36 or more goes to UpdateFrom20, which only adds.
            if (CurrentVersion < 36)
            {
                UpdateFromVer21_5(currentVersion);
            }
            else
            {
                UpdateFrom20(currentVersion);
            }
            // Applied once the conversion has run, with the SerializeVersion in effect after
            // CurrentVersion was set.
            SetSerializeCompatiblity(SerializeVersion);
            try
            {
                // BACnet ids are reset and the object list rebuilt only on an upward crossing of
                // VERSION_40, for example VERSION_33 to VERSION_41. Staying below it, staying at
                // or above it, or moving down leaves them untouched. The int casts compare the
                // enum's underlying values.
                if ((int)currentVersion < (int)SerializeVersion.VERSION_40)
                {
                    if ((int)SerializeVersion >= (int)SerializeVersion.VERSION_40)
                    {
                        BacnetServer.ResetIds();
                        BacnetServer.CreateObjectList(FunctionBlock, null);
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure here is logged with the whole exception under the "BacnetObject" label
                // and does not stop the notification below.
                Log.Error("BacnetObject", exception);
            }
            // Raised after every change that passes the limit check, even when a conversion step
            // or the BACnet rebuild logged an error.
            Globals.OnSchemaVersionChanged();
        }

        /// <summary>
        /// In its own method, so the version change also runs where WPF is missing.
        /// </summary>
        private static void ShowVersionChangeRefused()
        {
            // Modal box owned by the main window, with an OK button and a stop icon; both texts
            // come from resources.
            MessageBox.Show(Application.Current.MainWindow,
                Globals.GetResourceValue("versionchange_max_heapsize_exceeded"),
                Globals.GetResourceValue("central_unit"), MessageBoxButton.OK,
                MessageBoxImage.Hand);
        }

        /// <summary>
        /// Removal path. For each target, the one-argument UpdateFromNN(version) call, or above
        /// UpdateFrom33 the RemoveNNFeatures step of SchemaRss.7 it stands for, strips what the
        /// target format lacks. Where a two-argument call comes first, it also adds the
        /// features up to that target. An exception ends the remaining steps and is only logged, so
        /// the project can be left partly converted.
        /// </summary>
        void UpdateFromVer21_5(SerializeVersion version)
        {
            try
            {
                // The switch reads the target version, while version, the value from before the
                // change, is passed to every step; a target not listed runs nothing. For
                // VERSION_31, the two-argument call runs Add33, Add40 and Add41Features in that
                // order, and then Remove36Features strips the rest.
                switch (SerializeVersion)
                {
                    case SerializeVersion.VERSION_20:
                        // The oldest target gets only the removal chain: UpdateFrom31 calls
                        // UpdateFrom32, which calls UpdateFrom33, so the newest feature set is
                        // stripped first and this target's own modules last.
                        UpdateFrom31(version);
                        break;
                    case SerializeVersion.VERSION_21:
                        UpdateFrom21(version, SerializeVersion);
                        UpdateFrom32(version);
                        break;
                    case SerializeVersion.VERSION_30:
                        UpdateFrom30(version, SerializeVersion);
                        // Adds the Add33 and Add40 feature sets, then UpdateFrom33 strips from
                        // Remove36Features through Remove41Features.
                        UpdateFrom33(version);
                        break;
                    case SerializeVersion.VERSION_31:
                        UpdateFrom31(version, SerializeVersion);
                        Remove36Features(version);
                        break;
                    case SerializeVersion.VERSION_32:
                        UpdateFrom32(version, SerializeVersion);
                        Remove35Features(version);
                        break;
                    case SerializeVersion.VERSION_33:
                        UpdateFrom33(version, SerializeVersion);
                        Remove34Features(version);
                        break;
                    case SerializeVersion.VERSION_40:
                        UpdateFrom40(version, SerializeVersion);
                        Remove33Features(version);
                        break;
                    case SerializeVersion.VERSION_41:
                        UpdateFrom41(version, SerializeVersion);
                        Remove32Features(version);
                        break;
                    case SerializeVersion.VERSION_42:
                        UpdateFrom42(version, SerializeVersion);
                        Remove31Features(version);
                        break;
                    case SerializeVersion.VERSION_50:
                        UpdateFrom50(version, SerializeVersion);
                        Remove30Features(version);
                        break;
                    case SerializeVersion.VERSION_501:
                        UpdateFrom501(version, SerializeVersion);
                        Remove29Features(version);
                        break;
                    case SerializeVersion.VERSION_502:
                        UpdateFrom502(version, SerializeVersion);
                        Remove28Features(version);
                        break;
                    case SerializeVersion.VERSION_510:
                        UpdateFrom510(version, SerializeVersion);
                        Remove27Features(version);
                        break;
                    case SerializeVersion.VERSION_511:
                        UpdateFrom511(version, SerializeVersion);
                        Remove26Features(version);
                        break;
                    case SerializeVersion.VERSION_520:
                        UpdateFrom520(version, SerializeVersion);
                        Remove25Features(version);
                        break;
                    case SerializeVersion.VERSION_521:
                        UpdateFrom521(version, SerializeVersion);
                        Remove24Features(version);
                        break;
                    case SerializeVersion.VERSION_530:
                        UpdateFrom530(version, SerializeVersion);
                        Remove23Features(version);
                        break;
                    // The newest target adds features only; no removal step follows.
                    case SerializeVersion.VERSION_531:
                        UpdateFrom531(version, SerializeVersion);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logs only the message text, unlike the BACnet handler in UpdateSchema, which
                // logs the exception object.
                Log.Error(ex.Message);
            }
        }

        void UpdateFrom20(SerializeVersion currentVersion)
        {
            try
            {
                // Each case starts the two-argument chain at its target, which runs every
                // AddNNFeatures call from Add33Features up to that target's own. VERSION_20 and
                // any unlisted value leave the project as it is.
                switch (SerializeVersion)
                {
                    case SerializeVersion.VERSION_21:
                        UpdateFrom21(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_30:
                        UpdateFrom30(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_31:
                        UpdateFrom31(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_32:
                        UpdateFrom32(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_33:
                        UpdateFrom33(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_40:
                        UpdateFrom40(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_41:
                        UpdateFrom41(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_42:
                        UpdateFrom42(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_50:
                        UpdateFrom50(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_501:
                        UpdateFrom501(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_502:
                        UpdateFrom502(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_510:
                        UpdateFrom510(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_511:
                        UpdateFrom511(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_520:
                        UpdateFrom520(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_521:
                        UpdateFrom521(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_530:
                        UpdateFrom530(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_531:
                        // Longest chain: all seventeen AddNNFeatures calls run, from Add33 through
                        // Add540.
                        UpdateFrom531(currentVersion, SerializeVersion);
                        break;
                    case SerializeVersion.VERSION_20:
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception partway through leaves the earlier Add calls applied and skips the
                // later ones.
                Log.Error(ex.Message);
            }

        }

        /// <summary>
        /// Base of the adding chain. Each later two-argument UpdateFromNN calls its predecessor
        /// first and then one FunctionBlock.AddNNFeatures, so feature sets are added oldest first.
        /// The step names and the feature sets differ, as in this VERSION_21 step calling
        /// Add33Features, and both versions pass down unchanged.
        /// </summary>
        void UpdateFrom21(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            FunctionBlock.Add33Features(currentVersion, newVersion);
        }

        void UpdateFrom30(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            // Because the predecessor runs first, Add33Features has finished before Add40Features
            // starts.
            UpdateFrom21(currentVersion, newVersion);
            FunctionBlock.Add40Features(currentVersion, newVersion);
        }

        void UpdateFrom31(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom30(currentVersion, newVersion);
            FunctionBlock.Add41Features(currentVersion, newVersion);
        }

        void UpdateFrom32(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom31(currentVersion, newVersion);
            FunctionBlock.Add42Features(currentVersion, newVersion);
        }

        void UpdateFrom33(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom32(currentVersion, newVersion);
            FunctionBlock.Add50Features(currentVersion, newVersion);
        }

        void UpdateFrom40(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            // For VERSION_40 the calls run Add33, Add40, Add41, Add42, Add50 and Add501Features,
            // in that order.
            UpdateFrom33(currentVersion, newVersion);
            FunctionBlock.Add501Features(currentVersion, newVersion);
        }

        void UpdateFrom41(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom40(currentVersion, newVersion);
            FunctionBlock.Add502Features(currentVersion, newVersion);
        }

        void UpdateFrom42(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom41(currentVersion, newVersion);
            FunctionBlock.Add510Features(currentVersion, newVersion);
        }

        void UpdateFrom50(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom42(currentVersion, newVersion);
            FunctionBlock.Add511Features(currentVersion, newVersion);
        }

        void UpdateFrom501(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom50(currentVersion, newVersion);
            FunctionBlock.Add520Features(currentVersion, newVersion);
        }

        void UpdateFrom502(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom501(currentVersion, newVersion);
            FunctionBlock.Add521Features(currentVersion, newVersion);
        }

        void UpdateFrom510(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom502(currentVersion, newVersion);
            FunctionBlock.Add530Features(currentVersion, newVersion);
        }

        void UpdateFrom511(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom510(currentVersion, newVersion);
            FunctionBlock.Add531Features(currentVersion, newVersion);
        }

        void UpdateFrom520(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom511(currentVersion, newVersion);
            FunctionBlock.Add532Features(currentVersion, newVersion);
        }

        void UpdateFrom521(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom520(currentVersion, newVersion);
            FunctionBlock.Add533Features(currentVersion, newVersion);
        }

        void UpdateFrom530(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom521(currentVersion, newVersion);
            FunctionBlock.Add534Features(currentVersion, newVersion);
        }
        void UpdateFrom531(SerializeVersion currentVersion, SerializeVersion newVersion)
        {
            UpdateFrom530(currentVersion, newVersion);
            // Top of the chain: Add540Features runs last, after the sixteen earlier Add calls.
            FunctionBlock.Add540Features(currentVersion, newVersion);
        }

        /// <summary>
        /// Removal runs newest to oldest: UpdateFrom32 runs first, and it begins with UpdateFrom33.
        /// Only after both return are this step's modules, interfaces and Remove33Features handled.
        /// </summary>
        void UpdateFrom31(SerializeVersion version)
        {
            UpdateFrom32(version);

            // Matches are gathered first and removed only after the foreach over ModulesRss.Values
            // has finished, which keeps RemoveModul out of the enumeration.
            List<ModulBase> lstModuls = new List<ModulBase>();
            foreach (ModulBase modul in ModulesRss.Values)
            {
                if (modul == null)
                    continue;

                switch (modul.ModulType)
                {
                    // At this step, colour displays, Modbus RTU masters and slaves, and all
                    // remaining presence sensors are removed.
                    case ModulTypes.COLOR_DISPLAY:
                    case ModulTypes.MODBUS_MASTER_RTU:
                    case ModulTypes.MODBUS_SLAVE_RTU:
                    case ModulTypes.PRESENCE_SENSOR:
                        lstModuls.Add(modul);
                        break;
                }
            }
            for (int i = 0; i < lstModuls.Count; i++)
            {
                this.RemoveModul(lstModuls[i]);
            }

            // Interfaces follow the same gather-then-remove pattern; at this step only PD
            // interfaces go.
            List<CommunicationInterfaceRSS> lstIF = new List<CommunicationInterfaceRSS>();
            foreach (CommunicationInterfaceRSS ifc in this.InterfacesRss)
            {
                if (ifc == null)
                    continue;

                switch (ifc.ComInterface.Type)
                {
                    case CommunicationInterfaceTypes.PD:
                        lstIF.Add(ifc);
                        break;
                }
            }

            for (int i = 0; i < lstIF.Count; i++)
            {
                this.RemoveInterface(lstIF[i]);
            }

            // Runs only after the modules and interfaces of this step are gone.
            this.FunctionBlock.Remove33Features(version);
        }

        void UpdateFrom32(SerializeVersion version)
        {
            // The deeper step runs first, so its sensors, interfaces and virtual connections are
            // already removed when this step starts.
            UpdateFrom33(version);

            List<ModulBase> lstModuls = new List<ModulBase>();
            foreach (ModulBase modul in ModulesRss.Values)
            {
                if (modul == null)
                    continue;

                // Two independent switches: a module is selected for its hardware series (Series6
                // or Series7) and also for being a peripheral type.
                switch (modul.HWSerie)
                {
                    case HWSeries.Series7:
                    case HWSeries.Series6:
                        lstModuls.Add(modul);
                        break;
                }
                switch (modul.ModulType)
                {
                    case ModulTypes.PERIPHERAL:
                    case ModulTypes.PERIPHERAL_OPTIONAL:
                        lstModuls.Add(modul);
                        break;
                }
            }
            for (int i = 0; i < lstModuls.Count; i++)
            {
                this.RemoveModul(lstModuls[i]);
            }

            List<CommunicationInterfaceRSS> lstIF = new List<CommunicationInterfaceRSS>();
            foreach (CommunicationInterfaceRSS ifc in this.InterfacesRss)
            {
                if (ifc == null)
                    continue;

                // Bus, card and sub-D interface types, including the variants named with 19, are
                // removed at this step.
                switch (ifc.ComInterface.Type)
                {
                    case CommunicationInterfaceTypes.EIB_KNX:
                    case CommunicationInterfaceTypes.BACNET_MSTP:
                    case CommunicationInterfaceTypes.D_SUB:
                    case CommunicationInterfaceTypes.SDCARD:
                    case CommunicationInterfaceTypes.DSUB19:
                    case CommunicationInterfaceTypes.SDCARD19:
                    case CommunicationInterfaceTypes.EIB19:
                        lstIF.Add(ifc);
                        break;
                }
            }

            for (int i = 0; i < lstIF.Count; i++)
            {
                this.RemoveInterface(lstIF[i]);
            }

            // Runs after this step's modules and interfaces are removed, and before UpdateFrom31
            // continues.
            this.FunctionBlock.Remove40Features(version);
        }

        void UpdateFrom33(SerializeVersion version)
        {
            // Deepest removal step, so Remove36Features is the first stripping call on every
            // removal path that reaches here.
            Remove36Features(version);

            List<ModulBase> lstModuls = new List<ModulBase>();
            foreach (ModulBase modul in ModulesRss.Values)
            {
                if (modul == null)
                    continue;

                switch (modul.ModulType)
                {
                    case ModulTypes.IMPULSE_INPUT:
                        lstModuls.Add(modul);
                        break;
                    // A presence sensor is removed only when its IS_COMBINED_KNX_IP_SENSOR setting
                    // is true. Settings must be a Dictionary<byte, object> holding that key with a
                    // bool value; otherwise the cast or the lookup throws, and the caller's catch
                    // ends the rest of the conversion.
                    case ModulTypes.PRESENCE_SENSOR:
                        if ((bool)((Dictionary<byte, object>)modul.ConnectionObject.Settings)[(byte)DeviceProperty.IS_COMBINED_KNX_IP_SENSOR])
                        {
                            lstModuls.Add(modul);
                        }
                        break;
                    case ModulTypes.LIGHTSENSOR:
                    case ModulTypes.PRESENCE_SENSOR_COFLUENT:
                    case ModulTypes.SENSORUNIT:
                    case ModulTypes.DUAL_SENSOR:
                    case ModulTypes.SENSOR_EIB:
                    case ModulTypes.SENSOR_ANALOG:
                    case ModulTypes.BACNET_SENSOR:
                    case ModulTypes.CO2_SENSOR_WITH_RELAY:
                    case ModulTypes.SENSORUNIT_CO2:
                    case ModulTypes.CO2_SENSOR_24:
                    case ModulTypes.CO2_SENSOR:
                    case ModulTypes.TEMPERATURE_SENSOR_24:
                        lstModuls.Add(modul);
                        break;
                }
            }
            for (int i = 0; i < lstModuls.Count; i++)
            {
                this.RemoveModul(lstModuls[i]);
            }

            List<CommunicationInterfaceRSS> lstIF = new List<CommunicationInterfaceRSS>();
            foreach (CommunicationInterfaceRSS ifc in this.InterfacesRss)
            {
                if (ifc == null)
                    continue;

                switch (ifc.ComInterface.Type)
                {
                    case CommunicationInterfaceTypes.IMPULSE_INPUT:
                        lstIF.Add(ifc);
                        break;
                    case CommunicationInterfaceTypes.PD:
                        // Same condition and the same failure behaviour for PD interfaces, read
                        // from ComInterface.Settings.
                        if ((bool)((Dictionary<byte, object>)ifc.ComInterface.Settings)[(byte)DeviceProperty.IS_COMBINED_KNX_IP_SENSOR])
                        {
                            lstIF.Add(ifc);
                        }
                        break;
                    case CommunicationInterfaceTypes.MEMORYSENSOR:
                    case CommunicationInterfaceTypes.NTC100K3990K:
                    case CommunicationInterfaceTypes.NTC20K3380K:
                    case CommunicationInterfaceTypes.PT1000:
                    case CommunicationInterfaceTypes.DDC_0_10V:
                    case CommunicationInterfaceTypes.DDC_0_20MA:
                    case CommunicationInterfaceTypes.NTC10K3380K:
                        lstIF.Add(ifc);
                        break;
                }
            }
            for (int i = 0; i < lstIF.Count; i++)
            {
                this.RemoveInterface(lstIF[i]);
            }

            // Remove41Features runs once the listed modules and interfaces are gone, and
            // base.RemoveVirtualConnections runs last in this step.
            this.FunctionBlock.Remove41Features(version);
            base.RemoveVirtualConnections();
        }
    }
}
