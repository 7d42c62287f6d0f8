/*
 * Edits the voice commands of a function block in a dialog. The constructor copies the block's
 * voice commands into a bound observable collection, adding one empty command when there are none,
 * and Window_Loaded clears that placeholder again. Each row's button opens a connector selection
 * dialog and writes the chosen connector's address and id into that row's command, or zeros when
 * none is chosen. OK replaces the block's commands with the edited list and closes with a true
 * dialog result. The constructor, OK and the row button all cast the block to FunctionBlockMfc.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WPF.Controls;
using Lorralor.Assemble.Model;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.VoiceControl;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;


namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// Interaction logic for VoiceCommandWindow.xaml
    /// </summary>
    public partial class VoiceCommandWindow : DevComponents.WpfRibbon.AdvWindow, INotifyPropertyChanged
    {
        private FunctionBlockRss _currentFB;
        private readonly ObservableCollection<VoiceCommand> _voiceCommands = new ObservableCollection<VoiceCommand>();
        /// <summary>
        /// Set only when the constructor added the placeholder command, so Window_Loaded knows to
        /// empty the list.
        /// </summary>
        private bool _isDefaultMessageShowing;

        public VoiceCommandWindow(FunctionBlockRss fb)
        {
            CurrentFB = fb;
            // The icon comes from the application's main window and is set before
            // InitializeComponent runs.
            this.Icon = Application.Current.MainWindow.Icon;
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            Globals.AddResource(this.Resources, "/DevComponents.WPF.Controls;component/Themes/Generic.xaml");
            Globals.AddResource(this.Resources, "/Assemble;component/Themes/AssembleEditor.xaml");

            this.DataContext = this;

            switch (Globals.Layout)
            {
                case CorporateDesign.Belnemex:
                case CorporateDesign.DrataTo:

                    this.commandGrid.VisualStyle = VisualStyle.EightFour;
                    break;
            }

            // If the block is not a FunctionBlockMfc, this cast throws from the constructor.
            foreach (VoiceCommand vc in ((FunctionBlockMfc)CurrentFB).VoiceCommands.Values)
            {
                this.VoiceCommands.Add(vc);
            }

            if (this.VoiceCommands.Count == 0)
            {
                _isDefaultMessageShowing = true;
                this.VoiceCommands.Add(new VoiceCommand());
            }
        }

        public FunctionBlockRss CurrentFB
        {
            get { return _currentFB; }
            set { _currentFB = value; }
        }

        public ObservableCollection<VoiceCommand> VoiceCommands
        {
            get { return _voiceCommands; }

        }

        /// <summary>
        /// Commands loaded from the block stay; only the placeholder list is cleared.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isDefaultMessageShowing)
            {
                this.VoiceCommands.Clear();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Clearing before copying makes the block hold exactly the edited list, so rows deleted in
        /// the grid are removed from the block too.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            ((FunctionBlockMfc)this.CurrentFB).VoiceCommands.Clear();
            foreach (VoiceCommand vc in this.VoiceCommands)
            {
                ((FunctionBlockMfc)this.CurrentFB).VoiceCommands.Add(vc);
            }

            this.DialogResult = true;
            this.Close();
        }

        private void commandGrid_SelectionChanged(object sender, RoutedEventArgs e)
        {
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked button's Tag holds its row's command; any exception in this handler
                // is caught and ignored.
                VoiceCommand vc = (VoiceCommand)((Button)sender).Tag;
                ConnectorSelectionWindow win = new ConnectorSelectionWindow(CurrentFB, true, ((FunctionBlockMfc)CurrentFB).Guid, vc.FBAddress, vc.ConId);
                win.ShowDialog();
                // Only a true result changes the command; a cancelled or closed dialog keeps the
                // previous address and id.
                if (win.DialogResult.HasValue)
                {
                    if (win.DialogResult.Value == true)
                    {
                        // A confirmed empty selection unlinks the command by setting both address
                        // and id to 0.
                        if (win.SelectedConnector == null)
                        {
                            vc.FBAddress = 0;
                            vc.ConId = 0;
                        }
                        else
                        {

                            vc.FBAddress = win.SelectedConnector.Port.FBAddress;
                            vc.ConId = win.SelectedConnector.ConID;

                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

       
    }
}
