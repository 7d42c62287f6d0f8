/*
 * Shows the last received EnOcean ID for a communication interface and lets the user copy it to
 * the clipboard, with a coloured status light for the teach-in state. The constructor seeds the ID
 * from the interface's TempInfo and subscribes to two DisplayGlobals events. The interface's own
 * PropertyChanged is watched only while the control is loaded. The label background acts as a copy
 * marker: orange after a copy, and white again when a new TempInfo arrives or
 * DeleteEnoceanCopySignal is raised. The teach-in handler remembers the previous state so that an
 * error can be hidden after a successful step.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Assemble.Visualization.Core;
using Lorralor.Assemble.Visualization.UI.View;
using Lorralor.Assemble.Model.Communication.EnOcean;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Visualization.UI.Display.ModuleAssignment
{
    /// <summary>
    /// Interaktionslogik für EnoceanInterfaceExtras.xaml
    /// </summary>
    public partial class EnoceanInterfaceExtras : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The communication interface whose TempInfo is shown; set once by the constructor and
        /// read again on each TempInfo change.
        /// </summary>
        public CommunicationInterface Schnittstelle { get; set; }
        /// <summary>
        /// Must be a HardwareWindow, because the focus handler casts it to reach its tabInterfaces
        /// control.
        /// </summary>
        Window _parentWindow;

        public EnoceanInterfaceExtras(CommunicationInterface schnittstelle, Window parentWindow)
        {
            this.Schnittstelle = schnittstelle;

            InitializeComponent();
            // Seeds the displayed ID before binding, since TempInfo changes are only picked up
            // after Loaded.
            this.LastEnoceanID = schnittstelle.TempInfo;
            this.DataContext = this;
            this.Unloaded += new RoutedEventHandler(EnoceanInterfaceExtras_Unloaded);
            this.Loaded += new RoutedEventHandler(EnoceanInterfaceExtras_Loaded);
            _parentWindow = parentWindow;
            // Removing the handler before adding it keeps this instance subscribed at most once to
            // each static DisplayGlobals event.
            DisplayGlobals.DeleteEnoceanCopySignal -= new EventHandler(DisplayGlobals_DeleteEnoceanCopySignal);
            DisplayGlobals.DeleteEnoceanCopySignal += new EventHandler(DisplayGlobals_DeleteEnoceanCopySignal);
            DisplayGlobals.SignalTeachInEvent -= DisplayGlobals_SignalTeachInEvent;
            DisplayGlobals.SignalTeachInEvent += DisplayGlobals_SignalTeachInEvent;
        }

        /// <summary>
        /// The sender carries the new teach-in state as a boxed TeachInStates value, and the
        /// ellipse colour is set from it on the UI thread.
        /// </summary>
        private void DisplayGlobals_SignalTeachInEvent(object sender, EventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    TeachInStates state = (TeachInStates)sender;

                    switch (state)
                    {
                        case TeachInStates.InActive:
                            this.statusEllipse.Fill = Brushes.LightGray;
                            break;
                        case TeachInStates.Tool1Activation:
                            this.statusEllipse.Fill = Brushes.Orange;
                            break;
                        case TeachInStates.ToolClassiefed:
                            this.statusEllipse.Fill = Brushes.Green;
                            break;
                        case TeachInStates.Error:
                            // An error after ToolClassiefed or Tool2Activation keeps the green or
                            // blue light. For example, Tool2Activation then Error stays blue, but
                            // a second Error turns red, because _lastState is now Error.
                            if (_lastState != TeachInStates.ToolClassiefed && _lastState != TeachInStates.Tool2Activation)
                            {
                                this.statusEllipse.Fill = Brushes.Red;
                            }
                            break;
                        case TeachInStates.Tool2Activation:
                            this.statusEllipse.Fill = Brushes.Blue;
                            break;
                    }
                    // Stored for every state, including Error, so only the state directly before
                    // an error decides whether red is shown.
                    _lastState = state;
                }));
            }
            catch (Exception ex)
            {
                Log.Error("Error at Signal TeachInState. ", ex);
            }
        }

        /// <summary>
        /// Previous teach-in state, read only by the Error case above.
        /// </summary>
        TeachInStates _lastState = TeachInStates.InActive;

        /// <summary>
        /// Clears the orange copy marker when another part of the display signals that the copied
        /// ID is no longer current.
        /// </summary>
        private void DisplayGlobals_DeleteEnoceanCopySignal(object sender, EventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    labenInterface.Background = System.Windows.Media.Brushes.White;
                }));
            }
            catch (Exception ex)
            {
                Log.Error("Error at Remove Copy Signal. ", ex);
            }
        }



        void EnoceanInterfaceExtras_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing on Loaded and removing on Unloaded ties the interface's reference to
            // this control to the time it is in the visual tree.
            this.Schnittstelle.PropertyChanged += new PropertyChangedEventHandler(Schnittstelle_PropertyChanged);
        }

        void EnoceanInterfaceExtras_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Schnittstelle.PropertyChanged -= new PropertyChangedEventHandler(Schnittstelle_PropertyChanged);
        }

        void Schnittstelle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only TempInfo matters here. A new ID replaces the shown one and resets the copy
            // marker, because the copied value is now outdated.
            if (e.PropertyName == "TempInfo")
            {
                this.LastEnoceanID = this.Schnittstelle.TempInfo;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    labenInterface.Background = System.Windows.Media.Brushes.White;
                }));
            }
        }

        #region INotifi...

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        private string _LastEnoceanID = String.Empty;

        /// <summary>
        /// Bound from XAML through DataContext = this, and every set raises PropertyChanged so the
        /// label refreshes.
        /// </summary>
        public string LastEnoceanID
        {
            get
            {
                return _LastEnoceanID;
            }
            set
            {
                _LastEnoceanID = value;
                OnPropertyChanged("LastEnoceanID");
            }
        }

        private void labenInterface_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // An empty or null ID copies nothing and leaves the background unchanged.
                if (!string.IsNullOrEmpty(LastEnoceanID))
                {
                    System.Windows.Clipboard.SetText(LastEnoceanID);
                    labenInterface.Background = System.Windows.Media.Brushes.Orange;
                }
            }
            catch (Exception ex)
            {
                Lorralor.Core.Logging.Log.Error("Error at copty Enocean ID to Clipboard.", ex);
            }
        }

        /// <summary>
        /// Same copy as a mouse click, but focus then moves to the parent's interface tabs so the
        /// label does not keep focus.
        /// </summary>
        private void labenInterface_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(LastEnoceanID))
                {
                    System.Windows.Clipboard.SetText(LastEnoceanID);
                    labenInterface.Background = System.Windows.Media.Brushes.Orange;
                    ((HardwareWindow)_parentWindow).tabInterfaces.Focus();
                }
            }
            catch (Exception ex)
            {
                Lorralor.Core.Logging.Log.Error("Error at copty Enocean ID to Clipboard.", ex);
            }
        }
    }
}
