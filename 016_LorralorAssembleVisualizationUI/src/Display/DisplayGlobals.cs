/*
 * Static hub for the visualization display that holds shared UI state and relays UI actions. The
 * shared state is panels, the touch pad, mode flags and the two send delegates. Each value-editing
 * method opens a modal dialog preloaded from a Connector, writes an accepted choice into its
 * NewValue and then calls SendMethod, so SendMethod must be assigned before any editor runs.
 * Initialize stores the parameter panel and drops every subscriber of the two property events, so
 * handlers have to attach after it. Static events carry property display, EnOcean copy deletion
 * and teach-in state to subscribers. Module port assignment walks the Modul controls found in
 * ModulPanel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevComponents.WpfEditors;
using log4net;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.View.Visualization.Grafics;
using Lorralor.Assemble.View.Visualization.Grafics.Dynamic;
using Lorralor.Assemble.Visualization.UI.Display.ModuleAssignment;
using Lorralor.Assemble.Visualization.UI.Properties;
using Lorralor.Assemble.Visualization.UI.View;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Common.Designer;
using Lorralor.Assemble.ViewModel.Visualization;

namespace Lorralor.Assemble.Visualization.UI.Display
{
    /// <summary>
    /// Display Globals
    /// </summary>
    public class DisplayGlobals
    {
        #region delegates & events

        /// <summary>
        /// Parameterless signature shared by SendMethod and SendSilentMethod, the hooks that the
        /// editing methods call once a connector value has changed.
        /// </summary>
        public delegate void SendSchemaDelegate();

        /// <summary>
        /// Eigenschaftsverfügbarkeitsereignisbehandlungsroutine
        /// </summary>
        public static event EventHandler DisplayPropertiesEvent;

        /// <summary>
        /// StartDisplayPropertiesEvent
        /// </summary>
        public static event EventHandler StartDisplayPropertiesEvent;

        /// <summary>
        /// Event der den eNocean Copy löschen soll
        /// </summary>
        public static event EventHandler DeleteEnoceanCopySignal;

        /// <summary>
        /// Event der einen TeachIn signalisiert
        /// </summary>
        public static event EventHandler SignalTeachInEvent;

        /// <summary>
        /// Raises DeleteEnoceanCopySignal with a null sender and empty args; the null check keeps
        /// the call harmless when nobody has subscribed.
        /// </summary>
        public static void OnDeleteEnoceanCopySignal()
        {
            if (DeleteEnoceanCopySignal != null)
            {
                DeleteEnoceanCopySignal(null, new EventArgs());
            }
        }

        #endregion
        #region global variables

        /// <summary>
        /// FullScreenOptions
        /// </summary>
        public static FullScreenOptionsWindow FullScreenOptions;

        /// <summary>
        /// extern callable methode reference to send silently
        /// </summary>
        public static SendSchemaDelegate SendSilentMethod;

        /// <summary>
        /// extern callable methode reference
        /// </summary>
        public static SendSchemaDelegate SendMethod;

        #endregion

        #region touchpad

        /// <summary>
        /// TouchPad
        /// </summary>
        public static TouchPad TouchPad;

        /// <summary>
        /// TouchPadGrid
        /// </summary>
        public static Grid TouchPadGrid;

        /// <summary>
        /// Hides the shared touch pad only when touch input is enabled in the settings; with touch
        /// off, neither the pad nor its grid is touched.
        /// </summary>
        public static void CloseTouchPad()
        {
            if (Settings.Default.TouchActivated)
            {
                // Resetting before collapsing clears the entry, so the next open starts empty.
                TouchPad.Reset();
                TouchPadGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the shared touch pad for a connector, but only when touch is enabled; the port
        /// argument is not read.
        /// </summary>
        public static void OpenTouchPad(Port port, Connector connector)
        {
            if (Settings.Default.TouchActivated)
            {
                // Reset runs before the connector is bound so that no earlier input carries over
                // to the new connector.
                TouchPad.Reset();
                TouchPadGrid.Visibility = Visibility.Visible;
                TouchPad.ValueConnector = connector;
            }
        }

        /// <summary>
        /// Same steps as OpenTouchPad(Port, Connector) but skips the TouchActivated check, so the
        /// pad opens whatever the setting is.
        /// </summary>
        public static void OpenTouchPadAlways(Port port, Connector connector)
        {
            TouchPad.Reset();
            TouchPadGrid.Visibility = Visibility.Visible;
            TouchPad.ValueConnector = connector;
        }

        /// <summary>
        /// Asks for a numeric password in a private TouchPad hosted in a modal window and returns
        /// whether it matches; the shared TouchPad field is not used here.
        /// </summary>
        public static bool OpenTouchPad(int password)
        {
            var numPad = new TouchPad();
            numPad.Reset();
            numPad.PasswordModus = true;

            // The helper supplies a window whose title is the localized password caption; the pad
            // becomes its only content.
            var win = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Password"));
            win.Content = numPad;

            // Manual sizing makes the fixed 265 by 360 size take effect instead of the window
            // sizing itself to the pad.
            win.SizeToContent = SizeToContent.Manual;
            win.Width = 265;
            win.Height = 360;

            win.ShowDialog();

            // double.MinValue is treated as "no entry", so cancelling or entering nothing fails;
            // otherwise the entered value must equal the integer given, e.g. 1234 against 1234
            // returns true.
            if (numPad.Password != double.MinValue && numPad.Password == password)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region open TextChange windows

        /// <summary>
        /// Open TextChange Window
        /// </summary>
        public static void OpenTextChange(SensorValueBoxV3 box, Connector connector)
        {
            // No schema is passed here, unlike the image and SVG variants below.
            var textChangeWindow = new TextChangeWindow(null);

            textChangeWindow.Items = box.CustomValues;
            textChangeWindow.CurrentSelection = connector.NewValue;

            textChangeWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            textChangeWindow.ShowDialog();

            // DialogResult is nullable; only an explicit true writes the selection and sends,
            // while false or null leaves the connector unchanged.
            if (textChangeWindow.DialogResult != null)
            {
                if (textChangeWindow.DialogResult.Value)
                {
                    // NewValue is set before SendMethod runs, so the send picks up the chosen
                    // entry.
                    connector.NewValue = textChangeWindow.CurrentSelection;

                    SendMethod();
                }
            }
        }

        /// <summary>
        /// Open TextPort Window
        /// </summary>
        public static void OpenTextPortChange(SensorValueBoxV3 box, Connector connector)
        {
            // The text window gets the touch setting and starts from the connector's current
            // string value.
            var textWindow = new TextWindow(Settings.Default.TouchActivated, connector.NewValueString);
            textWindow.SetFocus();

            textWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            textWindow.ShowDialog();

            if (textWindow.DialogResult != null)
            {
                if (textWindow.DialogResult.Value)
                {
                    // The typed text goes into NewValueString, not NewValue, before the schema is
                    // sent.
                    connector.NewValueString = textWindow.Text;

                    SendMethod();
                }
            }
        }

        /// <summary>
        /// Open TextChange Window
        /// </summary>
        public static void OpenTextChange(ValueDisplay box, Connector connector)
        {
            // Same flow as the SensorValueBoxV3 overload, with the list items taken from a
            // ValueDisplay.
            var textChangeWindow = new TextChangeWindow(null);

            textChangeWindow.Items = box.CustomValues;
            textChangeWindow.CurrentSelection = connector.NewValue;

            textChangeWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            textChangeWindow.ShowDialog();

            if (textChangeWindow.DialogResult != null)
            {
                if (textChangeWindow.DialogResult.Value)
                {
                    connector.NewValue = textChangeWindow.CurrentSelection;

                    SendMethod();
                }
            }
        }

        /// <summary>
        /// Open TextPort Window
        /// </summary>
        public static void OpenTextPortChange(ValueDisplay box, Connector connector)
        {
            // Same flow as the SensorValueBoxV3 overload, for a ValueDisplay.
            var textWindow = new TextWindow(Settings.Default.TouchActivated, connector.NewValueString);
            textWindow.SetFocus();

            textWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            textWindow.ShowDialog();

            if (textWindow.DialogResult != null)
            {
                if (textWindow.DialogResult.Value)
                {
                    connector.NewValueString = textWindow.Text;

                    SendMethod();
                }
            }
        }

        /// <summary>
        /// Open textChange Window
        /// </summary>
        public static void OpenImageChange(ImagePresenter box, Connector connector)
        {
            // The window gets the schema reached through connector, port and function block, and
            // is switched to image mode with the presenter's custom images as choices.
            var textChangeWindow = new TextChangeWindow(connector.Port.Functionblock.Schema);
            textChangeWindow.DisplayImages = true;
            textChangeWindow.Items = box.CustomImages;
            textChangeWindow.CurrentSelection = connector.NewValue;

            textChangeWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            textChangeWindow.ShowDialog();

            if (textChangeWindow.DialogResult != null)
            {
                if (textChangeWindow.DialogResult.Value)
                {
                    connector.NewValue = textChangeWindow.CurrentSelection;

                    SendMethod();
                }
            }
        }

        /// <summary>
        /// Open textChange Window
        /// </summary>
        public static void OpenSvgChange(SvgPresenter box, Connector connector)
        {
            // Like OpenImageChange, but DisplaySvgs is set so the choices are listed as SVG
            // images.
            var textChangeWindow = new TextChangeWindow(connector.Port.Functionblock.Schema);
            textChangeWindow.DisplaySvgs = true;
            textChangeWindow.Items = box.CustomImages;
            textChangeWindow.CurrentSelection = connector.NewValue;

            textChangeWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            textChangeWindow.ShowDialog();

            if (textChangeWindow.DialogResult != null)
            {
                if (textChangeWindow.DialogResult.Value)
                {
                    connector.NewValue = textChangeWindow.CurrentSelection;

                    SendMethod();
                }
            }
        }

        /// <summary>
        /// Open Color Window
        /// </summary>
        public static void OpenColorChange(Port port, Connector connector)
        {
            // Color picker dialog that uses the main window's icon and a localized title and
            // appears in the taskbar.
            var colorsDialog = new ColorsDialog();
            colorsDialog.Icon = Application.Current.MainWindow.Icon;
            colorsDialog.ShowInTaskbar = true;
            colorsDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            colorsDialog.Title = Globals.GetResourceValue("Lorralor.Assemble.ViewModel.Ports.Logic.ColorPort.Tooltip");

            // The stored value is a uint packed color; it is unpacked and only its R, G and B
            // parts preselect the dialog, so any alpha is not carried over.
            if (connector.Value != null)
            {
                var col = ((uint)connector.Value).UIntToColor();
                colorsDialog.CurrentColor = Color.FromRgb(col.R, col.G, col.B);
            }

            var result = colorsDialog.ShowDialog();

            // Sends only when the dialog returned true and a color was selected; the color is
            // packed back to a uint in NewValue first.
            if (result != null && result.Value)
            {
                if (colorsDialog.SelectedColor != null)
                {
                    connector.NewValue = colorsDialog.SelectedColor.Value.Color2UInt();

                    SendMethod();
                }
            }
        }

        /// <summary>
        /// open time range window
        /// </summary>
        public static void OpenTimeRangeWindow(Port port, Connector connector)
        {
            // Edits a weekly schedule of four time ranges per day, kept in the port's connectors
            // whose ConId is 32 or more.
            var timerangeControl = new TimeRangeControl();
            timerangeControl.ShowChangeButton(true);

            //Zeitgerät ist nur mit dieser minimalen Breite sinnvoll bedienbar
            int width = 900;
            // On a primary screen narrower than 900 pixels, the window width is reduced to the
            // working area width, e.g. a 800 pixel wide screen gives the working area width
            // instead of 900.
            if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width < 900)
            {
                width = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
            }  

            var timeRangeWindow = PropertyWindowFactory.CreateWindow(Globals.GetResourceValue("Lorralor.Assemble.View.Windows.TimeRangeSelection"),width, 450);
            timeRangeWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var viewbox = new Viewbox();
            // DownOnly with Uniform lets the control shrink to fit a smaller window while keeping
            // its proportions, and never enlarges it.
            viewbox.StretchDirection = StretchDirection.DownOnly;
            viewbox.Stretch = Stretch.Uniform;
            viewbox.Child = timerangeControl;

            timeRangeWindow.Content = viewbox;

            var times = new TimeRangeRss();
            // The clicked connector's own NewValue goes to SetValueOld, while the slot connectors'
            // NewValues, in port order, go to SetValues.
            times.SetValueOld(connector.NewValue);
            times.SetValues(port.Connectors.Where(i => i != null && i.ConId >= 32).Select(i => i.NewValue).ToList());

            timerangeControl.Zeiten = times;

            // Save only writes values into the connectors; nothing is sent until Change is
            // clicked.
            timerangeControl.SaveClicked += (sender1, args1) =>
            {
                var con = port.Connectors.Where(i => i != null && i.ConId >= 32).ToList();
                // The clicked connector is cleared, so after saving the schedule is held only by
                // the slot connectors.
                connector.NewValue = null;
                if (con.Count > 0)
                {
                    // Slot order is Monday to Sunday with four ranges each: con[0] to con[3] are
                    // Monday 1 to 4 and con[24] to con[27] are Sunday 1 to 4, 28 connectors in
                    // all.
                    con[0].NewValue = times.Monday1;
                    con[1].NewValue = times.Monday2;
                    con[2].NewValue = times.Monday3;
                    con[3].NewValue = times.Monday4;

                    con[4].NewValue = times.Tuesday1;
                    con[5].NewValue = times.Tuesday2;
                    con[6].NewValue = times.Tuesday3;
                    con[7].NewValue = times.Tuesday4;

                    con[8].NewValue = times.Wednesday1;
                    con[9].NewValue = times.Wednesday2;
                    con[10].NewValue = times.Wednesday3;
                    con[11].NewValue = times.Wednesday4;

                    con[12].NewValue = times.Thursday1;
                    con[13].NewValue = times.Thursday2;
                    con[14].NewValue = times.Thursday3;
                    con[15].NewValue = times.Thursday4;

                    con[16].NewValue = times.Friday1;
                    con[17].NewValue = times.Friday2;
                    con[18].NewValue = times.Friday3;
                    con[19].NewValue = times.Friday4;

                    con[20].NewValue = times.Saturday1;
                    con[21].NewValue = times.Saturday2;
                    con[22].NewValue = times.Saturday3;
                    con[23].NewValue = times.Saturday4;

                    con[24].NewValue = times.Sunday1;
                    con[25].NewValue = times.Sunday2;
                    con[26].NewValue = times.Sunday3;
                    con[27].NewValue = times.Sunday4;
                }
            };

            // Change sends the current connector values and then closes the dialog, which ends
            // ShowDialog below.
            timerangeControl.ChangeClicked += (sender1, args1) =>
            {
                SendMethod();
                timeRangeWindow.Close();
            };

            timeRangeWindow.ShowDialog();
        }

        #endregion

        #region panels

        /// <summary>
        /// parameter panel
        /// </summary>
        public static StackPanel ParameterPanel { get; private set; }

        /// <summary>
        /// Empties the parameter panel if one was given to Initialize; before that call it does
        /// nothing.
        /// </summary>
        public static void ClearHostPanels()
        {
            if (ParameterPanel != null)
            {
                ParameterPanel.Children.Clear();
            }
        }

        /// <summary>
        /// manual control modus
        /// </summary>
        public static bool IsManualControlMode { get; set; }

        /// <summary>
        /// expert modus
        /// </summary>
        public static bool IsExpertMode { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="parameterPanel"></param>
        public static void Initialize(StackPanel parameterPanel)
        {
            // Setting both events to null drops every handler added before, so property views must
            // subscribe after Initialize.
            ParameterPanel = parameterPanel;
            DisplayPropertiesEvent = null;
            StartDisplayPropertiesEvent = null;
        }

        /// <summary>
        /// Update selected item properties
        /// </summary>
        internal static void DisplayProperties(List<Objectidentification> objectidentifications)
        {
            // Clear items
            if(StartDisplayPropertiesEvent != null)
            {
                // Fired once before the per-item events so subscribers can clear what they showed
                // before; an empty list raises only this event.
                StartDisplayPropertiesEvent(null, new EventArgs());
            }
            
            // show subscribe item
            foreach(var item in objectidentifications)
            { 
                if (DisplayPropertiesEvent != null)
                {
                    // Each identification is passed as the event sender, one event per item in
                    // list order.
                    DisplayPropertiesEvent(item, new EventArgs());
                }
            }
        }

        #endregion

        #region Assign Port to Modul

        /// <summary>
        /// show assignable modul port items
        /// </summary>
        /// <param name="port"></param>
        public static void ShowAssignableModulPortItems(Port port)
        {
            // Every child of ModulPanel is expected to be a Border whose Child is a Modul; the
            // port items are collected from all modules' portItemsContainer.
            List<Modul> allModuls = ModulPanel.Children.OfType<Border>().Select(i => (Modul)i.Child).ToList();
            List<ModulPortItem> allPortItems = allModuls.SelectMany(i => i.portItemsContainer.Children.OfType<ModulPortItem>().ToList()).ToList();

            // Only port items with no port assigned yet are offered the port; assigned ones keep
            // their state.
            foreach (var item in allPortItems.Where(i => !i.ConvertedViewModel.IsPortAssigned))
            {
                item.ConvertedViewModel.ShowCanSetPort(port);
            }
        }

        /// <summary>
        /// hide assignable modul port items
        /// </summary>
        public static void HideAssignableModulPortItems()
        {
            // Uses the same collection as ShowAssignableModulPortItems and resets CanSetPort on
            // the unassigned items, which undoes the highlighting set there.
            List<Modul> allModuls = ModulPanel.Children.OfType<Border>().Select(i => (Modul)i.Child).ToList();
            List<ModulPortItem> allPortItems = allModuls.SelectMany(i => i.portItemsContainer.Children.OfType<ModulPortItem>().ToList()).ToList();

            foreach (var item in allPortItems.Where(i => !i.ConvertedViewModel.IsPortAssigned))
            {
                item.ConvertedViewModel.CanSetPort = false;
            }
        }

        #endregion

        #region EnoceanTeachInSignal

        /// <summary>
        /// TeachIn Signal
        /// </summary>
        public static void SignalTeachIn(TeachInStates state)
        {
            // The teach-in state is passed as the event sender, so handlers have to cast sender to
            // TeachInStates.
            if (SignalTeachInEvent != null)
            {
                SignalTeachInEvent(state, new EventArgs());
            }
        }

        #endregion

        #region reworked

        /// <summary>
        /// Modul panel
        /// </summary>
        public static WrapPanel ModulPanel { get; set; }

        /// <summary>
        /// Modul ports panel
        /// </summary>
        public static StackPanel ModulPortsPanel { get; set; }

        #endregion
    }
}
