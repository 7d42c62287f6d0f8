/*
 * A WPF control that shows one module port and lets the user act on it. The constructor wraps the
 * port in a ModulPortItemViewModel, uses it as DataContext and listens to its PropertyChanged
 * events until Dispose detaches them. Clicks on the value button either toggle a switch value or
 * open a numeric input window. In expert mode, clicks on the grid open dialogs for analog outputs,
 * virtual connections, SMI pins and EnOcean addresses. Drag and drop moves an assigned port onto
 * another item, and every accepted change is pushed through one of the Send methods of the main
 * window, which is cast to VisualizationView.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using System.Windows.Input;

using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.Visualization.UI.View;
using c = Lorralor.Assemble.Visualization.UI.ViewModel.ModuleAssignment;
using Lorralor.Assemble.Visualization.UI.ViewModel.ModuleAssignment;
using System.Windows.Media;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.View.Controls.Enocean;
using Enocean = Lorralor.Assemble.Model.Ports.Extensions.EnoceanPortMfc;
using System.Windows.Media.Animation;
using Lorralor.Assemble.View.Controls.SMI;
using System.Globalization;
using Lorralor.Assemble.ViewModel.Modules.Extensions;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Visualization.UI.Display.ModuleAssignment
{
  public partial class ModulPortItem : UserControl, INotifyPropertyChanged, IDisposable
  {
    #region Members
    
    /// <summary>
    /// Always created as a ModulPortItemViewModel; ConvertedViewModel casts it back, so storing
    /// another ViewModelBase type through the ViewModel setter makes every handler here throw
    /// InvalidCastException.
    /// </summary>
    Lorralor.Assemble.ViewModel.ViewModelBase _viewModel;

    #endregion
    #region Constructor

    public ModulPortItem(Lorralor.Assemble.ViewModel.Visualization.Port port, c.Modul uiModul)
    {
      // The view model and DataContext are set before InitializeComponent, so XAML bindings
      // resolve against the port's view model as soon as they are created.
      _viewModel = new ModulPortItemViewModel(port, port.Modul, port.MAddress, uiModul);
      DataContext = ViewModel;

      ConvertedViewModel.PropertyChanged += new PropertyChangedEventHandler(ConvertedViewModel_PropertyChanged);

      InitializeComponent();
    }

    private void checkboxIsActive_Click(object sender, RoutedEventArgs e)
    {
      // A change is pushed to the main window only when a port is assigned and it is not a dummy;
      // otherwise the click changes nothing on the target.
      if (ConvertedViewModel.Port != null && !ConvertedViewModel.Port.IsDummy)
      {
        ((VisualizationView)Application.Current.MainWindow).SendChangesSilent();
      }
    }

    /// <summary>
    /// Ändert den Wert von digitalen Aktor-Ports (On/Off) und startet numerische Eingaben bei analogen Aktor-Ports
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void valueButton_Click(object sender, RoutedEventArgs e)
    {
      // With a value connector the click edits its value; without one the connector window opens
      // instead, unless the port type is NONE.
      if (ConvertedViewModel.ValueConnector != null)
      {
          if (ConvertedViewModel.ValueConnector.IsInput
            || ConvertedViewModel.Port.PortType == PortTypes.MICROSWITCH
            || ConvertedViewModel.Port.PortType == PortTypes.WINDOW_OPEN)
          {
              // Ports vom Typ Schalter --> sollen an und ausgesteuert werden können
              if (ConvertedViewModel.ValueConnector.ValueType == 1)
              {
                  // Toggle rule: any positive value becomes 0 and zero or a negative value becomes
                  // 100, so 37 becomes 0 and 0 becomes 100; with no value yet the first click sets
                  // 0.
                  if (ConvertedViewModel.ValueConnector.NewValue.HasValue)
                  {
                      if (ConvertedViewModel.ValueConnector.NewValue.Value > 0)
                      {
                          ConvertedViewModel.ValueConnector.NewValue = 0;
                      }
                      else
                      {
                          ConvertedViewModel.ValueConnector.NewValue = 100;
                      }
                  }
                  else
                  {
                      ConvertedViewModel.ValueConnector.NewValue = 0;
                  }

                  ((VisualizationView)Application.Current.MainWindow).SendChangesSilent();
              }
              else         // Ports vom Typ Regler
              {
                  // For connectors whose ValueType is not 1, a non-modal window with a numeric
                  // control opens, preset for manual mode with the automatic-mode part hidden.
                  ManualControlNumeric numericControl = new ManualControlNumeric();
                  numericControl.CurrentPort = ConvertedViewModel.ValueConnector.Port;
                  numericControl.CurrentConnector = ConvertedViewModel.ValueConnector;
                  numericControl.BackgroundColor = Brushes.White;
                  numericControl.TextColor = new SolidColorBrush(Properties.Settings.Default.LayoutColor);
                  numericControl.AutomaticModeVisibility = Visibility.Collapsed;
                  numericControl.dcValue.Margin = new Thickness(36, 50, 0, 0);
                  numericControl.ControlHeight = 120;
                  numericControl.IsManual = true;
                  numericControl.SetSettings();
                  // Each ValueChanged writes the new value and sends it at once, so moving the
                  // control through several values sends several updates.
                  numericControl.dcValue.ValueChanged += (s, a) =>
                  {
                      ConvertedViewModel.ValueConnector.NewValue = numericControl.dcValue.Value;
                      ((VisualizationView)Application.Current.MainWindow).SendChangesSilent();
                  };

                  // The window title is looked up from the resource key for the change button.
                  Window w = Lorralor.Assemble.View.Common.Helper.GetApplicationWindow(Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.Buttons.Change"));
                  w.SizeToContent = SizeToContent.WidthAndHeight;
                  w.ResizeMode = ResizeMode.NoResize;
                  w.Background = Brushes.White;
                  w.Content = numericControl;
                  w.Show();
              }
          }
      }
      else if (ConvertedViewModel.Port.PortType != PortTypes.NONE)
      {
          // The connector window is shown non-modally, so the port item stays usable while it is
          // open.
          ModulConnectorWindow win = new ModulConnectorWindow(ConvertedViewModel.Port);

        win.Show();      
      }
    }

    /// <summary>
    /// Reacts to two properties of the view model: "Value" flashes the value button, and "MAddress"
    /// passes the new address on for EnOcean EVC modules.
    /// </summary>
    private void ConvertedViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Value")
        {
            // BeginInvoke queues the animation on this control's dispatcher, so the brush is
            // touched only on the UI thread even when the event is raised elsewhere.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Each value change fades the button from orange to light gray over one second;
                // animating ColorProperty requires the button background to be a SolidColorBrush.
                ColorAnimation animation = new ColorAnimation();
                animation.From = Colors.Orange;
                animation.To = Colors.LightGray;
                animation.Duration = new Duration(TimeSpan.FromSeconds(1));

                valueButton.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
            }));
        }
        else if (e.PropertyName == "MAddress")
        {
            if (ConvertedViewModel.Modul.ModulType == ModulTypes.ENOCEAN_EVC)
            {
                // The address that is handed on is read from Port.NewMAddress, not from the event
                // arguments.
                ConvertedViewModel.SetNewMAddress(ConvertedViewModel.Port.NewMAddress);
            }
        }
    }

    private void smackStatus_MouseDown(object sender, MouseButtonEventArgs e)
    {
    }

    #endregion

    #region Properties

    public Lorralor.Assemble.ViewModel.ViewModelBase ViewModel
    {
        get { return _viewModel; }
        set { _viewModel = value; }
    }

    /// <summary>
    /// Typed view of _viewModel used by all handlers; it is a direct cast, not an "as" cast.
    /// </summary>
    internal ModulPortItemViewModel ConvertedViewModel
    {
      get { return (ModulPortItemViewModel)_viewModel; }
    }

    #endregion

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// Two drop payloads are accepted: a single port object, or a Label whose Tag holds the port.
    /// The first match is assigned and the method returns, and any other payload is ignored.
    /// </summary>
    protected override void OnDrop(DragEventArgs e)
    {
      base.OnDrop(e);

        // einem: Datenobjekt vom Typ Lorralor.Assemble.ViewModel.Visualization.Port
        Lorralor.Assemble.ViewModel.Visualization.Port data = DragAndDropHelper.GetVisualizationPort(e);
        if (data != null)
        {
            ConvertedViewModel.TrySetPort(data);

            return;
        }

        // mehrere: Datenobjekt vom Typ Label
        Label label = e.Data.GetData(typeof(Label)) as Label;
        if (label != null)
        {
            // The Tag must hold a Port; after assignment the label is removed from the shared
            // ports panel so that port is no longer offered there.
            ConvertedViewModel.TrySetPort((Lorralor.Assemble.ViewModel.Visualization.Port)label.Tag);

            DisplayGlobals.ModulPortsPanel.Children.Remove(label);

            return;
        }
    }
    
    public void Dispose()
    {
        // The handler is detached before the view model is disposed, so no animation or address
        // handling runs against a disposed view model.
        ConvertedViewModel.PropertyChanged -= ConvertedViewModel_PropertyChanged;

        ConvertedViewModel.Dispose();
    }

    #endregion

    private void MenuItemRemove_Click(object sender, RoutedEventArgs e)
    {
      // Removes the port assignment from this item through the view model.
      ConvertedViewModel.DeAssignPort();
    }

    private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      // Remembers where the press happened; Grid_MouseMove uses a non-null value as the sign that
      // a drag may start.
      dragStartPoint = e.GetPosition(this);
    }

    private void Grid_MouseMove(object sender, MouseEventArgs e)
    {
      // Releasing the left button clears the start point, so plain mouse movement never starts a
      // drag.
      if (e.LeftButton != MouseButtonState.Pressed)
      {
        dragStartPoint = null;
      }

      // A drag starts on the first move with the button held, with no distance threshold, and only
      // for an assigned port. Targets are highlighted first, and DoDragDrop then blocks until the
      // drop ends.
      if (dragStartPoint.HasValue && ConvertedViewModel.IsPortAssigned)
      {
        DisplayGlobals.ShowAssignableModulPortItems(ConvertedViewModel.Port);

        DragDrop.DoDragDrop(this, ConvertedViewModel.Port, DragDropEffects.Link);

        e.Handled = true;
      }
    }

    private void Grid_Drop(object sender, DragEventArgs e)
    {
      // Removes the highlighting of possible targets that was shown when the drag started.
      DisplayGlobals.HideAssignableModulPortItems();
    }

    private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // In expert mode, a 0–10 V analog output whose ConfigType is not 3 gets the modal pin
            // dialog. Otherwise, a connector that belongs to a virtual connection group gets the
            // non-modal virtual connection window.
            if (DisplayGlobals.IsExpertMode && (ConvertedViewModel.ValueConnector != null) && (ConvertedViewModel.Port != null))
            {
                if (ConvertedViewModel.Port.PortType == PortTypes.ANALOGOUT_0_10_V 
                  && ConvertedViewModel.Port.ConfigType != 3)
                {
                    PinExtraWindow pew = new PinExtraWindow(ConvertedViewModel.ValueConnector);
                    pew.ShowDialog();
                }
                else if (!string.IsNullOrEmpty(ConvertedViewModel.ValueConnector.VirtualConnectionGroup))
                {
                    VirtualConnectionWindow wsn = new VirtualConnectionWindow(ConvertedViewModel.ValueConnector);

                    wsn.Show();
                }
            }

            // SMI modules: after OK the dialog either changes the pin or sets a motor address, and
            // then the schema configuration is sent. The port address is cast to byte, which keeps
            // only its low 8 bits, so 300 becomes 44.
            if (DisplayGlobals.IsExpertMode && (ConvertedViewModel.Modul != null) && (ConvertedViewModel.Port != null))
            {
                if (ConvertedViewModel.Modul.ModulType == ModulTypes.SMI)
                {
                    SmiWindow smw = new SmiWindow(Properties.Settings.Default.TouchActivated, ConvertedViewModel.SubInfoText, ConvertedViewModel.Port.NewMAddress);
                    smw.SetFocus();
                    smw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    smw.ShowDialog();

                    if (smw.DialogResult != null && smw.DialogResult.Value)
                    {
                        if (smw.ChangePin)
                        {
                            // Pins outside 1 to 16 end the click without a message and without
                            // sending anything.
                            if (smw.Pin < 1 || smw.Pin > 16)
                            {
                                return;
                            }

                            this.ConvertedViewModel.Port.Functionblock.Schema.UpdateSmiPin(ConvertedViewModel.Modul.InterfaceID, ConvertedViewModel.Modul.Address, (byte)ConvertedViewModel.Port.NewMAddress, (byte)smw.Pin);
                        }
                        else
                        {
                            ulong adr = 0;
                            // The text must be plain hex digits: "1A2B" parses to 6699, while
                            // "0x1A2B" or "XYZ" fail and stop the handler with a message. On
                            // success the original text, not the parsed number, is passed on.
                            if (!ulong.TryParse(smw.Text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out adr))
                            {
                                MessageBox.Show(
                                  string.Format(
                                    Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.MessageBox.InvalidSMIMotorAddress")
                                    , (object)smw.Pin),
                                    Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.Stop"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Hand);
                                return;
                            }

                            this.ConvertedViewModel.Port.Functionblock.Schema.UpdateSmiPinAddress(ConvertedViewModel.Modul.InterfaceID, ConvertedViewModel.Modul.Address, (byte)ConvertedViewModel.Port.NewMAddress, smw.Text);
                        }

                        ((VisualizationView)Application.Current.MainWindow).SendChangesSchemaConfiguration();
                    }
                }
            }

            if (DisplayGlobals.IsExpertMode && (ConvertedViewModel.Modul != null) && (ConvertedViewModel.Port != null))
            {
                if (ConvertedViewModel.Modul.ModulType == ModulTypes.ENOCEAN_EVC)
                {
                    // EnOcean EVC modules: an ID on the clipboard is tried first, and the input
                    // dialog opens only when that does not produce a valid address.
                    bool openDialog = true;

                    // Situation: in der Zwischenablage wird ein Text liegen, der mit hoher Wahrscheinlichkeit eine EnOceanId darstellt
                    if (Clipboard.ContainsText())
                    {
                        // Hinweis: Erstmal als Text aus dem Clipboard holen...
                        string text = Clipboard.GetText(System.Windows.TextDataFormat.Text);
                        // Colons are stripped, so "01:23:45:67" is checked as "01234567". The
                        // assignment inside the condition sets openDialog to true when validation
                        // fails; on success the clipboard and the copy signal are cleared.
                        if (!string.IsNullOrEmpty(text))
                        {
                            // Hinweis: Doppelpunkte entfernen...
                            text = text.Replace(":", "");

                            // Hinweis: prüfen, ob wir, basierend auf der Textrestriktion, mit einer ID arbeiten wollen...
                            if (!(openDialog = !CheckValidationAndSend(text)))
                            {
                                Clipboard.Clear();
                                DisplayGlobals.OnDeleteEnoceanCopySignal();
                            }
                        }
                    }

                    if (openDialog)
                    {
                        // SMACK_CONNECT ports configured for SMACK or teach-in get the SMACK
                        // dialog. It is prefilled with the current address as 8 upper-case hex
                        // digits, so 0x1A2B shows as "00001A2B".
                        if (ConvertedViewModel.Port.PortType == PortTypes.SMACK_CONNECT
                          && (Enocean.IsSMACK(ConvertedViewModel.Port.ConfigType) || Enocean.IsTEACHIN(ConvertedViewModel.Port.ConfigType)))
                        {
                            SmackWindow enw = new SmackWindow(Properties.Settings.Default.TouchActivated, string.Format("{0:X8}", ConvertedViewModel.Port.NewMAddress), Enocean.IsSMACK(ConvertedViewModel.Port.ConfigType));
                            enw.SetFocus();
                            enw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            enw.ShowDialog();

                            if (enw.DialogResult != null && enw.DialogResult.Value)
                            {
                                // A teach-in or teach-out choice sends that request for the port;
                                // otherwise the entered text is validated and sent like any other
                                // address.
                                if (enw.TeachIn)
                                {
                                    ((VisualizationView)Application.Current.MainWindow).SendChangesTeachInOut(ConvertedViewModel.Port, true);
                                }
                                else if (enw.TeachOut)
                                {
                                    ((VisualizationView)Application.Current.MainWindow).SendChangesTeachInOut(ConvertedViewModel.Port, false);
                                }
                                else
                                {
                                    CheckValidationAndSend(enw.Text);
                                }
                            }
                        }
                        else
                        {
                            // All other EnOcean ports get a plain centered text dialog with the
                            // same 8-digit hex prefill.
                            TextWindow enw = new TextWindow(Properties.Settings.Default.TouchActivated, string.Format("{0:X8}", ConvertedViewModel.Port.NewMAddress));
                            enw.SetFocus();
                            enw.textBox.TextAlignment = TextAlignment.Center;
                            enw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            enw.ShowDialog();

                            if (enw.DialogResult != null && enw.DialogResult.Value)
                            {
                                CheckValidationAndSend(enw.Text);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception from the dialogs or sends is logged and not rethrown, so a failed
            // click leaves the display running.
            Log.Error("Error at click on ModulPortItem.", ex);
        }
    }

    /// <summary>
    /// Validates an EnOcean ID and, only if it is valid, stores it as the port's new address and
    /// sends the module assignment. Invalid input returns false with no message, and the callers
    /// decide whether to open a dialog.
    /// </summary>
    private bool CheckValidationAndSend(string enoceanId)
    {
        uint enId = 0;
        bool isOk = EnoceanEVCModul.ValidateAddress(enoceanId, out enId);

        if (isOk)
        {
            ConvertedViewModel.Port.NewMAddress = enId;

            ((VisualizationView)Application.Current.MainWindow).SendChangesModulAssignment();
        }

        return isOk;
    }

    #region Members

    /// <summary>
    /// Null while no press is pending; set on mouse down and cleared when the left button is up
    /// during a move.
    /// </summary>
    Nullable<Point> dragStartPoint = null;


    #endregion


    }
}
